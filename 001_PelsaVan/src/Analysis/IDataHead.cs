using System;
using System.Collections.Generic;

namespace PelsaVan.Analysis
{
	/// <summary>
	/// Equality between heads is left to implementations; Name serves as either an index or a
	/// dictionary key.
	/// </summary>
	public interface IDataHead : IEquatable<IDataHead>
	{
		/// <summary>
		/// 選択される値のインデックス値。または、区別される辞書キー値。
		/// </summary>
		string Name { get; }

		/// <summary>
		/// 選択される値の型。
		/// </summary>
		Type ValueType { get; }

		/// <summary>
		/// 追加で保有する情報の取得。
		/// </summary>
		IEnumerable<IDataHeaderInformation> GetAdditionalInformation();
	}

	/// <summary>
	/// A head can hold extra information entries, each tagged with a DataHeadKeys value.
	/// </summary>
	public interface IDataHeaderInformation : IEquatable<IDataHeaderInformation>
	{
		/// <summary>
		/// 情報種別ID。
		/// </summary>
		DataHeadKeys Key { get; }
		/// <summary>
		/// 文字列により表現される値。
		/// </summary>
		string InformationValue { get; }
	}

	/// <summary>
	/// IDataHeadとやり取りをする時に実装するべきガッガリ。
	/// </summary>
	public interface IDataSelector : IDataHead
	{
		/// <summary>
		/// ヘッドで指定された要素の値の取得。
		/// </summary>
		object GetValue(object source);
	}

	/// <summary>
	/// 特定のタイプの値を得るための IDataHead 操作。
	/// </summary>
	public interface IDataSelectorFrom<in TSource> : IDataSelector
	{
		/// <summary>
		/// 強い型付けで値を得る。
		/// </summary>
		object GetValue(TSource source);
	}

	/// <summary>
	/// 特定のタイプの値を得るための IDataHead 操作。
	/// </summary>
	public interface IDataSelectorTo<out T> : IDataSelector
	{
		/// <summary>
		/// 強い型付けで値を得る。
		/// </summary>
		T GetValue(Object source);
	}
	/// <summary>
	/// The new GetValue hides the inherited overloads, so a call with a TSource argument uses the
	/// strongly typed version.
	/// </summary>
	public interface IDataSelector<in TSource, out T> : IDataSelectorTo<T>, IDataSelectorFrom<TSource>
	{
		/// <summary>
		/// 強い型付けで値を得る。
		/// </summary>
		new T GetValue(TSource source);
	}
}
