/*
 * Wraps a lambda expression as a cost function whose variables are model parameters. The
 * constructors pass the lambda through ReplaceConst and build an ExpressionModel, which compiles
 * the body into a delegate over a T array. The lambda's parameters go to the base set, which backs
 * them with slots of its CompositeBase array. CalculateCost runs the compiled delegate on that
 * array, so a value written through a parameter shows up in the next cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PelsaVan.Collections.Generic;
using PelsaVan.Linq.Expressions;

namespace PelsaVan.Analysis.Estimation {
	public partial class ExpressionFunction<T> : ModelParameterValueSetArray<T>, ICostMinimizingFunction<T> {
		private readonly ExpressionModel _model;

		public ExpressionFunction(Expression<Func<T, T>> expression)
			: this(expression.ReturnAs<LambdaExpression>()) {}
		public ExpressionFunction(Expression<Func<T, T, T>> expression)
			: this(expression.ReturnAs<LambdaExpression>()) {}
		public ExpressionFunction(Expression<Func<T, T, T, T>> expression)
			: this(expression.ReturnAs<LambdaExpression>()) {}
		public ExpressionFunction(LambdaExpression ex)
			: this(new ExpressionModel(ex.ReplaceConst())) {}

		private ExpressionFunction(ExpressionModel model)
			: base(model.Parameters, null) {
			this._model = model;
		}

		public ICostMinimizingFunction<T> Clone() {
			// The copy is rebuilt from the stored lambda, so it compiles again and gets a fresh
			// array whose slots start at default(T); current parameter values are not carried
			// over.
			return new ExpressionFunction<T>(this._model._ex);
		}


		public ModelScheme Model {
			get { return this._model; }
		}

		public CostMinimizationType ModelType {
			get { return CostMinimizationType.StaticFunction; }
		}

		public int DataCount {
			get { return 0; }
		}
		public int ConditionDim {
			get { return 0; }
		}

		public IEnumerable<ICostMinimizationResult<T>> SubordinateResults {
			get { return Enumerable.Empty<ICostMinimizationResult<T>>(); }
		}

		public T CalculateCost() {
			// Slot i of CompositeBase feeds lambda parameter i, matching the array indexes written
			// into the compiled body.
			return this._model._func(this.CompositeBase);
		}

		public void WriteInformation(TableWriter tableWriter, CostMinimizationResults contents) {
		}

		public override string ToString() {
			return this._model.Name;
		}

		private partial class ExpressionModel : ModelScheme {
			internal readonly LambdaExpression _ex;
			internal readonly Func<T[], T> _func;

			public ExpressionModel(LambdaExpression ex)
				: base(
					ex.ToProgrammingCodetionText(ExpressionFormats.None),
					ex.Parameters.Select(param => EstimationExtensions.ToModelParameter(param.Name, typeof(T), ParameterUsage.Dummy))
				) {
				Checker.ArgumentNotNull(ex);

				this._ex = ex;

				var parameterArray = Expression.Parameter(typeof(T[]), "array");

				var body = ex.Body;

				// Each lambda parameter is replaced by an index into one array argument, e.g. (a,
				// b) => a * b becomes array => array[0] * array[1].
				foreach(var param in ex.Parameters.Indexed())
					body = body.Replace(param.Element, Expression.ArrayIndex(parameterArray, Expression.Constant(param.Index, typeof(Int32))));

				this._func = Expression.Lambda<Func<T[],T>>(body, parameterArray).Compile();
			}
		}
	}
}
