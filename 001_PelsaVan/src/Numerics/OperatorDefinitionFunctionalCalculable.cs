using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PelsaVan.Numerics {
    using ComponentModel;

    /// <summary>
    /// <see cref="OperatorDefinitionNumeric{T}"/> クラスに、全てのラジアン単位系の三角関数、対数関数及び平方根を求める関数の定義を追加したクラスの既定の実装。
    /// </summary>
    /// <typeparam name="T">関数定義を定める、自身の型。</typeparam>
    [Serializable]
    public abstract class OperatorDefinitionFunctionalCalculable<T>:
        OperatorDefinitionNumeric<T>, IFunctionalCalculable<T>
        where T: OperatorDefinitionFunctionalCalculable<T> {

        #region 演算子

        #region 加えた演算子
        /// <summary>自身の数を指定された数でべき乗した答えを返します。</summary>
        /// <remarks>
        /// 結果値はメソッド <see cref="INumeric{T}.Power"/> の結果値と同様です。
        /// </remarks>
        /// <param name="left">べき乗を返す対象に指定される数。</param>
        /// <param name="right">べき乗に指定される数。</param>
        /// <returns>べき乗を返す対象の数が、べき乗に指定された数乗された答え。</returns>
        public static T operator ^(OperatorDefinitionFunctionalCalculable<T> left, OperatorDefinitionFunctionalCalculable<T> right) {
            // Here ^ means power, not XOR. It keeps C# precedence, so it binds looser than + and
            // comparisons, and operands need parentheses.
            return left.Power(right.Cast);
        }
        #endregion
        #endregion
        #region IFunctionalCalculable<T> メンバ

        /// <summary>自身の自然対数を返します。</summary>
        public abstract T Ln();

        /// <summary>自然対数の底を自身の数でべき乗した答えを返します。</summary>
        public abstract T Exp();

        /// <summary>この値の正弦を返します。</summary>
        public abstract T Sin();

        /// <summary>この値の逆余弦値を返します。</summary>
        public abstract T Acos();

        /// <summary>指定された数を底とした、自身の対数を返します。</summary>
        /// <param name="newBase">底となる新規のニューペリア数。</param>
        /// <returns>自身を新規の底とした対数。</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:識別子に型名が含まれています")]
        public virtual T Log(T newBase){
            // This uses the change of base, log_b(a) = ln a / ln b. For example, base 2 of 8 gives
            // ln 8 / ln 2 = 3. A base of 1 makes the divisor ln 1 = 0.
            return (OperatorDefinitionNumeric<T>)Ln() / newBase.Ln();
        }

        /// <summary>自身の数を指定された数でべき乗した答えを返します。</summary>
        /// <remarks>
        /// <para>自然対数の底を e とすると、自身を a とし、power を b と仮定して、演算は次の数学的同値性で計算される。</para>
        /// <para>a^b = e^(b*ln(a))</para>
        /// </remarks>
        /// <param name="power">べき乗に指定される数。</param>
        /// <returns>自身の数を指定された数でべき乗した答え。</returns>
        public virtual T Power(T power){
            // This computes a^b as e^(b·ln a). For example, 2^3 = e^(3·0.693) = e^2.079 ≈ 8.
            var ln = (OperatorDefinitionNumeric<T>)Ln() * power;
            return ln.Exp();
        }

        /// <summary>自身の平方根を返す。</summary>
        /// <remarks>
        /// 結果値はメソッド <see cref="IFunctionalCalculable{T}.Power"/> の結果値と同様です。
        /// </remarks>
        /// <returns>自身を 1/2 乗した数。</returns>
        public virtual T Sqrt(){
            // The square root is the power 1/2 through ^, so it follows whatever Power does.
            return this ^ (T)((OperatorDefinitionNumeric<T>)OperationInfo.ConstInt<T>(1) / (OperatorDefinitionNumeric<T>)2);
        }

        /// <summary>この値の余弦を返します。</summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "System.Math.Cos(System.Double)")]
        public virtual T Cos() {
            // This uses cos x = 1 − 2·sin²(x/2), so the sign follows the quadrant of the
            // argument.
            T half = (OperatorDefinitionNumeric<T>)this / (OperatorDefinitionNumeric<T>)2;
            T sinHalf = half.Sin();
            return (OperatorDefinitionNumeric<T>)1 - (OperatorDefinitionNumeric<T>)((OperatorDefinitionNumeric<T>)2 * (OperatorDefinitionNumeric<T>)(sinHalf * sinHalf));
        }

        /// <summary>この値の正接を返します。</summary>
        public virtual T Tan() {
            return (OperatorDefinitionNumeric<T>)Sin() / Cos();
        }

        /// <summary>この値の逆正弦値を返します。</summary>
        public virtual T Asin() {
            // The inverse sine is taken as the arc cosine of sqrt(1 − x²), with the sign of x.
            var cos_pluss = SinToCosPlus(Cast);
            if(this >= (T)(OperatorDefinitionNumeric<T>)0) return cos_pluss.Acos();
            return -(OperatorDefinitionNumeric<T>)cos_pluss.Acos();
        }

        /// <summary>この値の逆正接値を返します。</summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.OperatorDefinitionFunctionalCalculable`1.Asin", MessageId = "Const")]
        [SuppressMessage("Microsoft.Naming", "CA1716:予約されている言語キーワードが識別子と競合しています", Scope = "member", Target = "PelsaVan.Numerics.OperatorDefinitionFunctionalCalculable`1.Acos", MessageId = "Const")]
        public virtual T Atan() {
            // The inverse tangent is taken as the arc cosine of the magnitude of the cosine
            // derived from the tangent, with the sign of the tangent.
            T cos = TanToCos(Cast);
            if(this >= (T)(OperatorDefinitionNumeric<T>)0) return cos.Acos();
            return -(OperatorDefinitionNumeric<T>)((T)(-(OperatorDefinitionNumeric<T>)cos)).Acos();
        }

        /// <summary>この値の双曲線正弦値を返します。</summary>
        public virtual T Sinh() {
            // sinh x = (e^x − e^−x) / 2. For example, x = 0 gives 0.
            T sinh =
                (OperatorDefinitionNumeric<T>)(
                    (OperatorDefinitionNumeric<T>)Exp() //e ^ x
                    - ((T)(-(OperatorDefinitionNumeric<T>)this)).Exp() //e ^ -x
                ) / (OperatorDefinitionNumeric<T>)2;

            return sinh;
        }

        /// <summary>この値の双曲線余弦値を返します。</summary>
        public virtual T Cosh() {
            // cosh x = (e^x + e^−x) / 2. For example, x = 0 gives 1.
            T cosh =
                (OperatorDefinitionNumeric<T>)(
                    (OperatorDefinitionNumeric<T>)Exp() //e ^ x
                    + ((T)(-(OperatorDefinitionNumeric<T>)this)).Exp() //e ^ -x
                ) / (OperatorDefinitionNumeric<T>)2;

            return cosh;
        }

        /// <summary>この値の双曲線正接値を返します。</summary>
        public virtual T Tanh() {
            return (OperatorDefinitionNumeric<T>)Sinh() / Cosh();
        }
        #endregion


        #region 独自メソッド
        static T SinToCosPlus(T sin) {
            // This returns sqrt(1 − sin²). For example, a sine of 0.6 gives 0.8.
            return ((OperatorDefinitionNumeric<T>)1 - (OperatorDefinitionNumeric<T>)(sin * sin)).Sqrt();
        }

        static T TanToCos(T tan) {
            //Cos は Π / 2 の範囲内で正か負の数
            //Tan は絶対値 ∞ から 0 の間の数
            T cosZeroToOne = ((OperatorDefinitionNumeric<T>)1 / (OperatorDefinitionNumeric<T>)((OperatorDefinitionNumeric<T>)(tan * tan) + (OperatorDefinitionNumeric<T>)1)).Sqrt();
            // The sign of the cosine follows the sign of the tangent.
            T cosMinusOneToOne = tan >= (OperatorDefinitionNumeric<T>)0 ? cosZeroToOne : -(OperatorDefinitionNumeric<T>)cosZeroToOne;

            return cosMinusOneToOne;
        }
        #endregion
    }
}
