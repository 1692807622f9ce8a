using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// モデルパラメータとその値を持つ型が実装する
	/// </summary>
	public interface IModelParameterValueSet<T>
	{
		/// <summary>
		/// コスト関数算出に使用するコンポジット
		/// モデルを定義する固有値を持つコレクション
		/// </summary>
		IVector<IModelParameterValue<T>> Parameters { get; }
	}
}
