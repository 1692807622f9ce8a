/*
 * Exposes the logo icon and bitmap stored in MYResource, looking each one up by key on every
 * property read and casting it to Icon or Bitmap. The Equals and ReferenceEquals members only
 * forward to object's statics.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace PelsaVan.Resources
{
    /// <summary>「この環境」のロゴのリソースを提供します。</summary>
    public static class Logo
    {
        #region Equals and ReferenceEquals

        /// <summary>インスタンスが等しいかを評価します。単なる完全一致ではなく、値による等価評価がされます。</summary>
        /// <param name="objA">比較する参照です。</param>
        /// <param name="objB">比較する参照です。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        /// <summary>参照が等しいか評価します。</summary>
        /// <param name="objA">比較する参照です。</param>
        /// <param name="objB">比較する参照です。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }
        #endregion

        #region Resours item

        /// <summary>アイコンを取得します。</summary>
        public static Icon Icon
        {
            get
            {
                // The resource manager returns null for a key it lacks, so the result here is null
                // in that case. A stored object of another type makes the cast throw
                // InvalidCastException.
                return (Icon)MYResource.GetObject("PelsaVanLogo.Icon");
            }
        }

        /// <summary>画像を取得します。</summary>
        public static Bitmap Image
        {
            get
            {
                return (Bitmap)MYResource.GetObject("PelsaVanLogo.Image");
            }
        }

        #endregion
    }
}
