/*
 * Provides numeric helpers: a wrapper that feeds per-(name, index) selectors to Arrange, linear
 * interpolation and its inverse computed through OperationInfoDouble arithmetic, and Calc, which
 * divides a sum of absolute tensor values by a complex sum taken from a PCA result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis
{
	public static partial class StatisticalExtensions
	{
		public static IEnumerable<IEnumerable<IEnumerable<TSource>>> ArrangeByTensorRange<TSource, T>(this IEnumerable<TSource> source, int[] tensorRange, Func<TSource, string, int, T> valuesSelector, Func<string, int, StatisticalAggregator> factory = null)
		{
			// Curries the three-argument selector into the factory Arrange expects: one record
			// selector per name and index.
			return source.Arrange<TSource, T>(tensorRange, (name, i) => (rec => valuesSelector.Invoke(rec, name, i)), factory);
		}

		/// <summary>
		/// Example: Lerp(0.25, 10, 20) = 10 + 0.25 × (20 − 10) = 12.5, and InvLerp(12.5, 10, 20)
		/// returns 0.25; when max equals min, InvLerp's divisor is zero.
		/// </summary>
		public static double Lerp(double time, double min, double max) => PelsaVan.ComponentModel.OperationInfoDouble.Info.Add(min, PelsaVan.ComponentModel.OperationInfoDouble.Info.Mul(time, PelsaVan.ComponentModel.OperationInfoDouble.Info.Sub(max, min)));

		public static double InvLerp(double value, double min, double max) => PelsaVan.ComponentModel.OperationInfoDouble.Info.Div(PelsaVan.ComponentModel.OperationInfoDouble.Info.Sub(value, min), PelsaVan.ComponentModel.OperationInfoDouble.Info.Sub(max, min));

		public static Complex<T> Calc<T>(this Tensor<T> x, Tensor<T> y, Tensor<T> w, PCAResult<T> pca_result) where T : System.IEquatable<T>
		{
			var info = Info<T>.Info;
			var zero = info.zero;
			var complex_info = Info<T>.ComplexInfo;
			var complex_vec = pca_result.Vectors;

			// Indexes x over w's first dimension, so x must be at least that long; invalid
			// absolute values count as zero.
			var numerator =
				w.TensorDim(0).Range().Select(i => info.Abs(x[i])).Select(r => complex_info.FromParts(info.IsValid(r) ? r : zero, zero)).FoldBackward((left, right) => complex_info.Add(left, right));
			// Real parts come from column 0 of the PCA vectors, imaginary parts from each vector's
			// Imaginary.
			var denominator =
				complex_vec.Column(0).Select((r, i) => new Complex<T>(r, complex_vec[i].Imaginary)).FoldBackward((left, right) => complex_info.Add(left, right));

			return complex_info.Div(numerator, denominator);
		}
	}
}
