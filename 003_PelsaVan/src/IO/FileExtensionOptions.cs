/*
 * Flags for handling a file name's extension, combining a count with a way of dealing with it.
 */
using System;

namespace PelsaVan.IO
{
    [Flags]
    public enum FileExtensionOptions
    {
        Ignore = 0,
        CheckCount = 3, Single = 1, Double, Triple = CheckCount,
        /// <summary>
        /// The count is the low two bits under CheckCount (1 to 3). Add and AddIfNone are single
        /// bits, and Change sets both bits of CheckDeal.
        /// </summary>
        CheckDeal = 0x30, Add = 0x10, AddIfNone = 0x20, Change = CheckDeal | Add,
        AddSingle = Add | Single, AddSingleIfNone = AddIfNone | Single, ChangeSingle = Change | Single,
        AddDouble = Add | Double, AddDoubleIfNone = AddIfNone | Double, ChangeDouble = Change | Double,
        AddTriple = Add | Triple, AddTripleIfNone = AddIfNone | Triple, ChangeTriple = Change | Triple,
    }
}
