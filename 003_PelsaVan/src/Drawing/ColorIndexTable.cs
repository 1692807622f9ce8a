/*
 * Holds a fixed-capacity palette of up to 256 slots, each pairing a relative weight with a color,
 * and builds such palettes from sample colors. CountColors turns samples into normalized weights.
 * SetFromData either copies them straight into the slots, or keeps heavy and transparent colors
 * and reduces the rest by k-means clustering. SetFromDataToIndex wraps the result in a
 * color-to-index function. Colors are compared through _ToArgbX, which ignores alpha above 16 and
 * folds every color with alpha of 16 or less into one transparent key, so that key marks the
 * transparent slot; LikeAs caches nearest-slot lookups in _selector, which edits clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Drawing
{
	/// <summary> インデックスカラー表現の色情報を格納するクラスです。 </summary>
	public sealed class ColorIndexTable : PelsaVan.ComponentModel.PelsaVanCore.ElementValue<ColorIndexTable>, IEnumerable<PelsaVan.Collections.Generic.Indexed<KeyValuePair<double, System.Drawing.Color>>>
	{
		/// <summary> サンプルに含まれる色ごとの相対的な出現度を、出現度の高い順に取得します。 </summary>
		public static KeyValuePair<double, System.Drawing.Color>[] CountColors(IEnumerable<System.Drawing.Color> samples)
		{
			Checker.ArgumentNotNull(samples);

			// Samples are grouped by _ToArgbX, so alpha above 16 does not split a color; each
			// group keeps its first color unchanged, with its count as weight, and the result is
			// sorted heaviest first.
			var colors = samples.GroupBy(c => _ToArgbX(c)).Select(group =>
				group.First().Cache().WithKey((double)group.Count())).OrderBy(pair => -pair.Key).ToArray();

			// Example: samples red, red, blue give counts 2 and 1, a sum of 3 and weights 2/3 and
			// 1/3; a weight failing IsNormal counts as 1 in the sum and becomes 1/sum below.
			var sum = colors.SelectKey().Select(w => w.IsNormal() ? w : 1).Sum();

			for (int id = 0; id < colors.Length; id++)
			{
				double w = colors[id].Key;
				if (w.IsNormal())
					w /= sum;
				else
					w = 1.0 / sum;
				colors[id] = colors[id].Value.Cache().WithKey(w);
			}

			return colors;
		}

		/// <summary>
		/// Color identity key: alpha of 16 or less maps to 0, otherwise alpha is forced to 0xFF, so
		/// ARGB 0x80FF0000 and 0xFFFF0000 share one key while opaque black stays distinct from
		/// transparent.
		/// </summary>
		private static int _ToArgbX(System.Drawing.Color c)
		{
			if (c.A <= 16)
				return 0;
			else
				return c.ToArgb() | unchecked((int)0xFF000000);
		}

		#region インスタンスコンストラクタ

		/// <summary> 色情報コレクションを設定して、固定長 <see cref="ColorIndexTable"/> を初期化します。 </summary>
		/// <param name="colors"> 設定する色情報コレクション。 </param>
		/// <param name="args"> 色情報の生成に使用する引数。 </param>
		internal ColorIndexTable(System.Drawing.Color[] colors, ColorTableMergeArguments args = null)
			: this(colors.Length, args)
		{
			// Reset keeps a repeated color at its first slot (a GIF table pads with black); setting
			// slot by slot would move it to the last.
			this._colors.Reset(colors.Select(c => c.Cache().WithKey(1.0 / colors.Length)));
		}

		/// <summary> 最大サイズを設定して、固定長 <see cref="ColorIndexTable"/> を初期化します。 </summary>
		/// <param name="maxLength"> 最大サイズ。 </param>
		/// <param name="args"> 色情報の生成に使用する引数。 </param>
		public ColorIndexTable(int maxLength, ColorTableMergeArguments args = null)
		{
			// Capacity is clamped to 0..256; empty slots hold a NaN weight, and ColorCountComparer
			// keeps the stored colors distinct by key.
			this._colors = new Collections.Generic.VectorDistinctSet<KeyValuePair<double, System.Drawing.Color>>(
				maxLength.Limit(0, 256), new KeyValuePair<double, System.Drawing.Color>(Double.NaN,
					System.Drawing.Color.FromArgb(0)), new ColorCountComparer());
			this._args = args ?? new ColorTableMergeArguments(32);
			// Any change the slot set reports drops the LikeAs cache, whose stored indexes could
			// otherwise point at moved or replaced colors.
			_colors.Updated += this.ColorSetEdited;
		}

		#endregion

		#region プロパティ

		/// <summary> 指定したインデックスの色情報を取得します。 </summary>
		public System.Drawing.Color this[int index] { get { return this._colors[Math.Abs(index) % this._colors.Count].Value; } }

		/// <summary> 指定した色の色情報内での相対的な出現度を取得します。 </summary>
		/// <param name="color"> 出現度を取得する色。 </param>
		/// <returns> <paramref name="color"/> の相対的な出現度。 </returns>
		public double CountOf(System.Drawing.Color color)
		{
			// ColorCountComparer ignores the weight, so the lookup matches on color key alone; a
			// color not in the table yields 0.
			int id = _colors.IndexOf(color.Cache().WithKey(0.0));
			if (_colors.ContainsIndex(id))
				return this._colors[id].Key;
			else
				return 0.0;
		}

		/// <summary> 色を追加します。 </summary>
		/// <param name="color"> 追加する色。 </param>
		/// <param name="override"> 追加時に、指定の色が上書きを行うかどうかを示す真偽値。 </param>
		/// <returns> できた添字。 </returns>
		public int Add(System.Drawing.Color color, bool @override)
		{
			// A new color starts with weight 0; with override, an existing color's weight is
			// carried into the new entry.
			double count = 0.0;
			int id = IndexOf(color);
			if (id >= 0)
			{
				// Without override, an existing match is reused and nothing changes, so the cache
				// is kept.
				if (@override)
					count = _colors[id].Key;
				else
					return id;
			}
			int iid = _colors.Add(color.Cache().WithKey(count), @override);
			// Clears the LikeAs cache, since the added color may now be the nearest match for
			// cached colors.
			this.ColorSetEdited();
			return iid;
		}

		/// <summary> 指定の色を検索し、添字に返します。 </summary>
		/// <returns> <paramref name="color"/> が一致する色がパレット内にあれば <paramref name="color"/> のインデックス、一致しない色情報であったら -1。 </returns>
		public int IndexOf(System.Drawing.Color color)
		{
			return _colors.IndexOf(color.Cache().WithKey(0.0));
		}

		/// <summary> 指定の添字チャンネル <paramref name="index"/> が有効であるかを示す真偽値を取得します。 </summary>
		/// <remarks> ここで表す「有効」は、この添字で色情報が格納されていることを意味します。 </remarks>
		/// <param name="index"> 確認するインデックス。 </param>
		public bool IsValidIndex(int index) { return this._colors.ContainsIndex(index); }

		/// <summary> 色情報コレクションに格納できる最大の色情報数を取得します。 </summary>
		public int MaxCount { get { return this._colors.Count; } }

		/// <summary> 色情報コレクションに格納されている色情報数を取得します。 </summary>
		public int Count { get { return this._colors.ValidCount; } }

		public System.Drawing.Color? TransparentColor
		{
			get
			{
				// The slot reached here was found by its transparent key, so the returned color
				// has alpha of at most 16.
				var ti = this.TransparentColorIndex;
				return ti >= 0 ? this[ti] : (System.Drawing.Color?)null;
			}
			set
			{
				if (value.HasValue)
				{
					// The color is made opaque first so Add finds or inserts it as an ordinary
					// color instead of matching the current transparent slot; the slot Add returns
					// then becomes transparent.
					var c = System.Drawing.Color.FromArgb(value.Value.ToArgb() | unchecked((int)0xFF000000));
					this.TransparentColorIndex = this.Add(c, true);
				}
				else
					this.TransparentColorIndex = -1;
			}
		}

		/// <summary> <see cref="System.Drawing.Color.Transparent"/> が格納されているインデックスを取得または設定します。 </summary>
		public int TransparentColorIndex
		{
			get
			{
				// Every color with alpha 16 or less equals ARGB 0 under ColorCountComparer, so
				// this finds the transparent slot, or -1.
				return this.IndexOf(System.Drawing.Color.FromArgb(0));
			}
			set
			{
				// The current transparent slot first gets an opaque color not yet in the table,
				// keeping its weight, so two slots never share the transparent key at once.
				int id = IndexOf(System.Drawing.Color.FromArgb(0));
				if (id >= 0)
					this._colors[id] = this._colors[id].Key
						.Cache().WithValue(CreateNewColor(this._colors[id].Value));
				// Only indexes below Count, the number of filled slots, are made transparent by
				// zeroing alpha and keeping RGB; any other value, such as -1, leaves no
				// transparent slot.
				if (0 <= value && value < this.Count)
					this._colors[value] = this._colors[value].Key
						.Cache().WithValue(System.Drawing.Color.FromArgb(
							this._colors[value].Value.ToArgb() & unchecked((int)0x00FFFFFF)));
			}
		}

		/// <summary> 最も出現度の高い色のインデックスを取得します。 </summary>
		public int KeyMaxColorIndex
		{
			get
			{
				// Picks the filled slot with the largest weight; -1 when no slot is filled.
				var indexex = _colors.ValidItemIndexes.MaxBy(_ => _.Element.Key).SelectIndex().FirstOrDefault(-1);
				return indexex;
			}
		}

		#endregion

		#region 関数

		/// <summary> 指定の色を透明色としたときに附随する色を生成します。 </summary>
		/// <param name="baseColor"> 透明になる色。 </param>
		/// <returns> 附随する色。 </returns>
		public System.Drawing.Color CreateNewColor(System.Drawing.Color baseColor)
		{
			// The RGB part is made opaque; if the table already holds it, channels are nudged one
			// step at a time toward 0x80 until an absent color turns up.
			int color = baseColor.ToArgb() & 0xffffff;
			var basecolor = System.Drawing.Color.FromArgb(color | unchecked((int)0xff000000));
			if (ContainsColor(basecolor))
			{
				// Each delta sits on its channel's byte; subtracting it moves a channel above 0x80
				// down and one below 0x80 up, and a channel at 0x80 is skipped, so no channel
				// wraps into its neighbour.
				int dr = (basecolor.R > 0x80 ? 1 : -1) << 16,
					dg = (basecolor.G > 0x80 ? 1 : -1) << 8,
					db = (basecolor.B > 0x80 ? 1 : -1);
				// Each pass tries G, then B, then R, returning the first absent color; the loop
				// ends once all reach 0x808080. Example: with opaque 0xFF0000 present, G rises
				// giving 0xFF0100, then B rises giving 0xFF0101, then R falls giving 0xFE0101.
				while (color != 0x808080)
				{
					if (basecolor.G != 0x80)
					{
						color -= dg;
						basecolor = System.Drawing.Color.FromArgb(color | unchecked((int)0xff000000));
						if (!ContainsColor(basecolor))
							break;
					}
					if (basecolor.B != 0x80)
					{
						color -= db;
						basecolor = System.Drawing.Color.FromArgb(color | unchecked((int)0xff000000));
						if (!ContainsColor(basecolor))
							break;
					}
					if (basecolor.R != 0x80)
					{
						color -= dr;
						basecolor = System.Drawing.Color.FromArgb(color | unchecked((int)0xff000000));
						if (!ContainsColor(basecolor))
							break;
					}
				}
			}
			return basecolor;
		}

		/// <summary> 指定の色が色情報コレクション内に含まれているかを示す真偽値を取得します。 </summary>
		/// <remarks> 厳密には <see cref="Equals"/> でチェックしています。 </remarks>
		/// <param name="color"> チェックする色。 </param>
		/// <returns> 含まれているときに true、そうでないときに false。 </returns>
		public bool ContainsColor(System.Drawing.Color color)
		{
			return this._colors.ContainsValue(color.Cache().WithKey(0.0));
		}

		/// <summary> 指定の添字内容を入れ換えます。 </summary>
		/// <param name="i"> 入れ換える添字。 </param>
		/// <param name="j"> 入れ換えられる添字。 </param>
		/// <returns> <paramref name="i"/> または <paramref name="j"/> が無効な添字であると、<value>false</value>、それ以外は <value>true</value>。 </returns>
		internal bool ExchangeIndexes(int i, int j)
		{
			return this._colors.Swap(i, j);
		}

		private void ColorSetEdited()
		{
			// _selector is created lazily by LikeAs, so it can still be null here.
			if (this._selector != null)
				this._selector.Clear();
		}

		/// <summary> 指定の色に似た色の添字を取得します。 </summary>
		/// <param name="color"> 似た色情報が欲しい色。 </param>
		/// <returns> 似た色の色情報の添字。 </returns>
		public int LikeAs(System.Drawing.Color color)
		{
			// An exact key match wins before the cache or any distance is consulted.
			int id = this.IndexOf(color);
			if (0 <= id) return id;
			if (_selector == null)
				_selector = new Dictionary<int, int>();
			// Cached by color key, so colors differing only in alpha above 16 share one entry.
			if (_selector.TryGetValue(_ToArgbX(color), out id))
				return id;
			// Otherwise the filled slot nearest by the ItemToCenterDistance of _args is chosen, or
			// -1 when none is filled.
			var indexex = _colors.ValidItemIndexes
				.MinBy(cand => _args.ItemToCenterDistance.Invoke(cand.Element.Value, color))
				.SelectIndex().FirstOrDefault(-1);
			// Storing stops once the cache exceeds 4096 entries, bounding it at 4097; later misses
			// are recomputed each time.
			if (_selector.Count <= 4096)
				_selector[_ToArgbX(color)] = indexex;
			return indexex;
		}

		/// <summary> カラーセットを作成します。 </summary>
		public static ColorIndexTable FromColors(IEnumerable<System.Drawing.Color> colors, ColorTableMergeArguments args = null)
		{
			Checker.ArgumentNotNull(colors);

			var _colors = CountColors(colors);
			Checker.ArgumentTrue(_colors.Length > 0);
			// Since + binds tighter than <<, capacity is 1 << (Log2(n - 1) + 1); if Log2 rounds
			// down, 5 distinct colors give 1 << 3 = 8 slots.
			var maxi = 1 << BitLogic.Log2(_colors.Length - 1) + 1;
			var res = new ColorIndexTable(maxi, args);
			// Reset fills the slots heaviest first, in the order CountColors sorted them.
			res._colors.Reset(_colors);
			return res;
		}

		/// <summary> サンプルから色を生成にします。 </summary>
		/// <param name="samples"> サンプルとするカラーのコレクション。 </param>
		public void SetFromSample(IEnumerable<System.Drawing.Color> samples, ColorTableMergeArguments args = null)
		{
			int count;
			// The count of directly kept colors is needed only when a mapping is built.
			this.SetFromData(CountColors(samples), out count, args);
		}

		/// <summary>
		/// Fills the table from samples and returns a function from any color to a slot index.
		/// </summary>
		public Func<System.Drawing.Color, int> SetFromSampleToIndex(IEnumerable<System.Drawing.Color> samples, ColorTableMergeArguments args = null)
		{
			return this.SetFromDataToIndex(CountColors(samples), args);
		}

		private Func<System.Drawing.Color, int> SetFromDataToIndex(KeyValuePair<double, System.Drawing.Color>[] data, ColorTableMergeArguments args)
		{
			int skip_color;
			args = args ?? this._args;
			var clusters = this.SetFromData(data, out skip_color, args);
			// A clustered sample maps to its cluster's position plus skip_color, because
			// SetFromData stores the kept colors first and the cluster centers after them.
			var dict = clusters.Select(cls => cls.Items).SelectMany((sample_items, index) => sample_items.Select(p => _ToArgbX(p.Value).Cache().WithValue(index + skip_color))).ToDictionary();
			// Colors stored directly in a slot map to that slot, overriding any cluster entry with
			// the same key.
			foreach (var t in this._colors.ValidItemIndexes)
				dict[_ToArgbX(t.Element.Value)] = t.Index;
			var distance = (args ?? this._args).ItemToCenterDistance;
			// The returned function holds dict and clusters; an unseen color goes to the nearest
			// cluster center, and with no clusters FirstOrDefault yields 0.
			return color =>
			{
				int tocolor = _ToArgbX(color);
				int value;
				if (dict.TryGetValue(tocolor, out value))
					return value;
				var res = clusters.Select(cls => cls.Center).Indexed().MinBy(cand => distance(cand.Element, color)).SelectIndex().Select(i => i + skip_color).FirstOrDefault();
				return res;
			};
		}

		private Collections.Generic.ReadOnlyVector<Analysis.Cluster<KeyValuePair<double, System.Drawing.Color>, System.Drawing.Color>> SetFromData(KeyValuePair<double, System.Drawing.Color>[] data, out int skipColorCount, ColorTableMergeArguments args)
		{
			args = args ?? this._args;

			// IndexMargin is capped at half of the smaller of capacity and data length, and
			// written back into args, which may be this table's own _args. Example: capacity 256,
			// margin 32 and 1000 colors keep margin 32 and give count 224.
			args.IndexMargin = args.IndexMargin.LimitMax(Math.Min(this.MaxCount, data.Length) / 2);
			var count = Math.Min(this.MaxCount - args.IndexMargin, data.Length);
			// count never exceeds data.Length, so this branch runs when every color fits in
			// capacity minus margin; colors are copied in order and no clusters are returned.
			if (data.Length <= count)
			{
				this._colors.Clear();
				skipColorCount = data.Length;
				for (int i = 0; i < data.Length; i++)
					this._colors[i] = data[i];
				return TypeInference.Array(new Analysis.Cluster<KeyValuePair<double, System.Drawing.Color>, System.Drawing.Color>[0]).ToReadOnlyVector();
			}

			// Negative weights are left out of the total.
			var sum = data.SelectKey().Where(w => w >= 0).Sum();
			// Fully transparent colors and colors heavier than an even share sum / count keep
			// their own slots, at most count / 3 of them, in data order (heaviest first when data
			// comes from CountColors); count 224 allows up to 74.
			var skip_colors = Enumerable.Range(0, data.Length).Where(i => data[i].Value.A == 0 || data[i].Key > sum / count).Take(count / 3).ToArray();
			var ncount = count - skip_colors.Length;
			// The remaining colors are clustered into the slots left over.
			var clusters = Analysis.ClusterAnalysis.KMeansClustering(data.SkipAt(skip_colors), ncount, args ?? this._args);

			this._colors.Clear();
			var ic = 0;
			unchecked
			{
				// Kept colors fill slots 0 to skip_colors.Length - 1; each cluster center follows
				// with the summed weight of its members.
				for (; ic < skip_colors.Length; ic++)
				{
					this._colors[ic] = data[skip_colors[ic]];
				}
				for (int i = 0; i < clusters.Count; i++)
				{
					this._colors[ic] = clusters[i].Center.Cache().WithKey(clusters[i].Items.SelectKey().Sum());
					ic++;
				}
			}
			skipColorCount = skip_colors.Length;
			return clusters;
		}

		public BitmapBuilderIndexed CreateBitmap(int width, int height)
		{
			// The builder gets this table and its full capacity, not just the filled count.
			var bmp = new BitmapBuilderIndexed(width, height, this.MaxCount, this);
			return bmp;
		}

		public BitmapBuilderIndexed CreateBitmapFromImage(System.Drawing.Image img)
		{
			Checker.ArgumentNotNull(img);

			var bitmap = BitmapBuilder.FromImage(img);
			return this.CreateBitmapFromImage(bitmap);
		}

		public BitmapBuilderIndexed CreateBitmapFromImage(BitmapBuilder bmp)
		{
			Checker.ArgumentNotNull(bmp);

			var size = bmp.Size;
			var result = this.CreateBitmap(size.Width, size.Height);
			// Each pixel is assigned as a color to the indexed builder, which was created with
			// this table.
			for (int y = 0; y < size.Height; y++)
				for (int x = 0; x < size.Width; x++)
					result[x, y] = bmp[x, y];
			return result;
		}

		public System.Drawing.Imaging.ColorPalette CreatePalette()
		{
			int count = this.Count;
			System.Drawing.Imaging.ColorPalette palette;
			// A 1x1 bitmap in the format chosen from the filled count supplies the ColorPalette
			// object, since that type has no public constructor; count is passed by reference to
			// GetFormat.
			using (var temp = new System.Drawing.Bitmap(1, 1, BitmapBuilderIndexed.GetFormat(ref count)))
				palette = temp.Palette;
			// Colors of the slots are copied in slot order into the entries, starting at entry 0.
			Collections.Generic.CollectionExtensions.CopyTo(this._colors.SelectValue(), palette.Entries, 0);
			return palette;
		}

		internal static KeyValuePair<Func<System.Drawing.Color, int>, ColorIndexTable> MergeTables(IEnumerable<ColorIndexTable> tables, int colorCount = 256, ColorTableMergeArguments args = null)
		{
			Checker.ArgumentNotNull(tables);

			var all = tables.Where().ToArray();
			Checker.ArgumentTrue(all.Length >= 1);
			// Slot pairs of all tables are pooled; merge arguments default to those of the first
			// table.
			var data = all.SelectMany(t => t._colors);
			args = args ?? all  .Select(t => t._args).FirstOrDefault();
			return MergeTablesCore(colorCount, args, data);
		}

		internal static KeyValuePair<Func<System.Drawing.Color, int>, ColorIndexTable> MergeTables(IEnumerable<BitmapBuilder> images, int colorCount = 256, ColorTableMergeArguments args = null)
		{
			Checker.ArgumentNotNull(images);

			var all = images.Where().ZipKey(i => i as BitmapBuilderIndexed).ToArray();
			Checker.ArgumentTrue(all.Length >= 1);
			// Indexed images contribute their table's slots; other images are counted pixel by
			// pixel, and CountColors normalizes per image, so a 10x10 and a 1000x1000 image each
			// add a total weight of 1.
			var data = all.SelectMany(pair =>
			{
				if (pair.Key != null)
					return pair.Key.ColorIndexTable._colors.AsEnumerable();
				var img = pair.Value;
				var wi = Enumerable.Range(0, img.Size.Width);
				var hi = Enumerable.Range(0, img.Size.Height);
				return CountColors(hi.SelectMany(y => wi.Select(x => img[x, y])));
			});
			// Arguments default to the first indexed image's table; with none, they stay null and
			// the new table's default is used.
			args = args ?? all.SelectKey().Where().Select(ind => ind.ColorIndexTable._args).FirstOrDefault();
			return MergeTablesCore(colorCount, args, data);
		}

		private static KeyValuePair<Func<System.Drawing.Color, int>, ColorIndexTable> MergeTablesCore(int colorCount, ColorTableMergeArguments args, IEnumerable<KeyValuePair<double, System.Drawing.Color>> data)
		{
			// Entries merge by exact ARGB; only weights passing IsNormal and above 0 are summed,
			// and each group keeps its first color.
			var counts = data.GroupBy(pair => pair.Value.ToArgb()).Select(group =>
				group.SelectKey().Where(count => count.IsNormal() && count > 0).Sum().Cache().WithValue(
				group.SelectValue().FirstOrDefault())).ToArray();
			// colorCount is clamped to 256 by the constructor.
			var theone = new ColorIndexTable(colorCount, args);
			Func<System.Drawing.Color, int> set = theone.SetFromDataToIndex(counts, args);
			return new KeyValuePair<Func<System.Drawing.Color, int>, ColorIndexTable>(set, theone);
		}

		#endregion

		#region IEnumerable<Indexed<KeyValuePair<double, Color>>> メンバ

		public System.Collections.Generic.IEnumerator<Collections.Generic.Indexed<KeyValuePair<double, System.Drawing.Color>>> GetEnumerator()
		{
			// Only filled slots are enumerated, each with its slot index.
			return this._colors.ValidItemIndexes
				.GetEnumerator();
		}

		#endregion

		#region IEnumerable メンバ

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		public sealed override bool Equals(ColorIndexTable other)
		{
			if (other == null) return false;
			if (object.ReferenceEquals(this, other)) return true;
			// Tables are equal when capacities match and every slot, filled or empty, has the same
			// ARGB; weights are ignored.
			if (this._colors.Count != other._colors.Count)
				return false;
			for (int i = 0; i < this._colors.Count; i++)
			{
				if (this._colors[i].Value.ToArgb() != other._colors[i].Value.ToArgb())
					return false;
			}
			return true;
		}

		public sealed override int GetHashCode()
		{
			// XORs the keys of the first 10 filled slots, each hash shifted left by its position,
			// so slot order affects the result.
			var pre = (from c in this.Take(10).Select((_, i) => _ToArgbX(_.Element.Value).GetHashCode() << i) select c).Aggregate(0, (a, b) => a ^ b);
			return pre;
		}

		public sealed override string ToString() => this.ToTypeString() + "[" + this.Count + "]";

		/// <summary>
		/// Fixed-capacity slots of weight and color, kept distinct by color key.
		/// </summary>
		private readonly Collections.Generic.VectorDistinctSet<KeyValuePair<double, System.Drawing.Color>> _colors;
		private readonly ColorTableMergeArguments _args;

		/// <summary>
		/// LikeAs cache from color key to slot index, created on first miss and cleared on edits.
		/// </summary>
		private Dictionary<int, int> _selector;

		/// <summary>
		/// Slot equality by _ToArgbX alone: weights never matter, and all colors with alpha 16 or
		/// less compare equal.
		/// </summary>
		private sealed class ColorCountComparer :
			EqualityComparer<KeyValuePair<double, System.Drawing.Color>>
		{
			public sealed override bool Equals(KeyValuePair<double, System.Drawing.Color> x, KeyValuePair<double, System.Drawing.Color> y)
			{
				return _ToArgbX(x.Value) == _ToArgbX(y.Value);
			}

			public sealed override int GetHashCode(KeyValuePair<double, System.Drawing.Color> obj)
			{
				// Hashes the same key Equals compares, so equal entries hash alike.
				return _ToArgbX(obj.Value).GetHashCode();
			}
		}
	}
}
