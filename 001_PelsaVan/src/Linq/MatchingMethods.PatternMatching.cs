/*
 * Finds runs of items that match a sequence of patterns, backtracking through the choices that
 * variable-length patterns leave open. The public overloads build pattern objects from values and
 * type flags, and they share one dictionary so that capturing patterns can record the items they
 * take. Each match is then projected into the matched items and a snapshot of that dictionary. The
 * core reuses one result list and one result queue for the whole search. Before each start
 * position it clears them and resets every pattern, then tries the patterns recursively on
 * iterator copies so that a failed branch can be rolled back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.ComponentModel;

namespace PelsaVan.Linq {
  static partial class MatchingMethods {
    /// <summary>
    /// 指定したパターンの一致を検出し、その配列およびパターンの プレーサ・ホルダ毎に出現した内容を返します。
    /// </summary>
    /// <typeparam name="T">配列の項目の型です。</typeparam>
    /// <param name="items"><typeparamref name="T"/> の値を含む配列です。</param>
    /// <param name="patterns">パターンと比較する値の配列です。</param>
    /// <param name="comparer"><typeparamref name="T"/> の値を比較するための型です。</param>
    /// <param name="wildcards">パターン中のワイルドカードの配列です。</param>
    /// <param name="option">一致の決定方法です。</param>
    /// <returns>マッチした配列とパターンブレースホルダーごとに対応したマッチ値の配列を返します。</returns>
    public static IEnumerable<Tuple<T[], Dictionary<T, T[]>>> PatternMatching<T>(
      this IEnumerable<T> items,
      IEnumerable<T> patterns,
      IEqualityComparer<T> comparer,
      IEnumerable<T> wildcards,
      PatternMatchingOption option = PatternMatchingOption.DeepDistinctRange
    ) {
      Checker.ArgumentNotNull(patterns);
      Checker.ArgumentNotNull(comparer);
      Checker.ArgumentNotNull(wildcards);

      // Each pattern value found in wildcards, compared with comparer, is tagged Any, and every
      // other value is tagged Equal. MakePattern uses this tag to decide whether the value becomes
      // a capturing pattern or an equality test.
      return PatternMatching(items, patterns.ZipKey(item => wildcards.Contains(item, comparer) ? MatchingPatternTypes.Any : MatchingPatternTypes.Equal), comparer, option);
    }
    /// <summary>
    /// 指定したパターンの一致を検出し、その配列および一致する列挙要素を返します。
    /// </summary>
    /// <typeparam name="T">配列の項目の型です。</typeparam>
    /// <param name="items"><typeparamref name="T"/> の値を含む配列です。</param>
    /// <param name="patterns">キーは ブレースホルダーの種類を示し、キーの値はパターンと比較する値の配列です。</param>
    /// <param name="comparer"><typeparamref name="T"/> の値を比較するための型です。</param>
    /// <param name="option">一致の決定方法です。</param>
    /// <returns>マッチした配列とブレースホルダーごとに対応したマッチ値の配列を返します。</returns>
    public static IEnumerable<Tuple<T[], Dictionary<T, T[]>>> PatternMatching<T>(
      this IEnumerable<T> items,
      IEnumerable<KeyValuePair<MatchingPatternTypes, T>> patterns,
      IEqualityComparer<T> comparer,
      PatternMatchingOption option = PatternMatchingOption.DeepDistinctRange
    ) {
      Checker.NotNull(items);
      Checker.ArgumentNotNull(patterns);
      Checker.ArgumentNotNull(comparer);

      // Shared by every capturing pattern built below. Each pattern writes the items it takes
      // under its own value as the key, so keys that are equal under comparer share one entry.
      var data = new Dictionary<T, List<T>>(comparer);
      // ToArray builds all the patterns now, so they all refer to this one dictionary during
      // matching.
      var pattern_list = patterns.Select(pattern => MakePattern(comparer, pattern.Value, pattern.Key, data)).ToArray();

      Func<Dictionary<T, T[]>> pair_cacher;
      {
        // Runs at each match and copies every list into a new array at that moment. Later
        // backtracking or later start positions change the lists, but they do not change snapshots
        // already returned.
        pair_cacher = () => data.SelectValues(list => list.ToArray()).ToDictionary();
      }

      // matched_pattern is the result list that the search reuses, so ToArray copies it before the
      // next step clears it.
      return items.PatternMatching(pattern_list, matched_pattern => Tuple.Create(matched_pattern.ToArray(), pair_cacher()), option);
    }

    static IMatchingPattern<T> MakePattern<T>(this IEqualityComparer<T> comparer, T item, MatchingPatternTypes type = MatchingPatternTypes.Equal, Dictionary<T, List<T>> data = null) {
      var shortest = type.MinLength();
      var longest = type.MaxLength();
      // Greedy only when every RepeatAsLong bit is set in type.
      var greed = (type & MatchingPatternTypes.RepeatAsLong) == MatchingPatternTypes.RepeatAsLong;

      // A value becomes a capturing key only when a dictionary is given and all AnyItem bits are
      // set. Its predicate accepts any item, and the data pattern does its own comparing against
      // earlier captures.
      if (data != null && (type & MatchingPatternTypes.AnyItem) == MatchingPatternTypes.AnyItem) {
        return MakePattern((T _) => true, data, item, comparer, shortest, longest, greed);
      }

      return MakePattern((T x) => comparer.Equals(x, item), shortest, longest, greed);
    }
    static IMatchingPattern<T> MakePattern<T>(this Predicate<T> itemChecker, int minLength = 1, int maxLength = 1, bool greedMode = false) {
      // A fixed length of one needs no range bookkeeping. Any other range, including a minimum of
      // zero, becomes a range pattern.
      return (minLength == 1 && maxLength == 1) ? new MatchingPattern<T>(itemChecker) : new MatchingPatternRange<T>(itemChecker, minLength, maxLength, greedMode);
    }
    static IMatchingPattern<T> MakePattern<T, TKey>(this Predicate<T> itemChecker, Dictionary<TKey, List<T>> data, TKey key, IEqualityComparer<T> comparer, int minLength = 1, int maxLength = 1, bool greedMode = false) {
      Checker.ArgumentNotNull(data);

      return new MatchingPatternData<T, TKey>(itemChecker, data, key, comparer, minLength, maxLength, greedMode);
    }

    /// <summary>
    /// Returns the position of the lowest set bit among 0x01 to 0x100, so bit 0x01 gives zero items
    /// and 0x04 gives two. With none of these bits set, the result is int.MaxValue.
    /// </summary>
    static int MinLength(this MatchingPatternTypes type) {
      int result = 0;
      int type_number = (int)type;

      for (int i = 0x01; i <= 0x100; i <<= 1, result++) {
        if ((type_number & i) == i) {
          return result;
        }
      }

      return int.MaxValue;
    }
    /// <summary>
    /// Returns the position of the highest set bit among 0x01 to 0x80, so bits 0x02 and 0x04
    /// together give a range of one to two items. Repeat8OrMore, or no such bit at all, gives
    /// int.MaxValue.
    /// </summary>
    static int MaxLength(this MatchingPatternTypes type) {
      if ((type & MatchingPatternTypes.Repeat8OrMore) == MatchingPatternTypes.Repeat8OrMore) {
        return int.MaxValue;
      }

      int result = 7;
      int type_number = (int)type;

      for (int i = 0x80; i > 0; i >>= 1, result--) {
        if ((type_number & i) == i) {
          return result;
        }
      }

      return int.MaxValue;
    }

    /// <summary>
    /// 指定したパターンの一致に基づいて値のシーケンスを投影します。
    /// </summary>
    /// <typeparam name="T">配列の項目の型です。</typeparam>
    /// <typeparam name="TResult">resultSelector パラメーターの戻り値型です。</typeparam>
    /// <param name="items"><typeparamref name="T"/> の値を含む配列です。</param>
    /// <param name="itemPattern">パターンと比較する値の配列です。</param>
    /// <param name="resultSelector">配列に一致が検出された時に実行します。</param>
    /// <param name="option">一致の決定方法です。</param>
    /// <returns>マッチした配列をもとに作成される TResult の配列を返します。</returns>
    /// <exception cref="ArgumentNullException"><paramref name="items"/> または <paramref name="itemPattern"/> は null 参照です。</exception>
    public static IEnumerable<TResult> PatternMatching<T, TResult>(
      this IEnumerable<T> items,
      IEnumerable<IMatchingPattern<T>> itemPattern,
      Func<IEnumerable<T>, TResult> resultSelector,
      PatternMatchingOption option = PatternMatchingOption.DeepDistinctRange
    ) {
      Checker.ArgumentNotNull(items);
      Checker.ArgumentNotNull(itemPattern);

      int capacity = 1;
      var single_result = true;
      var use_copy_items = true;

      // DeepDistinctRange reports at most one match per start and resumes after that match.
      // DeepDistinctStartItem reports at most one match but resumes at the next item. Wide and any
      // unlisted value report every match found from each start, so the queue starts larger.
      switch (option) {
        case PatternMatchingOption.DeepDistinctRange: use_copy_items = false; break;
        case PatternMatchingOption.Wide: default: single_result = false; capacity = 16; break;
        case PatternMatchingOption.DeepDistinctStartItem: break;
      }

      var items_itr = items.GetNodeIterator();
      var patterns = itemPattern.Where().ToArray();

      var result_cache = new LinkedList<T>();

      // The selector receives the same linked list each time, filled with the items of the current
      // match.
      Func<TResult> make_result = () => resultSelector(result_cache.ToEnumerable());

      return PatternMatchingCore(single_result, use_copy_items, items_itr, patterns, result_cache, capacity, make_result);
    }
    static IEnumerable<TResult> PatternMatchingCore<T, TResult>(
      bool single_result,
      bool use_copy_items,
      NodeIterator<T> items_itr,
      IMatchingPattern<T>[] patterns,
      LinkedList<T> result,
      int capacity,
      Func<TResult> make_result
    ) {
      var result_queue = new Queue<TResult>(capacity);
      Action addResult = () => result_queue.Enqueue(make_result());

      var pattern_itr = patterns.GetNodeIterator();

      // Each pass tries one start position. The do-while tries the current position before the
      // first MoveNext.
      do {
        result.Clear();
        result_queue.Clear();

        foreach (var p in patterns) {
          p.Reset();
        }

        // This fails only when the pattern iterator cannot reach a first pattern, so an empty
        // pattern list yields nothing.
        if (!pattern_itr.Reset()) {
          yield break;
        }

        var copy_items_itr = items_itr.StartsAtCurrent();

        // Without copying back, the next start is the next item. DeepDistinctRange takes the
        // copy's position after a match, so the next start follows the end of the match.
        if (PatternMatchingCore(addResult, result, 0, ref copy_items_itr, pattern_itr, single_result) && !use_copy_items) {
          items_itr = copy_items_itr;
        }

        // Results are yielded only after the whole search from this start has finished, in the
        // order they were found.
        foreach (var r in result_queue) {
          yield return r;
        }
      } while (items_itr.MoveNext());
    }

    /// <summary>
    /// Matches the patterns from pattern onward against the items from item onward. patternInner
    /// counts how many items the current pattern has already taken. It appends the taken items to
    /// result, calls addResult for each complete match, and returns true if one was found.
    /// </summary>
    static bool PatternMatchingCore<T>(
      Action addResult,
      LinkedList<T> result,
      int patternInner,
      ref NodeIterator<T> item,
      NodeIterator<IMatchingPattern<T>> pattern,
      bool singleResult
    ) {
      while (true) {
        var matched = pattern.Current.Check(patternInner, pattern.Index, item.Index, item.Current);

        // Taken before this step appends anything, so a failed branch can drop every node it
        // added.
        var last_node = result.Last;

        // For an ambiguous result, the preferred reading is tried first on iterator copies.
        // MatchOrContinue ends this pattern here; ContinueOrMatch keeps it open for another item.
        // If that branch fails, or all matches are wanted, the switch below tries the other
        // reading.
        if (matched == PatternMatchingResult.MatchOrContinue || matched == PatternMatchingResult.ContinueOrMatch) {
          var go_or_match = matched == PatternMatchingResult.MatchOrContinue;

          if (go_or_match) {
            pattern.Current.SetStateMatched(true, patternInner);
          }

          result.AddLast(item.Current);

          var next_item = item.StartsAtCurrent();
          var next_pattern = pattern.StartsAtCurrent();

          // The last pattern has just ended on this item, so the whole sequence matched.
          if (go_or_match && !next_pattern.MoveNext()) {
            addResult();

            return true;
          }

          var has_next_item = next_item.MoveNext();

          // Ending the pattern starts the next one at a count of zero. Staying in it raises the
          // count, for example from 1 to 2.
          var patternInnerTemp = go_or_match ? 0 : patternInner + 1;

          if (has_next_item && PatternMatchingCore(addResult, result, patternInnerTemp, ref next_item, next_pattern, singleResult)) {
            if (singleResult) {
              // Passes the copy's position back through ref, so the caller can resume after the
              // match.
              item = next_item;

              return true;
            }
          }

          /* state */ {
            // Undoes the branch: it rewinds the pattern copy, resets every later pattern, drops
            // the items the branch appended, and clears this pattern's matched state at the
            // current count. The other reading then starts from the same state.
            next_pattern.Reset();

            next_pattern.AfterAllItems().Eval(p => p.Reset());

            last_node.RemoveAfterAll();

            pattern.Current.SetStateMatched(false, patternInner);
          }
        }

        switch (matched) {
          case PatternMatchingResult.MissMatch:
            return false;

          // A zero-length pattern whose item did not fit is passed over without taking the item.
          // The same item is then checked against the next pattern.
          case PatternMatchingResult.Skip:
            pattern.Current.SetStateMatched(true, patternInner);

            if (!pattern.MoveNext()) {
              addResult();

              return true;
            }

            patternInner = 0;

            break;

          // The item counts toward the current pattern, which still needs or may take more items.
          // Running out of items here fails the branch.
          case PatternMatchingResult.Continue:
          case PatternMatchingResult.MatchOrContinue:
            result.AddLast(item.Current);

            if (!item.MoveNext()) {
              return false;
            }

            patternInner++;

            break;

          // The item ends the current pattern. A further pattern needs a further item, so reaching
          // the end of the items fails.
          case PatternMatchingResult.Match:
          case PatternMatchingResult.ContinueOrMatch:
            pattern.Current.SetStateMatched(true, patternInner);

            result.AddLast(item.Current);

            if (!pattern.MoveNext()) {
              addResult();

              return true;
            }

            if (!item.MoveNext()) {
              return false;
            }

            patternInner = 0;

            break;

          default:
            return false;
        }
      }
    }

    /// <summary>
    /// These three methods each test a single flag bit, so a combined result that includes the bit
    /// also counts.
    /// </summary>
    internal static bool Match(this PatternMatchingResult result) {
      return (result & PatternMatchingResult.Match) != 0;
    }
    internal static bool NextPattern(this PatternMatchingResult result) {
      return (result & PatternMatchingResult.Skip) != 0;
    }
    internal static bool NextItem(this PatternMatchingResult result) {
      return (result & PatternMatchingResult.Continue) != 0;
    }
  }
}
