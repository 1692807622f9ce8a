using PelsaVan.Collections.Generic;
using PelsaVan.Linq.Expressions;
using System;
using System.Linq.Expressions;

namespace PelsaVan.Numerics
{

	using RoVecType = ReadOnlyVector<EquivalentExpressions>;

	public partial class EquivalentExpressions : IInteger<EquivalentExpressions>, IBitValue<EquivalentExpressions>
	{
		/// <summary>
		/// Whether this is a constant leaf whose value equals <paramref name="value"/> converted
		/// to its type.
		/// </summary>
		internal bool IsSameValue( int value )
		{
			var constant = IsBaseType ? MakeExpression() as ConstantExpression : null;
			if ( constant == null || constant.Value == null )
				return false;
			return Equals( constant.Value, Expression2.ExpressionConst( constant.Type, value ).Value );
		}

		/// <summary>
		/// The integer value of a constant, or null for anything else and for a constant with a
		/// fractional part. A value that cannot be converted to a number throws
		/// <see cref="InvalidCastException"/>.
		/// </summary>
		private static int? GetIntegerValue( Expression ex )
		{
			var constant = ex as ConstantExpression;
			if ( constant == null || constant.Value == null )
				return null;
			var value = System.Convert.ToDouble( constant.Value );
			if ( value != Math.Floor( value ) )
				return null;
			return (int)value;
		}

		/// <summary>
		/// Raises this to <paramref name="other"/> when the 0 and 1 rules give the result; null
		/// otherwise, and the caller then builds a plain power.
		/// </summary>
		private EquivalentExpressions CompoundPow( EquivalentExpressions other, EquateOptions option )
		{
			return Powered.ReduceCore( this, other, option );
		}

		/// <summary>
		/// Only two leaves are combined here: two constants are multiplied out, and x * x becomes
		/// x^(1+1). Null means "could not combine", and the caller then builds a plain Product.
		/// </summary>
		private static EquivalentExpressions CompoundMulCore( EquivalentExpressions self, EquivalentExpressions other, EquateOptions option )
		{
			if ( self.IsBaseType && other.IsBaseType )
			{
				var ex1 = self.MakeExpression();
				var ex2 = other.MakeExpression();
				if ( ( option & EquateOptions.ReduceConst ) != 0 )
					if ( ex1.NodeType == ExpressionType.Constant && ex2.NodeType == ExpressionType.Constant )
						return self.CreateConst( Expression2.Multiply( ex1, ex2 ), option );
				if ( ( option & EquateOptions.CompoundProductToPower ) != 0 && Expression2.Equals( ex1, ex2 ) )
					return self.PowOrCompound( self.Create2Compound( option ), option );
			}
			return null;
		}
	}
}
