/*
 * Supplies the operation-info layer for matrix values: constant, identity and Givens-rotation
 * builders, shape comparison and hashing, element-wise checks, and parsing text into matrices.
 * Every builder except GivensRotation2 uses the one MatrixCreator<T> held by the instance. It sets
 * that creator's Getter and Type before calling Create, so those settings stay as the last call
 * left them. Element-level work such as floor, same-value tests, validity and item parsing is
 * handed to __ItemInfo, and the results are then combined per matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Linq;
using PelsaVan.Text;
using static PelsaVan.OperationInfo;

namespace PelsaVan.Numerics.Matrixes
{
    /// <summary>
    /// <typeparamref name="T"/>を要素に持つ行列を扱います
    /// </summary>
    public abstract partial class OperationInfoMatrixCore<TMatrix, T> : OperationInfoNumbers<TMatrix, T>
        where TMatrix : Matrix<T>, INumeric<TMatrix>
    {
        private MatrixCreator<T> _creator;

        protected OperationInfoMatrixCore() { _creator = new MatrixCreator<T>(); }

        /// <summary>
        /// Assigning null keeps the current creator, so Creator is never null after construction.
        /// </summary>
        public MatrixCreator<T> Creator
        {
            get { return _creator; }
            set { _creator = value ?? _creator; }
        }
        /// <summary>
        /// Static per T: setting it through any instance changes the calculator seen by every user
        /// of MatrixCalculator&lt;T&gt;.
        /// </summary>
        public MatrixCalculator<T> Calculator
        {
            get { return MatrixCalculator<T>.Calculator; }
            set { MatrixCalculator<T>.Calculator = value; }
        }
        public override sealed TMatrix Const(T value)
        {
            return Const(value, null, null);
        }
        /// <summary>
        /// The getter puts value on the diagonal and zero elsewhere, so Const(5, 2, 2) yields [[5,
        /// 0], [0, 5]].
        /// </summary>
        public TMatrix Const(T value, Dimension dimI, Dimension dimJ)
        {
            var zero = Zero<T>();
            Creator.Getter = (i, j) => i == j ? value : zero;
            Creator.Type = ValueReferenceType.Constant;
            var result = Creator.Create(dimI, dimJ);
            return result as TMatrix;
        }

        /// <summary>
        /// Identity is Const with One&lt;T&gt;() on the diagonal.
        /// </summary>
        public TMatrix Identity(Dimension dimI, Dimension dimJ)
        {
            return Const(One<T>(), dimI, dimJ);
        }

        /// <summary>
        /// Builds the rotation in the (l, k) plane. Cells (l,l) and (k,k) hold cos, (l,k) holds
        /// -sin and (k,l) holds sin; other diagonal cells are 1 and the rest are 0. With l=0 and
        /// k=1 on a 2-by-2 this gives [[cos, -sin], [sin, cos]].
        /// </summary>
        public TMatrix GivensRotation(Dimension dimI, Dimension dimJ, int l, int k, T rot)
        {
            var cos = Invoke.Cos(rot);
            var sin = Invoke.Sin(rot);
            var m_sin = Invoke.Negate(sin);
            var one = One<T>();
            var zero = Zero<T>();
            Creator.Getter = (i, j) => i == j ? (i == l || j == k ? cos : one)
                : i == l && j == k ? m_sin
                : i == k && j == l ? sin
                : zero;
            Creator.Type = ValueReferenceType.Constant;
            var result = Creator.Create(dimI, dimJ);
            return result as TMatrix;
        }

        public MatrixDictionary<T, TDI, TDJ> GivensRotation2<TDI, TDJ>(TDI dimI, TDJ dimJ, int l, int k, T rot)
            where TDI : Dimension.NotStaticOne
            where TDJ : Dimension.NotStaticOne
        {
            var cos = Invoke.Cos(rot);
            var sin = Invoke.Sin(rot);
            var m_sin = Invoke.Negate(sin);
            var one = One<T>();
            var zero = Zero<T>();
            var r = new MatrixDictionary<T, TDI, TDJ>(dimI, dimJ);
            // The diagonal loop stops at the smaller dimension, so a 2-by-3 result gets cells
            // (0,0) and (1,1).
            for (var i = 0; i < Math.Min(r.DimI, r.DimJ); i++)
            {
                r[i, i] = i == l || i == k ? cos : one;
            }
            // These writes come after the diagonal. If l equals k, the last write leaves sin on
            // that diagonal cell.
            r[l, k] = m_sin;
            r[k, l] = sin;
            return r;
        }

        /// <summary>
        /// Square variant: same getter as above, built with CreateSquare using dimI for both sides.
        /// </summary>
        public Matrix<T>.Generl.Square<TDI> GivensRotation<TDI>(TDI dimI, int l, int k, T rot)
            where TDI : Dimension.NotStaticOne
        {
            var cos = Invoke.Cos(rot);
            var sin = Invoke.Sin(rot);
            var m_sin = Invoke.Negate(sin);
            var one = One<T>();
            var zero = Zero<T>();
            var c = Creator;
            c.Type = ValueReferenceType.Constant;
            c.Getter = (i, j) => i == j ? (i == l || j == k ? cos : one)
                : i == l && j == k ? m_sin
                : i == k && j == l ? sin
                : zero;
            var result = c.CreateSquare(dimI, dimI);
            return result;
        }

        protected override sealed int ComapreDimension(TMatrix a, TMatrix b)
        {
            // Null sorts before any matrix. Otherwise the sign follows b minus a, comparing
            // element count first, then rows, then columns. A 2-by-3 against a 3-by-3 gives 9 - 6
            // = 3; a 2-by-3 against a 3-by-2 gives 0 for the count, then 1 for the rows.
            if (a == null)
            {
                return b == null ? 0 : -1;
            }
            if (b == null) { return 1; }
            var s = b.DimI * b.DimJ - a.DimI * a.DimJ;
            if (s != 0) { return s; }
            var l1 = b.DimI - a.DimI;
            if (l1 != 0) { return l1; }
            var l2 = b.DimJ - a.DimJ;
            return l2;
        }
        protected override sealed int GetHashCodeOfDimension(TMatrix obj)
        {
            if (obj == null) { return 0; }
            // Shifting the DimJ hash keeps transposed shapes apart: 2-by-3 hashes to 2 ^ 6 = 4,
            // and 3-by-2 to 3 ^ 4 = 7.
            return obj.DimI.GetHashCode() ^ (obj.DimJ.GetHashCode() << 1);
        }
        protected override sealed IEnumerable<T> GetValues(TMatrix value)
        {
            if (value == null) { return Enumerable.Empty<T>(); }
            return value.Collection.Values;
        }

        public override sealed int Floor(TMatrix value)
        {
            if (value == null) { return 0; }
            // Vectors and scalars use the base rule. For larger matrices the result is the floor
            // of the first element in Indexes order, or 0 when there are no indexes.
            if (value.DimI <= 1 || value.DimJ <= 1) { return base.Floor(value); }
            var result = value.Indexes
                .Select(index => ((IKeyValueCollection<Indexes2, T>)value)[index])
                .Select(elem => __ItemInfo.Floor(elem))
                .FirstOrDefault();
            return result;
        }


        public override sealed bool IsSameValue(TMatrix value, int compareValue)
        {
            if (value == null) { return false; }
            // Larger matrices test every element against compareValue and combine the results with
            // All.
            if (value.DimI <= 1 || value.DimJ <= 1) { return base.IsSameValue(value, compareValue); }
            var result = value.Indexes
                .Select(index => ((IKeyValueCollection<Indexes2, T>)value)[index])
                .Select(elem => __ItemInfo.IsSameValue(elem, compareValue))
                .All();
            return result;
        }


        #region Parse and ToString
        public override sealed bool IsParseDefined
        {
            get
            {
                return __ItemInfo.IsParseDefined;
            }
        }
        public override sealed bool IsValid(TMatrix value)
        {
            if (value == null) { return false; }
            // A null matrix is invalid; otherwise each element is checked by __ItemInfo.
            return value.Collection.Values.Select(elem => __ItemInfo.IsValid(elem)).All();
        }

        public override sealed bool TryParse(string s, NumberFormat format, out TMatrix result)
        {
            var zero = __ItemInfo.ConstInt(0);
            // A null row becomes empty, and items that failed to parse become zero.
            var data = ParseCore(s, format).Select(line => (line ?? TypeInference.ToEmpty(line)).
                Select(pair => pair.Key ? pair.Value : zero).ToArray()).
                ToArray();
            var dimI = data.Length;
            // Text that yields no rows does not reach the creator.
            if (dimI == 0) { result = null; return false; }
            // Short rows are padded with zero up to the longest row, so "1 2\n3" gives [[1, 2],
            // [3, 0]].
            var dimJ = data.Select(line => line.Length).Max();
            Creator.Getter = (i, j) => i >= dimI ? zero : j >= data[i].Length ? zero : data[i][j];
            Creator.Type = ValueReferenceType.Constant;
            result = Creator.Create(dimI, dimJ) as TMatrix;
            // Also false when the created matrix is not a TMatrix, since the as-cast then gives
            // null.
            return result != null;
        }

        /// <summary>
        /// Splits the text into rows at line breaks and into items at blanks, commas, tabs and
        /// semicolons; a trailing "|" that closes a row in the written form is dropped and blank
        /// rows are skipped. Each item is parsed with the element type's info, and Key tells
        /// whether that succeeded.
        /// </summary>
        private IEnumerable<IEnumerable<KeyValuePair<bool, T>>> ParseCore(string s, NumberFormat format)
        {
            if (s == null) { yield break; }
            foreach (var row in s.Split('\n'))
            {
                // Trimming on both sides of TrimEnd('|') turns " 1 2 | " into "1 2".
                var line = row.Trim().TrimEnd('|').Trim();
                if (line.Length == 0) { continue; }
                // Empty entries are dropped, so "1,,2" yields two items.
                yield return line.Split(new[] { ' ', ',', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(item =>
                    {
                        T value;
                        var ok = __ItemInfo.TryParse(item, format, out value);
                        return new KeyValuePair<bool, T>(ok, value);
                    }).ToArray();
            }
        }

        /// <summary>この演算情報の文字列的表現を返します</summary>
        /// <returns>同上</returns>
        public override sealed string ToString()
        {
            // Prefixes "OperationInfo" to the base text.
            return "OperationInfo" + base.ToString();
        }

        #endregion

    }

}
