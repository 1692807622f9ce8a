/*
 * Static factories for WinForms and WPF windows: console imitations, screen and cursor wrappers,
 * image viewers, a version-info view, tab forms, file, folder and color pickers, and small
 * value-input dialogs. All typed image-viewer overloads convert to ImageData and share
 * ImageViewFormSet for the title, topmost state and optional checkered background. The SetSync*
 * helpers tie a ValueWatcher<bool> two-way to a control's visibility, enabled or checked state.
 * They use IsBinding/Bind so a second call for the same control returns false. The splash window
 * lives in one static field that DeleteSplashWindow clears and hides.
 */
using PelsaVan.Drawing;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    /// <summary> Window定義, 作成 </summary>
    public static class WindowForms
    {
        /// <summary>
        /// EditorBrowsableState.Never keeps this forwarder to object.Equals out of editor
        /// completion lists, so the class's member list shows only its factories.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB) => object.Equals(objA, objB);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) => object.ReferenceEquals(objA, objB);

        #region [Console Base]

        /// <summary> コンソール操作ウィンドウ </summary>
        public static IConsoleWindow Console => Consoles.__default;

        /// <summary>	指定した通りの状態に初期化された IConsoleWindow を作成し、指定した動作の終了時に指定した動作を行います。 </summary>
        public static IConsoleWindow ConsoleImitation(string title = null, string nextCheck = "\u3000>",
            ADialogSyncCallback callBack = null, IWin32Window owner = null, TextWriter switchWriter = null, TextReader switchReader = null) {
            // The console form gets the prompt string and optional redirect writer and reader; the
            // synchronizer adds the completion callback and owner window.
            var con = new ConsoleSynchronizer(new ConsoleForm(nextCheck, switchWriter, switchReader), callBack, owner);
            // A null title leaves the synchronizer's own starting title in place.
            if (title != null) con.Title = title;
            return con;
        }

        #endregion

        #region [Screen]

        /// <summary> 指定中のスクリーン </summary>
        public static IOnScreen Screen(int index = -1) {
            // An index outside the AllScreens range, including the default -1, falls back to the
            // primary screen. With two screens, 1 selects the second screen, and 2 or -1 selects
            // the primary one.
            var scs = System.Windows.Forms.Screen.AllScreens;
            var sc = System.Windows.Forms.Screen.PrimaryScreen;
            if (0 <= index && index < scs.Length) {
                sc = scs[index];
            }
            // A new wrapper is built on every call, so PrimaryScreen and DeskTop return a fresh
            // object each time they are read.
            return new BaseWindowScreen(sc);
        }

        /// <summary> プライマリスクリーン </summary>
        public static IOnScreen PrimaryScreen => Screen();

        /// <summary> デスクトップ(全スクリーン範囲) </summary>
        public static IOnScreen DeskTop => new BaseWindowScreens();

        /// <summary> 現在のマウス位置, コンソールの背景色等が操作できる。 </summary>
        public static IOnScreen Cursor => __cursor;

        /// <summary>
        /// Unlike the screen properties, the cursor wrapper is created once and shared by every
        /// read of Cursor.
        /// </summary>
        static readonly IOnScreen __cursor = new BaseCursor();

        #endregion

        #region [Window]

        /// <summary> 指定した <see cref="Form"/> をIWindow化したものを作成 </summary>
        public static IPanel WindowArea(this Form form) {
            // The form is checked through Checker.ArgumentNotNull before it is wrapped; the Window
            // overload below does the same.
            Checker.ArgumentNotNull(form, 1);
            var area = new BasePanelFormArea(form);
            return area;
        }

        /// <summary> 指定した <see cref="Window"/> をIWindow化したものを作成 </summary>
        public static IWindow WindowArea(Window window) {
            Checker.ArgumentNotNull(window, 1);
            var area = new BaseWindowArea(window);
            return area;
        }

        #endregion [Window]

        #region [Image View]

        #region - ImagesView overrides -

        /// <summary> <see cref="ImageViewForm"/>を複数を参照するために, 指定した<see cref="IEnumerable{T}"/>に含まれるすべての要素大きさを同じにして作成した、複数の <see cref="BitmapBuilder"/> 系列を使用する場合、それら操作用に <see cref="ImageViewForm"/> を作成します。
        /// 上下左右キーでの画像のスクロールか、右クリックによる画像の切り替えを行います。
        /// interval に正数を指定すると、Imageの順次読み出しタスクが登録されます。 </summary>
        public static ImageViewForm ImagesView(this IEnumerable<BitmapBuilder> images,
            string text = null, string title = null, bool nonTransparent = false, int interval = -1) {
            // Each element goes through its explicit conversion to ImageData, and the result is
            // handed to the ImageData overload. All four typed sequence overloads therefore share
            // that overload's enumeration, timer and disposal logic.
            return ImagesView(Enumerable2.Where(images).Select(img => (ImageData)img), text, title, nonTransparent, interval);
        }

        /// <summary> <see cref="ImageViewForm"/>を複数を参照するために, 指定した<see cref="IEnumerable{T}"/>に含まれるすべての要素大きさを同じにして作成した、複数の <see cref="MetaImageBuilder"/> 系列を使用する場合、それら操作用に <see cref="ImageViewForm"/> を作成します。
        /// 上下左右キーでの画像のスクロールか、右クリックによる画像の切り替えを行います。
        /// interval に正数を指定すると、Imageの順次読み出しタスクが登録されます。 </summary>
        public static ImageViewForm ImagesView(this IEnumerable<MetaImageBuilder> images,
            string text = null, string title = null, bool nonTransparent = false, int interval = -1) {
            return ImagesView(Enumerable2.Where(images).Select(img => (ImageData)img), text, title, nonTransparent, interval);
        }

        /// <summary> <see cref="ImageViewForm"/>を複数を参照するために, 指定した<see cref="IEnumerable{T}"/>に含まれるすべての要素大きさを同じにして作成した、複数の <see cref="GifData"/> 系列を使用する場合、それら操作用に <see cref="ImageViewForm"/> を作成します。
        /// 上下左右キーでの画像のスクロールか、右クリックによる画像の切り替えを行います。
        /// interval に正数を指定すると、Imageの順次読み出しタスクが登録されます。 </summary>
        public static ImageViewForm ImagesView(this IEnumerable<GifData> images,
            string text = null, string title = null, bool nonTransparent = false, int interval = -1) {
            return ImagesView(Enumerable2.Where(images).Select(img => (ImageData)img), text, title, nonTransparent, interval);
        }

        /// <summary> <see cref="ImageViewForm"/>を複数を参照するために, 指定した<see cref="IEnumerable{T}"/>に含まれるすべての要素大きさを同じにして作成した、複数の <see cref="Image"/> 系列を使用する場合、それら操作用に <see cref="ImageViewForm"/> を作成します。
        /// 上下左右キーでの画像のスクロールか、右クリックによる画像の切り替えを行います。
        /// interval に正数を指定すると、Imageの順次読み出しタスクが登録されます。 </summary>
        public static ImageViewForm ImagesView(this IEnumerable<Image> images,
            string text = null, string title = null, bool nonTransparent = false, int interval = -1) {
            return ImagesView(Enumerable2.Where(images).Select(img => (ImageData)img), text, title, nonTransparent, interval);
        }

        #endregion

        /// <summary> 指定した <see cref="BitmapBuilder"/> のImageの参照用 <see cref="ImageViewForm"/> を作成します。 </summary>
        public static ImageViewForm ImageView(this BitmapBuilder image,
            string text = null, string title = null, bool nonTransparent = false, Action<MouseEventHandler<ImageViewForm>> mouseEvent = null) => ImageView((ImageData)image, text, title, nonTransparent, mouseEvent);

        /// <summary> 指定した <see cref="MetaImageBuilder"/> のImageの参照用 <see cref="ImageViewForm"/> を作成します。 </summary>
        public static ImageViewForm ImageView(this MetaImageBuilder image,
            string text = null, string title = null, bool nonTransparent = false, Action<MouseEventHandler<ImageViewForm>> mouseEvent = null) => ImageView((ImageData)image, text, title, nonTransparent, mouseEvent);

        /// <summary> 指定した <see cref="GifData"/> のImageの参照用 <see cref="ImageViewForm"/> を作成します。 </summary>
        public static ImageViewForm ImageView(this GifData image,
            string text = null, string title = null, bool nonTransparent = false, Action<MouseEventHandler<ImageViewForm>> mouseEvent = null) => ImageView((ImageData)image, text, title, nonTransparent, mouseEvent);

        /// <summary> 指定した <see cref="Image"/> のImageの参照用 <see cref="ImageViewForm"/> を作成します。 </summary>
        public static ImageViewForm ImageView(this Image image,
            string text = null, string title = null, bool nonTransparent = false, Action<MouseEventHandler<ImageViewForm>> mouseEvent = null) => ImageView((ImageData)image, text, title, nonTransparent, mouseEvent);

        /// <summary> <see cref="ImageViewForm"/>を複数を参照するために, 指定した<see cref="IEnumerable{T}"/>に含まれるすべての要素大きさを同じにして作成した、複数の <see cref="ImageData"/> 系列を使用する場合、それら操作用に <see cref="ImageViewForm"/> を作成します。
        /// 上下左右キーでの画像のスクロールか、右クリックによる画像の切り替えを行います。
        /// interval に正数を指定すると、Imageの順次読み出しタスクが登録されます。 </summary>
        public static ImageViewForm ImagesView(this IEnumerable<ImageData> images,
            string text = null, string title = null, bool nonTransparent = false, int interval = -1) {
            // The enumerator is held for the form's whole lifetime and advanced lazily, one
            // element per click or timer tick.
            var en = images.GetEnumerator();
            // An empty sequence creates no form and returns null, so callers must check the result
            // before showing it.
            if (!en.MoveNext()) return null;

            // The timer is declared before the mouse handler so the handler captures it. It stays
            // null when interval is not positive, so right-clicks then toggle nothing.
            Timer timer = null;
            // Disposing nulls the enumerator, so repeated calls do nothing and the mouse handler
            // stops advancing. This happens at the end of the sequence, on an exception, and when
            // the form closes.
            var dispose = new Action(() => { if (en == null) return; en.Dispose(); en = null; });
            // The handler captures ivf before it exists; it is assigned at construction below.
            ImageViewForm ivf = null;

            var mouseEvent = new Action<MouseEventHandler<ImageViewForm>>(e => {
                // A right-button press pauses or resumes the slideshow. A null event is a timer
                // tick, so ticks never toggle the timer.
                if (timer != null && e != null && e.Type == MouseEventType.RightDown) {
                    var tim = timer;
                    tim.Enabled = !tim.Enabled;
                }
                // Because && binds tighter than ||, the handler returns when the enumerator is
                // gone, or when the event is real but not a left press. So only left presses and
                // timer ticks advance.
                if (en == null || e != null && e.Type != MouseEventType.LeftDown)
                    return;

                try {
                    // A null element is skipped but still consumes a step, and the previous image
                    // stays displayed. Reaching the end disposes the enumerator and leaves the
                    // last image on screen.
                    if (en.MoveNext()) {
                        if (en.Current != null) ivf.SetImage(en.Current);
                    } else dispose();
                } catch (Exception) { dispose(); }
            });

            // Current is the first element, already fetched by the MoveNext above.
            ivf = new ImageViewForm(en.Current, text, mouseEvent);
            ImageViewFormSet(ivf, title, nonTransparent);

            // Closing the form releases the enumerator even if the sequence was never finished.
            ivf.Closed += (_, __) => dispose();

            if (interval > 0) {
                // With System.Windows.Forms in scope, this is the WinForms timer, so Tick runs on
                // the UI thread alongside the mouse events.
                timer = new Timer();
                timer.Interval = interval;
                // The timer starts only when the form loads, so the slideshow begins once the
                // window is shown rather than at creation.
                ivf.Load += (_, __) => timer.Enabled = true;
                // A tick calls the handler with null, which advances exactly like a left click.
                timer.Tick += (_, __) => mouseEvent(null);

                // SizeRatioDesired starts at 1 for the slideshow. Whenever the timer is disabled,
                // whether paused by right-click, not yet loaded or stopped, any size change
                // switches it to SizeRatioMax.
                ivf.SizeRatioDesired = 1;
                ivf.SizeChanged += (_, __) => {
                    if (timer.Enabled) return;
                    ivf.SizeRatioDesired = ivf.SizeRatioMax;
                };
            }
            return ivf;
        }

        /// <summary> 指定した <see cref="ImageData"/> のImageの参照用 <see cref="ImageViewForm"/> を作成します。 </summary>
        public static ImageViewForm ImageView(this ImageData image,
            string text = null, string title = null, bool nonTransparent = false, Action<MouseEventHandler<ImageViewForm>> mouseEvent = null) {
            // The single-image view passes the caller's mouse handler through unchanged and has no
            // timer or enumerator.
            var ivf = new ImageViewForm(image, text, mouseEvent);
            ImageViewFormSet(ivf, title, nonTransparent);
            return ivf;
        }

        static void ImageViewFormSet(this ImageViewForm ivf, string title, bool nonTransparent) {
            // Only a non-null title overrides the form text.
            if (title != null) ivf.Text = title;
            // Every viewer starts topmost; VersionView turns this back off afterwards.
            ivf.TopMost = true;

            if (nonTransparent) {
                // AllowTransparency is turned off, and the form gets a tiled checkered background
                // instead.
                ivf.AllowTransparency = !nonTransparent;
                if (nonTransparent) {
                    // The tile is 16 pixels square, split into 8-pixel quadrants. min and max (0
                    // and 7) bound the top-left quadrant, and half and first (8 and 15) bound the
                    // bottom-right one.
                    const int size = 16;
                    const int half = size / 2;

                    const int min = 0;
                    const int max = half - 1;
                    const int first = size - 1;

                    var bb = BitmapBuilder.CreateIndexed(size, size, 2);
                    var mergeArgs = ColorTableMergeArguments.Default | ColorTableMergeArguments.IndexOut;
                    mergeArgs.IndexMargin = 0;
                    // The palette is set from the two sample colors Gray and LightGray, with an
                    // IndexMargin of 0.
                    bb.ColorIndexTable.SetFromSample(TypeInference.Array(new[] { Color.Gray, Color.LightGray }), mergeArgs);
                    // Index 1 is written where exactly one of x < 8 and y < 8 holds. For example,
                    // (3,10) gives true ^ false = 1, while (3,3) and (10,10) give 0. This makes a
                    // 2×2 checkerboard of 8-pixel squares.
                    bb.Filter((x, y, index) => x < half ^ y < half ? 1 : 0);
                    // The next eight lines store the bitwise complement of the current index at
                    // the four corners of the top-left quadrant and the four corners of the
                    // bottom-right quadrant, the two quadrants the filter set to 0.
                    bb.SetPixelIndex(min, min, ~bb.GetPixelIndex(min, min));
                    bb.SetPixelIndex(max, min, ~bb.GetPixelIndex(max, min));
                    bb.SetPixelIndex(min, max, ~bb.GetPixelIndex(min, max));
                    bb.SetPixelIndex(max, max, ~bb.GetPixelIndex(max, max));
                    bb.SetPixelIndex(half, half, ~bb.GetPixelIndex(half, half));
                    bb.SetPixelIndex(first, half, ~bb.GetPixelIndex(first, half));
                    bb.SetPixelIndex(half, first, ~bb.GetPixelIndex(half, first));
                    bb.SetPixelIndex(first, first, ~bb.GetPixelIndex(first, first));
                    ivf.BackgroundImage = bb.Bitmap();
                    // Tiling repeats the 16-pixel pattern across the whole client area, whatever
                    // the form's size.
                    ivf.BackgroundImageLayout = ImageLayout.Tile;
                }
            }
        }

        #endregion [Image View]


        #region IVersionible Info


        /// <summary> アプリケーションの情報を <see cref="ImageViewForm"/> で示すウィンドウを作成します。 </summary>
        public static ImageViewForm VersionView(Image image, string name = null, bool clickClose = true) {
            // vis collects the short display information that becomes the window title; tis builds
            // the body text shown in the viewer.
            var vis = new StringWriter();
            var tis = new StringWriter();
            vis.WriteInformation(null, AssemblyInfoFormats.DisplayInfo);

            // When a name is given, it heads the body, followed by a blank line.
            if (name != null) {
                tis.WriteLine(name);
                tis.WriteLine();
            }

            // The full information is written with the Software and Products flags masked out of
            // FullInfo.
            tis.WriteInformation(null, AssemblyInfoFormats.FullInfo & ~AssemblyInfoFormats.Software & ~AssemblyInfoFormats.Products);
            tis.WriteLine();
            tis.WriteLine();
            tis.WriteLine("Including :");
            // Each assembly returned for CompilerOptions.PelsaVan is listed under the "Including
            // :" heading in Display format, with a line break after each one.
            foreach (var item in ModuleInfoExtensions.GetAssemblies(CompilerOptions.PelsaVan)) {
                tis.WriteInformation(item, AssemblyInfoFormats.Display);
                tis.WriteLine();
            }

            ImageViewForm result = null;
            // The close handler captures result, which is assigned before the form can receive
            // input. It ignores the event type, so any mouse event the viewer reports closes it.
            Action<MouseEventHandler<ImageViewForm>> me = null;
            if (clickClose)
                me = e => result.Close();

            // Passing true for nonTransparent installs the checkered background, which the next
            // two lines replace with plain white. TopMost set by ImageViewFormSet is then
            // reverted.
            result = image.ImageView(tis.ToString(), vis.ToString(), true, me);
            result.BackColor = Color.White;
            result.BackgroundImage = null;
            result.TopMost = false;

            return result;
        }
        #endregion IVersionible Info

        #region Forms

        /// <summary> フレームウィンドウを作成します。 </summary>
        public static DialogFormCore Frame() => new FrameForm();

        #region [TabPages]

        /// <summary>
        /// These indices must match the yield order of DefaultPages: expanded matrix, non-expanded
        /// matrix, then text editor.
        /// </summary>
        static readonly int __expand_matrix = 0, __non_expand_matrix = 1, __text_editor = 2;

        /// <summary>
        /// As an iterator, each enumeration calls the PageFactory methods again and yields fresh
        /// factories.
        /// </summary>
        static IEnumerable<TabForm.IContentsFactory> DefaultPages() {
            yield return MatrixGridMenuSet.PageFactory(true);
            yield return MatrixGridMenuSet.PageFactory(false);
            yield return ColoringTextMenuSet.PageFactory();
        }

        /// <summary> TabForm を作成します。 </summary>
        public static TabForm TabPages(TabForm.IContentsFactory @default = null, bool allowOtherPagesCreation = true, params TabForm.IContentsFactory[] creationAdditionalList) {
            // Without allowOtherPagesCreation, the form gets an empty factory list. Otherwise the
            // additional factories are appended after the three defaults.
            var show = Enumerable.Empty<TabForm.IContentsFactory>();
            if (allowOtherPagesCreation) {
                show = DefaultPages();
                if (creationAdditionalList != null) show = show.Concat(creationAdditionalList);
            }
            var result = new TabForm(show);

            // The default factory, if given, becomes the form's initial page.
            if (@default != null) result.AddPage(@default);
            return result;
        }


        /// <summary> TabForm を作成し, 指定したページを表示します。
        /// name を指定すると、TabFormのページメニューからそのページや既定のページを追加できます。
        /// </summary>
        public static TabForm TabPage(Func<PageInfo, Control> contentsMaker, string name = null, bool useFile = false) {
            Checker.ArgumentNotNull(contentsMaker, 1);

            if (name != null) {
                // With a name, the factory is both the initial page and an extra entry in the page
                // menu. The second lambda argument is ignored.
                var factory = TabForm.PageFactory(name, (page, _) => contentsMaker(page), useFile);
                return TabPages(factory, true, factory);
            } else {
                // Without a name, no page factories are offered, and the page is added directly
                // from the maker.
                var result = TabPages(null, false);
                result.AddPage(contentsMaker);
                return result;
            }
        }


        /// <summary> TabForm を作成し, 指定したページを表示します。
        /// name を指定すると、TabFormのページメニューからそのページや既定のページを追加できます。
        /// </summary>
        public static TabForm TabPage<T>(Func<PageInfo, T> contentsMaker, string name = null, bool useFile = false) where T : MenuSetCore {
            Checker.ArgumentNotNull(contentsMaker, 1);

            if (name != null) {
                var factory = TabForm.PageFactory(name, (page, _) => (MenuSetCore)contentsMaker(page), useFile);
                return TabPages(factory, true, factory);
            } else {
                var result = TabPages(null, false);
                // The cast selects the MenuSetCore overload of AddPage instead of the Control one.
                result.AddPage((Func<PageInfo, MenuSetCore>)contentsMaker);
                return result;
            }
        }

        /// <summary> TabForm を作成し, 指定したマトリックスを編集するための情報を表示します。
        /// forcePrivateTable を指定すると, グリッドのコレクションもその文字列の写しを表示し, 元のコレクションは編集しません。 </summary>
        public static TabForm MatrixGridView(object matrix = null, bool expand = true, bool otherPages = false, bool forcePrivateTable = false) {
            var grid = matrix as PelsaVan.Collections.Generic.IGridCollection;
            // The grid is copied into string rows built from GetItemText with column-then-row
            // arguments. For example, 2 rows × 3 columns becomes two arrays of three strings, and
            // edits no longer reach the original. A non-grid matrix is passed through unchanged.
            if (forcePrivateTable && grid != null)
                matrix = Enumerable.Range(0, grid.RowCount).Select(r => Enumerable.Range(0, grid.ColumnCount).Select(c => PelsaVan.Collections.Generic.CollectionExtensions.GetItemText(grid, c, r)).ToArray()).ToArray();
            var result = TabPages(null, otherPages);
            // With otherPages, the form's factory list is exactly DefaultPages, so the constant is
            // used as an index into it. Without it, the form has no factories, so the factory
            // object from a fresh DefaultPages array is passed instead.
            if (otherPages)
                result.AddNewPage(expand ? __expand_matrix : __non_expand_matrix, matrix);
            else {
                var list = DefaultPages().ToArray();
                result.AddNewPage(list[expand ? __expand_matrix : __non_expand_matrix], matrix);
            }
            return result;
        }

        /// <summary> TabForm を作成し, 指定したテキストを編集するための情報を表示します。 </summary>
        public static TabForm TextEditor(object text = null, bool otherPages = false) {
            var result = TabPages(null, otherPages);
            // Same index-versus-factory choice as MatrixGridView, using the text-editor position.
            if (otherPages)
                result.AddNewPage(__text_editor, text);
            else {
                var list = DefaultPages().ToArray();
                result.AddNewPage(list[__text_editor], text);
            }
            return result;
        }

        #endregion [TabPages]

        #region [Files Selector]

        /// <summary> ダイアログを表示し, 1つのファイルを指定させる <see cref="ISelectionWindow{T}"/> を作成します。 </summary>
        public static ISelectionWindow<FileInfo> FileBrowser(IFileKind filter) =>
            new FileBrowserForm(filter, null, false);

        /// <summary> ダイアログを表示し, 複数のファイルを指定させる <see cref="ISelectionWindow{T}"/> を作成します。 </summary>
        public static ISelectionWindow<IEnumerable<FileInfo>> FilesBrowser(IFileKind filter) =>
            new FileBrowserForm(filter, null, true);


        /// <summary> ダイアログを表示し, 任意のフィルター条件のファイルを1つ指定させる <see cref="ISelectionWindow{T}"/> を作成します。 </summary>
        public static ISelectionWindow<KeyValuePair<IFileKind, FileInfo>> FileBrowser(IFileKind defalutFilter, IEnumerable<IFileKind> otherFilters) {
            // otherFilters must be non-null, while the default filter is passed on unchecked.
            Checker.ArgumentNotNull(otherFilters, 1);
            return new FileBrowserForm(defalutFilter, otherFilters, false);
        }

        /// <summary> ダイアログを表示し, 任意のフィルター条件のファイルを複数指定させる <see cref="ISelectionWindow{T}"/> を作成します。 </summary>
        public static ISelectionWindow<KeyValuePair<IFileKind, IEnumerable<FileInfo>>> FilesBrowser(IFileKind defalutFilter, IEnumerable<IFileKind> otherFilters) {
            Checker.ArgumentNotNull(otherFilters, 1);
            return new FileBrowserForm(defalutFilter, otherFilters, true);
        }

        /// <summary> <see cref="FileBrowser(IFileKind, IEnumerable{IFileKind})"/> の可変長引数版 </summary>
        public static ISelectionWindow<KeyValuePair<IFileKind, FileInfo>> FileBrowser(IFileKind defalutFilter, params IFileKind[] otherFilters) {
            // The cast makes overload resolution pick the IEnumerable version instead of calling
            // this params overload again.
            var result = FileBrowser(defalutFilter, (IEnumerable<IFileKind>)otherFilters);
            return result;
        }

        /// <summary> <see cref="FilesBrowser(IFileKind, IEnumerable{IFileKind})"/> の可変長引数版 </summary>
        public static ISelectionWindow<KeyValuePair<IFileKind, IEnumerable<FileInfo>>> FilesBrowser(IFileKind defalutFilter, params IFileKind[] otherFilters) {
            var result = FilesBrowser(defalutFilter, (IEnumerable<IFileKind>)otherFilters);
            return result;
        }

        /// <summary>	ディレクトリを選択させるダイアログを作成します。 </summary>
        public static ISelectionWindow<DirectoryInfo> FolderBrowser(IEnumerable<DirectoryInfo> roots = null) =>
            new FolderBrowserForm(roots);


        #endregion [Files Selector]


        #region [Color Selector]

        /// <summary>	色を操作するためのダイアログを作成し、色を指定できるようにする。 </summary>
        public static ISelectionWindow<Color> ColorBrowser() => new ColorBrowserForm();

        #endregion [Color Selector]

        #region [value]

        /// <summary> 任意の文字列をチェック(表示)させ、Okか否かの結果を得る。 </summary>
        public static ISelectionWindow<bool> Check(string checkString = null) => new CheckForm(checkString);

        /// <summary> 文字列入力要求のダイアログを作成。入力用テキストボックスを複数行可能にするか。 </summary>
        public static ISelectionWindow<string> TextInput(bool multilLine = false) => new TextInputForm(multilLine);

        /// <summary> 数値入力要求のダイアログを作成。 </summary>
        public static ISelectionWindow<decimal> ValueInput(decimal min, decimal max, int decimalPlace = 0,
            ValueWatcher<decimal> sync = null) => new ValueInputForm(min, max, decimalPlace, sync);

        /// <summary> 任意の文字列を提示し、いずれかを選択させる。 </summary>
        public static ISelectionWindow<string> ValueInput(params string[] values) => new SelectValueForm(values);

        #endregion [value]


        /// <summary> 表示ウィンドウを隠して終了する機能を解除。 </summary>
        public static void UnbindClosingCanceler(this ValueWatcher<bool> value) {
            Checker.NotNull(value, 1);
            // For every object the watcher has bound, the closing canceller that SetSyncVisible
            // attached to a Form or Window is removed, so closing it again actually closes it.
            value.UnbindAll(obj => TypeInference.TypeSwitch(TypeInference.Cache(obj))
                .Case<Form>(form => form.FormClosing -= FormClosingCanseler)
                // Capturing obj keeps this WPF-typed delegate out of the class-wide lambda cache,
                // which must load where WPF is absent (Mono) for the WinForms paths to run.
                .Case<Window>(window => ((Window)obj).Closing -= WindowClosingCanseler));
        }

        /// <summary> 隠して終了するときの可視性キャンセル動作 </summary>
        public static bool SetSyncVisible(this ValueWatcher<bool> value, UIElement control) {
            Checker.NotNull(value, 1);
            Checker.ArgumentNotNull(control, 1);
            // An already-bound control returns false, so repeated calls do not stack duplicate
            // handler pairs.
            if (value.IsBinding(control)) return false;

            var window = control as Window;
            if (window != null) {
                // Removing before adding keeps exactly one canceller attached, even when several
                // watchers share the window. Closing then hides it instead of destroying it.
                window.Closing -= WindowClosingCanseler;
                window.Closing += WindowClosingCanseler;
            }

            // Sync runs both ways: the control's visibility writes the watcher, and the watcher
            // sets Visibility. False maps to Collapsed, not Hidden. The watcher starts from the
            // control's current state.
            control.IsVisibleChanged += (_, __) => value.Value = control.IsVisible;
            value.ValueChanged += () => control.Visibility = value.Value ? Visibility.Visible : Visibility.Collapsed;
            value.Value = control.IsVisible;
            value.Bind(control);
            return true;
        }

        /// <summary> 隠して終了するときの可視性キャンセル動作 </summary>
        public static bool SetSyncVisible(this ValueWatcher<bool> value, Control control) {
            Checker.NotNull(value, 1);
            Checker.ArgumentNotNull(control, 1);
            if (value.IsBinding(control)) return false;

            var form = control as Form;
            if (form != null) {
                // Same remove-then-add guard as the WPF overload, using the WinForms closing
                // canceller.
                form.FormClosing -= FormClosingCanseler;
                form.FormClosing += FormClosingCanseler;
            }

            // The control's Visible writes the watcher, the watcher writes Visible back, and the
            // initial value comes from the control.
            control.VisibleChanged += (_, __) => value.Value = control.Visible;
            value.ValueChanged += () => control.Visible = value.Value;
            value.Value = control.Visible;
            value.Bind(control);
            return true;
        }

        /// <summary> 連動させるときの可用性 </summary>
        public static bool SetSyncEnabled(this ValueWatcher<bool> value, Control control) {
            Checker.NotNull(value, 1);
            Checker.ArgumentNotNull(control, 1);
            if (value.IsBinding(control)) return false;

            // Enabled state is mirrored both ways, and the watcher is seeded from the control
            // before binding.
            control.EnabledChanged += (_, __) => value.Value = control.Enabled;
            value.ValueChanged += () => control.Enabled = value.Value;
            value.Value = control.Enabled;
            value.Bind(control);
            return true;
        }

        /// <summary> 連動させるときの可用性 </summary>
        public static bool SetSyncEnabled(this ValueWatcher<bool> value, ToolStripItem strip) {
            Checker.NotNull(value, 1);
            Checker.ArgumentNotNull(strip, 1);
            if (value.IsBinding(strip)) return false;

            // Same two-way Enabled sync for a tool strip item, which is not a Control.
            strip.EnabledChanged += (_, __) => value.Value = strip.Enabled;
            value.ValueChanged += () => strip.Enabled = value.Value;
            value.Value = strip.Enabled;
            value.Bind(strip);
            return true;
        }

        /// <summary> 連動させるときのチェック状態 </summary>
        public static bool SetSyncChecked(this ValueWatcher<bool> value, ToolStripItem strip) {
            Checker.NotNull(value, 1);
            Checker.ArgumentNotNull(strip, 1);
            if (value.IsBinding(strip)) return false;

            var menu = strip as ToolStripMenuItem;
            if (menu != null) {
                // CheckOnClick makes clicks toggle Checked, which raises CheckedChanged and
                // reaches the watcher.
                menu.CheckOnClick = true;
                menu.CheckedChanged += (_, __) => value.Value = menu.Checked;
                value.ValueChanged += () => menu.Checked = value.Value;
                value.Value = menu.Checked;
                value.Bind(strip);
                return true;
            }

            var button = strip as ToolStripButton;
            if (button != null) {
                button.CheckOnClick = true;
                button.CheckedChanged += (_, __) => value.Value = button.Checked;
                value.ValueChanged += () => button.Checked = value.Value;
                value.Value = button.Checked;
                value.Bind(strip);
                return true;
            }
            // Other ToolStripItem types are neither bound nor changed, and the caller gets false.
            return false;
        }

        /// <summary>
        /// Every close attempt on a bound form is cancelled and the form is only hidden, so it can
        /// be shown again later.
        /// </summary>
        static void FormClosingCanseler(object sender, FormClosingEventArgs e) {
            e.Cancel = true;
            var form = sender as Form;
            if (form != null) form.Visible = false;
        }
        /// <summary>
        /// The WPF counterpart cancels the close and collapses the window.
        /// </summary>
        static void WindowClosingCanseler(object sender, CancelEventArgs e) {
            e.Cancel = true;
            var window = sender as Window;
            if (window != null) window.Visibility = Visibility.Collapsed;
        }

        #endregion [Forms]


        /// <summary>
        /// Holds only the most recent splash form shown.
        /// </summary>
        static Form _splash = null;


        /// <summary>	スプラッシュウィンドウを作成し、ロゴ画像を表示する。 </summary>
        public static void ShowSplashWindow() {
            Consoles.SetAssertion();
            var form = new Form();
            // The logo becomes the background of a borderless, centered form.
            var img = Resources.Logo.Image;
            form.BackgroundImage = img;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.FormBorderStyle = FormBorderStyle.None;

            form.AllowTransparency = true;
            form.Opacity = .7f;
            // The form's back color is the transparency key, so areas painted in that color show
            // through. The rest of the window is drawn at 70% opacity.
            form.TransparencyKey = form.BackColor;

            // The client area is sized to the logo so the image fills it exactly.
            form.ClientSize = img.Size;

            // Any earlier splash is hidden before the new one is shown and stored.
            DeleteSplashWindow();

            form.Show();
            _splash = form;
        }

        /// <summary>	開始したスプラッシュウィンドウの表示を終了する。 </summary>
        public static void DeleteSplashWindow() {
            var sp = _splash;
            // The field is cleared before hiding, so it ends up null even if hiding throws. The
            // old form is only hidden, not closed.
            _splash = null;
            try {
                if (sp != null)
                    if (sp.Visible)
                        sp.Visible = false;
            } catch (Exception ex) { Checker.Inform(ex); }
        }

    }
}
