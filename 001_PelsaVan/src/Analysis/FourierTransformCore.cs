/*
 * Computes discrete Fourier transforms of vectors whose element type T supports complex values
 * through OperationInfo. Dft sums every term directly. Fft transforms in place with radix-2
 * butterflies and then reorders the indexes. Both get their twiddle factors from TwiddleFactor,
 * which caches each (nk, N) result in a static dictionary shared by every call for the same T.
 * Inverse transforms flip the sign of the exponent and divide by the length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.Collections.Generic;
using PelsaVan.Numerics.Matrixes;
namespace PelsaVan.Analysis
{
	internal static partial class FourierTransformCore<T>
		where T : IEquatable<T>
	{
		private static readonly T __m2j_pi;
		private static readonly OperationInfo<T>.FunctionsSet __f;

		/// <summary>
		/// Fails through Checker.StateTrue unless the operation info for T converts to complex. The
		/// stored constant is built from two parts, the second being -2π, so TwiddleFactor yields
		/// exp(-2πj·nk/N).
		/// </summary>
		static FourierTransformCore()
		{
			__f =
				OperationInfo.GetFunctions<T>(true, true, false, true);
			var ci = __f.Info as PelsaVan.Numerics.IComplexConverter<T>;
			Checker.StateTrue(ci != null);
			var ct = ci.Cast;
			Checker.StateTrue(ct != null);
			__m2j_pi = ct.FromParts(__f.x0, __f.mul(__f.cast(-2), __f.Info.ConstPI()));
		}

		private static T TwiddleFactor(int nk, int N)
		{
			T result;
			Indexes2 x = new Indexes2(nk, N);
			if (__w.TryGetValue(x, out result))
				return result;
			__w[x] = result =
				__f.exp(__f.div(__f.mul(__m2j_pi, __f.cast(nk)), __f.cast(N)));
			return result;
		}

		public static IVector<T> Dft(IEditableVector<T> f, bool inverse)
		{
			var inv = inverse ? -1 : 1;
			var N = f.Dim;
			var zero = __f.x0;
			// Output k is the sum over n of f[n]·W(±n·k, N), so the work grows with N².
			var result = Enumerable.Range(0, N).Select(k =>
				((IEnumerable<T>)f).Select((T fn, int n) => __f.mul(TwiddleFactor(inv * n * k, N), fn)).Aggregate(zero, __f.add)
				);
			if (inverse)
			{
				var dN = __f.cast(N);
				result = result.Select(NFk => __f.div(NFk, dN));
			}
			return result.ToVectorCache();
		}

		/// <summary>
		/// Stages run from span 2^N down to 2. For 8 elements the pairs are first (j2, j2+4), then
		/// (j2, j2+2) inside each half, then neighbours. The sum stays at jp and the twiddled
		/// difference goes to jq.
		/// </summary>
		public static int Fft(IEditableVector<T> f2F, bool inverse)
		{
			var inv = inverse ? -1 : 1;
			var N = BitLogic.Log2(f2F.Dim);
			var pow2N = 1 << N;
			for (uint i = (uint)N; i > 0; --i)
			{
				var iSquard = 1 << (int)i;
				var iSquardHalf = iSquard >> 1;
				var iPow2NToID2 = ((uint)pow2N >> (int)i) << 1;
				for (int j2 = 0; j2 < iSquardHalf; ++j2)
				{
					var twiddleFactor = FourierTransformCore<T>.TwiddleFactor(inv * j2, iSquard);
					for (int j = 0; j < iPow2NToID2; j += 2)
					{
						var jp = j2 + iSquardHalf * j;
						var jq = jp + iSquardHalf;
						var product = __f.mul(twiddleFactor, __f.sub(f2F[jp], f2F[jq]));
						((IEditableKeyValueCollection<int, T>)f2F)[jp] = __f.add(f2F[jp], f2F[jq]);
						((IEditableKeyValueCollection<int, T>)f2F)[jq] = product;
					}
				}
			}
			// The partner index e is the BitExchange result shifted right by 31 - N. Swapping only
			// when i2 < e moves each pair once instead of swapping it back.
			for (int i2 = 0; i2 < pow2N; ++i2)
			{
				int e = BitLogic.BitExchange(i2 << 1);
				e >>= 31 - N;
				if (i2 >= e)
					continue;
				TypeInference.Swap(f2F, i2, e);
			}
			if (inverse)
			{
				var d2N = __f.cast(pow2N);
				for (int i2 = 0; i2 < pow2N; i2++)
					((IEditableKeyValueCollection<int, T>)f2F)[i2] = __f.div(f2F[i2], d2N);
			}
			// The return value is the power-of-two length the transform actually used.
			return pow2N;
		}

		private static readonly Dictionary<Indexes2, T> __w = new Dictionary<Indexes2, T>();
	}
}
