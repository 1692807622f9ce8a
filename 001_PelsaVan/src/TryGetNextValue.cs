/*
 * Implements a pull-style sequence protocol: a TryGetNextValue delegate returns true with the next
 * value, or false with default at the end. Factories build such delegates over IEnumerable,
 * LinkedList and IList, and combinators (Take, Skip, TakeWhile, SkipWhile, Where, Select, Concat)
 * wrap one getter in another. Each closure keeps its own cursor or counter, so a delegate is
 * stateful and single-pass, and wrapped getters must not also be read elsewhere. Skip and
 * SkipWhile consume their source eagerly when called. MergedSet merges ordered sources through a
 * sorted pool keyed by each source's current head value, and Enumerate turns a getter back into an
 * IEnumerable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PelsaVan;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Analysis.Estimation;
using PelsaVan.Text;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
	/// <summary>
	/// シーケンスから順に値を取り出します。
	/// </summary>
	/// <typeparam name="T">値の型</typeparam>
	/// <param name="value"></param>
	/// <returns>一つ前まで続いている場合、または取り出せた場合はTrue</returns>
	public delegate bool TryGetNextValue<T>(out T value);

	public static partial class TryGetNextValue
	{
		/// <summary>
		/// Equals and ReferenceEquals inherited from object are redeclared with new and hidden from
		/// the editor, so they stay out of this class's visible members; both only forward to
		/// object.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public static new bool Equals( object objA, object objB )
		{
			return object.Equals( objA, objB );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public static new bool ReferenceEquals( object objA, object objB )
		{
			return object.ReferenceEquals( objA, objB );
		}

		/// <summary>
		/// シーケンスから遅延評価で値を取り出すデリゲートを生成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="seqence">取り出す値の入ったシーケンス</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> TryGetNextDelegate<T>( this IEnumerable<T> seqence )
		{
			Checker.ArgumentNotNull( seqence );

			// GetEnumerator runs now, when the delegate is created, not on its first call, and
			// every call of the returned delegate shares this one enumerator.
			var enumor = seqence.GetEnumerator();

			return delegate( out T value )
			{
				try
				{
					// After the end or after an exception the enumerator is set to null, so later
					// calls return false without touching a disposed enumerator.
					if ( enumor == null )
					{
						value = default( T );
						return false;
					}

					if ( enumor.MoveNext() )
					{
						value = enumor.Current;
						return true;
					}
					
					// Disposed at the first false from MoveNext and dropped, so the same delegate
					// keeps returning false from then on.
					enumor.Dispose();
					enumor = null;
					value = default( T );

					return false;
				}
				catch ( Exception )
				{
					// An exception from MoveNext or Current disposes the enumerator and is
					// rethrown; any later call then returns false.
					if ( enumor != null )
					{
						enumor.Dispose();
						enumor = null;
					}

					throw;
				}
			};
		}

		/// <summary>
		/// リンクリストから遅延評価で値を取り出すデリゲートを生成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="list">取り出す値の入ったリスト</param>
		/// <param name="backward">逆順に取り出すならTrue</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> TryGetNextDelegate<T>( this LinkedList<T> list, bool backward = false )
		{
			Checker.ArgumentNotNull( list );

			// The captured node is advanced on each call, so for {1,2,3} forward gives 1,2,3 and
			// backward gives 3,2,1, each followed by false.
			if ( !backward )
			{
				var node = list.First;

				return delegate( out T value )
				{
					if ( node != null )
					{
						value = node.Value;
						node = node.Next;

						return true;
					}

					value = default( T );
					return false;
				};
			}

			else
			{
				var node = list.Last;

				return delegate( out T value )
				{
					if ( node != null )
					{
						value = node.Value;
						node = node.Previous;

						return true;
					}

					value = default( T );
					return false;
				};
			}
		}

		/// <summary>
		/// 値のリストから遅延評価で値を取り出すデリゲートを生成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="list">取り出す値の入ったシーケンス</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> TryGetNextDelegate<T>( this IList<T> list )
		{
			Checker.ArgumentNotNull( list );

			// Count is read on every call, so items appended after creation are still returned,
			// and removals end the walk sooner.
			int index = 0;

			return delegate( out T value )
			{
				if ( index < list.Count )
				{
					value = list[ index ];
					index++;
					return true;
				}

				value = default( T );
				return false;
			};
		}

		/// <summary>
		/// 全てのシーケンスの最後を意味するデリゲートを返します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> Null<T>()
		{
			// Always false with default; Skip, SkipWhile and TakeWhile return or switch to this as
			// the exhausted sequence.
			return delegate( out T value )
			{
				value = default( T );
				return false;
			};
		}

		/// <summary>
		/// 必要な数だけ取り出すデリゲートを作成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="getter">取り出すシーケンス</param>
		/// <param name="count">取り出す数</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> Take<T>( this TryGetNextValue<T> getter, int count )
		{
			Checker.ArgumentNotNull( getter );

			int i = 0;

			return delegate( out T value )
			{
				// The counter is compared before it increments: with count 2, calls with i = 0 and
				// 1 reach getter and the third returns false. A count of zero or less never calls
				// getter, and a call that reaches getter counts even if getter returns false.
				if ( i++ >= count )
				{
					value = default( T );
					return false;
				}

				return getter( out value );
			};
		}

		/// <summary>
		/// 先頭から一定数のシーケンスの値を読み飛ばし、その後のシーケンをコピーするデリゲートを作成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="getter">コピーするシーケンス</param>
		/// <param name="count">最初に読み飛ばす数</param>
		/// <returns>新しいデリゲート。</returns>
		public static TryGetNextValue<T> Skip<T>( this TryGetNextValue<T> getter, int count )
		{
			Checker.ArgumentNotNull( getter );

			{
				T value;
				bool result = true;

				// Reads count values right now and returns the same getter, not a wrapper. If the
				// source ends early, for example count 3 on a source of 2, the third read gives
				// false and Null is returned. Count 0 returns getter untouched.
				for ( int i = 0; i < count && result != false; i++ )
					result = getter( out value );

				if ( result )
					return getter;
			}

			return Null<T>();
		}

		/// <summary>
		/// シーケンスの値が第二引数で与えたデリゲートと解釈される間引き続き読みだすデリゲートを作成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="getter">文字列を取り出すデリゲート</param>
		/// <param name="predicate">終了条件を表すデリゲート</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> TakeWhile<T>( this TryGetNextValue<T> getter, Func<T, bool> predicate )
		{
			Checker.ArgumentNotNull( getter );
			Checker.ArgumentNotNull( predicate );

			TryGetNextValue<T> __null = Null<T>();

			return delegate( out T value )
			{
				if ( getter( out value ) && predicate( value ) )
					return true;

				// Once the source ends or the predicate fails, getter is replaced by Null, so the
				// source is never called again; the value that failed the predicate has been
				// consumed and is lost.
				getter = __null;
				value = default( T );
				return false;
			};
		}

		/// <summary>
		/// シーケンスの値が第二引数で与えたデリゲートと解釈される間読み飛ばし、その後のシーケンスを読みだすデリゲートを作成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="getter">文字列を取り出すデリゲート</param>
		/// <param name="predicate">終了条件を表すデリゲート</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> SkipWhile<T>( this TryGetNextValue<T> getter, Func<T, bool> predicate )
		{
			// Reads eagerly until the first value failing the predicate, then puts that value back
			// in front with Repeat(value, 1).Concat(getter). Example: source 1,2,5,3 with x < 3
			// reads 1, 2 and 5 now and yields 5,3.
			T value;
			bool result = true;

			do
				if ( ( result = getter( out value ) ) && !predicate( value ) )
					break;
			while ( result );

			if ( result )
				return Repeat<T>( value, 1 ).Concat( getter );

			return Null<T>();
		}

		/// <summary>
		/// 同じ値を指定された個数読みだすデリゲートを作成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="item">値</param>
		/// <param name="count">繰り返しの回数</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> Repeat<T>( T item, int count )
		{
			// Counts like Take: count 2 yields item twice, and a count of zero or less yields
			// nothing.
			int i = 0;

			return delegate( out T value )
			{
				if ( i++ >= count )
				{
					value = default( T );
					return false;
				}

				value = item;

				return true;
			};
		}

		/// <summary>
		/// シーケンスが第二引数で与えたデリゲートと解釈される間引き続き読みだすデリゲートを作成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="getter">文字列を取り出すデリゲート</param>
		/// <param name="predicate">読みだすべき値かどうかを表すデリゲート</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> Where<T>( this TryGetNextValue<T> getter, Func<T, bool> predicate )
		{
			Checker.ArgumentNotNull( getter );
			Checker.ArgumentNotNull( predicate );

			return delegate( out T value )
			{
				// Values failing the predicate are consumed and skipped; one call may read many
				// source values before it returns.
				while ( getter( out value ) )
					if ( predicate( value ) )
						return true;

				return false;
			};
		}

		/// <summary>
		/// シーケンスが第二引数で与えたデリゲートと解釈される間引き続き読みだすデリゲートを作成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="getter">文字列を取り出すデリゲート</param>
		/// <param name="predicate">読みだすべき値かどうかを表すデリゲート</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> Where<T>( this TryGetNextValue<T> getter, Func<T, int, bool> predicate )
		{
			Checker.ArgumentNotNull( getter );
			Checker.ArgumentNotNull( predicate );

			int index = 0;

			return delegate( out T value )
			{
				// index counts every value read from the source, not only matches, so the
				// predicate receives the source position.
				while ( getter( out value ) )
					if ( predicate( value, index++ ) )
						return true;

				return false;
			};
		}

		/// <summary>
		/// 第二引数で与えたデリゲートで値を変換しながら読みだすデリゲートを作成します。
		/// </summary>
		/// <typeparam name="T">元の値の型</typeparam>
		/// <typeparam name="TResult">変換後の値の型</typeparam>
		/// <param name="getter">文字列を取り出すデリゲート</param>
		/// <param name="selector">変換を行うデリゲート</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<TResult> Select<T, TResult>( this TryGetNextValue<T> getter, Func<T, TResult> selector )
		{
			Checker.ArgumentNotNull( getter );
			Checker.ArgumentNotNull( selector );

			return delegate( out TResult value )
			{
				T valueT;
				bool result = getter( out valueT );
				// selector is called only for successful reads; at the end default(TResult) is
				// returned without calling it.
				value = result ? selector( valueT ) : default( TResult );

				return result;
			};
		}

		/// <summary>
		/// 第二引数で与えたデリゲートで値を変換しながら読みだすデリゲートを作成します。
		/// </summary>
		/// <typeparam name="T">元の値の型</typeparam>
		/// <typeparam name="TResult">変換後の値の型</typeparam>
		/// <param name="getter">文字列を取り出すデリゲート</param>
		/// <param name="selector">変換を行うデリゲート</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<TResult> Select<T, TResult>( this TryGetNextValue<T> getter, Func<T, int, TResult> selector )
		{
			Checker.ArgumentNotNull( getter );
			Checker.ArgumentNotNull( selector );

			int index = 0;

			return delegate( out TResult value )
			{
				T valueT;
				bool result = getter( out valueT );
				// index advances only on successful reads, so it equals the position in the
				// source.
				value = result ? selector( valueT, index++ ) : default( TResult );

				return result;
			};
		}

		/// <summary>
		/// 複数のシーケンスを接続するデリゲートを返します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="first">最初のシーケンス</param>
		/// <param name="second">続いて読みだされるシーケンス</param>
		/// <returns>作成されたデリゲート</returns>
		public static TryGetNextValue<T> Concat<T>( this TryGetNextValue<T> first, TryGetNextValue<T> second )
		{
			Checker.ArgumentNotNull( first );
			Checker.ArgumentNotNull( second );

			bool fist_mode = true;

			// fist_mode becomes false the first time first returns false; first is never called
			// again and every later call goes to second.
			return delegate( out T value ) { if ( fist_mode && ( fist_mode = first( out value ) ) ) return true; return second( out value ); };
		}

		/// <summary>
		/// 並び順が保持された値を返す全てのシーケンスを一つの値から一つ取りだせるマージされたシーケンスを作成します。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="first">一つ目のシーケンス</param>
		/// <param name="comparison">値を比較して並びを決める方法</param>
		/// <param name="others">複数のシーケンス</param>
		/// <returns>作成されたマージしたシーケンス</returns>
		public static MergedSet<T> Merge<T>( this TryGetNextValue<T> first, Comparison<T> comparison, params TryGetNextValue<T>[] others )
		{
			Checker.ArgumentNotNull( others );
			Checker.ArgumentNotNull( comparison );

			var merged_set = new MergedSet<T>( others.ConcatInFirst( new[] { first } ), comparison );

			return merged_set;
		}

		/// <summary>
		/// MergedSetに引数を追加したものを返します。
		/// </summary>
		/// <typeparam name="T">展開されるシーケンスの型。</typeparam>
		/// <param name="additional">追加されるシーケンス</param>
		/// <param name="others">追加対象となるMergedSet</param>
		/// <returns>引数othersで与えた値。</returns>
		public static MergedSet<T> MergeTo<T>( this TryGetNextValue<T> additional, MergedSet<T> others )
		{
			Checker.ArgumentNotNull( others );

			// A null additional is ignored, and the same MergedSet instance is returned so calls
			// can be chained.
			if ( additional != null )
				others.Merge( additional );

			return others;
		}

		/// <summary>
		/// TryGetNextValueを連続するIEnumerableに変換します。
		/// </summary>
		/// <typeparam name="T">シーケンスの型</typeparam>
		/// <param name="getter">変換するデリゲート</param>
		/// <returns>変換した連続するIEnumerable</returns>
		public static IEnumerable<T> Enumerate<T>( this TryGetNextValue<T> getter )
		{
			Checker.ArgumentNotNull( getter );

			// The iterator body is split into EnumerateCore because iterator code runs only when
			// enumeration starts; this way the null check runs at the call.
			return EnumerateCore<T>( getter );
		}

		/// <summary>
		/// TryGetNextValueを連続するIEnumerableに変換します。
		/// </summary>
		/// <typeparam name="T">シーケンスの型</typeparam>
		/// <param name="getter">変換するデリゲート</param>
		/// <returns>変換した連続するIEnumerable</returns>
		private static IEnumerable<T> EnumerateCore<T>( this TryGetNextValue<T> getter )
		{
			// Enumeration drives the shared getter, so enumerating the result a second time
			// continues from where the first stopped instead of restarting.
			T value;
			while ( getter( out value ) )
				yield return value;
		}

		#region MergedSet<T>

		/// <summary>
		/// 複数のシーケンスをマージして、その際の並びが保持されるシーケンスです。
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		public sealed partial class MergedSet<T> : NonElement
		{
			private readonly SearchTreePool<T, TryGetNextValue<T>> _getters;

			internal MergedSet( IEnumerable<TryGetNextValue<T>> getters, Comparison<T> comparison )
			{
				// Each getter is read once now; a getter that yields a value enters the pool keyed
				// by it, while an empty one maps to a default pair whose null Value is filtered
				// out. Keys are ordered by comparison.
				_getters = Enumerable2.Where( getters )
					.Select( ( getter, i ) =>
					{
						T value;
						return getter( out value ) ? TypeInference.Cache( value ).WithValue( getter ) : default( KeyValuePair<T, TryGetNextValue<T>> );
					} )
					.Where( pair => pair.Value != null )
					.ToSortedPool( null, null, comparison );
			}

			/// <summary>
			/// キューにその値が含まれているかを調べます。
			/// </summary>
			/// <param name="item">値</param>
			/// <returns>存在するならTrue</returns>
			public bool ContainsQueue( T item )
			{
				// Only the head values currently waiting in the pool are checked, not values
				// already returned or values deeper in a source.
				var result = _getters.ContainsKey( item );

				return result;
			}

			/// <summary>
			/// マージされたシーケンスから遅延評価で値を取り出すデリゲート。
			/// </summary>
			public TryGetNextValue<T> Delegate
			{
				// The delegate wraps this instance's method, so every delegate from this property
				// shares and drains the same pool.
				get { return new TryGetNextValue<T>( TryGetNextValue ); }
			}

			/// <summary>
			/// シーケンスを追加します。
			/// </summary>
			/// <param name="other">追加するシーケンス</param>
			public void Merge( TryGetNextValue<T> other )
			{
				Checker.ArgumentNotNull( other );

				T value;
				// The pool is keyed by each source's current head value. Assigning to a key that
				// is already present adds the source beside the one stored there, so two sources
				// with the same head value both stay.
				if ( other( out value ) )
					_getters[ value ] = other;
			}

			/// <summary>
			/// マージされたシーケンスから遅延評価で値を取り出すデリゲート。
			/// </summary>
			/// <param name="value">取得した値。</param>
			/// <returns>シーケンスに値が残っていればTrue</returns>
			public bool TryGetNextValue( out T value )
			{
				if ( _getters.Count == 0 )
				{
					value = default( T );
					return false;
				}

				// Takes the entry with the smallest head and re-inserts its source under the next
				// value. Example: A = [1,4], B = [2,3] gives pool {1:A, 2:B}; returning 1 gives
				// {2:B, 4:A}, then 2 gives {3:B, 4:A}, then 3, then 4. The output is sorted only
				// if each source is.
				var pair = _getters.RemoveFirst();

				value = pair.Key;

				T __value;

				if ( pair.Value( out __value ) )
					_getters[ __value ] = pair.Value;

				return true;

			}

			/// <summary>
			/// 文字列化します。
			/// </summary>
			/// <returns>文字列化したもの</returns>
			public sealed override string ToString()
			{
				// Shows the smallest and largest waiting head values and the number of sources
				// still in the pool.
				var result = string.Concat( "[", _getters.MinKey, "~~", _getters.MaxKey, ":", _getters.Count, "]" );

				return result;
			}
		}

		#endregion /* MergedSet<T> */
	}
}
