using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using PelsaVan.ComponentModel;

namespace PelsaVan
{
    /// <summary>
    /// テキスト作成クラスの基底クラスです。
    /// </summary>
    [Serializable]
    [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Intended use." )]
    public abstract partial class TextWriter<TWriter> : System.IO.TextWriter where TWriter : System.IO.TextWriter
    {
        /// <summary>
        /// Writer that every write is forwarded to.
        /// </summary>
        protected abstract TWriter Core { get; }

        #region TextWriter - public

        /// <summary>
        /// 指定したオブジェクトが、現在のオブジェクトと等しいかどうかを判断します。
        /// </summary>
        /// <param name="objA">等しいかどうかを調べる対象の Object。</param>
        /// <param name="objB">等しいかどうかを調べる対象の Object。</param>
        /// <returns>指定した Object が等しい場合は true。それ以外の場合は false。</returns>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Core.Equals( Core, Core ) may be true." )]
        public static new bool Equals( object objA, object objB )
        {
            // Hidden from the editor; it hides the inherited static Equals with the same
            // Object.Equals semantics.
            return Object.Equals( objA, objB );
        }

        /// <summary>
        /// 指定した Object インスタンスが、同じ Object インスタンスかどうかを判断します。
        /// </summary>
        /// <param name="objA">比較対象の Object。</param>
        /// <param name="objB">比較対象の Object。</param>
        /// <returns>指定した Object インスタンスが同じ場合は true。それ以外の場合は false。</returns>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "object.ReferenceEquals( Core, Core ) may be true." )]
        public static new bool ReferenceEquals( object objA, object objB )
        {
            return object.ReferenceEquals( objA, objB );
        }

        /// <summary>
        /// ストリームに 1 文字を書き込みます。
        /// </summary>
        /// <param value="value">ストリームに書き込む文字</param>
        public override void Write( char value )
        {
            var core = Core;
            // Every write is forwarded to Core, which subclasses provide; TextWriterComposite
            // returns the wrapped writer.
            core.Write( value );
        }

        /// <summary>
        /// ストリームに文字列を書き込みます。 
        /// </summary>
        /// <param value="value">ストリームに書き込む文字列</param>
        public override void Write( string value )
        {
            var core = Core;
            core.Write( value );
        }

        /// <summary>
        /// TextWriter オブジェクトのこの現在のインスタンス、String で返します。
        /// </summary>
        /// <returns>TextWriter レポートまたはそのフォーマットされたコンテンツ全体をストリームの 1 行と。</returns>
        public override sealed string ToString()
        {
            // Sealed so every writer prints the name from TableWriters.ToWriterName instead of the
            // wrapped writer's text.
            return PelsaVan.TableWriters.ToWriterName( this );
        }
        #endregion

        #region TextWriter - protected

        /// <summary>
        /// 文字列を現在の文字列の終了を示す、ストリームに改行文字を書き出します。 
        /// </summary>
        public override void WriteLine()
        {
            var core = Core;
            core.WriteLine();
        }

        /// <summary>
        /// テキスト ライターによって行末を示すために使用される文字列を取得または設定します。
        /// </summary>
        public override string NewLine
        {
            get
            {
                var core = Core;
                return core.NewLine;
            }
            set
            {
                var core = Core;
                // Setting the newline changes it on the wrapped writer, so it applies to all
                // output that goes through Core.
                core.NewLine = value;
            }
        }

        /// <summary>
        /// サブクラスを破棄する原因となる指定されたテキスト ライター、およびオプションでマネージ リソースを解放します。
        /// </summary>
        [SuppressMessage( "Microsoft.Reliability", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Deferring thestorage." )]
        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Core.Dispose(); may be Dispose( true ) and GC.SuppressFinalize( Core ). Core.Dispose(); may be base.Dispose( true ). base.Dispose( false ) has finalizer, the Core has no finalizer." )]
        protected override void Dispose( bool disposing )
        {
            var core = Core;
            // The wrapped writer is disposed as well, so a caller must not keep using it after
            // this writer has been disposed.
            core.Dispose();
            base.Dispose( disposing );
        }
        #endregion

        #region MarshalByRefObject - public

        /// <summary>
        /// は、このテキストをレデリバリーストリームを閉じます。
        /// </summary>
        public override void Close()
        {
            var core = Core;
            // Closes only the wrapped writer; the base Close is never called.
            core.Close();
        }

        /// <summary>
        /// このライターの出力の書式を設定するために使用される文字エンコーディングを取得します。 
        /// </summary>
        public override sealed Encoding Encoding
        {
            get
            {
                var core = Core;
                return core.Encoding;
            }
        }

        /// <summary>
        /// ストリームへの内部バッファのクリアによって、TextWriter の現在消疑わしい任意のバッファをクリアし。 
        /// </summary>
        public override sealed void Flush()
        {
            var core = Core;
            core.Flush();
        }

        /// <summary>
        /// 指定した Object が、現在の Object と等しいかどうかを判断します。
        /// </summary>
        /// <param name="obj">現在の Object と比較する対象の Object。</param>
        /// <returns>指定した Object が現在の Object と等しい場合は true。それ以外の場合は false。</returns>
        public override sealed bool Equals( object obj )
        {
            var core = Core;
            // Equality and hashing are taken from the wrapped writer, so two wrappers around the
            // same writer compare equal and give the same hash.
            var other = obj as TextWriter<TWriter>;
            return core.Equals( other != null ? other.Core : obj );
        }

        /// <summary>
        /// ハッシュ関数として機能します。
        /// </summary>
        /// <returns>現在の Object に関連付けられているハッシュ コード。</returns>
        public override sealed int GetHashCode()
        {
            var core = Core;
            return core.GetHashCode();
        }

        /// <summary>
        /// は、TextWriter が使用する書式を指定するオブジェクトを取得します。 
        /// </summary>
        public override sealed IFormatProvider FormatProvider
        {
            get
            {
                var core = Core;
                return core.FormatProvider;
            }
        }

        /// <summary>
        /// 無制限のライフ タイム ポリシーが要求されたことを確認するので、CAS ライフタイム サービス ポリシーを無効になります。 
        /// </summary>
        public override sealed object InitializeLifetimeService()
        {
            var core = Core;
            // Remoting lifetime and object references come from the wrapped writer, not from this
            // wrapper.
            return core.InitializeLifetimeService();
        }

        /// <summary>
        /// 指定した型から現在のインスタンスへの参照を作成するために必要なすべての関連情報に JK を作成します。 
        /// </summary>
        public override sealed ObjRef CreateObjRef( Type requestedType )
        {
            var core = Core;
            return core.CreateObjRef( requestedType );
        }
        #endregion

        #region TextWriter - public
        /// <summary>
        /// ストリームにブール値のテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="value"> ストリームに書き込む値。</param>
        public override void Write( Boolean value )
        {
            // The base class formats the value and then calls Write(char[]), which ends in the
            // Write overloads that forward to Core.
            base.Write( value );
        }

        /// <summary>
        /// ストリームに 10 進値のテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override void Write( Decimal value )
        {
            base.Write( value );
        }

        /// <summary>
        /// ストリームに常精度浮動小数点値と同様に密度をテキスト表現を汎用書式の数値に変換します。
        /// </summary>
        /// <param name="value">ストリームに書き込む値</param>
        public override void Write( Double value )
        {
            base.Write( value );
        }

        /// <summary>
        /// ストリームに単精度浮動小数点値のテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override void Write( Single value )
        {
            base.Write( value );
        }

        /// <summary>
        /// ストリームの32 ビット符号付き整数値のテキスト表現を汎用書式でける値を表す文字列。 
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override void Write( Int32 value )
        {
            base.Write( value );
        }

        /// <summary>
        /// ストリームに 64 ビット符号付き整数値のテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override void Write( Int64 value )
        {
            base.Write( value );
        }

        /// <summary>
        /// ストリームにオブジェクトのテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override void Write( Object value )
        {
            base.Write( value );
        }

        /// <summary>
        /// の 1 オブジェクトテキスト表現が続く指定した文字列を使用して、汎用の書式でデータをストリームに書き込みます。 
        /// </summary>
        /// <param name="format">複合書式</param>
        /// <param name="arg0">完全な文字列を書き込むオブジェクト</param>
        public override sealed void Write( String format, object arg0 )
        {
            // Formatting goes through the base class, so the wrapper's FormatProvider, taken from
            // Core, governs the format.
            base.Write( format, arg0 );
        }

        /// <summary>
        /// のオブジェクトのテキスト表現が続く指定した文字列を使用して、汎用の書式でデータをストリームに書き込みます。 
        /// </summary>
        /// <param name="format">複合書式</param>
        /// <param name="arg0">オブジェクトに、最初の完全な文字列化</param>
        /// <param name="arg1">オブジェクトに 2 番目の完全な文字列化</param>
        public override sealed void Write( String format, object arg0, object arg1 )
        {
            base.Write( format, arg0, arg1 );
        }

        /// <summary>
        /// のオブジェクトのテキスト表現が続く指定した文字列を使用して、汎用の書式でデータをストリームに書き込みます。 
        /// </summary>
        /// <param name="format">複合書式</param>
        /// <param name="arg0">オブジェクトに、最初の完全な文字列化</param>
        /// <param name="arg1">オブジェクトに 2 番目の完全な文字列化</param>
        /// <param name="arg2">オブジェクトに 3 番目の完全な文字列化</param>
        public override sealed void Write( String format, object arg0, object arg1, object arg2 )
        {
            base.Write( format, arg0, arg1, arg2 );
        }

        /// <summary>
        /// のオブジェクトのテキスト表現が続く指定した文字列を使用して、汎用の書式でデータをストリームに書き込みます。
        /// </summary>
        /// <param name="format">書式設定するために使用する複合書式の文字列</param>
        /// <param name="arg">オブジェクトの形式付け</param>
        public override sealed void Write( String format, params object[] arg )
        {
            base.Write( format, arg );
        }

        /// <summary>
        /// 文字列を書き込みます。
        /// </summary>
        [Conditional( "DEBUG" )]
        protected void WritingString()
        {
        }
        #endregion
        #region TextWriter - public

        /// <summary>
        /// ストリームに文字の配列を書き込みます。  
        /// </summary>
        /// <param name="buffer">ストリームに書き込む文字が含まれる文字配列。</param>
        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "base.Write(char[]) may check." )]
        public override sealed void Write( char[] buffer )
        {
            base.Write( buffer );
        }

        /// <summary>
        /// 配列から指定した領域ストリームに文字の配列を書き込みます。 
        /// </summary>
        /// <param name="buffer">ストリームに書き込む文字が含まれる文字配列。</param>
        /// <param name="index">ストリームに書き込む最初の文字を指定するバッファ内のインデックス</param>
        /// <param name="count">ストリームに書き込む文字数</param>
        /// <exception cref="ArgumentNullException"><paramref name="buffer" /> は null です。</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index" /> または、 <paramref name="count" /> が負の値です。</exception>
        /// <exception cref="ArgumentException"> <paramref name="buffer" /> の長さから <paramref name="index" /> を引いた値が、 <paramref name="count" /> より小さい値です。</exception>
        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "base.Write(char[],int,int) may check." )]
        public override sealed void Write( char[] buffer, int index, int count )
        {
            base.Write( buffer, index, count );
        }

