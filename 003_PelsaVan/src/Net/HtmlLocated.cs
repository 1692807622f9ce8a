/*
 * Downloads an HTML page, picks a text encoding for it and lets callers read the page's links and
 * images. GetHtmlText fetches raw bytes through a per-thread WebClient, can copy them to a cache
 * file, then decodes them with a default encoding and re-decodes them with each encoding that
 * TryGetEncodings finds named in the text. HtmlLocated keeps the page URI and chosen encoding, so
 * links found by the tag parser in HtmlParser can be resolved against that URI by
 * WebPageExtensions.MakeRelativePath. GetImages downloads each linked resource and tries to decode
 * it as an image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Drawing;
using PelsaVan.ComponentModel;
using PelsaVan.IO;
using L = System.Tuple<System.Uri, System.Drawing.Image, System.IO.MemoryStream>;

namespace PelsaVan.Net
{
    public class HtmlLocated : HtmlText
    {
        // WebClient is not thread safe !
        [ThreadStatic]
        private static WebClient __web_client;
        /// <summary>
        /// Each thread lazily creates its own client on first use, so parallel callers such as
        /// GetImages with pallalel set never share one.
        /// </summary>
        internal static WebClient Client { get { return __web_client ?? (__web_client = new WebClient()); } }

        private readonly Uri _path;
        private readonly Encoding _encode;

        public Uri Path { get { return _path; } }
        public Encoding Encode { get { return _encode; } }

        /// <summary>
        /// Internal: instances come from WebPageExtensions.GetHtml or from the ranking step of
        /// GetLinks.
        /// </summary>
        internal HtmlLocated(string text, Uri path, Encoding encode)
            : base(text)
        {
            _path = path;
            _encode = encode;
        }
        public static string GetHtmlText(string path, out Encoding encode, FileInfo cacheFile = null)
        {
            encode = PelsaVan.IO.TextEncorders.Default;
            // GetData gives null after every download attempt fails, so the method returns null
            // without touching the cache file.
            var data = path.ToUri().GetData();
            if (data == null)
            {
                return null;
            }
            if (cacheFile != null)
            {
                // The raw bytes are cached before decoding; a write IOException is reported and
                // ignored, so caching never stops the decode.
                using (var fs = cacheFile.ToStream(FileOpenOptions.SaveDefault).GetWriter())
                {
                    try
                    {
                        fs.Write(data, 0, data.Length);
                    }
                    catch (IOException ex)
                    {
                        Checker.Inform(ex);
                    }
                }
            }
            {
                // A first decode with the default encoding, so charset names can be searched for
                // in the text.
                var s = new string(encode.GetChars(data));
                // Every candidate is applied in order and each success overwrites the previous
                // one, so the last decodable candidate wins; the charset= value comes last.
                foreach (var en in TryGetEncodings(s))
                {
                    try
                    {
                        s = new string(en.GetChars(data));
                        encode = en;
                    }
                    catch (Exception ex)
                    {
                        Checker.Inform(ex);
                    }
                }
                return s;
            }
        }
        private static IEnumerable<Encoding> Encodings()
        {
            yield return Encoding.Default;
            yield return Encoding.UTF8;
            yield return Encoding.UTF7;
            yield return Encoding.UTF32;
            yield return Encoding.ASCII;
            yield return Encoding.Unicode;
            yield return Encoding.BigEndianUnicode;
        }
        private static IEnumerable<Encoding> TryGetEncodings(string text)
        {
            foreach (var en in Encodings())
            {
                // Matches the BodyName anywhere in the text; for example a page containing "utf-8"
                // yields UTF8 even if the text only mentions it.
                if (text.IndexOf(en.BodyName, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    yield return en;
                }
            }
            var encode_ind = text.IndexOf("charset=", StringComparison.InvariantCultureIgnoreCase);
            if (encode_ind >= 0)
            {
                encode_ind += "charset=".Length;
                // The name runs to the next double quote: for content="text/html;
                // charset=Shift_JIS" the name is Shift_JIS. In charset="utf-8" a quote follows at
                // once, the name is empty, GetEncoding throws, and nothing is yielded here.
                var encode_end=text.IndexOf('"', encode_ind);
                if (encode_end >= 0)
                {
                    var encode_name = text.Substring(encode_ind, encode_end - encode_ind);
                    Encoding res = null;
                    try
                    {
                        res = Encoding.GetEncoding(encode_name);
                    }
                    catch (Exception ex)
                    {
                        Checker.Inform(ex);
                    }
                    if (res != null)
                    {
                        yield return res;
                    }
                }
            }
        }

        /// <summary>
        /// <para>Get links from Current Path .</para>
        /// </summary>
        public IEnumerable<Uri> GetLinks(Predicate<HtmlTag> headerCheck = null, System.Func<HtmlLocated, HtmlTag, Uri, double> ranking = null)
        {
            // Reads href attributes; GetImageLinks reads src through the same private method.
            var links = GetLinks(headerCheck, "href", ranking);
            return links;
        }
        /// <summary>
        /// <para>Get images from Current Path .</para>
        /// </summary>
        public IEnumerable<Uri> GetImageLinks(Predicate<HtmlTag> headerCheck = null, System.Func<HtmlLocated, HtmlTag, Uri, double> ranking = null)
        {
            var links = GetLinks(headerCheck, "src", ranking);
            return links;
        }
        /// <summary>
        /// <para>Get links from Current Path .</para>
        /// </summary>
        private IEnumerable<Uri> GetLinks(Predicate<HtmlTag> headerCheck, string str, System.Func<HtmlLocated, HtmlTag, Uri, double> ranking)
        {
            // A null filter accepts every tag.
            headerCheck = headerCheck ?? (tag => true);
            IEnumerable<KeyValuePair<HtmlTag, Uri>> links = Tags.ZipValue(tag =>
            {
                var link = tag.GetLinkPath(str);
                // Attribute values are resolved against this page's URI; a value that cannot
                // become a Uri gives null and the tag is skipped.
                var path = link == null ? null : WebPageExtensions.MakeRelativePath(Path, link);
                if (path == null || !headerCheck(tag))
                {
                    return null;
                }
                // Absolute strings are the distinct key, so the same target reached by different
                // relative forms appears once, and the string is turned back into a Uri by
                // MakeRelativePath.
                return path.AbsoluteUri;
            }).Where(pair => pair.Value!=null).Distinct(pair => pair.Value).SelectValues(p => WebPageExtensions.MakeRelativePath(Path, p));
            if (ranking != null)
            {
                // Ascending order, so lower scores come first; the callback gets the tag's own
                // markup wrapped as a page with this page's URI and encoding.
                links = links.OrderBy(pair =>
                {
                    var h = new HtmlLocated(pair.Key.TagInnerMetaText, _path, _encode);
                    double d = ranking(h, pair.Key, pair.Value);
                    return d;
                });
            }
            // Materialized here, so the download-free parsing runs once per call rather than on
            // each enumeration.
            var ls = links.SelectValue().ToArray();
            return ls;
        }
        /// <summary>
        /// <para>Get Images from Current Path .</para>
        /// </summary>
        public IEnumerable<L> GetImages(Predicate<HtmlTag> headerCheck = null, bool pallalel = false)
        {
            // Both src and href targets are tried, since linked pages may also point straight at
            // image files.
            var links = GetImageLinks(headerCheck).Concat(GetLinks(headerCheck));
            if (pallalel)
            {
                // Without AsOrdered, a parallel query does not keep the link order in its results.
                links = links.AsParallel();
            }
            // Lazy: nothing is downloaded until the result is enumerated, and each enumeration
            // downloads again.
            return links.Select(uri =>
            {
                try
                {
                    var data = uri.GetData();
                    if (data == null)
                    {
                        return null;
                    }
                    var memory_stream = new MemoryStream(data);
                    // The stream is returned with the image because Image.FromStream needs its
                    // stream open for the image's lifetime; the caller owns both and disposes
                    // them.
                    return new L(uri, Image.FromStream(memory_stream), memory_stream);
                }
                catch (Exception e)
                {
                    // Any download or decode failure is printed and the URI dropped, so non-image
                    // links simply vanish from the result.
                    Console.WriteLine(e.Message + " " + uri.AbsolutePath);
                    return null;
                }
            }).Where(t => t != null);
        }
    }
}
