using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// Delaunay分割をされたリストを表します。
    /// </summary>
    /// <typeparam name="T">要素型</typeparam>
    public partial class DelaunayCollection<T> : ComponentModel.PelsaVanCore.NonElement, IDimension<T>, IDimension, IEnumerable<T>
    {
        /// <summary>
        /// Nodes are kept ordered by X then Y (see Compare), which lets GetNearNode start from the
        /// neighbours of a point in that order.
        /// </summary>
        private SearchTreeCollection<Node> _nodes;
        private HashSet<Edge> _edges = new HashSet<Edge>();
        private Queue<EdgeForeward> _check_edges = new Queue<EdgeForeward>();
        private double _treashould = 10E-9;
        private Func<T, double> _x;
        private Func<T, double> _y;

        /// <summary>
        /// <see cref="DelaunayCollection{T}"/>クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="xValueSelector">アイテムからXの値を取得するデリゲート。</param>
        /// <param name="yValueSelector">アイテムからYの値を取得するデリゲート。</param>
        /// <param name="treashould">値の誤差を無視する範囲。</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="xValueSelector"/>または<paramref name="yValueSelector"/>がnullの場合スローされます。
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="treashould"/>がNaNの場合スローされます。
        /// </exception>
        public DelaunayCollection(Func<T, double> xValueSelector, Func<T, double> yValueSelector, double treashould = 10E-9)
        {
            Checker.ArgumentNotNull(xValueSelector);
            Checker.ArgumentNotNull(yValueSelector);
            Checker.ArgumentTrue(!double.IsNaN(treashould));
            // A negative tolerance is raised to zero; NaN is rejected just above because Math.Max
            // would pass it through.
            this._treashould = Math.Max(treashould, 0);
            _x = xValueSelector;
            _y = yValueSelector;
            // The collection itself is the comparer, so two nodes with equal X and Y count as the
            // same entry whatever their items.
            _nodes = new SearchTreeCollection<Node>(this);
            // Three nodes at infinite coordinates form a triangle that encloses every finite
            // point, so each added point always falls inside some existing triangle.
            var infX = new Node(double.PositiveInfinity, 0, default(T));
            var infY = new Node(double.NegativeInfinity, double.PositiveInfinity, default(T));
            var infZ = new Node(double.NegativeInfinity, double.NegativeInfinity, default(T));
            _nodes.Add(infX);
            _nodes.Add(infY);
            _nodes.Add(infZ);
            // These three edges make the enclosing triangle. Dim subtracts these three nodes, so
            // they must stay in _nodes for the whole life of the collection.
            _edges.Add(infX.__CreateEdge(infY));
            _edges.Add(infY.__CreateEdge(infZ));
            _edges.Add(infZ.__CreateEdge(infX));
        }

        /// <summary>
        /// Orders by X, then by Y. Returns 0 only when both coordinates are equal, so Add treats
        /// such a point as the same node.
        /// </summary>
        public int Compare(Node x, Node y)
        {
            int compared;
            compared = x.X.CompareTo(y.X);
            if (compared == 0) compared = x.Y.CompareTo(y.Y);
            return compared;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void __AssertState()
        {
        }

        /// <summary>
        /// Compiled in only when CheckDelaunay is defined. It computes, for each node's first
        /// triangle, the nearest other node's power against the circumcircle, but asserts nothing
        /// on the result.
        /// </summary>
        [System.Diagnostics.Conditional("CheckDelaunay")]
        private void __AssertState2()
        {
            Random rnd = new Random(7);
            if (Dim <= 0) return;
            foreach (var node in Nodes)
            {
                EdgeForeward t = node.Edges.First().GetTriangle();

                double ox, oy, mid;
                t.Circumcenter(out ox, out oy, out mid);
                if (double.IsNaN(ox) || double.IsNaN(ox) || double.IsNaN(mid)) continue;

                var n1 = t.Edge.A;
                var n2 = t.Edge.B;
                var n3 = t.Fore;

                double amid = ((n1.X + n2.X + n3.X) / 3 - ox);
                double bmid = ((n1.Y + n2.Y + n3.Y) / 3 - oy);

                var test_node = Nodes.Where(n => !n.Equals(n1) && !n.Equals(n2) && !n.Equals(n3)).ZipKey(
                    n => {
                        double x3 = n.X - ox;
                        double y3 = n.Y - oy;
                        double a2 = x3 * x3 + y3 * y3 - mid * mid;
                        return a2;
                    }
                ).MinBy(pair => pair.Key).FirstOrDefault();
            }
        }

        /// <summary>
        /// このコレクション内に値を追加します。
        /// </summary>
        /// <param name="item">追加する値。</param>
        public void Add(T item)
        {
            double xv = _x(item);
            double yv = _y(item);
            Checker.ArgumentTrue(!double.IsNaN(xv));
            Checker.ArgumentTrue(!double.IsNaN(yv));
            Checker.ArgumentTrue(!double.IsInfinity(xv));
            Checker.ArgumentTrue(!double.IsInfinity(yv));

            Node node = new Node(xv, yv, item);
            Node near_node = GetNearNode(node);
            // A point at coordinates already stored replaces that node's item and adds nothing, so
            // the count stays the same.
            if (near_node.Equals(node))
            {
                near_node.__SetItem(item);
                return;
            }
            _nodes.Add(node);

            bool isInvert;
            // Walks from the nearest node to the triangle around the new point. isInvert comes
            // back true when the point lies on an existing edge, not strictly inside a triangle.
            EdgeForeward t = near_node.GetNearestEdge(node, _treashould).
                Fore.GetSurroundingEdge(node, out isInvert, _treashould);

            if (!isInvert)
            {
                var A = t.Edge.A;
                var B = t.Edge.B;
                int t1 = SpatialVector.CrossCheckPlace(A.X, A.Y, B.X, B.Y, node.X, node.Y, _treashould);
                int t2 = SpatialVector.CrossCheckPlace(B.X, B.Y, A.X, A.Y, node.X, node.Y, _treashould);
                int dif = t1 - t2;
                // The two side tests cancel when the point is collinear with A and B. The triangle
                // is then rebuilt from the edge so that Back is set, and the point is handled as
                // lying on the edge.
                if (dif == 0)
                {
                    // 直線上に‘置くと隣辺が作れない
                    t = t.Edge.GetTriangle();
                    isInvert = true;
                }
            }

            //t        Fore_B
            ///^\        /^\
            // |          |
            // v         v |
            // A -> B-> A-> B(new node)
            // v         v |
            // |          |
            //\./        \./
            //Back_A    Back_B
            var edge_to_A = node.__CreateEdge(t.Edge.A);
            var edge_to_B = node.__CreateEdge(t.Edge.B);
            var edge_to_Fore = node.__CreateEdge(t.Fore);
            _edges.Add(edge_to_A);
            _edges.Add(edge_to_B);
            _edges.Add(edge_to_Fore);

            // Point strictly inside: the triangle splits into three. Each old side is queued
            // together with its far vertex, as seen from the new node, for the empty-circle check.
            if (!isInvert)
            {
                EdgeForeward next_1 =
                    edge_to_A.B.GetCommonEdge(edge_to_B.B).GetTriangle().Reverse(node);
                EdgeForeward next_2 =
                    edge_to_B.B.GetCommonEdge(edge_to_Fore.B).GetTriangle().Reverse(node);
                EdgeForeward next_3 =
                    edge_to_Fore.B.GetCommonEdge(edge_to_A.B).GetTriangle().Reverse(node);

                __AddStack(next_1);
                __AddStack(next_2);
                __AddStack(next_3);
            }
            else
            {
                // Point on an edge: that edge is removed and the two triangles beside it become
                // four. All four outer sides are queued.
                Edge edge_to_Back = node.__CreateEdge(t.Back);
                _edges.Add(edge_to_Back);
                _edges.Remove(t.Edge);
                t.Edge.__Removed();
                EdgeForeward next_1 =
                    edge_to_A.GetTriangle().Reverse(edge_to_Fore.B);
                EdgeForeward next_2 =
                    edge_to_B.GetTriangle().Reverse(edge_to_Back.B);
                EdgeForeward next_3 =
                    edge_to_Fore.GetTriangle().Reverse(edge_to_A.B);
                EdgeForeward next_4 =
                    edge_to_Back.GetTriangle().Reverse(edge_to_B.B);

                __AddStack(next_1);
                __AddStack(next_2);
                __AddStack(next_3);
                __AddStack(next_4);
            }
            // The queued checks must run before returning. Until then the new triangles may break
            // the empty-circle rule.
            __StackRemove();
        }

        /// <summary>
        /// このコレクションから指定した値を除外します。
        /// </summary>
        /// <param name="item">削除する値。</param>
        /// <returns>削除に成功した場合はtrue、それ以外はfalse。</returns>
        public bool Remove(T item)
        {
            double xv = _x(item);
            double yv = _y(item);
            Checker.ArgumentTrue(!double.IsNaN(xv));
            Checker.ArgumentTrue(!double.IsNaN(yv));
            Checker.ArgumentTrue(!double.IsInfinity(xv));
            Checker.ArgumentTrue(!double.IsInfinity(yv));
            Node node = new Node(xv, yv, item);
            if (!_nodes.Contains(node)) return false;
            // The stored node is the one that holds the edges.
            _nodes.TryGetJustMatch(node, out node);
            // The node is removed from the ordered set before its edges are detached. Edges is
            // copied, sorted by angle, because __Removed changes the node's edge set while the
            // loop runs.
            _nodes.Remove(node);
            Edge[] surrounding_edges = node.Edges.OrderBy(edge => Math.Atan2(edge.B.Y - node.Y, edge.B.X - node.X)).ToArray();
            foreach (var edge in surrounding_edges)
            {
                _edges.Remove(edge);
                edge.__Removed();
            }

            // Closes the hole by joining two neighbours in angular order around the removed node
            // that cut off the one between them. A neighbour is cut off only where the ring bends
            // outwards at it and the removed node is not beyond the new edge, so the edge stays
            // inside the hole; edges between finite nodes are tried before edges to the infinite
            // ones. The ring that is left is closed the same way until a triangle remains (k
            // neighbours get k - 3 new edges); then both sides of each new edge are queued for
            // flipping, once the triangles on both sides exist.
            List<Node> ring = surrounding_edges.Select(edge => edge.B).ToList();
            List<Edge> new_edges = new List<Edge>();
            for (int i = 0, skipped = 0; ring.Count > 3 && skipped < 2 * ring.Count; i = (i + 1) % ring.Count)
            {
                Node a = ring[i], cut = ring[(i + 1) % ring.Count], b = ring[(i + 2) % ring.Count];
                if ((skipped < ring.Count && (a.IsInfinity || b.IsInfinity)) || Side(a, b, cut) >= 0 || Side(a, b, node) < 0) { skipped++; continue; }
                skipped = 0;
                new_edges.Add(a.__CreateEdge(b));
                ring.Remove(cut);
            }
            foreach (var new_edge in new_edges)
            {
                _edges.Add(new_edge);
                EdgeForeward triangle = new_edge.GetTriangle();
                __AddStack(triangle);
                __AddStack(triangle?.Reverse());
            }
            __StackRemove();
            return true;
        }

        /// <summary>
        /// The side of a-to-b that node lies on, as CrossCheckPlace gives it; the line is taken
        /// from its finite end, so that an infinite a does not make every finite point lie on it.
        /// </summary>
        private int Side(Node a, Node b, Node node)
            => a.IsInfinity ? -SpatialVector.CrossCheckPlace(b.X, b.Y, a.X, a.Y, node.X, node.Y, _treashould)
                : SpatialVector.CrossCheckPlace(a.X, a.Y, b.X, b.Y, node.X, node.Y, _treashould);

        /// <summary>
        /// Only edges with a triangle on both sides can be flipped, so edges on the hull, or a null
        /// result, are dropped here.
        /// </summary>
        private void __AddStack(EdgeForeward edge)
        {
            if (edge != null && edge.Fore != null && edge.Back != null)
                _check_edges.Enqueue(edge);
        }

        /// <summary>
        /// チェックが必要な辺から、Delaunayの性質を満たすように修正します。
        /// </summary>
        private void __StackRemove()
        {
            while (_check_edges.Count > 0)
            {
                EdgeForeward node = _check_edges.Dequeue();
                // An edge taken off the queue may already have been flipped away by an earlier
                // step; such stale entries are skipped.
                if(!_edges.Contains(node.Edge))continue;
                // A triangle that an earlier flip has changed is taken afresh from the edge.
                if (node.Edge.A.GetCommonEdge(node.Fore) == null || node.Edge.B.GetCommonEdge(node.Fore) == null
                    || node.Edge.A.GetCommonEdge(node.Back) == null || node.Edge.B.GetCommonEdge(node.Back) == null)
                {
                    node = node.Edge.GetTriangle();
                    if (node == null || node.Back == null) continue;
                }

                bool isValid;
                // When one end is infinite, no circumcircle can be computed. The flip is decided
                // instead by where the segment to the two opposite vertices crosses the line of
                // the finite end, and never happens when an opposite vertex is infinite.
                if (node.Edge.A.IsInfinity || node.Edge.B.IsInfinity)
                {
                    isValid = !node.Back.IsInfinity && !node.Fore.IsInfinity;
                    if (isValid)
                    {
                        var inf_node = node.Edge.A;
                        var low_node = node.Edge.B;
                        var co_node1 = node.Fore;
                        var co_node2 = node.Back;
                        if (!inf_node.IsInfinity)
                        {
                            isValid =
                                SpatialVector.CrossCheckLimitedA1B12(inf_node.X, inf_node.Y,
                                low_node.X, low_node.Y, co_node1.X, co_node1.Y, co_node2.X, co_node2.Y, _treashould) <= 0;
                        }
                        else if (!low_node.IsInfinity)
                        {
                            isValid =
                                SpatialVector.CrossCheckLimitedA1B12(low_node.X, low_node.Y,
                                inf_node.X, inf_node.Y, co_node1.X, co_node1.Y, co_node2.X, co_node2.Y, _treashould) <= 0;
                        }
                    }
                }
                else
                {
                    double circumX;
                    double circumY;
                    double r;
                    node.Circumcenter(out circumX, out circumY, out r);
                    circumX -= node.Back.X;
                    circumY -= node.Back.Y;
                    // isValid here means the opposite vertex Back lies strictly inside the
                    // circumcircle, so the edge must flip. A point on the circle, within the
                    // tolerance, leaves the edge as it is; else rounding flips cocircular points
                    // round and round.
                    isValid = r * r > circumX * circumX + circumY * circumY + _treashould;
                }

                if (isValid)
                {
                    // Flip: edge A-B is replaced by Fore-Back. The two outer sides on Back's side
                    // are then queued, since the new triangles may break the rule there, and so
                    // are the two on Fore's side, which a removal leaves unchecked.
                    _edges.Remove(node.Edge);
                    node.Edge.__Removed();
                    Edge edge = node.Fore.__CreateEdge(node.Back);
                    _edges.Add(edge);
                    EdgeForeward next_1 =
                            node.Back.GetCommonEdge(node.Edge.A).GetTriangle().Reverse(node.Edge.B);
                    EdgeForeward next_2 =
                            node.Back.GetCommonEdge(node.Edge.B).GetTriangle().Reverse(node.Edge.A);
                    __AddStack(next_1);

                    __AddStack(next_2);
                    __AddStack(node.Fore.GetCommonEdge(node.Edge.A).GetTriangle());
                    __AddStack(node.Fore.GetCommonEdge(node.Edge.B).GetTriangle());
                }
            }
        }

        /// <summary>
        /// 指定した座標の近くにある節点を取得します。
        /// </summary>
        /// <param name="x">X座標。</param>
        /// <param name="y">Y座標。</param>
        /// <returns>節点。</returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="x"/>または<paramref name="y"/>がNaN、無限大の場合にスローされます。
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// 要素の数が0の場合スローされます。
        /// </exception>
        public Node GetNearNode(double x, double y)
        {
            Checker.ArgumentTrue(!double.IsNaN(x));
            Checker.ArgumentTrue(!double.IsNaN(y));
            Checker.ArgumentTrue(!double.IsInfinity(x));
            Checker.ArgumentTrue(!double.IsInfinity(y));
            Checker.StateTrue(Dim > 0);
            Node node = new Node(x, y, default(T));
            return GetNearNode(node);
        }

        /// <summary>
        /// An exact match returns the stored node. Otherwise the search starts from whichever is
        /// closer of the neighbours before and after in X-then-Y order, then moves greedily along
        /// edges to any closer node until none is closer. In a Delaunay mesh this greedy walk ends
        /// at the nearest node.
        /// </summary>
        private Node GetNearNode(Node node)
        {
            Node result;
            if (_nodes.Contains(node))
            {
                _nodes.TryGetJustMatch(node, out result);
                return result;
            }
            Node prev, next;
            double dP, dN;
            dP = dN = double.PositiveInfinity;

            if (_nodes.TryGetNext(node, out prev, false))
            {
                dP = node.SquareDistance(prev);   // 距離を求める
            }
            if (_nodes.TryGetNext(node, out next, true))
            {
                dN = node.SquareDistance(next);   // 距離を求める
            }
            // When no neighbour exists in either direction, both distances stay infinite and prev
            // remains whatever TryGetNext gave back. The public overload prevents that case by
            // requiring Dim > 0.
            if (dP > dN)
            {
                dP = dN;
                prev = next;
            }
            bool doReserch = true;
            while (doReserch)
            {
                doReserch = false;
                foreach (var rnear in prev.NextNodes)
                {
                    double rdist = node.SquareDistance(rnear);
                    if (rdist < dP)
                    {
                        prev = rnear;
                        dP = rdist;
                        doReserch = true;
                    }
                }
            }
            return prev;
        }
    }
}
