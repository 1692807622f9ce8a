namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 編集可能な値
	/// </summary>
	public interface IEditableValue<T>
	{
		/// <summary>
		/// 値
		/// </summary>
		T Value { get; set; }
	}
}
