using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis
{
	/// <summary>
	/// Cluster&lt;T&gt; の演算情報。階層的クラスタリングが結合候補を結合コストの順に並べる比較に使います。
	/// </summary>
	public class OperationInfoCluster<T> : OperationInfoComparable<Cluster<T>>
	{
	}
}
