using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 常に偽を返す条件を取得します。
        /// </summary>
        /// <typeparam name="TSource">判定する要素の型を指定します。</typeparam>
        /// <param name="item">判定する要素を指定します。</param>
        private static bool AlwaysFalse<TSource>(TSource item)
        {
            // The item is never examined; every element is rejected.
            return false;
        }
        /// <summary>
        /// 常に偽を返す条件を取得します。
        /// </summary>
        /// <typeparam name="TSource">判定する要素の型を指定します。</typeparam>
        /// <param name="item">判定する要素を指定します。</param>
        private static bool NeverMatch<TSource>(TSource item)
        {
            // Same as AlwaysFalse, under another name.
            return false;
        }
        /// <summary>
        /// 指定した値を型に応じて<see cref="IEnumerable{T}"/>に変換します。
        /// </summary>
        /// <typeparam name="TResult">変換後の要素の型を指定します。</typeparam>
        /// <param name="obj">変換する値を指定します。</param>
        private static IEnumerable<TResult> ManyAsOrEnumerate<TResult>(object obj)
            where TResult : class
        {
            // Falls back to an empty sequence when no case matches the runtime type.
            var switcher = TypeInference.TypeSwitch<object, IEnumerable<TResult>>(TypeInference.Cache<object>(obj), Enumerable.Empty<TResult>());
            // Any IEnumerable is handled as a sequence first. This includes string, so a string is
            // not treated as a single TResult here.
            var manySwitcher = switcher.Case<IEnumerable>(new Func<IEnumerable, IEnumerable<TResult>>(ManyAs<TResult>));
            // A lone TResult becomes a one-element sequence. Only the first matching case is
            // expected to take effect.
            return manySwitcher.Case<TResult>(new Func<TResult, IEnumerable<TResult>>(TypeInference.Enumerate<TResult>)).Result;
        }
        /// <summary>
        /// 値を持っているのかを判定します。
        /// </summary>
        /// <typeparam name="TSource">判定する要素の型を指定します。</typeparam>
        /// <param name="item">判定する要素を指定します。</param>
        private static bool HasValue<TSource>(TSource? item)
            where TSource : struct
        {
            // Meant as a filter to run before ValueOf.
            return item.HasValue;
        }
        /// <summary>
        /// 持っている値を取得します。
        /// </summary>
        /// <typeparam name="TSource">取得する要素の型を指定します。</typeparam>
        /// <param name="item">値を持っている要素を指定します。</param>
        private static TSource ValueOf<TSource>(TSource? item)
            where TSource : struct
        {
            // Nullable.Value throws on null, so this must come after HasValue.
            return item.Value;
        }
        /// <summary>
        /// 空参照ではないのかを判定します。
        /// </summary>
        /// <typeparam name="TSource">判定する要素の型を指定します。</typeparam>
        /// <param name="item">判定する要素を指定します。</param>
        private static bool IsNotNull<TSource>(TSource item)
            where TSource : class
        {
            // The class constraint keeps this a reference comparison, with no boxing.
            return item != null;
        }
        /// <summary>
        /// グループの最初の要素を取得します。
        /// </summary>
        /// <typeparam name="TSource">グループに含まれている要素の型を指定します。</typeparam>
        /// <typeparam name="TKey">グループのキーの型を指定します。</typeparam>
        /// <param name="g">グループを指定します。</param>
        private static TSource GroupFirst<TSource, TKey>(IGrouping<TKey, TSource> g)
        {
            // Throws if the group is empty.
            return g.First();
        }
        /// <summary>
        /// 結合したグループの最初の要素を取得します。
        /// </summary>
        /// <typeparam name="TSource">グループに含まれている要素の型を指定します。</typeparam>
        /// <typeparam name="TKey">グループのキーの型を指定します。</typeparam>
        /// <param name="g">グループを指定します。</param>
        private static TSource GroupJoinFirst<TSource, TKey>(IGrouping<TKey, TSource> g)
        {
            // Same as GroupFirst; it likewise throws on an empty group.
            return g.First();
        }
    }
}
