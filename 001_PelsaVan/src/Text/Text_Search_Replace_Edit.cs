using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PelsaVan;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using RegexResult = System.Text.RegularExpressions.Match;
using RegexLine = System.Text.RegularExpressions.Group;
// ReSharper disable UnusedMember.Local


#region Argument
namespace PelsaVan.Text // Argument
{
    // ReSharper disable ChangeFieldTypeToSystemThreadingInterlocked
    // ReSharper disable InconsistentNaming
    // ReSharper disable RedundantExtendsListEntry

    // SpellCheck
    // ReSharper disable CommentTypo

    // ReSharper disable RedundantStaticMemberWithinInterface

    // AssignNullToNotNullAttribute
    // ReSharper disable AssignNullToNotNullAttribute

    // ConvertIfStatementToConditionalTernaryExpression
    // ReSharper disable ConvertIfStatementToConditionalTernaryExpression

    // ReSharper disable DelegateSubtraction

    // DoubleNegationOperator
    // ReSharper disable DoubleNegationOperator

    // InvertIf
    // ReSharper disable InvertIf

    // ReSharper disable RedundantCast

    // RedundantIfElseBlock
    // ReSharper disable RedundantIfElseBlock

    // ReSharper disable StringLiteralTypo
    // ReSharper disable PossibleNullReferenceException
    #region StringEdit

    /// <summary> It has information about procedure of "String.Edit" </summary>
    [Serializable]
    public sealed partial class StringEditArgs : PelsaVanCore.NonElement
    {
        private EditedCallback _edited;
        private TagGetter _number_tag;
        private StringEditOptions _option;
        private string _pattern;
        private TagGetter _text_tag;

        private StringEditArgs(string pattern, StringEditOptions option, TagGetter textTag, TagGetter numberTag)
        {
            _pattern = pattern ?? "";
            _option = option;
            _text_tag = textTag;
            _number_tag = numberTag;
            // The tag setters are applied through the properties so that the option flags for text
            // and number tags follow whether a function was given.
            TextTagFunction = _text_tag;
            NumberTagFunction = _number_tag;
        }

        /// <summary> Construct the procedure from replacing pattern. </summary>
        public static StringEditArgs FromPattern(
            string replacePattern,
            StringEditOptions editOption = StringEditOptions.UseAllTags,
            TagGetter textTag = null,
            TagGetter numberTag = null)
        {
            var a = new StringEditArgs(replacePattern, editOption, textTag, numberTag);
            return a;
        }

        /// <summary> Copy all the members to the target operation information. </summary>
        public void CopyFrom(StringEditArgs target)
        {
            Checker.ArgumentNotNull(target);
            target._pattern = _pattern;
            target._option = _option;
            target._text_tag = _text_tag;
            target._number_tag = _number_tag;
        }

        #region Member

        // public

        /// <summary> Return true if this operation information has an effect. </summary>
        public bool IsValid { get { return _pattern != null; } }

        /// <summary> (Nessesary when editing) Replace pattern. </summary>
        public string Pattern
        {
            get { return _pattern; }
            set
            {
                Checker.ArgumentNotNull(value);
                _pattern = value;
            }
        }

        /// <summary> Editing option. </summary>
        public StringEditOptions Option { get { return _option; } set { _option = value; } }

        /// <summary> Function that returns the string inputted to text tag. If it wasn't set, text tag is unavailable. </summary>
        public TagGetter TextTagFunction
        {
            get { return _text_tag; }
            set
            {
                _text_tag = value;
                // Setting a tag function also turns the matching option flag on or off, so
                // assigning null disables that tag kind.
                Option = Option.UseTagText(_text_tag != null);
            }
        }

        /// <summary> Function that returns the string inputted to number tag. If it wasn't set, number tag is unavailable. </summary>
        public TagGetter NumberTagFunction
        {
            get { return _number_tag; }
            set
            {
                _number_tag = value;
                Option = Option.UseTagNumber(_number_tag != null);
            }
        }

        /// <summary> Set the function that is called when editing is finished. </summary>
        public void SetEditedCallback(EditedCallback value)
        {
            _edited = value;
        }
        #endregion

