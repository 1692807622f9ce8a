/*
 * Serializes a key/value collection by recording its runtime type, its four comparers and its
 * items as an array, then rebuilds it by reflection. GetData scans the public constructors and
 * public static methods of the recorded type and its inherited types. It fills each parameter with
 * a matching stored comparer or its default value, and keeps the first result that is a
 * LinedUpDistinctSet. The stored items are then added one by one. GetKnownTypes lists the types a
 * data contract serializer needs to resolve these entries.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PelsaVan.Reflection;
using PelsaVan.Collections.Generic;
namespace PelsaVan.Runtime.Serialization {
	[Serializable]
	[KnownType("GetKnownTypes")]
	internal sealed class SerializableKeyValueCollection<TKey, TValue, T>: Serializable<PelsaVan.Collections.Generic.KeyValueCollection<TKey, TValue, T>> {
		/// <summary>
		/// Named by the KnownType attribute; it supplies the element type, its array, the type
		/// wrapper and the comparer wrappers that the stored entries may hold.
		/// </summary>
		private static IEnumerable<Type> GetKnownTypes() {
			yield return typeof(T);
			yield return typeof(T[]);
			yield return typeof(SerializableType);
			yield return typeof(PelsaVan.ComponentModel.ValueComparerSerializable<T>);
			yield return typeof(PelsaVan.ComponentModel.ValueComparerSerializable<TKey>);
			yield return typeof(PelsaVan.ComponentModel.ValueEqualityComparerSerializable<T>);
			yield return typeof(PelsaVan.ComponentModel.ValueEqualityComparerSerializable<TKey>);
		}

		static readonly string __items = "Items";
		static readonly string __comparer = "Comparer";
		static readonly string __key_comparer = "KeyComparer";
		static readonly string __equality_comparer = "EqualityComparer";
		static readonly string __key_equality_comparer = "KeyEqualityComparer";
		static readonly string __type = "Type";
		protected sealed override PelsaVan.Collections.Generic.KeyValueCollection<TKey, TValue, T> GetData(SerializationInfo info, StreamingContext context) {
			// A null type entry fails this check before any reflection runs.
			var set_info = OperationInfoConverter.Get<SerializableType>(info, __type);
			Checker.ArgumentTrue(set_info != null);

			// Any comparer may be null; a null comparer is never offered to a parameter below, so
			// that parameter falls back to its default value.
			var comparer = OperationInfoConverter.Get<IComparer<T>>(info, __comparer);
			var ky_comparer = OperationInfoConverter.Get<IComparer<TKey>>(info, __key_comparer);
			var eq_comparer = OperationInfoConverter.Get<IEqualityComparer<T>>(info, __equality_comparer);
			var ke_comparer = OperationInfoConverter.Get<IEqualityComparer<TKey>>(info, __key_equality_comparer);

			// Candidates come from the recorded type and its non-interface inherited types,
			// constructors before methods for each type, keeping only constructors and public
			// static methods.
			var set =
				set_info.Item
					.GetInheritTypes(false)
						.Where(t => !t.IsInterface)
							.SelectMany(t =>
								t.GetConstructors().OfType<MethodBase>()
									.Concat(t.GetMethods()))
										.Where(method =>
											method.IsPublic && (method.IsStatic || method is ConstructorInfo))
												.Select(method => {
													var parameters = method.GetParameters();
													var arguments = new object[parameters.Length];
													// Parameters are matched by exact type. If no stored
													// comparer fits and the parameter has no default,
													// the candidate is dropped by returning null.
													// Example: (IEqualityComparer<TKey> k, int capacity
													// = 0) receives the stored key equality comparer and
													// 0, while a required int parameter skips the
													// candidate.
													for(int i = 0; i < parameters.Length; i++) {
														if(parameters[i].ParameterType == typeof(IComparer<T>) && comparer != null)
															arguments[i] = comparer;
														else if(parameters[i].ParameterType == typeof(IComparer<TKey>) && ky_comparer != null)
															arguments[i] = ky_comparer;
														else if(parameters[i].ParameterType == typeof(IEqualityComparer<T>) && eq_comparer != null)
															arguments[i] = eq_comparer;
														else if(parameters[i].ParameterType == typeof(IEqualityComparer<TKey>) && ke_comparer != null)
															arguments[i] = ke_comparer;
														else if(parameters[i].HasDefault())
															arguments[i] = parameters[i].DefaultValue;
														else
															return default(PelsaVan.Collections.Generic.LinedUpDistinctSet<TKey, TValue, T>);
													}
														// A result that is not a LinedUpDistinctSet turns
														// into null through the as cast, and FirstOrDefault
														// moves on; candidates are invoked lazily, only
														// until one yields a set.
														return (method is ConstructorInfo ? ((ConstructorInfo)method).Invoke(arguments) : method.Invoke(null, arguments)) as PelsaVan.Collections.Generic.LinedUpDistinctSet<TKey, TValue, T>;
												}).FirstOrDefault(s => s != null);
			// Fails when no candidate could be called with the stored comparers and defaults.
			Checker.ArgumentTrue(set != null);

			// A null items entry leaves the set empty; otherwise items are added in stored order
			// through a cast to EditableKeyValueCollection, which throws if the built set is not
			// one.
			var items = OperationInfoConverter.Get<T[]>(info, __items);
			if(items != null) {
				foreach(var t in items)
					((PelsaVan.Collections.Generic.EditableKeyValueCollection<TKey, TValue, T>)set).Add(t);
			}
			return set;
		}
		protected sealed override void SetData(SerializationInfo info, StreamingContext context) {
			// The runtime type of Item is stored, not the declared type, so GetData looks for a
			// way to build that same concrete collection.
			info.AddValue(__type, Item.GetType().ToSerializable());
			info.AddValue(__comparer, ((IEnumerable<T>)Item).GetComparer());
			info.AddValue(__equality_comparer, ((IEnumerable<T>)Item).GetEqualityComparer());
			info.AddValue(__key_comparer, (Item as IDictionary<TKey, TValue>).GetComparer());
			info.AddValue(__key_equality_comparer, (Item as IDictionary<TKey, TValue>).GetEqualityComparer());
			info.AddValue(__items, Item.ToArray());
		}

		private SerializableKeyValueCollection(SerializationInfo info, StreamingContext context): base(info, context) { }
		public SerializableKeyValueCollection(PelsaVan.Collections.Generic.KeyValueCollection<TKey, TValue, T> obj): base(obj) {
			Checker.ArgumentNotNull(obj);
		}
	}
}
