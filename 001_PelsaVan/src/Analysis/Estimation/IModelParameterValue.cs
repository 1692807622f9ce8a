namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// 値を参照・上書きできるモデルの数値要素。
	/// </summary>
	public interface IModelVariable<T> : IModelVariable, PelsaVan.Collections.Generic.IEditableValue<T>
	{
		/// <summary>
		/// 値。
		/// </summary>
		new T Value { get; set; }
	}

	/// <summary>
	/// 値を参照・上書きできるモデルパラメータ。
	/// </summary>
	public interface IModelParameterValue<T> : IModelParameter, IModelVariable<T>
	{
	}
}
