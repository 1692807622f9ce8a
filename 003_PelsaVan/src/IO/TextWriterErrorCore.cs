/*
 * Writers that treat an Exception passed to Write(object) specially: an exception goes to Inform,
 * and any other value is written to Core. The abstract base sends other values to the Null writer,
 * so they are dropped. One subclass rethrows the exception, one ignores it, and one prints its
 * type, message, inner chain and stack trace to a wrapped writer as option flags choose. The
 * rethrowing and ignoring writers are each created lazily on first use of Item and shared from
 * then on.
 */
using System;
using System.IO;

using PelsaVan.Reflection;
using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
    [Serializable]
    abstract class TextWriterErrorCore : TextWriter<TextWriter>
    {
        protected TextWriterErrorCore()
        {
        }

        public override void Write(object value)
        {
            // The value is tested by its runtime type: Exception or any subtype takes the first
            // branch.
            TypeInference.TypeSwitch(value.Cache()).Case<Exception>(e =>
            { Inform(e); }).Default(() =>
            { Core.Write(value); });
        }

        /// <summary>
        /// Subclasses that keep this Core drop every non-exception value written to them.
        /// </summary>
        protected override TextWriter Core
        {
            get { return TextWriter.Null; }
        }

        protected abstract void Inform(Exception e);
    }

    [Serializable]
    class TextWriterErrorThrow : TextWriterErrorCore
    {
        private TextWriterErrorThrow()
        {
        }

        private static TextWriter _item;
        public  static TextWriter  Item
        {
            get
            {
                if(_item == null)
                {
                    _item = new TextWriterErrorThrow();
                }
                return _item;
            }
        }

        /// <summary>
        /// The exception escapes from the Write call that received it.
        /// </summary>
        protected override void Inform(Exception e)
        {
            throw e;
        }
    }

    [Serializable]
    class TextWriterErrorAssert : TextWriterErrorCore
    {
        private TextWriterErrorAssert()
        {
        }

        private static TextWriter _item;
        public  static TextWriter  Item
        {
            get
            {
                if(_item == null)
                {
                    _item = new TextWriterErrorAssert();
                }
                return _item;
            }
        }

        /// <summary>
        /// Exceptions are dropped without producing output.
        /// </summary>
        protected override void Inform(Exception e)
        {
        }
    }

    [Serializable]
    class TextWriterErrorStack : TextWriterErrorCore, IComposite<TextWriter>
    {
        /// <summary>
        /// Output goes to baseWriter, which is also exposed as the composite base.
        /// </summary>
        internal TextWriterErrorStack(TextWriterOptions options, TextWriter baseWriter)
        {
            _options = options;
            _base    = baseWriter;
        }

        public TextWriterOptions _options;
        public TextWriter        _base;
        TextWriter IComposite<TextWriter>.CompositeBase
        {
            get { return _base; }
        }

        /// <summary>
        /// With ExceptionInner, each exception from the outermost down to the innermost gets its
        /// own line; for A wrapping B, that is a line for A, then for B. Without it only the given
        /// exception is printed. With ExceptionStackTrace, the stack trace of the last exception
        /// printed follows between blank lines, and its line is repeated once more.
        /// </summary>
        protected override void Inform(Exception e)
        {
            if((_options & TextWriterOptions.ExceptionInner) != 0)
            {
                while(e.InnerException != null)
                {
                    InformMessage(e);
                    e = e.InnerException;
                }
            }
            InformMessage(e);
            if((_options & TextWriterOptions.ExceptionStackTrace) != 0)
            {
                Core.WriteLine();
                Core.WriteLine(e.StackTrace);
                Core.WriteLine();
                InformMessage(e);
            }
        }
        /// <summary>
        /// Type and message are joined by " : " only when both flags are set; the line is ended
        /// even when neither flag is set, which yields an empty line.
        /// </summary>
        private void InformMessage(Exception e)
        {
            if((_options & TextWriterOptions.ExceptionType) != 0)
            {
                Core.Write(e.GetType().ToTypeString());
                if((_options & TextWriterOptions.ExceptionMessage) != 0)
                {
                    Core.Write(" : ");
                }
            }
            if((_options & TextWriterOptions.ExceptionMessage) != 0)
            {
                Core.Write(e.Message);
            }
            Core.WriteLine();
        }

        protected sealed override TextWriter Core
        {
            get { return _base; }
        }
    }
}
