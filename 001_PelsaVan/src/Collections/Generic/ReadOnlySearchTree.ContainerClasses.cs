/*
 * Supplies the concrete node classes behind the abstract tree, layered so that each adds one piece
 * of state: the plain node stores its item, the counting node also fixes its subtree size, and the
 * comparer node also carries an IComparer<T>. Each layer overrides Create and CreateNull to build
 * its own type, so every node the add and remove code builds keeps the kind, count cache and
 * comparer of the node that built it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Collections.Generic
{
	partial class ReadOnlySearchTree<T>
	{
        [Serializable]
        private partial class ReadOnlySearchTreeImpl : ReadOnlySearchTree<T>
        {
            public sealed override T Item
            {
                get
                {
                    return this._item;
                }
            }

            /// <summary>
            /// The empty node: black, holding default(T) and no children.
            /// </summary>
            public ReadOnlySearchTreeImpl()
                : this(false, default(T), null, null)
            {
            }

            public ReadOnlySearchTreeImpl(bool red, T item, ReadOnlySearchTree<T> l, ReadOnlySearchTree<T> u)
                : base(red, l, u)
            {
                this._item = item;
            }

            /// <summary>
            /// The tree algorithms call this for every rebuilt node, so returning this type here
            /// keeps every later node plain.
            /// </summary>
            protected override ReadOnlySearchTree<T> Create(bool red, T item, ReadOnlySearchTree<T> l = null, ReadOnlySearchTree<T> u = null)
            {
                ReadOnlySearchTreeImpl readOnlySearchTree = new ReadOnlySearchTreeImpl(red, item, l, u);
                return readOnlySearchTree;
            }

            protected override ReadOnlySearchTree<T> CreateNull()
            {
                return new ReadOnlySearchTreeImpl();
            }
        }

        [Serializable]
        private partial class ReadOnlySearchTreeCountImpl : ReadOnlySearchTreeImpl
        {
            public sealed override int Count
            {
                get
                {
                    return this._count;
                }
            }

            /// <summary>
            /// The empty tree from CreateNull holds a placeholder item with count zero, so the
            /// first add replaces it with a one-node tree instead of inserting beside the
            /// placeholder; the placeholder is built black, so the new root is black too.
            /// </summary>
            public sealed override ReadOnlySearchTree<T> Add(T item)
            {
                if (this.Count == 0)
                {
                    return this.Create(this.Red, item, null, null);
                }
                return base.Add(item);
            }

            /// <summary>
            /// Count zero marks the empty tree, even though a node object with default(T) exists.
            /// </summary>
            public ReadOnlySearchTreeCountImpl()
                : base(false, default(T), null, null)
            {
                this._count = 0;
            }

            public ReadOnlySearchTreeCountImpl(bool red, T item, ReadOnlySearchTree<T> l = null, ReadOnlySearchTree<T> u = null)
				: base(red, item, l, u)
			{
                // The size is computed once, from the children's stored counts, so Count takes
                // constant time; a child of another node kind adds zero. Example: children of
                // counts 2 and 3 give 1 + 2 + 3 = 6.
                ReadOnlySearchTreeCountImpl lower = l as ReadOnlySearchTreeCountImpl;
                ReadOnlySearchTreeCountImpl upper = u as ReadOnlySearchTreeCountImpl;
				this._count = 1 + (lower == null ? 0 : lower.Count) + (upper == null ? 0 : upper.Count);
			}

            protected override ReadOnlySearchTree<T> Create(bool red, T item, ReadOnlySearchTree<T> l = null, ReadOnlySearchTree<T> u = null)
            {
                ReadOnlySearchTreeCountImpl readOnlySearchTree = new ReadOnlySearchTreeCountImpl(red, item, l, u);
                return readOnlySearchTree;
            }

            protected override ReadOnlySearchTree<T> CreateNull()
            {
                return new ReadOnlySearchTreeCountImpl();
            }

            internal override void AdditionalTest()
            {
                // Debug check that the stored count equals the value TestCount returns.
                Checker.StateTrue(this.TestCount() == this.Count);
            }

            public sealed override string ToString()
            {
                // Appends the count, e.g. "BlackNode:5(3)" for a black node holding 5 over three
                // nodes.
                return base.ToString() + "(" + this.Count + ")";
            }
        }

        [Serializable]
		private partial class ReadOnlySearchTreeComparerImpl : ReadOnlySearchTreeCountImpl, IWithComparer<T>
		{
            IComparer<T> IWithComparer<T>.Comparer
            {
                get
                {
                    return this._comparer;
                }
            }

			/// <summary>
			/// Builds the empty tree for this comparer; the parameterless counting constructor sets
			/// the count to zero.
			/// </summary>
			public ReadOnlySearchTreeComparerImpl(IComparer<T> comparer)
			{
				Checker.ArgumentNotNull<IComparer<T>>(comparer);
				this._comparer = comparer;
			}

			public ReadOnlySearchTreeComparerImpl(IComparer<T> comparer, bool red, T item, ReadOnlySearchTree<T> l = null, ReadOnlySearchTree<T> u = null) : base(red, item, l, u)
			{
				Checker.ArgumentNotNull<IComparer<T>>(comparer);
				this._comparer = comparer;
			}
			
            /// <summary>
            /// Replaces the default ordering, so Search, Add, Remove and FromArray on nodes of this
            /// kind order items by the stored comparer.
            /// </summary>
            public sealed override int Compare(T x, T y)
            {
                return this._comparer.Compare(x, y);
            }

			protected sealed override ReadOnlySearchTree<T> Create(bool red, T item, ReadOnlySearchTree<T> l = null, ReadOnlySearchTree<T> u = null)
			{
				// Passes the comparer on, so every node built during an add or remove shares it.
				ReadOnlySearchTreeComparerImpl readOnlySearchTree = new ReadOnlySearchTreeComparerImpl(this._comparer, red, item, l, u);
				return readOnlySearchTree;
			}

			protected sealed override ReadOnlySearchTree<T> CreateNull()
			{
				return new ReadOnlySearchTreeComparerImpl(this._comparer);
			}

			internal sealed override void AdditionalTest()
			{
				Checker.StateTrue(this._comparer != null);
			}
		}
    }

	partial class ReadOnlySearchTree<T>
	{
		partial class ReadOnlySearchTreeImpl
		{
			/// <summary>
			/// Readonly: a node's item never changes; replacing an equal item builds a new node.
			/// </summary>
			private readonly T _item;
		}

		partial class ReadOnlySearchTreeCountImpl
		{
			/// <summary>
			/// Fixed at construction; zero only for the empty tree.
			/// </summary>
			private readonly int _count;
		}

		partial class ReadOnlySearchTreeComparerImpl
		{
			private readonly IComparer<T> _comparer;
		}
	}
}
