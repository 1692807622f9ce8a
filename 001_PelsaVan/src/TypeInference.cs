/*
 * Provides static extension helpers that let C# infer generic types from the arguments. They cover
 * identity casts for delegates and expression trees, small generators, clamping and NaN-aware
 * numeric helpers, collection conversions and random sequences. Many conversions first search a
 * chain of wrappers through IComposite's CompositeBase (the GetBase and GetBaseCore family) and
 * reuse an inner object that already has the requested edit mode, wrapping or copying only when
 * none does. Values are often lifted into the CachedItem<T> struct, whose TypeSwitch methods build
 * TypeSwitcher structs that test cases in call order and stop at the first type match. A matched
 * result travels on through the implicit conversion from TResult, and Default supplies the value
 * when no case matched.
 */
using PelsaVan.ComponentModel;
using PelsaVan.Linq.Expressions;
using PelsaVan.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.Collections;
using System.Runtime.CompilerServices;
using PelsaVan.Collections.Generic;
using PelsaVan.Linq;

namespace PelsaVan
{
  /// <summary>型推測の利用を可能にします。
  /// <para>時に TypeInference&lt;T&gt;クラスより優先して使用されます。</para>
  /// </summary>
  public static partial class TypeInference
  {
    #region BaseApi

    ///<summary>メソッドを使って2つのオブジェクトが等しいかどうかを確認します。</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Equals(object objA, object objB)
    {
      return object.Equals(objA, objB);
    }

    ///<summary>2つのオブジェクトをインスタンス同一性比較して、指定したオブジェクトインスタンスが同一と見なされるかどうかを判断します。</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool ReferenceEquals(object objA, object objB)
    {
      return object.ReferenceEquals(objA, objB);
    }

    /// <summary>T を要素とするコレクション型の一覧を返します。</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static IEnumerable<Type> TypesFor<T>()
    {
      // Passes the five closed generic types to the params overload of Array, so the result is a
      // Type[] in this order; none of the types is instantiated here.
      return Array
      (
        typeof(ObservableCollection<T>),
        typeof(ReadOnlyCollection<T>),
        typeof(ReadOnlyObservableCollection<T>),
        typeof(ReadOnlyVector<T>),
        typeof(ReadOnlyObservableVector<T>)
      );
    }
    #endregion

    #region Object

    /// <summary>型推測により、引数を指定された型として返します。</summary>
    public static T ReturnAs<T>(this T returnValue)
    {
      // Returns its argument unchanged; giving T explicitly, as in
      // items.ReturnAs<IComposite<IList<T>>>() below, upcasts at compile time without a run-time
      // cast.
      return returnValue;
    }

    /// <summary>obj に configure を実行して、obj をそのまま返します。</summary>
    public static T OC<T>(this T obj, Action<T> configure)
    {
      // configure runs before obj is returned, so settings are applied in place; for a value-type
      // T, configure receives a copy, and its changes to that copy are not in the returned value.
      configure(obj);
      return obj;
    }

    /// <summary>型推測により test == true ならば @true を返し、でなければ @false を返します。</summary>
    public static TResult Conditional<TResult>(this bool test, TResult @true, TResult @false)
    {
      // Both @true and @false are evaluated by the caller before this runs, unlike the ?:
      // operator; pass delegates through the Action or Func overloads when only one branch should
      // be computed.
      return
        test
          ? @true
          : @false;
    }

    public static Action Action(this bool test, Action @true, Action @false)
    {
      // Only selects a delegate; neither one is invoked here, so the caller decides when the
      // chosen one runs.
      return
        test
          ? @true
          : @false;
    }

    public static Func<TResult> Func<TResult>(this bool test, Func<TResult> @true, Func<TResult> @false)
    {
      // Like the Action overload, the chosen factory is returned without being invoked.
      return
        test
          ? @true
          : @false;
    }

    /// <summary>型推測により再帰式の返り値をメソッドに変換します。</summary>
    public static TFunc Recursive<TFunc>(Expression<Func<TFunc, Expression<TFunc>>> recursiveDefinition)
      where TFunc : class
    {
    	// The result of Expression2.RecursiveTuple, called with tail calls off, is used as a
    	// tuple; only Item1, typed as TFunc, is kept and the other items are dropped.
    	var
      dec =
      (
        Expression2
          .RecursiveTuple(recursiveDefinition, tailCall: false)
      );
      return dec.Item1;
    }
    #endregion

    #region Cast

    /// <summary>型推測により、引数をそのまま返します。</summary>
    public static Func<TResult> Func<TResult>(Func<TResult> func)
    {
      return func;
    }

    /// <summary>型推測により、引数をそのまま返します。</summary>
    public static Func<T, TResult> Func<T, TResult>(Func<T, TResult> func)
    {
      return func;
    }

    /// <summary>型推測により、引数をそのまま返します。</summary>
    public static Func<T1, T2, TResult> Func<T1, T2, TResult>(Func<T1, T2, TResult> func)
    {
      return func;
    }

    /// <summary>型推測により返り値に指定された再帰式を再帰メソッドに変換します。</summary>
    public static Func<T, T> FuncRecursive<T>(Expression<Func<Func<T, T>, Expression<Func<T, T>>>> recursiveDefinition)
    {
      // Same path as Recursive with TFunc fixed to Func<T, T>; only Item1 of the tuple is
      // returned.
      var
      dec =
      (
        PelsaVan.Linq.Expressions.Expression2
          .RecursiveTuple(recursiveDefinition, tailCall: false)
      );
      return dec.Item1;
    }

    /// <summary>型推測により返り値に指定された再帰式を再帰メソッドに変換します。</summary>
    public static Func<T, TResult> FuncRecursive<T, TResult>(Expression<Func<Func<T, TResult>, Expression<Func<T, TResult>>>> recursiveDefinition)
    {
      // Same path as Recursive with TFunc fixed to Func<T, TResult>; only Item1 of the tuple is
      // returned.
      var
      dec =
      (
        PelsaVan.Linq.Expressions.Expression2
          .RecursiveTuple(recursiveDefinition, tailCall: false)
      );
      return dec.Item1;
    }

    /// <summary>型推測により、引数が null だったときに何もしないメソッドを返し、引数をそのまま返します。</summary>
    public static Action Action(Action action)
    {
      // A null action becomes a new empty lambda, so callers can invoke the result without a null
      // check; a non-null action is returned as is.
      return
      action ??
        (
          () => { }
        );
    }

    /// <summary>型推測により、引数が null だったときに何もしないメソッドを返し、引数をそのまま返します。</summary>
    public static Action<T> Action<T>(Action<T> action)
    {
      // The discard parameter keeps the no-op's signature equal to Action<T>, so it can stand in
      // for a null argument.
      return
        action ??
        (
          (T _) => { }
        );
    }

    /// <summary>型推測により、引数が null だったときに何もしないメソッドを返し、引数をそのまま返します。</summary>
    public static Action<T1, T2> Action<T1, T2>(Action<T1, T2> action)
    {
      return
        action ??
        (
          (T1 a1, T2 a2) => { }
        );
    }

    /// <summary>型推測により、引数をそのまま返します。</summary>
    public static Comparison<T> Comparison<T>(Comparison<T> comparison)
    {
      return comparison;
    }

    /// <summary>型推測により、引数をそのまま返します。</summary>
    public static EqualityComparison<T> EqualityComparison<T>(EqualityComparison<T> comparison)
    {
      return comparison;
    }

    /// <summary>型推測により、式木の定数と演算を文脈に応じて置き換えます。</summary>
    public static Expression<Func<TResult>> Expression<TResult>(Expression<Func<TResult>> ex)
    {
      // The Func overloads apply ReplaceConst and then pass its result to ReplaceOperation; the
      // Action overloads below apply only ReplaceConst.
      return ex
        .ReplaceConst()
        .ReplaceOperation()
        ;
    }

    /// <summary>型推測により、式木の定数と演算を文脈に応じて置き換えます。</summary>
    public static Expression<Func<T, TResult>> Expression<T, TResult>(Expression<Func<T, TResult>> ex)
    {
      return ex
        .ReplaceConst()
        .ReplaceOperation()
        ;
    }

    /// <summary>型推測により、式木の定数と演算を文脈に応じて置き換えます。</summary>
    public static Expression<Func<T1, T2, TResult>> Expression<T1, T2, TResult>(Expression<Func<T1, T2, TResult>> ex)
    {
      return ex
        .ReplaceConst()
        .ReplaceOperation()
        ;
    }

