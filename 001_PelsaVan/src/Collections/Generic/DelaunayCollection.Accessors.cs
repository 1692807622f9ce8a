/*
 * Read-only views of the triangulation: finite nodes, finite edges, drawable segments, the
 * coordinate selectors and enumeration of the stored items. Nodes, Edges and the enumerator leave
 * out the three infinite nodes the constructor creates, and any edge that touches them.
 * DrawingEdges is the one view that keeps edges with a single infinite end, cutting them to a
 * chosen length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Text;
using PelsaVan.Numerics.Matrixes;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Collections.Generic
{
    partial class DelaunayCollection<T>
    {
        /// <summary>
        /// 無限節点を除いた全ての節点を取得します。
        /// </summary>
        public IEnumerable<Node> Nodes
        {
            get { return _nodes.Where(node => !node.IsInfinity); }
        }

        /// <summary>
        /// 無限節点を端点に持たない全ての辺を取得します。
        /// </summary>
        public IEnumerable<Edge> Edges
        {
            get { return _edges.Where(edge => !edge.A.IsInfinity && !edge.B.IsInfinity).ToEnumerable(); }
        }

        /// <summary>
        /// 節点から、2つの節点の作る辺を取得します。
        /// </summary>
        /// <param name="infinityLength">
        /// 無限線分の長さ。
        /// </param>
        /// <returns>
        /// 描画用の全ての辺のリスト。
        /// </returns>
        public IEnumerable<Tuple<Node, Node>> DrawingEdges(double infinityLength)
        {
            // Each edge becomes a pair of drawable end nodes. An edge whose two ends are both
            // infinite maps to null, since no segment can be placed for it.
            return this._edges.Select(
                edge =>
                {
                    var left = edge.A;
                    var right = edge.B;
                    // An infinite end is replaced by a new node holding default(T), which is not
                    // added to the collection. It lies infinityLength away from the finite end,
                    // along the vector ToLimitedVector gives for the infinite end's coordinates,
                    // scaled to unit length. A vector of (3,4) with infinityLength 10 gives a
                    // factor of 2 and an offset of (6,8).
                    if (left.IsInfinity)
                    {
                        if (right.IsInfinity) return null;
                        double x;
                        double y;
                        SpatialVector.ToLimitedVector(out x, left.X, 0, out y, left.Y, 0);
                        double length = infinityLength / Math.Sqrt((x * x + y * y));
                        x *= length;
                        y *= length;
                        left = new Node(right.X + x, right.Y + y, default(T));
                    }
                    if (right.IsInfinity)
                    {
                        double x;
                        double y;
                        SpatialVector.ToLimitedVector(out x, right.X, 0, out y, right.Y, 0);
                        double length = infinityLength / Math.Sqrt((x * x + y * y));
                        x *= length;
                        y *= length;
                        right = new Node(left.X + x, left.Y + y, default(T));
                    }
                    return Tuple.Create(left, right);
                }
            ).Where().ToEnumerable();
        }

        /// <summary>
        /// アイテムからXの値を取得します。
        /// </summary>
        /// <returns>X座標。</returns>
        public double GetX(T item) { return _x(item); }

        /// <summary>
        /// アイテムからYの値を取得します。
        /// </summary>
        /// <returns>Y座標。</returns>
        public double GetY(T item) { return _y(item); }

        /// <summary>
        /// この管理対象が持つ複数要素の数を取得します。
        /// </summary>
        public int Dim { get { return _nodes.Count - 3; } }

        /// <summary>
        /// この管理対象がリストであるか、個別の値であるかを取得します
        /// </summary>
        public TensorTypes Type { get { return TensorTypes.FlexibleList; } }

        /// <summary>
        /// この節点の管理対象列挙子を返します。
        /// </summary>
        /// <returns>列挙子。</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Items come only from finite nodes, in the order _nodes yields them, so the infinite
            // nodes' default items never appear.
            return Nodes.Select(node => node.Item).GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }



        /// <summary>
        /// 節点を表す文字列を取得します。
        /// </summary>
        /// <returns>変換した文字列。</returns>
        public override string ToString()
        {
            // With five finite nodes this gives "5Points".
            return Dim + "Points";
        }
    }
}