        /// <summary>
        /// 文字配列を書き込みます。
        /// </summary>
        [Conditional( "DEBUG" )]
        protected void WritingChar()
        {
        }

        /// <summary>
        /// 現在の TextReader の行末記号に続くサブクラスのブール値のテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override sealed void WriteLine( bool value )
        {
            Write( value );
            // Every WriteLine overload writes the value and then the newline through the
            // overridable methods, so a subclass that overrides Write also sees values written by
            // WriteLine.
            WriteLine();
        }

        /// <summary>
        /// 現在の TextWriter の行末記号に続くストリームに文字のテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="value">ストリームに書き込む文字。</param>
        public override sealed void WriteLine( char value )
        {
            Write( value );
            WriteLine();
        }
        
        /// <summary>
        /// 現在の TextWriter の行末記号に従うサブクラスの文字の配列のテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="buffer">n ストリームに書き込む文字を指定する char の配列。</param>
        public override sealed void WriteLine( char[] buffer )
        {
            Write( buffer );
            WriteLine();
        }

        /// <summary>
        /// 現在の TextWriter の配列からからのテキストの表現を汎用書式でける行末記号に続くストリームに文字のサブクラス格納されている領域。
        /// </summary>
        /// <param name="buffer">n ストリームに書き込む文字を指定する char の配列。</param>
        /// <param name="index">ストリーム内のバッファから書き込みを開始する文字を格納する配列内の位置。</param>
        /// <param name="count">ストリームに書き込む文字の最大数。</param>
        public override sealed void WriteLine( char[] buffer, int index, int count )
        {
            Write( buffer, index, count );
            WriteLine();
        }

