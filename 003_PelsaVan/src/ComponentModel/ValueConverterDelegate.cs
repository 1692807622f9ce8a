/*
 * Two-way converter backed by one delegate per direction, both required non-null. The base class
 * reads these delegates through Form1 and From2.
 */
using System;

// ReSharper disable once CheckNamespace
namespace PelsaVan.ComponentModel
{
	class ValueConverterDelegate<T1, T2> : ValueConverterCore<T1, T2>
	{
		/// <summary>
		/// Internal so Switch can build the reverse converter by handing these two delegates over
		/// in swapped order.
		/// </summary>
		internal readonly Func<T1, T2> _from_1;
		internal readonly Func<T2, T1> _from_2;

		internal ValueConverterDelegate(Func<T1, T2> from1, Func<T2, T1> from2)
		{
			Checker.ArgumentNotNull(from1);
			Checker.ArgumentNotNull(from2);

			this._from_1 = from1;
			this._from_2 = from2;
		}

		protected override Func<T1, T2> Form1
		{
			get
			{
				return this._from_1;
			}
		}

		protected override Func<T2, T1> From2
		{
			get
			{
				return this._from_2;
			}
		}
	}
}
