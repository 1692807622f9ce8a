using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;

namespace PelsaVan.IO
{
	public abstract partial class ImageIO
	{
		/// <summary>
		/// The kind is named after the codec when no name is given, and takes the codecs'
		/// extensions and the others. The format is the codec's when none is given; it stays null
		/// for the catch-all.
		/// </summary>
		internal ImageIO(string name, ImageCodecInfo write, ImageCodecInfo read, IEnumerable<string> others, ImageFormat format = null)
			: base(name ?? (read ?? write).FormatDescription, GetExtensions(read).Concat(GetExtensions(write)).Concat(others ?? Enumerable.Empty<string>()))
		{
			_write_codec = write;
			_read_codec = read;
			_format = format ?? (read != null ? new ImageFormat(read.FormatID) : write != null ? new ImageFormat(write.FormatID) : null);
		}
	}
}