        #region TextTag
        /// <summary> [static] Create new text tag function. </summary>
        /// <param name="fromIndexLine"> The strings instead of "\#" in order from SourceRange.InnerIndex. </param>
        /// <returns></returns>
        public static TagGetter TextTag(Func<int, int, string> fromIndexLine)
        {
            Checker.NotNull(fromIndexLine);
            // When the line function returns null, the inner text of the source is used instead.
            return (source, match, index) => fromIndexLine(index, source.LineInOrigin(source.InnerRangeInOrigin.Start)) ?? source.Inner;
        }
        #endregion

        #region NumberTag

        /// <summary> [static] Create new number tag function. </summary>
        /// <param name="value"> The number you input instead of "\@". It will be incremented automatically. </param>
        /// <param name="fromValueLineNum">
        /// <para> The object(string) you display instead of "\@". If fromValueLineNum returns not string, Value is used instead of fromValueIndexLine. </para>
        /// <para> Expanded in Edit function if it's string, or Value.ToString() if not. And in case the value wasn't specified, String.Empty is used. </para>
        /// <para> Please refer to count of "@" as digit or number from InnerRange.Start if padding "0". </para>
        /// </param>
        /// <param name="interval"> Incremental quantity of Value </param>
        /// <returns></returns>
        public static TagGetter NumberTagSeries(IEditableValue<int> value, Func<int, int, int, object> fromValueLineNum = null, int interval = 1)
        {
            Checker.ArgumentNotNull(value);
            //no RangeCheck (in order to let you use it not in range)

            return (source, match, length) =>
            {
                // The length is the digit count used for zero padding, so a negative value is
                // rejected.
                Checker.ArgumentTrue(length >= 0);
                var preValue = value.Value;
                // The counter advances before the formatting function is called, so it receives
                // the value prior to this use. For example, with value 5 and interval 2, this call
                // formats 5 and leaves 7 for the next one.
                value.Value += interval;
                if (fromValueLineNum != null)
                {
                    var functionValue = fromValueLineNum(preValue, source.LineInOrigin(source.InnerRangeInOrigin.Start), source.GetNumber());
                    // An int result replaces the number to be padded; any other result is padded
                    // or trimmed as text to the tag length, right aligned with "*".
                    if (functionValue is int) preValue = (int)functionValue;
                    else return (functionValue ?? "").ToString().ToString(length, TextAlignment.Right, "*");
                }
                // Zero pads to the tag length; a length of 0 leaves the number unpadded, since
                // "D0" adds no leading zeros.
                return preValue.ToString("D" + length.ToString());
            };
        }
        #endregion

        #region Edit

