using System;

namespace PelsaVan.Numerics {

    public abstract partial class Complex<TComplex, T> {
        private readonly T _real;
        private readonly T _image;

        /// <summary>無効な複素数。</summary>
        public static readonly TComplex Invalid;
        /// <summary>虚数単位 i。</summary>
        public static readonly TComplex I;
    }
}
