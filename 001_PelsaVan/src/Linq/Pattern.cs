/*
 * Pattern objects that the matcher asks, item by item, how an item relates to the pattern given
 * the count of items already taken. The plain pattern tests one item with a predicate. The range
 * pattern adds minimum and maximum counts and reports whether the pattern must go on, must end, or
 * may do either. The data pattern also records the items it takes in a shared dictionary. Once
 * marked matched, it compares items against that record instead of using the predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.ComponentModel;

namespace PelsaVan.Linq {
  partial class MatchingPattern<T> : PelsaVanCore.NonElement, IMatchingPattern<T> {
    private readonly Predicate<T> _item_checker;

    public MatchingPattern(Predicate<T> itemChecker) {
      Checker.ArgumentNotNull(itemChecker);

      _item_checker = itemChecker;
    }

    /// <summary>
    /// The plain pattern holds no state, so Reset and SetStateMatched do nothing here.
    /// </summary>
    public virtual void Reset() {
    }
    public virtual void SetStateMatched(bool matched, int patternInnerIndex) {
    }

    public virtual PatternMatchingResult Check(int patternInnerIndex, int patternIndex, int itemIndex, T item) {
      return CheckCore(patternInnerIndex, patternIndex, itemIndex, item) ? PatternMatchingResult.Match : PatternMatchingResult.MissMatch;
    }
    protected virtual bool CheckCore(int patternInnerIndex, int patternIndex, int itemIndex, T item) {
      return _item_checker(item);
    }
    public sealed override string ToString() {
      return ToTypeString();
    }
  }

  partial class MatchingPatternRange<T> : MatchingPattern<T> {
    private readonly bool _greed_mode;
    private readonly int _max;
    private readonly int _min;

    public MatchingPatternRange(Predicate<T> itemChecker, int minLength, int maxLength, bool greedMode)
      : base(itemChecker) {
      Checker.ArgumentTrue(0 <= minLength);
      Checker.ArgumentTrue(1 <= maxLength);

      Checker.ArgumentTrue(minLength <= maxLength);

      // Stored one lower so they compare directly with the zero-based count. With minLength 2 and
      // maxLength 3, counts 0, 1 and 2 give Continue, MatchOrContinue (ContinueOrMatch when
      // greedy) and Match.
      _min = minLength - 1;
      _max = maxLength - 1;

      _greed_mode = greedMode;
    }

    public override PatternMatchingResult Check(int patternInnerIndex, int patternIndex, int itemIndex, T item) {
      if (!base.CheckCore(patternInnerIndex, patternIndex, itemIndex, item)) {
        // A failing item is tolerated only as the first item of a pattern whose minimum is zero.
        // The pattern is then skipped with no items.
        return (_min == -1 && patternInnerIndex == 0) ? PatternMatchingResult.Skip : PatternMatchingResult.MissMatch;
      }

      return (_min <= patternInnerIndex) ? (
        (_max < patternInnerIndex ? PatternMatchingResult.MissMatch : _max == patternInnerIndex ? PatternMatchingResult.Match :
        _greed_mode ? PatternMatchingResult.ContinueOrMatch : PatternMatchingResult.MatchOrContinue)
      ) : PatternMatchingResult.Continue;
    }
  }

  partial class MatchingPatternData<T, TKey> : MatchingPatternRange<T> {
    private readonly IEqualityComparer<T> _comaparer;
    private readonly Dictionary<TKey, List<T>> _data;
    /// <summary>
    /// True until SetStateMatched marks the pattern matched. While it is true, items are checked
    /// with the predicate and recorded.
    /// </summary>
    private bool _first_time;
    private readonly TKey _key;

    public MatchingPatternData(Predicate<T> itemChecker, Dictionary<TKey, List<T>> data, TKey key, IEqualityComparer<T> comaparer, int minLength, int maxLength, bool greedMode)
      : base(itemChecker, minLength, maxLength, greedMode) {
      _first_time = true;

      Checker.ArgumentNotNull(data);
      Checker.ArgumentNotNull(comaparer);

      _comaparer = comaparer;
      _data = data;
      _key = key;
    }

    protected override bool CheckCore(int patternInnerIndex, int patternIndex, int itemIndex, T item) {
      if (_first_time) {
        return base.CheckCore(patternInnerIndex, patternIndex, itemIndex, item);
      }

      // After matching, the item at count n must equal the n-th recorded item. A missing, null or
      // shorter record fails the check.
      if (!_data.ContainsKey(_key) || _data[_key] == null || _data[_key].Count <= patternInnerIndex) {
        return false;
      }

      return _comaparer.Equals(item, _data[_key][patternInnerIndex]);
    }

    public override PatternMatchingResult Check(int patternInnerIndex, int patternIndex, int itemIndex, T item) {
      var result = base.Check(patternInnerIndex, patternIndex, itemIndex, item);

      // Any result other than MissMatch, Skip included, leaves a list under the key, which may be
      // empty.
      if (result != PatternMatchingResult.MissMatch) {
        if (!_data.ContainsKey(_key)) {
          Reset();
        }

        _data[_key] = _data[_key] ?? new List<T>();
      }

      if (_first_time) {
        // Only results that take the item are recorded; Skip takes none.
        if (result.Match() || result.NextItem()) {
          _data[_key].Add(item);
        }
      }

      return result;
    }
    public override void SetStateMatched(bool matched, int patternInnerIndex) {
      _first_time = !matched;

      if (!matched && _data.ContainsKey(_key) && _data[_key] != null) {
        // Keeps the first patternInnerIndex + 1 entries, for example two entries for index 1.
        _data[_key] = _data[_key].Take(patternInnerIndex + 1).ToList();
      }
    }
    public override void Reset() {
      // Sets the entry to null rather than removing it, so the key stays present.
      _data[_key] = null;

      _first_time = true;
    }

    /// <summary>
    /// A missing key and a null entry both give an empty sequence.
    /// </summary>
    public IEnumerable<T> GetPatternItems() {
      if (!_data.ContainsKey(_key)) {
        return Enumerable.Empty<T>();
      }

      var result = _data[_key];

      return result ?? Enumerable.Empty<T>();
    }
  }
}
