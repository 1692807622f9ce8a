/*
 * Infers a better column type from a stream of string samples. Each value passed to Check is
 * counted and handed to one parse checker per candidate type. ChangeType then picks a type whose
 * successful parse count reaches the given ratio of all samples, or failing that builds an enum
 * from the distinct identifier-like values, and otherwise returns the column unchanged. All Check
 * calls must come before ChangeType, since it reads the final counts.
 */
namespace PelsaVan.IO
{
    using PelsaVan.Analysis;
    using PelsaVan.Collections.Generic;
    using static PelsaVan.ComponentModel.PelsaVanCore;
    using PelsaVan.Reflection;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using PelsaVan;
    using PelsaVan.Collections;

    internal class ColumnsParsableChecker : NonElement
    {
        /// <summary>
        /// Counts each distinct sample; once more than _counter_key_max distinct values are seen it
        /// is set to null for good, which rules out the enum fallback.
        /// </summary>
        private IDictionary<string, int> _value_counter = new Dictionary<string, int>();
        private readonly ColumnParsableChecker[] _check_list;
        private readonly int _counter_key_max;
        private int _total;

        public ColumnsParsableChecker(IEnumerable<Type> other, int enumMax)
        {
            _counter_key_max = enumMax;
            // The eight built-in types are always candidates; Distinct stops a type also supplied
            // in other from getting two checkers.
            var types = (other ?? other.ToEmpty()).Where().
                ConcatItem(typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal), typeof(TimeSpan), typeof(DateTime), typeof(bool)).Distinct();
            _check_list = types.Select(t => new ColumnParsableChecker(t)).ToArray();
        }

        public void Check(string value)
        {
            Checker.ArgumentNotNull(value, 1, null);
            _total++;
            if (_value_counter != null)
            {
                if (_value_counter.ContainsKey(value))
                    ++_value_counter[value];
                else
                {
                    _value_counter[value] = 1;
                    // With enumMax 3, the fourth distinct value drops the counter.
                    if (_value_counter.Keys.Count > _counter_key_max)
                        _value_counter = null;
                }
            }
            _check_list.Eval(t => t.Check(value));
        }

        public IDataHead ChangeType(IDataHead from, double validRatio, Type owner)
        {
            // Prefers the column's current type: with 100 samples and ratio 0.9, int at 95 valid
            // scores 195 and beats double at 100.
            var parser = _check_list.Where(check => check.ValidCount >= _total * validRatio).
                MaxBy(check => check.ValidCount + (check.Type == from.ValueType ? _total : 0)).FirstOrDefault();
            if (parser != null)
            {
                var data = DataCollections.ToDataHead(from.Name, parser.Type,
                    DataCollections.ToHeaderInformation(DataHeadKeys.Header, parser.Exception));
                return data;
            }
            if (_value_counter != null)
            {
                // Only values such as "Red2" qualify as enum names; empty strings and "2Red" do
                // not.
                var divisions = _value_counter.Where(pair => pair.Key.Any() && char.IsLetter(pair.Key[0]) &&                        // 必须第一个符号是字母!
                    pair.Key.All(char.IsLetterOrDigit)).                // 其他的只需要是字母或数字.
                    ToArray();
                if (divisions.Length > _counter_key_max) return from;
                var validCount = divisions.Sum(pair => pair.Value);
                // Occurrences, not distinct keys, must reach the ratio.
                if ((double)validCount / _total < validRatio) return from;
                var enumKeys = divisions.SelectKey();
                // The header carries the shortest counted value left out of the enum, or null when
                // every value became a member.
                var data = DataCollections.ToDataHead(from.Name, ModuleInfo.DefineEnum<int>(typeof(OperationInfo).Namespace,
                    DataCollections.ToCodeWord(from.Name) + "Option", owner, enumKeys.Indexed().Select(pair => pair.ToKeyValue()),
                    false, TypeAttributes.Public),
                    DataCollections.ToHeaderInformation(DataHeadKeys.Header, _value_counter.Keys.Except(enumKeys).OrderBy(key => key.Length).FirstOrDefault()));
                return data;
            }
            return from;
        }

        public override string ToString()
        {
            return _check_list.Length + "Checkers";
        }
    }
}
