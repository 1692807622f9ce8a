/*
 * Pairs a watched value with its text form. Setting Text parses through the subclass's TryParse
 * and assigns Value only on success. Each real Value change raises TextChanged through the
 * ValueChanged handler hooked in the constructor. ValueTextBinderInt clamps the value into
 * MinValue..MaxValue through Coerce and parses trimmed integers in the current culture.
 */
using System;
using System.Globalization;

namespace PelsaVan.Windows.Forms
{
    /// <summary>値と、その値を表す文字列を結び付けます。変換できない文字列は値を変えません。</summary>
    /// <typeparam name="T">値の型。</typeparam>
    public abstract class ValueTextBinder<T> : ValueWatcher<T>, ITextWatcher
    {
        protected ValueTextBinder()
        {
            // Because TextChanged rides on ValueChanged, it fires only when the stored value
            // really changes, including changes made through Text. It stays quiet while
            // DoOffEventTask suppresses ValueChanged.
            ValueChanged += () =>
            {
                var changed = TextChanged;
                if (changed != null) changed();
            };
        }

        /// <summary>値が文字列から変わったとき、又は値が変わったときに発生します。</summary>
        public event Action TextChanged;

        /// <summary>値を表す文字列を取得します。設定すると、変換できる文字列なら値を設定します。</summary>
        public string Text
        {
            get { return ToText(Value); }
            set
            {
                T parsed;
                // Null or unparsable text is dropped, so Text still reports the old value's text
                // afterwards.
                if (value != null && TryParse(value, out parsed))
                {
                    Value = parsed;
                }
            }
        }

        /// <summary>文字列を値に変換します。</summary>
        protected abstract bool TryParse(string text, out T value);

        /// <summary>値を文字列に変換します。</summary>
        protected virtual string ToText(T value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>整数の値と文字列を結び付けます。値は MinValue から MaxValue の範囲に収めます。</summary>
    public class ValueTextBinderInt : ValueTextBinder<int>
    {
        private int _min = int.MinValue;
        private int _max = int.MaxValue;

        /// <summary>値の最小値を取得または設定します。</summary>
        public int MinValue
        {
            get { return _min; }
            // Reassigning Value runs it through Coerce against the new bound. For example, a value
            // of 50 becomes 60 when MinValue is set to 60, and ValueChanged is raised.
            set { _min = value; Value = Value; }
        }

        /// <summary>値の最大値を取得または設定します。</summary>
        public int MaxValue
        {
            get { return _max; }
            set { _max = value; Value = Value; }
        }

        protected override int Coerce(int value)
        {
            return Math.Max(_min, Math.Min(_max, value));
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }
}
