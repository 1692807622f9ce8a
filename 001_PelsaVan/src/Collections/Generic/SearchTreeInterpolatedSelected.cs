/*
 * Shows another search tree as a read-only interpolating collection whose values are the source's
 * items passed through a conversion function. It stores nothing of its own. Count, comparer, Min,
 * Max, neighbour searches and exact lookups all go to the source tree, and their items are
 * converted on the way out. GetValueCore builds values by Lagrange interpolation over the
 * converted source items. Clear, Remove and Set throw NotSupported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Collections.Generic
{
    partial class SearchTreeInterpolatedSelected<TKey, TValue, T, TResult> : SearchTreeCore<TKey, TResult, TResult>, IInterpolatingCollection<TKey, TResult>
    {
        /// <summary>
        /// Source tree: every read is delegated to it, and nothing here writes to it.
        /// </summary>
        private readonly SearchTreeCore<TKey, TValue, T> _tree;
        /// <summary>
        /// Maps a source item T to the exposed TResult; applied to every value read from the
        /// source.
        /// </summary>
        private readonly Func<T, TResult> _convert_value;
        /// <summary>
        /// Multiplies a result by a key for interpolation. It may be null and is passed unchanged
        /// to the Lagrange call.
        /// </summary>
        private readonly Func<TResult, TKey, TResult> _mul_key;
        /// <summary>
        /// Arithmetic for TResult; its nul is the value TryGetValue reports on a miss.
        /// </summary>
        private readonly OperationInfo<TResult>.FunctionsSet _fr;
        private readonly OperationInfo<TKey>.FunctionsSet _fk;
        /// <summary>
        /// Interpolation dimension, read once at construction and returned by
        /// InterpolatingDimension.
        /// </summary>
        private readonly int _complete_method;

        internal SearchTreeInterpolatedSelected(SearchTreeCore<TKey, TValue, T> tree, Func<T, TResult> convertValue, Func<TResult, TKey, TResult> multiplyKey =null)
        {
            _complete_method = 1;
            _tree = tree;
            _mul_key = multiplyKey;
            _convert_value = convertValue;

            _fr = OperationInfo.GetFunctions<TResult>(true, true, false, false);
            _fk = OperationInfo.GetFunctions<TKey>(true, true, false, false);

            // A source that is itself an interpolating collection of TValue lends its dimension;
            // any other source gets 1.
            var coll = tree as IInterpolatingCollection<TKey, TValue>;
            _complete_method = coll != null ? coll.InterpolatingDimension : 1;
        }

        public int InterpolatingDimension
        {
            get
            {
                return _complete_method;
            }
        }
        
        /// <summary>
        /// Extrapolation past the largest key is done by the source. The caller's selector is
        /// composed with the conversion so the source applies both to its raw items.
        /// </summary>
        protected internal sealed override TResult2 LinerInterpolateOverMax<TResult2>(Func<TResult, TResult2> selector, TKey key, Func<TResult2, TKey, TResult2> multiplyKey, OperationInfo<TResult2>.FunctionsSet fr, OperationInfo<TKey>.FunctionsSet fk)
        {
            return _tree.LinerInterpolateOverMax<TResult2>(t => selector(_convert_value(t)), key, multiplyKey, fr, fk);
        }

        /// <summary>
        /// Same as above, for keys below the smallest key.
        /// </summary>
        protected internal sealed override TResult2 LinerInterpolateUnderMin<TResult2>(Func<TResult, TResult2> selector, TKey key, Func<TResult2, TKey, TResult2> multiplyKey, OperationInfo<TResult2>.FunctionsSet fr, OperationInfo<TKey>.FunctionsSet fk)
        {
            return _tree.LinerInterpolateUnderMin<TResult2>(t => selector(_convert_value(t)), key, multiplyKey, fr, fk);
        }

        /// <summary>
        /// Converts each source item with _convert_value before the Lagrange interpolation, using
        /// the dimension fixed at construction and the stored key multiplier.
        /// </summary>
        protected sealed override TResult GetValueCore(TKey key)
        {
            return _tree.LagrangeInterpolate(_convert_value, InterpolatingDimension, key, _mul_key, _fr, _fk, null);
        }

        public sealed override bool TryGetValue(TKey key, out TResult value)
        {
            T result;
            // Only an exact key match succeeds and no interpolation is tried. A miss returns false
            // with _fr.nul.
            if (_tree.TryGetJustMatch(key, out result))
            {
                value = _convert_value(result);
                return true;
            }
            else
            {
                value = _fr.nul;
                return false;
            }
        }

        protected sealed override int CountImpl()
        {
            return _tree.Count;
        }

        /// <summary>
        /// Read-only and fixed-size because contents come only from the source tree; the three
        /// mutators below throw NotSupported.
        /// </summary>
        protected sealed override bool IsReadOnlyImpl()
        {
            return true;
        }

        protected sealed override bool IsSizeFixedImpl()
        {
            return true;
        }

        protected sealed override void ClearImpl()
        {
            throw Checker.NotSupported();
        }

        protected sealed override bool RemoveImpl(TKey key)
        {
            throw Checker.NotSupported();
        }

        protected sealed override void SetImpl(TKey key, TResult value)
        {
            throw Checker.NotSupported();
        }

        public sealed override IComparer<TKey> Comparer
        {
            get
            {
                return _tree.Comparer;
            }
        }

        public sealed override TResult Max
        {
            get
            {
                return _convert_value(_tree.Max);
            }
        }

        public sealed override TResult Min
        {
            get
            {
                return _convert_value(_tree.Min);
            }
        }

        /// <summary>
        /// Forwards the neighbour search to the source and converts a value only when its flag is
        /// present in the result; otherwise that output stays default. Each raw value is first
        /// rebuilt into a source item with the source's __ItemSelector, since _convert_value takes
        /// items and not values.
        /// </summary>
        internal sealed override SearchTreeVisitResult TryGetNextImpl(TKey key, bool previous, out TKey next, out TResult nextValue, out TKey current, out TResult currentValue)
        {
            TValue nextValue0, currentValue0;
            var found = _tree.TryGetNextImpl(key, previous, out next, out nextValue0, out current, out currentValue0);
            if(found.HasFlag(SearchTreeVisitResult.FoundNext))
            {
                nextValue = _convert_value(_tree.__ItemSelector(next, nextValue0));
            }
            else
            {
                nextValue = default(TResult);
            }
            if(found.HasFlag(SearchTreeVisitResult.FoundSearchKey))
            {
                currentValue = _convert_value(_tree.__ItemSelector(current, currentValue0));
            }
            else
            {
                currentValue = default(TResult);
            }
            return found;
        }

        #region ISearchTree

        /// <summary>
        /// No key can be selected from a TResult here, so this throws NotSupported. Value and item
        /// selection return the result itself.
        /// </summary>
        protected sealed override TKey KeySelector(TResult item)
        {
            throw Checker.NotSupported();
        }

        protected sealed override TResult ValueSelector(TResult item)
        {
            return item;
        }

        protected sealed override TResult ItemSelector(TKey key, TResult value)
        {
            return value;
        }

        #endregion
    }
}
