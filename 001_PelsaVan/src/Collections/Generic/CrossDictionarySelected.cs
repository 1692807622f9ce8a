/*
 * Presents a read-only view of another CrossDictionary whose values pass through a selector
 * function, while the keys stay unchanged. Keys, count and index mode come straight from the
 * source. Each value read or enumerated calls the selector again, so the view follows later
 * changes to the source. Every mutating hook throws NotSupported, so writes must go to the source
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace PelsaVan.Collections.Generic
{
    internal sealed class CrossDictionarySelected<TOuterKey, TInnerKey, TValue, TBase>
        :CrossDictionary<TOuterKey, TInnerKey, TValue> 
        ,IWithComparer<CrossKey<TOuterKey, TInnerKey>>
    {
        private readonly CrossDictionary<TOuterKey, TInnerKey, TBase> _core;
        /// <summary>
        /// Applied to a source value on every access; results are not cached.
        /// </summary>
        private readonly Func<TBase, TValue> _selector;

        #region Constructors
        internal CrossDictionarySelected(
            CrossDictionary<TOuterKey, TInnerKey, TBase> core
            , Func<TBase,TValue> selector
            , TValue @default) :base(@default)
        {
            Checker.ArgumentNotNull(core);
            Checker.ArgumentNotNull(selector);

            this._core = core;
            this._selector = selector;
        }
        #endregion

        public sealed override TOuterKey[] GetOuterKeys()
        {
            return _core.GetOuterKeys();
        }
        public sealed override TInnerKey[] GetInnerKeys()
        {
            return _core.GetInnerKeys();
        }
        public sealed override Boolean TryGetValue(CrossKey<TOuterKey, TInnerKey> key, out TValue value)
        {
            TBase tmp;
            // Only a hit runs the selector. A miss returns this view's own default, not the
            // source's: if the source lacks (a,1), value becomes Default and the result is false.
            if (this._core.TryGetValue(key, out tmp))
            {
                value = this._selector(tmp);
                return true;
            }
            value = this.Default;
            return false;
        }
        protected sealed override IEnumerator<KeyValuePair<CrossKey<TOuterKey, TInnerKey>, TValue>> GetEnumeratorImpl()
        {
            // Enumerates the source pairs lazily and maps only their values, keeping each CrossKey
            // as it is.
            var item = this._core
                .AsEnumerable()
                .SelectValues(this._selector)
                .GetEnumerator();
            return item;
        }
        protected sealed override Int32 CountImpl()
        {
            return _core.Count;
        }
        protected sealed override Boolean IsReadOnlyImpl()
        {
            return true;
        }
        protected sealed override Boolean IsSizeFixedImpl()
        {
            return true;
        }
        #region IWithIndexModeMembers
        
        protected sealed override TensorTypes IndexModeImpl()
        {
            return _core.IndexMode();
        }
        #endregion

        #region IWithComparerMembers
        
        IComparer<CrossKey<TOuterKey, TInnerKey>> IWithComparer<CrossKey<TOuterKey, TInnerKey>>.Comparer
        {
            get
            {
                // Views the source as an IDictionary over its base value type and asks it for its
                // comparer, since key ordering does not depend on the selected values.
                return TypeInference.ReturnAs<IDictionary<CrossKey<TOuterKey, TInnerKey>, TBase>>(_core).GetComparer();
            }
        }
        #endregion
     #region NotSupportedOperation

        protected sealed override void ClearImpl()
        {
            throw Checker.NotSupported();
        }

        protected sealed override Boolean RemoveImpl(CrossKey<TOuterKey, TInnerKey> key)
        {
            throw Checker.NotSupported();
        }

        protected sealed override void SetImpl(CrossKey<TOuterKey, TInnerKey> key, TValue value)
        {
            throw Checker.NotSupported();
        }


        #endregion
    }
}
