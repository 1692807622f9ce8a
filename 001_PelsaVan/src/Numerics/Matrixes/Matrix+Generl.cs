using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    public abstract partial class Matrix<T>
        : OperatorDefinitionNumbers<Matrix<T>, T>, ISyncCollection, IDimension, ITensor<T>
    {
        /// <summary>
        /// 線形或いは双線形と可逆を確認できないのに長い名前を使いたくないので無名
        /// </summary>
        public abstract partial class Generl
            : Matrix<T>
        {
            #region Basic Matrix property

            /// <summary>
            /// 推奨の継承対象、長い名前が気になる場合、Square を継承したいが正方行列じゃないとき
            /// </summary>
            public new abstract partial class Dim<TDI, TDJ>
                : Matrix<T>.Generl
                where TDI : Dimension.NotStaticOne
                where TDJ : Dimension.NotStaticOne
            {
            }
            #endregion
            /// <summary>
            /// 正方行列は単に Square と書いてください
            /// </summary>
            public abstract partial class Square<TDI> : Matrix<T>.Generl.Dim<TDI, TDI> where TDI : Dimension.NotStaticOne
            {
            }
        }
    }
}
