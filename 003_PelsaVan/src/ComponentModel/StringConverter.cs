/*
 * Converts between strings and T through the OperationInfo for T. It uses a format object set once
 * at construction and a fallback value that can be changed at any time.
 */
namespace PelsaVan.ComponentModel {
    using System;

    using PelsaVan.Text;
    using static PelsaVan.ComponentModel.PelsaVanCore;

    [Serializable]
    public class StringConverter<T> : NonElement, IValueConverter<string, T> {
        private T _invalid_value;
        private readonly NumberFormatEditable _format;

        /// <summary>
        /// A null format is rejected here.
        /// </summary>
        internal StringConverter(NumberFormatEditable format, T invalidValue) {
            Checker.ArgumentNotNull(format, 1, null);

            _format = format;
            _invalid_value = invalidValue;
        }

        public T InvalidValue {
            get {
                return _invalid_value;
            }
            set {
                _invalid_value = value;
            }
        }

        public NumberFormatEditable Format {
            get {
                return _format;
            }
        }

        public T Convert(string value) {
            // ToValue receives whatever InvalidValue holds at the time of the call, so changing it
            // affects only later conversions.
            return OperationInfo.Info<T>().ToValue(value, _invalid_value, _format);
        }

        public string Convert(T value) {
            return OperationInfo.Info<T>().ToString(value, _format);
        }

        public override string ToString() {
            return base.ToTypeString();
        }
    }
}
