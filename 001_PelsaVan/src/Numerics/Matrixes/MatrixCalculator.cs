/*
 * Builds, for each element type, deferred functions that write matrix results (transpose, product,
 * diagonal, inverse, element-wise maps) into a caller-supplied editable matrix and return a rank
 * or an element count. Each public method checks its arguments at once but returns a Func<int>, so
 * the operands are read only when the caller runs that function. One shared instance per T is
 * reached through Calculator, and its default inverse method and epsilon feed the decomposer setup
 * used by the inverse and decomposition paths. The nested Decomposition copies a source into its
 * own work matrices before each run and then exposes the diagonalized A, U or Vt from them.
 */
using System;
using System.Runtime.CompilerServices;
namespace PelsaVan.Numerics.Matrixes
{
	using PelsaVan.Collections.Generic;
	using PelsaVan.ComponentModel;

	/// <summary>
	/// <typeparamref name="T"/>型を要素に持つ行列の演算を、代入先に値を書き込む関数として提供します。
	/// 型ごとに一つの共有インスタンスを <see cref="Calculator"/> で取得します。
	/// </summary>
	public class MatrixCalculator<T> : StaticInstance<MatrixCalculator<T>>
	{
		// static constructor
		static MatrixCalculator()
		{
			// The double calculator registers itself from its own static constructor; running it
			// here makes it the shared instance before the first lookup.
			if (typeof(T) == typeof(double))
				RuntimeHelpers.RunClassConstructor(typeof(MatrixCalculatorDouble).TypeHandle);
		}

		/// <summary>
		/// この型の要素に使う共有の計算機を取得/設定します。
		/// </summary>
		public static MatrixCalculator<T> Calculator
		{
			// A null ItemCore means nothing has been registered, so the first read creates and
			// stores a plain calculator; assigning null through the setter makes the next read
			// create a fresh one.
			get { return ItemCore ?? (ItemCore = new MatrixCalculator<T>()); }
			set { ItemCore = value; }
		}

		private MatrixInverseMethod _inverse_method;
		private T _epshilon;
		/// <summary>
		/// Records whether _epshilon holds a real value, since default(T) cannot be told apart from
		/// an explicitly assigned zero.
		/// </summary>
		private bool _epshilon_set;

		// constructor
		public MatrixCalculator()
		{
			// InverseFunction and InverseOrInvalidFunction fall back to this method whenever the
			// caller passes null.
			_inverse_method = MatrixInverseMethod.GeneralInverse;
		}

		/// <summary>
		/// 逆行列の求め方が指定されない時に使う方法を取得/設定します。
		/// </summary>
		public MatrixInverseMethod DefaultInverseMethod
		{
			get { return _inverse_method; }
			set { _inverse_method = value; }
		}

		/// <summary>
		/// 逆行列を求める時に 0 とみなす値の既定値を取得/設定します。既定は 1E-10 です。
		/// </summary>
		public T EpshilonForInverse
		{
			get
			{
				// The 1E-10 default is converted to T on the first read and then kept; if the
				// setter runs before any read, the conversion never happens.
				if (!_epshilon_set)
				{
					_epshilon = OperationInfo.ConstReal<T>(1E-10);
					_epshilon_set = true;
				}
				return _epshilon;
			}
			set
			{
				_epshilon = value;
				_epshilon_set = true;
			}
		}

		/// <summary>
		/// 逆行列用の分解器の設定をします。<paramref name="epshilon"/> が正でなければ
		/// <see cref="EpshilonForInverse"/> をしきい値にします。
		/// </summary>
		protected void SetTransformerParameters<TMatrix>(MatrixDecomposer<TMatrix, T> decomposer, IMatrix<T> matrix, MatrixInverseMethod method, T epshilon)
			where TMatrix : class
		{
			// Only the general inverse goes through a decomposer; the other methods hand back none.
			if (decomposer == null)
				return;
			var info = OperationInfo<T>.Info;
			// Any epsilon that is zero or negative falls back to EpshilonForInverse; for example
			// Inverse with its default argument passes default(double) = 0, which is not > 0, so
			// the threshold becomes 1E-10.
			decomposer.Threashould = info.Compare(epshilon, info.ConstInt(0)) > 0 ? epshilon : EpshilonForInverse;
			// With a null matrix the decomposer keeps whatever UseDimI and UseDimJ it already had.
			if (matrix != null)
			{
				decomposer.UseDimI = matrix.DimI;
				decomposer.UseDimJ = matrix.DimJ;
			}
		}