        /// <summary>
        /// 現在の TextWriter の行末記号に続くサブクラスストリームの 10 進値のテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="value"> ストリームに書き込む値</param>
        public override sealed void WriteLine( decimal value )
        {
            Write( value );
            WriteLine();
        }

        /// <summary>
        /// 現在の TextWriter の行末記号に続くストリームに常精度浮動小数点値と同様に密度をテキスト表現を汎用書式の数値に変換するサブクラス。
        /// </summary>
        /// <param name="value"> ストリームに書き込む値。</param>
        public override sealed void WriteLine( double value )
        {
            Write( value );
            WriteLine();
        }

        /// <summary>
        /// 現在の TextWriter の行末記号に続くストリームに単精度浮動小数点値のテキスト表現を汎用書式でける値を文字列に変換サブクラス。 
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override sealed void WriteLine( float value )
        {
            Write( value );
            WriteLine();
        }

        /// <summary>
        /// 現在の TextWriter の行末記号に続くストリームに32 ビット符号付き整数値のテキスト表現を汎用書式でける値を表す文字列をサブクラス。 
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override sealed void WriteLine( int value )
        {
            Write( value );
            WriteLine();
        }

        /// <summary>
        /// 現在の TextWriter の行末記号に続くストリームに 64 ビット符号付き整数値のテキスト表現を汎用書式でける値を表す文字列をサブクラス。 
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override sealed void WriteLine( long value )
        {
            Write( value );
            WriteLine();
        }

