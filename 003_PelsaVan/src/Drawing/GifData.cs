/*
 * Parses GIF bytes into an editable model and writes that model back: a screen header with an
 * optional global color table, followed by a list of image and extension blocks. FromByteStream
 * moves a byte enumerator through CreateCore, which reads the 13-byte header and the table, and
 * then through the constructor's CreateBlocks, where the image and extension parsers take turns
 * until neither accepts the current byte. Each parser expects reader.Current to be on its first
 * byte and leaves it on its own last byte, and GetBytes does the stepping. Blocks keep a reference
 * to their owning GifData for the global table fallback and are re-owned through ChangeOwner when
 * moved into an Animation, which pairs images with their graphic control extensions as frames. The
 * Data properties rebuild the byte stream in file order and recompute every packed field from
 * current state.
 */
using System;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PelsaVan;
using PelsaVan.Analysis;
using System.IO;
using PelsaVan.Collections.Generic;
using PelsaVan.IO;
using System.Drawing;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Drawing
{
	public partial class GifData : NonElement
	{
		/// <summary>
		/// Bit positions and masks of the screen descriptor's packed byte: bit 7 flags a global
		/// table, bits 4 to 6 hold the color resolution, bit 3 the sort flag and bits 0 to 2 the
		/// table size field. CreateCore reads with them and PackedFields writes with them.
		/// </summary>
		private const int __shift_GlobalColorTableFlag = 7;
		private const int __shift_SortFlag = 3;
		private const int __mask_ColorResolution = 0x70;
		private const int __mask_SizeOfGlobalColorTable = 0x07;

		/// <summary>
		/// Filled only by a successful build, so a failed build (null) is tried again on the next
		/// call, and every caller receives the same instance.
		/// </summary>
		private static ColorPalette _default_palette;
		private static ColorPalette GetDefaultColorPalette( )
		{
			if ( _default_palette != null )
			{
				return _default_palette;
			}

			_default_palette = GetNewColorPalette( );
			return _default_palette;
		}
		/// <summary>
		/// Gets the palette GDI+ writes for an 8 bpp GIF by saving a 1x1 indexed bitmap to memory
		/// and loading it back. ToPalette asks for a fresh one each time, so the cached default is
		/// never edited. Save failures are reported through Checker.Inform and give null.
		/// </summary>
		private static ColorPalette GetNewColorPalette( )
		{
			Bitmap bmp = new Bitmap( 1, 1, PixelFormat.Format8bppIndexed );
			using ( MemoryStream ms = new MemoryStream( ) )
			{
				try
				{
					bmp.Save( ms, ImageFormat.Gif );
				}
				catch ( Exception ex )
				{
					Checker.Inform( ex );
					return null;
				}

				// The save left the stream at its end, so it is rewound before FromStream reads
				// it.
				ms.Position = 0;
				Image image = Image.FromStream( ms );
				return image.Palette;
			}
		}

		/// <summary>
		/// Raw table with 3 bytes per entry in red, green, blue order, as stored in the file. The
		/// entry count is always a power of two from 2 to 256 because it comes from the 3-bit size
		/// field.
		/// </summary>
		public sealed class ColorTable : ElementValue<GifData.ColorTable>, IEnumerable<Color>
		{
			private readonly bool _sorted;
			private readonly byte[] _data;
			public ColorTable( int size, bool sorted )
			{
				_sorted = sorted;
				// Shift binds looser than +, so this is 1 << (field + 1) entries of 3 bytes each.
				// Field 0 gives 2 entries (6 bytes) and field 7 gives 256 (768 bytes). The mask
				// wraps larger values, so 8 acts as 0.
				int length = ( 1 << ( size & __mask_SizeOfGlobalColorTable ) + 1 ) * 3;
				_data = new byte[ length ];
			}

			public IEnumerable<byte> Data
			{
				get
				{
					return _data.ToEnumerable();
				}
			}
			/// <summary>
			/// Entry i lives at bytes 3i to 3i+2. Setting a color drops its alpha, and reading one
			/// always gives an opaque color. Only the array's own bounds check applies.
			/// </summary>
			public Color this[ int index ]
			{
				get
				{
					return Color.FromArgb( _data[ index * 3 + 0 ], _data[ index * 3 + 1 ], _data[ index * 3 + 2 ] );
				}
				set
				{
					_data[ index * 3 + 0 ] = value.R;
					_data[ index * 3 + 1 ] = value.G;
					_data[ index * 3 + 2 ] = value.B;
				}
			}

			public IEnumerator<Color> GetEnumerator( )
			{
				// Yields Count colors built by the indexer, so each Color is a value copy that is
				// not tied to the table.
				return Enumerable.Range( 0, Count ).Select( i => this[ i ] ).GetEnumerator( );
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator( )
			{
				return GetEnumerator( );
			}

			/// <summary>
			/// Starts from a new default GIF palette and overwrites its leading entries, up to the
			/// smaller of the two lengths. Palette entries beyond Count keep the default colors.
			/// </summary>
			public ColorPalette ToPalette( )
			{
				ColorPalette palette = GifData.GetNewColorPalette( );
				Color[ ] colors = palette.Entries;
				for ( int i = 0 ; i < Count && i < colors.Length ; i++ )
				{
					colors[ i ] = this[ i ];
				}
				return palette;
			}
			/// <summary>
			/// The size field comes from the palette length: with Log2 of 256 being 8, a 256-entry
			/// palette gives field 7 and a 256-entry table. Palette entries beyond the table are
			/// ignored, and table entries beyond the palette stay black.
			/// </summary>
			public static GifData.ColorTable FromPalette( ColorPalette palette )
			{
				Checker.ArgumentNotNull( palette, ParamCD.Caller );
				Color[ ] colors = palette.Entries;

				GifData.ColorTable table = new GifData.ColorTable( BitLogic.Log2( colors.Length ) - 1, false );
				for ( int i = 0 ; i < table.Count && i < colors.Length ; i++ )
				{
					table[ i ] = colors[ i ];
				}

				return table;
			}
			/// <summary>
			/// Built from a new array of the current colors, so later writes to this table do not
			/// change that array.
			/// </summary>
			public ColorIndexTable ToIndexTable( )
			{
				ColorIndexTable table = new ColorIndexTable( this.ToArray( ) );
				return table;
			}
			/// <summary>
			/// The table is sized by MaxCount, not Count, so unused capacity becomes zero-filled
			/// black entries: MaxCount 16 with Count 5 gives 16 entries, of which the last 11 are
			/// black. A null input gives null.
			/// </summary>
			public static GifData.ColorTable FromIndexTable( ColorIndexTable table )
			{
				if ( table == null )
					return null;

				GifData.ColorTable ct = new GifData.ColorTable( BitLogic.Log2( table.MaxCount ) - 1, false );
				for ( int i = 0 ; i < table.Count ; i++ )
				{
					ct[ i ] = table[ i ];
				}

				return ct;
			}

			/// <summary>
			/// The reader must be on the first table byte, and afterwards Current is on the byte
			/// after the table. Returns false when the input ended before the last entry was
			/// written; bytes not read stay zero.
			/// </summary>
			public bool ReadData( IEnumerator<byte> reader )
			{
				Checker.ArgumentNotNull( reader, ParamCD.Caller );

				int last = -1;
				foreach ( var xx in GifData.Block.GetBytes( reader, _data.Length ).Indexed( ) )
				{
					_data[ xx.Index ] = xx.Element;
					last = xx.Index;
				}
				return ( last == _data.Length - 1 );
			}
			/// <summary>
			/// Returns this table when it already fits; otherwise returns a new table with the
			/// smaller size field, taken as Log2(count) - 1 as in Size, the same sort flag, and
			/// content filled from this table's bytes.
			/// </summary>
			public ColorTable Limit( int count )
			{
				int count_bit = BitLogic.Log2( count ) - 1 & __mask_SizeOfGlobalColorTable;

				if ( this.Size <= count_bit )
					return this;

				ColorTable table = new ColorTable( count_bit, _sorted );
				_data.AsEnumerable( ).CopyTo( table._data, 0 );
				return table;
			}

			public bool Sorted
			{
				get
				{
					return _sorted;
				}
			}
			public int Count
			{
				get
				{
					return _data.Length / 3;
				}
			}
			/// <summary>
			/// The 3-bit field written to packed bytes, the inverse of the constructor: 256 entries
			/// give 7 and 2 entries give 0.
			/// </summary>
			public int Size
			{
				get
				{
					int size = BitLogic.Log2( this.Count ) - 1 & __mask_SizeOfGlobalColorTable;
					return size;
				}
			}
			/// <summary>
			/// Compares raw bytes only. The sort flag takes no part, so tables with the same colors
			/// and different flags are equal.
			/// </summary>
			public sealed override bool Equals( GifData.ColorTable other )
			{
				if ( other == null )
				{
					return false;
				}

				if ( object.ReferenceEquals( this, other ) )
				{
					return true;
				}

				if ( _data.Length != other._data.Length )
				{
					return false;
				}

				for ( int index = 0 ; index < _data.Length ; index++ )
				{
					if ( _data[ index ] != other._data[ index ] )
					{
						return false;
					}
				}

				return true;
			}
			/// <summary>
			/// XOR of the first ten colors' hashes, each shifted left by its index. A table always
			/// has at least two entries, so Aggregate never sees an empty sequence, and the hash
			/// depends only on the bytes, as Equals does.
			/// </summary>
			public sealed override int GetHashCode( )
			{
				int hash = this.Select( ( c, i ) => c.GetHashCode( ) << i ).Take( 10 ).Aggregate( ( a, b ) => a ^ b );
				return hash;
			}

			public sealed override string ToString( )
			{
				return this.ToTypeString( ) + "[" + this.Count + "]";
			}
		}
		/// <summary>
		/// Base for everything after the screen descriptor. Each block keeps the GifData it belongs
		/// to, which image blocks consult for the global color table, and ChangeOwner produces a
		/// copy bound to another owner.
		/// </summary>
		public abstract class Block : NonElement
		{
			public abstract byte Signature
			{
				get;
			}
			public abstract IEnumerable<byte> Data
			{
				get;
			}
			internal abstract GifData.Block ChangeOwner( GifData owner );

			private readonly GifData _owner;
			protected Block( GifData owner )
			{
				_owner = owner;
			}
			public GifData Owner
			{
				get
				{
					return _owner;
				}
			}

			/// <summary>
			/// Zero-length sub-block that closes every image and extension data run.
			/// </summary>
			protected static byte BlockTerminator
			{
				get
				{
					return 0;
				}
			}

			/// <summary>
			/// Lazily yields up to size bytes, starting with reader.Current and advancing after
			/// each one. The reader moves only as far as the result is enumerated, so callers use
			/// ToArray or foreach. After size bytes, Current is on the byte that follows; an
			/// earlier end of input shortens the sequence, and callers check the length to detect
			/// truncation.
			/// </summary>
			protected internal static IEnumerable<byte> GetBytes( IEnumerator<byte> reader, int size )
			{
				Checker.ArgumentNotNull( reader, ParamCD.Caller );

				for ( int i = 0 ; i < size ; i++ )
				{
					yield return reader.Current;
					if ( !reader.MoveNext( ) )
						break;
				}
			}
			/// <summary>
			/// Reads sub-blocks, each a length byte n followed by n bytes, until a zero length
			/// byte. Every array keeps its length byte at index 0: 03 41 42 43 00 gives one array
			/// {03,41,42,43} and leaves Current on the 00. Null means a truncated sub-block or a
			/// run that has no sub-blocks.
			/// </summary>
			protected internal static ReadOnlyVector<byte[ ]> GetSizeAndData( IEnumerator<byte> reader )
			{
				List<byte[ ]> c_data = new List<byte[ ]>( );
				while ( reader.Current != GifData.Block.BlockTerminator )
				{
					int size = reader.Current + 1; // size+1
					byte[ ] one = GetBytes( reader, size ).ToArray( );
					if ( one.Length != size )
					{
						return null;
					}
					c_data.Add( one );
				}
				if ( c_data.Count == 0 )
				{
					return null;
				}
				return c_data.ToReadOnlyVector( );
			}
		}

		/// <summary>
		/// Holds one image's descriptor, optional local color table, LZW minimum code size and
		/// compressed sub-blocks. The data stays compressed and is decoded on demand.
		/// </summary>
		public sealed class ImageBlock : Block
		{
			/// <summary>
			/// Packed byte of the image descriptor: bit 7 is the local table flag, bit 6 interlace,
			/// bit 5 sort, and bits 0 to 2 the local table size field.
			/// </summary>
			private const int __shift_InterlaceFlag = 6;
			private const int __shift_LocalColorTableFlag = 7;
			private const int __shift_SortFlag = 5;
			private const int __mask_SizeOfLocalColorTable = 0x07;

			public static byte ImageSeparator = 0x2C;

			/// <summary>
			/// Parses from the separator byte. When Current is not the separator it returns null
			/// without moving the reader, so the extension parser can try the same byte. Any
			/// truncation also gives null.
			/// </summary>
			internal static GifData.ImageBlock CreateCore( GifData owner, IEnumerator<byte > reader )
			{
				Checker.ArgumentNotNull( owner, ParamCD.Caller );
				Checker.ArgumentNotNull( reader, ParamCD.Caller );

				if ( reader.Current != ImageSeparator )
					return null;

				byte[ ] buffer = GifData.Block.GetBytes( reader, 10 ).ToArray( );
				if ( buffer.Length < 10 )
					return null;

				// Little-endian 16-bit fields follow the separator; for example, bytes 5 and 6
				// holding 0x40, 0x01 give a width of 0x140, which is 320.
				Point position = new Point( buffer[ 1 ] | buffer[ 2 ] << 8, buffer[ 3 ] | buffer[ 4 ] << 8 );
				Size size = new Size( buffer[ 5 ] | buffer[ 6 ] << 8, buffer[ 7 ] | buffer[ 8 ] << 8 );
				byte packed = buffer[ 9 ];

				bool interlace = BitLogic.GetBit( packed, __shift_InterlaceFlag );
				bool localcolor = BitLogic.GetBit( packed, __shift_LocalColorTableFlag );
				GifData.ColorTable table =
					localcolor
					? new GifData.ColorTable( BitLogic.GetBitRange( packed, __mask_SizeOfLocalColorTable ), BitLogic.GetBit( packed, __shift_SortFlag ) )
					: null;

				if ( table != null && !table.ReadData( reader ) )
					return null;

				// After the descriptor and any table, Current is on the minimum code size byte,
				// and MoveNext steps onto the first sub-block length.
				byte lzw = reader.Current;
				if ( !reader.MoveNext( ) )
					return null;

				ReadOnlyVector<byte[]> data = GifData.Block.GetSizeAndData( reader );
				if ( data == null )
					return null;

				GifData.ImageBlock block = new ImageBlock( owner, position, size, interlace, table, lzw, data );
				return block;
			}
			internal static GifData.ImageBlock CreateCore( GifData owner, Point position, BitmapBuilderIndexed bitmap )
			{
				// One symbol of the code size per pixel, rows end to end without stride padding.
				// GIF allows no code size below 2, so 1 bpp pixels are sent as 2-bit symbols.
				int code = Math.Max( 2, bitmap.BitParPixel );
				BitVector.ListOfByte pixels = new BitVector.ListOfByte( );
				for ( int y = 0 ; y < bitmap.Size.Height ; y++ )
					for ( int x = 0 ; x < bitmap.Size.Width ; x++ )
						pixels.Append( bitmap.GetPixelIndex( x, y ), code );
				BitVector bits = pixels.LzwCompress( code, GifData.ImageBlock.LzwMaximumCodeSide, true, true );

				// A local table is attached only when the owner has no global table. The minimum
				// code size is the bitmap's bits per pixel, at least 2.
				GifData.ImageBlock block = new GifData.ImageBlock( owner, position, bitmap.Size, false, ( owner.GlobalColorTable != null ) ? null : GifData.ColorTable.FromIndexTable( bitmap.ColorIndexTable ), ( byte ) ( code ), CreateDataFromCompressesd( bits ) );
				return block;
			}

			/// <summary>
			/// Writes the block in file order: separator, then left, top, width and height as
			/// little-endian pairs, the packed byte, any local table, the minimum code size, the
			/// stored sub-blocks (each already led by its length byte) and the terminator. Position
			/// and size are cut to 16 bits.
			/// </summary>
			public sealed override IEnumerable<byte> Data
			{
				get
				{
					yield return this.Signature;
					yield return ( byte ) ( this.Position.X & 0xff );
					yield return ( byte ) ( this.Position.X >> 8 & 0xff );
					yield return ( byte ) ( this.Position.Y & 0xff );
					yield return ( byte ) ( this.Position.Y >> 8 & 0xff );
					yield return ( byte ) ( this.Size.Width & 0xff );
					yield return ( byte ) ( this.Size.Width >> 8 & 0xff );
					yield return ( byte ) ( this.Size.Height & 0xff );
					yield return ( byte ) ( this.Size.Height >> 8 & 0xff );
					yield return this.PackedFields;
					if ( this.LocalColorTable != null )
					{
						foreach ( byte d in this.LocalColorTable.Data )
						{
							yield return d;
						}
					}
					yield return this.LzwMinimumCodeSide;
					foreach ( byte d in this._data.SelectMany( ) )
					{
						yield return d;
					}
					yield return GifData.Block.BlockTerminator;
				}
			}
			public sealed override byte Signature
			{
				get
				{
					return GifData.ImageBlock.ImageSeparator;
				}
			}

			/// <summary>
			/// _position and _color_table can change through their properties, and _data through
			/// SetDecompressesdData; the other fields are fixed at construction.
			/// </summary>
			private Point _position;
			private GifData.ColorTable _color_table;
			private readonly Size _size;
			private readonly bool _interlace;
			private readonly byte _lzw;
			private ReadOnlyVector<byte[ ]> _data;
			private ImageBlock( GifData owner, Point position, Size size, bool interlace, GifData.ColorTable table, byte lzw, ReadOnlyVector<byte[ ]> data )
				: base( owner )
			{
				_position = position;
				_size = size;
				_interlace = interlace;
				_color_table = table;
				_lzw = lzw;
				_data = data;
			}
			/// <summary>
			/// Uses the local table, or else the owner's global one; with neither,
			/// Checker.StateTrue fails. Pixels beyond the decompressed data are not written.
			/// </summary>
			public BitmapBuilderIndexed ToIndexedImage( )
			{
				ColorTable table = this.LocalColorTable ?? this.Owner.GlobalColorTable;
				Checker.StateTrue( table != null, ParamCD.Caller, "there are no color table" );
				ColorIndexTable color_table = table.ToIndexTable( );

				BitmapBuilderIndexed bitamp = color_table.CreateBitmap( _size.Width, _size.Height );

				BitVector decompressed = this.GetDecompressesdData( );
				int code = this.LzwMinimumCodeSide;
				int col = 0;
				int row = 0;
				int line = 0;
				// Writes one symbol of the code size per pixel. At the end of each row it moves to
				// the next row (in the interlaced order when the image is interlaced). Surplus
				// decompressed data past the last row is dropped.
				for ( int bit = 0 ; bit + code <= decompressed.Count && line < _size.Height ; bit += code )
				{
					bitamp.SetPixelIndex( col, line, decompressed.GetInt( bit, code ) );

					if ( ++col >= _size.Width )
					{
						col = 0;
						// ImageRow maps the number of finished file rows to an image row. Once
						// every row is placed it returns Height, which ends the loop.
						line = this.ImageRow( ++row );
					}
				}
				return bitamp;
			}

			// An interlaced image stores its rows in four passes: every 8th row from 0, every 8th
			// from 4, every 4th from 2, then every 2nd from 1.
			private int ImageRow( int fileRow )
			{
				if ( !_interlace )
					return fileRow;
				foreach ( var pass in new[ ] { new[ ] { 0, 8 }, new[ ] { 4, 8 }, new[ ] { 2, 4 }, new[ ] { 1, 2 } } )
				{
					// Rows of this pass that fit, rounded up: (Height - start + step - 1) / step,
					// e.g. (10 - 4 + 7) / 8 = 1. A start beyond Height gives 0.
					int count = ( _size.Height - pass[ 0 ] + pass[ 1 ] - 1 ) / pass[ 1 ];
					if ( fileRow < count )
						return pass[ 0 ] + fileRow * pass[ 1 ];
					fileRow -= count;
				}
				return _size.Height;
			}

			public BitVector GetDecompressesdData( )
			{
				// Drops each sub-block's leading length byte and joins the rest into one bit
				// stream before decompressing.
				BitVector.ArrayOfByte compressed = BitVector.FromArray( this._data.SelectMany( v => v.Skip( 1 ) ).ToArray( ) );
				BitVector decompressed = compressed.LzwDecompress( this.LzwMinimumCodeSide, true );
				return decompressed;
			}
			/// <summary>
			/// The new data must have exactly as many bits as the current decompressed data, so the
			/// image size and code size stay valid. The minimum code size is reused and the
			/// descriptor is left unchanged.
			/// </summary>
			public void SetDecompressesdData( BitVector data )
			{
				Checker.ArgumentNotNull( data, ParamCD.Caller );
				BitVector old = this.GetDecompressesdData( );
				Checker.ArgumentTrue( old.Count == data.Count, ParamCD.Caller );

				BitVector compressed = data.LzwCompress( this.LzwMinimumCodeSide, GifData.ImageBlock.LzwMaximumCodeSide, true, true );
				_data = GifData.ImageBlock.CreateDataFromCompressesd( compressed );
			}
			/// <summary>
			/// Splits the compressed bytes into sub-blocks of at most 255 bytes, each led by its
			/// length: 600 bytes give two full blocks of 255 and one of 90. Zero bytes give an
			/// empty vector.
			/// </summary>
			internal static ReadOnlyVector<byte[ ]> CreateDataFromCompressesd( BitVector compressed )
			{
				byte[ ] bytes = compressed.GetBytes( true, 0, compressed.Count ).ToArray( );
				int number_of_maxsize_block = bytes.Length / 255;
				int rest = ( bytes.Length % 255 );

				IEnumerable<byte[ ]> c_data =
					Enumerable.Range( 0, number_of_maxsize_block )
					.Select(
						ii => Enumerable.Range( ii * 255, 255 )
								.Select( i => bytes[ i ] )
								.ConcatInFirst( ( byte ) 255 )
								.ToArray( )
					);
				if ( rest > 0 )
				{
					c_data = c_data.ConcatItem( Enumerable.Range( number_of_maxsize_block * 255, rest )
								.Select( i => bytes[ i ] )
								.ConcatInFirst( ( byte ) ( rest ) )
								.ToArray( )
					);
				}
				return c_data.ToArray( ).ToReadOnlyVector( );
			}

			public sealed override string ToString( )
			{
				return this.ToTypeString( ) + " @[" + this.Position.X + "x" + this.Position.Y + "] [" + this.Size.Width + "x" + this.Size.Height + "] [" + _data.Select( array => array.Length ).Sum( ) + "bytes] " + ( ( this.LocalColorTable != null ) ? "Local" + this.LocalColorTable.Count + "Colors" : "" );
			}
			public Point Position
			{
				get
				{
					return _position;
				}
				set
				{
					_position = value;
				}
			}
			public Size Size
			{
				get
				{
					return _size;
				}
			}
			public bool Interlace
			{
				get
				{
					return _interlace;
				}
			}
			/// <summary>
			/// Setting null is ignored while the owner has no global table, so the image always
			/// keeps a table to decode with.
			/// </summary>
			public ColorTable LocalColorTable
			{
				get
				{
					return _color_table;
				}
				set
				{
					if ( this.Owner.GlobalColorTable == null && value == null )
						return;

					_color_table = value;
				}
			}
			/// <summary>
			/// The copy shares this block's color table object and sub-block arrays.
			/// </summary>
			internal sealed override GifData.Block ChangeOwner( GifData owner )
			{
				ImageBlock block = new ImageBlock( owner, _position, _size, _interlace, _color_table, _lzw, _data );
				return block;
			}

			/// <summary>
			/// Rebuilt from current properties, so a replaced local table is reflected. Without a
			/// local table, the sort and size bits stay 0.
			/// </summary>
			public byte PackedFields
			{
				get
				{
					int packed = 0;
					packed = BitLogic.SetBit( packed, __shift_InterlaceFlag, this.Interlace );
					packed = BitLogic.SetBit( packed, __shift_LocalColorTableFlag, this.LocalColorTable != null );
					if ( this.LocalColorTable != null )
					{
						packed = BitLogic.SetBit( packed, __shift_SortFlag, this.LocalColorTable.Sorted );
						packed = BitLogic.SetBitRange( packed, __mask_SizeOfLocalColorTable, this.LocalColorTable.Size );
					}
					return ( byte ) ( packed );
				}
			}
			public byte LzwMinimumCodeSide
			{
				get
				{
					return _lzw;
				}
			}
			/// <summary>
			/// Widest LZW code, 12 bits, used whenever image data is compressed.
			/// </summary>
			public static byte LzwMaximumCodeSide
			{
				get
				{
					return 12;
				}
			}
		}

		/// <summary>
		/// Extension that starts with 0x21 and a label byte and holds its sub-blocks as read.
		/// Labels without a dedicated subclass keep this base type, so they are still written back.
		/// </summary>
		public class ExtendedBlock : Block
		{
			public static byte ExtendedBlockSignature = 0x21;

			/// <summary>
			/// Pairs each known label with its factory and passes the pairs to the general parser.
			/// </summary>
			internal static ExtendedBlock CreateCore( GifData owner, IEnumerator<byte> reader )
			{
				var graphic =
					new
					{
						Sign = GraphicControlExtension.GraphicControlLabel,
						Block = new Func<GifData, ReadOnlyVector<byte[ ]>, ExtendedBlock>( GifData.GraphicControlExtension.Factory ),
					};
				var comment =
					new
					{
						Sign = GifData.CommentExtension.CommentLabel,
						Block = new Func<GifData, ReadOnlyVector<byte[ ]>, ExtendedBlock>( GifData.CommentExtension.Factory ),
					};
				var plainText =
					new
					{
						Sign = GifData.PlainTextExtension.PlainTextLabel,
						Block = new Func<GifData, ReadOnlyVector<byte[ ]>, ExtendedBlock>( GifData.PlainTextExtension.Factory ),
					};
				var application =
					new
					{
						Sign = GifData.ApplicationExtension.ExtensionLabel,
						Block = new Func<GifData, ReadOnlyVector<byte[ ]>, ExtendedBlock>( GifData.ApplicationExtension.Factory ),
					};
				ExtendedBlock block = ExtendedBlock.CreateCore( owner, reader,
					graphic.Sign.Cache( ).WithValue( graphic.Block ),
					comment.Sign.Cache( ).WithValue( comment.Block ),
					plainText.Sign.Cache( ).WithValue( plainText.Block ),
					application.Sign.Cache( ).WithValue( application.Block ) );

				return block;
			}
			/// <summary>
			/// Returns null without moving the reader when Current is not 0x21. The factory
			/// matching the label decides the subclass. A factory that rejects the data, such as a
			/// graphic control block of the wrong length, makes this return null, which ends block
			/// parsing in CreateBlocks. Unknown labels fall back to the base class.
			/// </summary>
			private static ExtendedBlock CreateCore( GifData owner, IEnumerator<byte> reader, params KeyValuePair<byte, Func<GifData, ReadOnlyVector<byte[ ]>, ExtendedBlock>>[ ] factories )
			{
				Checker.ArgumentNotNull( owner, ParamCD.Caller );
				Checker.ArgumentNotNull( reader, ParamCD.Caller );
				Checker.ArgumentNotNull( factories, ParamCD.Caller );

				if ( reader.Current != ExtendedBlockSignature )
					return null;

				// Reads the introducer and the label; afterwards Current is on the first sub-block
				// length.
				byte[ ] header = GifData.Block.GetBytes( reader, 2 ).ToArray( );
				if ( header.Length < 2 )
					return null;

				byte label = header[ 1 ];
				ReadOnlyVector<byte[ ]> data = GifData.Block.GetSizeAndData( reader );
				if ( data == null )
					return null;

				// With no matching label, FirstOrDefault gives a default pair whose Value is null.
				var factory = factories.FirstOrDefault( pair => pair.Key == label ).Value;
				if ( factory == null )
				{
					ExtendedBlock block_ = new ExtendedBlock( owner, label, data );
					return block_;
				}

				ExtendedBlock block = factory( owner, data );
				return block;
			}

			private byte _label;
			private ReadOnlyVector<byte[ ]> _data;
			/// <summary>
			/// Introducer and label, then the sub-blocks as stored, then the terminator.
			/// </summary>
			public sealed override IEnumerable<byte> Data
			{
				get
				{
					IEnumerable<byte> all = this.DataCore.SelectMany( ).ConcatInFirst( this.Signature, this.Label ).ConcatItem( BlockTerminator );
					return all;
				}
			}
			public sealed override byte Signature
			{
				get
				{
					return ExtendedBlockSignature;
				}
			}
			public byte Label
			{
				get
				{
					return _label;
				}
			}
			/// <summary>
			/// Exposes the stored arrays themselves, so subclasses edit fields in place and Data
			/// picks up the change.
			/// </summary>
			protected ReadOnlyVector<byte[ ]> DataCore
			{
				get
				{
					return _data;
				}
			}

			internal override GifData.Block ChangeOwner( GifData owner )
			{
				ExtendedBlock block = new ExtendedBlock( owner, _label, _data );
				return block;
			}

			/// <summary>
			/// Every sub-block needs its length byte plus at least one data byte. The length byte
			/// is then rewritten from the array size, so callers may pass any value there; the
			/// five-byte default graphic control array gets 4.
			/// </summary>
			protected ExtendedBlock( GifData owner, byte label, ReadOnlyVector<byte[ ]> data )
				: base( owner )
			{
				Checker.ArgumentNotNull( data, ParamCD.Caller );
				Checker.ArgumentTrue( data.All(
						array => ( array != null ) && ( array.Length >= 2 ) ),
					ParamCD.Caller );

				_label = label;
				_data = data;

				foreach ( var v in _data )
				{
					v[ 0 ] = ( byte ) ( v.Length - 1 );
				}
			}

			public override string ToString( )
			{
				return this.ToTypeString( ) + this.Label.ToString( "X" ) + " [" + _data.Select( array => array.Length ).Sum( ) + "bytes]";
			}
		}
		/// <summary>
		/// The single sub-block is the length byte plus four bytes: packed flags at index 1, delay
		/// low and high at 2 and 3, transparent index at 4. The properties read and write those
		/// bytes directly.
		/// </summary>
		public class GraphicControlExtension : ExtendedBlock
		{
			protected GraphicControlExtension( GifData owner, ReadOnlyVector<byte[ ]> data )
				: base( owner, GraphicControlExtension.GraphicControlLabel, data )
			{
			}

			/// <summary>
			/// Accepts only one sub-block of exactly 5 bytes, counting the length byte; any other
			/// shape gives null.
			/// </summary>
			public static ExtendedBlock Factory( GifData owner, ReadOnlyVector<byte[ ]> data )
			{
				if ( data == null
					|| data.Count != 1
					|| data[ 0 ].Length != __first_length )
				{
					return null;
				}
				GifData.GraphicControlExtension block = new GraphicControlExtension( owner, data );
				return block;
			}

			public static byte GraphicControlLabel = 0xF9;
			/// <summary>
			/// Default body: disposal 0, no flags, no delay and transparent index 0.
			/// </summary>
			internal GraphicControlExtension( GifData owner )
				: this( owner, new byte[ ][ ]
				{
					new byte[] {
						5,
						0,
						0,
						0,
						0,
					}
				}.ToReadOnlyVector( ) )
			{
			}

			private const int __first_length = 5;
			private const int __mask_DisposalMothod = 0x1C;
			private const int __shift_UserInputFlag = 1;
			private const int __shift_TransparentColorFlag = 0;
			private const int __index_PackedFields = 1;
			private const int __index_DelayTime = 2;
			private const int __index_TransparentColorIndex = 4;
			public GifData.DisposalMethod DisposalMothod
			{
				get
				{
					// The disposal field is bits 2 to 4 of the packed byte, holding values 0 to 7;
					// values above 3 have no named member.
					int value = BitLogic.GetBitRange( DataCore[ 0 ][ __index_PackedFields ], __mask_DisposalMothod );
					return ( DisposalMethod ) value;
				}
				set
				{
					byte d = DataCore[ 0 ][ __index_PackedFields ];
					d = ( byte ) BitLogic.SetBitRange( d, __mask_DisposalMothod, ( int ) value );
					DataCore[ 0 ][ __index_PackedFields ] = d;
				}
			}
			public bool UserInputFlag
			{
				get
				{
					bool value = BitLogic.GetBit( DataCore[ 0 ][ __index_PackedFields ], __shift_UserInputFlag );
					return value;
				}
				set
				{
					byte d = DataCore[ 0 ][ __index_PackedFields ];
					d = ( byte ) BitLogic.SetBit( d, __shift_UserInputFlag, value );
					DataCore[ 0 ][ __index_PackedFields ] = d;
				}
			}
			public bool TransparentColorFlag
			{
				get
				{
					bool value = BitLogic.GetBit( DataCore[ 0 ][ __index_PackedFields ], __shift_TransparentColorFlag );
					return value;
				}
				set
				{
					byte d = DataCore[ 0 ][ __index_PackedFields ];
					d = ( byte ) BitLogic.SetBit( d, __shift_TransparentColorFlag, value );
					DataCore[ 0 ][ __index_PackedFields ] = d;
				}
			}
			/// <summary>
			/// Hundredths of a second, little-endian: 150 is stored as 0x96, 0x00. Only the low 16
			/// bits are kept.
			/// </summary>
			public int DelayTimeCentSec
			{
				get
				{
					int value = DataCore[ 0 ][ __index_DelayTime ] | DataCore[ 0 ][ 3 ] << 8;
					return value;
				}
				set
				{
					DataCore[ 0 ][ __index_DelayTime ] = ( byte ) ( value & 0xff );
					DataCore[ 0 ][ 3 ] = ( byte ) ( value >> 8 & 0xff );
				}
			}
			public byte TransparentColorIndex
			{
				get
				{
					return DataCore[ 0 ][ __index_TransparentColorIndex ];
				}
				set
				{
					DataCore[ 0 ][ __index_TransparentColorIndex ] = value;
				}
			}

			internal override GifData.Block ChangeOwner( GifData owner )
			{
				GraphicControlExtension block = new GraphicControlExtension( owner, DataCore );
				return block;
			}

			/// <summary>
			/// Appends a literal 0 to the delay to turn hundredths into milliseconds: 5 prints
			/// "Delay(50ms)".
			/// </summary>
			public override string ToString( )
			{
				return this.ToTypeString( ) + " " + DisposalMothod + " " + ( TransparentColorFlag ? "Trans(" + TransparentColorIndex + ")" : "" ) + " " + ( DelayTimeCentSec > 0 ? "Delay(" + DelayTimeCentSec + "0ms)" : "" );
			}
		}
		public class CommentExtension : ExtendedBlock
		{
			protected CommentExtension( GifData owner, ReadOnlyVector<byte[ ]> data )
				: base( owner, CommentExtension.CommentLabel, data )
			{
			}

			/// <summary>
			/// Accepts any non-null run of sub-blocks.
			/// </summary>
			public static ExtendedBlock Factory( GifData owner, ReadOnlyVector<byte[ ]> data )
			{
				if ( data == null )
				{
					return null;
				}

				GifData.CommentExtension block = new CommentExtension( owner, data );
				return block;
			}
			public static byte CommentLabel = 0xFE;

			internal override GifData.Block ChangeOwner( GifData owner )
			{
				GifData.CommentExtension block = new CommentExtension( owner, DataCore );
				return block;
			}

			public override string ToString( )
			{
				return this.ToTypeString( );
			}
		}
		public class PlainTextExtension : ExtendedBlock
		{
			public static byte PlainTextLabel = 0x01;

			private const int __first_length = 13;
			protected PlainTextExtension( GifData owner, ReadOnlyVector<byte[ ]> data )
				: base( owner, PlainTextExtension.PlainTextLabel, data )
			{
			}

			/// <summary>
			/// Needs the 13-byte header sub-block (length byte plus 12) and at least one more
			/// sub-block.
			/// </summary>
			public static ExtendedBlock Factory( GifData owner, ReadOnlyVector<byte[ ]> data )
			{
				if ( data == null
					|| data.Count < 2
					|| data[ 0 ].Length != __first_length )
				{
					return null;
				}
				GifData.PlainTextExtension block = new GifData.PlainTextExtension( owner, data );
				return block;
			}
			internal override GifData.Block ChangeOwner( GifData owner )
			{
				GifData.PlainTextExtension block = new GifData.PlainTextExtension( owner, DataCore );
				return block;
			}

			public override string ToString( )
			{
				return this.ToTypeString( );
			}
		}
		public partial class ApplicationExtension : ExtendedBlock
		{
			public static byte ExtensionLabel = 0xFF;
			private const int __first_length = 12;
			protected ApplicationExtension( GifData owner, ReadOnlyVector<byte[ ]> data )
				: base( owner, ApplicationExtension.ExtensionLabel, data )
			{
			}

			/// <summary>
			/// Needs a 12-byte first sub-block (length byte plus 11) and at least one sub-block
			/// after it.
			/// </summary>
			public static ExtendedBlock Factory( GifData owner, ReadOnlyVector<byte[ ]> data )
			{
				if ( data == null
					|| data.Count < 2
					|| data[ 0 ].Length != __first_length )
				{
					return null;
				}
				GifData.ApplicationExtension block = new GifData.ApplicationExtension( owner, data );
				return block;
			}

			/// <summary>
			/// The count sits in the second sub-block at index 2 (low) and index 3 (high), after
			/// its length byte at 0. Both accessors assume that sub-block has at least 4 bytes.
			/// </summary>
			public int LoopCount
			{
				get
				{
					int value = DataCore[ 1 ][ 3 ] << 8;
					value |= DataCore[ 1 ][ 2 ];
					return value;
				}
				set
				{
					DataCore[ 1 ][ 2 ] = ( byte ) ( value & 0xff );
					DataCore[ 1 ][ 3 ] = ( byte ) ( value >> 8 & 0xff );
				}
			}
			internal override GifData.Block ChangeOwner( GifData owner )
			{
				GifData.ApplicationExtension block = new GifData.ApplicationExtension( owner, DataCore );
				return block;
			}

			public override string ToString( )
			{
				return this.ToTypeString( ) + " for Animation Loop:" + this.LoopCount;
			}
		}

		/// <summary>
		/// Values of the 3-bit disposal field in the graphic control extension.
		/// </summary>
		public enum DisposalMethod
		{
			None = 0,

			Overlay,
			Fill,
			Redo,
			// The GIF name of Redo: restore the area to what it was before the frame.
			RestorePrevious = Redo,
		}

		/// <summary>
		/// GifData whose first block is the looping application extension and whose images, each
		/// preceded by a graphic control extension, are exposed as frames.
		/// </summary>
		public sealed class Animation : GifData
		{
			/// <summary>
			/// Returns an input that is already an Animation as it is.
			/// </summary>
			internal static Animation Convert( GifData gif )
			{
				if ( gif == null )
					return null;

				Animation anm = gif as Animation;
				if ( anm != null )
					return anm;

				// A stream counts as an animation only when it holds the NETSCAPE looping extension,
				// first or after other blocks. Otherwise this returns null and the plain GifData is kept.
				if ( gif.Blocks.OfType<ApplicationExtension>( ).Any( a => a.IsNetscapeLoop ) )
				{
					Animation converted = Animation.Convert( new GifData[ ] { gif } );
					// Header values are copied after construction because the constructor takes
					// only resolution and aspect ratio. The background is set before the table, so
					// it is first limited against 0xff and then limited again by the
					// GlobalColorTable setter. LogicalScreenSize replaces the size computed from
					// the images when it is positive.
					converted.BackgroundColorIndex = gif.BackgroundColorIndex;
					converted.GlobalColorTable = gif.GlobalColorTable;
					converted.LogicalScreenSize = gif.LogicalScreenSize;
					return converted;
				}

				return null;
			}
			/// <summary>
			/// Joins the blocks of several GIFs into one animation whose blocks are owned by the
			/// new object.
			/// </summary>
			internal static Animation Convert( IEnumerable<GifData> gifs )
			{
				Checker.ArgumentNotNull( gifs, ParamCD.Caller );

				gifs = gifs.Where( );

				// Resolution and aspect ratio come from the first GIF only. The first looping
				// extension found in any input is reused.
				GifData first = gifs.First( );
				var anm = gifs.SelectMany( gif => gif.Blocks ).OfType<ApplicationExtension>( ).FirstOrDefault( a => a.IsNetscapeLoop );

				int loop = 0;

				return new Animation( first.ColorResolution, first.PixelAspectRatio,
					gifs.SelectMany( gif =>
					{
						// The looping extension is dropped here, wherever it stands, because the
						// constructor puts one at the front. Its loop count is kept in loop and
						// applied once construction ends.
						ApplicationExtension current = gif.Blocks.OfType<ApplicationExtension>( ).FirstOrDefault( a => a.IsNetscapeLoop );
						if ( current != null )
						{
							loop = current.LoopCount;
							return gif.Blocks.Where( b => b != current );
						}

						// A GIF without the looping extension gets a default graphic control
						// extension in front when it has none before its first image, so that
						// image becomes a frame. A GIF that carried the extension takes the
						// earlier branch and skips this step.
						var gc = gif.Blocks.Indexed( ).FirstOrDefault( i => i.Element is GraphicControlExtension );
						var im = gif.Blocks.Indexed( ).FirstOrDefault( i => i.Element is ImageBlock );
						if ( gc.Element == null || im.Index <= gc.Index )
						{
							return gif.Blocks.ConcatInFirst( new Block[ ] { new GraphicControlExtension( gif ) } );
						}
						return gif.Blocks;
					} ), anm ) { LoopCount = loop };
			}

			/// <summary>
			/// Pairs each image block with a graphic control extension directly before it among the
			/// image and control blocks: [GCE, Img, Img, GCE, Img] yields frames for the first and
			/// third images only. Frames share these block objects, so editing a frame edits the
			/// blocks.
			/// </summary>
			private Animation( int resolution, int pixelRatio, IEnumerable<Block> blocks, ApplicationExtension anm )
				: base( resolution, pixelRatio, blocks, true, anm )
			{
				Block[ ] gce_img_blocks = this.Blocks.Where( b => b is ImageBlock || b is GraphicControlExtension ).ToArray( );
				_frames = gce_img_blocks.Select( ( b, i ) => TypeInference.Cache( b as ImageBlock ).WithIndex( i ) )
					.Where( i => i.Element != null && i.Index >= 1 && gce_img_blocks[ i.Index - 1 ] is GifData.GraphicControlExtension )
					.Select( i => new AnimationFrame( i.Element, gce_img_blocks[ i.Index - 1 ] as GifData.GraphicControlExtension ) )
					.ToArray( ).ToReadOnlyVector( );

				// The base constructor put the looping extension first, so it is taken from index
				// 0.
				_anm = this.Blocks[ 0 ] as GifData.ApplicationExtension;
			}
			private readonly ApplicationExtension _anm;
			private readonly ReadOnlyVector<AnimationFrame> _frames;

			/// <summary>
			/// Stored in the looping extension; the setter limits the value with
			/// TypeInference.Limit between 0 and 65536.
			/// </summary>
			public int LoopCount
			{
				get
				{
					return _anm.LoopCount;
				}
				set
				{
					_anm.LoopCount = TypeInference.Limit( value, 0, 65536 );
				}
			}
			public ReadOnlyVector<AnimationFrame> Frames
			{
				get
				{
					return _frames;
				}
			}

			/// <summary>
			/// Frames are produced lazily and collected with ToArray before the source is built.
			/// </summary>
			public GifAnimationSource ToSource( ProgressObserver progress = null )
			{
				GifAnimationSource src = new GifAnimationSource(
					this.ToSourceCore( progress ).ToArray( )
				);
				return src;
			}
			/// <summary>
			/// Draws the frames in order onto one canvas and re-indexes the whole canvas for each
			/// frame, so every output frame is a full picture. The current frame's own disposal is
			/// applied before that frame is drawn: Fill clears the canvas to the background color,
			/// and Redo redraws the latest earlier frame that was also marked Redo. Progress
			/// advances once per yielded frame.
			/// </summary>
			private IEnumerable<GifAnimationSource.Frame> ToSourceCore( ProgressObserver progress )
			{
				progress = progress.ToValid( );
				progress.Start( "convert to source", this.Frames.Count );

				// The canvas has the logical screen size in full color, so a frame with its own
				// table keeps its colors; later frames are drawn over earlier ones.
				BitmapBuilder image = BitmapBuilder.CreateArgb( this.LogicalScreenSize.Width, this.LogicalScreenSize.Height );

				AnimationFrame last_frame = null;
				// Brush reused by Fill, with its color replaced on each use.
				SolidBrush br = new SolidBrush( Color.FromArgb( 0 ) );

				foreach ( AnimationFrame cur_frame in this.Frames )
				{
					switch ( cur_frame.DisposalMothod )
					{
						case DisposalMethod.Fill:
						{
							// Looks up the background index in the frame's local table, or else in
							// the global one.
							br.Color = ( cur_frame.LocalColorTable ?? this.GlobalColorTable )[ this.BackgroundColorIndex ];
							image.GraphicsEdit( g => g.FillRectangle( br, new Rectangle( Point.Empty, image.Size ) ) );
							break;
						}
						case DisposalMethod.Redo:
						{
							if ( last_frame != null )
							{
								image.DrawImage( last_frame.ToIndexedImage( ), last_frame.Position );
							}
							last_frame = cur_frame;
							break;
						}
					}
					image.DrawImage( cur_frame.ToIndexedImage( ), cur_frame.Position );

					// Converts the canvas to indices through the frame's own table when it has
					// one, otherwise through the global table.
					ColorIndexTable table =
						( cur_frame.LocalColorTable == null )
						? this.GlobalColorTable.ToIndexTable( )
						: cur_frame.LocalColorTable.ToIndexTable( );

					BitmapBuilderIndexed bitmap = table.CreateBitmapFromImage( image );

					GifAnimationSource.Frame frame = new GifAnimationSource.Frame( bitmap );
					// The disposal value is carried into the output frame as its Optimization
					// setting.
					frame.Optimization = cur_frame.DisposalMothod;
					frame.DelayTimeCentSec = cur_frame.DelayTimeCentSec;
					yield return frame;

					progress.Step++;
				}
				progress.Complete( );
				yield break;
			}
		}

		/// <summary>
		/// Live view over one image block and its graphic control extension; each setter writes
		/// through to those blocks.
		/// </summary>
		public sealed class AnimationFrame : NonElement
		{
			private readonly ImageBlock _ib;
			private readonly GraphicControlExtension _gc;
			internal AnimationFrame( ImageBlock ib, GraphicControlExtension gc )
			{
				_ib = ib;
				_gc = gc;
			}

			/// <summary>
			/// Gives the image the global table for the duration of decoding when it has no local
			/// one. The original table is restored in finally, so the block is left unchanged even
			/// when decoding throws.
			/// </summary>
			public BitmapBuilderIndexed ToIndexedImage( )
			{
				GifData owner = _ib.Owner;
				ColorTable save = _ib.LocalColorTable;
				try
				{
					_ib.LocalColorTable = _ib.LocalColorTable ?? owner.GlobalColorTable;
					return _ib.ToIndexedImage( );
				}
				finally
				{
					_ib.LocalColorTable = save;
				}
			}
			public DisposalMethod DisposalMothod
			{
				get
				{
					return _gc.DisposalMothod;
				}
				set
				{
					_gc.DisposalMothod = value;
				}
			}
			public bool UserInputFlag
			{
				get
				{
					return _gc.UserInputFlag;
				}
				set
				{
					_gc.UserInputFlag = value;
				}
			}
			public int DelayTimeCentSec
			{
				get
				{
					return _gc.DelayTimeCentSec;
				}
				set
				{
					_gc.DelayTimeCentSec = value;
				}
			}
			/// <summary>
			/// -1 means no transparency. Setting a value outside 0 to 255 clears the flag and
			/// stores 0xFF (300 gives flag off, index 255), while 5 sets the flag and index 5.
			/// </summary>
			public int TransparentColorIndex
			{
				get
				{
					if ( _gc.TransparentColorFlag )
						return _gc.TransparentColorIndex;
					else
						return -1;
				}
				set
				{
					if ( value < 0 || 256 <= value )
					{
						_gc.TransparentColorFlag = false;
						_gc.TransparentColorIndex = 0xFF;
					}
					else
					{
						_gc.TransparentColorFlag = true;
						_gc.TransparentColorIndex = ( byte ) ( value );
					}
				}
			}
			public ColorTable LocalColorTable
			{
				get
				{
					return _ib.LocalColorTable;
				}
				set
				{
					_ib.LocalColorTable = value;
				}
			}
			public Point Position
			{
				get
				{
					return _ib.Position;
				}
				set
				{
					_ib.Position = value;
				}
			}
			public Size Size
			{
				get
				{
					return _ib.Size;
				}
			}
			public bool Interlace
			{
				get
				{
					return _ib.Interlace;
				}
			}

			public sealed override string ToString( )
			{
				return _ib + "+" + _gc;
			}
		}

		/// <summary>
		/// The resolution field is bits per pixel minus one, so an 8 bpp bitmap gives 7. Without a
		/// table, the bitmap's own colors become the global table. The blocks are a default graphic
		/// control extension and the image at the origin.
		/// </summary>
		public static GifData FromIndexed( BitmapBuilderIndexed bmpIndexed, GifData.ColorTable table = null )
		{
			Checker.ArgumentNotNull( bmpIndexed, ParamCD.Caller );

			var gif = new GifData( bmpIndexed.BitParPixel - 1, 0, bmpIndexed, table ?? GifData.ColorTable.FromIndexTable( bmpIndexed.ColorIndexTable ) );
			return gif;
		}

		/// <summary>
		/// Has GDI+ encode the image as GIF, then parses the resulting bytes into GifData.
		/// </summary>
		public static GifData FromImageSaveMethod( Image image )
		{
			Checker.ArgumentNotNull( image, ParamCD.Caller );

			Bitmap bitmap = image as Bitmap;
			ColorPalette backup = null;

			if ( bitmap != null )
			{
				if ( bitmap.PixelFormat == PixelFormat.Format1bppIndexed
					|| bitmap.PixelFormat == PixelFormat.Format4bppIndexed
					|| bitmap.PixelFormat == PixelFormat.Format8bppIndexed )
				{
					// Indexed bitmaps are saved with the default palette (their own if none can be
					// built), and their own colors are copied into the global table of a successful
					// save afterwards. The bitmap's palette is restored once the save is done.
					backup = bitmap.Palette;
					if ( backup != null )
					{
						bitmap.Palette = GifData.GetDefaultColorPalette( ) ?? backup;
					}
				}
			}

			GifData gif = GifData.FromImageSaveMethodCore( image );

			// The bitmap's palette is put back whether or not the save succeeded.
			if ( backup != null )
			{
				if ( gif != null )
					gif.SetColorPalette( backup.Entries );
				bitmap.Palette = backup;
			}
			return gif;
		}
		/// <summary>
		/// Encoder exceptions are reported through Checker.Inform and turned into null.
		/// </summary>
		private static GifData FromImageSaveMethodCore( Image image )
		{
			Checker.ArgumentNotNull( image, ParamCD.Caller );
			using ( var stream = new MemoryStream( ) )
			{
				try
				{
					image.Save( stream, ImageFormat.Gif );
				}
				catch ( Exception ex )
				{
					Checker.Inform( ex );
					return null;
				}
				return GifData.FromByteStream( stream.ToStreamInfo( ).ReadBytes( ) );
			}
		}
		/// <summary>
		/// Writes the colors into the global table from entry 0 and sets the remaining entries to
		/// 0,0,0, since alpha is not stored. A table must exist and be at least as long as the
		/// palette: a 2-color palette in a 256-entry table sets entries 0 and 1 and zeroes 2 to
		/// 255.
		/// </summary>
		private void SetColorPalette( IEnumerable<Color> palette )
		{
			GifData.ColorTable table = this.GlobalColorTable;
			int index = -1;
			foreach ( Color color in palette )
			{
				table[ ++index ] = color;
			}

			Color empty = Color.FromArgb( 0 );
			for ( index++ ; index < table.Count ; index++ )
			{
				table[ index ] = empty;
			}
		}

		/// <summary>
		/// Empty input or a bad header gives null; a stream holding the looping extension comes
		/// back as an Animation.
		/// </summary>
		public static GifData FromByteStream( IEnumerable<byte> data )
		{
			Checker.ArgumentNotNull( data, ParamCD.Caller );

			using ( var reader = data.ReturnAs( ).GetEnumerator( ) )
			{
				// The parsers expect Current to be on their first byte, so the reader is first
				// moved onto byte 0.
				if ( !reader.MoveNext( ) )
					return null;

				GifData gif = GifData.CreateCore( reader );
				gif = GifData.Animation.Convert( gif ) ?? gif;
				return gif;
			}
		}
		private static GifData CreateCore( IEnumerator<byte> reader )
		{
			Checker.ArgumentNotNull( reader, ParamCD.Caller );

			// The 13-byte header holds "GIF", three version bytes that go unchecked, width and
			// height little-endian at 6 to 9, the packed byte at 10, the background index at 11
			// and the aspect ratio at 12.
			byte[ ] header = GifData.Block.GetBytes( reader, 13 ).ToArray( );
			if ( header.Length < 13 )
				return null;

			if ( new string( header.Take( 3 ).Select( b => ( char ) b ).ToArray( ) ) != "GIF" )
				return null;

			Size size = new Size( header[ 6 ] | header[ 7 ] << 8, header[ 8 ] | header[ 9 ] << 8 );
			byte packed = header[ 10 ];
			int resolution = BitLogic.GetBitRange( packed, __mask_ColorResolution );
			bool global_color = BitLogic.GetBit( packed, __shift_GlobalColorTableFlag );
			GifData.ColorTable table =
				global_color
				? new GifData.ColorTable( BitLogic.GetBitRange( packed, __mask_SizeOfGlobalColorTable ), BitLogic.GetBit( packed, __shift_SortFlag ) )
				: null;
			byte background = header[ 11 ];
			byte pixelratio = header[ 12 ];

			if ( table != null && !table.ReadData( reader ) )
				return null;

			// Blocks are parsed inside the constructor, starting on the first byte after the
			// header and table. The initializer sets the background while no table is attached, so
			// it is limited against 0xff and then limited again to the table's Count by the
			// GlobalColorTable setter. A header with a zero dimension leaves the size taken from
			// the images.
			GifData gif = new GifData( resolution, pixelratio, reader )
			{
				BackgroundColorIndex = background,
				GlobalColorTable = table,
				LogicalScreenSize = size,
			};
			return gif;
		}

		/// <summary>
		/// _resolution is the 3-bit resolution field, _pixel_ratio the raw aspect byte and
		/// _background the background index. _blocks is fixed at construction, while _table and
		/// _size can be replaced.
		/// </summary>
		private readonly int _resolution;
		private readonly int _pixel_ratio;
		private int _background;
		private readonly ReadOnlyVector<Block> _blocks;

		private ColorTable _table;
		private Size _size;

		private GifData( int resolution, int pixelRatio )
		{
			_resolution = resolution;
			_pixel_ratio = pixelRatio;
		}
		/// <summary>
		/// The table is stored before the blocks are built because ImageBlock.CreateCore attaches a
		/// local table only when the owner has no global one.
		/// </summary>
		internal GifData( int resolution, int pixelRatio, BitmapBuilderIndexed bmpIndexed, ColorTable table )
			: this( resolution, pixelRatio )
		{
			_table = table;
			_blocks = CreateBlocks( bmpIndexed );
			_size = this.GetActiveSize( );
		}
		/// <summary>
		/// Blocks are parsed here before any global table is set; the caller assigns the table
		/// afterwards.
		/// </summary>
		protected GifData( int resolution, int pixelRatio, IEnumerator<byte> blocksReader )
			: this( resolution, pixelRatio )
		{
			Checker.ArgumentNotNull( blocksReader, ParamCD.Caller );

			_blocks = this.CreateBlocks( blocksReader );
			_size = this.GetActiveSize( );
		}

		/// <summary>
		/// An animation goes through its serialized bytes so GDI+ keeps every frame. The stream
		/// stays open because Image.FromStream needs it for the image's lifetime. Any other GIF
		/// decodes only its first image block.
		/// </summary>
		public Image ToImage( )
		{
			Animation anm = this as Animation;
			if ( anm != null )
			{
				var stream = new MemoryStream( anm.Data.ToArray( ) );
				Image img = Image.FromStream( stream );
				return img;
			}

			Bitmap image = this.ToIndexedImage( ).Bitmap( );
			return image;
		}
		/// <summary>
		/// Decodes the first image block, or returns null when there is none.
		/// </summary>
		public BitmapBuilderIndexed ToIndexedImage( )
		{
			var indexed = this.Blocks.OfType<ImageBlock>( )
				.Select( ib => ib.ToIndexedImage( ) )
				.FirstOrDefault( );
			return indexed;
		}

		public int ColorResolution
		{
			get
			{
				return _resolution;
			}
		}
		/// <summary>
		/// Rebuilt from current values with the same bit layout CreateCore reads.
		/// </summary>
		public byte PackedFields
		{
			get
			{
				int packed = 0;
				packed = BitLogic.SetBitRange( packed, __mask_ColorResolution, this.ColorResolution );
				packed = BitLogic.SetBit( packed, __shift_GlobalColorTableFlag, this.GlobalColorTable != null );
				if ( this.GlobalColorTable != null )
				{
					packed = BitLogic.SetBit( packed, __shift_SortFlag, this.GlobalColorTable.Sorted );
					packed = BitLogic.SetBitRange( packed, __mask_SizeOfGlobalColorTable, this.GlobalColorTable.Size );
				}
				return ( byte ) ( packed );
			}
		}
		/// <summary>
		/// Limited by TypeInference.Limit to between 0 and 0xff, or to the table's Count once a
		/// table is set. The GlobalColorTable setter applies the limit again whenever the table
		/// changes.
		/// </summary>
		public int BackgroundColorIndex
		{
			get
			{
				return _background;
			}
			set
			{
				_background = TypeInference.Limit( value, 0, _table == null ? 0xff : _table.Count );
			}
		}
		public int PixelAspectRatio
		{
			get
			{
				return _pixel_ratio;
			}
		}
		public ReadOnlyVector<Block> Blocks
		{
			get
			{
				return _blocks;
			}
		}

		/// <summary>
		/// Clearing the table first hands it to each image that has no local table, so those images
		/// stay decodable. This must run before _table is cleared, because both ib.LocalColorTable
		/// ?? _table and the LocalColorTable setter depend on it still being set.
		/// </summary>
		public ColorTable GlobalColorTable
		{
			get
			{
				return _table;
			}
			set
			{
				if ( value == null )
				{
					_blocks.OfType<ImageBlock>( ).Eval( ib =>
					{
						ib.LocalColorTable = ib.LocalColorTable ?? _table;
					} );
					_table = null;
				}
				else
				{
					_table = value;
					this.BackgroundColorIndex = this.BackgroundColorIndex;
				}
			}
		}
		/// <summary>
		/// Zero or negative dimensions are ignored and the previous size is kept.
		/// </summary>
		public Size LogicalScreenSize
		{
			get
			{
				return _size;
			}
			set
			{
				if ( value.Height > 0 && value.Width > 0 )
				{
					_size = value;
				}
			}
		}
		/// <summary>
		/// Right and bottom edges of the farthest image: images at (10,5) sized 20x30 and at (0,0)
		/// sized 25x10 give 30x35. LINQ Max throws on an empty sequence, so at least one image
		/// block is required.
		/// </summary>
		public Size GetActiveSize( )
		{
			var sizes = this.Blocks.OfType<ImageBlock>( ).Select( ib => TypeInference.Cache( ib.Size ).WithKey( ib.Position ) ).ToArray( );
			int maxWidth = sizes.Select( s => s.Key.X + s.Value.Width ).Max( );
			int maxHeight = sizes.Select( s => s.Key.Y + s.Value.Height ).Max( );

			Size size = new Size( maxWidth, maxHeight );
			return size;
		}
		/// <summary>
		/// Writes the signature and version, the screen size little-endian, the packed byte, the
		/// background and the aspect ratio, then the global table, every block's bytes and the
		/// trailer 0x3B. Background and aspect ratio are cast to byte.
		/// </summary>
		public IEnumerable<byte> Data
		{
			get
			{
				IEnumerable<byte> accept =
					GifData.Signature
					.Concat( this.Version )
					.ConcatItem( new byte[ ]
					{
						( byte ) ( LogicalScreenSize.Width & 0xff ),
						( byte ) ( LogicalScreenSize.Width >> 8 & 0xff ),
						( byte ) ( LogicalScreenSize.Height & 0xff ),
						( byte ) ( LogicalScreenSize.Height >> 8 & 0xff ),
						this.PackedFields,
						( byte ) this.BackgroundColorIndex,
						( byte ) this.PixelAspectRatio,
					} );
				if ( this.GlobalColorTable != null )
				{
					accept = accept.Concat( this.GlobalColorTable.Data );
				}
				accept = accept.Concat( this.Blocks.SelectMany( ( block ) => block.Data ) );
				accept = accept.ConcatItem( GifTerminator );
				return accept;
			}
		}
		public static IEnumerable<byte> Signature
		{
			get
			{
				return "GIF".Select( c => ( byte ) c );
			}
		}
		/// <summary>
		/// Pads VersionText with spaces and keeps exactly three characters.
		/// </summary>
		public IEnumerable<byte> Version
		{
			get
			{
				return this.VersionText( ).AsEnumerable( ).Concat( "   " )
					.Select( c => ( byte ) c )
					.Take( 3 );
			}
		}
		/// <summary>
		/// Returns "89a" when any graphic control extension is present, otherwise "87a".
		/// </summary>
		protected virtual string VersionText( )
		{
			string version = this.Blocks.Where( b => b is GraphicControlExtension ).Any( ) ? "89a" : "87a";
			return version;
		}
		protected static byte GifTerminator
		{
			get
			{
				return 0x3b;
			}
		}

		public override string ToString( )
		{
			return this.ToTypeString( ) + " " + ( ColorResolution + 1 ) + "bit x [" + LogicalScreenSize.Width + "px x " + LogicalScreenSize.Height + "px] " + ( ( this.GlobalColorTable != null ) ? "Global" + this.GlobalColorTable.Count + "Colors" : "" );
		}

		/// <summary>
		/// Two blocks: a default graphic control extension followed by the whole bitmap as one
		/// image at the origin.
		/// </summary>
		private ReadOnlyVector<Block> CreateBlocks( BitmapBuilderIndexed bitmap )
		{
			Checker.ArgumentNotNull( bitmap, ParamCD.Caller );

			var extend = new GraphicControlExtension( this );
			var image = GifData.ImageBlock.CreateCore( this, Point.Empty, bitmap );

			return new Block[ ] { extend, image }.ToReadOnlyVector( );
		}
		/// <summary>
		/// The image parser goes first, and both parsers return null without moving the reader when
		/// the byte is not theirs. After a block, Current is on its terminator, so MoveNext reaches
		/// the next block's first byte. Parsing stops at the first byte neither parser accepts,
		/// such as the trailer, and keeps the blocks read so far.
		/// </summary>
		private ReadOnlyVector<Block> CreateBlocks( IEnumerator<byte> reader )
		{
			Checker.ArgumentNotNull( reader, ParamCD.Caller );
			List<Block> blocks = new List<Block>( );

			do
			{
				Block block =
					(Block)GifData.ImageBlock.CreateCore( this, reader ) ??
					GifData.ExtendedBlock.CreateCore( this, reader );
				if ( block == null )
				{
					break; //ここまでしか生成できなかった.
				}
				blocks.Add( block );

			} while ( reader.MoveNext( ) );

			return blocks.ToReadOnlyVector( );
		}

		/// <summary>
		/// For animations, every block is re-owned through ChangeOwner and the looping extension is
		/// placed first, with a new one made when none is given. Otherwise the blocks are kept as
		/// given.
		/// </summary>
		private GifData( int resolution, int pixelRatio, IEnumerable<Block> blocks, bool isAnimation, ApplicationExtension anm )
			: this( resolution, pixelRatio )
		{
			Checker.ArgumentNotNull( blocks, ParamCD.Caller );
			if ( isAnimation )
			{
				_blocks = blocks.Where( )
					.Select( bl => bl.ChangeOwner( this ) )
					.ConcatInFirst( anm ?? new ApplicationExtension( this ) )
					.ToArray( ).ToReadOnlyVector( );
			}
			else
			{
				_blocks = blocks.Where( )
					.ToArray( ).ToReadOnlyVector( );
			}
			_size = this.GetActiveSize( );
		}
	}
}
