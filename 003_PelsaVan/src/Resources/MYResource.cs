/*
 * Loads objects by name from the resources bound to this type, for the Logo and PlayerImages
 * properties.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace PelsaVan.Resources
{
    static class MYResource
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

        #region Resource item

        /// <summary>
        /// The manager is created once, when the class is first used, and every lookup shares it.
        /// It finds its resources through this type.
        /// </summary>
        static readonly ComponentResourceManager __resources = new ComponentResourceManager(typeof(MYResource));

        public static object GetObject(string name)
        {
            // Returns null for a name that the resources lack, so each caller's cast yields null
            // rather than throwing.
            return __resources.GetObject(name);
        }
        #endregion
    }
}
