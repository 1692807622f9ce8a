/*
 * GraphScheme holds a graph as node and edge schemes, and edges name their end nodes rather than
 * referencing them. It builds a read-only graph directly or an editable one by importing itself,
 * and in both cases the factory's import renames duplicates. SelectData maps the scheme to other
 * data types and keeps every name, so the new scheme links the same nodes. A default-constructed
 * struct has null arrays, which the state checks in each builder reject.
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
    public partial class Graph<TNodeData, TEdgeData>
    {
        /// <summary>
        /// <see cref="Graph{TNodeData,TEdgeData}"/>のパターン定義を表します。
        /// </summary>
        [Serializable]
        public struct GraphScheme
        {
            /// <summary>
            /// <see cref="Node"/>のパターン定義を取得します。
            /// </summary>
            private readonly Node.Scheme[] _Node;
            /// <summary>
            /// <see cref="Edge"/>のパターン定義を取得します。
            /// </summary>
            private readonly Edge.Scheme[] _Edge;

            /// <summary>
            /// Hides the inherited static Equals and ReferenceEquals from editor completion while
            /// forwarding to object's own.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new static bool Equals(object? objA, object? objB) { return object.Equals(objA, objB); }
            [EditorBrowsable(EditorBrowsableState.Never)]
            public static new bool ReferenceEquals(object? objA, object? objB) { return object.ReferenceEquals(objA, objB); }

            public GraphScheme(IEnumerable<Node.Scheme> nodes, IEnumerable<Edge.Scheme> edges)
            {
                Checker.ArgumentNotNull(nodes);
                Checker.ArgumentNotNull(edges);
                this._Node = nodes.ToArrayCast();
                this._Edge = edges.ToArrayCast();
            }

            /// <summary>
            /// リード専用の<see cref="Graph{TNodeData,TEdgeData}"/>のインスタンスを生成します。
            /// </summary>
            /// <returns></returns>
            public ReadOnlyGraph CreateReadOnlyGraph()
            {
                // Rejects a default GraphScheme, whose arrays are null, before any graph is built.
                Checker.StateTrue(this._Node != null);
                Checker.StateTrue(this._Edge != null);
                var graph = new ReadOnlyGraph(this);
                return graph;
            }
            /// <summary>
            /// 編集可能な<see cref="Graph{TNodeData,TEdgeData}"/>のインスタンスを生成します。
            /// </summary>
            /// <returns></returns>
            public EditableGraph CreateEditableGraph()
            {
                Checker.StateTrue(this._Node != null);
                Checker.StateTrue(this._Edge != null);
                var graph = new EditableGraph();
                // The graph starts empty and imports the scheme without add, so blank names are
                // skipped and repeated names get a suffix.
                graph.ImportScheme(this);
                return graph;
            }

            /// <summary>
            /// パターン定義の<see cref="Node.Scheme.Data"/>及び<see cref="Edge.Scheme.Data"/>を読み替えます。
            /// 
            /// </summary>
            /// <typeparam name="TN"></typeparam>
            /// <typeparam name="TE"></typeparam>
            /// <param name="nodeDataSelector"></param>
            /// <param name="edgeDataSelector"></param>
            /// <returns></returns>
            public Graph<TN, TE>.GraphScheme SelectData<TN, TE>(Func<TNodeData, TN> nodeDataSelector, Func<TEdgeData, TE> edgeDataSelector)
            {
                Checker.StateTrue(this._Node != null);
                Checker.StateTrue(this._Edge != null);
                Checker.ArgumentNotNull(nodeDataSelector);
                Checker.ArgumentNotNull(edgeDataSelector);

                // Names are read from each scheme's ToString, which returns the name; edge ends
                // keep their node names, so the mapped scheme links the same nodes.
                return new Graph<TN, TE>.GraphScheme(
                    this._Node.Select(n => new Graph<TN, TE>.Node.Scheme(n.ToString(), nodeDataSelector(n.Data))),
                    this._Edge.Select(e => new Graph<TN, TE>.Edge.Scheme(e.ToString(), edgeDataSelector(e.Data), e.Head, e.Tail))
                );
            }

            /// <summary>
            /// <see cref="Node"/>のパターン定義を取得します。
            /// </summary>
            public IEnumerable<Node.Scheme> Node { get { return this._Node; } }
            /// <summary>
            /// <see cref="Edge"/>のパターン定義を取得します。
            /// </summary>
            public IEnumerable<Edge.Scheme> Edge { get { return this._Edge; } }
        }
    }
}
