/*
 * A base for two-way converters in which each Convert overload only invokes the delegate a
 * subclass returns from Form1 or From2. The delegate is fetched again on every call.
 */
namespace PelsaVan.ComponentModel {
    using System;

    using static PelsaVan.ComponentModel.PelsaVanCore;

    [Serializable]
    public abstract class ValueConverterCore<T1, T2> : NonElement, IValueConverter<T1, T2>{
        protected abstract Func<T1, T2> Form1 {
            get;
        }

        protected abstract Func<T2, T1> From2 {
            get;
        }

        public T2 Convert(T1 value) {
            return Form1(value);
        }

        public T1 Convert(T2 value) {
            return From2(value);
        }

        public override string ToString() {
            return base.ToTypeString();
        }
    }
}