        /// <summary>
        /// 現在の TextWriter の行末記号に続くサブクラスのオブジェクトのテキスト表現を汎用書式でける。
        /// </summary>
        /// <param name="value">ストリームに書き込む値。</param>
        public override sealed void WriteLine( object value )
        {
            Write( value );
            WriteLine();
        }
        
        /// <summary>
        /// の 1 オブジェクトのテキスト表現が続く指定された書式設定情報を使用して、現在の TextWriter の行末記号に続くストリームにデータを書き込みサブクラス 
        /// </summary>
        /// <param name="format">複合書式</param>
        /// <param name="arg0">完全な文字列を書き込むオブジェクト</param>
        public override sealed void WriteLine( string format, object arg0 )
        {
            Write( format, arg0 );
            WriteLine();
        }

        /// <summary>
        /// 指定したの 2 つのオブジェクトのテキスト表現が続く書式設定情報を使用して、現在の TextWriter の行末記号に従う、ストリームにデータを書き込みサブクラス 
        /// </summary>
        /// <param name="format">複合書式</param>
        /// <param name="arg0">オブジェクトに、最初の完全な文字列化</param>
        /// <param name="arg1">オブジェクトに 2 番目の完全な文字列化</param>
        public override sealed void WriteLine( string format, object arg0, object arg1 )
        {
            Write( format, arg0, arg1 );
            WriteLine();
        }

        /// <summary>
        /// の指定された 3 つのオブジェクトのテキスト表現が続く指定された書式設定情報を使用して、現在の TextWriter の行末記号に従う、ストリームにデータを書き込みサブクラス 
        /// </summary>
        /// <param name="format">複合書式</param>
        /// <param name="arg0">オブジェクトに、最初の完全な文字列化</param>
        /// <param name="arg1">オブジェクトに 2 番目の完全な文字列化</param>
        /// <param name="arg2">オブジェクトに 3 番目の完全な文字列化</param>
        public override sealed void WriteLine( string format, object arg0, object arg1, object arg2 )
        {
            Write( format, arg0, arg1, arg2 );
            WriteLine();
        }

        /// <summary>
        /// の 1 または複数の表現の 1 つ以上のオブジェクトを指定した書式設定情報を使用して、現在の TextWriter の行末記号に続く文字のデータの表現を文字列に変換し、ストリームに書き込みます。
        /// </summary>
        /// <param name="format">書式設定するために使用する複合書式の文字列</param>
        /// <param name="arg">オブジェクトの形式付け</param>
        public override sealed void WriteLine( string format, params object[] arg )
        {
            Write( format, arg );
            WriteLine();
        }
        
