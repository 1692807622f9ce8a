/*
 * Finds shortest paths between the nodes of a graph through one abstract base and two search
 * strategies that keep their results between calls. The base wraps the searched graph as a
 * SubGraph and builds TryGetShortestPath and GetPathEdges on the abstract TrySearchShortestPath.
 * GetPathEdges rebuilds a route by asking again from the tail of each first edge.
 * ShortestPathDelaySearch settles pairs lazily in cost order from a merged candidate set, joining
 * each settled path with settled paths that leave its destination or enter its origin.
 * ShortestPathOrderdWarshallFloydDijkstra answers single queries with a Dijkstra run and runs a
 * cost-keyed all-pairs pass on demand; both of its searches write one shared per-pair cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Graphs
{
    /// <summary>
    /// <see cref="Graph{TNodeData,TEdgeData}"/>の中の<see cref="Node"/>間に於ける最短経路を提供するクラスです。
    /// 抽象クラスです。
    /// </summary>
    public partial class Graph<TNodeData, TEdgeData>
    {
        /// <summary>
        /// <see cref="Node"/>間に於ける最短経路を提供する基底クラスです。
        /// </summary>
        public abstract class ShortestPathSetCore : ComponentModel.PelsaVanCore.NonElement
        {
            /// <summary>
            /// The searched graph, fixed by the constructor and exposed as WholeGraph.
            /// </summary>
            private readonly SubGraph _graph;

            /// <summary>
            /// 最短経路を探索します。
            /// 既に存在すればそれを直ちに返します。
            /// </summary>
            /// <param name="od"><see cref="OriginAndDestination"/>を指定します。<see cref="Node.ToDestination"/>から取得して下さい。</param>
            /// <param name="path">見付かった経路を取得します。見付からなければ<c langword="null"/>を取得します。</param>
            /// <returns></returns>
            public abstract bool TrySearchShortestPath(OriginAndDestination od, out PathCost path);
            /// <summary>
            /// 全ての最短経路を確定させます。
            /// </summary>
            public abstract void SearchAllShortestPath();
            /// <summary>
            /// 現段階で確定している全ての最短経路を列挙します。
            /// </summary>
            /// <returns></returns>
            public abstract IEnumerable<PathCost> AllShortestPaths();
            /// <summary>
            /// 接続している全ての<see cref="Node"/>を列挙します。
            /// </summary>
            /// <param name="start"></param>
            /// <returns></returns>
            public abstract IEnumerable<Node> ConnectedNodes(Node start);

            protected ShortestPathSetCore(Graph<TNodeData, TEdgeData> graph)
            {
                Checker.ArgumentNotNull(graph);
                // A non-SubGraph is rebuilt from its edges and nodes, so isolated nodes stay and a
                // graph with no edges gives an empty SubGraph.
                this._graph = (graph as SubGraph) ?? (new SubGraph(graph.Edges, graph.Nodes, graph));
            }

            /// <summary>
            /// 探索対象の<see cref="Graph{TNodeData,TEdgeData}"/>全体を取得します。
            /// </summary>
            public SubGraph WholeGraph { get { return this._graph; } }


            public override string ToString()
            {
                return this.ToTypeString();
            }

            /// <summary>
            /// 最短経路を探索します。
            /// 既に存在すればそれを直ちに返します。
            /// </summary>
            /// <param name="od"><see cref="OriginAndDestination"/>を指定します。<see cref="Node.ToDestination"/>から取得して下さい。</param>
            /// <returns></returns>
            public PathCost? TryGetShortestPath(OriginAndDestination od)
            {
                // Gives null when the search fails, rather than whatever the out argument holds.
                if (!this.TrySearchShortestPath(od, out var path))
                    return null;
                return path;
            }
            /// <summary>
            /// 最短経路を探索します。
            /// 既に存在すればそれを直ちに返します。
            /// </summary>
            /// <param name="od"><see cref="OriginAndDestination"/>を指定します。<see cref="Node.ToDestination"/>から取得して下さい。</param>
            /// <returns></returns>
            public bool TrySearchShortestPath(OriginAndDestination od)
            {
                // Runs the search only for its effect of settling and caching the pair; the path
                // itself is discarded.
                return this.TrySearchShortestPath(od, out _);
            }

            /// <summary>
            /// 指定された<see cref="TrySearchShortestPath"/>の経路を成す<see cref="Edge"/>を走査します。
            /// 検索されていない場合は計算結果を優先し検索を行います。
            /// 見つからない場合は<c langword="null"/>を返します。
            /// </summary>
            /// <param name="od"><see cref="OriginAndDestination"/>を指定します。<see cref="Node.ToDestination"/>から取得して下さい。</param>
            /// <returns></returns>
            public IEnumerable<Edge>? GetPathEdges(OriginAndDestination od)
            {
                Checker.ArgumentNotNull(od);
                // The search runs here, eagerly, so an unreachable pair gives null at once;
                // walking the edges is deferred to the iterator below.
                if (!this.TrySearchShortestPath(od))
                    return null;

                return GetPathEdgesCore(od);
            }
            /// <summary>
            /// Yields the first edge of the shortest path for od, then asks again from that edge's
            /// tail to the same destination, until origin equals destination. Example: for edges e1
            /// from A to B and e2 from B to C, it yields e1, moves to B-&gt;C, yields e2, then
            /// stops at C-&gt;C. When origin equals destination from the start, nothing is yielded.
            /// </summary>
            private IEnumerable<Edge> GetPathEdgesCore(OriginAndDestination od)
            {
                while (!od.Origin.Equals(od.Destination))
                {
                    var path = this.TryGetShortestPath(od);
                    yield return path.FirstEdge;
                    // Only the origin moves forward one edge; the destination stays fixed for
                    // every step.
                    od = path.FirstEdge.TailNode.ToDestination(od.Destination);
                }
            }
        }

        /// <summary>
        /// <see cref="ShortestPathDelaySearch"/>のプロパティ
        /// </summary>
        public partial class ShortestPathDelaySearch : ShortestPathSetCore
        {
            /// <summary>
            /// Settled paths indexed origin, then destination; Found and the cache hit in
            /// TrySearchShortestPath read only this index.
            /// </summary>
            private readonly Dictionary<Node, LinedUpDictionary<Node, PathCost>> _result_from_o;
            /// <summary>
            /// The same settled paths indexed destination, then origin, so paths ending at a new
            /// path's origin can be found for backward joins.
            /// </summary>
            private readonly Dictionary<Node, LinedUpDictionary<Node, PathCost>> _result_from_d;
            /// <summary>
            /// Candidates taken in cost order; seeded with one single-edge path per edge, and
            /// joined paths are merged in as pairs are settled.
            /// </summary>
            private readonly TryGetNextValue.MergedSet<PathCost> _sorted_candicates;

            /// <summary>
            /// 要求されている経路がありその経路の被参照ポインタを保持している
            /// </summary>
            protected bool Found(Node o, Node d)
            {
                // True only when the pair is settled; an origin with no entry at all gives false
                // without a second lookup.
                bool ret = this._result_from_o.ContainsKey(o) && this._result_from_o[o].ContainsKey(d);
                return ret;
            }

            /// <summary>
            /// <see cref="ShortestPathDelaySearch"/>の新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="graph">探索に使う<see cref="Graph"/></param>
            /// <param name="costSelector"><see cref="Edge"/>のコストを選択する関数を指定します。</param>
            public ShortestPathDelaySearch(Graph<TNodeData, TEdgeData> graph, Func<TEdgeData, double> costSelector) : base(graph)
            {
                Checker.ArgumentNotNull(graph);
                Checker.ArgumentNotNull(costSelector);
                this._result_from_o = new Dictionary<Node, LinedUpDictionary<Node, PathCost>>();
                this._result_from_d = new Dictionary<Node, LinedUpDictionary<Node, PathCost>>();

                // Each edge is paired with its selected cost, sorted by cost and turned into a
                // single-edge PathCost; merging orders candidates by PathCost.CompareTo, which is
                // cost first and then a string comparison. Costs are used as given, without the
                // zero floor the other strategy applies.
                this._sorted_candicates = graph.Edges.
                    ZipKey(edge => costSelector(edge.Data)).
                    OrderBy(pair => pair.Key).TryGetNextDelegate().Select(
                    pair => PathCost.FromEdge(pair.Value, pair.Key)
                ).Merge((a, b) => a.CompareTo(b));
            }



            /// <summary>
            /// Settles the next cheapest unsettled candidate, records it in both indexes and merges
            /// its joins with already settled paths into the candidates. Example: after A-&gt;B at
            /// cost 2 is settled, settling B-&gt;C at cost 3 finds A-&gt;B under destination B and
            /// queues A-&gt;C at cost 5. Returns false once the candidates run out.
            /// </summary>
            protected bool TryGetNextValue(out PathCost value)
            {
                if (this._sorted_candicates.TryGetNextValue(out value))
                {
                    // A candidate whose pair is already settled is dropped, and the loop below
                    // takes the next candidate for an unsettled pair.
                    if (Found(value.Origin, value.Destination))
                    {
                        // 要求されている経路がありその経路の被参照ポインタを保持している
                        // 取り出した value の経路は全く使い物にならない
                        // TryGetNextValue でループして使える奴を優先して取り出す穴埋めを実装する

                        bool flag = false;
                        while (this._sorted_candicates.TryGetNextValue(out value))
                        {
                            if (!Found(value.Origin, value.Destination))
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (!flag) return false; // TryGetNextValue の処理を (特に上のループから抜け出して終わらなかった時) 二回やるので if を二つ重ねない
                    }

                    // Copied because value is an out parameter, which C# does not allow a lambda
                    // to capture.
                    var value_cache = value;

                    // Forward joins: every settled path leaving this path's destination gives
                    // origin->x through it, unless origin->x is settled or already queued.
                    if (this._result_from_o.ElementAtOrDefault(value.Destination) is LinedUpDictionary<Node, PathCost> prev_list)
                    {
                        // Take limits the walk to as many entries as the list holds now.
                        var paths = prev_list.TryGetNextDelegate(false).Take(prev_list.Count).Where(
                            pair => !Found(value_cache.Origin, pair.Key)
                        ).Select(
                            pair => value_cache.CombineWith(pair.Value)
                        ).Where(
                            path => !this._sorted_candicates.ContainsQueue(path)
                        );

                        paths.MergeTo(this._sorted_candicates);
                    }

                    // Backward joins: every settled path entering this path's origin gives
                    // x->destination, with the same settled and queued filters.
                    if (this._result_from_d.ElementAtOrDefault(value.Origin) is LinedUpDictionary<Node, PathCost> next_list)
                    {
                        var paths = next_list.TryGetNextDelegate(false).Take(next_list.Count).Where(
                            pair => !Found(pair.Key, value_cache.Destination)
                        ).Select(
                            pair => pair.Value.CombineWith(value_cache)
                        ).Where(
                            path => !this._sorted_candicates.ContainsQueue(path)
                        );

                        paths.MergeTo(this._sorted_candicates);
                    }

                    // Records the settled path under its origin and under its destination,
                    // creating each inner dictionary on first use.
                    var lines = this._result_from_o.ElementAtOrDefault(value.Origin) ?? (this._result_from_o[value.Origin] = new LinedUpDictionary<Node, PathCost>(null, -1));
                    lines[value.Destination] = value;

                    var lines2 = this._result_from_d.ElementAtOrDefault(value.Destination) ?? (this._result_from_d[value.Destination] = new LinedUpDictionary<Node, PathCost>(null, -1));
                    lines2[value.Origin] = value;

                    return true;
                }
                return false;
            }


            public sealed override bool TrySearchShortestPath(OriginAndDestination od, out PathCost path)
            {
                // A cached pair returns at once; otherwise candidates are settled in cost order
                // until this pair comes out, and every cheaper pair settled on the way stays
                // cached.
                if (this.Found(od.Origin, od.Destination))
                {
                    path = this._result_from_o[od.Origin][od.Destination];
                    return true;
                }

                while (this.TryGetNextValue(out path))
                {
                    // The comparison uses only origin and destination, not cost or edges.
                    if (od.Equals(path))
                        return true;
                }

                return false;
            }

            public sealed override void SearchAllShortestPath()
            {
                // Settles candidates until none remain.
                while (this.TryGetNextValue(out _)) { }
            }

            public sealed override IEnumerable<PathCost> AllShortestPaths()
            {
                this.SearchAllShortestPath();
                // Flattens every origin's settled paths lazily, after the full search has run.
                var ret = this._result_from_o.SelectMany(o => o.Value.Values);
                return ret;
            }

            public sealed override IEnumerable<Node> ConnectedNodes(Node start)
            {
                this.SearchAllShortestPath();
                // A start with no settled paths gives an empty sequence of destinations before
                // start itself is added.
                var lines = this._result_from_o.ElementAtOrDefault(start);
                IEnumerable<KeyValuePair<Node, PathCost>> lnks = lines ?? TypeInference.ToEmpty<KeyValuePair<Node, PathCost>>(lines);
                var ret = lnks.Select(path => path.Value.Destination).ConcatInFirst(start);
                return ret;
            }
        }

        /// <summary>
        /// <see cref="ShortestPathOrderdWarshallFloydDijkstra"/>のプロパティ
        /// </summary>
        public partial class ShortestPathOrderdWarshallFloydDijkstra : ShortestPathSetCore
        {
            /// <summary>
            /// Settled paths grouped by origin, in the order they were settled; forward joins read
            /// these.
            /// </summary>
            private readonly Dictionary<Node, Queue<PathCost>> _result_from_o;
            /// <summary>
            /// Settled paths grouped by destination; backward joins read these.
            /// </summary>
            private readonly Dictionary<Node, Queue<PathCost>> _result_from_d;
            /// <summary>
            /// Candidates keyed by cost floored at zero; TryGetKey looks an entry up by path, which
            /// PushCandicate uses to keep one cheaper candidate per pair.
            /// </summary>
            private readonly SearchTreeInterpolatedPool<double, PathCost> _sorted_candicates;
            /// <summary>
            /// The shortest path per pair, written by both DijkstraCore and the all-pairs pass;
            /// whichever writes a pair first keeps it.
            /// </summary>
            private readonly LinedUpDictionary<OriginAndDestination, PathCost> _result_from_od;
            /// <summary>
            /// Kept for Dijkstra runs, which price each edge again as they reach it.
            /// </summary>
            private readonly Func<TEdgeData, double> _cost_selector;
            /// <summary>
            /// <see cref="OrderdWarshallFloydCore"/>が確定させた始点と終点の組。
            /// </summary>
            private readonly HashSet<OriginAndDestination> _settled_od = new HashSet<OriginAndDestination>();

            public ShortestPathOrderdWarshallFloydDijkstra(Graph<TNodeData, TEdgeData> graph, Func<TEdgeData, double> costSelector) : base(graph)
            {
                Checker.ArgumentNotNull(graph);
                Checker.ArgumentNotNull(costSelector);
                this._cost_selector = costSelector;
                this._sorted_candicates = new SearchTreeInterpolatedPool<double, PathCost>
                    (OperationInfo.Info<double>(), OperationInfo.EqualityComparison<PathCost>().ToComparer());

                this._result_from_o = new Dictionary<Node, Queue<PathCost>>();
                this._result_from_d = new Dictionary<Node, Queue<PathCost>>();
                this._result_from_od = new LinedUpDictionary<OriginAndDestination, PathCost>(null, -1);

                var heads = new HashSet<Node>();
                var tails = new HashSet<Node>();

                foreach (var edge in graph.Edges)
                {
                    var path = PathCost.FromEdge(edge, costSelector(edge.Data));
                    // The key is the cost floored at zero while the PathCost keeps the real cost;
                    // an edge of cost -3 is keyed 0 but carries Cost -3.
                    this._sorted_candicates[TypeInference.LimitMin(costSelector(edge.Data), 0d)] = path;
                    heads.Add(edge.HeadNode);
                    tails.Add(edge.TailNode);
                }
            }

            /// <summary>
            /// The origin is checked here eagerly; DijkstraCore is an iterator, so nothing in it
            /// runs until the result is enumerated.
            /// </summary>
            protected IEnumerable<PathCost> Dijkstra(Node origin, Node? dest = null, Func<Node, double>? minimumLeftCostForAStar = null)
            {
                Checker.ArgumentNotNull(origin);
                var query = this.DijkstraCore(origin, dest, minimumLeftCostForAStar);
                return query;
            }

            /// <summary>
            /// Lazy like Dijkstra: pairs are settled only as the result is enumerated, as
            /// SearchAllShortestPath does.
            /// </summary>
            protected IEnumerable<PathCost> OrderdWarshallFloyd()
            {
                var query = this.OrderdWarshallFloydCore();
                return query;
            }

            /// <summary>
            /// 始点から確定した経路を費用の小さい順に列挙します。
            /// 目的地が指定されていれば、そこへの経路を確定させた所で終わります。
            /// <paramref name="minimumLeftCostForAStar"/>が指定されていれば、それを残りの費用の下限として探索の順に加えます(A*)。
            /// </summary>
            private IEnumerable<PathCost> DijkstraCore(Node origin, Node? dest, Func<Node, double>? minimumLeftCostForAStar)
            {
                // With no lower bound the remaining cost counts as zero, which gives plain
                // Dijkstra.
                var left_cost = minimumLeftCostForAStar ?? (node => 0d);
                // Local to one run; the origin is not added up front, so a cycle back to it
                // settles the pair origin->origin.
                var settled = new HashSet<Node>();
                // A fresh pool per run, so runs share only the _result_from_od cache.
                var candicates = new SearchTreePool<double, PathCost>(null, EqualityComparer<PathCost>.Default);

                // Seeds the run with one single-edge path per outgoing edge of the origin.
                foreach (var edge in origin.OutgoingEdges)
                    PushCandicate(candicates, PathCost.FromEdge(edge, this._cost_selector(edge.Data)), left_cost);

                while (candicates.Count > 0)
                {
                    var path = candicates.RemoveFirst().Value;
                    // A destination already settled in this run is skipped.
                    if (!settled.Add(path.Destination))
                        continue;

                    var od = path.Origin.ToDestination(path.Destination);
                    // The run's path is cached only when no earlier writer has stored this pair.
                    if (!this._result_from_od.ContainsKey(od))
                        this._result_from_od[od] = path;

                    yield return path;

                    // Stops right after yielding the target's path, leaving the rest of the graph
                    // unexplored.
                    if (dest != null && path.Destination.Equals(dest))
                        yield break;

                    // Extends only toward nodes not yet settled in this run.
                    foreach (var edge in path.Destination.OutgoingEdges.Where(e => !settled.Contains(e.TailNode)))
                        PushCandicate(candicates, path.CombineWith(PathCost.FromEdge(edge, this._cost_selector(edge.Data))), left_cost);
                }
            }

            /// <summary>
            /// 同じ始点と終点の候補がより安ければ、候補を置き換えます。
            /// </summary>
            private static void PushCandicate(SearchTreePool<double, PathCost> candicates, PathCost path, Func<Node, double> leftCost)
            {
                // The key is the cost so far plus the lower bound on what is left; an existing
                // candidate for the same pair is replaced only by a strictly lower key. Example:
                // an A->C entry keyed 7 stays when a new A->C keys 7 or 9, and is replaced by one
                // keying 5.
                var key = path.Cost + leftCost(path.Destination);
                if (candicates.TryGetKey(path, out var old) && old <= key)
                    return;
                candicates[key] = path;
            }

            /// <summary>
            /// 費用の小さい候補から順に全ての始点と終点の組の最短経路を確定させ、確定した順に列挙します。
            /// 確定した経路は、既に確定した経路と繋いで新しい候補になります。
            /// </summary>
            private IEnumerable<PathCost> OrderdWarshallFloydCore()
            {
                // Takes the cheapest candidate each round; because the loop works on instance
                // fields, an enumeration stopped early resumes where it left off when enumerated
                // again.
                while (this._sorted_candicates.Count > 0)
                {
                    var path = this._sorted_candicates.RemoveFirst().Value;
                    var od = path.Origin.ToDestination(path.Destination);
                    // Each pair is settled once; later pops for a settled pair are skipped.
                    if (!this._settled_od.Add(od))
                        continue;

                    // Dijkstra で既に見付かっていれば同じ費用なのでそれを使う
                    if (this._result_from_od.TryGetValue(od, out var found))
                        path = found;
                    else
                        this._result_from_od[od] = path;

                    (this._result_from_o.ElementAtOrDefault(path.Origin) ?? (this._result_from_o[path.Origin] = new Queue<PathCost>())).Enqueue(path);
                    (this._result_from_d.ElementAtOrDefault(path.Destination) ?? (this._result_from_d[path.Destination] = new Queue<PathCost>())).Enqueue(path);

                    // Joins the new path forward with every settled path leaving its destination
                    // and backward with every one entering its origin, iterating copies of the
                    // queues. Example: with A->B at cost 2 settled, settling B->C at cost 3 pushes
                    // A->C at cost 5.
                    if (this._result_from_o.TryGetValue(path.Destination, out var nexts))
                        foreach (var next in nexts.ToArray())
                            this.PushCandicate(path.CombineWith(next));

                    if (this._result_from_d.TryGetValue(path.Origin, out var prevs))
                        foreach (var prev in prevs.ToArray())
                            this.PushCandicate(prev.CombineWith(path));

                    yield return path;
                }
            }

            /// <summary>
            /// Candidates for settled pairs are dropped; an existing candidate for the same pair is
            /// replaced only by a strictly lower key.
            /// </summary>
            private void PushCandicate(PathCost path)
            {
                if (this._settled_od.Contains(path.Origin.ToDestination(path.Destination)))
                    return;
                // Costs below zero all key 0, so a path of cost -5 does not replace an existing
                // candidate of cost -2 for the same pair.
                var key = TypeInference.LimitMin(path.Cost, 0d);
                if (this._sorted_candicates.TryGetKey(path, out var old) && old <= key)
                    return;
                this._sorted_candicates[key] = path;
            }

            public sealed override bool TrySearchShortestPath(OriginAndDestination od, out PathCost path)
            {
                Checker.ArgumentNotNull(od);
                // A pair found by an earlier Dijkstra run or by the all-pairs pass is answered
                // from the cache.
                if (this._result_from_od.TryGetValue(od, out path))
                {
                    return true;
                }

                // Otherwise runs Dijkstra from the origin, stopping at the destination; the other
                // pairs settled on the way are cached too. When the run ends without this pair,
                // FirstOrDefault gives null and the method returns false.
                path = Dijkstra(od.Origin, od.Destination).FirstOrDefault(check => check.Equals(od))!;
                return path != null;
            }

            public sealed override void SearchAllShortestPath()
            {
                // Enumerates the all-pairs pass to completion.
                this.OrderdWarshallFloyd().Eval();
            }

            public sealed override IEnumerable<PathCost> AllShortestPaths()
            {
                this.SearchAllShortestPath();
                // Also holds paths cached by earlier Dijkstra queries, since the all-pairs pass
                // reuses those for their pairs.
                var ret = this._result_from_od.Values.ToEnumerable();
                return ret;
            }


            public sealed override IEnumerable<Node> ConnectedNodes(Node start)
            {
                // _result_from_o is filled only by the all-pairs pass, so that pass has to run
                // before it is read.
                this.SearchAllShortestPath();
                var queue = this._result_from_o.ElementAtOrDefault(start);
                IEnumerable<PathCost> paths = queue ?? TypeInference.ToEmpty<PathCost>(queue);
                var ret = paths.Select(path => path.Destination).ConcatInFirst(start);
                return ret;
            }
        }
    }
}
