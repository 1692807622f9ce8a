/*
 * Regex-based reading of HTML text supplied by a subclass through MetaText, without building a
 * document tree. Tags and GetTag turn regex matches into HtmlTag objects that point back into this
 * parser's text, and Title and Text strip markup to give readable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PelsaVan.ComponentModel;

namespace PelsaVan.Net
{
    public abstract class HtmlParser : PelsaVanCore.NonElement
    {
        /// <summary>
        /// One run of tag content: quoted strings, any character that is not a quote, '&gt;' or
        /// whitespace, or whitespace; a '&gt;' inside quotes does not end the tag.
        /// </summary>
        static readonly string __tag_inner = "(\"[^\"]*\"|'[^']*'|[^'\">\\s]|[\\r\\n\\s])*";
        /// <summary>
        /// Needs a letter or underscore right after '&lt;', so closing tags, comments and doctypes
        /// are not returned as tags; group 1 is the tag name.
        /// </summary>
        static readonly Regex __tag_str = new Regex("<([_a-zA-Z]+)" + __tag_inner + ">");
        static readonly Regex __tag = new Regex("<" + __tag_inner + ">");
        static readonly Regex __title = new Regex("<title" + __tag_inner + ">((.|\r|\n)*?)</title>");
        static readonly Regex __script = new Regex("<(no|)script" + __tag_inner + ">(.|\r|\n)+?</(no|)script>");
        static readonly Regex __comment = new Regex("<!--(.|\r|\n)+?-->");
        static readonly Regex __space = new Regex("( |\\s|\r|\n)+");
        public abstract string MetaText { get; }
        /// <summary>
        /// Group 2 is the title body, since group 1 is the last repetition of the tag content; runs
        /// of whitespace become one space and a page with no title gives "".
        /// </summary>
        public string Title { get { var m = __title.Match(MetaText); var s = m.Success ? m.Groups[2].Value : ""; return s.ReplaceByRegex("[\\r\\n\\s]+", " "); } }
        /// <summary>
        /// Order matters: comments first, then script and noscript blocks, then br tags become an
        /// "@@" marker so they survive removal of every other tag and the whitespace collapse, and
        /// only then turn into CRLF.
        /// </summary>
        public string Text { get { return __space.Replace(__tag.Replace(__script.Replace(__comment.Replace(MetaText, " "), " ").ReplaceByRegexWithoutTags("<\\s*[Bb][Rr]\\s*(/|)>", "@@"), " "), " ").Replace("@@", "\r\n"); } }
        /// <summary>
        /// <para>Enumrate All tags.</para>
        /// </summary>
        public IEnumerable<HtmlTag> Tags { get { return ToTags(__tag_str); } }
        /// <summary>
        /// <para>Enumrate Target tags.</para>
        /// </summary>
        public IEnumerable<HtmlTag> GetTag(string name)
        {
            Checker.ArgumentNotNull(name);
            // The name is used as a regex pattern, so "h[1-6]" matches any heading tag; matching
            // ignores case.
            return ToTags(("<(" + name + ")" + __tag_inner + ">").Regex(RegexOptions.IgnoreCase));
        }
        private IEnumerable<HtmlTag> ToTags(Regex regex)
        {
            // Matches shorter than three characters are dropped; each HtmlTag keeps this parser as
            // its parent and the match's position in its text.
            return regex.Matches(MetaText).Cast<Match>().Where(m => m.Success && m.Length >= 3).Select(m => new HtmlTag(this, m.Groups[1].Value, (IndexRange)m));
        }
        public override string ToString()
        {
            return new string(MetaText.Take(32).ToArray());
        }
    }
}
