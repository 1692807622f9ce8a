/*
 * Reads an IList by position without holding a cursor, so moves, resets and copies index straight
 * into the list. A start index outside 0 to Count-1 gives the base Int32.MaxValue and a default
 * current value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Linq
{
	internal partial class ListNodeIterator<T> : NodeIterator<T>
	{
		private readonly IList<T> _list;

		public ListNodeIterator(IList<T> list)
			: this(list, 0) { }

		ListNodeIterator(IList<T> list, Int32 index)
			: base(0 <= index && index < list.Count ? index : Int32.MaxValue, list.ElementAtOrDefault(index))
		{
			_list = list;
		}
		protected override NodeIterator<T> StartsAtCurrentCore(int currentIndex)
		{
			return new ListNodeIterator<T>(_list, currentIndex);
		}
		protected override NodeIterator<T> CopyResetedCore(int startIndex)
		{
			NodeIterator<T> ret = StartsAtCurrentCore(startIndex);
			return ret;
		}

		protected sealed override bool MoveNextCore(Int32 nextIndex, ref T current)
		{
			return Move(nextIndex, ref current);
		}
		protected sealed override bool ResetCore(Int32 startIndex, ref T current)
		{
			return Move(startIndex, ref current);
		}
		private Boolean Move(Int32 index, ref T current)
		{
			try
			{
				// Indexes at or past Count give false. Any exception from the indexer, such as one
				// for a negative index, also gives false and leaves current unchanged.
				if (index < _list.Count)
				{
					current = _list[index];
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
