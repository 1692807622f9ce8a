/*
 * An attribute that places a method or property on the status strip at a given index, with an
 * optional label. It passes StripPlace.Status and no base indexes to StripItemAttribute.
 */
using System;

namespace PelsaVan.Windows.Forms
{
    /// <summary>メソッドまたはプロパティを、状態ストリップに割り当てるコンポーネントベースの属性です。</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public sealed class StatusStripItemAttribute : StripItemAttribute
    {
        /// <summary>指定した状態ストリップ項目を、状態ストリップの指定したインデックス位置に割り当てるコンポーネントベースの属性を初期化します。</summary>
        /// <param name="index">状態ストリップのインデックス位置。</param>
        public StatusStripItemAttribute(int index)
            : this(index, null)
        {

        }

        /// <summary>指定した状態ストリップ項目を、状態ストリップの指定したインデックス位置に割り当てるコンポーネントベースの属性を初期化します。</summary>
        /// <param name="index">状態ストリップのインデックス位置。</param>
        /// <param name="name">状態ストリップ項目のラベル。</param>
        public StatusStripItemAttribute(int index, string name)
            : base(index, StripPlace.Status, null, null)
        {
            // Set after the base constructor runs. A null name leaves Text null.
            Text = name;
        }
    }
}
