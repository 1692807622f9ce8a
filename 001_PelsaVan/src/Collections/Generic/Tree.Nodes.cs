/*
 * Three node kinds for Tree<T>: a leaf with an item and no branches, a branching node with
 * branches and no item, and a node with both. Each kind reports HasItem, Item and Branches. A node
 * without an item returns default(T), and leaves share one empty branch vector.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    public abstract partial class Tree<T> : PelsaVanCore.NonElement, IComposite<T>
    {
        sealed partial class Leaf : Tree<T>
        {
            private readonly T _item;
            internal Leaf(T item) { this._item = item; }

            public sealed override bool HasItem { get { return true; } }
            public sealed override T Item { get { return this._item; } }
            public sealed override ReadOnlyVector<Tree<T>> Branches { get { return Tree<T>.__no_branches; } }
        }
        sealed partial class Branching : Tree<T>
        {
            private ReadOnlyVector<Tree<T>> _branches;
            /// <summary>
            /// The branch sequence passes through Where() and is then copied into a new array, so
            /// later changes to the source sequence do not reach this node.
            /// </summary>
            internal Branching(IEnumerable<Tree<T>> branches) { this._branches = branches.Where().ToArray().ToReadOnlyVector(); }
            /// <summary>
            /// C# picks this overload over the enumerable one when an array is passed. Every entry
            /// must be non-null, or argument 3 is reported.
            /// </summary>
            internal Branching(Tree<T>[] branches)
            {
                foreach (var branch in branches)
                    Checker.ArgumentNotNull(branch, 3);
                this._branches = branches.ToReadOnlyVector();
            }

            public sealed override bool HasItem { get { return false; } }
            public sealed override T Item { get { return default(T); } }
            public sealed override ReadOnlyVector<Tree<T>> Branches { get { return this._branches; } }
        }
        sealed partial class BranchingLeaf : Tree<T>
        {
            private readonly T _item;
            private ReadOnlyVector<Tree<T>> _branches;
            internal BranchingLeaf(T item, IEnumerable<Tree<T>> branches)
            {
                this._item = item;
                this._branches = branches.Where().ToArray().ToReadOnlyVector();
            }

            public sealed override bool HasItem { get { return true; } }
            public sealed override T Item { get { return this._item; } }
            public sealed override ReadOnlyVector<Tree<T>> Branches { get { return this._branches; } }
        }
    }
}
