/*
 * Holds an immutable triple of rotation angles, yaw, pitch and roll, with component-wise
 * arithmetic, a range fold and conversion to rotation matrices. The int indexer, the enumerators,
 * Keys and the ITensor indexer all use the order yaw, pitch, roll, while the SpatialIndex indexer
 * and Change map X to roll, Y to pitch and Z to yaw. Rotation builds one matrix per axis from the
 * cosine and sine of the angle, in radians as Math.Cos and Math.Sin take them, and joins them in
 * yaw, pitch, roll order. NaN marks an invalid value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
	/// <summary>
	/// 三次元空間での回転角を表します。
	/// </summary>
	[Serializable]
	public struct SpatialAngle :
			IVector<double>, IKeyValueCollection<int, double>, ITensor<double>
	{
		#region 等価性

		/// <summary>
		/// 指定した Object インスタンスが等しいかどうかを判断します。
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return Object.Equals(objA, objB);
		}
		/// <summary>
		/// 指定した Object インスタンスが同一のインスタンスかどうかを判断します。
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			return Object.ReferenceEquals(objA, objB);
		}
		#endregion

		#region 静的メンバ

		/// <summary>
		/// 無効な値を返します。
		/// </summary>
		public static SpatialAngle NaN { get { return new SpatialAngle(Double.NaN, Double.NaN, Double.NaN); } }

		/// <summary>
		/// この値が無効なとき、true を返します。
		/// </summary>
		public bool IsNaN { get { return Double.IsNaN(this.Yaw) || Double.IsNaN(this.Pitch) || Double.IsNaN(this.Roll); } }

		#endregion

		#region 属性

		private double _yaw;
		private double _pitch;
		private double _roll;

		/// <summary>
		/// ヨー角を取得します。
		/// </summary>
		public double Yaw { get { return this._yaw; } }
		/// <summary>
		/// ピッチ角を取得します。
		/// </summary>
		public double Pitch { get { return this._pitch; } }
		/// <summary>
		/// ロール角を取得します。
		/// </summary>
		public double Roll { get { return this._roll; } }

		/// <summary>
		/// 指定した軸の項目を取得します。 X が Roll, Y が Pitch, Z が Yaw です。
		/// </summary>
		public double this[SpatialIndex index]
		{
			get
			{
				switch (index)
				{
				case SpatialIndex.Y: return this.Pitch;
				case SpatialIndex.X: return this.Roll;
				// Any SpatialIndex other than X and Y reads Yaw.
				default: return this.Yaw;
				}
			}
		}

		/// <summary>
		/// 指定した添え字の項目を取得します。 0 が Yaw, 1 が Pitch, 2 が Roll となります。
		/// </summary>
		public double this[int index]
		{
			get
			{
				// Math.Abs then modulo 3 folds any index into 0..2, e.g. 4 reads Pitch and -2
				// reads Roll; int.MinValue makes Math.Abs throw OverflowException.
				switch (Math.Abs(index) % 3)
				{
				case 0: return this.Yaw;
				case 1: return this.Pitch;
				default: return this.Roll;
				}
			}
		}
		#endregion
	
		#region コンストラクタ
		/// <summary>
		/// <see cref="SpatialAngle" /> 構造体の新しいインスタンスを初期化します。
		/// </summary>
		public SpatialAngle(double yaw, double pitch, double roll)
			: this() { this._yaw = yaw; this._pitch = pitch; this._roll = roll; }
		#endregion
	
		#region メソッド
		public override Int32 GetHashCode()
		{
			return Yaw.GetHashCode() | Pitch.GetHashCode() | Roll.GetHashCode();
		}
		public override Boolean Equals(Object obj)
		{
			if ((obj is SpatialAngle) == false) return false;
			return Equals((SpatialAngle)(obj));
		}
		public Boolean Equals(SpatialAngle other)
		{
			// Components compare with ==, so an angle holding NaN, such as NaN itself, is not
			// equal to itself.
			return other.Yaw == Yaw && other.Pitch == Pitch && other.Roll == Roll;
		}
		public static Boolean operator ==(SpatialAngle left, SpatialAngle right)
		{
			return left.Equals(right);
		}
		public static Boolean operator !=(SpatialAngle left, SpatialAngle right)
		{
			return left.Equals(right) == false;
		}
		public static SpatialAngle operator +(SpatialAngle value)
		{
			return value;
		}
		public static SpatialAngle operator -(SpatialAngle value)
		{
			return value.ToMinus();
		}
		public static SpatialAngle operator +(SpatialAngle left, SpatialAngle right)
		{
			return left.Add(right);
		}
		public static SpatialAngle operator -(SpatialAngle left, SpatialAngle right)
		{
			return left.Add(right.ToMinus());
		}
		public static SpatialAngle operator *(double left, SpatialAngle right)
		{
			return right.Multiply(left);
		}
		public static SpatialAngle operator /(double left, SpatialAngle right)
		{
			// Each angle divides the scalar, e.g. 6 / (1,2,3) = (6,3,2).
			return new SpatialAngle(left / right.Yaw, left / right.Pitch, left / right.Roll);
		}
		public static SpatialAngle operator *(SpatialAngle left, double right)
		{
			return left.Multiply(right);
		}
		public static SpatialAngle operator /(SpatialAngle left, double right)
		{
			// Scales by the reciprocal, so dividing by 0 gives infinities, and NaN for a zero
			// component, e.g. (1,0,2)/0 = (inf,NaN,inf).
			return left.Multiply(1 / right);
		}

		public SpatialAngle Add(SpatialAngle value)
		{
			return new SpatialAngle(this.Yaw + value.Yaw, this.Pitch + value.Pitch, this.Roll + value.Roll);
		}
		public SpatialAngle Substruct(SpatialAngle value)
		{
			return new SpatialAngle(this.Yaw - value.Yaw, this.Pitch - value.Pitch, this.Roll - value.Roll);
		}
		public SpatialAngle ToMinus()
		{
			return new SpatialAngle(-this.Yaw, -this.Pitch, -this.Roll);
		}
		public SpatialAngle Multiply(double value)
		{
			return new SpatialAngle(this.Yaw * value, this.Pitch * value, this.Roll * value);
		}

		public SpatialMatrix Rotation
		{
			get
			{
				// Combined with SpatialMatrix's & operator, yaw matrix first, then pitch, then
				// roll.
				return this.RotationYawZ & this.RotationPitchY & this.RotationRollX;
			}
		}
		public SpatialMatrix RotationYawZ
		{
			get
			{
				var c = Math.Cos(this.Yaw);
				var s = Math.Sin(this.Yaw);
				// Rotation about the Z axis; a yaw of π/2 gives rows of about (0,-1,0), (1,0,0),
				// (0,0,1), turning X onto Y.
				return new SpatialMatrix(
					c, -s, 0,
					s, c, 0,
					0, 0, 1);
			}
		}
		public SpatialMatrix RotationPitchY
		{
			get
			{
				var c = Math.Cos(this.Pitch);
				var s = Math.Sin(this.Pitch);
				// Rotation about Y; the sine sits top-right, so a positive pitch turns Z toward X.
				return new SpatialMatrix(
					c, 0, s,
					0, 1, 0,
					-s, 0, c);
			}
		}
		public SpatialMatrix RotationRollX
		{
			get
			{
				var c = Math.Cos(this.Roll);
				var s = Math.Sin(this.Roll);
				// Rotation about X; a positive roll turns Y toward Z.
				return new SpatialMatrix(
					1, 0, 0,
					0, c, -s,
					0, s, c);
			}
		}

		#endregion

		#region その他

		public SpatialAngle LimitRange()
		{
			return new SpatialAngle(
				LimitRange(this.Yaw), LimitRange(this.Pitch), LimitRange(this.Roll));
		}
		/// <summary>
		/// Folds an angle by whole turns of 2π: inputs in (-π, π] come back as is, larger ones land
		/// in [-π, π), e.g. 4 becomes 4 - 2π ≈ -2.283 and 3π becomes -π.
		/// </summary>
		public static double LimitRange(double angle)
		{
			// Mirrors the angle, folds it as below and mirrors back, so -π comes out as π and -4
			// as 2π - 4 ≈ 2.283.
			if (angle <= -Math.PI)
			{
				angle = -angle;
				var n = (angle + Math.PI) / Math.PI / 2;
				angle = ((n - Math.Floor(n)) * Math.PI * 2) - Math.PI; 
				angle = -angle;
			}
			else if (angle > Math.PI)
			{
				var n = (angle + Math.PI) / Math.PI / 2;
				angle = ((n - Math.Floor(n)) * Math.PI * 2) - Math.PI;
			}
			// NaN fails both tests and is returned unchanged.
			return angle;
		}
		/// <summary>
		/// Any axis other than X, Y and Z leaves all three angles as they were.
		/// </summary>
		public SpatialAngle Change(SpatialIndex axis, double value)
		{
			var roll = (axis == SpatialIndex.X) ? value : this.Roll;
			var pitch = (axis == SpatialIndex.Y) ? value : this.Pitch;
			var yaw = (axis == SpatialIndex.Z) ? value : this.Yaw;
			var result = new SpatialAngle(yaw, pitch, roll);
			return result;
		}

		#endregion

		#region IEnumerable

		System.Collections.Generic.IEnumerator<double> System.Collections.Generic.IEnumerable<double>.GetEnumerator()
		{
			yield return this.Yaw;
			yield return this.Pitch;
			yield return this.Roll;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			yield return this.Yaw;
			yield return this.Pitch;
			yield return this.Roll;
		}

		/// <summary>
		/// Keys 0, 1, 2 match the int indexer and the enumeration order.
		/// </summary>
		IEnumerable<int> IKeyCollection<int>.Keys { get { return Enumerable.Range(0, 3); } }
		IDimension<double> IKeyValueCollection<int,double>.Values { get { return this; } }

		TensorTypes IDimension.Type { get { return TensorTypes.EditModeFixedSize; } }
		int IDimension.Dim { get { return 3; } }
		/// <summary>
		/// A null or rank-zero index reads element 0, Yaw; otherwise its first component goes
		/// through the wrapping int indexer.
		/// </summary>
		double ITensor<double>.this[IIndexes indexes] { get { var index = 0; if (indexes != null && 0 < indexes.Dim) index = indexes[0]; return this[index]; } }
		int ITensor.TensorRank { get { return 1; } }
		/// <summary>
		/// Rank 0 has length 3 and every other rank 1.
		/// </summary>
		int ITensor.TensorDim(int rank) { return (rank == 0) ? 3 : 1; }
		#endregion
	}
}
