using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Linq.Expressions
{
	/// <summary>
	/// The extented method collections of <see cref="Expression"/> and it's derived types.
	/// </summary>
	public static partial class Expression2
	{
		#region Hide Object Standard Methods

		/// <summary>
		/// Check is both references are equals.
		/// </summary>
		/// <param name="objA">First of two values to compare or <see langword="null"/>.</param>
		/// <param name="objB">Second of two values to compare or <see langword="null"/>.</param>
		/// <returns><see langword="true"/> if the objects are considered equal; otherwise, <see langword="false"/>. 
		/// If both <paramref name="objA"/> and <paramref name="objB"/> are null, the method returns <see langword="true"/>.
		/// </returns>
		/// <remarks>
		/// This method hides an ordinal Equals(object,object) because 
		/// it is not use for improvement of a readability to this library.
		/// </remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		/// <summary>
		/// Check is both references are same instance.
		/// </summary>
		/// <param name="objA">The first object to compare or <see langword="null"/>.</param>
		/// <param name="objB">The second object to compare or <see langword="null"/>.</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="objA"/> is the same instance as <paramref name="objB"/> 
		/// or if both are null; otherwise, <see langword="false"/>.
		/// </returns>
		/// <remarks>
		/// This method hides an ordinal ReferenceEquals(object,object) because 
		/// it is not use for improvement of a readability to this library.
		/// </remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}
		#endregion

		#region Constant

		/// <summary>
		/// Force to a constant.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		/// <param name="value">The constant value.</param>
		/// <returns>This value.</returns>
		public static T Const<T>(this T value)
		{
			return value;
		}

		/// <summary>
		/// Replace the constant expression a compiling to.
		/// Whole expression that is not a <see cref="ParameterExpression"/> is replaced by <see cref="ConstantExpression"/>.
		/// </summary>
		/// <param name="ex">The original <see cref="Expression"/>.</param>
		/// <returns>The replaced <see cref="Expression"/>.</returns>
		public static TExpression ReplaceConst<TExpression>(this TExpression ex) where TExpression : Expression
		{
			var result = new ExpressionVisitConstReplacer().Visit(ex) as TExpression ?? ex;

			return result;
		}

		/// <summary>
		/// Replace the operation.
		/// </summary>
		/// <param name="ex">The original <see cref="Expression"/>.</param>
		/// <returns>Replaced <see cref="Expression"/>.</returns>
		public static TExpression ReplaceOperation<TExpression>(this TExpression ex) where TExpression : Expression
		{
			var result = new ExpressionVisitOperationReplacer().Visit(ex) as TExpression ?? ex;

			return result;
		}

		/// <summary>
		/// Gets a converter of type <paramref name="from"/> to type <paramref name="to"/>.
		/// </summary>
		/// <param name="from">The source type.</param>
		/// <param name="to">The destination type.</param>
		public static LambdaExpression GetConverterTo(this System.Type from, System.Type to)
		{
			Checker.NotNull(from);
			Checker.ArgumentNotNull(to);

			// Stays null until one of the strategies below succeeds; each later strategy runs only
			// while it is still null, so the order fixes which conversion wins.
			Expression conversion = null;
			var param = Expression.Parameter(from, "from");

			// Parsing from a string is tried first, but only for destination types that
			// OperationInfo reports as parseable; otherwise the plain cast further down is
			// attempted.
			if (from == typeof(string))
			{
				if (OperationInfo.IsParseDefined(to))
				{
					object info = OperationInfo.Info(to);
					System.Type infoType = OperationInfo.InfoType(to);

					// 要求: new OperationInfo.ToValue(string, null) を OperationInfo<T>.Info(of type set of InfoType).ToValue<T>(string,NumberFormat) に変換　
					var oneMethod = ModuleInfo.GetMethod(() => OperationInfo<object>.Info.ToValue("", null));
					// The method found through the object-typed template is rebound to the
					// destination type, so the call resolves to the parser declared for that type.
					var specificMethod = oneMethod.ChangeDeclaringGenerics(to);

					// invoke
					conversion = Expression.Call(Expression.Constant(info, infoType), specificMethod, param, Expression.Constant(null, typeof(NumberFormat)));
				}
			}
			else if (to == typeof(string))
			{
				object info = OperationInfo.Info(from);
				System.Type infoType = OperationInfo.InfoType(from);

				if (info != null && infoType != null)
				{
					// 要求: new OperationInfo.ToString(object, null) を OperationInfo<T>.Info(of type set of InfoType).ToString<T>(T,NumberFormat) に変換　
					var oneMethod = ModuleInfo.GetMethod(() => OperationInfo<object>.Info.ToString(null, null));
					var specificMethod = oneMethod.ChangeDeclaringGenerics(from);

					// invoke with the info's OutputFormat, because ToString rejects a null format
					conversion = Expression.Call(Expression.Constant(info, infoType), specificMethod, param, Expression.Property(Expression.Constant(info, infoType), "OutputFormat"));
				}
			}

			// A direct cast through Expression.Convert is the second strategy; when no conversion
			// operator exists it throws InvalidOperationException, which is swallowed so the next
			// strategy can still run.
			if (conversion == null)
			{
				try
				{
					conversion = Expression.Convert(param, to);
				}
				catch (InvalidOperationException)
				{
				}
			}

			// Last strategy: a two-step conversion through a type that the source converts to
			// explicitly and the destination converts from implicitly; the first such type in the
			// destination's implicit list is chosen.
			if (conversion == null)
			{
				// get convertible types via explicitly cast.
				var mid_types = TypeInference.ToArrayCast<System.Type>(from.GetExplicitTypes());
				// finding implicit casting to
				var common_type = to.GetImplicitTypes().Where(mid_type => mid_types.Contains(mid_type)).FirstOrDefault();

				if (common_type != null)
				{
					// Each step recurses into GetConverterTo for one leg of the route, so both
					// legs must themselves be convertible or the recursion returns null.
					var convertToMid = from.GetConverterTo(common_type);
					var convertFromMid = common_type.GetConverterTo(to);

					// The second leg's parameter is replaced by the first leg's body, then the
					// first leg's parameter by this method's own parameter, giving a single body
					// over one parameter.
					conversion = convertFromMid.Body.Replace(convertFromMid.Parameters.First(), convertToMid.Body).
						Replace(convertToMid.Parameters.First(), param);
				}
			}

			// The lambda is typed Func<from, to>; when every strategy failed the result is null
			// instead of an exception.
			var lambda = conversion != null ? Expression.Lambda(typeof(Func<object, object>).ChangeGenerics(from, to), conversion, param) : null;

			return lambda;
		}

		/// <summary>
		/// Represents a recursive function by using the information written in recursiveDefinition.
		/// The result is an <see cref="Expression"/> that includes call to the recursive function that compiled as a 
		/// <see cref="Func{T, TResult}"/>.
		/// </summary>
		/// <typeparam name="TFunc">The type of the <see cref="Func{T, TResult}"/>.</typeparam>
		/// <param name="recursiveDefinition">The expression to tuple an expression that calls recursive function and a recursive function.</param>
		/// <returns>The tuple of the <see cref="Func{T, TResult}"/> to call itself, the <see cref="Expression"/> to call that function, and the <see cref="Func{T, TResult}"/> to tail called itself.</returns>
		/// <example>
		/// Defaine the factorial.
		/// <code>
		/// var factorial=new Func&lt;int,int>(value=>value==0?1:value*factorial(value-1).RecursiveTuple().Item3(1));
		/// // or
		/// int fact=1;
		/// var factorial=new Func&lt;int,int>(value=>value==0?fact:(fact*=value,value-1));
		/// </code>
		/// </example>
		public static Tuple<TFunc, Expression<TFunc>, ParameterExpression> RecursiveTuple<TFunc>(this Expression<Func<TFunc, Expression<TFunc>>> recursiveDefinition, bool tailCall = false) where TFunc : class
		{
			// TFunc must be a delegate type because the updated definition is compiled into a
			// TFunc below.
			Checker.ArgumentNotNull(recursiveDefinition);
			Checker.ArgumentTrue(typeof(TFunc).Inherits(typeof(Delegate)));

			// Captured values are folded into constants first so the definition carries no closure
			// over outer locals.
			recursiveDefinition = ReplaceConst(recursiveDefinition);

			// This local is captured by the expression built on the next line, so assigning it
			// after compiling lets the compiled body call itself.
			TFunc recursion = default(TFunc);

			var funcExpression = TypeInference.Expression(() => recursion).Body;
			var recursionArgument = recursiveDefinition.Parameters[0];
			// The definition body is expected to be a unary node, a Quote or Convert, wrapping the
			// inner lambda; any other body shape makes outerAsUnary null and the next line throws.
			var outerAsUnary = recursiveDefinition.Body as UnaryExpression;
			var definedExpression = outerAsUnary.Operand as Expression<TFunc>;

			if (tailCall)
			{
				// Tail-call rewriting runs before the recursion parameter is replaced, so it still
				// sees calls made through the recursion argument.
				definedExpression = ExpressionVisitTailCall.VisitStart(definedExpression, recursionArgument, recursionArgument.Name) as Expression<TFunc>;
			}

			// Each use of the recursion argument is swapped for a read of the captured local, so a
			// recursive call reaches whatever delegate that local holds when it runs.
			var recursionUpdator = Expression.Lambda<TFunc>(definedExpression.Body.Replace(recursionArgument, funcExpression), recursionArgument.Name, definedExpression.Parameters);
			// The compiled delegate is stored into the captured local, which closes the
			// self-reference: for a factorial, f(3) calls f(2) through this same delegate.
			recursion = recursionUpdator.Compile();

			return Tuple.Create(recursion, definedExpression, recursionArgument);
		}
		#endregion

		#region Convert String to Operation

		/// <summary>
		/// Convert a value of the <see cref="ExpressionType"/> to <see cref="FuncBits"/>
		/// </summary>
		/// <param name="expression">The expression to convert.</param>
		/// <returns>The converted <see cref="FuncBits"/> value.</returns>
		public static FundamentalFunction ToFundamentalFunction(this Expression expression)
		{
			// A direct cast, so a node whose member is not a MethodInfo, for example a field
			// access, throws InvalidCastException here.
			var method = (MethodInfo)expression.GetMember();
			var funcFromMethod = method.ToFundamentalFunction();
			var funcFromNode = expression.NodeType.ToFundamentalFunction();

			// The method mapping wins when only it matches; when both mappings match, the node
			// mapping is kept only if it has the same operand shape as the method.
			if (funcFromMethod != FundamentalFunction.ReturnAsItIs)
			{
				if (funcFromNode != FundamentalFunction.ReturnAsItIs)
				{
					// A mismatch such as a binary node bound to a unary method is reported as
					// ReturnAsItIs instead of picking either side.
					if (funcFromNode.ToOprationClassType() != method.ToOprationClassType())
						return FundamentalFunction.ReturnAsItIs;

					return funcFromNode;
				}

				return funcFromMethod;
			}

			return funcFromNode;
		}

		/// <summary>
		/// Convert a value of the <see cref="ExpressionType"/> to <see cref="FuncBits"/>
		/// </summary>
		/// <param name="operation">The value of <see cref="ExpressionType"/> to convert them.</param>
		/// <returns>The converted <see cref="FuncBits"/> value.</returns>
		public static FundamentalFunction ToFundamentalFunction(this ExpressionType operation)
		{
			// Compound-assignment, checked and increment-assign forms all collapse onto their base
			// operation; the assignment part is not represented in the result.
			switch (operation)
			{
				// Add: with Assign
				case ExpressionType.Add:
				case ExpressionType.AddChecked:
				case ExpressionType.AddAssign:
				case ExpressionType.AddAssignChecked:
					return FundamentalFunction.Add;
				// Subtract: with Assign
				case ExpressionType.Subtract:
				case ExpressionType.SubtractChecked:
				case ExpressionType.SubtractAssign:
				case ExpressionType.SubtractAssignChecked:
					return FundamentalFunction.Subtract;
				// Multiply: with Assign
				case ExpressionType.Multiply:
				case ExpressionType.MultiplyChecked:
				case ExpressionType.MultiplyAssign:
				case ExpressionType.MultiplyAssignChecked:
					return FundamentalFunction.Multiply;
				// Divide: with Assign
				case ExpressionType.Divide:
				case ExpressionType.DivideAssign:
					return FundamentalFunction.Divide;
				// Modulo: with Assign
				case ExpressionType.Modulo:
				case ExpressionType.ModuloAssign:
					return FundamentalFunction.Modulo;
				// Power: with Assign
				case ExpressionType.Power:
				case ExpressionType.PowerAssign:
					return FundamentalFunction.Power;
				// Coalesce
				case ExpressionType.Coalesce:
					return FundamentalFunction.Coalesce;
				// UnaryOperators:
				case ExpressionType.UnaryPlus:
					return FundamentalFunction.UnaryPlus;
				case ExpressionType.Negate:
				case ExpressionType.NegateChecked:
					return FundamentalFunction.Negate;
				case ExpressionType.OnesComplement:
					return FundamentalFunction.OnesComplement;
				case ExpressionType.Not:
					return FundamentalFunction.Not;
				// BitwiseOperators: with Assign
				case ExpressionType.And:
				case ExpressionType.AndAssign:
					return FundamentalFunction.And;
				case ExpressionType.Or:
				case ExpressionType.OrAssign:
					return FundamentalFunction.Or;
				case ExpressionType.ExclusiveOr:
				case ExpressionType.ExclusiveOrAssign:
					return FundamentalFunction.ExclusiveOr;
				// BooleanOperators:
				case ExpressionType.AndAlso:
					return FundamentalFunction.AndAlso;
				case ExpressionType.OrElse:
					return FundamentalFunction.OrElse;
				// EqualOperators:
				case ExpressionType.Equal:
					return FundamentalFunction.Equal;
				case ExpressionType.NotEqual:
					return FundamentalFunction.NotEqual;
				// NotEqualOperators:
				case ExpressionType.GreaterThan:
					return FundamentalFunction.GreaterThan;
				case ExpressionType.GreaterThanOrEqual:
					return FundamentalFunction.GreaterThanOrEqual;
				case ExpressionType.LessThan:
					return FundamentalFunction.LessThan;
				case ExpressionType.LessThanOrEqual:
					return FundamentalFunction.LessThanOrEqual;
				// ShiftOperators: with Assign
				case ExpressionType.LeftShift:
				case ExpressionType.LeftShiftAssign:
					return FundamentalFunction.LeftShift;
				case ExpressionType.RightShift:
				case ExpressionType.RightShiftAssign:
					return FundamentalFunction.RightShift;
				// IncrementOperators:
				case ExpressionType.Increment:
				case ExpressionType.PreIncrementAssign:
				case ExpressionType.PostIncrementAssign:
					return FundamentalFunction.Increment;
				// DecrementOperators:
				case ExpressionType.Decrement:
				case ExpressionType.PreDecrementAssign:
				case ExpressionType.PostDecrementAssign:
					return FundamentalFunction.Decrement;
				// Default:
				case ExpressionType.Default:
					return FundamentalFunction.Default;
				// Any node type not listed, for example Call or Convert, maps to ReturnAsItIs.
				default:
					return FundamentalFunction.ReturnAsItIs;
			}
		}

		/// <summary>
		/// Converts to instance of <see cref="FuncBits"/>.
		/// </summary>
		/// <param name="operationMethod">
		/// The name of operation to detect it.
		/// </param>
		/// <returns>
		/// The <see cref="FuncBits"/> value that suited for the name.
		/// When it is not suited for any one, return 0.
		/// </returns>
		/// <remarks>
		/// When word length overs two, will not concern a difference between upper-case and lower-case.
		/// And will ignore '_'.
		/// 
		/// Examples following;
		/// <para><c>"add"</c>, <c>"Add"</c>, <c>"AddChecked"</c> are ＞ 
		/// <see cref="FuncBits.Add"/></para>
		/// <para><c>"Negate"</c>, <c>"NegateChecked"</c> are ＞ <see cref="FuncBits.Negate"/></para>
		/// <para><c>"SquareRoot"</c>, <c>"Sqrt"</c> are ＞ <see cref="FuncBits.Sqrt"/></para>
		/// </remarks>
		public static FundamentalFunction ToFundamentalFunction(this MethodInfo operationMethod)
		{
			// The method's parameter and return shape decides which group of functions it may
			// match; instance methods and unsupported shapes yield no predicate and end the search
			// at once.
			var typecheck = operationMethod.ToOprationClassType().GetFuncIsMatchedFunction();

			if (typecheck == null)
				return FundamentalFunction.ReturnAsItIs;

			// Only the method name is lowered; each key is lowered and stripped of '_' below,
			// which makes matching case-insensitive and indifferent to underscores in the keys.
			string check_name = operationMethod.Name.ToLower();

			// A key matches when it appears inside the name and the name is shorter than twice the
			// key. For the key "Add" (3 letters), "AddChecked" (10 letters) fails, since 10 is not
			// under 6, while "add" passes. A one-argument "Log" is the natural logarithm and takes
			// the Log key.
			var result = OperationInfo.FundamentalFunctionList.Where(pair => (typecheck.Invoke(pair.Value) || check_name == "log" && typecheck.Invoke(FundamentalFunction.Ln)) &&
				check_name.Length < pair.Key.Length * 2 &&
				check_name.Contains(pair.Key.ToLower().Replace("_", ""))).MaxBy<KeyValuePair<string, FundamentalFunction>, int>(pair => pair.Key.Length).
				SelectValue().FirstOrDefault(FundamentalFunction.ReturnAsItIs);

			return result;
		}

		/// <summary>
		/// Obtain a function to be checked in <see cref="Predicate{FundamentalFunction}"/> you assign.
		/// </summary>
		/// <param name="type">The of the operation-type <see cref="FundamentalFunction"/>.</param>
		/// <returns>The function to test a <see cref="FundamentalFunction"/> satified the condition.</returns>
		private static Predicate<FundamentalFunction> GetFuncIsMatchedFunction(this OperationClassType type)
		{
			switch (type)
			{
				case OperationClassType.Unary:
					return OperationInfoConverter.IsUnary;
				case OperationClassType.Binary:
					return OperationInfoConverter.IsBinary;
				case OperationClassType.BinaryBoolean:
					return OperationInfoConverter.IsBinaryBoolean;
				case OperationClassType.BinaryInt:
					return OperationInfoConverter.IsBinaryInt;
				case OperationClassType.Default:
					// A method with no parameters matches only FundamentalFunction.Default.
					return value => value == FundamentalFunction.Default;
				// Undefined shapes yield null, which callers read as "no possible match".
				default:
					return null;
			}
		}
		#endregion

		#region Converting Operation to Evaluation

		/// <summary>
		/// Converts to instance of <see cref="ExpressionType"/>.
		/// </summary>
		/// <param name="operation">The operation.</param>
		/// <returns>The converted <see cref="ExpressionType"/>.</returns>
		public static ExpressionType ToExpressionType(this FundamentalFunction operation)
		{
			// Pow and Power share the Power node; Default and Zero both map to a Default node.
			switch (operation)
			{
				case FundamentalFunction.Add:
					return ExpressionType.Add;
				case FundamentalFunction.Subtract:
					return ExpressionType.Subtract;
				case FundamentalFunction.Multiply:
					return ExpressionType.Multiply;
				case FundamentalFunction.Divide:
					return ExpressionType.Divide;
				case FundamentalFunction.Modulo:
					return ExpressionType.Modulo;
				case FundamentalFunction.Pow:
				case FundamentalFunction.Power:
					return ExpressionType.Power;
				case FundamentalFunction.Coalesce:
					return ExpressionType.Coalesce;
				case FundamentalFunction.And:
					return ExpressionType.And;
				case FundamentalFunction.Or:
					return ExpressionType.Or;
				case FundamentalFunction.ExclusiveOr:
					return ExpressionType.ExclusiveOr;
				case FundamentalFunction.AndAlso:
					return ExpressionType.AndAlso;
				case FundamentalFunction.OrElse:
					return ExpressionType.OrElse;
				case FundamentalFunction.Equal:
					return ExpressionType.Equal;
				case FundamentalFunction.NotEqual:
					return ExpressionType.NotEqual;
				case FundamentalFunction.GreaterThan:
					return ExpressionType.GreaterThan;
				case FundamentalFunction.GreaterThanOrEqual:
					return ExpressionType.GreaterThanOrEqual;
				case FundamentalFunction.LessThan:
					return ExpressionType.LessThan;
				case FundamentalFunction.LessThanOrEqual:
					return ExpressionType.LessThanOrEqual;
				case FundamentalFunction.LeftShift:
					return ExpressionType.LeftShift;
				case FundamentalFunction.RightShift:
					return ExpressionType.RightShift;
				case FundamentalFunction.UnaryPlus:
					return ExpressionType.UnaryPlus;
				case FundamentalFunction.Negate:
					return ExpressionType.Negate;
				case FundamentalFunction.OnesComplement:
					return ExpressionType.OnesComplement;
				case FundamentalFunction.Not:
					return ExpressionType.Not;
				case FundamentalFunction.Increment:
					return ExpressionType.Increment;
				case FundamentalFunction.Decrement:
					return ExpressionType.Decrement;
				case FundamentalFunction.Default:
				case FundamentalFunction.Zero:
					return ExpressionType.Default;
				// Functions with no node type of their own are expressed as method calls.
				case FundamentalFunction.Abs:
				case FundamentalFunction.Square:
				case FundamentalFunction.Sqrt:
				case FundamentalFunction.Exp:
				case FundamentalFunction.Ln:
				case FundamentalFunction.Reciprocal:
				case FundamentalFunction.ErrorToZero:
				case FundamentalFunction.Sin:
				case FundamentalFunction.Cos:
				case FundamentalFunction.Tan:
				case FundamentalFunction.Asin:
				case FundamentalFunction.Acos:
				case FundamentalFunction.Atan:
				case FundamentalFunction.Sinh:
				case FundamentalFunction.Cosh:
				case FundamentalFunction.Tanh:
				case FundamentalFunction.Magnitude:
				case FundamentalFunction.Phase:
				case FundamentalFunction.Real:
				case FundamentalFunction.Imaginary:
				case FundamentalFunction.Conjugate:
				case FundamentalFunction.Log:
					return ExpressionType.Call;
				// Anything left over maps to Extension, the node type for custom nodes.
				default:
					return ExpressionType.Extension;
			}
		}

		/// <summary>
		/// Gets the priority of nothing parenthesis.
		/// </summary>
		/// <param name="operation">The operation.</param>
		/// <returns>The higher value, the higher priority.</returns>
		public static int GetCombineLevel(this ExpressionType operation)
		{
			// Higher numbers bind tighter; a printer can wrap a child in parentheses when its
			// level is lower than its parent's. For example a + b inside a * b has 0 < 1, so it
			// needs parentheses.
			switch (operation)
			{
				// Nodes that cannot appear inside an operator get the lowest level, so they are
				// always wrapped when nested.
				case ExpressionType.DebugInfo:
				case ExpressionType.Dynamic:
				case ExpressionType.Extension:
				case ExpressionType.Goto:
				case ExpressionType.Throw:
					return -256;
				case ExpressionType.Assign:
				case ExpressionType.AddAssign:
				case ExpressionType.AndAssign:
				case ExpressionType.DivideAssign:
				case ExpressionType.ExclusiveOrAssign:
				case ExpressionType.LeftShiftAssign:
				case ExpressionType.ModuloAssign:
				case ExpressionType.MultiplyAssign:
				case ExpressionType.OrAssign:
				case ExpressionType.PowerAssign:
				case ExpressionType.RightShiftAssign:
				case ExpressionType.SubtractAssign:
				case ExpressionType.AddAssignChecked:
				case ExpressionType.MultiplyAssignChecked:
				case ExpressionType.SubtractAssignChecked:
					return -48;
				case ExpressionType.Coalesce:
				case ExpressionType.Lambda:
					return -32;
				case ExpressionType.Conditional:
					return -16;
				case ExpressionType.OrElse:
					return -8;
				case ExpressionType.AndAlso:
					return -7;
				case ExpressionType.Or:
					return -6;
				case ExpressionType.ExclusiveOr:
					return -5;
				case ExpressionType.And:
					return -4;
				case ExpressionType.Equal:
				case ExpressionType.NotEqual:
				case ExpressionType.TypeEqual:
					return -3;
				case ExpressionType.GreaterThan:
				case ExpressionType.GreaterThanOrEqual:
				case ExpressionType.LessThan:
				case ExpressionType.LessThanOrEqual:
				case ExpressionType.TypeAs:
				case ExpressionType.TypeIs:
					return -2;
				case ExpressionType.LeftShift:
				case ExpressionType.RightShift:
					return -1;
				case ExpressionType.Add:
				case ExpressionType.AddChecked:
				case ExpressionType.Subtract:
				case ExpressionType.SubtractChecked:
					return 0;
				case ExpressionType.Multiply:
				case ExpressionType.MultiplyChecked:
					return 1;
				// Divide and Modulo rank above Multiply, which is stricter than C#, where all
				// three share one level; this only adds parentheses to printed output.
				case ExpressionType.Divide:
				case ExpressionType.Modulo:
					return 2;
				case ExpressionType.Power:
					return 3;
				case ExpressionType.Negate:
				case ExpressionType.UnaryPlus:
				case ExpressionType.NegateChecked:
				case ExpressionType.Not:
				case ExpressionType.Decrement:
				case ExpressionType.Increment:
				case ExpressionType.PreIncrementAssign:
				case ExpressionType.PreDecrementAssign:
				case ExpressionType.PostIncrementAssign:
				case ExpressionType.PostDecrementAssign:
				case ExpressionType.OnesComplement:
					return 16;
				case ExpressionType.ArrayLength:
				case ExpressionType.ArrayIndex:
				case ExpressionType.Call:
				case ExpressionType.Convert:
				case ExpressionType.ConvertChecked:
				case ExpressionType.Invoke:
				case ExpressionType.ListInit:
				case ExpressionType.MemberAccess:
				case ExpressionType.MemberInit:
				case ExpressionType.New:
				case ExpressionType.NewArrayInit:
				case ExpressionType.NewArrayBounds:
				case ExpressionType.Quote:
				case ExpressionType.Index:
				case ExpressionType.Unbox:
					return 256;
				// Unlisted kinds such as Constant and Parameter bind tightest and are never
				// wrapped.
				case ExpressionType.IsFalse:
				default:
					return 512;
			}
		}

		/// <summary>
		/// The count of arguments that need when calls.
		/// </summary>
		/// <param name="operation">The operation</param>
		/// <returns>The count of parameters acceptable.</returns>
		public static int CountArgument(this ExpressionType operation)
		{
			// The numbers are category codes, not literal counts. 0 means no operands, 1 or 2 a
			// fixed operand count, -1 one operand plus a type or member, -2 two parts such as
			// array and index or value and type, 7 a variable argument list, and int.MaxValue a
			// statement-like node.
			switch (operation)
			{
				case ExpressionType.Constant:
				case ExpressionType.Parameter:
				case ExpressionType.Default:
				case ExpressionType.RuntimeVariables:
				case ExpressionType.IsTrue:
				case ExpressionType.IsFalse:
					return 0;
				case ExpressionType.Negate:
				case ExpressionType.UnaryPlus:
				case ExpressionType.NegateChecked:
				case ExpressionType.Not:
				case ExpressionType.Decrement:
				case ExpressionType.Increment:
				case ExpressionType.PreIncrementAssign:
				case ExpressionType.PreDecrementAssign:
				case ExpressionType.PostIncrementAssign:
				case ExpressionType.PostDecrementAssign:
				case ExpressionType.OnesComplement:
					return 1;
				case ExpressionType.Add:
				case ExpressionType.AddChecked:
				case ExpressionType.And:
				case ExpressionType.AndAlso:
				case ExpressionType.Coalesce:
				case ExpressionType.Divide:
				case ExpressionType.Equal:
				case ExpressionType.ExclusiveOr:
				case ExpressionType.GreaterThan:
				case ExpressionType.GreaterThanOrEqual:
				case ExpressionType.LeftShift:
				case ExpressionType.LessThan:
				case ExpressionType.LessThanOrEqual:
				case ExpressionType.Modulo:
				case ExpressionType.Multiply:
				case ExpressionType.MultiplyChecked:
				case ExpressionType.NotEqual:
				case ExpressionType.Or:
				case ExpressionType.OrElse:
				case ExpressionType.Power:
				case ExpressionType.RightShift:
				case ExpressionType.Subtract:
				case ExpressionType.SubtractChecked:
				case ExpressionType.Assign:
				case ExpressionType.AddAssign:
				case ExpressionType.AndAssign:
				case ExpressionType.DivideAssign:
				case ExpressionType.ExclusiveOrAssign:
				case ExpressionType.LeftShiftAssign:
				case ExpressionType.ModuloAssign:
				case ExpressionType.MultiplyAssign:
				case ExpressionType.OrAssign:
				case ExpressionType.PowerAssign:
				case ExpressionType.RightShiftAssign:
				case ExpressionType.SubtractAssign:
				case ExpressionType.AddAssignChecked:
				case ExpressionType.MultiplyAssignChecked:
				case ExpressionType.SubtractAssignChecked:
					return 2;
				case ExpressionType.Conditional:
					return 3;
				case ExpressionType.ArrayLength:
				case ExpressionType.Convert:
				case ExpressionType.ConvertChecked:
				case ExpressionType.MemberAccess:
				case ExpressionType.Quote:
				case ExpressionType.Goto:
				case ExpressionType.Label:
				case ExpressionType.Unbox:
					return -1;
				case ExpressionType.ArrayIndex:
				case ExpressionType.TypeAs:
				case ExpressionType.TypeIs:
				case ExpressionType.TypeEqual:
					return -2;
				case ExpressionType.Call:
				case ExpressionType.Invoke:
				case ExpressionType.Lambda:
				case ExpressionType.ListInit:
				case ExpressionType.MemberInit:
				case ExpressionType.New:
				case ExpressionType.NewArrayInit:
				case ExpressionType.NewArrayBounds:
				case ExpressionType.Index:
					return 7;
				case ExpressionType.Block:
				case ExpressionType.DebugInfo:
				case ExpressionType.Dynamic:
				case ExpressionType.Extension:
				case ExpressionType.Loop:
				case ExpressionType.Switch:
				case ExpressionType.Throw:
				case ExpressionType.Try:
					return int.MaxValue;
				// Unlisted kinds count as taking no arguments.
				default:
					return 0;
			}
		}

		/// <summary>
		/// Determine if the operation assign a value to a variable.
		/// </summary>
		/// <param name="operation">Check.</param>
		/// <returns>True, if the operation assign a value to a variable; Otherwise false.</returns>
		public static bool IsAssign(this ExpressionType operation)
		{
			switch (operation)
			{
				case ExpressionType.Assign:
				case ExpressionType.AddAssign:
				case ExpressionType.AndAssign:
				case ExpressionType.DivideAssign:
				case ExpressionType.ExclusiveOrAssign:
				case ExpressionType.LeftShiftAssign:
				case ExpressionType.ModuloAssign:
				case ExpressionType.MultiplyAssign:
				case ExpressionType.OrAssign:
				case ExpressionType.PowerAssign:
				case ExpressionType.RightShiftAssign:
				case ExpressionType.SubtractAssign:
				case ExpressionType.AddAssignChecked:
				case ExpressionType.MultiplyAssignChecked:
				case ExpressionType.SubtractAssignChecked:
				// Increment and Decrement are absent because they return a new value without
				// storing it; the pre- and post- forms store, so they count as assignments.
				case ExpressionType.PreIncrementAssign:
				case ExpressionType.PreDecrementAssign:
				case ExpressionType.PostIncrementAssign:
				case ExpressionType.PostDecrementAssign:
					return true;
				default:
					return false;
			}
		}
		#endregion

		/// <summary>
		/// Every nodes convert for simplified calculability, 
		/// </summary>
		/// <typeparam name="TExpression">The type of expression.</typeparam>
		/// <param name="expression">The expression to edit.</param>
		/// <returns>The edited expression.</returns>
		public static TExpression EditNodeType<TExpression>(this TExpression expression) where TExpression : Expression
		{
			// Unlike ReplaceConst, there is no fallback here: if the visitor returns a node of
			// another type, the cast gives null and null is returned.
			var replaced = new ExpressionVisitNodeEditer().Visit(expression) as TExpression;
			return replaced;
		}

		/// <summary>
		/// Converts to instance of <see cref="OperationClassType"/>.
		/// </summary>
		/// <param name="operation">The specified <see cref="FundamentalFunction"/>.</param>
		/// <returns>The relating <see cref="OperationClassType"/>.</returns>
		private static OperationClassType ToOprationClassType(this FundamentalFunction operation)
		{
			// The checks run in this order, so a function that passes more than one predicate is
			// classed by the first one that matches.
			if (OperationInfoConverter.IsBinary(operation))
				return OperationClassType.Binary;
			if (OperationInfoConverter.IsBinaryBoolean(operation))
				return OperationClassType.BinaryBoolean;
			if (OperationInfoConverter.IsBinaryInt(operation))
				return OperationClassType.BinaryInt;
			if (OperationInfoConverter.IsUnary(operation))
				return OperationClassType.Unary;
			if (operation == FundamentalFunction.Default)
				return OperationClassType.Default;

			return OperationClassType.Undefined;
		}

		/// <summary>
		/// Classifies a static method by its signature. With T as the first parameter type: no
		/// parameters is Default; (T)-&gt;T is Unary; (T,T)-&gt;T is Binary; (T,T)-&gt;bool is
		/// BinaryBoolean; (T,int)-&gt;T is BinaryInt. Instance methods and null count as Undefined.
		/// </summary>
		private static OperationClassType ToOprationClassType(this MethodInfo operationMethod)
		{
			if (operationMethod == null || !operationMethod.IsStatic)
				return OperationClassType.Undefined;

			var args = operationMethod.GetParameters();

			if (args.Length == 0)
				return OperationClassType.Default;

			var t = args[0].ParameterType;

			if (args.Length == 1 && operationMethod.ReturnType == t)
				return OperationClassType.Unary;

			if (args.Length == 2)
			{
				if (args[1].ParameterType == t && operationMethod.ReturnType == t)
					return OperationClassType.Binary;
				if (args[1].ParameterType == t && operationMethod.ReturnType == typeof(bool))
					return OperationClassType.BinaryBoolean;
				if (args[1].ParameterType == typeof(int) && operationMethod.ReturnType == t)
					return OperationClassType.BinaryInt;
			}

			return OperationClassType.Undefined;
		}

		/// <summary>
		/// Converts expression type to another type.
		/// </summary>
		/// <param name="node">The original type.</param>
		/// <param name="dest">The destination type.</param>
		/// <returns>The expression that targeted destination.</returns>
		public static Expression ConvertTo(this Expression node, System.Type dest)
		{
			// The visitor is configured for the destination type and then rewrites the tree from
			// the leaves upward.
			var result = new ExpressionVisitBottomUpReplacer()
				.GetTypeConverter(dest).Visit(node);

			return result;
		}

		/// <summary>
		/// Converts expression type to another type.
		/// </summary>
		/// <param name="node">The original type.</param>
		/// <param name="dest">The destination type.</param>
		/// <returns>The expression that targeted destination.</returns>
		public static Expression Convert(this Expression ex, ParameterExpression original, ParameterExpression destination)
		{
			// Every occurrence of the original parameter is swapped for the destination; the tree
			// is otherwise rebuilt unchanged.
			var replacer = new ExpressionVisitBottomUpReplacer();
			replacer.Add(original, destination);
			var result = replacer.Visit(ex);

			return result;
		}

		/// <summary>
		/// Converts expression type to another type.
		/// </summary>
		/// <param name="node">The original type.</param>
		/// <param name="dest">The destination type.</param>
		/// <returns>The expression that targeted destination.</returns>
		public static Expression Convert(this Expression ex, LabelTarget original, LabelTarget destination)
		{
			// Same as the parameter overload, but for labels, so gotos and their label targets are
			// renamed together.
			var replacer = new ExpressionVisitBottomUpReplacer();
			replacer.Add(original, destination);
			var result = replacer.Visit(ex);

			return result;
		}

		/// <summary>
		/// Trys to convert <see cref="Expression"/> to the value that the <see cref="Expression"/> have.
		/// </summary>
		/// <param name="node">The <see cref="Expression"/> to convert to value.</param>
		/// <returns>The value of the <paramref name="node"/> if succeeded. <see langword="null"/> when failed.</returns>
		public static object ToValue(this Expression node)
		{
			Checker.NotNull(node);

			// A constant short-circuits, which avoids compiling a delegate just to read a value.
			var constant = node as ConstantExpression;
			if (constant != null)
			{
				return constant.Value;
			}

			// Anything else is wrapped in a parameterless lambda and run. This throws if the node
			// has free parameters, and it runs any side effects in the tree.
			var noinput = Expression.Lambda(typeof(Func<object>).ChangeGenerics(node.Type), node);
			return noinput != null ? noinput.Compile().DynamicInvoke() : null;
		}

		/// <summary>
		/// Trys to convert <see cref="Expression"/> to <see cref="ConstantExpression"/>.
		/// </summary>
		/// <param name="node">The <see cref="Expression"/> to convert to value.</param>
		/// <returns>The converted <see cref="ConstantExpression"/> if succeeded. <see langword="null"/> when failed.</returns>
		public static ConstantExpression ToConst(this Expression node)
		{
			if (node == null)
				return null;

			// The constant keeps the node's static type, so a null value of a reference type still
			// yields a typed constant.
			return Expression.Constant(node.ToValue(), node.Type);
		}

		/// <summary>
		/// Change versatile expression for using as classes definition.
		/// </summary>
		/// <remarks>
		/// This method was designed for some class that has escapable code such as Anonymous, localy defined.
		/// When unreachable expression found, it modifies to closest and reachable form.
		/// For example, below case is set of anonymous.
		/// <code>
		/// var obj=new{a=0,b="string",c=true};
		/// return ((a)=>a.c);
		/// </code>
		/// Outer statement is not converted. 
		/// Because it is reducible as above. But accessed type is unreachable.
		/// This method convert below code;
		/// <code>
		/// var obj=new{a=0,b="string",c=true}.ToPublic();
		/// return ((a)=>a.c);
		/// </code>
		/// Because of all members are replaced to public, the replaced expression is accessible.
		/// </remarks>
		/// <param name="node">Original <see cref="Expression"/>.</param>
		/// <param name="informChange">The <see cref="TextWriter"/> to write change infomation.</param>
		/// <param name="isChangable">
		/// True to change type, otherwise false.
		/// Negation means original type is true.
		/// A argument is message, and the implementation of the message is <see cref="ModuleHandle.ResolveTypeHandle"/>.
		/// </param>
		/// <returns>Processed expression.</returns>
		public static Expression ToPublicAccessMembers(this Expression node,
			TextWriter informChange = null,
			Predicate<System.Type> isChangable = null)
		{
			// By default a type is changed only when the literalizer can write it out as code.
			if (isChangable == null)
			{
				var literalizer = new ClrCodeLiteralizer();
				isChangable = literalizer.IsLiteralizable;
			}

			// Change to public.
			var replacer = new ExpressionVisitorToPublicMembers(informChange ?? Console.Out, isChangable);
			return replacer.Visit(node);
		}

		/// <summary>
		/// Decompose the expression.
		/// </summary>
		/// <param name="ex">Decompose.</param>
		/// <returns>Sorted a expression.</returns>
		public static LinkedList<Expression> Decompose(this Expression ex)
		{
			var replacer = new ExpressionVisitAllDecomposer();
			LinkedList<Expression> items = replacer.GetDecomposedItems(ex);

			return items;
		}

		#region Compare

		/// <summary>
		/// Check is both are same expression tree.
		/// </summary>
		/// <param name="x">The expression to compare.</param>
		/// <param name="y">The expression to compare.</param>
		/// <returns>True, when both are same expression tree. Otherwise, false.</returns>
		public static bool Equals(Expression x, Expression y)
		{
			// Structural equality: two trees are equal when Compare finds no differing node and
			// the node counts match.
			var result = Compare(x, y) == 0;

			return result;
		}

		/// <summary>
		/// Compre the expression trees.
		/// </summary>
		/// <param name="x">The expression to compare.</param>
		/// <param name="y">The expression to compare.</param>
		public static int Compare(this Expression x, Expression y)
		{
			// Null sorts before any tree, and two nulls are equal.
			if (x == null)
			{
				if (y == null)
					return 0;

				// is lack
				return -1;
			}
			else if (y == null)
			{
				// is excessive
				return 1;
			}

			// Both trees are flattened in visitor order and compared node by node.
			var result = CompareNodes(x.Decompose(), y.Decompose());

			return result;
		}

		private static int CompareNodes(LinkedList<Expression> x, LinkedList<Expression> y)
		{
			// Zip stops at the shorter list, so when one tree is a prefix of the other the count
			// difference decides below.
			var result = x.Zip(y, CompareNode).Where(dif => dif != 0).FirstOrDefault();

			if (result != 0)
				return result;

			return x.Count - y.Count;
		}

		private static int CompareNode(Expression x, Expression y)
		{
			// are same node type. method, const, cast etc.
			if (0 != (x.NodeType.ToCompareCode() - y.NodeType.ToCompareCode()))
				return x.NodeType.ToCompareCode() - y.NodeType.ToCompareCode();

			// value types are different.
			if (x.Type != y.Type)
			{
				// string.Compare uses the current culture, so this ordering can vary from one
				// culture setting to another.
				int diff = string.Compare(x.ToString(), y.ToString());
				if (diff != 0)
					return diff;

				diff = string.Compare(x.Type.FullName, y.Type.FullName);
				return diff;
			}

			// Node kinds other than parameters, constants and method calls fall to the default of
			// 0 here, so only kind and type tell them apart.
			var result = TypeInference.TypeSwitch(TypeInference.Cache(x), 0).
				Case<ParameterExpression>(x_param =>
				{
					var y_param = (ParameterExpression)y;

					if (ReferenceEquals(x_param, y_param))
						return 0;

					// Same-named but distinct parameters are ordered by hash code, which keeps
					// separate instances from ever comparing equal.
					var diff = StringComparer.Ordinal.Compare(x_param.Name, y_param.Name);
					if (diff == 0)
						diff = x_param.GetHashCode().CompareTo(y_param.GetHashCode());
					if (diff != 0)
						return diff;

					// When hash codes collide, 1 is returned, so distinct instances still never
					// compare as 0.
					return 1;
				}).
				Case<ConstantExpression>(x_const =>
				{
					var y_const = (ConstantExpression)y;

					// Values are compared with object.Equals, so a null constant on either side
					// is handled.
					if (object.Equals(x_const.Value, y_const.Value))
						return 0;

					int diff = 0;

					// check is comparable.
					var x_value = x_const.Value as IComparable<object>;
					if (x_value != null)
						return x_value.CompareTo(y_const.Value);

					var x_value_unknown = x_const.Value as IComparable;
					if (x_value_unknown != null)
						return x_value_unknown.CompareTo(y_const.Value);

					// there are same datas.
					if (diff == 0)
						diff = x_const.GetHashCode().CompareTo(y_const.GetHashCode());
					if (diff != 0)
						return diff;

					return 1;
				}).
				Case<MethodCallExpression>(x_method =>
				{
					var y_method = (MethodCallExpression)y;

					var diff = CompareMethod(x_method.Method, y_method.Method);

					return diff;
				}).
				Result;

			return result;
		}

		private static int CompareMethod(MethodInfo x, MethodInfo y)
		{
			// Methods that are not the same are never reported as equal: same name and declaring
			// type falls through to 1, which can separate overloads.
			if (x == y)
				return 0;

			int diff = StringComparer.Ordinal.Compare(x.Name, y.Name);
			if (diff == 0)
				diff = StringComparer.Ordinal.Compare(x.DeclaringType.AssemblyQualifiedName, y.DeclaringType.AssemblyQualifiedName);
			if (diff != 0)
				return diff;

			return 1;
		}

		/// <summary>
		/// Codes group related kinds so they sort next to each other. Some codes repeat on purpose,
		/// for example Unbox and UnaryPlus share 3840, so those kinds tie at this step and are then
		/// compared by type.
		/// </summary>
		private static int ToCompareCode(this ExpressionType x)
		{
			switch (x)
			{
				// Conditionals
				case ExpressionType.Conditional:
					return -267;
				case ExpressionType.Constant:
					return -266;
				case ExpressionType.ArrayIndex:
					return -265;
				case ExpressionType.ArrayLength:
					return -264;
				case ExpressionType.IsTrue:
					return -263;
				case ExpressionType.IsFalse:
					return -262;
				// Value
				case ExpressionType.MemberAccess:
					return -256;
				case ExpressionType.Parameter:
					return -255;
				// Invokable
				case ExpressionType.New:
					return -18;
				case ExpressionType.NewArrayBounds:
					return -17;
				case ExpressionType.NewArrayInit:
					return -16;
				case ExpressionType.Call:
					return 256;
				case ExpressionType.Invoke:
					return 257;
				case ExpressionType.Not:
					return 528;
				case ExpressionType.OnesComplement:
					return 529;

				case ExpressionType.And:
					return 752;
				case ExpressionType.AndAlso:
					return 753;
				case ExpressionType.Or:
					return 754;
				case ExpressionType.OrElse:
					return 755;
				case ExpressionType.ExclusiveOr:
					return 756;

				case ExpressionType.Modulo:
					return 768;
				case ExpressionType.Power:
					return 769;
				case ExpressionType.Coalesce:
					return 770;

				case ExpressionType.UnaryPlus:
					return 3840;
				case ExpressionType.Negate:
					return 3841;
				case ExpressionType.NegateChecked:
					return 3842;

				case ExpressionType.Unbox:
					return 3840;
				case ExpressionType.Convert:
					return 3841;
				case ExpressionType.ConvertChecked:
					return 3842;

				case ExpressionType.Multiply:
					return 4096;
				case ExpressionType.MultiplyChecked:
					return 4097;
				case ExpressionType.Divide:
					return 4098;
				case ExpressionType.Add:
					return 4099;
				case ExpressionType.AddChecked:
					return 4100;
				case ExpressionType.Subtract:
					return 4101;
				case ExpressionType.SubtractChecked:
					return 4102;

				case ExpressionType.Dynamic:
					return 8192;

				default:
					// Kinds not listed keep their enum value, which lies inside the reserved gaps
					// above.
					return (int)x;
			}
		}
		#endregion

		#region Replacer

		/// <summary>
		/// Replace the specified expression to another expression.
		/// </summary>
		/// <param name="ex">Base expression.</param>
		/// <param name="before">A value to be replaced.</param>
		/// <param name="after">Expression that will replace.</param>
		/// <returns><see cref="Expression"/> replaced.</returns>
		public static Expression Replace(this Expression ex, Expression before, Expression after)
		{
			var result = new ExpressionVisitReplacer(before, after).Visit(ex);

			return result;
		}

		#endregion

		#region Get Member

		/// <summary>
		/// Gets open parameters.
		/// </summary>
		/// <param name="ex">The target expression.</param>
		/// <returns>A set of open parameters.</returns>
		public static LinkedList<ParameterExpression> GetParameterList(this Expression ex)
		{
			// Only parameters with no enclosing lambda that declares them are collected.
			var replacer = new ExpressionVisitFreeParameterDecomposer();
			LinkedList<ParameterExpression> args = replacer.GetDecomposedItems(ex);

			return args;
		}

		/// <summary>
		/// Determine whether the expression have particular member.
		/// This method is expensive fot cast.
		/// </summary>
		/// <param name="ex">The expression to determine have a member.</param>
		/// <param name="search">The member to search.</param>
		/// <returns>True if the expression have the member;</returns>
		public static bool Contains(this Expression ex, Expression search)
		{
			var replacer = new ExpressionVisitExpressionSearcher(search);
			var contains = replacer.VisitContains(ex);

			return contains;
		}

		/// <summary>
		/// Determine whether the expression contains free parameters.
		/// </summary>
		/// <param name="ex">The expression to determine has free parameters.</param>
		/// <returns>True if the expression have free parameters.</returns>
		public static bool ContainsFreeParameter(this Expression ex)
		{
			// A lambda whose body uses only its own parameters counts as closed and returns false.
			var contains = ex.GetParameterList().Count > 0;

			return contains;
		}

		/// <summary>
		/// Determine whether the expression uses private or internal members.
		/// </summary>
		/// <param name="ex">The expression to determine has private or internal member.</param>
		/// <returns>True if the <paramref name="ex"/> uses private or internal members;</returns>
		public static bool ContainsPrivateAccess(this Expression ex)
		{
			var replacer = new ExpressionVisitPrivateMemberSearcher();
			var contains = replacer.VisitContains(ex);

			return contains;
		}

		#endregion

		#region CompiledExpression

		/// <summary>
		/// Get compiled the expression through <see cref="CSharpFunctionCompiler.CompiledExpression{T}(string, bool)"/>,
		/// or from a cache.
		/// </summary>
		/// <typeparam name="T">Type of the <see cref="Expression{T}"/>.</typeparam>
		/// <param name="compiler">The compiler.</param>
		/// <param name="expression">The expression of lambda or LINQ statement.</param>
		/// <param name="usingAllNameSpace">
		/// True if exclude PelsaVan and PelsaVan.Linq.Expressions namespaces, otherwise false.
		/// </param>
		/// <returns>The compiled expression.</returns>
		/// <exception cref="InvalidOperationException">Fail compiling.</exception>
		/// <exception cref="ArgumentNullException">Is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Is empty.</exception>
		/// <exception cref="NotSupportedException"><typeparamref name="T"/> does not inherit <see cref="Delegate"/>.</exception>
		public static Expression<T> CompiledExpression<T>(this CSharpFunctionCompiler<Expression<T>> compiler, string expression, bool usingAllNameSpace = true)
		{
			Checker.NotNull(compiler);
			Checker.ArgumentNotNull(expression);

			var org = new StringWriter();
			var code = new ClrCodeBuilder(org);

			// Literals are cut out before the text is rebuilt. The order matters: verbatim strings
			// come before the empty string and regular strings, and character and hex literals
			// before plain numbers, so an earlier pattern takes the whole literal before a later
			// one can match part of it.
			var regexes = new[]{// @"****"
	              StringExtensions.Regex(@"@""(([^""]|\n)*"""")*([^""]|\n)*""",RegexOptions.Compiled),
				  // ""
	              StringExtensions.Regex(@"""""",RegexOptions.Compiled),
				  // "****"
	              StringExtensions.Regex("\".*?[^\\\\]\"",RegexOptions.Compiled),
				  // '\0'
	              StringExtensions.Regex(@"'\\{0,1}.'",RegexOptions.Compiled),
				  // 0x######
	              StringExtensions.Regex("0x[0-9A-F]+U{0,1}L{0,1}",RegexOptions.IgnoreCase),
				  // #####.###
	              StringExtensions.Regex(@"[0-9]+(\.[0-9]+){0,1}(E[0-9]{1,3}){0,1}(U|L|UL|F|D|M){0,1}",RegexOptions.IgnoreCase)
			};

			// This counter numbers the placeholders across all patterns, so every placeholder name
			// is unique.
			int underbarCount = 0;

			foreach (var regexp in regexes)
			{
				int offset = 0;
				foreach (Match match in regexp.Matches(expression))
				{
					// The literal is swapped for a placeholder such as _A_, and the generated code
					// declares that placeholder set to the literal's original text.
					var val = "_" + NumberFormatOptions.ToExcelColumnLabel(underbarCount++) + "_";
					// Only the matched span is replaced; the offset tracks the length change from
					// earlier replacements.
					expression = expression.Substring(0, match.Index + offset) + val + expression.Substring(match.Index + offset + match.Length);
					offset += val.Length - match.Length;
					code.NextVariableDefinition(null, val).NextAssignment().NextItem(match.Value).EndStatement();
				}
			}

			// The rewritten expression becomes the return statement that follows the placeholder
			// declarations.
			code.NextReturns().NextItem(expression).EndStatement();

			// The generated source is printed to the console on every call.
			Console.WriteLine(org.GetStringBuilder().ToString());

			return compiler.CompiledValue(org.GetStringBuilder().ToString(), usingAllNameSpace);
		}
		#endregion

		#region Programming Code

		/// <summary>
		/// Write the programming code of expression.
		/// </summary>
		/// <param name="ex">The <see cref="Expression"/> to write.</param>
		/// <param name="format">Write format.</param>
		/// <param name="result">Where writes to.</param>
		public static string ToProgrammingCodetionText(this Expression ex, ExpressionFormats format = ExpressionFormats.None)
		{
			Checker.NotNull(ex);

			var result = new StringWriter();

			WriteProgrammingCode(result, ex, format);

			return result.GetStringBuilder().ToString();
		}

		/// <summary>
		/// Write the programming code of expression.
		/// </summary>
		/// <param name="ex">The <see cref="Expression"/> to write.</param>
		/// <param name="format">Write format.</param>
		/// <param name="result">Where writes to.</param>
		public static void WriteProgrammingCode(this TextWriter writer, Expression ex, ExpressionFormats format = ExpressionFormats.None)
		{
			Checker.NotNull(ex);

			// Line writing is skipped once here, and SkipLineWriting(1) is called again on the
			// next line.
			var code = new ClrCodeBuilder(writer).SkipLineWriting(1);
			// ExpressionFormats is cast directly to TypeStringFormats, so the two enums must share
			// the bit values used for type formatting.
			code.TypeFormat = (TypeStringFormats)format;
			WriteProgrammingCode(code.SkipLineWriting(1), ex, format);
		}

		/// <summary>
		/// Write the programming code of expression.
		/// </summary>
		/// <param name="ex">The <see cref="Expression"/> to write.</param>
		/// <param name="format">Write format.</param>
		/// <param name="result">Where writes to.</param>
		public static void WriteProgrammingCode(this ClrCodeBuilder codeBuilder, Expression ex, ExpressionFormats format = ExpressionFormats.None)
		{
			Checker.NotNull(codeBuilder);
			Checker.ArgumentNotNull(ex);

			// Convert
			var replacer = new ExpressionVisitClrCodeWriter(codeBuilder, format);

			// Write
			replacer.VisitStatement(ex, (format & ExpressionFormats.ExpectReturnState) != ExpressionFormats.None);
		}

		/// <summary>
		/// Write the tree of <see cref="Expression"/>.
		/// </summary>
		/// <param name="writer">Where writes to.</param>
		/// <param name="ex">The expression to analyze.</param>
		public static void WriteExpressionTree(this TextWriter writer, Expression ex)
		{
			var replacer = new ExpressionVisitTreeWriter(writer);
			replacer.Visit(ex);
		}
		#endregion

		#region Write Expression

		/// <summary>
		/// Write the programming code of expression assign to target expression,
		/// and Write whole programming code of expression to target expression (optional).
		/// And write evaluated right expression's value to target expression (optional).
		/// </summary>
		/// <typeparam name="T">The result type of a member of the expression.</typeparam>
		/// <param name="writer">Where writes to.</param>
		/// <param name="ex1">The left expression to evaluation.</param>
		/// <param name="ex2">The right expression to evaluation.</param>
		/// <param name="format">Write format.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void AssertEquals<T>(this TextWriter writer, Expression<Func<T>> ex1, Expression<Func<T>> ex2, ExpressionFormats format = ExpressionFormats.CompoundAssignProgrammingCodeStyle)
		{
			Checker.ArgumentNotNull(writer);
			Checker.ArgumentNotNull(ex1);
			Checker.ArgumentNotNull(ex2);

			writer.WriteAssign(ex1, format);
			writer.WriteLine();
			// The second expression is written on its own line, and only its width sets where the
			// printed value lines up.
			var assignLength = writer.WriteAssign(ex2, format);

			// Both lambdas are run so any side effects happen, but only the first one's result is
			// printed; the two results are never compared.
			var val1Result = ex1.Compile().Invoke();
			ex2.Compile().Invoke();

			if ((format & ExpressionFormats.AssignValue) != 0)
			{
				writer.WriteCounting(val1Result, ref assignLength);
			}

			writer.WriteLine();
		}

		/// <summary>
		/// Write the programming code of expression assign to target expression,
		/// and Write whole programming code of expression to target expression (optional).
		/// And write evaluated right expression's value to target expression (optional).
		/// </summary>
		/// <typeparam name="T">The result type of a member of the expression.</typeparam>
		/// <param name="writer">Where writes to.</param>
		/// <param name="ex">The left expression to evaluation.</param>
		/// <param name="value">The right expression to evaluation.</param>
		/// <param name="format">Write format.</param>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void AssertEquals<T>(this TextWriter writer, Expression<Func<T>> ex, T value, ExpressionFormats format = ExpressionFormats.CompoundAssignProgrammingCodeStyle)
		{
		}

		/// <summary>
		/// Write the programming code of expression assign to target expression,
		/// and Write whole programming code of expression to target expression (optional).
		/// And write evaluated right expression's value to target expression (optional).
		/// </summary>
		/// <typeparam name="T">The result type of a member of the expression.</typeparam>
		/// <param name="writer">Where writes to.</param>
		/// <param name="ex">The right expression to evaluation.</param>
		/// <param name="format">Write format.</param>
		public static void WriteExpression(this TextWriter writer, Expression<Action> ex, ExpressionFormats format = ExpressionFormats.CompoundAssignProgrammingCodeStyle)
		{
			Checker.ArgumentNotNull(writer);
			Checker.ArgumentNotNull(ex);

			// The code text is written before the action runs, so any console output from the
			// action appears after the " : ".
			writer.Write("Invoke: ");

			WriteProgrammingCode(writer, ex.Body, format);

			writer.Write(" : ");

			// Evaluate
			ex.Compile().Invoke();

			writer.WriteLine();
		}

		/// <summary>
		/// Write the programming code of expression assign to target expression,
		/// and Write whole programming code of expression to target expression (optional).
		/// And write evaluated right expression's value to target expression (optional).
		/// </summary>
		/// <typeparam name="T">The result type of a member of the expression.</typeparam>
		/// <param name="writer">Where writes to.</param>
		/// <param name="ex">The right expression to evaluation.</param>
		/// <param name="format">Write format.</param>
		public static T WriteExpression<T>(this TextWriter writer, Expression<Func<T>> ex, ExpressionFormats format = ExpressionFormats.CompoundAssignProgrammingCodeStyle)
		{
			Checker.ArgumentNotNull(writer);
			Checker.ArgumentNotNull(ex);

			// Evaluate
			T result = ex.Compile().Invoke();

			// The type is checked statically: a T declared as object that holds an Expression at
			// run time goes to WriteCore.
			if (typeof(T).Inherits(typeof(Expression)))
			{
				writer.WriteExpression((Expression)(object)result, ex, format);
			}
			else if ((format & ExpressionFormats.AssignValue) != 0 &&
				typeof(T).Inherits(typeof(IEnumerable)) && typeof(T) != typeof(string))
			{
				writer.WriteEnumerable((IEnumerable)(object)result, ex, format);
			}
			else
			{
				writer.WriteCore(result, ex, format);
			}

			writer.WriteLine();

			return result;
		}

		private static void WriteCore<T>(this TextWriter writer, T value, LambdaExpression ex, ExpressionFormats format)
		{
			// Write values' types and Write the left-hand of expression to their positions.
			int assignLength = writer.WriteAssign(ex, format);

			if ((format & ExpressionFormats.AssignValue) != 0)
			{
				writer.WriteCounting(value, ref assignLength);
			}
		}

		private static void WriteEnumerable(this TextWriter writer, IEnumerable values, LambdaExpression ex, ExpressionFormats format)
		{
			if (values == null)
			{
				writer.WriteAssign(ex, format, typeof(void));
				writer.Write("NULL");
			}
			else
			{
				// The type shown is the runtime type of the first non-null item, or void when
				// there are no non-null items.
				int assignLength = writer.WriteAssign(ex, format, values.Cast<object>().Where().Select(value => value.GetType()).FirstOrDefault() ?? typeof(void));
				if ((format & ExpressionFormats.AssignValue) != 0)
				{
					foreach (var child in values)
					{
						// A nested sequence starts a new line and resets the alignment column.
						var one = child as IEnumerable;
						if (one != null)
						{
							writer.WriteLine();
							assignLength = 0;
						}

						// write set of them to current buffer.
						one = one ?? TypeInference.Array<object>(child);
						// A string child is wrapped so it is printed whole, not split into
						// characters.
						one = child is string ? TypeInference.Array<object>(child) : one; // when child is string, punish toStringing.

						foreach (var @as in one)
						{
							writer.WriteCounting(@as, ref assignLength);
							// Every item is followed by ", ", including the last one.
							writer.WriteCountingSingle(", ", ref assignLength);
						}
					}
				}
			}
		}

		private static void WriteExpression(this TextWriter writer, Expression valueEx, LambdaExpression ex, ExpressionFormats format)
		{
			if (valueEx == null)
			{
				writer.WriteAssign(ex, format, typeof(void));
				writer.Write("NULL");
			}
			else
			{
				int assignLength = writer.WriteAssign(ex, format, valueEx.Type);
				if ((format & ExpressionFormats.AssignValue) != 0)
				{
					writer.WriteCounting(valueEx.ToProgrammingCodetionText(format), ref assignLength);
				}
			}
		}

		/// <summary>
		/// Returns the column where the value starts, which is used to indent the value's later
		/// lines.
		/// </summary>
		private static int WriteAssign(this TextWriter writer, LambdaExpression ex, ExpressionFormats format, System.Type exBodyType = null)
		{
			int assignLength = 0;

			// Write type name.
			if ((format & ExpressionFormats.AssignType) != 0)
			{
				// The "const" prefix is written only together with the type name.
				if (ex.Body.NodeType == ExpressionType.Constant)
				{
					writer.WriteCountingSingle("const", ref assignLength);
					writer.WriteCountingSingle(" ", ref assignLength);
				}

				// var => type
				writer.WriteCountingSingle((exBodyType ?? ex.Body.Type).ToTypeString(), ref assignLength);
			}


			bool hasAssign = (format & ExpressionFormats.AssignValue) != 0;
			// write programming code that represents current processing.
			if (ex.Body.NodeType != ExpressionType.Constant || hasAssign)
			{
				// Write blank that split two parts.
				if (assignLength > 0)
				{
					writer.WriteCountingSingle(" ", ref assignLength);
				}

				// Write the programming code of right expression,
				writer.WriteCounting(ex.Body.ToProgrammingCodetionText(format), ref assignLength);
			}

			if (hasAssign)
			{
				writer.WriteCountingSingle(" = ", ref assignLength);
			}

			// Expand length for console.
			if (ReferenceEquals(Console.Out, writer))
			{
				assignLength = Math.Max(assignLength, Console.CursorLeft);
			}

			return assignLength;
		}

		private static void WriteCounting<T>(this TextWriter writer, T value, ref int assignLength)
		{
			if (value == null)
			{
				writer.WriteCountingSingle("NULL", ref assignLength);
			}
			else
			{
				var text = value.ToString();

				if (text.Contains('\n'))
				{
					// Every later line is indented by the current column so a multi-line value
					// stays aligned.
					string blankspace = StringExtensions.Repeat(' ', assignLength);
					writer.Write(text.Replace("\n", "\n" + blankspace));
					// The new column is the length of the last line plus one, because the index of
					// the final '\n' is subtracted from the full length.
					assignLength = text.Length - text.LastIndexOf('\n');

					if (ReferenceEquals(Console.Out, writer))
					{
						assignLength = Math.Max(assignLength, Console.CursorLeft);
					}
				}
				else
				{
					writer.WriteCountingSingle(text, ref assignLength);
				}
			}
		}

		private static void WriteCountingSingle(this TextWriter writer, string text, ref int assignLength)
		{
			assignLength += text.Length;
			writer.Write(text);

			// Expand length for console.
			if (ReferenceEquals(Console.Out, writer))
			{
				assignLength = Math.Max(assignLength, Console.CursorLeft);
			}
		}
		#endregion

		#region Inner Expression

		/// <summary>
		/// Gets the inner value of the <paramref name="x"/>.
		/// </summary>
		public static IEnumerable<Expression> GetInnerExpressions(this Expression x)
		{
			// Returns each direct child in evaluation order, with an object or receiver placed
			// first. Kinds not listed, such as Label targets, give null instead of an empty
			// sequence.
			var result = TypeInference.TypeSwitch(TypeInference.Cache(x), default(IEnumerable<Expression>)).
				Case<UnaryExpression>(cast => TypeInference.Cache(cast.Operand).Repeat(1)).
				Case<BinaryExpression>(cast => TypeInference.Array(cast.Left, cast.Right)).
				Case<ConditionalExpression>(cast => TypeInference.Array(cast.Test, cast.IfTrue, cast.IfFalse)).
				Case<ConstantExpression>(cast => Enumerable.Empty<Expression>()).
				Case<DefaultExpression>(cast => Enumerable.Empty<Expression>()).
				Case<ParameterExpression>(cast => Enumerable.Empty<Expression>()).
				Case<DebugInfoExpression>(cast => Enumerable.Empty<Expression>()).
				Case<IndexExpression>(cast => cast.Arguments.ConcatInFirst(cast.Object)).
				Case<MemberExpression>(cast => TypeInference.Cache(cast.Expression).Repeat(1)).
				Case<InvocationExpression>(cast => cast.Arguments.ConcatInFirst(cast.Expression)).
				Case<MethodCallExpression>(cast => cast.Arguments.ConcatInFirst(cast.Object).Where()).
				Case<BlockExpression>(cast => cast.Expressions).
				Case<LoopExpression>(cast => TypeInference.Cache(cast.Body).Repeat(1)).
				Case<SwitchExpression>(cast => cast.Cases.SelectMany(@case => @case.TestValues.ConcatItem(@case.Body)).ConcatItem(cast.DefaultBody).ConcatInFirst(cast.SwitchValue)).
				Case<TryExpression>(cast => cast.Handlers.SelectMany(@catch => TypeInference.Array<Expression>(@catch.Filter, @catch.Variable, @catch.Body)).ConcatItem(cast.Fault).ConcatItem(cast.Finally).ConcatInFirst(cast.Body).Where()).
				Case<LambdaExpression>(cast => cast.Parameters.ConcatInFirst(cast.Body)).
				Case<GotoExpression>(cast => TypeInference.Cache(cast.Value).Repeat(1)).
				Case<LabelExpression>(cast => TypeInference.Cache(cast.DefaultValue).Repeat(1)).
				Case<ListInitExpression>(cast => cast.Initializers.SelectMany(ini => ini.Arguments).ConcatInFirst(cast.NewExpression)).
				Case<MemberInitExpression>(cast => TypeInference.Cache(cast.NewExpression).Repeat(1)).
				Case<NewExpression>(cast => cast.Arguments).
				Case<NewArrayExpression>(cast => cast.Expressions).
				Case<TypeBinaryExpression>(cast => TypeInference.Cache(cast.Expression).Repeat(1)).
				Case<DynamicExpression>(cast => cast.Arguments).
				Case<RuntimeVariablesExpression>(cast => cast.Variables).
				Result;

			return result;
		}

		#endregion

		#region Operations

		/// <summary>
		/// Adds <paramref name="x"/> and <paramref name="y"/> by the addition of the type of <paramref name="x"/>: <c>x + y</c>.
		/// </summary>
		/// <param name="x">The left <see cref="Expression"/>.</param>
		/// <param name="y">The right <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the addition.</returns>
		public static Expression Add(this Expression x, Expression y)
		{
			Checker.NotNull(x);
			Checker.ArgumentNotNull(y);

			// The operator method is chosen from x's type, so y must be a type that method
			// accepts.
			var result = Expression.Add(x, y, OperationInfo.Method.Add(x.Type));
			return result;
		}

		/// <summary>
		/// Subtracts <paramref name="y"/> from <paramref name="x"/> by the subtraction of the type of <paramref name="x"/>: <c>x - y</c>.
		/// </summary>
		/// <param name="x">The left <see cref="Expression"/>.</param>
		/// <param name="y">The right <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the subtraction.</returns>
		public static Expression Subtract(this Expression x, Expression y)
		{
			Checker.NotNull(x);
			Checker.ArgumentNotNull(y);

			var result = Expression.Subtract(x, y, OperationInfo.Method.Subtract(x.Type));
			return result;
		}

		/// <summary>
		/// Multiplies <paramref name="x"/> by <paramref name="y"/> by the multiplication of the type of <paramref name="x"/>: <c>x * y</c>.
		/// </summary>
		/// <param name="x">The left <see cref="Expression"/>.</param>
		/// <param name="y">The right <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the multiplication.</returns>
		public static Expression Multiply(this Expression x, Expression y)
		{
			Checker.NotNull(x);
			Checker.ArgumentNotNull(y);

			var result = Expression.Multiply(x, y, OperationInfo.Method.Multiply(x.Type));
			return result;
		}

		/// <summary>
		/// Divides <paramref name="x"/> by <paramref name="y"/> by the division of the type of <paramref name="x"/>: <c>x / y</c>.
		/// </summary>
		/// <param name="x">The left <see cref="Expression"/>.</param>
		/// <param name="y">The right <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the division.</returns>
		public static Expression Divide(this Expression x, Expression y)
		{
			Checker.NotNull(x);
			Checker.ArgumentNotNull(y);

			var result = Expression.Divide(x, y, OperationInfo.Method.Divide(x.Type));
			return result;
		}

		/// <summary>
		/// Raises <paramref name="x"/> to the <paramref name="y"/>th power by the power of the type of <paramref name="x"/>.
		/// </summary>
		/// <param name="x">The base <see cref="Expression"/>.</param>
		/// <param name="y">The exponent <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the raising.</returns>
		public static Expression Power(this Expression x, Expression y)
		{
			Checker.NotNull(x);
			Checker.ArgumentNotNull(y);

			var result = Expression.Power(x, y, OperationInfo.Method.Power(x.Type));
			return result;
		}

		/// <summary>
		/// The logarithm of <paramref name="x"/> to the <paramref name="base"/>.
		/// </summary>
		/// <param name="x">The <see cref="Expression"/> of the value.</param>
		/// <param name="base">The <see cref="Expression"/> of the base.</param>
		/// <returns>The <see cref="Expression"/> that represents the logarithm.</returns>
		public static Expression Log(this Expression x, Expression @base)
		{
			Checker.NotNull(x);
			Checker.ArgumentNotNull(@base);

			// The value comes before the base, in the order the Log method takes them.
			var result = Expression.Call(OperationInfo.Method.Log(x.Type), x, @base);
			return result;
		}

		/// <summary>
		/// The unary plus of <paramref name="x"/>: <c>+x</c>.
		/// </summary>
		/// <param name="x">The operand.</param>
		/// <returns>The <see cref="Expression"/> that represents the unary plus.</returns>
		public static Expression UnaryPlus(this Expression x)
		{
			Checker.NotNull(x);

			var result = Expression.UnaryPlus(x, OperationInfo.Method.UnaryPlus(x.Type));
			return result;
		}

		/// <summary>
		/// The negation of <paramref name="x"/>: <c>-x</c>.
		/// </summary>
		/// <param name="x">The operand.</param>
		/// <returns>The <see cref="Expression"/> that represents the negation.</returns>
		public static Expression Negate(this Expression x)
		{
			Checker.NotNull(x);

			var result = Expression.Negate(x, OperationInfo.Method.Negate(x.Type));
			return result;
		}

		/// <summary>
		/// The exponential of <paramref name="x"/>.
		/// </summary>
		/// <param name="x">The operand.</param>
		/// <returns>The <see cref="Expression"/> that represents the exponential.</returns>
		public static Expression Exp(this Expression x)
		{
			Checker.NotNull(x);

			var result = Expression.Call(OperationInfo.Method.Exp(x.Type), x);
			return result;
		}

		/// <summary>
		/// The natural logarithm of <paramref name="x"/>.
		/// </summary>
		/// <param name="x">The operand.</param>
		/// <returns>The <see cref="Expression"/> that represents the natural logarithm.</returns>
		public static Expression Ln(this Expression x)
		{
			Checker.NotNull(x);

			var result = Expression.Call(OperationInfo.Method.Ln(x.Type), x);
			return result;
		}

		/// <summary>
		/// The sine of <paramref name="x"/>.
		/// </summary>
		/// <param name="x">The operand.</param>
		/// <returns>The <see cref="Expression"/> that represents the sine.</returns>
		public static Expression Sin(this Expression x)
		{
			Checker.NotNull(x);

			var result = Expression.Call(OperationInfo.Method.Sin(x.Type), x);
			return result;
		}

		/// <summary>
		/// The cosine of <paramref name="x"/>.
		/// </summary>
		/// <param name="x">The operand.</param>
		/// <returns>The <see cref="Expression"/> that represents the cosine.</returns>
		public static Expression Cos(this Expression x)
		{
			Checker.NotNull(x);

			var result = Expression.Call(OperationInfo.Method.Cos(x.Type), x);
			return result;
		}

		/// <summary>
		/// The tangent of <paramref name="x"/>.
		/// </summary>
		/// <param name="x">The operand.</param>
		/// <returns>The <see cref="Expression"/> that represents the tangent.</returns>
		public static Expression Tan(this Expression x)
		{
			Checker.NotNull(x);

			var result = Expression.Call(OperationInfo.Method.Tan(x.Type), x);
			return result;
		}

		#endregion
	}
}
