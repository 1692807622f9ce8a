using System.Linq;
using System.Text.RegularExpressions;

namespace PelsaVan.Text
{
    /// <summary>
    /// 置換パターンのタグに入れる文字列を返すメソッド。
    /// </summary>
    /// <param name="source">置換される文字列の情報。</param>
    /// <param name="match">基準となる検索結果。無い場合は null。</param>
    /// <param name="index">テキストタグでは番号、番号タグでは桁数。</param>
    public delegate string TagGetter(StringEditSource source, Group match, int index);

    /// <summary>
    /// 置換が終わったときに呼ばれるメソッド。
    /// </summary>
    /// <param name="source">置換される文字列の情報。</param>
    /// <param name="changed">置換後の文字列。</param>
    public delegate void EditedCallback(StringEditSource source, string changed);

    /// <summary>
    /// 編集される文字列の情報。元の文字列 (Origin)、その中で編集できる範囲 (Limited)、
    /// 編集の対象となる範囲 (Inner) を持つ。
    /// </summary>
    public class StringEditSource : StringSource
    {
        /// <summary> 元の文字列から作成する。 </summary>
        /// <param name="origin"> 元の文字列。 </param>
        /// <param name="range"> 元の文字列の中の対象となる範囲。 </param>
        /// <param name="limit"> true の場合、編集できる範囲も <paramref name="range"/> に限る。false の場合、元の文字列全体。 </param>
        internal StringEditSource(StringSource origin, IndexRange range, bool limit)
            : this(origin, limit ? range.In(origin.Origin) : IndexRange.FromLength(origin.Origin.Length), range.In(origin.Origin))
        { }

        private StringEditSource(StringSource origin, IndexRange limitedRangeInOrigin, IndexRange innerRangeInOrigin)
            : base(origin)
        {
            _limited_range = limitedRangeInOrigin;
            _inner_range = innerRangeInOrigin;
        }

        private readonly IndexRange _limited_range;
        private readonly IndexRange _inner_range;

        /// <summary> 元の文字列の中の、編集の対象となる範囲。 </summary>
        public IndexRange InnerRangeInOrigin { get { return _inner_range; } }
        /// <summary> 編集できる範囲の中の、編集の対象となる範囲。 </summary>
        public IndexRange InnerRangeInLimited { get { return _inner_range.Offset(-_limited_range.Start); } }

        /// <summary> 編集できる範囲の文字列。 </summary>
        public string Limited { get { return Origin.Substring(_limited_range.Start, _limited_range.Length); } }
        /// <summary> 編集の対象となる文字列。 </summary>
        public string Inner { get { return Origin.Substring(_inner_range.Start, _inner_range.Length); } }
        /// <summary> 編集の対象となる文字列。 </summary>
        public override string Text { get { return Inner; } }

        /// <summary> 編集できる範囲の中の位置から、編集できる範囲の先頭を 0 とした行番号を返す。 </summary>
        public int LineInLimitedRange(int indexInLimited)
        {
            return LineInOrigin(indexInLimited + _limited_range.Start) - LineInOrigin(_limited_range.Start);
        }

        /// <summary> 編集できる範囲の中の範囲を、元の文字列の中の範囲に変換する。 </summary>
        public IndexRange ToOriginalRangeFromInLimited(IndexRange rangeInLimited)
        {
            return rangeInLimited.Offset(_limited_range.Start);
        }

        /// <summary> 編集できる範囲はそのままで、編集の対象を編集できる範囲の中の <paramref name="rangeInLimited"/> とする。 </summary>
        public StringEditSource SelectInnerInLimited(IndexRange rangeInLimited)
        {
            return new StringEditSource(this, _limited_range, ToOriginalRangeFromInLimited(rangeInLimited));
        }

        /// <summary> 編集できる範囲はそのままで、編集の対象を編集できる範囲の中で見つかった <paramref name="match"/> とする。 </summary>
        public StringEditSource SelectInnerInLimited(Group match)
        {
            return SelectInnerInLimited((IndexRange)match);
        }

        /// <summary> 編集できる範囲を行ごとに分ける。 </summary>
        public StringEditSource[] SpritToLines()
        {
            return SpritOriginToLines(_limited_range);
        }
    }
}
