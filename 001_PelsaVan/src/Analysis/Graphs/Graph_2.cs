/*
 * Defines the abstract graph and its two forms, a read-only graph and an editable graph, both
 * built through a Factory holding name-keyed dictionaries of nodes and edges. Each node and edge
 * registers itself with the factory from the ItemCore constructor. An edge also finds or creates
 * its end nodes by name and joins their outgoing and incoming lists. The read-only graph copies
 * the factory's dictionaries and switches every node to its read-only edge lists, while the
 * editable graph keeps its factory and forwards edits to it. The base class also splits a graph
 * into connected parts, exports schemes, clones and creates shortest-path sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Text;

namespace PelsaVan.Analysis.Graphs
{
    /// <summary>
    /// <see cref="Graph{TNodeData,TEdgeData}"/>の拡張機能を表し、
    /// 検索ラッパー用の新しい<see cref="NonElement"/>クラスを提供します。
    /// 抽象クラスです。
    /// </summary>
    /// <typeparam name="TNodeData"><see cref="Node"/>の<see cref="ItemCore{TData}.Data"/>の型を指定します。</typeparam>
    /// <typeparam name="TEdgeData"><see cref="Edge"/>の<see cref="ItemCore{TData}.Data"/>の型を指定します。</typeparam>
    public abstract partial class Graph<TNodeData, TEdgeData> : ComponentModel.PelsaVanCore.NonElement, ICloneable<Graph<TNodeData, TEdgeData>>
    {
        /// <summary>
        /// <see cref="Graph{TNodeData,TEdgeData}"/>の<see cref="Graph{TNodeData,TEdgeData}.Nodes"/>を取得します。
        /// </summary>
        public abstract IEnumerable<Node> Nodes { get; }
        /// <summary>
        /// <see cref="Graph{TNodeData,TEdgeData}"/>の<see cref="Graph{TNodeData,TEdgeData}.Edges"/>を取得します。
        /// </summary>
        public abstract IEnumerable<Edge> Edges { get; }
        /// <summary>
        /// <see cref="Graph{TNodeData,TEdgeData}"/>に含まれた<see cref="Node"/>の数を取得します。
        /// </summary>
        public abstract int CountNode { get; }
        /// <summary>
        /// <see cref="Graph{TNodeData,TEdgeData}"/>に含まれた<see cref="Edge"/>の数を取得します。
        /// </summary>
        public abstract int CountEdge { get; }
        /// <summary>
        /// 指定された<see cref="Node"/>の<see cref="DataHeadCore.Name"/>が、
        /// <see cref="Graph{TNodeData,TEdgeData}"/>に含まれているかを判定します。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public abstract bool ContainsNode(string name);
        /// <summary>
        /// 指定された<see cref="Edge"/>の<see cref="DataHeadCore.Name"/>が、
        /// <see cref="Graph{TNodeData,TEdgeData}"/>に含まれているかを判定します。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public abstract bool ContainsEdge(string name);
        /// <summary>
        /// 指定された<see cref="Node"/>を取得します。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public abstract Node GetNode(string name);
        /// <summary>
        /// 指定された<see cref="Edge"/>を取得します。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public abstract Edge GetEdge(string name);

        /// <summary>
        /// リード専用グラフ<see cref="ReadOnlyGraph"/>か、変更可能なグラフ<see cref="EditableGraph"/>を継承するためです。
        /// 継承元は限定されています。
        /// </summary>
        private Graph() { }

        /// <summary>
        /// <see cref="Graph{TNodeData,TEdgeData}"/>を部分グラフ群へと分割します。
        /// なお、部分グラフは<see cref="SubGraph"/>型の可変長配列となっています。
        /// </summary>
        /// <returns></returns>
        public SubGraph[] DivideToNonconnectedSubGraphs()
        {
            // Each node is mapped to a fresh set built from itself; as edges are read, every node
            // of a component comes to share one set object.
            var hss = this.Nodes.ZipValue(n => TypeInference.ToHashSet(TypeInference.Cache(n).Repeat(1))).ToDictionary()!;

            Node a, b;
            // Edges are taken as undirected here. For each edge, the tail's set is folded into the
            // head's set and every member of it is repointed to that set. Example: after edge A->B
            // the set is {A, B}; edge C->B then adds A and B to C's set and repoints A and B to
            // {C, A, B}. Self-loops and edges whose ends already share a set are skipped.
            foreach (var i in this.Edges)
            {
                a = i.HeadNode;
                b = i.TailNode;

                // 重複参照チェック
                if (a.Equals(b) || object.ReferenceEquals(hss[a], hss[b]))
                    continue;
                // 同じ部分グラフにする
                hss[a].AddRange(hss[b]);
                // 上書き
                foreach (var j in hss[b])
                    hss[j] = hss[a];
            }

            // Leaves one key per component: the first node met in Nodes order keeps its entry and
            // the other members of its set are removed.
            foreach (var node in Nodes)
            {
                // Nodes already removed as members of an earlier node's set are skipped.
                if (!hss.ContainsKey(node))
                    continue;

                var l = hss[node];

                // 参照セットを解除する
                foreach (var i in l.Where(n => !n.Equals(node)))
                    hss.Remove(i);
            }

            // Each set becomes a SubGraph of its nodes and the edges between them, ordered by node
            // count from largest down; an isolated node gives a one-node SubGraph.
            return hss.SelectValue().Select(h => SubGraph.FromNodes(h)).OrderBy(sub => -sub.CountNode).ToArray();
        }

        /// <summary>
        /// 経路検索セットを生成します。
        /// </summary>
        /// <returns></returns>
        public ShortestPathSetCore ShortestPaths(Func<TEdgeData, double> costSelector, int type = 0)
        {
            Checker.ArgumentNotNull(costSelector);
            switch (type)
            {
                // type 0, the default, gives the cached all-pairs and Dijkstra strategy; any other
                // value gives the lazy ShortestPathDelaySearch.
                case 0:
                    return new ShortestPathOrderdWarshallFloydDijkstra(this, costSelector);

                default:
                    return new ShortestPathDelaySearch(this, costSelector);
            }
        }

        /// <summary>
        /// パターン定義を抽出します。
        /// </summary>
        /// <returns></returns>
        public GraphScheme ExportScheme()
        {
            // Edges refer to their ends by node name, so importing the scheme rebuilds the same
            // links.
            var scheme = new GraphScheme(
                this.Nodes.Select(node => new Node.Scheme(node.Name, node.Data)).ToArray(),
                this.Edges.Select(edge => new Edge.Scheme(edge.Name, edge.Data, edge.HeadNode.Name, edge.TailNode.Name)).ToArray()
            );
            return scheme;
        }

        /// <summary>
        /// <see cref="Node"/>と<see cref="Edge"/>のパターン定義から参照専用の<see cref="Graph{TNodeData,TEdgeData}"/>を生成します。
        /// </summary>
        /// <returns></returns>
        public static Graph<TNodeData, TEdgeData> BuildGraph(IEnumerable<Node.Scheme> nodeRecords, IEnumerable<Edge.Scheme> edgeRecords)
        {
            // Goes through a scheme, so blank names are dropped and repeated names are renamed as
            // on import.
            var scheme = new GraphScheme(nodeRecords, edgeRecords);
            return scheme.CreateReadOnlyGraph();
        }

        public sealed override string ToString()
        {
            // For example, a graph with 3 nodes and 2 edges gives "3x2Graph".
            return this.CountNode + "x" + this.CountEdge + "Graph";
        }

        /// <summary>
        /// 新しい<see cref="Graph{TNodeData,TEdgeData}"/>へ<see cref="Node"/>と<see cref="Edge"/>を複製します。
        /// </summary>
        /// <param name="newGraph"></param>
        /// <param name="cloner"></param>
        /// <returns></returns>
        private Factory CopyItemsFor(Graph<TNodeData, TEdgeData> newGraph, IItemCloner? cloner)
        {
            // Creates all nodes before any edge, so each edge finds its end nodes by name in the
            // new factory instead of making them. Data comes from the cloner when one is given,
            // else from Clone when the data implements ICloneable of its type, else the same value
            // is reused.
            var fact = new Factory(newGraph);

            foreach (var node in this.Nodes)
            {
                var data = node.Data;
                if (cloner != null)
                    data = cloner.CloneNodeData(node);
                else if (node.Data is ICloneable<TNodeData> cloneable)
                    data = cloneable.Clone();

                // The Node constructor registers the node in the factory, so nothing here keeps
                // the result.
                new Node(node.Name, data, fact);
            }

            foreach (var edge in this.Edges)
            {
                var data = edge.Data;
                if (cloner != null)
                    data = cloner.CloneEdgeData(edge);
                else if (edge.Data is ICloneable<TEdgeData> cloneable)
                    data = cloneable.Clone();

                // The Edge constructor registers the edge and links it to the end nodes already
                // created above.
                new Edge(edge.Name, data, fact, edge.HeadNode.Name, edge.TailNode.Name);
            }

            return fact;
        }

        /// <summary>
        /// <see cref="Graph{TNodeData, TEdgeData}"/>のクローンを生成します。
        /// </summary>
        /// <returns></returns>
        public Graph<TNodeData, TEdgeData> Clone()
        {
            // An editable graph clones as editable; any other graph, a SubGraph included, clones
            // as read-only.
            if (this is EditableGraph) return ToEditableClone();
            return this.ToReadOnlyClone();
        }
        /// <summary>
        /// クローンが編集可能である<see cref="Graph{TNodeData,TEdgeData}"/>を生成します。
        /// </summary>
        /// <returns></returns>
        public EditableGraph ToEditableClone()
        {
            return new EditableGraph(this);
        }
        /// <summary>
        /// クローンが参照専用である<see cref="Graph{TNodeData,TEdgeData}"/>を生成します。
        /// </summary>
        /// <returns></returns>
        public ReadOnlyGraph ToReadOnlyClone()
        {
            // With no factory callback, the constructor copies the items without a cloner.
            return new ReadOnlyGraph(this, null);
        }

        /// <summary>
        /// クローンが参照専用である<see cref="Graph{TNodeData,TEdgeData}"/>を生成します。
        /// <see cref="ItemCloner"/>を介して<see cref="Graph{TNodeData, TEdgeData}"/>同士で種類の違う
        /// <see cref="ItemCore{TData}.Data"/>を参照される事も出来ます。
        /// </summary>
        /// <returns></returns>
        public ReadOnlyGraph ToReadOnlyClone(IItemCloner cloner)
        {
            // The callback runs inside the ReadOnlyGraph constructor with the graph being built,
            // so the copied items belong to that graph.
            var copy = new ReadOnlyGraph(this, clone => CopyItemsFor(clone, cloner));
            return copy;
        }

        /// <summary>
        /// コピー作成を補助するクラスです。
        /// </summary>
        public sealed class Factory : ComponentModel.PelsaVanCore.NonElement
        {
            /// <summary>
            /// The graph set on every item this factory creates.
            /// </summary>
            private readonly Graph<TNodeData, TEdgeData> _owner;
            /// <summary>
            /// Nodes by name; a name maps to at most one node, and edges of this factory find their
            /// ends here.
            /// </summary>
            private readonly Dictionary<string, Node> _nodes = new Dictionary<string, Node>();
            private readonly Dictionary<string, Edge> _edges = new Dictionary<string, Edge>();

            internal Factory(Graph<TNodeData, TEdgeData> owner)
            {
                this._owner = owner;
            }

            internal Graph<TNodeData, TEdgeData> __Graph { get { return this._owner; } }
            internal Dictionary<string, Node> __Nodes { get { return this._nodes; } }
            internal Dictionary<string, Edge> __Edges { get { return this._edges; } }

            public sealed override string ToString() { return this.ToTypeString(); }

            /// <summary>
            /// パターン定義を读み込みます。
            /// </summary>
            /// <param name="scheme"></param>
            /// <param name="add"></param>
            public void ImportScheme(GraphScheme scheme, bool add = false)
            {
                // Without add, the dictionaries are emptied before import; with add, the scheme is
                // added to the existing items.
                if (!add)
                {
                    this._nodes.Clear();
                    this._edges.Clear();
                }

                // Blank names are skipped; a taken name gets the suffix ToExcelColumnLabel(i),
                // trying i = 0, 1, and so on until the name is free.
                foreach (var ns in scheme.Node.Where(ns => !string.IsNullOrWhiteSpace(ns.ToString())))
                {
                    var original = ns.ToString();
                    string name = original;
                    for (int i = 0; this._nodes.ContainsKey(name); i++)
                        name = original + NumberFormatOptions.ToExcelColumnLabel(i);

                    // The name is free at this point, so a new node is always made, even for a
                    // name that repeats in the scheme or already exists.
                    this.GetOrMakeNode(name, ns.Data);
                }

                foreach (var ls in scheme.Edge.Where(ls => !string.IsNullOrWhiteSpace(ls.ToString())))
                {
                    var original = ls.ToString();
                    string name = original;
                    for (int i = 0; this._edges.ContainsKey(name); i++)
                        name = original + NumberFormatOptions.ToExcelColumnLabel(i);

                    // Edge ends are looked up by the scheme's names, not the renamed ones, and
                    // ends with no node are made through MakeNodeData.
                    this.GetOrMakeEdge(name, ls.Head, ls.Tail, ls.Data);
                }
            }

            /// <summary>
            /// 基底クラスです。
            /// </summary>
            /// <typeparam name="TData"></typeparam>
            public abstract class ItemCore<TData> : DataHeadCore, IDataValue<TData>, IEditableValue<TData>
            {
                private readonly Graph<TNodeData, TEdgeData> _graph;
                private readonly string _name = "";
                private TData _data;

                /// <summary>
                /// Runs once per closed type and rejects any TData that is neither the node nor the
                /// edge data type.
                /// </summary>
                static ItemCore()
                {
                    Checker.ArgumentTrue(
                        typeof(TData) == typeof(TNodeData) ||
                        typeof(TData) == typeof(TEdgeData)
                    );
                }

                /// <summary>
                /// Registration happens here, before the derived constructor body runs. An edge
                /// finds or makes both end nodes, links itself into their lists, registers, fires
                /// NewEdgeMade and lets IEdgeData data attach; a node registers, fires NewNodeMade
                /// and lets INodeData data attach. Because this is the base constructor, those
                /// handlers see a node whose edge lists are not yet set, or an edge whose HeadNode
                /// and TailNode are still null.
                /// </summary>
                internal ItemCore(string name, TData data, Factory factory, string head, string tail)
                {
                    Checker.ArgumentNotNull(name);
                    Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(name));
                    _name = name;
                    _data = data;
                    _graph = factory._owner;

                    if (this is Edge lnk)
                    {
                        var head_node = factory.GetOrMakeNode(head);
                        var tail_node = factory.GetOrMakeNode(tail);

                        head_node.AddEdge(lnk, isOutgoing: true);
                        tail_node.AddEdge(lnk, isOutgoing: false);
                        factory._edges[_name] = lnk;

                        if (factory.NewEdgeMade != null)
                            factory.NewEdgeMade(lnk);

                        if (lnk.Data is IEdgeData item)
                            item.SetEdgeData(lnk);
                    }
                    else
                    {
                        // Cast through object because the compiler cannot convert the generic
                        // ItemCore to Node directly.
                        var node = (Node)(object)this;
                        factory._nodes[_name] = node;

                        if (factory.NewNodeMade != null)
                            factory.NewNodeMade(node);

                        if (node.Data is INodeData item)
                            item.SetNodeData(node);
                    }
                }

                /// <summary>
                /// 所属する<see cref="Graph{TNodeData,TEdgeData}"/>を取得します。
                /// </summary>
                public Graph<TNodeData, TEdgeData> Graph { get { return this._graph; } }

                /// <summary>
                /// 名を取得します。
                /// </summary>
                public sealed override string Name { get { return this._name; } }
                /// <summary>
                /// <see cref="Data"/>の型を取得します。
                /// 一定です。
                /// </summary>
                public sealed override Type ValueType { get { return typeof(TData); } }

                /// <summary>
                /// 値を取得します。
                /// 設定は可能ですが、一旦削除され、新しい値の処理が完了したアト古い値の処理が再現されます。
                /// </summary>
                public TData Data
                {
                    get { return this._data; }
                    set
                    {
                        // Applies only in an editable graph: the old data is released, then the
                        // new data attached, and the field changes only when both succeed;
                        // otherwise the assignment has no effect. When attaching fails after a
                        // successful release, the old value stays in the field.
                        if (this._graph != null &&
                            this._graph is EditableGraph &&
                            this.RemoveData() &&
                            this.SetData(value)
                        )
                            this._data = value;
                    }
                }

                TData IEditableValue<TData>.Value
                {
                    get { return this.Data; }
                    set { this.Data = value; }
                }

                /// <summary>
                /// 新しく指定された<see cref="TData"/>の処理をします。
                /// </summary>
                /// <param name="data"></param>
                /// <returns></returns>
                private bool SetData(TData data)
                {
                    // Data that does not implement the matching interface counts as success.
                    if (this is Edge link)
                    {
                        if (data is IEdgeData edge_data)
                            return edge_data.SetEdgeData(link);
                    }
                    else
                    {
                        var node = (Node)(object)this;
                        if (data is INodeData node_data)
                            return node_data.SetNodeData(node);
                    }
                    return true;
                }
                /// <summary>
                /// 古く保管されている<see cref="TData"/>の処理を完了させます。
                /// </summary>
                /// <returns></returns>
                private bool RemoveData()
                {
                    // Uses the exact runtime type; any item that is not a Node is handled as an
                    // edge.
                    if (this.GetType() == typeof(Node))
                    {
                        if (this.Data is INodeData item)
                            return item.RemoveNodeData();
                    }
                    else
                    {
                        if (this.Data is IEdgeData item)
                            return item.RemoveEdgeData();
                    }
                    return true;
                }

                /// <summary>
                /// 追加情報を取得します。
                /// <see cref="DataHeadCore.GetAdditionalInformation"/>を参照して下さい。
                /// </summary>
                /// <returns></returns>
                public sealed override IEnumerable<IDataHeaderInformation> GetAdditionalInformation()
                {
                    // Defers to the data for extra information when the data is itself an
                    // IDataHead.
                    if (this._data is IDataHead h)
                        return h.GetAdditionalInformation();

                    return base.GetAdditionalInformation();
                }

                /// <summary>
                /// 被参照情報です。
                /// オーバーライドしての変更は出来ません。
                /// </summary>
                /// <param name="obj"></param>
                /// <returns></returns>
                public sealed override bool Equals(IDataHead obj)
                {
                    // Items are equal only when they are the same object.
                    bool ret = ReferenceEquals(obj, this);
                    return ret;
                }

                public sealed override int GetHashCode()
                {
                    // Hashes by name, which fits reference equality since an item's name never
                    // changes.
                    return this.Name.GetHashCode();
                }

                public sealed override string ToString()
                {
                    return this.Name + ":" + this.Data;
                }
            }


            public event Action<Node>? NewNodeMade;
            public event Func<string, TNodeData>? NewNodeMaking;
            /// <summary>
            /// <see cref="Node"/>の<see cref="Node.Data"/>を新しく生成します。
            /// </summary>
            /// <param name="name"></param>
            /// <returns></returns>
            public TNodeData MakeNodeData(string name)
            {
                // With no handler this gives default; with several handlers, only the last
                // handler's return value is used.
                if (this.NewNodeMaking != null)
                {
                    var node = this.NewNodeMaking(name);
                    return node;
                }
                return default!;
            }
            /// <summary>
            /// <see cref="Node"/>を新しく生成します。
            /// <see cref="NewNodeMaking"/>から<see cref="Node.Data"/>を生成します。
            /// </summary>
            /// <param name="name"></param>
            /// <returns></returns>
            public Node GetOrMakeNode(string name)
            {
                var node = GetOrMakeNode(name, MakeNodeData(name));
                return node;
            }
            /// <summary>
            /// <see cref="Node"/>を新しく生成します。
            /// <see cref="NewNodeMaking"/>は影響しません。
            /// </summary>
            /// <param name="name"></param>
            /// <param name="data">新しく割り当てられる<see cref="Node.Data"/>。</param>
            /// <returns></returns>
            public Node GetOrMakeNode(string name, TNodeData data)
            {
                // An existing node of that name is returned and the data argument is ignored; a
                // new Node registers itself through its constructor.
                var node = this._nodes.ElementAtOrDefault(name) ?? (new Node(name, data, this));
                return node;
            }
            /// <summary>
            /// <see cref="Node"/>を削除します。
            /// </summary>
            /// <param name="name"></param>
            public void RemoveNode(string name)
            {
                var node = this._nodes.ElementAtOrDefault(name);
                if (node != null)
                {
                    // Removes every incident edge by name before the node, working from array
                    // copies because RemoveEdge edits the node's lists during the loop; a
                    // self-loop appears in both arrays, and its second removal finds nothing.
                    foreach (var link in node.OutgoingEdges.ToArray().ConcatItem(node.IncomingEdges.ToArray()))
                        this.RemoveEdge(link.Name);

                    this._nodes.Remove(node.Name);
                }
            }

            public event Action<Edge>? NewEdgeMade;
            public event Func<string, TEdgeData>? NewEdgeMaking;
            /// <summary>
            /// <see cref="Edge"/>に於ける<see cref="Edge.Data"/>を新しく生成します。
            /// </summary>
            /// <param name="name"></param>
            /// <returns></returns>
            public TEdgeData MakeEdgeData(string name)
            {
                if (this.NewEdgeMaking != null)
                {
                    var edge = this.NewEdgeMaking(name);
                    return edge;
                }
                return default!;
            }
            /// <summary>
            /// <see cref="Edge"/>を新しく生成します。
            /// <see cref="NewEdgeMaking"/>から<see cref="Edge.Data"/>を生成します。
            /// </summary>
            /// <param name="name"></param>
            /// <param name="head">指定された<see cref="Edge"/>の始点とされる<see cref="Node"/>の<see cref="ItemCore{TData}.Name"/>。</param>
            /// <param name="tail">指定された<see cref="Edge"/>の終点とされる<see cref="Node"/>の<see cref="ItemCore{TData}.Name"/>。</param>
            /// <returns></returns>
            public Edge GetOrMakeEdge(string name, string head, string tail)
            {
                var edge = GetOrMakeEdge(name, head, tail, MakeEdgeData(name));
                return edge;
            }
            /// <summary>
            /// <see cref="Edge"/>を新しく生成します。
            /// <see cref="NewEdgeMaking"/>は影響しません。
            /// </summary>
            /// <param name="name"></param>
            /// <param name="head">指定された<see cref="Edge"/>の始点とされる<see cref="Node"/>の<see cref="ItemCore{TData}.Name"/>。</param>
            /// <param name="tail">指定された<see cref="Edge"/>の終点とされる<see cref="Node"/>の<see cref="ItemCore{TData}.Name"/>。</param>
            /// <param name="data">指定された<see cref="Edge"/>の<see cref="ItemCore{TData}.Data"/>。</param>
            /// <returns></returns>
            public Edge GetOrMakeEdge(string name, string head, string tail, TEdgeData data)
            {
                // An existing edge of that name is returned unchanged, even when head, tail or
                // data differ.
                var edge = this._edges.ElementAtOrDefault(name) ?? (new Edge(name, data, this, head, tail));
                return edge;
            }

            /// <summary>
            /// 指定された<see cref="Edge"/>を削除します。
            /// この操作をしても<see cref="Edge.HeadNode"/>と<see cref="Edge.TailNode"/>の削除にはつながりません。
            /// </summary>
            /// <param name="name"></param>
            public void RemoveEdge(string name)
            {
                var edge = this._edges.ElementAtOrDefault(name);
                if (edge != null)
                {
                    // Unlinks the edge from both end nodes, then drops it; the nodes stay in the
                    // factory.
                    edge.HeadNode.RemoveEdge(edge, isOutgoing: true);
                    edge.TailNode.RemoveEdge(edge, isOutgoing: false);
                    this._edges.Remove(edge.Name);
                }
            }
        }

        public sealed partial class Node : Factory.ItemCore<TNodeData>
        {
            // これらは同じリストを参照している
            private IList<Edge> _out_core;
            /// <summary>
            /// Incoming edges, written through AddEdge and RemoveEdge until ToReadOnly swaps in the
            /// read-only view.
            /// </summary>
            private IList<Edge> _in_core;
            private readonly ReadOnlyVector<Edge> _outgoing;
            private readonly ReadOnlyVector<Edge> _incoming;

            internal Node(string name, TNodeData data, Factory factory) : base(name, data, factory, null, null)
            {
                // The read-only vectors below wrap these lists, so edges added through AddEdge
                // show in OutgoingEdges and IncomingEdges.
                this._out_core = new List<Edge>();
                this._in_core = new List<Edge>();

                // 不可変リストに切り替えた
                _outgoing = TypeInference.ToReadOnlyVector(this._out_core);
                _incoming = TypeInference.ToReadOnlyVector(this._in_core);
            }

            /// <summary>
            /// <see cref="Node.ToReadOnly"/>用内部メソッドです。
            /// </summary>
            internal void ToReadOnly()
            {
                // Swaps the writable lists for the read-only views, so later AddEdge and
                // RemoveEdge calls go through the read-only vectors.
                this._out_core = this._outgoing;
                this._in_core = this._incoming;
            }

            internal void RemoveEdge(Edge edge, bool isOutgoing)
            {
                if (isOutgoing) this._out_core.Remove(edge);
                else this._in_core.Remove(edge);
            }
            internal void AddEdge(Edge edge, bool isOutgoing)
            {
                if (isOutgoing) this._out_core.Add(edge);
                else this._in_core.Add(edge);
            }

            /// <summary>
            /// 出発点に接続続されている<see cref="Edge"/>リストを取得します。
            /// </summary>
            public ReadOnlyVector<Edge> OutgoingEdges => this._outgoing;
            /// <summary>
            /// 目的地に接続されている<see cref="Edge"/>リストを取得します。
            /// </summary>
            public ReadOnlyVector<Edge> IncomingEdges => this._incoming;

            /// <summary>
            /// <see cref="OriginAndDestination"/>を生成します。
            /// </summary>
            /// <param name="dest">目的地を指定します。</param>
            /// <returns></returns>
            public OriginAndDestination ToDestination(Node dest)
            {
                Checker.ArgumentNotNull(dest);
                var od = new OriginAndDestination(this, dest);
                return od;
            }

            /// <summary>
            /// パターン定義を表します。
            /// </summary>
            [Serializable]
            public struct Scheme
            {
                /// <summary>
                /// 名を取得します。
                /// </summary>
                private readonly string _Name;
                /// <summary>
                /// <see cref="TNodeData"/>を取得します。
                /// </summary>
                private readonly TNodeData _Data;

                [EditorBrowsable(EditorBrowsableState.Never)]
                public new static bool Equals(object? objA, object? objB) { return object.Equals(objA, objB); }
                [EditorBrowsable(EditorBrowsableState.Never)]
                public static new bool ReferenceEquals(object? objA, object? objB) { return object.ReferenceEquals(objA, objB); }

                public Scheme(string name, TNodeData data)
                {
                    this._Name = name;
                    this._Data = data;
                }

                public TNodeData Data { get { return this._Data; } }

                public override string ToString() { return this._Name; }
            }
        }

        public sealed class Edge : Factory.ItemCore<TEdgeData>
        {
            private readonly Node _head;
            private readonly Node _tail;

            internal Edge(string name, TEdgeData data, Factory factory, string head, string tail) : base(name, data, factory, head, tail)
            {
                // The base constructor already found or made these nodes by name, so these calls
                // return the same registered nodes; until they run, HeadNode and TailNode are
                // null.
                this._head = factory.GetOrMakeNode(head);
                this._tail = factory.GetOrMakeNode(tail);
            }

            /// <summary>
            /// 始点となる<see cref="Node"/>を取得します。
            /// </summary>
            public Node HeadNode { get { return this._head; } }
            /// <summary>
            /// 終点となる<see cref="Node"/>を取得します。
            /// </summary>
            public Node TailNode { get { return this._tail; } }

            /// <summary>
            /// パターン定義を表します。
            /// </summary>
            [Serializable]
            public struct Scheme
            {
                /// <summary>
                /// 名を取得します。
                /// </summary>
                private readonly string _Name;
                /// <summary>
                /// <see cref="TEdgeData"/>を取得します。
                /// </summary>
                private readonly TEdgeData _Data;
                /// <summary>
                /// <see cref="Edge.HeadNode"/>の<see cref="ItemCore{TData}.Name"/>を取得します。
                /// </summary>
                private readonly string _Head;
                /// <summary>
                /// <see cref="Edge.TailNode"/>の<see cref="ItemCore{TData}.Name"/>を取得します。
                /// </summary>
                private readonly string _Tail;

                [EditorBrowsable(EditorBrowsableState.Never)]
                public new static bool Equals(object? objA, object? objB) { return object.Equals(objA, objB); }
                [EditorBrowsable(EditorBrowsableState.Never)]
                public static new bool ReferenceEquals(object? objA, object? objB) { return object.ReferenceEquals(objA, objB); }

                public Scheme(string name, TEdgeData data, string head, string tail)
                {
                    this._Name = name;
                    this._Data = data;
                    this._Head = head;
                    this._Tail = tail;
                }

                public TEdgeData Data { get { return this._Data; } }
                /// <summary>
                /// <see cref="Edge.HeadNode"/>の<see cref="ItemCore{TData}.Name"/>を取得します。
                /// </summary>
                public string Head { get { return this._Head; } }
                /// <summary>
                /// <see cref="Edge.TailNode"/>の<see cref="ItemCore{TData}.Name"/>を取得します。
                /// </summary>
                public string Tail { get { return this._Tail; } }

                public override string ToString() { return this._Name; }
            }
        }

        /// <summary>
        /// <see cref="Graph{TNodeData,TEdgeData}"/>の編集が可能なクラスです。
        /// </summary>
        public class EditableGraph : Graph<TNodeData, TEdgeData>
        {
            private readonly Factory _fact;

            public EditableGraph(Graph<TNodeData, TEdgeData> copy) : this(copy, 0) { }
            public EditableGraph() : this(null, 0) { }

            /// <summary>
            /// Copies the items of copy without a cloner, or starts empty; the handlers are
            /// attached afterwards, so copied items cause no NodeMade or EdgeMade call.
            /// </summary>
            private EditableGraph(Graph<TNodeData, TEdgeData>? copy, int a)
            {
                this._fact = (copy == null) ?
                    (new Factory(this)) :
                    (copy.CopyItemsFor(this, null));

                this._fact.NewNodeMade += NodeMade;
                this._fact.NewEdgeMade += EdgeMade;
                // The factory asks these virtual methods for the data of nodes and edges made by
                // name alone, such as edge ends that do not exist yet.
                this._fact.NewNodeMaking += MakeNodeData;
                this._fact.NewEdgeMaking += MakeEdgeData;
            }


            protected virtual void EdgeMade(Edge edge) { }
            protected virtual void NodeMade(Node node) { }
            protected virtual TNodeData MakeNodeData(string name) { return default!; }
            protected virtual TEdgeData MakeEdgeData(string name) { return default!; }

            /// <summary>
            /// Live views of the factory's dictionaries, so edits show at once.
            /// </summary>
            public sealed override IEnumerable<Node> Nodes => this._fact.__Nodes.Values.ToEnumerable();
            public sealed override int CountNode => this._fact.__Nodes.Count;
            public sealed override bool ContainsNode(string name) { return this._fact.__Nodes.ContainsKey(name); }
            public sealed override Node GetNode(string name) { return this._fact.__Nodes.ElementAtOrDefault(name); }
            public Node GetOrMakeNode(string name) { return this._fact.GetOrMakeNode(name); }
            public Node GetOrMakeNode(string name, TNodeData data) { return this._fact.GetOrMakeNode(name, data); }
            public void RemoveNode(string name) { this._fact.RemoveNode(name); }

            public sealed override IEnumerable<Edge> Edges => this._fact.__Edges.Values.ToEnumerable();
            public sealed override int CountEdge => this._fact.__Edges.Count;
            public sealed override bool ContainsEdge(string name) { return this._fact.__Edges.ContainsKey(name); }
            public sealed override Edge GetEdge(string name) { return this._fact.__Edges.ElementAtOrDefault(name); }
            public Edge GetOrMakeEdge(string name, string head, string tail) { return this._fact.GetOrMakeEdge(name, head, tail); }
            public Edge GetOrMakeEdge(string name, string head, string tail, TEdgeData data) { return this._fact.GetOrMakeEdge(name, head, tail, data); }
            public void RemoveEdge(string name) { this._fact.RemoveEdge(name); }

            /// <summary>
            /// パターン定義を読み込みます。
            /// </summary>
            /// <param name="scheme"></param>
            /// <param name="add"></param>
            public void ImportScheme(GraphScheme scheme, bool add = false) { this._fact.ImportScheme(scheme, add); }
        }

        /// <summary>
        /// リード専用の<see cref="Graph{TNodeData,TEdgeData}"/>です。
        /// </summary>
        public partial class ReadOnlyGraph : Graph<TNodeData, TEdgeData>
        {
            private readonly IDictionary<string, Node> _nodes;
            private readonly IDictionary<string, Edge> _edges;

            protected internal ReadOnlyGraph(GraphScheme scheme)
            {
                // Imports into a factory of its own, then keeps read-only copies of the factory's
                // dictionaries.
                var fact = new Factory(this);
                fact.ImportScheme(scheme, add: false);
                this._nodes = fact.__Nodes.ToReadOnlyDictionary();
                this._edges = fact.__Edges.ToReadOnlyDictionary();

                // Switches every node to its read-only edge lists once all edges are linked.
                foreach (var i in this._nodes.SelectValue())
                    i.ToReadOnly();
            }
            protected internal ReadOnlyGraph(Graph<TNodeData, TEdgeData> copy, Func<Graph<TNodeData, TEdgeData>, Factory> makeFactory)
            {
                Factory? fact = null;
                if (makeFactory != null)
                {
                    fact = makeFactory(this);
                    // The callback must build its factory for this graph, so the items it creates
                    // belong to the new graph.
                    Checker.ArgumentTrue(ReferenceEquals(fact.__Graph, this));
                }
                // With no callback, the items of copy are copied without a cloner.
                fact = fact ?? (copy.CopyItemsFor(this, null));

                this._nodes = fact.__Nodes.ToReadOnlyDictionary();
                this._edges = fact.__Edges.ToReadOnlyDictionary();

                foreach (var i in this._nodes.SelectValue())
                    i.ToReadOnly();
            }

            public sealed override IEnumerable<Node> Nodes => this._nodes.SelectValue();
            public sealed override int CountNode => this._nodes.Count;
            public sealed override bool ContainsNode(string name) { return this._nodes.ContainsKey(name); }
            public sealed override Node GetNode(string name) { return this._nodes.ElementAtOrDefault(name); }

            public sealed override IEnumerable<Edge> Edges => this._edges.SelectValue();
            public sealed override int CountEdge => this._edges.Count;
            public sealed override bool ContainsEdge(string name) { return this._edges.ContainsKey(name); }
            public sealed override Edge GetEdge(string name) { return this._edges.ElementAtOrDefault(name); }
        }
    }
}