        /// <summary>
        /// 現在の TextReader 行の終端区切り記号を使用して、文字列値とラインを記述します。 
        /// </summary>
        /// <param name="value">ストリームに書き込む文字列。</param>
        public override sealed void WriteLine( string value )
        {
            Write( value );
            WriteLine();
        }
        #endregion
    }

    /// <summary>
    /// コンポジットのテキストライタの基底クラス
    /// </summary>
    /// <typeparam name="TWriter">編集元になる TextReader の種類</typeparam>
    [Serializable]
    [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Intended use." )]
    public abstract partial class TextWriterComposite<TWriter> : TextWriter<TWriter>, IComposite<System.IO.TextWriter> where TWriter : System.IO.TextWriter
    {
        private readonly TWriter _base;

        /// <summary>
        /// コンポジットのテキストライタのインスタンスを初期化します。
        /// </summary>
        /// <param name="baseWriter">編集元になるのテキストライタ</param>
        protected TextWriterComposite( TWriter baseWriter )
        {
            Checker.ArgumentNotNull( baseWriter, "baseWriter" );

            // The writer is fixed at construction; it is never null because the check above throws
            // first.
            this._base = baseWriter;
        }

        /// <summary>
        /// 編集対象のテキストライタを取得します。
        /// </summary>
        protected sealed override TWriter Core { get { return this._base; } }

        // IComposite<>
        System.IO.TextWriter IComposite<System.IO.TextWriter>.CompositeBase { get { return this._base; } }

        /// <summary>
        /// 指定したオブジェクトの文字列表現を含むとみなされるメンバーを取得します。
        /// </summary>
        /// <param name="obj">指定のオブジェクト</param>
        /// <returns>指定したオブジェクトの文字列表現</returns>
        protected static object GetNameValue( object obj )
        {
            Checker.ArgumentNotNull( obj, "obj" );

            // When both a Name and a Key member match, MaxBy on the name length picks which one is
            // called.
            var name_list = new[] { "Name", "Key" };
            var type = obj.GetType();
            // Parameterless instance property getters and methods named Name or Key are collected;
            // static members and members that take arguments are skipped.
            var value = type.GetProperties().Where( prop => name_list.Contains( prop.Name ) ).Select( prop => prop.GetGetMethod() ).Concat( type.GetMethods().Where( method => name_list.Contains( method.Name ) ) )
                .Where( method => method != null && !method.IsStatic && method.GetParameters().Length == 0 ).MaxBy( method => method.Name.Length ).Select( method => method.Invoke( obj, null ) )
                .FirstOrDefault();
            return value;
        }

        /// <summary>
        /// 指定した値の型に対応する Write メソッドを選択して値を表示する。
        /// </summary>
        /// <param name="value">表示する値</param>
        /// <returns>成否</returns>
        protected bool TrySwitchWrite( object value )
        {
            if ( value == null )
            {
                // Null gives false, so the caller can choose its own fallback output.
                return false;
            }

            var type = value.GetType();

            if ( type == typeof( int ) )
            {
                this.Write( (int)value );
            }
            else if ( type == typeof( int? ) )
            {
                // A boxed nullable arrives as its underlying type, so GetType never returns int?;
                // this branch and the other nullable ones are never taken.
                this.Write( ( (int?)value ).Value );
            }
            else if ( type == typeof( long ) )
            {
                this.Write( (long)value );
            }
            else if ( type == typeof( long? ) )
            {
                this.Write( ( (long?)value ).Value );
            }
            else if ( type == typeof( float ) )
            {
                this.Write( (float)value );
            }
            else if ( type == typeof( float? ) )
            {
                this.Write( ( (float?)value ).Value );
            }
            else if ( type == typeof( double ) )
            {
                this.Write( (double)value );
            }
            else if ( type == typeof( double? ) )
            {
                this.Write( ( (double?)value ).Value );
            }
            else if ( type == typeof( bool ) )
            {
                this.Write( (bool)value );
            }
            else if ( type == typeof( bool? ) )
            {
                this.Write( ( (bool?)value ).Value );
            }
            else if ( type == typeof( decimal ) )
            {
                this.Write( (decimal)value );
            }
            else if ( type == typeof( decimal? ) )
            {
                this.Write( ( (decimal?)value ).Value );
            }
            else if ( type == typeof( char ) )
            {
                this.Write( (char)value );
            }
            else if ( type == typeof( char? ) )
            {
                this.Write( ( (char?)value ).Value );
            }
            else if ( type == typeof( string ) )
            {
                this.Write( (string)value );
            }
            else
            {
                // Any type not listed gives false without writing anything.
                return false;
            }

            return true;
        }
    }
}
