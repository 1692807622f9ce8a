/*
 * Keeps a fixed-length array of T in which each value may sit at one index only, together with a
 * dictionary from value back to index. Empty slots hold the default given at construction and are
 * not entered in the dictionary. Add, Set, Swap, Reset and Clear keep the array and the dictionary
 * in step, and each raises Updated after it changes something. Add places a new value in the
 * lowest free index when none is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Numerics.Matrixes;
using System.Threading;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// ベクトルを格納するクラスです。
    /// 格納できる要素は0以上の整数を添え字としたT型です。添え字 赤インデックス は重複できません。
    /// 値 赤バリュー は重複できず、逆引きができます。
    /// </summary>
    /// <typeparam name="T">値の型です。</typeparam>
    public partial class VectorDistinctSet<T> : VectorAssignableCollectionCore<T>
    {
        /// <summary>
        /// Backing delegate for Updated.
        /// </summary>
        private Action _updated;
        /// <summary>
        /// 値から添え字への逆引き。初期値の要素は含まない。
        /// </summary>
        private readonly Dictionary<T, int> _indexes;
        private readonly T[] _array;
        private readonly T _default;

        /// <summary>
        /// Each add and remove builds the combined delegate from the value last read and writes it
        /// with CompareExchange only if the field still holds that value. Otherwise it retries with
        /// the newer value, so concurrent subscriptions do not drop each other's handlers.
        /// </summary>
        public event Action Updated
        {
            add
            {
                Action act = _updated;
                Action act2;
                do
                {
                    act2 = act;
                    act = Interlocked.CompareExchange(ref _updated, act2 + value, act2);
                }
                while(act != act2);
            }
            remove
            {
                Action act = _updated;
                Action act2;
                do
                {
                    act2 = act;
                    act = Interlocked.CompareExchange(ref _updated, act2 - value, act2);
                }
                while (act != act2);
            }
        }

        private void OnUpdated()
        {
            if (_updated != null)
                _updated();
        }

        /// <summary>
        /// VectorDistinctSetのインスタンスを初期化します。
        /// </summary>
        /// <param name="count">配列長です。</param>
        /// <param name="default">要素の初期値です。</param>
        /// <param name="comparer">値の同値判断に使う比較子です。</param>
        public VectorDistinctSet(int count, T @default, IEqualityComparer<T> comparer = null)
        {
            Checker.ArgumentTrue(0 <= count);
            comparer = comparer ?? OperationInfo<T>.Info;
            _indexes = new Dictionary<T, int>(comparer);
            // All count slots start at the default, which also marks them as empty.
            _array = TypeInference.Cache<T>(@default).Repeat(count).ToArray();

            _default = @default;
        }

        /// <summary>
        /// NULL以外の値をもつ要素の数です。
        /// </summary>
        public int ValidCount
        {
            get
            {
                // Counts registered values; default-filled slots are not counted.
                return _indexes.Count;
            }
        }

        /// <summary>
        /// NULLでない値をもつ添字の列挙を取得します。
        /// </summary>
        public IEnumerable<Indexed<T>> ValidItemIndexes
        {
            get
            {
                return _indexes.Select(p => new Indexed<T>(p.Value, p.Key));
            }
        }

        /// <summary>
        /// 指定した値を検索し、見つかった場合はその索引を返します。
        /// </summary>
        /// <param name="value">探す値です。</param>
        public int IndexOf(T value)
        {
            // -1 stands for a value not registered, and Add depends on that.
            return _indexes.ElementAtOrDefault(value, -1);
        }

        /// <summary>
        /// 指定した値が存在するかどうかを示す値を返します。
        /// </summary>
        /// <param name="value">探す値です。</param>
        public bool ContainsValue(T value)
        {
            return _indexes.ContainsKey(value);
        }

        /// <summary>
        /// 指定した索引が値を持っているかどうかを示す値を返します。
        /// </summary>
        /// <param name="index">探す索引です。</param>
        public bool ContainsIndex(int index)
        {
            // True only when the slot is in range, not null, and the dictionary maps that slot's
            // value back to this same index. Slots holding an unregistered default therefore count
            // as empty.
            if (index < 0 || _array.Length <= index || _array[index] == null)
                return false;
            int i;
            return _indexes.TryGetValue(_array[index], out i) && index == i;
        }

        /// <summary>
        /// 重複しない値を追加します。
        /// </summary>
        /// <param name="value">追加する値です。</param>
        /// <param name="override">indexOfがIndexOOutOfPargeRangeExceptionのときに上書きをするかどうかを示す値です。上書きをする場合は値に対応する既存のインデックスが削除されます。</param>
        /// <returns>値が追加された添字を返します。</returns>
        public int Add(T value, bool @override = false)
        {
            bool executed = false;
            var index = IndexOf(value);
            // With override, a value already held is removed from the dictionary; index keeps its
            // old slot, so the value is stored again at that same index below. Without override,
            // an existing value returns -1 with no change.
            if (@override)
            {
                if (ContainsIndex(index))
                    executed |= _indexes.Remove(value);
            }
            else if (0 <= index)
            {
                return -1;
            }

            try
            {
                // Every slot is taken, so there is nowhere to put a new value.
                if (Count <= ValidCount)
                {
                    return -1;
                }
                if (index < 0)
                {
                    // Looks for the lowest free index by sorting the used indexes and taking the
                    // first position whose element differs from it. Used {0, 1, 3} gives 2. With
                    // no gap, as in {0, 1, 2}, ValidCount gives 3.
                    index = _indexes.Values.OrderBy(i => i)
                        .Indexed()
                        .Where(i => i.Element != i.Index)
                        .SelectIndex()
                        .FirstOrDefault(ValidCount);
                    if (index < 0)
                    {
                        return -1;
                    }
                }
                _indexes[value] = index;
                _array[index] = value;
                executed = true;
                return index;
            }
            finally
            {
                // Updated fires only when something changed, including the early -1 return after
                // an override removal.
                if (executed)
                {
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// 全ての値を無効にして、指定した配列から値を再設定します。
        /// </summary>
        /// <param name="values">与える値です。</param>
        public void Reset(IEnumerable<T> values)
        {
            Checker.ArgumentNotNull(values);

            // All slots are emptied first, so skipped values leave their slots at the default.
            ClearCore();

            int index = -1;

            try
            {
                foreach (var item in values)
                {
                    // The position advances for every input value, duplicates included. Values [a,
                    // b, a, c] into length 3 place a at 0 and b at 1, leave slot 2 empty for the
                    // repeated a, and stop before c.
                    index++;
                    if (_array.Length <= index)
                        break;
                    if (!_indexes.ContainsKey(item))
                    {
                        _indexes[item] = index;
                        _array[index] = item;
                    }
                }
            }
            finally
            {
                // Slots past the last processed position are reset to the default, and Updated
                // fires even if enumerating values throws.
                index++;
                for (; index < _array.Length; index++)
                {
                    _array[index] = _default;
                }
                OnUpdated();
            }
        }

        /// <summary>
        /// 格納されたすべての値を破棄します。
        /// </summary>
        public void Clear()
        {
            ClearCore();
            OnUpdated();
        }

        private void ClearCore()
        {
            _indexes.Clear();
            for (int i = 0; i < _array.Length; i++)
            {
                _array[i] = _default;
            }
        }

        /// <summary>
        /// 指定した2つの要素の値を入れ替えます。
        /// </summary>
        /// <param name="i">入れ替えたい要素の添え字です（要素の添え字は、<see cref="Add"/>で返された値です）。</param>
        /// <param name="j">入れ替えたい要素の添え字です（要素の添え字は、<see cref="Add"/>で返された値です）。</param>
        public bool Swap(int i, int j)
        {
            // Out-of-range or equal indexes, or either slot without a registered value, leave
            // everything unchanged and return false.
            if (i < 0 || _array.Length <= i || j < 0 || _array.Length <= j || i == j)
                return false;
            if(!ContainsIndex(i) || (!ContainsIndex(j)))
            {
                return false;
            }
            TypeInference.Swap(ref _array[i], ref _array[j]);
            // Both dictionary entries are rewritten so each value maps to its new index.
            _indexes[_array[i]] = i;
            _indexes[_array[j]] = j;
            OnUpdated();
            return true;
        }

        #region VectorCore

        protected sealed override int CountImpl()
        {
            return _array.Length;
        }

        protected sealed override T GetImpl(int index)
        {
            return _array[index];
        }

        protected sealed override void SetImpl(int index, T value)
        {
            int j;
            // A value already held elsewhere is moved: its old slot is reset to the default, and
            // the dictionary entry is overwritten below.
            if (value != null && _indexes.TryGetValue(value, out j))
            {
                _array[j] = _default;
            }
            // The value being replaced at this index is unregistered before the new one is
            // entered.
            if (ContainsIndex(index))
            {
                _indexes.Remove(_array[index]);
            }
            // Null is stored in the array but never entered in the dictionary, so that slot then
            // counts as empty.
            if (value != null)
                _indexes[value] = index;
            _array[index] = value;
            OnUpdated();
        }

        protected sealed override bool IsReadOnlyImpl()
        {
            return false;
        }

        #endregion
    }
}
