/*
 * Tests for the matrix, vector, collection, interpolation and Delaunay types, each building a
 * small input by hand and checking it against a result worked out independently. Doubles are
 * compared through the Near helpers at nine decimal places, and matrix results cell by cell. Tests
 * share only the static identity I3 and the M() factory, which builds a new array on each call, so
 * a test that changes its matrix in place cannot affect another test. Several tests use float on
 * purpose, so that the generic calculator runs instead of the double array routines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics.Matrixes;
using Xunit;

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;
	public class CollectionsNumericsTests
	{
		/// <summary>
		/// xUnit rounds both values to nine decimal places before comparing, so tiny rounding
		/// errors from elimination or decomposition still pass.
		/// </summary>
		static void Near(double expected, double actual) => Assert.Equal(expected, actual, 9);
		static void Near(double[,] expected, IMatrix<double> actual)
		{
			// Dimensions are checked before any cell, so a wrong shape fails with a clear count
			// mismatch rather than an index error inside the loop.
			Assert.Equal(expected.GetLength(0), actual.DimI);
			Assert.Equal(expected.GetLength(1), actual.DimJ);
			for (int i = 0; i < actual.DimI; i++)
				for (int j = 0; j < actual.DimJ; j++)
					Near(expected[i, j], actual[i, j]);
		}
		static readonly double[,] I3 = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
		/// <summary>
		/// Determinant is 4·(48+4) + 2·(24+8) + 1·(3−12) = 208 + 64 − 9 = 263, so the matrix is
		/// non-singular and every inverse method has a unique answer.
		/// </summary>
		static Matrix<double>.Generl M() => new double[,] { { 4, -2, 1 }, { 3, 6, -4 }, { 2, 1, 8 } };

		// matrix algebra
		[Fact]
		public void MatrixInverseTransposeMultiplyAndDeterminant()
		{
			var m = M();
			// A product with the inverse must come back as the identity, whatever route Inverse()
			// takes internally.
			Near(I3, m.MultiplyMatrix(m.Inverse()));
			Near(new double[,] { { 4, 3, 2 }, { -2, 6, 1 }, { 1, -4, 8 } }, m.Transpose());
			Near(263, m.Determinant()[0, 0]);
			// A power of 0 gives the identity, here from the diagonal matrix of 1, 2 and 3.
			Near(I3, new double[] { 1, 2, 3 }.ToAssignableVector().AsVector.Diagonal() ^ 0);
		}

		[Fact]
		public void FunctionalMatrixWithoutAssignerCopiesIntoAnArray()
		{
			// The creator is the shared static one, so its EditCounter and Getter are reset here
			// before use.
			var c = OperationInfoMatrix<double>.Info.Creator;
			// The source counter is one edit ahead of the target's, so the copy is due.
			c.EditCounter = PelsaVan.Numerics.EditCounter.Create();
			c.EditCounter.Edited();
			// Cell (i, j) is i + 10j, so (1, 0) is 1 and (0, 1) is 10, matching the expected
			// array.
			c.Getter = (i, j) => i + 10 * j;
			// The target gets its own fresh counter with no edits, which is behind the source
			// counter edited above.
			var target = new Matrix<double>.Generl.Array(new double[2, 2], PelsaVan.Numerics.EditCounter.Create());
			target.Assign(c.Create(2, 2));
			Near(new double[,] { { 0, 10 }, { 1, 11 } }, target);
		}

		[Fact]
		public void DeterminantCountsTheSignOfRowSwapsOnBothPaths()
		{
			Matrix<double>.Generl swap = new double[,] { { 0, 1 }, { 1, 0 } };
			// The zero pivot in row 0 forces one row swap, so the result is −1 only if that swap
			// flips the sign.
			Near(-1, swap.Determinant()[0, 0]);
			// float goes through the generic calculator instead of the double array routines.
			Matrix<float>.Generl swapF = new float[,] { { 0, 1 }, { 1, 0 } };
			Near(-1, swapF.Determinant()[0, 0]);
		}

		/// <summary>
		/// Runs once per InlineData value; the last case combines LU decomposition with the
		/// PivotSquare flag.
		/// </summary>
		[Theory]
		[InlineData(MatrixInverseMethod.GaussJordan)]
		[InlineData(MatrixInverseMethod.GaussElimination)]
		[InlineData(MatrixInverseMethod.LUDecomposition)]
		[InlineData(MatrixInverseMethod.LUDecomposition | MatrixInverseMethod.PivotSquare)]
		public void EveryInverseMethodInverts(MatrixInverseMethod method)
		{
			var m = M();
			Near(I3, m.MultiplyMatrix(m.Inverse(method)));
		}

		[Fact]
		public void NonSquareMatrixGetsTheGeneralInverse()
		{
			// A 3x2 matrix of rank 2: its general inverse is 2x3, and multiplying it on the left
			// of r gives the 2x2 identity.
			Matrix<double>.Generl r = new double[,] { { 1, 2 }, { 3, 4 }, { 5, 7 } };
			var pinv = r.Inverse();
			Near(new double[,] { { 1, 0 }, { 0, 1 } }, pinv.MultiplyMatrix(r));
		}

		[Fact]
		public void RowMatrixGetsTheGeneralInverse()
		{
			// A one-row matrix takes the double calculator's vector branch: its transpose over the squared norm.
			Matrix<double>.Generl r = new double[,] { { 2, 1, 2 } };
			// The squared norm is 4 + 1 + 4 = 9, so each cell is the matching entry over 9.
			Near(new double[,] { { 2 / 9d }, { 1 / 9d }, { 2 / 9d } }, r.Inverse());
		}

		[Fact]
		public void SingularMatrixHasNoInverseByElimination()
		{
			// The second row is twice the first, so the determinant is 0 and elimination has no
			// pivot for row 1.
			Matrix<double>.Generl singular = new double[,] { { 1, 2 }, { 2, 4 } };
			foreach (var method in new[] { MatrixInverseMethod.GaussJordan, MatrixInverseMethod.GaussElimination, MatrixInverseMethod.LUDecomposition })
				Assert.True(double.IsNaN(singular.Inverse(method)[0, 0]), method.ToString());
			// float takes the generic calculator; the general inverse still gives the pseudo-inverse.
			Matrix<float>.Generl singularF = new float[,] { { 1, 2 }, { 2, 4 } };
			Assert.True(float.IsNaN(singularF.Inverse(MatrixInverseMethod.GaussJordan)[1, 1]));
			// An inverse view is not editable, so it is copied even when changing it is allowed.
			Assert.Equal(1f, singularF.Inverse().Inverse(MatrixInverseMethod.AllowBaseChange)[0, 0], 4);
			// The matrix is a·aᵀ with a = (1, 2), so its pseudo-inverse is the matrix over |a|⁴ =
			// 25, and cell [0, 0] is 1/25 = 0.04.
			Near(0.04, singular.Inverse()[0, 0]);
		}

		[Fact]
		public void SingularValueDecompositionRebuildsTheSource()
		{
			var m = M();
			var svd = m.SingularValueDecompose();
			// U·D·Vt must rebuild the source exactly, not just up to sign.
			Near(new double[,] { { 4, -2, 1 }, { 3, 6, -4 }, { 2, 1, 8 } }, svd.U.MultiplyMatrix(svd.D).MultiplyMatrix(svd.Vt));
			// Singular values come sorted largest first, and all are positive because M is
			// non-singular.
			Assert.True(svd.D[0, 0] >= svd.D[1, 1] && svd.D[1, 1] >= svd.D[2, 2] && svd.D[2, 2] > 0);
			Near(0, svd.D[0, 1]);
		}

		[Fact]
		public void ShiftedQRDecomposesATallMatrix()
		{
			// float takes the generic decomposer; the singular values of this 3x2 are 10.1914 and 0.36714.
			var a = new float[,] { { 1, 2 }, { 3, 4 }, { 5, 7 } };
			var decomposer = MatrixCalculator<float>.Decomposer(a);
			decomposer.Method = SingularValueDecompositionMethod.QRShiftMethod;
			// The decomposition writes the singular values into a itself; the result is 2, one for
			// each column of this 3x2.
			Assert.Equal(2, decomposer.SingularValueDecomposition()());
			// Absolute values are taken because a diagonal entry may come out negative; AᵀA =
			// [[35, 49], [49, 69]] has eigenvalues 52 ± √2690, whose roots are 10.1914 and
			// 0.36714.
			var values = new[] { Math.Abs(a[0, 0]), Math.Abs(a[1, 1]) }.OrderBy(v => v).ToArray();
			Assert.Equal(0.36714, values[0], 3);
			Assert.Equal(10.1914, values[1], 3);
		}

		[Fact]
		public void QRDecompositionReturnsTheRank()
		{
			// Pivoting needs R. float takes the generic decomposer, double the array routines.
			var rank1 = MatrixCalculator<float>.Decomposer(new float[,] { { 1, 2, 3 }, { 2, 4, 6 }, { 3, 6, 9 } });
			// R must be set before QRDecomposition is called.
			rank1.MatrixR = new float[3, 3];
			// Every row is a multiple of (1, 2, 3), so the rank is 1.
			Assert.Equal(1, rank1.QRDecomposition());
			var zero = MatrixCalculator<double>.Decomposer(new double[3, 3]);
			zero.MatrixR = new double[3, 3];
			Assert.Equal(0, zero.QRDecomposition());
		}

		[Fact]
		public void RowVectorFromTransposeAndItsDotProduct()
		{
			var v = new double[] { 1, 2, 3 }.ToAssignableVector().AsVector;
			// Transposing the 3-element column vector gives a 1x3 row; row times column is 1 + 4 +
			// 9 = 14.
			var vt = v.Transpose();
			Near(new double[,] { { 1, 2, 3 } }, vt);
			Near(14, vt.MultiplyMatrix(v)[0, 0]);
		}

		[Fact]
		public void SpatialVectorProducts()
		{
			// ^ is the cross product and & the dot product: 4 + 10 + 18 = 32; Abs of (3, 4, 0) is
			// 5.
			var cross = new SpatialVector(1, 0, 0) ^ new SpatialVector(0, 1, 0);
			Assert.Equal(new SpatialVector(0, 0, 1), cross);
			Near(32, new SpatialVector(1, 2, 3) & new SpatialVector(4, 5, 6));
			Near(5, new SpatialVector(3, 4, 0).Abs());
		}

		// collections
		[Fact]
		public void SearchTreeKeepsKeysInOrderAndFindsNeighbours()
		{
			var tree = new SearchTree<int, string>();
			// Keys are added out of order; enumeration must still return them sorted.
			tree.Add(5, "e"); tree.Add(1, "a"); tree.Add(3, "c");
			Assert.Equal(new[] { 1, 3, 5 }, tree.Select(p => p.Key));
			int next;
			Assert.True(tree.TryGetNextKey(3, out next));
			Assert.Equal(5, next);
			// With true as the third argument the search goes downward, giving 1 below 3 instead
			// of 5 above it.
			Assert.True(tree.TryGetNextKey(3, out next, true));
			Assert.Equal(1, next);
			Assert.True(tree.Remove(3));
			Assert.Equal(new[] { "a", "e" }, tree.Select(p => p.Value));
		}

		[Fact]
		public void CrossDictionaryReadsDefaultForMissingPairs()
		{
			// The default is returned for any missing pair instead of throwing.
			var cross = CrossDictionary<string, int, double>.Create(@default: -1);
			cross["a", 1] = 10; cross["b", 2] = 20;
			Assert.Equal(10, cross["a", 1]);
			Assert.Equal(-1, cross["a", 2]);
			Assert.True(cross.ContainsKey("b", 2));
			Assert.True(cross.Remove("b", 2));
			Assert.False(cross.ContainsKey("b", 2));
		}

		// A value taken from either end of a distinct pool is forgotten, so it can be added again.
		[Fact]
		public void DistinctPoolForgetsValuesTakenFromItsEnds()
		{
			// The value comparer makes values distinct, so each value maps back to a single key
			// through TryGetKey.
			var pool = new SearchTreePool<int, string>(null, EqualityComparer<string>.Default);
			pool[1] = "a"; pool[2] = "b";
			// RemoveFirst takes the smallest key and RemoveLast the largest.
			Assert.Equal("a", pool.RemoveFirst().Value);
			Assert.Equal("b", pool.RemoveLast().Value);
			int key;
			Assert.False(pool.TryGetKey("b", out key));
			pool[3] = "a";
			Assert.True(pool.TryGetKey("a", out key));
			Assert.Equal(3, key);
		}

		// Empty slots (null, or a default equal to a stored value) belong to no value.
		[Fact]
		public void VectorDistinctSetLeavesEmptySlotsOutOfItsIndex()
		{
			// Capacity 3 with null as the empty value; slot 2 is never set.
			var words = new VectorDistinctSet<string>(3, null);
			words[0] = "a"; words[1] = "b";
			Assert.False(words.ContainsIndex(2));
			// Both slots hold values, so the swap succeeds and the null slot stays at the end.
			Assert.True(words.Swap(0, 1));
			Assert.Equal(new[] { "b", "a", null }, words);
			var numbers = new VectorDistinctSet<int>(3, 0);
			// 0 is written to slot 2 explicitly, so IndexOf(0) gives 2 and not slot 0, which was
			// only left at its default; the swap involving that unset slot 0 is refused.
			numbers[2] = 0; numbers[1] = 5;
			Assert.False(numbers.Swap(0, 1));
			Assert.Equal(2, numbers.IndexOf(0));
		}

		[Fact]
		public void GridCollectionReadsRowsAndColumns()
		{
			var grid = new GridCollection<string>(new[] { new[] { "a", "b" }, new[] { "c", "d" } }, true, true);
			// Columns() reads the row-wise grid across, giving the transposed arrays.
			Assert.Equal(new[] { new[] { "a", "c" }, new[] { "b", "d" } }, grid.Columns().Select(column => column.ToArray()));
			var byColumns = new GridCollection<string>(new[] { new[] { "a", "b" }, new[] { "c", "d" } }, false, true);
			Assert.Equal("c", byColumns[1, 0]);
			// A column made without an update function leaves the record as it was.
			var records = new GridCollection<string[], string>(new[] { new[] { "a" } }, new[] { GridCollection<string[], string>.CreateSelector("A", r => r[0]) });
			records[0, 0] = "x";
			Assert.Equal("a", records[0, 0]);
		}

		[Fact]
		public void DictionaryListKeepsOrderAndKeys()
		{
			var list = new DictionaryList<string, int>();
			// Insert at 0 moves the earlier pairs down one place.
			list.Add("a", 1); list.Add("b", 2); list.Insert(0, "z", 26);
			Assert.Equal(new[] { "z", "a", "b" }, Enumerable.Range(0, 3).Select(i => list[i].Key));
			Assert.Equal(2, list.IndexOf("b"));
			list.Swap(0, 2);
			Assert.Equal("b", list[0].Key);
			// After the swap, lookup by key still finds the value 1 of "a".
			Assert.Equal(1, list["a"]);
		}

		[Fact]
		public void ExpandingListGrowsWithItsInitialiserAndEnumerationEnds()
		{
			var list = ExpandingList<int>.Create(i => -i, new List<int> { 10, 20, 30 });
			// Reading index 5 fills the missing places from the initialiser, so −5 is stored.
			Assert.Equal(-5, list[5]);
			// Enumeration stops after index 5, the furthest place read, so Take(10) gets six
			// items.
			Assert.Equal(new[] { 10, 20, 30, -3, -4, -5 }, list.Take(10));
			// A read-only list reads past its end too; only its override part stays empty.
			var readOnly = ExpandingList<int>.Create(i => -i, new List<int> { 10, 20 }.AsReadOnly());
			Assert.Equal(-4, readOnly[4]);
			// Reading index 4 above does not grow the read-only list, so it still enumerates two
			// items.
			Assert.Equal(new[] { 10, 20 }, readOnly);
			// Without an initialiser, a place past the end reads as default(int), 0.
			Assert.Equal(0, new[] { 1, 2 }.ToExpandingList()[3]);
			// A read-only list referring to a list cannot write through to it.
			var referred = new List<int> { 1, 2 };
			// The two flags are combined: the list refers to referred, and it is read-only.
			var readOnlyRef = ExpandingList<int>.Create(null, referred, null, TensorTypes.Refered | TensorTypes.EditModeReadOnly);
			Assert.ThrowsAny<Exception>(() => readOnlyRef[0] = 5);
			Assert.Equal(1, referred[0]);
		}

		[Fact]
		public void ArrayCopyHoldsTheSourceElements()
		{
			var source = new double[,] { { 1, 2 }, { 3, 4 } };
			var copy = source.ToArrayCopy();
			// The copy is a new array with equal elements.
			Assert.NotSame(source, copy);
			Assert.Equal(source, copy);
		}

		[Fact]
		public void TreeCreateTreesLinksRecordsToTheirBranches()
		{
			// Each vector is named for a node and holds the names of that node's branches: a has b
			// and c, and b and c have none.
			var data = new[]
			{
				PelsaVan.Analysis.DataCollections.ToDataVector(new[] { "b", "c" }, "a"),
				PelsaVan.Analysis.DataCollections.ToDataVector(new string[0], "b"),
				PelsaVan.Analysis.DataCollections.ToDataVector(new string[0], "c"),
			};
			// CreateTrees returns factories, which are invoked here to get the trees.
			var trees = Tree.CreateTrees(data).Select(f => f()).ToArray();
			Assert.Equal("a", trees[0].Item);
			Assert.Equal(new[] { "b", "c" }, trees[0].Branches.Select(b => b.Item));
			// The branch is the same object as the tree built for b, not a copy.
			Assert.Same(trees[1], trees[0].Branches.First());
			// DivideTo splits the nodes with branches even when a leaf has the top priority, and past a single-branch node.
			var tree = Tree.Create(Tree.Create("x"), Tree.Create(new[] { Tree.Create("p"), Tree.Create("q") }, "y"));
			// Run on a task with a ten-second wait, so a DivideTo that never ends fails the test
			// instead of hanging it.
			var divided = System.Threading.Tasks.Task.Run(() => tree.DivideTo(3, t => t.Branches.Count == 0 ? 1 : 0));
			Assert.True(divided.Wait(10000));
			Assert.Equal(new[] { "x", "p", "q" }, divided.Result.Select(t => t.Item));
			Assert.Equal(new[] { "p", "q" }, Tree.Create(new[] { tree.Branches[1] }, "r").DivideTo(2).Select(t => t.Item));
		}

		// interpolation
		[Fact]
		public void SplineTakesTheGivenEndSecondDerivatives()
		{
			// Knot values x % 2 are 0, 1, 0, 1, 0.
			var tree = new SearchTree<double, double>();
			foreach (var x in new[] { 0.0, 1, 2, 3, 4 }) tree.Add(x, x % 2);
			// scipy CubicSpline(bc_type=((2, 1), (2, -2))).
			var spline = tree.SplineInterpolate(1.0, -2.0);
			Near(0.7989676339285714, spline[1.25]);
			Near(0.8604910714285714, spline[3.5]);
		}

		[Fact]
		public void SearchTreesInterpolateLinearlyAndByLagrange()
		{
			var linear = new SearchTreeLinerInterpolated<double, double>();
			// Between (0, 0) and (2, 4) the line gives 2 at x = 1; between (2, 4) and (4, 0) it
			// gives 2 at x = 3.
			linear.Add(0, 0); linear.Add(2, 4); linear.Add(4, 0);
			Near(2, linear[1]);
			Near(2, linear[3]);
			var lagrange = new SearchTreeInterpolated<double, double>();
			foreach (var x in new[] { 0.0, 1, 2, 3 }) lagrange.Add(x, x * x);
			// A degree-2 polynomial through points of x² reproduces it exactly: 1.5² = 2.25.
			lagrange.InterpolatingDimension = 2;
			Near(2.25, lagrange[1.5]);
		}

		[Fact]
		public void SplineGoesThroughItsKnotsAndBendsBetweenThem()
		{
			var tree = new SearchTree<double, double>();
			foreach (var x in new[] { 0.0, 1, 2, 3, 4 }) tree.Add(x, x * x * x);
			var spline = tree.SplineInterpolate((v, k) => v * k);
			Near(8, spline[2]);
			Near(27, spline[3]);
			// 2.5³ = 15.625, so a curve bending between the knots lands between 15 and 16.
			Assert.InRange(spline[2.5], 15.0, 16.0);
		}

		// Delaunay triangulation
		[Fact]
		public void DelaunayAddsAndRemovesPoints()
		{
			// Point 4, (2.1, 1.4), lies inside the hull of the other four.
			var points = new[] { Tuple.Create(0.0, 0.0), Tuple.Create(4.0, 0.3), Tuple.Create(1.0, 3.0), Tuple.Create(3.2, 2.9), Tuple.Create(2.1, 1.4) };
			var delaunay = new DelaunayCollection<Tuple<double, double>>(p => p.Item1, p => p.Item2);
			foreach (var p in points) delaunay.Add(p);
			Assert.Equal(5, delaunay.Dim);
			var center = delaunay.Nodes.Single(n => n.Item == points[4]);
			// NextNodes can include entries whose Item is null, so only real neighbours are
			// counted: all four hull points.
			Assert.Equal(4, center.NextNodes.Count(n => n.Item != null));
			// Four hull edges plus four spokes to the inner point make eight.
			Assert.Equal(8, delaunay.Edges.Count());

			Assert.True(delaunay.Remove(points[4]));
			Assert.Equal(4, delaunay.Dim);
			// The hull stays and the circumcircle rule picks the diagonal (4,0.3)-(1,3).
			Assert.Equal(5, delaunay.Edges.Count());
			Assert.Contains(delaunay.Edges, e => new[] { e.A.Item, e.B.Item }.Contains(points[1]) && new[] { e.A.Item, e.B.Item }.Contains(points[2]));
			// (0, 0) is about 1.20 from (0.9, 0.8), nearer than any other point left.
			Assert.Same(points[0], delaunay.GetNearNode(0.9, 0.8).Item);

			// Five points on one circle: rounding must not flip their diagonals round and round.
			var circle = new DelaunayCollection<Tuple<double, double>>(p => p.Item1, p => p.Item2);
			// All five lie at squared distance 2.5 from (2.5, 3.5); a convex pentagon has 5 hull
			// edges and 2 diagonals, so 7.
			foreach (var p in new[] { Tuple.Create(2.0, 5.0), Tuple.Create(3.0, 2.0), Tuple.Create(1.0, 3.0), Tuple.Create(4.0, 3.0), Tuple.Create(4.0, 4.0) }) circle.Add(p);
			Assert.Equal(7, circle.Edges.Count());
		}

		[Fact]
		public void DelaunayRemovalEqualsAFreshTriangulation()
		{
			// A centre with six neighbours inside six hull points.
			var xy = new[] { 0, 0, 2, 0, 0.82, 1.82, -1, 1.73, -1.99, -0.2, -1, -1.73, 1.17, -1.62, 4.39, 2.4, -0.13, 5, -4.51, 2.16, -3.98, -3.03, 0.88, -4.92, 4.78, -1.46 };
			var points = Enumerable.Range(0, xy.Length / 2).Select(i => Tuple.Create(xy[2 * i], xy[2 * i + 1])).ToArray();
			Func<IEnumerable<Tuple<double, double>>, DelaunayCollection<Tuple<double, double>>> build = items =>
			{
				var d = new DelaunayCollection<Tuple<double, double>>(p => p.Item1, p => p.Item2);
				foreach (var p in items) d.Add(p);
				return d;
			};
			// Endpoints are sorted as text inside each edge, then all edges are sorted, so the
			// comparison ignores edge direction and order.
			Func<DelaunayCollection<Tuple<double, double>>, string[]> edges = d =>
				d.Edges.Select(e => string.Join(" ", new[] { e.A.Item, e.B.Item }.Select(p => p.ToString()).OrderBy(t => t))).OrderBy(t => t).ToArray();
			// The centre's ring of six needs three new edges; then two hull points, one after the other.
			foreach (var removed in new[] { new[] { 0 }, new[] { 8, 7 } })
			{
				var delaunay = build(points);
				foreach (var i in removed) Assert.True(delaunay.Remove(points[i]));
				// After removal the edges must equal those of a triangulation built from only the
				// remaining points.
				Assert.Equal(edges(build(points.Where((p, i) => !removed.Contains(i)))), edges(delaunay));
			}
		}
	}
}
