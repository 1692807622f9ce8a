/*
 * Serializes a NumberFormat by writing each of its eleven settings under its own key in SetData,
 * then passing them back in constructor order to a new NumberFormat in GetData.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;
using PelsaVan.Text;
namespace PelsaVan.Runtime.Serialization {
	[Serializable]
	internal sealed class SerializableNumberFormat: Serializable<NumberFormat> {
		private const string __i = "ComplexImage";
		private const string __e = "Exponent";
		private const string __pi = "PISymbol";
		private const string __sum = "Sum";
		private const string __product = "Product";
		private const string __format = "Format";
		private const string __style = "Style";
		private const string __length = "Length";
		private const string __argF = "False";
		private const string __argT = "True";
		private const string __min_value_is_null = "MinNull";
		protected sealed override NumberFormat GetData(SerializationInfo info, StreamingContext context) {
			// Argument order must match the NumberFormat constructor. Length is read with
			// GetInt32, MinimumIsNull with GetBoolean and the seven text entries with GetString,
			// so the stored values must convert to those types.
			var options =new NumberFormat(
				OperationInfoConverter.Get<NumberFormatInfo>(info, __format),
				OperationInfoConverter.Get<ExtendedNumberStyles>(info, __style), 
				info.GetInt32(__length), 
				info.GetBoolean(__min_value_is_null), 
				info.GetString(__argF), info.GetString(__argT),
				info.GetString(__i), info.GetString(__e), info.GetString(__pi),
				info.GetString(__sum), info.GetString(__product));
			return options;
		}
		protected sealed override void SetData(SerializationInfo info, StreamingContext context) {
			var options = Item;
			info.AddValue(__format, options.Format);
			info.AddValue(__style, options.Style);
			info.AddValue(__length, options.Length);
			info.AddValue(__min_value_is_null, options.MinimumIsNull);
			info.AddValue(__argF, options.ArgumentF);
			info.AddValue(__argT, options.ArgumentT);
			info.AddValue(__i, options.I);
			info.AddValue(__e, options.E);
			info.AddValue(__pi, options.PI);
			info.AddValue(__sum, options.Sum);
			info.AddValue(__product, options.Product);
		}

		private SerializableNumberFormat(SerializationInfo info, StreamingContext context): base(info, context) { }
		public SerializableNumberFormat(NumberFormat obj): base(obj) {
			Checker.ArgumentNotNull(obj);
		}
	}
}
