/*
 * Maps chart axis kinds to values of T, with a fallback value for axes that have none. Subclasses
 * supply only TryGetValue; the indexer, the named properties, ContainsKey and enumeration all read
 * through it. FromDelegate wraps a lookup delegate in the private ImplDelegate. Both the
 * axis-exchanging view and SelectAsValues build new instances this way, and these call back into
 * the source on every lookup instead of copying its values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using A = PelsaVan.TypeInference;
using D = PelsaVan.Collections.Generic.CollectionExtensions;

namespace PelsaVan.Drawing
{
    [Serializable]
    public abstract class ChartAxesValues<T>
        : PelsaVan.ComponentModel.PelsaVanCore.NonElement
        , IEnumerable<KeyValuePair<ChartAxisType, T>>
    {
        /// <summary>
        /// Number of axis kinds enumerated, taken as the integers 0 to 31 cast to ChartAxisType.
        /// </summary>
        internal const int __count = 32;

        public abstract bool TryGetValue(ChartAxisType type, out T value);

        /// <exception cref="ArgumentNullException"><paramref name="getter"/> が null 。</exception>
        public static ChartAxesValues<T> FromDelegate(PelsaVan.Collections.Generic.TryGetValue<ChartAxisType, T> getter, T @default = default(T))
        {
            Checker.ArgumentNotNull(getter, 1, null);

            var result = new ImplDelegate(getter, @default);
            return result;
        }

        public static IEnumerable<ChartAxisType> AxisTypes
        {
            get
            {
                var result = Enumerable.Range(0, __count).Select(i => (ChartAxisType)i);
                return result;
            }
        }

        public T DefaultValue => _default_value;

        /// <summary>
        /// The indexer and the named properties return this whenever TryGetValue reports no value;
        /// it is set once by the constructor.
        /// </summary>
        private T _default_value = default(T);

        protected ChartAxesValues(T defaultValue)
        {
            _default_value = defaultValue;
        }

        public override string ToString()
        {
            string str = base.ToTypeString();
            return str;
        }

        /// <summary>
        /// A false result from TryGetValue yields DefaultValue instead of an error.
        /// </summary>
        public T this[ChartAxisType type] => TryGetValue(type, out T value) ? value : _default_value;

        /// <summary>
        /// Returns a live view. Each lookup translates the axis with ExchangeSubAndMainXYZAxis and
        /// is answered by this instance, so later changes in the source show through. The view
        /// keeps the same default.
        /// </summary>
        public ChartAxesValues<T> ExchangedSubAndMainXYZAxis()
        {
            ChartAxesValues<T> result = ChartAxesValues<T>.FromDelegate(TryGetValueSurroundingsExchanged, DefaultValue);
            return result;
        }

        private bool TryGetValueSurroundingsExchanged(ChartAxisType type, out T value)
        {
            bool result = TryGetValue(ExchangeSubAndMainXYZAxis(type), out value);
            return result;
        }

        /// <summary>
        /// The fourteen listed position axes pass through ToSub; every other axis, such as Color or
        /// Time, comes back unchanged.
        /// </summary>
        internal static ChartAxisType ExchangeSubAndMainXYZAxis(ChartAxisType axis)
        {
            switch (axis)
            {
                case ChartAxisType.X
                    :
                case ChartAxisType.Y
                    :
                case ChartAxisType.Z
                    :
                case ChartAxisType.LineStartX
                    :
                case ChartAxisType.LineStartY
                    :
                case ChartAxisType.LineEndX
                    :
                case ChartAxisType.LineEndY
                    :
                case ChartAxisType.SubX
                    :
                case ChartAxisType.SubY
                    :
                case ChartAxisType.SubZ
                    :
                case ChartAxisType.LineStartZ
                    :
                case ChartAxisType.LineSubStartY
                    :
                case ChartAxisType.LineEndZ
                    :
                case ChartAxisType.LineSubEndY
                    :
                    return axis.ToSub();
            }

            return axis;
        }

        public T Default => this[ChartAxisType.Default];

        public T Series => this[ChartAxisType.Series];

        public T X => this[ChartAxisType.X];

        public T Y => this[ChartAxisType.Y];

        public T Z => this[ChartAxisType.Z];

        public T Color => this[ChartAxisType.Color];

        public T Time => this[ChartAxisType.Time];

        public T SubX => this[ChartAxisType.SubX];

        public T SubY => this[ChartAxisType.SubY];

        public T SubZ => this[ChartAxisType.SubZ];

        public T SubColor => this[ChartAxisType.SubColor];

        public T SubTime => this[ChartAxisType.SubTime];

        public T PlotColor => this[ChartAxisType.PlotColor];

        public T PlotSize => this[ChartAxisType.PlotSize];

        /// <summary>
        /// PlotWidth reads the PlotSize slot and PlotHeight reads the PlotSubSize slot, not axes of
        /// their own.
        /// </summary>
        public T PlotWidth => this[ChartAxisType.PlotSize];

        public T PlotHeight => this[ChartAxisType.PlotSubSize];

        public T PlotType => this[ChartAxisType.PlotType];

        public T PlotSubColor => this[ChartAxisType.PlotSubColor];

        public T PlotSubType => this[ChartAxisType.PlotSubType];

        public T LineColor => this[ChartAxisType.LineColor];

        /// <summary>
        /// The location properties read the X slot of their line end.
        /// </summary>
        public T LineStartLocation => this[ChartAxisType.LineStartX];

        public T LineStartX => this[ChartAxisType.LineStartX];

        public T LineStartY => this[ChartAxisType.LineStartY];

        public T LineStartZ => this[ChartAxisType.LineStartZ];

        public T LineEndLocation => this[ChartAxisType.LineEndX];

        public T LineEndX => this[ChartAxisType.LineEndX];

        public T LineEndY => this[ChartAxisType.LineEndY];

        public T LineEndZ => this[ChartAxisType.LineEndZ];

        public T LineWidth => this[ChartAxisType.LineWidth];

        public T LineType => this[ChartAxisType.LineType];

        public T LineSubColor => this[ChartAxisType.LineSubColor];

        /// <summary>
        /// LineSubStartX and LineSubEndX read the LineStartZ and LineEndZ slots.
        /// </summary>
        public T LineSubStartX => this[ChartAxisType.LineStartZ];

        public T LineSubStartY => this[ChartAxisType.LineSubStartY];

        public T LineSubEndX => this[ChartAxisType.LineEndZ];

        public T LineSubEndY => this[ChartAxisType.LineSubEndY];

        public T LineSubWidth => this[ChartAxisType.LineSubWidth];

        public T LineSubType => this[ChartAxisType.LineSubType];

        public ChartAxesValues<TResult> SelectAsValues<TResult>(Func<T, ChartAxisType, TResult> selector, TResult @default = default(TResult))
        {
            // The null check runs here, before the local function captures the selector.
            Checker.ArgumentNotNull(selector, 1, null);

            ChartAxesValues<TResult> result = ChartAxesValues<TResult>.FromDelegate(Selector, @default);
            return result;

            bool Selector(ChartAxisType type, out TResult value)
            {
                if (TryGetValue(type, out T tvalue))
                {
                    value = selector(tvalue, type);
                    return true;
                }

                value = @default;
                return false;
            }
        }

        /// <summary>
        /// Discards the value and is true only when TryGetValue finds one.
        /// </summary>
        public bool ContainsKey(ChartAxisType key)
            => TryGetValue(key, out T value);

        public IEnumerator<KeyValuePair<ChartAxisType, T>> GetEnumerator()
        {
            // Pairs come from SelectPair over the 32 AxisTypes using TryGetValue, so each
            // enumeration queries the lookup afresh.
            var result = D.SelectPair<ChartAxisType, T>(TryGetValue, AxisTypes).GetEnumerator();
            return result;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => GetEnumerator();

        /// <summary>
        /// Adapter whose lookup is the captured delegate; FromDelegate creates it, and so do both
        /// views built in this class.
        /// </summary>
        private class ImplDelegate : ChartAxesValues<T>
        {
            private readonly PelsaVan.Collections.Generic.TryGetValue<ChartAxisType, T> _getter;

            public ImplDelegate(PelsaVan.Collections.Generic.TryGetValue<ChartAxisType, T> getter, T @default)
                : base(@default)
            {
                _getter = getter;
            }

            public sealed override bool TryGetValue(ChartAxisType type, out T value)
                => _getter.Invoke(type, out value);
        }
    }
}
