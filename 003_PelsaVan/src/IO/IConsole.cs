/*
 * Console contract with settable text output and input, plus a reset.
 */
using System.IO;

namespace PelsaVan.IO
{
    public interface IConsole
    {
        TextWriter Out { get; set; }
        TextReader In { get; set; }

        void ResetIO();
    }
}