		/// <summary>
		/// 二次元配列を直接分解する分解器を返します。<see cref="double"/> では配列用の高速な実装を使います。
		/// </summary>
		public static MatrixDecomposer<T[,], T> Decomposer(T[,] matrix)
		{
			Checker.ArgumentNotNull(matrix);
			// The as-cast succeeds only when T is double, and the double-specific decomposer must
			// go through object because C# does not allow a direct conversion between the generic
			// and concrete types.
			var array = matrix as double[,];
			if (array != null)
				return (MatrixDecomposer<T[,], T>)(object)new MatrixDecomposerUnsafe(array);
			return new MatrixDecomposer<T>.ForArray(matrix);
		}

		/// <summary>
		/// <paramref name="answer"/> を分解する分解器を返します。<paramref name="setUVt"/> に true を渡すと
		/// <paramref name="u"/> と <paramref name="vt"/> が左右の行列になり、false で外れます。
		/// </summary>
		public virtual MatrixDecomposerCore Decomposer(IEditableMatrix<T> answer, IEditableMatrix<T> u, IEditableMatrix<T> vt, out Action<bool> setUVt)
		{
			Checker.ArgumentNotNull(answer);
			var result = new MatrixDecomposer<T>(answer);
			// The epsilon passed is EpshilonForInverse itself, so whether or not it is positive,
			// the threshold ends up as the calculator's default.
			SetTransformerParameters(result, answer, MatrixInverseMethod.GeneralInverse, EpshilonForInverse);
			// Passing true attaches u as the left matrix and vt as the right one; passing false
			// sets both to null.
			setUVt = (@set) =>
			{
				result.MatrixL = @set ? u : null;
				result.MatrixR = @set ? vt : null;
			};
			return result;
		}

		/// <summary>
		/// <paramref name="source"/> を特異値分解する分解器を返します。
		/// </summary>
		public virtual Decomposition DecompositionCore(ITensor<T> source)
		{
			// A tensor that is not a matrix becomes null here and so fails the following not-null
			// check.
			var matrix = source as IMatrix<T>;
			Checker.ArgumentNotNull(matrix);
			return new Decomposition(this, matrix);
		}

		/// <summary>対象行列の行列式を返す関数を返します。</summary>
		public virtual Func<T> DeterminantFunction(IMatrix<T> matrix)
		{
			Checker.ArgumentNotNull(matrix);
			return MatrixCalculatorCore.DeterminantDelegate(matrix);
		}

		/// <summary>
		/// <paramref name="matrix"/> の逆行列 (一般逆行列) を <paramref name="answer"/> に格納する関数を返します。
		/// 関数は得られた階数を返します。
		/// </summary>
		public virtual Func<int> InverseFunction(IEditableMatrix<T> answer, IMatrix<T> matrix, MatrixInverseMethod? method, T epshilon)
		{
			MatrixDecomposer<IEditableMatrix<T>, T> decomposer;
			IEditableVector<int> rowIndex, columnIndex;
			// The decomposer and index vectors are required out parameters that are discarded
			// here; a null method is resolved when this call is made, not when the returned
			// function runs.
			return InverseFunctionImpl(answer, matrix, out decomposer, out rowIndex, out columnIndex, method ?? DefaultInverseMethod, epshilon);
		}

