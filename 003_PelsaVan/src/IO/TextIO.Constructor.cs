using System.Text;

namespace PelsaVan.IO
{
    internal partial class TextIO
    {
        /// <summary>
        /// A null name makes a plain "Text File"; a null or empty extension lets the kind take any file.
        /// </summary>
        internal TextIO(Encoding encoding, string name, string ext)
            : base(name ?? "Text File", ext ?? "")
        {
            Encoding = encoding;
        }
    }
}
