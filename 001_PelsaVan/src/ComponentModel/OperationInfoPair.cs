/*
 * Gives a two-part type T its OperationInfo operations by splitting it into a key and a value with
 * GetKey and GetValue, and rebuilding it with Create; subclasses supply these three. Each
 * operation is delegated part by part to the infos for TKey and TValue: validity needs both parts
 * valid, equality needs both parts equal, ordering compares keys and then values, and hashing
 * combines both. Numeric constants set only the value and give the key the invalid constant. The
 * text form is key text, then a run of '|' or ',' characters, then value text: ToString joins with
 * a run longer than any inside either part, and TryParse splits at a longest run.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using PelsaVan.Collections.Generic;
using PelsaVan.Linq;
using PelsaVan.Linq.Expressions;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	/// <summary>為包含兩個變數之泛型型態提供主要功能與運算功能。</summary>
	/// <typeparam name="T">指定主要變數之型態資訊。</typeparam>
	/// <typeparam name="TKey">指定鍵值變數之型態資訊。</typeparam>
	/// <typeparam name="TValue">指定實質變數之型態資訊。</typeparam>
	public abstract class OperationInfoPair<T, TKey, TValue> : OperationInfo<T>
	{
		#region IO
		#region Parse and ToString

		/// <summary>建立一個鍵值為無效值、實質值為指定積分值之變數。</summary>
		/// <param name="value">設定實質值之積分數值。</param>
		/// <returns>由無效鍵值與指定實質值組成之變數。</returns>
		public override T ConstInt(Int32 value)
		{
			// The number goes into the value part alone, so Floor and IsSameValue, which read only
			// the value, see it.
			return Create(OperationInfo.ConstInvalid<TKey>(), OperationInfo.ConstInt<TValue>(value));
		}
		/// <summary>建立一個鍵值為無效值、實質值為指定實質數值之變數。</summary>
		/// <param name="value">設定實質值之實質數值。</param>
		/// <returns>由無效鍵值與指定實質值組成之變數。</returns>
		public override T ConstReal(Double value)
		{
			return Create(OperationInfo.ConstInvalid<TKey>(), OperationInfo.ConstReal<TValue>(value));
		}
		/// <summary>建立一個鍵值與實質值皆為無效值之變數。</summary>
		/// <returns>鍵值與實質值皆為無效值之變數。</returns>
		public override T ConstInvalid()
		{
			return Create(OperationInfo.ConstInvalid<TKey>(), OperationInfo.ConstInvalid<TValue>());
		}
		/// <summary>取得一個值，指出變數之鍵值與實質值是否皆為有效值。</summary>
		/// <param name="value">要檢查之變數。</param>
		/// <returns>若鍵值與實質值皆為有效值，則為 TRUE，否則為 FALSE。</returns>
		public override Boolean IsValid(T value)
		{
			return OperationInfo.IsValid<TKey>(GetKey(value)) && OperationInfo.IsValid<TValue>(GetValue(value));
		}

		#endregion

		#region ToString

		/// <summary>取得變數之實質值取整後之整數數值。</summary>
		/// <param name="value">要處理之變數。</param>
		/// <returns>實質值取整後之整數數值。</returns>
		public override Int32 Floor(T value)
		{
			return OperationInfo.Floor<TValue>(GetValue(value));
		}
		/// <summary>
		/// 檢查指定之變數之實質值是否與指定之數值相同。
		/// </summary>
		/// <param name="value">要進行比對之變數。</param>
		/// <param name="compareValue">要進行比對之數值。</param>
		/// <returns>若兩個數值相同，便會返回 TRUE，否則便會傳回 FALSE。</returns>
		public override Boolean IsSameValue(T value, Int32 compareValue)
		{
			return OperationInfo.IsSameValue<TValue>(GetValue(value), compareValue);
		}

		#endregion

		#region Decode

		/// <summary>取得一個值，指出是否已定義相關之解碼方法。</summary>
		/// <returns>若已定義相關之解碼方法，則為 TRUE，否則為 FALSE。</returns>
		public override Boolean IsParseDefined
		{
			get
			{
				var keyparser = OperationInfo<TKey>.Info;
				var valueparser = OperationInfo<TValue>.Info;
				// Both component types need a registered info, and both infos must support
				// parsing; a missing info for either type makes this false.
				return keyparser != null && valueparser != null && keyparser.IsParseDefined && valueparser.IsParseDefined;
			}
		}
		/// <summary>解碼並取得一個可匯入功能語法格式之狀態參數。</summary>
		/// <param name="s">要處理之數值內容。</param>
		/// <param name="format">此數值內容之檢驗與編碼辦法。</param>
		/// <param name="result">解碼後之結果所在。</param>
		/// <returns>
		/// 若提供之數字符合該設定參數所需之編碼格式，便會返回 TRUE 並將解碼後之結果傳回，否則會回報 FALSE 並回傳其他同質之數值。
		/// </returns>
		public override Boolean TryParse(String s, NumberFormat format, out T result)
		{
			TKey key;
			TValue value;
			if (TryParse(s, format, out key, out value))
			{
				result = Create(key, value);
				return true;
			}
			else
			{
				result = ConstInvalid();
				return false;
			}
		}
		/// <summary>解碼並取得鍵值與實質值。</summary>
		/// <param name="s">要處理之數值內容。</param>
		/// <param name="format">此數值內容之檢驗與編碼辦法。</param>
		/// <param name="key">解碼後之鍵值。</param>
		/// <param name="value">解碼後之實質值。</param>
		/// <returns>
		/// 若提供之內容可分為鍵值與實質值並皆可解碼，便會返回 TRUE，否則會回報 FALSE。
		/// </returns>
		protected static Boolean TryParse(String s, NumberFormat format, out TKey key, out TValue value)
		{
			Checker.ArgumentNotNull(s, 1, null);
			// The out parameters get defaults first so that every early false return leaves them
			// assigned.
			key = default(TKey);
			value = default(TValue);
			// Finds the runs of '|' or ',' in s and takes the run that MaxBy keeps by length as
			// the split point. For "1,,2|3" the runs are ",," and "|", so the key text is "1" and
			// the value text is "2|3".
			var mth = "[\\|\\,]+".Regex(System.Text.RegularExpressions.RegexOptions.Compiled)
				.Matches(s)
				.Cast<System.Text.RegularExpressions.Match>()
				.MaxBy(m => m.Length)
				.FirstOrDefault();

			if (mth == null || !mth.Success)
				return false;

			// The separator belongs to neither part, and either side may be empty: "|5" gives
			// empty key text and "5" as the value text.
			var k = s.Substring(0, mth.Index);
			var v = s.Substring(mth.Index + mth.Length);
			var keyparser = OperationInfo<TKey>.Info;
			var valueparser = OperationInfo<TValue>.Info;

			// The value text is parsed only after the key text parses; if either info is missing,
			// the result is false and both out parameters stay at their defaults.
			return keyparser != null && valueparser != null && keyparser.TryParse(k, format, out key)
				&& valueparser.TryParse(v, format, out value);
		}
		/// <summary>
		/// 返回此變數之字串表示型態。
		/// </summary>
		/// <param name="v">要輸出之變數。</param>
		/// <param name="format">輸出時使用之格式。</param>
		/// <returns>以分隔符號連接鍵值與實質值之字串。</returns>
		public override String ToString(T v, NumberFormat format)
		{
			Checker.ArgumentNotNull(format, 1, null);
			TKey key = GetKey(v);
			TValue value = GetValue(v);
			var text_k = OperationInfoConverter.ToString(key, format);
			var text_v = OperationInfoConverter.ToString(value, format);
			// This is the longest separator run inside the key text, or null when it has none;
			// vaddset finds the same for the value text.
			var kaddset = "[\\|\\,]+".Regex(System.Text.RegularExpressions.RegexOptions.Compiled)
				.Matches(text_k)
				.Cast<System.Text.RegularExpressions.Match>()
				.MaxBy(m => m.Length)
				.Select(m => m.Value)
				.FirstOrDefault();
			var vaddset = "[\\|\\,]+".Regex(System.Text.RegularExpressions.RegexOptions.Compiled)
				.Matches(text_v)
				.Cast<System.Text.RegularExpressions.Match>()
				.MaxBy(m => m.Length)
				.Select(m => m.Value)
				.FirstOrDefault();


			// The joining separator is made one character longer than any run inside either text
			// so that TryParse picks it. Key "1,2" and value "3" give separator ",," and output
			// "1,2,,3", which splits back into "1,2" and "3"; when neither text has a run, "|" is
			// used.
			if (kaddset == null && vaddset == null)
				kaddset = "|";
			else if (kaddset == null || vaddset == null)
			{
				kaddset = kaddset ?? vaddset ?? "";
				kaddset += kaddset[kaddset.Length - 1];
			}
			else
			{
				// On equal lengths the value text's run is taken; in both branches one more copy
				// of the last character is appended, so "||" becomes "|||".
				kaddset = kaddset.Length > vaddset.Length ? kaddset : vaddset;
				kaddset += kaddset[kaddset.Length - 1];
			}

			// An empty part becomes a single space so that neither side of the separator is empty
			// in the output.
			if (text_k.Length == 0)
				text_k = " ";
			if (text_v.Length == 0)
				text_v = " ";

			return text_k + kaddset + text_v;
		}
		/// <summary>
		/// 取得一個值，指出編碼或解碼實體內容時，需使用之格式組合。
		/// </summary>
		/// <returns>若鍵值型態已定義格式則傳回之，否則傳回實質值型態之格式，再否則傳回預設格式。</returns>
		public override NumberFormat InputFormat
		{
			get
			{
				var cache1 = OperationInfo<TKey>.Info.Cache();
				return cache1.IfNotNull(cache => cache.InputFormat) ??
						OperationInfo<TValue>.Info.Cache().IfNotNull(cache => cache.InputFormat) ??
							base.InputFormat;
			}
		}
		/// <summary>
		/// 取得一個值，指出編碼實體內容時，需使用之格式組合。
		/// </summary>
		/// <returns>若鍵值型態已定義格式則傳回之，否則傳回實質值型態之格式，再否則傳回預設格式。</returns>
		public override NumberFormat OutputFormat
		{
			get
			{
				var cache1 = OperationInfo<TKey>.Info.Cache();
				return cache1.IfNotNull(cache => cache.OutputFormat) ??
						OperationInfo<TValue>.Info.Cache().IfNotNull(cache => cache.OutputFormat) ??
							base.OutputFormat;
			}
		}

		#endregion
		#endregion
		#region Compare

		/// <summary>
		/// 判斷兩個變數之鍵值與實質值是否皆相等。
		/// </summary>
		/// <param name="x">第一個變數。</param>
		/// <param name="y">第二個變數。</param>
		/// <returns>若皆相等，則為 TRUE，否則為 FALSE。</returns>
		public override bool Equals(T x, T y)
		{
			return Equals(GetKey(x), GetKey(y), GetValue(x), GetValue(y));
		}
		/// <summary>
		/// 依鍵值及實質值比較兩個變數。
		/// </summary>
		/// <param name="x">第一個變數。</param>
		/// <param name="y">第二個變數。</param>
		/// <returns>比較之結果。</returns>
		public override int Compare(T x, T y)
		{
			return Compare(GetKey(x), GetKey(y), GetValue(x), GetValue(y));
		}
		/// <summary>
		/// 依鍵值及實質值雜湊此變數。
		/// </summary>
		/// <param name="obj">要雜湊之變數。</param>
		/// <returns>雜湊後之整數數值。</returns>
		public override int GetHashCode(T obj)
		{
			return GetHashCode(GetKey(obj), GetValue(obj));
		}

		
		/// <summary>
		/// 判斷兩組鍵值與實質值是否皆相等。
		/// </summary>
		/// <param name="xKey">要檢查之鍵值。</param>
		/// <param name="yKey">要檢查之鍵值。</param>
		/// <param name="xValue">要檢查之變數。</param>
		/// <param name="yValue">要檢查之變數。</param>
		/// <returns>若皆相等，則為 TRUE，否則為 FALSE。</returns>
		protected static bool Equals(TKey xKey, TKey yKey, TValue xValue, TValue yValue)
		{
			// Each part is compared with its registered info when one exists and otherwise with
			// Object.Equals, and the pair is equal only when both parts are.
			bool ret;
			var info1 = OperationInfo<TKey>.Info;
			if (info1 == null)
				ret = Object.Equals(xKey, yKey);
			else
				ret = info1.Equals(xKey, yKey);
			var info2 = OperationInfo<TValue>.Info;
			if (info2 == null)
				return ret && Object.Equals(xValue, yValue);
			else
				return ret && info2.Equals(xValue, yValue);
		}
		/// <summary>
		/// 依鍵值及實質值比較兩組變數。
		/// </summary>
		/// <param name="xKey">要檢查之鍵值。</param>
		/// <param name="yKey">要檢查之鍵值。</param>
		/// <param name="xValue">要檢查之變數。</param>
		/// <param name="yValue">要檢查之變數。</param>
		/// <returns>比較之結果。</returns>
		protected static int Compare(TKey xKey, TKey yKey, TValue xValue, TValue yValue)
		{
			int ret;
			var info = OperationInfo<TKey>.Info;
			// Without an info for TKey, unequal keys give 1 whichever argument comes first, so the
			// key step then only tells equal from unequal.
			if (info == null)
				ret = Object.Equals(xKey, yKey) ? 0 : 1;
			else
				ret = info.Compare(xKey, yKey);
			if (ret != 0) return ret;
			var info2 = OperationInfo<TValue>.Info;
			if (info2 == null)
				ret |= Object.Equals(xValue, yValue) ? 0 : 1;
			else
				ret |= info2.Compare(xValue, yValue);
			return ret;
		}
		/// <summary>
		/// 依照系統所指定之方式雜湊此變數之整數數值。
		/// </summary>
		/// <returns>雜湊後之整數數值。</returns>
		protected static int GetHashCode(TKey key, TValue value)
		{
			var infoKey = OperationInfo<TKey>.Info;
			var infoVal = OperationInfo<TValue>.Info;
			// XOR of the two part hashes, each taken from the registered info when there is one
			// and otherwise from GetHashCode, with 0 for a null part; a pair whose parts are both
			// null hashes to 0.
			return
				((infoKey == null) ? (Object)key == null ? 0 : key.GetHashCode() : infoKey.GetHashCode(key)) ^
				((infoVal == null) ? (Object)value == null ? 0 : value.GetHashCode() : infoVal.GetHashCode(value));
		}
		#endregion


		#region 執行個體

		/// <summary>取得位於此變數之第一個成員。</summary>
		/// <value>位於此變數之第一個成員。</value>
		protected abstract TKey GetKey(T value);
		/// <summary>取得位於此變數之第二個成員。</summary>
		/// <value>位於此變數之第二個成員。</value>
		protected abstract TValue GetValue(T value);
		/// <summary>
		/// Both TryParse methods and the ConstInt, ConstReal and ConstInvalid members build their
		/// results through this, so the subclass decides the concrete representation.
		/// </summary>
		protected abstract T Create(TKey key, TValue value);
		#endregion
	}
}
