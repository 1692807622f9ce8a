/*
 * Keeps key/value elements ordered by key in a SortedSet of nodes and answers ordered queries on
 * it: exact lookup, successor and predecessor, nearest key, and enumeration in either direction,
 * plus linear, Lagrange and spline interpolation of values over keys. SearchTreeCore builds every
 * ordered query on one primitive, TryGetNextImpl, which returns flags saying whether the searched
 * key and its neighbour exist. SearchTree implements that primitive by steering a single
 * SortedSet.Contains descent with a probe node whose callback records the exact match and the
 * closest neighbour. Enumeration repeats that search from the last key at each step instead of
 * holding nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using static PelsaVan.ComponentModel.PelsaVanCore;
    
namespace PelsaVan.Collections.Generic
{
	
	/// <summary>
	/// <c>SearchTree</c> の木の基底実装を提供します。このクラスは抽象クラスです。
	/// </summary>
	/// <typeparam name="TKey">キーの型。</typeparam>
	/// <typeparam name="TValue">値の型。</typeparam>
	/// <typeparam name="T">列挙値型。</typeparam>
	[Serializable]
	public abstract partial class SearchTreeCore<TKey,TValue,T> : EditableKeyValueCollection<TKey,TValue,T>,IWithComparer<TKey>
	{

		/// <summary>
		/// <c>SearchTreeCore&lt;TKey,TValue,T&gt;</c> の直系の子クラスを、
		/// コンストラクタを制限をして初期化します。
		/// </summary>
		protected SearchTreeCore()
		{
		}

		/// <summary>
		/// 列挙して返します。
		/// 終了する値は、配列インデクサでアクセスした時の最後の値です。
		/// </summary>
		/// <param name="reverse"> 昇順か降順か。true は降順です。 </param>
		public virtual IEnumerable<T> Enumerate(bool reverse)
		{
			return Enumerate(reverse, KeySelector(this.Max));
		}

		/// <summary>
		/// 列挙して返します。
		/// 終了する値は、配列インデクサでアクセスした時の最後の値です。
		/// </summary>
		/// <param name="reverse"> 昇順か降順か。true は降順です。 </param>
		/// <param name="start"> 指定したキーが、列挙の開始ノードになります。存在しない場合は列挙を行いません。 </param>
		public virtual IEnumerable<T> Enumerate(bool reverse,TKey start)
		{
			return EnumerateCore(reverse, start);
		}

		/// <summary>
		/// Lazy iterator: nothing is searched until the first MoveNext. The start element is
		/// yielded only if its key exists, then each neighbour is found by a fresh search from the
		/// last yielded key until a search lacks FoundNext. With keys 10, 20, 30 ascending, start
		/// 20 yields 20 then 30, and start 15 yields 20 then 30, since a missing start only skips
		/// the first yield.
		/// </summary>
		private IEnumerable<T> EnumerateCore(bool reverse,TKey start)
		{
			TKey @next,current;
			TValue next_value,current_value;
			var result = TryGetNextImpl(start, reverse, out next, out next_value, out current, out current_value);
			if ((result & SearchTreeVisitResult.FoundSearchKey) != 0) yield return ItemSelector(current, current_value);

			while ((result & SearchTreeVisitResult.FoundNext) != 0)
			{
				yield return ItemSelector(next, next_value);
				// The search restarts from the key just yielded, so each step costs one descent
				// from the root.
				result = TryGetNextImpl(next, reverse, out next, out next_value, out current, out current_value);
			}
		}

		/// <summary>
		/// <c>key</c> を降順にした時に直前に位置する要素のキーを取得します。
		/// </summary>
		protected bool TryGetPreviousKey(ref TKey key)
		{
			TKey next, current;
			TValue next_value, current_value;
			// previous = true makes next the largest stored key below key; whether key itself is
			// stored does not matter. key is overwritten only on success and keeps its input value
			// on false.
			var result = TryGetNextImpl(key, true, out next, out next_value, out current, out current_value);
			if ((result & SearchTreeVisitResult.FoundNext) != 0)
			{
				key = next;
				return true;
			}
			else return false;
		}

		/// <summary>
		/// <c>key</c> を昇順にした時に直後に位置する要素のキーを取得します。
		/// </summary>
		protected bool TryGetNextKey(ref TKey key)
		{
			TKey next,current;
			TValue next_value,current_value;
			// Same as TryGetPreviousKey but with previous = false, so next is the smallest stored
			// key above key.
			var result = TryGetNextImpl(key, false, out next, out next_value, out current, out current_value);
			if ((result & SearchTreeVisitResult.FoundNext) != 0)
			{
				key = next;
				return true;
			}
			else return false;
		}

		/// <summary>
		/// <c>key</c> の直後(または直前)にある要素を取得します。
		/// </summary>
		/// <param name="key"> 探索するキーです。 </param>
		/// <param name="next"> 見つかった値。 </param>
		/// <param name="previous"> true の場合は直前の要素を探索します。 </param>
		public bool TryGetNext(TKey key, out T next,bool previous = false)
		{
			TKey next_key,current_key;
			TValue next_value,current_value;

			var result = TryGetNextImpl(key, previous, out next_key, out next_value, out current_key, out current_value);
			if ((result & SearchTreeVisitResult.FoundNext) != 0)
			{
				next = ItemSelector(next_key, next_value);
				return true;
			}
			else
			{
				// On failure the item is built from the exact match when key is stored, otherwise
				// from the default key and value.
				next = ItemSelector(current_key, current_value);
				return false;
			}
		}

		/// <summary>
		/// 直後にある要素を取得します。直前の要素を参照することもあります。常に要素が取得出来るわけではありません。
		/// </summary>
		/// <param name="key"> 探索するキーです。 </param>
		/// <param name="item"> 見つかった値。 </param>
		/// <param name="fk"> キーに対する演算です。 </param>
		public bool TryGetNearest(TKey key,out T item,OperationInfo<TKey>.FunctionsSet fk = null)
		{
			TKey next_key,current_key;
			TValue next_value,current_value;

			// An exact match is returned at once; both neighbours are fetched only when key itself
			// is absent.
			var first_check = TryGetNextImpl(key, false, out next_key, out next_value, out current_key, out current_value);
			if ((first_check & SearchTreeVisitResult.FoundSearchKey) == SearchTreeVisitResult.FoundSearchKey)
			{
				item = ItemSelector(current_key, current_value);
				return true;
			}
			else
			{
				TKey previous_key;
				TValue previous_value;
				var second_check = TryGetNextImpl(key, true, out previous_key, out previous_value, out current_key, out current_value);

				// Both neighbours can be missing only on an empty tree, because any stored key
				// other than key lies either above or below it.
				if ((first_check & SearchTreeVisitResult.FoundNext) != SearchTreeVisitResult.FoundNext)
				{
					if ((second_check & SearchTreeVisitResult.FoundNext) != SearchTreeVisitResult.FoundNext)
					{
						item = default(T);
						return false;
					}
					else
					{
						item = ItemSelector(previous_key, previous_value);
						return true;
					}
				}
				else if ((second_check & SearchTreeVisitResult.FoundNext) != SearchTreeVisitResult.FoundNext)
				{
					item = ItemSelector(next_key, next_value);
					return true;
				}

				// Key operations are needed only when both neighbours exist, so the default set is
				// fetched this late.
				fk = fk ?? OperationInfo.GetFunctions<TKey>(true, true, false, false);

				// Picks the side with the smaller distance; a tie goes to the successor. With keys
				// 10 and 20, key 14 compares 4 with 6 and returns 10, while key 15 compares 5 with
				// 5 and returns 20.
				if (fk.Info.Compare(fk.sub(key, previous_key), fk.sub(next_key, key)) < 0)
				{
					item = ItemSelector(previous_key, previous_value);
					return true;
				}
				else
				{
					item = ItemSelector(next_key, next_value);
					return true;
				}
			}
		}

		/// <summary>
		/// ぴったりのキーがあった場合にのみ値を返します。
		/// </summary>
		/// <param name="key"> 探索するキーです。 </param>
		/// <param name="item"> 見つかった値。見つからなかった場合は、挿入なら次の位置。 </param>
		public bool TryGetJustMatch(TKey key, out T item)
		{
			TKey next_key,current_key;
			TValue next_value,current_value;

			var result = TryGetNextImpl(key, false, out next_key, out next_value, out current_key, out current_value);
			// On a miss item is built from the successor, the element key would precede if
			// inserted; with no successor it is built from the default key and value.
			if ((result & SearchTreeVisitResult.FoundSearchKey) != SearchTreeVisitResult.FoundSearchKey)
			{
				item = ItemSelector(next_key, next_value);
				return false;
			}

			item = ItemSelector(current_key, current_value);
			return true;
		}
		
		/// <summary>
		/// Gives other types in the assembly access to ItemSelector.
		/// </summary>
		internal T __ItemSelector(TKey k, TValue v)
		{
			return ItemSelector(k, v);
		}

		/// <summary>
		/// <c>key</c> の直後(または直前)にある要素のキーを取得します。
		/// </summary>
		/// <param name="key"> 探索するキーです。 </param>
		/// <param name="next"> 見つかったキー。 </param>
		/// <param name="previous"> true の場合は直前の要素を探索します。 </param>
		public bool TryGetNextKey(TKey key, out TKey next,bool previous = false)
		{
			TKey next_key,current_key;
			TValue next_value,current_value;

			var result = TryGetNextImpl(key, previous, out next_key, out next_value, out current_key, out current_value);
			if ((result & SearchTreeVisitResult.FoundNext) != 0)
			{
				next = next_key;
				return true;
			}
			else
			{
				// On failure next echoes the input key instead of a default.
				next = key;
				return false;
			}
		}

		/// <summary>
		/// 指定したキーの値を削除します。
		/// </summary>
		/// <param name="key"> キー。 </param>
		public bool Remove(TKey key)
		{
			return RemoveImpl(key);
		}

		/// <summary>
		/// 指定したキーを持っているかどうかを返す。
		/// </summary>
		/// <param name="key"> キー。 </param>

		public bool ContainsKey(TKey key)
		{
			return ContainsKeyCore(key);
		}
		
		#region Impl

		/// <summary>
		/// 基礎となる列挙可能コレクションを取得します。
		/// </summary>
		protected sealed override IEnumerable GetBaseCollection()
		{
			return base.GetBaseCollection();
		}

		/// <summary>
		/// 値を追加する前にキーに対する前の処理です。
		/// </summary>
		/// <param name="addKeyCandicate"> 追加すると予想されるキーです。 </param>
		/// <returns> 実際に追加するキーです。 </returns>
		protected override TKey AddKeyImpl(TKey addKeyCandicate)
		{
			return base.AddKeyImpl(addKeyCandicate);
		}

		/// <summary>
		/// 読み取り専用かどうかを取得します。
		/// </summary>
		protected override bool IsReadOnlyImpl()
		{
			return false;
		}

		/// <summary>
		/// サイズが固定かどうかを取得します。
		/// </summary>
		/// <returns> IsSizeFixed の値。 </returns>
		protected override bool IsSizeFixedImpl()
		{
			return false;
		}

		/// <summary>
		/// 昇順に列挙する <c>IEnumerator&lt;T&gt;</c> を返します。
		/// </summary>
		protected sealed override IEnumerator<T> GetEnumeratorImpl()
		{
			// GetEnumeratorImpl enumerates in ascending key order.
			return Enumerate(false).GetEnumerator();
		}

		/// <summary>
		/// このインスタンスの値テンソルの見方を取得します。
		/// </summary>
		/// <returns> 返される IndexMode の値。 </returns>
		protected sealed override TensorTypes IndexModeImpl()
		{
			return TensorTypes.IndexModeSorted;
		}

		#endregion

		/// <summary>
		/// 最大のキーを取得します。
		/// </summary>
		public TKey MaxKey
		{
			get
			{
				return KeySelector(this.Max);
			}
		}

		/// <summary>
		/// 最小のキーを取得します。
		/// </summary>
		public TKey MinKey
		{
			get
			{
				return KeySelector(this.Min);
			}
		}
		
		/// <summary>
		/// Collects count elements nearest centerKey into items in ascending key order and returns
		/// false if the tree runs out before count is reached; count zero or below gives an empty
		/// list and true.
		/// </summary>
		private bool TryGetItemsAroundKey(ref LinkedList<T> items,int count,TKey centerKey)
		{
			// A null items falls back to the _items field, created once per instance and shared by
			// later calls, so the Clear discards whatever a previous call left there.
			items = items ?? (_items = _items ?? new LinkedList<T>());
			items.Clear();
			if (count <= 0) return true;

			TKey next,previous,current;
			TValue next_value,previous_value,current_value;
			// The exact match is written into previous, not current: when centerKey is stored,
			// previous already holds it and second_check stays FoundNext, so the backward branch
			// adds centerKey itself before stepping below it.
			var first_check = TryGetNextImpl(centerKey, false, out next, out next_value, out previous, out previous_value);
			var second_check = SearchTreeVisitResult.FoundNext;
			if ((first_check & SearchTreeVisitResult.FoundSearchKey) != SearchTreeVisitResult.FoundSearchKey)
				second_check = TryGetNextImpl(centerKey, true, out previous, out previous_value, out current, out current_value);
			// Alternates one successor appended at the end with one predecessor added at the
			// front, keeping ascending order. Keys 1 to 5, centerKey 3, count 3: adds 4, then 3 in
			// front, then 5, giving 3, 4, 5.
			while (((first_check | second_check) & SearchTreeVisitResult.FoundNext) != 0)
			{
				if ((first_check & SearchTreeVisitResult.FoundNext) == SearchTreeVisitResult.FoundNext)
				{
					items.AddLast(ItemSelector(next,next_value));
					first_check = TryGetNextImpl(next, false, out next, out next_value, out current, out current_value);
					--count;

					if (count <= 0) return true;
				}
				if ((second_check & SearchTreeVisitResult.FoundNext) == SearchTreeVisitResult.FoundNext)
				{
					items.AddFirst(ItemSelector(previous, previous_value));
					second_check = TryGetNextImpl(previous, true, out previous, out previous_value, out current, out current_value);
					--count;

					if (count <= 0) return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Evaluates the Lagrange polynomial through all points of items at key: each point's value
		/// is scaled by its basis weight and the scaled values are summed with fr.add.
		/// </summary>
		private TResult LagrangeInterpolate<TResult>(TKey key,LinkedList<T> items,Func<T,TResult> selector,Func<TResult,TKey,TResult> multiplyKey,OperationInfo<TResult>.FunctionsSet fr = null,OperationInfo<TKey>.FunctionsSet fk = null)
		{
			Checker.ArgumentNotNull(multiplyKey,1);
			Checker.ArgumentNotNull(items,1);
			Checker.ArgumentTrue(items.Count >= 2,1);
			fr = fr ?? OperationInfo.GetFunctions<TResult>(true, true, false, false);
			fk = fk ?? OperationInfo.GetFunctions<TKey>(true, true, false, false);

			var result = items.Select(point=>
			{
				var fx = selector(point);
				var point_key = KeySelector(point);
				// For every other key p the numerators (key - p) and denominators (point_key - p)
				// are multiplied up separately, then a single fk.inv turns them into the weight;
				// equal keys are skipped, and the count check above leaves at least one other key
				// when keys are distinct.
				var quo = items.Select(KeySelector).Where(p_key=>fk.Compare(p_key, point_key) != 0).Select(p_key=>new { mul = fk.sub(key,p_key), div = fk.sub(point_key,p_key) }).Aggregate((a,b)=>new { mul = fk.mul(a.mul,b.mul), div = fk.mul(a.div,b.div) });
				var wy = multiplyKey(fx,fk.mul(quo.mul,fk.inv(quo.div)));
				return wy;
			}).Aggregate(fr.add);
			return result;
		}

		/// <summary>
		/// 最大のキーを超えるキーに対して、末尾の 2 要素から線形に外挿した値を返します。
		/// </summary>
		protected internal virtual TResult LinerInterpolateOverMax<TResult>(Func<T,TResult> selector,TKey key,Func<TResult,TKey,TResult> multiplyKey,OperationInfo<TResult>.FunctionsSet fr,OperationInfo<TKey>.FunctionsSet fk)
		{
			TKey max_key,under_key;
			TValue max_value,under_value;
			// With previous = true, max_key receives the second-largest key and under_key the
			// largest key itself; the item from under_key is stored in max, so max holds the
			// largest key's value and under the second-largest's.
			TryGetNextImpl(MaxKey, true, out max_key, out max_value, out under_key, out under_value);
			var max = selector(ItemSelector(under_key, under_value));
			var under = selector(ItemSelector(max_key, max_value));
			// Extends the line through the last two points: under + (max - under) * (key - k2) /
			// (kmax - k2). Keys 1 -> 10 and 2 -> 20 at key 4 give 10 + 10 * 3 = 40. Needs at least
			// two elements.
			var result = fr.add(under, multiplyKey(fr.sub(max, under), fk.div(fk.sub(key, max_key), fk.sub(under_key, max_key))));
			return result;
		}

		/// <summary>
		/// 最小のキーを下回るキーに対して、先頭の 2 要素から線形に外挿した値を返します。
		/// </summary>
		protected internal virtual TResult LinerInterpolateUnderMin<TResult>(Func<T,TResult> selector,TKey key,Func<TResult,TKey,TResult> multiplyKey,OperationInfo<TResult>.FunctionsSet fr,OperationInfo<TKey>.FunctionsSet fk)
		{
			TKey min_key,over_key;
			TValue min_value,over_value;
			// With previous = false, min_key receives the second-smallest key and over_key the
			// smallest itself, so over holds the smallest key's value and under the
			// second-smallest's.
			TryGetNextImpl(MinKey, false, out min_key, out min_value, out over_key, out over_value);
			var under = selector(ItemSelector(min_key, min_value));
			var over = selector(ItemSelector(over_key, over_value));
			// Keys 1 -> 10 and 2 -> 20 at key -1 give 10 + 10 * (-2 / 1) = -10.
			var result = fr.add(over, multiplyKey(fr.sub(under, over), fk.div(fk.sub(key, over_key), fk.sub(min_key, over_key))));
			return result;
		}

		/// <summary>
		/// <c>key</c> の直後(または直前)にある要素を取得します。
		/// 指定したキーが完全に一致した時には、その値を返します。
		/// それ以外の場合には、キー関数を元にして近似値を線形補完して返します。
		/// </summary>
		/// <param name="selector"> 加算代入された、値を T から取得する方法です。 </param>
		/// <param name="key"> 探索するキーです。 </param>
		/// <param name="multiplyKey"> キーによる乗算演算の方法です。 </param>
		/// <param name="fr"> 値に対する演算です。 </param>
		/// <param name="fk"> キーに対する演算です。 </param>
		public TResult LinerInterpolate<TResult>(Func<T,TResult> selector,TKey key,Func<TResult,TKey,TResult> multiplyKey,OperationInfo<TResult>.FunctionsSet fr = null,OperationInfo<TKey>.FunctionsSet fk = null)
		{
			Checker.ArgumentNotNull(selector, 1);
			T item;
			// With zero or one element no line can be formed, so the nearest element's value is
			// used; an empty tree is reported through Checker.StateTrue.
			if (Count <= 1)
			{
				if (TryGetNearest(key, out item, fk))
					return selector(item);
				Checker.StateTrue(false,1);
				return default(TResult);
			}

			TKey next,current,previous;
			TValue next_value,current_value,previous_value;
			var result = TryGetNextImpl(key, false, out next, out next_value, out current, out current_value);

			// An exact match returns its own value without needing multiplyKey, fr or fk.
			if ((result & SearchTreeVisitResult.FoundSearchKey) == SearchTreeVisitResult.FoundSearchKey)
				return selector(ItemSelector(current, current_value));

			Checker.ArgumentNotNull(multiplyKey, 1);
			fr = fr ?? OperationInfo.GetFunctions<TResult>(true, true, false, false);
			fk = fk ?? OperationInfo.GetFunctions<TKey>(true, true, false, false);

			// No successor means key is above the largest key, so the last two elements are
			// extrapolated.
			if ((result & SearchTreeVisitResult.FoundNext) != SearchTreeVisitResult.FoundNext)
				return LinerInterpolateOverMax(selector,key,multiplyKey,fr,fk);
			
			var result_2 = TryGetNextImpl(key, true, out previous, out previous_value, out current, out current_value);

			// No predecessor means key is below the smallest key, so the first two elements are
			// extrapolated.
			if ((result_2 & SearchTreeVisitResult.FoundNext) != SearchTreeVisitResult.FoundNext)
				return LinerInterpolateUnderMin(selector, key, multiplyKey, fr, fk);

			var larger = selector(ItemSelector(next, next_value));
			var smaller = selector(ItemSelector(previous, previous_value));
			// Keys 10 -> 100 and 20 -> 200 at key 15 give 100 + 100 * (5 / 10) = 150.
			var r = fr.add(smaller, multiplyKey(fr.sub(larger, smaller), fk.div(fk.sub(key, previous), fk.sub(next, previous))));
			return r;
		}

		/// <summary>
		/// <c>key</c> の直後(または直前)にある要素を取得します。
		/// 指定したキーが完全に一致した時には、その値を返します。
		/// それ以外の場合には、キー関数を元にして近似値をラグランジュ補完して返します。
		/// <c>items</c> を空でないリストにすることで、配列のアロケートを抑えることができます。
		/// </summary>
		/// <param name="selector"> 加算代入された、値を T から取得する方法です。 </param>
		/// <param name="dimension"> 最初の探索結果から指定した次元数のデータのノード参照を取得して補完を行います。 </param>
		/// <param name="key"> 探索するキーです。 </param>
		/// <param name="multiplyKey"> キーによる乗算演算の方法です。 </param>
		/// <param name="fr"> 値に対する演算です。 </param>
		/// <param name="fk"> キーに対する演算です。 </param>
		/// <param name="items"> 探索する際に使用するためのワーキングセットです。 </param>
		public TResult LagrangeInterpolate<TResult>(Func<T,TResult> selector,int dimension,TKey key,Func<TResult,TKey,TResult> multiplyKey,OperationInfo<TResult>.FunctionsSet fr = null,OperationInfo<TKey>.FunctionsSet fk = null,LinkedList<T> items = null)
		{
			Checker.ArgumentNotNull(selector, 1);
			// Degree one is a straight line between neighbours, so it uses the linear path with
			// its extrapolation beyond the ends.
			if (dimension == 1) return LinerInterpolate(selector, key, multiplyKey, fr, fk);

			T item;
			// A degree of zero or below falls back to the nearest element's value.
			if (dimension <= 0)
			{
				if (TryGetNearest(key, out item, fk))
					return selector(item);
				Checker.StateTrue(false,1);
				return default(TResult);
			}
			// A polynomial of degree dimension needs dimension + 1 points; the check fails when
			// the tree holds fewer elements than that.
			Checker.ArgumentTrue(TryGetItemsAroundKey(ref items, dimension + 1, key),1);

			var result = LagrangeInterpolate(key, items, selector,multiplyKey, fr, fk);
			return result;
		}

		/// <summary>
		/// 要素の値を使ってキーに対してスプライン補完を行います。
		/// </summary>
		/// <param name="selector"> 加算代入された、値を T から取得する方法です。 </param>
		/// <param name="multiplyKey"> キーによる乗算演算の方法です。 </param>
		/// <param name="fr"> 値に対する演算です。 </param>
		/// <param name="fk"> キーに対する演算です。 </param>
		/// <param name="u0"> 集合の先頭にダミーで位置する値です。 </param>
		/// <param name="uN"> 集合の末尾にダミーで位置する値です。 </param>
		public Spline3DInterpolatedCollection<TKey,TResult> SplineInterpolate<TResult>(Func<T,TResult> selector,Func<TResult,TKey,TResult> multiplyKey,OperationInfo<TResult>.FunctionsSet fr = null,OperationInfo<TKey>.FunctionsSet fk = null,TResult u0 = default(TResult),TResult uN = default(TResult))
		{

			Checker.ArgumentNotNull(selector, 1);
			// Fewer than three elements are reported through Checker.StateTrue before any point is
			// built.
			Checker.StateTrue(Count >= 3, 1);

			// Builds a deferred query of key/value points from this collection's elements,
			// projected through selector.
			var points = this.Select(t => TypeInference.Cache<TKey>(KeySelector(t)).WithValue(selector(t)));

			return new Spline3DInterpolatedCollection<TKey,TResult>(points, multiplyKey, fr, fk, u0, uN, Comparer);
		}

		/// <summary>
		/// <c>key</c> の直後(または直前)にある要素を取得します。
		/// 指定したキーが完全に一致した時には、その値を返します。
		/// それ以外の場合には、キー関数を元にして近似値をラグランジュ補完して返します。
		/// <c>items</c> を空でないリストにすることで、配列のアロケートを抑えることができます。
		/// </summary>
		/// <param name="dimension"> 最初の探索結果から指定した次元数のデータのノード参照を取得して補完を行います。 </param>
		/// <param name="key"> 探索するキーです。 </param>
		/// <param name="multiplyKey"> キーによる乗算演算の方法です。 </param>
		/// <param name="f"> 値に対するの演算です。 </param>
		/// <param name="fk"> キーに対する演算です。 </param>
		/// <param name="items"> 探索する際に使用するためのワーキングセットです。 </param>
		public TValue LagrangeInterpolate(int dimension, TKey key, Func<TValue, TKey, TValue> multiplyKey, LinkedList<T> items = null, OperationInfo<TValue>.FunctionsSet f = null, OperationInfo<TKey>.FunctionsSet fk = null)
		{
			// Uses each element's stored value as the interpolated quantity; note that items and f
			// come in a different order here than in the generic overload.
			return LagrangeInterpolate<TValue>(ValueSelector, dimension, key, multiplyKey, f, fk, items);
		}

		/// <summary>
		/// 要素の値を使ってキーに対してスプライン補完を行います。
		/// </summary>
		/// <param name="multiplyKey"> キーによる乗算演算の方法です。 </param>
		public Spline3DInterpolatedCollection<TKey,TValue> SplineInterpolate(Func<TValue,TKey,TValue> multiplyKey,OperationInfo<TValue>.FunctionsSet f = null,OperationInfo<TKey>.FunctionsSet fk = null,TValue u0 = default(TValue),TValue uN = default(TValue))
		{
			// Spline over the stored values themselves, with the same three-element minimum.
			return SplineInterpolate<TValue>(ValueSelector,multiplyKey,f,fk,u0,uN);
		}
		
		/// <summary>
		/// 要素に対して射影した <c>IInterpolatingCollection&lt;TKey, TResult&gt;</c> を返します。
		/// </summary>
		/// <param name="selector"> 加算代入された、値を T から取得する方法です。 </param>
		/// <param name="multiplyKey"> キーによる乗算演算の方法です。 </param>
		public IInterpolatingCollection<TKey, TResult> Select<TResult>(Func<T,TResult> selector,Func<TResult,TKey,TResult> multiplyKey)
		{
			Checker.ArgumentNotNull(selector, 1);
			Checker.ArgumentNotNull(multiplyKey, 1);
			// Both delegates are checked here, so the returned view starts with non-null selector
			// and multiplyKey.
			return new SearchTreeInterpolatedSelected<TKey, TValue, T, TResult>(this, selector, multiplyKey);
		}
	}

	/// <summary>
	/// <c>SearchTree</c> の木の実装を提供します。このクラスは抽象クラスです。
	/// </summary>
	[Serializable]
	public abstract partial class SearchTree<TKey,TValue,T> : SearchTreeCore<TKey, TValue, T>, ISerializable
	{
		/// <summary>
		/// A null comparer is replaced inside NodeComparer, so every tree has a key comparer.
		/// </summary>
		internal SearchTree(IComparer<TKey> comparer = null)
		{
			// Nodes are ordered by NodeComparer, which compares keys and lets a probe node steer
			// the descent.
			_tree = new SortedSet<Node>(new NodeComparer(comparer));
		}

		/// <summary>
		/// 比較に使います。
		/// </summary>
		public sealed override IComparer<TKey> Comparer
		{
			get
			{
				// Returns the key comparer unwrapped from NodeComparer, not the node comparer.
				return ((NodeComparer)_tree.Comparer)._base;
			}
		}

		/// <summary>
		/// 最大の要素を取得します。常にソートされているので、<c>IEnumerable&lt;T&gt;.ToArray</c> による変換より優れています。
		/// </summary>
		public sealed override T Max
		{
			// SortedSet.Max is the default (null) on an empty set, which ItemSelector(Node) turns
			// into default(T).
			get { return ItemSelector(_tree.Max); }
		}

		/// <summary>
		/// 最小の要素を取得します。常にソートされているので、<c>IEnumerable&lt;T&gt;.ToArray</c> による変換より優れています。
		/// </summary>
		public sealed override T Min
		{
			get { return ItemSelector(_tree.Min); }
		}

		/// <summary>
		/// Converts the nodes found by TryGetCore into out values and flags; an output not found is
		/// set to default values and its flag stays clear, so callers must test the flags rather
		/// than the values.
		/// </summary>
		internal sealed override SearchTreeVisitResult TryGetNextImpl(TKey key, bool previous, out TKey next, out TValue nextValue, out TKey current, out TValue currentValue)
		{
			Node just;
			var next_node = TryGetCore(key, out just, previous);
			var result = SearchTreeVisitResult.Failed;

			if (just != null)
			{
				current = just._key;
				currentValue = just.Value;
				result |= SearchTreeVisitResult.FoundSearchKey;
			}
			else
			{
				current = default(TKey);
				currentValue = default(TValue);
			}

			if (next_node != null)
			{
				next = next_node._key;
				nextValue = next_node.Value;
				result |= SearchTreeVisitResult.FoundNext;
			}
			else
			{
				next = default(TKey);
				nextValue = default(TValue);
			}

			return result;
		}

		/// <summary>
		/// One descent finds both the exact match and the closest neighbour on the side given by
		/// previous.
		/// </summary>
		private Node TryGetCore(TKey key,out Node justMatch,bool previous)
		{
			var dir = previous ? -1 : 1;
			Node just_match = null,
				next_node = null;
			// The callback gets the visited node and the order of the searched key relative to it,
			// and its return value decides where the descent goes next.
			VisitNodes(key, (node,compared_result)=> {
				if (compared_result == 0)
				{
					just_match = node;//見つかった
					// Returning dir instead of 0 keeps the descent going past the match, to the
					// right for a successor or left for a predecessor, so Contains never stops
					// early and returns false.
					return dir;
				}
				else if (compared_result * dir < 0)
				{
					// The node lies on the wanted side of key, so it is a candidate; deeper
					// candidates are always closer, so the last one recorded is the nearest. Keys
					// 10, 20, 30 with 20 at the root, searching 25 ascending: 20 is passed, 30
					// recorded, giving next = 30.
					next_node = node;
				}
				return compared_result;
			});
			justMatch = just_match;
			return next_node;
		}

		private Node TryGetCore(TKey key)
		{
			Node v = null;
			VisitNodes(key, (node, compared_result) => {
				// Returning the plain comparison lets Contains stop at the match, so this is an
				// ordinary exact lookup.
				if (compared_result == 0) v = node;
				return compared_result;
			});
			return v;
		}

		private void VisitNodes(TKey key,Func<Node,int,int> resultSelector)
		{
			// Contains is used only for its descent through the tree; its return value is ignored.
			_tree.Contains(Node.CreateVisitor(key, resultSelector));
		}

		private T ItemSelector(Node node)
		{
			// Maps a missing node, such as Max or Min of an empty set, to default(T).
			if (node == null) return default(T);
			return ItemSelector(node._key, node.Value);
		}

		/// <summary>
		/// 列挙して返します。
		/// 終了する値は、配列インデクサでアクセスした時の最後の値です。
		/// </summary>
		/// <param name="reverse"> 昇順か降順か。true は降順です。 </param>
		public sealed override IEnumerable<T> Enumerate(bool reverse)
		{
			if (reverse)
			{
				// Without this guard _tree.Max would be null and reading its _key would fail on an
				// empty tree.
				if (_tree.Count == 0) return Enumerable.Empty<T>();
				// Descending order walks predecessors one search at a time starting from the
				// largest key.
				return Enumerate(reverse, _tree.Max._key);
			}
			else
			{
				// Ascending order uses SortedSet's own in-order enumeration instead of repeated
				// searches.
				return _tree.Select(ItemSelector);
			}
		}


		/// <summary>
		/// 列挙して返します。
		/// 終了する値は、配列インデクサでアクセスした時の最後の値です。
		/// </summary>
		/// <param name="reverse"> 昇順か降順か。true は降順です。 </param>
		/// <param name="start"> 指定したキーが、列挙の開始ノードになります。存在しない場合は列挙を行いません。 </param>
		public sealed override IEnumerable<T> Enumerate(bool reverse, TKey start)
		{
			return base.Enumerate(reverse, start);
		}

		/// <summary>
		/// 指定したキーに等しい値を返します。
		/// </summary>
		/// <param name="key"> キー。 </param>
		/// <param name="value"> 値。 </param>
		public sealed override bool TryGetValue(TKey key, out TValue value)
		{
			var result = TryGetCore(key);
			if (result != null)
			{
				value = result.Value;
				return true;
			}
			else
			{
				value = default(TValue);
				return false;
			}
		}
		
		#region Impl

		/// <summary>
		/// 読み取り専用かどうかを取得します。
		/// </summary>
		protected sealed override bool IsReadOnlyImpl()
		{
			return false;
		}

		/// <summary>
		/// サイズが固定かどうかを取得します。
		/// </summary>
		/// <returns> IsSizeFixed の値。 </returns>
		protected sealed override bool IsSizeFixedImpl()
		{
			return false;
		}
		
		/// <summary>
		/// コレクションに含まれる要素の数を取得します。
		/// </summary>
		/// <returns> 要素数。 </returns>
		protected sealed override int CountImpl()
		{
			return _tree.Count;
		}

		/// <summary>
		/// 指定したキーと値を挿入します。既存のキーがあった場合には上書きを行います。
		/// </summary>
		/// <param name="key"> キー。 </param>
		/// <param name="value"> 値。 </param>
		protected sealed override void SetImpl(TKey key, TValue value)
		{
			// Nodes compare by key only, so Remove drops any node already holding key; without it
			// Add would return false and the old value would stay.
			var node = CreateNodeForSet(key, value);
			_tree.Remove(node);
			_tree.Add(node);
		}

		/// <summary>
		/// 指定したキーの値を削除します。
		/// </summary>
		/// <param name="key"> キー。 </param>
		protected sealed override bool RemoveImpl(TKey key)
		{
			// A key-only probe compares equal to the stored node with the same key, so it can be
			// used to find and remove it.
			return _tree.Remove(Node.CreateItem(key));
		}
		/// <summary>
		/// <c>Key</c>  のコレクションを初期化します。
		/// </summary>

		protected sealed override void ClearImpl()
		{
			_tree.Clear();
		}
		#endregion

		#region Internal class

		internal abstract partial class Node : PelsaVan.ComponentModel.PelsaVanCore.NonElement
		{

			internal Node(TKey key)
			{
				_key = key;
			}
			
			/// <summary>
			/// Used for display only, showing key and value in brackets.
			/// </summary>
			public sealed override string ToString()
			{
				return "[" + _key + "," + Value + "]";
			}
			#region Creator

			public static Node CreateItem(TKey key)
			{
				// Builds a probe holding only a key, used for removal.
				return new KeyNode(key);
			}

			public static Node CreateItem(TKey key, TValue value)
			{
				return new ItemNode(key, value);
			}

			/// <summary>
			/// Builds the search probe whose callback takes part in every comparison made during a
			/// descent.
			/// </summary>
			public static Node CreateVisitor(TKey key, Func<Node, int, int> resultSelector)
			{
				return new SearchNode(key, resultSelector);
			}
			#endregion

			/// <summary>
			/// このノードのキー側インスタンスです。
			/// </summary>
			sealed class KeyNode : Node
			{
				public KeyNode(TKey key) : base(key)
				{
				}

				public sealed override TValue Value => default(TValue);
				
				/// <summary>
				/// Stored and key-only nodes return the key comparison unchanged, so the tree
				/// orders them by key alone.
				/// </summary>
				public sealed override int ResultSelect(Node other, int result)
				{
					return result;
				}

			}

			/// <summary>
			/// このノードのアイテム側インスタンスです。
			/// </summary>
			sealed partial class ItemNode : Node
			{
				public ItemNode(TKey key, TValue value) : base(key)
				{
					_value = value;
				}

				public sealed override TValue Value => _value;

				public sealed override int ResultSelect(Node other, int result)
				{
					return result;
				}

			}

			/// <summary>
			/// このノードの探索用インスタンスです。
			/// </summary>
			sealed partial class SearchNode : Node
			{
				public SearchNode(TKey key, Func<Node, int, int> resultSelector) : base(key)
				{
					_result_selector = resultSelector;
				}

				public sealed override TValue Value => default(TValue);

				public sealed override int ResultSelect(Node other, int result)
				{
					// Hands the comparison to the callback, which may replace it to redirect the
					// descent.
					return _result_selector(other, result);
				}
			}
		}

		#region Comparer
		sealed partial class NodeComparer : NonElement
		{
			public NodeComparer(IComparer<TKey> @base)
			{
				// A null comparer falls back to OperationInfo<TKey>.Info, and the check rejects
				// the case where that is also null.
				@base = @base ?? OperationInfo<TKey>.Info;
				Checker.ArgumentNotNull(@base, 3);
				_base = @base;
			}
			
			public int Compare(Node x, Node y)
			{
				// Only the first argument's ResultSelect is consulted, so a SearchNode changes the
				// result only when it is passed as x.
				var result = x.ResultSelect(y, _base.Compare(x._key, y._key));
				return result;
			}

			public sealed override string ToString()
			{
				return ToTypeString();
			}
		} 
		#endregion

		#endregion

		/// <summary>
		/// シリアライズを行います。
		/// </summary>
		/// <param name="info"> シリアライズを行うときに必要情報を格納する SerializationInfo です。 </param>
		/// <param name="context"> シリアライズの変換元、変換先を定義する StreamingContext です。 </param>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The comparer is written too, so the rebuilt tree orders keys the same way.
			info.AddValue(__key_comparer, Comparer);
			// Elements are written as an array of T in the collection's enumeration order.
			info.AddValue(__data, this.ToArray());
		}

		/// <summary>
		/// カスタマイズしたシリアライズコンストラクターを初期化します。
		/// </summary>
		/// <param name="info"> シリアライズを行うときに必要情報を格納する SerializationInfo です。 </param>
		/// <param name="context"> シリアライズの変換元、変換先を定義する StreamingContext です。 </param>
		protected SearchTree(SerializationInfo info, StreamingContext context)
			: this(OperationInfoConverter.Get<IComparer<TKey>>(info,__key_comparer))
		{
			// The comparer was restored by the chained constructor, so the tree exists before
			// elements are added back.
			var datas = OperationInfoConverter.Get<T[]>(info,__data);
			foreach (var data in datas)
			{
				// Each element is split into key and value again; SetImpl overwrites, so a
				// repeated key keeps the last value.
				SetImpl(KeySelector(data), ValueSelector(data));
			}
		}
	}

	partial class SearchTreeCore<TKey, TValue, T>
	{
		/// <summary>
		/// キーを比較する比較子を取得します。
		/// </summary>
		public abstract IComparer<TKey> Comparer { get; }

		/// <summary>
		/// キーが最大の要素を取得します。
		/// </summary>
		public abstract T Max { get; }

		/// <summary>
		/// キーが最小の要素を取得します。
		/// </summary>
		public abstract T Min { get; }

		/// <summary>
		/// <c>key</c> の要素(current)と、その直後(previous なら直前)の要素(next)を探索します。
		/// </summary>
		internal abstract SearchTreeVisitResult TryGetNextImpl(TKey key, bool previous, out TKey next, out TValue nextValue, out TKey current, out TValue currentValue);

		// 補間に使う要素の一時置き場
		[NonSerialized]
		private LinkedList<T> _items;
	}

	partial class SearchTree<TKey, TValue, T>
	{
		/// <summary>
		/// Entry names shared by GetObjectData and the deserialization constructor; both must use
		/// the same strings.
		/// </summary>
		private const string __key_comparer = "KeyComparer";
		private const string __data = "Data";

		/// <summary>
		/// Created in the constructor and never replaced; all elements, the count and the comparer
		/// come from this set.
		/// </summary>
		private readonly SortedSet<Node> _tree;

		/// <summary>
		/// 値を設定する時に木に入れるノードを作成します。
		/// </summary>
		internal virtual Node CreateNodeForSet(TKey key, TValue value)
		{
			// Subclasses may override this to store other node kinds, as long as they still
			// compare by key.
			return Node.CreateItem(key, value);
		}

		partial class Node
		{
			/// <summary>
			/// The only data the comparer reads when ordering nodes.
			/// </summary>
			internal readonly TKey _key;

			/// <summary>
			/// ノードの値。
			/// </summary>
			public abstract TValue Value { get; }

			/// <summary>
			/// キーの比較結果 <c>result</c> から、他のノードとの順序を決めます。
			/// </summary>
			public abstract int ResultSelect(Node other, int result);

			partial class ItemNode
			{
				private readonly TValue _value;
			}

			partial class SearchNode
			{
				private readonly Func<Node, int, int> _result_selector;
			}
		}

		partial class NodeComparer : IComparer<Node>
		{
			/// <summary>
			/// The caller's key comparer, or the fallback chosen in the constructor.
			/// </summary>
			internal readonly IComparer<TKey> _base;
		}
	}
}
