using System.ComponentModel;

namespace PelsaVan.Linq {
  public static partial class MatchingMethods {
    /// <summary>
    /// 指定されたオブジェクトのインスタンスが等しいかどうかを判断します。 
    /// </summary>
    /// <param name="objA">比較する最初のオブジェクト。</param>
    /// <param name="objB">比較する 2 番目のオブジェクト。</param>
    /// <returns>true の場合は指定されたオブジェクトがオブジェクト引数 objA および objB と等しい。</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Equals(object objA, object objB) {
      // These hide the inherited object.Equals and ReferenceEquals from editor listings on this
      // extension class; both simply forward to the object versions.
      return object.Equals(objA, objB);
    }
    /// <summary>
    /// 2 つの指定されたオブジェクトが等しいかどうかを判定します。 
    /// </summary>
    /// <param name="objA">比較する最初のオブジェクト。</param>
    /// <param name="objB">比較する 2 番目のオブジェクト。</param>
    /// <returns>true の場合は objA と objB は同じインスタンスであるか、ともに null です。</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool ReferenceEquals(object objA, object objB) {
      return object.ReferenceEquals(objA, objB);
    }
  }
}
