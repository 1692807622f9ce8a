namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 型の複製機能のインターフェイス。
	/// </summary>
	public interface ICloneable<out T>
	{
		/// <summary>
		/// 複製を行う。
		/// </summary>
		T Clone();
	}
}
