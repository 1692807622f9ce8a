/*
 * Catcher and MultiLine share bits with TextWriterOptions' ValueCatcher and ValueMultiLine.
 */
using System;

namespace PelsaVan.IO
{
    [Flags]
    public enum XsvOptions
    {
        Simple = 0,
        Catcher = 0x0400, MultiLine = 0x0800,
        ExtensionIsTxt = 0x0200,
    }
}
