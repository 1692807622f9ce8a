/*
 * Holds one lazily created instance of T for each closed type, shared by every subclass using that
 * T. The first read of ItemCore creates it with CreateInstance under a lock on typeof(T), testing
 * the flag both before and after taking the lock. Assigning ItemCore stores a value and stops any
 * later automatic creation.
 */
namespace PelsaVan.ComponentModel
{
    using System;
    using static PelsaVan.ComponentModel.PelsaVanCore;
    using PelsaVan.Reflection;

    /// <summary>
    /// 表示仝域物件
    /// </summary>
    /// <typeparam name="T">
    /// 具有預設空參數存取子的類型，以參照式定義位置儲存。
    /// </typeparam>
    [Serializable]
    public abstract class StaticInstance<T> : NonElement where T : class
    {
        /// <summary>
        /// Static fields exist once per StaticInstance&lt;T&gt;, so each T has its own flag and
        /// item.
        /// </summary>
        private static bool __try_new = true;
        private static T __item;

        /// <summary>
        /// 存取儲存在內部的物件實體，
        /// 在為虛的參數下自動存取類型 <typeparamref name="T"/> 的預設實作值。
        /// </summary>
        protected static T ItemCore
        {
            get
            {
                if (__try_new)
                {
                    lock (typeof(T))
                    {
                        if (__try_new)
                        {
                            // The flag is cleared after creation. If CreateInstance throws,
                            // creation is never retried and the item stays null.
                            try
                            {
                                __item = (T)typeof(T).CreateInstance();
                            }
                            finally
                            {
                                __try_new = false;
                            }
                        }
                    }
                }
                return __item;
            }
            set
            {
                lock (typeof(T))
                {
                    __try_new = false;
                    // Null leaves the stored item as it was, but the flag is still cleared, so
                    // assigning null before the first read keeps ItemCore null.
                    __item = value ?? __item;
                }
            }
        }

        /// <summary>
        /// 取得是否會在下次引用時建立物件，
        /// </summary>
        protected static bool TryMakeNewInstance
        {
            get { return __try_new; }
        }

        protected static bool ItemCoreIsNull
        {
            get { return __item == null; }
        }

        #region object members

        public override string ToString()
        {
            return ToTypeString();
        }

        #endregion object members
    }


}
