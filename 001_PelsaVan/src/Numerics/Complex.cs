using System;
using System.Diagnostics.CodeAnalysis;

namespace PelsaVan.Numerics {
    using ComponentModel;
    using Text;

    /// <summary>複素数の既定の実装を提供する。</summary>
    [Serializable]
    public abstract partial class Complex<TComplex, T>: OperatorDefinitionFunctionalCalculable<TComplex>, IFormattable
        where TComplex: Complex<TComplex, T> where T:System.IEquatable<T> {
        /// <summary>無効な値を表す複素数。</summary>
        public static readonly TComplex Invalid;
        /// <summary>虚数単位。</summary>
        public static readonly TComplex I;
        /// <summary>実数部。</summary>
        private readonly T _real;
        /// <summary>虚数部。</summary>
        private readonly T _image;

        /// <summary>指定した実数および虚数を含む複素数の新しいインスタンスを初期化する。</summary>
        /// <param name="real">複素数の実数の値。</param>
        /// <param name="image">複素数の虚数の値。</param>
        public Complex(T real, T image) {
            // Parts are stored exactly as given with no check; whether a value is valid is decided
            // later, only through OperationInfoComplex.IsValid.
            _real = real;
            _image = image;
        }

        /// <summary>現在の複素数の実数の値を取得する。</summary>
        public T Real { get { return _real; } }
        /// <summary>現在の複素数の虚数の値を取得する。</summary>
        public T Imaginary { get { return _image; } }

        /// <summary>現在の複素数に対する極形式で表す位相角を取得する。</summary>
        public T Phase{
            get {
                var info = GetBaseInfo();

                T zero = info.ConstInt(0);

                T answer;

                // A real part that IsSameValue treats as zero takes the axis branch, so the
                // division below is by the imaginary part rather than by zero; if both parts are
                // zero the phase is defined as 0.
                if(info.IsSameValue(info.Abs(_real), 0)) {
                    if(info.IsSameValue(info.Abs(_image), 0)) return zero;

                    // With the real part zero this is atan(0); adding π for a negative imaginary
                    // part and then subtracting from π/2 gives π/2 for 0+2i and π/2 − π = −π/2 for
                    // 0−2i.
                    answer = info.Atan(info.Divide(_real, _image));

                    if(info.Compare(_image, zero) < 0) answer = info.Add(answer, info.ConstPI());
                    answer = info.Subtract(info.Divide(info.ConstPI(), info.ConstInt(2)), answer);
                } else {
                    // Off the imaginary axis, atan(image/real) covers the right half-plane, and a
                    // negative real part shifts it by π, so −1+1i gives atan(−1) + π = 3π/4.
                    answer = info.Atan(info.Divide(_image, _real));

                    if(info.Compare(_real, zero) < 0) answer = info.Add(answer, info.ConstPI());
                }

                // The result is normalized to the principal range (−π, π]. For example, −1−1i gives
                // atan(1) + π = 5π/4, which becomes −3π/4.
                if(info.Compare(answer, info.ConstPI()) > 0) answer = info.Subtract(answer, (info.Multiply(info.ConstPI(), info.ConstInt(2))));

                return answer;
            }
        }
        /// <summary>
        /// 現在の複素数に対する極形式で表す絶対値(複素平面の円点から原点までの長さ)を取得する。
        /// </summary>
        public T Magnitude {
            get {
                var t = GetBaseInfo();
                var mul = t.Multiply;

                // The modulus is sqrt(real² + imaginary²), so 3+4i gives sqrt(9 + 16) = 5.
                return t.Sqrt(t.Add(mul(_real, _real), mul(_image, _image)));
            }
        }

        /// <summary>現在の複素数に対し、指定した倍率を使用してべき乗した新しい複素数を作成する。</summary>
        /// <param name="power">べき指数を表す段階。</param>
        /// <returns>べき乗された複素数。</returns>
        public TComplex Pow(T power) {
            var mul = GetBaseInfo().Multiply;
            // Raising to a power is done in polar form: the magnitude is raised to power and the
            // phase is multiplied by it, then FromPolarCoordinates builds the value; for i with
            // power 2 this asks for magnitude 1 and angle π.
            var result =
                GetInfo().FromPolarCoordinates(GetBaseInfo().Power(Magnitude, power), mul(Phase, power));
            return result;
        }



        /// <summary>
        /// Both helpers read static members of OperationInfoComplex for this TComplex and T pair:
        /// the first gives scalar operations on T, and the second gives complex construction,
        /// validity and the default output format.
        /// </summary>
        static OperationInfo<T> GetBaseInfo() { return OperationInfoComplex<TComplex, T>.BaseOperation; }
        static OperationInfoComplex<TComplex, T> GetInfo() { return OperationInfoComplex<TComplex, T>.Info; }

        public sealed override TComplex Add(TComplex value) {
            // The overrides pass Cast, the instance typed as TComplex, so NumericCalculator
            // receives the derived type rather than this base class.
            return NumericCalculator.ForComplex<TComplex, T>.Add(Cast, value);
        }

        public sealed override TComplex Multiply(TComplex value) {
            return NumericCalculator.ForComplex<TComplex, T>.Multiply(Cast, value);
        }

        public sealed override TComplex ToMinus() {
            return NumericCalculator.ForComplex<TComplex, T>.Negate(Cast);
        }

        public sealed override TComplex ToInverse() {
            return NumericCalculator.ForComplex<TComplex, T>.Reciprocal(Cast);
        }

        /// <summary>自身を比較し、自身が小さいか大きいかを示す整数を返す。</summary>
        /// <param name="other">比較する値。</param>
        /// <returns>小さい場合は負数。大きい場合は正数を返す。</returns>
        public override int CompareTo(TComplex other) {
            // A null other sorts before this instance, so any value compares greater than null.
            if(other == null) return 1;

            var info = GetInfo();

            // Invalid values sort before valid ones: two invalid values compare as 0, an invalid
            // this against a valid other gives −1, and the reverse gives 1.
            if(info.IsValid(Cast) == false) return info.IsValid(other.Cast) ? -1 : 0;
            if(info.IsValid(other.Cast) == false) return 1;

            var i = GetBaseInfo();
            // Valid values are ordered by real part first and only then by imaginary part, so 1+5i
            // sorts before 2+0i.
            int cr = i.Compare(_real, other._real);
            if(cr != 0) return cr;

            int ci = i.Compare(_image, other._image);
            return ci;
        }

        /// <summary>現在のオブジェクトのハッシュコードを返す。</summary>
        /// <returns>ハッシュコード。</returns>
        public override int GetHashCode() {
            // The parts' hashes are combined with XOR, which ignores their order, so 1+2i and 2+1i
            // hash alike.
            return _real.GetHashCode() ^ _image.GetHashCode();
        }

        #region 変換

        /// <summary>現在の値を表す、既定の文字列を返す。</summary>
        /// <returns>現在の値を表す文字列。</returns>
        /// <seealso cref="ToString(String, IFormatProvider)"/>
        [SuppressMessage("Microsoft.Design", "CA1062:引数を検証します", MessageId = "0")]
        public sealed override string ToString() {
            // Goes through the NumberFormat overload with NumberFormats.DefaultFloat, so the
            // equality and sign checks take their defaults.
            return ToString(NumberFormats.DefaultFloat);
        }

        /// <summary>指定された形式および文化特有の書式設定情報を使用して、現在の値を表わす文字列に変換する。</summary>
        /// <param name="format">数値形式を指定する文字列。</param>
        /// <param name="formatProvider">文字列の書式設定処理を制御するインターフェイス。</param>
        /// <returns>現在の値を表す文字列。</returns>
        /// <exception cref="System.FormatException">
        /// <paramref name="format"/> にサポートされていない書式が含まれています。
        /// </exception>
        public string ToString(String format, IFormatProvider formatProvider) {
            // The format string is not used; only the provider's NumberFormat for TComplex
            // matters. A null formatProvider, like one without that format, gives the default.
            string text = ToString(
                (formatProvider?.GetFormat(typeof(TComplex)) as NumberFormat), null, null
            );
            return text;
        }

        /// <summary>指定された書式形式を使用して、現在の複素数の文字列表現を返す。</summary>
        /// <param name="format">書式形式。</param>
        /// <returns>指定された書式形式を使用して、現在の複素数の文字列表現。</returns>
        public virtual string ToString(NumberFormat format) {
            // Null equality and sign callbacks make the protected overload fall back to
            // IsSameValue and to a comparison with zero.
            string text = ToString(format, null, null);
            return text;
        }

        /// <summary>現在の複素数の文字列表現を返す。</summary>
        /// <param name="format">書式形式。</param>
        /// <param name="equals">
        /// 二つの値に対する同等の判定の列挙。未指定の場合は <see cref="OperationInfo{T}.IsSameValue"/> の値が使用されます。
        /// </param>
        /// <param name="isMinus">
        /// マイナスを判定する判定の列挙。未指定の場合は <see cref="OperationInfo{T}.Compare"/> の値を 0 未満とする判定列挙が使用されます。
        /// </param>
        /// <returns>現在の複素数の文字列表現を返す。</returns>
        protected string ToString(NumberFormat format, Func<T, int, bool> equals, Predicate<T> isMinus) {
            var cinfo = GetInfo();
            var info = GetBaseInfo();

            // Each null argument is replaced by its default: the output format from
            // OperationInfoComplex.Info, IsSameValue for equality, and a test for being below
            // ConstInt(0) for the sign.
            format = format ?? cinfo.OutputFormat;
            equals = equals ?? info.IsSameValue;
            if(isMinus == null) {
                var comparer = info;
                var zero = comparer.ConstInt(0);
                isMinus = value => comparer.Compare(value, zero) < 0;
            }

            // An invalid value prints as the element type's own invalid constant in the chosen
            // format, before either part is examined.
            if(cinfo.IsValid(Cast) == false) return info.ToString(info.ConstInvalid(), format);

            // With a zero real part only the imaginary term is shown: 0+0i prints the zero real
            // part, 0+1i the bare unit, 0−1i the negative sign plus the unit, and 0+2.5i prints
            // 2.5 followed by the unit.
            if(equals(_real,0)) {
                if(equals(_image, 0)) return info.ToString(_real,format);

                if(equals(_image, 1)) return format.I;
                if(equals(_image,-1)) return format.Format.NegativeSign + format.I;

                return info.ToString(_image, format) + format.I;
            }else {
                if(equals(_image, 0)) return info.ToString(_real, format);

                // With a nonzero real part, a unit imaginary part is written as only a sign and
                // the unit, so 3+1i prints 3, the positive sign, then the unit.
                if(equals(_image, 1)) return info.ToString(_real, format) + format.Format.PositiveSign + format.I;
                if(equals(_image,-1)) return info.ToString(_real, format) + format.Format.NegativeSign + format.I;

                // The positive sign is added only for a non-negative imaginary part, because a
                // negative one already prints its own sign: 3−2i gives 3, then -2, then the unit.
                return info.ToString(_real, format)
                    + (isMinus(_image) ? "" : format.Format.PositiveSign) + info.ToString(_image,format) + format.I;
            }
        }

        /// <summary>10 進数型から、複素数への変換を定義する。</summary>
        /// <param name="value">変換する値。</param>
        /// <returns>変換した値。</returns>
        public static implicit operator Complex<TComplex, T>(decimal value) {
               // A decimal is first converted to double, so only double precision is kept, then it
               // becomes a real-only value through ConstReal, and the result is cast back to this
               // base class.
               return (Complex<TComplex, T>)GetInfo().ConstReal(OperationInfoConverter.ToDouble(value));
        }

        /// <summary>実数型から、複素数への変換を定義する。</summary>
        /// <param name="value">変換する値。</param>
        /// <returns>変換した値。</returns>
        public static implicit operator Complex<TComplex, T>(double value) {
               return (Complex<TComplex, T>)GetInfo().ConstReal(value);
        }

        /// <summary>整数型から、複素数への変換を定義する。</summary>
        /// <param name="value">変換する値。</param>
        /// <returns>変換した値。</returns>
        public static implicit operator Complex<TComplex, T>(long value) {
               // Integers are also built through ConstReal, like doubles.
               return (Complex<TComplex, T>)GetInfo().ConstReal(value);
        }

        /// <summary>実部のみの値から、複素数への変換を定義する。</summary>
        /// <param name="value">変換する値。</param>
        /// <returns>変換した値。</returns>
        public static implicit operator Complex<TComplex, T>(T value) {
               return (Complex<TComplex, T>)GetInfo().ConstComplex(value);
        }
        #endregion

        #region IFunctionalCalculable<T> メンバ

        /// <summary>現在の複素数の真数から、指定された新規の底の数を使用した対数を返す。 </summary>
        /// <param name="newBase">底となる新規のニューペリア数。</param>
        /// <returns>自身を新規の底とした対数。</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:識別子に型名が含まれています")]
        public sealed override TComplex Log(TComplex newBase) {
            // Each transcendental override passes the instance as TComplex to the matching
            // NumericCalculator.ForComplex routine, so the generic defaults of the base class are
            // not used for complex values.
            return NumericCalculator.ForComplex<TComplex, T>.Log(Cast, newBase);
        }
        /// <summary>現在の数を指定された数でべき乗した答えを返す。</summary>
        /// <param name="power">べき乗に指定される数。</param>
        /// <returns>現在の数を指定された数でべき乗した答え。</returns>
        public sealed override TComplex Power(TComplex power) {
            // Unlike Pow, which takes a scalar exponent and works in polar form in this class,
            // Power takes a complex exponent and is computed entirely by NumericCalculator.
            return NumericCalculator.ForComplex<TComplex, T>.Power(Cast, power);
        }

        /// <summary>現在の値を真数とした自然対数の新しい値を返す。</summary>
        /// <returns>現在の値を真数とした自然対数を返す。</returns>
        public sealed override TComplex Ln() {
            return NumericCalculator.ForComplex<TComplex, T>.Ln(Cast);
        }
        /// <summary>ニューペリア数 e を、現在の値の数だけべき乗した答えを返す。</summary>
        /// <returns>ニューペリア数 e を、現在の値の数だけべき乗した答え。</returns>
        public sealed override TComplex Exp() {
            return NumericCalculator.ForComplex<TComplex, T>.Exp(Cast);
        }

        /// <summary>現在の数の平方根を返す。</summary>
        /// <remarks>
        /// 結果値はメソッド <see cref="Power"/> の結果値と同様です。
        /// </remarks>
        /// <returns>現在の数の平方根を平方べき乗した答え。</returns>
        public sealed override TComplex Sqrt() {
            return NumericCalculator.ForComplex<TComplex, T>.Sqrt(Cast);
        }

        /// <summary>この値の正弦値を返します。</summary>
        public sealed override TComplex Sin() {
            return NumericCalculator.ForComplex<TComplex, T>.Sin(Cast);
        }

        /// <summary>この値の余弦値を返します。</summary>
        public sealed override TComplex Cos() {
            return NumericCalculator.ForComplex<TComplex, T>.Cos(Cast);
        }

        /// <summary>この値の正接を返します。</summary>
        public sealed override TComplex Tan() {
            return NumericCalculator.ForComplex<TComplex, T>.Tan(Cast);
        }

        /// <summary>この値の双曲線正弦値を返します。</summary>
        public sealed override TComplex Sinh() {
            return NumericCalculator.ForComplex<TComplex, T>.Sinh(Cast);
        }

        /// <summary>この値の双曲線余弦値を返します。</summary>
        public sealed override TComplex Cosh() {
            return NumericCalculator.ForComplex<TComplex, T>.Cosh(Cast);
        }

        /// <summary>この値の双曲線正接値を返します。</summary>
        public sealed override TComplex Tanh() {
            return NumericCalculator.ForComplex<TComplex, T>.Tanh(Cast);
        }

        /// <summary>この値の逆正弦値を返します。</summary>
        public sealed override TComplex Asin() {
            return NumericCalculator.ForComplex<TComplex, T>.Asin(Cast);
        }

        /// <summary>この値の逆余弦値を返します。</summary>
        public sealed override TComplex Acos() {
            return NumericCalculator.ForComplex<TComplex, T>.Acos(Cast);
        }

        /// <summary>この値の逆正接値を返します。</summary>
        public sealed override TComplex Atan() {
            return NumericCalculator.ForComplex<TComplex, T>.Atan(Cast);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:識別子に型名が含まれています", MessageId = "int")]
        [SuppressMessage("Microsoft.Naming", "CA1720:識別子に型名が含まれています", MessageId = "long")]
        [SuppressMessage("Microsoft.Naming", "CA1720:識別子に型名が含まれています", MessageId = "double")]
        [SuppressMessage("Microsoft.Naming", "CA1704:識別子のスペルをチェックしてください", MessageId = "tanh")]
        [SuppressMessage("Microsoft.Naming", "CA1704:識別子のスペルをチェックしてください", MessageId = "cosh")]
        [SuppressMessage("Microsoft.Naming", "CA1704:識別子のスペルをチェックしてください", MessageId = "sinh")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.Complex`2.Asin", MessageId = "Const")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.Complex`2.Asin", MessageId = "const")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.Complex`2.Asin")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.Complex`2.Acos", MessageId = "Const")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.Complex`2.Acos", MessageId = "const")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.Complex`2.Acos")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.Complex`2.Atan", MessageId = "Const")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.Complex`2.Atan", MessageId = "const")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.Complex`2.Atan")]
        #endregion

        static Complex() {
            Invalid = GetInfo().ConstInvalid();
            I = GetInfo().FromParts(GetBaseInfo().ConstInt(0),GetBaseInfo().ConstInt(1));
        }
    }

    /// <summary>複素数の既定の実装を提供する。</summary>
    [Serializable]
    public class Complex<T>: Complex<Complex<T>, T> where T: IEquatable<T> {
        /// <summary>指定した実数および虚数を含む複素数の新しいインスタンスを初期化する。</summary>
        /// <param name="real">複素数の実数の値。</param>
        /// <param name="image">複素数の虚数の値。</param>
        public Complex(T real, T image) : base(real, image) { }

        /// <summary>現在の値を、自身の型にキャストした値を返す。</summary>
        /// <remarks>
        /// この複素数を継承した複素数型を宣言する場合、現在の値を継承した複素数型に返すプロパティです。
        /// </remarks>
        public override Complex<T> Cast { get { return this; } }

        /// <summary>実部のみの値から、複素数への変換を定義する。</summary>
        /// <param name="value">変換する値。</param>
        /// <returns>変換した値。</returns>
        public static implicit operator Complex<T>(T value) {
            // Gives the closed type its own conversion from T, returning the Complex<T> produced
            // by ConstComplex without a cast.
            return OperationInfoComplex<Complex<T>,T>.Info.ConstComplex(value);
        }
    }
}