    /// <summary>型推測により、定数を文脈に応じて置き換えます。</summary>
    public static Expression<Action> Expression(Expression<Action> ex)
    {
      // Only ReplaceConst is applied to Action trees; ReplaceOperation is not called for them.
      return ex
        .ReplaceConst()
        ;
    }

    /// <summary>型推測により、定数を文脈に応じて置き換えます。</summary>
    public static Expression<Action<T>> Expression<T>(Expression<Action<T>> ex)
    {
      return ex
        .ReplaceConst()
        ;
    }

    /// <summary>型推測により、定数を文脈に応じて置き換えます。</summary>
    public static Expression<Action<T1, T2>> Expression<T1, T2>(Expression<Action<T1, T2>> ex)
    {
      return ex
        .ReplaceConst()
        ;
    }
    #endregion

    #region Generator

    /// <summary>型推測により、引数をそのまま返します。</summary>
    public static T[] Array<T>(params T[] array)
    {
      // Returns the params array itself; when the caller passes an existing array, that same
      // instance comes back, so writes to the result change the caller's array.
      return array;
    }

    /// <summary>型推測により、item だけを要素とする配列を返します。</summary>
    public static T[] Array<T>(this T item)
    {
      // Always allocates a new one-element array holding item.
      return new[] { item };
    }

    /// <summary>型推測により、指定された値だけを含む列挙を返します。</summary>
    public static IEnumerable<TSource> Enumerate<TSource>(this TSource first)
    {
      // An iterator: first is captured at the call, but nothing runs until enumeration, and each
      // enumeration yields that one value once.
      yield
        return first;
    }


    // ToEmpty

    /// <summary>型推測により、空の列挙を返します。</summary>
    public static IEnumerable<T> ToEmpty<T>(this IEnumerable<T> arg)
    {
      // arg is only used to infer T and is never enumerated, so even a null arg gives an empty
      // sequence.
      return System.Linq.Enumerable.Empty<T>();
    }
    #endregion

    #region Caster

    /// <summary>型推測により、引数に新しいインスタンス (値型では既定値) を設定します。</summary>
    public static void SetNew<T>(out T arg)
      where T : new()
    {
      // Value types get default(T), which zeroes all fields without running any constructor;
      // reference types go through Activator.CreateInstance<T>, which runs the parameterless
      // constructor that the new() constraint requires.
      arg = typeof(T).IsValueType ? default(T) : System.Activator.CreateInstance<T>();
    }

    #region ElementFactory

    /// <summary>型推測により、指定された IEnumerable&lt;T&gt;の要素型に合ったファクトリーを返します。</summary>
    public static TypeInference<T>.TypeFactory ElementFactory<T>(this IEnumerable<T> sample)
    {
      // sample is never read; it only supplies T so that TypeInference<T>.Factory is chosen.
      return TypeInference<T>.Factory;
    }
    #endregion

    #region Null

    /// <summary>型推測により、null を保持する CachedItem を返します。</summary>
    public static TypeInference.CachedItem<T> Null<T>()
      where T : class
    {
      return new CachedItem<T>(null);
    }
    #endregion

    #region Extensions

    #region Cache

    /// <summary>型推測により、引数をキャッシュし内容の変更が可能なオブジェクトを返します。</summary>
    public static CachedItem<T> Cache<T>(this T item)
    {
      return new CachedItem<T>(item);
    }
    /// <summary>型推測により、引数を指定された型として保持する CachedItem を返します。その型でない場合は null を保持します。</summary>
    public static CachedItem<T> Cache<T>(this object item)
      where T : class
    {
      // item as T yields null when item is null or not a T, so a type mismatch never throws; for
      // example, Cache<string>(42) holds null.
      return new CachedItem<T>(item as T);
    }
    /// <summary>値を count 回繰り返す列挙を返します。count が負の場合は無限列挙を返します。</summary>
    public static IEnumerable<T> Repeat<T>(this T item, int count = -1)
    {
      // Delegates to CachedItem<T>.Repeat: a negative count yields item forever, 0 yields nothing,
      // 1 yields one item, and larger counts yield count copies; the default -1 is therefore
      // endless, so bound it with Take before materializing.
      return item.Cache().Repeat(count);
    }
    /// <summary>指定されたキーを付けた値を返します。</summary>
    public static KeyValuePair<TKey, T> WithKey<T, TKey>(this T item, TKey key)
    {
      // The argument becomes the Key and item becomes the Value of the pair.
      return item.Cache().WithKey(key);
    }
    ///<summary>型推測により、値を指定された型に変換します。列挙型へは基になる値のまま変換します。</summary>
    public static TResult ConvertAs<TResult>(this object value)
    {
      // Enum targets go through Enum.ToObject, which takes an integral or enum value and produces
      // the enum even if no member has that number.
      if (typeof(TResult).IsEnum)
        return (TResult)System.Enum.ToObject(typeof(TResult), value);

      // Other targets use Convert.ChangeType, which needs an IConvertible value and rounds
      // floating values to the nearest even integer: ConvertAs<int>(2.5) gives 2 and
      // ConvertAs<int>(3.7) gives 4. A null value converted to a value type throws.
      return (TResult)System.Convert.ChangeType(value, typeof(TResult));
    }

    ///<summary>型推測により、引数が null の場合例外を送出します。</summary>
    public static void ArgumentNotNull<T>(this T arg, int skipTrace = 1)
      where T : class
    {
      // skipTrace is incremented by one so that this extra stack frame is counted along with the
      // frames the caller asked to skip.
      Checker.ArgumentNotNull(arg, skipTrace + 1);
    }
    #endregion

    #region Swither

    ///<summary>型推測により、型判定によるスイッチを返します。</summary>
    public static TypeInference.TypeSwitcher<TTest> TypeSwitch<TTest>(this TypeInference.CachedItem<TTest> test)
      where TTest : class
    {
      // Switches on the wrapped Item, so a CachedItem holding null matches no Case and falls
      // through to Default.
      return new TypeInference.TypeSwitcher<TTest>(test.Item);
    }

    ///<summary>型推測により、既定の結果を持つ型判定によるスイッチを返します。</summary>
    public static TypeInference.TypeSwitcher<TTest, TResult> TypeSwitch<TTest, TResult>(this TypeInference.CachedItem<TTest> test, TResult @default = default(TResult))
      where TTest : class
    {
      // @default is stored as the switch's initial result, but Default(selector) returns the
      // selector's value when no case matched, so outside the Result property it mainly fixes
      // TResult.
      return new TypeInference.TypeSwitcher<TTest, TResult>(test.Item, @default);
    }

    ///<summary>型推測により、値そのものの型判定によるスイッチを返します。</summary>
    public static TypeInference.TypeSwitcher<TTest> TypeSwitch<TTest>(this TTest test)
      where TTest : class
    {
      return new TypeInference.TypeSwitcher<TTest>(test);
    }

    ///<summary>型推測により、値そのものの既定の結果を持つ型判定によるスイッチを返します。</summary>
    public static TypeInference.TypeSwitcher<TTest, TResult> TypeSwitch<TTest, TResult>(this TTest test, TResult @default)
      where TTest : class
    {
      return new TypeInference.TypeSwitcher<TTest, TResult>(test, @default);
    }

    ///<summary>値を指定された最小値と最大値の範囲に制限します。</summary>
    public static T Limit<T>(this T value, T min, T max)
      where T : struct, IComparable<T>
    {
      // min is compared first, so when min > max a value below min returns min. Examples:
      // Limit(15, 0, 10) gives 10, Limit(-3, 0, 10) gives 0, and Limit(5, 10, 0) gives 10.
      return
        value.CompareTo(min) < 0
          ? min
          : value.CompareTo(max) > 0
            ? max
            : value;
    }

    ///<summary>値を指定された最大値以下に制限します。</summary>
    public static T LimitMax<T>(this T value, T max)
      where T : struct, IComparable<T>
    {
      // A value equal to max returns value itself; only a strictly greater value is replaced.
      return
        value.CompareTo(max) > 0
          ? max
          : value;
    }

    ///<summary>値を指定された最小値以上に制限します。</summary>
    public static T LimitMin<T>(this T value, T min)
      where T : struct, IComparable<T>
    {
      return
        value.CompareTo(min) < 0
          ? min
          : value;
    }

