/*
 * Builds trees from a flat list whose items name their children by ID. A memoized recursive
 * factory creates each node after its children. The result is a lazy sequence of functions, one
 * per input item, each of which builds or reuses that item's tree when called. All the returned
 * functions share one cache, so a child referenced twice becomes a single shared Tree instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
namespace PelsaVan.Collections.Generic
{
	public static class Tree
	{
		#region GetTreeCreator<string, T, TItem>
		public static IEnumerable<Func<Tree<TItem>>> GetTreeCreator<T, TItem>(IEnumerable<T> objList, Func<T, string> idSelector, Func<T, IEnumerable<string>> subIDSelector, Func<T, string, Tree<TItem>[], TItem> itemSelector, Func<TItem, Tree<TItem>> treeSelector)
		{
			// Duplicate IDs make ToDictionary throw, and sub-ID references must not form a cycle,
			// since a node is cached only after its children are built.
			var dict_data = objList
				.Select(obj => new { Obj = obj, ID = idSelector(obj), SubID = subIDSelector(obj).ToArray() })
				.ToDictionary(d => d.ID);
			var dict_tree = dict_data.Values.ToDictionary(d => d.ID, d => default(Tree<TItem>));

			// Declared first as null so the lambda can call itself through this variable.
			Func<string, Tree<TItem>> factory = null;

			factory = (id) =>
			{
				// A sub-ID missing from the input has no entry in dict_tree until built, since it
				// holds only input IDs; the else branch below is reached only for such IDs.
				if (dict_tree.ContainsKey(id) && dict_tree[id] != null)
					return dict_tree[id];

				Tree<TItem>[] branches_ary = null;
				TItem item;
				if (dict_data.ContainsKey(id))
				{
					var obj = dict_data[id].Obj;
					var subIDs = dict_data[id].SubID;

					branches_ary = subIDs.Select(subID => factory(subID)).ToArray();
					item = itemSelector(obj, id, branches_ary);
				}
				else
					item = itemSelector(default(T), id, TypeInference.ToEmpty(branches_ary).ToArray());

				// When treeSelector is given, Create is bypassed and the branches reach the tree
				// only through item.
				var tree = treeSelector != null ? treeSelector(item) : Create(branches_ary, item);
				dict_tree[id] = tree;

				return tree;
			};

			return dict_data.Values.Select(obj => TypeInference.Func<Tree<TItem>>(() => factory(obj.ID)));
		}
		#endregion

		#region Create//:TreeElem[]<T>
		/// <summary>//TreeElem
		/// </summary>
		public static Tree<TItem> Create<TItem>(IEnumerable<Tree<TItem>> branchesEnum, TItem item)
		{
			return new Tree<TItem>(branchesEnum, item);
		}

		/// <summary>//TreeLeaf
		/// </summary>
		public static Tree<TItem> Create<TItem>(TItem item)
		{
			return new Tree<TItem>(item);
		}

		/// <summary>//TreeLeaf
		/// </summary>
		public static Tree<TItem> CreateEmpty<TItem>()
		{
			return new Tree<TItem>();
		}
		#endregion
	}
}
