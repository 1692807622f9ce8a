using System;

namespace PelsaVan.Analysis
{
	/// <summary>
	/// 型の適合性判断の際に判定オプションを指定する。
	/// </summary>
	[Flags]
	public enum TypeMatchingOptions
	{
		/// <summary>
		/// These are bit flags, so options combine, for example UpCastable | AllowText giving 0x11.
		/// </summary>
		None = 0x00,
		/// <summary>
		/// 上方キャスト可能
		/// </summary>
		UpCastable = 0x01,
		/// <summary>
		/// 下方キャスト可能
		/// </summary>
		DownCastable = 0x02,
		/// <summary>
		/// 値の合意による型変換汎用メソッドによる上方型変換可能性。
		/// </summary>
		UpConvertable = 0x04,
		/// <summary>
		/// 値の合意による型変換汎用メソッドによる下方型変換可能性。
		/// </summary>
		DownConvertable = 0x08,

		/// <summary>
		/// 上下方でのテキストへの型変換可能性
		/// </summary>
		AllowText = 0x10,

		/// <summary>
		/// 存在していない型の扱いを定義する。
		/// </summary>
		AllowNonExistsType = 0x20,
	}
}