    ///<summary>有効な値の優先度を指定して2つのdoubleの値の返り値を返します。</summary>
    public static double Valid(this double a, double b)
    {
      // The tests run in a fixed priority: a NaN b loses first, then a NaN a, then an infinite b,
      // then an infinite a; otherwise a wins. Examples: Valid(NaN, 2) = 2, Valid(1, +Inf) = 1,
      // Valid(+Inf, 2) = 2, Valid(+Inf, NaN) = +Inf, Valid(NaN, NaN) = NaN, Valid(1, 2) = 1.
      return
        double.IsNaN(b)
          ? a
          : double.IsNaN(a)
            ? b
            : double.IsInfinity(b)
              ? a
              : double.IsInfinity(a)
                ? b
                : a;
    }

    ///<summary>有効な値の優先度を指定して2つのfloatの値の返り値を返します。</summary>
    public static float Valid(this float a, float b)
    {
      // Same priority as the double overload, using float's NaN and infinity tests.
      return
        float.IsNaN(b)
          ? a
          : float.IsNaN(a)
            ? b
            : float.IsInfinity(b)
              ? a
              : float.IsInfinity(a)
                ? b
                : a;
    }

    ///<summary>double値が正規の値 (NaN または無限でない) かどうかを判断します。</summary>
    public static bool IsNormal(this double value)
    {
      // Returns true for every finite value, including zero and subnormal numbers; only NaN and
      // both infinities give false.
      if (double.IsNaN(value))
        return false;

      return !double.IsInfinity(value);
    }

    ///<summary>float値が正規の値 (NaN または infinite でない) かどうかを判断します。</summary>
    public static bool IsNormal(this float value)
    {
      if (float.IsNaN(value))
        return false;

      return !float.IsInfinity(value);
    }
    #endregion

    #endregion
    #endregion

    #region EditableValue

    public static IEditableValue<T> EditableValue<T>(T @default = default(T))
    {
      // Each call makes a new mutable holder that starts at @default; holders are never shared
      // between calls.
      return new EditableValueImpl<T>(@default);
    }
    #endregion

    #region ToDictionary

    public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>
    (
      this IEnumerable<KeyValuePair<TKey, TValue>> pairs,
      IEqualityComparer<TKey> comparer = null
    )
    {
      // A null comparer leaves the dictionary on the default equality comparer for TKey.
      var dict
      = comparer == null
        ? new Dictionary<TKey, TValue>()
        : new Dictionary<TKey, TValue>(comparer);

      // The indexer is used rather than Add, so a repeated key keeps its last value instead of
      // throwing: the pairs (a,1),(a,2) give a = 2.
      foreach (var pair in pairs)
        dict[pair.Key] = pair.Value;

      return dict;
    }

    public static SearchTree<TKey, TValue> ToDictionarySorted<TKey, TValue>
    (
      this IEnumerable<KeyValuePair<TKey, TValue>> pairs,
      IComparer<TKey> comparer = null
    )
    {
      // The comparer, possibly null, goes straight to SearchTree; pairs are assigned in input
      // order through its indexer.
      var dict = new SearchTree<TKey, TValue>(comparer);

      foreach (var pair in pairs)
        dict[pair.Key] = pair.Value;

      return dict;
    }

    public static SearchTreePool<TKey, TValue> ToDictionarySortedPool<TKey, TValue>
    (
      this IEnumerable<KeyValuePair<TKey, TValue>> pairs,
      IComparer<TKey> comparer = null,
      IEqualityComparer<TValue> valueComparer = null
    )
    {
      // Both comparers, possibly null, go straight to SearchTreePool; pairs are assigned in input
      // order through its indexer.
      var dict = new SearchTreePool<TKey, TValue>(comparer, valueComparer);

      foreach (var pair in pairs)
        dict[pair.Key] = pair.Value;

      return dict;
    }
    #endregion

    #region By

    public static Queue<T> ToQueue<T>(this IEnumerable<T> items)
    {
      Checker.NotNull(items);

      var result = new Queue<T>(items);
      return result;
    }

    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> items)
    {
      Checker.NotNull(items);

      // HashSet keeps one copy of each equal item under the default comparer, so Count can be
      // smaller than the input's length.
      var result = new HashSet<T>(items);
      return result;
    }

    public static LinkedList<T> ToLinkedListCast<T>(this IEnumerable<T> items)
    {
      Checker.NotNull(items);

      // An input that is already a LinkedList<T> is returned as the same instance, not copied, so
      // changes to the result change the input; any other sequence is copied into a new list.
      var result = items as LinkedList<T> ?? new LinkedList<T>(items);
      return result;
    }
    #endregion

    #region LinkedListNode

    public static void Remove<T>(this LinkedListNode<T> node)
    {
      // A null node, or one already detached from its list, is ignored instead of failing.
      if (node == null || node.List == null)
        return;

      node.List.Remove(node);
      return;
    }

    public static void RemoveAfterAll<T>(this LinkedListNode<T> lastNode)
    {
      if (lastNode == null)
        return;

      // Each pass removes the current successor, which relinks lastNode.Next to the node after it;
      // the loop ends when lastNode is the tail, and lastNode itself stays in the list.
      while (lastNode.Next != null)
        lastNode.Next.Remove();
    }

    public static void RemoveBeforeAll<T>(this LinkedListNode<T> firstNode)
    {
      if (firstNode == null)
        return;

      // Mirror of RemoveAfterAll: predecessors are removed one by one until firstNode is the head,
      // and firstNode stays in the list.
      while (firstNode.Previous != null)
        firstNode.Previous.Remove();
    }

    #region Add

    public static void AddAfter<T>(this LinkedListNode<T> prev, LinkedListNode<T> after)
    {
      // Does nothing when prev is null or detached; LinkedList.AddAfter throws if after already
      // belongs to a list.
      if (prev == null || prev.List == null)
        return;

      prev.List.AddAfter(prev, after);
      return;
    }

    public static void AddBefore<T>(this LinkedListNode<T> next, LinkedListNode<T> before)
    {
      // Does nothing when next is null or detached; LinkedList.AddBefore throws if before already
      // belongs to a list.
      if (next == null || next.List == null)
        return;

      next.List.AddBefore(next, before);
      return;
    }

    public static LinkedListNode<T> AddAfter<T>(this LinkedListNode<T> prev, T value)
    {
      // Returns null instead of a new node when prev is null or detached, so callers must check
      // the result.
      if (prev == null || prev.List == null)
        return null;

      return prev.List.AddAfter(prev, value);
    }

    public static LinkedListNode<T> AddBefore<T>(this LinkedListNode<T> next, T value)
    {
      // Returns null instead of a new node when next is null or detached, so callers must check
      // the result.
      if (next == null || next.List == null)
        return null;

      return next.List.AddBefore(next, value);
    }
    #endregion

    #region ToIterator

    public static NodeIterator<T> ToIterator<T>(this LinkedListNode<T> node)
    {
      return new LinkListNodeIterator<T>(node);
    }

    public static NodeIterator<T> GetNodeIterator<T>(this IEnumerable<T> items)
    {
      Checker.NotNull(items);

      NodeIterator<T> result;

      // Cases are tried in order and the first type match wins. The explicit NodeIterator<T> cast
      // in the first case fixes TResult, so the concrete iterators of the later cases convert to
      // it.
      result =
      items
        .Cache()
        .TypeSwitch()
        .Case((LinkedList<T> cast) =>
          (NodeIterator<T>)
          new LinkListNodeIterator<T>(cast)
        )
        .Case((IList<T> cast) =>
          new ListNodeIterator<T>(cast)
        )
        .Default(() =>
          new EnumerableNodeIterator<T>(items));

      return (result);
    }
    #endregion
    #endregion

    #region ToArray

    #region As

    public static T[] ToArrayCast<T>(this IEnumerable<T> items)
    {
      Checker.NotNull(items);

      T[] result;

      // An array input is returned as the same instance, not copied. An IComposite<T[]> returns
      // its base array when it has one; otherwise, like any other sequence, a new array is made by
      // ToArray. Callers that modify the result may therefore modify the source.
      result =
      items
        .Cache()
        .TypeSwitch()
        .Case((T[] cast) =>
          cast)
        .Case((IComposite<T[]> cast) =>
          cast.CompositeBase ?? items.ToArray())
        .Default(() =>
          items.ToArray());

      return (result);
    }
    #endregion

