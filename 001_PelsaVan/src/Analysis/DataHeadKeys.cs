/*
 * Enumerates the kinds of information a data head can carry, used as IDataHeaderInformation.Key.
 * Many members are aliases that share one numeric value, so they compare equal and cannot be told
 * apart once stored.
 */
namespace PelsaVan.Analysis
{
	public enum DataHeadKeys
	{
		Invalid = 0,
		/// <summary>
		/// Invalid, None, Nothing and NotKey are all 0, which is also the enum's default value.
		/// </summary>
		None = Invalid,
		Nothing = Invalid,
		NotKey = Invalid,

		//データヘッドの説明用の文字列
		Label = 0x01,
		Name = Label,
		//対象を値とみなす時の値の型
		ValueType = 0x02,
		Type = ValueType,

		//例外に関連する文字列
		ExceptionText = 0x03,
		Exception = 0x04,
		/// <summary>
		/// Header aliases Exception (0x04), not ExceptionText (0x03).
		/// </summary>
		Header = Exception,

		//単位となりうる文字列
		Unit = 0x05,

		//対象文字列の値への変換名
		Converter = 0x06,
		Parse = Converter,

		/// <summary>
		/// 値として変換の際に表示する値の指定。
		/// RawValueは、データファイルから読み込まれたままの数値。
		/// AbsoluteValueは、変換処理を介して最終的に表示される値。
		/// </summary>
		ValueConvertMode = 0x07,

		/// <summary>
		/// テキストとして変換の際に表示する値の指定。
		/// RawTextは、データファイルから読み込まれたままの文字列。
		/// InputTextは、ユーザーが指定した変更がある場合のみ数値を変更せずに反映される。
		/// AbsoluteTextは、変換処理を介して最終的に表示されるテキスト。
		/// </summary>
		TextConvertMode = 0x08,

		/// <summary>
		/// 対象のデータに対して値を変更する際に適用される設定。
		/// </summary>
		ValueSetter = 0x09,
		Setter = ValueSetter,
		TableSetter = ValueSetter,

		IntegerValue = 0x0A,
		RealValue = 0x0B,

		AxialMaximumValue = 0x0C,
		AxisMaxValue = AxialMaximumValue,
		AxialMinimumValue = 0x0D,
		AxisMinValue = AxialMinimumValue,
		AxialIntervalLabel = 0x0E,
		AxialIntervalScale = 0x0F,
		AxialIntervalMain = 0x10,
		AxialCross = 0x11,
		AxialOptions = 0x12,
		AxialType = 0x13,
		/// <summary>
		/// Auxiliary shares 0x13 with AxialType, so either name yields the same key.
		/// </summary>
		Auxiliary = AxialType,

		//値の長さ
		Length = 0x14,
		//その他の情報
		Others = 0x15,
	}
}
