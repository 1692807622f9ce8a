/*
 * Models a latitude/longitude pair of AngleDegree values, with north and east positive, as an
 * immutable value type. It supports equality, rounding to whole degrees, minutes or seconds, and
 * text output with hemisphere letters. The grid members scale each angle by its own factor and
 * floor it. They then either divide back to give the cell's corner or take a remainder to give the
 * cell's digits. A point counts as NaN when either angle is NaN, and ToString then yields only the
 * format's NaN symbol.
 */
namespace PelsaVan.Drawing
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using PelsaVan.Text;

	#region how to call
	//a	緯度＝N（北緯）/S（南緯）・度（Nはプラス、Sはマイナス）
	//a	経度＝E（東経）/W（西経）・度（Eはプラス、Wはマイナス）
	#endregion
	#region ToString()
	/// <summary>
	/// 緯度（南北）：ｄｄ．ｄｄｄｄｄ（Ｓ[マイナス]はＮ（北緯））　経度（東西）：ｄｄｄ．ｄｄｄｄｄ（Ｗ[マイナス]はＥ（東経））
	/// </summary>
	#endregion
	#region relative
	// http://www.csis.u-tokyo.ac.jp/manual/Calendar/IndexMapLon/IndexMapLon.html
	// http://www.stat.go.jp/data/mesh/pdf/gaiyo1.pdf
	// http://www.stat.go.jp/data/mesh/m_itiran.htm
	// http://www.stat.go.jp/data/mesh/m_tuusin.htm
	#endregion
	#region example
	//⇒N310602,E1304145
	//⇒DDM表示
	//N31 6 02,E130 41 45
	//⇒DD表示
	//N31.100556,E130.6958333
	//⇒500分の1地図情報レベル図郭
	//N31.083333,E130.666667
	//
	//國立計量研究所↓
	//⇒N360656,E1401832
	//⇒DDM
	//N36 06 56,E140 18 32
	//⇒DD
	//N36.115556,E140.308889
	#endregion
	#region descript
	/// <summary>
	/// A(N38.9,E141.2)　　　　　　　　　　　　B(N38.9,E141.2042)
	/// C(N38.8958,E141.2)　　　　　　　　　　D(N38.8958,E141.2042)
	/// あとでリストに出力するときのために、ソートしやすくしておく
	/// </summary>
	/// <remarks></remarks>
	#endregion
	#region declare
	[Serializable]
	internal struct GisPoint : IEquatable<GisPoint>
	{
		private AngleDegree _n;
		private AngleDegree _e;
		/// <summary>
		/// These static forwarders hide object's statics within this type and are kept out of
		/// editor member lists.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool Equals(object objA, object objB) {
			return object.Equals(objA, objB);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool ReferenceEquals(object objA, object objB) {
			return object.ReferenceEquals(objA, objB);
		}
		public GisPoint(AngleDegree n, AngleDegree e)
		{
			this._n = n;
			this._e = e;
		}
		#endregion
		#region 式
		/// <summary>
		/// True when either angle is NaN; ToString checks this before formatting anything.
		/// </summary>
		public bool IsNaN { get { return this._e.IsNaN || this._n.IsNaN; } }
		public AngleDegree N { get { return this._n; } }
		/// <summary>
		/// NとはN座標の原点から北が正であり、マイナス符号のときは南を意味する
		/// マイナス符号を取り除くことはできない
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		public AngleDegree S { get { return this._n.ToMinus(); } }
		/// <summary>
		/// 東側かどうか
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		public AngleDegree E { get { return this._e; } }
		/// <summary>
		/// S座標の原点より東が正であり、マイナス符号のときは西を意味する
		/// マイナス符号を取り除くことはできない
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		public AngleDegree W { get { return this._e.ToMinus(); } }
		#endregion
		#region 演算子のオーバーロード
		public static bool operator ==(GisPoint left, GisPoint right) { return left.Equals(right); }
		public static bool operator !=(GisPoint left, GisPoint right) { return !left.Equals(right); }
		#endregion		// 演算子のオーバーロード
		#region 等値
		/// <summary>
		/// オブジェクトに対するfalseを返さなければならない
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public bool Equals(GisPoint other)
		{
			// Compares the two points component by component; GetHashCode XORs the same two
			// hashes, so equal points hash equally.
			return this.N.Equals(other.N) && this.E.Equals(other.E);
		}
		#endregion
		#region Object
		/// <summary>
		/// オブジェクトとの型の検査をするときに、
		///	等値演算子を明示的に呼び出さないと警告がでる
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public override bool Equals(object obj)
		{
			// A boxed comparison succeeds only against another GisPoint; any other type, including
			// null, gives false.
			return obj is GisPoint && this.Equals((GisPoint)obj);
		}
		public override int GetHashCode() { return this.N.GetHashCode() ^ this.E.GetHashCode(); }
		#endregion
		#region 変換
		/// <summary>
		/// 整数度へ変換
		/// </summary>
		/// <param name="mul"></param>
		/// <returns></returns>
		private GisPoint Round(double mul) {
			// Scales to the wanted unit, rounds to a whole count and scales back. For example,
			// with mul 60, latitude 31.100556 becomes 1866.03, rounds to 1866 and returns 31.1.
			// Math.Round's default sends exact halves to the even neighbour.
			return new GisPoint((AngleDegree)(Math.Round(this.N.TotalDegree * mul) / mul), (AngleDegree)(Math.Round(this.E.TotalDegree * mul) / mul));
		}
		/// <summary>
		/// 整数度
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		public GisPoint RoundDegree() { return this.Round(1.0f); }
		/// <summary>
		/// 整数分
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		public GisPoint RoundMinute() { return this.Round(1.0f * 60); }
		/// <summary>
		/// 整数秒
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		public GisPoint RoundSecond() { return this.Round(1.0f * 60 * 60); }
		/// <summary>
		/// 出力
		/// </summary>
		/// <p>DD表示はシステム表示形式
		/// <ul>
		/// <li>DD:度</li>
		/// <li>DDM:度分</li>
		/// <li>DMS:度分秒</li>
		/// </ul></p>
		/// <returns></returns>
		/// <remarks></remarks>
		public override String ToString() {
			return this.ToString(false);
		}
		/// <summary>
		/// format falls back to NumberFormats.DefaultInt. The letter comes from the sign (S for
		/// negative latitude, W for negative longitude) and only the absolute angle is printed
		/// after it, so the sign is not shown twice.
		/// </summary>
		public String ToString(bool longExpression = false, NumberFormat format = null, char deg = '˙', char min = '\'', char sec = '"') {
			format = format ?? NumberFormats.DefaultInt;
			if (this.IsNaN) {
				return format.Format.NaNSymbol;
			} else {
				return StaticStringBuilder.ReturnString(StaticStringBuilder.Take(64)
					.Append(this.N.IsMinus ? "S" : "N")
					.Append(this.N.Abs().ToString(longExpression, format, deg, min, sec))
					.Append(" ")
					.Append(this.E.IsMinus ? "W" : "E")
					.Append(this.E.Abs().ToString(longExpression, format, deg, min, sec))
				);
			}
		}
		/// <summary>
		/// 切り捨てる
		/// </summary>
		/// <param name="mulN"/>
		/// <param name="mulE"/>
		/// <returns/>
		/// <remarks/>
		private GisPoint Floor(double mulN, double mulE) {
			// Math.Floor moves toward negative infinity, so the result is the cell corner at or
			// below each angle. For example, MeshPoint2nd of N36.115556 E140.308889 gives 433/12 =
			// 36.0833 and 1122/8 = 140.25.
			return new GisPoint((AngleDegree)(Math.Floor(this.N.TotalDegree * mulN) / mulN), (AngleDegree)(Math.Floor(this.E.TotalDegree * mulE) / mulE));
		}
		private Point Code(double mulN, int modN, double mulE, int modE) {
			// X takes longitude and Y takes latitude; each floored cell count is reduced by its
			// modulus, and for negative angles C#'s remainder keeps the minus sign.
			return new Point((int)Math.Floor(this.E.TotalDegree * mulE) % modE, (int)Math.Floor(this.N.TotalDegree * mulN) % modN);
		}
		#endregion
		#region 地域メッシュ
		/// <summary>
		/// Latitude is scaled by 1.5 and longitude by 1, so first-level cells are 40 minutes tall
		/// and one degree wide; the second and third levels divide that by 8 and then by 10 again.
		/// </summary>
		public GisPoint MeshPoint1st { get { return this.Floor(3.0f / 2, 1.0f); } }
		public GisPoint MeshPoint2nd { get { return this.Floor(120.0f / 10, 80.0f / 10); } }
		public GisPoint MeshPoint3rd { get { return this.Floor(1200.0f / 10, 800.0f / 10); } }
		/// <summary>
		/// For N36.115556 E140.308889, 54.17 floors to 54 and 140.31 floors to 140, giving "54
		/// 140"; a space separates the parts whenever the longitude part is 100 or more.
		/// </summary>
		public string MeshCode1st { get { var v = Code(3.0f / 2, 135, 1.0, 180); return v.Y + (v.X >= 100 ? " " : "") + v.X.ToString(); } }
		/// <summary>
		/// For the same point, 433 mod 8 is 1 and 1122 mod 8 is 2, giving "12"; 80 / 10 is integer
		/// division, so both moduli are 8.
		/// </summary>
		public string MeshCode2nd { get { var v = Code(120.0f / 10, 80 / 10, 80.0f / 10, 80 / 10); return v.Y.ToString() + v.X.ToString(); } }
		/// <summary>
		/// For the same point, 4333 mod 10 is 3 and 11224 mod 10 is 4, giving "34".
		/// </summary>
		public string MeshCode3rd { get { var v = Code(1200.0f / 10, 10, 800.0f / 10, 10); return v.Y.ToString() + v.X.ToString(); } }
		#endregion
	}
}
