/*
 * Supplies operation tables per value type: constants, ordering, equality, hashing, flooring,
 * validity checks, parsing and text output. OperationInfoNumbers passes each item of a composite
 * numeric value to the element type's OperationInfo<T>.Info, and prints items through a table
 * writer into one shared buffer. OperationInfoProgrammingCode wraps element constants as code
 * values and reads constant expressions back. The string, DateTime and TimeSpan tables work
 * directly. DateTime is reduced to a TimeSpan since DateTime.MinValue, and TimeSpan to seconds
 * handled by the double table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Linq.Expressions;
using PelsaVan;
using PelsaVan.Numerics;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
    public abstract partial class OperationInfoNumbers<TItems, T> : OperationInfoComparable<TItems>
        where TItems: class, INumeric<TItems>
    {
        /// <summary>
        /// Shared output buffer: _item_writer writes into it through a StringWriter, and ToString
        /// clears it and reads it back, so every call on one instance reuses the same text.
        /// </summary>
        private readonly StringBuilder _cache_text;
        private readonly TextWriterFormated _item_writer;
        /// <summary>
        /// Not readonly because assigning TableFormat replaces it; the replacement always writes
        /// through _item_writer.
        /// </summary>
        private TableWriter _items_writer;

        static OperationInfoNumbers()
        {
            // Runs once per closed generic type, before its first use, and requires the element
            // type to have a registered operation table; __ItemInfo relies on that table.
            Checker.ArgumentTrue(OperationInfo<T>.Info != null);
        }

        internal OperationInfo<T> __ItemInfo { get { return OperationInfo<T>.Info; } }

        #region ValueOperationCore

        /// <summary>
        /// Each constant is first built for the element type T and then lifted into TItems by
        /// Const.
        /// </summary>
        public sealed override TItems ConstInt(int value) { var c = Const(OperationInfo.ConstInt<T>(value)); return c; }
        public sealed override TItems ConstReal(double value) { var c = Const(OperationInfo.ConstReal<T>(value)); return c; }
        public sealed override TItems ConstE() { var c = Const(OperationInfo.ConstE<T>()); return c; }
        public sealed override TItems ConstPI() { var c = Const(OperationInfo.ConstPI<T>()); return c; }

        public sealed override int Compare(TItems x, TItems y)
        {
            // Dimensions are compared first, and items are only compared when the dimensions
            // agree.
            var res = ComapreDimension(x, y);
            if (res != 0) return res;
            // Zip stops at the shorter sequence, and FirstOrDefault gives 0 when every paired item
            // compares equal; item results 0, 0, -1 give -1.
            var d = 
                GetValues(x).Zip(GetValues(y), __ItemInfo.Compare).FirstOrDefault(re => re != 0);
            return d;
        }
        public sealed override bool Equals(TItems x, TItems y) { return Compare(x, y) == 0; }

        /// <summary>
        /// The dimension hash is XORed with the item hashes, each shifted by its position. Items
        /// pass through Skipping(2, 1) and are capped at 32 so the shift never wraps around.
        /// Aggregate starts from 0, so an empty sequence leaves the dimension hash alone.
        /// </summary>
        public sealed override int GetHashCode(TItems obj)
        {
            int a =
                GetHashCodeOfDimension(obj) ^
                GetValues(obj)
                    .Select(v => __ItemInfo.GetHashCode(v))
                    .Select((v, i) => BitLogic.BitHiShift(v, v, i))
                    .Skipping(2, 1)
                    .Take(32) // 巻戻し防止
                    .Aggregate(0, OperationInfo<int>.Info.ExclusiveOr);
            return a;
        }
        public override int Floor(TItems value)
        {
            // Only the first item is floored; an empty value floors default(T).
            var re = __ItemInfo.Floor(GetValues(value).FirstOrDefault());
            return re;
        }

        public override bool IsSameValue(TItems value, int compareValue)
        {
            var c =
                GetValues(value)
                    .Select(v => __ItemInfo.IsSameValue(v, compareValue))
                    .All();
            return c;
        }

        /// <summary>
        /// Since TItems is a class, this is null, which IsValid reports as invalid.
        /// </summary>
        public sealed override TItems ConstInvalid() { return default(TItems); }
        public override bool IsValid(TItems value) { var b = value != null; return b; }

        #endregion

        #region ValueOperationFormatted

        public object TableFormat
        {
            set
            {
                // Types are matched exactly, so subclasses of XsvFormat or MatrixFormat, other
                // objects, null and formats whose IsValid is false all keep the current writer.
                if (value == null) return;
                else if (value.GetType() == typeof(XsvFormat))
                {
                    var fmt = (XsvFormat)value;
                    if (fmt.IsValid) _items_writer = TableWriters.Xsv(_item_writer, fmt, true);
                }
                else if (value.GetType() == typeof(MatrixFormat))
                {
                    var fmt = (MatrixFormat)value;
                    if (fmt.IsValid) _items_writer = TableWriters.Matrix(_item_writer, fmt, true);
                }
            }
            // Returns the format of whichever writer is current, which is the constructor's matrix
            // writer until a valid format is assigned.
            get { return _items_writer.GetFormat(); }
        }

        public sealed override NumberFormat InputFormat { get { return __ItemInfo.InputFormat; } }
        public sealed override NumberFormat OutputFormat { get { return __ItemInfo.OutputFormat; } }
        public sealed override string ToString(TItems value, NumberFormat format)
        {
            // The buffer is cleared first because the writers append to it; the item format then
            // stays set on _item_writer until the next call replaces it.
            _cache_text.Clear();
            // A null format falls back to the element type's OutputFormat.
            _item_writer.Format = format ?? __ItemInfo.OutputFormat;
            _items_writer.Write(value);
            return _cache_text.ToString();
        }

        protected OperationInfoNumbers()
        {
            // Order matters here: the buffer must exist before the StringWriter that wraps it, and
            // _item_writer must exist before the table writer built on it.
            _cache_text = new StringBuilder();
            _item_writer = new TextWriterFormated(new StringWriter(_cache_text), __ItemInfo.OutputFormat);
            // Until TableFormat is assigned, output uses this matrix writer with
            // TextAlignment.ProhibitCutHead.
            _items_writer = TableWriters.Matrix(_item_writer, new MatrixFormat(9, (IEnumerable<int>)null, TextAlignment.ProhibitCutHead, " ", " |\r\n"), true);
        }

        KeyValuePair<bool, T> ParseItemCore(string s, NumberFormat format)
        {
            // The success flag and the parsed item travel together as a key/value pair, with
            // TryParse's result as the key.
            T item; var re = __ItemInfo.TryParse(s, format, out item);
            return TypeInference.KeyValuePair(re, item);
        }

        /// <summary>
        /// This override and the two below leave every ref delegate as it was passed in.
        /// </summary>
        protected sealed override void SetFunc(
            ref Func<TItems, TItems, TItems> add, ref Func<TItems, TItems, TItems> subtract,
            ref Func<TItems, TItems, TItems> multiply, ref Func<TItems, TItems, TItems> divide,
            ref Func<TItems, TItems, TItems> modulo, ref Func<TItems, TItems, TItems> power,
            ref Func<TItems, TItems, TItems> log, ref Func<TItems, TItems, TItems> and, ref Func<TItems, TItems, TItems> or,
            ref Func<TItems, TItems, TItems> exclusiveOr, ref Func<TItems, TItems, bool> andAlso, ref Func<TItems, TItems, bool> orElse,
            ref Func<TItems, int, TItems> leftShift, ref Func<TItems, int, TItems> rightShift, ref Func<TItems, int, TItems> pow)
        {
        }
        protected sealed override void SetFunc(
            ref Func<TItems, TItems> negate, ref Func<TItems, TItems> not, ref Func<TItems, TItems> onesComplement, ref Func<TItems, TItems> reciprocal,
            ref Func<TItems, TItems> abs, ref Func<TItems, TItems> sqrt, ref Func<TItems, TItems> exp, ref Func<TItems, TItems> ln)
        {
        }
        protected sealed override void SetFunc(
            ref Func<TItems, TItems> sin, ref Func<TItems, TItems> cos, ref Func<TItems, TItems> tan,
            ref Func<TItems, TItems> asin, ref Func<TItems, TItems> acos, ref Func<TItems, TItems> atan,
            ref Func<TItems, TItems> sinh, ref Func<TItems, TItems> cosh, ref Func<TItems, TItems> tanh)
        {
        }

        #endregion
    }

    // 型からの具体操作
    public class OperationInfoProgrammingCode<T> : OperationInfoComparable<ProgrammingCode<T>>
    {
        public static OperationInfoProgrammingCode<T> Info
        {
            get
            {
                // Registration runs on every read, before the registered table is fetched.
                InformationItemSet();
                // The as cast gives null when the table registered for ProgrammingCode<T> is of
                // another type.
                return OperationInfo<ProgrammingCode<T>>.Info as OperationInfoProgrammingCode<T>;
            }
        }

        public static void InformationItemSet()
        {
            InformationItemSet<OperationInfoProgrammingCode<T>>();
        }

        /// <summary>
        /// 定数式の展開
        /// </summary>
        ProgrammingCode<T> Const(Func<OperationInfo<T>, T> value)
        {
            var c =
                TypeInference.Cache(OperationInfo<T>.Info)
                    .IfNotNull(info => ProgramCoding.Value<T>(value(info)));
            return c;
        }

        public sealed override ProgrammingCode<T> ConstInt(int value) { return Const(info => info.ConstInt(value)); }
        public sealed override ProgrammingCode<T> ConstReal(double value) { return Const(info => info.ConstReal(value)); }
        public sealed override ProgrammingCode<T> ConstInvalid() { return Const(info => info.ConstInvalid()); }

        public sealed override int Floor(ProgrammingCode<T> value)
        {
            // Only a ConstantExpression holding a T can be floored; a non-constant expression or a
            // missing element table falls back to 0.
            var c =
                TypeInference.Cache(OperationInfo<T>.Info)
                    .IfNotNull(info =>
                        TypeInference.Cache(value.Expression as ConstantExpression)
                            .IfNotNull(const_ex => info.Floor((T)const_ex.Value), 0), 0);
            return c;
        }

        public sealed override bool IsSameValue(ProgrammingCode<T> value, int compareValue)
        {
            // Follows the same pattern as Floor: non-constant expressions and a missing element
            // table fall back to false.
            var c =
                TypeInference.Cache(OperationInfo<T>.Info)
                    .IfNotNull(info =>
                        TypeInference.Cache(value.Expression as ConstantExpression)
                            .IfNotNull(const_ex => info.IsSameValue((T)const_ex.Value, compareValue), false), false);
            return c;
        }

        public sealed override bool IsValid(ProgrammingCode<T> value)
        {
            // Casting to object compares the reference with null and bypasses any == operator that
            // ProgrammingCode<T> may define.
            var b = null != (object)value;
            return b;
        }
    }

    // 文字列
    public class OperationInfoString : OperationInfoComparable<string>
    {
        public override string ConstInt(int value) { return value.ToString(); }
        public override string ConstReal(double value) { return value.ToString(); }
        public override string ConstInvalid() { return null; }

        /// <summary>
        /// Only whole integers parse: null gives 0, and so does text such as "12.7", because
        /// int.TryParse rejects it.
        /// </summary>
        public override int Floor(string value) { int n; return 
            value == null ? 0 : 
            int.TryParse(value, out n) ? n : 0; }

        public override bool IsSameValue(string value, int compareValue) { int n; return
            value == null ? false : int.TryParse(value, out n) && n == compareValue; }
        /// <summary>
        /// Whitespace-only text is invalid, and so is ConstInvalid's null.
        /// </summary>
        public override bool IsValid(string value) { return !string.IsNullOrWhiteSpace(value); }

        public override bool IsParseDefined { get { return true; } }
        /// <summary>
        /// Parsing never fails: a null input becomes the format's NaNSymbol, which is why format
        /// must be non-null.
        /// </summary>
        public override bool TryParse(string s, NumberFormat format, out string result) { Checker.ArgumentNotNull(format);
            result = s ?? format.Format.NaNSymbol; return true; }

        public override string ToString(string value, NumberFormat format) { Checker.ArgumentNotNull(format);
            // Null prints as NaNSymbol, and text is only shortened when a positive Length is set
            // and exceeded.
            var s = value ?? format.Format.NaNSymbol;
            // 抑止文字列を作る。
            if (format.Length > 0 && format.Length < s.Length)
            {
                // 最もそれらしい切る文字列を作る。
                char[] array = s.ToCharArray(); int cutCount = s.Length - format.Length;
                // Each pass blanks characters to ' ' until cutCount reaches 0, and the && chain
                // stops at the first pass that gets there. Whitespace goes first. For text
                // starting with an uppercase letter, lowercase runs come next, or letters and
                // digits when no lowercase exists, with vowels deep in a run cut before other
                // letters. Symbols go last. The if body is empty because the passes do all the
                // work.
                if (!Check(array, char.IsWhiteSpace, ref cutCount)
                    && !(char.IsUpper(array[0]) &&
                        (array.Any(System.Char.IsLower) ?
                            (CheckCount(array, System.Char.IsLower, (c, l) => l >= 3 && (c == 'a' || c == 'i' || c == 'u' || c == 'e' || c == 'o'), ref cutCount) ||
                             CheckCount(array, System.Char.IsLower, (_, l) => l >= 3, ref cutCount) ||
                             CheckCount(array, System.Char.IsLower, (c, _) => c == 'a' || c == 'i' || c == 'u' || c == 'e' || c == 'o', ref cutCount) ||
                             CheckCount(array, System.Char.IsLower, (_, l) => l >= 2, ref cutCount) ||
                             CheckCount(array, System.Char.IsLower, (_, l) => l >= 1, ref cutCount)) :
                            (CheckCount(array, System.Char.IsLetterOrDigit, (c, l) => l >= 3 && (c == 'A' || c == 'I' || c == 'U' || c == 'E' || c == 'O'), ref cutCount) ||
                             CheckCount(array, System.Char.IsLetterOrDigit, (_, l) => l >= 3, ref cutCount) ||
                             CheckCount(array, System.Char.IsLetterOrDigit, (c, _) => c == 'A' || c == 'I' || c == 'U' || c == 'E' || c == 'O', ref cutCount))))
                    && !Check(array, c => !char.IsWhiteSpace(c) && !char.IsLetterOrDigit(c), ref cutCount))
                { }
                // For "Temperature" at Length 6, cutCount is 5: the first lowercase pass blanks
                // the vowels at run positions 4, 6, 8 and 10, the second blanks 'p' at run length
                // 3, and "Temrtr" remains. If no pass reaches 0, the result stays longer than
                // Length.
                s = new string(array.Where(c => c != ' ').ToArray());
            }

            return s;
        }

        /// <summary>
        /// Blanks matching characters from the left and stops once count hits 0; the return value
        /// tells whether enough were cut, and count carries over to the next pass through ref.
        /// </summary>
        static bool Check(char[] array, Predicate<char> checkCut, ref int count)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (checkCut(array[i]))
                {
                    // 消す
                    array[i] = ' ';
                    if (--count <= 0) break;
                }
            }
            return count <= 0;
        }

        static bool CheckCount(char[] array, Predicate<char> valid, Predicate<char, int> checkCut, ref int count)
        {
            // Length of the current run of valid characters. Any other character resets it,
            // including ones blanked by an earlier pass. checkCut receives the character and this
            // length, so a rule such as l >= 3 spares the first two characters of each run.
            int continueCount = 0;
            for (int i = 0; i < array.Length; i++)
            {
                if (valid(array[i]))
                {
                    continueCount++;
                    if (!checkCut(array[i], continueCount)) continue;
                    // 消す
                    array[i] = ' ';
                    if (--count <= 0) break;
                }
                else
                {
                    continueCount = 0;
                }
            }
            return count <= 0;
        }
    }

    // 時間（日付）
    public class OperationInfoDateTime : OperationInfoComparable<DateTime>
    {
        /// <summary>
        /// Integers are taken as seconds: 90 gives DateTime.MinValue plus 1 minute 30 seconds.
        /// </summary>
        public override DateTime ConstInt(int sec) { return ConstReal(sec); }
        public override DateTime ConstReal(double sec) { return DateTime.MinValue + OperationInfo<TimeSpan>.Info.ConstReal(sec); }
        /// <summary>
        /// IsValid accepts every DateTime, so this MinValue still counts as valid.
        /// </summary>
        public override DateTime ConstInvalid() { return DateTime.MinValue; }

        public override int Floor(DateTime value)
        {
            // Seconds since DateTime.MinValue, floored by the TimeSpan table, which in turn floors
            // TotalSeconds through the double table.
            var re = OperationInfo<TimeSpan>.Info.Floor(value - DateTime.MinValue);
            return re;
        }

        public override bool IsSameValue(DateTime value, int compareValue) { 
            var re = OperationInfo<TimeSpan>.Info.IsSameValue(value - DateTime.MinValue, compareValue);
            return re;
        }
        public override bool IsValid(DateTime value) { return true; }

        public override bool IsParseDefined { get { return true; } }
        public override bool TryParse(string s, NumberFormat format, out DateTime result)
        { var b = DateTime.TryParse(s, out result); return b; }

        public override string ToString(DateTime value, NumberFormat format)
        {
            var s = value.ToString(ToTimeFormat(format));
            if (format != null && format.Length > 0)
                s = OperationInfoConverter.ToString(s, 19 + (format.Style.AllowDecimalPoint() ? format.Format.NumberDecimalDigits + 1 : 0), format.Style.Alignment(), "*");
            return s;
        }

        public static string ToTimeFormat(NumberFormat format)
        {
            if (format == null) return "yyyy/MM/dd HH:mm:ss.fff";
            // In .NET custom format strings, '/' and ':' are replaced by the culture's date and
            // time separators.
            var s = (format.Style.LeadingZero() ? "yyyy/MM/dd " : "y/M/d ") + OperationInfoTimeSpan.ToTimeFormat(format);
            return s;
        }

        /// <summary>
        /// True when the ticks differ by less than 10,000, which is one millisecond, in either
        /// direction.
        /// </summary>
        public static bool MiliEquals(DateTime x, DateTime y) { var b = Math.Abs(x.Ticks - y.Ticks) < TimeSpan.TicksPerMillisecond; return b; }
    }

    // 時間（差分）
    public class OperationInfoTimeSpan : OperationInfoComparable<TimeSpan>
    {
        public override TimeSpan ConstInt(int sec) { return TimeSpan.FromSeconds(sec); }
        public override TimeSpan ConstReal(double sec) { return TimeSpan.FromSeconds(sec); }
        public override TimeSpan ConstInvalid() { return TimeSpan.Zero; }

        public override int Floor(TimeSpan value)
        { var re = OperationInfoDouble.Info.Floor(value.TotalSeconds); return re; }

        /// <summary>
        /// Compared in seconds through OperationInfoDouble.MayEquals.
        /// </summary>
        public override bool IsSameValue(TimeSpan value, int compareValue)
        { var re = OperationInfoDouble.Info.MayEquals(value.TotalSeconds, compareValue); return re; }
        public override bool IsValid(TimeSpan value) { return true; }

        public override bool IsParseDefined { get { return true; } }
        public override bool TryParse(string s, NumberFormat format, out TimeSpan result)
        { var b = TimeSpan.TryParse(s, out result); return b; }

        public override string ToString(TimeSpan value, NumberFormat format)
        {
            // The sign is written first and Duration makes the rest positive, so minus 1 day 2 h 3
            // m 4.5 s prints "-1.02:03:04.500" with a null format.
            var s = value < TimeSpan.FromTicks(0) ? "-" : ""; 
            value = value.Duration();
            if (value.Days > 0) s += value.Days.ToString() + ".";
            // ミリ秒対応
            s += new DateTime(0).Add(value).ToString(ToTimeFormat(format));
            if(format != null && format.Length > 0)
                s = OperationInfoConverter.ToString(s, format.Length + 8 + (format.Style.AllowDecimalPoint()?1:0), format.Style.Alignment(), "*");
            return s;
        }

        public static string ToTimeFormat(NumberFormat format)
        {
            if (format == null) return "HH:mm:ss.fff";
            var s = format.Style.LeadingZero() ? "HH:mm:ss" : "H:m:s";
            var f = format.Style.AllowDecimalPoint() ? s + "." + StringExtensions.Repeat('f', format.Format.NumberDecimalDigits) : s;
            return f;
        }

        public static string ToString(TimeSpan value)
        {
            var builder = StaticStringBuilder.Take();
            int count = 0;
            if (value.Days > 0)
            {
                builder.Append(value.Days.ToString()).Append(" days");
                count++;
            }
            if (value.Hours > 0 || 0 < count)
            {
                if (builder.Length > 0) builder.Append(" ");
                builder.Append(value.Hours.ToString("D2")).Append(" h");
                count++;
            }
            if (value.Minutes > 0 || 0 < count)
            {
                if (builder.Length > 0) builder.Append(" ");
                builder.Append(value.Minutes.ToString("D2")).Append(" m");
                count++;
            }
            // Seconds appear only when at most two larger units were written, and a tenths digit
            // only when at most one was: 5 m 7.3 s gives "05 m 07.3 s", while 3 h 4 m 5 s gives
            // "03 h 04 m 05 s".
            if (count <= 2)
            {
                if (builder.Length > 0) builder.Append(" ");
                builder.Append(value.Seconds.ToString("D2"));
                count++;
                if (count <= 2)
                {
                    builder.Append(".");
                    builder.Append((value.Milliseconds / 100).ToString("D1"));
                }
                builder.Append(" s");
            }
            // TrimStart strips leading zeros, so "05 m 07.3 s" becomes "5 m 07.3 s" and "00.4 s"
            // becomes ".4 s", which the next line turns into "0.4 s"; a zero span ends as "0.0 s".
            var s = StaticStringBuilder.ReturnString(builder).TrimStart('0');
            var c = (s[0] == '.' ? "0" : "") + s;
            return c;
        }

    }

}
