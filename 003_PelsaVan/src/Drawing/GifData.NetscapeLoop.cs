using System.Text;

namespace PelsaVan.Drawing
{
	public partial class GifData
	{
		public partial class ApplicationExtension
		{
			/// <summary>
			/// The NETSCAPE2.0 looping extension: the identifier sub-block, then the loop sub-block
			/// with loop count 0, which loops forever.
			/// </summary>
			internal ApplicationExtension( GifData owner )
				: this( owner, new byte[ ][ ]
				{
					Encoding.ASCII.GetBytes( "\u000BNETSCAPE2.0" ),
					new byte[ ] {
						3,
						1,
						0,
						0,
					}
				}.ToReadOnlyVector( ) )
			{
			}

			/// <summary>
			/// Whether this is the NETSCAPE2.0 looping extension, which makes a GIF an animation.
			/// </summary>
			internal bool IsNetscapeLoop => Encoding.ASCII.GetString( DataCore[ 0 ] ) == "\u000BNETSCAPE2.0";
		}
	}
}
