using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		public static PelsaVan.Collections.Generic.IVector<T> ToVectorWrap<T>(this IList<T> list)
		{
			Checker.NotNull(list, 1);

			// An existing IVector is returned as is and arrays get an editable wrapper; other
			// lists get a read-only or editable wrapper according to IsReadOnly. None of these
			// copy the data.
			return list.Cache().TypeSwitch((PelsaVan.Collections.Generic.IVector<T>)null)
				.Case<PelsaVan.Collections.Generic.IVector<T>>(cast => cast)
				.Case<T[]>(cast => new PelsaVan.Collections.Generic.VeiledListArray<T>(cast))
				.Default(() => list.IsReadOnly ? TypeInference.ReturnAs<PelsaVan.Collections.Generic.IVector<T>>(new PelsaVan.Collections.Generic.VeiledListArrayOut<T>(list))
												: new PelsaVan.Collections.Generic.VeiledListArray<T>(list));
		}

		public static PelsaVan.Collections.Generic.IEditableVector<T> ToVectorCache<T>(this IEnumerable<T> items)
		{
			Checker.NotNull(items, 1);

			// Unlike ToVectorWrap, this takes a snapshot, so later changes to items are not seen.
			return new PelsaVan.Collections.Generic.VeiledListArray<T>(items.ToArray());
		}

		#region Select
		public static PelsaVan.Collections.Generic.IVector<TResult> SelectAsVector<T, TResult>(this PelsaVan.Collections.Generic.IVector<T> vector, Func<T, TResult> selector, Func<TResult, T> selectorReverse = null)
		{
			Checker.NotNull(vector, 1);
			Checker.ArgumentNotNull(selector, 1);

			// An editable view is possible only when a reverse mapping exists and the source
			// itself is editable; otherwise the result is read-only.
			if(selectorReverse != null)
				if(!(vector is PelsaVan.Collections.Generic.IEditableVector<T>))
					return vector.SelectAsVector(selector);
				else
					return new PipeVectorSelect<T, TResult>(vector as PelsaVan.Collections.Generic.IEditableVector<T>, selector, selectorReverse);

			return new ReadOnlyPipeVectorSelect<T, TResult>(vector, selector);
		}

		public static PelsaVan.Collections.Generic.IVector<TResult> SelectAsVector<T, TResult>(this PelsaVan.Collections.Generic.IVector<T> vector, Func<T, int, TResult> selector, Func<TResult, int, T> selectorReverse = null)
		{
			Checker.NotNull(vector, 1);
			Checker.ArgumentNotNull(selector, 1);

			if(selectorReverse != null)
				if(!(vector is PelsaVan.Collections.Generic.IEditableVector<T>))
					return vector.SelectAsVector(selector);
				else
					return new PipeVectorSelectWithIndex<T, TResult>(vector as PelsaVan.Collections.Generic.IEditableVector<T>, selector, selectorReverse);

			return new ReadOnlyPipeVectorSelectWithIndex<T, TResult>(vector, selector);
		}
		#endregion

		#region Concat
		public static PelsaVan.Collections.Generic.IVector<T> ConcatAsVector<T>(this PelsaVan.Collections.Generic.IVector<T> first, PelsaVan.Collections.Generic.IVector<T> second)
		{
			// A null or zero-length side is dropped and the other vector is returned directly,
			// which may be null.
			if(first == null || first.Dim == 0)
				return second;
			if(second == null || second.Dim == 0)
				return first;

			var edt_first = first as PelsaVan.Collections.Generic.IEditableVector<T>;
			var edt_second = second as PelsaVan.Collections.Generic.IEditableVector<T>;

			// The result is editable only if both sides are editable.
			if(edt_first != null && edt_second != null)
				return new PipeVectorConcat<T>(edt_first, edt_second);

			return new ReadOnlyPipeVectorConcat<T>(first, second);
		}
		#endregion

		#region Skip / Take
		public static PelsaVan.Collections.Generic.IVector<T> SkipAsVector<T>(this PelsaVan.Collections.Generic.IVector<T> vector, int count)
		{
			Checker.ArgumentTrue(count >= 0, 1);
			// A zero count returns the same instance, not a view.
			if(count == 0) return vector;

			var edt_v = vector as PelsaVan.Collections.Generic.IEditableVector<T>;
			if(edt_v != null)
				return new PipeVectorSkip<T>(edt_v, count);

			return new ReadOnlyPipeVectorSkip<T>(vector, count);
		}

		public static PelsaVan.Collections.Generic.IVector<T> TakeAsVector<T>(this PelsaVan.Collections.Generic.IVector<T> vector, int count)
		{
			Checker.ArgumentTrue(count >= 0, 1);
			// Taking exactly Dim returns the same instance.
			if(count == vector.Dim) return vector;

			var edt_v = vector as PelsaVan.Collections.Generic.IEditableVector<T>;
			if(edt_v != null)
				return new PipeVectorTake<T>(edt_v, count);

			return new ReadOnlyPipeVectorTake<T>(vector, count);
		}
		#endregion
	}
}
