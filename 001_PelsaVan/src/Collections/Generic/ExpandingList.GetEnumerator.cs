/*
 * Enumerates the list by index from zero, taking each item from ReadTo or else from _over at the
 * position ExistsAt returns, and ends at the first index that neither supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static PelsaVan.ComponentModel.PelsaVanCore;
namespace PelsaVan.Collections.Generic
{
	public abstract partial class ExpandingList<T> : NonElement, IList<T>
	{
		#region GetEnumerator
		public IEnumerator<T> GetEnumerator()
		{
			foreach (var index in Enumerable.Range(0, int.MaxValue))
			{
				T item;
				if (ReadTo(index, out item))
				{
					yield return item;
					continue;
				}

				var overIndex = ExistsAt(index, true);
				if (overIndex >= 0)
				{
					yield return _over[overIndex];
					continue;
				}

				// Any items past such a gap are never reached.
				yield break;
			}
		}
		#endregion
	}
}
