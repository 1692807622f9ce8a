/*
 * Serializable subclass that only forwards an editable number format and an invalid value to the
 * StringConverter<T> base constructor.
 */
using System;
using PelsaVan.Text;

// ReSharper disable once CheckNamespace
namespace PelsaVan.ComponentModel
{
	[Serializable]
	class StringConverterFormat<T> : StringConverter<T>
	{
		internal StringConverterFormat(NumberFormatEditable format, T invalidValue)
			: base(format, invalidValue)
		{
		}
	}
}
