namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 指定した値を自らに代入を行う。
	/// </summary>
	public interface IAssignable<in T>
	{
		/// <summary>
		/// 代入を行う。
		/// </summary>
		void Assign(T value);
	}
}
