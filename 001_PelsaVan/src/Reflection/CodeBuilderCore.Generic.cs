/*
 * Builds source text from chained calls that write items, parentheses and blocks through the base
 * class's writing methods, and returns the concrete builder so the calls can be chained. Four
 * fields carry state between calls: whether the current statement is finished (so the next item
 * first breaks the line), the kind of the last item, whether writing is inside parentheses, and
 * whether the open block has received any item. Items are written through NextItemCore, which sets
 * the spacing from the last written char and the new item's first char. NextParenthesis and
 * NextBlock save and restore the parenthesis flag around their writing delegates, so they can
 * nest.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;

namespace PelsaVan.Reflection
{
    public abstract partial class CodeBuilderCore<TBuilder> : CodeBuilderCore
        where TBuilder : CodeBuilderCore<TBuilder>
    {
        /// <summary>
        /// NextBlock sets this to true, and any item written clears it, so after the inner delegate
        /// runs it tells whether the block got content.
        /// </summary>
        private bool _block_empty;
        /// <summary>
        /// Kind of the last item written by NextItemCore; OnLastCharChanged resets it to None.
        /// </summary>
        private ItemType _last_item;
        /// <summary>
        /// True while NextParenthesis writes its contents; NextBlock reads it to decide whether a
        /// closing brace finishes the statement.
        /// </summary>
        private bool _parenthesis_inner;
        /// <summary>
        /// When true, the next item, parenthesis or block start is preceded by a line break.
        /// </summary>
        private bool _statement_finished;

        #region Core Items

        /// <summary>
        /// This builder as its own type, returned by the chaining methods.
        /// </summary>
        protected abstract TBuilder Cast { get; }

        protected CodeBuilderCore(TextWriter writer = null)
            : base(writer)
        {
            // Starting finished means the first item written is preceded by a WriteLine call.
            this._statement_finished = true;
        }

        public TBuilder EndStatement()
        {
            // The terminator is skipped if the statement is already finished, if the last item was
            // a block end, or if the last char already equals the terminator's first char (a space
            // if StatementEnds is empty). So "x = 1" gets ";" but "}" gets nothing.
            if (!this._statement_finished
                && this.LastItem != ItemType.BlockEnd
                && this.LastChar != this.StatementEnds.FirstOrDefault(' '))
            {
                this.WriteText(this.StatementEnds);
            }
            this._statement_finished = true;
            return Cast;
        }

        public TBuilder EndDefinition()
        {
            this._statement_finished = true;
            this.SkipSeparatorWriting(0);
            return Cast;
        }

        public new TBuilder SkipLineWriting(int count)
        {
            base.SkipLineWriting(count);
            return Cast;
        }

        public new TBuilder SkipSeparatorWriting(int count)
        {
            base.SkipSeparatorWriting(count);
            return Cast;
        }

        public TBuilder NextLine()
        {
            this.WriteLine();
            // A line break inside an unfinished statement continues that statement, so the new
            // line gets the indent text.
            if (!this._statement_finished)
            {
                this.WriteText(this.IndentText);
            }
            return Cast;
        }

        /// <summary>
        /// Writes the given text and breaks the line without touching the statement state.
        /// </summary>
        public TBuilder NextLine(string lineEnd)
        {
            this.WriteText(lineEnd);
            this.WriteLine();
            return Cast;
        }

        public TBuilder NextItem(string itemText)
        {
            Checker.ArgumentNotNull(itemText);
            this.NextItemCore(itemText);
            return Cast;
        }

        private void NextItemCore(string itemText, ItemType type = ItemType.None)
        {
            Checker.ArgumentNotNull(itemText);
            if (this._statement_finished)
            {
                this.WriteLine();
            }
            // An empty item still causes the pending line break but leaves the item kind and all
            // flags unchanged.
            if (itemText.Length == 0)
            {
                return;
            }
            // The separator is written only when the base check and the char rules both allow it.
            if (this.CheckItemSeparation()
                && this.CheckItemSeparation(itemText[0], type))
            {
                this.WriteText(this.ItemSeparator);
            }
            this.WriteText(itemText);
            this._last_item = type;
            this._statement_finished = false;
            this._block_empty = false;
        }

        /// <summary>
        /// Rules are checked in order, and the first that matches decides. With "f" then "(" as
        /// Begin the result is "f(", because 'f' is a word char. "=" then "(" is separated, because
        /// '=' differs from '(' and is not a word char. "+" then "=" stays "+=", because both are
        /// math symbols that match no rule.
        /// </summary>
        protected virtual bool CheckItemSeparation(char next, ItemType type)
        {
            if (char.IsWhiteSpace(this.LastChar)
                || char.IsWhiteSpace(next))
            {
                return false;
            }

            if (IsWordItem(this.LastChar)
                && IsWordItem(next))
            {
                return true;
            }

            if (type == ItemType.Begin)
            {
                return this.LastChar != next
                    && !IsWordItem(this.LastChar);
            }

            // Nothing goes before a dot, comma, semicolon or closing item, or after a dot or an
            // opening item, so "f(a" and "a.b" stay tight.
            if (next == '.'
                || next == ','
                || next == ';'
                || type == ItemType.End
                || this.LastChar == '.'
                || this.LastItem == ItemType.Begin)
            {
                return false;
            }

            // After a comma any item is separated, giving "a, b".
            if (this.LastChar == ',')
            {
                return true;
            }

            if (char.IsPunctuation(next)
                || char.IsSeparator(next)
                || char.IsNumber(next)
                || char.IsLetterOrDigit(next)
                || char.IsPunctuation(this.LastChar)
                || char.IsSeparator(this.LastChar)
                || char.IsNumber(this.LastChar)
                || char.IsLetterOrDigit(this.LastChar))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Underscores, letters and digits count as word chars; two adjacent word items always need
        /// a separator.
        /// </summary>
        private static bool IsWordItem(char c)
        {
            return c == '_'
                || char.IsLetter(c)
                || (char.IsDigit(c) && c != '.' && c != ',');
        }

        /// <summary>
        /// The base reports each new last char here and the item kind is cleared; NextItemCore sets
        /// it again after its own text, so LastItem holds only until other text is written.
        /// </summary>
        protected sealed override void OnLastCharChanged()
        {
            this._last_item = ItemType.None;
        }

        protected ItemType LastItem
        {
            get { return this._last_item; }
        }
        #endregion

        #region Chars and Texts
        public virtual string StatementEnds { get { return ";"; } }
        public virtual string ArgumentsSeparator { get { return ","; } }
        public virtual string BlockStarts { get { return "{"; } }
        public virtual string BlockEnds { get { return "}"; } }
        public virtual string ParenthesisStarts { get { return "("; } }
        public virtual string ParenthesisEnds { get { return ")"; } }

        #endregion

        public bool IsParenthesisInner
        {
            get { return this._parenthesis_inner; }
        }

        #region Blocks

        public new TBuilder NextIndentedStatements(Action statements)
        {
            base.NextIndentedStatements(statements);
            return Cast;
        }

        /// <summary>
        /// Writes parenthesis with its inner items.
        /// </summary>
        /// <param name="starts">Text star parenthesis.</param>
        /// <param name="ends">Text end parenthesis.</param>
        /// <param name="separator">Text separator each inner text.</param>
        /// <param name="innerWriting">Delegates that write inner parenthesis items.</param>
        public TBuilder NextParenthesis(string starts, string ends, string separator, params Action[] innerWriting)
        {
            Checker.ArgumentNotNull(innerWriting);
            Checker.ArgumentNotNull(starts);
            Checker.ArgumentNotNull(ends);
            Checker.ArgumentNotNull(separator);

            if (this._statement_finished)
            {
                this.WriteLine();
            }
            // Saved and restored so nested parentheses leave the outer flag as it was.
            var last_parenthesis = this._parenthesis_inner;
            {
                this._parenthesis_inner = true;
                // Cleared before the opening item so it stays on the current line instead of
                // starting a new one.
                this._statement_finished = false;
                this._block_empty = false;

                this.NextItemCore(starts, ItemType.Begin);

                // The separator is written before every delegate after the first, and a null later
                // delegate leaves just the separator. Two delegates writing "a" and "b" after "f"
                // give "f(a," then "b" with a separator, then ")".
                if (innerWriting.Length > 0)
                {
                    innerWriting[0]();
                    foreach (var inner in innerWriting.Skip(1))
                    {
                        this.NextItem(separator);
                        if (inner != null)
                        {
                            inner();
                        }
                    }
                }

                this.NextItemCore(ends, ItemType.End);

                // Text after the closing parenthesis continues the same statement.
                this._statement_finished = false;
            }
            this._parenthesis_inner = last_parenthesis;

            return Cast;

        }



        public TBuilder NextParenthesis(string starts, string ends, params Action[] innerWriting)
        {
            return this.NextParenthesis(starts, ends, this.ArgumentsSeparator, innerWriting);
        }



        public TBuilder NextParenthesis(string separator, params Action[] innerWriting)
        {
            return this.NextParenthesis(this.ParenthesisStarts, this.ParenthesisEnds, separator, innerWriting);
        }

        public TBuilder NextParenthesis(params Action[] innerWriting)
        {
            return this.NextParenthesis(this.ParenthesisStarts, this.ParenthesisEnds, this.ArgumentsSeparator, innerWriting);
        }

        public TBuilder NextBlock(Action innerWriting = null)
        {
            // Saved so the block can restore the outer parenthesis state and decide at the end
            // whether the brace finishes the statement.
            var parenthesis_inner = this._parenthesis_inner;
            this._block_empty = true;
            if (innerWriting == null)
            {
                // Without contents both braces go on one line with a separator between them, since
                // '}' is punctuation.
                this.NextItemCore(this.BlockStarts, ItemType.BlockBegin);
                this.NextItemCore(this.BlockEnds, ItemType.BlockEnd);
            }
            else
            {
                // Forcing the finished state puts the opening brace on a new line, and doing it
                // again makes the first inner item start its own line.
                this._statement_finished = true;
                this.NextItemCore(this.BlockStarts, ItemType.BlockBegin);
                this._statement_finished = true;
                // The base indents the contents, and EndStatement closes the last inner statement.
                base.NextIndentedStatements(() =>
                {
                    innerWriting();
                    this.EndStatement();
                });
                // If the delegate wrote no item, the closing brace follows the opening one on the
                // same line; otherwise the finished state left by EndStatement puts it on a new
                // line.
                if (this._block_empty)
                {
                    this._statement_finished = false;
                }
                this.NextItemCore(this.BlockEnds, ItemType.BlockEnd);
            }
            this._block_empty = false;
            // A block outside parentheses finishes the statement, so EndStatement adds nothing
            // after it; inside parentheses, writing continues on the same line.
            this._statement_finished = !parenthesis_inner;
            this._parenthesis_inner = parenthesis_inner;
            return Cast;
        }
        #endregion
    }
}
