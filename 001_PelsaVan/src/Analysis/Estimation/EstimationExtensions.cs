/*
 * Extension methods that work with cost-minimizing estimation: they build vectors and matrices
 * sized by the parameter count and derive fit statistics from a result's CostMin, CostZero,
 * DataCount and ConditionDim. Numerical gradients and Hessians come from central differences, and
 * the model is mutated and restored around each derivative. WriteResult prints a result as table
 * sections by reflecting over methods and properties; EstimationResultAttribute indexes set the
 * column order. The rest are helpers for model parameters, variables and data heads, whose names
 * carry applied operations as angle-bracket suffixes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PelsaVan.Collections.Generic;
using PelsaVan.Linq.Expressions;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.Text;
using PelsaVan.Reflection;

namespace PelsaVan.Analysis.Estimation
{
	public static class EstimationExtensions
	{

		#region Methods

		/// <summary>
		/// Hides the inherited static object.Equals from editor lists on this extension class; it
		/// only forwards to object.Equals.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		/// <summary>
		/// Hidden from editor lists for the same reason as Equals; it only forwards to
		/// object.ReferenceEquals.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		#region Vector Creating

		/// <summary>
		/// Builds a vector from a Dim×Dim dimension spec, where Dim is the function's parameter
		/// count. The optional counter is passed straight to the factory.
		/// </summary>
		public static IAssignableVector<T> NewVector<T>(this ICostMinimizingFunction<T> dim, EditCounter counter = null)
		{
			Checker.NotNull(dim, 1);
			var vector = MatrixCreator.Dimensions(dim.Parameters.Dim, dim.Parameters.Dim).CreateVector<T>(counter);
			return vector;
		}

		/// <summary>
		/// Same as NewVector, but creates a square matrix with one row and one column per
		/// parameter, e.g. the shape a Hessian needs.
		/// </summary>
		public static IAssignableGenerl<T> NewMatrix<T>(this ICostMinimizingFunction<T> dim, EditCounter counter = null)
		{
			Checker.NotNull(dim, 1);
			var matrix = MatrixCreator.Dimensions(dim.Parameters.Dim, dim.Parameters.Dim).Create<T>(counter);
			return matrix;
		}

		#endregion

		#region Estimation Result Analysis

		#region Cost

		/// <summary>
		/// The cost is treated as a negated log-likelihood, so negating the minimum gives the
		/// maximized log-likelihood.
		/// </summary>
		public static T LogLikelihoodMax<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T cost = OperationInfo.Invoke.Negate<T>(result.CostMin);
			return cost;
		}

		public static T LogLikelihoodZero<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T cost = OperationInfo.Invoke.Negate<T>(result.CostZero);
			return cost;
		}

		/// <summary>
		/// Equals CostRatio because negating both costs cancels: (-CostZero + CostMin) / -CostZero
		/// = (CostZero - CostMin) / CostZero.
		/// </summary>
		public static T LogLikelihoodRatio<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			return result.CostRatio();
		}

		public static T LogLikelihoodRatioAdjusted<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			return result.CostRatioAdjusted();
		}

		/// <summary>
		/// Worked numbers used below: Parameters.Dim 5 and ConditionDim 1 give 4 here. With
		/// DataCount 100, TotalFreedom is 99 and EstimationFreedom is 95.
		/// </summary>
		public static int ModelFreedom<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			return result.Parameters.Dim - result.ConditionDim;
		}

		/// <summary>
		/// Residual degrees of freedom, TotalFreedom minus ModelFreedom. It is used as the divisor
		/// in EstimationFluctuationAverage and as the freedom for the t and F distributions.
		/// </summary>
		public static int EstimationFreedom<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			var estimationDim = result.TotalFreedom() - result.ModelFreedom();
			return estimationDim;
		}

		public static int TotalFreedom<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			return result.DataCount - result.ConditionDim;
		}


		/// <summary>
		/// With CostZero 200 and CostMin 50 this gives 150, the cost the fitted parameters remove.
		/// </summary>
		public static T CostImproved<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T improved = OperationInfo.Invoke.Subtract<T>(result.CostZero, result.CostMin);
			return improved;
		}

		/// <summary>
		/// Fraction of the zero-parameter cost removed, e.g. 150 / 200 = 0.75.
		/// </summary>
		public static T CostRatio<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T ratio = OperationInfo.Invoke.Divide<T>(result.CostImproved(), result.CostZero);
			return ratio;
		}

		/// <summary>
		/// Freedom-adjusted ratio 1 - (CostMin/EstimationFreedom) / (CostZero/TotalFreedom). With
		/// the numbers above: 1 - 0.5263 / 2.0202 ≈ 0.7395.
		/// </summary>
		public static T CostRatioAdjusted<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T ratio = OperationInfo.Invoke.Subtract<T>(OperationInfo.One<T>(), OperationInfo.Invoke.Divide<T>(result.EstimationFluctuationAverage(), result.TotalFluctuationAverage()));
			return ratio;
		}


		/// <summary>
		/// Improvement per model degree of freedom, e.g. 150 / 4 = 37.5. A ModelFreedom of zero
		/// makes this a division by zero in T.
		/// </summary>
		public static T ModelFluctuationAverage<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T average = OperationInfo.Invoke.Divide<T>(result.CostImproved(), OperationInfo.ConstInt<T>(result.ModelFreedom()));
			return average;
		}

		public static T EstimationFluctuationAverage<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T average = OperationInfo.Invoke.Divide<T>(result.CostMin, OperationInfo.ConstInt<T>(result.EstimationFreedom()));
			return average;
		}

		public static T TotalFluctuationAverage<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T average = OperationInfo.Invoke.Divide<T>(result.CostZero, OperationInfo.ConstInt<T>(result.TotalFreedom()));
			return average;
		}


		/// <summary>
		/// F statistic, the model mean against the residual mean, e.g. 37.5 / 0.5263 ≈ 71.25.
		/// </summary>
		public static T ModelFValue<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T f = OperationInfo.Invoke.Divide<T>(result.ModelFluctuationAverage(), result.EstimationFluctuationAverage());
			return f;
		}

		/// <summary>
		/// Looks up the F distribution with (ModelFreedom, EstimationFreedom) degrees of freedom at
		/// the F value from ModelFValue.
		/// </summary>
		public static T ModelPValue<T>(this ICostMinimizationResult<T> result)
		{
			Checker.NotNull(result, 1);
			T p = Statistics.FDist(result.ModelFreedom(), result.EstimationFreedom(), result.ModelFValue());
			return p;
		}

		#endregion

		#region Parameter

		/// <summary>
		/// These Index values are near int.MinValue, so in WriteTable the name, usage, value name,
		/// value type and value columns sort ahead of all other columns.
		/// </summary>
		[EstimationResult(Index = -2147483648)]
		public static string ParameterName<T>(this ICostMinimizationResult<T> result, int index)
		{
			Checker.NotNull(result, 1);
			return result.Parameters[index].Name;
		}

		[EstimationResult(Index = -2147483647)]
		public static ParameterUsage Usage<T>(this ICostMinimizationResult<T> result, int index)
		{
			Checker.NotNull(result, 1);
			return result.Parameters[index].Usage;
		}

		[EstimationResult(Index = -2147483644, ExpOutput = true)]
		public static T ParameterValue<T>(this ICostMinimizationResult<T> result, int index)
		{
			Checker.NotNull(result, 1);
			return result.Parameters[index].Value;
		}

		[EstimationResult(Index = -2147483646)]
		public static string ValueName<T>(this ICostMinimizationResult<T> result, int index)
		{
			Checker.NotNull(result, 1);
			// One parameter can point at several coefficient targets, so their names are joined
			// with "|".
			string names = result.Parameters[index].CoefficientTargets
				.Select(target => target.Name)
				.ToSingleString("|");
			return names;
		}

		[EstimationResult(Index = -2147483645)]
		public static string ValueType<T>(this ICostMinimizationResult<T> result, int index)
		{
			Checker.NotNull(result, 1);
			// Distinct keeps one type text per type, so three double targets print one type name,
			// not three.
			string type = result.Parameters[index].CoefficientTargets
				.Select(target => target.ValueType.ToTypeString())
				.Distinct()
				.ToSingleString("|");
			return type;
		}

		/// <summary>
		/// A parameter counts as valid only when its standard error is a valid T and not negative.
		/// PValue and PValueCheck test this before using the error.
		/// </summary>
		public static bool IsValidParameter<T>(this ICostMinimizationResult<T> result, int index, bool quick = false)
		{
			Checker.NotNull(result, 1);
			T se = result.StandardError(index, quick);
			bool valid = OperationInfo.IsValid<T>(se) && OperationInfo.Info<T>().Compare(se, OperationInfo.ConstInt<T>(0)) >= 0;
			return valid;
		}

		[EstimationResult(Index = 16)]
		public static T TValue<T>(this ICostMinimizationResult<T> result, int index, bool quick = false)
		{
			Checker.NotNull(result, 1);
			// Plain t value, parameter value divided by its standard error. The sign follows the
			// value.
			T t = OperationInfo.Invoke.Divide<T>(result.Parameters[index].Value, result.StandardError(index, quick));
			return t;
		}

		[EstimationResult(Index = 17, ExpOutput = true)]
		public static T PValue<T>(this ICostMinimizationResult<T> result, int index, bool quick = false)
		{
			Checker.NotNull(result, 1);
			// For an invalid standard error the p value is the type's invalid constant, not a
			// number computed from a bad divisor.
			if (!result.IsValidParameter(index, quick))
			{
				return OperationInfo.ConstInvalid<T>();
			}
			T t = result.TValue(index, quick);
			// Flips a negative t to positive before the lookup. Example: value -0.5 with standard
			// error 0.2 gives t = -2.5, which becomes 2.5.
			if (OperationInfo.Info<T>().Compare(result.Parameters[index].Value, OperationInfo.ConstInt<T>(0)) < 0) { t = OperationInfo.Invoke.Negate<T>(t); }
			T p = Statistics.TDist(result.EstimationFreedom(), t);
			return p;
		}

		[EstimationResult(Index = 18)]
		public static string PValueCheck<T>(this ICostMinimizationResult<T> result, int index, bool quick = false)
		{
			Checker.NotNull(result, 1);
			if (!result.IsValidParameter(index, quick))
			{
				// An invalid parameter gets an empty cell, so no level is shown for it.
				return "";
			}
			T p = result.PValue(index, quick);
			string levelName = Statistics.TestResultLevel(p);
			return levelName;
		}

		#endregion

		#region Write

		/// <summary>
		/// Each flag in contents turns one section on. Sub-model results are written by calling
		/// this method again with the same flags and formats.
		/// </summary>
		public static void WriteResult<T>(this ICostMinimizationResult<T> result, TableWriter tableWriter, NumberFormat realFormat = null, NumberFormat expFormat = null, CostMinimizationResults contents = CostMinimizationResults.All)
		{
			Checker.NotNull(result, 1);
			Checker.ArgumentNotNull(tableWriter, 1);

			realFormat = realFormat ?? NumberFormats.DefaultFloat;
			expFormat = expFormat ?? NumberFormats.DefaultDouble;
			// Quick mode is on unless AllowLongCalcuration is set. The flag is passed to the
			// standard-error, t and p methods in the parameter table.
			bool quick_mode = (contents & CostMinimizationResults.AllowLongCalcuration) == 0;

			tableWriter.WriteSeparator(result.Model.Name, "RESULT");

			#region Estimation Information

			if ((contents & CostMinimizationResults.Dimension) != 0)
			{
				result.WriteLine(tableWriter, realFormat, ModuleInfo.GetProperty(() => result.Model));
				result.WriteLine(tableWriter, realFormat, ModuleInfo.GetProperty(() => result.ModelType));
			}

			if ((contents & CostMinimizationResults.Cost) != 0)
			{
				// Likelihood models print their ratios and log-likelihoods under likelihood names
				// with the sign flipped; other models print the raw cost ratios only.
				if (result.ModelType == CostMinimizationType.LikelihoodMaxismization)
				{
					result.WriteLine(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.LogLikelihoodRatio()));
					result.WriteLine(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.LogLikelihoodRatioAdjusted()));
					result.WriteLine(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.LogLikelihoodMax()));
					result.WriteLine(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.LogLikelihoodZero()));
				}
				else
				{
					result.WriteLine(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.CostRatio()));
					result.WriteLine(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.CostRatioAdjusted()));
				}
			}

			if ((contents & CostMinimizationResults.Dimension) != 0)
			{
				result.WriteLine(tableWriter, realFormat, ModuleInfo.GetProperty(() => result.DataCount));
				result.WriteLine(tableWriter, realFormat, ModuleInfo.GetProperty(() => result.ConditionDim));
			}

			if ((contents & CostMinimizationResults.AdditionalResults) != 0)
			{
				tableWriter.WriteLine();
				var resultType = result.GetType();
				// Only public instance properties without index parameters are read, since Write
				// reads each with GetValue(result, null).
				var prop_infos = resultType.GetProperties()
					.Where(prop => !prop.IsStatic() && prop.GetIndexParameters().Length == 0);
				// Pairs each property with its first EstimationResultAttribute, drops properties
				// without one, and sorts by Index. ExpOutput then picks the number format.
				var prop_atts = prop_infos.ZipKey(prop => (prop.GetCustomAttributes(typeof(EstimationResultAttribute), true)
					.OfType<EstimationResultAttribute>()
					.FirstOrDefault()))
					.Where(att_prop => att_prop.Key != null)
					.OrderBy(att_prop => att_prop.Key.Index);
				foreach (var atts_info in prop_atts)
				{
					result.WriteLine(tableWriter, atts_info.Key.ExpOutput ? expFormat : realFormat, atts_info.Value);
				}
			}

			if ((contents & CostMinimizationResults.FluctuationAnalysis) != 0)
			{
				tableWriter.WriteSeparator(result.Model.Name, "FLUCTUATION-ANALYSIS");
				result.WriteLine(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.ModelFValue()));
				result.WriteLine(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.ModelPValue()));

				// The detail rows form an analysis-of-variance layout: freedom, cost and mean per
				// row, for model, residual and total.
				if ((contents & CostMinimizationResults.FluctuationAnalysisDetail) != 0)
				{
					result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.ModelFreedom()));
					result.Write(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.CostImproved()));
					result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.ModelFluctuationAverage()));
					tableWriter.WriteLine();

					result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.EstimationFreedom()));
					result.Write(tableWriter, expFormat, ModuleInfo.GetProperty(() => result.CostMin));
					result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.EstimationFluctuationAverage()));
					tableWriter.WriteLine();

					result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.TotalFreedom()));
					result.Write(tableWriter, expFormat, ModuleInfo.GetProperty(() => result.CostZero));
					result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.TotalFluctuationAverage()));
					tableWriter.WriteLine();
				}
			}

			#endregion

			#region Parameters

			if ((contents & CostMinimizationResults.Parameter) != 0)
			{
				tableWriter.WriteSeparator(result.Model.Name, "PARAMETER");

				// Only the MethodInfo of each call expression is used; the 0 and quick_mode
				// arguments exist just so the expressions compile.
				IEnumerable<MethodInfo> infos = new[]{
					ModuleInfo.GetMethod(() => result.ParameterName(0)),
					ModuleInfo.GetMethod(() => result.ParameterValue(0)),
				};
				if ((contents & CostMinimizationResults.ParameterInfo) != 0)
				{
					infos = infos.ConcatItem(new[]{
						ModuleInfo.GetMethod(() => result.Usage(0)),
						ModuleInfo.GetMethod(() => result.ValueName(0)),
						ModuleInfo.GetMethod(() => result.ValueType(0)),
					});
				}
				if ((contents & CostMinimizationResults.ParameterTValue) != 0)
				{
					infos = infos.ConcatItem(new[]{
						ModuleInfo.GetMethod(() => result.StandardError(0, quick_mode)),
						ModuleInfo.GetMethod(() => result.TValue(0, quick_mode)),
						ModuleInfo.GetMethod(() => result.PValue(0, quick_mode)),
						ModuleInfo.GetMethod(() => result.PValueCheck(0, quick_mode)),
					});
				}
				if ((contents & CostMinimizationResults.ParameterAdditionalInfo) != 0)
				{
					// Adds every public method of the result's runtime type. WriteTable keeps only
					// those whose signature fits one of its per-parameter or per-pair shapes.
					infos = infos.ConcatItem(result.GetType().GetMethods());
				}

				result.WriteTable(tableWriter, realFormat, expFormat, quick_mode, infos);
			}

			if ((contents & CostMinimizationResults.SubModels) != 0)
			{
				// Sub-results are nested between SUB-MODEL and SUB-MODEL-END separators that carry
				// this model's name and the sub-model's name.
				foreach (var sub in result.SubordinateResults)
				{
					tableWriter.WriteLine();
					tableWriter.WriteSeparator(result.Model.Name, "SUB-MODEL", sub.Model.Name);

					sub.WriteResult(tableWriter, realFormat, expFormat, contents);

					tableWriter.WriteSeparator(result.Model.Name, "SUB-MODEL-END", sub.Model.Name);
					tableWriter.WriteLine();
				}
			}
			#endregion

			#region Additional Information

			if ((contents & CostMinimizationResults.AdditionalInformation) != 0)
			{
				tableWriter.WriteSeparator(result.Model.Name, "INFORMATION");
				result.WriteInformation(tableWriter, contents);
			}

			#endregion
		}

		/// <summary>
		/// Two blank lines, then a row: two "####" cells, the labels, a run of max(1, 16 -
		/// labels.Length) markers, then the labels again. With two labels that is 2 + 2 + 14 + 2 =
		/// 20 cells.
		/// </summary>
		public static void WriteSeparator(this TableWriter tableWriter, params string[] labels)
		{
			tableWriter.WriteNextLine()
				.WriteNextLine()
				.WriteNextTableItems(
					"####".Cache().Repeat(2)
					.ConcatItem(labels)
					.Concat("####".Cache().Repeat(Math.Max(1, 16 - labels.Length)))
					.ConcatItem(labels)
					.ToArray()
				).WriteNextLine();
		}

		/// <summary>
		/// Writes one reference-info row and ends the line, so consecutive calls give one item per
		/// line.
		/// </summary>
		public static TableWriter WriteNextLineReferenceInfo(this TableWriter tableWriter, Expression<Func<object>> method, NumberFormat format = null)
		{
			tableWriter.WriteNextReferenceInfo(method, format).WriteNextLine();
			return tableWriter;
		}
		/// <summary>
		/// The expression body is evaluated for its value. The label is the property name if the
		/// expression reads a property, otherwise the method name if it calls one.
		/// </summary>
		public static TableWriter WriteNextReferenceInfo(this TableWriter tableWriter, Expression<Func<object>> method, NumberFormat format = null)
		{
			Checker.NotNull(tableWriter, 1);
			Checker.ArgumentNotNull(method, 1);
			string text = "null";
			object value = method.Body.ToValue();
			// When a format is given it is applied even to a null value. Without a format, null
			// keeps the text "null".
			if (format != null)
			{
				text = OperationInfoConverter.ToString(value, format);
			}
			else if (value != null) { text = value.ToString(); }
			var prop = ModuleInfo.GetProperty(method);
			if (prop != null)
			{
				tableWriter.WriteNextTableItems(prop.Name, text);
			}
			else
			{
				var m = ModuleInfo.GetMethod(method);
                if (m != null)
				{
					tableWriter.WriteNextTableItems(m.Name, text);
				}
                else
				{
					// When the expression is neither a property read nor a method call, the
					// expression itself is written as code in place of a name/value pair.
					Expression2.WriteProgrammingCode(tableWriter, method.Body, ExpressionFormats.AssignValue);
				}
			}
			return tableWriter;
		}

		/// <summary>
		/// Writes one name/value pair and ends the row, for the single-item lines of WriteResult.
		/// </summary>
		private static void WriteLine<T>(this ICostMinimizationResult<T> result, TableWriter tableWriter, NumberFormat format, PropertyInfo info)
		{
			result.Write(tableWriter, format, info);
			tableWriter.WriteLine();
		}
		private static void WriteLine<T>(this ICostMinimizationResult<T> result, TableWriter tableWriter, NumberFormat format, MethodInfo info)
		{
			result.Write(tableWriter, format, info);
			tableWriter.WriteLine();
		}
		private static void Write<T>(this ICostMinimizationResult<T> result, TableWriter tableWriter, NumberFormat format, PropertyInfo info)
		{
			object value;
            // Read through reflection: the property may be declared on the result's own class,
			// which a delegate typed on the interface cannot take.
            if (info.PropertyType == typeof(T))
			{
				// Only properties of exactly type T go through the number format; any other type
				// is written as its raw value.
				value = OperationInfoConverter.ToString((T)info.GetValue(result, null), format);
			}
			else
			{
				value = info.GetValue(result, null);
			}
			tableWriter.WriteNextTableItems(info.Name, value);
		}
		/// <summary>
		/// Static methods here are this class's extension methods and get the result as their only
		/// argument. Instance methods are called with no arguments.
		/// </summary>
		private static void Write<T>(this ICostMinimizationResult<T> result, TableWriter tableWriter, NumberFormat format, MethodInfo info)
		{
			object value = null;
			if (info.IsStatic)
			{
				value = info.Invoke(null, new object[] { result });
			}
			else
			{
				value = info.Invoke(result, null);
			}
			// Values of type T are formatted; other values are passed to the table writer as they
			// are.
			if (value != null && value is T)
			{
				value = OperationInfoConverter.ToString((T)value, format);
			}
			tableWriter.WriteNextTableItems(info.Name, value);
		}

		/// <summary>
		/// Sorts candidate methods by signature into two outputs: Dim×Dim grids for methods taking
		/// two indexes, and one column per method taking one index. Methods fitting neither shape
		/// are dropped.
		/// </summary>
		private static void WriteTable<T>(this ICostMinimizationResult<T> result, TableWriter tableWriter, NumberFormat realFormat, NumberFormat expFormat, bool quick, IEnumerable<MethodInfo> infos)
		{
			// Drops methods with a repeated name, so an overload and the base method never give
			// two columns. Each method is then paired with its parameter list as Key.
			var methodInfos = infos
				.Distinct(info => info.Name)
				.Where()
				.ZipKey(info => info.GetParameters())
				.ToArray();

			// Four accepted pair signatures: instance (int, int) and (int, int, bool), and static
			// (result, int, int) and (result, int, int, bool). The trailing bool is bound to
			// quick, so all become Func<object, int, int, object>.
			var methodAgents = methodInfos.Where(info => (!info.Value.IsStatic && info.Key.Length == 2 && info.Key[0].ParameterType == typeof(int) && info.Key[1].ParameterType == typeof(int)))
				.SelectValue()
				.ZipKey(info => info.ToDynamicDelegate<Func<object, int, int, object>>())
				.Concat(methodInfos.Where(info => (!info.Value.IsStatic && info.Key.Length == 3 && info.Key[0].ParameterType == typeof(int) && info.Key[1].ParameterType == typeof(int) && info.Key[2].ParameterType == typeof(bool)))
				.SelectValue()
				.ZipKey(info => info.ToDynamicDelegate<Func<object, int, int, object>>(quick)))
				.Concat(methodInfos.Where(info => (info.Value.IsStatic && info.Key.Length == 3 && info.Key[0].ParameterType.IsInstanceOfType(result) && info.Key[1].ParameterType == typeof(int) && info.Key[2].ParameterType == typeof(int)))
				.SelectValue()
				.ZipKey(info => info.ToDelegate<Func<object, int, int, object>>((object)null)))
				.Concat(methodInfos.Where(info => (info.Value.IsStatic && info.Key.Length == 4 && info.Key[0].ParameterType.IsInstanceOfType(result) && info.Key[1].ParameterType == typeof(int) && info.Key[2].ParameterType == typeof(int) && info.Key[3].ParameterType == typeof(bool)))
				.SelectValue()
				.ZipKey(info => info.ToDelegate<Func<object, int, int, object>>((object)null, quick)));

			foreach (var pair in methodAgents)
			{
				tableWriter.WriteNextLine().WriteLine(pair.Value.Name);
				// Each pair method gets its own block: a title line, then Dim rows of Dim values,
				// with T values in real format.
				var indexes = Enumerable.Range(0, result.Parameters.Dim);
				tableWriter.WriteNextTableItems(indexes.Select(i => indexes.Select(j =>
				{
					object value = pair.Key(result, i, j);
					return value is T ? OperationInfoConverter.ToString((T)value, realFormat) : value;
				}))).WriteNextLine().WriteNextLine();
			}

			// Same four shapes with one index instead of two. Columns are ordered by
			// EstimationResultAttribute Index, with 0 used when a method has none.
			var propAgents = methodInfos.Where(info => (!info.Value.IsStatic && info.Key.Length == 1 && info.Key[0].ParameterType == typeof(int)))
				.SelectValue()
				.ZipKey(info => info.ToDynamicDelegate<Func<object, int, object>>())
				.Concat(methodInfos.Where(info => (!info.Value.IsStatic && info.Key.Length == 2 && info.Key[0].ParameterType == typeof(int) && info.Key[1].ParameterType == typeof(bool)))
				.SelectValue()
				.ZipKey(info => info.ToDynamicDelegate<Func<object, int, object>>(quick)))
				.Concat(methodInfos.Where(info => (info.Value.IsStatic && info.Key.Length == 2 && info.Key[0].ParameterType.IsInstanceOfType(result) && info.Key[1].ParameterType == typeof(int)))
				.SelectValue()
				.ZipKey(info => info.ToDelegate<Func<object, int, object>>((object)null)))
				.Concat(methodInfos.Where(info => (info.Value.IsStatic && info.Key.Length == 3 && info.Key[0].ParameterType.IsInstanceOfType(result) && info.Key[1].ParameterType == typeof(int) && info.Key[2].ParameterType == typeof(bool)))
				.SelectValue()
				.ZipKey(info => info.ToDelegate<Func<object, int, object>>((object)null, quick)))
				.ZipKey(info => info.Value.GetCustomAttributes(typeof(EstimationResultAttribute), true).OfType<EstimationResultAttribute>().FirstOrDefault())
				.OrderBy(att_info => att_info.Key != null ? att_info.Key.Index : 0)
				.Select(att_info => new
				{
					Method = att_info.Value.Value,
					Agent = att_info.Value.Key,
					ExpOutput = att_info.Key != null && att_info.Key.ExpOutput
				}).ToArray();
			// Header row: each column's method name, then a trailing "Parameters" cell.
			tableWriter.WriteNextLine().WriteNextTableItems(
				propAgents.Select(col => col.Method.Name)
				.ConcatItem("Parameters")).WriteLine();
			// One row per parameter index. Each column's T value takes the exp or real format by
			// that column's ExpOutput flag.
			for (int i = 0; i < result.Parameters.Dim; i++)
			{
				tableWriter.WriteNextTableItems(propAgents.Select(col =>
				{
					object value = col.Agent(result, i);
					if (value is T)
					{
						return col.ExpOutput ? OperationInfoConverter.ToString((T)value, expFormat) : OperationInfoConverter.ToString((T)value, realFormat);
					}
					return value;
				})).WriteLine();
			}
		}

		#endregion

		#endregion

		#region Parameter Values

		/// <summary>
		/// Items go to Parameters[0], [1], … in order. Fewer items than parameters leave the rest
		/// unchanged.
		/// </summary>
		public static void Assign<T>(this ICostMinimizingFunction<T> function, IEnumerable<T> items)
		{
			Checker.ArgumentNotNull(function, 1);
			Checker.ArgumentNotNull(items, 1);
			int index = 0;
			foreach (var item in items)
			{
				function.Parameters[index++].Value = item;
			}
		}

		public static void CopyTo<T>(this ICostMinimizingFunction<T> function, IVectorSetter<T> vector)
		{
			Checker.ArgumentNotNull(function, 1);
			Checker.ArgumentNotNull(vector, 1);
			// Sizes must match exactly; a mismatched vector fails the argument check before any
			// element is copied.
			Checker.ArgumentTrue(function.Parameters.Dim == vector.Dim, 1);
			for (int i = 0; i < function.Parameters.Dim; i++)
			{
				vector[i] = function.Parameters[i].Value;
			}
		}

		/// <summary>
		/// Central difference per parameter: (cost(x+d) - cost(x-d)) / 2d, with d = epsilonMul·x.
		/// Example: x = 2, epsilonMul 0.01 gives d = 0.02 and a divisor of 0.04.
		/// </summary>
		public static void MakeGradientVector<T>(this ICostMinimizingFunction<T> function, IVectorSetter<T> gradient, T epsilonMul, T epsilonAdd)
		{
			Checker.ArgumentNotNull(function, 1);
			Checker.ArgumentNotNull(gradient, 1);
			Checker.ArgumentTrue(function.Parameters.Dim == gradient.Dim, 1);

			var f = OperationInfo.GetFunctions<T>(true, true, false, false);

			for (int i = 0; i < gradient.Dim; i++)
			{
				T value = function.Parameters[i].Value;
				// A negative x gives a negative delta, which flips the sign of both the numerator
				// and the denominator, so the quotient is unchanged.
				T delta = f.mul(epsilonMul, value);
				// A zero parameter would give a zero step and a division by zero, so the absolute
				// step epsilonAdd is used in its place.
				if (f.Info.IsSameValue(delta, 0))
				{
					delta = epsilonAdd;
				}
				function.Parameters[i].Value = f.add(value, delta);
				T upper = function.CalculateCost();

				function.Parameters[i].Value = f.sub(value, delta);
				T lower = function.CalculateCost();

				gradient[i] = f.div(f.sub(upper, lower), f.add(delta, delta));
				// Restores the parameter before the next one is perturbed, so each partial
				// derivative is taken at the original point.
				function.Parameters[i].Value = value;
			}
		}

		/// <summary>
		/// Fills a symmetric matrix by finite differences around the current parameters, which are
		/// restored afterwards. The step per parameter is |epsilonMul·x|, or |epsilonMul| when that
		/// is zero.
		/// </summary>
		public static void MakeHessianMatrix<T>(this ICostMinimizingFunction<T> function, IMatrixSetter<T> hessian, T epsilonMul)
		{
			Checker.ArgumentNotNull(function, 1);
			Checker.ArgumentNotNull(hessian, 1);
			Checker.ArgumentTrue(function.Parameters.Dim == hessian.DimI, 1);
			Checker.ArgumentTrue(function.Parameters.Dim == hessian.DimJ, 1);

			var f = OperationInfo.GetFunctions<T>(true, true, false, false);

			var writer = ProgressWriter;
			MethodTimer.CountDown countdown = null;
			if (writer != null)
			{
				// The countdown is sized for DimI·DimJ cells. Each diagonal entry reports one
				// step, and each off-diagonal pair reports two because it fills two symmetric
				// cells.
				countdown = MethodTimer.Count(hessian.DimI * hessian.DimJ);
				writer.Write(countdown.StartText());
			}

			// The cost at the unperturbed point, shared by every diagonal entry.
			T sum = function.CalculateCost();
			for (int i = 0; i < hessian.DimI; i++)
			{
				T value_i = function.Parameters[i].Value;
				T delta_i = f.abs(f.mul(epsilonMul, value_i));
				if (f.Info.IsSameValue(delta_i, 0))
				{
					delta_i = f.abs(epsilonMul);
				}

				T upper_i = f.add(value_i, delta_i);
				T lower_i = f.sub(value_i, delta_i);

				function.Parameters[i].Value = upper_i;
				T upper = function.CalculateCost();
				function.Parameters[i].Value = lower_i;
				T lower = function.CalculateCost();

				// Second difference (cost(x+d) + cost(x-d) - 2·cost(x)) / d². A non-finite result
				// is replaced by f.x0 so one bad entry does not spread through later matrix work.
				T diff = f.div(f.sub(f.add(upper, lower), f.add(sum, sum)), f.mul(delta_i, delta_i));
				hessian[i, i] = f.Info.IsValid(diff) ? diff : f.x0;
				// Doubling the step turns it into the 2d divisor the mixed central difference
				// below needs.
				delta_i = f.add(delta_i, delta_i);

				if (writer != null)
				{
					writer.Write(countdown.ProgressText());
				}

				for (int j = i + 1; j < hessian.DimJ; j++)
				{
					T value_j = function.Parameters[j].Value;
					T delta_j = f.abs(f.mul(epsilonMul, value_j));
					if (f.Info.IsSameValue(delta_j, 0))
					{
						delta_j = f.abs(epsilonMul);
					}

					T upper_j = f.add(value_j, delta_j);
					T lower_j = f.sub(value_j, delta_j);
					delta_j = f.add(delta_j, delta_j);

					// Parameter i is set again on every pass, because the previous pass left it at
					// lower_i.
					function.Parameters[i].Value = upper_i;
					function.Parameters[j].Value = upper_j;
					T upper_upper = function.CalculateCost();
					function.Parameters[j].Value = lower_j;
					T upper_lower = function.CalculateCost();

					function.Parameters[i].Value = lower_i;
					function.Parameters[j].Value = upper_j;
					T lower_upper = function.CalculateCost();
					function.Parameters[j].Value = lower_j;
					T lower_lower = function.CalculateCost();

					// Mixed central difference (f(++) + f(--) - f(+-) - f(-+)) / (2di·2dj). One
					// value is written to both [i, j] and [j, i].
					T diff2 = f.div(f.sub(f.add(upper_upper, lower_lower), f.add(upper_lower, lower_upper)), f.mul(delta_i, delta_j));
					diff2 = f.Info.IsValid(diff2) ? diff2 : f.x0;
					hessian[i, j] = diff2;
					hessian[j, i] = diff2;

					if (writer != null)
					{
						writer.Write(countdown.ProgressText());
						writer.Write(countdown.ProgressText());
					}

					function.Parameters[j].Value = value_j;
				}

				if (writer != null)
				{
					writer.Write(countdown.CompleteText());
				}

				function.Parameters[i].Value = value_i;
			}
		}

		/// <summary>
		/// Backing field shared by every caller in the process. While it is null, MakeHessianMatrix
		/// writes no progress text.
		/// </summary>
		static TextWriter __writer;
		public static TextWriter ProgressWriter
		{
			get { return __writer; }
			set { __writer = value; }
		}

		/// <summary>
		/// Allocates a Dim×Dim matrix and fills it. The double step is converted to T first.
		/// </summary>
		public static IAssignableGenerl<T> MakeHessianMatrix<T>(this ICostMinimizingFunction<T> function, double epsilonMul = 0.01)
		{
			var matrix = MatrixCreator.Dimensions(function.Parameters.Dim, function.Parameters.Dim).Create<T>((EditCounter)null);
			function.MakeHessianMatrix(matrix, OperationInfo.ConstReal<T>(epsilonMul));
			return matrix;
		}

		#endregion

		#region ModelDataSet

		public static IVector<IModelParameterValue<T>> GetAllParameters<T>(this ICostMinimizingFunction<T> function)
		{
			Checker.NotNull(function, 1);
			// A ModelDataSet supplies its own parameter list; any other function combines its own
			// parameters with those of its sub-results.
			var dataSet = function as ModelDataSet<T>;
			IEnumerable<IModelParameterValue<T>> result = dataSet != null ? dataSet.GetAllParameters()
				: function.SubordinateResults.SelectMany(sub => sub.Parameters).ConcatInFirst(function.Parameters.ToArray());
			// A result that is already a vector is returned as it is. Otherwise duplicates are
			// removed and the rest is sorted by Name into a read-only vector.
			var vector = (result as IVector<IModelParameterValue<T>>) ?? result.Distinct().OrderBy(p => p.Name).ToArray().ToReadOnlyVector();
			return vector;
		}

		#endregion

		#region Model Parameter

		public static string ToStringInformation(this IModelParameter param)
		{
			Checker.NotNull(param, 1);
			// Produces text of the form "Type Name : Usage [target1, target2]".
			string info = string.Concat(param.ParameterType.ToTypeString(), " ", param.Name, " : ", param.Usage, " [", param.CoefficientTargets.Select(target => target.Name).ToSingleString(", "), "]");
			return info;
		}

		public static ModelParameter ToModelParameter(this IModelParameter core)
		{
			var param = ModelParameter.FromCopy(core);
			return param;
		}

		public static ModelParameter ToModelParameter(this string name, Type type, ParameterUsage usage = ParameterUsage.Dummy)
		{
			var param = ModelParameter.FromName(name, type, usage);
			return param;
		}

		public static ModelParameter ToModelParameter(this string name, Type type, ParameterUsage usage, IDataHead target, params IDataHead[] targets)
		{
			// The single target is combined with the params array, and null entries are dropped,
			// so a null target adds nothing.
			var param = ModelParameter.FromName(name, type, usage, targets.ConcatInFirst(target).Where(it => it != null));
			return param;
		}

		public static ModelParameter ToModelParameter(this string name, Type type, IDataHead target, params IDataHead[] targets)
		{
			// With targets but no usage given, the parameter defaults to Coefficient, not to the
			// Dummy default of the name-only overload.
			var param = ToModelParameter(name, type, ParameterUsage.Coefficient, target, targets);
			return param;
		}

		#endregion

		#region Model Variables

		/// <summary>
		/// Binds the variable to one array slot; the index must lie inside the array.
		/// </summary>
		public static ModelVariable<T> ToModelVariable<T>(this T[] array, int index, string name)
		{
			Checker.ArgumentNotNull(name, 1);
			Checker.ArgumentInnerRange(array, index, 1);
			return ModelVariable<T>.Create(name, array, index);
		}

		public static ModelVariable<T> ToModelVariable<T>(this string name, Func<T> getter = null, Action<T> setter = null)
		{
			Checker.ArgumentNotNull(name, 1);
			// Without an array the index is -1, and reads and writes go through the optional
			// getter and setter.
			return ModelVariable<T>.Create(name, null, -1, getter, setter);
		}

		#endregion

		#region Data Head

		public static string Implemention(this IDataHead head)
		{
			// The pattern is greedy, so "x<a><b>" yields the single match "<a><b>".
			string text = head.Name.AllMatchOf("<.+>").Select(m => m.Value).ToSingleString();
			return text;
		}

		public static string ImplementionBaseName(this IDataHead head)
		{
			// The base name is the head's name with the bracketed suffixes removed.
			string text = head.Name.ReplaceByRegexWithoutTags("<.+>", "");
			return text;
		}

		public static DataHead ImplementionBase(this IDataHead head)
		{
			Checker.ArgumentNotNull(head, 1);
			// A name without '<' has nothing to strip, so the head is converted unchanged.
			if (!head.Name.Contains('<')) { return head.ToDataHead(); }
			DataHead build = head.ImplementionBaseName().ToDataHead(head.ValueType);
			return build;
		}

		public static DataHead Implement(this IDataHead head, IModelParameter parameter)
		{
			Checker.ArgumentNotNull(head, 1);
			Checker.ArgumentNotNull(parameter, 1);
			// Appends "<parameterName>", so "y" with parameter "b" becomes "y<b>", with the value
			// type kept.
			DataHead build = (head.Name + "<" + parameter.Name + ">").ToDataHead(head.ValueType);
			return build;
		}

		public static bool IsImplemented(this IDataHead head, IModelParameter parameter)
		{
			Checker.ArgumentNotNull(head, 1);
			Checker.ArgumentNotNull(parameter, 1);
			// Plain substring test for the exact "<name>" suffix anywhere in the head name.
			bool result = head.Name.Contains("<" + parameter.Name + ">");
			return result;
		}

		public static IDataHead Implement(this IDataHead head, FundamentalUnaryFunctions calculation)
		{
			Checker.ArgumentNotNull(head, 1);
			// ReturnAsItIs changes nothing, so the same head instance is returned with no suffix
			// added.
			if (calculation == FundamentalUnaryFunctions.ReturnAsItIs) { return head; }
			DataHead build = (head.Name + "<" + calculation.ToString().Replace(" ", "") + ">").ToDataHead(head.ValueType);
			return build;
		}

		public static FundamentalUnaryFunctions ImplementedCalculation(this IDataHead head)
		{
			Checker.ArgumentNotNull(head, 1);
			// Each "<…>" group is read lazily and parsed as a calculation name, with failures
			// mapped to ReturnAsItIs. The first real calculation wins, e.g. "y<b><Name>" skips
			// "b".
			var implemented = head.Name.AllMatchOf("<([^>]+?)>").Select(m => m.Groups[1].Value.To(FundamentalUnaryFunctions.ReturnAsItIs))
				.Where(calc => calc != FundamentalUnaryFunctions.ReturnAsItIs).FirstOrDefault(FundamentalUnaryFunctions.ReturnAsItIs);
			return implemented;
		}

		#endregion

		#region ParameterUsage

		public static bool IsCoefficient(this ParameterUsage usage)
		{
			// Only the three coefficient usages count as coefficients; every other usage,
			// including unlisted ones, returns false.
			switch (usage)
			{
				default:
					return false;
				case ParameterUsage.Coefficient:
				case ParameterUsage.CoefficientWithError:
				case ParameterUsage.CoefficientErrorValue:
					return true;
			}
		}

		#endregion

		#region Function

		/// <summary>
		/// Sets every parameter to zero and returns the cost at that point. Functions with an inner
		/// estimator compute the zero cost themselves.
		/// </summary>
		public static T CalculateZeroCost<T>(this ICostMinimizingFunction<T> function, bool saveParameterValues = false)
		{
			Checker.NotNull(function, 1);
			T value = OperationInfo.Zero<T>();
			ICostMinimizingFunctionWithInnerEstimator<T> within = function as ICostMinimizingFunctionWithInnerEstimator<T>;
			// Values are saved only on request. Without saveParameterValues the parameters are
			// left at zero after the call.
			var saves = saveParameterValues ? function.Parameters.Select(p => p.Value).ToArray() : null;
			try
			{
				for (int i = 0; i < function.Parameters.Dim; i++)
				{
					function.Parameters[i].Value = value;
				}
				if (within != null) { return within.CalculateZeroCost(); }
				return function.CalculateCost();
			}
			finally
			{
				// Restoring inside finally puts the saved values back even when the cost
				// calculation throws.
				if (saveParameterValues)
				{
					for (int i = 0; i < saves.Length; i++)
					{
						function.Parameters[i].Value = saves[i];
					}
				}
			}
		}

		#endregion

		#endregion
	}
}
