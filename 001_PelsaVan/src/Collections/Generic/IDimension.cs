namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 次元を有する
	/// </summary>
	public interface IDimension
	{
		/// <summary>
		/// 次元
		/// </summary>
		int Dim { get; }

		/// <summary>
		/// 種類
		/// </summary>
		TensorTypes Type { get; }
	}
}
