/*
 * Declares the helper types the graph uses: callbacks that copy or attach node and edge data, and
 * the value types used by the shortest-path search. OriginAndDestination is a pair of nodes whose
 * equality and hash depend only on those two nodes. PathCost adds a total cost and the first and
 * last edges of a route. A PathCost grows only through CombineWith, which joins two paths end to
 * start and adds their costs, so it keeps its two ends but none of the inner edges.
 */
using System;
using PelsaVan.Collections.Generic;
using PelsaVan.Text;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Graphs
{
    /// <summary>
    /// <see cref="Graph{TNodeData, TEdgeData}"/>が用いる各種の簡易クラスや列挙型等を宣言するクラスです。
    /// </summary>
    public abstract partial class Graph<TNodeData, TEdgeData>
    {
        /// <summary>
        /// <see cref="Node"/>の<see cref="Edge"/>の相性情報を定義する<see cref="ItemCloner"/>のインターフェイスを表します。
        /// </summary>
        public interface IItemCloner
        {
            /// <summary>
            /// CopyItemsFor calls these, when a cloner is given, to make the data for each copied
            /// node and edge.
            /// </summary>
            TNodeData CloneNodeData(Node old);
            TEdgeData CloneEdgeData(Edge old);
        }
        /// <summary>
        /// <see cref="Graph{TNodeData, TEdgeData}"/>同士で<see cref="Node"/>の<see cref="ItemCore{TData}.Data"/>を受け渡す為の補助を行うインターフェイスです。
        /// </summary>
        public interface INodeData
        {
            /// <summary>
            /// 指定された<see cref="Node"/>を受け付ける処理を行います。
            /// </summary>
            /// <param name="node"></param>
            /// <returns></returns>
            bool SetNodeData(Node node);
            /// <summary>
            /// 受け付けていた<see cref="Node"/>を離す処理を行います。
            /// </summary>
            /// <returns></returns>
            bool RemoveNodeData();
        }
        /// <summary>
        /// <see cref="Graph{TNodeData, TEdgeData}"/>同士で<see cref="Edge"/>の<see cref="ItemCore{TData}.Data"/>を受け渡す為の補助を行うインターフェイスです。
        /// </summary>
        public interface IEdgeData
        {
            /// <summary>
            /// 指定された<see cref="Edge"/>を受け付ける処理を行います。
            /// </summary>
            /// <param name="edge"></param>
            /// <returns></returns>
            bool SetEdgeData(Edge edge);
            /// <summary>
            /// 受け付けていた<see cref="Edge"/>を離す処理を行います。
            /// </summary>
            /// <returns></returns>
            bool RemoveEdgeData();
        }

        /// <summary>
        /// <see cref="Node"/>間の想定経路を定義するクラスです。
        /// </summary>
        public class OriginAndDestination : ComponentModel.PelsaVanCore.ElementValue<OriginAndDestination>
        {
            private readonly Node _o;
            private readonly Node _d;

            public OriginAndDestination(Node o, Node d)
            {
                Checker.ArgumentNotNull(o);
                Checker.ArgumentNotNull(d);
                this._o = o;
                this._d = d;
            }

            public Node Origin => this._o;
            public Node Destination => this._d;

            /// <summary>
            /// 相等性を判定します。
            /// 始点と終点の組み合わせが同じならば真を返します。
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public sealed override bool Equals(OriginAndDestination? other)
            {
                if (other == null) return false;

                // The two-argument call resolves to the static object.Equals, so the nodes' own
                // equality decides.
                bool eq =
                    Equals(this._o, other.Origin) &&
                    Equals(this._d, other.Destination);

                return eq;
            }

            public sealed override int GetHashCode()
            {
                // Shifting the destination hash keeps A->B and B->A from always colliding, as a
                // plain XOR would give both the same hash.
                int hash = this._o.GetHashCode() ^ (this._d.GetHashCode() << 1);
                return hash;
            }

            /// <summary>
            /// 文字列に変換します。
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string str = this._o.Name + "->" + this._d.Name;
                return str;
            }
        }

        /// <summary>
        /// <see cref="Node"/>間の経路と経路毎が持つ正数値を表します。
        /// </summary>
        public class PathCost : OriginAndDestination, IComparable<PathCost>
        {
            private readonly double _cost;
            private readonly Edge _first_edge;
            private readonly Edge _last_edge;

            /// <summary>
            /// The origin is the first edge's head and the destination the last edge's tail; a
            /// single-edge path passes the same edge twice.
            /// </summary>
            private PathCost(Edge firstEdge, Edge lastEdge, double cost) : base(firstEdge.HeadNode, lastEdge.TailNode)
            {
                this._first_edge = firstEdge;
                this._last_edge = lastEdge;
                this._cost = cost;
            }

            /// <summary>
            /// 正数値を取得します。
            /// </summary>
            public double Cost => this._cost;
            /// <summary>
            /// <see cref="PathCost"/>が成す経路の、始まりとなる<see cref="Edge"/>を取得します。
            /// </summary>
            public Edge FirstEdge => this._first_edge;
            /// <summary>
            /// <see cref="PathCost"/>が成す経路の、終わりとなる<see cref="Edge"/>を取得します。
            /// </summary>
            public Edge LastEdge => this._last_edge;

            public PathCost CombineWith(PathCost next)
            {
                // This path must end where next begins. Example: A->B at cost 2 joined with B->C
                // at cost 3 gives A->C at cost 5, with the first edge from this path and the last
                // edge from next.
                Checker.ArgumentTrue(this.Destination.Equals(next.Origin));
                var path = new PathCost(this.FirstEdge, next.LastEdge, this.Cost + next.Cost);
                return path;
            }

            public static PathCost FromEdge(Edge edge, double cost)
            {
                var path = new PathCost(edge, edge, cost);
                return path;
            }

            public int CompareTo(PathCost? other)
            {
                // Orders by cost, with this sorting before a null other; ties between paths for
                // different pairs are ordered by CompareByString.
                int ret = (other == null) ? (-1) : (this.Cost.CompareTo(other.Cost));
                if (ret == 0)
                {
                    ret = (this.Equals(other)) ? 0 : (OperationInfo.CompareByString(this, other));
                }
                return ret;
            }

            public override string ToString()
            {
                return base.ToString() + ":(" + this.Cost + ")";
            }
        }
    }
}
