/*
 * Exposes the seven player button images as static properties: play, stop, pause, next, back, fast
 * forward and fast reverse. Each property looks up its own key in MYResource on every access and
 * casts the result to Image. The Equals and ReferenceEquals methods only forward to object.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace PelsaVan.Resources
{
    /// <summary>再生ボタンで使用する Imageのリソースを提供します。</summary>
    public static class PlayerImages
    {
        #region Equals and ReferenceEquals

        /// <summary>インスタンスが等しいかを評価します。単なる完全一致ではなく、値による等価評価がされます。</summary>
        /// <param name="objA">比較する参照です。</param>
        /// <param name="objB">比較する参照です。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool Equals(object objA, object objB)
        {
            // Returns true for the same reference or two nulls, and otherwise the result of
            // objA.Equals(objB).
            return object.Equals(objA, objB);
        }

        /// <summary>参照が等しいか評価します。</summary>
        /// <param name="objA">比較する参照です。</param>
        /// <param name="objB">比較する参照です。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            // Forwards unchanged to object.ReferenceEquals.
            return object.ReferenceEquals(objA, objB);
        }
        #endregion


        #region Resours item

        /// <summary>再生ボタンのリソースを取得します。</summary>
        public static Image Play
        {
            get
            {
                // Each key is Player, then the button name, then .Image. A missing key yields null
                // rather than an exception.
                return (Image)MYResource.GetObject("PlayerPlay.Image");
            }
        }

        /// <summary>停止ボタンのリソースを取得します。</summary>
        public static Image Stop
        {
            get
            {
                return (Image)MYResource.GetObject("PlayerStop.Image");
            }
        }

        /// <summary>一時停止ボタンのリソースを取得します。</summary>
        public static Image Pause
        {
            get
            {
                return (Image)MYResource.GetObject("PlayerPause.Image");
            }
        }

        /// <summary>次ボタンのリソースを取得します。</summary>
        public static Image Next
        {
            get
            {
                return (Image)MYResource.GetObject("PlayerNext.Image");
            }
        }

        /// <summary>前ボタンのリソースを取得します。</summary>
        public static Image Back
        {
            get
            {
                return (Image)MYResource.GetObject("PlayerBack.Image");
            }
        }

        /// <summary>早送りボタンのリソースを取得します。</summary>
        public static Image FastForward
        {
            get
            {
                return (Image)MYResource.GetObject("PlayerFastForward.Image");
            }
        }

        /// <summary>早戻しボタンのリソースを取得します。</summary>
        public static Image FastReverse
        {
            get
            {
                // The cast throws InvalidCastException if the stored object is not an Image.
                return (Image)MYResource.GetObject("PlayerFastReverse.Image");
            }
        }
        #endregion
    }
}
