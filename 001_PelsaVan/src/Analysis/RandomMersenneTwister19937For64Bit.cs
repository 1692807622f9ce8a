/*
 * Produces pseudorandom 64-bit integers with the 64-bit Mersenne Twister: a 312-word ulong state
 * is seeded from one value or from a key array, regenerated as a whole once all 312 words are
 * used, and each output word is tempered with shifts and masks before being returned as a long.
 * _mti counts the words used from the current block and starts at 312, so the first NextInt64 call
 * regenerates the state before reading.
 */
using System;

namespace PelsaVan.Analysis
{
    #region RandomMersenneTwister19937For64Bit

    public class RandomMersenneTwister19937For64Bit : RandomPelsaVanCore
    {
        private const int __bits = 64;
        private const uint __n = 312;
        private const uint __m = 156;
        private const int __nmm = 156;
        private const ulong __matrix_a = 0xB5026F5AA96619E9uL;
        private const ulong __upper_mask = 0xFFFFFFFF80000000uL;
        private const ulong __lower_mask = 0x7FFFFFFFuL;
        private const ulong __value_b = 0x5851F42D4C957F2DuL;
        private const ulong __value_c = 3935559000370003845uL;
        private const ulong __value_d = 2862933555777941757uL;
        private const ulong __value_default_1 = 5489uL;
        private const ulong __value_default_2 = 19650218uL;

        /// <summary>
        /// Joins the upper bits of word i with the lower bits of the next word, wrapping to word 0
        /// after the last, then shifts right once and XORs in __matrix_a when the joined value is
        /// odd.
        /// </summary>
        private ulong YMag01(int i)
        {
            ulong index = (_mt[i] & __upper_mask) | (_mt[(i + 1) % __n] & __lower_mask);
            return (index >> 1) ^ ((index & 1L) == 0L ? 0L : __matrix_a);
        }
        private void Initialize(ulong seed)
        {
            _mt[0] = seed;
            for (uint i = 1; i < __n; i++)
            {
                // Each word is derived from the previous one and its index, so a given seed always
                // yields the same state.
                _mt[i] = seed = __value_b * (seed ^ (seed >> 62)) + i;
            }
        }
        private void Initialize(long[] initialKeys)
        {
            Checker.ArgumentNotNull(initialKeys);
            // Array seeding starts from the fixed single-seed state, then mixes the keys in over
            // max(312, key count) steps, cycling through the keys and adding the key index.
            Initialize(__value_default_2);
            ulong i = 1, index = 0, d;
            for (d = Math.Max(__n, (ulong)initialKeys.Length); d > 0; d--)
            {
                _mt[i] = (_mt[i] ^ ((_mt[i - 1] ^ (_mt[i - 1] >> 62)) * __value_c)) + unchecked((ulong)initialKeys[index]) + index;

                i++;
                index++;

                if (i >= __n)
                {
                    // When i passes the last word, that word is copied to word 0 and filling
                    // restarts at 1, so the mixing keeps going around the array.
                    _mt[0] = _mt[__n - 1];
                    i = 1;
                }
                if (index >= unchecked((ulong)initialKeys.Length))
                {
                    index = 0;
                }
            }
            // A second pass of 311 steps mixes the state again without the keys, subtracting the
            // position.
            for (d = __n - 1; d > 0; d--)
            {
                _mt[i] = (_mt[i] ^ ((_mt[i - 1] ^ (_mt[i - 1] >> 62)) * __value_d)) - i;

                i++;

                if (i >= __n)
                {
                    _mt[0] = _mt[__n - 1];
                    i = 1;
                }
            }

            // Word 0 gets only its top bit set, so the state has at least one nonzero word.
            _mt[0] = 0x8000000000000000uL;
        }

        private uint _mti = __n;
        private readonly ulong[] _mt = new ulong[__n];

        public RandomMersenneTwister19937For64Bit()
        {
            Initialize(unchecked((ulong)DateTime.Now.GetHashCode()));
        }
        public RandomMersenneTwister19937For64Bit(long seed)
        {
            // A seed of 0 is replaced by the default 5489, so seeds 0 and 5489 give the same
            // sequence.
            Initialize(seed == 0 ? __value_default_1 : unchecked((ulong)seed));
        }
        public RandomMersenneTwister19937For64Bit(params long[] initialKeys)
        {
            Initialize(initialKeys);
        }

        /// <summary>
        /// Calculate random 64­bit integer in [­2^63, 2^63 - 1] interval
        /// </summary>
        public sealed override long NextInt64()
        {
            int i, j;
            if (_mti >= __n)
            {
                // The first 156 words mix with the words 156 ahead; the rest mix with the words
                // 156 behind, which already hold this block's new values.
                for (i = 0; i < __nmm; i++)
                {
                    _mt[i] = _mt[i + __m] ^ YMag01(i);
                }
                for (j = __nmm; j < __n; j++)
                {
                    _mt[j] = _mt[j - __nmm] ^ YMag01(j);
                }

                _mti = 0;
            }

            // Tempering works on a local copy, so the state array keeps the untempered word.
            ulong x = _mt[_mti++];
            x ^= (x >> 29) & 0x5555555555555555uL;
            x ^= (x << 17) & 0x71D67FFFEDA60000uL;
            x ^= (x << 37) & 0xFFF7EEE000000000uL;
            x ^= (x >> 43);

            // The cast keeps all 64 bits, so words with the top bit set come out negative.
            return unchecked((long)x);
        }
    }

    #endregion

}
