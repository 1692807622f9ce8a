using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
	/// <summary>
	/// 行列の数値演算。
	/// 型引数は、自分自身(i×j)、転置(j×i)、i×i、j×j、i×1、j×1、1×i、1×j、1×1 の行列の型、要素の型、i、j、1 の次元の型。
	/// </summary>
	public interface INumericalMatrix<TMIJ, TMJI, TMII, TMJJ, TMI_, TMJ_, TM_I, TM_J, TM__, T, TDI, TDJ, TD_>
		: IMatrix<T>, ITensor<T>, INumbers<TMIJ, T>
		where TMIJ : INumbers<TMIJ, T>
	{
		/// <summary>
		/// 転置行列。
		/// </summary>
		/// <param name="hermitian">共役も取るなら true</param>
		TMJI Transpose(bool hermitian);

		/// <summary>
		/// 逆行列 (正方でない行列では一般逆行列)。
		/// </summary>
		TMJI Inverse(MatrixInverseMethod? method, T epshilon);

		/// <summary>
		/// 行列の積。value は j×k の行列、結果は i×k の行列。
		/// </summary>
		TMIK MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>(TMJK value);
	}

	/// <summary>
	/// 正方行列の数値演算。
	/// 型引数は、自分自身、列ベクトル、行ベクトル、スカラーの型、要素の型、次元の型、1 の次元の型。
	/// </summary>
	public interface ISquareMatrix<TM, TV, TVT, TS, T, TD, TD_>
		: INumericalMatrix<TM, TM, TM, TM, TV, TV, TVT, TVT, TS, T, TD, TD, TD_>
		where TM : INumbers<TM, T>
	{
		/// <summary>
		/// 行列式。
		/// </summary>
		TS Determinant();

		/// <summary>
		/// 行列のべき乗。
		/// </summary>
		TM MatrixPowered(int power);
	}

	/// <summary>
	/// 列ベクトル(n×1)の数値演算。
	/// 型引数は、自分自身、転置(行ベクトル)、n×n 行列、スカラーの型、要素の型、n の次元の型、1 の次元の型。
	/// </summary>
	public interface IVectorMatrix<TV, TVT, TSQ, TS, T, TD, TD_>
		: INumericalMatrix<TV, TVT, TSQ, TS, TV, TS, TVT, TS, TS, T, TD, TD_, TD_>
		where TV : INumbers<TV, T>
	{
		/// <summary>
		/// 要素を対角に並べた正方行列。
		/// </summary>
		TSQ Diagonal();
	}

	/// <summary>
	/// 行ベクトル(1×n)の数値演算。
	/// 型引数は、自分自身、転置(列ベクトル)、n×n 行列、スカラーの型、要素の型、n の次元の型、1 の次元の型。
	/// </summary>
	public interface IVecTrsMatrix<TVT, TV, TSQ, TS, T, TD, TD_>
		: INumericalMatrix<TVT, TV, TS, TSQ, TS, TV, TS, TVT, TS, T, TD_, TD, TD_>
		where TVT : INumbers<TVT, T>
	{
		/// <summary>
		/// 要素を対角に並べた正方行列。
		/// </summary>
		TSQ Diagonal();
	}

	/// <summary>
	/// スカラー(1×1 行列)の数値演算。
	/// 9 つの行列の型引数は、いずれもスカラー自身の型(INumericalMatrix の各位置に当たる)。
	/// </summary>
	public interface IScalarSquare<T, TMIJ, TMJI, TMII, TMJJ, TMI_, TMJ_, TM_I, TM_J, TM__>
		: ISquareMatrix<TMIJ, TMIJ, TMIJ, TMIJ, T, Dimension.One, Dimension.One>,
		  IVectorMatrix<TMIJ, TMIJ, TMIJ, TMIJ, T, Dimension.One, Dimension.One>,
		  IVecTrsMatrix<TMIJ, TMIJ, TMIJ, TMIJ, T, Dimension.One, Dimension.One>
		where TMIJ : INumbers<TMIJ, T>
	{
	}
}
