/*
 * Provides a StringComparer whose ordering, equality and hashing follow a StringCompareOptions
 * flag set, and a small value type that carries the flags found by a phrase comparison together
 * with which string was longer. StringPhraseComparer stores one option and passes Compare and
 * Equals to the static StringPhraseComparers methods, while its own hash keeps strings that
 * compare equal in the same bucket. StringPhraseCompareResult values are built through the option
 * or bool conversions, merged with | or Combine, ordered by the integer value of their flags, and
 * turned into a signed int or a readable label. Both types redeclare object's static Equals and
 * ReferenceEquals with EditorBrowsable(Never) so they drop out of editor completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Text
{
    public partial class StringPhraseComparer : StringComparer
    {
        /// <summary>
        /// The option applied by every Compare, Equals and GetHashCode call; it is set at
        /// construction or by a derived class through Option.
        /// </summary>
        private StringCompareOptions _option;

        #region Hide

        /// <summary>
        /// Redeclared with new only so it can carry EditorBrowsable(Never); it still forwards to
        /// Object.Equals.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return Object.Equals(objA, objB);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// Sealed so derived comparers cannot change how the comparer object itself is compared; it
        /// keeps the base behaviour, unlike Equals(string, string) below.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        /// <summary>
        /// Without an argument the comparer uses CompoundDefaultLabelSearch.
        /// </summary>
        public StringPhraseComparer(StringCompareOptions option = StringCompareOptions.CompoundDefaultLabelSearch)
        {
            _option = option;
        }

        public StringCompareOptions Option
        {
            get { return _option; }
            // The protected setter lets a derived comparer switch the option after construction;
            // outside callers can only read it.
            protected set { _option = value; }
        }

        /// <summary>
        /// The whole ordering comes from StringPhraseComparers.StringCompare with the stored
        /// option, so two comparers holding the same option order strings alike.
        /// </summary>
        public sealed override int Compare(string x, string y)
        {
            return StringPhraseComparers.StringCompare(_option, x, y);
        }

        public sealed override bool Equals(string x, string y)
        {
            return StringPhraseComparers.StringEquals(_option, x, y);
        }

        public sealed override int GetHashCode(string obj)
        {
            // Null hashes to 0. With only letter-ignoring flags a string hashes as the option
            // compares it, without the ignored letters and upper-cased when case is ignored; any
            // dividing, word or phrase flag can make strings of differing words equal, so then
            // all strings hash alike.
            if (obj == null) return 0;
            if ((_option & ~StringCompareOptions.AllLetterIgnoreMode) != 0) return 1;
            var folded = _option.Remove(obj);
            return (_option.IgnoreCase() ? folded.ToUpper() : folded).GetHashCode();
        }
    }

    /// <summary>
    /// 表示<see cref="StringPhraseComparers.StringCompare"/>操作返回值，
    /// 使用<see cref="ToInt"/>转换为整数值作用相同。
    /// </summary>
    public partial struct StringPhraseCompareResult : IComparable
    {
        /// <summary>
        /// True when the first compared string was the longer one; it sets the sign in ToInt and
        /// the leading "-" in ToString but plays no part in equality or ordering.
        /// </summary>
        private readonly bool _first_longer;
        /// <summary>
        /// Flags describing what the comparison found; they alone drive CompareTo, Equals and
        /// GetHashCode.
        /// </summary>
        private readonly StringCompareOptions _option;

        #region Hide

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return Object.Equals(objA, objB);
        }
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        #endregion

        #region Members

        /// <summary>
        /// 获取完整的比较方式选项
        /// </summary>
        public StringCompareOptions Options { get { return _option; } }

        /// <summary>
        /// 获取两个字符串的长度关系，若为真第一个字符串的为长，反之亦反之
        /// </summary>
        public bool FirstIsLonger { get { return _first_longer; } }

        /// <summary>
        /// 表示两个字符串绝对不同，既已经确定两个字符串没有关联性
        /// </summary>
        public bool IsAbsolutelyDifferent { get { return _option.CompareResultDifferent() || _option.InvalidString() ; } }
        #endregion

        #region 合并组合字符串的长度关系

        /// <summary>
        /// 修改长度关系，第一个字符串较长
        /// </summary>
        public StringPhraseCompareResult FirstIsLong(bool firstIsLonger = true)
        {
            // Returns a copy with the same options and the given length flag; the existing value
            // is not changed.
            return new StringPhraseCompareResult(Options, firstIsLonger);
        }

        /// <summary>
        /// 修改长度关系，第二个字符串较长
        /// </summary>
        public StringPhraseCompareResult SecondIsLong()
        {
            return new StringPhraseCompareResult(Options, false);
        }

        #endregion

        #region 转换为标准的整数值

        /// <summary>
        /// 使用指定的掩码转换为整形数值
        /// </summary>
        public int ToInt(StringCompareOptions mask)
        {
            // The length flag picks the sign and the flags OR-ed with mask give the size, e.g.
            // options 4 and mask 1 with the first string not longer give -(4|1) = -5; if both are
            // zero the result is 0 whichever string is longer.
            return ((_first_longer ? 1 : -1) * ((int)_option | (int)mask));
        }
        #endregion

        #region Operators

        /// <summary>
        /// 合并操作符，逐个比较字符串比大小
        /// 例如： a < b & a |= <see cref="StringCompareOptions.WordOrderIgnore"/> < b
        /// </summary>
        public static StringPhraseCompareResult operator |(StringPhraseCompareResult left, StringPhraseCompareResult right)
        {
            // Same as Combine; since both parts are OR-ed, swapping the operands gives the same
            // result.
            return Combine(left, right);
        }

        /// <summary>
        /// 与系统字符串比较函数String.Compare结合，使用短路原理。
        /// 表示如果比较结果相等，那么返回另外一个表达式的值，用于进一步区分大小，
        /// 若果不相等就返回相等的值。
        /// 简单说明：
        /// 返回相等栏summary，比如字符串比较，null和string.Empty是相等的，但是无法区分大小，
        /// 在这种情况下可以继续使用比如<see cref="StringCompareOptions.WordLetterInvert"/>进一步区分大小。
        /// </summary>
        /// <param name="a">如果此表达式相等返回b的值</param>
        /// <param name="b">任何表达式</param>
        public static StringPhraseCompareResult Equaler(StringPhraseCompareResult a, StringPhraseCompareResult b)
        {
            // Returns a when its flag value is not greater than b's, otherwise b, so the smaller
            // flag value wins and a wins a tie; e.g. flags 2 and 6 give the 2.
            return !(a <= b) ? b : a;
        }

        /// <summary>
        /// 与系统字符串比较函数String.Compare结合，使用短路原理。
        /// 表示如果比较结果不相等，那么返回另外一个表达式的值，用于进一步（如果可以）区分大小，
        /// 若果不能区分大小或者相等就返回该值。
        /// 简单说明：
        /// 返回差异栏summary<see cref="Equaler"/>，比如字符串比较，null和string.Empty是相等的，
        /// 在这种情况下就不能进一步区分字符串的大小，
        /// 反之如果期望不能相等就可以继续使用比如<see cref="StringCompareOptions.WordLetterInvert"/>进一步区分大小。
        /// </summary>
        /// <param name="a">如果此表达式不相等就返回b</param>
        /// <param name="b">任何表达式或之</param>
        public static StringPhraseCompareResult Differ(StringPhraseCompareResult a, StringPhraseCompareResult b)
        {
            // Returns a unless its flag value is below b's, so the larger flag value wins and a
            // wins a tie; e.g. flags 2 and 6 give the 6.
            return !(a >= b) ? b : a;
        }

        /// <summary>
        /// 合并两个对象，可以多级合并
        /// 例如String.Compare(x,y) < String.Compare(a,b) 
        /// 你说需要字符串x和a比较，y和b比较。那么这里就使用合并
        /// String.Compare(x,y).Combine(String.Compare(a,b))就可以很方便的解决。
        /// </summary>
        public static StringPhraseCompareResult Combine(StringPhraseCompareResult a, StringPhraseCompareResult b)
        {
            // Flags from both sides are united, and the first string counts as longer if either
            // side says so.
            StringPhraseCompareResult result = new StringPhraseCompareResult(a.Options | b.Options, a.FirstIsLonger | b.FirstIsLonger);
            return result;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Private, so values come only from the two implicit conversions and from members that
        /// copy an existing result.
        /// </summary>
        private StringPhraseCompareResult(StringCompareOptions option, bool firstIsLonger)
        {
            _option = option;
            _first_longer = firstIsLonger;
        }
        #endregion

        #region ToType, To: Int, Char, Bool, String, StringCompareOptions

        /// <summary>
        /// 从StringCompareOptions直接转换
        /// </summary>
        public static implicit operator StringPhraseCompareResult(StringCompareOptions option)
        {
            // A bare option becomes a result in which the first string is not the longer.
            return new StringPhraseCompareResult(option, false);
        }
        /// <summary>
        /// 从bool直接转换
        /// </summary>
        public static implicit operator StringPhraseCompareResult(bool firstIsLonger)
        {
            // A bare bool becomes a result with the CompletelyEquals option, keeping only the
            // length information.
            return new StringPhraseCompareResult(StringCompareOptions.CompletelyEquals, firstIsLonger);
        }
        #endregion

        #region Interface: IComparable and IEquatable

        /// <summary>
        /// 返回一个整数，表示该对象与另一个对象的比较结果。
        /// </summary>
        /// <param name="other">要比较的对象。</param>
        /// <returns>
        /// 带符号的整数，表示此对象与 other 的相对顺序：
        ///     小于 0 这些值中的一个 这个实例比较小于 <paramref name="other"/>
        ///     等于0就代表相等   <paramref name="other"/>
        ///     大于 0 这个实例比较大于 <paramref name="other"/>.或者无法比较
        ///     
        /// 左边比右边小，返回小于0的值，为关系正确，比较成功，且通过<see cref="operator"/>已经明确什么时候返回真值
        /// </returns>
        public int CompareTo(StringPhraseCompareResult other)
        {
            // Orders by the raw integer of the flags, ignoring the length flag; e.g. flags 8
            // against 3 give 5, so the first sorts after.
            return ((int)_option - (int)other.Options);
        }

        /// <summary>
        /// 返回一个整数，指示当前对象是否早于、等于或晚于指定对象。
        /// </summary>
        /// <param name="obj">要与此对象进行比较的对象。</param>
        /// <returns>
        /// 值的含义如下：值含义小于零此对象是小于 <paramref name="obj"/> 参数 
        ///     零此对象等于 <paramref name="obj"/> 
        ///     大于零此对象大于 <paramref name="obj"/>或者无法比较
        /// </returns>
        public int CompareTo(object obj)
        {
            // Null or any other type compares as greater, returning 1 instead of throwing.
            if (obj == null || obj.GetType() != typeof(StringPhraseCompareResult))
                return 1;
            return CompareTo((StringPhraseCompareResult)obj);
        }

        /// <summary>
        /// 左边比右边小，返回小于0的值，为关系正确，比较成功，且通过<see cref="operator"/>已经明确什么时候返回真值
        /// </summary>
        public static bool operator <=(StringPhraseCompareResult left, StringPhraseCompareResult right)
        {
            // All four relational operators defer to CompareTo, so they too ignore which string
            // was longer.
            return left.CompareTo(right) <= 0;
        }

        public static bool operator <(StringPhraseCompareResult left, StringPhraseCompareResult right)
        {
            return left.CompareTo(right) < 0;
        }
        public static bool operator >=(StringPhraseCompareResult left, StringPhraseCompareResult right)
        {
            return left.CompareTo(right) >= 0;
        }
        public static bool operator >(StringPhraseCompareResult left, StringPhraseCompareResult right)
        {
            return left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Equality looks at the flags only, so two results that differ just in which string was
        /// longer are equal.
        /// </summary>
        public static bool operator ==(StringPhraseCompareResult left, StringPhraseCompareResult right)
        {
            return left.Equals(right);
        }
        
        public static bool operator !=(StringPhraseCompareResult left, StringPhraseCompareResult right)
        {
            return !left.Equals(right);
        }

        public bool Equals(StringPhraseCompareResult other)
        {
            return _option == other.Options;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(StringPhraseCompareResult))
                return false;
            return Equals((StringPhraseCompareResult)obj);
        }

        /// <summary>
        /// Hashes the flags alone, matching Equals so equal results share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return _option.GetHashCode();
        }
        #endregion

        #region string: object.ToString & 字符串操作


        public override string ToString()
        {
            // Copied to a local because lambdas inside a struct's instance method cannot read its
            // instance fields.
            StringCompareOptions option = _option;
            //转换成字符串
            if (option == 0) return ("CompletelyEquals");

            //所有忽略选项的集合
            IEnumerable<string> ignores = StringPhraseComparers.LetterIgnoreOptions
                .Concat(StringPhraseComparers.WordCompareOptions)
                .Concat(StringPhraseComparers.PhraseCompareOptions)
                .Where(opt => (opt & option) != 0)
                .Select(opt => opt.ToString().Replace("Ignore", "")
                    .Replace("CompletelyEquals", "")
                    .Replace("None", "")
                    .Replace(", ", ""));

            //所有分割选项的集合
            IEnumerable<string> divides = StringPhraseComparers.DivideOptions
                .Where(opt => (opt & option) != 0)
                .Select(opt => opt.ToString().Replace("Divide", "")
                    .Replace("CompletelyEquals", "")
                    .Replace("None", "")
                    .Replace(", ", ""));
            // Both queries above keep each listed flag that shares any bit with the option and
            // shorten its enum name: a name such as WordOrderIgnore becomes WordOrder, and any ",
            // " inside a multi-flag name is removed so the parts run together.
            IEnumerable<string> series = Enumerable.Empty<string>();
            // A leading "-" marks a result whose first string was longer.
            if (_first_longer)
                series = series.ConcatItem("-");
            // An empty group is left out entirely, so a result with only divide flags prints no
            // Ignore part.
            if (ignores.Any())
                series = series
                   .ConcatItem("Ignore[")
                   .Concat(ignores).ConcatItem("]");
            if(divides.Any())
                series = series
                   .ConcatItem("Divide[")
                   .Concat(divides)
                   .ConcatItem("]");
            // The pieces go to ToSingleString with a space; for a first-longer result whose one
            // listed ignore flag is named WordOrderIgnore they are "-", "Ignore[", "WordOrder" and
            // "]".
            string str = series.ToSingleString(" ");
            return str;
        }

        /// <summary>
        /// Applies the same renaming as the ignore query in ToString to a single flag.
        /// </summary>
        private static string StripIgnoreName(StringCompareOptions opt)
        {
            return opt.ToString().Replace("Ignore", "")
                    .Replace("CompletelyEquals", "")
                    .Replace("None", "")
                    .Replace(", ", "");
        }
        /// <summary>
        /// Applies the same renaming as the divide query in ToString to a single flag, stripping
        /// "Divide" instead of "Ignore".
        /// </summary>
        private static string StripDivideName(StringCompareOptions opt)
        {
            return opt.ToString().Replace("Divide", "")
                    .Replace("CompletelyEquals", "")
                    .Replace("None", "")
                    .Replace(", ", "");
        }
        #endregion
    }
}
