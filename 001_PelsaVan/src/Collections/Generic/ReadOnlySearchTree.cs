/*
 * Implements an immutable red-black search tree in which every node is itself a tree: the fields
 * are readonly, so Add, Remove and AddRange never change a node but return a new root that shares
 * untouched subtrees with the old one. Every new node comes from the virtual Create, so node kind,
 * stored count and comparer carry over. Insertion walks down through AddToBlack0 and
 * AddToBlackSearchChild0, which hand back the pieces of each rebuilt node plus its color, and turn
 * a black node and its red child into two black halves under a middle item when the insert lands
 * below the red child. Removal walks down through SearchAndRemove0, replaces a found inner node by
 * its in-order neighbor, and repairs a lost black level on the way up in
 * BalanceBlackAndCreateParent0. The methods without the 0 suffix do the same work with a mirror
 * flag that swaps the roles of Lower and Upper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PelsaVan;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Collections.Generic
{
    [Serializable]
	public abstract partial class ReadOnlySearchTree<T> : NonElement, IComparer<T>, IDimension<T>, IDimension, IEnumerable<T>, IEnumerable
	{
        /// <summary>
        /// Yields the three private concrete node types, which cannot be named outside this class,
        /// for callers that must list the runtime types of nodes.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(ReadOnlySearchTreeImpl);
            yield return typeof(ReadOnlySearchTreeCountImpl);
            yield return typeof(ReadOnlySearchTreeComparerImpl);
        }

		/// <summary>
		/// A null child counts as black.
		/// </summary>
		internal static bool IsRed(ReadOnlySearchTree<T> tree)
		{
			return tree != null && tree.Red;
		}

		/// <summary>
		/// With mirror set the two sides swap, so one body of code serves both search directions;
		/// GetUpper and GetMax follow the same rule.
		/// </summary>
		private static ReadOnlySearchTree<T> GetLower(ReadOnlySearchTree<T> tree, bool mirror)
		{
			if (!mirror)
			{
				return tree.Lower;
			}
			return tree.Upper;
		}

		private static ReadOnlySearchTree<T> GetUpper(ReadOnlySearchTree<T> tree, bool mirror)
		{
			if (!mirror)
			{
				return tree.Upper;
			}
			return tree.Lower;
		}

		private static T GetMax(ReadOnlySearchTree<T> tree, bool mirror)
		{
			// The far end on the mirrored upper side: the smallest item when mirrored, else the
			// largest.
			return (mirror ? tree.MinNode : tree.MaxNode).Item;
		}

		/// <summary>
		/// Mirrored construction puts l and u on the opposite sides, undoing the swap made when
		/// they were read through GetLower and GetUpper.
		/// </summary>
		private ReadOnlySearchTree<T> Create(bool mirror, bool red, T item, ReadOnlySearchTree<T> l, ReadOnlySearchTree<T> u)
		{
			ReadOnlySearchTree<T> readOnlySearchTree = (mirror ? this.Create(red, item, u, l) : this.Create(red, item, l, u));
			return readOnlySearchTree;
		}

        /// <summary>
        /// Default ordering, used by every descent and check; the comparer node kind overrides it.
        /// </summary>
        public virtual int Compare(T x, T y)
        {
            return OperationInfo<T>.Info.Compare(x, y);
        }

        /// <summary>
        /// Rebuilds a whole tree from items in one pass instead of adding them one by one; null
        /// input gives null, and an empty array also gives null through FromArrayCore.
        /// </summary>
        protected ReadOnlySearchTree<T> FromArray(T[] array)
        {
            if (array == null)
            {
                return null;
            }
            // FromArrayCore relies on the array being in Compare order; this node is passed as the
            // comparer.
            TypeInference.Sort<T>(array, this);
            // level drops by one per depth and decides which depths are red.
            int level = BitLogic.Log2(array.Length);
            ReadOnlySearchTree<T> readOnlySearchTree = this.FromArrayCore(array, 0, array.Length, level);
            return readOnlySearchTree;
        }

        /// <summary>
        /// Takes the middle element of the range as the subtree root and builds both halves
        /// recursively, so the result is height-balanced; equal items stay separate nodes. Example:
        /// length 4 from start 0 gives num 2, a lower half of elements 0 and 1, root element 2 and
        /// an upper half of element 3 alone, since length2 = 4 - 1 - 2 = 1.
        /// </summary>
        private ReadOnlySearchTree<T> FromArrayCore(T[] array, int start, int length, int level)
        {
            if (length == 0)
            {
                return null;
            }
            if (length == 1)
            {
                // Nodes whose level is a multiple of three are red, all others black.
                return this.Create(level % 3 == 0, array[start], null, null);
            }
            int num = length / 2;
            int length2 = length - 1 - num;
            ReadOnlySearchTree<T> lower = this.FromArrayCore(array, start, num, level - 1);
            ReadOnlySearchTree<T> upper = this.FromArrayCore(array, start + num + 1, length2, level - 1);
            return this.Create(level % 3 == 0, array[start + num], lower, upper);
        }

		/// <summary>
		/// Entry of insertion: the root is rebuilt from the pieces AddToBlack0 returns and is
		/// always made black, so a red middle pushed up by a split becomes the new black root; the
		/// returned color is dropped for that reason.
		/// </summary>
		internal ReadOnlySearchTree<T> AddCore(ReadOnlySearchTree<T> self, T item)
		{
            T item2;
            ReadOnlySearchTree<T> lower;
            ReadOnlySearchTree<T> upper;
            AddToBlack0(self, item, out item2, out lower, out upper);
            return this.Create(false, item2, lower, upper);
		}

        /// <summary>
        /// Inserts into the subtree at self and returns the item and children the rebuilt self
        /// should get rather than a node, so the caller chooses the color; the bool is that color.
        /// An equal item replaces the stored one and keeps the children, so duplicates never add
        /// nodes, and an empty slot on the search side gets a red leaf.
        /// </summary>
        private bool AddToBlack0(ReadOnlySearchTree<T> self, T item, out T newItem, out ReadOnlySearchTree<T> newLower, out ReadOnlySearchTree<T> newUpper)
        {
            newItem = self.Item;
            newLower = self.Lower;
            newUpper = self.Upper;
            int num = Compare(item, self.Item);
            if (num == 0)
            {
                newItem = item;
            }
            else if (num < 0)
            {
                if (self.Lower == null)
                {
                    newLower = this.Create(true, item, null, null);
                }
                else
                {
                    // A child exists, so AddToBlackSearchChild0 takes over and looks one level
                    // further to handle a red child.
                    return this.AddToBlackSearchChild0(self, item, true, out newItem, out newLower, out newUpper);
                }
            }
            else if (self.Upper == null)
            {
                newUpper = this.Create(true, item, null, null);
            }
            else
            {
                return this.AddToBlackSearchChild0(self, item, false, out newItem, out newLower, out newUpper);
            }
            return self.Red;
        }

        /// <summary>
        /// Inserts below the child of self on the chosen side. A black child is rebuilt recursively
        /// and false is returned, so self stays black. A red child forms a group with self; the
        /// item goes into the matching grandchild, and if that grandchild is missing or splits, the
        /// three items and four subtrees are rearranged into two black nodes under a middle item
        /// and true is returned, asking the caller to make that middle red.
        /// </summary>
        private bool AddToBlackSearchChild0(ReadOnlySearchTree<T> self, T item, bool searchLowerChild, out T newItem, out ReadOnlySearchTree<T> newLower, out ReadOnlySearchTree<T> newUpper)
        {
            ReadOnlySearchTree<T> readOnlySearchTree = searchLowerChild ? self.Lower : self.Upper;
            int num = Compare(item, readOnlySearchTree.Item);
            if (num == 0)
            {
                // Equal to the child: only the child's item is replaced; color and shape stay the
                // same.
                ReadOnlySearchTree<T> readOnlySearchTree2 = this.Create(readOnlySearchTree.Red, item, readOnlySearchTree.Lower, readOnlySearchTree.Upper);
                if (searchLowerChild)
                {
                    newLower = readOnlySearchTree2;
                    newUpper = self.Upper;
                }
                else
                {
                    newLower = self.Lower;
                    newUpper = readOnlySearchTree2;
                }
                newItem = self.Item;
                return self.Red;
            }
            // Black child: the same step repeats one level down, with a red leaf when its
            // search-side slot is empty.
            if (!readOnlySearchTree.Red)
            {
                bool red = readOnlySearchTree.Red;
                T item2;
                ReadOnlySearchTree<T> lower;
                ReadOnlySearchTree<T> upper;
                if (num <= 0)
                {
                    if (readOnlySearchTree.Lower == null)
                    {
                        lower = this.Create(true, item, null, null);
                        upper = readOnlySearchTree.Upper;
                        item2 = readOnlySearchTree.Item;
                    }
                    else
                    {
                        red = this.AddToBlackSearchChild0(readOnlySearchTree, item, true, out item2, out lower, out upper);
                    }
                }
                else if (readOnlySearchTree.Upper == null)
                {
                    lower = readOnlySearchTree.Lower;
                    upper = this.Create(true, item, null, null);
                    item2 = readOnlySearchTree.Item;
                }
                else
                {
                    red = this.AddToBlackSearchChild0(readOnlySearchTree, item, false, out item2, out lower, out upper);
                }
                // The rebuilt child takes the color reported by the recursive call, or stays black
                // when a leaf was attached.
                ReadOnlySearchTree<T> readOnlySearchTree3 = this.Create(red, item2, lower, upper);
                if (searchLowerChild)
                {
                    newLower = readOnlySearchTree3;
                    newUpper = self.Upper;
                }
                else
                {
                    newLower = self.Lower;
                    newUpper = readOnlySearchTree3;
                }
                newItem = self.Item;
                return false;
            }
            T item3;
            T item4;
            ReadOnlySearchTree<T> lower2;
            ReadOnlySearchTree<T> middle;
            ReadOnlySearchTree<T> upper2;
            // Red child: the insert continues in its grandchild through AddToBlack0, or the new
            // item itself becomes the third item when that slot is empty.
            if (num <= 0)
            {
                item4 = readOnlySearchTree.Item;
                upper2 = readOnlySearchTree.Upper;
                if (readOnlySearchTree.Lower == null)
                {
                    item3 = item;
                    lower2 = null;
                    middle = null;
                }
                else
                {
                    bool flag = this.AddToBlack0(readOnlySearchTree.Lower, item, out item3, out lower2, out middle);
                    // No split below: the grandchild is rebuilt black under the still-red child
                    // and no color above changes.
                    if (!flag)
                    {
                        ReadOnlySearchTree<T> readOnlySearchTree4 = this.Create(readOnlySearchTree.Red, readOnlySearchTree.Item, this.Create(false, item3, lower2, middle), readOnlySearchTree.Upper);
                        newItem = self.Item;
                        newLower = (searchLowerChild ? readOnlySearchTree4 : self.Lower);
                        newUpper = (searchLowerChild ? self.Upper : readOnlySearchTree4);
                        return self.Red;
                    }
                }
            }
            else
            {
                item3 = readOnlySearchTree.Item;
                lower2 = readOnlySearchTree.Lower;
                if (readOnlySearchTree.Upper == null)
                {
                    item4 = item;
                    middle = null;
                    upper2 = null;
                }
                else
                {
                    // Mirror of the lower branch for a search into the red child's upper subtree.
                    bool flag2 = this.AddToBlack0(readOnlySearchTree.Upper, item, out item4, out middle, out upper2);
                    if (!flag2)
                    {
                        ReadOnlySearchTree<T> readOnlySearchTree6 = this.Create(readOnlySearchTree.Red, readOnlySearchTree.Item, readOnlySearchTree.Lower, this.Create(false, item4, middle, upper2));
                        newItem = self.Item;
                        newLower = (searchLowerChild ? readOnlySearchTree6 : self.Lower);
                        newUpper = (searchLowerChild ? self.Upper : readOnlySearchTree6);
                        return self.Red;
                    }
                }
            }
            // Split: left to right the pieces are lower5, item5, upper5, newItem, lower6, item6,
            // upper6, which keeps key order. Example for a lower search with no grandchild: the
            // new item becomes the lower black leaf, the red child's item moves up as newItem, and
            // self's item heads the upper half over the child's upper subtree and self's upper
            // subtree.
            ReadOnlySearchTree<T> lower5;
            ReadOnlySearchTree<T> upper5;
            ReadOnlySearchTree<T> lower6;
            ReadOnlySearchTree<T> upper6;
            T item5;
            T item6;
            if (searchLowerChild)
            {
                lower5 = lower2;
                upper5 = middle;
                lower6 = upper2;
                upper6 = self.Upper;
                item5 = item3;
                newItem = item4;
                item6 = self.Item;
            }
            else
            {
                lower5 = self.Lower;
                upper5 = lower2;
                lower6 = middle;
                upper6 = upper2;
                item5 = self.Item;
                newItem = item3;
                item6 = item4;
            }
            newLower = this.Create(false, item5, lower5, upper5);
            newUpper = this.Create(false, item6, lower6, upper6);
            return true;
        }

        /// <summary>
        /// Mirror form of AddToBlack0: the body is written for the lower side, flag records that
        /// the search goes upward, and the outputs are swapped back at the end.
        /// </summary>
        private bool AddToBlack(ReadOnlySearchTree<T> self, T item, out T newItem, out ReadOnlySearchTree<T> newLower, out ReadOnlySearchTree<T> newUpper)
		{
			bool result;
            bool flag = false;
            int num = Compare(item, self.Item);
			if (num == 0)
			{
				newItem = item;
				newLower = ReadOnlySearchTree<T>.GetLower(self, flag);
				newUpper = ReadOnlySearchTree<T>.GetUpper(self, flag);
				result = self.Red;
			}
			else
			{
				bool flag2 = num < 0;
				flag = !flag2;
				ReadOnlySearchTree<T> lower = ReadOnlySearchTree<T>.GetLower(self, flag);
				if (lower == null)
				{
					newItem = self.Item;
					newLower = this.Create(true, item, null, null);
					newUpper = ReadOnlySearchTree<T>.GetUpper(self, flag);
					result = self.Red;
				}
				else
				{
					result = this.AddToBlackSearchChild(self, item, flag2, out newItem, out newLower, out newUpper);
					// AddToBlackSearchChild handles its own orientation, so no swap is done here.
					flag = false;
				}
			}
			if (flag)
			{
				TypeInference.Swap<ReadOnlySearchTree<T>>(ref newLower, ref newUpper);
			}
			return result;
		}

		/// <summary>
		/// Mirror form of AddToBlackSearchChild0: lower is the child on the search side whichever
		/// real side that is, and the outputs are swapped back at the end when flag is still set.
		/// </summary>
		private bool AddToBlackSearchChild(ReadOnlySearchTree<T> self, T item, bool searchLowerChild, out T newItem, out ReadOnlySearchTree<T> newLower, out ReadOnlySearchTree<T> newUpper)
		{
            bool result;
            bool flag = !searchLowerChild;
			ReadOnlySearchTree<T> lower = ReadOnlySearchTree<T>.GetLower(self, flag);
            int num = Compare(item, lower.Item);
			if (num == 0)
			{
				ReadOnlySearchTree<T> readOnlySearchTree = this.Create(lower.Red, item, lower.Lower, lower.Upper);
				newLower = readOnlySearchTree;
				newUpper = ReadOnlySearchTree<T>.GetUpper(self, flag);
				newItem = self.Item;
				result = self.Red;
			}
			else if (!lower.Red)
			{
				bool flag2 = num < 0;
                bool flag3 = !flag2;
                ReadOnlySearchTree<T> readOnlySearchTree2;
				// Empty slot in a black child: a red leaf goes on the search side, placed by the
				// mirrored Create.
				if (ReadOnlySearchTree<T>.GetLower(lower, flag3) == null)
				{
					readOnlySearchTree2 = this.Create(flag3, lower.Red, lower.Item, this.Create(true, item, null, null), ReadOnlySearchTree<T>.GetUpper(lower, flag3));
				}
				else
				{
                    T item2;
                    ReadOnlySearchTree<T> lower2;
                    ReadOnlySearchTree<T> upper;
					bool flag5 = this.AddToBlackSearchChild(lower, item, flag2, out item2, out lower2, out upper);
					readOnlySearchTree2 = this.Create(flag5, item2, lower2, upper);
				}
				newLower = readOnlySearchTree2;
				newUpper = ReadOnlySearchTree<T>.GetUpper(self, flag);
				newItem = self.Item;
				result = false;
			}
			else
			{
                ReadOnlySearchTree<T> upper2 = ReadOnlySearchTree<T>.GetUpper(self, flag);
				bool flag2 = num < 0;
				bool flag6 = !flag2;
				ReadOnlySearchTree<T> upper3 = ReadOnlySearchTree<T>.GetUpper(lower, flag6);
				ReadOnlySearchTree<T> lower3 = ReadOnlySearchTree<T>.GetLower(lower, flag6);
                T item3;
                ReadOnlySearchTree<T> lower4;
                ReadOnlySearchTree<T> upper4;
				if (lower3 == null)
				{
					item3 = item;
					lower4 = null;
					upper4 = null;
				}
				else
				{
					bool flag7 = this.AddToBlack(lower3, item, out item3, out lower4, out upper4);
					// When the red child's grandchild exists and the red child's sibling is also
					// red, the colors flip instead of rotating: child and sibling are rebuilt
					// black and self reports red; with no split and a black sibling the child
					// stays red.
					bool flag8 = ReadOnlySearchTree<T>.IsRed(upper2);
					if (!flag7 || flag8)
					{
						newLower = this.Create(flag6, !flag8 && lower.Red, lower.Item, this.Create(flag7, item3, lower4, upper4), upper3);
						newUpper = (flag8 ? this.Create(false, upper2.Item, upper2.Lower, upper2.Upper) : upper2);
						newItem = self.Item;
						result = (flag8 || self.Red);
						if (flag)
						{
							TypeInference.Swap<ReadOnlySearchTree<T>>(ref newLower, ref newUpper);
						}
						return result;
					}
				}
                // Rotation: the swaps below bring the three items and four subtrees into key order
                // for each mirror combination. Example with both flags false: the lower half is
                // the split grandchild, the middle is the red child's item, and the upper half is
                // self's item over the child's upper subtree and self's upper subtree.
                T item4 = lower.Item;
				ReadOnlySearchTree<T> readOnlySearchTree3 = upper3;
				if (flag6)
				{
					ReadOnlySearchTree<T> readOnlySearchTree5 = readOnlySearchTree3;
					readOnlySearchTree3 = upper4;
					upper4 = lower4;
					lower4 = readOnlySearchTree5;
					TypeInference.Swap<T>(ref item4, ref item3);
				}
                T item6 = self.Item;
				ReadOnlySearchTree<T> readOnlySearchTree4 = upper2;
				if (flag)
				{
					ReadOnlySearchTree<T> readOnlySearchTree6 = readOnlySearchTree4;
					readOnlySearchTree4 = readOnlySearchTree3;
					readOnlySearchTree3 = upper4;
					upper4 = lower4;
					lower4 = readOnlySearchTree6;
					T item7 = item6;
					item6 = item4;
					item4 = item3;
					item3 = item7;
					// The rearrangement already accounts for the mirror, so the final swap is
					// skipped.
					flag = false;
				}
				newLower = this.Create(false, item3, lower4, upper4);
				newUpper = this.Create(false, item6, readOnlySearchTree3, readOnlySearchTree4);
				newItem = item4;
				result = true;
			}
			if (flag)
			{
				TypeInference.Swap<ReadOnlySearchTree<T>>(ref newLower, ref newUpper);
			}
			return result;
		}

		/// <summary>
		/// Returns the new root, or null when no equal item is found or the only node was removed;
		/// Remove tells these apart. A lost black level reported at the root is dropped, since it
		/// shortens every root path alike.
		/// </summary>
		internal ReadOnlySearchTree<T> RemoveCore(ReadOnlySearchTree<T> self, T item)
		{
            bool flag;
            ReadOnlySearchTree<T> readOnlySearchTree = SearchAndRemove0(self, (ReadOnlySearchTree<T> i) => Compare(item, i.Item), out flag);
			return readOnlySearchTree;
		}

		/// <summary>
		/// Steering functions for the remove search: IsMax says go upper until a node has no upper
		/// child, which then counts as the match, and IsMin does the same toward the lower side, so
		/// the same code removes a subtree's largest or smallest node.
		/// </summary>
		private static int IsMax(ReadOnlySearchTree<T> node)
		{
			if (node.Upper == null)
			{
				return 0;
			}
			return 1;
		}

		private static int IsMin(ReadOnlySearchTree<T> node)
		{
			if (node.Lower == null)
			{
				return 0;
			}
			return -1;
		}

        /// <summary>
        /// Start of a removal walk: on a match at self, self is removed with its own color standing
        /// in for a parent color.
        /// </summary>
        private ReadOnlySearchTree<T> SearchAndRemove0(ReadOnlySearchTree<T> self, Func<ReadOnlySearchTree<T>, int> compare, out bool lackOfBlack)
        {
            int num = compare(self);
            if (num != 0)
            {
                ReadOnlySearchTree<T> readOnlySearchTree = this.SearchAndRemove0(self, compare, num < 0, out lackOfBlack);
                return readOnlySearchTree;
            }
            ReadOnlySearchTree<T> readOnlySearchTree2 = this.RemoveSelf0(self, self.Red, out lackOfBlack);
            return readOnlySearchTree2;
        }

        /// <summary>
        /// Removes from the child on one side of self and rebuilds self. Null means not found: it
        /// is returned when the child is missing and passed up unchanged, since a successful
        /// rebuild always returns a node. lackOfBlack reports that the returned subtree has one
        /// black node fewer on its paths than before.
        /// </summary>
        private ReadOnlySearchTree<T> SearchAndRemove0(ReadOnlySearchTree<T> self, Func<ReadOnlySearchTree<T>, int> compare, bool searchInLower, out bool lackOfBlack)
        {
            ReadOnlySearchTree<T> readOnlySearchTree = searchInLower ? self.Lower : self.Upper;
            if (readOnlySearchTree == null)
            {
                lackOfBlack = false;
                return null;
            }
            int num = compare(readOnlySearchTree);
            ReadOnlySearchTree<T> readOnlySearchTree3;
            if (num != 0)
            {
                ReadOnlySearchTree<T> readOnlySearchTree2 = this.SearchAndRemove0(readOnlySearchTree, compare, num < 0, out lackOfBlack);
                if (readOnlySearchTree2 == null)
                {
                    return null;
                }
                readOnlySearchTree3 = readOnlySearchTree2;
            }
            else
            {
                // A match in the child: RemoveSelf0 gets the parent's color, not the child's.
                readOnlySearchTree3 = this.RemoveSelf0(readOnlySearchTree, self.Red, out lackOfBlack);
            }
            // The sibling on the other side is passed in so a lost black level can be repaired
            // here.
            ReadOnlySearchTree<T> readOnlySearchTree4 = this.BalanceBlackAndCreateParent0(self.Item, self.Red, readOnlySearchTree3, searchInLower ? self.Upper : self.Lower, searchInLower, ref lackOfBlack);
            return readOnlySearchTree4;
        }

        /// <summary>
        /// Removes self from its subtree. When rootIsRed is false, a node with at most one child is
        /// spliced out and its other child takes its place, leaving a deficit only if self was
        /// black. Otherwise a leaf vanishes, and an inner node takes its in-order neighbor: the
        /// smallest item of its upper subtree when it has no lower one, else the largest of its
        /// lower subtree, removed from there first.
        /// </summary>
        private ReadOnlySearchTree<T> RemoveSelf0(ReadOnlySearchTree<T> self, bool rootIsRed, out bool lackOfBlack)
        {
            if (!rootIsRed)
            {
                lackOfBlack = !self.Red;
                if (self.Lower == null)
                {
                    return self.Upper;
                }
                if (self.Upper == null)
                {
                    return self.Lower;
                }
            }
            if (self.Lower == null)
            {
                if (self.Upper == null)
                {
                    lackOfBlack = !self.Red;
                    return null;
                }
                ReadOnlySearchTree<T> readOnlySearchTree = this.SearchAndRemove0(self.Upper, new Func<ReadOnlySearchTree<T>, int>(ReadOnlySearchTree<T>.IsMin), out lackOfBlack);
                // MinNode is read on the old subtree after the removal call; nodes are immutable,
                // so it still holds the item that was taken out.
                ReadOnlySearchTree<T> readOnlySearchTree2 = this.BalanceBlackAndCreateParent0(self.Upper.MinNode.Item, self.Red, readOnlySearchTree, self.Lower, false, ref lackOfBlack);
                return readOnlySearchTree2;
            }
            else
            {
                ReadOnlySearchTree<T> readOnlySearchTree3 = this.SearchAndRemove0(self.Lower, new Func<ReadOnlySearchTree<T>, int>(ReadOnlySearchTree<T>.IsMax), out lackOfBlack);
                ReadOnlySearchTree<T> readOnlySearchTree4 = this.BalanceBlackAndCreateParent0(self.Lower.MaxNode.Item, self.Red, readOnlySearchTree3, self.Upper, true, ref lackOfBlack);
                return readOnlySearchTree4;
            }
        }

        /// <summary>
        /// Builds the parent of mayLackOfBlack and other, with mayLackOfBlack on the lower side
        /// when lowerMayLack. With no deficit this is a plain rebuild. Otherwise a red sibling is
        /// rotated up and made black and the repair repeats one level down under a red parent; a
        /// black sibling with a red child lends a node and the deficit ends; a black sibling with
        /// black children turns red, the parent turns black, and the deficit goes on up only if the
        /// parent was already black.
        /// </summary>
        private ReadOnlySearchTree<T> BalanceBlackAndCreateParent0(T parentItem, bool parentIsRed, ReadOnlySearchTree<T> mayLackOfBlack, ReadOnlySearchTree<T> other, bool lowerMayLack, ref bool lackOfBlack)
        {
			if (lackOfBlack)
			{
				if (ReadOnlySearchTree<T>.IsRed(other))
				{
					if (lowerMayLack)
					{
						return this.Create(false, other.Item, this.BalanceBlackAndCreateParent0(parentItem, true, mayLackOfBlack, other.Lower, lowerMayLack, ref lackOfBlack), other.Upper);
					}
					return this.Create(false, other.Item, other.Lower, this.BalanceBlackAndCreateParent0(parentItem, true, mayLackOfBlack, other.Upper, lowerMayLack, ref lackOfBlack));
				}
				else
				{
                    ReadOnlySearchTree<T> readOnlySearchTree = lowerMayLack ? other.Lower : other.Upper;
                    ReadOnlySearchTree<T> readOnlySearchTree2 = lowerMayLack ? other.Upper : other.Lower;
					if (ReadOnlySearchTree<T>.IsRed(readOnlySearchTree) || ReadOnlySearchTree<T>.IsRed(readOnlySearchTree2))
					{
                        // Example, lower side short and near nephew red: key order is
                        // mayLackOfBlack, parent, near.Lower, near, near.Upper, other, far; the
                        // near nephew rises with the parent's color over two black nodes headed by
                        // parent and other.
                        ReadOnlySearchTree<T> readOnlySearchTree3;
                        ReadOnlySearchTree<T> readOnlySearchTree4;
                        ReadOnlySearchTree<T> readOnlySearchTree5;
                        ReadOnlySearchTree<T> readOnlySearchTree6;
                        T item;
                        T item2;
                        T item3;
						if (ReadOnlySearchTree<T>.IsRed(readOnlySearchTree))
						{
							if (lowerMayLack)
							{
								readOnlySearchTree3 = mayLackOfBlack;
								readOnlySearchTree4 = readOnlySearchTree.Lower;
								readOnlySearchTree5 = readOnlySearchTree.Upper;
								readOnlySearchTree6 = readOnlySearchTree2;
								item = parentItem;
								item2 = readOnlySearchTree.Item;
								item3 = other.Item;
							}
							else
							{
								readOnlySearchTree3 = readOnlySearchTree2;
								readOnlySearchTree4 = readOnlySearchTree.Lower;
								readOnlySearchTree5 = readOnlySearchTree.Upper;
								readOnlySearchTree6 = mayLackOfBlack;
								item = other.Item;
								item2 = readOnlySearchTree.Item;
								item3 = parentItem;
							}
						}
						else if (lowerMayLack)
						{
							readOnlySearchTree3 = mayLackOfBlack;
							readOnlySearchTree4 = readOnlySearchTree;
							readOnlySearchTree5 = readOnlySearchTree2.Lower;
							readOnlySearchTree6 = readOnlySearchTree2.Upper;
							item = parentItem;
							item2 = other.Item;
							item3 = readOnlySearchTree2.Item;
						}
						else
						{
							readOnlySearchTree3 = readOnlySearchTree2.Lower;
							readOnlySearchTree4 = readOnlySearchTree2.Upper;
							readOnlySearchTree5 = readOnlySearchTree;
							readOnlySearchTree6 = mayLackOfBlack;
							item = readOnlySearchTree2.Item;
							item2 = other.Item;
							item3 = parentItem;
						}
						lackOfBlack = false;
						ReadOnlySearchTree<T> readOnlySearchTree7 = this.Create(false, item, readOnlySearchTree3, readOnlySearchTree4);
						ReadOnlySearchTree<T> readOnlySearchTree8 = this.Create(false, item3, readOnlySearchTree5, readOnlySearchTree6);
						return this.Create(parentIsRed, item2, readOnlySearchTree7, readOnlySearchTree8);
					}
					lackOfBlack = !parentIsRed;
					if (lowerMayLack)
					{
						// other's own Create keeps the recolored sibling's node kind.
						return this.Create(false, parentItem, mayLackOfBlack, other.Create(true, other.Item, other.Lower, other.Upper));
					}
					return this.Create(false, parentItem, other.Create(true, other.Item, other.Lower, other.Upper), mayLackOfBlack);
				}
			}
			else
			{
                ReadOnlySearchTree<T> readOnlySearchTree9 = lowerMayLack ? mayLackOfBlack : other;
                ReadOnlySearchTree<T> readOnlySearchTree10 = lowerMayLack ? other : mayLackOfBlack;
                ReadOnlySearchTree<T> readOnlySearchTree11 = this.Create(parentIsRed, parentItem, readOnlySearchTree9, readOnlySearchTree10);
				return readOnlySearchTree11;
			}
        }

        /// <summary>
        /// Picks the steering function for the far end of the mirrored upper side.
        /// </summary>
        private Func<ReadOnlySearchTree<T>, int> IsMaxFunc(bool mirror)
        {
            if (mirror)
            {
                return new Func<ReadOnlySearchTree<T>, int>(ReadOnlySearchTree<T>.IsMin);
            }
            return new Func<ReadOnlySearchTree<T>, int>(ReadOnlySearchTree<T>.IsMax);
        }

        /// <summary>
        /// Mirror-aware form of the three-argument SearchAndRemove0.
        /// </summary>
        private ReadOnlySearchTree<T> SearchAndRemove(ReadOnlySearchTree<T> self, Func<ReadOnlySearchTree<T>, int> compare, out bool lackOfBlack)
        {
            int num = compare(self);
			ReadOnlySearchTree<T> result;
			if (num != 0)
			{
				result = this.SearchAndRemove(self, compare, num < 0, out lackOfBlack);
			}
			else
			{
				result = this.RemoveSelf(self, self.Red, out lackOfBlack);
			}
			return result;
        }

        private ReadOnlySearchTree<T> SearchAndRemove(ReadOnlySearchTree<T> self, Func<ReadOnlySearchTree<T>, int> compare, bool searchInLower, out bool lackOfBlack)
        {
			// Same steps as the four-argument SearchAndRemove0, with lower naming the child on the
			// search side.
			ReadOnlySearchTree<T> lower = searchInLower ? self.Lower : self.Upper;
            if (lower == null)
            {
                lackOfBlack = false;
                return null;
            }
            int num = compare(lower);
            ReadOnlySearchTree<T> targetTree;
            if (num != 0)
            {
                targetTree = this.SearchAndRemove(lower, compare, num < 0, out lackOfBlack);
                if (targetTree == null)
				{
					return null;
				}
            }
            else
            {
                targetTree = this.RemoveSelf(lower, self.Red, out lackOfBlack);
            }
            ReadOnlySearchTree<T> other = searchInLower ? self.Upper : self.Lower;
			ReadOnlySearchTree<T> result = this.BalanceBlackAndCreateParent(self.Item, self.Red, targetTree, other, searchInLower, ref lackOfBlack);
			return result;
        }

        /// <summary>
        /// Mirror form of RemoveSelf0: mirror is true when a lower subtree exists, so !mirror
        /// selects the lower side and its maximum; with no lower subtree the upper side and its
        /// minimum are used, and lowerMayLack matches that choice.
        /// </summary>
        private ReadOnlySearchTree<T> RemoveSelf(ReadOnlySearchTree<T> self, bool rootIsRed, out bool lackOfBlack)
        {
            if (!rootIsRed)
            {
                lackOfBlack = !self.Red;
                if (self.Lower == null)
                {
                    return self.Upper;
                }
                if (self.Upper == null)
                {
                    return self.Lower;
                }
            }
            if (self.Lower == null)
            {
                if (self.Upper == null)
                {
                    lackOfBlack = !self.Red;
                    return null;
                }
            }
            bool mirror = self.Lower != null;
            ReadOnlySearchTree<T> lower = ReadOnlySearchTree<T>.GetLower(self, !mirror);
            ReadOnlySearchTree<T> result = this.BalanceBlackAndCreateParent(ReadOnlySearchTree<T>.GetMax(lower, !mirror), self.Red, this.SearchAndRemove(lower, this.IsMaxFunc(!mirror), out lackOfBlack), ReadOnlySearchTree<T>.GetUpper(self, !mirror), mirror, ref lackOfBlack);
            return result;
        }

        private ReadOnlySearchTree<T> BalanceBlackAndCreateParent(T parentItem, bool parentIsRed, ReadOnlySearchTree<T> mayLackOfBlack, ReadOnlySearchTree<T> other, bool lowerMayLack, ref bool lackOfBlack)
        {
            // Mirror form of BalanceBlackAndCreateParent0, with the body written for a short lower
            // side.
            bool mirror = !lowerMayLack;
            if (lackOfBlack)
            {
                if (ReadOnlySearchTree<T>.IsRed(other))
                {
                    // Red sibling: rotated up and made black, and the repair repeats beneath it
                    // with a red parent.
                    return this.Create(mirror, false, other.Item, this.BalanceBlackAndCreateParent(parentItem, true, mayLackOfBlack, ReadOnlySearchTree<T>.GetLower(other, mirror), lowerMayLack, ref lackOfBlack), ReadOnlySearchTree<T>.GetUpper(other, mirror));
                }
                ReadOnlySearchTree<T> lower = ReadOnlySearchTree<T>.GetLower(other, mirror);
                ReadOnlySearchTree<T> upper = ReadOnlySearchTree<T>.GetUpper(other, mirror);
                if (ReadOnlySearchTree<T>.IsRed(lower) || ReadOnlySearchTree<T>.IsRed(upper))
                {
                    ReadOnlySearchTree<T> lower2;
                    ReadOnlySearchTree<T> lower3;
                    ReadOnlySearchTree<T> upper2;
                    ReadOnlySearchTree<T> upper3;
                    T item;
                    T item2;
                    T item3;
                    if (ReadOnlySearchTree<T>.IsRed(lower))
                    {
                        lower2 = mayLackOfBlack;
                        lower3 = ReadOnlySearchTree<T>.GetLower(lower, mirror);
                        upper2 = ReadOnlySearchTree<T>.GetUpper(lower, mirror);
                        upper3 = upper;
                        item = parentItem;
                        item2 = lower.Item;
                        item3 = other.Item;
                    }
                    else
                    {
                        lower2 = mayLackOfBlack;
                        lower3 = lower;
                        upper2 = ReadOnlySearchTree<T>.GetLower(upper, mirror);
                        upper3 = ReadOnlySearchTree<T>.GetUpper(upper, mirror);
                        item = parentItem;
                        item2 = other.Item;
                        item3 = upper.Item;
                    }
                    lackOfBlack = false;
                    ReadOnlySearchTree<T> lower4 = this.Create(mirror, false, item, lower2, lower3);
                    ReadOnlySearchTree<T> upper4 = this.Create(mirror, false, item3, upper2, upper3);
                    ReadOnlySearchTree<T> readOnlySearchTree = this.Create(mirror, parentIsRed, item2, lower4, upper4);
                    return readOnlySearchTree;
                }
                lackOfBlack = !parentIsRed;
				// Both nephews black: the sibling turns red and the deficit moves up unless the
				// parent was red.
				ReadOnlySearchTree<T> result = this.Create(mirror, false, parentItem, mayLackOfBlack, this.Create(true, other.Item, other.Lower, other.Upper));
				return result;
            }
            else
            {
                ReadOnlySearchTree<T> readOnlySearchTree2 = this.Create(mirror, parentIsRed, parentItem, mayLackOfBlack, other);
                return readOnlySearchTree2;
            }
        }

		/// <summary>
		/// Walks the whole subtree on every call; the counting node kind overrides it with a stored
		/// value.
		/// </summary>
		public virtual int Count
		{
			get
			{
				return 1 + (this.Lower == null ? 0 : this.Lower.Count) + (this.Upper == null ? 0 : this.Upper.Count);
			}
		}

		public bool Red
		{
			get
			{
				return this._red;
			}
		}

		public ReadOnlySearchTree<T> Lower
		{
			get
			{
				return this._l;
			}
		}

		public ReadOnlySearchTree<T> Upper
		{
			get
			{
				return this._u;
			}
		}

		public ReadOnlySearchTree<T> MinNode
		{
			get
			{
                // Follows lower links to the node holding the smallest item; MaxNode does the same
                // on the upper side.
                if (this.Lower != null)
				{
					return this.Lower.MinNode;
				}
				return this;
			}
		}

		public ReadOnlySearchTree<T> MaxNode
		{
			get
			{
                if (this.Upper != null)
				{
					return this.Upper.MaxNode;
				}
				return this;
			}
		}

		/// <summary>
		/// Iterative search from this node; returns the node holding an item that compares equal,
		/// or null.
		/// </summary>
		public ReadOnlySearchTree<T> Search(T item)
		{
			ReadOnlySearchTree<T> readOnlySearchTree = this;
			while (readOnlySearchTree != null)
			{
				int num = Compare(item, readOnlySearchTree.Item);
				if (num == 0)
				{
					return readOnlySearchTree;
				}
				readOnlySearchTree = ((num < 0) ? readOnlySearchTree.Lower : readOnlySearchTree.Upper);
			}
			return null;
		}

        /// <summary>
        /// Gives code in the same assembly an empty tree of this node's kind without exposing the
        /// protected CreateNull.
        /// </summary>
        internal ReadOnlySearchTree<T> __CreateNull()
        {
            return CreateNull();
        }
        protected ReadOnlySearchTree(bool red, ReadOnlySearchTree<T> l, ReadOnlySearchTree<T> u)
		{
			this._red = red;
			this._l = l;
			this._u = u;
		}

		public ReadOnlySearchTree<T> AddRange(IEnumerable<T> items)
		{
			// Concatenates this tree's items with the new ones and rebuilds everything through
			// FromArray, so the cost is a sort plus a linear build, and the result uses this
			// node's kind and comparer.
			T[] array = TypeInference.ToArrayCast<T>(Enumerable.Concat<T>(this, items));
            ReadOnlySearchTree<T> readOnlySearchTree = this.FromArray(array);
			return readOnlySearchTree;
		}
		
		public virtual ReadOnlySearchTree<T> Add(T item)
		{
			// Returns a new root; this tree is left unchanged.
			ReadOnlySearchTree<T> readOnlySearchTree = this.AddCore(this, item);
			return readOnlySearchTree;
		}

		public ReadOnlySearchTree<T> Remove(T item)
		{
            // An empty counting tree returns null at once.
            if (this.Count == 0)
			{
				return null;
			}
			ReadOnlySearchTree<T> readOnlySearchTree = this.RemoveCore(this, item);
            // RemoveCore returns null both when nothing matched and when the only node was
            // removed; this test picks out the second case and returns an empty tree of the same
            // kind instead.
            if (readOnlySearchTree == null && this.Upper == null && this.Lower == null && this.Count == 1 && Compare(item, this.Item) == 0)
			{
				readOnlySearchTree = this.CreateNull();
			}
			return readOnlySearchTree;
		}

		/// <summary>
		/// In-order walk: lower subtree, this node, upper subtree, giving ascending Compare order.
		/// Each level nests one more iterator, so yielding a node costs time proportional to its
		/// depth.
		/// </summary>
		public IEnumerable<ReadOnlySearchTree<T>> EnumerateNodes()
		{
            if (this.Lower != null)
			{
				using (IEnumerator<ReadOnlySearchTree<T>> enumerator = this.Lower.EnumerateNodes().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ReadOnlySearchTree<T> item = enumerator.Current;
						yield return item;
					}
				}
			}
			yield return this;
            if (this.Upper != null)
			{
				using (IEnumerator<ReadOnlySearchTree<T>> enumerator2 = this.Upper.EnumerateNodes().GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						ReadOnlySearchTree<T> item2 = enumerator2.Current;
						yield return item2;
					}
				}
			}
			yield break;
		}

		public IEnumerator<T> GetEnumerator()
		{
			// Items come out in ascending Compare order.
			return Enumerable.Select<ReadOnlySearchTree<T>, T>(this.EnumerateNodes(), (ReadOnlySearchTree<T> t) => t.Item).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		TensorTypes IDimension.Type
		{
			get
			{
				return TensorTypes.EditModeReadOnly;
			}
		}

		int IDimension.Dim
		{
			get
			{
                // The dimension equals the item count.
                return this.Count;
			}
		}

        /// <summary>
        /// With the Conditional attribute, calls are removed unless DEBUG is defined; the body
        /// walks BlackCount and discards the result.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void TestState(ReadOnlySearchTree<T> tree)
        {
            if (tree == null)
            {
                return;
            }
            tree.BlackCount();
        }

        /// <summary>
        /// Checks this node against red-black rules: a red node has no red child, direct children
        /// are in strict Compare order, a lone child has black count zero, and two children have
        /// equal black counts. Returns 1 for black or 0 for red plus the children's black count.
        /// </summary>
        protected int TestCount()
        {
            int num = this.Red ? 0 : 1;
            Checker.StateTrue(!this.Red || !IsRed(this.Lower));
            Checker.StateTrue(!this.Red || !IsRed(this.Upper));
			if (this.Lower == null)
			{
				if (this.Upper != null)
				{
					Checker.StateTrue(this.Compare(this.Item, this.Upper.Item) < 0);
					Checker.StateTrue(this.Upper.BlackCount() == 0);
				}
				return num;
			}
			Checker.StateTrue(this.Compare(this.Lower.Item, this.Item) < 0);
			if (this.Upper == null)
			{
				Checker.StateTrue(this.Lower.BlackCount() == 0);
				return num;
			}
			Checker.StateTrue(this.Compare(this.Item, this.Upper.Item) < 0);
			int num2 = this.Lower.BlackCount();
            Checker.StateTrue(this.Upper.BlackCount() == num2);
			return num2 + num;
        }

        /// <summary>
        /// Counts black nodes down the lower side, stopping at the first node missing either child,
        /// with no checks. Example: a black root with an upper child and a red lower child over two
        /// black leaves gives 1 + 0 + 1 = 2.
        /// </summary>
        protected int BlackCount()
        {
            int num = this.Red ? 0 : 1;
            if (this.Lower == null)
            {
                return num;
            }
            if (this.Upper == null)
            {
                return num;
            }
            int num2 = this.Lower.BlackCount();
            return num2 + num;
        }

        internal int BlackNodeCount
        {
            get
            {
                // Counts black nodes along the whole lower spine, including its last node.
                return (this.Red ? 0 : 1) + (this.Lower == null ? 0 : this.Lower.BlackNodeCount);
            }
        }

        internal virtual void AdditionalTest()
        {
        }

        public override string ToString()
        {
            return (this.Red ? "Red" : "Black") + "Node:" + this.Item;
        }

        public static ReadOnlySearchTree<T> Create(bool cacheCount = true, IComparer<T> comparer = null)
        {
            // A null comparer falls back to OperationInfo<T>.Info; whenever the result is
            // non-null, the comparer kind, which also stores counts, is returned, and cacheCount
            // matters only when both are null.
            comparer = comparer ?? OperationInfo<T>.Info;
            if (comparer != null)
            {
                return new ReadOnlySearchTreeComparerImpl(comparer);
            }
            if (cacheCount)
            {
                return new ReadOnlySearchTreeCountImpl();
            }
            return new ReadOnlySearchTreeImpl();
        }
	}

	partial class ReadOnlySearchTree<T>
	{
		/// <summary>
		/// Readonly fields make each node immutable, which lets new trees share subtrees with old
		/// ones.
		/// </summary>
		private readonly bool _red;
		private readonly ReadOnlySearchTree<T> _l;
		private readonly ReadOnlySearchTree<T> _u;

		/// <summary>
		/// The item held by this node.
		/// </summary>
		public abstract T Item { get; }

		/// <summary>
		/// Makes a node of the same kind as this one.
		/// </summary>
		protected abstract ReadOnlySearchTree<T> Create(bool red, T item, ReadOnlySearchTree<T> l = null, ReadOnlySearchTree<T> u = null);

		/// <summary>
		/// Makes an empty tree of the same kind as this one.
		/// </summary>
		protected abstract ReadOnlySearchTree<T> CreateNull();
	}
}
