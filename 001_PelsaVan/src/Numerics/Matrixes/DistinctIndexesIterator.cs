/*
 * Enumerates every permutation of the values in the selected positions of a permutation array,
 * leaving unselected positions fixed and tracking the sign of the arrangement as ±1. Reset takes
 * the current arrangement as the starting point and rebuilds the selection table when needed. The
 * first MoveNext after Reset reports that arrangement unchanged. Each later call undoes and
 * reapplies transpositions level by level, where level k swaps selected slot k with a slot from k
 * to the last one. MoveNext(i) skips the remaining arrangements that share the values in slots
 * 0..i, which ForEachOrder uses to prune when its predicate rejects a slot. Public Swap, Sort and
 * selection changes end an enumeration in progress until Reset runs, and state changes bump the
 * edit counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
using PelsaVan.Collections.Generic;
using System.Diagnostics.Contracts;

namespace PelsaVan.Numerics.Matrixes
{
    /// <summary>
    /// ある順序のindexが持つ値のindexから見る順序を指定してからMoveNext()することで、
    /// その順序が実は奇順列であった場合に、
    /// 奇数回MoveNextすることで偶順列となる順序でindex値をiterateします。
    /// つまり、必ず少なくとも2回MoveNextすると、forの中身は最低でも1回は行われます。
    /// 
    /// このクラスの初期化・リセットメソッドは、indexesを内部の初期値にして、selectionをnullにします
    /// </summary>
    public partial class DistinctIndexesIterator : Dimension.NotStaticOne.Constant.Dynamic<DistinctIndexesIterator>, IIndexes,
        IKeyValueCollection<int, int>, IComposite<IDictionary<int, int>>, IEnumerator, IDictionary<int, int>
    {
        /// <summary>
        /// Edit counter handed out by GetEditCounter; Reset, swaps, Sort and selection changes call
        /// Edited on it.
        /// </summary>
        private readonly EditCounter _counter;
        /// <summary>現在の順列</summary>
        private readonly int[] _indexes;
        /// <summary>各段の入れ替え先</summary>
        private readonly int[] _swap_set;
        /// <summary>選択された位置を前から、選択されていない位置を後ろから並べたもの</summary>
        private readonly int[] _selected_i;
        /// <summary>各位置が選択されているかどうか</summary>
        private readonly bool[] _selected_check;
        /// <summary>順列の符号</summary>
        private int _sigh;
        /// <summary>選択の変更があり、選択表の作り直しが必要かどうか</summary>
        private bool _selection_changed;
        /// <summary>選択された位置の数</summary>
        private int _selection_dim;
        /// <summary>入れ替えの進んでいる段</summary>
        private int _swap_level;
        /// <summary>Reset の直後かどうか</summary>
        private bool _reseted;
        /// <summary>
        /// Lock object created lazily the first time SyncRoot is read.
        /// </summary>
        private object _sync_root;

        /// <summary>
        /// indexをidxにしてよいときにtrueを返す述語です。
        /// falseを返すと、今以降の述語は呼ばれず、その順列はバックトラックします。
        /// </summary>
        /// <param name="index"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        public delegate bool OrderedIndexes(int index, int idx);
        /// <summary>
        /// その順列の符号表します
        /// </summary>
        /// <param name="sign"></param>
        public delegate void OrderedSignal(int sign);
        // オーダーインデックスの返却はアルゴリズム上ないので無い。
        // つまり変えたindexが1つだけだったとしても、全体を通して順序に見え方を変えます。

        protected override DistinctIndexesIterator FromInt(int dim)
        {
            // Creates an independent instance of the requested dimension, set up by its
            // constructor as the identity with every position selected.
            return new DistinctIndexesIterator(dim);
        }

        protected sealed internal override EditCounter GetEditCounter()
        {
            return _counter;
        }

        public override string ToString()
        {
            // Reading SelectionDim here runs a pending Reset, so formatting the object after a
            // selection change restarts any enumeration.
            return "indexes[" + Dim + "(" + SelectionDim + ")]";
        }

        public DistinctIndexesIterator(int dim)
            : base(dim)
        {
            // All arrays take their length from Dim, which the base constructor has set, so
            // Initialize can fill them.
            _counter = EditCounter.Create();
            _indexes = new int[Dim];
            _swap_set = new int[Dim];
            _selected_i = new int[Dim];
            _selected_check = new bool[Dim];
            Initialize();
        }

        /// <summary>
        /// フィールドindex配列にauトリビュートとして指定順の初期値を全要素に入れ、
        /// 全要素の選択状態をONにして初期化します。
        /// </summary>
        public void Initialize()
        {
            // Identity arrangement: position i holds i, every position is selected, and
            // _selected_i lists the positions in plain order.
            for (int i = 0; i < _indexes.Length; i++)
            {
                _indexes[i] = i;
                _selected_i[i] = i;
                _selected_check[i] = true;
            }
            // The identity is even, so the sign starts at 1; flagging a selection change makes the
            // Reset below rebuild the selection table.
            _sigh = 1;
            _selection_changed = true;
            Reset();
        }

        /// <summary>
        /// リセットします
        /// </summary>
        public void Reset()
        {
            // Rebuild only when the selection changed: selected positions fill _selected_i from
            // the front in ascending order and unselected ones fill it from the back, so with Dim
            // 4 and only position 2 unselected the table becomes 0, 1, 3, 2 and _selection_dim is
            // 3.
            if (_selection_changed)
            {
                _selection_dim = 0;
                int last = _indexes.Length - 1;
                for (int i = 0; i < _indexes.Length; i++)
                {
                    _swap_set[i] = i;
                    if (_selected_check[i])
                    {
                        _selected_i[_selection_dim] = i;
                        _selection_dim++;
                    }
                    else
                    {
                        _selected_i[last] = i;
                        last--;
                    }
                }
                _selection_changed = false;
            }
            else
            {
                // Without a selection change, only the per-level swap targets go back to their own
                // level.
                for (int i = 0; i < _indexes.Length; i++)
                {
                    _swap_set[i] = i;
                }
            }
            // Starting at the top level with every target equal to its level means no swap is
            // applied yet; _indexes is not touched, so the arrangement present at Reset becomes
            // the first one reported.
            _swap_level = _selection_dim - 1;
            // Makes the next MoveNext return true without moving, so the starting arrangement is
            // reported exactly once.
            _reseted = true;
            _counter.Edited();
        }

        private void ResetCheck()
        {
            // A pending selection change is applied before the table is read, which also restarts
            // the enumeration.
            if (!_selection_changed)
            {
                return;
            }
            Reset();
        }

        public int Sign
        {
            // Starts at 1 for the identity and flips on every real transposition made by Swap, the
            // indexer and the enumeration; Sort adjusts it by comparing parity.
            get { return _sigh; }
        }

        public int Rank
        {
            // Equals Dim, so CreateTransformMatrix builds a square matrix.
            get { return Dim; }
        }

        public TensorTypes Type
        {
            get { return TensorTypes.EditModeFixedSize; }
        }

        #region Indexesの実装

        /// <summary>
        /// indexes配列
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int this[int index]
        {
            get {
                return _indexes[index];
            }
            set
            {
                // The value is not written directly: the position currently holding it is swapped
                // into index, so the array stays a permutation; for [2,0,1], this[0] = 1 finds 1
                // at position 2 and gives [1,0,2] with the sign flipped, and if the value already
                // sits at index nothing changes.
                Checker.ArgumentInnerRange(Dim, index, 1);
                for (int i = 0; i < _indexes.Length; i++)
                {
                    if (_indexes[i] == value)
                    {
                        Swap(index, i);
                        break;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 要素を交換します。
        /// 選択は交換の影響を受けません。
        /// that.(one + 1, other + 1) = -that.(other + 1, one + 1), などで使われます。
        /// </summary>
        /// <param name="one"></param>
        /// <param name="other"></param>
        public void Swap(int one, int other)
        {
            // Out-of-range or equal positions are ignored without error.
            if (0 <= one && one < Dim &&
                0 <= other && other < Dim && one != other)
            {
                // Marks the selection table for rebuild and drops the level to -1, so MoveNext
                // returns false until Reset runs.
                _selection_changed = true;
                _swap_level = -1;
                // one and other are raw positions, so the swap does not go through _selected_i.
                TypeInference.Swap(ref _indexes[one], ref _indexes[other]);
                // One transposition flips the parity.
                _sigh = -_sigh;
                _counter.Edited();
            }
        }
        public void Sort(Comparison<int> comparison)
        {
            // As with Swap, this ends any enumeration in progress and forces a table rebuild on
            // the next Reset.
            _selection_changed = true;
            _swap_level = -1;
            // Sign follows the parity change made by the sort.
            int before = _Parity(_indexes);
            _indexes.Sort(comparison);
            if (before != _Parity(_indexes))
            {
                _sigh = -_sigh;
            }
            _counter.Edited();
        }

        /// <summary>
        /// Walks each cycle of p once and flips the sign for every element after the cycle's first,
        /// so a cycle of length L contributes (-1)^(L-1); [1,2,0] is one 3-cycle with two flips and
        /// gives 1, while [1,0,2] has one flip and gives -1; values of p must lie in 0..Length-1.
        /// </summary>
        private static int _Parity(int[] p)
        {
            int sign = 1;
            bool[] seen = new bool[p.Length];
            for (int i = 0; i < p.Length; i++)
            {
                for (int j = i; !seen[j]; j = p[j])
                {
                    seen[j] = true;
                    if (j != i)
                    {
                        sign = -sign;
                    }
                }
            }
            return sign;
        }

        /// <summary>
        /// 現在の状態になるまでにswapされている要素と同じswapを
        /// 配列に適用します。
        /// 順序があるか、逆順が構築済みかは問いません。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        public void Order<T>(T[] array)
        {
            // A null array, or one shorter than Dim, is left alone without error.
            if (array == null || array.Length < Dim)
            {
                return;
            }
            // The current permutation is passed along with a callback that swaps two entries of
            // array, so array itself is reordered by those swaps.
            MatrixCalculatorCoreArray.UnsafeSwapOrderIndexesToValues(Dim, (i, j) => array.Swap(i, j), _indexes);
        }

        public Matrix<bool> CreateTransformMatrix()
        {
            MatrixCreator<bool> creator = OperationInfoMatrix<bool>.Info.Creator;
            // Entry (i, j) is true exactly when position i holds value j, one true per row; the
            // range test on i keeps the indexer from being read outside 0..Dim-1.
            creator.Getter = (i, j) => 0 <= i && i < Dim && this[i] == j;
            return creator.Create(this.Dim, this.Rank);
        }

        /// <summary>
        /// selectionで制限された要素数の分、orderIndexを呼び出し、
        /// 要素数が出す順列全てに対してafterIndexInvokeを呼び出します。
        /// selectedは内部リセットして、indexは今の順序、順列などにします。
        /// </summary>
        /// <param name="orderIndex"></param>
        /// <param name="afterIndexInvoke"></param>
        public void ForEachOrder(OrderedIndexes orderIndex, OrderedSignal afterIndexInvoke)
        {
            Checker.ArgumentNotNull(orderIndex);
            Checker.ArgumentNotNull(afterIndexInvoke);
            // Reset keeps the current arrangement as the start and applies any pending selection
            // change; the first MoveNext only consumes the reset flag.
            Reset();
            if (!MoveNext())
            {
                return;
            }
            while (true)
            {
                // The predicate is asked about the selected slots in order and stops at the first
                // rejection; bad_i records that slot.
                int bad_i = -1;
                for (int i = 0; i < _selection_dim; i++)
                {
                    // 結果は次に反映
                    if (!orderIndex(i, _indexes[_selected_i[i]]))
                    {
                        bad_i = i;
                        break;
                    }
                }
                // Called with the current sign for every visited arrangement, including one whose
                // predicate check failed.
                afterIndexInvoke(_sigh);
                if (bad_i < 0)
                {
                    // When MoveNext returns false, every level has been undone, so _indexes and
                    // the sign are back to the arrangement present at the start.
                    if (!MoveNext())
                    {
                        break;
                    }
                }
                else
                {
                    // A rejection at bad_i skips every remaining arrangement that shares the
                    // values in slots 0..bad_i; with a, b, c reported first, rejecting slot 0
                    // jumps straight to b, a, c.
                    if (!MoveNext(bad_i))
                    {
                        break;
                    }
                }
            }
        }

        public bool IsSelected(int i)
        {
            // Reading a flag first applies a pending rebuild, which also resets the enumeration.
            ResetCheck();
            return _selected_check[i];
        }
        public void IsSelected(int i, bool value)
        {
            // Only a real change of the flag sets _selection_changed, which then stays set until
            // Reset; meanwhile the level is -1, so MoveNext stops.
            _selection_changed |= _selected_check[i] ^ value;
            if (_selection_changed)
            {
                _swap_level = -1;
            }
            _selected_check[i] = value;
            _counter.Edited();
        }
        public int SelectionDim
        {
            get
            {
                ResetCheck();
                return _selection_dim;
            }
        }
        public int SelectionIndex(int selection)
        {
            ResetCheck();
            // A selection below SelectionDim reads a selected position; higher values reach the
            // unselected positions, which are stored from the back in reverse order.
            return _indexes[_selected_i[selection]];
        }

        /// <summary>
        /// selectionの要素の順列要素を1つずつi番目のを端から削除します
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public bool MoveNext(int i)
        {
            Checker.ArgumentInnerRange(_selection_dim, i, 1);
            // Right after Reset this returns true without skipping anything, whatever i is.
            if (_reseted)
            {
                _reseted = false;
                return true;
            }
            // Nothing is left once the level is -1, and a single selected slot has only one
            // arrangement.
            if (_swap_level < 0 || _selection_dim <= 1)
            {
                return false;
            }
            // Undoes every level above i, then advances level i to its next swap target, so all
            // later slots restart from their identity targets.
            _SwapRemove(i);
            if (_swap_level < 0)
            {
                return false;
            }
            _SwapAdd();
            return true;
        }

        /// <summary>
        /// selectionの要素の順列を1つずつ、入れ替えます
        /// </summary>
        /// <returns></returns>
        public bool MoveNext()
        {
            // With three selected values a, b, c, the calls give a b c, a c b, b a c, b c a, c b
            // a, c a b, then false.
            if (_reseted)
            {
                _reseted = false;
                return true;
            }
            if (_swap_level < 0 || _selection_dim <= 1)
            {
                return false;
            }
            // Backtracks to the deepest level whose swap target can still grow; a level of -1
            // afterwards means every arrangement has been reported.
            _SwapRemove();
            if (_swap_level < 0)
            {
                return false;
            }
            // Reapplies the chosen swaps from that level up to the last selected slot.
            _SwapAdd();
            return true;
        }


        private void _Swap(int one, int other)
        {
            // Arguments are selected slots translated through _selected_i, so unselected positions
            // never move; a slot swapped with itself changes neither values nor sign.
            if (one == other)
            {
                return;
            }
            TypeInference.Swap(ref _indexes[_selected_i[one]],
                        ref _indexes[_selected_i[other]]);
            _sigh = -_sigh;
            _counter.Edited();
        }
        private void _SwapAdd()
        {
            // Applies each level's chosen swap from the current level up to, but not including,
            // the last slot, whose only possible target is itself.
            int last = _selection_dim - 1;
            while (_swap_level < last)
            {
                _Swap(_swap_level, _swap_set[_swap_level]);
                _swap_level++;
            }
        }
        private void _SwapRemove()
        {
            // Each pass undoes the swap at the next lower level, since a swap undoes itself. If
            // that level's target can still move right, it is advanced and the loop stops.
            // Otherwise the target returns to the level and the walk continues down, ending at -1
            // after level 0 is used up.
            for (; ; )
            {
                _swap_level--;
                _Swap(_swap_level, _swap_set[_swap_level]);
                if (_swap_set[_swap_level] < _selection_dim - 1)
                {
                    _swap_set[_swap_level]++;
                    break;
                }
                if (0 < _swap_level)
                {// seriseでアンバウンドからバウンドに落ちる場合のみ
                    _swap_set[_swap_level] = _swap_level;
                }
                else
                {
                    _swap_level = -1;
                    break;
                }
            }
        }
        private void _SwapRemove(int level)
        {
            // Undoes and clears every level above the given one, so the plain backtrack that
            // follows starts by advancing that level itself.
            level++;
            while (level < _swap_level)
            {
                _swap_level--;
                _Swap(_swap_level, _swap_set[_swap_level]);
                _swap_set[_swap_level] = _swap_level;
            }
            _SwapRemove();
        }

        public IEnumerable<int> Keys
        {
            get {
                // Keys are selected positions in ascending order; the dictionary maps a position
                // to the value it holds.
                return _selected_check.Select((c, i)=>c ? i : -1).Where(i => i >= 0);
            }
        }

        IDimension<int> IKeyValueCollection<int, int>.Values
        {
            get { return this; }
        }
        public virtual bool IsSynchronized
        {
            get { return false; }
        }
        public object SyncRoot
        {
            get {
                // Locking on the instance ensures concurrent first reads create only one root
                // object.
                lock (this)
                    if (_sync_root == null)
                        _sync_root = new object();
                return _sync_root;
            }
        }
        int ICollection<KeyValuePair<int, int>>.Count
        {
            // Counts the selected flags directly, without applying a pending rebuild.
            get { return _selected_check.Count(c => c); }
        }
        bool ICollection<KeyValuePair<int, int>>.IsReadOnly
        {
            get { return false; }
        }
        public IEnumerator<int> GetEnumerator()
        {
            // Yields every value in position order, selected or not.
            return _indexes.AsEnumerable().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        IDictionary<int, int> IComposite<IDictionary<int, int>>.CompositeBase
        {
            get { return this; }
        }

        object IEnumerator.Current
        {
            // Current is the iterator itself, so the present arrangement is read through its
            // indexer and Sign.
            get { return this; }
        }
        ICollection<int> IDictionary<int, int>.Keys
        {
            // Both collections are built into arrays, so later changes do not show in them.
            get { return Keys.ToArray(); }
        }
        ICollection<int> IDictionary<int, int>.Values
        {
            // Values are the entries at the selected positions, in ascending position order.
            get { return Keys.Select(i => this[i]).ToArray(); }
        }
        bool IDictionary<int, int>.ContainsKey(int key)
        {
            // A key is present only when it is a valid position that is selected; the check can
            // run a pending Reset.
            return 0 <= key && key < Dim && IsSelected(key);
        }
        bool IDictionary<int, int>.TryGetValue(int key, out int value)
        {
            if (this.ReturnAs<IDictionary<int, int>>().ContainsKey(key))
            {
                value = _indexes[key];
                return true;
            }
            value = -1;
            return false;
        }
        bool ICollection<KeyValuePair<int, int>>.Contains(KeyValuePair<int, int> item)
        {
            return this.ReturnAs<IDictionary<int, int>>().ContainsKey(item.Key) &&
                    this[item.Key] == item.Value;
        }
        void ICollection<KeyValuePair<int, int>>.CopyTo(KeyValuePair<int, int>[] array, int arrayIndex)
        {
            // Writes the selected pairs one after another from arrayIndex, skips any that would
            // fall at a negative index, and stops once the write position reaches Dim.
            int i = arrayIndex;
            foreach (KeyValuePair<int, int> kvp in this.ReturnAs<IDictionary<int, int>>())
            {
                if (i >= Dim)
                {
                    break;
                }
                else if (0 <= i)
                {
                    array[i] = kvp;
                }
                i++;
            }
        }
        IEnumerator<KeyValuePair<int, int>> IEnumerable<KeyValuePair<int, int>>.GetEnumerator()
        {
            // Pairs each selected position with its current value.
            return Keys.ZipValue((int i) => this[i]).GetEnumerator();
        }
        void ICollection<KeyValuePair<int, int>>.Clear()
        {
            // Entries cannot be added or removed; the key set changes only through IsSelected.
            throw Checker.NotSupported();
        }
        bool IDictionary<int, int>.Remove(int key)
        {
            throw Checker.NotSupported();
        }
        void IDictionary<int, int>.Add(int key, int value)
        {
            throw Checker.NotSupported();
        }
        void ICollection<KeyValuePair<int, int>>.Add(KeyValuePair<int, int> item)
        {
            throw Checker.NotSupported();
        }
        bool ICollection<KeyValuePair<int, int>>.Remove(KeyValuePair<int, int> item)
        {
            throw Checker.NotSupported();
        }
    }
}
