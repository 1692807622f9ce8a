/*
 * Writes collections as text tables to an underlying TextWriter. WriteTable runs the header, body
 * and footer hooks in that order, and the chainable methods let callers run those steps
 * separately. The body dispatches on the shape of the data. It skips null and writes a string
 * whole, and it adds a Name or Key label when one is found. Non-jagged arrays are laid out by
 * their dimensions. Nested sequences become lines separated by line breaks, matrices use their two
 * dimensions, and anything else is written item by item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Reflection;

namespace PelsaVan
{
    /// <summary>
    /// テキストテーブル作成クラスの基底クラスです。
    /// </summary>
    [Serializable]
    public abstract class TableWriter : TextWriterComposite<System.IO.TextWriter>
    {
        /// <summary>
        /// TabelWriterクラスを初期化します。
        /// </summary>
        /// <param name="baseWriter">テキストの出力先になるテキスト書き込みクラス</param>
        protected TableWriter( System.IO.TextWriter baseWriter )
            : base( baseWriter )
        {
        }

        /// <summary>
        /// 項目一覧を集計してテーブル化します。
        /// </summary>
        /// <param name="items">テーブル化する項目一覧</param>
        public void WriteTable( IEnumerable items )
        {
            WriteTableHeaderImpl();
            WriteTableCoreImpl( items );
            WriteTableFooterImpl();
        }

        /// <summary>
        /// テーブルのヘッダーを取得します。
        /// </summary>
        /// <returns>テーブル</returns>
        public TableWriter WriteHeader()
        {
            WriteTableHeaderImpl();
            return this;
        }

        /// <summary>
        /// テーブルの先頭の一覧を表示します。
        /// </summary>
        /// <param name="items">テーブルの一覧</param>
        /// <returns>テーブル</returns>
        public TableWriter WriteNextTableItems( params object[] items )
        {
            // A single enumerable argument is unwrapped so that its own elements become the row.
            // Without this, the params array of one element would be written as a nested sequence.
            if ( items != null && items.Length == 1 && items[0] is IEnumerable )
            {
                WriteTableCoreImpl( items[0] as IEnumerable );
            }
            else
            {
                WriteTableCoreImpl( items );
            }

            return this;
        }

        /// <summary>
        /// テーブルの先頭の一覧を表示します。
        /// </summary>
        /// <param name="items">テーブルの一覧</param>
        /// <returns>テーブル</returns>
        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Delegate." )]
        public TableWriter WriteNextTableItems( IEnumerable items )
        {
            WriteTableCoreImpl( items );
            return this;
        }

        /// <summary>
        /// テーブル文字列に行を入れます。
        /// </summary>
        /// <returns>テーブル</returns>
        public TableWriter WriteNextLine()
        {
            WriteLine();
            return this;
        }

        /// <summary>
        /// テーブルのフッターを取得します。
        /// </summary>
        public void WriteFooter()
        {
            WriteTableFooterImpl();
        }

        /// <summary>
        /// テーブルのヘッダーとして初期化します。
        /// </summary>
        /// <summary>表書式の値を取得する。</summary>
        /// <returns>書式の値。</returns>
        public abstract object GetFormat();

        /// <summary>
        /// By default the header writes nothing.
        /// </summary>
        protected virtual void WriteTableHeaderImpl()
        {
        }

        /// <summary>
        /// テーブルのフッターとして初期化を完了します。
        /// </summary>
        protected virtual void WriteTableFooterImpl()
        {
            // The default footer ends the last line of the table.
            WriteLine();
        }

        /// <summary>
        /// 項目一覧を表に追加します
        /// </summary>
        /// <param name="items">項目一覧</param>
        protected internal virtual void WriteTableCoreImpl( IEnumerable items )
        {
            // The nested-line case calls back through this virtual hook, so an override also
            // applies to each inner line.
            WriteTableCore( items );
        }

        /// <summary>
        /// 項目一覧を表に追加します
        /// </summary>
        /// <param name="items">項目一覧</param>
        protected void WriteTableCore( IEnumerable items )
        {
            if ( items == null )
            {
                return;
            }

            // A string is checked first because it is also an IEnumerable of characters. Otherwise
            // it would be written one character at a time.
            if ( items is String )
            {
                Write( items as string );
                return;
            }

            // Looks up a parameterless Name or Key property or method on the collection object and
            // writes its value as a label.
            var name = GetNameValue( items );

            if ( name != null )
            {
                Write( name );
                Write( ":" );
            }

            var arr = items as Array;
            if ( arr != null )
            {
                var type = arr.GetType().GetElementType();
                // Jagged arrays skip this layout and go through the nested-sequence cases below.
                if ( !type.Inherits( typeof( Array ) ) )
                {
                    // foreach visits a multidimensional array with the last dimension changing
                    // fastest. Reversing the lengths puts that fastest dimension first for
                    // WriteArray's counter.
                    WriteArray( arr, arr.GetDimensions().Reverse().ToArray() );
                    return;
                }
            }

            // Order matters: a sequence of strings is also an IEnumerable<IEnumerable> through
            // covariance, so the string cases must come before the generic nested case or every
            // string would be split into characters.
            items.Cache()
                .TypeSwitch()
                .Case<IEnumerable<IEnumerable<string>>>( lines =>
                    {
                        // As for other lines below: the line break goes between lines, and the
                        // footer ends the table, so no blank line (an empty row) follows it.
                        var h = true;
                        foreach ( var line in lines )
                        {
                            if ( h )
                            {
                                h = false;
                            }
                            else
                            {
                                this.WriteLine();
                            }

                            foreach ( var item in line )
                            {
                                this.Write( item );
                            }
                        }
                    } )
                .Case<IEnumerable<string>>( line =>
                    {
                        foreach ( object item in line )
                        {
                            this.Write( item );
                        }
                    } )
                .Case<IEnumerable<IEnumerable>>( lines =>
                    {
                        var h = true;
                        foreach ( var line in lines )
                        {
                            if ( h )
                            {
                                h = false;
                            }
                            else
                            {
                                this.WriteLine();
                            }

                            // Each inner line is dispatched again, so it can be a string, an array
                            // or a further nested sequence.
                            this.WriteTableCoreImpl( line );
                        }
                    } )
                .Case<IMatrix>( matrix => this.WriteArray( items, matrix.DimJ, matrix.DimI ) )
                .Default( () =>
                    {
                        // Fallback: each element is written through Write(object), with no
                        // separators added here.
                        foreach ( var item in items )
                        {
                            this.Write( item );
                        }
                    } );
        }

        private void WriteArray( IEnumerable array, params int[] dim )
        {
            // The counter starts at the lengths themselves, so the first item overflows every
            // position and gets no separator before it.
            var idx = dim.ToArray();
            foreach ( var item in array )
            {
                var j = 0;
                for ( ; j < idx.Length; j++ )
                {
                    // Increments the counter with carry. j becomes the number of dimensions that
                    // wrapped before one could advance.
                    if ( ++idx[j] < dim[j] )
                    {
                        break;
                    }

                    idx[j] = 0;
                }

                // j of zero means no dimension wrapped. j equal to the length happens only for the
                // first item. Neither case writes a separator.
                if ( ( 0 < j ) && ( j < idx.Length ) )
                {
                    // A carry in the lower half writes j empty strings. A carry in the upper half
                    // writes j − Length/2 + 1 line breaks. For a 2×3 array, dim is {3,2}, so the
                    // fourth item has j=1 and is preceded by one line break. A 3-D array gets two
                    // breaks between planes.
                    if ( j < idx.Length / 2 )
                    {
                        for ( var k = 0; k < j; k++ )
                        {
                            this.Write( "" );
                        }
                    }
                    else
                    {
                        j -= idx.Length / 2;
                        for ( var k = -1; k < j; k++ )
                        {
                            this.WriteLine();
                        }
                    }
                }

                this.Write( item );
            }
        }
    }
}
