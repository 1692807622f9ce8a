namespace PelsaVan.Analysis.Graphs
{
    /// <summary>
    /// Graph&lt;TNodeData, TEdgeData&gt;.PathCost の演算情報。経路探索が同じ始点と終点の経路を同値として扱うために使います。
    /// </summary>
    public class OperationInfoPathCost<TNodeData, TEdgeData> : OperationInfo<Graph<TNodeData, TEdgeData>.PathCost>
    {
    }
}
