/*
 * Represents a generic type parameter as a ClrCodeType, built either from a reflected Type plus
 * its position or from a name, attributes, base type and interfaces. The owner decides its role: a
 * Type owner goes to the base class as declaring type, while a MethodBase owner is kept as
 * DeclaringMethod and also supplies Namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace PelsaVan.Reflection
{
	partial class ClrCodeGenericParameter : ClrCodeType
	{
		private readonly GenericParameterAttributes _generic_attributes;
		private readonly MethodBase _method;
		private readonly int _position;

		/// <summary>
		/// Chains to the other constructor, which sets the position to -1, then overwrites it with
		/// the given position.
		/// </summary>
		public ClrCodeGenericParameter( Type type, int position, MemberInfo owner )
			: this( type.Name, type.GenericParameterAttributes, type.BaseType, type.SafeGetInterfaces(), owner )
		{
			this._position = position;
		}

		public ClrCodeGenericParameter( string name, GenericParameterAttributes genericAttributes, Type @base, IEnumerable<Type> interfaces, MemberInfo owner )
			: base( name, "", TypeAttributes.Public, @base, interfaces, null, owner as Type )
		{
			this._position = -1;
			this._generic_attributes = genericAttributes;
			this._method = owner as MethodBase;
		}

		#region ClrCodeType
		public override bool Equals( Type o )
		{
			// Two parameters match only when base equality holds and they share owner type, owner
			// method and position.
			var diff = base.Equals( o )
				&& this.DeclaringType == o.DeclaringType
				&& this.DeclaringMethod == o.DeclaringMethod
				&& this.GenericParameterPosition == o.GenericParameterPosition
				;
			return diff;
		}

		public sealed override string Namespace
		{
			get
			{
				// namespace のとき
				if ( this.DeclaringMethod != null && this.DeclaringMethod.DeclaringType != null )
					// 誰かの所属だったら
					return this.DeclaringMethod.DeclaringType.Namespace;
				return base.Namespace;
			}
		}

		public sealed override MethodBase DeclaringMethod
		{
			get { return this._method; }
		}

		public sealed override int GenericParameterPosition
		{
			get { return _position; }
		}

		public sealed override GenericParameterAttributes GenericParameterAttributes
		{
			get { return _generic_attributes; }
		}

		public sealed override Type[] GetGenericParameterConstraints()
		{
			var list = BaseType != null
				? GetInterfaces().ConcatInFirst( BaseType )
				: GetInterfaces();
			var array = list.ToArray();
			return array;
		}

		public sealed override bool IsGenericParameter
		{
			get { return true; }
		}
		#endregion
	}
}
