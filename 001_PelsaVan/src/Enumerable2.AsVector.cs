using PelsaVan.Collections.Generic;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// <see cref="PelsaVan.Collections.Generic.IVector{T}"/>に変換します。
        /// </summary>
        /// <typeparam name="T">ベクトルの要素の型を指定します。</typeparam>
        /// <param name="cast">元になる配列を指定します。</param>
        private static IVector<T> AsVector<T>(T[] cast)
        {
            // Wraps the array rather than copying it, so later writes to the array show through
            // the vector.
            return new VeiledListArray<T>(cast);
        }
        /// <summary>
        /// <see cref="PelsaVan.Collections.Generic.IVector{T}"/>に変換します。
        /// </summary>
        /// <typeparam name="T">ベクトルの要素の型を指定します。</typeparam>
        /// <param name="cast">元になるベクトルを指定します。</param>
        private static IVector<T> AsVector<T>(IVector<T> cast)
        {
            // An existing vector is returned as it is, without wrapping.
            return cast;
        }
    }
}
