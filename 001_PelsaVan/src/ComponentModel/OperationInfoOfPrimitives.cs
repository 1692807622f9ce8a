/*
 * Supplies OperationInfo implementations for bool and for complex numbers. The bool info treats a
 * nonzero int, or a real not close to zero, as true; it parses text by matching the format's true
 * and false words or an integer, and maps arithmetic onto the logical delegates. The complex base
 * builds its operations from the OperationInfo of the component type T, read once in the static
 * constructor, plus the abstract Real, Imaginary and FromParts. OperationInfoComplex<T> binds
 * these to Complex<T>, is its own Cast and registers itself through InformationItemSet. Text goes
 * through the static OperationInfoComplex<T>.TryParse and ToString, which split or join the real
 * and imaginary text and pass each part to the component info.
 */
using System;
using System.Linq;
using PelsaVan.Text;
using PelsaVan.Linq;
using PelsaVan.Linq.Expressions;
using PelsaVan.Numerics;
using PelsaVan.Collections.Generic;

namespace PelsaVan.ComponentModel
{
	/// <summary>Bool型に関する情報</summary>
	public class OperationInfoBoolean : OperationInfoComparable<bool>
	{
		/// <summary>指定された 32 ビット符号付き整数値を Bool型 値へ変換します。</summary>
		public override bool ConstInt(int value)
		{
			return (value != 0);
		}

		/// <summary>指定された double値 を Bool型 値へ変換します。</summary>
		public override bool ConstReal(double value)
		{
			// Uses the approximate zero test of OperationInfoDouble, so a real gives false only
			// when MayEquals treats it as 0.
			return !OperationInfoDouble.Info.MayEquals(value, 0);
		}

		/// <summary>指定された無効 を Bool型 値へ変換します。</summary>
		public override bool ConstInvalid()
		{
			return false;
		}

		/// <summary>指定された Bool型 値を 32 ビット符号付き整数値として切り捨てます。</summary>
		public override int Floor(bool value)
		{
			if (!value) return 0;
			else return 1;
		}

		/// <summary>指定された Bool型 値が 指定された 32 ビット符号付き整数値 と等しいかどうかを取得します。</summary>
		public override bool IsSameValue(bool value, int compareValue)
		{
			// Any nonzero integer stands for true, so (true, 5) and (false, 0) both count as
			// equal.
			return value == (compareValue != 0);
		}

		/// <summary>指定された Bool型 値が 有効 かを取得します。</summary>
		public override bool IsValid(bool value)
		{
			return true;
		}

		/// <summary>Bool型 のデフォルトの型変換(Parse 等)が定義されているかどうかを取得します。</summary>
		public override bool IsParseDefined
		{
			// bool は .NET Framework で標準対応
			get { return true; }
		}

		/// <summary>指定された 文字列 または Format を使用し、型変換を試みます。</summary>
		public override bool TryParse(string s, NumberFormat format, out bool result)
		{
			Checker.ArgumentNotNull(s);
			Checker.ArgumentNotNull(format);

			// An empty string is rejected first because every string starts with "", and the
			// prefix checks below would otherwise accept it as true.
			if (s.Length == 0)
			{
				result = false;
				return false;
			}
			int temp = 0;
			// Matching runs in a fixed order, true before false, both ways round and
			// case-insensitive in the current culture: s may start with the word or be an
			// abbreviation of it. With "True" and "False", "t" and "TRUE!" give true and "fa"
			// gives false; an integer is the last resort, nonzero meaning true.
			if (s.StartsWith(format.ArgumentT, StringComparison.CurrentCultureIgnoreCase))
				result = true;
			else if (s.StartsWith(format.ArgumentF, StringComparison.CurrentCultureIgnoreCase))
				result = false;
			else if (format.ArgumentT.StartsWith(s, StringComparison.CurrentCultureIgnoreCase))
				result = true;
			else if (format.ArgumentF.StartsWith(s, StringComparison.CurrentCultureIgnoreCase))
				result = false;
			else if (int.TryParse(s, out temp))
				result = temp != 0;
			else
			{
				result = false;
				return false;
			}
			return true;
		}

