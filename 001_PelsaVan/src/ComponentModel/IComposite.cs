namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 指定型と同じメンバーを提供するための汎用的な構成名。
	/// コンポジションによるものでなくても良い。
	/// </summary>
	public interface IComposite<out T>
	{
		/// <summary>
		/// 機能を提供する指定型のインスタンス。
		/// </summary>
		T CompositeBase { get; }
	}
}
