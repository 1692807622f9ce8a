/*
 * Holds a fixed writer and reader pair, each falling back to the Null writer or reader when none
 * is passed; the Out and In setters discard assignments and ResetIO does nothing, so the pair
 * never changes after construction.
 */
using System.IO;

using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
    class ConsoleReadOnly : PelsaVanCore.NonElement, IConsole
    {
        private readonly TextWriter _out = TextWriter.Null;
        private readonly TextReader _in  = TextReader.Null;

        public ConsoleReadOnly(TextWriter @out = null, TextReader @in = null)
        {
            _out = @out ?? _out;
            _in  = @in  ?? _in ;
        }

        public TextWriter Out { get { return _out; } set { } }
        public TextReader In { get { return _in ; } set { } }

        public void ResetIO()
        {
        }

        public override string ToString()
        {
            var text = _out.ToString() + "/" + _in.ToString();
            return text;
        }
    }
}
