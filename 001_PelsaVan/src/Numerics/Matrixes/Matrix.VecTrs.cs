using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    public abstract partial class Matrix<T>
        : OperatorDefinitionNumbers<Matrix<T>, T>, ISyncCollection, IDimension, ITensor<T>
    {
        /// <summary>
        /// 列ベクトルは単に Vector と書いてください、
        /// </summary>
        public abstract partial class Vector : Matrix<T>, IKeyValueCollection<int, T>
        {
            #region Basic Matrix property

            /// <summary>
            /// 列ベクトルは単に Vector と書いてください、
            /// </summary>
            public abstract partial class Dim<TDI>
                : Vector
                where TDI : Dimension.NotStaticOne
            {
            }
            #endregion
        }
        /// <summary>
        /// 行ベクトルは単に VecTrs と書いてください
        /// </summary>
        public abstract partial class VecTrs
            : Matrix<T>
        {

            #region Basic Matrix property
            
            /// <summary>
            /// 行ベクトルは単に VecTrs と書いてください
            /// </summary>
            public abstract partial class Dim<TDJ>
                : Matrix<T>.VecTrs
                where TDJ : Dimension.NotStaticOne
            {
            }
            #endregion
        }
    }
}
