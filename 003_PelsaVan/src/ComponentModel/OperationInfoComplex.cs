using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using PelsaVan.Numerics;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 提供 Complex 对象的运算支持。
	/// </summary>
	public class OperationInfoComplex : OperationInfoComplex<Complex, double>, IComplexConverter<Complex, Complex>, IComplexConverter<Complex>
	{
		#region Static>Members
		#region 函数扩展

		/// <summary>
		/// 提供数学函数的扩展支持。
		/// </summary>
		public static class Function
		{
			#region abs
			/// <summary>
			/// 返回一个复数的绝对值。
			/// </summary>
			/// <param name="value">一个复数。</param>
			/// <returns>value 参数的模。</returns>
			public static Complex Abs(Complex value)
			{
				// The magnitude is returned as a complex number with zero imaginary part, so abs
				// stays within the Complex type.
				return value.Magnitude;
			}
			#endregion
		}
		#endregion
		#endregion

		#region Members
		#region Props
		/// <summary>
		/// 获取进行低维度类型强制转换的适配器。
		/// </summary>
		public sealed override IComplexConverter<Complex, Complex> Cast
		{
			// The instance is its own converter; the explicit IComplexConverter<Complex, Complex>
			// members below are what Cast exposes.
			get { return this; }
		}
		#endregion
		#region override
		#region Floor
		/// <summary>
		/// 返回一个小于或等于 value 的最大整数。
		/// </summary>
		/// <param name="value">对此 value 进行操作。</param>
		/// <returns>一个整数，其值等于 value ≤ f ≤ value + 1 的最大整数 f。</returns>
		/// <remarks>
		/// 仅对实数部分执行取整运算。
		/// </remarks>
		public override int Floor(Complex value)
		{
			// Only the real part is floored, using the double rules; the imaginary part is
			// ignored.
			var floor = OperationInfoDouble.Info.Floor(value.Real);
			return floor;
		}
		#endregion
		#region IsSameValue
		/// <summary>
		/// 获取一个值，指示 value 是否和给定的整数相等。
		/// </summary>
		/// <param name="value">一个值。</param>
		/// <param name="compareValue">一个整数值。</param>
		/// <returns>如果 value 与 compareValue + 很小的误差 相等则为 true；否则 false 。</returns>
		/// <remarks>函数的结果和具体对象实例有关。</remarks>
		public override bool IsSameValue(Complex value, int compareValue)
		{
			// delta is the squared distance from compareValue in the complex plane, so a nonzero
			// imaginary part counts against equality. For 3 + 0.001i against 3 it is 0.000001,
			// which is then compared with the error value for the two parts.
			var delta = value.Real - compareValue;
			delta = (delta * delta) + (value.Imaginary * value.Imaginary);
			var same = delta < OperationInfoDouble.Info.GetErrorValue(value.Real, value.Imaginary);
			return same;
		}
		#endregion
		#region IsValid
		/// <summary>
		/// 获取一个值，指示 value 是否表示一个有效的数字。函数的结果取决于具体的类型。
		/// </summary>
		/// <param name="value"> 是否为有效数字 </param>
		/// <returns>如果 value 是有效数字则为 true；否则 false 。</returns>
		public override bool IsValid(Complex value)
		{
			// Only NaN makes a value invalid; infinite parts still count as valid.
			var valid = !double.IsNaN(value.Real) && !double.IsNaN(value.Imaginary);
			return valid;
		}
		#endregion
		#region Const
		/// <summary>
		/// 取得对应一个整数的对象。
		/// </summary>
		/// <param name="value">要转换为对应对象的整数数值。</param>
		/// <returns>对应 <paramref name="value"/> 的对象。</returns>
		public sealed override Complex ConstInt(int value)
		{
			return value;
		}

		/// <summary>
		/// 取得对应一个双精度浮点数的对象。
		/// </summary>
		/// <param name="value">要转换为对应对象的实数。</param>
		/// <returns>对应 <paramref name="value"/> 的对象。</returns>
		public sealed override Complex ConstReal(double value)
		{
			return value;
		}

		/// <summary>
		/// 获取一个无效的值。
		/// </summary>
		/// <returns>内部类型对应的对象。</returns>
		public override Complex ConstInvalid()
		{
			// Yields a NaN real part with a zero imaginary part, which IsValid reports as invalid.
			return double.NaN;
		}

		/// <summary>
		/// 获取自然常量的值。
		/// </summary>
		/// <returns>内部类型对应的对象。</returns>
		public sealed override Complex ConstE()
		{
			return Math.E;
		}

		/// <summary>
		/// 获取圆周率的值。
		/// </summary>
		/// <returns>内部类型对应的对象。</returns>
		public sealed override Complex ConstPI()
		{
			return Math.PI;
		}
		#endregion
		#region Parse

		/// <summary>
		/// 获取一个值，指示对象是否支持解析。
		/// </summary>
		public override bool IsParseDefined
		{
			get { return true; }
		}

		/// <summary>
		/// 尝试将给定的字符串数据转换为当前对象的内部类型。
		/// </summary>
		/// <param name="s">字符串数据。</param>
		/// <param name="format">用于解析字符串数据的格式。</param>
		/// <param name="result">转换获得的对象。有可能是一个无效数据。</param>
		/// <returns>如果转换成功则为 true；否则 false。</returns>
		/// <exception cref="ArgumentNullException"><paramref name="s"/> 为空引用。</exception>
		public override bool TryParse(string s, NumberFormat format, out Complex result)
		{
			var info = OperationInfo.Info<double>();
			double re, im;
			// Parsing goes through the double-part parser with the double operation info. On
			// failure the result is default(Complex), which is zero.
			if (OperationInfoComplex<double>.TryParse(s, format, info, out re, out im))
			{
				result = new Complex(re, im);
				return true;
			}
			result = default(Complex);
			return false;
		}
		#endregion
		#region ToString

		/// <summary>
		/// 获取用于输出此对象的格式信息。
		/// </summary>
		/// <returns></returns>
		public override NumberFormat OutputFormat
		{
			//默认的格式。
			get { return NumberFormats.DefaultDouble; }
		}

		/// <summary>
		/// 转换为字符串表示形式。
		/// </summary>
		/// <param name="value">要转换的对象。a valid or invalid number for current type.</param>
		/// <param name="format">格式信息。</param>
		/// <returns>value 的字符串表示形式。</returns>
		public override string ToString(Complex value, NumberFormat format)
		{
			var info = OperationInfo.Info<double>();
			// Both parts are written with the double operation info, the same one TryParse reads
			// with.
			return OperationInfoComplex<double>.ToString(value.Real, value.Imaginary, format, info);
		}
		#endregion
		#endregion
		#region Virtual>ComplexFactory>Number

		/// <summary>
		/// 获取复数实数部分的值。
		/// </summary>
		/// <param name="complex">复数值。</param>
		/// <returns>复数实数部分的值。</returns>
		public sealed override double Real(Complex complex)
		{
			return complex.Real;
		}

		/// <summary>
		/// 获取复数虚数部分的值。
		/// </summary>
		/// <param name="complex">复数值。</param>
		/// <returns>复数虚数部分的值。</returns>
		public sealed override double Imaginary(Complex complex)
		{
			return complex.Imaginary;
		}

		/// <summary>
		/// 获取复数的模。
		/// </summary>
		/// <param name="complex">复数值。</param>
		/// <returns>复数的模。</returns>
		public sealed override double Magnitude(Complex complex)
		{
			return complex.Magnitude;
		}

		/// <summary>
		/// 获取复数的相角。
		/// </summary>
		/// <param name="complex">复数值。</param>
		/// <returns>复数的相角。</returns>
		public sealed override double Phase(Complex complex)
		{
			return complex.Phase;
		}

		/// <summary>
		/// 使用指定的实数部分和虚数部分初始化复数类的新实例。
		/// </summary>
		/// <param name="real">复数的实数部分。</param>
		/// <param name="imaginary">复数的虚数部分。</param>
		/// <returns>一个复数，它的实数部分是 real 参数的值，虚数部分是 imaginary 参数的值。</returns>
		public sealed override Complex FromParts(double real, double imaginary)
		{
			return new Complex(real, imaginary);
		}

		/// <summary>
		/// 平面直角坐标系下，从一对极坐标中得出一个新的 Complex 值。
		/// </summary>
		/// <param name="magnitude">从原点到复数平面上点的距离。</param>
		/// <param name="phase">从正实轴到原点和 Complex 值所代表点之间的线段在复平面内沿逆时针方向所成的角度，以弧度为单位。</param>
		/// <returns>一个 Complex 对象，可由 magnitude 和 phase 两个参数表示。</returns>
		public sealed override Complex FromPolarCoordinates(double magnitude, double phase)
		{
			return Complex.FromPolarCoordinates(magnitude, phase);
		}
		#endregion
		#region SetFunc
		/// <summary>
		/// 按照类型分别设置关联的二元函数指针。
		/// </summary>
		protected override void SetFunc
			(
				ref Func<Complex, Complex, Complex> add,
				ref Func<Complex, Complex, Complex> subtract,
				ref Func<Complex, Complex, Complex> multiply,
				ref Func<Complex, Complex, Complex> divide,
				ref Func<Complex, Complex, Complex> modulo,
				ref Func<Complex, Complex, Complex> power,
				ref Func<Complex, Complex, Complex> log,
				ref Func<Complex, Complex, Complex> and,
				ref Func<Complex, Complex, Complex> or,
				ref Func<Complex, Complex, Complex> exclusiveOr,
				ref Func<Complex, Complex, bool> andAlso,
				ref Func<Complex, Complex, bool> orElse,
				ref Func<Complex, int, Complex> leftShift,
				ref Func<Complex, int, Complex> rightShift,
				ref Func<Complex, int, Complex> pow
			)
		{
			// Slots not assigned here keep whatever value they were passed in with. For Complex
			// this leaves modulo, power, log, the bitwise and the shift operations that way.
			add = Complex.Add;
			subtract = Complex.Subtract;
			multiply = Complex.Multiply;
			divide = Complex.Divide;
		}

		/// <summary>
		/// 按照类型分别设置关联的二元函数指针。
		/// </summary>
		protected override void SetFunc
			(
				ref Func<Complex, Complex> negate,
				ref Func<Complex, Complex> not,
				ref Func<Complex, Complex> onesComplement,
				ref Func<Complex, Complex> reciprocal,
				ref Func<Complex, Complex> abs,
				ref Func<Complex, Complex> sqrt,
				ref Func<Complex, Complex> exp,
				ref Func<Complex, Complex> ln
			)
		{
			negate = Complex.Negate;
			reciprocal = Complex.Reciprocal;
			abs = Function.Abs;
			sqrt = Complex.Sqrt;
			exp = Complex.Exp;
			ln = Complex.Log;
		}

		/// <summary>
		/// 按照类型分别设置关联的二元函数指针。
		/// </summary>
		protected override void SetFunc
			(
				ref Func<Complex, Complex> sin,
				ref Func<Complex, Complex> cos,
				ref Func<Complex, Complex> tan,
				ref Func<Complex, Complex> asin,
				ref Func<Complex, Complex> acos,
				ref Func<Complex, Complex> atan,
				ref Func<Complex, Complex> sinh,
				ref Func<Complex, Complex> cosh,
				ref Func<Complex, Complex> tanh
			)
		{
			sin = Complex.Sin;
			cos = Complex.Cos;
			tan = Complex.Tan;
			asin = Complex.Asin;
			acos = Complex.Acos;
			atan = Complex.Atan;
			sinh = Complex.Sinh;
			cosh = Complex.Cosh;
			tanh = Complex.Tanh;
		}
		#endregion
		#region Interface : IComplexConverter<Complex, Complex>
		/// <summary>
		/// These members serve the Cast converter, where each part is itself a Complex, and forward
		/// to the base class helpers.
		/// </summary>
		Complex IComplexConverter<Complex, Complex>.Real(Complex complex)
		{
			return base.ComplexReal(complex);
		}
		Complex IComplexConverter<Complex, Complex>.Imaginary(Complex complex)
		{
			return base.ComplexImaginary(complex);
		}
		Complex IComplexConverter<Complex, Complex>.Magnitude(Complex complex)
		{
			return base.ComplexMagnitude(complex);
		}
		Complex IComplexConverter<Complex, Complex>.Phase(Complex complex)
		{
			return base.ComplexPhase(complex);
		}
		Complex IComplexConverter<Complex, Complex>.FromParts(Complex real, Complex imaginary)
		{
			return base.ComplexFromParts(real, imaginary);
		}
		Complex IComplexConverter<Complex, Complex>.FromPolarCoordinates(Complex magnitude, Complex phase)
		{
			return base.ComplexFromPolarCoordinates(magnitude, phase);
		}
		#endregion
		#endregion
	}
}