		/// <summary>指定された Bool型 値を 指定された Format を使用して文字列に変換します。</summary>
		public override string ToString(bool value, NumberFormat format)
		{
			Checker.ArgumentNotNull(format);

			var s = value ? format.ArgumentT : format.ArgumentF;
			var result = OperationInfoConverter.ToString(s, format.Length, format.Style.Alignment(), "*");

			return result;
		}

		/// <summary>現在の Format の値を取得します。</summary>
		public override PelsaVan.Text.NumberFormat OutputFormat
		{
			get { return NumberFormats.DefaultInt; }
		}

		protected override void SetFunc(ref Func<bool, bool, bool> add, ref Func<bool, bool, bool> subtract, ref Func<bool, bool, bool> multiply, ref Func<bool, bool, bool> divide, ref Func<bool, bool, bool> modulo, ref Func<bool, bool, bool> power, ref Func<bool, bool, bool> log, ref Func<bool, bool, bool> and, ref Func<bool, bool, bool> or, ref Func<bool, bool, bool> exclusiveOr, ref Func<bool, bool, bool> andAlso, ref Func<bool, bool, bool> orElse, ref Func<bool, int, bool> leftShift, ref Func<bool, int, bool> rightShift, ref Func<bool, int, bool> pow)
		{
			// Assignments chain right to left, so add and or take the incoming orElse delegate,
			// multiply and and take andAlso, and modulo takes exclusiveOr; the other refs stay as
			// passed in.
			add = or = orElse;
			multiply = and = andAlso;
			modulo = exclusiveOr;
		}
	}
}


