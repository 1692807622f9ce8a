/*
 * Represents a span of indexes as a start, a length and a direction, with set-like operations on
 * spans and line-aware helpers for strings. The start is stored plus one, so the all-zero default
 * value has Start -1 and equals Invalid. The sign of the stored length holds the direction, and
 * Length is its absolute value. Every operation returns a new value through the constructors,
 * which normalise negative starts and lengths. Implicit conversions from string, Array and regex
 * Group let text or arrays be passed where a range is expected, as In(text) does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
    /// <summary>
    /// 区間の始まりからの Length 個
    /// 要素数は Length
    ///
    /// Length が負ならば、区間の終了位置から [-Length-1] 戻った後の Length 個
    /// 要素数は [-Length]
    /// </summary>
    [Serializable]
    public partial struct IndexRange : IComparable
    {
        /// <summary>
        /// The constructor turns the negative start into all-zero fields, so Invalid equals
        /// default(IndexRange).
        /// </summary>
        static IndexRange()
        {
            Invalid = new IndexRange(-1, 0);
        }

        public static readonly IndexRange Invalid;
        /// <summary>
        /// Bound that the constructor passes to Limit for start and length, and the length
        /// FromStartToMax gives to an open-ended range.
        /// </summary>
        private const int __max_value = int.MaxValue - 16;
        /// <summary>
        /// Start + 1; zero marks an invalid range.
        /// </summary>
        private readonly int _start_plus;
        /// <summary>
        /// Signed: a negative value marks a backward range, and its magnitude is Length.
        /// </summary>
        private readonly int _length;

        /// <summary> Group.Index, Group.Length に変換 </summary>
        public static implicit operator IndexRange(Group match)
        {
            // A null group or a failed match gives Invalid.
            if (match == null || !match.Success)
                return Invalid;

            var result = new IndexRange(match.Index, match.Length);
            return result;
        }

        /// <summary> .Copy() などに変換 </summary>
        public static implicit operator IndexRange(string text)
        {
            if (text == null)
                return Invalid;
            var result = FromLength(text.Length);
            return result;
        }

        /// <summary> .Copy() などに変換 </summary>
        public static implicit operator IndexRange(Array array)
        {
            // Only one-dimensional arrays give [0, length); any other rank gives Invalid.
            if (array == null
                    || array.Rank != 1)
                return Invalid;

            var result = FromLength(array.GetLength(0));
            return result;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        public static IndexRange From<T>(IList<T> list)
        {
            // A null list gives Invalid; otherwise the range is [0, Count).
            if (list == null)
                return Invalid;
            var result = FromLength(list.Count);
            return result;
        }

        public static IndexRange From<T>(IVector<T> vector)
        {
            if (vector == null)
                return Invalid;
            // Uses the vector's Dim as the length.
            var result = FromLength(vector.Dim);
            return result;
        }

        public static IndexRange From(IndexRange range)
        {
            return range;
        }

        public static IndexRange FromLength(int length)
        {
            return new IndexRange(0, length);
        }

        public static IndexRange FromStartEnd(int start, int end, bool forward = true)
        {
            // end is inclusive: FromStartEnd(2, 4) gives Start 2, Length 3, Next 5.
            return new IndexRange(start, (end + 1) - start, forward);
        }

        public static IndexRange FromStartNext(int start, int next, bool forward = true)
        {
            return new IndexRange(start, next - start, forward);
        }

        public static IndexRange FromStartEmpty(int start)
        {
            return new IndexRange(start, 0);
        }

        public static IndexRange FromStartToMax(int start)
        {
            return new IndexRange(start, __max_value);
        }

        /// <summary>
        /// A negative start gives Invalid. A negative length means the span ends at start, so (10,
        /// -3) becomes Start 7, Length 3, backward. If the span would pass 0 it is clipped to [0,
        /// start), and because length is then set to the positive start, it comes out forward: (2,
        /// -5) gives [0, 2). Start and length then go through Limit, with length's upper bound set
        /// to __max_value - start, the room left below __max_value.
        /// </summary>
        public IndexRange(int start, int length)
        {
            if(start < 0)
            {
                _start_plus = 0;
                _length = 0;
                return;
            }

            if(length < 0)
            {
                if (start + length < 0)
                {
                    length = start;
                    start = 0;
                }
                else
                    start += length;
            }
            _start_plus = 1 + start.Limit(0, __max_value);
            _length = length.Limit(int.MinValue + 16 + start, __max_value - start);
        }

        /// <summary>
        /// Once the two-argument constructor has settled start and length, only the sign changes:
        /// (5, 3, false) is Start 5, Length 3, backward, and (10, -3, true) is [7, 10), forward.
        /// </summary>
        public IndexRange(int start, int length, bool forward) : this(start, length)
        {
            _length = Math.Abs(_length);
            if (!forward)
                _length = -_length;
        }

        /// <summary> inclusive </summary>
        public int Start { get { unchecked { return _start_plus - 1; } } }

        /// <summary> inclusive. can be -1 if Length less than 0. </summary>
        public int End { get { return Start + Length - 1; } }

        /// <summary> exclusive </summary>
        public int Next { get { return Start + Length; } }
        public int Length { get { return Math.Abs(_length); } }

        public bool IsValid { get { return Start >= 0; } }
        public bool IsForward { get { return _length >= 0; } }
        /// <summary>
        /// Index where a scan in the range's own direction begins: Start for a forward range, End
        /// for a backward one.
        /// </summary>
        public int SearchStart { get { return IsForward ? Start : End; } }

        public bool IsEmpty { get { return !IsValid || Length == 0; } }

        /// <param name="strict"> false の場合は Parent なども含め、交差しなければ Invalid に。 </param>
        public IndexRange In(IndexRange outer, bool strict = false)
        {
            // Empty ranges test for disjointness with Next, so an empty range touching outer's
            // edge still counts as inside; non-empty ranges use End. When the ranges are disjoint,
            // strict mode returns an empty range at 0 if this lies before outer, or at outer.Next
            // if it lies after, and non-strict mode returns Invalid. Overlapping input is clipped:
            // [3, 8) In [0, 5) gives [3, 5), keeping this range's direction.
            if (!IsValid || !outer.IsValid)
                return strict ? FromStartEmpty(0) : Invalid;

            if (Length == 0 || outer.Length == 0)
            {
                if (Next < outer.Start)
                    return strict ? FromStartEmpty(0) : Invalid;
                if (outer.Next < Start)
                    return strict ? FromStartEmpty(outer.Next) : Invalid;
            }
            else
            {
                if (End < outer.Start)
                    return strict ? FromStartEmpty(0) : Invalid;
                if (outer.End < Start)
                    return strict ? FromStartEmpty(outer.Next) : Invalid;
            }
            return OverlapOrInterval(outer);
        }

        /// <summary> strictly In(parent) </summary>
        public IndexRange After(IndexRange outer)
        {
            // The rest of outer is measured as outer.Next - Next, so the result runs from Next
            // up to outer.Next.
            if (!IsValid || !outer.IsValid || outer.Next - this.Next < 0)
                return Invalid;
            // For this [2, 5) and outer [0, 10) the result is [5, 10); when both end at the same
            // index it is empty at Next.
            return new IndexRange(Next, outer.Next - Next);
        }
        
        public IndexRange Last(int length)
        {
            // The result ends at Next and is marked backward: [2, 10).Last(3) is [7, 10).
            if (!IsValid)
                return Invalid;
            length = length.LimitMax(Length);
            return FromStartNext(Next - length, Next, false);
        }

        /// <summary>
        /// On an invalid range Next is -1, which the constructor turns back into Invalid.
        /// </summary>
        public IndexRange AfterEmpty { get { return new IndexRange(Next, 0); } }

        /// <summary> [0, Start) </summary>
        public IndexRange Before { get { return IsValid ? new IndexRange(0, Start) : Invalid; } }

        public IndexRange Forward { get { return IsForward ? this : Reverse; } }
        public IndexRange Backward { get { return IsForward ? Reverse : this; } }
        /// <summary>
        /// Only the direction flips; Start and Length stay the same.
        /// </summary>
        public IndexRange Reverse { get { return IsValid ? new IndexRange(Start, Length, !IsForward) : Invalid; } }

        public IndexRange EntireRange(IndexRange other)
        {
            // Gives the smallest span covering both ranges, gap included: [2, 4) with [7, 9) gives
            // [2, 9). An invalid other returns this unchanged, an invalid this returns other made
            // forward, and otherwise the result takes this range's direction.
            if (!other.IsValid)
                return this;
            if (!IsValid)
                return other.Forward;
            var start = Math.Min(Start, other.Start);
            var end = Math.Max(End, other.End);
            return new IndexRange(start, end - start + 1, IsForward);
        }

        public IndexRange OverlapOrInterval(IndexRange other)
        {
            // Gives the intersection, or the gap when the ranges are disjoint. For [2, 4) and [7,
            // 9), start 7 and end 3 make the length -3, which the constructor turns into [4, 7).
            // Adjacent ranges such as [2, 4) and [4, 6) give an empty range at 4.
            if (!other.IsValid || !IsValid)
                return Invalid;
            var start = Math.Max(Start, other.Start);
            var end = Math.Min(End, other.End);
            return new IndexRange(start, end - start + 1, IsForward);
        }

        /// <returns /> Invalid の場合、分割された</returns>
        public IndexRange Remove(IndexRange removing)
        {
            // Keeps the part of this range that lies outside removing. If removing lies strictly
            // inside, two pieces would remain, so the result is Invalid; if removing covers this
            // range and reaches past End, the result is also Invalid. [2, 10) minus [5, 20) gives
            // [2, 5), and a range wholly before or after this one leaves it unchanged.
            if (!removing.IsValid)
                return this;
            if (!IsValid)
                return Invalid;

            int start, end;
            if (Start < removing.Start)
            {
                if (removing.End < End)
                    return Invalid;
                start = Start;
                end = Math.Min(End, removing.Start - 1);
            }
            else if (removing.End <= End)
            {
                start = Math.Max(Start, removing.End + 1);
                end = End;
            }
            else
                return Invalid;
            return new IndexRange(start, end - start + 1, IsForward);
        }

        /// <summary> chainable </summary>
        public IndexRange ChangeStart(int start)
        {
            // Each Change method moves one edge and keeps the other edge and the direction. Moving
            // past the other edge gives a negative length, which the constructor turns into the
            // span between the two edges: [2, 10).ChangeStart(12) gives [10, 12).
            return new IndexRange(start, End + 1 - start, IsForward);
        }

        public IndexRange ChangeEnd(int end)
        {
            return new IndexRange(Start, end + 1 - Start, IsForward);
        }

        public IndexRange ChangeNext(int next)
        {
            return new IndexRange(Start, next - Start, IsForward);
        }

        public IndexRange ChangeLength(int length)
        {
            return new IndexRange(Start, length, IsForward);
        }
        
        public IndexRange Offset(int offset)
        {
            return new IndexRange(Start + offset, Length, IsForward);
        }

        public IndexRange AddLength(int addLength)
        {
            return new IndexRange(Start, Length + addLength, IsForward);
        }

        public bool Contains(int index)
        {
            if (!IsValid)
                return false;
            // Half-open: Next itself is outside the range.
            var result = Start <= index && index < Next;
            return result;
        }

        /// <summary> in </summary>
        public bool Contains(IndexRange other)
        {
            if (!IsValid || !other.IsValid)
                return false;
            // An empty other placed at Next still counts as contained.
            var result = Start <= other.Start && other.Next <= Next;
            return result;
        }

        public bool Overlaps(IndexRange other)
        {
            if (!IsValid || !other.IsValid)
                return false;
            // Touching ranges such as [2, 5) and [5, 8) do not overlap.
            var result = Start < other.Next && other.Start < Next;
            return result;
        }

        public IndexRangeRelation RelationTo(IndexRange @base)
        {
            IndexRangeRelation result;
            // Classifies this range against @base first by where Start falls (before base, at its
            // start, inside it, at its Next, or after it) and then by where Next falls relative to
            // base.Next. For this [2, 6) and base [4, 9), Start comes before base.Start, base.Next
            // lies beyond Next and base.Start < Next, so the result is OverlapWithHead. An invalid
            // this gives Invalid only when base is valid.
            if (!IsValid)
            {
                result = @base.IsValid
                             ? IndexRangeRelation.Invalid
                             : IndexRangeRelation.BaseIsInvalid;
            }
            else if (!@base.IsValid)
                result = IndexRangeRelation.BaseIsInvalid;
            else if (Start < @base.Start)
            {
                if (@base.Next < Next)
                    result = IndexRangeRelation.Includes;
                else if (@base.Next == Next)
                    result = @base.Length == 0 ? IndexRangeRelation.NextAndEndAreFirstOfBase : IndexRangeRelation.IncludesHead;
                else if (@base.Start < Next)
                    result = IndexRangeRelation.OverlapWithHead;
                else if (@base.Start == Next)
                    result = IndexRangeRelation.Previous;
                else
                    result = IndexRangeRelation.Before;
            }
            else if (Start == @base.Start)
            {
                if (@base.Next < Next)
                    result = @base.Length == 0 ? IndexRangeRelation.EqualAndEndIsLastOfBase : IndexRangeRelation.IncludesTail;
                else if (@base.Next == Next)
                    result = IndexRangeRelation.Equal;
                else if (@base.Start < Next)
                    result = IndexRangeRelation.IncludedInHead;
                else
                    result = IndexRangeRelation.Start;
            }
            else if (Start < @base.Next)
            {
                if (@base.Next < Next)
                    result = IndexRangeRelation.OverlapWithTail;
                else if (@base.Next == Next)
                    result = IndexRangeRelation.IncludedInTail;
                else
                    result = IndexRangeRelation.IncludedIn;
            }
            else if (Start == @base.Next)
            {
                if (@base.Next < Next)
                    result = IndexRangeRelation.Next;
                else
                    result = IndexRangeRelation.End;
            }
            else
                result = IndexRangeRelation.After;
            return result;
        }

        /// <summary> this は in(text) 済み </summary>
        public int CountLine(string text)
        {
            Checker.ArgumentNotNull(text);

            // The count starts at 1 and each '\n' adds one, scanning from Start up to the Next of
            // this range strictly clipped to text; the whole of "a\nb\nc" gives 3.
            int lineCount = 1;
            for (int end = In(text, true).Next, i = Start; i < end; ++i)
            {
                if (text[i] == '\n')
                    ++lineCount;
            }
            return lineCount;
        }

        /// <summary> @ without .StartLine().In() </summary>
        public IndexRange ExpandToLines(string text)
        {
            // Widens the range, clipped to text, to whole lines: the start moves back to just
            // after the previous '\n' (or to 0), the end moves forward to the next '\n' (or to the
            // end of the text), and trailing '\r' are dropped. In "ab\r\ncd\r\nef", [5, 6) becomes
            // [4, 6), which is "cd". A result that ends at or before its start, such as an empty
            // line, is Invalid.
            var inText = In(text);
            if (!inText.IsValid)
                return Invalid;

            var start = inText.Start <= 0 ? 0 : text.LastIndexOf('\n', inText.Start - 1) + 1;

            var end = text.IndexOf('\n', inText.Next);
            if (end < 0)
                end = text.Length;
            while (0 < end && text[end - 1] == '\r')
                --end;
            if (end <= start)
                return Invalid;

            return FromStartNext(start, end, IsForward);
        }

        /// <summary> @ without .StartLine().In() </summary>
        /// <returns /> Invalid: 1行もなかった場合など </returns>
        public IndexRange ShrinkToLines(string text)
        {
            // A range already on line bounds is returned as it is, compared with == so that
            // direction counts. Otherwise the start moves to just after the first '\n' inside the
            // range and the end back to the last '\n' at or before End, with '\r' dropped: in
            // "ab\r\ncd\r\nef", [1, 9) becomes [4, 6). With fewer than two '\n' to work from, the
            // result is Invalid.
            if (this == ExpandToLines(text))
                return this;

            var inText = In(text);
            if (!inText.IsValid)
                return Invalid;

            var start = text.IndexOf('\n', inText.Start, inText.Length);
            if (start < 0)
                return Invalid;

            var end = inText.End <= 0 ? 0 : text.LastIndexOf('\n', inText.End);
            if (end <= start)
                return Invalid;
            ++start;
            while (0 < end && text[end - 1] == '\r')
                --end;
            return FromStartNext(start, end, IsForward);
        }

        public int LastOfTakeWhile(Func<int, bool> predicate)
        {
            Checker.ArgumentNotNull(predicate);

            // Binary search for the last index where predicate holds, correct when predicate is
            // true for a prefix of the range and false after it. step grows to the smallest power
            // of two not below Length and is halved before each test; i advances by step whenever
            // i + step stays below Next and predicate(i + step) is true. For Start 0, Length 10
            // and i < 6, indexes 8, 4, 6 and 5 are tested and 5 is returned.
            var i = Start;
            var step = 1;
            for (; step < Length; step <<= 1)
            { }
            for (step >>= 1; 0 < step; step >>= 1)
            {
                if (Next > i + step && predicate(i + step))
                    i += step;
            }
            if (i == Start
                    && !predicate(i))
                return Start - 1; // Not found
            return i;
        }

        #region Dark

        public int CompareTo(IndexRange other)
        {
            // Orders by Start, then by Next, then puts a forward range before a backward one over
            // the same span, so CompareTo returns 0 exactly when Equals is true.
            if (Start != other.Start)
                return Start - other.Start;
            if (Next != other.Next)
                return Next - other.Next;
            if (!IsForward)
            {
                if (!other.IsForward)
                    return 0;
                return 1;
            }
            if (!other.IsForward)
                return -1;
            return 0;
        }

        public int CompareTo(object obj)
        {
            // null or any other type sorts as greater.
            if (null == obj || obj.GetType() != typeof (IndexRange))
                return 1;
            var result = CompareTo((IndexRange) obj);
            return result;
        }

        public static bool operator <=(IndexRange left, IndexRange right)
        {
            var result = left.CompareTo(right) <= 0;
            return result;
        }

        public static bool operator <(IndexRange left, IndexRange right)
        {
            var result = left.CompareTo(right) < 0;
            return result;
        }

        /// <summary>
        /// Returns the value of the operand">left</param> &gt;= the operand">right</param>.
        /// </summary>
        /// <param name="left">An object to compare with the <paramref name="right">.</param>
        /// <param name="right">An object to compare with the  <paramref name="left">.</param>
        /// <returns>
        /// true if the <paramref name="left"> is greater than or equal to
        /// the  <paramref name="right"> parameter; otherwise, false.
        /// </returns> 
        public static bool operator >=(IndexRange left, IndexRange right)
        {
            var result = left.CompareTo(right) >= 0;
            return result;
        }

        public static bool operator >(IndexRange left, IndexRange right)
        {
            var result = left.CompareTo(right) > 0;
            return result;
        }

        public static bool operator ==(IndexRange left, IndexRange right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(IndexRange left, IndexRange right)
        {
            return !left.Equals(right);
        }

        public bool Equals(IndexRange other)
        {
            // Compares Start and the signed length, so the same span in opposite directions is
            // unequal.
            var result = Start == other.Start && _length == other._length;
            return result;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is IndexRange))
                return false;
            // Both values are put into IndexRange?, so == is the lifted operator, which calls
            // Equals(IndexRange) because both have values.
            IndexRange? left = this, right = obj as IndexRange?;
            return left == right;
        }

        public override int GetHashCode()
        {
            // << and >> bind tighter than ^, so this computes (Start << 16) ^ (Start >> 16) ^
            // _length.
            return Start << 16 ^ Start >> 16 ^ _length;
        }

        public override string ToString()
        {
            if (!IsValid)
                return "[Invalid]";
            // For example, [2, 5) prints "[2~4](5~)" and a one-element range at 3 prints
            // "[3](4~)".
            if (Length <= 1)
                return "[" +Start + "](" + Next + "~)";
            return "[" + Start + "~" + End + "](" + Next + "~)";
        }

        
        #endregion
    }
}
