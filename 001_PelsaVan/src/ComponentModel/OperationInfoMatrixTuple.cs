namespace PelsaVan.ComponentModel
{
	using PelsaVan.Numerics.Matrixes;
	using PelsaVan.Text;

	/// <summary>
	/// 三次元空間でのベクトルに対する演算を行います。
	/// </summary>
	public partial class OperationInfoSpatialVector : OperationInfo<SpatialVector>
	{
		private readonly NumberFormatEditable _format;

		#region 静的属性
		/// <summary>
		/// <see cref="SpatialVector"/> に対する演算情報を代理します。
		/// </summary>
		public static OperationInfoSpatialVector Info
		{
			get
			{
				// Reuses the instance registered for SpatialVector when it already has this type.
				// Otherwise it registers one and reads it again.
				var result = OperationInfo<SpatialVector>.Info as OperationInfoSpatialVector;
				if (result != null) return result;
				OperationInfo<SpatialVector>.InformationItemSet<OperationInfoSpatialVector>();
				return OperationInfo<SpatialVector>.Info as OperationInfoSpatialVector;
			}
		}
		#endregion
	
		#region 数値型を自らの型に変換
		/// <summary>
		/// 指定した <paramref name="value" /> を X 成分とする <see cref="SpatialVector" /> を返します。
		/// </summary>
		public override SpatialVector ConstInt(int value)
		{
			// Puts the scalar on the X axis only, which matches IsSameValue below. The vector for
			// n is (n, 0, 0).
			return new SpatialVector(value, 0, 0);
		}
	
		/// <summary>
		/// 指定した <paramref name="value" /> を X 成分とする <see cref="SpatialVector" /> を返します。
		/// </summary>
		public override SpatialVector ConstReal(double value)
		{
			return new SpatialVector(value, 0, 0);
		}
	
		/// <summary>
		/// 有効な <see cref="SpatialVector" /> オブジェクトが存在しないときに返す値を返します。
		/// </summary>
		public override SpatialVector ConstInvalid()
		{
			return SpatialVector.NaN;
		}
		#endregion
	
		#region 数値型の特定の値を得る
		/// <summary>
		/// 指定した <paramref name="value" /> 以下の最大の整数を返します。
		/// 計算できないときは、0 を返します。 
		/// オーバーフローが発生したときは、<see cref="int.MaxValue"/> を返します。
		/// </summary>
		public override int Floor(SpatialVector value)
		{
			// Only the X component is used. Y and Z do not affect the result.
			var result = OperationInfoDouble.Info.Floor(value.X);
			return result;
		}
	
		/// <summary>
		/// 指定した <paramref name="value" /> が <paramref name="compareValue" /> にほぼ等しいとき、true を返します。
		/// </summary>
		public override bool IsSameValue(SpatialVector value, int compareValue)
		{
			// Y and Z must be near zero and X must be near compareValue. For example, (0,0,0)
			// equals 0, which is how MatrixDictionary decides an entry is zero.
			var is_same = OperationInfoDouble.Info.MayEquals(value.Y, 0)
				&& OperationInfoDouble.Info.MayEquals(value.Z, 0)
				&& OperationInfoDouble.Info.MayEquals(value.X, compareValue);
			return is_same;
		}
	
		/// <summary>
		/// このオブジェクトが計算可能なら true を返します。 false のとき、このオブジェクトは異常な値を含みます。
		/// </summary>
		public override bool IsValid(SpatialVector value)
		{
			var is_valid = value.IsNaN == false;
			return is_valid;
		}
		#endregion
	
		#region 文字列変換
		/// <summary>
		/// このインスタンスがほかのオブジェクトにより <see cref="TryParse(string, NumberFormat, out T)" /> を使用できるなら
		/// true を返します。
		/// </summary>
		public override bool IsParseDefined { get { return true; } }
		/// <summary>
		/// 文字列を解析してベクトルに変換します。
		/// </summary>
		public override bool TryParse(string s, NumberFormat format, out SpatialVector result)
		{
			double a, b, c;
			// The text must hold three numbers split by the separator. On failure the result is
			// NaN, not a partial vector.
			if (OperationInfoSpatialVector.TryPaese3(s, out a, out b, out c, format, this._separator) == false)
			{
				result = SpatialVector.NaN;
				return false;
			}
			result = new SpatialVector(a, b, c);
			return true;
		}
	
		/// <summary>
		/// 値を文字列に書式変換します。
		/// </summary>
		public override string ToString(SpatialVector value, NumberFormat format)
		{
			// Writes the components in X, Y, Z order, which is the same order TryParse reads them
			// back.
			return OperationInfoSpatialVector.ToString3(value.X, value.Y, value.Z, format, this._separator);
		}
	
		internal static string ToString3(double a, double b, double c,
			NumberFormat format, string[] separator)
		{
			// The format is checked, but the separator array is not.
			Checker.ArgumentNotNull(format, 2);
			string result = OperationInfoConverter.ToString<double>(a, format)
				+ separator[0] + OperationInfoConverter.ToString<double>(b, format)
				+ separator[0] + OperationInfoConverter.ToString<double>(c, format);
			return result;
		}
		/// <summary>
		/// Reads three numbers split by the separator, in the order ToString3 writes them. Each
		/// part is parsed with the double rules and the given format; on failure all three are NaN.
		/// </summary>
		internal static bool TryPaese3(string s, out double a, out double b, out double c,
			NumberFormat format, string[] separator)
		{
			Checker.ArgumentNotNull(format, 2);
			a = b = c = double.NaN;
			if (s == null)
				return false;
			var parts = s.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
			var info = OperationInfo<double>.Info;
			if (parts.Length != 3
				|| !info.TryParse(parts[0].Trim(), format, out a)
				|| !info.TryParse(parts[1].Trim(), format, out b)
				|| !info.TryParse(parts[2].Trim(), format, out c))
			{
				a = b = c = double.NaN;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Held as a one-element array because TryPaese3 and ToString3 take a string array. Only
		/// index 0 is ever read or changed.
		/// </summary>
		private string[] _separator;
		#endregion
	
		#region 書式情報
		/// <summary>
		/// 値の文字列化に使用する <see cref="NumberFormat" /> オブジェクトを取得します。
		/// </summary>
		public override NumberFormat OutputFormat
		{
			get { return this._format; }
		}
		/// <summary>
		/// 文字列化された値の解析に使用する <see cref="NumberFormat" /> オブジェクトを取得します。
		/// </summary>
		public override NumberFormat InputFormat
		{
			get { return this._format; }
		}
		public string Separator
		{
			get { return this._separator[0]; }
			set
			{
				// Null or empty values are ignored, so the separator is never empty and parsed
				// text can always be split.
				if (string.IsNullOrEmpty(value) == false)
					this._separator[0] = value;
			}
		}
		#endregion

		public OperationInfoSpatialVector()
		{
			// Input and output share this one format object.
			this._format = NumberFormats.Real(8, -1,
				TextAlignment.ProhibitCutHead | TextAlignment.Right, "-");
			this._separator = new[] { " " };
		}
	}

	/// <summary>
	/// 三次元空間での回転角に対する演算を行います。
	/// </summary>
	public class OperationInfoSpatialAngle : OperationInfo<SpatialAngle>
	{
		private readonly NumberFormatEditable _format;

		#region 静的属性
		/// <summary>
		/// <see cref="SpatialAngle"/> に対する演算情報を代理します。
		/// </summary>
		public static OperationInfoSpatialAngle Info
		{
			get
			{
				// Follows the same lazy registration pattern as OperationInfoSpatialVector.Info.
				var result = OperationInfo<SpatialAngle>.Info as OperationInfoSpatialAngle;
				if (result != null) return result;
				OperationInfo<SpatialAngle>.InformationItemSet<OperationInfoSpatialAngle>();
				return OperationInfo<SpatialAngle>.Info as OperationInfoSpatialAngle;
			}
		}
		#endregion
	
		#region 数値型を自らの型に変換
		/// <summary>
		/// 指定した <paramref name="value" /> をヨー角とする <see cref="SpatialAngle" /> を返します。
		/// </summary>
		public override SpatialAngle ConstInt(int value)
		{
			// Puts the scalar on yaw only, which matches IsSameValue below, where roll and pitch
			// must be near zero.
			return new SpatialAngle(value, 0, 0);
		}
	
		/// <summary>
		/// 指定した <paramref name="value" /> をヨー角とする <see cref="SpatialAngle" /> を返します。
		/// </summary>
		public override SpatialAngle ConstReal(double value)
		{
			return new SpatialAngle(value, 0, 0);
		}
	
		/// <summary>
		/// 有効な <see cref="SpatialAngle" /> オブジェクトが存在しないときに返す値を返します。
		/// </summary>
		public override SpatialAngle ConstInvalid()
		{
			return SpatialAngle.NaN;
		}
		#endregion

		#region 数値型の特定の値を得る
		/// <summary>
		/// 指定した <paramref name="value" /> 以下の最大の整数を返します。
		/// 計算できないときは、0 を返します。 
		/// オーバーフローが発生したときは、<see cref="int.MaxValue"/> を返します。
		/// </summary>
		public override int Floor(SpatialAngle value)
		{
			var result = OperationInfoDouble.Info.Floor(value.Yaw);
			return result;
		}
	
		/// <summary>
		/// 指定した <paramref name="value" /> が <paramref name="compareValue" /> にほぼ等しいとき、true を返します。
		/// </summary>
		public override bool IsSameValue(SpatialAngle value, int compareValue)
		{
			var is_same = OperationInfoDouble.Info.MayEquals(value.Roll, 0)
				&& OperationInfoDouble.Info.MayEquals(value.Pitch, 0)
				&& OperationInfoDouble.Info.MayEquals(value.Yaw, compareValue);
			return is_same;
		}
	
		/// <summary>
		/// このオブジェクトが計算可能なら true を返します。 false のとき、このオブジェクトは異常な値を含みます。
		/// </summary>
		public override bool IsValid(SpatialAngle value)
		{
			var is_valid = value.IsNaN == false;
			return is_valid;
		}
		#endregion

		#region 文字列変換
		/// <summary>
		/// このインスタンスがほかのオブジェクトにより <see cref="TryParse(string, NumberFormat, out T)" /> を使用できるなら
		/// true を返します。
		/// </summary>
		public override bool IsParseDefined { get { return true; } }
		/// <summary>
		/// 文字列を解析して回転角に変換します。
		/// </summary>
		public override bool TryParse(string s, NumberFormat format, out SpatialAngle result)
		{
			double a, b, c;
			// Reuses the vector parser. The three numbers are taken as yaw, pitch and roll, in
			// that order.
			if (OperationInfoSpatialVector.TryPaese3(s, out a, out b, out c, format, this._separator) == false)
			{
				result = SpatialAngle.NaN;
				return false;
			}
			result = new SpatialAngle(a, b, c);
			return true;
		}
	
		/// <summary>
		/// 値を文字列に書式変換します。
		/// </summary>
		public override string ToString(SpatialAngle value, NumberFormat format)
		{
			// Writes yaw, pitch, roll, which is the order TryParse expects, so formatting and
			// parsing round-trip.
			return OperationInfoSpatialVector.ToString3(value.Yaw, value.Pitch, value.Roll, format, this._separator);
		}
		private string[] _separator;
		#endregion
	
		#region 書式情報
		/// <summary>
		/// 値の文字列化に使用する <see cref="NumberFormat" /> オブジェクトを取得します。
		/// </summary>
		public override NumberFormat OutputFormat
		{
			get { return this._format; }
		}
		/// <summary>
		/// 文字列化された値の解析に使用する <see cref="NumberFormat" /> オブジェクトを取得します。
		/// </summary>
		public override NumberFormat InputFormat
		{
			get { return this._format; }
		}
		public string Separator
		{
			get { return this._separator[0]; }
			set
			{
				if (string.IsNullOrEmpty(value) == false)
					this._separator[0] = value;
			}
		}
		#endregion

		public OperationInfoSpatialAngle()
		{
			this._format = NumberFormats.Real(8, -1,
				TextAlignment.ProhibitCutHead | TextAlignment.Right, "-");
			this._separator = new[] { " " };
		}
	}
}
