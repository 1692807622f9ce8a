namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 値の交換を行う対象のはらみ名。
	/// </summary>
	public interface IValueConverter<T1, T2>
	{
		/// <summary>
		/// 1から2への変換。
		/// </summary>
		T2 Convert(T1 value);
		/// <summary>
		/// 2から1への変換。
		/// </summary>
		T1 Convert(T2 value);
	}
}
