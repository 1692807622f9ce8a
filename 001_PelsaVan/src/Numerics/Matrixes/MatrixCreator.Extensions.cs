/*
 * Gathers static helpers for matrices, vectors and tensors: index sets for extraction, reaching a
 * backing array, swapping and bulk-assigning entries, wrapping plain arrays or editable values as
 * assignable vectors and matrices, copying into fresh arrays, and the Dimensions factory
 * overloads. The three wrapping methods take the creator from OperationInfoMatrix<T>.Info.Creator,
 * set its Data or its getter and setter plus its EditCounter, and only then call CreateAssignable
 * with the row and column dimensions. ToVectorCopy and ToMatrixCopy chain into them by first
 * filling a new array.
 */
namespace PelsaVan.Numerics.Matrixes
{
	using System;
	using System.Linq;
	using System.ComponentModel;
	using PelsaVan.ComponentModel;
	using PelsaVan.Collections.Generic;

    // Matrixes
	public static class MatrixCreator
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		/// <summary>
		/// The smaller dimension goes first and the larger second, so a 3x5 and a 5x3 matrix both
		/// give DistinctIndexes(3, 5).
		/// </summary>
		public static DistinctIndexes IndexesForSquareExtraction<T>(this IMatrix<T> matrix)
		{
			matrix.NotNull();
			var mini = Math.Min(matrix.DimI, matrix.DimJ);
			var maxi = Math.Max(matrix.DimI, matrix.DimJ);
			return new DistinctIndexes(mini, maxi);
		}
		/// <summary>
		/// The caller's dim comes first and the row count second, so dim 2 on a 4-row matrix gives
		/// DistinctIndexes(2, 4); dim is not checked here, and the J form does the same with the
		/// column count.
		/// </summary>
		public static DistinctIndexes IndexesForExtractionI<T>(this IMatrix<T> matrix, int dim)
		{
			matrix.NotNull();
			return new DistinctIndexes(dim, matrix.DimI);
		}
		public static DistinctIndexes IndexesForExtractionJ<T>(this IMatrix<T> matrix, int dim)
		{
			matrix.NotNull();
			return new DistinctIndexes(dim, matrix.DimJ);
		}
		/// <summary>
		/// Looks at the matrix through Cache and returns the backing T[] when it is an
		/// IComposite&lt;T[]&gt;, else null; GetArray2 does the same for T[,].
		/// </summary>
		internal static T[] GetArray<T>(this IMatrix<T> matrix) { return matrix.Cache().IfIs((IComposite<T[]> matrix_array) => matrix_array.CompositeBase, null as T[]); }
		internal static T[,] GetArray2<T>(this IMatrix<T> matrix) { return matrix.Cache().IfIs((IComposite<T[,]> matrix_array) => matrix_array.CompositeBase, null as T[,]); }

		internal static int Dim<T>(this T[] array) { return array.Length; }
		internal static int DimI<T>(this T[,] array) { return array.GetLength(0); }
		internal static int DimJ<T>(this T[,] array) { return array.GetLength(1); }

		/// <summary>
		/// Exchanges two entries through the indexer via a temporary; when both positions are the
		/// same the matrix is left as it was.
		/// </summary>
		public static void Swap<T>(this IEditableMatrix<T> matrix, int ai, int aj, int bi, int bj) {
            T tmp = matrix[ai, aj];
            matrix[ai, aj] = matrix[bi, bj];
            matrix[bi, bj] = tmp;
        }

        /// <summary>
        /// Calls itemGetter once for every position in row-major order; the dimensions are read
        /// once before the loops, and the same matrix is returned so calls can be chained.
        /// </summary>
        public static TMatrix AssignValues<T, TMatrix>(this TMatrix matrix, Func<int, int, T> itemGetter)
            where TMatrix : IMatrixSetter<T> {

			itemGetter.ArgumentNotNull();
			Checker.ArgumentTrue(matrix != null);

			var xi = matrix.DimI;
            var xj = matrix.DimJ;
			
			for(int i = 0; i < xi; i++) {
                for (int j = 0; j < xj; j++) {
                    matrix[i, j] = itemGetter.Invoke(i, j);
                }
            }
            return matrix;
        }

