/*
 * Extension helpers that wrap names, values, arrays, delegates and sequences into named data
 * objects (heads, values, vectors, enumerables, selectors) carrying header information, and that
 * look up a head in a vector of heads by label. Lookup goes from MatchOf or MatchIndexOf through
 * MatchIndexOfCore, which tries a positional index from SpecialMatchIndex, then an exact name,
 * then a fuzzy phrase match. TypeMatch filters candidates by value type according to
 * TypeMatchingOptions. Vectors built by the lazy helpers read their source on every access, so
 * later changes to the source show through.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using PelsaVan.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace PelsaVan.Analysis
{
	public static partial class DataCollections
	{
		/// <summary>
		/// TypeMatch compares this key with an assembly's product configuration when
		/// AllowNonExistsType is set.
		/// </summary>
		public const string TemporaryAssemblyKey = "TEMPORARY ASSEMBLY";

		#region 高速化メソッド

		/// <summary>
		/// Hides the inherited static object.Equals so a call through this class binds here, and
		/// keeps it out of editor completion lists.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB) {
			return object.Equals(objA, objB);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB) {
			return object.ReferenceEquals(objA, objB);
		}

		#endregion

		#region IDataHead

		/// <summary>
		/// Label and ValueType are answered from the head itself. Any other key returns the value
		/// of the first additional-information entry with that key, or null when there is no entry
		/// or no information list.
		/// </summary>
		public static string GetInformationValue(this IDataHead header, DataHeadKeys dataHeadKeys) {
			Checker.NotNull(header);
			if (dataHeadKeys == DataHeadKeys.Label) return header.Name;
			if (dataHeadKeys == DataHeadKeys.ValueType) return header.ValueType.ToTypeString();
			var info = header.GetAdditionalInformation();
			if (info != null) {
				var pair = info.FirstOrDefault(pair_ => pair_.Key == dataHeadKeys);
				if (pair != null) {
					return pair.InformationValue;
				}
			}
			return null;
		}
		public static IDataHeaderInformation ToHeaderInformation(this DataHeadKeys key, string value) {
			return new DataHeaderInformation(key, value);
		}
		/// <summary>
		/// An argument that already is a DataHead is returned as is, and anything else is wrapped
		/// in a new DataHead.
		/// </summary>
		public static DataHead ToDataHead(this IDataHead core) {
			Checker.ArgumentNotNull(core);
			return core as DataHead ?? new DataHead(core);
		}
		public static DataHead ToDataHead(this string name, Type type, params IDataHeaderInformation[] dataHeaderInformation) {
			return ToDataHead(name, type, dataHeaderInformation.AsEnumerable());
		}
		public static DataHead ToDataHead(this string name, Type type, IEnumerable<IDataHeaderInformation> dataHeaderInformation) {
			return new DataHead(name, type, dataHeaderInformation);
		}

		#endregion

		#region IDataValue<T>

		/// <summary>
		/// Returns the same instance when it already is a DataValue&lt;T&gt;; otherwise ToDataValue
		/// builds a new one from its name, value and information.
		/// </summary>
		public static DataValue<T> ToDataValueCast<T>(this IDataValue<T> core) {
			Checker.ArgumentNotNull(core);
			return core as DataValue<T> ?? core.ToDataValue();
		}
		public static DataValue<T> ToDataValue<T>(this IDataValue<T> copy) {
			Checker.ArgumentNotNull(copy);
			var ret = new DataValueImpl<T>(copy.Name, copy.Value, copy.GetAdditionalInformation());
			return ret;
		}
		public static DataValue<T> ToDataValue<T>(this string name, T value = default(T), params IDataHeaderInformation[] dataHeaderInformation) {
			return ToDataValue(name, value, dataHeaderInformation.AsEnumerable());
		}
		public static DataValue<T> ToDataValue<T>(this string name, T value, IEnumerable<IDataHeaderInformation> dataHeaderInformation) {
			return new DataValueImpl<T>(name, value, dataHeaderInformation);
		}

		#endregion

		#region IDataVector<T>

		/// <summary>
		/// With no name given, the name and, if not supplied, the header information are taken from
		/// the vector when it is also an IDataHead. The name check comes after this fallback.
		/// </summary>
		public static DataVector<T> ToDataVectorCast<T>(this IVector<T> vector, string name = null, IEnumerable<IDataHeaderInformation> dataHeaderInformation = null) {
			Checker.NotNull(vector);
			if (name == null) {
				var data = vector as IDataHead;
				if (data != null) {
					name = name ?? data.Name;
					dataHeaderInformation = dataHeaderInformation ?? data.GetAdditionalInformation();
				}
			}
			Checker.ArgumentNotNull(name);

			var dataVector = vector as DataVector<T>;
			// A DataVector with the same name and equal information is returned unchanged, so no
			// extra wrapper layer is added.
			if (dataVector != null && dataVector.Name == name && DataHead.Equals(dataVector.GetAdditionalInformation(), dataHeaderInformation)) return dataVector;

			var composite = vector as IComposite<T[]>;
			// A composite is converted from its underlying array rather than wrapped element by
			// element.
			if (composite != null) return composite.CompositeBase.ToDataVector(name, dataHeaderInformation);

			// The fallback wrapper reads Dim and elements from the source on every call, so it
			// follows later changes to the source.
			var ret = new DataVectorFunction<T>(name, () => vector.Dim, i => vector[i], dataHeaderInformation);
			return ret;
		}
		/// <summary>
		/// Unlike ToDataVectorCast, this always builds a new array-backed vector from
		/// copy.ToArrayCast(), keeping the copy's name and information.
		/// </summary>
		public static DataVector<T> ToDataVector<T>(this IDataVector<T> copy) {
			Checker.ArgumentNotNull(copy);
			var array = copy.ToArrayCast();
			var ret = new DataVectorArray<T>(copy.Name, array, copy.GetAdditionalInformation());
			return ret;
		}
		/// <summary>
		/// Creates a vector over a fresh array of dim default values.
		/// </summary>
		public static DataVector<T> ToDataVector<T>(this string name, int dim, IEnumerable<IDataHeaderInformation> dataHeaderInformation = null) {
			Checker.NotNull(name);
			return new T[dim].ToDataVector(name, dataHeaderInformation);
		}
		public static DataVector<T> ToDataVector<T>(this T[] values, string name, IEnumerable<IDataHeaderInformation> dataHeaderInformation = null) {
			Checker.NotNull(values);
			Checker.ArgumentNotNull(name);
			return new DataVectorArray<T>(name, values, dataHeaderInformation);
		}
		public static DataVector<T> ToDataVector<T>(this IDataHead head, T[] values) {
			Checker.ArgumentNotNull(head);
			Checker.ArgumentNotNull(values);
			return new DataVectorArray<T>(head.Name, values, head.GetAdditionalInformation());
		}
		public static DataValue<T> ToDataValue<T>(this IDataHead head, T value) {
			Checker.ArgumentNotNull(head);
			return head.Name.ToDataValue(value, head.GetAdditionalInformation());
		}
		public static DataEnumerable<T> ToDataEnumerable<T>(this IEnumerable<T> items, string name, IEnumerable<IDataHeaderInformation> dataHeaderInformation) {
			Checker.NotNull(items);
			Checker.ArgumentNotNull(name);
			var ret = new DataEnumerableImpl<T>(name, items, dataHeaderInformation);
			return ret;
		}
		public static DataSelector<TSource, T> ToDataSelector<TSource, T>(this Func<TSource, T> selector, string name, IEnumerable<IDataHeaderInformation> dataHeaderInformation) {
			Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(name));
			Checker.ArgumentNotNull(selector);
			var ret = new DataSelectorImpl<TSource, T>(name, selector, dataHeaderInformation);
			return ret;
		}

		/// <summary>
		/// A negative loopCount gives an endless vector whose Dim is int.MaxValue. Otherwise Dim is
		/// source Dim times loopCount; for Dim 3 and loopCount 2, Dim is 6 and index 4 reads
		/// vector[4 % 3] = vector[1].
		/// </summary>
		public static DataVector<T> RepeatAsDataVector<T>(this IDataVector<T> vector, int loopCount = -1) {
			Checker.ArgumentNotNull(vector);
			if (loopCount < 0) {
				var name = vector.Name + "(InfinitLoop)";
				return new DataVectorFunction<T>(name, () => int.MaxValue, i => vector[i % vector.Dim]);
			} else {
				var name = vector.Name + "(Loop" + loopCount + ")";
				return new DataVectorFunction<T>(name, () => vector.Dim * loopCount, i => vector[i % vector.Dim]);
			}
		}
		/// <summary>
		/// When one side is null the other is returned through ToDataVectorCast. Otherwise the name
		/// is "first+second" and lengths are read lazily; with first.Dim 3, index 4 reads
		/// second[1].
		/// </summary>
		public static DataVector<T> ConcatAsDataVector<T>(this IDataVector<T> first, IDataVector<T> second) {
			if (first == null) return second.ToDataVectorCast<T>();
			if (second == null) return first.ToDataVectorCast<T>();
			var ret = new DataVectorFunction<T>(first.Name + "+" + second.Name, () => first.Dim + second.Dim, i => i < first.Dim ? first[i] : second[i - first.Dim]);
			return ret;
		}
		public static DataVector<T> SelectToDataVector<TOrigine, T>(this IVector<TOrigine> vector, string name, Func<TOrigine, T> converter) {
			Checker.NotNull(vector);
			Checker.ArgumentNotNull(name);
			Checker.ArgumentNotNull(converter);
			var ret = new DataVectorFunction<T>(name, () => vector.Dim, i => converter(vector[i]));
			return ret;
		}
		/// <summary>
		/// When the vector is an IDataHead, the lambda parameter is replaced by one named after the
		/// data. The text generated from the body, used as the new vector's name, then refers to
		/// the data's name instead of the parameter.
		/// </summary>
		public static DataVector<T> SelectToDataVector<TOrigine, T>(this IVector<TOrigine> vector, Expression<Func<TOrigine, T>> converter) {
			Checker.NotNull(vector);
			Checker.ArgumentNotNull(converter);
			var data = vector as IDataHead;
			if (data != null) {
				var param = converter.Parameters.First();
				converter = converter.Replace(param, Expression.Parameter(param.Type, data.Name)) as Expression<Func<TOrigine, T>>;
			}
			var ret = vector.SelectToDataVector(converter.Body.ToProgrammingCodetionText(), converter.Compile());
			return ret;
		}
		/// <summary>
		/// The selector is applied lazily through Select, so it runs again on each enumeration of
		/// the result.
		/// </summary>
		public static DataEnumerable<TResult> SelectToDataEnumerable<T, TResult>(this IEnumerable<T> items, IDataSelector<T, TResult> selector) {
			Checker.NotNull(items);
			Checker.ArgumentNotNull(selector);
			var ret = new DataEnumerableImpl<TResult>(selector.Name, items.Select(selector.GetValue), selector.GetAdditionalInformation());
			return ret;
		}
		
		/// <summary>
		/// Composes selector after the base selector, keeping the base's name and header
		/// information.
		/// </summary>
		public static DataSelector<TSource, TResult> SelectSelector<TSource, T, TResult>(this IDataSelector<TSource, T> @base, Func<T, TResult> selector) {
			Checker.ArgumentNotNull(@base);
			Checker.ArgumentNotNull(selector);
			var ret = new DataSelectorImpl<TSource, TResult>(@base.Name, item => selector(@base.GetValue(item)), @base.GetAdditionalInformation());
			return ret;
		}

		#endregion

		#region IVector<IDataHead>

		/// <summary>
		/// Looks up by the head's name, and its value type becomes the type filter.
		/// </summary>
		public static TResult MatchOf<TResult>(this IVector<IDataHead> collection, IDataHead head, TypeMatchingOptions options = TypeMatchingOptions.None) {
			Checker.ArgumentNotNull(head);
			var ret = collection.MatchOf<TResult>(head.Name, head.ValueType, options);
			return ret;
		}
		/// <summary>
		/// Returns default(TResult) when nothing matches; otherwise the found head is cast to
		/// TResult.
		/// </summary>
		public static TResult MatchOf<TResult>(this IVector<IDataHead> collection, object label, Type type = null, TypeMatchingOptions options = TypeMatchingOptions.None) {
			var index = collection.MatchIndexOf<TResult>(label, type, options);
			if (index < 0) return default(TResult);

			var head = collection[index];
			return (TResult)head;
		}

		/// <summary>
		/// Candidates are narrowed to heads of type TResult, then by predicate, then by value type,
		/// before the shared label search.
		/// </summary>
		public static int MatchIndexOf<TResult>(this IVector<IDataHead> collection, object label, Type type = null, TypeMatchingOptions options = TypeMatchingOptions.None, Predicate<TResult> predicate = null) {
			var candidate = collection.Indexed().Where(head => head.Element is TResult);
			if (predicate != null) {
				candidate = candidate.Where(head => predicate((TResult)head.Element));
			}
			if (type != null) {
				candidate = candidate.Where(cand => TypeMatch(cand.Element.ValueType, type, options));
			}

			var index = collection.MatchIndexOfCore(label, candidate.ToArray());
			return index;
		}

		public static int MatchIndexOf(this IVector<IDataHead> collection, object label, Type type = null, TypeMatchingOptions options = TypeMatchingOptions.None) {
			IEnumerable<Indexed<IDataHead>> candidate = collection.Indexed();

			if (type != null) {
				candidate = candidate.Where(cand => TypeMatch(cand.Element.ValueType, type, options));
			}

			var index = collection.MatchIndexOfCore(label, candidate.ToArray());
			return index;
		}
		/// <summary>
		/// Picks an index only from the candidates. A positional index from SpecialMatchIndex is
		/// dropped unless it is one of the candidate indices. A unique exact name match overrides
		/// it; when the exact search finds several or none, the positional index stays. With
		/// neither, a fuzzy phrase match runs and gives -1 if the best name is absolutely
		/// different.
		/// </summary>
		static int MatchIndexOfCore(this IVector<IDataHead> collection, object label, Indexed<IDataHead>[] candicate) {
			Checker.ArgumentNotNull(label, 3);
			string label_text = label.ToString();
			Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(label_text), 3);

			// No candidates after filtering means no match, before any label parsing.
			if (candicate.Length == 0) return -1;

			var input_index = SpecialMatchIndex(label);
			if (0 <= input_index && !candicate.SelectIndex().Contains(input_index)) {
				input_index = -1;
			}

			var serchResult = candicate.Where(head => head.Element.Name == label_text).SelectIndex();
			// For label 2 with a single head named "2" at index 5, the result is 5, not 2.
			if (serchResult.Count() == 1 || input_index < 0) {
				input_index = serchResult.FirstOrDefault(-1);
			}
			if (input_index >= 0) return input_index;

			var result = StringPhraseComparers.BestMatch(candicate, label_text, head => head.Element.Name, StringCompareOptions.CompoundDefaultLabelSearch);
			if (result.Key.IsAbsolutelyDifferent) return -1;
			else return result.Value.Index;
		}

		/// <summary>
		/// Integer labels, and int-based enums marked with LabelIndexesAttribute, are used directly
		/// as indexes; Convert.ToInt32 throws OverflowException for a long outside int range. A
		/// char is mapped through the character ranges. Any other label gives -1.
		/// </summary>
		public static int SpecialMatchIndex(object label) {
			int input_index = -1;
			var enumType = label.GetType();
			if ((enumType.IsEnum && enumType.GetEnumUnderlyingType() == typeof(int) && enumType.GetCustomAttributes(typeof(LabelIndexesAttribute), false).Any()) || //インデックスを利用できる特殊なEnum型
				enumType == typeof(byte) || enumType == typeof(int) || enumType == typeof(long)) {
				input_index = Convert.ToInt32(label);
			} else if (enumType == typeof(char)) {
				// The ranges are tried in order and the first one containing the character wins,
				// so 'C' gives 2 and '１' gives 0.
				input_index = ToIndexCore((char)label).Where(i => i >= 0).FirstOrDefault(-1);
			}
			return input_index;
		}
		private static IEnumerable<int> ToIndexCore(char c) {
			yield return ToIndexCore(c, 'A', 'Z');
			yield return ToIndexCore(c, 'a', 'z');
			yield return ToIndexCore(c, '0', '9');
			yield return ToIndexCore(c, 'ａ', 'ｚ');
			yield return ToIndexCore(c, 'Ａ', 'Ｚ');
			yield return ToIndexCore(c, 'α', 'ω');
			yield return ToIndexCore(c, 'Α', 'Ω');
			yield return ToIndexCore(c, '１', '９');
			yield return ToIndexCore(c, 'Ⅰ', 'Ⅹ');
			yield return ToIndexCore(c, 'ⅰ', 'ⅹ');
			yield return ToIndexCore(c, 'あ', 'ん');
			yield return ToIndexCore(c, 'ア', 'ン');
			yield return ToIndexCore(c, '①', '⑳');
		}
		/// <summary>
		/// Returns the offset from begin when c lies in the inclusive range, else -1; 'c' in
		/// 'a'..'z' gives 2.
		/// </summary>
		static private int ToIndexCore(char c, char begin, char end) {
			if (begin <= c && c <= end) return c - begin;
			else return -1;
		}

		/// <summary>
		/// Unlike MatchIndexOf, a positional label wins outright when it is in range and its head's
		/// type matches. Otherwise the first type-matching head whose name the comparer finds equal
		/// is returned, with no fuzzy fallback and -1 as the fallback.
		/// </summary>
		public static int IndexOf(this IVector<IDataHead> collection,
									object label, Type type,
									IEqualityComparer<string> comparer, TypeMatchingOptions options = TypeMatchingOptions.None) {
			Checker.ArgumentNotNull(label);
			string label_text = label.ToString();
			Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(label_text));

			Checker.ArgumentNotNull(comparer);
			Checker.ArgumentNotNull(type);
			var input_index = SpecialMatchIndex(label);
			if (0 <= input_index && input_index < collection.Dim && TypeMatch(collection[input_index].ValueType, type, options)) return input_index;

			var ret = collection.Indexed()
				.Where(head => TypeMatch(head.Element.ValueType, type, options))
				.Where(head => comparer.Equals(label_text, head.Element.Name))
				.SelectIndex().FirstOrDefault(-1);
			return ret;
		}
		/// <summary>
		/// Same lookup without a type filter: any in-range positional index is returned before
		/// names are compared.
		/// </summary>
		public static int IndexOf(this IVector<IDataHead> collection,
									object label,
									IEqualityComparer<string> comparer) {
			Checker.ArgumentNotNull(label);
			string label_text = label.ToString();
			Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(label_text));

			Checker.ArgumentNotNull(comparer);
			var input_index = SpecialMatchIndex(label);
			if (0 <= input_index && input_index < collection.Dim) return input_index;

			var ret = collection.Indexed()
				.Where(head => comparer.Equals(label_text, head.Element.Name))
				.SelectIndex().FirstOrDefault(-1);
			return ret;
		}

		#endregion

		public static DataHeadSet ToDataHeadSetCore(this IEnumerable<IDataHead> heads, bool constantOrder = false) {
			return new DataHeadSet(heads, constantOrder);
		}
		/// <summary>
		/// When T is DataHead, the non-generic set is built and cast through object.
		/// </summary>
		public static DataHeadSet<T> ToDataHeadSet<T>(this IEnumerable<T> heads, IEqualityComparer<T> comparer = null) where T : class, IDataHead {
			if (typeof(T) == typeof(DataHead)) return (DataHeadSet<T>)(object)new DataHeadSet(heads, false).ReturnAs<IVector<IDataHead>>();

			// When the heads are data vectors, the Dim of the first one kept by Where() sets a
			// minimum, and shorter vectors are dropped; dims 5, 3, 7 keep the vectors of length 5
			// and 7.
			var points = heads as IEnumerable<IDataVector>;
			if (points != null) {
				var dim = points.Where().Select(v => v.Dim).FirstOrDefault(0);
				heads = points.Where().Where(v => v.Dim >= dim).OfType<T>();
			}
			return new DataHeadSet<T>(heads, false, comparer);
		}

		/// <summary>
		/// An empty word becomes "_". A leading digit gets an "X" prefix, so "3rd value" is
		/// converted from "X3rd value". The text is then split at spaces, separators, symbols,
		/// numbers and capitals and joined in Pascal case with spaces, separators and symbols
		/// removed.
		/// </summary>
		public static string ToCodeWord(string word) {
			if (word.Length == 0) return "_";
			if (char.IsDigit(word[0])) {
				word = "X" + word;
			}
			return StringPhraseComparers.ToPascalPhrase(word, StringCompareOptions.DivideBeforeSpace | StringCompareOptions.DivideAfterSpace | StringCompareOptions.DivideBeforeSeparator | StringCompareOptions.DivideAfterSeparator | StringCompareOptions.DivideBeforeSymbol | StringCompareOptions.DivideAfterSymbol | StringCompareOptions.DivideBeforeNumber | StringCompareOptions.DivideAfterNumber | StringCompareOptions.DivideBeforePascalWord | StringCompareOptions.DivideBeforeBigLetter | StringCompareOptions.IgnoreSpace | StringCompareOptions.IgnoreSeparator | StringCompareOptions.IgnoreSymbol);
		}

		/// <summary>
		/// Exact equality always matches. Each option adds one more accepted case: AllowText
		/// accepts string candidates, AllowNonExistsType accepts types from an assembly whose
		/// product configuration is TemporaryAssemblyKey, DownCastable tests candidate toward
		/// target, and UpCastable tests target toward candidate. The Convertable flags widen the
		/// matching cast test.
		/// </summary>
		public static bool TypeMatch(Type candicate, Type target, TypeMatchingOptions options) {
			if (candicate == target) return true;

			if ((options & TypeMatchingOptions.AllowText) != 0 && candicate == typeof(string)) return true;
			if ((options & TypeMatchingOptions.AllowNonExistsType) != 0 && candicate.Assembly != null && candicate.Assembly.GetProductConfiguration() == TemporaryAssemblyKey) return true;

			if ((options & TypeMatchingOptions.DownCastable) != 0 && candicate.IsDownCastableTo(target, (options & TypeMatchingOptions.DownConvertable) != 0)) return true;
			if ((options & TypeMatchingOptions.UpCastable) != 0 && target.IsDownCastableTo(candicate, (options & TypeMatchingOptions.UpConvertable) != 0)) return true;

			return false;
		}

		/// <summary>
		/// Mutable value holder behind the ToDataValue helpers.
		/// </summary>
		sealed class DataValueImpl<T> : DataValue<T> {
			T _value;
			internal DataValueImpl(string name, T value, IEnumerable<IDataHeaderInformation> other)
				: base(name, other) {
				_value = value;
			}
			public sealed override T Value {
				get { return _value; }
				set {
					_value = value;
				}
			}
		}
		/// <summary>
		/// Enumerates the wrapped sequence anew on each GetEnumerator call, so deferred queries run
		/// again.
		/// </summary>
		sealed class DataEnumerableImpl<T> : DataEnumerable<T> {
			readonly IEnumerable<T> _items;
			internal DataEnumerableImpl(string name, IEnumerable<T> items, IEnumerable<IDataHeaderInformation> other) : base(name, other) {
				_items = items;
			}
			public sealed override IEnumerator<T> GetEnumerator() {
				return _items.GetEnumerator();
			}
		}
		/// <summary>
		/// Delegates GetValue to the wrapped function.
		/// </summary>
		sealed class DataSelectorImpl<TSource, T> : DataSelector<TSource, T> {
			readonly Func<TSource, T> _selector;
			public DataSelectorImpl(string name, Func<TSource, T> selector, IEnumerable<IDataHeaderInformation> other) : base(name, other) {
				_selector = selector;
			}
			public sealed override T GetValue(TSource source) {
				return _selector(source);
			}
		}
	}

	/// <summary>
	/// Marks an int-based enum whose values SpecialMatchIndex treats as positional head indexes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum, Inherited = false), Serializable]
	public class LabelIndexesAttribute : Attribute {
	}

}
