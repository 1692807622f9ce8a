using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
namespace PelsaVan.Collections.Generic {
    public static partial class Tree {
        /// <summary>
        /// The tree of an item: treeSelector's tree when given, else a node holding the item with
        /// no branches yet (branches can be attached later by SetBranchEnumerable).
        /// </summary>
        public static Tree<T> ToTree<T>(this T item, Func<T, Tree<T>> treeSelector = null) {
            return treeSelector != null ? treeSelector(item) : Tree<T>.Create(Enumerable.Empty<Tree<T>>(), item);
        }
    }
    public abstract partial class Tree<T> {
        /// <summary>
        /// Replaces the direct branches of this node, and makes this node their parent.
        /// </summary>
        internal virtual void SetBranchEnumerable(IEnumerable<Tree<T>> branches) {
            throw Checker.NotSupported(1);
        }
        /// <summary>
        /// A node that stands for a reference back to a node still being built: no item, no
        /// branches.
        /// </summary>
        internal sealed class Loop : Tree<T> {
            public sealed override bool HasItem { get { return false; } }
            public sealed override T Item { get { return default(T); } }
            public sealed override ReadOnlyVector<Tree<T>> Branches { get { return Tree<T>.__no_branches; } }
        }
        partial class Branching {
            internal sealed override void SetBranchEnumerable(IEnumerable<Tree<T>> branches) {
                this._branches = branches.Where().ToArray().ToReadOnlyVector();
                this.SetParent();
            }
        }
        partial class BranchingLeaf {
            internal sealed override void SetBranchEnumerable(IEnumerable<Tree<T>> branches) {
                this._branches = branches.Where().ToArray().ToReadOnlyVector();
                this.SetParent();
            }
        }
    }
}
