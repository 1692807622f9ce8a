/*
 * Crawls HTML pages from a start page down to a bounded link depth. Visited page keys and
 * downloaded resource keys are kept in two sorted sets keyed by PathText. Each page is either used
 * as given or, outside static mode, loaded into a WebBrowser on a small translucent form, so the
 * callback receives the browser's body HTML paired with the original page. Both sets are saved to
 * one text file as visited keys, a '##' line, then downloaded keys. Calling LoadList before Crawl
 * lets a run skip pages saved earlier, and SaveList afterwards records the new ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PelsaVan.Collections.Generic;
using PelsaVan.IO;
using PelsaVan.Windows.Forms;

namespace PelsaVan.Net
{
    public class WebCrawler
    {
        /// <summary>
        /// Keys added through PathText always contain '/' and '?', so none can equal this line.
        /// </summary>
        private const String __separator = "##";
        private readonly SortedSet<String> _visited;
        private readonly SortedSet<String> _downloaded;
        private FileInfo _root_file;

        public WebCrawler(FileInfo rootFile = null)
        {
            TypeInference.SetNew(out _visited);
            TypeInference.SetNew(out _downloaded);
            // Without a file, the list lives at dl-img/uri_list.txt under the desktop.
            _root_file = rootFile ?? Files.DeskTop.GetRelativeDirectory(@"dl-img").GetRelativeFile("uri_list.txt");
        }

        public FileInfo RootFile
        {
            get { return _root_file; }
            // A null value keeps the current file.
            set { _root_file = value ?? _root_file; }
        }
        public DirectoryInfo RootDirectory
        {
            get { return _root_file.Directory; }
            // Moves the list file to another directory under the same name; a null value rebuilds
            // the same path.
            set { _root_file = (value ?? _root_file.Directory).GetRelativeFile(_root_file.Name); }
        }
        public Int32 CountVisited { get { return _visited.Count; } }
        public Int32 CountDownloaded { get { return _downloaded.Count; } }

        /// <summary>
        /// Keys go through PathText, so scheme, port and fragment are ignored and the case of the
        /// path doesn't matter.
        /// </summary>
        public void Downloaded(Uri uri) { _downloaded.Add(PathText(uri)); }
        public Boolean IsDownloaded(Uri uri) { return _downloaded.Contains(PathText(uri)); }

        public void SaveList()
        {
            var saver = Files.Text();
            // Overwrites the file with the visited keys, the separator, then the downloaded keys,
            // each set in sorted order.
            saver.Save(_visited.ConcatItem(__separator).Concat(_downloaded), _root_file, FileOpenOptions.Override, true);
        }
        public void LoadList()
        {
            var loader = Files.Text();
            // The lines are materialised once because they are read twice. Lines before the first
            // '##' become visited keys and lines after it become downloaded keys, merged into the
            // current sets. A file without the separator loads every line as visited.
            var lines = loader.Load(_root_file, FileOpenOptions.Unselectable).ToArrayCast<string>();
            _visited.AddRange(lines.TakeWhile(line => line != __separator));
            _downloaded.AddRange(lines.SkipWhile(line => line != __separator).Skip(1));
        }

        public void Crawl(HtmlLocated firstHtml, Int32 depth, Func<Uri, Boolean> check, Action<HtmlLocated, HtmlLocated> updatedAndOriginal, Boolean staticMode = false, Func<HtmlLocated, HtmlTag, HtmlLocated, Uri, Double> ranking = null)
        {
            Checker.ArgumentNotNull(firstHtml, 1);
            Checker.ArgumentNotNull(updatedAndOriginal, 1);
            if (check == null)
                check = _ => true;
            // A null check accepts every link. Depth goes through Limit with bounds 0 and 16
            // before the recursion starts at the top page.
            Crawl(firstHtml, TypeInference.Limit(depth, 0, 16), true, check, updatedAndOriginal, staticMode, ranking);
        }
        private void Crawl(HtmlLocated html, Int32 level, Boolean isTop, Func<Uri, Boolean> check, Action<HtmlLocated, HtmlLocated> updatedAndOriginal, Boolean staticMode, Func<HtmlLocated, HtmlTag, HtmlLocated, Uri, Double> ranking)
        {
            // A linked page that can't be had is passed over.
            if (html == null)
                return;
            var html_path = PathText(html.Path);
            // An already visited page is skipped only at the last level. With levels left it is
            // loaded again so its links are followed, but the callback isn't repeated.
            if (_visited.Contains(html_path) && level <= 0)
                return;
            DynamicalUpdateHtml(html, isTop, (reloaded, current) =>
            {
                var title = html.Title + "  (" + html.Path.AbsolutePath + html.Path.Query + ")";
                if (!_visited.Contains(html_path)) {
                    Console.WriteLine(@"VISIT " + title);
                    _visited.Add(html_path);
                    updatedAndOriginal(reloaded, current);
                }
                if (level > 0) {
                    Console.WriteLine(@"ENTER " + title);
                    // The ranking adapter passes GetLinks' (inner, tag, uri) to the caller's
                    // ranking as (reloaded, tag, inner, uri).
                    foreach (var uri in reloaded.GetLinks(null, ranking == null
                        ? (Func<HtmlLocated, HtmlTag, Uri, Double>)null : (inner, tag, uri) => ranking(reloaded, tag, inner, uri))) {
                        // Only links that pass check and whose path ends in '.html' or '/', in any
                        // case, are followed, one level lower.
                        if (check(uri) && ((uri.AbsolutePath.ToLower().EndsWith(".html")) || (uri.AbsolutePath.ToLower().EndsWith(@"/")))) {
                            // In dynamic mode this recursion runs inside the parent's timer
                            // handler, so the child's form opens while the parent's form is still
                            // shown.
                            Crawl(uri.GetHtml(), level - 1, false, check, updatedAndOriginal, staticMode, ranking);
                        }
                    }
                }
            }, staticMode);
        }
        private static void DynamicalUpdateHtml(HtmlLocated current, Boolean isTop, Action<HtmlLocated, HtmlLocated> updatedAndOriginal, Boolean staticMode)
        {
            // Static mode calls back at once with the same page as both arguments.
            if (staticMode)
                updatedAndOriginal(current, current);
            else {
                var form = new Form();
                var browser = new WebBrowser { Dock = DockStyle.Fill };
                var timer1 = new System.Windows.Forms.Timer();
                var timer2 = new System.Windows.Forms.Timer();
                form.Controls.Add(browser);
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.ControlBox = false;
                form.ShowInTaskbar = false;
                form.FormBorderStyle = FormBorderStyle.None;
                form.Opacity = 0.22;
                timer1.Interval = 2000;
                timer2.Interval = 2000;
                // Navigation starts 2 seconds after the form loads, through timer1.
                form.Load += (sender, e) =>
                {
                    timer1.Enabled = true;
                };
                timer1.Tick += (sender, e) =>
                {
                    timer1.Enabled = false;
                    browser.Navigate(current.Path);
                };
                browser.DocumentCompleted += (sender, e) =>
                {
                    // Each completed document restarts timer2, so the page is read 2 seconds after
                    // the last DocumentCompleted.
                    timer2.Enabled = false;
                    Thread.Sleep(10);
                    timer2.Enabled = true;
                };
                timer2.Tick += (sender, e) =>
                    {
                        timer2.Enabled = false;
                        // Any exception, including one from the callback and the nested crawl it
                        // runs, is dropped. The timers still stop, and every page except the top
                        // one closes its form.
                        try {
                            var doc = browser.Document.Body.InnerHtml;
                            // The snapshot uses the browser's body HTML but keeps the original
                            // path and encoding.
                            var updated = new HtmlLocated(doc, current.Path, current.Encode);
                            lock (form) {
                                if (updatedAndOriginal != null)
                                    updatedAndOriginal(updated, current);
                                // The callback is cleared after its first run, so later ticks
                                // can't repeat it.
                                updatedAndOriginal = null;
                            }
                        } catch (Exception) {
                        } finally {
                            timer1.Enabled = false;
                            timer2.Enabled = false;
                            if (!isTop)
                                form.Close();
                        }
                    };
                try {
                    // The form is shown at 20,20 with a size of 300×200, and exceptions from
                    // showing it are dropped.
                    form.ShowDialogLocated(null, false, new Rectangle(20, 20, 300, 200));
                } catch (Exception) {
                }
            }
        }
        public static String PathText(Uri uri)
        {
            Checker.NotNull(uri, 1);
            return uri.Host + @"/" +
                uri.AbsolutePath.ToLower() + @"?" + uri.Query;
        }
    }
}
