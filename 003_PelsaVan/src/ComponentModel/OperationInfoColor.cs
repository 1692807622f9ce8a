/*
 * Treats colors as numbers by packing them into ARGB ints and normalizing those ints with a bit
 * mask fixed at construction. ToStandard does the normalizing, and ToInt, ConstInt, IsValid,
 * Compare, Equals and GetHashCode all route through it. Two colors that differ only in bits
 * outside the mask therefore compare equal. Parsing and formatting are handed to the int
 * OperationInfo, using eight-digit hex by default.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Numerics;
using PelsaVan;
using PelsaVan.Drawing;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	public class OperationInfoColor : OperationInfo<Color>
	{
		const int __rgb = 0x00ffffff;
		const int __alpha = unchecked((int)0xff000000);

		/// <summary>
		/// These hold the alpha and RGB halves of the mask. The default constructor passes -1,
		/// which keeps every bit significant.
		/// </summary>
		readonly int _compare_mask_a;
		readonly int _compare_mask_rgb;

		public OperationInfoColor()
			: this(-1)
		{
		}
		NumberFormat _ex_foramt = NumberFormats.Hex(8);
		public OperationInfoColor(int mask)
		{
			_compare_mask_a = mask & __alpha;
			_compare_mask_rgb = mask & __rgb;
		}
		public override Color ConstE()
		{
			return Color.Yellow;
		}
		public override Color ConstPI()
		{
			return Color.Pink;
		}
		public int CompareMaskA { get { return _compare_mask_a; } }
		public int CompareMaskRgb { get { return _compare_mask_rgb; } }
		/// <summary>
		/// Masked bits are kept as they are, and the unmasked bits of each half collapse to all
		/// ones if any of them was set, else to zero. Example with mask 0x00FFFF00: 0x80123456
		/// keeps 0x123400, its alpha 0x80 becomes 0xFF000000 and its low 0x56 becomes 0xFF, giving
		/// 0xFF1234FF.
		/// </summary>
		void ToStandard(ref int value)
		{
			value =
				(value & _compare_mask_a) |
				(((value & ~_compare_mask_a & __alpha) == 0) ? 0 : ~_compare_mask_a & __alpha) |

				(value & _compare_mask_rgb) |
				(((value & ~_compare_mask_rgb & __rgb) == 0) ? 0 : ~_compare_mask_rgb & __rgb);


		}
		int ToInt(Color value)
		{
			var result = value.ToArgb();
			ToStandard(ref result);
			return result;
		}
		public sealed override Color ConstInt(int value)
		{
			ToStandard(ref value);

			return Color.FromArgb(value);
		}
		/// <summary>
		/// Only the alpha byte is checked, and it is valid when normalizing it changes nothing.
		/// With the default mask this holds for every color.
		/// </summary>
		public override bool IsValid(Color value)
		{
			var a1 = value.ToArgb() & __alpha;

			var a2test = a1;
			ToStandard(ref a2test);

			return a1 == a2test;
		}
		public sealed override bool IsParseDefined
		{
			get { return true; }
		}
		public override NumberFormat InputFormat { get { return OutputFormat; } }
		public override NumberFormat OutputFormat { get { return _ex_foramt; } }
		/// <summary>
		/// The int parser is tried first. If it is missing or fails, the result is looked up as a
		/// color name, but false is returned either way.
		/// </summary>
		public override bool TryParse(string s, NumberFormat format, out Color result)
		{
			var info = OperationInfo<int>.Info;
			if (info != null)
			{
				int x;
				if (info.TryParse(s, format ?? this.InputFormat, out x))
				{
					result = ConstInt(x);
					return true;
				}
			}
			result = Color.FromName(s);
			return false;
		}
		public override string ToString(Color value, NumberFormat format)
		{
			var info = OperationInfo<int>.Info;
			if (info == null)
				return value.ToString();
			return info.ToString(ToInt(value), format ?? this.OutputFormat);
		}
		public sealed override bool IsSameValue(Color value, int compareValue)
		{
			return this.Equals(value, this.ConstInt(compareValue));
		}

		public sealed override int Compare(Color x, Color y)
		{
			return this.ToInt(x).CompareTo(this.ToInt(y));
		}
		public sealed override bool Equals(Color x, Color y)
		{
			return this.ToInt(x) == this.ToInt(y);
		}
		public sealed override int GetHashCode(Color obj)
		{
			return this.ToInt(obj).GetHashCode();
		}

		public sealed override Color ConstInvalid()
		{
			return Color.FromArgb(0);
		}

	}

}