        /// <summary>
        /// Entry (i, j) takes item i * DimJ + j, so on a 2x3 matrix entry (1, 2) takes item 5 and
        /// extra items are ignored. When items run out the break ends the row, and each later row
        /// breaks at once because its first index is larger still: with 4 items on a 2x3 matrix,
        /// row 0 and (1, 0) are set while (1, 1) and (1, 2) keep their old values.
        /// </summary>
        public static TMatrix AssignValues<T, TMatrix>(this TMatrix matrix, params T[] baseMatrixItems) where TMatrix : IMatrixSetter<T> {

			baseMatrixItems.ArgumentNotNull();
			Checker.ArgumentTrue(matrix != null);

			var xi = matrix.DimI;
            var xj = matrix.DimJ;
			
			for(int i = 0; i < xi; i++) {
                for (int j = 0; j < xj; j++) {
					int index = (i * xj) + (j);
					if(baseMatrixItems.Length <= index)
						break;
                    matrix[i, j] = baseMatrixItems[index];
                }
            }
            return matrix;
        }

        /// <summary>
        /// A vector that is an IComposite&lt;T[]&gt; with a non-null base array has that array
        /// wrapped by the array overload. Otherwise the result reads and writes each source
        /// element's Value through the getter and setter delegates, has one column, and takes its
        /// length from a function reading vector.Dim rather than a fixed number.
        /// </summary>
        public static IAssignableVector<T> ToAssignableVector<T>(this IVector<IEditableValue<T>> vector, EditCounter counter = null) {
            vector.ArgumentNotNull();

            var specializedItem = (vector as IComposite<T[]>);
            var specializedItemArray = (specializedItem == null) ? null : specializedItem.CompositeBase;

            if(specializedItemArray != null) {
                return specializedItem.CompositeBase.ToAssignableVector();
            }

            Dimension.NotStaticOne.Variable dim = Dimension.NotStaticOne.Variable.FromFunction(() => vector.Dim);
            Dimension.One dimJ = Dimension.One1;
            var creator = OperationInfoMatrix<T>.Info.Creator;
            creator.GetterOfVector = ((int ii) => vector[ii].Value);
            creator.SetterOfVector = ((int ii, T v) => vector[ii].Value = v);
            creator.EditCounter = counter;

            return creator.CreateAssignable(dim, dimJ);
        }

        public static IAssignableVector<T> ToAssignableVector<T>(this T[] array, EditCounter counter = null) {
            // The int length converts implicitly into a Dimension.NotStaticOne; the array itself
            // goes to the creator as Data.
            Dimension.NotStaticOne dim = array.Length;
            Dimension.One dimJ = Dimension.One1;
            var creator = OperationInfoMatrix<T>.Info.Creator;
            creator.Data = array;
            creator.EditCounter = counter;

            return creator.CreateAssignable(dim, dimJ);
        }

        public static IAssignableGenerl<T> ToAssignableMatrix<T>(this T[,] array, EditCounter counter = null) {
            Dimension.NotStaticOne dimI = array.DimI();
            Dimension.NotStaticOne dimJ = array.DimJ();
            var creator = OperationInfoMatrix<T>.Info.Creator;
            creator.Data = array;
            creator.EditCounter = counter;

            return creator.CreateAssignable(dimI, dimJ);
        }

        /// <summary>
        /// Values are first copied into a new array, so the source collection is not the storage
        /// the result wraps; ToMatrixCopy does the same for matrices.
        /// </summary>
        public static IAssignableVector<T> ToVectorCopy<T>(this IKeyValueCollection<int, T> vector) {
            return ToRank1Array(vector).ToAssignableVector();
        }

        public static IAssignableGenerl<T> ToMatrixCopy<T>(this IMatrix<T> matrix) {
            return ToRank2Array(matrix).ToAssignableMatrix();
        }

        /// <summary>
        /// Reads indexes 0 to Dim - 1 through the indexer; a Dim of 0 gives an empty array.
        /// </summary>
        public static T[] ToRank1Array<T>(this IKeyValueCollection<int, T> vector) {
			vector.ArgumentNotNull();

			T[] array = new T[vector.Dim];
            for (int ii = 0; ii < array.Length; ii++) {
                array[ii] = vector[ii];
            }
            return array;
        }
        public static T[,] ToRank2Array<T>(this IMatrix<T> matrix) {
			matrix.ArgumentNotNull();

			int xi = matrix.DimI;
            int xj = matrix.DimJ;

            T[,] array = new T[xi, xj];
            for (int i = 0; i < xi; i++) {
                for (int j = 0; j < xj; j++) {
                    array[i, j] = matrix[i, j];
                }
            }
            return array;
        }