    public static TArray ToArrayCopy<TArray>(this TArray array)
      where TArray : class, ICloneable, IList, ICollection, IEnumerable, IStructuralComparable, IStructuralEquatable
    {
      Checker.ArgumentNotNull(array);
      // The constraint list matches the interfaces System.Array implements, but only this run-time
      // check confirms that array really is an array.
      Checker.ArgumentTrue(array is Array);

      // The double cast through object lets the generic TArray convert to Array. TArray must be a
      // concrete array type such as int[], because the element type below comes from
      // typeof(TArray), not from the run-time array.
      var array_cast = (Array)(object)(array as IList);
      // Makes an array with the same element type and the same length in each dimension, then
      // copies the elements into it.
      var result
      =
      (TArray)(object)(
        System.Array.CreateInstance
        (
          typeof(TArray).GetElementType(),
          System.Linq.Enumerable.Range(0, array_cast.Rank).Select
          (
            i => array_cast.GetLength(i)
          )
          .ToArray()
        )
      );
      // Array.Copy with the total Length copies every element in row-major order across all
      // dimensions; for example, an int[2,3] copies 6 elements. The copy is shallow, so reference
      // elements are shared.
      System.Array.Copy(array_cast, (Array)(object)result, array_cast.Length);
      return result;
    }

    public static void Sort<T>(this T[] array, IComparer<T> comparer)
    {
      // Array.Sort is not stable, so elements that compare equal may change their relative order.
      System.Array.Sort(array, comparer);
    }

    public static void Sort<T>(this T[] array, Comparison<T> comparison)
    {
      System.Array.Sort(array, comparison);
    }
    #endregion

    #region ToReadOnly

    #region As

    public static ReadOnlyVector<T> ToReadOnlyVector<T>(this IList<T> list)
    {
      Checker.NotNull(list);

      // The null argument only fixes TResult as ReadOnlyVector<T>. An input that is already one is
      // returned as is; otherwise list is wrapped in a new ReadOnlyVector<T>.
      var result
      =
        list
        .Cache()
        .TypeSwitch((ReadOnlyVector<T>)null)
        .Case((ReadOnlyVector<T> cast) =>
          cast)
        .Default(() =>
          new ReadOnlyVector<T>(list));

      return (result);
    }

    public static ReadOnlyObservableVector<T> ToReadOnlyObservable<T>(this IList<T> list)
    {
      Checker.NotNull(list);

      // An existing ObservableCollection is wrapped directly, so the view follows its later
      // changes; any other list is first copied into a new ObservableCollection, so later changes
      // to list are not seen.
      var result
      =
        list
        .Cache()
        .TypeSwitch((ReadOnlyObservableVector<T>)null)
        .Case((ReadOnlyObservableVector<T> cast) =>
          cast)
        .Case((ObservableCollection<T> cast) =>
          new ReadOnlyObservableVector<T>(cast))
        .Default(() =>
          new ReadOnlyObservableVector<T>(new ObservableCollection<T>(list)));

      return (result);
    }

    public static IEditableList<T> ToReadOnly<T>(this IEditableList<T> items)
    {
      Checker.NotNull(items);

      // The innermost read-only IEditableList in the composite chain is reused. Otherwise the
      // innermost IList<T> is wrapped in VeiledListArrayOut, falling back to items' own
      // CompositeBase when the chain holds no IList<T>. The ReturnAs call is a compile-time
      // upcast, so IEditableList<T> must be an IComposite<IList<T>>.
      var result
      =
        items.GetBase((IEditableList<T> list) =>
          list.Type.IsReadOnlyValue())
        ??
        new VeiledListArrayOut<T>(
          items.GetBase((IList<T> list) =>
            true)
          ??
          items.ReturnAs<IComposite<IList<T>>>().CompositeBase)
          .ReturnAs<IEditableList<T>>()
        ;

      return (result);
    }

    public static IKeyValueCollection<TKey, TValue> ToReadOnly<TKey, TValue>(this IKeyValueCollection<TKey, TValue> items)
    {
      Checker.NotNull(items);

      // Reuses the innermost collection in the chain whose Type reports read-only; otherwise items
      // itself is wrapped.
      var result
      =
        items.GetBaseCore((IKeyValueCollection<TKey, TValue> check) =>
          check.Type.IsReadOnlyValue())
        ??
        new ReadOnlyKeyValueCollection<TKey, TValue>(items);

      return (result);
    }

    public static IDictionary<TKey, TValue> ToReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
    {
      Checker.NotNull(dictionary);

      // Uses IDictionary.IsReadOnly, so the innermost read-only dictionary in the chain is reused;
      // a new ReadOnlyDictionary wrapper is made only when none is found.
      var result
      =
        dictionary.GetBaseCore((IDictionary<TKey, TValue> check) =>
          check.IsReadOnly)
        ??
        dictionary.ToReadOnlyDictionary()
        ;

      return result;
    }
    #endregion

    internal static Collections.Generic.ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
    {
      Checker.NotNull(dictionary);

      // Collections.Generic resolves inside the PelsaVan namespace, so this is PelsaVan's
      // ReadOnlyDictionary and not the System one.
      var result
      =
        new Collections.Generic.ReadOnlyDictionary<TKey, TValue>(dictionary);

      return result;
    }
    #endregion

    #region ToEditableList

    public static IEditableList<T> ToConvertedList<T, TOriginal
      >(this IList<TOriginal> original, IValueConverter<T, TOriginal> converter)
    {
      // Neither argument is checked here; both go to the new VeiledConvertedList as given.
      return new VeiledConvertedList<T, TOriginal>(original, converter);
    }

    /// <summary>型推測により、列挙を指定された編集モードの編集可能なリストとして取得または作成します。</summary>
    public static IEditableList<T> ToEditableList<T>(this IEnumerable<T> items
      , TensorTypes editModeMask = TensorTypes.FlexibleList)
    {
      Checker.NotNull(items);



      // An IList<T>, found directly or along the composite chain, takes priority, then an
      // IVector<T>; only a plain sequence falls through to the switch below.
      var base_list = items as IList<T> ?? items.GetBase((IList<T> check) => true);
      if (base_list != null)
        return ToEditableList(base_list, editModeMask);



      var base_vector = items as IVector<T> ?? items.GetBase((IVector<T> check) => true);
      if (base_vector != null)
        return ToEditableList(base_vector, editModeMask);


      // Only the edit-mode part of the mask is used. Fixed-size and read-only results are built
      // over a fresh array copy, so later changes to items are not reflected, and any mode value
      // not listed is treated as read-only.
      switch (editModeMask.EditMode())
      {
        case TensorTypes.FlexibleList:
          return Containers.EditableList(items);

        case TensorTypes.EditModeFixedSize:
          return new VeiledListArray<T>(items.ToArray());

        default:
        case TensorTypes.EditModeReadOnlyValue:
          return new VeiledListArrayOut<T>(items.ToArray());
      }
    }

    private static IEditableList<T> ToEditableList<T>(this IVector<T> list, TensorTypes editModeMask)
    {
      IEditableVector<T> base_vector;

      // base_vector is assigned only when the mask is not read-only, because && skips its right
      // side otherwise; the value is used only inside this branch.
      if (!editModeMask.IsReadOnlyValue()
        &&
        (
          base_vector
          =
          list.GetBase((IEditableVector<T> check) =>
            true)
        ) != null)
      {
        // Any IEditableList in the chain is returned whatever its mode; otherwise the editable
        // vector found above is wrapped.
        return (list.GetBase((IEditableList<T> check) =>
          true)
          ?? new VeiledListVector<T>(base_vector));
      }
      else
      {
        // Read-only requests, and vectors with no editable base, reuse a read-only IEditableList
        // from the chain or wrap the innermost IVector<T>.
        return (list.GetBase((IEditableList<T> check) =>
          check.Type.IsReadOnlyValue())
          ?? new VeiledListOutVector<T>(list.GetBase((IVector<T> check) =>
          true)));
      }
    }

