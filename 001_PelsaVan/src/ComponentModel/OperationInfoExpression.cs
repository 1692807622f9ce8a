/*
 * Implements the OperationInfo operations for expression trees. Comparison and equality defer to
 * Expression2, and printing uses Expression2 with one format setting shared by the whole process.
 * A value is valid when it is non-null, and the invalid constant is null. Parsing is available
 * only when T qualifies as a generic lambda expression type with a single delegate argument: a
 * CSharpFunctionCompiler created once in the static constructor compiles the text, and TryParse
 * runs the resulting function to obtain the expression. The non-generic OperationInfoExpression
 * fixes T to Expression, owns the shared format setting, builds Int32 and Double constants, and
 * fills the arithmetic, bitwise and trigonometric delegate slots from Expression2 helpers or
 * Expression factories.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using PelsaVan.Linq;
using PelsaVan.Linq.Expressions;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.ComponentModel;
using PelsaVan.Collections.Generic;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	public partial class OperationInfoExpression<T> : OperationInfo<T>
		where T : Expression
	{
		/// <summary>
		/// Built once per closed type T and shared by every TryParse call for that T; when it stays
		/// null, IsParseDefined is false and TryParse returns false without touching the text.
		/// </summary>
		private static readonly CSharpFunctionCompiler<T> __copiler;
		private static readonly Type __lambda_type;

		/// <summary>
		/// 使用泛型表達式之型態參數初始化 <see cref="OperationInfoExpression{T}"/> 類別之靜態成員。
		/// </summary>
		static OperationInfoExpression()
		{
			// Both fields start null and are assigned together only when both checks below pass,
			// so either both are set or neither is.
			__copiler = null;
			__lambda_type = null;
			var tt = typeof(T);

			// T must pass Inherits against LambdaExpression and be generic, and its single generic
			// argument must pass Inherits against Delegate; the non-generic subclass uses plain
			// Expression, whose IsGenericType is false, so it gets no parser.
			if (tt.Inherits(typeof(LambdaExpression)) && tt.IsGenericType)
			{
				var tps = tt.GetGenericArguments();
				if (tps.Length == 1 && tps[0].Inherits(typeof(Delegate)))
				{
					__lambda_type = tps[0];
					__copiler = new CSharpFunctionCompiler<T>((string)null, CompilerOptions.CompoundSimple, "MethodClass", "MethodFunction");
				}
			}
		}

		/// <summary>取得此資訊接口據以檢查變數是否具有大小差異之法則。</summary>
		/// <param name="x">第一個來源變數。</param>
		/// <param name="y">第二個來源變數。</param>
		/// <returns>
		/// 小於零：若代表第一個來源變數之變數被判定為小於代表第二個來源變數之變數。
		/// 等於零：若代表第一個來源變數之變數被判定為等於代表第二個來源變數之變數。
		/// 大於零：若代表第一個來源變數之變數被判定為大於代表第二個來源變數之變數。
		/// </returns>
		public sealed override Int32 Compare(T x, T y)
		{
			return Expression2.Compare(x, y);
		}
		public sealed override Boolean Equals(T x, T y)
		{
			return Expression2.Equals(x, y);
		}
		public sealed override String ToString(T value, NumberFormat format)
		{
			// The format argument is not used: output follows the static
			// OperationInfoExpression.ExpressionFormats, which is shared by every T and starts as
			// CompoundCodeStyle.
			return Expression2.ToProgrammingCodetionText(value, OperationInfoExpression.ExpressionFormats);

		}

		public sealed override Boolean IsParseDefined
		{
			get { return __copiler != null; } 
		}
		public sealed override Boolean TryParse(String s, NumberFormat format, out T result)
		{
			if (__copiler != null)
			{
				// A null compile result counts as failure; otherwise the compiled function is
				// invoked once, and the expression it returns becomes the result.
				var res = __copiler.CompileFunction(s, true, null);
				if (res != null)
				{
					result = res.Invoke();
					return true;
				}
			}
			// T is a reference type, so every failure leaves result null, the same value that
			// ConstInvalid returns and IsValid rejects.
			result = default(T);
			return false;
		}
		public sealed override T ConstInvalid()
		{
			return default(T);
		}
		public sealed override Boolean IsValid(T value)
		{
			return !(Object.ReferenceEquals(value, null));
		}
		public sealed override Int32 GetHashCode(T obj)
		{
			return base.GetHashCode(obj);
		}
		public sealed override String ToString()
		{
			return base.ToString();
		}
		public sealed override bool IsSameValue(T value, int compareValue)
		{
			var constant = (value as ConstantExpression);
			// Only a ConstantExpression whose boxed value is an Int32 equal to compareValue
			// matches, because Int32.Equals(object) is false for any other type: Constant(1)
			// matches 1, Constant(1.0) does not, and any non-constant node gives false.
			return constant != null && compareValue.Equals(constant.Value);
		}
	}
	/// <summary>
	/// 表示允許匹配與配對之運算之資訊接口。
	/// </summary>
	public partial class OperationInfoExpression : OperationInfoExpression<Expression>
	{
		/// <summary>
		/// Static, so changing it through the property changes how every
		/// OperationInfoExpression&lt;T&gt; prints, whatever its T.
		/// </summary>
		private static ExpressionFormats _ex_format;

		public static ExpressionFormats ExpressionFormats { get { return _ex_format; } set { _ex_format = value; } }

		static OperationInfoExpression()
		{
			_ex_format = ExpressionFormats.CompoundCodeStyle;
		}


		/// <summary>將提供之數值轉為此 Expression 型態執行個體。</summary>
		/// <param name="value">要輸出之數值內容。</param>
		/// <returns>一個經由設定數值所建構之常數型態表達式。</returns>
		public override Expression ConstInt(Int32 value)
		{
			// The constant is typed Int32; for example, ConstInt(2) yields a node for which
			// IsSameValue(node, 2) is true.
			return Expression.Constant(value);
		}
		/// <summary>將提供之實質數值轉為此 Expression 型態執行個體。</summary>
		/// <param name="value">要輸出之數值內容。</param>
		/// <returns>一個經由設定數值所建構之常數型態表達式。</returns>
		public override Expression ConstReal(Double value)
		{
			// The constant is typed Double, so it does not match through IsSameValue, and
			// combining it with an Int32 constant through Expression.Modulo throws
			// InvalidOperationException because no modulo operator is defined for that pair of
			// operand types.
			return Expression.Constant(value);
		}

		/// <summary>
		/// 初始化數學中常使用之公式運算函數。
		/// </summary>
		protected override void SetFunc(
			ref Func<Expression, Expression, Expression> add,
			ref Func<Expression, Expression, Expression> subtract,
			ref Func<Expression, Expression, Expression> multiply,
			ref Func<Expression, Expression, Expression> divide,
			ref Func<Expression, Expression, Expression> modulo,
			ref Func<Expression, Expression, Expression> power,
			ref Func<Expression, Expression, Expression> log,
			ref Func<Expression, Expression, Expression> and,
			ref Func<Expression, Expression, Expression> or,
			ref Func<Expression, Expression, Expression> exclusiveOr,
			ref Func<Expression, Expression, Boolean> andAlso,
			ref Func<Expression, Expression, Boolean> orElse,
			ref Func<Expression, Int32, Expression> leftShift,
			ref Func<Expression, Int32, Expression> rightShift,
			ref Func<Expression, Int32, Expression> pow)
		{
			// Slots are filled through ref. Arithmetic, power, pow and logarithm go to Expression2
			// helpers, while modulo and the bitwise slots use Expression factories directly, and
			// those throw InvalidOperationException when the operand types define no such
			// operator.
			add = Expression2.Add;
			subtract = Expression2.Subtract;
			multiply = Expression2.Multiply;
			divide = Expression2.Divide;
			modulo = Expression.Modulo;
			power = Expression2.Power;
			pow = Expression2.Pow;
			log = Expression2.Log;

			// bitwise (32 bit integer or boolean)
			and = Expression.And;
			or = Expression.Or;
			exclusiveOr = Expression.ExclusiveOr;
		}
		/// <summary>
		/// 初始化數學中常使用之公式運算函數。
		/// </summary>
		protected override void SetFunc(
			ref Func<Expression, Expression> negate,
			ref Func<Expression, Expression> not,
			ref Func<Expression, Expression> onesComplement,
			ref Func<Expression, Expression> reciprocal,
			ref Func<Expression, Expression> abs,
			ref Func<Expression, Expression> sqrt,
			ref Func<Expression, Expression> exp,
			ref Func<Expression, Expression> ln)
		{
			// single
			negate = Expression2.Negate;
			exp = Expression2.Exp;
			ln = Expression2.Ln;

			// bitwise (32 bit integer or boolean)
			not = Expression.Not;
			// Expression.Not is logical negation for bool operands and bitwise complement for
			// integral ones, while OnesComplement is the bitwise complement of an integral
			// operand.
			onesComplement = Expression.OnesComplement;
		}
		/// <summary>
		/// 初始化數學中常使用之三角運算函數。
		/// </summary>
		protected override void SetFunc(
			ref Func<Expression, Expression> sin,
			ref Func<Expression, Expression> cos,
			ref Func<Expression, Expression> tan,
			ref Func<Expression, Expression> asin,
			ref Func<Expression, Expression> acos,
			ref Func<Expression, Expression> atan,
			ref Func<Expression, Expression> sinh,
			ref Func<Expression, Expression> cosh,
			ref Func<Expression, Expression> tanh)
		{
			sin = Expression2.Sin;
			cos = Expression2.Cos;
			tan = Expression2.Tan;
		}
	}
}
