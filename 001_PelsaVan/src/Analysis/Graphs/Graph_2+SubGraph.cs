using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Graphs
{
    /// <summary>
    /// <see cref="Graph{TNodeData,TEdgeData}"/>の機能拡張クラスです。
    /// </summary>
    public partial class Graph<TNodeData, TEdgeData>
    {
        /// <summary>
        /// <see cref="Graph{TNodeData,TEdgeData}"/>の部分グラフを表します。
        /// </summary>
        public sealed partial class SubGraph : Graph<TNodeData, TEdgeData>
        {
            private readonly Graph<TNodeData, TEdgeData> _owner;
            private readonly IDictionary<string, Node> _head_node_list;
            private readonly IDictionary<string, Node> _tail_node_list;
            private readonly IDictionary<string, Node> _node_list;
            private readonly IDictionary<string, Edge> _edge_list;

            /// <summary>
            /// 元となる<see cref="Graph{TNodeData,TEdgeData}"/>全体を取得します。
            /// </summary>
            public Graph<TNodeData, TEdgeData> WholeGraph => this._owner;

            public IDictionary<string, Node> HeadNodes => this._head_node_list;
            public IDictionary<string, Node> TailNodes => this._tail_node_list;

            public sealed override IEnumerable<Node> Nodes => this._node_list.Values;
            public sealed override IEnumerable<Edge> Edges => this._edge_list.Values;

            public sealed override int CountNode => this._node_list.Count;
            public sealed override int CountEdge => this._edge_list.Count;

            public sealed override bool ContainsNode(string name) { return this._node_list.ContainsKey(name); }
            public sealed override bool ContainsEdge(string name) { return this._edge_list.ContainsKey(name); }
            public sealed override Node GetNode(string name) { return this._node_list.ElementAtOrDefault(name); }
            public sealed override Edge GetEdge(string name) { return this._edge_list.ElementAtOrDefault(name); }

            public static SubGraph FromNodes(IEnumerable<Node> nodes)
            {
                Checker.ArgumentNotNull(nodes);
                // Null entries and duplicate nodes are dropped before edges are collected.
                var node_list = TypeInference.ToHashSet(nodes.Where().Distinct());

                // Only edges with both ends inside the set are kept; for a self-loop, head and
                // tail are the same node.
                var edges = node_list.SelectMany(node => node.OutgoingEdges.Concat(node.IncomingEdges)).
                    Distinct().Where(edge => node_list.Contains(edge.HeadNode) && node_list.Contains(edge.TailNode));

                var ret = new SubGraph(edges, node_list);
                return ret;
            }
            public static SubGraph FromEdges(IEnumerable<Edge> edges)
            {
                Checker.ArgumentNotNull(edges);
                var sub = new SubGraph(edges);
                return sub;
            }

            internal SubGraph(IEnumerable<Edge> edges, IEnumerable<Node> nodes = null, Graph<TNodeData, TEdgeData> owner = null)
            {
                // The given nodes are kept besides the edges' ends, so isolated nodes stay; with
                // no owner given, at least one edge or node is required.
                var ed = edges.Where().Distinct().ToArray();
                var nd = (nodes ?? Enumerable.Empty<Node>()).ToArray();
                Checker.ArgumentTrue(owner != null || ed.Length > 0 || nd.Length > 0);
                // The owner comes from the first edge (or node), and edges from any other graph
                // are dropped silently.
                this._owner = owner ?? (ed.Length > 0 ? ed[0].Graph : nd[0].Graph);

                this._edge_list = ed.Where(edge => ReferenceEquals(edge.Graph, this._owner)).ZipKey(edge => edge.Name).ToDictionary()!.ToReadOnlyDictionary();

                var l = new IEnumerable<Node>[] {
                    this._edge_list.Values.Select(edge => edge.HeadNode),
                    this._edge_list.Values.Select(edge => edge.TailNode)
                };

                // The three sequences are head nodes, tail nodes, and both combined with the given
                // nodes, giving head, tail and all node indexes. Nodes are keyed by name, which is
                // unique within the owner graph.
                var conv = l.ConcatItem(l.SelectMany().Concat(nd)).Select(items => items.Distinct().ZipKey(edge => edge.Name).
                    ToDictionary()!.ToReadOnlyDictionary()).ToArray();

                this._head_node_list = conv[0];
                this._tail_node_list = conv[1];
                this._node_list = conv[2];
            }
        }
    }
}
