/*
 * Computes the discrete Fourier transform directly, summing TwiddleFactor(n*k, N) times f[n] for
 * each output k, N² terms in all; the inverse negates the exponent and divides each output by N.
 */
using System.Linq;
using System;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis
{
	internal static partial class FourierTransformCore<T> where T : IEquatable<T>
	{
		public static T[] IFFT(T[] f)
		{
			var NN = f.Length;
			return FFT(f, -1).Select<T, T>(NFk => __f.div(NFk, __f.cast(NN))).ToArray();
		}

		/// <summary>
		/// 離散フーリエ変換を行います。
		/// 入出力のインデックスは０を基準とします。
		/// </summary>
		/// <param name="f">入力として与えるデータの列。</param>
		/// <returns>出力列。</returns>
		public static T[] FFT(T[] f)
		{
			return FFT(f, +1);
		}

		/// <summary>
		/// 離散フーリエ変換を行います。
		/// </summary>
		private static T[] FFT(T[] f, double inv)
		{
			var N = f.Length;
			var zero = default(T);
			// inv is +1 or -1 and only sets the exponent's sign.
			return Enumerable.Range(0, N).Select(k => f.Select((fn, n) => __f.mul(TwiddleFactor((int)(inv * n * k), N), fn)).Aggregate(zero, __f.add)).ToArray();
		}
	}
}
