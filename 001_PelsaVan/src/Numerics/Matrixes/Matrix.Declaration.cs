using PelsaVan.Collections.Generic;
namespace PelsaVan.Numerics.Matrixes
{
    #region partial Class

    /// <summary>
    /// 固定値や動的配列などを実装した行列を表します。
    /// </summary>
    /// <typeparam name="T">要素の型です。</typeparam>
    public abstract partial class Matrix<T> : OperatorDefinitionNumbers<Matrix<T>, T>, ISyncCollection
    {
    }
    #endregion
}
