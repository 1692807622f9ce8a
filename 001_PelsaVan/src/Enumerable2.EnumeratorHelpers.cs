using System.Collections.Generic;
using System.Linq;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        ///指定した値を連結した値を返す関数を要素に連結します。
        /// </summary>
        /// <typeparam name="TSource">連結する値の型を指定します。</typeparam>
        /// <param name="f">最初に連結する値を指定します。</param>
        /// <param name="s">最後に連結する値を指定します。</param>
        private static IEnumerable<IEnumerable<TSource>> SelectConcat<TSource>(
            IEnumerable<IEnumerable<TSource>> f, IEnumerable<IEnumerable<TSource>> s)
        {
            // Pairs the sequences by position and joins each pair. Zip stops at the shorter input,
            // so extra sequences are dropped.
            return f.Zip(s, Enumerable.Concat);
        }
        /// <summary>
        /// <see cref="IEnumerator{T}"/>を取得します。
        /// </summary>
        /// <typeparam name="TSource">使用する要素の型を指定します。</typeparam>
        /// <typeparam name="TResult">使用する要素の型を指定します。</typeparam>
        /// <param name="i">使用する要素のコレクションを指定します。</param>
        private static System.Collections.Generic.IEnumerator<TSource> GetEnumerator<TSource, TResult>(
            System.Collections.Generic.IEnumerable<TSource> i)
        {
            // Disposing the returned enumerator is left to the caller.
            return i.GetEnumerator();
        }
        /// <summary>
        /// 取得した<see cref="System.Collections.Generic.IEnumerator{T}"/>から現在位置にある要素を取得します。
        /// </summary>
        /// <typeparam name="TSource">使用する要素の型を指定します。</typeparam>
        /// <typeparam name="TResult">使用する要素の型を指定します。</typeparam>
        /// <param name="item">現在位置の要素を取得する<see cref="System.Collections.Generic.IEnumerator{T}"/>を指定します。</param>
        private static TSource Current<TSource, TResult>(
            System.Collections.Generic.IEnumerator<TSource> item)
        {
            // This is only meaningful after MoveNext has returned true.
            return item.Current;
        }
        /// <summary>
        /// 取得した<see cref="System.Collections.Generic.IEnumerator{T}"/>の現在位置を次に移動させます。
        /// </summary>
        /// <typeparam name="TSource">使用する要素の型を指定します。</typeparam>
        /// <typeparam name="TResult">使用する要素の型を指定します。</typeparam>
        /// <param name="item">現在位置を列挙した順番にずらす<see cref="System.Collections.Generic.IEnumerator{T}"/>を指定します。</param>
        private static bool MoveNext<TSource, TResult>(
            System.Collections.Generic.IEnumerator<TSource> item)
        {
            // A return of false marks the end; Current should not be read after that.
            return item.MoveNext();
        }
        /// <summary>
        /// 指定した値で構成される<see cref="System.Tuple{T1,T2,T3}"/>を生成します。
        /// </summary>
        /// <typeparam name="TFirst">1つ目の値の型を指定します。</typeparam>
        /// <typeparam name="TSecond">2つ目の値の物体の型を指定します。</typeparam>
        /// <typeparam name="TThird">3つ目の値の物体の型を指定します。</typeparam>
        /// <param name="_1">1つ目の値を指定します。</param>
        /// <param name="_2">2つ目の値を指定します。</param>
        /// <param name="_3">3つ目の値を指定します。</param>
        private static System.Tuple<TFirst, TSecond, TThird> MakeTuple<TFirst, TSecond, TThird>(
            TFirst _1, TSecond _2, TThird _3)
        {
            // TypeInference is not used here; the tuple is built directly.
            return new System.Tuple<TFirst, TSecond, TThird>(_1, _2, _3);
        }
        /// <summary>
        /// 添え字が0から始まることを確認します。
        /// </summary>
        /// <typeparam name="TSource">列挙する要素の型を指定します。</typeparam>
        /// <param name="indexes">列挙していく要素を指定しているコレクションを指定します。</param>
        private static bool CheckStartIndexIsZero<TSource>(
            System.Collections.Generic.IEnumerable<int> indexes)
        {
            // Requires a non-empty sequence, because First() throws on an empty one.
            return indexes.First() == 0;
        }
        /// <summary>
        /// 指定した要素で構成される<see cref="System.Array"/>を生成します。
        /// </summary>
        /// <typeparam name="TSource">使用する要素の型を指定します。</typeparam>
        /// <param name="f">配列に最初に含む要素を指定します。</param>
        /// <param name="s">配列に最後に含む要素を指定します。</param>
        private static TSource[] MakeArray<TSource>(TSource f, TSource s)
        {
            // The array holds exactly two elements, in the order f then s.
            return TypeInference.Array(f, s);
        }
        /// <summary>
        /// 指定した値を連結した値を返す関数を要素に指定した値で構成されるコレクションを生成します。
        /// </summary>
        /// <typeparam name="TSource">連結する値の型を指定します。</typeparam>
        /// <param name="f">最初に連結する値を指定します。</param>
        /// <param name="s">最後に連結する値を指定します。</param>
        private static System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<TSource>> MakeArrayCross<TSource>(
            System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<TSource>> f,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<TSource>> s)
        {
            // Joins the sequences pairwise through ZipCross; how the two inputs are paired is
            // decided by ZipCross, not here.
            return ZipCross<IEnumerable<TSource>, IEnumerable<TSource>, IEnumerable<TSource>>(f, s, Enumerable.Concat<TSource>);
        }
        /// <summary>
        /// 取得した<see cref="System.Collections.Generic.IEnumerator{T}"/>から現在位置にある要素を取得します。
        /// </summary>
        /// <typeparam name="TSource">使用する要素の型を指定します。</typeparam>
        /// <param name="item">現在位置の要素を取得する<see cref="System.Collections.Generic.IEnumerator{T}"/>を指定します。</param>
        private static TSource Current<TSource>(System.Collections.Generic.IEnumerator<TSource> item)
        {
            // This is only valid after MoveNext has returned true.
            return item.Current;
        }
        /// <summary>
        /// 取得した<see cref="System.Collections.Generic.IEnumerator{T}"/>の現在位置を次に移動させます。
        /// </summary>
        /// <typeparam name="TSource">使用する要素の型を指定します。</typeparam>
        /// <param name="item">現在位置を列挙した順番にずらす<see cref="System.Collections.Generic.IEnumerator{T}"/>を指定します。</param>
        private static bool MoveNext<TSource>(System.Collections.Generic.IEnumerator<TSource> item)
        {
            // Advances the enumerator and returns whether an element is there.
            return item.MoveNext();
        }
    }
}
