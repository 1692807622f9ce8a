namespace PelsaVan.Numerics.Matrixes
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using PelsaVan.Collections.Generic;
	using PelsaVan.Numerics._Dimensions;
	using dbl = System.Double;

	/// <summary>
	/// 3次元数ベクトルを定義します。
	/// </summary>
	[Serializable]
	public struct SpatialVector
		: IVector<dbl>
		, ITensor<dbl>
		, INumbers<SpatialVector, dbl>
		, INumericalMatrix<SpatialVector, SpatialVector, SpatialScalar, SpatialMatrix, SpatialScalar, SpatialVector, SpatialScalar, SpatialVector, SpatialScalar, dbl, _1, _3, _1>
		, INumericalMatrix<SpatialVector, SpatialVector, SpatialMatrix, SpatialScalar, SpatialVector, SpatialScalar, SpatialVector, SpatialScalar, SpatialScalar, dbl, _3, _1, _1>
		, IComparable<SpatialVector>
		, IEquatable<SpatialVector>
	{

		#region コンストラクタ・フィールド

		private double _x;
		private double _y;
		private double _z;

		/// <summary>
		/// ゼロ要素しか持たない SpatialVector を表す定数です。 このフィールドは読み取り専用です。
		/// </summary>
		public static SpatialVector Zero
		{
			get { return new SpatialVector(0, 0, 0); }
		}

		/// <summary>
		/// NaN 要素しか持たない SpatialVector を表す定数です。 このフィールドは読み取り専用です。
		/// </summary>
		public static SpatialVector NaN
		{
			get { return new SpatialVector(double.NaN, double.NaN, double.NaN); }
		}

		/// <summary>
		/// ベクトルがどれかひとつでも数値でない場合に true を取得します。
		/// </summary>
		public bool IsNaN
		{
			get { return double.IsNaN(this.X) || double.IsNaN(this.Y) || double.IsNaN(this.Z); }
		}

		/// <summary>
		/// X座標。
		/// </summary>
		public double X
		{
			get { return this._x; }
		}

		/// <summary>
		/// Y座標。
		/// </summary>
		public double Y
		{
			get { return this._y; }
		}

		/// <summary>
		/// Z座標。
		/// </summary>
		public double Z
		{
			get { return this._z; }
		}

		/// <summary>
		/// 直交座標軸に対応するベクトル成分を取得します。
		/// </summary>
		/// <param name="index">直交座標軸。</param>
		public double this[SpatialIndex index]
		{
			get { return this[(int)index]; }
		}

		/// <summary>
		/// 直交座標軸に対応するベクトル成分を取得します。
		/// </summary>
		/// <param name="index">直交座標軸。</param>
		public double this[int index]
		{
			get
			{
				// Any integer selects an axis by |index| mod 3. For example, 4 → Y and -5 → Z, so
				// there is never an index exception.
				switch (Math.Abs(index) % 3)
				{
					case 2: return this.Z;
					case 1: return this.Y;
					default:
					case 0: return this.X;
				}
			}
		}

		/// <summary>
		/// 指定した実数で、SpatialVector の新しいインスタンスを初期化します。
		/// </summary>
		public SpatialVector(double x, double y, double z)
		{
			this._x = x;
			this._y = y;
			this._z = z;
		}

		/// <summary>
		/// この SpatialVector のハッシュ コードを返します。
		/// </summary>
		/// <returns>
		/// この SpatialVector のハッシュ コードを表す符号付き整数。
		/// </returns>
		public override int GetHashCode()
		{
			// Equal vectors always give equal hashes, since each component hash depends only on
			// its value.
			return this.X.GetHashCode() | this.Y.GetHashCode() | this.Z.GetHashCode();
		}

		/// <summary>
		/// この座標と指定したオブジェクトが等しいかどうかを示す値を返します。
		/// </summary>
		/// <param name="obj">このインスタンスと比較するオブジェクト。</param>
		/// <returns>
		/// この座標が等しい場合は true。それ以外の場合は false。
		/// </returns>
		public override bool Equals(object obj)
		{
			if (!(obj is SpatialVector)) { return false; }
			return this.Equals((SpatialVector)obj);
		}

		/// <summary>
		/// この座標と指定した座標が等しいかどうかを示す値を返します。
		/// </summary>
		/// <param name="other">このインスタンスと比較するオブジェクト。</param>
		/// <returns>
		/// この座標が等しい場合は true。それ以外の場合は false。
		/// </returns>
		public bool Equals(SpatialVector other)
		{
			// This uses double ==, so 0.0 and -0.0 are equal and a vector containing NaN is never
			// equal to anything, including itself.
			return other.X == this.X && other.Y == this.Y && other.Z == this._z;
		}

		/// <summary>
		/// この座標をほかのものと相対的に並び替えます。
		/// </summary>
		/// <param name="other">このインスタンスと比較するオブジェクト。</param>
		public int CompareTo(SpatialVector other)
		{
			if (this.Equals(other)) { return 0; }

			// Unequal vectors are ordered by length. Ties in length are ordered by X, then Y, then
			// Z.
			int c = this.Abs().CompareTo(other.Abs());
			if (c != 0) { return c; }
			c = this.X.CompareTo(other.X);
			if (c != 0) { return c; }
			c = this.Y.CompareTo(other.Y);
			if (c != 0) { return c; }
			return this.Z.CompareTo(other.Z);
		}

		/// <summary>
		/// 2 つの座標が等しいかどうかを判断します。
		/// </summary>
		public static bool operator ==(SpatialVector left, SpatialVector right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// 2 つの座標のそれぞれが等しくないかどうかを判断します。
		/// </summary>
		public static bool operator !=(SpatialVector left, SpatialVector right)
		{
			return !left.Equals(right);
		}

		/// <summary>
		/// SpatialVector のインスタンスを表します。
		/// </summary>
		/// <param name="value">SpatialVector のインスタンス。</param>
		/// <returns>解決された SpatialVector。</returns>
		public static SpatialVector operator +(SpatialVector value)
		{
			return value;
		}

		/// <summary>
		/// SpatialVector の座標を否定します。
		/// </summary>
		/// <param name="value">値を反転する SpatialVector。</param>
		/// <returns>座標が否定された SpatialVector。</returns>
		public static SpatialVector operator -(SpatialVector value)
		{
			return value.ToMinus();
		}

		/// <summary>
		/// 2 つの SpatialVector の和であるベクトルを生成し、この生成向量を返します。
		/// </summary>
		/// <param name="left">左側の項が含まれるベクトル。</param>
		/// <param name="right">右側の項が含まれるベクトル。</param>
		/// <returns>2 つのベクトルの和である SpatialVector。</returns>
		public static SpatialVector operator +(SpatialVector left, SpatialVector right)
		{
			return left.Add(right);
		}

		/// <summary>
		/// 1 つの SpatialVector のもう 1 つの差である座標を取得し、この差座標を返します。
		/// </summary>
		/// <param name="left">左側の項が含まれるベクトル。</param>
		/// <param name="right">右側の項が含まれるベクトル。</param>
		/// <returns>1 つのベクトルの別のベクトルに対する差である SpatialVector。</returns>
		public static SpatialVector operator -(SpatialVector left, SpatialVector right)
		{
			return left.Add(right.ToMinus());
		}

		/// <summary>
		/// 2 つの SpatialVector の積を計算します。
		/// </summary>
		/// <returns>2 つのベクトルの積である SpatialVector。</returns>
		public static SpatialVector operator *(SpatialVector left, SpatialVector right)
		{
			return left.Multiply(right);
		}

		/// <summary>
		/// 2 つの SpatialVector の成分コードの比を計算します。
		/// </summary>
		/// <param name="left">左側の項が含まれる SpatialVector。</param>
		/// <param name="right">右側の項が含まれる SpatialVector。</param>
		/// <returns>2 つの SpatialVector の成分の比を含みます。</returns>
		public static SpatialVector operator /(SpatialVector left, SpatialVector right)
		{
			// This is component-wise division through the reciprocal, so a zero component in right
			// yields an infinity or NaN rather than an exception.
			return left.Multiply(1 / right);
		}

		/// <summary>
		/// 2 つの SpatialVector の積を計算します。
		/// </summary>
		/// <returns>2 つのベクトルの積である SpatialVector。</returns>
		public static SpatialVector operator *(double left, SpatialVector right)
		{
			return right.Multiply(left);
		}

		/// <summary>
		/// 実数と SpatialVector の成分の比を計算します。
		/// </summary>
		/// <param name="left">左側の項が含まれる実数。</param>
		/// <param name="right">右側の項が含まれる SpatialVector。</param>
		/// <returns>実数と SpatialVector の成分の比を含みます。</returns>
		public static SpatialVector operator /(double left, SpatialVector right)
		{
			// Each component divides the scalar, e.g. 6 / (1,2,3) = (6,3,2).
			return new SpatialVector(left / right.X, left / right.Y, left / right.Z);
		}

		/// <summary>
		/// 2 つの SpatialVector の積を計算します。
		/// </summary>
		/// <returns>2 つのベクトルの積である SpatialVector。</returns>
		public static SpatialVector operator *(SpatialVector left, double right)
		{
			return left.Multiply(right);
		}

		/// <summary>
		/// SpatialVector の成分と実数の比を計算します。
		/// </summary>
		/// <param name="left">左側の項が含まれる SpatialVector。</param>
		/// <param name="right">右側の項が含まれる実数。</param>
		/// <returns>SpatialVector の成分と実数の比を含みます。</returns>
		public static SpatialVector operator /(SpatialVector left, double right)
		{
			// Multiplying by 1/right means right = 0 produces infinities, or NaN for zero
			// components.
			return left.Multiply(1 / right);
		}

		/// <summary>
		/// 2つの SpatialVector の内積を計算する。
		/// </summary>
		/// <param name="left">左項。</param>
		/// <param name="right">右項。</param>
		/// <returns>2つのベクトルの内積。</returns>
		public static double operator &(SpatialVector left, SpatialVector right)
		{
			return left.InnerProduct(right);
		}

		/// <summary>
		/// 2つの SpatialVector の外積を計算する。
		/// </summary>
		/// <param name="left">左項。</param>
		/// <param name="right">右項。</param>
		/// <returns>2つのベクトルの外積。</returns>
		public static SpatialVector operator ^(SpatialVector left, SpatialVector right)
		{
			return left.ExteriorProduct(right);
		}

		/// <summary>
		/// 2つの SpatialVector のテンソル積を計算する。
		/// </summary>
		/// <param name="left">左項。</param>
		/// <param name="right">右項。</param>
		/// <returns>2つのベクトルのテンソル積。</returns>
		public static SpatialMatrix operator |(SpatialVector left, SpatialVector right)
		{
			return left.MatrixProduct(right);
		}

		#endregion

		#region 算術

		/// <summary>
		/// ベクトルの大きさを取得する。
		/// </summary>
		/// <returns>ベクトルの大きさ。</returns>
		public double Abs()
		{
			return Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z);
		}

		/// <summary>
		/// 2つの SpatialVector の和であるベクトルを生成する。
		/// </summary>
		/// <param name="value">加算するベクトル。</param>
		/// <returns>2つのベクトルの和であるベクトル。</returns>
		public SpatialVector Add(SpatialVector value)
		{
			return new SpatialVector(this.X + value.X, this.Y + value.Y, this.Z + value.Z);
		}

		/// <summary>
		/// 2つの SpatialVector の差であるベクトルを生成する。
		/// </summary>
		/// <param name="value">減算するベクトル。</param>
		/// <returns>2つのベクトルの差であるベクトル。</returns>
		public SpatialVector Substruct(SpatialVector value)
		{
			return new SpatialVector(this.X - value.X, this.Y - value.Y, this.Z - value.Z);
		}

		/// <summary>
		/// 2つの SpatialVector の積であるベクトルを生成する。
		/// </summary>
		/// <param name="value">乗算するベクトル。</param>
		/// <returns>2つのベクトルの積であるベクトル。</returns>
		public SpatialVector Multiply(SpatialVector value)
		{
			return new SpatialVector(this.X * value.X, this.Y * value.Y, this.Z * value.Z);
		}

		/// <summary>
		/// 要素の符号を反転させたベクトルを生成する。
		/// </summary>
		/// <returns>各座標値の符号を反転させたベクトル。</returns>
		public SpatialVector ToMinus()
		{
			return new SpatialVector(-this.X, -this.Y, -this.Z);
		}

		/// <summary>
		/// ベクトルの実数倍である空間ベクトルを生成する。
		/// </summary>
		/// <param name="value">乗算する実数。</param>
		/// <returns>ベクトルの実数倍であるベクトル。</returns>
		public SpatialVector Multiply(double value)
		{
			return new SpatialVector(this.X * value, this.Y * value, this.Z * value);
		}

		/// <summary>
		/// 2つの SpatialVector の内積を計算する。
		/// </summary>
		/// <param name="value">乗算するベクトル。</param>
		/// <returns>2つのベクトルの内積。</returns>
		public double InnerProduct(SpatialVector value)
		{
			return this.X * value.X + this.Y * value.Y + this.Z * value.Z;
		}

		/// <summary>
		/// 2つの SpatialVector の外積を計算する。
		/// </summary>
		/// <param name="value">乗算するベクトル。</param>
		/// <returns>2つのベクトルの外積。</returns>
		public SpatialVector ExteriorProduct(SpatialVector value)
		{
			return new SpatialVector(this.Y * value.Z - this.Z * value.Y, this.Z * value.X - this.X * value.Z, this.X * value.Y - this.Y * value.X);
		}

		/// <summary>
		/// 2つの SpatialVector のテンソル積を計算する。
		/// </summary>
		/// <param name="value">乗算する3次元ベクトル。</param>
		/// <returns>2つの3次元ベクトルのテンソル積。</returns>
		public SpatialMatrix MatrixProduct(SpatialVector value)
		{
			// Row k of the matrix is component k times value, so entry (i,j) = this[i]·value[j].
			return new SpatialMatrix(this.X * value, this.Y * value, this.Z * value);
		}

		/// <summary>
		/// ベクトルを対角成分にもつ空間行列を生成する。
		/// </summary>
		/// <returns>対角成分にベクトルの成分を持つ空間行列。</returns>
		public SpatialMatrix Diagonal()
		{
			return new SpatialMatrix
			(
				this.X, 0.0, 0.0,
				0.0, this.Y, 0.0,
				0.0, 0.0, this.Z
			);
		}

		/// <summary>
		/// このベクトルに行列の各行ベクトルを乗算する。
		/// </summary>
		/// <param name="value">乗算する3次正方行列。</param>
		/// <returns>3次元ベクトルの3次正方行列に対する乗算。</returns>
		public SpatialVector MultiplyMatrix(SpatialMatrix value)
		{
			// Each component is the inner product with one row of the matrix, i.e. matrix × this
			// when this is a column.
			return new SpatialVector(this & value.X, this & value.Y, this & value.Z);
		}

		#endregion

		#region 図形

		/// <summary>
		/// 直線の方向の <see cref="SpatialAngle"/> を取得する。
		/// </summary>
		public SpatialAngle DirectionAngle
		{
			get
			{
				// This is the azimuth in the xy plane, from -π to π. The second angle is elevation
				// from that plane, from -π/2 to π/2. Example: (1,1,0) gives π/4 and 0.
				double xy = Math.Atan2(this.Y, this.X);
				double zy = Math.Atan2(this.Z, Math.Sqrt(this.Y * this.Y + this.X * this.X));
				// The third angle is always 0, because a direction alone fixes no roll.
				var a = new SpatialAngle(xy, zy, 0);
				return a;
			}
		}

		/// <summary>
		/// 直線に対する点の方向ベクトルを得る。
		/// </summary>
		/// <param name="basePoint">直線点。</param>
		/// <param name="direction">直線方向。</param>
		/// <returns>点から直線に下ろした垂直方向のベクトル。</returns>
		public SpatialVector DirectionToLine(SpatialVector basePoint, SpatialVector direction)
		{
			// The result is the component of basePoint - this perpendicular to direction, i.e. the
			// vector from this point to the nearest point on the line. Example: this = (0,1,0),
			// base = (0,0,0), direction = (1,0,0) gives (0,-1,0). A zero direction divides 0 by 0
			// and gives NaN.
			SpatialVector originPoint = basePoint - this;
			SpatialVector proj = direction * (originPoint & direction) / (direction & direction);
			SpatialVector orthValue = originPoint - proj;

			return orthValue;
		}

		/// <summary>
		/// 与ベクトルとの角度を得る。
		/// </summary>
		/// <param name="direction">方向。</param>
		public double AngleBetween(SpatialVector direction)
		{
			// Both squared lengths are multiplied before one square root. A zero vector makes the
			// quotient 0/0 and the angle NaN. The result is in radians, from 0 to π.
			double l = (direction & direction) * (this & this);
			var theta = Math.Acos((this & direction) / Math.Sqrt(l));

			return theta;
		}

		/// <summary>
		/// ベクトルの大きさを変更したコピーを生成する。
		/// </summary>
		/// <param name="value">新しい大きさ。</param>
		/// <returns>大きさが変更された同じ方向のベクトル。</returns>
		public SpatialVector ChangeLength(double value)
		{
			// The vector is scaled by value/|this|, e.g. (3,4,0) with value 10 gives (6,8,0). A
			// zero vector gives NaN components.
			var abs = this.Abs();
			var dv = this * value / abs;
			return dv;
		}

		/// <summary>
		/// ある直交成分の値を変更したコピーを生成する。
		/// </summary>
		/// <param name="axis">変更する軸。</param>
		/// <param name="value">新しい成分の値。</param>
		/// <returns>成分値が変更された新しいベクトル。</returns>
		public SpatialVector Change(SpatialIndex axis, double value)
		{
			double x = this.X, y = this.Y, z = this.Z;
			// An axis value outside X, Y and Z leaves every component unchanged.
			switch (axis)
			{
				case SpatialIndex.X: x = value; break;
				case SpatialIndex.Y: y = value; break;
				case SpatialIndex.Z: z = value; break;
			}

			return new SpatialVector(x, y, z);
		}

		#endregion

		#region 拡張宣言

		/// <summary>
		/// As a 1×3 row or a 3×1 column, the transpose is the same struct value, so nothing is
		/// swapped.
		/// </summary>
		SpatialVector INumericalMatrix<SpatialVector, SpatialVector, SpatialScalar, SpatialMatrix, SpatialScalar, SpatialVector, SpatialScalar, SpatialVector, SpatialScalar, dbl, _1, _3, _1>.Transpose(bool hermitian)
		{
			return this;
		}

		SpatialVector INumericalMatrix<SpatialVector, SpatialVector, SpatialMatrix, SpatialScalar, SpatialVector, SpatialScalar, SpatialVector, SpatialScalar, SpatialScalar, dbl, _3, _1, _1>.Transpose(bool hermitian)
		{
			return this;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		SpatialVector INumericalMatrix<SpatialVector, SpatialVector, SpatialScalar, SpatialMatrix, SpatialScalar, SpatialVector, SpatialScalar, SpatialVector, SpatialScalar, dbl, _1, _3, _1>.Inverse(MatrixInverseMethod? method, double epshilon)
		{
			throw Checker.NotSupported();
		}

		SpatialVector INumericalMatrix<SpatialVector, SpatialVector, SpatialMatrix, SpatialScalar, SpatialVector, SpatialScalar, SpatialVector, SpatialScalar, SpatialScalar, dbl, _3, _1, _1>.Inverse(MatrixInverseMethod? method, double epshilon)
		{
			throw Checker.NotSupported();
		}

		TMIK INumericalMatrix<SpatialVector, SpatialVector, SpatialScalar, SpatialMatrix, SpatialScalar, SpatialVector, SpatialScalar, SpatialVector, SpatialScalar, dbl, _1, _3, _1>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>
		(
			TMJK value
		) { throw Checker.NotSupported(); }

		TMIK INumericalMatrix<SpatialVector, SpatialVector, SpatialMatrix, SpatialScalar, SpatialVector, SpatialScalar, SpatialVector, SpatialScalar, SpatialScalar, dbl, _3, _1, _1>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>
		(
			TMJK value
		) { throw Checker.NotSupported(); }

		/// <summary>
		/// The reverse function is ignored; only calc is applied, per component.
		/// </summary>
		SpatialVector INumbers<SpatialVector, dbl>.Calculate(Func<dbl, dbl> calc, Func<dbl, dbl> reverse)
		{
			return new SpatialVector(calc(this._x), calc(this._y), calc(this._z));
		}

		SpatialVector INumbers<SpatialVector, dbl>.Calculate(SpatialVector b, Func<dbl, dbl, dbl> calc, Func<dbl, dbl, dbl> reverse)
		{
			return new SpatialVector(calc(this._x, b._x), calc(this._y, b._y), calc(this._z, b._z));
		}

		SpatialVector INumbers<SpatialVector, dbl>.Calculate(SpatialVector b, SpatialVector c, Func<dbl, dbl, dbl, dbl> calc)
		{
			return new SpatialVector(calc(this._x, b._x, c._x), calc(this._y, b._y, c._y), calc(this._z, b._z, c._z));
		}

		/// <summary>
		/// A zero component gives an infinity, following double division.
		/// </summary>
		SpatialVector INumeric<SpatialVector>.ToInverse()
		{
			return new SpatialVector(1.0 / this.X, 1.0 / this.Y, 1.0 / this.Z);
		}

		#endregion

		#region プロパティ宣言

		/// <summary>
		/// テンソル次数の列挙型を取得する。
		/// </summary>
		TensorTypes IDimension.Type
		{
			// The vector reports itself as a matrix type with DimI = 3 and DimJ = 1, i.e. a
			// column.
			get { return TensorTypes.Matrix; }
		}

		int IDimension.Dim
		{
			get { return 3; }
		}

		int IMatrix.DimI
		{
			get { return 3; }
		}

		int IMatrix.DimJ
		{
			get { return 1; }
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			yield return this._x;
			yield return this._y;
			yield return this._z;
		}

		IEnumerator<dbl> IEnumerable<dbl>.GetEnumerator()
		{
			yield return this._x;
			yield return this._y;
			yield return this._z;
		}

		IDimension<dbl> IKeyValueCollection<int, dbl>.Values
		{
			get { return this; }
		}

		IDimension<dbl> IKeyValueCollection<Indexes2, dbl>.Values
		{
			get { return this; }
		}

		IEnumerable<Indexes2> IKeyCollection<Indexes2>.Keys
		{
			get
			{
				yield return new Indexes2(0, 0);
				yield return new Indexes2(1, 0);
				yield return new Indexes2(2, 0);
			}
		}

		IEnumerable<int> IKeyCollection<int>.Keys
		{
			get
			{
				yield return 0;
				yield return 1;
				yield return 2;
			}
		}

		dbl IMatrix<dbl>.this[int i, int j]
		{
			// The vector is a 3×1 column and one index of the pair is expected to be 0. Taking the
			// larger one reads (i,0) or (0,j) as component i or j.
			get { return this[Math.Max(i, j)]; }
		}

		dbl IKeyValueCollection<Indexes2, dbl>.this[Indexes2 index]
		{
			get { return this[Math.Max(index.I, index.J)]; }
		}

		SpatialVector INumeric<SpatialVector>.Cast
		{
			get { return this; }
		}

		dbl ITensor<dbl>.this[IIndexes indexes]
		{
			get
			{
				int index = 0;
				// A null or zero-length index selects X.
				if (indexes != null && 0 < indexes.Dim)
				{
					index = indexes[0];
				}
				return this[index];
			}
		}

		int ITensor.TensorRank
		{
			get { return 1; }
		}

		int ITensor.TensorDim(int rank)
		{
			// Rank 0 has extent 3 and any other rank has extent 1, matching the 3×1 shape given by
			// DimI and DimJ.
			return rank == 0 ? 3 : 1;
		}

		#endregion

		#region 静的メソッド

		/// <summary>
		/// 2線分が境界ボックスと共通部分を持つか判定する。
		/// </summary>
		/// <param name="a1x">第1線分の第1終点x座標。</param>
		/// <param name="a1y">第1線分の第1終点y座標。</param>
		/// <param name="a2x">第1線分の第2終点x座標。</param>
		/// <param name="a2y">第1線分の第2終点y座標。</param>
		/// <param name="b1x">第2線分の第1終点x座標。</param>
		/// <param name="b1y">第2線分の第1終点y座標。</param>
		/// <param name="b2x">第2線分の第2終点x座標。</param>
		/// <param name="b2y">第2線分の第2終点y座標。</param>
		/// <param name="thresould">図形の秤に与える許容誤差。</param>
		public static int CrossCheckLimitedAll(dbl a1x, dbl a1y, dbl a2x, dbl a2y, dbl b1x, dbl b1y, dbl b2x, dbl b2y, dbl thresould = 0.0)
		{
			dbl
				ax, ay;
			ToLimitedVector(out ax, a2x, a1x, out ay, a2y, a1y);
			dbl
				b1ax, b1ay;
			ToLimitedVector(out b1ax, b1x, a1x, out b1ay, b1y, a1y);
			dbl
				b2ax, b2ay;
			ToLimitedVector(out b2ax, b2x, a1x, out b2ay, b2y, a1y);

			// This is the same side test as CrossCheckLimitedB12. Only when b's ends straddle line
			// a (r < 0) does the second test below decide.
			dbl ia = (ax * b1ay - ay * b1ax) * (ax * b2ay - ay * b2ax);
			var r = Math.Abs(ia) < thresould ? 0 : ia.CompareTo(0);
			if (r >= 0) { return r; }

			dbl
				bx, by;
			// Only reached when b1 and b2 straddle line a. The product below checks a1 against a2
			// as seen from segment b. Here the sign is tested against the tolerance itself, not
			// its magnitude.
			ToLimitedVector(out bx, b1x, b2x, out by, b1y, b2y);
			dbl
				cx, cy;
			ToLimitedVector(out cx, b1x, a2x, out cy, b1y, a2y);

			// With tolerance 0, a result of -1 means both segments straddle each other.
			r = ((bx * b1ay - by * b1ax) * (bx * cy - by * cx)).CompareTo(thresould);
			return r;
		}

		/// <summary>
		/// 2線分が境界ボックスと共通部分を持つか判定する。
		/// </summary>
		/// <param name="a1x">第1線分の第1終点x座標。</param>
		/// <param name="a1y">第1線分の第1終点y座標。</param>
		/// <param name="a2x">第1線分の第2終点x座標。</param>
		/// <param name="a2y">第1線分の第2終点y座標。</param>
		/// <param name="b1x">第2線分の第1終点x座標。</param>
		/// <param name="b1y">第2線分の第1終点y座標。</param>
		/// <param name="b2x">第2線分の第2終点x座標。</param>
		/// <param name="b2y">第2線分の第2終点y座標。</param>
		/// <param name="thresould">図形の秤に与える許容誤差。</param>
		public static int CrossCheckLimitedB12(dbl a1x, dbl a1y, dbl a2x, dbl a2y, dbl b1x, dbl b1y, dbl b2x, dbl b2y, dbl thresould = 0.0)
		{
			dbl
				ax, ay;
			ToLimitedVector(out ax, a2x, a1x, out ay, a2y, a1y);
			dbl
				b1ax, b1ay;
			ToLimitedVector(out b1ax, b1x, a1x, out b1ay, b1y, a1y);
			dbl
				b2ax, b2ay;
			ToLimitedVector(out b2ax, b2x, a1x, out b2ay, b2y, a1y);

			// Each factor is a cross product of a with an end of b taken from a1. A negative
			// product means b1 and b2 lie on opposite sides of line a, a positive one the same
			// side, and 0 that an end touches the line. Example: a = (0,0)-(2,0), b = (1,-1)-(1,1)
			// gives (-2)(2) = -4, so the result is -1.
			dbl ia = (ax * b1ay - ay * b1ax) * (ax * b2ay - ay * b2ax);
			var r = Math.Abs(ia) < thresould ? 0 : ia.CompareTo(0);
			return r;
		}

		/// <summary>
		/// 2線分が境界ボックスと共通部分を持つか判定する。
		/// </summary>
		/// <param name="a1x">第1線分の第1終点x座標。</param>
		/// <param name="a1y">第1線分の第1終点y座標。</param>
		/// <param name="a2x">第1線分の第2終点x座標。</param>
		/// <param name="a2y">第1線分の第2終点y座標。</param>
		/// <param name="b1x">第2線分の第1終点x座標。</param>
		/// <param name="b1y">第2線分の第1終点y座標。</param>
		/// <param name="b2x">第2線分の第2終点x座標。</param>
		/// <param name="b2y">第2線分の第2終点y座標。</param>
		/// <param name="thresould">図形の秤に与える許容誤差。</param>
		public static int CrossCheckLimitedA1B12(dbl a1x, dbl a1y, dbl a2x, dbl a2y, dbl b1x, dbl b1y, dbl b2x, dbl b2y, dbl thresould = 0.0)
		{
			dbl
				ax, ay;
			ToLimitedVector(out ax, a2x, a1x, out ay, a2y, a1y);
			dbl
				b1ax, b1ay;
			ToLimitedVector(out b1ax, b1x, a1x, out b1ay, b1y, a1y);
			dbl
				b2ax, b2ay;
			ToLimitedVector(out b2ax, b2x, a1x, out b2ay, b2y, a1y);

			// The two cross products are kept apart because each is reused below to test a1 and a2
			// against b.
			dbl ia1 = ax * b1ay - ay * b1ax;
			dbl ia2 = ax * b2ay - ay * b2ax;
			dbl ix = ia1 * ia2;
			var r = Math.Abs(ix) < thresould ? 0 : ix.CompareTo(0);
			if (r >= 0) { return r; }

			dbl
				bx, by;
			bool limited = ToLimitedVector(out bx, b1x, b2x, out by, b1y, b2y);
			// Only reached after b straddles line a. This tests on which side of b's direction a1
			// lies, relative to where b1 sits.
			dbl jb = (bx * b1ay - by * b1ax) * ia1;

			r = Math.Abs(jb) < thresould ? 0 : jb.CompareTo(0);
			// A near-zero answer is refined with the b2 end only when b had an infinite
			// coordinate. For finite segments, 0 is returned as is.
			if (r == 0)
			{
				if (limited)
				{
					dbl wb = -(bx * b2ay - by * b2ax) * ia2;
					r = Math.Abs(wb) < thresould ? 0 : wb.CompareTo(0);
				}
			}

			return r;
		}

		/// <summary>
		/// 点が線分に対してどちら側にあるか判定する。
		/// </summary>
		/// <param name="a1x">線分の第1終点x座標。</param>
		/// <param name="a1y">線分の第1終点y座標。</param>
		/// <param name="a2x">線分の第2終点x座標。</param>
		/// <param name="a2y">線分の第2終点y座標。</param>
		/// <param name="bx">点のx座標。</param>
		/// <param name="by">点のy座標。</param>
		/// <param name="thresould">図形の秤に与える許容誤差。</param>
		public static int CrossCheckPlace(dbl a1x, dbl a1y, dbl a2x, dbl a2y, dbl bx, dbl by, dbl thresould = 0.0)
		{
			dbl
				ax, ay;
			// The vector a2 - a1 is crossed with b - a1. A positive result means the point is on
			// the counter-clockwise side of a1→a2. Example: a1 = (0,0), a2 = (1,0), b = (0,1)
			// gives 1·1 - 0·0 = 1.
			ToLimitedVector(out ax, a2x, a1x, out ay, a2y, a1y);
			dbl
				b1ax, b1ay;
			ToLimitedVector(out b1ax, bx, a1x, out b1ay, by, a1y);

			dbl ix = ax * b1ay - ay * b1ax;
			// A magnitude below the tolerance counts as on the line (0). With the default
			// tolerance of 0, only an exact zero does.
			var r = Math.Abs(ix) < thresould ? 0 : ix.CompareTo(0);

			return r;
		}

		/// <summary>
		/// 境界座標ペアを線形の傾きまで有限化する。
		/// </summary>
		/// <param name="vx">第1座標に対する傾き。</param>
		/// <param name="dx">終点の第1座標。</param>
		/// <param name="ox">原点の第1座標。</param>
		/// <param name="vy">第2座標に対する傾き。</param>
		/// <param name="dy">終点の第2座標。</param>
		/// <param name="oy">原点の第2座標。</param>
		/// <returns>無限成分が含まれた場合に true。</returns>
		public static bool ToLimitedVector(out dbl vx, dbl dx, dbl ox, out dbl vy, dbl dy, dbl oy)
		{
			// Any NaN coordinate is rejected before the arithmetic, so the crossing tests never
			// receive a NaN difference that would compare as neither side.
			Checker.ArgumentTrue(!double.IsNaN(dx));
			Checker.ArgumentTrue(!double.IsNaN(dy));
			Checker.ArgumentTrue(!double.IsNaN(ox));
			Checker.ArgumentTrue(!double.IsNaN(oy));

			// If any of the four coordinates is infinite, all four are replaced by their
			// direction: plus or minus 1 for infinities and 0 for finite values. The result is
			// then a direction, not a length.
			bool limited = double.IsInfinity(dx) || double.IsInfinity(dy) || double.IsInfinity(ox) || double.IsInfinity(oy);
			if (limited)
			{
				DivideByInfinity(ref dx);
				DivideByInfinity(ref dy);
				DivideByInfinity(ref ox);
				DivideByInfinity(ref oy);
			}

			// Example: dx = +∞, ox = 5, dy = 3, oy = 2 gives (1, 0, 0, 0), so vx = 1 and vy = 0, a
			// unit step along +x. With all four finite, vx = dx - ox and vy = dy - oy as usual.
			vx = dx - ox;
			vy = dy - oy;
			// True means the pair held an infinity and the returned vector is only a direction.
			// CrossCheckLimitedA1B12 uses this to decide whether the second end test applies.
			return limited;
		}

		/// <summary>
		/// 無限小数値を規格化する。
		/// </summary>
		/// <param name="x">非規格化状態の値。</param>
		private static void DivideByInfinity(ref dbl x)
		{
			// Finite values become 0 here, so only the signs of infinities survive. This is only
			// correct because the caller rewrites all four coordinates together.
			if (double.IsPositiveInfinity(x)) { x = 1.0; }
			else if (double.IsNegativeInfinity(x)) { x = -1.0; }
			else { x = 0.0; }
		}

		#endregion
	}
}