namespace PelsaVan.ComponentModel
{
	/// <summary>複素数型標準の情報</summary>
	public abstract partial class OperationInfoComplex<TComplex, T> : OperationInfoEquatable<TComplex>, IComplexConverter<TComplex, T>, IComplexConverter<TComplex>
		where TComplex : IEquatable<TComplex>
		where T : IEquatable<T>
	{
		/// <summary>
		/// Component-type info, read once per closed generic type and shared by every instance; all
		/// component arithmetic goes through it.
		/// </summary>
		private static readonly OperationInfo<T> __base_operation;
		/// <summary>
		/// The imaginary unit 0 + 1i, built once by the constructor.
		/// </summary>
		private readonly TComplex _i;

		/// <summary>OperationInfoComplex の基になる型の基本情報を表現する OperationInfo を初期化します。</summary>
		static OperationInfoComplex()
		{
			__base_operation = OperationInfo.Info<T>();
			Checker.NotNull(__base_operation);
			// The complex type's statics read this info back while it is being built, so they are
			// set up first; otherwise building the info first leaves them without one.
			for (var type = typeof(TComplex); type != null; type = type.BaseType)
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
		}

		/// <summary>OperationInfoComplex の基になる型の基本情報を表現する OperationInfo を取得します。</summary>
		public static OperationInfo<T> BaseOperation
		{
			get { return __base_operation; }
		}

		public new static OperationInfoComplex<TComplex, T> Info
		{
			// The cast yields null when the info registered for TComplex is not an
			// OperationInfoComplex<TComplex, T>.
			get { return OperationInfo<TComplex>.Info as OperationInfoComplex<TComplex, T>; }
		}

		/// <summary>OperationInfoComplex を初期化します。</summary>
		public OperationInfoComplex()
		{
			// Subclasses must return this from Cast. FromParts is called here, before any subclass
			// constructor body runs, so it must not rely on state such a body sets.
			Checker.StateTrue(object.ReferenceEquals(Cast, this));
			_i = FromParts(BaseOperation.ConstInt(0), BaseOperation.ConstInt(1));
		}

		/// <summary>虚数単位を取得します。</summary>
		public TComplex ImaginaryOne
		{
			get { return _i; }
		}

		/// <summary>指定された T を OperationInfoComplex の基になる型の TComplex値 へ変換します。</summary>
		public TComplex ConstComplex(T real)
		{
			return FromParts(real, BaseOperation.ConstReal(0));
		}

		/// <summary>指定された 32 ビット符号付き整数値を 複素数型標準 変換します。</summary>
		public override TComplex ConstInt(int value)
		{
			return ConstComplex(BaseOperation.ConstInt(value));
		}

		/// <summary>指定された double値を 複素数型標準 変換します。</summary>
		public override TComplex ConstReal(double value)
		{
			return ConstComplex(BaseOperation.ConstReal(value));
		}

		/// <summary>複素数型標準の 無効 を変換します。</summary>
		public override TComplex ConstInvalid()
		{
			return FromParts(BaseOperation.ConstInvalid(), BaseOperation.ConstInvalid());
		}

		/// <summary>指定された 複素数型標準 を 32 ビット符号付き整数値として切り捨てます。</summary>
		public override int Floor(TComplex value)
		{
			// Only the real part is floored; the imaginary part is ignored.
			return BaseOperation.Floor(Real(value));
		}

		/// <summary>指定された 複素数型標準値 が 指定された 32 ビット符号付き整数値 と等しいかどうかを取得します。</summary>
		public override bool IsSameValue(TComplex value, int compareValue)
		{
			// Equal only when the real part matches and the imaginary part is 0, e.g. 3 + 0i
			// equals 3 but 3 + 1i does not.
			return BaseOperation.IsSameValue(Real(value), compareValue) && BaseOperation.IsSameValue(Imaginary(value), 0);
		}

		/// <summary>指定された 複素数型標準 値が 無効 ではないかを取得します。</summary>
		public override bool IsValid(TComplex value)
		{
			return BaseOperation.IsValid(Real(value)) && BaseOperation.IsValid(Imaginary(value));
		}

		/// <summary>複素数型標準 のデフォルトの型変換(Parse 等)が定義されているかどうかを取得します。</summary>
		public override bool IsParseDefined
		{
			get { return OperationInfo.IsParseDefined<T>(); }
		}

		/// <summary>指定された 文字列 または Format を使用し、型変換を試みます。</summary>
		public override bool TryParse(string s, PelsaVan.Text.NumberFormat format, out TComplex result)
		{
			var info = OperationInfo.Info<T>();

			T real, imaginary;
			// The static helper splits the text into parts and succeeds only if both parts parse;
			// on failure the result is default(TComplex).
			if (OperationInfoComplex<T>.TryParse(s, format, info, out real, out imaginary))
			{
				result = FromParts(real, imaginary);
				return true;
			}
			result = default(TComplex);
			return false;
		}

		/// <summary>指定された複素数型標準の値を 指定された Format を使用して文字列に変換します。</summary>
		public override string ToString(TComplex value, PelsaVan.Text.NumberFormat format)
		{
			var info = OperationInfo.Info<T>();

			return OperationInfoComplex<T>.ToString(Real(value), Imaginary(value), format, info);
		}

		/// <summary>複素数型標準 の絶対値を取得します。</summary>
		/// <summary>変換式を取得します。</summary>
		public abstract IComplexConverter<TComplex, TComplex> Cast { get; }

		/// <summary>実数部を取得します。</summary>
		public abstract T Real(TComplex complex);

		/// <summary>虚数部を取得します。</summary>
		public abstract T Imaginary(TComplex complex);

		/// <summary>実数部と虚数部から値を作成します。</summary>
		public abstract TComplex FromParts(T real, T imaginary);

		public virtual T Magnitude(TComplex complex)
		{
			var real = Real(complex);
			var imaginary = Imaginary(complex);
			var mul = BaseOperation.Multiply;
			// Computes sqrt(re² + im²) with the component operations, e.g. 3 + 4i gives 5.
			return BaseOperation.Sqrt(BaseOperation.Add(mul(real, real), mul(imaginary, imaginary)));
		}

		/// <summary>複素数型標準 の位相を取得します。</summary>
		public virtual T Phase(TComplex complex)
		{
			// 複素数から2次元ベクトルを作り偏角を返している
			// 虚数: real * x + imaginary * y
			// 角度: tan x = y / x
			// あとは象限

			var x = Real(complex);
			var y = Imaginary(complex);

			// Atan alone lands in the first or fourth quadrant; the two corrections below bring
			// the angle into the range 0 to 2π.
			var result = BaseOperation.Atan(BaseOperation.Divide(y, x));
			var sign = BaseOperation.Multiply(y, x);

			var zero = BaseOperation.ConstInt(0);

			// x is negative in the second and third quadrants. Adding π moves the angle into the
			// second or third quadrant. For example, (-1, 1) gives atan(-1) = -π/4, which becomes 3π/4.
			if (BaseOperation.Compare(x, zero) < 0)
				// x が負なので 第2象限 or 第3象限
				result = BaseOperation.Add(result, BaseOperation.ConstPI());

			// Only fourth-quadrant angles are still negative here, e.g. (1, -1) gives atan(-1) =
			// -π/4, which becomes 7π/4.
			if (BaseOperation.Compare(result, zero) < 0)
				// 負の値を正にする
				result = BaseOperation.Add(result, BaseOperation.Multiply(BaseOperation.ConstPI(), BaseOperation.ConstInt(2)));

			return result;
		}

		/// <summary>極座標系を C/C++ 形式の虚数分離形式に変換し、複素数型標準値を初期化します。</summary>
		public virtual TComplex FromPolarCoordinates(T magnitude, T phase)
		{
			var mul = BaseOperation.Multiply;

			// Rectangular form from polar: magnitude·cos(phase) and magnitude·sin(phase), e.g.
			// magnitude 2 and phase π/2 give about 0 + 2i.
			var result = FromParts(mul(magnitude, BaseOperation.Cos(phase)), mul(magnitude, BaseOperation.Sin(phase)));
			return result;
		}

		/// <summary>
		/// These helpers wrap a component result as a complex value with zero imaginary part, so
		/// the complex-to-complex converter view can return complex values for Real, Imaginary,
		/// Magnitude and Phase.
		/// </summary>
		protected TComplex ComplexReal(TComplex complex)
		{
			return FromParts(Real(complex), BaseOperation.ConstInt(0));
		}

		protected TComplex ComplexImaginary(TComplex complex)
		{
			return FromParts(Imaginary(complex), BaseOperation.ConstInt(0));
		}

		protected TComplex ComplexMagnitude(TComplex complex)
		{
			return FromParts(Magnitude(complex), BaseOperation.ConstInt(0));
		}

		protected TComplex ComplexPhase(TComplex complex)
		{
			return FromParts(Phase(complex), BaseOperation.ConstInt(0));
		}

		protected TComplex ComplexFromParts(TComplex real, TComplex imaginary)
		{
			// The complex imaginary argument is multiplied by i. If it is a + bi, the result is -b
			// + ai, and that is added to the real argument. Here it is built as (-Imaginary, Real).
			return Add(real, FromParts(BaseOperation.Multiply(BaseOperation.ConstInt(-1), Imaginary(imaginary)), Real(imaginary)));
		}

		protected TComplex ComplexFromPolarCoordinates(TComplex magnitude, TComplex phase)
		{
			return Multiply(magnitude, FromPolarCoordinates(Imaginary(phase), Real(phase)));
		}
	}

