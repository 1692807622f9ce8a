using System.Collections.Generic;

namespace PelsaVan
{
  public static partial class TypeInference
  {
    /// <summary>型推測により、要素を追加できる空の配列を返します。</summary>
    /// <remarks>The list grows through <see cref="AddValues{T}(IEnumerable{T}, T[])"/>, so a cache typed as a sequence can start from it.</remarks>
    public static List<T> EmptyArray<T>()
    {
      return new List<T>();
    }

    /// <summary>列挙の元になっているコレクションに値を追加します。</summary>
    public static void AddValues<T>(this IEnumerable<T> source, params T[] values)
    {
      AddValues(source, (IEnumerable<T>)values);
    }

    /// <summary>列挙の元になっているコレクションに値を追加します。</summary>
    public static void AddValues<T>(this IEnumerable<T> source, IEnumerable<T> values)
    {
      var collection = (ICollection<T>)source;
      foreach (var value in values) collection.Add(value);
    }
  }
}
