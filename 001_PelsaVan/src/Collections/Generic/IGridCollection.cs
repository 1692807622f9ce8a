using System;
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// Access is checked per cell; the capability flags let callers test before they add, remove or
	/// insert rows or columns.
	/// </summary>
	public interface IGridCollection
	{
		/// <summary>
		/// 値の取得
		/// </summary>
		object GetItem(int columnIndex, int rowIndex);
		/// <summary>
		/// 値の設定
		/// </summary>
		void SetItem(int columnIndex, int rowIndex, object item);
		/// <summary>
		/// 値へのアクセス権を取得する。
		/// </summary>
		AccessTypes Access(int columnIndex, int rowIndex);

		///<summary>行数</summary>
		int RowCount { get; }
		///<summary>列数</summary>
		int ColumnCount { get; }

		/// <summary>
		/// 行の追加が可能なら
		/// </summary>
		bool RowAddable { get; }
		/// <summary>
		/// 行の削除が可能なら
		/// </summary>
		bool RowRemovable { get; }
		/// <summary>
		/// 行の挿入が可能なら
		/// </summary>
		bool RowInsertable { get; }
		/// <summary>
		/// 行の値の設定時に行数を調整するなら
		/// </summary>
		bool RowAutoExpanding { get; }
		/// <summary>
		/// 列の追加が可能なら
		/// </summary>
		bool ColumnAddable { get; }
		/// <summary>
		/// 列の削除が可能なら
		/// </summary>
		bool ColumnRemovable { get; }
		/// <summary>
		/// 列の挿入が可能なら
		/// </summary>
		bool ColumnInsertable { get; }
		/// <summary>
		/// 値の列数を行うなら
		/// </summary>
		bool ColumnAutoExpanding { get; }

		///<summary>行の追加</summary>
		void AddRow();
		///<summary>列の追加</summary>
		void AddColumn();
		///<summary>行の削除</summary>
		void RemoveRow(int rowIndex);
		///<summary>列の削除</summary>
		void RemoveColumn(int columnIndex);

		/// <summary>
		/// Labels and column types are taken per index, and the index is expected to be in range.
		/// </summary>
		string LabelOfRow(int rowIndex);
		string LabelOfColumn(int columnIndex);
		Type TypeOfColumn(int columnIndex);
	}


	/// <summary>
	/// InsertRow with no line inserts default(TRow).
	/// </summary>
	public interface IGridCollectionRows<TRow> : IGridCollection
	{
		/// <summary>
		/// 行の取得
		/// </summary>
		TRow GetRow(int rowIndex);
		/// <summary>
		/// 行の挿入
		/// </summary>
		void InsertRow(int rowIndex, TRow newLine = default(TRow));
	}
	/// <summary>
	/// InsertColumn with no line inserts default(TColumn).
	/// </summary>
	public interface IGridCollectionColumns<TColumn> : IGridCollection
	{
		/// <summary>
		/// 列の取得
		/// </summary>
		TColumn GetColumn(int columnIndex);
		/// <summary>
		/// 列の挿入
		/// </summary>
		void InsertColumn(int columnIndex, TColumn newLine = default(TColumn));
	}

	/// <summary>
	/// 行と列の取得と挿入の提供。
	/// </summary>
	public interface IGridCollection<TRow, TColumn>
		: IGridCollectionRows<TRow>, IGridCollectionColumns<TColumn>
	{
	}

	/// <summary>
	/// 行列の操作の提供。
	/// </summary>
	public interface IGridCollection<T>
		: IGridCollection<IEnumerable<T>, IEnumerable<T>>,
			IGridCollectionRows<IEnumerable<T>>, IGridCollectionColumns<IEnumerable<T>>
	{
		/// <summary>
		/// 値の取得と設定
		/// </summary>
		new T this[int columnIndex, int rowIndex] { get; set; }
	}
}
