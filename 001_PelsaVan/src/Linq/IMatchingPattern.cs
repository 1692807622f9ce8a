using System;

namespace PelsaVan.Linq {
  /// <summary>
  /// 配列の項目とパターンの比較結果です。
  /// </summary>
  [Flags]
  public enum PatternMatchingResult {
    /// <summary>一致しません。</summary>
    MissMatch = 0,
    /// <summary>一致し、次のパターンへ進みます。</summary>
    Match = 1,
    /// <summary>項目を使わずに次のパターンへ進みます。</summary>
    Skip = 2,
    /// <summary>一致し、同じパターンで次の項目へ進みます。</summary>
    Continue = 4,
    /// <summary>ここでパターンを終えることを先に試し、次に同じパターンで続けます。</summary>
    MatchOrContinue = Match | Continue,
    /// <summary>同じパターンで続けることを先に試し、次にここでパターンを終えます (最長一致)。</summary>
    ContinueOrMatch = Match | Continue | 8,
  }

  /// <summary>
  /// パターンの項目の種類です。下位 9 ビットは繰り返しの回数 (ビット i が i 回、0x100 が 8 回以上) を表します。
  /// </summary>
  [Flags]
  public enum MatchingPatternTypes {
    /// <summary>等しい項目 1 つです。</summary>
    Equal = 0x02,
    /// <summary>8 回以上の繰り返しです。</summary>
    Repeat8OrMore = 0x100,
    /// <summary>どの項目にも一致し、一致した項目を記録します。</summary>
    AnyItem = 0x1000,
    /// <summary>できるだけ長く繰り返します。</summary>
    RepeatAsLong = 0x2000,
    /// <summary>どの項目にも一致する 1 つの項目です。</summary>
    Any = AnyItem | Equal,
  }

  /// <summary>
  /// 一致の決定方法です。
  /// </summary>
  public enum PatternMatchingOption {
    /// <summary>一致した範囲は次の一致に使いません。開始位置ごとに最初の一致だけを返します。</summary>
    DeepDistinctRange,
    /// <summary>開始位置ごとに最初の一致だけを返します。</summary>
    DeepDistinctStartItem,
    /// <summary>開始位置ごとにすべての一致を返します。</summary>
    Wide,
  }

  /// <summary>
  /// 配列の項目と比較するパターンです。
  /// </summary>
  /// <typeparam name="T">配列の項目の型です。</typeparam>
  public interface IMatchingPattern<T> {
    /// <summary>項目がパターンに一致するかどうかを調べます。</summary>
    PatternMatchingResult Check(int patternInnerIndex, int patternIndex, int itemIndex, T item);
    /// <summary>状態を初期化します。</summary>
    void Reset();
    /// <summary>パターンが一致したかどうかを設定します。</summary>
    void SetStateMatched(bool matched, int patternInnerIndex);
  }
}