    private static IEditableList<T> ToEditableList<T>(this IList<T> list, TensorTypes editModeMask)
    {
      // Each case first looks for an IEditableList already in the chain with the wanted mode, the
      // flexible case accepting any; otherwise the innermost IList<T> is wrapped in the wrapper
      // for that mode. Unknown modes fall into the read-only case.
      switch (editModeMask.EditMode())
      {
        case TensorTypes.FlexibleList:
          return (list.GetBase((IEditableList<T> check) =>
            true)
            ?? new VeiledList<T>(list.GetBase((IList<T> check) =>
            true)));

        case TensorTypes.EditModeFixedSize:
          return (list.GetBase((IEditableList<T> check) =>
            check.Type.IsFixedSize())
            ?? new VeiledListArray<T>(list.GetBase((IList<T> check) =>
            true)));

        default:
        case TensorTypes.EditModeReadOnlyValue:
          return (list.GetBase((IEditableList<T> check) =>
            check.Type.IsReadOnlyValue())
            ?? new VeiledListArrayOut<T>(list.GetBase((IList<T> check) =>
            true)));
      }
    }
    #endregion

    #region ToEditableCollection

    public static IEditableKeyValueCollection<TKey, TValue> ToEditableCollection<TKey, TValue>
      (this IEnumerable<KeyValuePair<TKey, TValue>> items
      , TensorTypes mode = TensorTypes.FlexibleList)
    {
      // Casting to the non-generic IEnumerable selects the private overload; the lambda is passed,
      // not run, so the dictionary copy is made only if no reusable base is found.
      return
      ((IEnumerable)items)
        .ToEditableCollection(mode,
          () =>
          {
            return items.ToDictionary();
          });
    }

    public static IEditableKeyValueCollection<TKey, TValue> ToEditableCollection<TKey, TValue>
      (this IKeyValueCollection<TKey, TValue> items
      , TensorTypes mode = TensorTypes.FlexibleList)
    {
      return
      ((IEnumerable)items)
        .ToEditableCollection(mode,
          () =>
          {
            // The copy reads each key's value through the collection's indexer, pairs them with
            // ZipValue, and builds a dictionary from the pairs.
            return
              Enumerable2.ZipValue(items.Keys, (TKey index) =>
                items[index])
              .ToDictionary();
          });
    }

    private static IEditableKeyValueCollection<TKey, TValue> ToEditableCollection<TKey, TValue>
      (this IEnumerable items
      , TensorTypes mode
      , Func<IDictionary<TKey, TValue>> copy)
    {
      // First choice: an IEditableKeyValueCollection in the chain whose edit mode and index mode
      // both equal the request, returned without a wrapper.
      var result
      =
        items.GetBaseCore<IEditableKeyValueCollection<TKey, TValue>>(
          (IEditableKeyValueCollection<TKey, TValue> d) =>
            d.Type.EditMode() == mode.EditMode()
            &&
            d.Type.IndexMode() == mode.IndexMode())
      ;
      if (result != null)
        return result;



      // A zero edit-mode part takes this branch. It reuses a dictionary in the chain with zero
      // edit mode and the same index mode, or builds one with Containers.Dictionary from a fresh
      // copy, and wraps the result in VeiledDictionary.
      if (mode.EditMode() == default(TensorTypes))
      {
        var dict
        =
          (
            items.GetBaseCore((IDictionary<TKey, TValue> d) =>
              d.EditMode<TKey, TValue>() == default(TensorTypes)
              &&
              d.IndexMode<TKey, TValue>() == mode.IndexMode())
          )
          ?? Containers.Dictionary<TKey, TValue>(mode, null, null, copy())
        ;
        return (new VeiledDictionary<TKey, TValue>(dict));
      }
      else if (mode.EditMode() == TensorTypes.EditModeFixedSize)
      {
        // Fixed-size requests reuse any collection in the chain that is not read-only, wrapped so
        // its size cannot change; failing that, a dictionary that is not read-only, or else a
        // copy.
        var fixed_size
        =
          (
            items.GetBaseCore((IEditableKeyValueCollection<TKey, TValue> d) =>
              !d.Type.IsReadOnlyValue())
          );

        if (fixed_size != null)
          return new VeiledKeyValueCollectionSizeFixed<TKey, TValue>(fixed_size);

        var fixed_dict
        =
          (
            items.GetBaseCore((IDictionary<TKey, TValue> d) =>
              !d.EditMode<TKey, TValue>().IsReadOnlyValue())
          )
          ?? copy()
        ;
        return (new VeiledDictionarySizeFixed<TKey, TValue>(fixed_dict));
      }
      else
      {
        // Every other edit mode is served read-only: any key-value collection in the chain first,
        // then any dictionary, then a copy.
        var base_readonly
        =
          items.GetBaseCore((IKeyValueCollection<TKey, TValue> d) =>
            true);

        if (base_readonly != null)
          return new VeiledKeyValueCollectionOut<TKey, TValue>(base_readonly);


        var base_dict
        =
          (
            items.GetBaseCore((IDictionary<TKey, TValue> d) =>
              true))
          ??
          copy()
        ;
        return
          new VeiledDictionaryOut<TKey, TValue>(base_dict);
      }
    }
    #endregion

    #region Collection

    public static SortedSet<T> CreateSet<T>(this IComparer<T> comparer, IEnumerable<T> copy = null)
    {
      // copy is passed through and may be null; construction is left to TypeInference<T>.Factory.
      var result = TypeInference<T>.Factory.SortedSet(comparer, copy);
      return result;
    }

    public static HashSet<T> CreateSet<T>(this IEqualityComparer<T> comparer, IEnumerable<T> copy = null)
    {
      var result = TypeInference<T>.Factory.HashSet(comparer, copy);
      return result;
    }
    #endregion

    #region GetBase

    public static T GetBase<T>(T obj, Predicate<T> predicateGetIt, bool deep = true)
      where T : class
    {
      Checker.ArgumentNotNull(predicateGetIt);

      // With deep false, the predicate is tried on obj before the null check, so it may receive
      // null, and a match returns the outermost matching object. Example: in the chain A over B
      // over C, with A and C matching, the result is A.
      if (!deep
        && predicateGetIt(obj))
        return obj;

      if (obj == null)
        return default(T);

      // With deep true, the composite base is searched first and obj is tested only when nothing
      // deeper matched, so the same chain returns C. IfIs yields null when obj is not an
      // IComposite<T>, which ends the recursion.
      var result
      =
        obj.Cache()
        .IfIs((IComposite<T> cast) =>
          GetBase(cast.CompositeBase, predicateGetIt, deep)
        )
        ?? (deep && predicateGetIt(obj)
        ? obj
        : (T)null)
      ;
      return result;
    }

    public static T GetBase<T>(this T obj) where T : class
    {
      if (obj == null)
        return default(T);

      // Follows IComposite<T> bases to the innermost non-null object; when a base is null the
      // recursion returns null and ?? keeps the current obj, so a non-composite obj is its own
      // result.
      var result
      =
        obj.Cache()
        .IfIs((IComposite<T> cast) =>
          GetBase(cast.CompositeBase))
      ?? obj;
      return result;
    }

    public static T GetBase<T>(this T obj, Func<T, T> baseSelector) where T : class
    {
      Checker.ArgumentNotNull(baseSelector);

      // Applies baseSelector repeatedly until it returns null and returns the last non-null
      // object; for example, a selector that returns a parent yields the root. A null obj returns
      // null without calling the selector.
      var result
      =
        obj
        .Cache()
        .IfNotNull((T cast_obj) =>
          GetBase(baseSelector.Invoke(cast_obj), baseSelector))
        ?? obj;
      return result;
    }

    public static T GetBase<T>(T obj, Func<T, T> baseSelector, Predicate<T> predicateGetIt) where T : class
    {
      Checker.ArgumentNotNull(baseSelector);

      // Walks the same selector chain and returns the deepest object the predicate accepts, or
      // null. At the end of the chain the predicate is called with null, so it must accept a null
      // argument.
      var result
      =
        obj
        .Cache()
        .IfNotNull((T cast_obj) =>
          GetBase(baseSelector.Invoke(cast_obj), baseSelector, predicateGetIt))
        ?? (predicateGetIt(obj)
        ? obj
        : (T)null);
      return result;
    }

    internal static IEnumerable<T> GetBase<T>(this IEnumerable<T> items)
    {
      // Unwraps IComposite<IEnumerable<T>> layers while each has a non-null base; a wrapper whose
      // base is null is returned itself.
      var composite = items as IComposite<IEnumerable<T>>;
      if (composite != null
        && composite.CompositeBase != null)
        return composite.CompositeBase.GetBase();

      return items;
    }

