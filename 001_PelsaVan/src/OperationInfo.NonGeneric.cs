namespace PelsaVan
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;

	using PelsaVan.Linq.Expressions;
	using PelsaVan.Reflection;
	using PelsaVan.Text;

	/// <summary>
	/// <see cref="OperationInfo"/>に関する操作法に関して提供します。
	/// </summary>
	public static class OperationInfo
	{
		#region Overrided methodes

		/// <inheritdoc/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			// The new static member hides the inherited Object.Equals on this static class.
			// EditorBrowsable keeps it out of completion lists, and it still forwards to
			// Object.Equals unchanged.
			return Object.Equals(objA, objB);
		}

		/// <inheritdoc/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			// Hidden the same way as Equals. It forwards to Object.ReferenceEquals unchanged.
			return Object.ReferenceEquals(objA, objB);
		}

		#endregion

		#region static methodes

		/// <summary>
		/// 指定された型に関する情報を取得します。
		/// </summary>
		public static OperationInfo<T> Info<T>() => OperationInfo<T>.Info.ShouldNotBeNull();

		/// <summary>
		/// Returns the OperationInfo&lt;T&gt;.Info value for a type known only at run time, boxed
		/// as Object. A type that is not publicly accessible gets null instead of an instance.
		/// Callers such as OutputFormat and InputFormat treat that null as "no operation set" and
		/// fall back to a default format.
		/// </summary>
		public static Object Info(Type baseType)
		{
			// The accessibility check comes before any generic substitution.
			// OperationInfo<baseType> is only ever built for types that pass IsPublicAccessLevel,
			// so a non-public type never reaches ChangeDeclaringGenerics.
			if (baseType.IsPublicAccessLevel() == false)
				return null;

			// The lambda names the Info getter on OperationInfo<Object> in a form the compiler
			// checks. ChangeDeclaringGenerics then swaps the type argument Object for baseType, so
			// the same property is read on OperationInfo<baseType>. Example: for baseType Double
			// this reads OperationInfo<Double>.Info. The getter is static, so GetValue receives
			// null as its target.
			var value = ModuleInfo.GetProperty(
				System.Linq.Expressions.Expression.Lambda<System.Func<Object>>(
					System.Linq.Expressions.Expression.Property(
						null,
						typeof(OperationInfo<Object>).GetMethod("get_Info", Type.EmptyTypes))))
				.ChangeDeclaringGenerics(new[] { baseType })
				.GetValue(null, null);

			return value;
		}

		/// <summary>
		/// Gives the closed type OperationInfo&lt;baseType&gt; itself rather than its Info
		/// instance. InputFormat relies on this to look up its getter by name. A non-public type
		/// yields null, the same rule Info(Type) uses.
		/// </summary>
		public static Type InfoType(Type baseType)
		{
			if (baseType.IsPublicAccessLevel() == false)
				return null;

			// OperationInfo<object> only serves as the open template here. Its single generic
			// argument is replaced by baseType, so the result depends on baseType alone.
			return typeof(OperationInfo<object>).ChangeGenerics(new[] { baseType });
		}

		/// <summary>
		/// 指定された型の既定値に関して提供します。
		/// </summary>
		public static T Zero<T>()
		{
			// This reads the static Info field directly instead of calling Info<T>(), which goes
			// through ShouldNotBeNull. A type with no operation set therefore gets default(T)
			// rather than a failure. Zero is the only constant helper besides ConstInvalid that
			// tolerates a missing Info.
			var info = OperationInfo<T>.Info;
			if (info == null)
				return default(T);

			// Zero comes from ConstInt(0) of the type's own operation set, not from default(T).
			// The result is whatever that type defines as the integer 0.
			return info.ConstInt(0);
		}

		/// <summary>
		/// 指定された型の値の1を返します。
		/// </summary>
		public static T One<T>()
			=> ConstInt<T>(1);

		/// <summary>
		/// 指定された型の<see cref="Int32"/>で表される定数を返します。
		/// </summary>
		public static T ConstInt<T>(Int32 value)
			=> Info<T>().ConstInt(value);

		/// <summary>
		/// 指定された型の<see cref="Double"/>で表される定数を返します。
		/// </summary>
		public static T ConstReal<T>(double value)
			=> Info<T>().ConstReal(value);

		/// <summary>
		/// Goes through Info&lt;T&gt;(), so unlike Zero it does not fall back when the type has no
		/// operation set.
		/// </summary>
		public static T ConstPI<T>()
			=> Info<T>().ConstPI();

		/// <summary>
		/// Like ConstPI, this requires an operation set for T; there is no default(T) fallback.
		/// </summary>
		public static T ConstE<T>()
			=> Info<T>().ConstE();

		/// <summary>
		/// 指定された型に関する無効な値を返します。
		/// </summary>
		public static T ConstInvalid<T>()
		{
			// Mirrors Zero: with no operation set for T, the result is default(T) instead of a
			// failure.
			var info = OperationInfo<T>.Info;
			if (info == null)
				return default(T);

			// The value returned here is the type's own invalid marker. IsValid on the same type
			// is the counterpart that tests for it.
			return info.ConstInvalid();
		}

		/// <summary>
		/// 指定された型に関する無効な値を返します。<see cref="ConstInvalid{T}"/> を type で呼びます。
		/// </summary>
		public static Object InvalidObject(Type type)
		{
			Checker.ArgumentNotNull(type);
			return typeof(OperationInfo).GetMethod(nameof(ConstInvalid)).MakeGenericMethod(type).Invoke(null, null);
		}

		/// <summary>
		/// 指定された値の床関数の値を返します。
		/// </summary>
		public static Int32 Floor<T>(T value)
			=> Info<T>().Floor(value);

		/// <summary>
		/// compareValue is an Int32 even though value is T. The comparison is left to the type's
		/// IsSameValue, so how the integer is widened or matched is up to that implementation.
		/// </summary>
		public static Boolean IsSameValue<T>(T value, Int32 compareValue)
			=> Info<T>().IsSameValue(value, compareValue);

		/// <summary>
		/// 指定された値が有効な値か判断します。
		/// </summary>
		/// <returns>指定された値が有効の場合は<c>true</c>、それ以外は<c>false</c>。</returns>
		public static bool IsValid<T>(T value)
		{
			// When T has an operation set, validity is decided entirely by it. Only types without
			// one fall through to the null test below.
			var info = OperationInfo<T>.Info;
			if (info != null)
				return info.IsValid(value);

			// Fallback for types with no operation set. Any non-null value counts as valid. For a
			// non-nullable value type this is always true, because such a value is never null.
			return value != null;
		}

		/// <summary>
		/// 指定された値がマイナスの値か判断します。
		/// </summary>
		/// <returns>指定された値がマイナスの場合は<c>true</c>、それ以外は<c>false</c>。</returns>
		public static bool IsMinus<T>(T value)
		{
			// Info<T>() is used here, not the raw field, so a type without an operation set does
			// not get a silent false.
			var info = Info<T>();
			// Negative means "compares below the type's own zero", which is ConstInt(0) under the
			// type's Compare. Example: for Int32, -3 compares below 0 and gives true, while 0
			// gives false.
			return info.Compare(value, info.ConstInt(0)) < 0;
		}

		/// <summary>
		/// 指定された型に適した出力書式を返します。
		/// </summary>
		public static NumberFormat OutputFormat(Type baseType)
		{
			// The boxed Info is fetched first for two reasons. Its null result selects the
			// fallback format, and the same object then serves as the instance the OutputFormat
			// getter is invoked on.
			var info = OperationInfo.Info(baseType);
			if (info == null)
				return NumberFormats.DefaultInt;

			// The expression is Info.OutputFormat on OperationInfo<Object>. After
			// ChangeDeclaringGenerics it becomes the instance getter of OperationInfo<baseType>.
			// It is then invoked on info, so info must be the Info of that same closed type.
			return (NumberFormat)ModuleInfo.GetProperty(
				System.Linq.Expressions.Expression.Lambda<System.Func<Object>>(
					System.Linq.Expressions.Expression.Property(
						System.Linq.Expressions.Expression.Property(
							null,
							typeof(OperationInfo<Object>).GetMethod("get_Info", Type.EmptyTypes)),
						typeof(OperationInfo<Object>).GetMethod("get_OutputFormat", Type.EmptyTypes))))
				.ChangeDeclaringGenerics(new[] { baseType })
				.GetValue(info, null);
		}

		/// <summary>
		/// 指定された型の入力時に適応される書式を返します。
		/// </summary>
		public static NumberFormat InputFormat(Type baseType)
		{
			// Same pattern as OutputFormat. A type without a public operation set falls back to
			// DefaultReadAny.
			var info = OperationInfo.Info(baseType);
			if (info == null)
				return NumberFormats.DefaultReadAny;

			// The getter name is built from the current method's name, "InputFormat", giving
			// "get_InputFormat". Renaming this method would change which property is looked up.
			// The name must stay equal to the property name on OperationInfo<T>.
			var desmethod = InfoType(baseType).GetMethod("get_" + MethodBase.GetCurrentMethod().Name);
			// The getter is an instance member, so it is invoked on the boxed Info obtained above,
			// not on null.
			var value = desmethod.Invoke(info, null);
			return (NumberFormat)value;
		}

		/// <summary>
		/// 指定された値を文字列に変換します。
		/// </summary>
		public static String ToStringFormated<T>(T value, NumberFormat format = null)
		{
			// An explicit format always wins. Without one, the type's own OutputFormat is used.
			// DefaultFloat applies only when T has no operation set.
			format = format ?? TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.OutputFormat, NumberFormats.DefaultFloat);

			var r = OperationInfoConverter.ToString<T>(value, format);

			return r;
		}

		/// <summary>
		/// 指定された文字列を解析することにより出力値とそれが成功したかどうかを返します。
		/// </summary>
		private static KeyValuePair<Boolean, Object> TryParseCore<T>(String s, NumberFormat format = null)
		{
			// Reads the raw Info field, so a type with no operation set reports failure instead of
			// failing in Info<T>().
			var info = OperationInfo<T>.Info;
			if (info == null)
				return TypeInference.KeyValuePair(false, (Object)null);

			// v stays default(T) if TryParse leaves it so. The value is boxed together with the
			// success flag, so callers must check the Key before trusting the Value.
			T v;
			// A null format means the type's own InputFormat, mirroring how ToStringFormated uses
			// OutputFormat.
			var r = info.TryParse(s, format ?? info.InputFormat, out v);
			return TypeInference.KeyValuePair(r, (Object)v);
		}

		/// <summary>
		/// 指定された型が<see cref="String"/>などの文字列の解析をサポートするかどうか返します。
		/// </summary>
		/// <summary>
		/// 指定された型が文字列の解析をサポートするかどうか返します。<see cref="IsParseDefined{T}"/> を type で呼びます。
		/// </summary>
		public static bool IsParseDefined(Type type)
		{
			Checker.ArgumentNotNull(type);
			var generic = typeof(OperationInfo).GetMethods().First(method => method.Name == nameof(IsParseDefined) && method.IsGenericMethodDefinition);
			return (bool)generic.MakeGenericMethod(type).Invoke(null, null);
		}

		public static bool IsParseDefined<T>()
		{
			// Types with no operation set report parsing as unsupported instead of failing.
			var info = OperationInfo<T>.Info;
			if (info == null)
				return false;

			return info.IsParseDefined;
		}

		/// <summary>
		/// <para>指定された2つの引数を比較し、相対的な値を示す32ビット符号付き整数を返します。</para>
		/// <para><see cref="IEquatable{T}.Equals"/>で等値であれば0。</para>
		/// <para><paramref name="x"/>が<paramref name="y"/>よりも小さい場合に負数、大きい場合に正数を返します。</para>
		/// </summary>
		/// <param name="x">比較する最初のオブジェクト。</param>
		/// <param name="y">比較する第2のオブジェクト。</param>
		public static Int32 CompareEquals<T>(T x, T y)
		{
			// 単純にオブジェクトが等しいかどうか
			if (ObjectEquals(x, y))
				return 0;

			// 値がない場合はオブジェクトの値が存在するほうが大きいみたいな扱いになる
			// また、勿論このような判定では大きいほうはどちらなのか判らない
			if (x == null)
			{
				// Both null is already caught by ObjectEquals, so x null here means y is not null,
				// and a null x sorts first.
				if (y != null)
					return -1;

				// Only reached if ObjectEquals did not treat two nulls as equal; two nulls compare
				// as equal.
				return 0;
			}
			// A non-null x sorts after a null y, the mirror of the branch above.
			if (y == null)
				return 1;

			// 一番最初にオブジェクトの型名を比較
			var value = String.Compare(x.GetType().ToString(), y.GetType().ToString());

			// オブジェクトの型名が等しい場合
			if (value == 0)
				// 文字列にて比較
				value = String.Compare(x.ToString(), y.ToString());

			// まだ等しい場合
			if (value == 0)
				// ハッシュ値で比較
				value = x.GetHashCode().CompareTo(y.GetHashCode());

			// 上の比較でもまだ等しい場合
			if (value == 0)
				value = 1;

			// Once ObjectEquals is false and both values are non-null, the code never returns 0.
			// Ties on type name, string and hash are all forced to 1. The result is positive
			// whichever argument comes first, so the ordering is only consistent for values that
			// differ in one of the earlier keys.
			return value;
		}

		/// <summary>
		/// 指定された型のオブジェクトを文字列比較します。
		/// </summary>
		public static Int32 CompareByString<T>(T x, T y)
		{
			// 値が無い場合はオブジェクトの値が存在するほうが大きいみたいな扱いになる
			// また、勿論このような判定では大きいほうはどちらなのか判らない
			if (x == null)
			{
				// Two nulls compare as 0, and a null x sorts before any non-null y.
				if (y != null)
					return -1;

				// Both values are null here, so they compare as equal.
				return 0;
			}
			// A non-null x sorts after a null y.
			if (y == null)
				return 1;

			var xValue = x.ToString();
			var yValue = y.ToString();
			// String.Compare with no StringComparison argument is culture-sensitive. The result
			// can differ between cultures, and it is not a numeric ordering. Example: "10" sorts
			// before "9".
			var value = String.Compare(xValue, yValue);

			return value;
		}

		/// <summary>
		/// 指定された型の値を最適なアルゴリズムにより比較します。
		/// </summary>
		/// <returns>Equalを表す場合は0。xがyよりも小さい場合は負数, xがyよりも大きい場合は正数</returns>
		public static Int32 ValueCompare<T>(T x, T y) where T : IComparable<T>
		{
			// 値が無い場合
			if (x == null)
			{
				// A null x sorts before a non-null y. There is no matching branch for a null y, so
				// that case goes on to Equals and CompareTo.
				if (y != null)
					return -1;
				// Two nulls compare as equal.
				return 0;
			}
			// 値が等しい場合
			if (x.Equals(y))
				return 0;

			// Equals is checked first. So a type whose Equals and CompareTo disagree still returns
			// 0 when Equals says the values are equal.
			var value = x.CompareTo(y);
			return value;
		}

		/// <summary>
		/// 指定された型の演算情報による比較を返します。
		/// </summary>
		public static System.Comparison<T> Comparison<T>() => Func<T>.CompareByInfo;

		/// <summary>
		/// 指定された型の演算情報による同値比較を返します。
		/// 演算情報のない型では、<see cref="OperationInfo{T}.Equals(T, T)"/> の既定と同じく object.Equals で比較します。
		/// </summary>
		public static EqualityComparison<T> EqualityComparison<T>() => Func<T>.EqualsByInfo;

		/// <summary>
		/// <para>指定された2つのオブジェクトが等しいかどうか返します。</para>
		/// <para><see cref="Object.ReferenceEquals"/>は行いません。</para>
		/// </summary>
		public static Boolean ObjectEquals<T>(T x, T y)
		{
			// Two nulls are equal, and a null never equals a non-null. Equals is never called on a
			// null receiver.
			if (x == null)
				return y == null;

			// Dispatches to x's own Equals(object). For a value type T this boxes y.
			var value = x.Equals(y);
			return value;
		}

		/// <summary>
		/// 指定された型の値を最適なアルゴリズムにより同値比較します。
		/// </summary>
		/// <returns>等しい場合は<c>true</c>、それ以外は<c>false</c>。</returns>
		public static bool ValueEquals<T>(T x, T y) where T : IEquatable<T>
		{
			// Same null rule as ObjectEquals. The IEquatable<T> constraint lets Equals bind to
			// Equals(T) here.
			if (x == null)
				return y == null;

			var value = x.Equals(y);
			return value;
		}

		#endregion

		/// <summary>
		/// Pairs every name of FundamentalFunction with its parsed value, dropping ReturnAsItIs.
		/// The sequence is rebuilt on each get, so callers should not expect the same instance
		/// twice.
		/// </summary>
		public static IEnumerable<KeyValuePair<String, FundamentalFunction>> FundamentalFunctionList
		{
			get
			{
				var type = typeof(FundamentalFunction);
				return type
					.GetEnumNames()
					.ZipValue(name => (FundamentalFunction)Enum.Parse(type, name))
					.Where(pair => pair.Value != FundamentalFunction.ReturnAsItIs);
			}
		}

		/// <summary>
		/// Every FundamentalUnaryFunctions value except ReturnAsItIs. Except also removes duplicate
		/// values, so enum members that share a number appear once.
		/// </summary>
		public static IEnumerable<FundamentalUnaryFunctions> FundamentalUnaryFunctionsList
		{
			get
			{
				var values = typeof(FundamentalUnaryFunctions).GetEnumValues()
					.Cast<FundamentalUnaryFunctions>()
					.Except(FundamentalUnaryFunctions.ReturnAsItIs);
				return values;
			}
		}

		/// <summary>
		/// 指定された関数値に一致する演算処理集合を構築して返します。
		/// </summary>
		/// <param name="useAdd">加算を含める場合は<c>true</c>、それ以外は<c>false</c>。</param>
		/// <param name="useDiv">除算を含める場合は<c>true</c>、それ以外は<c>false</c>。</param>
		/// <param name="useSin">三角関数を含める場合は<c>true</c>、それ以外は<c>false</c>。</param>
		/// <param name="useExp">指数関数を含める場合は<c>true</c>、それ以外は<c>false</c>。</param>
		public static OperationInfo<T>.FunctionsSet GetFunctions<T>(bool useAdd = true, bool useDiv = true, bool useSin = false, bool useExp = false)
		{
			// The flags only select which operations the set is built with. The defaults give
			// addition and division but no trigonometric or exponential functions.
			var value = Info<T>().GetFunctions(useAdd, useDiv, useSin, useExp);

			return value;
		}

		#region Classes

		/// <summary>
		/// Each property looks up the delegate again on every access. Properties ending in
		/// ShouldNotBeNull fail when the operation is missing, while the NullOr* properties and the
		/// comparison properties can return null.
		/// </summary>
		public static class Func<T>
		{
			#region OverridedMethodes

			/// <inheritdoc/>
			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new bool Equals(object objA, object objB)
			{
				// Hides the inherited Object.Equals on Func<T> and forwards to it unchanged.
				return Object.Equals(objA, objB);
			}

			/// <inheritdoc/>
			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new bool ReferenceEquals(object objA, object objB)
			{
				// Hides the inherited Object.ReferenceEquals on Func<T> and forwards to it
				// unchanged.
				return Object.ReferenceEquals(objA, objB);
			}

			#endregion

			/// <summary>
			/// Public static forms of the info's Compare and Equals, for Comparison&lt;T&gt;() and
			/// EqualityComparison&lt;T&gt;(): a serializable comparer stores a static method by name.
			/// A type with no operation set compares by object.Equals, like the info's default.
			/// </summary>
			public static int CompareByInfo(T x, T y) => OperationInfo.Info<T>().Compare(x, y);
			public static bool EqualsByInfo(T x, T y) => OperationInfo<T>.Info != null ? OperationInfo<T>.Info.Equals(x, y) : object.Equals(x, y);

			#region OnePrimary

			/// <summary>
			/// 指定された型の値を最も近いゼロ値に変換する汎用デリゲートです。
			/// id: default
			/// </summary>
			public static Func<T, T> ToDefault => OperationInfo.Info<T>().GetFunctionSet()._Default.ShouldNotBeNull();

			/// <summary>
			/// 指定された型の値を型におけるゼロ値に変換する汎用デリゲートです。
			/// id: zero
			/// </summary>
			public static Func<T, T> ToZero => OperationInfo.Info<T>().GetFunctionSet()._Zero.ShouldNotBeNull();

			/// <summary>
			/// 指定された型の値を型における乗法単位元の値に変換する汎用デリゲートです。
			/// id: one
			/// </summary>
			public static Func<T, T> ToOne => OperationInfo.Info<T>().GetFunctionSet()._One.ShouldNotBeNull();

			/// <summary>
			/// <para>指定された値に対して単項プラス演算を実行する汎用デリゲートを返します。</para>
			/// <para>例えば標準数値型の場合は入力された値をそのまま返します。</para>
			/// </summary>
			/// <code>var result = ??? + something; <code>
			/// <code>var result = OperationInfo.Invoke.UnaryPlus((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に単項プラス演算が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> UnaryPlus => OperationInfo.Info<T>().UnaryPlus.ShouldNotBeNull();

			/// <summary>
			/// 指定された値に対して算術否定演算を実行する汎用デリゲートを返します。
			/// </summary>
			/// <code>var result = -something; <code>
			/// <code>var result = OperationInfo.Invoke.Negate((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>否定演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Negate => OperationInfo.Info<T>().Negate.ShouldNotBeNull();

			/// <summary>
			/// 指定された値を論理否定するデリゲートを返します。
			/// </summary>
			/// <code>var result = !flag; <code>
			/// <code>var result = OperationInfo.Invoke.Not((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>論理否定演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Not => OperationInfo.Info<T>().Not.ShouldNotBeNull();

			/// <summary>
			/// 指定された値を１の補数を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = ~something; <code>
			/// <code>var result = OperationInfo.Invoke.OnesComplement((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>1の補数演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> OnesComplement => OperationInfo.Info<T>().OnesComplement.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の逆数を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = +something; <code>
			/// <code>var result = OperationInfo.Invoke.Reciprocal((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>単項プラス演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Reciprocal => OperationInfo.Info<T>().Reciprocal.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の絶対値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Abs(something); <code>
			/// <code>var result = OperationInfo.Invoke.Absolute((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Abs.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Abs => OperationInfo.Info<T>().Abs.ShouldNotBeNull();

			/// <summary>
			/// 指定された値を２乗した値を算出し返すデリゲートを返します。
			/// </summary>
			/// <code>var result = something * something; <code>
			/// <code>var result = OperationInfo.Invoke.Square((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>乗算演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Square => OperationInfo.Info<T>().GetFunctionSet()._Square.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の平方根を算出し返すデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Sqrt(something); <code>
			/// <code>var result = OperationInfo.Invoke.Sqrt((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One_Primary_function_Sqrt.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Sqrt => OperationInfo.Info<T>().Sqrt.ShouldNotBeNull();

			/// <summary>
			/// 指定された値で指数関数の値を算出し返すデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Exp(something); <code>
			/// <code>var result = OperationInfo.Invoke.Exp((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One_Primary_function_Exp.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Exp => OperationInfo.Info<T>().Exp.ShouldNotBeNull();

			/// <summary>
			/// 指定された値で自然対数の値を算出し返すデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Log(something); <code>
			/// <code>var result = OperationInfo.Invoke.Ln((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One_Primary_function_Ln.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Ln => OperationInfo.Info<T>().Ln.ShouldNotBeNull();

			/// <summary>
			/// 指定された値を１だけインクリメントした数値を返すデリゲートを返します。
			/// </summary>
			/// <code>var result = something + 1; <code>
			/// <code>var result = OperationInfo.Invoke.Increment((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>加算演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Increment => OperationInfo.Info<T>().Increment.ShouldNotBeNull();

			/// <summary>
			/// 指定された値を１だけデクリメントした数値を返すデリゲートを返します。
			/// </summary>
			/// <code>var result = something - 1; <code>
			/// <code>var result = OperationInfo.Invoke.Decrement((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>減算演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Decrement => OperationInfo.Info<T>().Decrement.ShouldNotBeNull();

			/// <summary>
			/// Delegate from the function set's _ErrorToZero entry. Like the other function-set
			/// properties, it fails instead of returning null when the entry is missing.
			/// </summary>
			public static Func<T, T> ErrorToZero => OperationInfo.Info<T>().GetFunctionSet()._ErrorToZero.ShouldNotBeNull();

			#endregion

			#region FundamentalTrigonometric

			/// <summary>
			/// 指定された値の正弦（サイン）値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Sin(something); <code>
			/// <code>var result = OperationInfo.Invoke.Sin((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Sin.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Sin => OperationInfo.Info<T>().Sin.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の余弦（コサイン）値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Cos(something); <code>
			/// <code>var result = OperationInfo.Invoke.Cos((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Cos.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Cos => OperationInfo.Info<T>().Cos.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の正接（タンジェント）値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Tan(something); <code>
			/// <code>var result = OperationInfo.Invoke.Tan((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Tan.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Tan => OperationInfo.Info<T>().Tan.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の逆正弦（アークサイン）値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Asin(something); <code>
			/// <code>var result = OperationInfo.Invoke.Asin((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Asin.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Asin => OperationInfo.Info<T>().Asin.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の逆余弦（アークコサイン）値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Acos(something); <code>
			/// <code>var result = OperationInfo.Invoke.Acos((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Acos.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Acos => OperationInfo.Info<T>().Acos.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の逆正接（アークタンジェント）値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Atan(something); <code>
			/// <code>var result = OperationInfo.Invoke.Atan((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Atan.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Atan => OperationInfo.Info<T>().Atan.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の双曲正弦（ハイパボリックサイン）値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Sinh(something); <code>
			/// <code>var result = OperationInfo.Invoke.Sinh((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Sinh.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Sinh => OperationInfo.Info<T>().Sinh.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の双曲余弦（ハイパボリックコサイン）値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Cosh(something); <code>
			/// <code>var result = OperationInfo.Invoke.Cosh((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Cosh.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Cosh => OperationInfo.Info<T>().Cosh.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の双曲正接（ハイパボリックタンジェント）値を算出し表現するデリゲートを返します。
			/// </summary>
			/// <code>var result = Math.Tan(something); <code>
			/// <code>var result = OperationInfo.Invoke.Tanh((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Tanh.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Tanh => OperationInfo.Info<T>().Tanh.ShouldNotBeNull();

			#endregion

			#region OnePrimaryComplex

			/// <summary>
			/// 指定された値の実数部分の値を返すデリゲートを返します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Real.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Real => OperationInfo.Info<T>().GetFunctionSet()._Real.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の虚数部分の値を返すデリゲートを返します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Imaginary.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Imaginary => OperationInfo.Info<T>().GetFunctionSet()._Imaginary.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の大きさ（絶対値）を返すデリゲートを返します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Magnitude.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Magnitude => OperationInfo.Info<T>().GetFunctionSet()._Magnitude.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の偏角を返すデリゲートを算出所返します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Phase.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Phase => OperationInfo.Info<T>().GetFunctionSet()._Phase.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の共役複素数を算出し表現するデリゲートを返します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Conjugate.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T> Conjugate => OperationInfo.Info<T>().GetFunctionSet()._Conjugate.ShouldNotBeNull();

			/// <summary>
			/// 指定された値のそれぞれの実数成分を算出し表現する汎用デリゲートを返します。
			/// </summary>
			/// <remarks>
			/// <para>実数型の場合はnullではなく入力値をそのまま返す関数が代入されます</para>
			/// </remarks>
			/// <value>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Real.</made_on_expression>が定義されていない場合はnullが返されます。</para>
			/// </value>
			public static Func<T, T> NullOrReal => OperationInfo.Info<T>().GetFunctionSet()._Real;

			/// <summary>
			/// 指定された値のそれぞれの虚数成分を算出し表現する汎用デリゲートを返します。
			/// </summary>
			/// <value>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Imaginary.</made_on_expression>が定義されていない場合はnullが返されます。</para>
			/// </value>
			public static Func<T, T> NullOrImaginary => OperationInfo.Info<T>().GetFunctionSet()._Imaginary;

			/// <summary>
			/// 指定された値のそれぞれの絶対値を算出し表現する汎用デリゲートを返します。
			/// </summary>
			/// <remarks>
			/// <para>実数型の場合はnullではなく入力値の絶対値を返す関数が代入されます</para>
			/// </remarks>
			/// <value>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Magnitude.</made_on_expression>が定義されていない場合はnullが返されます。</para>
			/// </value>
			public static Func<T, T> NullOrMagnitude => OperationInfo.Info<T>().GetFunctionSet()._Magnitude;

			/// <summary>
			/// 指定された値のそれぞれの偏角を算出し表現する汎用デリゲートを返します。
			/// </summary>
			/// <remarks>
			/// <para>実数型の場合はnullではなく入力値が負数なら<see cref="Double.Pi"/>、それ以外は0を返す関数が代入されます</para>
			/// </remarks>
			/// <value>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Phase.</made_on_expression>が定義されていない場合はnullが返されます。</para>
			/// </value>
			public static Func<T, T> NullOrPhase => OperationInfo.Info<T>().GetFunctionSet()._Phase;

			/// <summary>
			/// 指定された値のそれぞれの共役複素数（複素数以外の場合は入力された値）を算出し表現する汎用デリゲートを返します。
			/// </summary>
			/// <remarks>
			/// <para>実数型の場合はnullではなく入力値をそのまま返す関数が代入されます</para>
			/// </remarks>
			/// <value>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Conjugate.</made_on_expression>が定義されていない場合はnullが返されます。</para>
			/// </value>
			public static Func<T, T> NullOrConjugate => OperationInfo.Info<T>().GetFunctionSet()._Conjugate;
			#endregion

			#region TwoPrimary

			/// <summary>
			/// <para>指定された型の加算を汎用化したデリゲートを返します。</para>
			/// </summary>
			/// <code>var result = x + y;
			/// var result = OperationInfo.Invoke.Add((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>加算演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, T> Add => OperationInfo.Info<T>().Add.ShouldNotBeNull();

			/// <summary>
			/// <para>指定された型の減算を汎用化したデリゲートを返します。</para>
			/// </summary>
			/// <code>var result = x - y;
			/// var result = OperationInfo.Invoke.Subtract((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>減算演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, T> Subtract => OperationInfo.Info<T>().Subtract.ShouldNotBeNull();

			/// <summary>
			/// <para>指定された型の乗算を汎用化したデリゲートを返します。</para>
			/// </summary>
			/// <code>var result = x * y;
			/// var result = OperationInfo.Invoke.Multiply((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>乗算演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, T> Multiply => OperationInfo.Info<T>().Multiply.ShouldNotBeNull();

			/// <summary>
			/// <para>指定された型の除算を汎用化したデリゲートを返します。</para>
			/// </summary>
			/// <code>var result = x / y;
			/// var result = OperationInfo.Invoke.Divide((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>除算演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, T> Divide => OperationInfo.Info<T>().Divide.ShouldNotBeNull();

			/// <summary>
			/// <para>指定された型の剰余算を汎用化したデリゲートを返します。</para>
			/// </summary>
			/// <code>var result = x % y;
			/// var result = OperationInfo.Invoke.Modulo((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>剰余演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, T> Modulo => OperationInfo.Info<T>().Modulo.ShouldNotBeNull();

			/// <summary>
			/// <para>指定された型対して乗数値との繰り返しの乗算を行う演算処理を汎用化したデリゲートを返します。</para>
			/// <para>例えば標準数値型の場合はべき乗演算を行います。(x ^ y)</para>
			/// </summary>
			/// <code>var result = x ^ y;
			/// var result = OperationInfo.Invoke.Power{(dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<see cref="FundamentalBinaryFunctions.Power"/>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, T> Power => OperationInfo.Info<T>().Power.ShouldNotBeNull();

			/// <summary>
			/// 底が指定された値を指定された階乗を演算した対数を演算するデリゲートを返します。
			/// </summary>
			/// <code>var result = something + 1; <code>
			/// <code>var result = OperationInfo.Invoke.Log((dynamic)something, base); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>Power, One-Primary_function_Ln.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T, T> Log => OperationInfo.Info<T>().Log.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の論理積を演算するデリゲートを返します。
			/// </summary>
			/// <code>var result = x && y; <code>
			/// <code>var result = OperationInfo.Invoke.And((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>論理積演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T, T> And => OperationInfo.Info<T>().And.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の論理和を演算するデリゲートを返します。
			/// </summary>
			/// <code>var result = x || y; <code>
			/// <code>var result = OperationInfo.Invoke.Or((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>論理和演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T, T> Or => OperationInfo.Info<T>().Or.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の排他的論理和を演算するデリゲートを返します。
			/// </summary>
			/// <code>var result = x ^ y; <code>
			/// <code>var result = OperationInfo.Invoke.ExclusiveOr((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>排他的論理和演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T, T> ExclusiveOr => OperationInfo.Info<T>().ExclusiveOr.ShouldNotBeNull();

			/// <summary>
			/// 左辺値が<see langword="null"/>に評価される際、右辺値となる初期値を利用する汎用デリゲートです。
			/// id: null_or
			/// </summary>
			public static Func<T, T, T> Coalesce => OperationInfo.Info<T>().GetFunctionSet()._Coalesce.ShouldNotBeNull();

			#endregion

			#region TwoPrimaryComparison

			/// <summary>
			/// Unlike the other properties of this class, the comparison delegates pass through
			/// here. With no operation set for T, or no matching entry, they give null instead of
			/// failing.
			/// </summary>
			private static Func<T, T, bool> GetFunc(Func<OperationInfo<T>.FunctionsSet, Func<T, T, bool>> getter)
			{
				// The raw Info field is used, so a missing operation set does not go through
				// ShouldNotBeNull.
				var info = OperationInfo<T>.Info;
				if (info == null)
					return null;
				return getter(info.GetFunctionSet());
			}

			/// <summary>
			/// 指定された値の同値比較を汎用化したデリゲートを返します。
			/// </summary>
			/// <code>var result = x == y;
			/// var result = OperationInfo.Invoke.Equal((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, bool> Equal => GetFunc(fs => fs._Equal);

			/// <summary>
			/// 指定された値の非同値比較を汎用化したデリゲートを返します。
			/// </summary>
			/// <code>var result = x != y;
			/// var result = OperationInfo.Invoke.NotEqual((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, bool> NotEqual => GetFunc(fs => fs._NotEqual);

			/// <summary>
			/// 指定された値の左辺と右辺が等しいか大きく判断するデリゲートを返します。
			/// </summary>
			/// <code>var result = x >= y;
			/// var result = OperationInfo.Invoke.GreaterThanOrEqual((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, bool> GreaterThanOrEqual => GetFunc(fs => fs._GreaterThanOrEqual);

			/// <summary>
			/// 指定された値の左辺が右辺より大きいか判断するデリゲートを返します。
			/// </summary>
			/// <code>var result = x > y;
			/// var result = OperationInfo.Invoke.GreaterThan((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, bool> GreaterThan => GetFunc(fs => fs._GreaterThan);

			/// <summary>
			/// 指定された値の左辺が右辺より小さいか判断するデリゲートを返します。
			/// </summary>
			/// <code>var result = x < y;
			/// var result = OperationInfo.Invoke.LessThan((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, bool> LessThan => GetFunc(fs => fs._LessThan);

			/// <summary>
			/// 指定された値の左辺が右辺より小さいか判断するデリゲートを返します。
			/// </summary>
			/// <code>var result = x <= y;
			/// var result = OperationInfo.Invoke.LessThanOrEqual((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static Func<T, T, bool> LessThanOrEqual => GetFunc(fs => fs._LessThanOrEqual);

			/// <summary>
			/// 指定された値の論理積を演算するデリゲートを返します。
			/// </summary>
			/// <code>var result = flag1 && flag2; <code>
			/// <code>var result = OperationInfo.Invoke.AndAlso((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>論理積演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T, bool> AndAlso => OperationInfo.Info<T>().AndAlso.ShouldNotBeNull();

			/// <summary>
			/// 指定された値の論理和を演算するデリゲートを返します。
			/// </summary>
			/// <code>var result = flag1 || flag2; <code>
			/// <code>var result = OperationInfo.Invoke.OrElse((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>論理和演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, T, bool> OrElse => OperationInfo.Info<T>().OrElse.ShouldNotBeNull();


			#endregion

			#region TwoPrimaryInteger
			/// <summary>
			/// 指定された値のビット単位の左シフトを演算するデリゲートを返します。
			/// </summary>
			/// <code>var result = x << y; <code>
			/// <code>var result = OperationInfo.Invoke.LeftShift((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>左シフト演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, int, T> LeftShift => OperationInfo.Info<T>().LeftShift.ShouldNotBeNull();

			/// <summary>
			/// 指定された値のビット単位の右シフトを演算するデリゲートを返します。
			/// </summary>
			/// <code>var result = x >> y; <code>
			/// <code>var result = OperationInfo.Invoke.RightShift((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>右シフト演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, int, T> RightShift => OperationInfo.Info<T>().RightShift.ShouldNotBeNull();

			/// <summary>
			/// 指定された値を指定した回数を元に繰り返し乗算を実行した際の積を演算するデリゲートを返します。
			/// </summary>
			/// <code>var result = by_reflection(x, y); <code>
			/// <code>var result = OperationInfo.Invoke.Pow((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>乗算演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static Func<T, int, T> Pow => OperationInfo.Info<T>().Pow.ShouldNotBeNull();

			#endregion
		}

		/// <summary>
		/// Calls the operation immediately. Every member fails through ShouldNotBeNull when the
		/// delegate is missing, including the comparisons, which Func&lt;T&gt; would report as
		/// null.
		/// </summary>
		public static class Invoke
		{
			#region OverridedMethodes

			/// <inheritdoc/>
			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new bool Equals(object objA, object objB)
			{
				// Hides the inherited Object.Equals on Invoke and forwards to it unchanged.
				return Object.Equals(objA, objB);
			}

			/// <inheritdoc/>
			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new bool ReferenceEquals(object objA, object objB)
			{
				// Hides the inherited Object.ReferenceEquals on Invoke and forwards to it
				// unchanged.
				return Object.ReferenceEquals(objA, objB);
			}

			#endregion

			/// <summary>
			/// 指定された型の全ての演算をまとめた関数の組を返します。
			/// </summary>
			public static OperationInfo<T>.FunctionsSet GetAll<T>() => OperationInfo.Info<T>().GetFunctionSet();

			#region OnePrimary

			/// <summary>
			/// 指定された型の値を最も近いゼロ値に変換します。
			/// id: default
			/// </summary>
			public static T ToDefault<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._Default.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された型の値を型におけるゼロ値に変換する汎用デリゲートです。
			/// id: zero
			/// </summary>
			public static T ToZero<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._Zero.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された型の値を型における乗法単位元の値に変換します。
			/// id: one
			/// </summary>
			public static T ToOne<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._One.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// <para>指定された値に対して単項プラス演算を実行します。</para>
			/// <para>例えば標準数値型の場合は入力された値をそのまま返します。</para>
			/// </summary>
			/// <code>var result = ??? + something; <code>
			/// <code>var result = OperationInfo.Invoke.UnaryPlus((dynamic)something); </code>
			/// <value>
			/// <para>指定された型に単項プラス演算が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T UnaryPlus<T>(T value) => OperationInfo.Info<T>().UnaryPlus.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// <para>指定された値に対して算術否定演算を実行します。</para>
			/// </summary>
			/// <code>var result = -something; <code>
			/// <code>var result = OperationInfo.Invoke.Negate((dynamic)something); </code>
			/// <value>
			/// <para>指定された型に<made_on_expression>算術否定演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Negate<T>(T value) => OperationInfo.Info<T>().Negate.ShouldNotBeNull().Invoke(value);
			/// <summary>
			/// 指定された値を論理否定します。
			/// </summary>
			/// <code>var result = !flag; <code>
			/// <code>var result = OperationInfo.Invoke.Not((dynamic)something); </code>
			/// <value>
			/// <para>指定された型に論理否定演算が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Not<T>(T value) => OperationInfo.Info<T>().Not.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値を１の補数を算出し表現します。
			/// </summary>
			/// <code>var result = ~something; <code>
			/// <code>var result = OperationInfo.Invoke.OnesComplement((dynamic)something); </code>
			/// <value>
			/// <para>指定された型に<made_on_expression>1の補数演算わ.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T OnesComplement<T>(T value) => OperationInfo.Info<T>().OnesComplement.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の逆数を算出します。
			/// </summary>
			/// <code>var result = +something; <code>
			/// <code>var result = OperationInfo.Invoke.Reciprocal((dynamic)something); </code>
			/// <value>
			/// <para>指定された型に<made_on_expression>単項プラス演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Reciprocal<T>(T value) => OperationInfo.Info<T>().Reciprocal.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の絶対値を算出します。
			/// </summary>
			/// <code>var result = Math.Abs(something); <code>
			/// <code>var result = OperationInfo.Invoke.Abs((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Abs.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Abs<T>(T value) => OperationInfo.Info<T>().Abs.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値を２乗した値を算出します。
			/// </summary>
			/// <code>var result = something * something; <code>
			/// <code>var result = OperationInfo.Invoke.Square((dynamic)something); </code>
			/// <value>
			/// <para>指定された型に<made_on_expression>乗算演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Square<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._Square.ShouldNotBeNull().Invoke(value);
			/// <summary>
			/// 指定された値の平方根を算出します。
			/// </summary>
			/// <code>var result = Math.Sqrt(something); <code>
			/// <code>var result = OperationInfo.Invoke.Sqrt((dynamic)something); </code>
			/// <value>
			/// <para>指定された型に<made_on_expression>One_Primary_function_Sqrt.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Sqrt<T>(T value) => OperationInfo.Info<T>().Sqrt.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値で指数関数の値を算出します。
			/// </summary>
			/// <code>var result = Math.Exp(something); <code>
			/// <code>var result = OperationInfo.Invoke.Exp((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One_Primary_function_Exp.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Exp<T>(T value) => OperationInfo.Info<T>().Exp.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値で自然対数の値を算出します。
			/// </summary>
			/// <code>var result = Math.Log(something); <code>
			/// <code>var result = OperationInfo.Invoke.Ln((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One_Primary_function_Ln.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Ln<T>(T value) => OperationInfo.Info<T>().Ln.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値を１だけインクリメントした数値を返します。
			/// </summary>
			/// <code>var result = something + 1; <code>
			/// <code>var result = OperationInfo.Invoke.Increment((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>加算演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Increment<T>(T value) => OperationInfo.Info<T>().Increment.ShouldNotBeNull().Invoke(value);


			/// <summary>
			/// 指定された値を１だけデクリメントした数値を返します。
			/// </summary>
			/// <code>var result = something - 1; <code>
			/// <code>var result = OperationInfo.Invoke.Decrement((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>減算演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Decrement<T>(T value) => OperationInfo.Info<T>().Decrement.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// Invokes the _ErrorToZero entry of the function set on value. It fails if T has no
			/// such entry.
			/// </summary>
			public static T ErrorToZero<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._ErrorToZero.ShouldNotBeNull().Invoke(value);
			#endregion

			#region FundamentalTrigonometric

			/// <summary>
			/// 指定された値の正弦（サイン）値を算出します。
			/// </summary>
			/// <code>var result = Math.Sin(something); <code>
			/// <code>var result = OperationInfo.Invoke.Sin((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Sin.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Sin<T>(T value) => OperationInfo.Info<T>().Sin.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の余弦（コサイン）値を算出します。
			/// </summary>
			/// <code>var result = Math.Cos(something); <code>
			/// <code>var result = OperationInfo.Invoke.Cos((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Cos.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Cos<T>(T value) => OperationInfo.Info<T>().Cos.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の正接（タンジェント）値を算出します。
			/// </summary>
			/// <code>var result = Math.Tan(something); <code>
			/// <code>var result = OperationInfo.Invoke.Tan((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Tan.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Tan<T>(T value) => OperationInfo.Info<T>().Tan.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の逆正弦（アークサイン）値を算出します。
			/// </summary>
			/// <code>var result = Math.Asin(something); <code>
			/// <code>var result = OperationInfo.Invoke.Asin((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Asin.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Asin<T>(T value) => OperationInfo.Info<T>().Asin.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の逆余弦（アークコサイン）値を算出します。
			/// </summary>
			/// <code>var result = Math.Acos(something); <code>
			/// <code>var result = OperationInfo.Invoke.Acos((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Acos.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Acos<T>(T value) => OperationInfo.Info<T>().Acos.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の逆正接（アークタンジェント）値を算出します。
			/// </summary>
			/// <code>var result = Math.Atan(something); <code>
			/// <code>var result = OperationInfo.Invoke.Atan((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Atan.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Atan<T>(T value) => OperationInfo.Info<T>().Atan.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の双曲正弦（ハイパボリックサイン）値を算出します。
			/// </summary>
			/// <code>var result = Math.Sinh(something); <code>
			/// <code>var result = OperationInfo.Invoke.Sinh((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Sinh.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Sinh<T>(T value) => OperationInfo.Info<T>().Sinh.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の双曲余弦（ハイパボリックコサイン）値を算出します。
			/// </summary>
			/// <code>var result = Math.Cosh(something); <code>
			/// <code>var result = OperationInfo.Invoke.Cosh((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Cosh.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Cosh<T>(T value) => OperationInfo.Info<T>().Cosh.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の双曲正接（ハイパボリックタンジェント）値を算出します。
			/// </summary>
			/// <code>var result = Math.Tan(something); <code>
			/// <code>var result = OperationInfo.Invoke.Tanh((dynamic)something); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Tanh.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Tanh<T>(T value) => OperationInfo.Info<T>().Tanh.ShouldNotBeNull().Invoke(value);

			#endregion

			#region OnePrimaryComplex

			/// <summary>
			/// 指定された値の実数部分の値を返します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Real.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Real<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._Real.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の虚数部分の値を返します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Imaginary.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Imaginary<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._Imaginary.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の大きさ（絶対値）を返します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Magnitude.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Magnitude<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._Magnitude.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の偏角を算出所返します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Phase.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Phase<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._Phase.ShouldNotBeNull().Invoke(value);

			/// <summary>
			/// 指定された値の共役複素数を算出します。
			/// </summary>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>One-Primary_function_Conjugate.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Conjugate<T>(T value) => OperationInfo.Info<T>().GetFunctionSet()._Conjugate.ShouldNotBeNull().Invoke(value);
			#endregion

			#region TwoPrimary

			/// <summary>
			/// <para>指定された型の加算演算を行います。</para>
			/// </summary>
			/// <value>指定された型に<see langword="defined_addition"/>が定義されていない場合は<see cref="ArgumentException"/>の例外。</value>
			public static T Add<T>(T x, T y) => OperationInfo.Info<T>().Add.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// <para>指定された型の減算演算を行います。</para>
			/// </summary>
			/// <value>指定された型に<see langword="definedsubtraction"/>が定義されていない場合は<see cref="ArgumentException"/>の例外。</value>
			public static T Subtract<T>(T x, T y) => OperationInfo.Info<T>().Subtract.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// <para>指定された型の乗算演算を行います。</para>
			/// </summary>
			/// <value>指定された型に<see langword="definedmultiplication"/>が定義されていない場合は<see cref="ArgumentException"/>の例外。</value>
			public static T Multiply<T>(T x, T y) => OperationInfo.Info<T>().Multiply.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// <para>指定された型の除算演算を行います。</para>
			/// </summary>
			/// <value>指定された型に<see langword="definedquotient"/>が定義されていない場合は<see cref="ArgumentException"/>の例外。</value>
			public static T Divide<T>(T x, T y) => OperationInfo.Info<T>().Divide.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// <para>指定された型の剰余演算を行います。</para>
			/// </summary>
			/// <value>指定された型に<see langword="definedmodulo"/>が定義されていない場合は<see cref="ArgumentException"/>の例外。</value>
			public static T Modulo<T>(T x, T y) => OperationInfo.Info<T>().Modulo.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// <para>指定された型対して乗数値との繰り返しの乗算を行う演算処理を行います。</para>
			/// <para>例えば標準数値型の場合はべき乗演算を行います。(x ^ y)</para>
			/// </summary>
			/// <value>指定された型に<see langword="defined_bignum_power"/>が定義されていない場合は<see cref="ArgumentException"/>の例外。</value>
			public static T Power<T>(T x, T y) => OperationInfo.Info<T>().Power.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 底が指定された値を指定された階乗で演算した対数を演算します。
			/// </summary>
			/// <code>var result = Math.Log(something, base); <code>
			/// <code>var result = OperationInfo.Invoke.Log((dynamic)something, (dynamic)base); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>Power, One-Primary_function_Ln.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Log<T>(T x, T y) => OperationInfo.Info<T>().Log.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の論理積を演算します。
			/// </summary>
			/// <code>var result = x && y; <code>
			/// <code>var result = OperationInfo.Invoke.And((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>論理積演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T And<T>(T x, T y) => OperationInfo.Info<T>().And.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の論理和を演算します。
			/// </summary>
			/// <code>var result = x || y; <code>
			/// <code>var result = OperationInfo.Invoke.Or((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>論理和演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Or<T>(T x, T y) => OperationInfo.Info<T>().Or.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の排他的論理和を演算します。
			/// </summary>
			/// <code>var result = x ^ y; <code>
			/// <code>var result = OperationInfo.Invoke.ExclusiveOr((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>排他的論理和演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T ExclusiveOr<T>(T x, T y) => OperationInfo.Info<T>().ExclusiveOr.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 左辺値が<code>null</code>に評価される際、右辺値となる初期値を利用します。
			/// id: null_or
			/// </summary>
			public static T Coalesce<T>(T x, T y) => OperationInfo.Info<T>().GetFunctionSet()._Coalesce.ShouldNotBeNull().Invoke(x, y);

			#endregion

			#region TwoPrimaryComparison
			/// <summary>
			/// 指定された値の同値比較を汎用化したデリゲートを返します。
			/// </summary>
			/// <code>var result = x == y;
			/// var result = OperationInfo.Invoke.Equal((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static bool Equal<T>(T x, T y) => OperationInfo.Info<T>().GetFunctionSet()._Equal.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の非同値比較を汎用化したデリゲートを返します。
			/// </summary>
			/// <code>var result = x != y;
			/// var result = OperationInfo.Invoke.NotEqual((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static bool NotEqual<T>(T x, T y) => OperationInfo.Info<T>().GetFunctionSet()._NotEqual.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の左辺と右辺が等しいか大きく判断します。
			/// </summary>
			/// <code>var result = x >= y;
			/// var result = OperationInfo.Invoke.GreaterThanOrEqual((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static bool GreaterThanOrEqual<T>(T x, T y) => OperationInfo.Info<T>().GetFunctionSet()._GreaterThanOrEqual.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の左辺が右辺より大きいか判断します。
			/// </summary>
			/// <code>var result = x > y;
			/// var result = OperationInfo.Invoke.GreaterThan((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static bool GreaterThan<T>(T x, T y) => OperationInfo.Info<T>().GetFunctionSet()._GreaterThan.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の左辺が右辺より小さいか判断します。
			/// </summary>
			/// <code>var result = x < y;
			/// var result = OperationInfo.Invoke.LessThan((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static bool LessThan<T>(T x, T y) => OperationInfo.Info<T>().GetFunctionSet()._LessThan.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の左辺が右辺より小さいか判断します。
			/// </summary>
			/// <code>var result = x <= y;
			/// var result = OperationInfo.Invoke.LessThanOrEqual((dynamic)x, (dynamic)y); <code>
			/// <value>指定された型に<made_on_expression>比較演算子.</made_on_expression>が定義されていない場合は<see langword="null"/>。</value>
			public static bool LessThanOrEqual<T>(T x, T y) => OperationInfo.Info<T>().GetFunctionSet()._LessThanOrEqual.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の論理積を演算します。
			/// </summary>
			/// <code>var result = flag1 && flag2; <code>
			/// <code>var result = OperationInfo.Invoke.AndAlso((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>論理積演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static bool AndAlso<T>(T x, T y) => OperationInfo.Info<T>().AndAlso.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値の論理和を演算します。
			/// </summary>
			/// <code>var result = flag1 || flag2; <code>
			/// <code>var result = OperationInfo.Invoke.OrElse((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>論理和演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static bool OrElse<T>(T x, T y) => OperationInfo.Info<T>().OrElse.ShouldNotBeNull().Invoke(x, y);

			#endregion

			#region TwoPrimaryInteger

			/// <summary>
			/// 指定された値のビット単位の左シフトを演算します。
			/// </summary>
			/// <code>var result = x << y; <code>
			/// <code>var result = OperationInfo.Invoke.LeftShift((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>左シフト演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T LeftShift<T>(T x, int y) => OperationInfo.Info<T>().LeftShift.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値のビット単位の右シフトを演算します。
			/// </summary>
			/// <code>var result = x >> y; <code>
			/// <code>var result = OperationInfo.Invoke.RightShift((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>右シフト演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T RightShift<T>(T x, int y) => OperationInfo.Info<T>().RightShift.ShouldNotBeNull().Invoke(x, y);

			/// <summary>
			/// 指定された値を指定した回数を元に繰り返し乗算を実行した際の積を演算します。
			/// </summary>
			/// <code>var result = by_reflection(x, y); <code>
			/// <code>var result = OperationInfo.Invoke.Pow((dynamic)x, (dynamic)y); </code>
			/// <value>
			/// <para>nullを返すことはありません。</para>
			/// <para>指定された型に<made_on_expression>乗算演算子.</made_on_expression>が定義されていない場合は<see cref="ArgumentException"/>の例外がスローされます。</para>
			/// </value>
			public static T Pow<T>(T x, int y) => OperationInfo.Info<T>().Pow.ShouldNotBeNull().Invoke(x, y);

			#endregion
		}

		/// <summary>
		/// Gives the reflection handle behind each operation's delegate. Members using
		/// Cache(...).IfNotNull give null when T has no operation set. Members calling
		/// Info&lt;T&gt;() or Func&lt;T&gt; do not have that fallback.
		/// </summary>
		public static class Method
		{
			#region OverridedMethodes

			/// <inheritdoc/>
			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new bool Equals(object objA, object objB)
			{
				// Hides the inherited Object.Equals on Method and forwards to it unchanged.
				return Object.Equals(objA, objB);
			}

			/// <inheritdoc/>
			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new bool ReferenceEquals(object objA, object objB)
			{
				// Hides the inherited Object.ReferenceEquals on Method and forwards to it
				// unchanged.
				return Object.ReferenceEquals(objA, objB);
			}

			#endregion

			#region OnePrimary

			/// <summary>
			/// Goes through Info&lt;T&gt;() and the function set. A type without an operation set
			/// is not turned into a null result here.
			/// </summary>
			public static MethodInfo ToDefault<T>() => OperationInfo.Info<T>().GetFunctionSet()._Default.GetPublicMethod();
			public static MethodInfo ToZero<T>() => OperationInfo.Info<T>().GetFunctionSet()._Zero.GetPublicMethod();
			public static MethodInfo ToOne<T>() => OperationInfo.Info<T>().GetFunctionSet()._One.GetPublicMethod();
			/// <summary>
			/// IfNotNull applies the selector only when Info is not null. A type with no operation
			/// set therefore gets a null MethodInfo.
			/// </summary>
			public static MethodInfo UnaryPlus<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.UnaryPlus.GetPublicMethod());
			public static MethodInfo Negate<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Negate.GetPublicMethod());
			public static MethodInfo Not<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Not.GetPublicMethod());
			public static MethodInfo OnesComplement<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.OnesComplement.GetPublicMethod());
			public static MethodInfo Reciprocal<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Reciprocal.GetPublicMethod());
			public static MethodInfo Abs<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Abs.GetPublicMethod());
			/// <summary>
			/// Square is read from the function set, so it follows the Info&lt;T&gt;() path rather
			/// than the null fallback used by its neighbours.
			/// </summary>
			public static MethodInfo Square<T>() => OperationInfo.Info<T>().GetFunctionSet()._Square.GetPublicMethod();
			public static MethodInfo Sqrt<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Sqrt.GetPublicMethod());
			public static MethodInfo Exp<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Exp.GetPublicMethod());
			public static MethodInfo Ln<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Ln.GetPublicMethod());
			public static MethodInfo Increment<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Increment.GetPublicMethod());
			public static MethodInfo Decrement<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Decrement.GetPublicMethod());
			/// <summary>
			/// Like ToDefault, this requires an operation set for T.
			/// </summary>
			public static MethodInfo ErrorToZero<T>() => OperationInfo.Info<T>().GetFunctionSet()._ErrorToZero.GetPublicMethod();

			#endregion

			#region FundamentalTrigonometric

			/// <summary>
			/// The trigonometric handles all use the IfNotNull path and give null when T has no
			/// operation set.
			/// </summary>
			public static MethodInfo Sin<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Sin.GetPublicMethod());
			public static MethodInfo Cos<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Cos.GetPublicMethod());
			public static MethodInfo Tan<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Tan.GetPublicMethod());
			public static MethodInfo Asin<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Asin.GetPublicMethod());
			public static MethodInfo Acos<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Acos.GetPublicMethod());
			public static MethodInfo Atan<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Atan.GetPublicMethod());
			public static MethodInfo Sinh<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Sinh.GetPublicMethod());
			public static MethodInfo Cosh<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Cosh.GetPublicMethod());
			public static MethodInfo Tanh<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Tanh.GetPublicMethod());

			#endregion

			#region OnePrimaryComplex

			/// <summary>
			/// The complex-number handles come from the function set through Info&lt;T&gt;(). They
			/// do not have the null fallback used for the trigonometric handles.
			/// </summary>
			public static MethodInfo Real<T>() => OperationInfo.Info<T>().GetFunctionSet()._Real.GetPublicMethod();
			public static MethodInfo Imaginary<T>() => OperationInfo.Info<T>().GetFunctionSet()._Imaginary.GetPublicMethod();
			public static MethodInfo Magnitude<T>() => OperationInfo.Info<T>().GetFunctionSet()._Magnitude.GetPublicMethod();
			public static MethodInfo Phase<T>() => OperationInfo.Info<T>().GetFunctionSet()._Phase.GetPublicMethod();
			public static MethodInfo Conjugate<T>() => OperationInfo.Info<T>().GetFunctionSet()._Conjugate.GetPublicMethod();

			#endregion

			#region TwoPrimary

			/// <summary>
			/// The arithmetic and bitwise handles use the IfNotNull path and give null when T has
			/// no operation set.
			/// </summary>
			public static MethodInfo Add<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Add.GetPublicMethod());
			public static MethodInfo Subtract<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Subtract.GetPublicMethod());
			public static MethodInfo Multiply<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Multiply.GetPublicMethod());
			public static MethodInfo Divide<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Divide.GetPublicMethod());
			public static MethodInfo Modulo<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Modulo.GetPublicMethod());
			public static MethodInfo Power<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Power.GetPublicMethod());
			public static MethodInfo Log<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Log.GetPublicMethod());
			public static MethodInfo And<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.And.GetPublicMethod());
			public static MethodInfo Or<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Or.GetPublicMethod());
			public static MethodInfo ExclusiveOr<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.ExclusiveOr.GetPublicMethod());
			/// <summary>
			/// Coalesce comes from the function set through Info&lt;T&gt;(), like the
			/// complex-number handles.
			/// </summary>
			public static MethodInfo Coalesce<T>() => OperationInfo.Info<T>().GetFunctionSet()._Coalesce.GetPublicMethod();

			/// <summary>
			/// The comparison handles are taken from Func&lt;T&gt;, whose delegate is null when T
			/// has no operation set or no such comparison.
			/// </summary>
			public static MethodInfo Equal<T>() => OperationInfo.Func<T>.Equal.GetPublicMethod();
			public static MethodInfo NotEqual<T>() => OperationInfo.Func<T>.NotEqual.GetPublicMethod();
			public static MethodInfo GreaterThanOrEqual<T>() => OperationInfo.Func<T>.GreaterThanOrEqual.GetPublicMethod();
			public static MethodInfo GreaterThan<T>() => OperationInfo.Func<T>.GreaterThan.GetPublicMethod();
			public static MethodInfo LessThan<T>() => OperationInfo.Func<T>.LessThan.GetPublicMethod();
			public static MethodInfo LessThanOrEqual<T>() => OperationInfo.Func<T>.LessThanOrEqual.GetPublicMethod();
			/// <summary>
			/// AndAlso and OrElse come from the operation set's own members rather than from
			/// Func&lt;T&gt;, so they use the IfNotNull path like the arithmetic handles.
			/// </summary>
			public static MethodInfo AndAlso<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.AndAlso.GetPublicMethod());
			public static MethodInfo OrElse<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.OrElse.GetPublicMethod());
			/// <summary>
			/// The shift handles take their second operand as Int32, matching the Func&lt;T, int,
			/// T&gt; delegates.
			/// </summary>
			public static MethodInfo LeftShift<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.LeftShift.GetPublicMethod());
			public static MethodInfo RightShift<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.RightShift.GetPublicMethod());
			/// <summary>
			/// Pow also takes an Int32 exponent, unlike Power, whose exponent has type T.
			/// </summary>
			public static MethodInfo Pow<T>() => TypeInference.Cache(OperationInfo<T>.Info).IfNotNull(info => info.Pow.GetPublicMethod());

			#endregion

			#region ForType

			// 型を引数に取る形。同じ名前の型引数の形を type で呼びます。
			public static MethodInfo UnaryPlus(Type type) => ForType(nameof(UnaryPlus), type);
			public static MethodInfo Negate(Type type) => ForType(nameof(Negate), type);
			public static MethodInfo Exp(Type type) => ForType(nameof(Exp), type);
			public static MethodInfo Ln(Type type) => ForType(nameof(Ln), type);
			public static MethodInfo Sin(Type type) => ForType(nameof(Sin), type);
			public static MethodInfo Cos(Type type) => ForType(nameof(Cos), type);
			public static MethodInfo Tan(Type type) => ForType(nameof(Tan), type);
			public static MethodInfo Add(Type type) => ForType(nameof(Add), type);
			public static MethodInfo Subtract(Type type) => ForType(nameof(Subtract), type);
			public static MethodInfo Multiply(Type type) => ForType(nameof(Multiply), type);
			public static MethodInfo Divide(Type type) => ForType(nameof(Divide), type);
			public static MethodInfo Power(Type type) => ForType(nameof(Power), type);
			public static MethodInfo Log(Type type) => ForType(nameof(Log), type);
			public static MethodInfo Sqrt(Type type) => ForType(nameof(Sqrt), type);
			public static MethodInfo Acos(Type type) => ForType(nameof(Acos), type);
			public static MethodInfo Asin(Type type) => ForType(nameof(Asin), type);
			public static MethodInfo Atan(Type type) => ForType(nameof(Atan), type);
			public static MethodInfo Sinh(Type type) => ForType(nameof(Sinh), type);
			public static MethodInfo Cosh(Type type) => ForType(nameof(Cosh), type);
			public static MethodInfo Tanh(Type type) => ForType(nameof(Tanh), type);
			public static MethodInfo Modulo(Type type) => ForType(nameof(Modulo), type);
			public static MethodInfo And(Type type) => ForType(nameof(And), type);
			public static MethodInfo Or(Type type) => ForType(nameof(Or), type);
			public static MethodInfo ExclusiveOr(Type type) => ForType(nameof(ExclusiveOr), type);
			public static MethodInfo Not(Type type) => ForType(nameof(Not), type);
			public static MethodInfo OnesComplement(Type type) => ForType(nameof(OnesComplement), type);
			public static MethodInfo LeftShift(Type type) => ForType(nameof(LeftShift), type);
			public static MethodInfo RightShift(Type type) => ForType(nameof(RightShift), type);

			private static MethodInfo ForType(string name, Type type)
			{
				Checker.ArgumentNotNull(type, 2);
				var generic = typeof(Method).GetMethods().First(method => method.Name == name && method.IsGenericMethodDefinition && method.GetParameters().Length == 0);
				return (MethodInfo)generic.MakeGenericMethod(type).Invoke(null, null);
			}

			#endregion
		}
		#endregion
	}
}
