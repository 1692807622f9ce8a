using System;

namespace PelsaVan.IO
{
    [Flags]
    public enum TextWriterOptions
    {
        Null = 0x00000000,
        Console = 0x00000001, JoinedOther = 0x0080,
        /// <summary>
        /// These names refer to constants defined below; C# allows that. Matrix and ValueCatcher
        /// share 0x0400.
        /// </summary>
        Csv = Xsv, Tsv = Xsv | XsvSeparatorSpace, Ssv = XsvSeparatorSpace, Matrix = ValueCatcher,
        Xsv = 0x0100, XsvSeparatorSpace = 0x0200, ValueCatcher = 0x0400,
        ValueMultiLine = 0x0800,
        FormatedNumber = 0x1000, FormatedNumberHex = 0x2000, FormatedNumberExp = 0x4000, 
        FormatedNumberMinValueIsNull = 0x8000,
        ExpandTable = 0x040000,
        
        File = 0x00000008,
        MessageBox = 0x00000010,
        ConsoleTitle = 0x00000002, ConsoleImitation = 0x00000004,
        ExceptionThrow = 0x00000020, ExceptionAssert = 0x00000040,
        ExceptionType = 0x0010_0000, ExceptionMessage = 0x0020_0000, 
        ExceptionStackTrace = 0x0040_0000, ExceptionInner = 0x0080_0000,
        
        /// <summary>
        /// Console output that expands tables and shows the minimum value as null.
        /// </summary>
        CompoundConsoleFormated = Console | JoinedOther | FormatedNumber | FormatedNumberMinValueIsNull | ExpandTable,
        CompoundConsoleExpandMatrix = CompoundConsoleFormated | Matrix,
        CompoundConsoleExpandCsv = CompoundConsoleFormated | Csv,
        CompoundConsoleExpandSsv = CompoundConsoleFormated | Ssv,
        CompoundConsoleExpandSsvExp = CompoundConsoleExpandSsv | FormatedNumberExp,
        /// <summary>
        /// Same exception detail as CompoundAllException, plus the Console bit.
        /// </summary>
        CompoundConsoleErrorInformer = Console | ExceptionType | ExceptionMessage | ExceptionStackTrace | ExceptionInner,
        CompoundAllException = ExceptionType | ExceptionMessage | ExceptionStackTrace | ExceptionInner,
        /// <summary>
        /// The writer informs of errors with the full exception detail.
        /// </summary>
        ErrorInformer = CompoundAllException,
        /// <summary>
        /// TableHeader and StringBuilderOf join the writers handed in (the tables of DataFileWriter,
        /// the builder of Consoles.ChangeOut), as JoinedOther does.
        /// </summary>
        TableHeader = JoinedOther, StringBuilderOf = JoinedOther,
        /// <summary>
        /// The table for a console writer handed in: CompoundConsoleExpandMatrix less the Console bit.
        /// </summary>
        CompoundConsoleTable = JoinedOther | FormatedNumber | FormatedNumberMinValueIsNull | ExpandTable | Matrix,
        FlushToBuffer = 0x0100_0000,
    }
}
