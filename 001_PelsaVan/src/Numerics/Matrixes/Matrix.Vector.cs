using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    partial class Matrix<T>
    {
        #region ! Matrix<T>.Vector

        /// <summary>
        /// <para>A matrix that defines a matrix based on a vector.</para>
        /// <para>Scalar数の1xN次元ベクトル列ベクトルを主体とした抽象クラス。</para>
        /// </summary>
        public abstract partial class Vector : Matrix<T>, IKeyValueCollection<int, T>, IKeyCollection<int>
        {
            #region !! Dim<TDI> -------------------------------------------------------------------------------------------

            /// <summary>
            /// <para>N次元ベクトルを主体とした行列を定義する抽象クラス。</para>
            /// </summary>
            public abstract partial class Dim<TDI> : Vector
                where TDI : Dimension.NotStaticOne
            {
            }

            #endregion // Dim<TDI>
        }
        #endregion // Matrix<T>.Vector
    }
}