		/// <summary>
		/// <see cref="InverseFunction"/> の関数を包みます。消去法 (LU 分解を含む) が正方行列を逆行列の無いもの
		/// として階数 0 を返した時は、<paramref name="answer"/> を無効な値 (NaN) で満たします。
		/// </summary>
		public Func<int> InverseOrInvalidFunction(IEditableMatrix<T> answer, IMatrix<T> matrix, MatrixInverseMethod? method, T epshilon)
		{
			var inverse = InverseFunction(answer, matrix, method, epshilon);
			// Computed once, up front: the matrix must be square and the method must carry the
			// LUDecomposition flag bit. A 3x3 with LU that yields rank 0 gets every element set to
			// the invalid constant, while a 3x4 or a GeneralInverse run leaves whatever the
			// inverse wrote.
			var eliminating = matrix.DimI == matrix.DimJ && ((method ?? DefaultInverseMethod) & MatrixInverseMethod.LUDecomposition) != 0;
			return () =>
			{
				var rank = inverse();
				if (rank == 0 && eliminating)
					MatrixCreator.AssignValues(answer, (_, __) => OperationInfo.ConstInvalid<T>());
				return rank;
			};
		}

		protected Func<int> InverseFunctionImpl(IEditableMatrix<T> answer, IMatrix<T> matrix, out MatrixDecomposer<IEditableMatrix<T>, T> decomposer, out IEditableVector<int> rowIndex, out IEditableVector<int> columnIndex, MatrixInverseMethod method, T epshilon)
		{
			MatrixDecomposer<T> transformer;
			// InverseSetter chooses the transformer from the method; the threshold and sizes are
			// applied after the function is built but before the caller can run it.
			var function = MatrixCalculatorCore.InverseSetter(answer, matrix, out transformer, out rowIndex, out columnIndex, method);
			decomposer = transformer;
			SetTransformerParameters(decomposer, matrix, method, epshilon);
			return function;
		}

		/// <summary>対象行列の転置を <paramref name="answer"/> に格納する関数を返します。</summary>
		public virtual Func<int> TransposeFunction(IEditableMatrix<T> answer, IMatrix<T> matrix)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(matrix);
			return () =>
			{
				MatrixCalculatorCore.AssignTranspose(answer, matrix);
				// The count is the number of elements written, so a 3x2 answer reports 6.
				return answer.DimI * answer.DimJ;
			};
		}

