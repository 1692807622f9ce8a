/*
 * Stores a sparse matrix as two maps of its nonzero entries, one keyed by row index and one by
 * column index, each holding inner dictionaries from Indexes2 to value. SetItemImpl keeps both
 * maps in step: it writes a nonzero value to both and removes an entry from both when the element
 * type calls the value zero. GetItemCore reads only the row map and falls back to the element
 * type's zero, so a position never set reads as zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
using PelsaVan.Collections;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
	/// <summary>
	/// 辞書形式の行列を表します。
	/// </summary>
	public class MatrixDictionary<T, TDI, TDJ> : AssignableMatrix<T, TDI, TDJ>
		where TDI : Dimension.NotStaticOne
		where TDJ : Dimension.NotStaticOne
	{
		/// <summary>
		/// Row index to the nonzero entries of that row; a row emptied by removals keeps its inner
		/// dictionary, which then enumerates as nothing.
		/// </summary>
		private readonly Dictionary<int, Dictionary<Indexes2, T>> _search_from_i;
		private readonly Dictionary<int, Dictionary<Indexes2, T>> _search_from_j;

		/// <summary>
		/// <see cref="MatrixDictionary"/> クラスの新しいインスタンスを初期化します。
		/// </summary>
		public MatrixDictionary(TDI dimI, TDJ dimJ) : base(dimI, dimJ)
		{
			this._search_from_i = new Dictionary<int, Dictionary<Indexes2, T>>();
			this._search_from_j = new Dictionary<int, Dictionary<Indexes2, T>>();
		}

		#region Search

		/// <summary>
		/// 列挙可能な非ゼロ値の列挙を返します。
		/// </summary>
		public IEnumerable<KeyValuePair<Indexes2, T>> NonZeroValuesI(int i)
		{
			Dictionary<Indexes2, T> des;
			// A row with no map yet yields an empty sequence rather than null.
			return this._search_from_i.TryGetValue(i, out des) ? des : Enumerable.Empty<KeyValuePair<Indexes2, T>>();
		}
		/// <summary>
		/// 列挙可能な非ゼロ値の列挙を返します。
		/// </summary>
		public IEnumerable<KeyValuePair<Indexes2, T>> NonZeroValuesJ(int j)
		{
			Dictionary<Indexes2, T> des;
			return this._search_from_j.TryGetValue(j, out des) ? des : Enumerable.Empty<KeyValuePair<Indexes2, T>>();
		}

		/// <summary>
		/// 列挙可能な非ゼロ値の列挙を返します。
		/// </summary>
		public IEnumerable<KeyValuePair<Indexes2, T>> NonZeroValues()
		{
			// Walks the row map only; every entry also sits in the column map, so reading both
			// would list each value twice.
			var pairs = this._search_from_i.SelectMany(pair => pair.Value);
			return pairs;
		}

		private IEnumerable<KeyValuePair<Indexes2, T>> Multiply(MatrixDictionary<T, TDJ, TDI> right)
		{
			var rights = right._search_from_i;
			var mul = OperationInfo<T>.Info.Multiply;
			return this.NonZeroValues().SelectMany(pair_ij =>
			{
				// Linear search for the right-hand row whose index equals this entry's column; no
				// match gives the default pair, whose null Value is tested next.
				var same_k_list = rights.FirstOrDefault(pair => pair.Key == pair_ij.Key.J);
				var exists = same_k_list.Value != null;
				return exists ? same_k_list.Value.Select(pair_kl =>
				{
					// Each product becomes its own pair at (i, l) and is not summed here, so (0,1)
					// and (0,2) both meeting entries in column 3 yield two pairs for (0,3).
					var v0 = mul(pair_ij.Value, pair_kl.Value);
					var i = pair_ij.Key.I;
					var j = pair_kl.Key.J;
					return new KeyValuePair<Indexes2, T>(new Indexes2(i, j), v0);
				}) : Enumerable.Empty<KeyValuePair<Indexes2, T>>();
			});
		}
		#endregion

		#region Setter/Getter

		/// <summary>
		/// <paramref name="i" />,<paramref name="j" /> 番目の要素の値を設定します。
		/// </summary>
		protected sealed override void SetItemImpl(int i, int j, T value)
		{
			// Out-of-range positions are ignored without error.
			if (i < 0 || this.DimI <= i || j < 0 || this.DimJ <= j) return;

			var pairs_idj = new Indexes2(i, j);
			var list_i = this._search_from_i.ElementAtOrDefault(i);
			var list_j = this._search_from_j.ElementAtOrDefault(j);

			if (OperationInfo.Info<T>().IsSameValue(value, 0))	// valueがゼロのときは非ゼロ要素だけのDictionaryから抜く
			{
				if (list_i != null)
					list_i.Remove(pairs_idj);
				if (list_j != null)
					list_j.Remove(pairs_idj);
			}
			else
			{
				if (list_i == null)
					this._search_from_i[i] = list_i = new Dictionary<Indexes2, T>();
				if (list_j == null)
					this._search_from_j[j] = list_j = new Dictionary<Indexes2, T>();
				list_i[pairs_idj] = value;
				list_j[pairs_idj] = value;
			}
		}

		/// <summary>
		/// <paramref name="i" />,<paramref name="j" /> 番目の要素の値を取得します。
		/// </summary>
		protected sealed override T GetItemCore(int i, int j)
		{
			T row_vector;
			var pairs_idj = new Indexes2(i, j);
			var vi = this._search_from_i.ElementAtOrDefault(i);

			// vi が null なら全項 0
			// pairs_idj が vi に存在しなければ項 0
			return vi != null && vi.TryGetValue(pairs_idj, out row_vector) ? row_vector : OperationInfo.Zero<T>();
		}
		#endregion

	}

}