        /// <summary> [static] Use this procedure to edit the string. If match is null, search tag are unavailable. </summary>
        /// <param name="source"> Object can access source information of editing string. </param>
        /// <param name="match"> This is used for search-related tag as the base point. If null, they are unavailable. </param>
        /// <returns> If edited, its replacement, if not, its original </returns>
        public string Edit(StringEditSource source, RegexResult match = null)
        {
            var text = _pattern;
            #region Numbering
            if (Option.UseTagNumber() && _number_tag != null)
            {
                #region Serching
                if (Option.UseTagSearch())
                {
                    if (match != null)
                    {
                        // Group-indexed number tags run before the plain "\@" pass below;
                        // otherwise the plain pattern would consume the "@" run and leave the
                        // group digits as literal text. Out-of-range group numbers are left as
                        // written.
                        text = text.ReplaceByRegex(
                            @"\\(@+)([1-9][0-9]*)",
                            m =>
                            {
                                var lengthTag = m.Groups[1].Length;
                                var indexTemp = m.Groups[2].Value.To(-1);
                                return indexTemp > 0 && indexTemp < match.Groups.Count
                                    ? _number_tag(source, match.Groups[indexTemp], lengthTag)
                                    : m.Value;
                            });
                    }
                    // "\@0" style tags use the whole match as the base; the length given is the
                    // count of "@" characters, which excludes the backslash and the trailing "0".
                    // This runs even when match is null, so the number tag function receives null
                    // in that case.
                    text = text.ReplaceByRegex(@"\\@+0", m => _number_tag(source, match, m.Length - 2));
                }
                #endregion
                // The plain number tag runs last among the number tags so that any "\@" not
                // followed by a group number or 0 is still expanded. Each expansion calls the tag
                // function once, so a series counter advances once per tag occurrence.
                text = text.ReplaceByRegex(@"\\@+", m => _number_tag(source, null, m.Length - 1));
            }
            #endregion
            #region Text
            if (Option.UseTagText() && _text_tag != null)
            {
                // Text tags are expanded after number tags and before group tags, so text returned
                // by a number tag can itself contain "\#" sequences that this pass expands.
                text = text.ReplaceByRegex(@"\\#([0-9]+)", m => _text_tag(source, match, m.Groups[1].Value.To(-1)));
            }
            #endregion
            #region Serching
            if (Option.UseTagSearch())
            {
                if (match != null)
                {
                    text = text.ReplaceByRegex(
                        @"\\([1-9][0-9]*)(\\U|\\L|\\u|\\l|)",
                        m => EditCoreElement(EditCoreElement(match, m, m.Groups[1]), m.Groups[2]));
                }
                // "\0" stands for the whole inner text of the source and is expanded even when no
                // match is given.
                text = text.ReplaceByRegex(
                    @"\\0(\\U|\\L|\\u|\\l|)",
                    m => EditCoreElement(source.Inner, m.Groups[1]));
            }
            #endregion
            #region Regex
            if (Option.UseTagRegex())
            {
                // Escape sequences are translated only after all tag passes, so a backslash
                // produced here is never read as the start of a tag. "\\" is replaced last so that
                // a doubled backslash is not read as part of another escape.
                text = StaticStringBuilder.ReturnString(text.ToBuilder()
                    .Replace(@"\t", "\t") // Tab (0,9)
                    .Replace(@"\T", "\t")
                    .Replace(@"\s", "")
                    .Replace(@"\S", "")
                    .Replace(@"\r", "\r") // Return (0,13)
                    .Replace(@"\R", "\r")
                    .Replace(@"\b", "\b")
                    .Replace(@"\B", "\b")
                    .Replace(@"\n", "\r\n") // New Line (0.10)
                    .Replace(@"\N", "\r\n")
                    .Replace(@"\\", @"\"));
            }
            #endregion
            #region Edited
            // The edited callback fires only when the result differs from the source inner text.
            if (_edited != null && text != source.Inner) _edited(source, text);
            #endregion
            return text;
        }
        private string EditCoreElement(string value, RegexLine ulText)
        {
            if (!Option.UseTagUpperLower()) return value;
            if (ulText.Value == "\\U" || ulText.Value == "\\u") value = value.ToUpper();
            else if (ulText.Value == "\\L" || ulText.Value == "\\l") value = value.ToLower();
            return value;
        }
        private static string EditCoreElement(RegexResult original, RegexResult editTag, RegexLine editTagIndex)
        {
            // Digits past the last group stay as text, as a number or text tag before the search
            // tags leaves them: with 2 groups, "\1" then "007" (from "\1\@@@") is group 1 and "007".
            for (var length = editTagIndex.Length; length > 0; length--)
            {
                var indexTemp = editTagIndex.Value.Substring(0, length).To(-1);
                if (indexTemp > 0 && indexTemp < original.Groups.Count)
                {
                    return original.Groups[indexTemp].Value + editTagIndex.Value.Substring(length);
                }
            }
            return editTag.Value;
        }
        #endregion

        #region PelsaVan.PelsaVanCore implementation
        public sealed override string ToString()
        {
            return NumberFormatOptions.ToStringValid(IsValid, Pattern);
        }
        #endregion
    }
    #endregion

    #region Search
    #region StringSearchArgs
    /// <summary> It has information about procedure of "String.IndexOf(ArgumentValue,true)" </summary>
    [Serializable]
    public sealed partial class StringSearchArgs : PelsaVanCore.NonElement
    {
        private StringSearchOptions _option;
        private string _pattern;
        private Regex _regex;

        #region Regex Refresh
        private void RegexRefresh()
        {
            if (!string.IsNullOrEmpty(_pattern) && Option.UseRegex())
            {
                try
                {
                    _regex = new Regex(_pattern, Option.RegexOption());
                }
                catch (ArgumentException)
                {
                    _regex = null;
                }
                // A pattern that fails to compile as a regex is cleared, which makes IsValid false
                // for these arguments.
                if (_regex == null)
                {
                    _pattern = "";
                }
            }
            else
            {
                _regex = null;
            }
        }
        #endregion

        private StringSearchArgs(string pattern, StringSearchOptions option)
        {
            _pattern = pattern ?? "";
            _option = option;
            RegexRefresh();
        }

        /// <summary> Construct the regex from serching pattern </summary>
        /// <param name="searchPattern"> Serch pattern. </param>
        /// <param name="searchOption"> Serching option. </param>
        /// <returns></returns>
        public static StringSearchArgs FromPattern(
            string searchPattern,
            StringSearchOptions searchOption = StringSearchOptions.UseRegex)
        {
            // An empty or null pattern drops the given options, so these arguments never build a
            // regex.
            var a = string.IsNullOrEmpty(searchPattern) ? new StringSearchArgs(null, StringSearchOptions.None) : new StringSearchArgs(searchPattern, searchOption);
            return a;
        }

        /// <summary> Copy all the members to the target operation information. </summary>
        /// <param name="target"> Argument. </param>
        public void CopyTo(StringSearchArgs target)
        {
            Checker.ArgumentNotNull(target);
            target._pattern = _pattern;
            target._option = _option;
            target._regex = _regex;
        }

        #region Member

        // public

        /// <summary> Return true if this operation information has an effect. </summary>
        public bool IsValid { get { return !string.IsNullOrEmpty(_pattern); } }

        /// <summary> Serching pattern. </summary>
        public string Pattern
        {
            get { return _pattern; }
            set
            {
                Checker.ArgumentNotNull(value);
                if (_pattern == value) return;
                _pattern = value;
                RegexRefresh();
            }
        }

        /// <summary> Serching option. </summary>
        public StringSearchOptions Option
        {
            get { return _option; }
            set
            {
                if (_option == value) return;
                _option = value;
                RegexRefresh();
            }
        }

        /// <summary> Regex created from PelsaVan option. If it hasn't been created, null. </summary>
        public Regex Regex { get { if (_regex == null) RegexRefresh(); return _regex; } }

        /// <summary> Construct the regex from serching arguments. </summary>
        /// <param name="strictForward"></param>
        /// <returns></returns>
        public Regex ToRegex(bool strictForward = false)
        {
            if (!IsValid) return null;
            // A right-to-left regex is rebuilt when a forward one is required; otherwise the
            // cached regex is reused.
            if (!strictForward || !Regex.RightToLeft)
            {
                if (Regex != null) return Regex;
            }
            var pattern = Pattern;
            // For a plain search the pattern is escaped so that its characters are matched
            // literally.
            if (!Option.UseRegex()) pattern = Regex.Escape(pattern);
            var regexOptions = Option.RegexOption();
            if(strictForward) regexOptions = regexOptions. Forward( true);
            try
            {
                return pattern.Regex(regexOptions);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
        #endregion

        #region PelsaVan.ComponentModel.PelsaVanCore implementation
        public sealed override string ToString()
        {
            return NumberFormatOptions.ToStringValid(IsValid, Pattern);
        }
        #endregion
    }
    #endregion
    #endregion

    #region CSV/TSV/SSV
    #region XsvFormat
    /// <summary> Use this structure to set the file format for XsvWriter </summary>
    /// <seealso cref="XsvWriter" />
    [Serializable]
    public partial struct XsvFormat
    {
        private readonly ReadOnlyVector<string> _catchers;
        private readonly string _file_extension;
        private readonly string _file_type_name;
        private readonly string _line_separator;
        private readonly bool _multi_line_usable;
        private readonly ReadOnlyVector<string> _separators;

        public static readonly XsvFormat Text, Csv, CsvExtended, CsvMultiLine, Tsv, TsvText, SsvText, SsvTextExtended, SsvTextMultiLine, Ssv, SsvExtended, SsvMultiLine;

        #region Static
        /// <summary> [Static] Use this properity to Use the file formats for Pelsavan library supports </summary>
        public static IEnumerable<XsvFormat> FileKinds
        {
            get
            {
                yield return Text;
                yield return Csv;
                yield return CsvExtended;
                yield return CsvMultiLine;
                yield return Tsv;
                yield return TsvText;
                yield return SsvText;
                yield return SsvTextExtended;
                yield return SsvTextMultiLine;
                yield return Ssv;
                yield return SsvExtended;
                yield return SsvMultiLine;
            }
        }
        #endregion

        #region Construct

        /// <summary> Construct XsvFormat </summary>
        /// <param name="fileTypeName"> Name of the file for saving dialog </param>
        /// <param name="fileExtension"> Extension of the file </param>
        /// <param name="separator"> Data separator </param>
        /// <param name="catcher">
        /// <para> If ",", the interprits "test1,,,test2" as "test1","test2". </para>
        /// <para> If null, the interprits "test1,,,test2" as "test1","","","test2". </para>
        /// </param>
        /// <param name="multiLineUsable"> If true, the interprits "test1\0test2" as "test1,test2" </param>
        /// <param name="lineSeparator"> Line separator </param>
        public XsvFormat(string fileTypeName, string fileExtension, string separator, string catcher = null, bool multiLineUsable = false, string lineSeparator = "\r\n")
            : this(fileTypeName, fileExtension, separator != null ? TypeInference.Array(separator) : null, catcher != null ? TypeInference.Array(catcher) : null, multiLineUsable, lineSeparator)
        { }

        /// <summary> Construct XsvFormat </summary>
        /// <param name="fileTypeName"> Name of the file for saving dialog </param>
        /// <param name="fileExtension"> Extension of the file </param>
        /// <param name="separator"> Data separator </param>
        /// <param name="catchers">
        /// <para> If ",", the interprits "test1,,,test2" as "test1","test2". </para>
        /// <para> If null, the interprits "test1,,,test2" as "test1","","","test2". </para>
        /// </param>
        /// <param name="multiLineUsable"> If true, the interprits "test1\0test2" as "test1,test2" </param>
        /// <param name="lineSeparator"> Line separator </param>
        public XsvFormat(string fileTypeName, string fileExtension, string separator, IList<string> catchers, bool multiLineUsable = false, string lineSeparator = "\r\n")
            : this(fileTypeName, fileExtension, TypeInference.Array(separator), catchers, multiLineUsable, lineSeparator)
        { }

        /// <summary> Construct XsvFormat </summary>
        /// <param name="fileTypeName"> Name of the file for saving dialog </param>
        /// <param name="fileExtension"> Extension of the file </param>
        /// <param name="separators"> Data separator </param>
        /// <param name="catchers">
        /// <para> If Array({",",";"}), the interprits "test1,,;;test2" as "test1","test2" </para>
        /// <para> If null, the interprits "test1,,;" as "test1","","","test2" </para>
        /// </param>
        /// <param name="multiLineUsable"> If true, the interprits "test1\0test2" as "test1,test2" </param>
        /// <param name="lineSeparator"> Line separator </param>
        public XsvFormat(string fileTypeName, string fileExtension, IList<string> separators, IList<string> catchers = null, bool multiLineUsable = false, string lineSeparator = "\r\n")
        {
            _file_type_name = fileTypeName;
            _file_extension = fileExtension == null ? null : fileExtension.ToFileSystemValidChars(true).TrimStart('.');
            _line_separator = lineSeparator;
            // Empty or unsearchable separator or catcher lists are stored as null.
            _separators = separators.Searchable() ? separators.ToArrayCast().ToReadOnlyVector() : null;
            _catchers = catchers.Searchable() ? catchers.ToArrayCast().ToReadOnlyVector() : null;
            // Multi-line support needs a catcher, so it is forced off when there are none.
            _multi_line_usable = _catchers == null ? false : multiLineUsable;
            // An invalid format is cleared entirely so that its properties fall back to their
            // default values.
            if (!IsValid)
            {
                _file_type_name = null;
                _file_extension = null;
                _line_separator = null;
                _separators = null;
                _catchers = null;
                _multi_line_usable = false;
            }
        }
        #endregion

        /// <summary> Return true if this format setting is valid </summary>
        public bool IsValid { get { return _file_type_name != null && _file_extension != null && _line_separator != null && _separators.Searchable(); } }
        /// <summary> Return true if this format setting has catcher </summary>
        public bool IsCatchable { get { return _catchers.Searchable(); } }

        /// <summary> Format name </summary>
        public string FileTypeName { get { return _file_type_name ?? (FileExtension.Length > 0 ? FileExtension + " File" : ""); } }
        /// <summary> File extension </summary>
        public string FileExtension { get { return _file_extension ?? ""; } }
        /// <summary> Line separator </summary>
        public string LineSeparator { get { return _line_separator ?? "\r\n"; } }
        /// <summary> Data separator array </summary>
        public IList<string> Separators { get { return _separators; } }
        /// <summary> Data catcher array </summary>
        public IList<string> Catchers { get { return _catchers; } }
        /// <summary> Data separator </summary>
        public string Separator { get { return IsValid ? _separators[0] : null; } }
        /// <summary> Data catcher </summary>
        public string Catcher { get { return IsCatchable ? _catchers[0] : null; } }
        /// <summary> Return true if '\0' is usable as separator </summary>
        public bool SupportsMultiLine { get { return _multi_line_usable; } }

        /// <summary> Create new format information that it has different name and with the others same </summary>
        /// <param name="name"> File type name of the format </param>
        /// <returns> Format that it has new name </returns>
        public XsvFormat ChangeName(string name)
        {
            if (name == null) return this;
            return new XsvFormat(name, FileExtension, Separators, Catchers, SupportsMultiLine, LineSeparator);
        }

        /// <summary> Return the name and file extension of the format </summary>
        public override string ToString()
        {
            // Drops the " File" suffix that the built-in format names carry.
            return NumberFormatOptions.ToStringValid(IsValid, _file_type_name).Replace(" File", "");
        }

        #region Fileds
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static bool Equals(object objA, object objB)
        { return object.Equals(objA, objB); }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        { return object.ReferenceEquals(objA, objB); }

        /// <summary>
        /// Formats are created here in one place; FileKinds yields them in its own order.
        /// </summary>
        static XsvFormat()
        {
            Text = new XsvFormat("Text File", "txt", " ", (string)null, false, "\r\n");
            Csv = new XsvFormat("CSV File (Simple)", "csv", ",", (string)null, false, "\r\n");
            CsvExtended = new XsvFormat("CSV File (Extended)", "csv", ",", Chars.ValueCatchers, false, "\r\n");
            CsvMultiLine = new XsvFormat("CSV File (Multi Line Supported)", "csv", ",", Chars.ValueCatchers, true, "\r\n");
            TsvText = new XsvFormat("TSV Text File (Tab Separated Value)", "txt", "\t", (string)null, false, "\r\n");
            Tsv = new XsvFormat("TSV File (Tab Separated Value)", "tsv", "\t", (string)null, false, "\r\n");
            SsvText = new XsvFormat("SSV Text File (Spase Separated Value)", "txt", Chars.Spaces, null, false, "\r\n");
            SsvTextExtended = new XsvFormat("SSV Text File (Extended)", "txt", Chars.Spaces, Chars.ValueCatchers, false, "\r\n");
            SsvTextMultiLine = new XsvFormat("SSV Text File (Multi Line Supported)", "txt", Chars.Spaces, Chars.ValueCatchers, true, "\r\n");
            Ssv = new XsvFormat("SSV Data File (Spase Separated Value)", "", Chars.Spaces, null, false, "\r\n");
            SsvExtended = new XsvFormat("SSV Data File (Extended)", "", Chars.Spaces, Chars.ValueCatchers, false, "\r\n");
            SsvMultiLine = new XsvFormat("SSV Data File (Multi Line Supported)", "", Chars.Spaces, Chars.ValueCatchers, true, "\r\n");
        }
        #endregion
    }
    #endregion
    #endregion
}
#endregion

#region Doc object
namespace PelsaVan.Text
{
    /// <summary> Stores the text that only readable </summary>
    public partial class StringSource : PelsaVanCore.ElementValue<StringSource>
    {
        private int[] _line_start_indexes;
        private readonly string _origin;

        #region Static / Private

        private static int[] CreateLineStartIndexes(string text)
        {
            var lengthArray = text.Split("\n", StringSplitAdditionalOptions.SeparateAfter)
                .Select(line => line.Length).ToArray();
            var buffer = 0;
            for (var i = 0; i < lengthArray.Length; i++)
            {
                // Shifts each line length one slot right while accumulating, turning lengths into
                // start offsets. For lengths {4,3,2} the result is {0,4,7}: slot i gets the
                // running total before line i. A text with no "\n" gives a single entry {0}.
                TypeInference.Swap(ref lengthArray[i], ref buffer);
                buffer += lengthArray[i];
            }
            return lengthArray;
        }
        private int[] LineStartIndexesOfOrigin
        {
            get
            {
                // Line starts are computed lazily once and then cached; the copy constructor
                // shares this cache, which holds only while the origin string is the same.
                _line_start_indexes = _line_start_indexes ?? CreateLineStartIndexes(_origin);
                return _line_start_indexes;
            }
        }

        /// <summary> Return line number from index in origin. </summary>
        /// <param name="indexOfOrigin"> Index in origin </param>
        /// <returns></returns>
        public int LineInOrigin(int indexOfOrigin)
        {
            // An index equal to the origin length is accepted so the caret position after the last
            // character still maps to the last line.
            if (indexOfOrigin < 0 || _origin.Length < indexOfOrigin) return -1;
            var lineLinkedList = LineStartIndexesOfOrigin;
            // Picks the highest power of two to start the binary search so every line index below
            // the array length can be reached. With 5 line starts, Log2(4)+1 is 3, so steps are
            // 8,4,2,1.
            var log2Number = lineLinkedList.Length <= 1 ? 1 : BitLogic.Log2(lineLinkedList.Length - 1) + 1;
            var lineTemp = 0;
            // Greedy binary search over the line start array: a step is taken only when the target
            // line exists and starts at or before the index, so the result is the last line whose
            // start is not past the index.
            for (var valueTemp = 1 << log2Number; valueTemp > 0; valueTemp >>= 1)
            {
                var valueLine = lineTemp + valueTemp;
                if (valueLine < lineLinkedList.Length )
                    if (lineLinkedList[valueLine] <= indexOfOrigin) lineTemp = valueLine;
            }
            return lineTemp;
        }
        #endregion

        #region Member

        /// <summary> Text stored </summary>
        public string Origin { get { return _origin; } }

        // public

        /// <summary> Return line count in origin </summary>
        public int LineCountInOrigin { get { return LineStartIndexesOfOrigin.Length; } }

        /// <summary> Return index range of line from index </summary>
        /// <param name="lineInOrigin"> Line number </param>
        /// <returns></returns>
        public IndexRange LineRangeInOrigin(int lineInOrigin)
        {
            var lines = LineStartIndexesOfOrigin;
            if (lineInOrigin < 0 || lines.Length <= lineInOrigin) return IndexRange.Invalid;
            // The last line ends one past the origin length so that TrimLineEnd, which steps back
            // one from End, starts at the final character.
            var returnRange = IndexRange.FromStartNext(lines[lineInOrigin], lineInOrigin + 1 == lines.Length ? _origin.Length + 1 : lines[lineInOrigin + 1]);
            returnRange = returnRange.ChangeEnd(TrimLineEnd(_origin, returnRange));
            return returnRange;
        }

        private static int TrimLineEnd(string text, IndexRange range)
        {
            // Walks back over trailing '\r' characters only; the '\n' at the range end is excluded
            // because End - 1 is the first index examined, and the loop stops at the range start
            // so an empty or all-'\r' line keeps its start.
            var index = range.End - 1;
            for (; range.Start <= index && text[index] == '\r'; index--) { }
            return index;
        }

        /// <summary> Return trimmable string </summary>
        public virtual string Text { get { return _origin; } }
        #endregion

        #region function

        /// <summary> Return first number of the text as int. </summary>
        public int GetNumber()
        {
            var match = Text.MatchOf("[0-9]+");
            // When no digits are found, or the digits do not parse, the result is int.MinValue.
            var a = match.Success ? match.Value.To(int.MinValue) : int.MinValue;
            return a;
        }
        #endregion

        #region Create
        private StringSource(string origin)
        {
            Checker.ArgumentNotNull(origin);
            _origin = origin;
        }

        /// <summary> Copy constructor </summary>
        protected StringSource(StringSource origin)
        {
            Checker.ArgumentNotNull(origin);
            _origin = origin._origin;
            _line_start_indexes = origin._line_start_indexes;
        }

        /// <summary> Create new object. </summary>
        /// <param name="origin"> Inputting string. </param>
        /// <returns></returns>
        public static StringSource FromOrigin(string origin)
        {
            var a = new StringSource(origin);
            return a;
        }

        /// <summary> Create string edit source from range in origin. </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        /// <seealso cref="SelectInnerInOrigin"/>
        public StringEditSource LimitOrigin(IndexRange range)
        {
            var a = new StringEditSource(this, range, true);
            return a;
        }

        /// <summary> Create string edit source from range in origin(Can edit out of range). </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        /// <seealso cref="LimitOrigin"/>
        public StringEditSource SelectInnerInOrigin(IndexRange range)
        {
            var a = new StringEditSource(this, range, false);
            return a;
        }

        /// <summary> Create string edit source array from each line. </summary>
        /// <param name="range"> Limit of range to be converted. </param>
        /// <returns></returns>
        public StringEditSource[] SpritOriginToLines(IndexRange range = default(IndexRange))
        {
            var lines = Enumerable.Range(0, LineCountInOrigin).Select(LineRangeInOrigin);
            // With a valid limit range, only lines that overlap it are kept, and each one is
            // clipped to that range.
            if (range.IsValid) lines = lines.Where(r => range.Overlaps(r)).Select(r => r.In(range, true));
            var a = lines.Select(LimitOrigin).ToArray();
            return a;
        }

        /// <summary> Create changed string edit source in origin (1/2). </summary>
        /// <param name="newText"> New text. </param>
        /// <param name="newEndIndex"> New source end position, unless set IndexRange.End.ChangeLength(SearchPattern.LengthOnTarget) </param>
        /// <returns></returns>
        public StringChangedRanges ChangeOrigin(string newText, int newEndIndex = -1)
        {
            Checker.ArgumentNotNull(newText);
            // Returns null when the new text is unchanged, so there is nothing to apply.
            if (newText == _origin) return null;
            var temp = new StringChangedRanges(this, newText, newEndIndex);
            return temp;
        }

        /// <summary> Create changed string edit source in origin (2/2). </summary>
        /// <param name="range"> Start and End point of replaceing range in origin </param>
        /// <param name="replacement"> Replaceing text </param>
        /// <returns></returns>
        public StringChangedRanges ReplaceOrigin(IndexRange range, string replacement)
        {
            var temp = new StringChangedRanges(this, range, replacement);
            // A replacement that yields no changed ranges is reported as null rather than as an
            // empty result.
            if (temp.Ranges.Count == 0) return null;
            return temp;
        }

        /// <summary> Create changed string edit source in origin (3/3). </summary>
        /// <param name="sArgs"> Regex search arguments. </param>
        /// <param name="eArgs"> Regex edit arguments. </param>
        /// <param name="range"> Start and End point of replaceing range in origin </param>
        /// <returns></returns>
        public StringChangedRanges ReplaceOrigin(StringSearchArgs sArgs, StringEditArgs eArgs, IndexRange range = default(IndexRange))
        {
            var temp = new StringChangedRanges(this, sArgs, eArgs, range);
            if (temp.Ranges.Count == 0) return null;
            return temp;
        }
        #endregion

        #region PelsaVanClass Implementation
        /// <summary> Returns a value indicating whether this instance is equal to a specified StringText object. </summary>
        /// <param name="other"> An object to compare with this instance. </param>
        /// <returns> true if this instance is equal to the value parameter; otherwise, false. </returns>
        public sealed override bool Equals(StringSource other)
        {
            // Equality and the hash code depend only on the origin text, not on the cached line
            // starts.
            var a = _origin == other._origin;
            return a;
        }

        /// <summary> Returns the hash code for this instance. </summary>
        /// <returns> A 32-bit signed integer hash code. </returns>
        public sealed override int GetHashCode()
        {
            var a = _origin.GetHashCode();
            return a;
        }
        #endregion

        /// <summary> String and Index Information Get. </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
#endregion