		/// <summary>行列の積 <paramref name="left"/>・<paramref name="right"/> を <paramref name="answer"/> に格納する関数を返します。</summary>
		public virtual Func<int> MultiplyFunction(IEditableMatrix<T> answer, IMatrix<T> left, IMatrix<T> right)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(left);
			Checker.ArgumentNotNull(right);
			// Only the inner dimensions are checked, at creation time: a 2x3 left and a 3x4 right
			// pass, and the answer's own size is not compared here.
			Checker.ArgumentTrue(left.DimJ == right.DimI);
			// The operation info is fetched once and reused on every run of the returned function.
			var info = MatrixCalculatorCore.GetOperationForCalculator<T>();
			return () =>
			{
				MatrixCalculatorCore.AssignMultiply(answer, left, right, info);
				return answer.DimI * answer.DimJ;
			};
		}

		/// <summary>
		/// ベクトル (列でも行でも) の要素を対角に並べた行列を <paramref name="answer"/> に格納する関数を返します。
		/// </summary>
		public virtual Func<int> DiagonalFunction(IEditableMatrix<T> answer, IMatrix<T> vector)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(vector);
			var info = OperationInfo<T>.Info;
			// The orientation is chosen once: a vector with one column reads vector[i, 0],
			// anything else reads along row 0. A 1x1 vector takes the column branch.
			Func<int, T> item = vector.DimJ == 1 ? new Func<int, T>(i => vector[i, 0]) : (i => vector[0, i]);
			return () =>
			{
				MatrixCalculatorCore.AssignValues(answer, item, info);
				return answer.DimI * answer.DimJ;
			};
		}

		/// <summary>各要素を <paramref name="calc"/> の値にする関数を返します。</summary>
		public Func<int> CalculateFunction(IEditableMatrix<T> answer, Func<int, int, T> calc)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(calc);
			return () =>
			{
				MatrixCalculatorCore.AssignValues(answer, calc);
				return answer.DimI * answer.DimJ;
			};
		}
		/// <summary>要素ごとの計算結果を <paramref name="answer"/> に格納する関数を返します。</summary>
		public virtual Func<int> CalculateFunction<TResult>(IEditableMatrix<TResult> answer, IMatrix<T> matrix, Func<T, TResult> calc)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(matrix);
			Checker.ArgumentNotNull(calc);
			return () =>
			{
				// The source is read when the function runs, so later edits to matrix show up in
				// the next run; the sizes of answer and matrix are not compared.
				MatrixCalculatorCore.AssignValues(answer, (i, j) => calc(matrix[i, j]));
				return answer.DimI * answer.DimJ;
			};
		}
		/// <summary>二つの行列の要素ごとの計算結果を <paramref name="answer"/> に格納する関数を返します。</summary>
		public virtual Func<int> CalculateFunction<TResult, TB>(IEditableMatrix<TResult> answer, IMatrix<T> a, IMatrix<TB> b, Func<T, TB, TResult> calc)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			Checker.ArgumentNotNull(b);
			Checker.ArgumentNotNull(calc);
			return () =>
			{
				MatrixCalculatorCore.AssignValues(answer, (i, j) => calc(a[i, j], b[i, j]));
				return answer.DimI * answer.DimJ;
			};
		}
		/// <summary>三つの行列の要素ごとの計算結果を <paramref name="answer"/> に格納する関数を返します。</summary>
		public virtual Func<int> CalculateFunction<TResult, TB, TC>(IEditableMatrix<TResult> answer, IMatrix<T> a, IMatrix<TB> b, IMatrix<TC> c, Func<T, TB, TC, TResult> calc)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			Checker.ArgumentNotNull(b);
			Checker.ArgumentNotNull(c);
			Checker.ArgumentNotNull(calc);
			return () =>
			{
				MatrixCalculatorCore.AssignValues(answer, (i, j) => calc(a[i, j], b[i, j], c[i, j]));
				return answer.DimI * answer.DimJ;
			};
		}

		/// <summary>
		/// 元の行列を写した作業用の行列 A、左右の行列 U、Vt を持ち、特異値分解をする分解器です。
		/// 設定は分解の度に内部の分解器へ写します。
		/// </summary>
		public sealed class Decomposition : MatrixDecomposerCore
		{
			private readonly IMatrix<T> _source;
			private readonly IEditableMatrix<T> _a;
			private readonly IEditableMatrix<T> _u;
			private readonly IEditableMatrix<T> _vt;
			private readonly MatrixDecomposerCore _impl;
			private readonly Action<bool> _set_uvt;

			internal Decomposition(MatrixCalculator<T> calculator, IMatrix<T> source)
				: base(source.DimI, source.DimJ)
			{
				_source = source;
				// A is sized like the source and U and Vt are square on its rows and columns; for
				// example a 4x3 source gives a 4x3 A, a 4x4 U and a 3x3 Vt.
				_a = NewArray(MaxDimI, MaxDimJ);
				_u = NewArray(MaxDimI, MaxDimI);
				_vt = NewArray(MaxDimJ, MaxDimJ);
				// The inner decomposer works on _a, so the source itself is never written by a
				// decomposition.
				_impl = calculator.Decomposer(_a, _u, _vt, out _set_uvt);
				_set_uvt(true);
				// These copies make the wrapper start with the inner decomposer's defaults, which
				// Load then pushes back before every run.
				Method = _impl.Method;
				MaxIteration = _impl.MaxIteration;
				InnerIteration = _impl.InnerIteration;
			}
			private static IEditableMatrix<T> NewArray(int dimI, int dimJ)
			{
				return new _ArrayMatrix<T, Dimension.DynamicConst, Dimension.DynamicConst>(
					new Dimension.DynamicConst(dimI), new Dimension.DynamicConst(dimJ), null);
			}

			/// <summary>
			/// U and Vt are always allocated in the constructor, so both sides report as usable.
			/// </summary>
			protected override bool UseableL { get { return true; } }
			protected override bool UseableR { get { return true; } }

			/// <summary>
			/// Copies the settings and the current values of the source into the inner decomposer.
			/// </summary>
			private void Load()
			{
				// Settings are copied first, then _a is refilled from the source and U and Vt are
				// re-attached, so every run starts from the source's current values rather than
				// from an A left decomposed by the previous run.
				_impl.UseDimI = UseDimI;
				_impl.UseDimJ = UseDimJ;
				_impl.MaxIteration = MaxIteration;
				_impl.InnerIteration = InnerIteration;
				_impl.Method = Method;
				MatrixCalculatorCore.AssignValues(_a, _source);
				_set_uvt(true);
			}
			private int Store(int result)
			{
				// Copies the inner iteration result out so that callers of this wrapper can read
				// it.
				IterationResult = _impl.IterationResult;
				return result;
			}
			private Func<int> Wrap(Func<int> function)
			{
				// Load is deferred until the returned function runs, so the source is read at that
				// moment rather than when the function was built.
				return () => { Load(); return Store(function()); };
			}

			public override Func<int> SvdExtendedJacobiMethod() { return Wrap(_impl.SvdExtendedJacobiMethod()); }
			public override Func<int> SvdQRsMethod() { return Wrap(_impl.SvdQRsMethod()); }
			/// <summary>
			/// The methods that return an int run at once, so they load and store right away
			/// instead of wrapping.
			/// </summary>
			public override int SvdExtendedQRMethod() { Load(); return Store(_impl.SvdExtendedQRMethod()); }
			public override int QRDecomposition() { Load(); return Store(_impl.QRDecomposition()); }
			public override int LQDecomposition() { Load(); return Store(_impl.LQDecomposition()); }
			public override int UpperDoubleDiagonalDecomposition() { Load(); return Store(_impl.UpperDoubleDiagonalDecomposition()); }
			public override Func<int> GeneralInverseTranspose() { return Wrap(_impl.GeneralInverseTranspose()); }

			/// <summary>
			/// <paramref name="source"/> を分解し、対角化された行列を <paramref name="target"/> に格納する関数を返します。
			/// </summary>
			public Func<int> AssignSourceFunction(IEditableMatrix<T> target, ITensor<T> source)
			{
				return AssignFunction(target, source, _a);
			}
			/// <summary>
			/// <paramref name="source"/> を分解し、左の直交行列 U を <paramref name="target"/> に格納する関数を返します。
			/// </summary>
			public Func<int> GetLeftU(IEditableMatrix<T> target, ITensor<T> source)
			{
				return AssignFunction(target, source, _u);
			}
			/// <summary>
			/// <paramref name="source"/> を分解し、右の直交行列 Vt を <paramref name="target"/> に格納する関数を返します。
			/// </summary>
			public Func<int> GetRightVt(IEditableMatrix<T> target, ITensor<T> source)
			{
				return AssignFunction(target, source, _vt);
			}
			private Func<int> AssignFunction(IEditableMatrix<T> target, ITensor<T> source, IMatrix<T> result)
			{
				Checker.ArgumentNotNull(target);
				// Each of D, U and Vt fills its own cache, so each runs the decomposition on the
				// current values of the source.
				return () =>
				{
					// SingularValueDecomposition returns a function, and it is invoked
					// immediately; only afterwards is the chosen work matrix (A, U or Vt) copied
					// to target.
					var rank = SingularValueDecomposition()();
					MatrixCalculatorCore.AssignValues(target, result);
					return rank;
				};
			}
		}
	}
}
