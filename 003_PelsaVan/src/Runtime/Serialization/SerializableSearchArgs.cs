/*
 * Wraps a StringSearchArgs for serialization, storing its pattern and options under two keys and
 * rebuilding it through StringSearchArgs.FromPattern from those same two values.
 */
using System;
using System.Runtime.Serialization;
using PelsaVan.Text;
namespace PelsaVan.Runtime.Serialization {
	[Serializable]
	internal sealed class SerializableSearchArgs: Serializable<StringSearchArgs> {
		private const string __pattern = "Patterns";
		private const string __options = "Options";
		protected sealed override StringSearchArgs GetData(SerializationInfo info, StreamingContext context) {
			// Pattern is read as a string and options through OperationInfoConverter, mirroring
			// the two AddValue calls in SetData.
			var options = StringSearchArgs.FromPattern(
				info.GetString(__pattern),
				OperationInfoConverter.Get<StringSearchOptions>(info, __options));
			return options;
		}
		protected sealed override void SetData(SerializationInfo info, StreamingContext context) {
			var options = Item;
			info.AddValue(__pattern, options.Pattern);
			info.AddValue(__options, options.Option);
		}

		private SerializableSearchArgs(SerializationInfo info, StreamingContext context): base(info, context) { }
		public SerializableSearchArgs(StringSearchArgs obj): base(obj) {
			Checker.ArgumentNotNull(obj);
		}
	}
}
