/*
 * Defines the abstract node of a generic tree, where a node may carry an item and holds a
 * read-only vector of branches; the internal Create overloads build Leaf, Branching and
 * BranchingLeaf nodes. The branching overloads point each branch back to the new node through
 * SetParent, so Parent is set only once a node is placed under another, and a node made from an
 * item alone starts with no parent. AllBranches, Items and LeafItems walk the branches
 * recursively, and DivideTo uses those walks to cut the tree into a set of subtrees by repeatedly
 * splitting the highest-priority node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PelsaVan.ComponentModel;
namespace PelsaVan.Collections.Generic {
    public abstract partial class Tree<T> : PelsaVanCore.NonElement, IComposite<T> {
        static Tree() {
            // Runs once per closed type Tree<T>, so every node of the same T shares one empty
            // branch vector.
            __no_branches = new ReadOnlyVector<Tree<T>>(new Tree<T>[] { });
        }
        private Tree<T> _parent = null;
        private static readonly ReadOnlyVector<Tree<T>> __no_branches;
        /// <summary>
        /// The direct branches of this node.
        /// </summary>
        public abstract ReadOnlyVector<Tree<T>> Branches {
            get;
        }
        public abstract bool HasItem {
            get;
        }
        public abstract T Item {
            get;
        }
        public double Width {
            get;
            set;
        }
        private Tree() {
            // Width starts as NaN rather than zero until a caller sets it.
            Width = double.NaN;
        }
        T IComposite<T>.CompositeBase {
            get { return this.Item; }
        }
        public sealed override string ToString() {
            // A null item prints as "null"; the method is sealed, so every node kind prints only
            // its item and never its branches.
            var result = this.Item == null ? "null" : this.Item.ToString();
            return result;
        }
        internal static Tree<T> Create(T item) {
            var tree = new Leaf(item);
            return tree;
        }
        internal static Tree<T> Create(params Tree<T>[] branches) {
            Checker.ArgumentNotNull(branches, 1, null);
            var tree = new Branching(branches);
            // SetParent returns the node itself, so the node is handed back only after each branch
            // points to it.
            return tree.SetParent();
        }
        internal static Tree<T> Create(IEnumerable<Tree<T>> branches) {
            Checker.ArgumentNotNull(branches, 1, null);
            var tree = new Branching(branches);
            return tree.SetParent();
        }
        internal static Tree<T> Create(IEnumerable<Tree<T>> branches, T item) {
            Checker.ArgumentNotNull(branches, 1, null);
            var tree = new BranchingLeaf(item, branches);
            return tree.SetParent();
        }
        private Tree<T> SetParent() {
            foreach (var sub in this.Branches) {
                // A branch passed to a second Create is overwritten here, so Parent reflects the
                // latest Create that took it.
                sub._parent = this;
            }
            return this;
        }
        public Tree<T> Parent {
            get {
                return this._parent;
            }
        }
        public IEnumerable<Tree<T>> AllBranches {
            get {
                // Yields this node together with every descendant reached through Branches; a node
                // with no branches yields only itself, so a leaf counts as 1.
                var allBranches = this.Branches.SelectMany(sub => sub.AllBranches).ConcatInFirst(new[] { this });
                return allBranches;
            }
        }
        public IEnumerable<T> Items {
            get {
                if (this.Branches.Count == 0) {
                    // A node with no branches yields its item once, or nothing when HasItem is
                    // false.
                    return TypeInference.Cache(this.Item).Repeat(this.HasItem ? 1 : 0);
                } else {
                    var result = this.Branches.SelectMany(b => b.Items);
                    if (this.HasItem) {
                        result = result.ConcatInFirst(new[] { this.Item });
                    }
                    return result;
                }
            }
        }
        public IEnumerable<T> LeafItems {
            get {
                if (this.Branches.Count == 0) {
                    return TypeInference.Cache(this.Item).Repeat(this.HasItem ? 1 : 0);
                } else {
                    var result = this.Branches.SelectMany(b => b.LeafItems);
                    return result;
                }
            }
        }
        /// <summary>
        /// Splits until at least count subtrees are held or no held node has branches, then returns
        /// them in AllBranches order. With the default priority, a root over two leaves scores 3
        /// and each leaf 1; for count 2 the root is removed and replaced by both leaves. A split
        /// adds all of a node's branches, so the result can hold more than count trees.
        /// </summary>
        public Tree<T>[] DivideTo(int count, Func<Tree<T>, double> priority = null, Predicate<Tree<T>> divideWhile = null, Queue<Tree<T>> dividedTree = null) {
            priority = priority ?? (tree => tree.AllBranches.Count());
            var trees = TypeInference.Cache(this).Repeat(1).ZipValue(priority).ToDictionary();
            while (trees.Count < count) {
                // Only nodes with branches can split, so the top nodes are taken among them.
                var selected = trees.Where(pair => pair.Key.Branches.Count > 0).MaxBy(pair => pair.Value).ToArrayCast();
                // When no remaining node has branches, nothing can split further, so the loop ends.
                if (selected.Length == 0) {
                    break;
                }
                // divideWhile is checked only against the first selected node; a false answer
                // stops before anything in this round is split.
                if (divideWhile != null && !divideWhile(selected[0].Key)) {
                    break;
                }
                foreach (var maxKey in selected.SelectKey()) {
                    if (maxKey.Branches.Count == 0) continue;
                    trees.Remove(maxKey);
                    if (dividedTree != null) {
                        // dividedTree receives each split node in the order it was split.
                        dividedTree.Enqueue(maxKey);
                    }
                    foreach (var branch in maxKey.Branches) {
                        trees.Add(branch, priority(branch));
                    }
                }
            }
            // Maps each node to its position in AllBranches, so the result follows that walk
            // rather than the order in which nodes entered trees.
            var order = this.AllBranches.Indexed().ZipKey(index => index.Element).SelectValues(index => index.Index).ToDictionary();
            var result = trees.OrderBy(pair => order[pair.Key]).SelectKey().ToArray();
            return result;
        }
    }
}