        /// <summary>
        /// Any negative j stands for the same size as i, so Dimensions(4), Dimensions(4, -1) and
        /// Dimensions(4, -5) all describe a 4x4 square; a null j in the next overload does
        /// likewise.
        /// </summary>
        public static MatrixCreatorDimensional Dimensions(int i) { return Dimensions(i, -1); }
        public static MatrixCreatorDimensional Dimensions(int i, int j) {
            if (j < 0) { j = i; }

            Dimension.NotStaticOne dimvariableI = i;
            Dimension.NotStaticOne dimvariableJ = j;
            return Dimensions(dimvariableI, dimvariableJ);
        }
        public static MatrixCreatorDimensional Dimensions(Dimension.NotStaticOne i, Dimension.NotStaticOne j = null) {
            return new MatrixCreatorDimensional(i, j ?? i);
        }
        public static MatrixCreatorDimensional<Dimension.NotStaticOne.Variable> Dimensions(Func<int> dim) {
            var dimvariable = Dimension.NotStaticOne.Variable.FromFunction(dim);
            return Dimensions(dimvariable);
        }
        public static MatrixCreatorDimensional<Dimension.NotStaticOne.Variable, Dimension.NotStaticOne.Variable> Dimensions(Func<int> dimI, Func<int> dimJ) {
            var dimvariableI = Dimension.NotStaticOne.Variable.FromFunction(dimI);
            var dimvariableJ = Dimension.NotStaticOne.Variable.FromFunction(dimJ);
            return Dimensions(dimvariableI, dimvariableJ);
        }
        /// <summary>
        /// When i is left null the dimension object comes from the type argument alone through
        /// Dimension.GetStaticObject; the two-type overload does this for each null argument
        /// separately.
        /// </summary>
        public static MatrixCreatorDimensional<TDI> Dimensions<TDI>(TDI i = null)
            where TDI : Dimension.NotStaticOne {
            
            TDI iinternal = i;
            if (null == i) {
                iinternal = Dimension.GetStaticObject<TDI>();
            }
            return new MatrixCreatorDimensional<TDI>(iinternal);
        }
        public static MatrixCreatorDimensional<TDI, TDJ> Dimensions<TDI, TDJ>(TDI i = null, TDJ j = null)
            where TDI : Dimension.NotStaticOne
            where TDJ : Dimension.NotStaticOne {
            
            TDI iinternal = i;
            if (null == i) {
                iinternal = Dimension.GetStaticObject<TDI>();
            }
            TDJ jinternal = j;
            if (null == j) {
                jinternal = Dimension.GetStaticObject<TDJ>();
            }
            return new MatrixCreatorDimensional<TDI, TDJ>(iinternal, jinternal);
        }

        /// <summary>
        /// Tries an IComposite&lt;Matrix&lt;T&gt;&gt; first, asking its Matrix for data with
        /// forAssign and keeping it only if it is a T[,], then an IComposite&lt;T[,]&gt;, else
        /// null; forAssign is used only on the Matrix path.
        /// </summary>
        internal static T[,] GetInnerArray<T>(this IMatrix<T> matrix, bool forAssign) {
            var composite = matrix as IComposite<Matrix<T>>;
            if (null != composite) {
                Matrix<T> matrixcomposite = composite.CompositeBase;
                if (null != matrixcomposite) {
                    return matrixcomposite.__GetData(forAssign) as T[,];
                }
            }
            var array = matrix as IComposite<T[,]>;
            if (null != array) {
                T[,] arraycomposite = array.CompositeBase;
                if (null != arraycomposite) {
                    return arraycomposite;
                }
            }
            return null;
        }

        /// <summary>
        /// With allowCast an AssignableTensor&lt;T&gt; input is returned as the same instance; in
        /// every other case a new array-backed tensor of the same dimensions, widened to long, is
        /// filled element by element.
        /// </summary>
        public static AssignableTensor<T> ToTensor<T>(this ITensor<T> tensor, bool allowCast = false) {
            tensor.NotNull();
            if(allowCast) {
                var cast = tensor as AssignableTensor<T>;
                if(null != cast) {
                    return cast;
                }
            }
            var keeper = AssignableTensor<T>.CreateArray(IndexesForTensor.GetTensorDimensions(tensor)
                .Select((int i) => (long)i).ToArray());
            foreach(var index in IndexesForTensor.IterateIndexes(tensor)) {
                keeper[index] = tensor[index];
            }
            return keeper;
        }

	}
}
