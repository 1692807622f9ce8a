/*
 * Random subclasses whose integer, byte and floating results all derive from one abstract 64-bit
 * source, NextInt64. One implementation is an xorshift generator and the other is an MT19937
 * Mersenne Twister. The base passes seed 0 to Random and seals Sample to return 0, because the
 * public draw methods it overrides use NextInt64 instead. The Mersenne Twister keeps a 624-word
 * table that is refilled in one pass whenever its read index reaches the end. Its Next takes 32
 * bits directly rather than going through NextInt64.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.Reflection;

namespace PelsaVan.Analysis
{
	public abstract class RandomPelsaVanCore : Random
	{
		public abstract long NextInt64();
		protected RandomPelsaVanCore()
			: base(0)
		{
		}

		sealed protected override double Sample()
		{
			return 0;
		}

		public override int Next()
		{
			// Masking with int.MaxValue keeps the low 31 bits, so the result is never negative.
			return (int)(NextInt64() & int.MaxValue);
		}

		public sealed override int Next(int maxValue)
		{
			// For example, Next() = 123 with maxValue 10 gives 3.
			return Math.Abs(this.Next()) % maxValue;
		}

		public sealed override int Next(int minValue, int maxValue)
		{
			return Math.Abs(this.Next()) % (maxValue - minValue) + minValue;
		}

		public sealed override void NextBytes(byte[] buffer)
		{
			Checker.ArgumentNotNull(buffer);
			// Each full 8-byte block takes one NextInt64, low byte first. The remaining Length % 8
			// bytes come from one more draw.
			int bufLenDiv8 = buffer.Length / 8;
			for (int i = 0; i < bufLenDiv8; i++)
			{
				long l = this.NextInt64();
				for (int j = (i + 1) * 8, k = i * 8; k < j; ++k)
				{
					buffer[k] = (byte)(l & byte.MaxValue);
					l >>= 8;
				}
			}
			{
				var l = this.NextInt64();
				for (int k = bufLenDiv8 * 8; k < buffer.Length; ++k)
				{
					buffer[k] = (byte)(l & byte.MaxValue);
						l >>= 8;
				}
			}
		}

		public sealed override double NextDouble()
		{
			// Putting 52 random mantissa bits under the exponent of 1.0 gives an IEEE 754 double
			// in [1, 2). Subtracting 1 maps it to [0, 1).
			long bits =
				(NextInt64() & 0x000FFFFFFFFFFFFF)
				| 0x3FF0000000000000;
			return BitConverter.Int64BitsToDouble(bits) - 1;
		}


		public override string ToString()
		{
			return this.GetType().ToTypeString();
		}
	}

	public class RandomXOr128 : RandomPelsaVanCore
	{

		/// <summary>
		/// RandomXor128を初期化します。
		/// </summary>
		public RandomXOr128()
		{
		}

		/// <summary>
		/// The starting state is fixed, so every new instance produces the same sequence.
		/// </summary>
		long x = 123456789;
		long y = 362436069;
		long z = 521288629;
		long w = 88675123;


		/// <summary>
		/// 整数型の乱数を返します。
		/// </summary>
		public sealed override long NextInt64()
		{
			long t = x ^ (x << 11);
			x = y;
			y = z;
			z = w;
			long nextInt32 = ((w ^ (w >> 19)) ^ (t ^ (t >> 8)));
			w = nextInt32;
			return nextInt32;
		}
	}

	public class RandomMersenneTwister19937 : RandomPelsaVanCore
	{
		private const int __bits = 32;
		private const uint __n = 624;
		private const uint __m = 397;
		private const int __nmm = 227;
		private const uint __matrix_a = 2567483615u;
		private const uint __upper_mask = 2147483648u;
		private const uint __lower_mask = 2147483647u;
		private const uint __value_b = 1812433253u;
		private const uint __value_c = 1664525u;
		private const uint __value_d = 1566083941u;
		private const uint __value_default_1 = 5489u;
		private const uint __value_default_2 = 19650218u;

		/// <summary>
		/// Starting at __n makes the first NextUInt32 fill the table before it reads from it.
		/// </summary>
		private uint _mti = __n;
		private readonly uint[] _mt = new uint[__n];

		/// <summary>
		/// インスタンスを生成します
		/// </summary>
		public RandomMersenneTwister19937()
		{
			Initialize((uint)DateTime.Now.GetHashCode());
		}
		/// <summary>
		/// seedを指定してインスタンスを生成します
		/// </summary>
		/// <param name="seed"></param>
		public RandomMersenneTwister19937(int seed)
		{
			// A seed of 0 is replaced by __value_default_1.
			Initialize(seed == 0 ? __value_default_1 : (uint)seed);
		}
		/// <summary>
		/// 初期配列を指定してインスタンスを生成します
		/// </summary>
		/// <param name="initialKeys"></param>
		public RandomMersenneTwister19937(params int[] initialKeys)
		{
			this.Initialize(initialKeys);
		}

		private uint YMag01(int i)
		{
			// Joins the top bit of word i with the lower 31 bits of the next word, wrapping at
			// __n. It then shifts right and XORs in __matrix_a when the joined value is odd.
			var a = _mt[i] & __upper_mask | _mt[(i + 1) % __n] & __lower_mask;
			return (a >> 1) ^ (((a & 0x1U) == 0U) ? 0U : __matrix_a);
		}
		private void Initialize(uint seed)
		{
			_mt[0] = seed;
			for (uint i = 1; i < __n; i++)
				_mt[i] = seed = (__value_b * (seed ^ (seed >> 30))) + i;
		}

		private void Initialize(int[] initialKeys)
		{
			Checker.ArgumentNotNull(initialKeys);
			Initialize(__value_default_2);
			uint i = 1;
			uint j = 0;
			// Mixes for at least __n steps, and for more when the key array is longer. i wraps to
			// 1 after the last word is copied into slot 0, and j cycles through the keys.
			uint k = __n > initialKeys.Length
				? __n : (uint)initialKeys.Length;
			for (; k > 0; --k)
			{
				_mt[i] = (_mt[i]
						^ ((_mt[i - 1] ^ (_mt[i - 1] >> 30)) * __value_c))
					+ (uint)initialKeys[j] + j;
				++i;
				++j;
				if (i >= __n) { _mt[0] = _mt[__n - 1]; i = 1; }
				if (j >= initialKeys.Length) j = 0;
			}

			for (k = __n - 1; k > 0; --k)
			{
				_mt[i] = ((_mt[i]
						^ (((_mt[i - 1]) ^ (_mt[i - 1] >> 30)) * __value_d)) - i);
				++i;
				if (i >= __n) { _mt[0] = _mt[__n - 1]; i = 1; }
			}
			// After both mixing passes, slot 0 is set to the top bit alone.
			_mt[0] = __upper_mask;
		}
		/// <summary>
		/// 整数型の乱数を返します
		/// </summary>
		/// <returns></returns>
		public sealed override int Next()
		{
			return (int)(NextUInt32() & __lower_mask);
		}

		private uint NextUInt32()
		{
			if (_mti >= __n)
			{
				int k;
				// In the second loop, k - __nmm equals k + __m - __n, so it reads words the first
				// loop has already regenerated.
				for (k = 0; k < __nmm; ++k) _mt[k] = _mt[k + __m] ^ YMag01(k);
				for (k = __nmm; k < __n; ++k) _mt[k] = _mt[k - __nmm] ^ YMag01(k);
				_mti = 0;
			}
			var y = _mt[_mti++];
			// These shifts and masks spread the bits of the table word before it is returned.
			y ^= (y >> 11);
			y ^= (y <<  7) & 2636928640u; // 0x9d2c5680
			y ^= (y << 15) & 4022730752u; // 0xefc60000
			y ^= (y >> 18);
			return y;
		}

		/// <summary>
		/// 64bitの符号付き整数型の乱数を返します
		/// </summary>
		/// <returns></returns>
		public sealed override long NextInt64()
		{
			// The first draw fills the high 32 bits and the second fills the low 32 bits.
			return
				((long)this.NextUInt32() << __bits & unchecked((long)0xFFFFFFFF00000000)) |
				(this.NextUInt32() & (long)0xFFFFFFFF);
		}
	}
}
