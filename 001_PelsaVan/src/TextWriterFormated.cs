using System;
using System.IO;
using PelsaVan.Text;
using PelsaVan;

namespace PelsaVan
{
	/// <summary>
	/// 数値の表示形式を指定できるラッパー・タイプライターです。
	/// </summary>
	[Serializable]
	public partial class TextWriterFormated : TextWriterComposite<TextWriter>
	{
		private NumberFormat _format;

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		/// <param name="baseWriter">ベースのライタ</param>
		/// <param name="format">数値の表示形式</param>
		public TextWriterFormated( TextWriter baseWriter, NumberFormat format )
			: base( baseWriter )
		{
			// The format can never be null: the constructor rejects null, and the setter below
			// keeps it that way.
			Checker.ArgumentNotNull( format );

			_format = format;
		}

		/// <summary>
		/// 数値の表示形式を取得・設定します。
		/// </summary>
		public NumberFormat Format
		{
			get { return _format; }
			// Setting null is ignored and the current format stays, so the writer always has a
			// format to use.
			set { _format = value ?? _format; }
		}

		/// <summary>
		/// タイプライタに書きこみます。
		/// </summary>
		/// <param name="value"></param>
		public override void Write( string value )
		{
			// Each override turns the value into a string with the current format and passes only
			// that string to the base writer, so this class's own string override runs on the
			// result of the formatting.
			base.Write( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこみます。
		/// </summary>
		/// <param name="value"></param>
		public override void Write( bool value )
		{
			base.Write( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこみます。
		/// </summary>
		/// <param name="value"></param>
		public override void Write( decimal value )
		{
			base.Write( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこみます。
		/// </summary>
		/// <param name="value"></param>
		public override void Write( double value )
		{
			base.Write( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこみます。
		/// </summary>
		/// <param name="value"></param>
		public override void Write( float value )
		{
			base.Write( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこみます。
		/// </summary>
		/// <param name="value"></param>
		public override void Write( int value )
		{
			base.Write( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこみます。
		/// </summary>
		/// <param name="value"></param>
		public override void Write( long value )
		{
			base.Write( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこみます。
		/// </summary>
		/// <param name="value"></param>
		public override void Write( uint value )
		{
			base.Write( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこみます。
		/// </summary>
		/// <param name="value"></param>
		public override void Write( ulong value )
		{
			base.Write( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこんで改行します。
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine( uint value )
		{
			// Only the uint and ulong WriteLine overloads are overridden here, so any WriteLine
			// overload without an override falls through to the base writer's own handling.
			base.WriteLine( OperationInfoConverter.ToString( value, _format ) );
		}

		/// <summary>
		/// タイプライタに書きこんで改行します。
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine( ulong value )
		{
			base.WriteLine( OperationInfoConverter.ToString( value, _format ) );
		}
	}
}