    private static TList GetBase<T, TList>(this IEnumerable<T> items, TensorTypes editMode)
      where TList : class, IList<T>
    {
      // Keeps a list whose edit mode equals the edit-mode part of editMode; the search goes
      // through GetBaseCore, so the innermost such list wins.
      var result = items.GetBase((TList lst) =>
      {
        return
          lst.EditMode<T>()
          ==
          editMode.EditMode();
      });

      return result;
    }

    internal static TList GetBase<T, TList>(this IEnumerable<T> items, Predicate<TList> checkBase)
      where TList : class, IEnumerable
    {
      // Forwards to GetBaseCore; the constraint lets TList be any enumerable type, not only a
      // list.
      var result = items.GetBaseCore(checkBase);

      return result;
    }

    private static TList GetBaseCore<TList>(this IEnumerable items, Predicate<TList> checkBase)
      where TList : class, IEnumerable
    {
      // The base is searched first, so the innermost match wins over items itself. A composite
      // that returns itself as base is not recursed into, and a null base ends the search because
      // the method only applies as to it.
      var composite = items as IComposite<IEnumerable>;
      if (composite != null
        && !object.ReferenceEquals(items, composite.CompositeBase))
      {
        {
          var found = composite.CompositeBase.GetBaseCore(checkBase);
          if (found != null)
            return found;
        }
      }

      // items is tested last: it must be a TList and pass checkBase, otherwise the search yields
      // null.
      var _items = items as TList;
      if (_items != null
        && checkBase(_items))
      {
        return _items;
      }

      return null;
    }
    #endregion

    #region Math

    public static IEnumerable<int> GetIntegers(this Random rand
      , int minValue = int.MinValue, int maxValue = int.MaxValue)
    {
      Checker.NotNull(rand);

      // An empty or inverted range yields an empty sequence instead of reaching Random.Next with
      // bad bounds.
      if (minValue >= maxValue)
        return System.Linq.Enumerable.Empty<int>();

      // The sequence is endless and lazy: rand is called once per element as it is enumerated.
      // With both defaults rand.Next() is used; otherwise Next(minValue, maxValue) excludes
      // maxValue, so (1, 7) yields values from 1 to 6.
      return Sequence.Loop().Select((int _) =>
        (minValue == int.MinValue && maxValue == int.MaxValue)
          ? rand.Next()
          : rand.Next(minValue, maxValue));
    }
    
    public static IEnumerable<double> GetDoubles(this Random rand)
    {
      Checker.NotNull(rand);

      // Endless and lazy; each element is a fresh NextDouble in [0, 1).
      return Sequence.Loop().Select((int _) => rand.NextDouble());
    }

    #region List

    public static T GetNext<T>(this Random rand, IList<T> list)
    {
      Checker.NotNull(rand);
      Checker.ArgumentNotNull(list);
      // An empty list is refused here, since Next(0, 0) returns 0 and list[0] would be out of
      // range.
      Checker.ArgumentTrue(list.Count > 0);

      // The upper bound is exclusive, so the index runs from 0 to Count - 1.
      var result = list[rand.Next(0, list.Count)];
      return result;
    }

    public static void Swap<T>(ref T a, ref T b)
    {
      var temp = a;
      a = b;
      b = temp;
    }

    public static void Swap<T>(this IList<T> list, int indexA, int indexB)
    {
      // Indices are not checked here; swapping an index with itself leaves the list unchanged.
      var temp = list[indexA];
      list[indexA] = list[indexB];
      list[indexB] = temp;
    }

    public static void Swap<T>(this IEditableVector<T> vector, int indexA, int indexB)
    {
      // Reads go through the vector indexer, but writes go through the
      // IEditableKeyValueCollection<int, T> view, so the vector must also implement that interface
      // at run time or the cast throws.
      var temp = vector[indexA];

      ((IEditableKeyValueCollection<int, T>)vector)[indexA] = vector[indexB];
      ((IEditableKeyValueCollection<int, T>)vector)[indexB] = temp;
    }
    #endregion

    #endregion

    #region Collection

    #region KeyValuePair

    #region Create

    public static CrossKey<TOuterKey, TInnerKey> CrossKey<TOuterKey, TInnerKey>(TOuterKey outerKey, TInnerKey innerKey)
    {
      return new CrossKey<TOuterKey, TInnerKey>(outerKey, innerKey);
    }
    #endregion

    #region TypeInference

    public static KeyValuePair<TKey, TValue> KeyValuePair<TKey, TValue>(this TKey key, TValue value)
    {
      return new KeyValuePair<TKey, TValue>(key, value);
    }
    #endregion

    #region Collection

    public static Func<TKey, TValue> Getter<TKey, TValue>(this IKeyValueCollection<TKey, TValue> collection)
    {
      // The delegate captures collection and reads it on every call, so it sees later changes.
      return (TKey index) =>
        collection[index];
    }

    public static Action<TKey, TValue> Setter<TKey, TValue>(this IKeyValueSetter<TKey, TValue> collection)
    {
      // The delegate captures collection and writes through its indexer on every call.
      return (TKey index, TValue value) =>
        collection[index] = value;
    }
    #endregion
    #endregion
    #endregion


    #region TTypeSwitcher

    ///<summary>型判定によるスイッチの代わりになります。
    /// <para>スイッチのように記述できますが順に型判定キャストする処理ですので透過しないメソッド呼出がある事を忘れないでください。
    /// クリティカルな箇所では if 文を使い明示的にキャストするほうが良い場合もありますので、参考程度にお考えください。
    /// </para>
    /// </summary>
    public partial struct TypeSwitcher<TTest>
    {
      /// <summary>
      /// False once an action case has run. default(TypeSwitcher&lt;TTest&gt;) has it false, which
      /// is how a handled switch stops later cases.
      /// </summary>
      private readonly bool _continue;
      private readonly TTest _test;

      #region BaseApi

      ///<summary>メソッドを使って2つのオブジェクトが等しいかどうかを確認します。</summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public static bool Equals(object objA, object objB)
      {
        return object.Equals(objA, objB);
      }

      ///<summary>2つのオブジェクトをインスタンス同一性比較して、指定したオブジェクトインスタンスが同一と見なされるかどうかを判断します。</summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public static bool ReferenceEquals(object objA, object objB)
      {
        return object.ReferenceEquals(objA, objB);
      }
      #endregion
      #region Public Properties

      /// <summary>選択処理を継続中かどうか。</summary>
      public bool Continue
      {
        get
        {
          return _continue;
        }
      }

      public TTest Test
      {
        get
        {
          return _test;
        }
      }
      #endregion
      #region Public Constructors

      /// <summary>
      /// Starts open, so the first Case tests test; a null test matches no case.
      /// </summary>
      public TypeSwitcher(TTest test)
      {
        _continue = true;
        _test = test;
      }
      #endregion
      #region Public Methods

      public TypeSwitcher<TTest, TResult> Case<T, TResult>(Func<T, TResult> selector)
      where T : class
      {
        // On a match, the selector's result converts implicitly to a closed TypeSwitcher<TTest,
        // TResult>. Without a match, the switch moves to the result form with default(TResult) and
        // stays open for the next Case.
        if (_continue)
        {
          Checker.ArgumentNotNull(selector);

          var cast = _test as T;
          if (cast != null)
            return selector(cast);
        }
        return new TypeSwitcher<TTest, TResult>(_test, default(TResult));
      }

      public TypeSwitcher<TTest> Case<T>(Action<T> action)
      where T : class
      {
        // The action is checked only while the switch is open, so a null action after a match goes
        // unchecked.
        if (_continue)
        {
          Checker.ArgumentNotNull(action);

          var cast = _test as T;
          if (cast != null)
          {
            action(cast);
            // Returning the default struct closes the switch, so later Case calls skip and Default
            // does nothing.
            return default(TypeSwitcher<TTest>);
          }
        }
        return this;
      }

      public void Default(Action action)
      {
        // Unlike Case, the action is checked even when a case already matched.
        Checker.ArgumentNotNull(action);

        if (_continue)
          action();
      }

      public override string ToString()
      {
        if (!_continue)
          return "broken";

        return "continue";
      }
      #endregion
    }


