/*
 * Describes how a grid of strings is laid out as text: a width for each column, a height for each
 * row, an alignment, a separator between cells and one between lines. Widths and heights are
 * stored as arrays that repeat cyclically, so a short list covers any number of columns or rows.
 * Lookups fall back to fixed defaults when nothing is set. FromSample measures real cell text to
 * build the arrays, and IsValid tells constructed values from default ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PelsaVan.ComponentModel;
namespace PelsaVan.Text
{
    [Serializable]
    public struct MatrixFormat
    {
        #region Members
        private TextAlignment 
            _align;
        private String
            _separator;
        private String _line_separator;
        /// <summary>
        /// Column widths; after construction this is either null or holds only positive entries.
        /// </summary>
        private Int32[]
            _values_length;
        /// <summary>
        /// Row heights in lines, kept under the same rule as the widths.
        /// </summary>
        private Int32[]
            _line_length;

        #endregion

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static Boolean Equals(Object objA, Object objB)
        {
            return Object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static Boolean ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// Drops zero and negative entries and turns an empty result into null, so a stored array
        /// is either null or non-empty: [0, 3, -1] becomes [3], and [0] becomes null.
        /// </summary>
        private static Int32[] ToValidLengthArray(IEnumerable<Int32> lengths)
        {
            if (lengths == null)
            {
                return null;
            }
            var valid = lengths.Where(len => len > 0).ToArray();
            return valid.Length == 0 ? null : valid;
        }
        public MatrixFormat(IEnumerable<Int32> valuesLength
            , IEnumerable<Int32> linesLength = null
            , TextAlignment textAlign = TextAlignment.ProhibitCutHead
            , String separator = ""
            , String lineSeparator = "\r\n")
        {
            // Separators must not be null, and IsValid relies on this.
            Checker.ArgumentNotNull(separator);
            Checker.ArgumentNotNull(lineSeparator);
            _values_length = ToValidLengthArray(valuesLength);
            _line_length = ToValidLengthArray(linesLength);
            _align = textAlign;
            _separator = separator;
            _line_separator = lineSeparator;
        }
        /// <summary>
        /// Delegates to the sequence overload, passing a sequence built from the single width.
        /// </summary>
        public MatrixFormat(Int32 valuesLength
            , IEnumerable<Int32> linesLength = null
            , TextAlignment textAlign = TextAlignment.ProhibitCutHead
            , String separator ="" 
            , String lineSeparator  = "\r\n") 
            :this(TypeInference.Cache(valuesLength).Repeat(1), linesLength
            ,textAlign, separator,lineSeparator)
        {
             
        }

        public static MatrixFormat FromSample(IEnumerable<IEnumerable<String>> sample, TextAlignment textAlign = TextAlignment.ProhibitCutHead
            , String separator = "", String lineSeparator = "\r\n")
        {
            Checker.ArgumentNotNull(sample);
            var values = new SortedDictionary<Int32, Int32>();
            var lines = new Queue<Int32>();
            foreach (var row in sample)
            {
                Int32 rowmax = 0;
                // Only non-null cells are counted, so a null cell shifts the cells after it one
                // column to the left when widths are measured.
                Int32 index = 0; 
                foreach (var a in row)
                {
                    if (a != null)
                    {
                        rowmax = Math.Max(rowmax,a.CountLine());
                        // A cell's width is its longest line, at least 1. Rows
                        // [["ab","c"],["abcd"]] give column widths 4 and 1.
                        var max = Math.Max(((a.Split(Chars.LineSeparators))).Select(s => s.Length).Max(), 1);
                        values[index] = values.ContainsKey(index)?Math.Max(values[index], max): max;
                        index++;
                    }
                }
                // A row's height is the largest line count of any cell in it, at least 1.
                lines.Enqueue(Math.Max(rowmax, 1));
            }
            return new MatrixFormat(values.Values, lines, textAlign, separator, lineSeparator);
        }

        public Int32 GetMaxLength()
        {
            if (this._values_length == null || this._values_length.Length == 0)
            {
                // 10 is the fallback width when no widths are set.
                return 10;
            }
            return Math.Max(this._values_length.Max(), 1);
        }

        public Int32 StringLength(Int32 columnIndex)
        {
            if (columnIndex < 0 || this._values_length == null || this._values_length.Length == 0)
            {
                return 10;
            }
            // Widths repeat by modulo: with widths [3, 5], column 4 maps to index 0 and gets 3.
            return Math.Max(this._values_length[columnIndex % _values_length.Length], 1);
        }
        public Int32 LineLength(Int32 rowIndex)
        {
            if (rowIndex < 0 || this._line_length == null || this._line_length.Length == 0)
            {
                return 1;
            }
            // Heights cycle the same way, and a missing list or a negative row gives 1.
            return Math.Max(_line_length[rowIndex % _line_length.Length], 1);
        }
        public TextAlignment Alignment
        {
            get
            {
                return this._align;
            }
        }
        public String Separator
        {
            get
            {
                // A default-initialised struct has null separators, so these getters substitute
                // the constructor defaults.
                if (this._separator == null)
                {
                    return "";
                }
                return this._separator;
            }
        }
        public String LineSeparator
        {
            get
            {
                if (this._line_separator == null)
                {
                    return "\r\n";
                }
                return this._line_separator;
            }
        }
        public override string ToString()
        {
            if (this.IsValid)
            {
                var r = NumberFormatOptions.ToStringValid(this._values_length != null,
                            this._values_length.ToStrings()
                                .ConcatItem(this._align.Horizontal().ToString())
                                .ToSingleString(this._separator));

                return r;
            }
            return "Invalid";
        }

        public Boolean IsValid
        {
            // This is false for a default struct because its separators are null. The array checks
            // hold for any constructed value, because empty arrays are stored as null.
            get { return this._separator != null && this._line_separator != null
                && (this._values_length == null || this._values_length.Length >0)
                && (this._line_length == null ||this._line_length.Length > 0);
            }
        }
    }
}
