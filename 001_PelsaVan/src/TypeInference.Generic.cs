/*
 * Fixes a generic type T once so that lambdas, method groups and expression trees can get a
 * concrete delegate type without the caller writing out the full signature. The static members of
 * TypeInference<T> either return their argument unchanged or forward to the non-generic
 * TypeInference class, and the compiler's inference does the actual work. The nested TypeFactory
 * repeats these helpers as instance methods and adds builders for standard collections. Its single
 * instance is created in its static constructor and published through Factory, so a value such as
 * TypeInference<int>.Factory can be passed purely to carry a type into another generic call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using static PelsaVan.ComponentModel.PelsaVanCore;
using System.ComponentModel;

namespace PelsaVan
{
  public static class TypeInference<T> //for out of C# 3.0 methods and lambdas
  {
    /// <summary>
    /// Redeclares object's static Equals so it can be hidden from editor completion on this type;
    /// it still just delegates to object.Equals.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static bool Equals(object objA, object objB)
    {
      return object.Equals(objA, objB);
    }
    /// <summary>
    /// Hidden in the same way as Equals, and it still defers to object.ReferenceEquals.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static bool ReferenceEquals(object objA, object objB)
    {
      return object.ReferenceEquals(objA, objB);
    }
    #region Functions

    #region plain
    /// <summary>
    /// The lambda comes back untouched. T comes from the class and TResult is inferred from the
    /// lambda body, so TypeInference&lt;string&gt;.Func(s =&gt; s.Length) yields a Func&lt;string,
    /// int&gt;.
    /// </summary>
    public static System.Func<T, TResult> Func<TResult>(System.Func<T, TResult> func)
    {
      return func;
    }

    /// <summary>
    /// Both parameters are typed as T, so only the result type is inferred.
    /// </summary>
    public static System.Func<T, T, TResult> Func<TResult>(System.Func<T, T, TResult> func)
    {
      return func;
    }

    /// <summary>
    /// The (item, index) shape matches the indexed overloads of LINQ's Select and Where.
    /// </summary>
    public static System.Func<T, int, TResult> Selector<TResult>(System.Func<T, int, TResult> func)
    {
      return func;
    }

    /// <summary>
    /// The definition receives the function being defined and returns an expression tree for its
    /// body. The resulting Func&lt;T, T&gt; is produced by the non-generic
    /// TypeInference.FuncRecursive.
    /// </summary>
    public static System.Func<T, T> RecursiveFunc(System.Linq.Expressions.Expression<System.Func<System.Func<T, T>, System.Linq.Expressions.Expression<System.Func<T, T>>>> recursiveDefinition)
    {
      return TypeInference.FuncRecursive<T>(recursiveDefinition);
    }

    /// <summary>
    /// This is the same as the overload above except that the result type is inferred separately
    /// from T.
    /// </summary>
    public static System.Func<T, TResult> RecursiveFunc<TResult>(System.Linq.Expressions.Expression<System.Func<System.Func<T, TResult>, System.Linq.Expressions.Expression<System.Func<T, TResult>>>> recursiveDefinition)
    {
      return TypeInference.FuncRecursive<T, TResult>(recursiveDefinition);
    }
    #endregion

    #region actios
    /// <summary>
    /// Unlike TypeFactory.Action, which returns its argument directly, this routes through
    /// TypeInference.Action.
    /// </summary>
    public static System.Action<T> Action(System.Action<T> action)
    {
      return TypeInference.Action<T>(action);
    }

    public static System.Action<T, T> Action(System.Action<T, T> action)
    {
      return TypeInference.Action<T, T>(action);
    }

    #endregion

    #region comparisons
    public static System.Comparison<T> Comparison(System.Comparison<T> comparison)
    {
      return comparison;
    }

    /// <summary>
    /// The parameter is the library's own EqualityComparison delegate, not a System type.
    /// </summary>
    public static PelsaVan.EqualityComparison<T> EqualityComparison(PelsaVan.EqualityComparison<T> comparison)
    {
      return comparison;
    }
    #endregion
    #endregion

    #region expressions
    /// <summary>
    /// Because the parameter is an Expression, a lambda passed here is turned into an expression
    /// tree at the call site rather than compiled to a delegate.
    /// </summary>
    public static System.Linq.Expressions.Expression<System.Func<T, TResult>> Expression<TResult>(System.Linq.Expressions.Expression<System.Func<T, TResult>> ex)
    {
      return TypeInference.Expression<T, TResult>(ex);
    }

    public static System.Linq.Expressions.Expression<System.Func<T, T, TResult>> Expression<TResult>(System.Linq.Expressions.Expression<System.Func<T, T, TResult>> ex)
    {
      return TypeInference.Expression<T, T, TResult>(ex);
    }

    /// <summary>
    /// Expression-tree counterparts for action lambdas with one or two T parameters.
    /// </summary>
    public static System.Linq.Expressions.Expression<System.Action<T>> Expression(System.Linq.Expressions.Expression<System.Action<T>> ex)
    {
      return TypeInference.Expression<T>(ex);
    }

    public static System.Linq.Expressions.Expression<System.Action<T, T>> Expression(System.Linq.Expressions.Expression<System.Action<T, T>> ex)
    {
      return TypeInference.Expression<T, T>(ex);
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Sealed with a private constructor, so the only instance is the one created by the static
    /// constructor below.
    /// </summary>
    public sealed class TypeFactory : NonElement
    {
      /// <summary>
      /// This is assigned once in the static constructor and read by the outer Factory property.
      /// </summary>
      internal static TypeFactory __factory;

      [EditorBrowsable(EditorBrowsableState.Never)]
      public sealed override string ToString()
      {
        return null;
      }

      private TypeFactory() { }

      /// <summary>
      /// Forces the argument to be typed as T at compile time, so an int passed to
      /// TypeInference&lt;long&gt;.Factory.Cast is widened to long.
      /// </summary>
      public T Cast(T value) { return value; }
      /// <summary>
      /// The argument only carries TValue for inference; its value is never read and may be null.
      /// For example,
      /// TypeInference&lt;string&gt;.Factory.WithValue(TypeInference&lt;int&gt;.Factory) returns
      /// the factory for KeyValuePair&lt;string, int&gt;.
      /// </summary>
      public TypeInference<KeyValuePair<T, TValue>>.TypeFactory WithValue<TValue>(TypeInference<TValue>.TypeFactory value = null) { return TypeInference<KeyValuePair<T, TValue>>.Factory; }
      /// <summary>
      /// This mirrors WithValue with T in the value slot, so the key type comes from the argument.
      /// </summary>
      public TypeInference<KeyValuePair<TKey, T>>.TypeFactory WithKey<TKey>(TypeInference<TKey>.TypeFactory key = null) { return TypeInference<KeyValuePair<TKey, T>>.Factory; }
      /// <summary>
      /// A new CachedItem holding default(T) is built on every read.
      /// </summary>
      public TypeInference.CachedItem<T> Null { get { return new TypeInference.CachedItem<T>(default(T)); } }

      public System.Func<T, TResult> Func<TResult>(System.Func<T, TResult> func)
      {
        return func;
      }

      public System.Func<T, T, TResult> Func<TResult>(System.Func<T, T, TResult> func)
      {
        return func;
      }

      public System.Func<T, int, TResult> Selector<TResult>(System.Func<T, int, TResult> func)
      {
        return func;
      }

      public System.Func<T, T> FuncRecursive(System.Linq.Expressions.Expression<System.Func<System.Func<T, T>, System.Linq.Expressions.Expression<System.Func<T, T>>>> recursiveDefinition)
      {
        return TypeInference.FuncRecursive<T>(recursiveDefinition);
      }

      public System.Func<T, TResult> FuncRecursive<TResult>(System.Linq.Expressions.Expression<System.Func<System.Func<T, TResult>, System.Linq.Expressions.Expression<System.Func<T, TResult>>>> recursiveDefinition)
      {
        return TypeInference.FuncRecursive<T, TResult>(recursiveDefinition);
      }
      /// <summary>
      /// Unlike the outer class, these Action overloads return the delegate directly without going
      /// through TypeInference.
      /// </summary>
      public System.Action<T> Action(System.Action<T> action)
      {
        return action;
      }

      public System.Action<T, T> Action(System.Action<T, T> action)
      {
        return action;
      }
      /// <summary>
      /// The second parameter type T2 is free, so it has to come from an explicitly typed lambda, a
      /// method group or an explicit type argument.
      /// </summary>
      public System.Action<T, T2> Action<T2>(System.Action<T, T2> action)
      {
        return action;
      }
      public System.Comparison<T> Comparison(System.Comparison<T> comparison)
      {
        return comparison;
      }

      public PelsaVan.EqualityComparison<T> EqualityComparison(PelsaVan.EqualityComparison<T> comparison)
      {
        return comparison;
      }
      public System.Linq.Expressions.Expression<System.Func<T, TResult>> Expression<TResult>(System.Linq.Expressions.Expression<System.Func<T, TResult>> ex)
      {
        return TypeInference.Expression<T, TResult>(ex);
      }

      public System.Linq.Expressions.Expression<System.Func<T, T, TResult>> Expression<TResult>(System.Linq.Expressions.Expression<System.Func<T, T, TResult>> ex)
      {
        return TypeInference.Expression<T, T, TResult>(ex);
      }

      public System.Linq.Expressions.Expression<System.Action<T>> Expression(System.Linq.Expressions.Expression<System.Action<T>> ex)
      {
        return TypeInference.Expression<T>(ex);
      }

      public System.Linq.Expressions.Expression<System.Action<T, T>> Expression(System.Linq.Expressions.Expression<System.Action<T, T>> ex)
      {
        return TypeInference.Expression<T, T>(ex);
      }

      /// <summary>
      /// arg only supplies TKey and is never read. An explicit comparer wins; otherwise the IfIs
      /// call picks up copy's Comparer when copy is a Dictionary&lt;TKey, T&gt;, and the fallback
      /// is null.
      /// </summary>
      public Dictionary<TKey, T> Dictionary<TKey>(TypeInference<TKey>.TypeFactory arg, IEqualityComparer<TKey> comparer = null, IDictionary<TKey, T> copy = null, int capacity = -1)
      {
        comparer = comparer ?? TypeInference.Cache(copy).IfIs((Dictionary<TKey, T> dict) => dict.Comparer, default(IEqualityComparer<TKey>));
        // The constructor is chosen first by comparer, then by copy, then by capacity, and copy
        // takes precedence over capacity. With comparer null, copy null and capacity 0 or the
        // default -1, the parameterless constructor is used.
        return comparer != null ? (copy != null ? new Dictionary<TKey, T>(copy, comparer) : capacity > 0 ? new Dictionary<TKey, T>(capacity, comparer) : new Dictionary<TKey, T>(comparer)) : copy != null ? new Dictionary<TKey, T>(copy) : capacity > 0 ? new Dictionary<TKey, T>(capacity) : new Dictionary<TKey, T>();
      }

      /// <summary>
      /// The comparer is inherited only when copy is itself a SortedDictionary&lt;TKey, T&gt;. The
      /// constructor ladder has no capacity step.
      /// </summary>
      public SortedDictionary<TKey, T> SortedDictionary<TKey>(TypeInference<TKey>.TypeFactory arg, IComparer<TKey> comparer = null, IDictionary<TKey, T> copy = null, int capacity = -1)
      {
        comparer = comparer ?? TypeInference.Cache(copy).IfIs((SortedDictionary<TKey, T> dict) => dict.Comparer, default(IComparer<TKey>));
        return comparer != null ? (copy != null ? new SortedDictionary<TKey, T>(copy, comparer) : new SortedDictionary<TKey, T>(comparer)) : copy != null ? new SortedDictionary<TKey, T>(copy) : new SortedDictionary<TKey, T>();
      }

      /// <summary>
      /// This follows the same comparer, copy and capacity ladder as Dictionary, and inherits a
      /// comparer only from a source that is a SortedList&lt;TKey, T&gt;.
      /// </summary>
      public SortedList<TKey, T> SortedList<TKey>(TypeInference<TKey>.TypeFactory arg, IComparer<TKey> comparer = null, IDictionary<TKey, T> copy = null, int capacity = -1)
      {
        comparer = comparer ?? TypeInference.Cache(copy).IfIs((SortedList<TKey, T> dict) => dict.Comparer, default(IComparer<TKey>));
        return comparer != null ? (copy != null ? new SortedList<TKey, T>(copy, comparer) : capacity > 0 ? new SortedList<TKey, T>(capacity, comparer) : new SortedList<TKey, T>(comparer)) : copy != null ? new SortedList<TKey, T>(copy) : capacity > 0 ? new SortedList<TKey, T>(capacity) : new SortedList<TKey, T>();
      }

      /// <summary>
      /// These overloads have no type-carrying argument, so TKey must be given explicitly or
      /// inferred from comparer or copy. Otherwise their logic matches the overloads above.
      /// </summary>
      public Dictionary<TKey, T> Dictionary<TKey>(IEqualityComparer<TKey> comparer = null, IDictionary<TKey, T> copy = null, int capacity = -1)
      {
        comparer = comparer ?? TypeInference.Cache(copy).IfIs((Dictionary<TKey, T> dict) => dict.Comparer, default(IEqualityComparer<TKey>));
        return comparer != null ? (copy != null ? new Dictionary<TKey, T>(copy, comparer) : capacity > 0 ? new Dictionary<TKey, T>(capacity, comparer) : new Dictionary<TKey, T>(comparer)) : copy != null ? new Dictionary<TKey, T>(copy) : capacity > 0 ? new Dictionary<TKey, T>(capacity) : new Dictionary<TKey, T>();
      }

      public SortedDictionary<TKey, T> SortedDictionary<TKey>(IComparer<TKey> comparer = null, IDictionary<TKey, T> copy = null, int capacity = -1)
      {
        comparer = comparer ?? TypeInference.Cache(copy).IfIs((SortedDictionary<TKey, T> dict) => dict.Comparer, default(IComparer<TKey>));
        return comparer != null ? (copy != null ? new SortedDictionary<TKey, T>(copy, comparer) : new SortedDictionary<TKey, T>(comparer)) : copy != null ? new SortedDictionary<TKey, T>(copy) : new SortedDictionary<TKey, T>();
      }

      public SortedList<TKey, T> SortedList<TKey>(IComparer<TKey> comparer = null, IDictionary<TKey, T> copy = null, int capacity = -1)
      {
        comparer = comparer ?? TypeInference.Cache(copy).IfIs((SortedList<TKey, T> dict) => dict.Comparer, default(IComparer<TKey>));
        return comparer != null ? (copy != null ? new SortedList<TKey, T>(copy, comparer) : capacity > 0 ? new SortedList<TKey, T>(capacity, comparer) : new SortedList<TKey, T>(comparer)) : copy != null ? new SortedList<TKey, T>(copy) : capacity > 0 ? new SortedList<TKey, T>(capacity) : new SortedList<TKey, T>();
      }

      /// <summary>
      /// When copy is already a SortedSet&lt;T&gt;, its ordering is reused unless a comparer is
      /// passed.
      /// </summary>
      public SortedSet<T> SortedSet(IComparer<T> comparer = null, IEnumerable<T> copy = null)
      {
        comparer = comparer ?? TypeInference.Cache(copy).IfIs((SortedSet<T> set) => set.Comparer, default(IComparer<T>));
        return comparer != null ? (copy != null ? new SortedSet<T>(copy, comparer) : new SortedSet<T>(comparer)) : copy != null ? new SortedSet<T>(copy) : new SortedSet<T>();
      }

      /// <summary>
      /// When copy is already a HashSet&lt;T&gt;, its equality comparer is reused unless a comparer
      /// is passed.
      /// </summary>
      public HashSet<T> HashSet(IEqualityComparer<T> comparer = null, IEnumerable<T> copy = null)
      {
        comparer = comparer ?? TypeInference.Cache(copy).IfIs((HashSet<T> set) => set.Comparer, default(IEqualityComparer<T>));
        return comparer != null ? (copy != null ? new HashSet<T>(copy, comparer) : new HashSet<T>(comparer)) : copy != null ? new HashSet<T>(copy) : new HashSet<T>();
      }

      /// <summary>
      /// A non-null copy wins over capacity. A capacity of zero or less, including the default -1,
      /// selects the default constructor.
      /// </summary>
      public Queue<T> Queue(IEnumerable<T> copy = null, int capacity = -1)
      {
        return copy != null ? new Queue<T>(copy) : capacity > 0 ? new Queue<T>(capacity) : new Queue<T>();
      }

      public Stack<T> Stack(IEnumerable<T> copy = null, int capacity = -1)
      {
        return copy != null ? new Stack<T>(copy) : capacity > 0 ? new Stack<T>(capacity) : new Stack<T>();
      }

      public List<T> List(IEnumerable<T> copy = null, int capacity = -1)
      {
        return copy != null ? new List<T>(copy) : capacity > 0 ? new List<T>(capacity) : new List<T>();
      }

      public LinkedList<T> LinkedList(IEnumerable<T> copy = null)
      {
        return copy != null ? new LinkedList<T>(copy) : new LinkedList<T>();
      }

      /// <summary>
      /// Because of params, callers can list the elements inline. An existing T[] passed as the
      /// argument comes back as the same instance, not a copy.
      /// </summary>
      public T[] Array(params T[] array)
      {
        return array;
      }

      public IEnumerable<T> Empty()
      {
        return Enumerable.Empty<T>();
      }
      /// <summary>
      /// This forwards to PelsaVan.OperationInfo.Info&lt;T&gt;() for the same T.
      /// </summary>
      public OperationInfo<T> OperationInfo()
      {
        return PelsaVan.OperationInfo.Info<T>();
      }

      /// <summary>
      /// The static constructor runs before the first access to __factory, so reading Factory
      /// always sees the instance created here.
      /// </summary>
      static TypeFactory() { __factory = new TypeFactory(); }
    }

    /// <summary>
    /// Every access returns the one shared TypeFactory for this T.
    /// </summary>
    public static TypeFactory Factory { get { return TypeFactory.__factory; } }
    #endregion
  }
}
