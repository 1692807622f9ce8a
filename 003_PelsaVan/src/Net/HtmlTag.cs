/*
 * A tag found in a parent's text, kept as index ranges into that text rather than copied strings.
 * The end tag is searched for lazily on first need. Because MetaText returns the tag's own markup,
 * the HtmlParser queries run inside the element, and nested tags get this tag as their parent with
 * ranges relative to its text.
 */
using System;
using System.Linq;

namespace PelsaVan.Net
{
    public sealed class HtmlTag : HtmlParser
    {
        private readonly string _tag_name;
        private readonly HtmlParser _parent;

        private readonly IndexRange _start_range;
        private IndexRange _end_range;

        public HtmlParser Parent { get { return _parent; } }
        public string TagName { get { return _tag_name; } }

        public IndexRange StartTagRange { get { return _start_range; } }
        /// <summary>
        /// Searches only while the stored range is not IsForward, and keeps the result.
        /// </summary>
        public IndexRange EndTagRange { get { if (!_end_range.IsForward) { _end_range = GetEndTag(); } return _end_range; } }

        public string StartTag { get { return Parent.MetaText.Substring(StartTagRange); } }
        public string EndTag { get { return Parent.MetaText.Substring(EndTagRange); } }
        /// <summary>
        /// Spans from the start tag through the end tag, as OverlapOrInterval joins the two ranges.
        /// </summary>
        public string TagInnerMetaText { get { return Parent.MetaText.Substring(StartTagRange.OverlapOrInterval(EndTagRange)); } }

        public sealed override string MetaText { get { return TagInnerMetaText; } }

        internal HtmlTag(HtmlParser parent, string name, IndexRange head)
        {
            _tag_name = name;
            _parent = parent;

            _start_range = head;
            _end_range = new IndexRange(head.Start, head.Length, false);
        }
        private IndexRange GetEndTag()
        {
            // The character just before the closing '>' of the start tag; a '/' there, as in
            // "<br/>", means no end tag exists.
            if (Parent.MetaText[StartTagRange.Next - 2] == '/')
            {
                return IndexRange.Invalid;
            }
            var matcher = "</" + TagName + ">";
            // Takes the first matching close after the start tag, ignoring case; in
            // "<div><div></div></div>" the outer div is paired with the first "</div>".
            var end_ind = Parent.MetaText.IndexOf(matcher, StartTagRange.Next, StringComparison.InvariantCultureIgnoreCase);
            if (end_ind < 0)
            {
                return IndexRange.Invalid;
            }
            var end_range = new IndexRange(end_ind, matcher.Length);
            return end_range;
        }
        public string GetLinkPath(string str)
        {
            Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(str));
            // Only double-quoted values are found, with optional spaces around '=', and the first
            // match in the start tag wins; a missing attribute gives null.
            var mach = StartTag.AllMatchOf(str + " *= *\"([^\\\"]+)\"").FirstOrDefault();
            if (mach == null || !mach.Success)
            {
                return null;
            }
            return mach.Groups[1].Value;
        }
    }
}
