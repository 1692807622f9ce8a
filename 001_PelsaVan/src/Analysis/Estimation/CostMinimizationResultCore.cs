/*
 * Base for estimation results built around a cost-minimizing function. The descriptive members
 * forward to the wrapped function: parameters, model, type, counts, subordinate results, cost
 * calculation and information output. Subclasses supply CostMin, CostZero, StandardError and
 * Clone. The forwarding properties read the function on each access instead of storing values, so
 * the result shows the function's current state.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// 残査推定演算の結果を表す型。
	/// </summary>
	abstract public partial class CostMinimizationResultCore<T> : NonElement, ICostMinimizationResult<T>, IComposite<ICostMinimizingFunction<T>>
	{
		/// <summary>
		/// Assigned once in the constructor; every forwarding member reads through it.
		/// </summary>
		private readonly ICostMinimizingFunction<T> _function;

		#region constructor

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CostMinimizationResultCore(ICostMinimizingFunction<T> function)
		{
			// Checks the function argument before it is stored, so the forwarding members can use
			// it directly.
			Checker.ArgumentNotNull(function, 1);

			_function = function;
		}
		#endregion

		#region IComposite<ICostMinimizingFunction<T>> メンバ

		/// <summary>
		/// Returns the same instance that was given to the constructor, which lets callers reach
		/// members of the function that are not forwarded here.
		/// </summary>
		public ICostMinimizingFunction<T> CompositeBase { get { return _function; } }
		#endregion

		#region IModelParameterValueSet<T> メンバ

		/// <summary>
		/// このサブジェクトが使用するパラメータ。
		/// </summary>
		public IVector<IModelParameterValue<T>> Parameters
		{ get { return _function.Parameters; } }
		#endregion
		#region ICostMinimizingFunction<T> メンバ

		/// <summary>
		/// このサブジェクトのモデル。
		/// </summary>
		public ModelScheme Model { get { return _function.Model; } }

		/// <summary>
		/// この推定サブジェクトに対応するメソッドのタイプ。
		/// </summary>
		public CostMinimizationType ModelType { get { return _function.ModelType; } }

		/// <summary>
		/// このサブジェクトのデータ数。
		/// </summary>
		public int DataCount { get { return _function.DataCount; } }

		/// <summary>
		/// このサブジェクトの説明変数の数。
		/// </summary>
		public int ConditionDim { get { return _function.ConditionDim; } }

		/// <summary>
		/// このサブジェクトが内包する結果。
		/// など。
		/// </summary>
		public System.Collections.Generic.IEnumerable<ICostMinimizationResult<T>> SubordinateResults
		{ get { return _function.SubordinateResults; } }

		/// <summary>
		/// コスト関数算出メソッド
		/// </summary>
		public T CalculateCost()
		{ return _function.CalculateCost(); }
		#endregion

		#region ICostMinimizationResult<T> メンバ

		/// <summary>
		/// 残差
		/// </summary>
		public abstract T CostMin { get; }

		/// <summary>
		/// 0値での残差
		/// </summary>
		public abstract T CostZero { get; }

		/// <summary>
		/// 標準誤差
		/// </summary>
		public abstract T StandardError(int i, bool quick = false);

		/// <summary>
		/// 複製
		/// </summary>
		public abstract ICostMinimizingFunction<T> Clone();

		/// <summary>
		/// 情報提供
		/// </summary>
		public void WriteInformation(TableWriter tableWriter, CostMinimizationResults contents)
		{ _function.WriteInformation(tableWriter, contents); }
		#endregion

		#region object メソッド

		/// <summary>
		/// Joins the model name with ToTypeString(). Model comes from the function, so a null Model
		/// makes this throw.
		/// </summary>
		public override string ToString()
		{ return _function.Model.Name + ToTypeString(); }
		#endregion
	}
}
