/*
 * Walks a LinkedList node by node from a fixed start node, keeping the current node; a null start
 * node gives the base an index of Int32.MaxValue. Copies taken at the current position start from
 * the current node without walking again, while reset copies go back to the start node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Linq
{
	internal partial class LinkListNodeIterator<T> : NodeIterator<T>
	{
		private LinkedListNode<T> _current_node;
		private readonly LinkedListNode<T> _start_node;

		public LinkListNodeIterator(LinkedList<T> list) : this(list.First) { }
		public LinkListNodeIterator(LinkedListNode<T> startNode)
			: this(startNode, 0)
		{ }
		private LinkListNodeIterator(LinkedListNode<T> startNode, int index)
			: base(startNode != null ? index : Int32.MaxValue, startNode != null ? startNode.Value : default(T))
		{
			_start_node = startNode;
			_current_node = startNode;
		}
		protected override NodeIterator<T> StartsAtCurrentCore(int currentIndex)
		{
			return new LinkListNodeIterator<T>(_current_node, currentIndex);
		}
		protected override NodeIterator<T> CopyResetedCore(int startIndex)
		{
			return new LinkListNodeIterator<T>(_start_node, startIndex);
		}

		protected sealed override bool MoveNextCore(Int32 nextIndex, ref T current)
		{
			// Past the last node the current node stays null, so further moves keep returning
			// false and current keeps its last value.
			if (_current_node != null)
				_current_node = _current_node.Next;

			return Moved(ref current);
		}
		protected sealed override bool ResetCore(Int32 startIndex, ref T current)
		{
			_current_node = _start_node;
			return Moved(ref current);
		}
		private Boolean Moved(ref T current)
		{
			if (_current_node != null)
				current = _current_node.Value;
			return _current_node != null;
		}
	}
}
