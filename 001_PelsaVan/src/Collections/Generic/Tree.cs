/*
 * Gives non-generic entry points that forward to Tree<T>.Create, and converts between trees and
 * flat records. CreateTrees turns records, each holding an ID and the IDs of its children, into
 * one lazy tree builder per record; all builders share one cache, so a node built through one is
 * returned again by the others, and cycles or unknown child IDs become Loop nodes. CreateData goes
 * the other way, keying each node by its structure and giving itemless nodes numeric labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PelsaVan.Analysis;
namespace PelsaVan.Collections.Generic {
    public static partial class Tree {
        /// <summary>
        /// Hides the object members inherited as statics from code completion; both only forward to
        /// object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB) {
            return object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) {
            return object.ReferenceEquals(objA, objB);
        }
        public static Tree<T> Create<T>(T item) {
            return Tree<T>.Create(item);
        }
        public static Tree<T> Create<T>(Tree<T> branchA, Tree<T> branchB) {
            return Tree<T>.Create(new Tree<T>[] { branchA, branchB });
        }
        public static Tree<T> Create<T>(IEnumerable<Tree<T>> branches) {
            return Tree<T>.Create(branches);
        }
        public static Tree<T> Create<T>(IEnumerable<Tree<T>> branches, T item) {
            return Tree<T>.Create(branches, item);
        }
        /// <summary>
        /// Each vector's Name is its ID and its elements are child IDs; the item stored at a node
        /// is that ID.
        /// </summary>
        public static IEnumerable<Func<Tree<string>>> CreateTrees(IEnumerable<IDataVector<string>> data) {
            var tree = CreateTrees<IDataVector<string>, string>(data,
                vec => vec.Name, // ID
                vec => vec, // SubID
                (_, id, __) => id);
            return tree;
        }
        public static IEnumerable<Func<Tree<TItem>>> CreateTrees<T, TItem>(
            IEnumerable<T> data,
            Func<T, string> idSelector,
            Func<T, IEnumerable<string>> subIDSelector,
            Func<T, string, Tree<TItem>[], TItem> itemSelector,
            Func<TItem, Tree<TItem>> treeSelector = null) {
            Checker.ArgumentNotNull(data, 1, null);
            Checker.ArgumentNotNull(idSelector, 1, null);
            Checker.ArgumentNotNull(subIDSelector, 1, null);
            Checker.ArgumentNotNull(itemSelector, 1, null);
            var records = data.Select(obj => new {
                Object = obj,
                ID = idSelector(obj),
                SubID = subIDSelector(obj).ToArray(),
            });
            var dict_data = records.ZipKey(obj => obj.ID).ToDictionary();
            // Every ID that is named only as a child reference gets an empty slot first. A child
            // ID with no record of its own will therefore hit an empty slot and become a Loop,
            // not a missing-key lookup.
            var dict_tree = dict_data.Values.SelectMany(obj => obj.SubID).Where(id => !dict_data.ContainsKey(id)).ZipValue(_ => null as Tree<TItem>).ToDictionary();
            Func<string, Tree<TItem>> factory = null;
            factory = (string a) => {
                Tree<TItem> result;
                if (dict_tree.TryGetValue(a, out result)) {
                    // A null slot means an unrecorded child or a record still being built higher
                    // in the recursion; the new Loop goes only into the local, so each such hit
                    // gets its own Loop.
                    return result ?? (result = new Tree<TItem>.Loop());
                }
                // The empty slot marks this record as being built.
                dict_tree[a] = null;
                // Children are built first, so itemSelector receives finished branch trees.
                var branch_list = dict_data[a].SubID.Select(factory).ToArray();
                result = itemSelector(dict_data[a].Object, a, branch_list).ToTree(treeSelector);
                // Caching the node here means later lookups of this ID return this same node.
                dict_tree[a] = result;
                if (branch_list.Length != 0) {
                    result.SetBranchEnumerable(branch_list);
                }
                return result;
            };
            // records is deferred, so enumerating this result runs idSelector and subIDSelector
            // again, while each Func builds only when called.
            var tree = records.Select(obj => new Func<Tree<TItem>>(() => factory(obj.ID)));
            return tree;
        }
        public static IEnumerable<IDataVector<string>> CreateData(IEnumerable<Tree<string>> trees) {
            Checker.ArgumentNotNull(trees, 1, null);
            Func<Tree<string>, string> Name = null;
            // Keys a node by its item, or empty text, followed by its branches' keys in
            // parentheses: a leaf "a" gives "a()", and an itemless node over leaves a and b gives
            // "(a()b())".
            Name = tree => (tree.HasItem ? tree.Item ?? "" : "") + "(" + string.Concat(tree.Branches.Select(Name)) + ")";
            // Covers the given trees and their direct branches; nodes without an item get null as
            // a mark to be numbered below.
            var dict = trees
                .Concat(trees.SelectMany(tree => tree.Branches))
                .Distinct()
                .ZipKey(Name)
                .SelectValues(tree => tree.HasItem ? tree.Item ?? "" : null)
                .ToDictionary();
            var i = 1;
            // Keys are copied first because values change during the loop. Each null becomes the
            // smallest unused number from i upward: with values "1", null, null, the first null
            // skips "1" and gets "2", the second gets "3".
            foreach (var item in dict.Keys.ToArray()) {
                if (dict[item] == null) {
                    for (; dict.Values.Contains(i.ToString()); ++i) ;
                    dict[item] = i++.ToString();
                }
            }
            // Each vector lists the labels of the tree's direct branches and is named by the
            // tree's own label.
            var data = trees
                .Where()
                .Select(
                    tree => DataCollections.ToDataVector(
                        tree.Branches.Select(t => dict[Name(t)]).ToArray(),
                        dict[Name(tree)]
                    )
                ).ToArray();
            return data;
        }
    }
}
