namespace PelsaVan
{
    /// <summary>
    /// <see cref="IndexRange.RelationTo(IndexRange)"/> の結果。ある範囲の、基準となる範囲に対する位置関係。
    /// </summary>
    public enum IndexRangeRelation
    {
        /// <summary> この範囲が無効。 </summary>
        Invalid,
        /// <summary> 基準となる範囲が無効。 </summary>
        BaseIsInvalid,
        /// <summary> 基準より前にあり、接していない。 </summary>
        Before,
        /// <summary> 基準の直前で接している。 </summary>
        Previous,
        /// <summary> 基準の先頭と重なる。 </summary>
        OverlapWithHead,
        /// <summary> 基準を含み、終わりが揃う。 </summary>
        IncludesHead,
        /// <summary> 基準の長さが 0 で、この範囲の次の位置が基準の先頭。 </summary>
        NextAndEndAreFirstOfBase,
        /// <summary> 基準を含み、両端とも外にはみ出す。 </summary>
        Includes,
        /// <summary> 基準を含み、始まりが揃う。 </summary>
        IncludesTail,
        /// <summary> 基準の長さが 0 で、始まりが揃う。 </summary>
        EqualAndEndIsLastOfBase,
        /// <summary> 基準と等しい。 </summary>
        Equal,
        /// <summary> 基準に含まれ、始まりが揃う。 </summary>
        IncludedInHead,
        /// <summary> 基準の先頭の位置にある長さ 0 の範囲。 </summary>
        Start,
        /// <summary> 基準の内側にある。 </summary>
        IncludedIn,
        /// <summary> 基準に含まれ、終わりが揃う。 </summary>
        IncludedInTail,
        /// <summary> 基準の末尾と重なる。 </summary>
        OverlapWithTail,
        /// <summary> 基準の次の位置にある長さ 0 の範囲。 </summary>
        End,
        /// <summary> 基準の直後で接している。 </summary>
        Next,
        /// <summary> 基準より後にあり、接していない。 </summary>
        After,
    }
}
