/*
 * Steps through any IEnumerable with a live enumerator. Every start, reset or copy opens a fresh
 * enumeration and skips ahead, so positioning at index n re-reads n items of the source. A null
 * enumerator marks the end, and a sequence with nothing left at the start position hands the base
 * Int32.MaxValue as its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Linq
{
	internal partial class EnumerableNodeIterator<T> : NodeIterator<T>
	{
		private readonly IEnumerable<T> _base;
		private IEnumerator<T> _enum;

		public EnumerableNodeIterator(IEnumerable<T> @base)
			: this(@base, 0) { }
		private EnumerableNodeIterator(IEnumerable<T> @base, int index)
			: this(@base, ToNext(@base.Skip(index).GetEnumerator()), index) { }
		private EnumerableNodeIterator(IEnumerable<T> @base, IEnumerator<T> @enum, int index)
			: base(@enum != null ? index : Int32.MaxValue, @enum != null ? @enum.Current : default(T))
		{
			_base = @base;
			_enum = @enum;
		}

		static System.Collections.Generic.IEnumerator<T> ToNext(System.Collections.Generic.IEnumerator<T> @enum)
		{
			// Advances once and returns null when no element remains or the enumerator is already
			// null, so the end is permanent and later moves keep returning false.
			var ret = (@enum == null) ? null : (@enum.MoveNext()) ? @enum : null;
			return ret;
		}
		protected override NodeIterator<T> StartsAtCurrentCore(int currentIndex)
		{
			return new EnumerableNodeIterator<T>(_base, currentIndex);
		}
		protected override NodeIterator<T> CopyResetedCore(int startIndex)
		{
			NodeIterator<T> ret = StartsAtCurrentCore(startIndex);
			return ret;
		}
		protected sealed override bool MoveNextCore(Int32 nextIndex, ref T current)
		{
			return Move(ref current);
		}
		protected sealed override bool ResetCore(Int32 startIndex, ref T current)
		{
			_enum = _base.Skip(startIndex).GetEnumerator();
			return Move(ref current);
		}
		private Boolean Move(ref T current)
		{
			_enum = ToNext(_enum);
			if (_enum != null)
				current = _enum.Current;
			return _enum != null;
		}
	}
}
