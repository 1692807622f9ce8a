/*
 * Collects items from one expression-tree walk: derived visitors append to DecomposedItems while
 * ExpressionVisitor descends, and the filled list is returned.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace PelsaVan.Linq.Expressions
{
    /// <summary>
    /// 式を訪問しながら、派生クラスが拾った項目を DecomposedItems に順に集めます。
    /// </summary>
    public abstract class ExpressionVisitDecomposer<T> : ExpressionVisitor
    {
        protected LinkedList<T> DecomposedItems { get; private set; }

        /// <summary>
        /// 毎回新しいリストに集めるので、同じインスタンスを繰り返し使えます。
        /// </summary>
        public LinkedList<T> GetDecomposedItems(Expression ex)
        {
            // Set before Visit so the overrides have a list to append to.
            this.DecomposedItems = new LinkedList<T>();
            this.Visit(ex);
            return this.DecomposedItems;
        }
    }
}
