using PelsaVan.Collections.Generic;
using System;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		public static IInterpolatingCollection<TKey, TKey> Select<TKey, TValue>(this IInterpolatingCollection<TKey, TValue> collection, Func<TValue, TKey> selector)
		{
			Checker.NotNull(collection, 1);

			// Passes OperationInfo.Func<TKey>.Multiply as the combining operation for the
			// projected collection.
			return collection.Select(selector, OperationInfo.Func<TKey>.Multiply);
		}
	}
}