    ///<summary>型判定によるスイッチの代わりになります。
    /// <para>スイッチのように記述できますが順に型判定キャストする処理ですので透過しないメソッド呼出がある事を忘れないでください。
    /// クリティカルな箇所では if 文を使い明示的にキャストするほうが良い場合もありますので、参考程度にお考えください。
    /// </para>
    /// </summary>
    public partial struct TypeSwitcher<TTest, TResult>
    {
      /// <summary>
      /// False once a case has produced the result; an open switcher holds the default given at
      /// creation in _result.
      /// </summary>
      private readonly bool _continue;
      private readonly TTest _test;
      private readonly TResult _result;

      #region BaseApi

      ///<summary>メソッドを使って2つのオブジェクトが等しいかどうかを確認します。</summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public static bool Equals(object objA, object objB)
      {
        return object.Equals(objA, objB);
      }

      ///<summary>2つのオブジェクトをインスタンス同一性比較して、指定したオブジェクトインスタンスが同一と見なされるかどうかを判断します。</summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public static bool ReferenceEquals(object objA, object objB)
      {
        return object.ReferenceEquals(objA, objB);
      }
      #endregion
      #region Public Properties

      /// <summary>選択処理を継続中かどうか。</summary>
      public bool Continue
      {
        get
        {
          return _continue;
        }
      }

      public TTest Test
      {
        get
        {
          return _test;
        }
      }

      public TResult Result
      {
        get
        {
          return _result;
        }
      }
      #endregion
      #region Public Constructors

      public TypeSwitcher(TTest test, TResult @default)
      {
        _continue = true;
        _test = test;
        _result = @default;
      }

      /// <summary>
      /// Lets selectors return a plain TResult where a switcher is expected; the result becomes a
      /// closed switcher.
      /// </summary>
      public static implicit operator TypeSwitcher<TTest, TResult>(TResult result)
      {
        return new TypeSwitcher<TTest, TResult>(result);
      }

      /// <summary>
      /// A closed switcher drops the test value, so Test reads default(TTest) after a match.
      /// </summary>
      private TypeSwitcher(TResult result)
      {
        _continue = false;
        _test = default(TTest);
        _result = result;
      }
      #endregion
      #region Public Methods

      public TypeSwitcher<TTest, TResult> Case<T>(Func<T, TResult> selector)
      where T : class
      {
        // Cases are tried in call order and the first match keeps its result, because later calls
        // see _continue false and return this.
        if (_continue)
        {
          Checker.ArgumentNotNull(selector);

          var cast = _test as T;
          if (cast != null
            )
            return selector(cast);
        }
        return this;
      }

      public TResult Default(Func<TResult> selector)
      {
        Checker.ArgumentNotNull(selector);

        // The selector runs only when no case matched; otherwise the stored result is returned and
        // the selector is ignored.
        var result
        =
        _continue
          ? selector()
          : _result;

        return result;
      }

      public TResult Default(Func<TTest, TResult> selector)
      {
        Checker.ArgumentNotNull(selector);

        // Same as the other Default, but the fallback selector receives the tested value.
        var result
        =
        _continue
          ? selector(_test)
          : _result;

        return result;
      }

      public TypeSwitcher<TTest, TResult> Case<T1, T2>(Func<T1, T2> selector1, Func<T2, TResult> selector2)
        where T1 : class
        where T2 : class
      {
        {
          // A direct T2 match is preferred over converting from T1; selector1 runs only when test
          // is not a T2 but is a T1.
          var cast = _test as T2;
          if (cast != null)
          {
            return selector2(cast);
          }
        }
        {
          var cast = _test as T1;
          if (cast != null)
          {
            var convert = selector1(cast);
            var result = selector2(convert);
            return result;
          }
        }
        return this;
      }

      public TypeSwitcher<TTest, TResult> Case<T1, T2, T3>(Func<T1, T2> selector1, Func<T2, T3> selector2, Func<T3, TResult> selector3)
        where T1 : class
        where T2 : class
        where T3 : class
      {
        {
          // Tries the most converted type first: T3 directly, then T2 through selector2, then T1
          // through both selectors. For example, a T2 value gives selector3(selector2(value)).
          var cast = _test as T3;
          if (cast != null)
          {
            return selector3(cast);
          }
        }
        {
          var cast = _test as T2;
          if (cast != null)
          {
            var result = selector3(selector2(cast));
            return result;
          }
        }
        {
          var cast = _test as T1;
          if (cast != null)
          {
            var result = selector3(selector2(selector1(cast)));
            return result;
          }
        }
        return this;
      }

      public override string ToString()
      {
        // An open switch prints continue; a closed one prints its result, or broken when the
        // result's text is null.
        var result
        =
          _continue
            ? "continue"
            : _result.ToStringOrNull()
              ?? "broken";

        return result;
      }
      #endregion
    }
    #endregion

    #region EditableValue

    sealed partial class EditableValueImpl<T> : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IEditableValue<T>
    {
      private T _value;

      public EditableValueImpl(T @default)
      {
        _value = @default;
      }

      public T Value
      {
        get
        {
          return _value;
        }
        set
        {
          _value = value;
        }
      }

      public sealed override string ToString()
      {
        // A null value prints as the text null rather than as an empty string.
        return
          _value != null
            ? _value.ToString()
            : "null"
        ;
      }
    }
    #endregion

    #region CachedItem

    public partial struct CachedItem<T> : IEditableValue<T>
    {
      /// <summary>
      /// Not readonly, because the explicit IEditableValue&lt;T&gt;.Value setter writes it.
      /// </summary>
      private T _item;

      #region BaseApi

      ///<summary>メソッドを使って2つのオブジェクトが等しいかどうかを確認します。</summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public static bool Equals(object objA, object objB)
      {
        return object.Equals(objA, objB);
      }

      ///<summary>2つのオブジェクトをインスタンス同一性比較して、指定したオブジェクトインスタンスが同一と見なされるかどうかを判断します。</summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public static bool ReferenceEquals(object objA, object objB)
      {
        return object.ReferenceEquals(objA, objB);
      }
      #endregion

      #region Public Properties

      public T Item
      {
        get
        {
          return _item;
        }
      }
      #endregion
      #region Private Properties

      /// <summary>
      /// Reached through an IEditableValue&lt;T&gt; reference the struct is boxed, so this setter
      /// changes the boxed copy, not the caller's variable.
      /// </summary>
      T IEditableValue<T>.Value
      {
        get
        {
          return _item;
        }
        set
        {
          _item = value;
        }
      }
      #endregion
      #region Public

      #region Constructors

      public CachedItem(T item)
      {
        _item = item;
      }

      /// <summary>
      /// This conversion lets methods that return T or TResult, such as Select and the SelectIf
      /// family, hand back a CachedItem without calling the constructor.
      /// </summary>
      public static implicit operator TypeInference.CachedItem<T>(T item)
      {
        return new CachedItem<T>(item);
      }

      public static explicit operator T(CachedItem<T> obj)
      {
        return obj.Item;
      }

      public static bool operator ==(CachedItem<T> left, CachedItem<T> right)
      {
        // Compares through Equals(object), which boxes right and then unwraps it to compare the
        // two items.
        return left.Equals(right);
      }

      public static bool operator !=(CachedItem<T> left, CachedItem<T> right)
      {
        return !left.Equals(right);
      }
      #endregion

      #region Methods

      #region Equality

      public override int GetHashCode()
      {
        // A null item hashes to 0, matching Equals, under which two null items are equal.
        var result = _item == null ? 0 : _item.GetHashCode();
        return result;
      }

      public override bool Equals(object obj)
      {
        // Another CachedItem<T> is unwrapped and its Item compared, recursing once into the
        // raw-value branch below.
        if (obj != null
          && obj.GetType() == typeof(CachedItem<T>))
          return this.Equals(((CachedItem<T>)obj).Item);

        // A raw value is compared with the item directly, so new CachedItem<int>(5).Equals(5) is
        // true; a null item equals only null.
        var result
        =
          _item == null
            ? obj == null
            : _item.Equals(obj);
        return result;
      }
      #endregion

      #region ToString

      public override string ToString()
      {
        var result = OperationInfo.ToStringFormated(_item);
        return result;
      }
      #endregion

      #region Coalesce

      public T Coalesce(T @else)
      {
        // For a non-nullable value type _item is never null, so @else is never chosen.
        var result = _item != null ? _item : @else;
        return result;
      }
      #endregion

      #region IfNotNull

      public TResult Convert<TResult>(Func<T, TResult> selector)
      {
        Checker.ArgumentNotNull(selector);

        // The selector runs even when the item is null; use IfNotNull to skip that case.
        var result = selector(_item);
        return result;
      }

