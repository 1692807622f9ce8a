/*
 * Wraps a StringEditArgs for serialization: SetData stores its pattern and options under two fixed
 * keys, and GetData rebuilds it with StringEditArgs.FromPattern, passing null for the two further
 * arguments.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using PelsaVan.Text;
namespace PelsaVan.Runtime.Serialization {
	[Serializable]
	internal sealed class SerializableEditArgs: Serializable<StringEditArgs> {
		/// <summary>
		/// GetData and SetData must use the same key strings, because SerializationInfo finds each
		/// stored value only by its name.
		/// </summary>
		private const string __pattern = "Patterns";
		private const string __options = "Options";
		protected sealed override StringEditArgs GetData(SerializationInfo info, StreamingContext context) {
			var options = StringEditArgs.FromPattern(
				info.GetString(__pattern),
				OperationInfoConverter.Get<StringEditOptions>(info, __options),
				null, null);
			return options;
		}
		protected sealed override void SetData(SerializationInfo info, StreamingContext context) {
			var options = Item;
			info.AddValue(__pattern, options.Pattern);
			info.AddValue(__options, options.Option);
		}

		private SerializableEditArgs(SerializationInfo info, StreamingContext context): base(info, context) { }
		public SerializableEditArgs(StringEditArgs obj): base(obj) {
			Checker.ArgumentNotNull(obj);
		}
	}
}