	/// <summary>複素数型 に関する情報</summary>
	public class OperationInfoComplex<T> : OperationInfoComplex<Complex<T>, T>, IComplexConverter<Complex<T>, Complex<T>>
		where T : IEquatable<T>
	{
		/// <summary>変換式取得する。利便性のため。</summary>
		public sealed override IComplexConverter<Complex<T>, Complex<T>> Cast
		{
			// Returning this satisfies the constructor's ReferenceEquals check and makes this
			// class its own complex-to-complex converter.
			get { return this; }
		}

		/// <summary>型パラメータ T を Complex&lt;T&gt; に補足した OperationInfo を設定する。</summary>
		public static void InformationItemSet()
		{
			// Registers a new instance as the OperationInfo for Complex<T>; creating it runs the
			// base constructors, including the Cast check.
			StaticInstance<OperationInfo<Complex<T>>>.ItemCore = new OperationInfoComplex<T>();
		}

		/// <summary>文字列を解析して、複素数型標準の real、imaginary の各要素を変換する。</summary>
		public static bool TryParse(string s, PelsaVan.Text.NumberFormat format, OperationInfo<T> info, out T real, out T imaginary)
		{
			Checker.ArgumentNotNull(s);
			Checker.ArgumentNotNull(info);
			// A null format falls back to info.InputFormat; one pair of surrounding parentheses is
			// removed, e.g. "(3, 4 i)" becomes "3, 4 i".
			format = format ?? info.InputFormat;

			// 指定された文字列の前と後に () を区切りを表す文字列として認識されます。
			if (s.StartsWith("(") && s.EndsWith(")"))
				s = s.Substring(1, s.Length - 2);

			var r = (string)null;
			var i = (string)null;

			var separated = false;

			// Separators are tried in the order comma, positive sign, negative sign, stopping at
			// the first that yields two parts. Commas are removed from comma-split parts because
			// TrySeparate prefixes them with separator copies.
			if (!separated && TrySeparate(s, ",", format, ref r, ref i))
			{
				r = r.Replace(",", "");
				i = i.Replace(",", "");
				separated = true;
			}

			if (!separated)
				separated |= TrySeparate(s, format.Format.PositiveSign, format, ref r, ref i);

			if (!separated)
				separated |= TrySeparate(s, format.Format.NegativeSign, format, ref r, ref i);

			// With no split, the whole text becomes the imaginary part if it contains format.I,
			// else the real part; the other part stays null and parses as 0, so "2.5" gives 2.5 +
			// 0i.
			if (!separated)
			{
				// どちらかが +-によって離されていないはずなので

				// どちらかに i_ が見つけられるか調べます
				if (s.Contains(format.I))
					// i がみつかったので、もう一つは省かれていると判定で正しいでしょう
					i = s;
				else
					r = s;
			}

			// 実数部と虚数に分けて、型変換を行います

			var result = TryParseCore(r, format, info, out real);

			// The two results are and-ed, so the parse succeeds only if both parts parse. A part that
			// fails still leaves its out value as set by the base TryParse.
			result &= TryParseCore(i, format, info, out imaginary);

			return result;
		}

		/// <summary>
		/// Splits on the separator and keeps only non-blank pieces, each with its position in the
		/// split. The split counts only when exactly two pieces remain and at most one contains
		/// format.I. If only the first piece has I, the pieces are swapped so that the imaginary
		/// part receives it.
		/// </summary>
		private static bool TrySeparate(string s, string separator, PelsaVan.Text.NumberFormat format, ref string real, ref string imaginary)
		{
			var indexes = s.Split(new[] { separator }, StringSplitOptions.None).Indexed().Where(index => !string.IsNullOrWhiteSpace(index.Element)).ToArray();

			if (indexes.Length == 2)
				if (indexes[0].Element.Contains(format.I))
				{
					if (!indexes[1].Element.Contains(format.I))
					{
						// 虚数部と実数部が間違ってると分かるので、入れ替えて
						TrySeparate(separator, indexes, ref imaginary, ref real);
						return true;
					}
					// 両方とも i が含まれている致命的なエラー
				}
				else
				{
					TrySeparate(separator, indexes, ref real, ref imaginary);
					return true;
				}
			return false;
		}

		/// <summary>
		/// Each piece is prefixed with separator copies counted by its position, the first by its
		/// index and the second by the gap to the first, which restores a sign the split consumed.
		/// E.g. "-3-4i" split on "-" keeps "3" at index 1 and "4i" at index 2, giving "-3" and
		/// "-4i".
		/// </summary>
		private static void TrySeparate(string separator, Indexed<string>[] indexes, ref string firstResult, ref string secondResult)
		{
			// 余裕を持たせたので
			firstResult = indexes[0].Element.Insert(0, TypeInference.Cache(separator).Repeat(indexes[0].Index).ToSingleString(" "));
			secondResult = indexes[1].Element.Insert(0, TypeInference.Cache(separator).Repeat(indexes[1].Index - indexes[0].Index).ToSingleString(" "));
		}

		private static bool TryParseCore(string s, PelsaVan.Text.NumberFormat format, OperationInfo<T> info, out T result)
		{
			// A part that was never assigned counts as 0 and as parsed, so a purely real or purely
			// imaginary text still succeeds.
			if (s == null)
			{
				result = info.ConstInt(0);
				return true;
			}
			// 個別に処理する余裕はないので
			s = s.Replace(format.I, "").Replace(" ", "").Trim();
			return info.TryParse(s, format, out result);
		}

		public static string ToString(T real, T imaginary, PelsaVan.Text.NumberFormat format, OperationInfo<T> info)
		{
			Checker.ArgumentNotNull(info);
			format = format ?? info.OutputFormat;

			// 元々あった文字列が複素数型 に対応していなかったので作りました
			// 従来の複素数の文字列表現とは異なります

			if (info.IsSameValue(imaginary, 0))
				// 単なる実数
				return info.ToString(real, format);

			if (info.IsSameValue(real, 0))
				// 純虚数(かもしれない) 
				return info.ToString(imaginary, format) + " " + format.I;

			var r = info.ToString(real, format);
			var i = info.ToString(imaginary, format);

			// A sign past the start of either part, as an exponent like "1E-05" would have,
			// switches to the comma form "(r, i I)", since splitting that text on its sign while
			// parsing would not give two parts.
			if (BodyContain(r, format.Format.PositiveSign) || BodyContain(r, format.Format.NegativeSign) || BodyContain(i, format.Format.PositiveSign) || BodyContain(i, format.Format.NegativeSign))
				return "(" + r + ", " + i + " " + format.I + ")";

			// An imaginary text that already starts with a sign is written after a space, e.g. 3
			// and -4 give "(3 -4 i)"; otherwise PositiveSign is inserted, giving "(3 + 4 i)".
			if (i.StartsWith(format.Format.NegativeSign) || i.StartsWith(format.Format.PositiveSign))
				// Excelの書き方
				return "(" + r + " " + i + " " + format.I + ")";

			// 数値の書き方
			return "(" + r + " " + format.Format.PositiveSign + " " + i + " " + format.I + ")";
		}

		private static bool BodyContain(string s, string search)
		{
			// Searches only after skipping search.Length leading characters, so a leading sign is
			// ignored and only a sign inside the body counts; a string shorter than search gives
			// false.
			return s.Length >= search.Length && s.Substring(search.Length).Contains(search);
		}

		/// <summary>複素数型標準 の実数部を取得します。</summary>
		public sealed override T Real(Complex<T> complex)
		{
			return complex.Real;
		}

		/// <summary>複素数型標準 の虚数部を取得します。</summary>
		public sealed override T Imaginary(Complex<T> complex)
		{
			return complex.Imaginary;
		}

		/// <summary>複素数型標準 の絶対値を取得します。</summary>
		public sealed override T Magnitude(Complex<T> complex)
		{
			// Complex<T> supplies its own magnitude and phase, so these bypass the component-based
			// computations of the base class.
			return complex.Magnitude;
		}

		/// <summary>複素数型標準 の偏角を取得します。</summary>
		public sealed override T Phase(Complex<T> complex)
		{
			return complex.Phase;
		}

		/// <summary>複素数型標準値を初期化します。</summary>
		public override Complex<T> FromParts(T real, T image)
		{
			return new Complex<T>(real, image);
		}

		/// <summary>PelsaVan.Numerics.Complex の操作を定義します。</summary>
		protected sealed override void SetFunc(ref Func<Complex<T>, Complex<T>, Complex<T>> add, ref Func<Complex<T>, Complex<T>, Complex<T>> subtract, ref Func<Complex<T>, Complex<T>, Complex<T>> multiply, ref Func<Complex<T>, Complex<T>, Complex<T>> divide, ref Func<Complex<T>, Complex<T>, Complex<T>> modulo, ref Func<Complex<T>, Complex<T>, Complex<T>> power, ref Func<Complex<T>, Complex<T>, Complex<T>> log, ref Func<Complex<T>, Complex<T>, Complex<T>> and, ref Func<Complex<T>, Complex<T>, Complex<T>> or, ref Func<Complex<T>, Complex<T>, Complex<T>> exclusiveOr, ref Func<Complex<T>, Complex<T>, bool> andAlso, ref Func<Complex<T>, Complex<T>, bool> orElse, ref Func<Complex<T>, int, Complex<T>> leftShift, ref Func<Complex<T>, int, Complex<T>> rightShift, ref Func<Complex<T>, int, Complex<T>> pow) { }
		/// <summary>
		/// These empty overrides leave every delegate ref as passed in, and being sealed, no
		/// subclass can change that.
		/// </summary>
		protected sealed override void SetFunc(ref Func<Complex<T>, Complex<T>> negate, ref Func<Complex<T>, Complex<T>> not, ref Func<Complex<T>, Complex<T>> onesComplement, ref Func<Complex<T>, Complex<T>> reciprocal, ref Func<Complex<T>, Complex<T>> abs, ref Func<Complex<T>, Complex<T>> sqrt, ref Func<Complex<T>, Complex<T>> exp, ref Func<Complex<T>, Complex<T>> ln)
		{ }
		protected sealed override void SetFunc(ref Func<Complex<T>, Complex<T>> sin, ref Func<Complex<T>, Complex<T>> cos, ref Func<Complex<T>, Complex<T>> tan, ref Func<Complex<T>, Complex<T>> asin, ref Func<Complex<T>, Complex<T>> acos, ref Func<Complex<T>, Complex<T>> atan, ref Func<Complex<T>, Complex<T>> sinh, ref Func<Complex<T>, Complex<T>> cosh, ref Func<Complex<T>, Complex<T>> tanh) { }

		#region IComplexConverter interface

		/// <summary>
		/// Each explicit member routes to a Complex* helper, so the complex-to-complex view returns
		/// component results wrapped with a zero imaginary part.
		/// </summary>
		Complex<T> IComplexConverter<Complex<T>, Complex<T>>.Real(Complex<T> complex)
		{
			return ComplexReal(complex);
		}

		Complex<T> IComplexConverter<Complex<T>, Complex<T>>.Imaginary(Complex<T> complex)
		{
			return ComplexImaginary(complex);
		}

		Complex<T> IComplexConverter<Complex<T>, Complex<T>>.Magnitude(Complex<T> complex)
		{
			return ComplexMagnitude(complex);
		}

		Complex<T> IComplexConverter<Complex<T>, Complex<T>>.Phase(Complex<T> complex)
		{
			return ComplexPhase(complex);
		}

		Complex<T> IComplexConverter<Complex<T>, Complex<T>>.FromParts(Complex<T> real, Complex<T> imaginary)
		{
			return ComplexFromParts(real, imaginary);
		}

		Complex<T> IComplexConverter<Complex<T>, Complex<T>>.FromPolarCoordinates(Complex<T> magnitude, Complex<T> phase)
		{
			return ComplexFromPolarCoordinates(magnitude, phase);
		}
		#endregion
	}
}
