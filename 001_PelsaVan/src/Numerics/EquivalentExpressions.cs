/*
 * Models algebraic expressions built on System.Linq.Expressions trees in a normalized form, so
 * that equivalent expressions can be rewritten and compared. FromExpression parses a tree into
 * plain leaves or nested Sum, Product and Powered nodes. Subtraction becomes adding a term times
 * minus one, and division becomes multiplying by a power of minus one. Equate runs Reduce and
 * then, as the EquateOptions flags direct, unfolds sums and products and merges like terms through
 * the CompoundAdd/CompoundMul double dispatch; a null merge result means no rule applied, and the
 * caller builds a plain Sum or Product. Composite nodes build their tree on the first
 * MakeExpression call and cache it, and Equals and GetHashCode work on that built tree.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;

namespace PelsaVan.Numerics
{

	using RoVecType = ReadOnlyVector<EquivalentExpressions>;

	public partial class EquivalentExpressions : OperatorDefinitionFunctionalCalculable<EquivalentExpressions>
	{
		/// <summary>式ツリー。Sum, Product, Powered では初めて使う時に作られる。</summary>
		private Expression _ex;
		/// <summary>
		/// The value type shared by a node and all its children; the Sum, Product and Powered
		/// constructors reject any child whose Type differs.
		/// </summary>
		private readonly Type _type;
		/// <summary>
		/// Default flags for values this instance creates; binary operations combine both sides'
		/// flags with a bitwise AND, so only flags set on both operands survive.
		/// </summary>
		private readonly EquateOptions _option;

		public EquateOptions EquateOption { get { return _option; } }
		public Type Type { get { return _type; } }

		/// <summary>
		/// IsBaseType reads the runtime type, so it already reports the subclass while the base
		/// constructor runs. Plain leaves must therefore carry a tree, and composite nodes may pass
		/// null and build one later. Any tree given must already have exactly the requested Type.
		/// </summary>
		private EquivalentExpressions( Expression ex, Type type, EquateOptions option )
		{
			Checker.ArgumentNotNull( type, 1 );
			if ( IsBaseType )
				Checker.ArgumentNotNull( ex, 1 );
			_ex = ex;
			_type = type;
			_option = option;
			if ( _ex != null )
				Checker.ArgumentTrue( _ex.Type == _type, 1 );
		}

		/// <summary>
		/// A mask, when given, replaces this instance's options outright rather than being ANDed
		/// with them; the new leaf keeps this instance's Type.
		/// </summary>
		private EquivalentExpressions Create( Expression ex, EquateOptions? mask = null )
		{
			var option = EquateOption;
			if ( mask.HasValue )
				option = mask.Value;
			var result = new EquivalentExpressions( ex, Type, option );
			return result;
		}

		/// <summary>
		/// The given tree goes through the ToConst extension and is then converted to this
		/// instance's Type; option falls back to this instance's options.
		/// </summary>
		private EquivalentExpressions CreateConst( Expression constant, EquateOptions? option = null )
		{
			var ex = ConvertExpression( ( constant ).ToConst(), Type );
			return new EquivalentExpressions( ex, Type, option ?? EquateOption );
		}

		/// <summary>
		/// Expression.Convert throws InvalidOperationException when no conversion exists between
		/// the two types. That exception is swallowed, and the ConvertTo extension is tried
		/// instead. A tree that already has the target type is returned untouched.
		/// </summary>
		private static Expression ConvertExpression( Expression ex, Type type )
		{
			Checker.ArgumentNotNull( ex, 1 );
			Checker.ArgumentNotNull( type, 1 );
			if ( ex.Type == type )
				return ex;
			Expression result = null;
			try
			{
				result = Expression.Convert( ex, type );
			}
			catch ( InvalidOperationException )
			{
			}
			if ( result == null )
				result = ( ex ).ConvertTo( type );
			return result;
		}

		/// <summary>
		/// A different target type rebuilds the value by converting the built tree and parsing the
		/// result again through FromExpression, keeping this instance's options.
		/// </summary>
		public EquivalentExpressions Convert( Type type )
		{
			Checker.ArgumentNotNull( type, 1 );
			if ( Type == type )
				return this;
			var ex = ConvertExpression( MakeExpression(), type );
			var result = FromExpression( ex, EquateOption );
			return result;
		}

		/// <summary>
		/// Leaves set _ex in the constructor, so the null-coalescing never calls MakeExpressionCore
		/// for them; composite nodes build their tree here once, convert it to Type, and keep it in
		/// _ex for later calls.
		/// </summary>
		public Expression MakeExpression()
		{
			_ex = _ex ?? ConvertExpression( MakeExpressionCore(), Type );
			return _ex;
		}
		/// <summary>
		/// Composite subclasses override this to assemble their tree from their children; the base
		/// version only hands back the stored field.
		/// </summary>
		internal virtual Expression MakeExpressionCore()
		{
			return _ex;
		}

		/// <summary>
		/// Returns the cached field without building it, so on a Sum, Product or Powered this is
		/// null until MakeExpression has run at least once.
		/// </summary>
		public Expression Expression { get { return _ex; } }

		/// <summary>
		/// True only for plain leaves; an instance of any subclass gives false.
		/// </summary>
		public bool IsBaseType { get { return this.GetType() == typeof( EquivalentExpressions ); } }


		/// <summary>
		/// Orders two term or factor lists element by element after sorting each by descending
		/// complexity. Each list is padded with nulls so the shorter one can run alongside the
		/// longer, and TakeWhile stops once both sides are null. A missing element is compared
		/// against the constant zero; if that comparison is also equal, a fixed 1 or -1 decides by
		/// which side is longer. The first nonzero result wins, and lists that match throughout
		/// give 0.
		/// </summary>
		private static int Compare( IEnumerable<EquivalentExpressions> one, IEnumerable<EquivalentExpressions> other )
		{
			one = Order( one, EquateOptions.DecendByComplex | EquateOptions.Sort, false, false );
			other = Order( other, EquateOptions.DecendByComplex | EquateOptions.Sort, false, false );
			one = one.Concat( TypeInference.Null<EquivalentExpressions>().Repeat( -1 ) );
			other = other.Concat( TypeInference.Null<EquivalentExpressions>().Repeat( -1 ) );
			var result = other.ZipKey( one ).TakeWhile( pair => (object)pair.Key != null || (object)pair.Value != null ).Select( pair =>
			{
				if ( (object)pair.Key != null )
					if ( (object)pair.Value != null )
						return pair.Key.CompareTo( pair.Value );
					else
						return pair.Key.CompareTo( __const_zero ).Cache()
							.If( re => re != 0,
								OperationInfoConverter.NoChange<int>(),
								_ => -1
							);
				else
					return __const_zero.CompareTo( pair.Value ).Cache()
						.If( re => re != 0,
							OperationInfoConverter.NoChange<int>(),
							_ => 1
						);
			} ).Where( dif => dif != 0 ).FirstOrDefault( 0 );
			return result;
		}

		/// <summary>
		/// A null argument ranks below any instance. Sums compare by their term lists, products by
		/// their factor lists, and two powers by base and then exponent; a single value compared
		/// with a sum or product is wrapped as a one-element list through Enumerate. Leaf pairs and
		/// the remaining mixes fall back to Expression2.Compare on the built trees.
		/// </summary>
		public sealed override int CompareTo( EquivalentExpressions other )
		{
			if ( (object)other == null )
				return 1;
			var result = this.TypeSwitch( 0 )
				.Case( ( Sum left ) => other.TypeSwitch( 0 )
					.Case( ( Sum right ) => Compare( left.SumList, right.SumList ) )
					.Default( () => Compare( left.SumList, other.Enumerate() ) ) )
				.Case( ( Product left ) => other.TypeSwitch( 0 )
					.Case( ( Sum right ) => Compare( left.Enumerate(), right.SumList ) )
					.Case( ( Product right ) => Compare( left.ProductList, right.ProductList ) )
					.Default( () => Compare( left.ProductList, other.Enumerate() ) ) )
				.Case( ( Powered left ) => other.TypeSwitch( 0 )
					.Case( ( Sum right ) => Compare( left.Enumerate(), right.SumList ) )
					.Case( ( Product right ) => Compare( left.Enumerate(), right.ProductList ) )
					.Case( ( Powered right ) => Compare( new[] { left.Base, left.Multiplier }, new[] { right.Base, right.Multiplier } ) )
					.Default( () => Expression2.Compare( left.MakeExpression(), other.MakeExpression() ) ) )
				.Default( () => other.TypeSwitch( 0 )
					.Case( ( Sum right ) => Compare( this.Enumerate(), right.SumList ) )
					.Case( ( Product right ) => Compare( this.Enumerate(), right.ProductList ) )
					.Default( () => Expression2.Compare( this.MakeExpression(), other.MakeExpression() ) ) );
			return result;
		}

		/// <summary>
		/// Parses a tree recursively into normalized form, using each operand's own parse with the
		/// same options. For example a - b becomes Sum(a, -1*b), and a / b becomes Product(a,
		/// b^-1). Operator kinds not listed, such as constants, parameters and calls, stay as
		/// single leaves.
		/// </summary>
		public static EquivalentExpressions FromExpression( Expression ex, EquateOptions option )
		{
			Checker.NotNull( ex, 1 );
			var innerExpressions = ex.GetInnerExpressions().Where();
			// The recursive parse applied to operands in every case below.
			var f = TypeInference<Expression>.Func<EquivalentExpressions>( e => FromExpression( e, option ) );
			switch ( ex.ToFundamentalFunction() )
			{
				case FundamentalFunction.UnaryPlus:
					{
						var list = innerExpressions.ToArray();
						// A lone operand is wrapped as a leaf with its own type and is not parsed
						// further; several operands are parsed and summed.
						if ( list.Length == 1 )
						{
							var inner = innerExpressions.Single();
							return new EquivalentExpressions( inner, inner.Type, option );
						}
						var result = Sum.FromList( list.Select( f ), option, ex );
						return result;
					}
				case FundamentalFunction.Negate:
					{
						var list = innerExpressions.ToArray();
						// With one operand the result is that operand as a leaf multiplied by
						// minus one through ToMinus; with several, each parsed operand is negated
						// before summing.
						if ( list.Length == 1 )
						{
							var inner = innerExpressions.Single();
							var single = new EquivalentExpressions( inner, inner.Type, option ).ToMinus();
							return single;
						}
						var result = Sum.FromList( list.Select( f ).Select( ee => ee.ToMinus() ), option, ex );
						return result;
					}
				case FundamentalFunction.Add:
					{
						var result = Sum.FromList( innerExpressions.Select( f ), option, ex );
						return result;
					}
				case FundamentalFunction.Subtract:
					{
						// Only the first operand keeps its sign; every later operand is negated,
						// so a - b - c sums a, -b and -c.
						var result = Sum.FromList( innerExpressions.Select( f ).Select( ( ee, i ) => i == 0 ? ee : ee.ToMinus() ), option, ex );
						return result;
					}
				case FundamentalFunction.Multiply:
					{
						var result = Product.FromList( innerExpressions.Select( f ), option, ex );
						return result;
					}
				case FundamentalFunction.Divide:
					{
						// The first operand stays; every later operand is raised to minus one, so
						// a / b / c multiplies a, b^-1 and c^-1.
						var result = Product.FromList( innerExpressions.Select( f ).Select( ( ee, i ) => i == 0 ? ee : ee.Power( ee.CreateMinusOne( option ) ) ), option, ex );
						return result;
					}
				case FundamentalFunction.Power:
					{
						// Only the first two parsed operands are used, as base and exponent.
						var prarmeters = innerExpressions.Select( f ).ToArray();
						var result = Powered.From( prarmeters.First(), prarmeters.ElementAt( 1 ), option, ex );
						Debug.Assert( result != null );
						return result;
					}
				default:
					return new EquivalentExpressions( ex, ex.Type, option );
			}
		}


		/// <summary>
		/// Builds a constant leaf of the requested type through Expression2.ExpressionConst; the
		/// double overload is what lets 0.5 be created.
		/// </summary>
		internal static EquivalentExpressions FromValue( int value, Type type, EquateOptions option )
		{
			var result = new EquivalentExpressions( Expression2.ExpressionConst( type, value ), type, option );
			return result;
		}
		internal static EquivalentExpressions FromValue( double value, Type type, EquateOptions option )
		{
			var result = new EquivalentExpressions( Expression2.ExpressionConst( type, value ), type, option );
			return result;
		}
		private EquivalentExpressions CreateZero( EquateOptions option )
		{
			var result = FromValue( 0, Type, option );
			return result;
		}
		private EquivalentExpressions CreateOne( EquateOptions? option = null )
		{
			var result = FromValue( 1, Type, option ?? EquateOption );
			return result;
		}
		private EquivalentExpressions CreateMinusOne( EquateOptions? option = null )
		{
			var result = FromValue( -1, Type, option ?? EquateOption );
			return result;
		}
		/// <summary>
		/// Supplies the exponent 0.5 that Sqrt unfolds into and that the log unfolding checks
		/// against.
		/// </summary>
		private EquivalentExpressions CreateDivided2( EquateOptions option )
		{
			var result = FromValue( 0.5, Type, option );
			return result;
		}
		/// <summary>
		/// Supplies the base used when Exp is unfolded into a power and the default log base
		/// checked in UnfoldPowerFunctionCore.
		/// </summary>
		private EquivalentExpressions CreateE( EquateOptions option )
		{
			var result = new EquivalentExpressions( Expression2.ExpressionE( Type ), Type, option );
			return result;
		}
		/// <summary>
		/// An int-typed zero with default options; Compare checks against it whenever one list has
		/// run out of elements.
		/// </summary>
		private static readonly EquivalentExpressions __const_zero = FromValue( 0, typeof( int ), EquateOptions.Default );

		/// <summary>
		/// Forces the tree to be built and cached, then XORs the hash of its node type with the
		/// hash of its text.
		/// </summary>
		public sealed override int GetHashCode()
		{
			var ex = MakeExpression();
			int result = 0;
			result ^= ex.NodeType.GetHashCode();
			result ^= ex.ToString().GetHashCode();
			return result;
		}

		/// <summary>
		/// Reads _ex directly; this is reached only by plain leaves, whose constructor guarantees
		/// the field is set, since Sum, Product and Powered all override ToString.
		/// </summary>
		public override string ToString()
		{
			return _ex.ToProgrammingCodetionText( ExpressionFormats.None );
		}


		public sealed override EquivalentExpressions Cast
		{
			get { return this; }
		}

		/// <summary>
		/// Equality compares the built trees through Expression2.Equals, so a Sum and a leaf that
		/// hold the same tree are equal.
		/// </summary>
		public sealed override bool Equals( EquivalentExpressions other )
		{
			if ( (object)other == null )
				return false;
			var ex = MakeExpression();
			var other_ex = other.MakeExpression();
			var result = Expression2.Equals( ex, other_ex );
			return result;
		}

		/// <summary>
		/// Both operands are flattened into term lists, each with its own options, and CompoundSum
		/// merges them under the AND of both option sets; Sum overrides this method with a plain
		/// concatenation.
		/// </summary>
		public override EquivalentExpressions Add( EquivalentExpressions value )
		{
			if ( this.GetType() == typeof( Sum ) )
				return value.Add( this );
			Checker.ArgumentNotNull( value, 1 );
			var result = CompoundSum(
				UnfoldSum( EquateOption ).Concat( value.UnfoldSum( value.EquateOption ) ),
				EquateOption & value.EquateOption
			);
			return result;
		}

		/// <summary>
		/// Both operands are flattened into factor lists with their own options and merged by
		/// CompoundProduct under the AND of both option sets; Product overrides this with a plain
		/// concatenation.
		/// </summary>
		public override EquivalentExpressions Multiply( EquivalentExpressions value )
		{
			if ( this.GetType() == typeof( Product ) )
				return value.Multiply( this );
			Checker.ArgumentNotNull( value, 1 );
			var result = CompoundProduct(
				UnfoldProduct( EquateOption ).Concat( value.UnfoldProduct( value.EquateOption ) ),
				EquateOption & value.EquateOption
			);
			return result;
		}

		/// <summary>
		/// Negation is multiplication by a minus-one constant, so when compounding is active a
		/// constant factor already in a product can absorb it.
		/// </summary>
		public override EquivalentExpressions ToMinus()
		{
			var result = CreateMinusOne().Multiply( this );
			return result;
		}

		/// <summary>
		/// Inversion is this value raised to minus one; for a Powered node the exponent is
		/// multiplied instead.
		/// </summary>
		public sealed override EquivalentExpressions ToInverse()
		{
			var result = Power( CreateMinusOne() );
			return result;
		}
		public override EquivalentExpressions Power( EquivalentExpressions power )
		{
			var result = CreatePower( this, power, EquateOption & power.EquateOption );
			return result;
		}

		/// <summary>
		/// Adds a constant one of this instance's Type with this instance's options; Decrement
		/// below does the same with minus one.
		/// </summary>
		public EquivalentExpressions Increment()
		{
			var result = Add( CreateOne() );
			return result;
		}

		public EquivalentExpressions Decrement()
		{
			var result = Add( CreateMinusOne() );
			return result;
		}

		/// <summary>
		/// Zero returns this instance unchanged. A positive count builds a LeftShift node, and any
		/// other count builds a RightShift node. Both use the count itself as the right operand and
		/// the operator method OperationInfo gives for the operand type.
		/// </summary>
		public EquivalentExpressions Shift( int shift )
		{
			if ( shift == 0 )
				return this;
			var ex = MakeExpression();
			var const_ex = Expression.Constant( shift );
			if ( shift > 0 )
			{
				var result = Create(
					Expression.LeftShift(
						ex,
						const_ex,
						OperationInfo.Method.LeftShift( ex.Type )
					)
				);
				return result;
			}
			else
			{
				var result = Create(
					Expression.RightShift(
						ex,
						const_ex,
						OperationInfo.Method.RightShift( ex.Type )
					)
				);
				return result;
			}
		}

		/// <summary>
		/// The result is an opaque leaf that the sum and product machinery does not look inside,
		/// and it takes the argument's options rather than ANDing both sides; And, Or and Xor below
		/// follow the same pattern.
		/// </summary>
		public EquivalentExpressions Mod( EquivalentExpressions value )
		{
			Checker.ArgumentNotNull( value, 1 );
			Expression ex = MakeExpression();
			Expression other = value.MakeExpression();
			var result = Create(
					Expression.Modulo(
						ex,
						other,
						OperationInfo.Method.Modulo( ex.Type )
					),
					value.EquateOption
				);
			return result;
		}

		public EquivalentExpressions And( EquivalentExpressions value )
		{
			Checker.ArgumentNotNull( value, 1 );
			Expression ex = this.MakeExpression();
			Expression other = value.MakeExpression();
			var result = Create(
					Expression.And(
						ex,
						other,
						OperationInfo.Method.And( ex.Type )
					),
					value.EquateOption
				);
			return result;
		}

		public EquivalentExpressions Or( EquivalentExpressions value )
		{
			Checker.ArgumentNotNull( value, 1 );
			Expression ex = MakeExpression();
			Expression other = value.MakeExpression();
			var result = Create(
					Expression.Or(
						ex,
						other,
						OperationInfo.Method.Or( ex.Type )
					),
					value.EquateOption
				);
			return result;
		}

		public EquivalentExpressions Xor( EquivalentExpressions value )
		{
			Checker.ArgumentNotNull( value, 1 );
			Expression ex = MakeExpression();
			Expression other = value.MakeExpression();
			var result = Create(
					Expression.ExclusiveOr(
						ex,
						other,
						OperationInfo.Method.ExclusiveOr( ex.Type )
					),
					value.EquateOption
				);
			return result;
		}

		/// <summary>
		/// Wraps the built tree in a Not node using the operator method for its type, keeping this
		/// instance's options; OnesComplement below does the same.
		/// </summary>
		public EquivalentExpressions Not()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Not(
						ex,
						OperationInfo.Method.Not( ex.Type )
					)
				);
			return result;
		}

		public EquivalentExpressions OnesComplement()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.OnesComplement(
						ex,
						OperationInfo.Method.OnesComplement( ex.Type )
					)
				);
			return result;
		}

		/// <summary>
		/// Builds a two-argument call with this value first and the new base second; the result
		/// keeps the base's options.
		/// </summary>
		public sealed override EquivalentExpressions Log( EquivalentExpressions newBase )
		{
			Checker.ArgumentNotNull( newBase, 1 );
			Expression ex = MakeExpression();
			Expression other_ex = newBase.MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Log( ex.Type ),
						ex, other_ex
					),
					newBase.EquateOption
				);
			return result;
		}

		/// <summary>
		/// Wraps the built tree in a call to the Ln method OperationInfo provides for its type.
		/// Exp, Sqrt and the inverse and hyperbolic functions below follow this pattern, while Sin,
		/// Cos and Tan use extension methods on Expression.
		/// </summary>
		public sealed override EquivalentExpressions Ln()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Ln( ex.Type ),
						ex
					)
				);
			return result;
		}

		public sealed override EquivalentExpressions Exp()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Exp( ex.Type ),
						ex
					)
				);
			return result;
		}

		public sealed override EquivalentExpressions Sqrt()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Sqrt( ex.Type ),
						ex
					)
				);
			return result;
		}

		public sealed override EquivalentExpressions Sin()
		{
			var result = Create( MakeExpression().Sin() );
			return result;
		}

		public sealed override EquivalentExpressions Cos()
		{
			var result = Create( MakeExpression().Cos() );
			return result;
		}

		public sealed override EquivalentExpressions Tan()
		{
			var result = Create( MakeExpression().Tan() );
			return result;
		}

		public sealed override EquivalentExpressions Acos()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Acos( ex.Type ),
						ex
					)
				);
			return result;
		}

		public sealed override EquivalentExpressions Asin()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Asin( ex.Type ),
						ex
					)
				);
			return result;
		}

		public sealed override EquivalentExpressions Atan()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Atan( ex.Type ),
						ex
					)
				);
			return result;
		}

		public sealed override EquivalentExpressions Sinh()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Sinh( ex.Type ),
						ex
					)
				);
			return result;
		}

		public sealed override EquivalentExpressions Cosh()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Cosh( ex.Type ),
						ex
					)
				);
			return result;
		}

		public sealed override EquivalentExpressions Tanh()
		{
			Expression ex = MakeExpression();
			var result = Create(
					Expression.Call(
						OperationInfo.Method.Tanh( ex.Type ),
						ex
					)
				);
			return result;
		}

		/// <summary>
		/// A null tree passes through, which covers static calls with no Object and switches with
		/// no default body; otherwise the tree is parsed, equated and rebuilt.
		/// </summary>
		private static Expression EquateExpression( EquateOptions option, Expression ex )
		{
			if ( ex != null )
				ex = FromExpression( ex, option ).Equate( option ).MakeExpression();
			return ex;
		}

		/// <summary>
		/// Equates the target and each argument, then rebuilds the node through its Update method,
		/// so only child trees that changed alter the node.
		/// </summary>
		private EquivalentExpressions EquateCore( EquateOptions option, Func<Expression, IEnumerable<Expression>, Expression> update, Expression obj, IEnumerable<Expression> args )
		{
			obj = EquateExpression( option, obj );
			args = args.Select( arg => EquateExpression( option, arg ) ).ToArray();
			var updatedExpression = update( obj, args );
			return EquateCore( option, updatedExpression );
		}
		/// <summary>
		/// When equating produced a tree equal to the current one, this instance is returned
		/// instead of a fresh parse.
		/// </summary>
		private EquivalentExpressions EquateCore( EquateOptions option, Expression newExp )
		{
			if ( Expression2.Equals( newExp, MakeExpression() ) )
				return this;
			var ee = FromExpression( newExp, option );
			return ee;
		}
		/// <summary>
		/// Reduce always runs first, so constant folding and 0/1 removal happen before terms are
		/// unfolded or merged.
		/// </summary>
		public EquivalentExpressions Equate( EquateOptions option )
		{
			var self = Reduce( option );
			var result = self.EquateCore( option );
			return result;
		}
		/// <summary>
		/// Leaves may first have their call arguments or branches equated; after that the code
		/// makes two passes, one for sums and one for products. A pass returns as soon as it
		/// changes something; otherwise the next pass runs, and an unchanged value comes back as
		/// itself.
		/// </summary>
		private EquivalentExpressions EquateCore( EquateOptions option )
		{
			if ( IsBaseType )
			{
				// This branch returns for every kind of node, so when EquateFunctionArguments is
				// set a leaf never reaches the switch-parameter handling or the unfolding passes
				// below.
				if ( ( option & EquateOptions.EquateFunctionArguments ) != 0 )
				{
					return MakeExpression().TypeSwitch( this )
						.Case( (InvocationExpression ex ) => EquateCore( option, ex.Update, ex.Expression, ex.Arguments ) )
						.Case( (MethodCallExpression ex ) => EquateCore( option, ex.Update, ex.Object, ex.Arguments ) )
						.Case( (IndexExpression ex ) => EquateCore( option, ex.Update, ex.Object, ex.Arguments ) )
						.Result;
				}
				// Rewrites the test and both branches of a conditional, and the switch value,
				// every case's test values and body, and the default body of a switch, each
				// through EquateExpression.
				if ( ( option & EquateOptions.EquateSwitchParameters ) != 0 )
				{
					return MakeExpression().TypeSwitch( this )
						.Case( (ConditionalExpression ex ) => EquateCore( option, ex.Update( EquateExpression( option, ex.Test ), EquateExpression( option, ex.IfTrue ), EquateExpression( option, ex.IfFalse ) ) ) )
						.Case( (SwitchExpression ex ) => EquateCore( option, ex.Update( EquateExpression( option, ex.SwitchValue ), ex.Cases.Select( cs => cs.Update( cs.TestValues.Select( tv => EquateExpression( option, tv ) ), EquateExpression( option, cs.Body ) ) ), EquateExpression( option, ex.DefaultBody ) ) ) )
						.Result;
				}
			}
			foreach ( var step in Enumerable.Range( 0, 2 ) )
			{
				// Without PriorCompoundingToPower, step 0 runs the sum pass and step 1 the product
				// pass; setting that flag swaps them through the XOR.
				if ( step == 0 ^ ( ( option & EquateOptions.PriorCompoundingToPower ) != 0 ) )
				{
					if ( ( option & EquateOptions.UnfoldSum ) != 0 )
					{
						// Flattens into terms, optionally unfolds power functions in each, then
						// equates each term and merges them. A single term that differs from this
						// value is equated on its own; a single unchanged term falls through to
						// the next pass.
						var unfold = UnfoldSum( option );
						var multi = unfold
							.Select( ee => ee.UnfoldPowerFunction( option ) )
							.ToArray();
						if ( multi.Length > 1 )
							return CompoundSum( multi.Select( e => e.Equate( option ) ), option );
						else if ( multi.Length == 1 && !this.Equals( multi[0] ) )
							return multi[0].Equate( option );
					}
					else if ( ( option & EquateOptions.CompoundSumToMultiply ) != 0 )
					{
						// Only a Sum is re-merged here; any other node comes back unchanged.
						// Either way the method returns, so the product pass is skipped.
						var result = this.TypeSwitch( this )
							.Case( ( Sum sum ) => CompoundSum( sum.SumList, option ) )
							.Result;
						return result;
					}
				}
				else
				{
					if ( ( option & EquateOptions.UnfoldProduct ) != 0 )
					{
						// Same shape as the sum pass but over factors, merged by CompoundProduct.
						var unfold = UnfoldProduct( option );
						var multi = unfold
							.Select( ee => ee.UnfoldPowerFunction( option ) )
							.ToArray();
						if ( multi.Length > 1 )
							return CompoundProduct( multi.Select( e => e.Equate( option ) ), option );
						else if ( multi.Length == 1 && !this.Equals( multi[0] ) )
							return multi[0].Equate( option );
					}
					else if ( ( option & EquateOptions.CompoundProductToPower ) != 0 )
					{
						// Only a Product is re-merged; any other node comes back unchanged and the
						// sum pass is skipped if it had not run yet.
						var result = this.TypeSwitch( this )
							.Case( ( Product prod ) => CompoundProduct( prod.ProductList, option ) )
							.Result;
						return result;
					}
				}
			}
			return this;
		}

		/// <summary>
		/// Power functions are rewritten only when UnfoldPowerFunction is set; otherwise the value
		/// is returned as is.
		/// </summary>
		private EquivalentExpressions UnfoldPowerFunction( EquateOptions option )
		{
			if ( ( option & EquateOptions.UnfoldPowerFunction ) != 0 )
				return UnfoldPowerFunctionCore( option );
			return this;
		}
		/// <summary>
		/// Applies only to plain leaves. Exp(x) becomes e^x, and Sqrt(x) becomes x^0.5 built from
		/// CreateDivided2. A log call is replaced by its inner function's first argument only when
		/// the checks below pass, and that argument is then unfolded recursively. Every other shape
		/// is returned unchanged.
		/// </summary>
		private EquivalentExpressions UnfoldPowerFunctionCore( EquateOptions option )
		{
			if ( this.GetType() != typeof( EquivalentExpressions ) || MakeExpression() == null )
				return this;
			var innerEE = TypeInference<Expression>.Func<EquivalentExpressions>( e => FromExpression( e, option ) );
			switch ( Expression.ToFundamentalFunction() )
			{
				case FundamentalFunction.Exp:
					return CreatePower( CreateE( option ), this.Expression.GetInnerExpressions().Select( innerEE ).First(), option );
				case FundamentalFunction.Sqrt:
					return CreatePower( this.Expression.GetInnerExpressions().Select( innerEE ).First(), CreateDivided2( option ), option );
				case FundamentalFunction.Ln:
				case FundamentalFunction.Log:
					{
						var baseEE = this.Expression.GetInnerExpressions();
						var inner = baseEE.FirstOrDefault();
						if ( inner == null )
							return this;
						var innerType = inner.ToFundamentalFunction();
						// Ln of a square root is kept as a leaf.
						if ( Expression.ToFundamentalFunction() == FundamentalFunction.Ln
							&& innerType == FundamentalFunction.Sqrt )
							return this;
						var innerInnerEE = inner.GetInnerExpressions();
						var innerInner = innerInnerEE.FirstOrDefault();
						// Ln(Exp(y)) unfolds to y.
						if ( Expression.ToFundamentalFunction() == FundamentalFunction.Ln
							&& innerType == FundamentalFunction.Exp )
						{
							return FromExpression( innerInner, option ).UnfoldPowerFunctionCore( option );
						}
						else
						{
							// Ln has a single argument, so the default makes e the log base here;
							// Log uses its own second argument.
							var exp = baseEE.Skip( 1 ).FirstOrDefault( CreateE( option ).MakeExpression() );
							var innerInnerExp = innerInnerEE.Skip( 1 ).FirstOrDefault();
							// The log base must match the value checked for the inner kind, for
							// example Log(Exp(y), e) unfolds to y; any mismatch or other inner
							// kind leaves the leaf unchanged.
							switch ( innerType )
							{
								case FundamentalFunction.Sqrt:
									if ( !Expression2.Equals( exp, CreateDivided2( option ).MakeExpression() ) )
										return this;
									break;
								case FundamentalFunction.Exp:
									if ( !Expression2.Equals( exp, CreateE( option ).MakeExpression() ) )
										return this;
									break;
								case FundamentalFunction.Power:
									if ( !Expression2.Equals( exp, innerInnerExp ) )
										return this;
									break;
								default:
									return this;
							}
							return FromExpression( innerInner, option ).UnfoldPowerFunctionCore( option );
						}
					}
				default:
					return this;
			}
		}

		/// <summary>
		/// With ReduceConst, a tree that contains no free parameter is handed to CreateConst with
		/// the given options; composite subclasses override this to reduce their children instead.
		/// </summary>
		internal virtual EquivalentExpressions Reduce( EquateOptions option )
		{
			var ex = MakeExpression();
			if ( ( option & EquateOptions.ReduceConst ) != 0 )
			{
				if ( !ex.ContainsFreeParameter() )
					return CreateConst( ex, option );
			}
			return this;
		}

		/// <summary>
		/// Leaves unfold to themselves; Sum, Product and Powered override both unfolders.
		/// </summary>
		internal virtual EquivalentExpressions[] UnfoldSum( EquateOptions option )
		{
			return new[] { this };
		}

		internal virtual EquivalentExpressions[] UnfoldProduct( EquateOptions option )
		{
			return new[] { this };
		}

		/// <summary>
		/// Adds one to one; with ReduceConstAdd this folds to the constant two, and otherwise it is
		/// a Sum of two ones. Used as the coefficient when x + x is merged.
		/// </summary>
		private EquivalentExpressions Create2Compound( EquateOptions option )
		{
			var one = CreateOne( option );
			var result = one.AddOrCompound( one, option );
			return result;
		}

		/// <summary>
		/// A null from CompoundAdd means no merging rule applied, so the two values are kept as
		/// separate terms of a new Sum.
		/// </summary>
		private EquivalentExpressions AddOrCompound( EquivalentExpressions other, EquateOptions option )
		{
			var result = CompoundAdd( other, option )
				?? CreateSum( new[] { this, other }, option );
			return result;
		}

		/// <summary>
		/// With Reduce01, adding zero returns the other side. The runtime type of the argument
		/// picks one CompoundAddCore overload on this instance, and subclasses override those
		/// overloads, so both runtime types together select the static rule that is run.
		/// </summary>
		private EquivalentExpressions CompoundAdd( EquivalentExpressions other, EquateOptions option )
		{
			if ( ( option & EquateOptions.Reduce01 ) != 0 )
			{
				if ( other.IsSameValue( 0 ) )
					return this;
				if ( this.IsSameValue( 0 ) )
					return other;
			}
			var result = other.TypeSwitch()
				.Case( ( Sum cast ) => CompoundAddCore( cast, option ) )
				.Case( ( Product cast ) => CompoundAddCore( cast, option ) )
				.Case( ( Powered cast ) => CompoundAddCore( cast, option ) )
				.Default( () => CompoundAddCore( other, option ) );
			return result;
		}

		/// <summary>
		/// For a plain leaf the static rule receives the leaf first; adding a Powered node is cast
		/// down so it reaches the leaf/leaf rule, which returns null unless both sides are leaves.
		/// </summary>
		internal virtual EquivalentExpressions CompoundAddCore( Sum other, EquateOptions option )
		{
			return CompoundAddCore( this, other, option );
		}

		internal virtual EquivalentExpressions CompoundAddCore( Product other, EquateOptions option )
		{
			return CompoundAddCore( this, other, option );
		}

		internal virtual EquivalentExpressions CompoundAddCore( Powered other, EquateOptions option )
		{
			return CompoundAddCore( this, (EquivalentExpressions)other, option );
		}

		internal virtual EquivalentExpressions CompoundAddCore( EquivalentExpressions other, EquateOptions option )
		{
			return CompoundAddCore( this, other, option );
		}

		/// <summary>
		/// As AddOrCompound, but falls back to a two-factor Product.
		/// </summary>
		private EquivalentExpressions MulOrCompound( EquivalentExpressions other, EquateOptions option )
		{
			var result = CompoundMul( other, option )
				?? CreateProduct( new[] { this, other }, option );
			return result;
		}

		/// <summary>
		/// With Reduce01, multiplying by zero gives zero and multiplying by one gives the other
		/// side; checks run in that order, so 0 * 1 is zero. The zero is built in the type of
		/// whichever side is kept.
		/// </summary>
		private EquivalentExpressions CompoundMul( EquivalentExpressions other, EquateOptions option )
		{
			if ( ( option & EquateOptions.Reduce01 ) != 0 )
			{
				if ( other.IsSameValue( 0 ) )
					return CreateZero( option );
				if ( other.IsSameValue( 1 ) )
					return this;
				if ( this.IsSameValue( 0 ) )
					return other.CreateZero( option );
				if ( this.IsSameValue( 1 ) )
					return other;
			}
			var result = other.TypeSwitch()
				.Case( ( Sum cast ) => CompoundMulCore( cast, option ) )
				.Case( ( Product cast ) => CompoundMulCore( cast, option ) )
				.Case( ( Powered cast ) => CompoundMulCore( cast, option ) )
				.Default( () => CompoundMulCore( other, option ) );
			return result;
		}

		internal virtual EquivalentExpressions CompoundMulCore( Sum other, EquateOptions option )
		{
			return CompoundMulCore( this, (EquivalentExpressions)other, option );
		}

		internal virtual EquivalentExpressions CompoundMulCore( Product other, EquateOptions option )
		{
			return CompoundMulCore( this, other, option );
		}

		internal virtual EquivalentExpressions CompoundMulCore( Powered other, EquateOptions option )
		{
			return CompoundMulCore( this, other, option );
		}

		internal virtual EquivalentExpressions CompoundMulCore( EquivalentExpressions other, EquateOptions option )
		{
			return CompoundMulCore( this, other, option );
		}
		/// <summary>
		/// When CompoundPow yields null, an ordinary Power call is used instead.
		/// </summary>
		private EquivalentExpressions PowOrCompound( EquivalentExpressions other, EquateOptions option )
		{
			var result = CompoundPow( other, option ) ?? Power( other );
			return result;
		}


		#region Element Creators

		/// <summary>
		/// A null list yields null. Each term is converted to this instance's Type, and an empty
		/// list becomes the constant zero because Sum.FromList returns null for it. A single term
		/// comes back by itself.
		/// </summary>
		private EquivalentExpressions CreateSum( IEnumerable<EquivalentExpressions> inners, EquateOptions option, Expression ex = null )
		{
			if ( inners == null )
				return null;
			if ( ex != null )
				ex = ConvertExpression( ex, Type );
			inners = inners.Select( ee => ee.Convert( Type ) );
			var result = Sum.FromList( inners, option, ex ) ?? CreateZero( option );
			return result;
		}

		/// <summary>
		/// Same as CreateSum but an empty list becomes the constant one.
		/// </summary>
		private EquivalentExpressions CreateProduct( IEnumerable<EquivalentExpressions> inners, EquateOptions option, Expression ex = null )
		{
			if ( inners == null )
				return null;
			if ( ex != null )
				ex = ConvertExpression( ex, Type );
			inners = inners.Select( ee => ee.Convert( Type ) );
			var result = Product.FromList( inners, option, ex ) ?? CreateOne( option );
			return result;
		}
		/// <summary>
		/// A null base yields null and a null exponent yields the base unchanged; both parts and
		/// any given tree are converted to this instance's Type first.
		/// </summary>
		private EquivalentExpressions CreatePower( EquivalentExpressions @base, EquivalentExpressions power, EquateOptions option, Expression ex = null )
		{
			if ( (object)@base == null )
				return null;
			if ( (object)power == null )
				return @base;
			@base = @base.Convert( Type );
			power = power.Convert( Type );
			if ( ex != null )
				ex = ConvertExpression( ex, Type );
			return Powered.From( @base, power, option, ex );
		}

		#endregion

		/// <summary>
		/// Each factor is unfolded into its sum terms, and ZipCross turns those term lists into
		/// factor tuples that are each merged by CompoundProduct. When that gives at most one
		/// tuple, the node is returned as its own single term.
		/// </summary>
		private EquivalentExpressions[] UnfoldCrossMulSum( IEnumerable<EquivalentExpressions> list, EquateOptions option )
		{
			var crosList = list
				.Select( ee => ee.UnfoldSum( option ) )
			  .ZipCross()
			  .Select( prod => prod.ToArrayCast<EquivalentExpressions>() )
			  .ToArray();
			if ( crosList.Length <= 1 )
				return new[] { this };
			var reduced = crosList
				.Select( prod => CompoundProduct( prod, option ) )
				.ToArray();
			return reduced;
		}

		#region Helper

		/// <summary>
		/// Reduces every element and, with a remove predicate, drops matching ones. It returns null
		/// when nothing was dropped and every reduced element is the same reference as its
		/// original, so callers can keep the existing node. A null list also yields null.
		/// </summary>
		private static IEnumerable<EquivalentExpressions> GetReducedList( IEnumerable<EquivalentExpressions> list, EquateOptions option, Predicate<EquivalentExpressions> remove = null )
		{
			if ( list == null )
				return null;
			var pairs = list.ZipValue( ee => ee.Reduce( option ) );
			if ( remove != null )
				pairs = pairs.SelectValues( ee => remove( ee ) ? null : ee );
			pairs = pairs.ToArray();
			var result = pairs.Any( ee => (object)ee.Value == null || !ReferenceEquals( ee.Key, ee.Value ) )
				? pairs.SelectValue().Where()
				: null;
			return result;
		}
		/// <summary>
		/// Sorts the list, then tries to merge each element with the incoming value. The first
		/// element whose merge is non-null is replaced by that result in a copy of the list. Null
		/// means no element merged, for example (x + y) + z when z matches neither term.
		/// </summary>
		private static IEnumerable<EquivalentExpressions> GetExchangedList( IEnumerable<EquivalentExpressions> list, Func<EquivalentExpressions, EquivalentExpressions> compounding )
		{
			list = Order( list, EquateOptions.DecendByComplex | EquateOptions.Sort, false, false ).ToArray();
			var result = list
				.Select( compounding )
				.Indexed()
				.Where( pair => (object)pair.Element != null )
				.Select( compound => list.SelectAt( compound.Index, _ => compound.Element ).ToArray() )
				.FirstOrDefault();
			return result;
		}
		/// <summary>
		/// Without the Sort flag the list is returned in its original order. The sum, product or
		/// general descending flag, chosen by context, flips the comparison sign, so with
		/// DecendByComplexInSumation a sum is sorted from greatest to least under CompareTo.
		/// </summary>
		private static IEnumerable<EquivalentExpressions> Order( IEnumerable<EquivalentExpressions> list, EquateOptions option, bool sum = false, bool prod = false )
		{
			if ( ( option & EquateOptions.Sort ) == 0 )
				return list;
			int sign = 1;
			if ( sum )
				sign = ( option & EquateOptions.DecendByComplexInSumation ) == 0 ? 1 : -1;
			else if ( prod )
				sign = ( option & EquateOptions.DecendByComplexInProduction ) == 0 ? 1 : -1;
			else
				sign = ( option & EquateOptions.DecendByComplex ) == 0 ? 1 : -1;
			var array = list.ToArrayCast<EquivalentExpressions>();
			TypeInference.Sort(
				array,
				( x, y ) => sign * x.CompareTo( y )
			);
			return array;
		}

		/// <summary>
		/// An empty list gives zero. Terms are sorted in the sum order before any merging.
		/// </summary>
		private EquivalentExpressions CompoundSum( IEnumerable<EquivalentExpressions> sumList, EquateOptions option )
		{
			if ( !sumList.Any() )
				return CreateZero( option );
			var orderedList = Order( sumList, option, sum: true );

			if ( ( option & EquateOptions.CompoundNonConstFactorsToMultiply ) != 0 )
			{
				#region Compound Non Const Factors To Multiply

				// Each term is split into a non-constant part and a product of its constant leaf
				// factors, and terms are grouped by the non-constant part. The constants in each
				// group are added and multiplied back onto it. For x + 2*x the constants are the
				// one from CompoundProduct of an empty list and 2, giving (1+2)*x.
				var result = orderedList
					.Select( ee => ee.UnfoldProduct( option ).ZipKey( ee2 => ee2.IsBaseType && ee2.MakeExpression().NodeType == ExpressionType.Constant ).ToArray() )
					.Select(
						prod => TypeInference.KeyValuePair(
							CompoundProduct( prod.Where( pair => !pair.Key ).SelectValue(), option, false ),
							CompoundProduct( prod.Where( pair => pair.Key ).SelectValue(), option, false )
						)
					)
					.GroupBy()
					.Select( group => CreateProduct(
						new[] { group.Aggregate( ( x, y ) => x.AddOrCompound( y, option ) ), group.Key },
						option )
					).ToArray();
				var sum = CreateSum( result, option );
				return sum;

				#endregion
			}
			else if ( ( option & EquateOptions.CompoundSumToMultiply ) != 0 )
			{
				// Merges the terms left to right, each step trying CompoundAdd before falling back
				// to a Sum.
				var shere = orderedList
					.Aggregate( ( x, y ) => x.AddOrCompound( y, option ) );
				return shere;
			}
			else
			{
				var result = CreateSum( orderedList, option );
				return result;
			}
		}
		/// <summary>
		/// An empty list gives one. Factors are sorted only when sort is true, so callers inside
		/// CompoundSum keep the given order.
		/// </summary>
		private EquivalentExpressions CompoundProduct( IEnumerable<EquivalentExpressions> prodList, EquateOptions option, bool sort = false )
		{
			if ( !prodList.Any() )
				return CreateOne( option );

			var orderedList = prodList;
			if ( sort )
				orderedList = Order( prodList, option, prod: true );

			if ( ( option & EquateOptions.CompoundProductToPower ) != 0 )
			{
				// Merges factors left to right, each step trying CompoundMul before falling back
				// to a Product.
				var shere = orderedList
					.Aggregate( ( x, y ) => x.MulOrCompound( y, option ) );
				return shere;
			}
			else
			{
				var result = CreateProduct( orderedList, option );
				return result;
			}
		}

		#endregion

		#region Compoundings

		[Conditional( "DEBUG" )]
		private static void CompoundAddCoreStart( EquivalentExpressions self, EquivalentExpressions other )
		{
		}

		/// <summary>
		/// Handles two plain leaves only; any composite side gives null. With ReduceConstAdd two
		/// constants fold, so 2 + 3 becomes CreateConst of their sum tree.
		/// </summary>
		private static EquivalentExpressions CompoundAddCore( EquivalentExpressions self, EquivalentExpressions other, EquateOptions option )
		{
			if ( self.IsBaseType && other.IsBaseType )
			{
				var ex1 = self.MakeExpression();
				var ex2 = other.MakeExpression();
				if ( ( option & EquateOptions.ReduceConstAdd ) != 0 )
					if ( ex1.NodeType == ExpressionType.Constant && ex2.NodeType == ExpressionType.Constant )
					{
						var result = self.CreateConst( ex1.Add( ex2 ), option );
						return result;
					}
				// Two equal non-constant leaves are combined; x + x becomes (1+1)*x.
				if ( ( option & EquateOptions.CompoundSumToMultiply ) != 0 )
					if ( ex1.NodeType != ExpressionType.Constant && ex2.NodeType != ExpressionType.Constant && Expression2.Equals( ex1, ex2 ) )
					{
						var result = self.Create2Compound( option ).MulOrCompound( self, option );
						return result;
					}
			}
			return null;
		}

		/// <summary>
		/// Never returns null: the leaf either merges with one existing term or is appended as a
		/// new term. For example (x + y) + x with CompoundSumToMultiply replaces the matching x by
		/// the merged x + x.
		/// </summary>
		private static EquivalentExpressions CompoundAddCore( EquivalentExpressions self, Sum other, EquateOptions option )
		{
			var result = other.CreateSum(
				GetExchangedList( other.SumList, ee => ee.CompoundAdd( self, option ) )
					?? other.SumList.ConcatItem( self ), option );
			Debug.Assert( result != null );
			return result;
		}

		private static EquivalentExpressions CompoundAddCore( EquivalentExpressions self, Product other, EquateOptions option )
		{
			// CompoundFactorsToMultiply allows any leaf; with only
			// CompoundNonConstFactorsToMultiply the added value must not be a constant. It must
			// then appear as a factor of the product, for example x + 3*x.
			if ( ( option & EquateOptions.CompoundFactorsToMultiply ) != 0
				|| ( option & EquateOptions.CompoundNonConstFactorsToMultiply ) != 0 && self.MakeExpression().NodeType != ExpressionType.Constant )
			{
				int index = other.ProductList.IndexOf( self );
				// Under CompoundNonConstFactorsToMultiply every other factor must be constant, so
				// x + 3*y*x stays unmerged.
				if ( index >= 0 )
					if ( other.ProductList.Select( ( ee, i ) => i == index || ee.MakeExpression().NodeType == ExpressionType.Constant ).All()
						|| ( option & EquateOptions.CompoundNonConstFactorsToMultiply ) == 0 )
					{
						// The product minus the matched factor is built with CreateProduct. With
						// one remaining factor that gives the factor itself, so (rest + 1) * self
						// is formed.
						var result = self.CreateProduct(
								other.ProductList.Where( ( v, i ) => i != index ), option
							)
							.AddOrCompound( other.CreateOne( option ), option )
							.MulOrCompound( self, option );
						Debug.Assert( result != null );
						return result;
					}
			}
			return null;
		}

		/// <summary>
		/// Concatenates both term lists and reduces them. ReduceCore returns null when no term
		/// changes, in which case AddOrCompound falls back to a new Sum that flattens both.
		/// </summary>
		private static EquivalentExpressions CompoundAddCore( Sum self, Sum other, EquateOptions option )
		{
			var result = self.ReduceCore( self.SumList.Concat( other.SumList ), option );
			return result;
		}

		/// <summary>
		/// Factors found in both products are pulled out, so a*b + a*c becomes a*(b+c). Each match
		/// consumes one factor of the other list, so repeated factors pair one to one.
		/// </summary>
		private static EquivalentExpressions CompoundAddCore( Product self, Product other, EquateOptions option )
		{
			if ( ( option & EquateOptions.CompoundFactorsToMultiply ) != 0
				|| ( option & EquateOptions.CompoundNonConstFactorsToMultiply ) != 0 )
			{
				var otherRest = other.ProductList.ToList();
				var selfRest = new Queue<EquivalentExpressions>();
				var common = new Queue<EquivalentExpressions>();
				foreach ( var factor in self.ProductList )
				{
					int index = otherRest.IndexOf( factor );
					// Under CompoundNonConstFactorsToMultiply constant factors are never treated
					// as shared.
					if ( index >= 0 && ( option & EquateOptions.CompoundNonConstFactorsToMultiply ) != 0
						&& otherRest[index].MakeExpression().NodeType == ExpressionType.Constant )
						index = -1;
					if ( index >= 0 )
					{
						common.Enqueue( otherRest[index] );
						otherRest.RemoveAt( index );
					}
					else
						selfRest.Enqueue( factor );
				}
				// Under that flag every leftover factor must be constant, so 2*x + 3*x gives
				// x*(2+3) while 2*x*y + 3*x gives null.
				if ( ( option & EquateOptions.CompoundNonConstFactorsToMultiply ) != 0 )
					if ( selfRest.Concat( otherRest ).Any( nf => nf.MakeExpression().NodeType != ExpressionType.Constant ) )
						return null;
				if ( common.Count > 0 )
				{
					var result = self.CreateProduct( common, option )
						.MulOrCompound(
							self.CreateProduct( selfRest, option ).AddOrCompound( self.CreateProduct( otherRest, option ), option ),
							option );
					return result;
				}
			}
			return null;
		}

		[Conditional( "DEBUG" )]
		private static void CompoundMulCoreStart( EquivalentExpressions self, EquivalentExpressions other )
		{
		}

		/// <summary>
		/// Never returns null: the value merges with the first factor that accepts it, or is
		/// appended as a new factor.
		/// </summary>
		private static EquivalentExpressions CompoundMulCore( EquivalentExpressions self, Product other, EquateOptions option )
		{
			var result = other.CreateProduct(
				GetExchangedList( other.ProductList, ee => ee.CompoundMul( self, option ) )
					?? other.ProductList.ConcatItem( self ), option );
			Debug.Assert( result != null );
			return result;
		}
		/// <summary>
		/// x * x^n becomes x^(n+1) when CompoundProductToPower is set and the base equals the
		/// multiplied value.
		/// </summary>
		private static EquivalentExpressions CompoundMulCore( EquivalentExpressions self, Powered other, EquateOptions option )
		{
			if ( ( option & EquateOptions.CompoundProductToPower ) != 0 && other.Base.Equals( self ) )
			{
				var result = other.Base.PowOrCompound( other.Multiplier.AddOrCompound( self.CreateOne( option ), option ), option );
				Debug.Assert( result != null );
				return result;
			}
			return null;
		}

		/// <summary>
		/// Concatenates both factor lists and reduces them; null when no factor changes, leaving
		/// MulOrCompound to build a flattened Product.
		/// </summary>
		private static EquivalentExpressions CompoundMulCore( Product self, Product other, EquateOptions option )
		{
			var result = self.ReduceCore( self.ProductList.Concat( other.ProductList ), option );
			return result;
		}

		/// <summary>
		/// x^a * x^b becomes x^(a+b) whenever the bases are equal, with no option check; differing
		/// bases give null.
		/// </summary>
		private static EquivalentExpressions CompoundMulCore( Powered self, Powered other, EquateOptions option )
		{
			if ( self.Base.Equals( other.Base ) )
			{
				var result = self.Base.PowOrCompound( self.Multiplier.AddOrCompound( other.Multiplier, option ), option );
				return result;
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Splits an integer constant n into |n| copies of one, or of minus one when n is negative,
		/// so 3 gives [1, 1, 1] and -2 gives [-1, -1]. Zero, composite values, values with no
		/// integer result and an InvalidCastException while reading the value all leave the
		/// single-element array [this].
		/// </summary>
		internal EquivalentExpressions[] IntegerUnfold( EquateOptions option )
		{
			if ( IsBaseType )
				try
				{
					var value = GetIntegerValue( MakeExpression() );
					if ( value != null && value != 0 )
					{
						var one = value > 0 ? CreateOne( option ) : CreateMinusOne( option );
						var result = one.Cache().Repeat( Math.Abs( value.Value ) ).ToArray();
						return result;
					}
				}
				catch ( InvalidCastException )
				{
				}
			return new[] { this };
		}

		/// <summary>
		/// The derivative is parsed with EquateOptions.None, whatever options this instance
		/// carries.
		/// </summary>
		private EquivalentExpressions Differentiate( ParameterExpression x )
		{
			var ex = MakeExpression();
			var result = FromExpression( ex.Differentiate( x ), EquateOptions.None );
			return result;
		}

		#region Element Classe

		#region Sum
		internal sealed partial class Sum : EquivalentExpressions
		{
			/// <summary>
			/// The terms. FromList builds a Sum only for two or more terms, none of them a Sum,
			/// though the constructor checks only for at least one.
			/// </summary>
			private readonly RoVecType _sum;


			/// <summary>
			/// Every term must already have the requested type; FromList converts them before
			/// calling here.
			/// </summary>
			private Sum( RoVecType inners,
				Expression ex, Type type, EquateOptions option )
				: base( ex, type, option )
			{
				_sum = inners;
				Checker.ArgumentTrue( _sum.Count > 0, 1 );
				Checker.ArgumentTrue( _sum.All( ee => ee.Type == type ), 1 );
			}

			public RoVecType SumList { get { return _sum; } }

			/// <summary>
			/// The type comes from the given tree or else from the first term. Each Sum term is
			/// replaced by its own terms, and the terms are sorted in sum order and converted to
			/// that type. No terms gives null and one term is returned by itself, so callers see a
			/// Sum only for two or more.
			/// </summary>
			internal static EquivalentExpressions FromList( IEnumerable<EquivalentExpressions> inners, EquateOptions option, Expression ex )
			{
				if ( inners == null )
					return null;
				var type = ex != null
					? ex.Type
					: inners.Select( ee => ee.Type ).FirstOrDefault();

				var copy = Order(
						inners
							.Where()
							.SelectMany( InnerExpand ),
						option, sum: true )
					.Select( ee => ee.Convert( type ) )
					.ToArrayCast<EquivalentExpressions>()
					.ToReadOnlyVector();
				if ( copy.Count >= 2 )
					return new Sum( copy, ex, type, option );
				if ( copy.Count == 1 )
					return copy[0];
				return null;
			}
			/// <summary>
			/// Expands one level only; nested sums are already flat because every Sum is built
			/// through FromList.
			/// </summary>
			private static IEnumerable<EquivalentExpressions> InnerExpand( EquivalentExpressions inner )
			{
				var s = inner as Sum;
				if ( (object)s != null )
					foreach ( var item in s.SumList )
						yield return item;
				else
					yield return inner;
			}

			/// <summary>
			/// Folds the terms left to right with Expression.Add, so terms a, b, c give (a + b) +
			/// c.
			/// </summary>
			internal sealed override Expression MakeExpressionCore()
			{
				var result = SumList.Select( inner => inner.MakeExpression() ).Aggregate( Expression.Add );
				return result;
			}

			/// <summary>
			/// These overrides reorder each pair so the static rule gets the other value first and
			/// this Sum second. A Sum plus a Sum goes to the rule that concatenates both term
			/// lists.
			/// </summary>
			internal sealed override EquivalentExpressions CompoundAddCore( Sum other, EquateOptions option )
			{
				return CompoundAddCore( other, this, option );
			}

			internal sealed override EquivalentExpressions CompoundAddCore( Product other, EquateOptions option )
			{
				return CompoundAddCore( (EquivalentExpressions)other, this, option );
			}

			internal sealed override EquivalentExpressions CompoundAddCore( Powered other, EquateOptions option )
			{
				return CompoundAddCore( (EquivalentExpressions)other, this, option );
			}

			internal sealed override EquivalentExpressions CompoundAddCore( EquivalentExpressions other, EquateOptions option )
			{
				return CompoundAddCore( other, this, option );
			}

			/// <summary>
			/// For multiplication this Sum is treated as a single factor: it is appended to or
			/// merged into a Product, or tested against a Powered base.
			/// </summary>
			internal sealed override EquivalentExpressions CompoundMulCore( Sum other, EquateOptions option )
			{
				return CompoundMulCore( (EquivalentExpressions)other, (EquivalentExpressions)this, option );
			}

			internal sealed override EquivalentExpressions CompoundMulCore( Product other, EquateOptions option )
			{
				return CompoundMulCore( (EquivalentExpressions)this, other, option );
			}

			internal sealed override EquivalentExpressions CompoundMulCore( Powered other, EquateOptions option )
			{
				return CompoundMulCore( (EquivalentExpressions)this, other, option );
			}

			internal sealed override EquivalentExpressions CompoundMulCore( EquivalentExpressions other, EquateOptions option )
			{
				return CompoundMulCore( other, (EquivalentExpressions)this, option );
			}

			/// <summary>
			/// Negates each term instead of multiplying the whole sum by minus one, so -(a + b)
			/// stays a flat sum of -a and -b.
			/// </summary>
			public sealed override EquivalentExpressions ToMinus()
			{
				var result = CreateSum( SumList.Select( ex => ex.ToMinus() ), EquateOption );
				return result;
			}

			/// <summary>
			/// Concatenates term lists without merging like terms; another Sum contributes its
			/// terms, and any other value is appended as one term.
			/// </summary>
			public sealed override EquivalentExpressions Add( EquivalentExpressions value )
			{
				Checker.ArgumentNotNull( value, 1 );
				var result = value.TypeSwitch()
					.Case( ( Sum sum ) => CreateSum( SumList.Concat( sum.SumList ), EquateOption & value.EquateOption ) )
					.Default( () => CreateSum( SumList.ConcatItem( value ), EquateOption & value.EquateOption ) );
				return result;
			}

			public sealed override EquivalentExpressions Multiply( EquivalentExpressions value )
			{
				return base.Multiply( value );
			}

			public sealed override EquivalentExpressions Power( EquivalentExpressions power )
			{
				return base.Power( power );
			}

			/// <summary>
			/// Prefix form such as (+, a, b).
			/// </summary>
			public sealed override string ToString()
			{
				var result = "(+, " +  _sum.ToStrings().ToSingleString( ", " )  + ")";
				return result;
			}

			/// <summary>
			/// Flattens recursively, so terms that unfold into several terms, such as products of
			/// sums, are spread into this list.
			/// </summary>
			internal sealed override EquivalentExpressions[] UnfoldSum( EquateOptions option )
			{
				var result = SumList.SelectMany( ex => ex.UnfoldSum( option ) ).ToArray();
				return result;
			}

			internal sealed override EquivalentExpressions[] UnfoldProduct( EquateOptions option )
			{
				return base.UnfoldProduct( option );
			}

			/// <summary>
			/// Reduces each term and, under Reduce01, drops zeros. Null means nothing changed, and
			/// if every term was dropped CreateSum gives zero.
			/// </summary>
			internal EquivalentExpressions ReduceCore( IEnumerable<EquivalentExpressions> list, EquateOptions option )
			{
				var reducedList = GetReducedList( list, option, ee => ( option & EquateOptions.Reduce01 ) != 0 && ee.IsSameValue( 0 ) );
				if ( reducedList == null )
					return null;
				var result = CreateSum( reducedList, option );
				return result;
			}

			internal sealed override EquivalentExpressions Reduce( EquateOptions option )
			{
				var result = ReduceCore( SumList, option ) ?? this;
				return result;
			}
		}
		#endregion

		#region Product
		internal sealed partial class Product : EquivalentExpressions
		{
			/// <summary>
			/// The factors, with the same two-or-more guarantee from FromList as Sum has for its
			/// terms.
			/// </summary>
			private readonly RoVecType _prod;


			private Product( RoVecType inners,
				Expression ex, Type type, EquateOptions option )
				: base( ex, type, option )
			{
				_prod = inners;
				Checker.ArgumentTrue( _prod.Count > 0, 1 );
				Checker.ArgumentTrue( _prod.All( ee => ee.Type == type ), 1 );
			}

			public RoVecType ProductList { get { return _prod; } }

			/// <summary>
			/// Mirrors Sum.FromList: nested Products are flattened one level, factors are sorted in
			/// product order and converted, no factors gives null and one factor is returned by
			/// itself.
			/// </summary>
			internal static EquivalentExpressions FromList( IEnumerable<EquivalentExpressions> inners, EquateOptions option, Expression ex )
			{
				if ( inners == null )
					return null;
				var type = ex != null
					? ex.Type
					: inners.Select( ee => ee.Type ).FirstOrDefault();
				var copy = Order(
						inners
							.Where()
							.SelectMany( InnerExpand ),
						option, prod: true )
					.Select( ee => ee.Convert( type ) )
					.ToArrayCast<EquivalentExpressions>()
					.ToReadOnlyVector();
				if ( copy.Count >= 2 )
					return new Product( copy, ex, type, option );
				else if ( copy.Count == 1 )
					return copy[0];
				return null;
			}

			private static IEnumerable<EquivalentExpressions> InnerExpand( EquivalentExpressions inner )
			{
				var p = inner as Product;
				if ( (object)p != null )
					foreach ( var item in p.ProductList )
						yield return item;
				else
					yield return inner;
			}

			/// <summary>
			/// Folds the factors left to right with Expression2.Multiply.
			/// </summary>
			internal sealed override Expression MakeExpressionCore()
			{
				var result = ProductList.Select( inner => inner.MakeExpression() ).Aggregate( Expression2.Multiply );
				return result;
			}

			/// <summary>
			/// These overrides reorder each pair so the static rule gets the other value first and
			/// this Product second; a Sum added here goes to the rule that adds a value into a Sum.
			/// </summary>
			internal sealed override EquivalentExpressions CompoundAddCore( Sum other, EquateOptions option )
			{
				return CompoundAddCore( (EquivalentExpressions)this, other, option );
			}

			internal sealed override EquivalentExpressions CompoundAddCore( Product other, EquateOptions option )
			{
				return CompoundAddCore( other, this, option );
			}

			internal sealed override EquivalentExpressions CompoundAddCore( Powered other, EquateOptions option )
			{
				return CompoundAddCore( (EquivalentExpressions)other, this, option );
			}

			internal sealed override EquivalentExpressions CompoundAddCore( EquivalentExpressions other, EquateOptions option )
			{
				return CompoundAddCore( other, this, option );
			}

			/// <summary>
			/// A Sum, Powered node or leaf multiplied in is merged into or appended to this
			/// Product's factors; Product times Product concatenates and reduces both lists.
			/// </summary>
			internal sealed override EquivalentExpressions CompoundMulCore( Sum other, EquateOptions option )
			{
				return CompoundMulCore( (EquivalentExpressions)other, this, option );
			}

			internal sealed override EquivalentExpressions CompoundMulCore( Product other, EquateOptions option )
			{
				return CompoundMulCore( other, this, option );
			}

			internal sealed override EquivalentExpressions CompoundMulCore( Powered other, EquateOptions option )
			{
				return CompoundMulCore( (EquivalentExpressions)other, this, option );
			}

			internal sealed override EquivalentExpressions CompoundMulCore( EquivalentExpressions other, EquateOptions option )
			{
				return CompoundMulCore( other, this, option );
			}

			public sealed override EquivalentExpressions ToMinus()
			{
				return base.ToMinus();
			}

			public sealed override EquivalentExpressions Add( EquivalentExpressions value )
			{
				return base.Add( value );
			}

			/// <summary>
			/// Concatenates factor lists without merging; another Product contributes its factors,
			/// and any other value is appended.
			/// </summary>
			public sealed override EquivalentExpressions Multiply( EquivalentExpressions value )
			{
				Checker.ArgumentNotNull( value, 1 );
				var result = value.TypeSwitch()
					.Case( ( Product prod ) => CreateProduct( ProductList.Concat( prod.ProductList ), EquateOption & value.EquateOption ) )
					.Default( () => CreateProduct( ProductList.ConcatItem( value ), EquateOption & value.EquateOption ) );
				return result;
			}

			public sealed override EquivalentExpressions Power( EquivalentExpressions power )
			{
				return base.Power( power );
			}

			public sealed override string ToString()
			{
				var result = "(*, " + _prod.ToStrings().ToSingleString( ", " ) + ")";
				return result;
			}

			/// <summary>
			/// Distributes over any factor that unfolds into several terms, through
			/// UnfoldCrossMulSum.
			/// </summary>
			internal sealed override EquivalentExpressions[] UnfoldSum( EquateOptions option )
			{
				return UnfoldCrossMulSum( ProductList, option );
			}

			/// <summary>
			/// Flattens recursively, so a factor such as x^3 that unfolds into x, x, x spreads into
			/// this list.
			/// </summary>
			internal sealed override EquivalentExpressions[] UnfoldProduct( EquateOptions option )
			{
				var result = ProductList.SelectMany( ex => ex.UnfoldProduct( option ) ).ToArray();
				return result;
			}
			/// <summary>
			/// Reduces each factor and, under Reduce01, drops ones and turns the whole product into
			/// zero when any factor is zero. Null means nothing changed.
			/// </summary>
			internal EquivalentExpressions ReduceCore( IEnumerable<EquivalentExpressions> list, EquateOptions option )
			{
				var reducedList = GetReducedList( list, option, ee => ( option & EquateOptions.Reduce01 ) != 0 && ee.IsSameValue( 1 ) );
				if ( reducedList == null )
					return null;
				var temp = reducedList.ToArray();
				if ( ( option & EquateOptions.Reduce01 ) != 0 )
					if ( temp.Any( ee => ee.IsSameValue( 0 ) ) )
						return CreateZero( option );

				var result = CreateProduct( temp, option );
				return result;
			}

			internal sealed override EquivalentExpressions Reduce( EquateOptions option )
			{
				var result = ReduceCore( ProductList, option ) ?? this;
				return result;
			}
		}
		#endregion

		#region Power
		internal sealed partial class Powered : EquivalentExpressions
		{
			/// <summary>
			/// The base; the exponent is kept in _power and exposed as Multiplier.
			/// </summary>
			private readonly EquivalentExpressions _base;
			private readonly EquivalentExpressions _power;

			/// <summary>
			/// Base and exponent must both have the node's type.
			/// </summary>
			private Powered( EquivalentExpressions @base, EquivalentExpressions power, Expression ex, Type type, EquateOptions option )
				: base( ex, type, option )
			{
				_base = @base;
				_power = power;
				Checker.ArgumentTrue( _base.Type == type, 1 );
				Checker.ArgumentTrue( _power.Type == type, 1 );
			}

			public EquivalentExpressions Base { get { return _base; } }

			public EquivalentExpressions Multiplier { get { return _power; } }

			/// <summary>
			/// No 0/1 reduction happens here; a null exponent yields the base itself, and any given
			/// tree is converted to the base's type.
			/// </summary>
			internal static EquivalentExpressions From( EquivalentExpressions @base, EquivalentExpressions power, EquateOptions option, Expression ex )
			{
				if ( (object)power == null )
					return @base;
				if ( ex != null )
					ex = ConvertExpression( ex, @base.Type );
				return new Powered( @base, power, ex, @base.Type, option );
			}

			/// <summary>
			/// Built through Expression2.Power from the base and exponent trees.
			/// </summary>
			internal sealed override Expression MakeExpressionCore()
			{
				var result = Expression2.Power( Base.MakeExpression(), Multiplier.MakeExpression() );
				return result;
			}

			/// <summary>
			/// Added values always go to the leaf-based rules. Powered plus Powered and Powered
			/// plus a leaf give null, since the leaf/leaf rule needs two plain leaves.
			/// </summary>
			internal sealed override EquivalentExpressions CompoundAddCore( Sum other, EquateOptions option )
			{
				return CompoundAddCore( (EquivalentExpressions)this, other, option );
			}

			internal sealed override EquivalentExpressions CompoundAddCore( Product other, EquateOptions option )
			{
				return CompoundAddCore( (EquivalentExpressions)this, other, option );
			}

			internal sealed override EquivalentExpressions CompoundAddCore( Powered other, EquateOptions option )
			{
				return CompoundAddCore( (EquivalentExpressions)other, (EquivalentExpressions)this, option );
			}

			internal sealed override EquivalentExpressions CompoundAddCore( EquivalentExpressions other, EquateOptions option )
			{
				return CompoundAddCore( other, (EquivalentExpressions)this, option );
			}

			/// <summary>
			/// Powered times Powered goes to the same-base rule, and a leaf or Sum multiplied in
			/// goes to the x * x^n rule with this node as the power.
			/// </summary>
			internal sealed override EquivalentExpressions CompoundMulCore( Sum other, EquateOptions option )
			{
				return CompoundMulCore( (EquivalentExpressions)other, this, option );
			}

			internal sealed override EquivalentExpressions CompoundMulCore( Product other, EquateOptions option )
			{
				return CompoundMulCore( (EquivalentExpressions)this, other, option );
			}

			internal sealed override EquivalentExpressions CompoundMulCore( Powered other, EquateOptions option )
			{
				return CompoundMulCore( this, other, option );
			}

			internal sealed override EquivalentExpressions CompoundMulCore( EquivalentExpressions other, EquateOptions option )
			{
				return CompoundMulCore( other, this, option );
			}

			public sealed override EquivalentExpressions ToMinus()
			{
				return base.ToMinus();
			}

			public sealed override EquivalentExpressions Add( EquivalentExpressions value )
			{
				return base.Add( value );
			}

			public sealed override EquivalentExpressions Multiply( EquivalentExpressions value )
			{
				return base.Multiply( value );
			}

			/// <summary>
			/// (b^m)^p becomes b^(m*p), keeping a single power level.
			/// </summary>
			public sealed override EquivalentExpressions Power( EquivalentExpressions power )
			{
				Checker.ArgumentNotNull( power, 1 );
				var result = CreatePower( Base, Multiplier.Multiply( power ), EquateOption & power.EquateOption );
				Debug.Assert( result != null );
				return result;
			}

			/// <summary>
			/// Prefix form such as (^, base, exponent).
			/// </summary>
			public sealed override string ToString()
			{
				var result = "(^, " + _base + ", " + _power + ")";
				return result;
			}

			/// <summary>
			/// When unfolding into factors changes nothing the node is its own single term;
			/// otherwise the factors are distributed over any sums among them.
			/// </summary>
			internal sealed override EquivalentExpressions[] UnfoldSum( EquateOptions option )
			{
				var expands = UnfoldProduct( option );
				if ( expands.Length == 1 && expands[0].Equals( this ) )
					return expands;
				return UnfoldCrossMulSum( expands, option );
			}

			/// <summary>
			/// The exponent is split into sum terms, and integer constants among them are split
			/// into ones when the flags allow. Each base factor is then raised to each exponent
			/// term. Under Reduce01, (a*b)^(2+c) unfolds to a, a, a^c, b, b, b^c.
			/// </summary>
			internal sealed override EquivalentExpressions[] UnfoldProduct( EquateOptions option )
			{
				var power_sum = Multiplier.UnfoldSum( option );
				// UnfoldIntegerPoweredParentheses applies only when the base is composite;
				// UnfoldIntegerPowered applies to any base.
				if ( ( option & EquateOptions.UnfoldIntegerPoweredParentheses ) != 0 && !Base.IsBaseType || ( option & EquateOptions.UnfoldIntegerPowered ) != 0 )
				{
					power_sum = power_sum
						.SelectMany( pow => pow.IntegerUnfold( option ) )
						.ToArray();
				}
				var result = Base
					.UnfoldProduct( option )
					.SelectMany( ee => power_sum
						.Select( pow =>
						{
							// These shortcuts avoid building x^1 and x^0 nodes; the exponent
							// checks run first, so 0^0 gives one.
							if ( ( option & EquateOptions.Reduce01 ) != 0 )
							{
								if ( pow.IsSameValue( 0 ) )
									return ee.CreateOne( option );
								if ( pow.IsSameValue( 1 ) )
									return ee;
								if ( ee.IsSameValue( 0 ) )
									return ee.CreateZero( option );
								if ( ee.IsSameValue( 1 ) )
									return ee.CreateOne( option );
							}
							return ee.Power( pow );
						} )
						.SelectMany( powered => powered
							.TypeSwitch( powered.Enumerate() )
							.Case( ( Product prod ) => prod.UnfoldProduct( option ) )
							.Result
						)
					)
					.ToArray();
				return result;
			}

			/// <summary>
			/// Null means no 0/1 rule applied. The checks run in order, so x^0 is one even when x
			/// is zero, x^1 is x, 0^y is zero and 1^y is one.
			/// </summary>
			internal static EquivalentExpressions ReduceCore( EquivalentExpressions @base, EquivalentExpressions power, EquateOptions option )
			{
				if ( ( option & EquateOptions.Reduce01 ) != 0 )
				{
					if ( power.IsSameValue( 0 ) )
						return @base.CreateOne( option );
					if ( power.IsSameValue( 1 ) )
						return @base;
					if ( @base.IsSameValue( 0 ) )
						return @base.CreateZero( option );
					if ( @base.IsSameValue( 1 ) )
						return power.CreateOne( option );
				}
				return null;
			}

			/// <summary>
			/// Reduces base and exponent, then applies the 0/1 rules; when neither part changed by
			/// reference this node is returned, otherwise the reduced parts are raised again
			/// through Power.
			/// </summary>
			internal sealed override EquivalentExpressions Reduce( EquateOptions option )
			{
				var @base = Base.Reduce( option );
				var power = Multiplier.Reduce( option );
				var test = ReduceCore( @base, power, option );
				if ( (object)test != null )
					return test;
				var result = ReferenceEquals( Base, @base ) && ReferenceEquals( Multiplier, power ) ? this : @base.Power( power );
				return result;
			}
		}
		#endregion

		#endregion
	}
}
