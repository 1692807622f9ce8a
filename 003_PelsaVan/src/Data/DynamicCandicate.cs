/*
 * Lets dynamic member access on a subclass be answered by a sequence of name and getter pairs,
 * where each getter receives the instance itself cast to T.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace PelsaVan.Data
{
   /// <summary>
   /// 名前ごとの値の取得方法により、メンバーを動的に参照できる型を表します。これは抽象クラスです。
   /// </summary>
   /// <typeparam name="T">値を取得されるインスタンスの型。</typeparam>
   [Serializable]
   public abstract class DynamicCandicate<T> : DynamicObject
   {
      /// <summary>
      /// メンバー名と、その値の取得方法の組を取得します。
      /// </summary>
      protected virtual IEnumerable<KeyValuePair<string, Func<T, object>>> GetValueGettersCore()
      {
         // Without an override, no name resolves and every dynamic member access fails.
         return Enumerable.Empty<KeyValuePair<string, Func<T, object>>>();
      }

      /// <summary>
      /// 指定された名前の取得方法で値を取得します。
      /// </summary>
      public override bool TryGetMember(GetMemberBinder binder, out object result)
      {
         // The getters are enumerated again on every access; names match case-sensitively, and the
         // first match wins.
         foreach (var getter in GetValueGettersCore())
         {
            if (getter.Key == binder.Name)
            {
               // The cast throws InvalidCastException unless this instance is a T.
               result = getter.Value((T)(object)this);
               return true;
            }
         }
         result = null;
         return false;
      }
   }
}
