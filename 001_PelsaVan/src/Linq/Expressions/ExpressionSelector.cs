namespace PelsaVan.Linq.Expressions
{
    partial class ExpressionSelector<T>
    {
        /// <summary>
        /// 派生クラスが扱わない種類の式に対して各ハンドラーが返す値。既定では default(T)。
        /// </summary>
        protected virtual T Default { get { return default(T); } }
    }
}
