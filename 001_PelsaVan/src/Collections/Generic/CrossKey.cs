namespace PelsaVan.Collections.Generic
{
    using System;
    using static PelsaVan.ComponentModel.PelsaVanCore;

    #region CachedOf

    /// <summary>
    /// 十字索引鍵，實作 <see cref="IComparable{T}"/>。
    /// </summary>
    /// <typeparam name="TOuterKey"> 外部索引鍵類型。此類型可排序。 </typeparam>
    /// <typeparam name="TInnerKey"> 內部索引鍵類型。此類型可排序。 </typeparam>
    [Serializable]
    public sealed class CrossKey<TOuterKey, TInnerKey> : PelsaVan.ComponentModel.PelsaVanCore.ElementValue<CrossKey<TOuterKey, TInnerKey>>, IComparable<CrossKey<TOuterKey, TInnerKey>>
    {
        private readonly TOuterKey _outer;
        /// <summary>
        /// 小型的索引鍵。此索引鍵可比較。
        /// </summary>
        private readonly TInnerKey _inner;

        static CrossKey()
        {
            // Checked once per closed generic type: if either key type has no comparison support,
            // the first use of this type fails, not a later compare.
            Checker.ArgumentTrue(OperationInfo<TOuterKey>.Info != null);
            Checker.ArgumentTrue(OperationInfo<TInnerKey>.Info != null);
        }

        /// <summary>
        /// 建立 <see cref="CrossKey{TOuterKey, TInnerKey}"/> 的新執行個體。此索引鍵可進行比較。
        /// </summary>
        /// <param name="outer"> 大型的索引鍵。 </param>
        /// <param name="inner"> 小型的索引鍵。 </param>
        public CrossKey(TOuterKey outer, TInnerKey inner)
        {
            _outer = outer;
            _inner = inner;
        }

        /// <summary>
        /// 取得大型的索引鍵。
        /// </summary>
        public TOuterKey Outer
        {
            get { return _outer; }
        }

        /// <summary>
        /// 小型的索引鍵。此索引鍵可比較。
        /// </summary>
        public TInnerKey Inner
        {
            get { return _inner; }
        }

        #region IComparable<CrossKey<T>> members

        /// <summary>
        /// 比較目前執行個體是否低於另一個指定的索引鍵順序與相對位置。
        /// </summary>
        /// <param name="other"> 另一個指定的索引鍵。 </param>
        /// <returns> 目前執行個體與 other 的大小關係指示。 <br />
        /// 一、零 (0): 這個執行個體位於 other 的相對順序中的相同位置。 <br />
        /// 二、小於零：這個執行個體低於 other。 <br />
        /// 三、大於零：這個執行個體高於 other。 </returns>
        public int CompareTo(CrossKey<TOuterKey, TInnerKey> other)
        {
            // A null other sorts after every key, so this instance always reports itself lower
            // than null.
            if (other == null) { return -1; }
            // The outer key decides the order; the inner key is looked at only when the outer keys
            // tie. (1,9) sorts before (2,0).
            var r = OperationInfo<TOuterKey>.Info.Compare(_outer, other._outer);
            if (r != 0) { return r; }
            r = OperationInfo<TInnerKey>.Info.Compare(_inner, other._inner);
            return r;
        }

        /// <summary>
        /// 指示其他類型是否為等號。如果類型的參數相等，則傳回 true；否則為 false。
        /// </summary>
        /// <param name="other">另一個類型。</param>
        public sealed override bool Equals(CrossKey<TOuterKey, TInnerKey> other)
        {
            // Equality goes through the same OperationInfo helpers as CompareTo, so keys that
            // compare as 0 should also be equal here.
            if (other == null) { return false; }
            var result = OperationInfo<TOuterKey>.Info.Equals(_outer, other._outer)
                && OperationInfo<TInnerKey>.Info.Equals(_inner, other._inner);
            return result;
        }

        #endregion IComparable<CrossKey<T>> members

        /// <summary>
        /// 傳回此實例的雜湊程式碼。
        /// </summary>
        /// <returns> 32-bit 有正負號的整數雜湊程式碼。 </returns>
        public sealed override int GetHashCode()
        {
            // The outer hash is shifted left by one so that equal outer and inner hashes do not
            // cancel. Hashes 3 and 3 give 6 ^ 3 = 5, not 0. A null part counts as 0.
            var __return = (_outer == null ? 0 : _outer.GetHashCode() << 1)
                ^ (_inner == null ? 0 : _inner.GetHashCode());
            return __return;
        }

        /// <summary>
        /// 傳回表示目前物件的字串。
        /// </summary>
        /// <returns> 字串。 </returns>
        public sealed override string ToString()
        {
            // Null parts are written as the text "null", so (null, 5) becomes "null,5".
            string __return = ((_outer != null) ? _outer.ToString() : "null")
                + "," + ((_inner != null) ? _inner.ToString() : "null");
            return __return;
        }
    }
    #endregion CachedOf

}
