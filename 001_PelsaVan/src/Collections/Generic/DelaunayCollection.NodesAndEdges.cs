/*
 * Defines the graph the triangulation is built on. Nodes hold their coordinates, item and outgoing
 * edges; edges exist as linked pairs, one per direction; and EdgeForeward is a triangle seen from
 * one edge, with the opposite vertex Fore and, where one exists, Back across the edge. Node
 * equality is by coordinates and Edge equality ignores direction, so hash-set lookups find an edge
 * from either end. GetMiddleNodes finds the third vertices beside an edge, and GetTriangle wraps
 * them as an EdgeForeward. GetNearestEdge walks the edges towards a point, and GetSurroundingEdge
 * picks the triangle around a node in a given direction; the collection's Add chains these two to
 * place a new point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.Text;

namespace PelsaVan.Collections.Generic
{
    partial class DelaunayCollection<T> : IComparer<DelaunayCollection<T>.Node>
    {
        /// <summary>
        /// Delaunay分割の三角形の頂点を表します。
        /// </summary>
        public sealed class Node : ElementValue<Node>
        {
            /// <summary>
            /// Holds the edges that start at this node. __CreateEdge puts the forward edge here and
            /// its Reverse into the other node's set, so each node keeps the edges leading away
            /// from it. Contains and Remove match an edge in either direction, because Edge
            /// equality is undirected.
            /// </summary>
            private HashSet<Edge> _edges;
            private double _xv;
            private double _yv;
            private T _item;

            /// <summary>
            /// Creates both directions at once and links each into its start node's set. The caller
            /// still adds the returned edge to the collection's edge set, as the collection's Add
            /// does.
            /// </summary>
            internal Edge __CreateEdge(Node other)
            {
                Edge edge = new Edge(this, other);
                this._edges.Add(edge);
                other._edges.Add(edge.Reverse);
                return edge;
            }

            /// <summary>
            /// Edge equality ignores direction, so passing either half of the pair removes the half
            /// stored here.
            /// </summary>
            internal void __RemovedEdge(Edge edge)
            {
                _edges.Remove(edge);
            }

            internal void __SetItem(T item)
            {
                _item = item;
            }


            /// <summary>
            /// Finds the third vertex of the triangle on each side of the edge from this to other.
            /// node1 gets the chosen candidate on the side where the cross product v2 is zero or
            /// positive, and node2 the one on the negative side. Either stays null when that side
            /// has no triangle.
            /// </summary>
            internal void GetMiddleNodes(Node other, out Node node1, out Node node2)
            {
                Checker.ArgumentNotNull(other);
                node1 = node2 = null;
                // infinity_node is this whenever this is finite, and other only when this is
                // infinite. It is the base point for the candidate vectors below, and the special
                // branch runs only when it is infinite, that is, when both ends are infinite.
                var infinity_node = !IsInfinity ? this : other;
                double d_minus_this_x;
                double d_minus_this_y;
                bool is_having_infinity = SpatialVector.ToLimitedVector(out d_minus_this_x, other._xv, _xv, out d_minus_this_y, other._yv, _yv);
                // Candidates are neighbours of this, other than other, that also share an edge
                // with other; each one closes a triangle on this edge.
                var candidate_nodes = _edges.Select(edge => edge.B).Where(mid_node =>
                    !mid_node.Equals(other) && mid_node.GetCommonEdge(other) != null);
                if ((is_having_infinity && infinity_node.IsInfinity))
                {
                    // When both ends are infinite, only node1 is filled: it gets the candidate
                    // whose vector has the largest dot product p1 with the edge vector. Infinite
                    // candidates count only while p is still negative infinity. The first finite
                    // candidate therefore replaces them, and later infinite ones are ignored.
                    double p = double.NegativeInfinity, inf_min = double.NegativeInfinity;
                    SpatialVector.ToLimitedVector(
                        out d_minus_this_x, other._xv, -_xv,
                        out d_minus_this_y, other._yv, -_yv);
                    foreach (var inner_node in candidate_nodes)
                    {
                        double pvx;
                        double pvy;
                        bool isInfinite2 = SpatialVector.ToLimitedVector(
                            out pvx, inner_node._xv, 0,
                            out pvy, inner_node._yv, 0);
                        double p1 = pvx * d_minus_this_x + pvy * d_minus_this_y;

                        if (isInfinite2)
                        {
                            if (double.IsInfinity(p) && inf_min < p1)
                            {
                                inf_min = p1;
                                node1 = inner_node;
                            }
                            continue;
                        }
                        else
                        {
                            if (p < p1)
                            {
                                p = p1;
                                node1 = inner_node;
                            }
                            continue;
                        }
                    }
                    return;
                }
                // On each side the candidate with the smallest |v2| wins: min holds the lowest
                // non-negative value and max the highest negative one. Infinite candidates are
                // kept only until a finite one on the same side appears, because min and max stay
                // infinite until then.
                double min = double.PositiveInfinity;
                double max = double.NegativeInfinity;
                double inf_min1 = double.PositiveInfinity;
                double inf_max1 = double.NegativeInfinity;
                foreach (var inner_node in candidate_nodes)
                {
                    double d_mid_minus_base_x;
                    double d_mid_minus_base_y;
                    bool is_having_infinity1 = SpatialVector.ToLimitedVector(
                        out d_mid_minus_base_x, inner_node._xv, infinity_node._xv,
                        out d_mid_minus_base_y, inner_node._yv, infinity_node._yv);
                    // v2 is the cross product of the edge vector and the candidate vector, and its
                    // sign gives the side. For edge vector (1,0), a candidate vector (0,1) gives
                    // 1·1 − 0·0 = 1 and goes to node1; (0,−1) gives −1 and goes to node2.
                    double v2 = d_minus_this_x * d_mid_minus_base_y - d_minus_this_y * d_mid_minus_base_x;

                    if (is_having_infinity1)
                    {
                        if (v2 >= 0)
                        {
                            if (double.IsInfinity(min) && v2 < inf_min1)
                            {
                                inf_min1 = v2;
                                node1 = inner_node;
                            }
                        }
                        else
                        {
                            if (double.IsInfinity(max) && inf_max1 < v2)
                            {
                                inf_max1 = v2;
                                node2 = inner_node;
                            }
                        }
                        continue;
                    }
                    else if (v2 >= 0)
                    {
                        if (v2 < min)
                        {
                            min = v2;
                            node1 = inner_node;
                        }
                    }
                    else
                    {
                        if (max < v2)
                        {
                            max = v2;
                            node2 = inner_node;
                        }
                    }
                }
            }

            /// <summary>
            /// 無限節点かどうかを取得します。
            /// </summary>
            internal bool IsInfinity { get { return double.IsInfinity(_xv); } }

            /// <summary>
            /// この要素と辺によって結ばれている要素を取得します。
            /// </summary>
            public IEnumerable<Node> NextNodes { get { return _edges.Select(e => e.B); } }


            /// <summary>
            /// このノードを頂点に持つ辺を取得します。
            /// </summary>
            public IEnumerable<Edge> Edges { get { return _edges.ToEnumerable(); } }


            /// <summary>
            /// このノードの走査可能な三角形辺を取得します。
            /// </summary>
            public IEnumerable<Edge> SurroundingEdges(double treashould)
            {
                // Pairs every two neighbouring nodes into the third sides of triangles around
                // this node, then keeps only the sides that no finite neighbour lies beyond. Those
                // sides bound faces that really exist.
                return this.NextNodes.SelectMany((a, i) => this.NextNodes.Skip(i + 1).Select(b => a.GetCommonEdge(b))).Where().Where(edge =>
                {
                    // The checker is the triangle formed by the edge and this node. A finite
                    // neighbour for which CheckInside returns −1 lies inside that triangle, and
                    // the edge is dropped. Infinite neighbours are left out because CheckInside
                    // rejects infinite nodes.
                    EdgeForeward checker = new EdgeForeward(edge, this, null);
                    bool result = NextNodes.Where(n => !n.IsInfinity).
                        All(n => checker.CheckInside(n, treashould) >= 0);
                    return result;
                });
            }

            /// <summary>
            /// <see paramref="other"/>と共通の辺が存在すれば取得します
            /// </summary>
            /// <param name="other">
            /// 比較される節点。
            /// </param>
            /// <returns>共通の辺の場合は辺、存在しない場合はnull。</returns>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="other"/>がnullの場合スローされます。
            /// </exception>
            public Edge GetCommonEdge(Node other)
            {
                // Each node's set holds only edges starting at it, and Contains on other's set
                // matches by undirected equality. The only possible match is therefore the edge
                // between the two nodes; it is taken from this node's set, so it starts at this.
                // Null means the two nodes are not joined.
                Checker.ArgumentNotNull(other);
                foreach (var edge in _edges)
                    if (other._edges.Contains(edge)) return edge;
                return null;
            }

            /// <summary>
            /// 2つの節点の距離の2乗を求めます。
            /// </summary>
            /// <param name="other">
            /// 計算したいもう片方の節点。
            /// </param>
            /// <returns>
            /// 2つの節点の差の距離の2乗を返します。
            /// </returns>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="other"/>がnullの場合スローされます。
            /// </exception>
            public double SquareDistance(Node other)
            {
                // No square root is taken: nodes at (0,0) and (3,4) give 25.
                Checker.ArgumentNotNull(other);
                double rx = this._xv - other._xv;
                double ry = this._yv - other._yv;
                double dist = rx * rx + ry * ry;
                return dist;
            }
            /// <summary>
            /// 指定した方向を含み、かつ指定した方向から左側に最も近い形で作られた三角形を取得します。
            /// </summary>
            /// <param name="direction">
            /// 方向を表す節点。
            /// </param>
            /// <param name="isNode">
            /// 全ての方向が辺上にあり指定した方向のN倍まで伸ばすと節点に到達する場合true。
            /// それ以外はfalse。
            /// </param>
            /// <param name="treashould">
            /// 値が誤差かどうかを判定する閾値。
            /// </param>
            /// <returns>
            /// 指定した方向を含んでいる三角形。
            /// </returns>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="direction"/>がnullの場合スローされます。
            /// </exception>
            /// <exception cref="ArgumentException">
            /// <paramref name="treashould"/>がNaNの場合スローされます。
            /// </exception>
            public EdgeForeward GetSurroundingEdge(Node direction, out bool isNode, double treashould)
            {
                // The sign of CrossCheckLimitedA1B12 for each surrounding edge decides the result.
                // A negative sign returns at once with isNode false. Zero records a candidate with
                // isNode true and keeps looking, so a later negative result still wins. If no edge
                // gives either, null is returned.
                Checker.ArgumentNotNull(direction);
                Checker.ArgumentTrue(!double.IsNaN(treashould));
                isNode = false;

                EdgeForeward selected = null;
                foreach (Edge edge in this.SurroundingEdges(treashould))
                {
                    int t = SpatialVector.CrossCheckLimitedA1B12(
                        this._xv, this._yv,
                        direction._xv, direction._yv,
                        edge.A.X, edge.A.Y, edge.B.X, edge.B.Y, treashould);
                    if (t < 0)
                    {
                        selected = new EdgeForeward(edge, this, null);
                        isNode = false;
                        return selected;
                    }
                    else if (t == 0)
                    {
                        // The endpoint is edge.A when CrossCheckPlace gives 0 for it against the
                        // line from this towards direction, otherwise edge.B. The triangle kept is
                        // the one on the edge from this to that endpoint.
                        int t2 = SpatialVector.CrossCheckPlace(this._xv, this._yv,
                            direction._xv, direction._yv,
                            edge.A.X, edge.A.Y, treashould);
                        Node candidate;
                        if (t2 == 0) candidate = edge.A;
                        else candidate = edge.B;
                        var close_edge = this.GetCommonEdge(candidate);
                        selected = close_edge.GetTriangle();
                        isNode = true;
                        continue;
                    }
                }
                return selected;
            }

            /// <summary>
            /// 指定した値に最も近い形で作られた三角形データを取得します。
            /// </summary>
            /// <param name="other">
            /// 複数の要素で作られる三角形データの中で指定した値が最も近いときに割り当てられる節点。
            /// </param>
            /// <param name="treashould">
            /// 値が誤差かどうかを判定する閾値。
            /// </param>
            /// <returns>
            /// 指定した値に最も近い三角形データ。
            /// </returns>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="other"/>がnullの場合スローされます。
            /// </exception>
            /// <exception cref="ArgumentException">
            /// <paramref name="other"/>が無限大の場合スローされます。
            /// </exception>
            public EdgeForeward GetNearestEdge(Node other, double treashould)
            {
                // Greedy descent. Starting from this node's first edge, every edge at either end
                // of the current best edge is tried, and the walk moves to any edge with a smaller
                // squared distance from Edge.SquareDistance. dist falls strictly with each move,
                // so the loop ends at an edge that no neighbouring edge beats.
                Checker.ArgumentNotNull(other);
                Checker.ArgumentTrue(!other.IsInfinity);

                double dist = double.PositiveInfinity;
                Edge closest_edge = _edges.First();
                bool doResearch = true;
                while (doResearch)
                {
                    doResearch = false;
                    foreach (Edge r_closest_edge in closest_edge.A._edges.Concat(closest_edge.B._edges))
                    {
                        var pair = r_closest_edge.SquareDistance(other);
                        if (pair.Value < dist)
                        {
                            dist = pair.Value;
                            closest_edge = r_closest_edge;
                            doResearch = true;
                        }
                    }
                }
                EdgeForeward return_value = closest_edge.GetTriangle();
                // A CheckInside result above 0 means other is outside this triangle, so the
                // triangle across the edge is taken instead. Reverse() with no node always swaps
                // when a Back exists, since Node.Equals(null) is false.
                if (return_value.CheckInside(other, treashould) > 0) return_value = return_value.Reverse();
                var A = return_value.Edge.A;
                var B = return_value.Edge.B;
                var C = return_value.Fore;
                var AD = A.SquareDistance(other);
                var BD = B.SquareDistance(other);
                var CD = C.SquareDistance(other);
                // The result is turned so that Fore is the vertex nearest other. C stays Fore when
                // it is strictly nearer than both A and B. Otherwise the triangle on the edge from
                // the farther of A and B to C is taken, and Reverse makes the nearer one Fore. A
                // tie between A and B gives B.
                if (!(CD < AD && CD < BD))
                    if (AD < BD) return_value = B.GetCommonEdge(C).GetTriangle().Reverse(A);
                    else return_value = A.GetCommonEdge(C).GetTriangle().Reverse(B);
                return return_value;
            }

            /// <summary>
            /// <see cref="Node"/>クラスの新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="xv">X座標。</param>
            /// <param name="yv">Y座標。</param>
            /// <param name="item">節点に対応する要素。</param>
            internal Node(double xv, double yv, T item)
            {
                _edges = new HashSet<Edge>();
                _xv = xv;
                _yv = yv;
                _item = item;
            }

            /// <summary>
            /// 節点のX座標を取得します。
            /// </summary>
            public double X { get { return _xv; } }

            /// <summary>
            /// 節点のY座標を取得します。
            /// </summary>
            public double Y { get { return _yv; } }

            /// <summary>
            /// 節点に対応する要素を取得します。
            /// </summary>
            public T Item { get { return _item; } }

            /// <summary>
            /// Only coordinates are compared and the item is ignored, so two items at one point
            /// count as the same node.
            /// </summary>
            public sealed override bool Equals(Node other)
            {
                if (other == null) return false;
                return X.Equals(other.X) && Y.Equals(other.Y);
            }

            /// <summary>
            /// Without the shift, (x,y) and (y,x) would always share a hash.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return X.GetHashCode() ^ (Y.GetHashCode() << 1);
            }

            /// <summary>
            /// 節点を表す文字列を取得します。
            /// </summary>
            /// <returns>変換した文字列。</returns>
            public sealed override string ToString()
            {
                return "[" + OperationInfoConverter.ToString(_xv, NumberFormats.DefaultFloat) + ","
                    + OperationInfoConverter.ToString(_yv, NumberFormats.DefaultFloat) + "]";
            }
        }

        /// <summary>
        /// Delaunay分割の三角形の辺を表し、対応する複数の辺上のデータを関連付けます。
        /// </summary>
        public sealed class Edge : ElementValue<Edge>
        {
            /// <summary>
            /// _a is the start node. _rev is the other half of the pair and holds the end node as
            /// its own _a. B therefore reads _rev._a, and Reverse.Reverse is this edge again.
            /// </summary>
            private readonly Node _a;
            private readonly Edge _rev;

            /// <summary>
            /// <paramref name="other"/>から、この辺が接する直線までの距離の2乗を求めます。
            /// </summary>
            /// <param name="other">
            /// 計算したい節点。
            /// </param>
            /// <returns>
            /// 辺から見た<paramref name="other"/>が最も近い頂点と、その距離の2乗。
            /// </returns>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="other"/>がnullの場合スローされます。
            /// </exception>
            /// <exception cref="ArgumentException">
            /// <paramref name="other"/>が無限大の場合スローされます。
            /// </exception> 
            public KeyValuePair<Node, double> SquareDistance(Node other)
            {
                Checker.ArgumentNotNull(other);
                Checker.ArgumentTrue(!other.IsInfinity);
                var A = this.A;
                var B = this.B;
                var C = other;



                double abx, aby;
                bool isInfAB = SpatialVector.ToLimitedVector(out abx, B.X, A.X, out aby, B.Y, A.Y);
                double bdx, bdy;
                bool isInfBD = SpatialVector.ToLimitedVector(out bdx, C.X, B.X, out bdy, C.Y, B.Y);
                double cax, cay;
                bool isInfCA = SpatialVector.ToLimitedVector(out cax, A.X, C.X, out cay, A.Y, C.Y);
                // inner_A is the negated dot product of ab and ca, and inner_B the negated dot
                // product of ab and bd. A value of 0 or less for inner_A returns vertex A with its
                // squared distance; inner_B does the same for vertex B. Otherwise the squared
                // distance to the edge's line is returned, keyed with A or B.
                double inner_A = -abx * cax - aby * cay;
                double inner_B = -abx * bdx - aby * bdy;
                if (inner_A <= 0)
                {
                    double d_A = A.SquareDistance(other);
                    return TypeInference.Cache(A).WithValue(d_A);
                }
                else if (inner_B <= 0)
                {
                    double d_B = B.SquareDistance(other);
                    return TypeInference.Cache(B).WithValue(d_B);
                }
                else if (inner_A < inner_B && !isInfAB || B.IsInfinity)
                {
                    C = A;
                    double d_c;
                    if (A.IsInfinity) d_c = double.PositiveInfinity;
                    else
                    {
                        // s is the cross product of ab and ca, and l is the squared length of ab,
                        // so s²/l is the squared distance from the line. With ab = (4,0) and ca =
                        // (−1,−2): s = −8, l = 16, giving 64/16 = 4.
                        double s = abx * cay - aby * cax;
                        double l = abx * abx + aby * aby;
                        d_c = s * s / l;
                    }
                    return TypeInference.Cache(C).WithValue(d_c);
                }
                else
                {
                    C = B;
                    double s = abx * bdy - aby * bdx;
                    double l = abx * abx + aby * aby;
                    double d_c = s * s / l;
                    return TypeInference.Cache(C).WithValue(d_c);
                }
            }

            /// <summary>
            /// この辺を両端の節点から取り除きます。
            /// </summary>
            internal void __Removed()
            {
                // Only the two node sets change; callers also remove the edge from the
                // collection's edge set, as Remove and __StackRemove do. Passing this to both ends
                // works because removal matches either direction.
                A.__RemovedEdge(this);
                B.__RemovedEdge(this);
            }

            /// <summary>
            /// この辺と関連付けられた、反時計回りの三角形データを返します。
            /// </summary>
            public EdgeForeward GetTriangle()
            {
                // a lies on the side GetMiddleNodes counts as non-negative, and b on the negative
                // side. When a exists it becomes Fore, and b, possibly null, becomes Back. When
                // only b exists it becomes Fore with no Back. With neither, the edge has no
                // triangle and null is returned.
                Node a, b;
                A.GetMiddleNodes(B, out a, out b);
                if (a != null) return new EdgeForeward(this, a, b);
                else if (b != null) return new EdgeForeward(this, b, a);
                return null;
            }

            /// <summary>
            /// この辺を成している一方の端点から、もう一方の端点を取得します。
            /// </summary>
            /// <param name="node">取得したい端点の対応する端点。</param>
            /// <returns>もう一方の端点。</returns>
            public Node OtherNode(Node node)
            {
                // Any node not equal to A, even one off the edge, gets A back.
                if (!A.Equals(node)) return A;
                return B;
            }

            /// <summary>
            /// <see cref="Edge"/>クラスの新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="b">Bノード</param>
            /// <param name="rev">このノードと対となるノード</param>
            private Edge(Node b, Edge rev)
            {
                // Builds only the reverse half; its B comes from rev, the forward edge.
                this._a = b;
                this._rev = rev;
            }

            /// <summary>
            /// <see cref="Edge"/>クラスの新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="a">Aノード</param>
            /// <param name="b">Bノード</param>
            internal Edge(Node a, Node b)
            {
                // The reverse half is built with this as its _rev, so the two halves refer to each
                // other from the start.
                this._a = a;
                this._rev = new Edge(b, this);
            }


            /// <summary>
            /// 節点Bから、節点Aに向かう辺を取得します。
            /// </summary>
            public Edge Reverse { get { return _rev; } }

            /// <summary>
            /// 辺の始点を取得します。
            /// </summary>
            public Node A { get { return _a; } }

            /// <summary>
            /// 辺の終点を取得します。
            /// </summary>
            public Node B { get { return _rev._a; } }

            /// <summary>
            /// Equality ignores direction, so an edge equals its Reverse; the XOR hash below is
            /// symmetric to match.
            /// </summary>
            public sealed override bool Equals(Edge other)
            {
                if (other == null) return false;
                return A.Equals(other.A) && B.Equals(other.B) || A.Equals(other.B) && B.Equals(other.A);
            }

            public sealed override int GetHashCode()
            {
                return A.GetHashCode() ^ B.GetHashCode();
            }

            /// <summary>
            /// 辺を表す文字列を取得します。
            /// </summary>
            /// <returns>変換した文字列。</returns>
            public sealed override string ToString()
            {
                return "[" + A + ":" + B + "]";
            }
        }

        /// <summary>
        /// Delaunay分割の三角形の辺から、その辺の三角形、三角形の最後尾を要素に持つデータを表します。
        /// </summary>
        public sealed class EdgeForeward : ElementValue<EdgeForeward>
        {
            /// <summary>
            /// _edge is the side the triangle is seen from, and _fore is the triangle's third
            /// vertex. _back is the third vertex of the triangle across the edge, or null where
            /// there is none.
            /// </summary>
            private readonly Edge _edge;
            private readonly Node _fore;
            private readonly Node _back;

            /// <summary>
            /// 点を含んでいるかどうかを取得します。
            /// </summary>
            /// <param name="node">
            /// チェックする要素。
            /// </param>
            /// <returns>
            /// 要素を含む三角形であった場合-1、含まれなかった場合1、
            /// 辺上の場合0。
            /// </returns>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="node"/>がnullの場合スローされます。
            /// </exception>
            /// <exception cref="ArgumentException">
            /// <paramref name="node"/>が無限大の場合スローされます。
            /// <paramref name="treashould"/>がNaNの場合スローされます。
            /// </exception>
            public int CheckInside(Node node, double treashould)
            {
                Checker.ArgumentNotNull(node);
                Checker.ArgumentTrue(!node.IsInfinity);
                Checker.ArgumentTrue(!double.IsNaN(treashould));
                var a1 = _edge.A.X;
                var a2 = _edge.A.Y;
                var b1 = _edge.B.X;
                var b2 = _edge.B.Y;
                var c1 = _fore.X;
                var c2 = _fore.Y;
                // Each t tests the point against one side: CrossCheckPlace runs along that side
                // both ways and the results are subtracted. A zero from any side gives 0. Three t
                // of one sign give −1 whichever way the triangle is wound, and mixed signs give 1.
                int t1 = SpatialVector.CrossCheckPlace(a1, a2, b1, b2, node.X, node.Y, treashould)
                    - SpatialVector.CrossCheckPlace(b1, b2, a1, a2, node.X, node.Y, treashould);
                int t2 = SpatialVector.CrossCheckPlace(b1, b2, c1, c2, node.X, node.Y, treashould)
                    - SpatialVector.CrossCheckPlace(c1, c2, b1, b2, node.X, node.Y, treashould);
                int t3 = SpatialVector.CrossCheckPlace(c1, c2, a1, a2, node.X, node.Y, treashould)
                    - SpatialVector.CrossCheckPlace(a1, a2, c1, c2, node.X, node.Y, treashould);
                if (t1 * t2 * t3 == 0) return 0;
                else if (t1 * t2 > 0 && t2 * t3 > 0) return -1;
                else return 1;
            }

            /// <summary>
            /// 三角形の外心と、外接円の半径を求めます。
            /// </summary>
            /// <param name="x">外心のX座標。</param>
            /// <param name="y">外心のY座標。</param>
            /// <param name="r">外接円の半径。</param>
            public void Circumcenter(out double x, out double y, out double r)
            {
                // a, b and c are the squared lengths of the sides opposite A, B and Fore, and s is
                // twice the signed area. ka, kb and kc are the barycentric weights of the
                // circumcentre, and r is abc over the square root of Heron's product. For A (0,0),
                // B (2,0), Fore (0,2): a = 8, b = c = 4, s = 4, S = 64, weights 0, 0.5, 0.5,
                // centre (1,1), r = √2. Collinear points give s = 0, so the weights become
                // infinite or NaN.
                double a, b, c;
                double a1 = _edge.B.X - _fore.X;
                double a2 = _edge.B.Y - _fore.Y;
                a = a1 * a1 + a2 * a2;
                double b1 = _edge.A.X - _fore.X;
                double b2 = _edge.A.Y - _fore.Y;
                b = b1 * b1 + b2 * b2;
                double c1 = _edge.A.X - _edge.B.X;
                double c2 = _edge.A.Y - _edge.B.Y;
                c = c1 * c1 + c2 * c2;
                double s = (_edge.A.X - _fore.X) * (_edge.B.Y - _fore.Y) - (_edge.B.X - _fore.X) * (_edge.A.Y - _fore.Y);
                double S = 4 * s * s;
                double ka = a * (b + c - a) / S;
                double kb = b * (c + a - b) / S;
                double kc = c * (a + b - c) / S;
                x = ka * _edge.A.X + kb * _edge.B.X + kc * _fore.X;
                y = ka * _edge.A.Y + kb * _edge.B.Y + kc * _fore.Y;
                a = Math.Sqrt(a);
                b = Math.Sqrt(b);
                c = Math.Sqrt(c);
                r = a * b * c / Math.Sqrt((a + b + c) * (-a + b + c) * (a - b + c) * (a + b - c));
            }

            /// <summary>
            /// Returns this when Fore already equals fore or when Back is null. Otherwise Fore and
            /// Back are swapped, which puts fore in front when it was Back. With no argument the
            /// swap always happens when a Back exists.
            /// </summary>
            public EdgeForeward Reverse(Node fore = null)
            {
                if (Fore.Equals(fore) || _back == null) return this;
                return new EdgeForeward(_edge, _back, _fore);
            }

            /// <summary>
            /// <see cref="EdgeForeward"/>クラスの新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="edge">三角形の辺。</param>
            /// <param name="fore">この三角形の最後尾の頂点を含む節点。</param>
            /// <param name="back">この三角形の残りの頂点。</param>
            internal EdgeForeward(Edge edge, Node fore, Node back)
            {
                this._edge = edge;
                this._fore = fore;
                this._back = back;
            }


            /// <summary>
            /// この三角形データの辺を取得します。
            /// </summary>
            public Edge Edge { get { return _edge; } }

            /// <summary>
            /// この三角形データの最後尾を取得します。
            /// </summary>
            public Node Fore { get { return _fore; } }

            /// <summary>
            /// 辺の反対側にある三角形の頂点を取得します。
            /// </summary>
            public Node Back { get { return _back; } }

            /// <summary>
            /// Back plays no part in equality or in the hash.
            /// </summary>
            public sealed override bool Equals(EdgeForeward other)
            {
                if (other == null) return false;
                if (!this.Edge.Equals(other.Edge)) return false;
                return Fore.Equals(other.Fore);
            }

            public sealed override int GetHashCode()
            {
                return this.Edge.GetHashCode() ^ (Fore.GetHashCode() << 1);
            }

            /// <summary>
            /// 三角形データを表す文字列を取得します。
            /// </summary>
            /// <returns>変換した文字列。</returns>
            public sealed override string ToString()
            {
                return _edge.ToString() + "To" + _fore;
            }
        }
    }
}
