using System;

namespace PelsaVan.Numerics.Matrixes
{
	/// <summary>
	/// 逆行列の求め方。
	/// LUDecomposition のビットが算法を選び、残りのビットは選択肢。
	/// </summary>
	[Flags]
	public enum MatrixInverseMethod
	{
		/// <summary>
		/// 特異値分解による一般逆行列。
		/// </summary>
		GeneralInverse = 0x00,
		/// <summary>
		/// ガウス・ジョルダン法(掃き出し法)。
		/// </summary>
		GaussJordan = 0x01,
		/// <summary>
		/// ガウスの消去法。
		/// </summary>
		GaussElimination = 0x02,
		/// <summary>
		/// LU分解。算法のマスクでもある。
		/// </summary>
		LUDecomposition = GaussJordan | GaussElimination,
		/// <summary>
		/// ピボットを正方行列の範囲で選ぶ。
		/// </summary>
		PivotSquare = 0x04,
		/// <summary>
		/// 元の行列を書き換えてもよい。
		/// </summary>
		AllowBaseChange = 0x08,
	}

	/// <summary>
	/// 特異値分解の求め方。
	/// QRShiftMethod のビットが算法を選び、残りのビットは選択肢。
	/// </summary>
	[Flags]
	public enum SingularValueDecompositionMethod
	{
		/// <summary>
		/// 拡張QR法。
		/// </summary>
		ExtendedQRMethod = 0x00,
		/// <summary>
		/// 拡張ヤコビ法。
		/// </summary>
		ExtendedJacobiMethod = 0x01,
		/// <summary>
		/// 直交qd法。
		/// </summary>
		OrthogonalQuotientDifferenceMethod = 0x02,
		/// <summary>
		/// シフト付きQR法。算法のマスクでもある。
		/// </summary>
		QRShiftMethod = ExtendedJacobiMethod | OrthogonalQuotientDifferenceMethod,
		/// <summary>
		/// 階数を調べる。
		/// </summary>
		CheckRank = 0x04,
		/// <summary>
		/// 固有値(特異値)を正にそろえる。
		/// </summary>
		PositiveEigen = 0x08,
		/// <summary>
		/// 固有値(特異値)を降順に並べる。
		/// </summary>
		SortEigen = 0x10,
		/// <summary>
		/// 十分小さい値をゼロにする。
		/// </summary>
		SetZero = 0x20,
		/// <summary>
		/// 反復の度に対象の階数を減らさない。
		/// </summary>
		ReduceIterationalRank = 0x40,
		/// <summary>
		/// 正方のギブンス回転を使う。
		/// </summary>
		SquareGivensRotation = 0x80,
		/// <summary>
		/// 既定値。
		/// </summary>
		Default = ExtendedQRMethod | CheckRank | PositiveEigen | SortEigen | SetZero,
	}

	/// <summary>
	/// 空間の軸。
	/// </summary>
	public enum SpatialIndex
	{
		/// <summary>X 軸</summary>
		X = 0,
		/// <summary>Y 軸</summary>
		Y = 1,
		/// <summary>Z 軸</summary>
		Z = 2,
	}
}
