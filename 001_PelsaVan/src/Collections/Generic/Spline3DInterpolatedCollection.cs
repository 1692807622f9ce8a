/*
 * Builds a cubic spline through a sorted series of knots and answers lookups at any key by
 * evaluating the piece of the spline around it. The constructor passes the data to SetXyu. SetXyu
 * solves a tridiagonal system for the u of each knot and stores every knot's y and u in a search
 * tree, and after that the collection is read-only. GetArgs finds the knots around a key and turns
 * their y and u into coefficients a, b, c, d relative to the left knot, which GetValueCore and
 * TryGetValue evaluate. Keys outside the knots reuse the nearest end piece through the edge
 * methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Matrixes;
using System.Diagnostics.CodeAnalysis;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    ///  3次スプライン補間による関数を、任意のキーを添字としたコレクションで定義するためのクラスです。
    /// </summary>
    /// <typeparam name="TKey">添字の型です。</typeparam>
    /// <typeparam name="T">値の型です。</typeparam>
    public partial class Spline3DInterpolatedCollection<TKey, T> : KeyValueCollection<TKey, T, KeyValuePair<TKey, T>>, IWithComparer<TKey>
    {
        /// <summary>
        /// Value arithmetic; the constructor falls back to the defaults from OperationInfo when
        /// null is passed.
        /// </summary>
        private readonly OperationInfo<T>.FunctionsSet _f;
        private readonly OperationInfo<TKey>.FunctionsSet _fk;
        /// <summary>
        /// Knot tree: each key maps to its y and its u, filled once by SetXyu.
        /// </summary>
        private readonly SearchTree<TKey, yu> _x_yu;
        /// <summary>
        /// Multiplies a value by a key; every value-times-key product in the spline goes through
        /// it.
        /// </summary>
        private readonly Func<T, TKey, T> _mul_key;

        /// <summary>
        /// Spline3DInterpolatedCollectionのインスタンスを初期化します。
        /// </summary>
        /// <param name="sortedData">補間の元となるデータ系列です。添字の昇順に並んでいること、重複がないこと、3以上の要素があることを要求します。順序が満たされないと属性または未定義の動作が生じます。</param>
        /// <param name="multiplyKey">値とキーを乗算する関数です。</param>
        /// <param name="f">値の演算にかかる情報です。</param>
        /// <param name="fk">キーの演算にかかる情報です。</param>
        /// <param name="u0">1次導関数の0次係数u0。</param>
        /// <param name="uN">1次導関数のN次係数uN。</param>
        /// <param name="comparer">キーの値の大きさを比較する比較子です。</param>
        protected internal Spline3DInterpolatedCollection(IEnumerable<KeyValuePair<TKey, T>> sortedData, Func<T, TKey, T> multiplyKey, OperationInfo<T>.FunctionsSet f, OperationInfo<TKey>.FunctionsSet fk, T u0 = default(T), T uN = default(T), IComparer<TKey> comparer = null)
        {
            Checker.ArgumentNotNull(sortedData);
            Checker.ArgumentNotNull(multiplyKey);

            _f = f ?? OperationInfo.GetFunctions<T>(true, true, false, false);
            _fk = fk ?? OperationInfo.GetFunctions<TKey>(true, true, false, false);

            _x_yu = new SearchTree<TKey, yu>(comparer);
            _mul_key = multiplyKey;

            // Runs last, after the arithmetic and the empty tree are ready, because it fills _x_yu
            // using them.
            SetXyu(sortedData, u0, uN);
        }

        private void SetXyu(IEnumerable<KeyValuePair<TKey, T>> sortedData, T u0, T uN)
        {
            // End values that fail the validity check are replaced by _f.x0.
            if (!_f.Info.IsValid(u0)) u0 = _f.x0;
            if (!_f.Info.IsValid(uN)) uN = _f.x0;
            var data_array = TypeInference.ToArrayCast<KeyValuePair<TKey, T>>(sortedData);

            // At least three knots are required, so there is at least one interior knot and the
            // matrix below is at least 1 by 1.
            Checker.ArgumentTrue(3 <= data_array.Length);

            // n is the last knot's index; m = n - 1 counts the interior knots, whose u values are
            // the unknowns.
            int n = data_array.Length - 1, i;
            int m = n - 1;
            MatrixCreatorDimensional m_crt = MatrixCreator.Dimensions(m, m);

            var matrix_h = m_crt.Create<TKey>(default(EditCounter), new TKey[0]);
            var matrix_edit = (IEditableMatrix<TKey>)matrix_h;

            // vec_h[i] = x[i+1] - x[i], one entry per interval, n entries in all.
            TKey[] vec_h = data_array.ZipOffset(0, 1).Select(offset => _fk.sub(offset[1].Key, offset[0].Key)).ToArray();

            // Every cell starts at _fk.x0, so only the tridiagonal band filled below is set.
            MatrixCreator.AssignValues(matrix_h, (row, column) => _fk.x0);
            matrix_edit[0, 0] = _fk.mul(_fk.p2, _fk.add(vec_h[0], vec_h[1]));
            // Row i gets h[i] beside the diagonal and 2(h[i] + h[i+1]) on it. For 4 knots (m = 2)
            // the matrix is [[2(h0+h1), h1], [h1, 2(h1+h2)]].
            for (i = 1; i < m - 0; i++)
            {
                matrix_edit[i, i - 1] = matrix_edit[i - 1, i] = vec_h[i];
                matrix_edit[i, i] = _fk.mul(_fk.p2, _fk.add(vec_h[i], vec_h[i + 1]));
            }

            // The inverse is used below to solve H·u = s for the interior u.
            var matrix_h_inv = matrix_h.AsMatrix ^ -1;

            var const_6 = _f.Info.ConstInt(6);
            // s[j-1] = 6·((y[j+1] - y[j])/h[j] - (y[j] - y[j-1])/h[j-1]) for each interior knot j;
            // division by h is done as multiplication by the key's inverse.
            var vector_s = Enumerable.Range(1, m).Select(j =>
                _f.mul(const_6, _f.sub(
                    _mul_key(_f.sub(data_array[j + 1].Value, data_array[j].Value), _fk.inv(vec_h[j])),
                    _mul_key(_f.sub(data_array[j].Value, data_array[j - 1].Value), _fk.inv(vec_h[j - 1]))))
                ).ToArray();

            #region 端点の微分の修正

            // The boundary terms h·u0 and h·uN of the first and last equations move to the
            // right-hand side s before solving.
            vector_s[0] = _f.sub(vector_s[0], _mul_key(u0, vec_h[0]));
            // With one interior knot (m = 1), both corrections land on s[0].
            vector_s[m - 1] = _f.sub(vector_s[m - 1], _mul_key(uN, vec_h[n - 1]));

            #endregion

            // The end knots keep the given end values as their u.
            _x_yu[data_array[0].Key] = new yu(data_array[0].Value, u0);
            _x_yu[data_array[n].Key] = new yu(data_array[n].Value, uN);

            #region 二次導関数

            // Interior u[i] is row i-1 of H⁻¹ times s. For knots (0,0), (1,1), (2,0) with zero
            // ends: H = [4], s = [6·(-1 - 1)] = [-12], so u1 = -12/4 = -3.
            for (i = 1; i <= m; i++) // i = j + 1
            {
                T sum = _f.x0;
                for (int k = 0; k < m; k++) // k = j' + 1
                {
                    sum = _f.add(sum, _mul_key(vector_s[k], matrix_h_inv[i - 1, k]));
                }
                _x_yu[data_array[i].Key] = new yu(data_array[i].Value, sum);
            }

            #endregion
        }

        /// <summary>
        /// 与えられたパラメーターから補間を実行します。
        /// </summary>
        /// <param name="x">添字です。</param>
        protected sealed override T GetValueCore(TKey x)
        {

            TKey prevx;
            T a, b, c, d;

            var found = GetArgs(x, out prevx, out a, out b, out c, out d);

            // Fails only when GetArgs finds no knots at all; TryGetValue reports that case as
            // false instead of failing.
            Checker.StateTrue(found);

            // Evaluates d + c·t + b·t² + a·t³ with t = x - prevx, the distance from the left knot
            // of the piece.
            var x_prevx = _fk.sub(x, prevx);
            T ret = _f.add(d, _mul_key(c, x_prevx));
            var sqrx_prevx = _fk.mul(x_prevx, x_prevx);
            ret = _f.add(ret, _mul_key(b, sqrx_prevx));
            ret = _f.add(ret, _mul_key(a, _fk.mul(sqrx_prevx, x_prevx)));
            return ret;

        }

        /// <summary>
        /// Returns the coefficients of the spline piece containing x, relative to prevx. The first
        /// search looks for the knot below x and an exact match, and the second looks for the knot
        /// above. The result is false only when the tree has no knot on either side.
        /// </summary>
        private bool GetArgs(TKey x, out TKey prevx, out T a, out T b, out T c, out T d)
        {
            TKey nextx0, nextx1, currentx;
            yu yu0, yu1, currentyu;

            // An exact key match returns the constant polynomial d = y of that knot.
            var found0 = _x_yu.TryGetNextImpl(x, true, out nextx0, out yu0, out currentx, out currentyu);
            // On an exact knot hit, all coefficients but d are zero, so the value is that knot's y
            // whatever prevx is.
            if (found0.HasFlag(SearchTreeVisitResult.FoundSearchKey))
            {
                prevx = _fk.x0;
                d = currentyu.y;
                b = _f.x0;
                a = _f.x0;
                c = _f.x0;
                return true;
            }
            var found1 = _x_yu.TryGetNextImpl(x, false, out nextx1, out yu1, out currentx, out currentyu);
            // No knot below x means x lies before the first knot; if there is no knot above
            // either, the tree is empty.
            if (!found0.HasFlag(SearchTreeVisitResult.FoundNext))
            {
                if (!found1.HasFlag(SearchTreeVisitResult.FoundNext))
                {
                    prevx = _fk.x0;
                    d = default(T);
                    c = d;
                    b = d;
                    a = d;
                    return false;
                }
                else
                {
                    return GetArgsForFirstEdge(nextx1, yu1.y, out prevx, out a, out b, out c, out d);
                }
            }
            else
            {
                // A knot below but none above means x lies past the last knot.
                if (!found1.HasFlag(SearchTreeVisitResult.FoundNext))
                {
                    return GetArgsForLastEdge(nextx0, yu0.y, out prevx, out a, out b, out c, out d);
                }
            }
            // Interior case: x lies between the knot nextx0 (left, y0 and u0) and nextx1 (right,
            // y1 and u1), and the piece is expressed relative to the left knot.
            prevx = nextx0;
            var tmp = nextx0;
            TKey _6h;
            var _2u1 = _f.add(yu1.u, _f.mul(yu0.u, _f.p2));
            var _6 = _f.Info.ConstInt(6);
            _6h = _fk.sub(nextx1, tmp);
            var _du = _f.sub(yu1.y, yu0.y);
            var _6du = _f.sub(yu1.u, yu0.u);
            // a = (u1 - u0)/(6h) and b = u0/2, so the second derivative is u0 at the left knot and
            // u1 at the right. This makes u the second derivative at each knot.
            a = _f.div(_6du, _mul_key(_6, _6h));

            b = _f.div(yu0.u, _f.p2);
            // c = (y1 - y0)/h - (u1 + 2·u0)·h/6. Together with d = y0, this makes the piece pass
            // through y0 at t = 0 and y1 at t = h.
            c = _f.sub(_mul_key(_du, _fk.inv(_6h)), _f.div(_mul_key(_2u1, _6h), _6));
            d = yu0.y;
            return true;
        }

        /// <summary>
        /// 最小添えじスをもつ要素より更に小さい場合に、範囲内にあるように補間します。
        /// </summary>
        /// <param name="minX">添字です。</param>
        /// <param name="prevx">計算に用いた添字です。</param>
        /// <param name="a">u[j+1] - u[j])/6h[j]</param>
        /// <param name="b">u[j]/2</param>
        /// <param name="c">(y[j+1] - y[j])/h[j] - (u[j+1] + 2u[j])*h[j]/6</param>
        /// <param name="d">y[j]</param>
        protected virtual bool GetArgsForFirstEdge(TKey minX, T minY, out TKey prevx, out T a, out T b, out T c, out T d)
        {
            // minX is the smallest knot. The midpoint of the first interval lies strictly between
            // its two knots, so GetArgs there takes the interior path and returns the first piece
            // with prevx = minX. For knots 0, 1, 2 and x = -1, the centre is 0.5 and the first
            // piece is evaluated at t = -1.
            TKey x = minX;

            // Without a second knot there is no interval to extend, so false is returned with
            // default coefficients.
            if (!_x_yu.TryGetNextKey(ref x))
            {
                prevx = minX;
                a = b = c = d = d = default(T);
                return false;
            }

            var center = _fk.div(_fk.add(minX, x), _fk.p2);

            return GetArgs(center, out prevx, out a, out b, out c, out d);
        }

        /// <summary>
        /// 最大添えじスをもつ要素より更に大きい場合に、範囲内にあるように補間します。
        /// </summary>
        /// <param name="maxX">添字です。</param>
        /// <param name="prevx">計算に用いた添字です。</param>
        /// <param name="a">u[j+1] - u[j])/6h[j]</param>
        /// <param name="b">u[j]/2</param>
        /// <param name="c">(y[j+1] - y[j])/h[j] - (u[j+1] + 2u[j])*h[j]/6</param>
        /// <param name="d">y[j]</param>
        protected virtual bool GetArgsForLastEdge(TKey maxX, T maxY, out TKey prevx, out T a, out T b, out T c, out T d)
        {
            // Mirror of the first edge: the midpoint of the last interval yields the last piece,
            // which is then evaluated beyond maxX.
            TKey x = maxX;

            if (!_x_yu.TryGetPreviousKey(ref x))
            {
                prevx = maxX;
                a = b = c = d = d = default(T);
                return false;
            }

            var center = _fk.div(_fk.add(maxX, x), _fk.p2);

            return GetArgs(center, out prevx, out a, out b, out c, out d);
        }

        /// <summary>
        /// Moves x onto the neighbouring knot (below if previous, above otherwise) and returns that
        /// knot's y. With no neighbour it returns false, leaves x as it was and sets y to default.
        /// </summary>
        protected bool TryGetNextPair(ref TKey x, out T y, bool previous)
        {
            TKey nextx0, nextx1;
            yu yu0, yu1;

            var result = _x_yu.TryGetNextImpl(x, previous, out nextx0, out yu0, out nextx1, out yu1);
            if (!result.HasFlag(SearchTreeVisitResult.FoundNext))
            {
                y = default(T);
                return false;
            }
            x = nextx0;

            y = yu0.y;
            return true;
        }

        #region IWithComparer

        /// <summary>
        /// 補間に使う値の大小を判断する比較子を取得します。
        /// </summary>
        public IComparer<TKey> Comparer
        {
            get
            {
                return _x_yu.Comparer;
            }
        }

        #endregion

        #region ITryGettable

        /// <summary>
        /// Same evaluation as GetValueCore, but returns false with default instead of failing when
        /// no knot exists.
        /// </summary>
        public sealed override bool TryGetValue(TKey x, out T value)
        {
            TKey prevx;
            T a, b, c, d;
            if (!GetArgs(x, out prevx, out a, out b, out c, out d))
            {
                value = default(T);
                return false;
            }
            var x_prevx = _fk.sub(x, prevx);

            var ret = _f.add(d, _mul_key(c, x_prevx));
            var sqrx_prevx = _fk.mul(x_prevx, x_prevx);
            ret = _f.add(ret, _mul_key(b, sqrx_prevx));
            ret = _f.add(ret, _mul_key(a, _fk.mul(sqrx_prevx, x_prevx)));
            value = ret;
            return true;
        }

        #endregion

        #region KeyValueCollectionCore

        protected sealed override TKey AddKeyImpl(TKey addKeyCandicate)
        {
            return base.AddKeyImpl(addKeyCandicate);
        }

        protected sealed override IEnumerable GetBaseCollection()
        {
            return base.GetBaseCollection();
        }

        protected sealed override TensorTypes IndexModeImpl()
        {
            return TensorTypes.Refered;
        }

        protected sealed override bool IsReadOnlyImpl()
        {
            return true;
        }

        protected sealed override bool IsSizeFixedImpl()
        {
            return true;
        }

        /// <summary>
        /// Enumerates the stored knots as key and y pairs, not interpolated values; u is dropped.
        /// </summary>
        protected sealed override IEnumerator<KeyValuePair<TKey, T>> GetEnumeratorImpl()
        {
            IDictionary<TKey, yu> x_yu = _x_yu;
            var tmp1 = x_yu.SelectValues(yyuu => yyuu.y);
            var enumerator = tmp1.GetEnumerator();
            return enumerator;
        }

        /// <summary>
        /// Count is the number of knots, not of keys that can be evaluated.
        /// </summary>
        protected sealed override int CountImpl()
        {
            return _x_yu.Count;
        }

        #endregion

        #region ISearchTree

        protected sealed override TKey KeySelector(KeyValuePair<TKey, T> item)
        {
            return item.Key;
        }

        protected sealed override T ValueSelector(KeyValuePair<TKey, T> item)
        {
            return item.Value;
        }

        protected sealed override KeyValuePair<TKey, T> ItemSelector(TKey key, T value)
        {
            return new KeyValuePair<TKey, T>(key, value);
        }

        #endregion

        private partial struct yu
        {
            /// <summary>
            /// Knot value of the data series.
            /// </summary>
            public readonly T y;
            /// <summary>
            /// Second derivative of the spline at this knot; at the ends it is the given u0 or uN.
            /// </summary>
            public readonly T u;

            public yu(T yy, T uu)
            {
                y = yy;
                u = uu;
            }
        }
    }
}
