using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Text;

namespace PelsaVan
{
    public static class OperationInfoConverter
    {
        /// <summary>
        /// 指定したオブジェクトが等しいかどうかを判断します。
        /// </summary>
        /// <param name="objA">比較する最初のオブジェクト。</param>
        /// <param name="objB">比較する 2 番目のオブジェクト。</param>
        /// <returns>オブジェクトが等しい場合は true。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            // Forwards to object.Equals, so null on either side and equal references behave as
            // they do on object. The attribute hides this member from editor completion.
            return object.Equals(objA, objB);
        }

        /// <summary>
        /// 指定したオブジェクトが同一のインスタンスかどうかを判断します。
        /// </summary>
        /// <param name="objA">比較する最初のオブジェクト。</param>
        /// <param name="objB">比較する 2 番目のオブジェクト。</param>
        /// <returns>同一のインスタンスの場合は true。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            // Forwards to object.ReferenceEquals without changing its behaviour. The attribute
            // hides this member from editor completion.
            return object.ReferenceEquals(objA, objB);
        }

        #region Cached Lambdas

        /// <summary>
        /// 引数を元に結果を返す <see cref="Func{TResult}"/> を返します。
        /// 新しいデリゲートインスタンスを作成しますが、一度評価された引数であれば、
        /// すでに取得してある評価結果を返します。
        /// </summary>
        /// <param name="func">もとになる引数を受け取り結果を返す <see cref="Func{TResult}"/>。</param>
        /// <param name="comparer">純粋な関数である <paramref name="func"/> にどのように引数を渡しても同じである場合などのために、
        /// <see cref="IEqualityComparer{IEqualityComparer{T}}"/>を指定できます。</param>
        /// <returns>引数を元に結果を返す <see cref="Func{TResult}"/>。
        /// 新しいデリゲートインスタンスですが、
        /// 一度評価された引数であれば、すでに取得してある評価結果を返します。</returns>
        /// <exception cref="ArgumentException"><paramref name="func"/> が null です。</exception>
        public static Func<TArg, TResult> CacheFirst<TArg, TResult>(this Func<TArg, TResult> func, IEqualityComparer<TArg> comparer = null)
        {
            Checker.NotNull(func);
            // The cache lives in this closure. Each call to CacheFirst gets its own dictionary,
            // shared by every call of the returned delegate, with no locking here. A null comparer
            // leaves key comparison to the factory.
            var cache = TypeInference<TResult>.Factory.Dictionary<TArg>(comparer);
            return TypeInference<TArg>.Func<TResult>(arg =>
            {
                // func runs only for an argument not seen before. After that, the stored result is
                // reused even if func would now give something else, including a stored default or
                // null result.
                if (!cache.ContainsKey(arg)) { cache[arg] = func(arg); }
                var result = cache[arg];
                return result;
            });
        }

        /// <summary>
        /// 渡された引数をそのまま返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T">引数と戻り値の型。</typeparam>
        /// <returns>渡されたものをそのまま返すデリゲート。</returns>
        public static Func<T, T> NoChange<T>()
        {
            // Returns a new lambda on each call. The discard-style parameter name is only a name
            // here.
            return __ => __;
        }

        /// <summary>
        /// <see cref="KeyValuePair{TKey,TValue}"/> の <see cref="KeyValuePair{TKey,TValue}.Key"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="TKey">ディクショナリにより保持されるキーの型。</typeparam>
        /// <typeparam name="TValue">ディクショナリによって保持される値の型。</typeparam>
        /// <returns><see cref="KeyValuePair{TKey,TValue}"/> の <see cref="KeyValuePair{TKey,TValue}.Key"/>プロパティの値を返すデリゲート。</returns>
        public static Func<KeyValuePair<TKey, TValue>, TKey> KeyGetter<TKey, TValue>()
        {
            return item => item.Key;
        }

        /// <summary>
        /// <see cref="KeyValuePair{TKey,TValue}"/> の <see cref="KeyValuePair{TKey,TValue}.Value"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="TKey">ディクショナリにより保持されるキーの型。</typeparam>
        /// <typeparam name="TValue">ディクショナリによって保持される値の型。</typeparam>
        /// <returns><see cref="KeyValuePair{TKey,TValue}"/> の <see cref="KeyValuePair{TKey,TValue}.Value"/>プロパティの値を返すデリゲート。</returns>
        public static Func<KeyValuePair<TKey, TValue>, TValue> ValueGetter<TKey, TValue>()
        {
            return item => item.Value;
        }

        /// <summary>
        /// <see cref="Indexed{TSource}"/> の <see cref="Indexed{TSource}.Element"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="TSource">要素の型。</typeparam>
        /// <returns><see cref="KeyValuePair{TKey,TValue}"/> の <see cref="Indexed{TSource}.Element"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Indexed<TSource>, TSource> ElementGetter<TSource>()
        {
            return item => item.Element;
        }

        /// <summary>
        /// <see cref="Indexed{TSource}"/> の <see cref="Indexed{TSource}.Index"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="TSource">要素の型。</typeparam>
        /// <returns><see cref="KeyValuePair{TKey,TValue}"/> の <see cref="Indexed{TSource}.Index"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Indexed<TSource>, int> IndexGetter<TSource>()
        {
            return item => item.Index;
        }

        /// <summary>
        /// <see cref="Tuple{T1,T2}"/> の <see cref="Tuple{T1,T2}.Item1"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T1">1 番目の要素の型。</typeparam>
        /// <typeparam name="T2">2 番目の要素の型。</typeparam>
        /// <returns><see cref="Tuple{T1,T2}"/> の <see cref="Tuple{T1,T2}.Item1"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Tuple<T1, T2>, T1> Item1Getter<T1, T2>()
        {
            // A null tuple gives the default of the item type instead of throwing, so these
            // getters can be used on sequences that contain null entries.
            return item => item == null ? default(T1) : item.Item1;
        }

        /// <summary>
        /// <see cref="Tuple{T1,T2}"/> の <see cref="Tuple{T1,T2}.Item2"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T1">1 番目の要素の型。</typeparam>
        /// <typeparam name="T2">2 番目の要素の型。</typeparam>
        /// <returns><see cref="Tuple{T1,T2}"/> の <see cref="Tuple{T1,T2}.Item2"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Tuple<T1, T2>, T2> Item2Getter<T1, T2>()
        {
            return item => item == null ? default(T2) : item.Item2;
        }

        /// <summary>
        /// <see cref="Tuple{T1,T2,T3}"/> の <see cref="Tuple{T1,T2,T3}.Item1"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T1">1 番目の要素の型。</typeparam>
        /// <typeparam name="T2">2 番目の要素の型。</typeparam>
        /// <typeparam name="T3">3 番目の要素の型。</typeparam>
        /// <returns><see cref="Tuple{T1,T2,T3}"/> の <see cref="Tuple{T1,T2,T3}.Item1"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Tuple<T1, T2, T3>, T1> Item1Getter<T1, T2, T3>()
        {
            return item => item == null ? default(T1) : item.Item1;
        }

        /// <summary>
        /// <see cref="Tuple{T1,T2,T3}"/> の <see cref="Tuple{T1,T2,T3}.Item2"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T1">1 番目の要素の型。</typeparam>
        /// <typeparam name="T2">2 番目の要素の型。</typeparam>
        /// <typeparam name="T3">3 番目の要素の型。</typeparam>
        /// <returns><see cref="Tuple{T1,T2,T3}"/> の <see cref="Tuple{T1,T2,T3}.Item2"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Tuple<T1, T2, T3>, T2> Item2Getter<T1, T2, T3>()
        {
            return item => item == null ? default(T2) : item.Item2;
        }

        /// <summary>
        /// <see cref="Tuple{T1,T2,T3}"/> の <see cref="Tuple{T1,T2,T3}.Item3"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T1">1 番目の要素の型。</typeparam>
        /// <typeparam name="T2">2 番目の要素の型。</typeparam>
        /// <typeparam name="T3">3 番目の要素の型。</typeparam>
        /// <returns><see cref="Tuple{T1,T2,T3}"/> の <see cref="Tuple{T1,T2,T3}.Item3"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Tuple<T1, T2, T3>, T3> Item3Getter<T1, T2, T3>()
        {
            return item => item == null ? default(T3) : item.Item3;
        }

        /// <summary>
        /// <see cref="Tuple{T1,T2,T3,T4}"/> の <see cref="Tuple{T1,T2,T3,T4}.Item1"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T1">1 番目の要素の型。</typeparam>
        /// <typeparam name="T2">2 番目の要素の型。</typeparam>
        /// <typeparam name="T3">3 番目の要素の型。</typeparam>
        /// <typeparam name="T4">4 番目の要素の型。</typeparam>
        /// <returns><see cref="Tuple{T1,T2,T3,T4}"/> の <see cref="Tuple{T1,T2,T3,T4}.Item1"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Tuple<T1, T2, T3, T4>, T1> Item1Getter<T1, T2, T3, T4>()
        {
            return item => item == null ? default(T1) : item.Item1;
        }

        /// <summary>
        /// <see cref="Tuple{T1,T2,T3,T4}"/> の <see cref="Tuple{T1,T2,T3,T4}.Item2"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T1">1 番目の要素の型。</typeparam>
        /// <typeparam name="T2">2 番目の要素の型。</typeparam>
        /// <typeparam name="T3">3 番目の要素の型。</typeparam>
        /// <typeparam name="T4">4 番目の要素の型。</typeparam>
        /// <returns><see cref="Tuple{T1,T2,T3,T4}"/> の <see cref="Tuple{T1,T2,T3,T4}.Item2"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Tuple<T1, T2, T3, T4>, T2> Item2Getter<T1, T2, T3, T4>()
        {
            return item => item == null ? default(T2) : item.Item2;
        }

        /// <summary>
        /// <see cref="Tuple{T1,T2,T3,T4}"/> の <see cref="Tuple{T1,T2,T3,T4}.Item3"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T1">1 番目の要素の型。</typeparam>
        /// <typeparam name="T2">2 番目の要素の型。</typeparam>
        /// <typeparam name="T3">3 番目の要素の型。</typeparam>
        /// <typeparam name="T4">4 番目の要素の型。</typeparam>
        /// <returns><see cref="Tuple{T1,T2,T3,T4}"/> の <see cref="Tuple{T1,T2,T3,T4}.Item3"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Tuple<T1, T2, T3, T4>, T3> Item3Getter<T1, T2, T3, T4>()
        {
            return item => item == null ? default(T3) : item.Item3;
        }

        /// <summary>
        /// <see cref="Tuple{T1,T2,T3,T4}"/> の <see cref="Tuple{T1,T2,T3,T4}.Item4"/>プロパティの値を返すデリゲートを返します。
        /// これはキャッシュを返すため冗長な呼び出しが行われることはありません。
        /// </summary>
        /// <typeparam name="T1">1 番目の要素の型。</typeparam>
        /// <typeparam name="T2">2 番目の要素の型。</typeparam>
        /// <typeparam name="T3">3 番目の要素の型。</typeparam>
        /// <typeparam name="T4">4 番目の要素の型。</typeparam>
        /// <returns><see cref="Tuple{T1,T2,T3,T4}"/> の <see cref="Tuple{T1,T2,T3,T4}.Item4"/>プロパティの値を返すデリゲート。</returns>
        public static Func<Tuple<T1, T2, T3, T4>, T4> Item4Getter<T1, T2, T3, T4>()
        {
            return item => item == null ? default(T4) : item.Item4;
        }

        #endregion

        #region IsParsable / TryParse / To<T> / ToString<T>

        /// <summary>
        /// 指定しテキストが、指定した型にパースできるかどうかを返します。
        /// <para>TryParse にない型は無条件で false を返します。</para>
        /// </summary>
        /// <typeparam name="T">パースしようとする型。</typeparam>
        /// <param name="text">テキスト。</param>
        /// <returns>パース可能な場合 true。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> が null です。</exception>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static bool IsParsable<T>(this string text)
        {
            T result;
            // The parsed value is thrown away, and only success is reported. Types with no
            // OperationInfo give false.
            return text.TryParse(out result);
        }

        /// <summary>
        /// 指定したテキストを、指定した型に変換しようとします。
        /// <para>型 <typeparamref name="T"/> に存在しない場合やフォーマットが違う場合は失敗し、
        /// <paramref name="result"/> の値を 0 にして <c>false</c> を返します。</para>
        /// </summary>
        /// <typeparam name="T">変換しようとする対象の型。</typeparam>
        /// <param name="text">テキスト。</param>
        /// <param name="result">変換されたテキスト。
        /// 変換にしっぱいした場合は 0 になります。</param>
        /// <returns>型変換に成功した場合は、 <c>true</c> 。 そうでない場合は <c>false</c> 。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> が null です。</exception>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static bool TryParse<T>(this string text, out T result)
        {
            // A type with no OperationInfo is never parsed. result is set to the default of T,
            // which is 0 for numeric types, and false is returned without reading text.
            var info = OperationInfo<T>.Info;
            if (info == null) { result = default(T); return false; }
            // Parsing uses the type's own input format, because this overload has no format
            // argument.
            return info.TryParse(text, info.InputFormat, out result);
        }

        /// <summary>
        /// 指定したテキストを指定した型に変換します。
        /// <para>型 <typeparamref name="T"/> に存在しない場合やフォーマットが違う場合は
        /// <see cref="ArgumentException"/> がスローされます。</para>
        /// </summary>
        /// <typeparam name="T">変換しようとする対象の型。</typeparam>
        /// <param name="text">テキスト。</param>
        /// <param name="format">変換する際のフォーマット情報。</param>
        /// <returns>変換されたテキスト。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> が null です。</exception>
        /// <exception cref="ArgumentException">テキストの変換に失敗しました。</exception>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static T To<T>(this string text, NumberFormat format = null)
        {
            // Unlike the overloads around it, this one does not check for a missing OperationInfo
            // before use.
            return OperationInfo.Info<T>().ToValue(text, format);
        }

        /// <summary>
        /// 指定したテキストを指定した型に変換しようとします。
        /// <para>型 <typeparamref name="T"/> に存在しない場合やフォーマットが違う場合は、
        /// <paramref name="errorValue"/>の値を返します。</para>
        /// </summary>
        /// <typeparam name="T">変換しようとする対象の型。</typeparam>
        /// <param name="text">テキスト。</param>
        /// <param name="errorValue">もし変換に失敗した場合に返す値。</param>
        /// <param name="format">変換する際のフォーマット情報。</param>
        /// <returns>変換されたテキストもしくは <paramref name="errorValue"/>。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> が null です。</exception>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static T To<T>(this string text, T errorValue, NumberFormat format = null)
        {
            var info = OperationInfo<T>.Info;
            // A type with no OperationInfo returns errorValue without looking at text.
            if (info == null) { return errorValue; }
            return info.ToValue(text, errorValue, format);
        }

        /// <summary>
        /// <see cref="TValue"/> を <see cref="string"/> に変換します。
        /// その際 <paramref name="null"/> 値が指定された場合は、それを返します。
        /// </summary>
        /// <typeparam name="TValue">文字列へ変換するオブジェクトの型</typeparam>
        /// <param name="value">文字列へ変換するオブジェクト</param>
        /// <param name="null">オブジェクトが無効なとき、もしくは文字列へ変換できない場合に返される文字列</param>
        /// <returns><see cref="TValue"/> を <see cref="string"/> に変換した結果、<paramref name="null"/>、空文字。</returns>
        /// <exception cref="TypeArgumentException"><typeparamref name="TValue"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static string ToStringOrNull<TValue>(this TValue value, string @null = null)
        {
            var info = OperationInfo<TValue>.Info;
            if (info == null) { return @null; }
            // An invalid value returns the caller's replacement string instead of its text form. A
            // null result from the formatter also falls back to it.
            if (!info.IsValid(value)) { return @null; }
            var result = info.ToString(value, info.OutputFormat) ?? @null;
            return result;
        }

        /// <summary>
        /// 指定した<see cref="TValue"/> を <see cref="NumberFormat"/> に基づいて文字列に変換します。
        /// 変換できない場合は &quot;*&quot; が返されます。
        /// </summary>
        /// <typeparam name="TValue">文字列へ変換するオブジェクトの型</typeparam>
        /// <param name="format">文字列への変換情報</param>
        /// <returns>
        /// <see cref="TValue"/> を 文字列へ変換したもの。
        /// 変換できない場合は &quot;*&quot; が返されます。
        /// 値が指定した長さより大きい場合は、&quot;～&quot; で切られます。
        /// 値が指定した長さより小さい場合は、空白で補完されます。
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="format"/> が null です。</exception>
        /// <exception cref="TypeArgumentException"><typeparamref name="TValue"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static string ToString<TValue>(this TValue value, NumberFormat format)
        {
            var info = OperationInfo<TValue>.Info;
            if (info == null)
            {
                // format is checked only on this fallback path. With a known type, the null
                // handling is left to info.ToString.
                Checker.ArgumentNotNull(format);
                // Types with no OperationInfo still get fixed-width output. A null value prints
                // the format's NaN symbol, and anything else uses its own ToString before padding
                // or trimming.
                var result = (value == null ? format.Format.NaNSymbol : value.ToString()).ToString(format.Length, format.Style.Alignment());
                return result;
            }
            var result2 = info.ToString(value, format);
            return result2;
        }

        /// <summary>
        /// この文字列を、文字列長が指定した値になるように、
        /// 空白を挿入するかトリミングを行います。
        /// </summary>
        /// <param name="value">対象とする文字列。</param>
        /// <param name="length">変換する文字列の指定した長さ。</param>
        /// <param name="align">文字長が指定した <paramref name="length"/> より少ない場合に揃える位置。</param>
        /// <param name="invalidChar">文字列のトリムが行われた際に代わりに挿入する文字。</param>
        /// <returns>文字数が指定した <paramref name="length"/> になるように空白もしくは「～」が挿入されたあとの文字列。</returns>
        /// <exception cref="FormatException">指定した <paramref name="length"/> より文字列の長さが長く、
        /// <paramref name="invalidChar"/> がシングル幅文字ではありません。</exception>
        /// <exception cref="ArgumentNullException"><paramref name="invalidChar"/> が null です。</exception>
        public static string ToString(this string value, int length, TextAlignment align = TextAlignment.Right, string invalidChar = "*")
        {
            // A length of zero always yields an empty string, before the width of value is
            // measured, so value may be null here.
            if (length == 0) { return ""; }
            // A negative length means no fixed width, so value is returned untouched, neither
            // padded nor trimmed.
            if (length < 0) { return value; }

            // trim is the free width: positive means padding is needed, negative means the text is
            // too wide by that many columns. GetWidth counts display columns, so a double-width
            // character takes two columns while adding only one to Length.
            var trim = length - value.GetWidth();
            if (trim < 0)
            {
                // When width and Length differ, the text holds wide characters and one cut cannot
                // be sized exactly. This branch removes an estimated number of characters, puts
                // "~" on the cut side, and calls itself again until the width fits.
                if (trim != length - value.Length)
                {
                    // The estimate starts from the excess width and subtracts the share of it that
                    // comes from extra wide columns, scaled by the excess over the character
                    // count. The result is a number of characters, not columns.
                    var start = -trim - (value.GetWidth() - value.Length) * -trim / value.Length;
                    // The estimate is kept between 1 and Length - 1, or 0 for a single character.
                    // At least one character is removed on each pass, so the recursion moves
                    // toward a fitting width.
                    start = start > 0 ? start : 1;
                    start = start < value.Length ? start : value.Length - 1;
                    // Only Right keeps the tail. Every other over-width alignment keeps the head
                    // on this path, including Center and HorizontalDock.
                    switch (align.HorizontalOverWidth())
                    {
                        case TextAlignment.Right:
                            value = @"~" + value.Substring(start + 1);
                            break;
                        case TextAlignment.Left:
                        default:
                            value = value.Substring(0, value.Length - start - 1) + @"~";
                            break;
                    }
                    // The recursive call sees the shortened text with its "~" and checks the width
                    // again. Once only single-width characters are left, it goes on to the exact
                    // switch below.
                    return value.ToString(length, align, invalidChar);
                }
                // On this path every character is one column wide, so the cut is exact. The result
                // is always exactly length characters, and the "~" takes one of them.
                switch (align.HorizontalOverWidth())
                {
                    case TextAlignment.HorizontalDock:
                        // HorizontalDock fills the whole field with one marker character instead
                        // of showing part of the value. A null or non-single-width invalidChar
                        // falls back to "*", so the result still has exactly length columns.
                        if (invalidChar == null || invalidChar.GetWidth() != 1) { invalidChar = "*"; }
                        // The marker character is repeated to the full length, so the output width
                        // still matches the requested field.
                        value = invalidChar[0].Repeat(length);
                        break;
                    case TextAlignment.Left:
                        // Keeps the first length - 1 characters and adds "~". For example,
                        // "abcdef" at length 4 gives "abc~".
                        value = value.Substring(0, length - 1) + @"~";
                        break;
                    case TextAlignment.Right:
                        // Keeps the last length - 1 characters after a leading "~". For example,
                        // "abcdef" at length 4 has trim = -2, so it skips 3 characters and gives
                        // "~def".
                        value = @"~" + value.Substring(-trim + 1);
                        break;
                    default:
                        // Center drops half of the excess from the front, then cuts the tail with
                        // "~". For example, "abcdef" at length 4 gives center = 1 and the result
                        // "bcd~".
                        int center = -trim / 2;
                        value = value.Substring(center, length - 1) + @"~";
                        break;
                }
            }
            else if (trim > 0)
            {
                // Padding uses the plain horizontal alignment, while trimming above uses the
                // over-width mapping. The two may resolve the same TextAlignment value
                // differently.
                switch (align.Horizontal())
                {
                    case TextAlignment.Left:
                        value += ' '.Repeat(trim);
                        break;
                    case TextAlignment.Right:
                        // Right alignment is the default, so numbers line up on the right. For
                        // example, "abc" at length 6 becomes "   abc".
                        value = ' '.Repeat(trim) + value;
                        break;
                    default:
                        // For an odd amount of padding, the extra space goes on the right. For
                        // example, "abc" at length 6 has trim = 3, gives one space before and two
                        // after, and the result is " abc  ".
                        int center = trim / 2;
                        value = ' '.Repeat(center) + value + ' '.Repeat(trim - center);
                        break;
                }
            }
            // When trim is exactly zero, the text already fills the width and is returned as
            // given.
            return value;
        }

        #endregion

        #region Convert to Delegate

        /// <summary>
        /// この<see cref="FundamentalFunction"/>値を<see cref="T"/>型で評価するデリゲートに変換します。
        /// <para>もし、引数を二つ取るデリゲートのうち、<see cref="FundamentalFunction.Power"/>のように
        /// 左辺が <see cref="T"/> 型で右辺が <see cref="Int32"/> 型の場合は、
        /// <see cref="FundamentalFunction.Pow"/> を指定します。</para>
        /// </summary>
        /// <typeparam name="T">デリゲートにより取得できる値の型。</typeparam>
        /// <param name="type">変換する <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>変換された <see cref="FundamentalFunction"/> 値。
        /// もしデリゲートに変換できない値の場合は null。</returns>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static Delegate ToDelegate<T>(this FundamentalFunction type)
        {
            var info = OperationInfo<T>.Info;
            if (info == null) { return null; }
            Delegate t = null;
            // Default is resolved here as a parameterless constant function before the chain below
            // is tried. It therefore wins over the unary _Default mapping that ToUnaryDelegate
            // would return for the same value.
            if (type == FundamentalFunction.Default) { t = TypeInference.Func<T>(info.ConstInvalid); }
            // The first non-null mapping wins, and the order of the chain decides which delegate
            // shape comes back. A value in none of the switches yields null.
            return t
                ?? type.ToUnaryDelegate<T>()
                ?? type.ToBinaryDelegate<T>()
                ?? (Delegate)type.ToBinaryBooleanDelegate<T>()
                ?? type.ToBinaryIntegerDelegate<T>();
        }

        /// <summary>
        /// この<see cref="FundamentalFunction"/>値を引数が１つの<see cref="T"/>型で評価するデリゲートに変換します。
        /// </summary>
        /// <typeparam name="T">デリゲートにより取得できる値の型。</typeparam>
        /// <param name="type">変換する <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>変換された <see cref="FundamentalFunction"/> 値。
        /// もしデリゲートに変換できない値の場合は null。</returns>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static Func<T, T> ToUnaryDelegate<T>(this FundamentalFunction type)
        {
            var info = OperationInfo<T>.Info;
            if (info == null) { return null; }
            switch (type)
            {
                // Default, Zero, One, Square, ErrorToZero and the complex-part functions come from
                // the function set, while the others are direct OperationInfo members.
                case FundamentalFunction.Default: return info.GetFunctionSet()._Default;
                case FundamentalFunction.Zero: return info.GetFunctionSet()._Zero;
                case FundamentalFunction.One: return info.GetFunctionSet()._One;
                case FundamentalFunction.UnaryPlus: return info.UnaryPlus;
                case FundamentalFunction.Negate: return info.Negate;
                case FundamentalFunction.Not: return info.Not;
                case FundamentalFunction.Reciprocal: return info.Reciprocal;
                case FundamentalFunction.OnesComplement: return info.OnesComplement;
                case FundamentalFunction.Abs: return info.Abs;
                case FundamentalFunction.Square: return info.GetFunctionSet()._Square;
                case FundamentalFunction.Sqrt: return info.Sqrt;
                case FundamentalFunction.Exp: return info.Exp;
                case FundamentalFunction.Ln: return info.Ln;
                case FundamentalFunction.Increment: return info.Increment;
                case FundamentalFunction.Decrement: return info.Decrement;
                case FundamentalFunction.ErrorToZero: return info.GetFunctionSet()._ErrorToZero;
                case FundamentalFunction.Sin: return info.Sin;
                case FundamentalFunction.Cos: return info.Cos;
                case FundamentalFunction.Tan: return info.Tan;
                case FundamentalFunction.Asin: return info.Asin;
                case FundamentalFunction.Acos: return info.Acos;
                case FundamentalFunction.Atan: return info.Atan;
                case FundamentalFunction.Sinh: return info.Sinh;
                case FundamentalFunction.Cosh: return info.Cosh;
                case FundamentalFunction.Tanh: return info.Tanh;
                case FundamentalFunction.Real: return info.GetFunctionSet()._Real;
                case FundamentalFunction.Imaginary: return info.GetFunctionSet()._Imaginary;
                case FundamentalFunction.Magnitude: return info.GetFunctionSet()._Magnitude;
                case FundamentalFunction.Phase: return info.GetFunctionSet()._Phase;
                case FundamentalFunction.Conjugate: return info.GetFunctionSet()._Conjugate;
            }
            return null;
        }

        /// <summary>
        /// この<see cref="FundamentalFunction"/>値を引数が２つの<see cref="T"/>型で評価するデリゲートに変換します。
        /// </summary>
        /// <typeparam name="T">デリゲートにより取得できる値の型。</typeparam>
        /// <param name="type">変換する <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>変換された <see cref="FundamentalFunction"/> 値。
        /// もしデリゲートに変換できない値の場合は null。</returns>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static Func<T, T, T> ToBinaryDelegate<T>(this FundamentalFunction type)
        {
            var info = OperationInfo<T>.Info;
            if (info == null) { return null; }
            switch (type)
            {
                case FundamentalFunction.Add: return info.Add;
                case FundamentalFunction.Subtract: return info.Subtract;
                case FundamentalFunction.Multiply: return info.Multiply;
                case FundamentalFunction.Divide: return info.Divide;
                case FundamentalFunction.Modulo: return info.Modulo;
                case FundamentalFunction.Power: return info.Power;
                case FundamentalFunction.Log: return info.Log;
                case FundamentalFunction.And: return info.And;
                case FundamentalFunction.Or: return info.Or;
                case FundamentalFunction.ExclusiveOr: return info.ExclusiveOr;
                // Coalesce comes from the function set, while the other binary members are taken
                // directly from OperationInfo.
                case FundamentalFunction.Coalesce: return info.GetFunctionSet()._Coalesce;
            }
            return null;
        }

        /// <summary>
        /// この<see cref="FundamentalFunction"/>値を引数が２つの<see cref="Boolean"/>型で評価するデリゲートに変換します。
        /// </summary>
        /// <typeparam name="T">デリゲートの引数にいれる値の型。</typeparam>
        /// <param name="type">変換する <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>変換された <see cref="FundamentalFunction"/> 値。
        /// もしデリゲートに変換できない値の場合は null。</returns>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static Func<T, T, bool> ToBinaryBooleanDelegate<T>(this FundamentalFunction type)
        {
            var info = OperationInfo<T>.Info;
            if (info == null) { return null; }
            switch (type)
            {
                case FundamentalFunction.Equal: return info.GetFunctionSet()._Equal;
                case FundamentalFunction.NotEqual: return info.GetFunctionSet()._NotEqual;
                case FundamentalFunction.GreaterThanOrEqual: return info.GetFunctionSet()._GreaterThanOrEqual;
                case FundamentalFunction.GreaterThan: return info.GetFunctionSet()._GreaterThan;
                case FundamentalFunction.LessThan: return info.GetFunctionSet()._LessThan;
                case FundamentalFunction.LessThanOrEqual: return info.GetFunctionSet()._LessThanOrEqual;
                case FundamentalFunction.AndAlso: return info.AndAlso;
                case FundamentalFunction.OrElse: return info.OrElse;
            }
            return null;
        }

        /// <summary>
        /// この<see cref="FundamentalFunction"/>値を引数が１つの<see cref="Int32"/>型で評価するデリゲートに変換します。
        /// </summary>
        /// <typeparam name="T">デリゲートにより取得できる値の型。</typeparam>
        /// <param name="type">変換する <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>変換された <see cref="FundamentalFunction"/> 値。
        /// もしデリゲートに変換できない値の場合は null。</returns>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static Func<T, int, T> ToBinaryIntegerDelegate<T>(this FundamentalFunction type)
        {
            var info = OperationInfo<T>.Info;
            if (info == null) { return null; }
            switch (type)
            {
                case FundamentalFunction.LeftShift: return info.LeftShift;
                case FundamentalFunction.RightShift: return info.RightShift;
                // Pow takes an int exponent. Power in the binary switch takes an exponent of type
                // T.
                case FundamentalFunction.Pow: return info.Pow;
            }
            return null;
        }

        /// <summary>
        /// 組み合わせ <see cref="FundamentalUnaryFunctions"/> をデリゲート型に変換する。
        /// </summary>
        /// <typeparam name="T">デリゲートの引数の型。</typeparam>
        /// <param name="unarys">変換される値。</param>
        /// <returns>変換されたデリゲート。
        /// もしデリゲートに変換できない値の場合は null。</returns>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static Func<T, T> ToDelegate<T>(this FundamentalUnaryFunctions unarys)
        {
            Func<T, T> func = null;
            // Steps are applied in ascending enum value of their flags, not in the order the
            // caller combined them. Flags with no delegate for T are skipped. The result is null
            // when no flag gives a delegate.
            foreach (var addfunc in unarys.ToSingleFunctions().OrderBy(o => (int)o).Select(ToUnaryDelegate<T>).Where(t => t != null))
            {
                if (func == null) { func = addfunc; }
                else
                {
                    var base_func = func;
                    // base_func is copied into a fresh local on each pass, so every lambda
                    // captures the chain built so far instead of the variable that is reassigned
                    // next. The new function runs after that chain.
                    func = value => addfunc(base_func(value));
                }
            }
            return func;
        }

        /// <summary>
        /// この<see cref="FundamentalUnaryFunctions"/>値を<see cref="T"/>型で評価するデリゲートに変換します。
        /// <para>このデリゲートは指定した引数を単項演算子で計算したものが評価結果として返ります。</para>
        /// </summary>
        /// <typeparam name="T">デリゲートの引数の型。</typeparam>
        /// <param name="unarys">変換する <see cref="FundamentalUnaryFunctions"/> 値。</param>
        /// <returns>変換された <see cref="FundamentalUnaryFunctions"/> 値。
        /// もしデリゲートに変換できない値の場合は null。</returns>
        /// <exception cref="TypeArgumentException"><typeparamref name="T"/> は、<see cref="String.Parse(System.String)"/> が定義されていない型です。</exception>
        public static Func<T, T> ToInverseDelegate<T>(this FundamentalUnaryFunctions unarys)
        {
            Func<T, T> func = null;
            // The inverse chain must undo the forward chain built by ToDelegate: steps go in
            // reverse order, and each step is replaced by its inverse. For example, if forward
            // applies f then g, this applies inverse(g) then inverse(f). Sorting by descending
            // enum value gives that reverse order.
            foreach (var addfunc in unarys.ToSingleFunctions().OrderBy(o => -(int)o).Select(ToInverse).Select(ToUnaryDelegate<T>).Where(t => t != null))
            {
                if (func == null) { func = addfunc; }
                else
                {
                    var base_func = func;
                    // As in the forward version, the copy freezes the current chain before it is
                    // wrapped, so the composition does not refer back to itself.
                    func = value => addfunc(base_func(value));
                }
            }
            return func;
        }

        #endregion

        #region ToValue(FundamentalFunction)

        /// <summary>
        /// 指定した <see cref="FundamentalFunction"/> 値が 単項演算子であるかどうかをします。
        /// </summary>
        /// <param name="type">判定する <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>指定した <see cref="FundamentalFunction"/> 値が 単項演算子の場合は true。
        /// それ以外の場合は false。</returns>
        public static bool IsUnary(this FundamentalFunction type)
        {
            switch (type)
            {
                case FundamentalFunction.UnaryPlus:
                case FundamentalFunction.Negate:
                case FundamentalFunction.Not:
                case FundamentalFunction.OnesComplement:
                case FundamentalFunction.Reciprocal:
                case FundamentalFunction.Abs:
                case FundamentalFunction.Square:
                case FundamentalFunction.Sqrt:
                case FundamentalFunction.Exp:
                case FundamentalFunction.Ln:
                case FundamentalFunction.Increment:
                case FundamentalFunction.Decrement:
                case FundamentalFunction.Sin:
                case FundamentalFunction.Cos:
                case FundamentalFunction.Tan:
                case FundamentalFunction.Asin:
                case FundamentalFunction.Acos:
                case FundamentalFunction.Atan:
                case FundamentalFunction.Sinh:
                case FundamentalFunction.Cosh:
                case FundamentalFunction.Tanh:
                case FundamentalFunction.Real:
                case FundamentalFunction.Imaginary:
                case FundamentalFunction.Magnitude:
                case FundamentalFunction.Phase:
                case FundamentalFunction.Conjugate:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 指定した <see cref="FundamentalFunction"/> 値が 二項演算子であるかどうかをします。
        /// </summary>
        /// <param name="type">判定する <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>指定した <see cref="FundamentalFunction"/> 値が 二項演算子の場合は true。
        /// それ以外の場合は false。</returns>
        public static bool IsBinary(this FundamentalFunction type)
        {
            switch (type)
            {
                case FundamentalFunction.Add:
                case FundamentalFunction.Subtract:
                case FundamentalFunction.Multiply:
                case FundamentalFunction.Divide:
                case FundamentalFunction.Modulo:
                case FundamentalFunction.Power:
                case FundamentalFunction.Log:
                case FundamentalFunction.And:
                case FundamentalFunction.Or:
                case FundamentalFunction.ExclusiveOr:
                case FundamentalFunction.Coalesce:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 指定した <see cref="FundamentalFunction"/> 値が 結果が<see cref="Boolean"/>型の二項演算子であるかどうかをします。
        /// </summary>
        /// <param name="type">判定する <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>指定した <see cref="FundamentalFunction"/> 値が 結果が<see cref="Boolean"/>型の二項演算子の場合は true。
        /// それ以外の場合は false。</returns>
        public static bool IsBinaryBoolean(this FundamentalFunction type)
        {
            switch (type)
            {
                case FundamentalFunction.Equal:
                case FundamentalFunction.NotEqual:
                case FundamentalFunction.GreaterThanOrEqual:
                case FundamentalFunction.GreaterThan:
                case FundamentalFunction.LessThan:
                case FundamentalFunction.LessThanOrEqual:
                case FundamentalFunction.AndAlso:
                case FundamentalFunction.OrElse:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 指定した <see cref="FundamentalFunction"/> 値が 左辺が<see cref="T"/>型で右辺が<see cref="Int32"/>型の演算子であるかどうかをします。
        /// </summary>
        /// <param name="type">判定する <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>指定した <see cref="FundamentalFunction"/> 値が 左辺が<see cref="T"/>型で
        /// 右辺が<see cref="Int32"/>型 の場合は true。
        /// それ以外の場合は false。</returns>
        public static bool IsBinaryInt(this FundamentalFunction type)
        {
            switch (type)
            {
                case FundamentalFunction.Pow:
                case FundamentalFunction.LeftShift:
                case FundamentalFunction.RightShift:
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// この FundamentalFunction値 の逆演算子に変換します。
        /// </summary>
        /// <param name="type">逆変換する<see cref="FundamentalFunction"/>値。</param>
        /// <returns>逆変換された<see cref="FundamentalFunction"/>値。</returns>
        public static FundamentalFunction ToInverse(this FundamentalFunction type)
        {
            // Self-inverse operations map to themselves. Functions that lose information, such as
            // Abs, Real, Imaginary, Magnitude and ErrorToZero, map to UnaryPlus, which keeps the
            // value unchanged. The rest map to ReturnAsItIs.
            switch (type)
            {
                case FundamentalFunction.UnaryPlus:
                case FundamentalFunction.Negate:
                case FundamentalFunction.OnesComplement:
                case FundamentalFunction.Reciprocal:
                case FundamentalFunction.Conjugate:
                case FundamentalFunction.ExclusiveOr:
                    return type;
                case FundamentalFunction.Square:
                    return FundamentalFunction.Sqrt;
                case FundamentalFunction.Sqrt:
                    return FundamentalFunction.Square;
                case FundamentalFunction.Asin:
                    return FundamentalFunction.Sin;
                case FundamentalFunction.Sin:
                    return FundamentalFunction.Asin;
                case FundamentalFunction.Acos:
                    return FundamentalFunction.Cos;
                case FundamentalFunction.Cos:
                    return FundamentalFunction.Acos;
                case FundamentalFunction.Atan:
                    return FundamentalFunction.Tan;
                case FundamentalFunction.Tan:
                    return FundamentalFunction.Atan;
                // Both Power and the integer-exponent Pow map to Log, but Log maps back only to
                // Power. Applying ToInverse twice to Pow therefore gives Power, not Pow.
                case FundamentalFunction.Power:
                case FundamentalFunction.Pow:
                    return FundamentalFunction.Log;
                case FundamentalFunction.Log:
                    return FundamentalFunction.Power;
                case FundamentalFunction.Add:
                    return FundamentalFunction.Subtract;
                case FundamentalFunction.Subtract:
                    return FundamentalFunction.Add;
                case FundamentalFunction.Multiply:
                    return FundamentalFunction.Divide;
                case FundamentalFunction.Divide:
                    return FundamentalFunction.Multiply;
                case FundamentalFunction.Exp:
                    return FundamentalFunction.Ln;
                case FundamentalFunction.Ln:
                    return FundamentalFunction.Exp;
                case FundamentalFunction.LeftShift:
                    return FundamentalFunction.RightShift;
                case FundamentalFunction.RightShift:
                    return FundamentalFunction.LeftShift;
                case FundamentalFunction.Decrement:
                    return FundamentalFunction.Increment;
                case FundamentalFunction.Increment:
                    return FundamentalFunction.Decrement;
                case FundamentalFunction.ErrorToZero:
                case FundamentalFunction.Abs:
                case FundamentalFunction.Real:
                case FundamentalFunction.Imaginary:
                case FundamentalFunction.Magnitude:
                    return FundamentalFunction.UnaryPlus;
                case FundamentalFunction.Sinh:
                case FundamentalFunction.Cosh:
                case FundamentalFunction.Tanh:
                case FundamentalFunction.Phase:
                    return FundamentalFunction.ReturnAsItIs;
                default:
                    return FundamentalFunction.ReturnAsItIs;
            }
        }

        #endregion

        #region ToValue(FundamentalUnaryFunctions)

        /// <summary>
        /// この <see cref="FundamentalFunction"/> 値を <see cref="FundamentalUnaryFunctions"/> 値にキャストします。
        /// </summary>
        /// <param name="type">変換される <see cref="FundamentalFunction"/> 値。</param>
        /// <returns>変換された <see cref="FundamentalUnaryFunctions"/> 値。</returns>
        public static FundamentalUnaryFunctions ToUnarys(this FundamentalFunction type)
        {
            // This is a plain numeric cast. It gives a meaningful flag only where the two enums
            // share the same underlying value for the function.
            return (FundamentalUnaryFunctions)type;
        }

        /// <summary>
        /// 組み合わせ <see cref="FundamentalUnaryFunctions"/> を <see cref="FundamentalFunction"/> のコレクションへ変換する。
        /// </summary>
        /// <param name="unarys">変換する値。</param>
        /// <returns>変換された <see cref="FundamentalFunction"/> のコレクション。</returns>
        public static IEnumerable<FundamentalFunction> ToSingleFunctions(this FundamentalUnaryFunctions unarys)
        {
            // A flag is selected when any of its bits is set in unarys, so a list entry with value
            // zero can never be selected. The output follows the list order, not the bit order.
            return OperationInfo.FundamentalUnaryFunctionsList.Where(flag => (unarys & flag) != 0).Select(flag => (FundamentalFunction)flag);
        }

        /// <summary>
        /// 組み合わせ <see cref="FundamentalUnaryFunctions"/> を目標とする文字列の左に加算する。
        /// </summary>
        /// <param name="unarys">変換する値。</param>
        /// <param name="target">左辺の数値としてデリゲートの期待値を表した文字列。</param>
        /// <returns>変換された文字列。</returns>
        public static string ToUnaryString(this FundamentalUnaryFunctions unarys, string target)
        {
            // Each flag, taken in the order of FundamentalUnaryFunctionsList, wraps the text built
            // so far. For example, target "x" with Negate and then Square gives "-(x)" and then
            // "(-(x))^2".
            return unarys.ToSingleFunctions().Select(unary => ToUnarys(unary)).Aggregate(target, ToUnaryStringCore);
        }
        private static string ToUnaryStringCore(string target, FundamentalUnaryFunctions unary)
        {
            // A blank target gives an empty operand, so an operator prints on its own, such as
            // "-". A "<Name>" placeholder for the current flag is removed before the text is
            // wrapped in parentheses.
            var temp = string.IsNullOrWhiteSpace(target)
                ? ""
                : "(" + target.Replace("<" + unary + ">", "") + ")";
            switch (unary)
            {
                // Zero, One and Default replace everything built so far with a constant, or with
                // nothing, so earlier wrappings are lost.
                case FundamentalUnaryFunctions.Zero: return "0";
                case FundamentalUnaryFunctions.One: return "1";
                case FundamentalUnaryFunctions.Default: return "";
                case FundamentalUnaryFunctions.UnaryPlus: return "+" + temp;
                case FundamentalUnaryFunctions.Negate: return "-" + temp;
                case FundamentalUnaryFunctions.Not: return "!" + temp;
                case FundamentalUnaryFunctions.OnesComplement: return "~" + temp;
                case FundamentalUnaryFunctions.Square: return temp + "^2";
                case FundamentalUnaryFunctions.Sqrt: return temp + "^(1/2)";
                case FundamentalUnaryFunctions.Decrement: return "--" + temp;
                case FundamentalUnaryFunctions.Increment: return "++" + temp;
                case FundamentalUnaryFunctions.ErrorToZero: return temp + "??0";
                case FundamentalUnaryFunctions.Abs:
                case FundamentalUnaryFunctions.Exp:
                case FundamentalUnaryFunctions.Ln:
                    // These operators print as their enum name in front of the operand, for
                    // example "Abs(x)".
                    return unary + temp;
            }
            // A flag with no textual form leaves the text unwrapped, so the remaining flags still
            // apply to it.
            return target;
        }

        #endregion

        #region Cached Lambdas

        /// <summary>
        /// 元になる <see cref="System.Predicate{T}"/> と指定した <see cref="System.Predicate{T}"/> に基づいた論理積を返します。
        /// ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが nullの場合はもう一方の
        /// <see cref="System.Predicate{T}"/> を<paramref name="y"/>の型 <typeparamref name="T"/> の値 を使って実行していしたもの、
        /// もしくは <paramref name="x"/>をただ実行したものが論理積として返されます。
        /// </summary>
        /// <typeparam name="T">述語の定義によって比較した引数の型。</typeparam>
        /// <param name="x">比較するもとになる<see cref="System.Predicate{T}"/>デリゲート。</param>
        /// <param name="y">比較する<see cref="System.Predicate{T}"/>デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理積を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理積として返ります。
        /// </returns>
        public static System.Predicate<T> And<T>(this System.Predicate<T> x, System.Predicate<T> y)
        {
            // If either operand is null, the other is returned as it is. If both are null, the
            // result is null, not an always-true predicate.
            if (y == null) { return x; }
            if (x == null) { return y; }
            // && stops early, so y runs only when x returns true for the same value.
            return value => (x(value) && y(value));
        }


        /// <summary>
        /// 元になる <see cref="System.Predicate{T}"/> と指定した <see cref="System.Predicate{T}"/> に基づいた論理積を返します。
        /// <para>ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが nullの場合はもう一方の
        /// <see cref="System.Predicate{T}"/> を<paramref name="y"/>の型 <typeparamref name="T"/> の値 を
        /// 使って実行していしたものか、<paramref name="x"/>を値を使ってただ実行したものが
        /// 論理積として返されます。
        /// </para>
        /// </summary>
        /// <typeparam name="T">述語の定義によって比較した引数の型。</typeparam>
        /// <param name="x">比較するもとになる<see cref="System.Predicate{T}"/>デリゲート。</param>
        /// <param name="y">比較する <see cref="Predicate"/>デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理積を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理積として返ります。
        /// </returns>
        public static System.Predicate<T> And<T>(this System.Predicate<T> x, Predicate y)
        {
            if (y == null) { return x; }
            // y takes no argument, so the value is ignored when only y remains.
            if (x == null) { return _ => y(); }
            // The parameterless y runs only after x has returned true for the value.
            return value => (x(value) && y());
        }


        /// <summary>
        /// 元になる <see cref="Predicate"/> と指定した <see cref="Predicate"/> に基づいた論理積を返します。
        /// ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが null の場合はもう一方のデリゲートが
        /// 論理積として返ります。
        /// </summary>
        /// <param name="x">比較する引数を使用した比較するもとになる<see cref="Predicate"/>デリゲート。</param>
        /// <param name="y">比較する引数を使用した比較する<see cref="Predicate"/>デリゲート。</param>
        /// <returns><paramref name="x"/> と <paramref name="y"/>の論理積を返します。</returns>
        public static Predicate And(this Predicate x, Predicate y)
        {
            if (y == null) { return x; }
            if (x == null) { return y; }
            return () => (x() && y());
        }


        /// <summary>
        /// 元になる <see cref="Predicate{T1,T2}"/> と指定した <see cref="System.Predicate{T}"/> に基づいた論理積を返します。
        /// <para>ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが nullの場合は、
        /// もう一方の <see cref="System.Predicate{T}"/> を <paramref name="x"/> の第一引数 <typeparamref name="T1"/> と
        /// 第二引数の型<typeparamref name="T"/>の値を使【て実行していしたもの、もしくは
        /// <paramref name="y"/> の第一引数 <typeparamref name="T1"/> の値を使ってただ実行したものが
        /// 論理積として返ります。</para>
        /// </summary>
        /// <typeparam name="T1">比較する値の型。</typeparam>
        /// <typeparam name="T2">比較する値の型。</typeparam>
        /// <param name="x">比較するもとになる<see cref="Predicate{T1,T2}"/>デリゲート。</param>
        /// <param name="y">比較する第一引数 <typeparamref name="T1"/> の値を使う<see cref="System.Predicate{T}"/>デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理積を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理積として返ります。
        /// </returns>
        public static Predicate<T1, T2> And<T1, T2>(this Predicate<T1, T2> x, System.Predicate<T1> y)
        {
            if (y == null) { return x; }
            // With x absent, the second argument is ignored and only the first reaches y.
            if (x == null) { return (v1, _) => y(v1); }
            // y sees only the first argument, and only when x has returned true.
            return (v1, v2) => (x(v1, v2) && y(v1));
        }


        /// <summary>
        /// 元になる <see cref="Predicate{T1,T2}"/> と指定した <see cref="System.Predicate{T}"/> に基づいた論理積を返します。
        /// ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが nullの場合はもう一方の
        /// <see cref="Predicate"/> <paramref name="x"/> の第一引数 <typeparamref name="T1"/> と
        /// 第二引数の型<typeparamref name="T"/>の値を使って実行したもの、もしくは <paramref name="y"/> を
        /// ただ実行したものが論理積として返ります。
        /// </summary>
        /// <typeparam name="T1">比較する値の型。</typeparam>
        /// <typeparam name="T2">比較する値の型。</typeparam>
        /// <param name="x">比較するもとになる <see cref="Predicate{T1,T2}"/> デリゲート。</param>
        /// <param name="y">比較する <see cref="Predicate"/> デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理積を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理積として返ります。
        /// </returns>
        public static Predicate<T1, T2> And<T1, T2>(this Predicate<T1, T2> x, Predicate y)
        {
            if (y == null) { return x; }
            // With x absent, both arguments are discarded and y runs on its own.
            if (x == null) { return (_, __) => y(); }
            return (v1, v2) => (x(v1, v2) && y());
        }


        /// <summary>
        /// 元になる <see cref="Predicate{T1,T2}"/> と指定した <see cref="Predicate{T1,T2}"/> に基づいた論理積を返します。
        /// </summary>
        /// <typeparam name="T1">比較する値の型。</typeparam>
        /// <typeparam name="T2">比較する値の型。</typeparam>
        /// <param name="x">比較するもとになる <see cref="Predicate{T1,T2}"/>デリゲート。</param>
        /// <param name="y">比較する <see cref="Predicate"/>デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理積を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理積として返ります。
        /// </returns>
        public static Predicate<T1, T2> And<T1, T2>(this Predicate<T1, T2> x, Predicate<T1, T2> y)
        {
            if (y == null) { return x; }
            if (x == null) { return y; }
            return (v1, v2) => (x(v1, v2) && y(v1, v2));
        }


        /// <summary>
        /// 元になる <see cref="Predicate"/> と指定した <see cref="System.Predicate{T}"/> に基づいた論理和を返します。
        /// ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが nullの場合はもう一方の
        /// <see cref="System.Predicate{T}"/> を<paramref name="y"/>の型 <typeparamref name="T"/> の値 を使って実行していしたもの、
        /// もしくは <paramref name="x"/>をただ実行したものが論理和として返されます。
        /// </summary>
        /// <typeparam name="T">述語の定義によって比較した引数の型。</typeparam>
        /// <param name="x">比較するもとになる<see cref="System.Predicate{T}"/>デリゲート。</param>
        /// <param name="y">比較する<see cref="System.Predicate{T}"/>デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理和を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理和として返ります。
        /// </returns>
        public static System.Predicate<T> Or<T>(this System.Predicate<T> x, System.Predicate<T> y)
        {
            if (y == null) { return x; }
            if (x == null) { return y; }
            // || stops early, so y runs only when x returns false.
            return value => (x(value) || y(value));
        }


        /// <summary>
        /// 元になる <see cref="Predicate"/> と指定した <see cref="System.Predicate{T}"/> に基づいた論理和を返します。
        /// <para>ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが nullの場合はもう一方の
        /// <see cref="System.Predicate{T}"/> を<paramref name="y"/>の型 <typeparamref name="T"/> の値 を
        /// 使って実行していしたものか、<paramref name="x"/>を値を使ってただ実行したものが
        /// 論理和として返されます。
        /// </para>
        /// </summary>
        /// <typeparam name="T">述語の定義によって比較した引数の型。</typeparam>
        /// <param name="x">比較するもとになる<see cref="System.Predicate{T}"/>デリゲート。</param>
        /// <param name="y">比較する <see cref="Predicate"/>デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理和を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理積として返ります。
        /// </returns>
        public static System.Predicate<T> Or<T>(this System.Predicate<T> x, Predicate y)
        {
            if (y == null) { return x; }
            // With x absent, the value is ignored and the parameterless y decides.
            if (x == null) { return _ => y(); }
            return value => (x(value) || y());
        }


        /// <summary>
        /// 元になる <see cref="Predicate"/> と指定した <see cref="Predicate"/> に基づいた論理和を返します。
        /// ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが null の場合はもう一方のデリゲートが
        /// 論理和として返ります。
        /// </summary>
        /// <param name="x">比較する引数を使用した比較するもとになる<see cref="Predicate"/>デリゲート。</param>
        /// <param name="y">比較する引数を使用した比較する<see cref="Predicate"/>デリゲート。</param>
        /// <returns><paramref name="x"/> と <paramref name="y"/>の論理和を返します。</returns>
        public static Predicate Or(this Predicate x, Predicate y)
        {
            if (y == null) { return x; }
            if (x == null) { return y; }
            return () => (x() || y());
        }


        /// <summary>
        /// 元になる <see cref="Predicate{T1,T2}"/> と指定した <see cref="System.Predicate{T}"/> に基づいた論理和を返します。
        /// <para>ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが nullの場合は、
        /// もう一方の <see cref="System.Predicate{T}"/> を <paramref name="x"/> の第一引数 <typeparamref name="T1"/> と
        /// 第二引数の型<typeparamref name="T"/>の値を使【て実行していしたもの、もしくは
        /// <paramref name="y"/> の第一引数 <typeparamref name="T1"/> の値を使ってただ実行したものが
        /// 論理和として返ります。</para>
        /// </summary>
        /// <typeparam name="T1">比較する値の型。</typeparam>
        /// <typeparam name="T2">比較する値の型。</typeparam>
        /// <param name="x">比較するもとになる<see cref="Predicate{T1,T2}"/>デリゲート。</param>
        /// <param name="y">比較する第一引数 <typeparamref name="T1"/> の値を使う<see cref="System.Predicate{T}"/>デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理和を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理和として返ります。
        /// </returns>
        public static Predicate<T1, T2> Or<T1, T2>(this Predicate<T1, T2> x, System.Predicate<T1> y)
        {
            if (y == null) { return x; }
            // With x absent, the second argument is ignored and only the first reaches y.
            if (x == null) { return (v1, _) => y(v1); }
            // y is checked on the first argument only, and only when x has returned false.
            return (v1, v2) => (x(v1, v2) || y(v1));
        }


        /// <summary>
        /// 元になる <see cref="Predicate{T1,T2}"/> と指定した <see cref="System.Predicate{T}"/> に基づいた論理和を返します。
        /// ただし、<paramref name="x"/> と <paramref name="y"/> のどちらかが nullの場合はもう一方の
        /// <see cref="Predicate"/> <paramref name="x"/> の第一引数 <typeparamref name="T1"/> と
        /// 第二引数の型<typeparamref name="T"/>の値を使って実行したもの、もしくは <paramref name="y"/> を
        /// ただ実行したものが論理和として返ります。
        /// </summary>
        /// <typeparam name="T1">比較する値の型。</typeparam>
        /// <typeparam name="T2">比較する値の型。</typeparam>
        /// <param name="x">比較するもとになる <see cref="Predicate{T1,T2}"/> デリゲート。</param>
        /// <param name="y">比較する <see cref="Predicate"/> デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理和を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理和として返ります。
        /// </returns>
        public static Predicate<T1, T2> Or<T1, T2>(this Predicate<T1, T2> x, Predicate y)
        {
            if (y == null) { return x; }
            // With x absent, both arguments are discarded and y runs on its own.
            if (x == null) { return (_, __) => y(); }
            return (v1, v2) => (x(v1, v2) || y());
        }


        /// <summary>
        /// 元になる <see cref="Predicate{T1,T2}"/> と指定した <see cref="Predicate{T1,T2}"/> に基づいた論理和を返します。
        /// <para>ただし、デリゲートが null の場合は他方のデリゲートが論理和として返ります。
        /// </para>
        /// </summary>
        /// <typeparam name="T1">比較する値の型。</typeparam>
        /// <typeparam name="T2">比較する値の型。</typeparam>
        /// <param name="x">比較するもとになる<see cref="Predicate{T1,T2}"/>デリゲート。</param>
        /// <param name="y">比較する <see cref="Predicate"/>デリゲート。</param>
        /// <returns>
        /// <paramref name="x"/> と <paramref name="y"/>の論理和を返します。
        /// ただし、デリゲートが null の場合は他方のデリゲートが論理和として返ります。
        /// </returns>
        public static Predicate<T1, T2> Or<T1, T2>(this Predicate<T1, T2> x, Predicate<T1, T2> y)
        {
            if (y == null) { return x; }
            if (x == null) { return y; }
            return (v1, v2) => (x(v1, v2) || y(v1, v2));
        }


        /// <summary>
        /// 指定される <see cref="System.Predicate{T}"/> の論理否定を返します。
        /// </summary>
        /// <typeparam name="T">述語の定義によって比較した引数の型。</typeparam>
        /// <param name="p">反転される<see cref="System.Predicate{T}"/>デリゲート。</param>
        /// <returns>指定された<see cref="System.Predicate{T}"/>の論理否定。</returns>
        public static System.Predicate<T> Not<T>(this System.Predicate<T> p)
        {
            // A null predicate stays null instead of becoming a negated constant, so null keeps
            // meaning "no condition" in the combinators above.
            if (p == null) { return null; }
            return t => (!p(t));
        }


        /// <summary>
        /// 指定される <see cref="Predicate"/> の論理否定を返します。
        /// </summary>
        /// <param name="p">反転される<see cref="Predicate"/>デリゲート。</param>
        /// <returns>指定された<see cref="Predicate"/>の論理否定。</returns>
        public static Predicate Not(this Predicate p)
        {
            // null in gives null out, matching the other Not overloads.
            if (p == null) { return null; }
            return () => (!p());
        }


        /// <summary>
        /// 指定される <see cref="Predicate{T1,T2}"/> の論理否定を返します。
        /// </summary>
        /// <typeparam name="T1">比較する値の型。</typeparam>
        /// <typeparam name="T2">比較する値の型。</typeparam>
        /// <param name="p">反転される<see cref="Predicate{T1,T2}"/>デリゲート。</param>
        /// <returns>指定された<see cref="Predicate{T1,T2}"/>の論理否定。</returns>
        public static Predicate<T1, T2> Not<T1, T2>(this Predicate<T1, T2> p)
        {
            // null in gives null out, matching the other Not overloads.
            if (p == null) { return null; }
            return (v1, v2) => (!p(v1, v2));
        }

        #endregion
        #region ToXXX

        /// <summary>
        /// このオブジェクトの現在の値を等価な32ビット符号付き整数に変換します。
        /// </summary>
        /// <param name="value"><see cref="decimal"/> 値。</param>
        /// <returns><paramref name="value"/> と等価な 32 ビット符号付き整数。</returns>
        public static int ToInt(this decimal value)
        {
            // decimal.ToInt32 cuts off the fraction toward zero, so 2.9m gives 2 and -2.9m gives
            // -2. A value outside the int range throws OverflowException.
            return decimal.ToInt32(value);
        }

        /// <summary>
        /// このオブジェクトの現在の値を等価な64ビット符号付き整数に変換します。
        /// </summary>
        /// <param name="value"><see cref="decimal"/> 値。</param>
        /// <returns><paramref name="value"/> と等価な 64 ビット符号付き整数。</returns>
        public static long ToLong(this decimal value)
        {
            // The fraction is cut off toward zero as with ToInt. A value outside the long range
            // throws OverflowException.
            return decimal.ToInt64(value);
        }

        /// <summary>
        /// このオブジェクトの現在の値を等価な単精度浮動小数点数に変換します。
        /// </summary>
        /// <param name="value"><see cref="decimal"/> 値。</param>
        /// <returns><paramref name="value"/> と等価な単精度浮動小数点数。</returns>
        public static float ToFloat(this decimal value)
        {
            // float keeps about 7 significant digits, so a decimal with more digits comes back
            // rounded.
            return decimal.ToSingle(value);
        }

        /// <summary>
        /// このオブジェクトの現在の値を等価な倍精度浮動小数点数に変換します。
        /// </summary>
        /// <param name="value"><see cref="decimal"/> 値。</param>
        /// <returns><paramref name="value"/> と等価な倍精度浮動小数点数。</returns>
        public static double ToDouble(this decimal value)
        {
            // double keeps about 15 to 17 significant digits, so digits beyond that in a decimal
            // are rounded.
            return decimal.ToDouble(value);
        }
        #endregion

        #region ToStringAsDate

        /// <summary>
        /// <see cref="TimeSpan"/> を指定したフォーマットで文字列に変換します。
        /// </summary>
        /// <param name="time">文字列に変換する<see cref="TimeSpan"/></param>
        /// <param name="format">変換する際に使用する<see cref="DateTime"/>のフォーマット文字列</param>
        /// <returns>変換された文字列</returns>
        public static string ToStringAsDate(this TimeSpan time, string format)
        {
            // The two extremes return an empty string before any sign handling. Negating
            // TimeSpan.MinValue overflows, and adding either extreme to a DateTime is out of its
            // range.
            if (time == TimeSpan.MinValue || time == TimeSpan.MaxValue) { return ""; }
            string r = "";
            // Zero also takes this branch, so a zero span prints with a leading "-". For example,
            // a span of -90 minutes with "HH:mm" gives "-01:30", and a zero span gives "-00:00".
            if (time.TotalSeconds <= 0)
            {
                r = "-";
                time = -time;
            }
            // The span is added to DateTime's minimum date, so the format can show it as a time of
            // day. Spans of a day or more show up in the day and date parts, not as larger hour
            // counts.
            r += new DateTime().Add(time).ToString(format);
            return r;
        }
        #endregion
        /// <summary>
        /// Gets the value associated with the specified name with specified type from the current instance.
        /// </summary>
        /// <typeparam name="T">The type of the value to get.</typeparam>
        /// <param name="info"><see cref="SerializationInfo"/></param>
        /// <param name="name">A string name representing a name associated with the value to get. </param>
        /// <returns>instance which has a givin name and a type of <typeparamref name="T"/></returns>
        public static T Get<T>(this System.Runtime.Serialization.SerializationInfo info, string name)
        {
            // The value is requested as typeof(T) and cast to T. A missing name or an entry that
            // cannot be converted to T throws from SerializationInfo.
            return (T)info.GetValue(name, typeof(T));
        }

        /// <summary>
        /// Gets the value associated with the specified name with specified type from the current instance.
        /// </summary>
        /// <typeparam name="T">The type of the value to get.</typeparam>
        /// <param name="info"><see cref="SerializationInfo"/></param>
        /// <param name="name">A string name representing a name associated with the value to get.</param>
        /// <param name="field">instance which has a givin name and a type of <typeparamref name="T"/></param>
        public static void Get<T>(this System.Runtime.Serialization.SerializationInfo info, string name, out T field)
        {
            field = info.Get<T>(name);
        }

        /// <summary>
        /// If nonnull Gets the value associated with the specified name with specified type from the current instance otherwise keep its value.
        /// </summary>
        /// <typeparam name="T">The type of the value to get.</typeparam>
        /// <param name="info"><see cref="SerializationInfo"/></param>
        /// <param name="name">A string name representing a name associated with the value to get.</param>
        /// <param name="field">instance which has a givin name and a type of <typeparamref name="T"/></param>
        public static void GetNotNull<T>(this System.Runtime.Serialization.SerializationInfo info, string name, ref T field) where T : class
        {
            // The stored value is read only when field is still null. A non-null field is kept,
            // and the entry for name is then never looked up.
            field = field ?? info.Get<T>(name);
        }
    }
}
