/*
 * Helpers for fetching pages and resolving links in them, plus conversion between text and HTML
 * entities. GetData downloads through HtmlLocated's per-thread client, GetHtml wraps the decoded
 * text as an HtmlLocated, and MakeRelativePath turns attribute values into absolute URIs. The
 * level-based GetLinks crawls outward from a page, comparing links by path. The entity table
 * __hc_list, built from the HtmlChar enum, drives both text conversions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;

namespace PelsaVan.Net
{
    public static class WebPageExtensions
    {
        #region Equals or override
        /// <summary>
        /// Hidden from the editor; both members only forward to object's static methods.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }
        #endregion

        internal readonly static IEqualityComparer<Uri> __comparer = ComponentModel.ValueComparers.Comparer<Uri>(comparison: Compare).ToEquality();
        public static IEnumerable<Uri> GetLinks(this HtmlLocated input, int level, Predicate<HtmlTag> headerCheck = null)
        {
            Checker.NotNull(input);

            // Level 0 returns only the page's own URI; level 1 adds the links on that page, level
            // 2 the links on those pages, and so on.
            return GetLinks(Enumerable.Empty<Uri>(), input.Path.Cache().Repeat(1), level, headerCheck);
        }
        static IEnumerable<Uri> GetLinks(IEnumerable<Uri> stack, IEnumerable<Uri> input, int level, Predicate<HtmlTag> headerCheck)
        {
            stack = stack.Concat(input);
            if (level <= 0)
            {
                return stack;
            }
            // Each step fetches only the newest set, drops duplicates by path and removes URIs
            // already gathered. The query is deferred: pages are fetched when the result is
            // enumerated, once more on each enumeration.
            return GetLinks(stack, input.SelectMany(url => GetHtml(ToUri(url.AbsoluteUri)).GetLinks(headerCheck)).Distinct(__comparer).Except(stack), level - 1, headerCheck);
        }
        public static int Compare(Uri x, Uri y)
        {
            // Equal paths give 0; otherwise the hash difference only separates unequal paths, it
            // is no alphabetical order.
            var c = x.AbsolutePath == y.AbsolutePath ? 0 : x.AbsolutePath.GetHashCode() - y.AbsolutePath.GetHashCode();
            return c;
        }
        public static Uri ToUri(this string path)
        {
            try
            {
                // A malformed string is reported through Checker.Inform and gives null instead of
                // an exception.
                return new Uri(path);
            }
            catch (Exception ex)
            {
                Checker.Inform(ex);
                return null;
            }
        }
        public static Uri MakeRelativePath(this Uri uri, string path)
        {
            Checker.NotNull(uri);
            Checker.ArgumentNotNull(path);
                if (!path.StartsWith("http:") && !path.StartsWith("https:"))
                {
                    // A path that starts with a slash is joined to scheme and host; any other
                    // non-http path is joined to the current page's directory.
                    if (path.StartsWith("/"))
                    {
                        path = uri.GetLeftPart(UriPartial.Authority) + path;
                    }
                    else
                    {
                        var org = uri.GetLeftPart(UriPartial.Path);
                        org = org.Substring(0, org.LastIndexOf('/'));

                        path = org + "/" + path.TrimStart('/');

                        #region リンクパスの階層を単純化する
                        path = path.Replace("../", "::");
                        path = path.Replace("./", "");
                        for (int old_len = 0; old_len != path.Length; )
                        {
                            old_len = path.Length;
                            path = path.ReplaceByRegexWithoutTags("[^/]+/::", "");
                        }
                        #endregion
                    }
                }
            // Absolute http and https values reach here unchanged.
            return path.ToUri();
        }
        public static HtmlLocated GetHtml(this Uri uri, System.IO.FileInfo cacheFile = null)
        {
            System.Text.Encoding encode;
            var s = HtmlLocated.GetHtmlText(uri.AbsoluteUri, out encode, cacheFile);
            // A page that can't be had gives null, as GetHtmlText does.
            return s == null ? null : new HtmlLocated(s, uri, encode);
        }
        public static byte[] GetData(this Uri uri, int tryCount = 2)
        {
            // Only WebException is caught and retried; other exceptions escape. Null comes back
            // when every attempt fails or when tryCount is zero or less.
            for (int i = 0; i < tryCount; i++)
            {
                try
                {
                    var o = HtmlLocated.Client.DownloadData(uri);
                    return o;
                }
                catch (System.Net.WebException e)
                {
                    Checker.Inform(e,Console.Error);
                }
            }
            return null;
        }

        #region HtmlChar - Enumerable2
        /// <summary>
        /// Maps "&amp;name;" to the character of each HtmlChar member except amp and nbsp, with any
        /// underscores dropped from the name; the two left out are handled by hand so their order
        /// can be controlled.
        /// </summary>
        static readonly IDictionary<string, string> __hc_list = typeof(HtmlChar).GetEnumValues().Cast<HtmlChar>().Where(hc => hc != HtmlChar.amp && hc != HtmlChar.nbsp).ZipKey(hc => "&" + hc.ToString().Replace("_", "") + ";").SelectValues(hc => new string(TypeInference.Array(hc.ToChar()))).ToDictionary();
        #endregion
        public static string RepalceFromHtml(this string s)
        {
            foreach (var l in __hc_list)
            {
                s=s.Replace(l.Key, l.Value);
            }
            s = s.Replace("&nbsp;", " ");
            // "&amp;" is decoded last so an escaped "&amp;lt;" becomes "&lt;", not "<".
            s = s.Replace("&amp;", "&");
            return s;
        }
        public static string RepalceToHtml(this string s)
        {
            // Escaped first, so the '&' of entities added below is not escaped again.
            s = s.Replace("&", "&amp;");
            s = s.Replace(" ", "&nbsp;");
            // The ideographic (full-width) space becomes two &nbsp;, a tab four.
            s = s.Replace("　", "&nbsp;&nbsp;");
            s = s.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
            s = s.Replace("\r", "");
            foreach (var l in __hc_list)
            {
                s = s.Replace(l.Value, l.Key);
            }
            // Last, so the tag it inserts is not passed through the entity table.
            s = s.Replace("\n", "<br>");
            return s;
        }

        #region HtmlChar
        public static char ToChar(this HtmlChar hc)
        {
            // The enum's numeric value is taken as a UTF-16 code unit.
            return (char)hc;
        }
        #endregion
    }
}
