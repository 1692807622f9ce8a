/*
 * Wraps an expression tree as a code value: the constructor rejects null and keeps the tree
 * produced by Expression2.ReplaceConst, and every other member reads that stored tree. Text
 * output, parameter lookup, listing of free parameters and structural equality are each delegated
 * to Expression2, and free parameters are wrapped back into codes through
 * ProgramCoding.FromExpression.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Permissions;

namespace PelsaVan.Numerics {
    using static PelsaVan.ComponentModel.PelsaVanCore;

    using Linq.Expressions;

    /// <summary>プログラミングのソース コードの既定の実装を提供する。</summary>
    public abstract partial class ProgrammingCode : ElementValue<ProgrammingCode> {
        private readonly Expression _ex;


        internal ProgrammingCode(Expression ex) {
            Checker.ArgumentNotNull(ex, 1);

            // Expression returns this rewritten tree, not the argument passed in, so output,
            // comparisons and parameter searches all see the tree after ReplaceConst.
            _ex = Expression2.ReplaceConst(ex);
        }

        /// <summary>このコードを表す式ツリーを取得する。</summary>
        public Expression Expression { get { return _ex; } }

        /// <summary>
        /// プログラミング言語表現を採用した文字列を取得する。
        /// </summary>
        /// <param name="format">表現形式。</param>
        /// <returns>プログラミング言語表現を採用した文字列。</returns>
        public string Representation(ExpressionFormats format) { return Expression2.ToProgrammingCodetionText(Expression, format); }

        /// <summary>指定された変数がプログラムの一部に含まれているかを調べる。</summary>
        /// <typeparam name="TParam">指定された変数の型。</typeparam>
        /// <param name="parameter">調べる変数。</param>
        /// <returns>含まれている場合は <see cref="True"/>、それ以外は <see cref="False"/>。</returns>
        public bool HasParameter<TParam>(ProgrammingParameter<TParam> parameter) {
            Checker.ArgumentNotNull(parameter, 1);
            var has = Expression2.Contains(Expression, parameter.Expression);
            return has;
        }

        /// <summary>このプログラムのソースコードに含まれている変数を、出現箇所の順で取得する。</summary>
        public ProgrammingCode[] GetFreeParameters() {
            var parameters = Expression2.GetParameterList(Expression).Select(p => ProgramCoding.FromExpression(p)).ToArray();
            return parameters;
        }

        /// <summary>
        /// プログラミング言語の式オブジェクトを、文字列として表示します。
        /// </summary>
        /// <returns>現在のオブジェクトを表す文字列。</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:外部から表示されるすべてのメソッドで、引数の有効性を検査してください")]
        public sealed override string ToString() {
            return Representation(ExpressionFormats.None);
        }

        /// <summary>
        /// コードオブジェクトを比較し、
        /// それらが等しいかどうかを示す値を返します。
        /// </summary>
        /// <param name="other">評価の対象の場所にある、別のコードオブジェクト。</param>
        /// <returns>等しい場合は真、それ以外は偽。</returns>
        public override bool Equals(ProgrammingCode other) {
            // Codes of different runtime subclasses are never equal, even when their trees match.
            if(other == null || GetType() != other.GetType()) return false;

            var result = Expression2.Equals(Expression, other.Expression);
            return result;
        }

        /// <summary>
        /// ハッシュ コード値を返します。
        /// </summary>
        /// <returns>ハッシュ コード値。</returns>
        public override int GetHashCode() {
            // The hash mixes the runtime type's hash with the number of items Decompose returns,
            // not with the tree's contents.
            return GetType().GetHashCode() ^ Expression.Decompose().Count;
        }
    }
}
