/*
 * Defines the root base class for the library's own types and two nested bases that fix how
 * equality behaves. Its constructor is private, so under C# rules only the nested types can derive
 * from it directly. ElementValue<T> routes object equality to a typed Equals with a matching hash,
 * while NonElement compares by reference only.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection.Emit;
using PelsaVan.Linq;
using PelsaVan.Reflection;
namespace PelsaVan.ComponentModel
{
  #region 核心类型及成员
  /// <summary>
  /// 自定义类型的唯一抽象基类，不可继承、不可实例化
  /// </summary>
  [Serializable]
  public abstract class PelsaVanCore
  {
    /// <summary>获取当前类型的字符串描述，包括类名和成员详细信息，如类型泛型类型实参等。</summary>
    /// <returns></returns>
    public abstract override string ToString();

    /// <summary>判断两个对象是否相等。</summary>
    /// <param name="objA"></param>
    /// <param name="objB"></param>
    /// <returns></returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new bool Equals(object objA, object objB) { return Object.Equals(objA, objB); }

    /// <summary>判断两个对象是否为同一实例。</summary>
    /// <param name="objA"></param>
    /// <param name="objB"></param>
    /// <returns></returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new bool ReferenceEquals(object objA, object objB) { return Object.ReferenceEquals(objA, objB); }

    /// <summary>禁用默认构造函数</summary>
    PelsaVanCore() { }

    protected string ToTypeString()
    {
      // Uses the runtime type, so each subclass reports its own type and type arguments.
      return GetType().ToTypeString(TypeStringFormats.Default);
    }

    /// <summary>
    /// PelsaVan 核心对象，表示某一实例等等于某类型实例
    /// </summary>
    [Serializable]
    public abstract class ElementValue<T> : PelsaVanCore, IEquatable<T>
      where T : IEquatable<T>
    {
      /// <summary>
      /// Subclasses supply the typed equality and the hash code. Equals(object) is sealed and calls
      /// the typed version only when obj is a T, so null and other types are never equal.
      /// </summary>
      public abstract bool Equals(T other);
      public abstract override int GetHashCode();


      [EditorBrowsable(EditorBrowsableState.Never)]
      public sealed override bool Equals(object obj)
      {
        if (!(obj is T)) return false;
        return Equals((T)obj);
      }
    }


    /// <summary>
    /// PelsaVan 核心对象，表示某一实例不等于任何实例--仅根据引用相等
    /// </summary>
    [Serializable]
    public abstract class NonElement : PelsaVanCore
    {
      [EditorBrowsable(EditorBrowsableState.Never)]
      public sealed override bool Equals(object obj) { return ReferenceEquals(this, obj); }

      [EditorBrowsable(EditorBrowsableState.Never)]
      public sealed override int GetHashCode() { return base.GetHashCode(); }
    }
  }
  #endregion
}