      public TResult If<TResult>(Predicate<T> test, Func<T, TResult> @true, Func<T, TResult> @false)
      {
        Checker.ArgumentNotNull(test);
        Checker.ArgumentNotNull(@true);
        Checker.ArgumentNotNull(@false);

        // Only the branch chosen by test is invoked, and it receives the same item.
        var result = (test(_item) ? @true : @false)(_item);
        return result;
      }

      public T If(Predicate<T> test, Func<T, T> selector)
      {
        Checker.ArgumentNotNull(test);
        Checker.ArgumentNotNull(selector);

        var result = test(_item) ? selector(_item) : _item;
        return result;
      }

      public TResult IfNotNull<TResult>(Func<T, TResult> selector, TResult @else = default(TResult))
      {
        Checker.ArgumentNotNull(selector);

        // A null item returns @else without calling selector; for non-nullable value types
        // selector always runs.
        var result
        =
          _item != null
            ? selector(_item)
            : @else
        ;
        return result;
      }

      public TResult IfNotNull<TResult>(Func<T, TResult> selector, Func<TResult> @else)
      {
        Checker.ArgumentNotNull(selector);
        Checker.ArgumentNotNull(@else);

        var result
        =
          _item != null
            ? selector(_item)
            : @else()
        ;
        return result;
      }

      public TResult IfIs<TCast, TResult>(Func<TCast, TResult> selector, TResult @else = default(TResult)) where TCast : class
      {
        // A failed cast, including one on a null item, returns @else; selector is not checked for
        // null here and is called only after a successful cast.
        var cast = _item as TCast;
        if (cast == null)
          return @else;

        var result = selector(cast);
        return result;
      }

      public TResult IfIs<TCast, TResult>(Func<TCast, TResult> selector, Func<TResult> @else) where TCast : class
      {
        Checker.ArgumentNotNull(selector);
        Checker.ArgumentNotNull(@else);

        var cast = _item as TCast;
        if (cast == null)
          return @else();

        var result
        =
          _item != null
            ? selector(cast)
            : @else()
        ;
        return result;

      }
      #endregion

      #region SelectIfNotNull

      public CachedItem<TResult> Select<TResult>(Func<T, TResult> selector)
      {
        // Convert returns a TResult, which the implicit conversion wraps into a
        // CachedItem<TResult>.
        var result = Convert(selector);
        return result;
      }

      public CachedItem<TResult> SelectIf<TResult>(Predicate<T> test, Func<T, TResult> @true, Func<T, TResult> @false)
      {
        var result = If(test, @true, @false);
        return result;
      }

      public CachedItem<T> SelectIf(Predicate<T> test, Func<T, T> selector)
      {
        var result = If(test, selector);
        return result;
      }

      public CachedItem<TResult> SelectIfNotNull<TResult>(Func<T, TResult> selector, TResult @else = default(TResult))
      {
        var result
        =
          this
          .IfNotNull(selector,
          @else);

        return result;
      }

      public CachedItem<TResult> SelectIfNotNull<TResult>(Func<T, TResult> selector, Func<TResult> @else)
      {
        var result
        =
          this
          .IfNotNull(selector,
          @else);

        return result;
      }

      public CachedItem<TResult> SelectIfIs<TCast, TResult>(Func<TCast, TResult> selector, TResult @else = default(TResult)) where TCast : class
      {
        var result
        =
          this
          .IfIs(selector,
          @else);

        return result;
      }

      public CachedItem<TResult> SelectIfIs<TCast, TResult>(Func<TCast, TResult> selector, Func<TResult> @else) where TCast : class
      {
        var result
        =
          this
          .IfIs(selector,
          @else);

        return result;
      }
      #endregion

      #region Do

      public CachedItem<T> Do(Action<T> action)
      {
        // A null action is skipped. The struct is returned by value, so chained calls work on
        // copies.
        if (action != null)
          action(_item);

        return this;
      }

      #region WriteLine

      public T WriteLine(string prefix = "", NumberFormat format = null, TextWriter writer = null)
      {
        // A null format, writer or prefix falls back to NumberFormats.DefaultFloat, Console.Out
        // and an empty string.
        format = format ?? NumberFormats.DefaultFloat;
        writer = writer ?? Console.Out;
        prefix = prefix ?? "";

        // The item is formatted by a ToString overload that takes a NumberFormat, and the item is
        // returned so the call can sit inside an expression.
        writer.WriteLine("{0}{1}", prefix, _item.ToString(format));

        return _item;
      }

      public T WriteLine(Func<T, string> selector, TextWriter writer = null)
      {
        Checker.ArgumentNotNull(selector);

        writer = writer ?? Console.Out;

        writer.WriteLine(selector(_item));

        return _item;
      }


      #endregion
      #endregion

      #region Generator

      public TypeInference<T>.TypeFactory Factory
      {
        get
        {
          return TypeInference<T>.Factory;
        }
      }

      /// <summary>値を count 回繰り返す列挙を返します。count が負の場合は無限列挙を返します。</summary>
      public IEnumerable<T> Repeat(int count = -1)
      {
        // Negative counts use Sequence.Loop for an endless sequence; 0 and 1 get the empty and
        // single-item forms; larger counts use Enumerable.Repeat, so Repeat(3) yields the item
        // three times.
        if (count < 0)
          return Sequence.Loop(_item);

        if (count == 0)
          return System.Linq.Enumerable.Empty<T>();

        if (count == 1)
          return TypeInference.Enumerate(_item);

        return System.Linq.Enumerable.Repeat(_item, count);
      }

      /// <summary>値から始め、takeWhile と nextSelector で次の値に進める列挙を生成します。</summary>
      public IEnumerable<T> For(Predicate<T> takeWhile, Func<T, T> nextSelector)
      {
        // Only nextSelector is checked here; takeWhile goes to Sequence.For as given.
        Checker.ArgumentNotNull(nextSelector);

        var result = Sequence.For(_item, takeWhile, nextSelector);
        return result;
      }
      #endregion

      #region CacheAdapted

      /// <summary>指定されたインデックスを付けた値を返します。</summary>
      public Indexed<T> WithIndex(int index)
      {
        return new Indexed<T>(index, _item);
      }

      /// <summary>指定された2つのインデックスを付けた値を返します。</summary>
      public Indexed2<T> WithIndex(int i, int j)
      {
        return new Indexed2<T>(i, j, _item);
      }

      public KeyValuePair<TKey, T> WithKey<TKey>(TKey key)
      {
        // The item becomes the Value and the argument the Key, the reverse of WithValue.
        return TypeInference.KeyValuePair(key, _item);
      }

      public KeyValuePair<T, TValue> WithValue<TValue>(TValue value)
      {
        return TypeInference.KeyValuePair(_item, value);
      }

      public Tuple<T1, T2, T> WithTuple<T1, T2>(Tuple<T1, T2> tuple)
      {
        // The item is appended as the last element; for example, Tuple(1, "a") becomes (1, "a",
        // item).
        return Tuple.Create(tuple.Item1, tuple.Item2, _item);
      }

      public Tuple<T1, T2, T3, T> WithTuple<T1, T2, T3>(Tuple<T1, T2, T3> tuple)
      {
        return Tuple.Create(tuple.Item1, tuple.Item2, tuple.Item3, _item);
      }

      public Tuple<T1, T2, T3, T4, T> WithTuple<T1, T2, T3, T4>(Tuple<T1, T2, T3, T4> tuple)
      {
        return Tuple.Create(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, _item);
      }
      #endregion

      #region 型推測

      public Func<T> Func()
      {
        // The item is copied into a local because a lambda inside a struct instance member cannot
        // capture this; the delegate keeps the value as it was at this call.
        var i = _item;
        return () => i;
      }

      public Func<T, TResult> Func<TResult>(Func<T, TResult> func)
      {
        return func;
      }

      public Action<T> Action<TResult>(Action<T> action)
      {
        return action;
      }

      public Func<T, T2, TResult> Func<T2, TResult>(T2 argumentSample, Func<T, T2, TResult> func)
      {
        // argumentSample is not used except to let the compiler infer T2.
        return func;
      }

      public Action<T, T2> Action<T2>(T2 argumentSample, Action<T, T2> action)
      {
        return action;
      }
      #endregion

      #endregion
      #endregion
    }
    #endregion
  }
}
