/*
 * Builds and edits a GIF animation as an indexed collection of frames, each holding an indexed
 * bitmap with position, delay, disposal method and colour table. The static Create methods convert
 * source images to indexed form and can merge colour tables so that the frames not listed as local
 * share one table, which becomes the global table. ColorTableOptimize and DisposalOptimize then
 * rewrite tables, pixels, bounds and delays in place. ToGifData turns the frames that still have a
 * positive delay into a GifData.Animation. The collection base reaches the fixed-length frame
 * array through the GetImpl, SetImpl and CountImpl overrides.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Drawing {

	/// <summary>
	/// 『CharMYドロワー』の無圧縮形式のGIFのアニメーションのソースを表します。
	/// </summary>
	public sealed class GifAnimationSource : VectorAssignableCollectionCore<GifAnimationSource.Frame> {

		/// <summary>
		/// Shared table, or null when no table is shared; frames are matched against it by
		/// reference, never by content.
		/// </summary>
		private ColorIndexTable _global_table;
		private readonly Frame[] _source;


		/// <summary>
		/// 画像集に基づく<see cref="GifAnimationSource"/> を生成します。
		/// </summary>
		/// <param name="images">生成の基になる画像の集合。</param>
		/// <param name="commonColorTable">グローバルカラーテーブルにするかどうかの設定。 既定値は null です。</param>
		/// <param name="progress">処理進行度の管理機能。 既定値は null です。</param>
		/// <param name="localTableFrame">ローカルカラーテーブルにするフレーム番号の配列。</param>
		/// <returns>生成したインスタンス。</returns>
		public static GifAnimationSource Create( IEnumerable<ImageData> images, ColorTableMergeArguments commonColorTable = null, ProgressObserver progress = null, params int[] localTableFrame ) {
			// Turns each image into a BitmapBuilder and forwards every other argument unchanged to
			// the overload below.
			return Create( images.Where().Select( img => img.GetBitmapBuilder() ), commonColorTable, progress, localTableFrame );
		}


		/// <summary>
		/// 画像集に基づく<see cref="GifAnimationSource"/> を生成します。
		/// </summary>
		/// <param name="images">生成の基になる画像の集合。</param>
		/// <param name="commonColorTable">グローバルカラーテーブルにするかどうかの設定。 既定値は null です。</param>
		/// <param name="progress">処理進行度の管理機能。 既定値は null です。</param>
		/// <param name="localTableFrame">ローカルカラーテーブルにするフレーム番号の配列。</param>
		/// <returns>生成したインスタンス。</returns>
		public static GifAnimationSource Create( IEnumerable<BitmapBuilder> images, ColorTableMergeArguments commonColorTable = null, ProgressObserver progress = null, params int[] localTableFrame ) {
			Checker.ArgumentNotNull( images, 1, null );

			// Materialised once so that the index-based selections below all see the same
			// positions.
			var src = images.Where().ToArray();

			BitmapBuilderIndexed[] indexed;
			// Without merge arguments, each frame gets its own table from ToIndexed, and progress
			// reports i + 1 after frame i.
			if( commonColorTable == null ) {
				progress = progress.ToValid();
				progress.Start( "convert to indexed BMPs", src.Length );
				indexed = src.Select( (bmp,i)=> { var converted = bmp.ToIndexed(); progress.Step = i + 1; return converted; } ).ToArray();
				progress.Complete();

			} else {
				// A null localTableFrame counts as empty, and indices outside the frame range
				// simply never match.
				var local_indexes = new HashSet<int>( localTableFrame ?? new int[0] );
				// 全フレームがローカルテーブルになる可能性を排除する。
				if( Enumerable.Range( 0, src.Length ).All( i => local_indexes.Contains( i ) ) ) return Create( src, localTableFrame: localTableFrame ); // ローカルテーブルを再指定しているが大丈夫でしょう。


				// A non-null progress replaces the observer on the caller's merge-argument object,
				// so that object is changed.
				commonColorTable.Progress = progress ?? commonColorTable.Progress;
				// The merged results come back in the order of the non-local frames, which is why
				// other_index advances only for those frames in the loop.
				var other = BitmapBuilderIndexed.MergeColorIndexTable( src.Where( ( _, i ) => !local_indexes.Contains( i ) ), commonColorTable );

				indexed = new BitmapBuilderIndexed[src.Length];
				// Example: four frames with local set {1} give indexed[0]=other[0],
				// indexed[1]=src[1].ToIndexed(), indexed[2]=other[1], indexed[3]=other[2].
				for( int i = 0, other_index = 0; i < indexed.Length; i++ ) {
					if( local_indexes.Contains( i ) ) indexed[i] = src[i].ToIndexed();
					else indexed[i] = other[other_index++];
				}
			}

			// At least two frames are required, but this is checked only after all conversion work
			// is done.
			Checker.ArgumentTrue( indexed.Length >= 2, 1, null );
			var ret = new GifAnimationSource( indexed.Select( image => new Frame( image ) ).ToArray() );
			// With a shared table, the first frame not in localTableFrame carries it.
			if( commonColorTable != null ) ret._global_table = indexed.Where( ( _, i ) => !( localTableFrame ?? new int[0] ).Contains( i ) ).First().ColorIndexTable;
			return ret;
		}


		/// <summary>
		/// Null frames are rejected; the array itself enforces the index range.
		/// </summary>
		protected override void SetImpl( Int32 index, Frame value ) {
			Checker.ArgumentNotNull( value, 1, null );
			this._source[index] = value;
		}

		protected override Frame GetImpl( Int32 index ) => this._source[index];

		protected override Int32 CountImpl() => this._source.Length;


		/// <summary>
		/// Keeps the given array itself rather than a copy, so writes through the collection land
		/// in that array.
		/// </summary>
		internal GifAnimationSource( Frame[] source ) {
			_source = source;
		}

		/// <summary>
		/// -1 means no background index, and the setter clamps any lower value up to -1.
		/// </summary>
		private Int32 _background_color = -1;
		/// <summary>
		/// 背景色のインデックスを取得または設定します。
		/// </summary>
		public Int32 BackgroundColorIndex {
			get => this._background_color;
			set => this._background_color = value.LimitMin( -1 );
		}


		/// <summary>
		/// 全てのフレームで共有する色テーブルの取得または設定をします。
		/// </summary>
		public ColorIndexTable GlobalColorTable {
			get => this._global_table;
			// A non-null table is accepted only when its MaxCount equals the primal table's;
			// otherwise the assignment is silently ignored.
			set {
				var primal = this.GetPrimalTable();
				if( value == null || value.MaxCount == primal.MaxCount ) this._global_table = value;
			}
		}


		/// <summary>
		/// 全フレームが参照しうる最も原初的な色情報の取得をします。
		/// </summary>
		public ColorIndexTable GetPrimalTable() {
			// Joins the frames' tables and the global table through ConcatInFirst, filters them
			// with Where, and returns the first that remains, or null.
			return this._source.Select( s => s.ColorIndexTable ).ConcatInFirst( this._global_table ).Where().FirstOrDefault();
		}


		/// <summary>
		/// 現在の状態を<see cref="GifData.Animation"/> に変換します。
		/// </summary>
		public GifData.Animation ToGifData( bool useDNetCodec = true, ProgressObserver progress = null ) {
			// Frames with zero delay are left out of the output; DisposalOptimize zeroes the delay
			// of frames it removes, so they disappear here.
			var frames = this.Where( s => s.DelayTimeCentSec > 0 ).ToArray();
			int resulusion = frames.Length > 0 ? frames[0].Image.BitParPixel : 0;
			// All kept frames must share one bit depth; for example, an 8-bit frame next to a
			// 4-bit frame throws.
			Checker.ArgumentTrue( frames.Length > 0, 1, "there are no valid frame" );
			Checker.ArgumentTrue( frames.All( f => f.Image.BitParPixel == resulusion ), 1, null );

			progress = progress.ToValid();
			progress.Start( "create gif frames", frames.Length );
			var common_table = GifData.ColorTable.FromIndexTable( this._global_table );
			var sources = frames.Select( ( source, i ) => {
				// A frame gets the common table as its local table only if its own table is the
				// very object held as the global table.
				var local_table = this._global_table != null && Object.ReferenceEquals( this._global_table, source.Image.ColorIndexTable ) ? common_table : null;
				GifData data;
				if( useDNetCodec ) {
					data = GifData.FromImageSaveMethod( source.Image.Bitmap() );
					// When the .NET encoder is used, the image block of the encoded data (the
					// second block from GDI+, the first from libgdiplus) has its local table replaced.
					var image_block = data.Blocks.OfType<GifData.ImageBlock>().FirstOrDefault();
					if( image_block != null ) image_block.LocalColorTable = local_table;
				} else {
					// The first argument is the bit depth minus one, for example 7 for 8 bits per
					// pixel.
					data = new GifData( resulusion - 1, 0, source.Image, local_table );
				}
				progress.Step = i;
				return data;
			} ).ToArray();

			// The count check after conversion keeps frames[i] and ret.Frames[i] paired in the
			// loop below.
			var ret = GifData.Animation.Convert( sources );
			ret.GlobalColorTable = common_table;
			// An unset background index of -1 is written as 0.
			ret.BackgroundColorIndex = this._background_color.LimitMin( 0 );

			Checker.ArgumentTrue( sources.Length == ret.Frames.Count, 1, null );
			for( int i = 0; i < sources.Length; i++ ) {
				var uppder = frames[i];
				var lower = ret.Frames[i];
				lower.Position = uppder.Position;
				lower.DelayTimeCentSec = uppder.DelayTimeCentSec;
				lower.DisposalMothod = uppder.Optimization;
				lower.TransparentColorIndex = uppder.TransparentColorIndex;
				// A frame that uses the global table gets no local table when a common table
				// exists; every other frame gets its own.
				lower.LocalColorTable = common_table != null && Object.ReferenceEquals( this._global_table, uppder.ColorIndexTable ) ? null : GifData.ColorTable.FromIndexTable( uppder.ColorIndexTable );
			}
			progress.Complete();

			return ret;
		}


		/// <summary>
		/// Runs the setter on every frame; a null setter does nothing. Returns this so calls can be
		/// chained.
		/// </summary>
		public GifAnimationSource SetAll( Action<Frame> setter ) {
			if( setter != null ) foreach( var i in this ) setter( i );
			return this;
		}



		/// <summary>
		/// 色情報配列の最適化を実行します。
		/// </summary>
		public void ColorTableOptimize( Color? background, Boolean background0 = true, Boolean transparentCheck = true, ColorTableMergeArguments strictCommonTable = null, params int[] localTableFrame ) {
			// Steps: decide whether one table is truly shared, optionally force a merge, pick the
			// transparent colour, add transparency, then fix the background index and swap pixel
			// indices to match.
			var hash = new HashSet<Int32>( localTableFrame ?? new int[0] );
			// ローカルテーブルを持つべきではないフレーム。
			var cant_be_common = this._source.Where( ( _, i ) => !hash.Contains( i ) );
			// ローカルテーブルを持つべきフレーム。
			var local_tables = this._source.Where( ( _, i ) => hash.Contains( i ) );

			// 全フレームが同じ色テーブルを参照している場合に共通化。
			this._global_table = this.GetPrimalTable();
			// The global table survives only if every non-local frame that has a table references
			// that same object; frames with a null table don't break it.
			foreach( var um in cant_be_common ) if( um.ColorIndexTable != null && !Object.ReferenceEquals( this._global_table, um.ColorIndexTable ) ) {
					this._global_table = null;
					break;
				}
			// 色テーブルが真に共通化されていない場合強制的に共通化する。
			if( strictCommonTable != null && this._global_table == null ) {
				// Key maps a colour from a frame's old table to its index in the merged table, and
				// Value is the merged table itself.
				var new_table = ColorIndexTable.MergeTables( cant_be_common.Select( s => s.Image ), 256, strictCommonTable );
				this._global_table = new_table.Value;
				var func = new_table.Key;
				foreach( var s in cant_be_common ) {
					// The filter reads s.Image.ColorIndexTable, which is still the old table until
					// the assignment after it; swapping the two steps would look colours up in the
					// merged table.
					BitmapBuilderIndexed.Filtering action = ( x, y, index ) => func( s.Image.ColorIndexTable[index] );
					s.Image.Filter( action );
					s.Image.ColorIndexTable = this._global_table;
				}
			}
			// Without an explicit background, this takes the primal-table entry with the largest
			// Element.Key (the first if several tie) and uses its Element.Value colour.
			var transparent = background ?? this.GetPrimalTable().MaxBy( pair => pair.Element.Key ).FirstOrDefault().Element.Value;

			// 背景を透過指定にした場合。
			if( transparentCheck ) {
				if( this._global_table != null ) {
					// With a shared table, transparency is added only if some frame uses Overlay
					// or Redo; it then goes to the global table and to each local table that is a
					// different object.
					var sway = this._source.Any( s => s.Optimization == GifData.DisposalMethod.Overlay || s.Optimization == GifData.DisposalMethod.Redo );
					if( sway ) {
						ColorTableOptimizeSetTrans( transparent, this._global_table );
						foreach( var s in local_tables.Where( s => !Object.ReferenceEquals( s.ColorIndexTable, this._global_table ) ) ) ColorTableOptimizeSetTrans( transparent, s.ColorIndexTable );
					}
				} else foreach( var s in this._source ) {
						// Without a shared table, each Overlay or Redo frame gets transparency in
						// its own table.
						var sway = s.Optimization == GifData.DisposalMethod.Overlay || s.Optimization == GifData.DisposalMethod.Redo;
						if( sway ) ColorTableOptimizeSetTrans( transparent, s.ColorIndexTable );
					}
			}

			// 背景色を変更する。
			this._background_color = background0 ? 0 : this.GetPrimalTable().Add( transparent, true );

			// 背景色と重複する色を削る。
			if( this._background_color >= 0 ) {
				// When the transparent colour's index differs from the background index, the two
				// indices are swapped in the pixels and in the table, so every pixel still shows
				// the same colour. Example: background 0 and colour at 5 means pixels 5→0, pixels
				// 0→5, and entries 0 and 5 exchanged.
				if( this._global_table != null ) {
					var another = this._global_table.Add( transparent, true );
					if( another >= 0 && another != this._background_color ) {
						// Only non-local frames are remapped, because only they share the global
						// table.
						foreach( var s in cant_be_common ) ColorTableOptimizeChangeBackground( another, s );
						this._global_table.ExchangeIndexes( another, this._background_color );
					}
					foreach( var ocal in local_tables.Where( s => !Object.ReferenceEquals( s.ColorIndexTable, this._global_table ) ) ) {
						another = ocal.ColorIndexTable.Add( transparent, true );
						if( another >= 0 && another != this._background_color ) {
							ColorTableOptimizeChangeBackground( another, ocal );
							ocal.ColorIndexTable.ExchangeIndexes( another, this._background_color );
						}
					}
				} else foreach( var loc in this._source ) {
						var another = loc.ColorIndexTable.Add( transparent, true );
						if( another >= 0 && another != this._background_color ) {
							ColorTableOptimizeChangeBackground( another, loc );
							loc.ColorIndexTable.ExchangeIndexes( another, this._background_color );
						}
					}
			}
		}
		private static void ColorTableOptimizeSetTrans( Color background, ColorIndexTable table ) {
			// Example: ARGB FF112233 becomes 00112233.
			var t = Color.FromArgb( background.ToArgb() & 0xFFFFFF ); // アルファ値を 0 にした背景色。
			if( table.CountOf( t ) >= 0 ) table.TransparentColorIndex = -1;
			var trans = table.TransparentColorIndex;
			if( trans < 0 ) table.Add( t, true );
		}
		private void ColorTableOptimizeChangeBackground( Int32 from, Frame s ) {
			// Swaps the indices from and background both ways, so applying it twice restores the
			// image.
			s.Image.Filter( ( int x, int y, int index ) => index == from ? this._background_color : index == this._background_color ? from : index );
		}

		/// <summary>
		/// フレームの最適化を実行します。
		/// </summary>
		public void DisposalOptimize() {
			// Runs from the last frame down to frame 1 so that the delay of a removed frame can
			// pass to frame i-1; frame 0 is never optimised.
			for( int i = this.Count - 1; i > 0; i-- ) {
				var next = this[i];
				var add_time = 0;
				switch( next.Optimization ) {
					case GifData.DisposalMethod.Overlay: case GifData.DisposalMethod.Redo:
					var trans = next.TransparentColorIndex;
					// Overlay and Redo frames are optimised only when their table has a
					// transparent index.
					if( trans >= 0 ) {
						Frame prev = null;
						if( next.Optimization == GifData.DisposalMethod.Overlay ) {
							// Overlay compares with the nearest earlier frame that has a positive
							// delay; Redo compares with the nearest earlier Redo frame that has a
							// positive delay.
							for( var j = i - 1; j >= 0; j-- ) if( this[j].DelayTimeCentSec > 0 ) { prev = this[j]; break; }
						} else {
							for( var j = i - 1; j >= 0; j-- ) if( this[j].DelayTimeCentSec > 0 && this[j].Optimization == GifData.DisposalMethod.Redo ) { prev = this[j]; break; }
						}
						if( prev == null ) {
							// An Overlay frame with nothing before it becomes Fill; a Redo frame
							// stays as it is.
							if( next.Optimization == GifData.DisposalMethod.Overlay ) next.Optimization = GifData.DisposalMethod.Fill;
						} else add_time = DisposalOptimizeOverlay( next, prev );
					}
					break;
					case GifData.DisposalMethod.Fill:
					add_time = DisposalOptimizeTransparent( next, this._background_color );
					break;
				}
				// Example: if frame 3 with delay 10 changes nothing, frame 3 drops to 0 and frame
				// 2 gains 10, even when frame 2's own delay is 0.
				if( add_time > 0 ) this[i - 1].DelayTimeCentSec += add_time;
			}
		}
		private static Int32 DisposalOptimizeOverlay( Frame next, Frame previous ) {
			// Only the overlap of the two frames' bounds is scanned, and a pixel counts as changed
			// when its colour differs and its index isn't transparent.
			var con_area = Rectangle.Intersect( next.Bounds, previous.Bounds );
			var trans = next.TransparentColorIndex;
			return DisposalOptimize( trans, con_area, ( x, y ) => {
				var j = next.Image[x, y];
				return j.ToArgb() != previous.Image[x, y].ToArgb() && next.Image.GetPixelIndex( x, y ) != trans; // 前の色と違うことと透過色で上書きされないことが必要。
			}, next );
		}
		private static Int32 DisposalOptimizeTransparent( Frame target, Int32 background ) {
			// Without a background index, Fill frames are left alone.
			if( background < 0 ) return 0;
			// 背景色は上書きされる。
			return DisposalOptimize( -1, target.Bounds, ( x, y ) => { var j = target.Image.GetPixelIndex( x, y ); return j != background; }, target );
		}
		/// <summary>
		/// Finds the bounding box of pixels that validPixel accepts and writes defaultIndex into
		/// the rest when it is zero or more; Overlay passes the transparent index and Fill passes
		/// -1.
		/// </summary>
		private static Int32 DisposalOptimize( Int32 defaultIndex, Rectangle area, Predicate<Int32, Int32> validPixel, Frame target ) {
			// The minimums start past the far edge and the maximums start before the near edge, so
			// max_x < min_x afterwards means no pixel was accepted.
			var min_x = area.Right;
			var min_y = area.Bottom;
			var max_x = area.Left - 1;
			var max_y = area.Top - 1;
			// 上書きされる領域の設定。 マージン的なものを除外した領域。
			for( var i = area.Top; i < area.Bottom; i++ ) {
				for( var j = area.Left; j < area.Right; j++ ) {
					if( validPixel( j, i ) ) {
						// 上書きされる部分
						min_x = Math.Min( j, min_x );
						min_y = Math.Min( i, min_y );
						max_x = Math.Max( j, max_x );
						max_y = Math.Max( i, max_y );
					} else if( defaultIndex >= 0 ) target.Image.SetPixelIndex( j, i, defaultIndex ); // 上書きされない部分。
				}
			}
			// A frame with no changing pixels is made invisible by setting its delay to 0, and its
			// old delay is returned to the caller.
			if( max_x < min_x ) { // 上書きされる部分が無い場合。
				var time = target.DelayTimeCentSec;
				target.DelayTimeCentSec = 0;
				return time; // 消えたフレームの時間をここで返す。
			}

			// 小さな領域に再配置。
			var new_size = new Size( max_x - min_x + 1, max_y - min_y + 1 );
			// Example: changes inside columns 2..5 and rows 3..4 give a 4x2 image, and the
			// position moves by (2,3).
			var new_pos = target.Position.Add( min_x, min_y );
			if( !new_size.Equals( target.Image.Size ) ) {
				var copy_from = target.Image;
				// The new bitmap comes from the same table, so the copied indices keep their
				// colours.
				var copy_to = target.ColorIndexTable.CreateBitmap( new_size.Width, new_size.Height );
				for( var y = 0; y < new_size.Height; y++ ) for( var x = 0; x < new_size.Width; x++ ) copy_to.SetPixelIndex( x, y, copy_from.GetPixelIndex( x + min_x, y + min_y ) );
				target.Image = copy_to;
				target.Position = new_pos;
			}

			return 0;
		}



		/// <summary>
		/// 一つのフレームの情報を表します。
		/// </summary>
		public sealed class Frame : ComponentModel.PelsaVanCore.NonElement {
			private BitmapBuilderIndexed _image;
			private Point _pos = Point.Empty;
			private GifData.DisposalMethod _optimization = GifData.DisposalMethod.Fill;
			/// <summary>
			/// Defaults are origin position, Fill disposal and a delay of 100 hundredths, which is
			/// one second.
			/// </summary>
			private Int32 _time = 100;

			/// <summary>
			/// このフレームのソースを基にした<see cref="GifAnimationSource.Frame"/> の新しいインスタンスを生成します。
			/// </summary>
			/// <param name="image">このフレームが内部で使用する画像。</param>
			/// <exception cref="ArgumentNullException"><paramref name="image"/> is null.</exception>
			public Frame( BitmapBuilderIndexed image ) {
				Checker.ArgumentNotNull( image, 1, null );
				this._image = image;
			}


			/// <summary>
			/// このフレームが内部で使用する画像の取得または設定をします。
			/// </summary>
			public BitmapBuilderIndexed Image {
				get => this._image;
				// Null is ignored, so Image keeps its previous value and is never null after
				// construction.
				set => this._image = value ?? this._image;
			}

			/// <summary>
			/// このフレームの全体画像での(Left,Top)座標を取得または設定をします。
			/// </summary>
			public Point Position {
				get => this._pos;
				set => this._pos = value;
			}
			/// <summary>
			/// このフレームの最適化指定を取得または設定をします。
			/// </summary>
			public GifData.DisposalMethod Optimization {
				get => this._optimization;
				set => this._optimization = value;
			}

			/// <summary>
			/// このフレームの保持時間を百分の一秒で取得または設定をします。
			/// </summary>
			public Int32 DelayTimeCentSec {
				get => this._time;
				// Clamped to the 16-bit range of a GIF delay; for example 70000 becomes 65535 and
				// -5 becomes 0.
				set => this._time = value.Limit( 0, 65535 );
			}


			/// <summary>
			/// 全体画像での座標 (x, y) の色を取得します。
			/// </summary>
			/// <param name="x">全体画像での x 座標。</param>
			/// <param name="y">全体画像での y 座標。</param>
			/// <returns>指定した座標のピクセル色。</returns>
			public Color this[Int32 x, Int32 y] {
				get {
					// Converts whole-animation coordinates to image coordinates; outside the image
					// it returns ARGB 0, which is fully transparent black.
					x -= this.Position.X;
					y -= this.Position.Y;
					if( x < 0 || this.Image.Size.Width <= x || y < 0 || this.Image.Size.Height <= y ) return Color.FromArgb( 0 ); // 空欄の値
					return this.Image[x, y];
				}
			}
			/// <summary>
			/// 全体画像での座標 (x, y) のピクセルを示すインデックスを取得します。
			/// </summary>
			/// <param name="x">全体画像での x 座標。</param>
			/// <param name="y">全体画像での y 座標。</param>
			/// <returns>指定した座標のピクセルのインデックス。 空欄の場合は負数が返ります。</returns>
			public Int32 GetPixelIndex( Int32 x, Int32 y ) {
				x -= this.Position.X;
				y -= this.Position.Y;
				// Returns -1 outside the image, so callers can tell empty space apart from index
				// 0.
				if( x < 0 || this.Image.Size.Width <= x || y < 0 || this.Image.Size.Height <= y ) return -1; // 空欄の値
				return this.Image.GetPixelIndex( x, y );
			}


			/// <summary>
			/// <see cref="Position"/> と<see cref="PelsaVan.Drawing.BitmapBuilder.Size"/> の長方形を取得します。
			/// </summary>
			public Rectangle Bounds => new Rectangle( this.Position, this.Image.Size );


			/// <summary>
			/// このフレームに使用されている<see cref="ColorIndexTable"/> を取得します。
			/// </summary>
			public ColorIndexTable ColorIndexTable => this._image.ColorIndexTable;

			/// <summary>
			/// 透過色のインデックスを取得または設定をします。
			/// </summary>
			public Int32 TransparentColorIndex {
				// The transparent index is stored in the colour table, so setting it on one frame
				// changes every frame that shares that table.
				get => this._image.ColorIndexTable.TransparentColorIndex;
				set => this._image.ColorIndexTable.TransparentColorIndex = value;
			}
			/// <summary>
			/// 透過色を取得または設定します。
			/// </summary>
			public Color? TransparentColor {
				get => this._image.ColorIndexTable.TransparentColor;
				set => this._image.ColorIndexTable.TransparentColor = value;
			}


			/// <summary>
			/// この<see cref="GifAnimationSource.Frame"/> に関する情報を表す文字列を取得します。 この型はオーバーライドされません。
			/// </summary>
			public sealed override String ToString() => base.ToTypeString();
		}
	}
}
