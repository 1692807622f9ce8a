/*
 * Base for a page's menu set. Its constructor binds the page's menu, status and content controls
 * and registers the instance with the page. It also hooks page events for settings import and
 * export, form key handling once the page has loaded, and cleanup when the page closes. Public
 * members that carry MenuStripItem, ToolStripItem or StatusStripItem attributes become items,
 * positioned by the index constants. CameraTake shoots either the frame or the page, and the
 * CameraTakeVideo flag drives a timer that repeats the shot and switches auto-save along with it.
 * The generic subclass creates the content control itself and mirrors console text into a status
 * label.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using PelsaVan.IO;
using PelsaVan.Text;
using PelsaVan.Resources;
using PelsaVan.Reflection;
using PelsaVan.ComponentModel;

namespace PelsaVan.Windows.Forms
{
    /// <summary>ページのメニューとステータスに要素を配置し、イベントハンドラを結びつけます。イベントハンドラをインスタンスメソッドとして定義できます。</summary>
    public abstract class MenuSetCore : PelsaVanCore.NonElement
    {
        /// <summary>新規にページを開くときに使用します。</summary>
        public const string ExpectNewPage = "#NEW EMPTY PAGE";

        /// <summary>ファイルを直接開くときに使用します。</summary>
        public const string ExpectFileOpen = "#EXPECTS TO OPEN FILE";

        /// <summary>最後に作業したファイルを開くときに使用します。</summary>
        public const string ExpectLastFileOpen = "#EXPECTS TO OPEN LAST FILE";



        /// <summary>メニューバーとステータスバーの表示やバージョン情報など、共通項目を配置するインデックスです。</summary>
        protected const int indexInnerCoreLast = 2056;



        #region Menu index

        /// <summary>区切りの単位です。</summary>
        protected const int indexSeparator = 64;

        /// <summary>メインのコンテクストメニューの番号です。</summary>
        protected const int indexContextMain = 0;

        /// <summary>ファイルのメニューのグループです。</summary>
        protected const int indexFile = 0;

        /// <summary>設定のインポート/エクスポートのインデックスです。</summary>
        protected const int indexFileSetting = 2050;

        /// <summary>ページを閉じる操作のインデックスです。</summary>
        protected const int indexFileExit = 4097;



        /// <summary>表示のメニューのグループです。</summary>
        protected const int indexVisual = 32;

        /// <summary>
        /// The same text serves as the visualizer label passed to the page and as the group name of
        /// the MenuBar item.
        /// </summary>
        const string __s_visual = "Visual";



        /// <summary>カメラの操作のインデックスです。</summary>
        protected const int indexToolCamera = 0;


        /// <summary>ヘルプのメニューのグループです。</summary>
        protected const int indexHelp = 64;
        #endregion

        /// <summary>
        /// The menu and status controls are fetched from the page once, in the constructor. MenuBar
        /// and StatusBar toggle their visibility.
        /// </summary>
        private readonly Control _menu;
        private readonly Control _status;
        private readonly PageInfo _page;
        private readonly Control _content;
        /// <summary>
        /// Non-null only while the menu is open after Alt showed it from a hidden state. It hides
        /// the menu when the menu loses focus, then removes itself.
        /// </summary>
        EventHandler _delete_menu;

        /// <summary>メニューが使用するコンテント領域を取得します。</summary>
        protected internal Control Content { get { return _content; } }

        /// <summary>メニューが使用するページを取得します。</summary>
        protected PageInfo PageInfo { get { return _page; } }

        /// <summary>ページとコンテント領域を指定して初期化します。</summary>
        /// <param name="page">メニューが使用するページです。</param>
        /// <param name="content">メニューが使用するコンテント領域です。</param>
        protected MenuSetCore(PageInfo page, Control content)
        {
            Checker.ArgumentNotNull(page, 1, null);
            Checker.ArgumentNotNull(content, 1, null);

            _page = page;
            _content = content;
            _menu = page.GetMenuControl(StripPlace.Menu);
            _status = page.GetMenuControl(StripPlace.Status);

            _page.SetToolStripVisualizersLabels(__s_visual, "Tools");
            // UseMainContextMenu is virtual and read during construction. A derived override
            // therefore runs before the derived constructor body and must not depend on fields
            // that body sets.
            _page.AddMenu(this);


            if (UseMainContextMenu)
            {
                _content.ContextMenuStrip = page.GetContextMenu(indexContextMain, null);
            }


            // Import runs in this order: values set directly on the menu, then
            // ApplicationSettingValues into this instance, then the SettingImported hook.
            // Overrides therefore see the final values.
            _page.SettingImported += (menu) =>
            {
                // 直接設定される値を1番目に取り込む
                ApplicationSettingValues.Import(menu, ApplicationSettingValues.ToFile(menu, this));

                ApplicationSettingValues.Import(this);
                SettingImported();
            };
            // Export reverses the import order. SettingExporting runs first so that overrides can
            // push their state before Export(this) writes it, and the directly set values go last.
            _page.SettingExporting += (menu) =>
            {
                SettingExporting();
                ApplicationSettingValues.Export(this);

                // 直接設定される値を最後に出力する
                ApplicationSettingValues.Export(menu, ApplicationSettingValues.ToFile(menu, this));
            };


            // Key hooks wait for Loaded because the top-level form is only reachable once the
            // content sits inside it. If the top level is not a Form, no keys are handled.
            this.PageInfo.Loaded += () =>
            {
                var form = _content.TopLevelControl as Form;
                if (form != null)
                {
                    var key_down = new KeyEventHandler(KeyDown);
                    var key_up = new KeyEventHandler(KeyUp);
                    // KeyPreview lets the form see key events before the focused child does, so
                    // Alt reaches KeyDown wherever focus is.
                    form.KeyPreview = true;
                    form.KeyDown += key_down;
                    form.KeyUp += key_up;
                    // The same delegate instances are removed on Closed, so the form stops calling
                    // into this menu set once the page closes.
                    this.PageInfo.Closed += () =>
                    {
                        form.KeyDown -= key_down;
                        form.KeyUp -= key_up;
                    };
                }
            };


            // Field initializers run before this constructor body, so _take_video and _auto_save
            // already exist when the handler below is attached.
            Timer timer = new Timer();
            timer.Enabled = false;
            timer.Tick += (_, __) => { CameraTake(); };
            // At a 50 ms interval, the timer fires about 20 captures per second while continuous
            // capture is on.
            timer.Interval = 50;
            this.PageInfo.Closed += () =>
            {
                timer.Stop();
                timer.Dispose();
            };
            _take_video.ValueChanged += () =>
            {
                // Auto-save follows the video flag both ways. Every frame is saved while
                // recording, and turning recording off also turns auto-save off.
                _auto_save.Value = _take_video.Value;

                timer.Enabled = _take_video.Value;
                if (!_take_video.Value)
                {
                    // Called only when the flag turns off, after the timer has been disabled.
                    CameraTakeVideoFinished();
                }
            };


            // ToString strips Menu, Set and Core from the type name. If ToTypeString gives
            // PaintMenuSet and the page Index is 3, the title becomes Paint3.
            page.Title = this.ToString() + page.Index;
        }

        /// <summary>メインのコンテクストメニューを使用するかを指定します。</summary>
        protected virtual bool UseMainContextMenu { get { return true; } }

        /// <summary>設定をインポートし、ApplicationSetting(ApplicationSettingValues) から値を設定し直したときに呼び出されます。</summary>
        protected virtual void SettingImported() { }

        /// <summary>設定をエクスポートする前、ApplicationSetting(ApplicationSettingValues) へ値を設定するときに呼び出されます。</summary>
        protected virtual void SettingExporting() { }


        /// <summary>フォームでキーが押されたときに呼び出されます。</summary>
        /// <param name="e">発生したイベントのデータです。</param>
        /// <returns>true なら既定のキー処理を行いません。</returns>
        protected virtual bool CatchKeyDown(KeyEventArgs e) { return false; }

        /// <summary>フォームでキーが離されたときに呼び出されます。</summary>
        /// <param name="e">発生したイベントのデータです。</param>
        protected virtual void CatchKeyUp(KeyEventArgs e) { }

        void KeyUp(object sender, KeyEventArgs e)
        {
            CatchKeyUp(e);
        }

        void KeyDown(object sender, KeyEventArgs e)
        {
            // A derived class that returns true takes the key entirely, Alt included.
            if (CatchKeyDown(e)) { return; }

            switch (e.KeyValue)
            {
                // The first Alt shows and focuses the menu, and if the menu was hidden it also
                // installs _delete_menu to hide it again once focus leaves. A second Alt while
                // that handler is pending sends focus back to the content, so the menu loses focus
                // and hides. If the menu was already visible, no handler is installed and the menu
                // stays visible.
                case (0x12)/*ALT*/:
                    if (_delete_menu == null)
                    {
                        bool open = _menu.Visible;
                        _menu.Visible = true;
                        _menu.Focus();

                        if (!open)
                        {
                            // The handler unsubscribes itself and clears the field, so the next
                            // Alt starts again from the show branch.
                            this._delete_menu = (_, __) =>
                            {
                                _menu.Visible = false;
                                _menu.Leave -= _delete_menu;
                                _delete_menu = null;
                            };
                            _menu.Leave += _delete_menu;
                        }
                    }
                    else
                    {
                        _content.Focus();
                    }
                    break;
            }
        }


        /// <summary>ファイル/インポートを実行します。</summary>
        [MenuStripItem(indexFileSetting - 1, indexFile)]
        public void ImportSetting()
        {
            _page.ImportSetting();
        }

        /// <summary>ファイル/エクスポートを実行します。</summary>
        [MenuStripItem(indexFileSetting, indexFile)]
        public void ExportSetting()
        {
            _page.ExportSetting();
        }

        /// <summary>ページを閉じます。</summary>
        [StatusStripItem(indexFile + 0, Text = "X")]
        [MenuStripItem(indexFileExit, indexFile, "File", Shortcut = (Keys.F4 | Keys.Alt))]
        public void Exit()
        {
            _page.ClosePage();
        }

        /// <summary>透明度を切り替えます。</summary>
        [MenuStripItem(512 + 1, indexVisual)]
        public void ChangeTransparency()
        {
            var form = PageInfo.Window;
            if (form != null)
            {
                // The dialog edits transparency, which is 1 - Opacity, so the value is converted
                // before the dialog and back after it: entering 0.3 gives an Opacity of 0.7.
                // Nothing happens when the page has no window.
                form.Opacity = 1 - OperationInfoConverter.ToDouble(DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ValueInput(0, 0.8m, 2, PageInfo.WindowTransparency), 1 - (decimal)form.Opacity,
                                  1 - (decimal)form.Opacity, PageInfo.Window));
            }
        }

        /// <summary>黒の透明化がされています。 false:されていない。 true:黒は透明になっている。</summary>
        [MenuStripItem(512 + 2, indexVisual)]
        public ValueWatcher<bool> BlackTransparent { get { return PageInfo.WindowBlackTransparent; } }

        /// <summary>白の透明化がされています。 false:されていない。 true:白は透明になっている。</summary>
        [MenuStripItem(512 + 3, indexVisual)]
        public ValueWatcher<bool> WhiteTransparent { get { return PageInfo.WindowWhiteTransparent; } }

        /// <summary>窓を常に最前面にして表示します。 false:常に最前面に表示しない。 true:常に最前面に表示する。</summary>
        [MenuStripItem(512 + 4, indexVisual)]
        public ValueWatcher<bool> TopMost { get { return PageInfo.WindowTopMost; } }


        readonly DialogFormCore _frame = WindowForms.Frame();
        /// <summary>カメラの機能が使用する短形を取得します。</summary>
        [ToolStripItem(indexToolCamera + 1, Text = "Frame", BaseText = "Camera", BaseStrip = StripPlace.ToolBottom)]
        [MenuStripItem(1024 + indexToolCamera + 1, indexVisual, Shortcut = (Keys.MButton | Keys.Back | Keys.Space | Keys.Control | Keys.Alt))]
        public DialogFormCore CameraFrame { get { return _frame; } }

        readonly ImageViewForm _camera_view = WindowForms.ImageView(PelsaVan.Resources.Logo.Image);
        /// <summary>画面を撮影します。</summary>
        [MenuStripItem(1024 + indexToolCamera + 2, indexVisual, Shortcut = (Keys.MButton | Keys.Back | Keys.Space | Keys.Control))]
        [ToolStripItem(indexToolCamera + 2, Text = "Take")]
        public void CameraTake()
        {
            // A visible frame limits the shot to the frame's client panel; otherwise the whole
            // page is captured.
            var bmp = ScreenLocater.PrintScreen(_frame.Visible ? (IOnScreen)_frame.PanelClient : this._page);
            // An override of CameraTaken that returns true skips both the display and the
            // auto-save.
            if (CameraTaken(bmp)) { return; }

            _camera_view.SetImage(bmp);

            if (CameraAutoSave.Value)
            {
                // The view's current IO and file are used when they are set. Otherwise the image
                // is saved as JPEG to output/camera/camera.jpeg relative to the desktop.
                var io = _camera_view.CurrentImageIO ?? __image_io;
                // A hyphen and the local time, from year down to milliseconds, are inserted before
                // the extension. Timer frames 50 ms apart therefore differ in the milliseconds
                // part of their names.
                var file = (_camera_view.CurrentImageFile ?? __image_file).ChangeName(
                    (name, ext) => name + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss.fff") + ext, FileExtensionOptions.Single);
                io.Save(bmp, file, FileOpenOptions.SaveDefault, true);
            }
        }
        /// <summary>
        /// Static, so every menu set shares the default format and path.
        /// </summary>
        static readonly IFileIO<Image> __image_io = Files.Image(ImageFormat.Jpeg);
        static readonly System.IO.FileInfo __image_file = Files.DeskTop.GetRelativeFile("./output/camera/camera.jpeg");

        /// <summary>撮影した画像を受け取ります。true を返すと既定の表示と保存を行いません。</summary>
        /// <param name="bmp">撮影した画像です。</param>
        protected virtual bool CameraTaken(Bitmap bmp) { return false; }


        /// <summary>撮影した画像を表示する窓を取得します。</summary>
        [MenuStripItem(1024 + indexToolCamera + 3, indexVisual)]
        [ToolStripItem(indexToolCamera + 3, Text = "Image")]
        public ImageViewForm CameraImage { get { return _camera_view; } }


        /// <summary>撮影した画像を自動で保存するかを取得します。</summary>
        [MenuStripItem(1024 + indexToolCamera + 4, indexVisual)]
        [ToolStripItem(indexToolCamera + 4, Text = "AutoSave")]
        public ValueWatcher<bool> CameraAutoSave { get { return _auto_save; } }
        readonly ValueWatcher<bool> _auto_save = new ValueWatcher<bool>();

        /// <summary>連続して撮影するかを取得します。</summary>
        [MenuStripItem(1024 + indexToolCamera + 5, indexVisual)]
        [ToolStripItem(indexToolCamera + 5, Text = "●")]
        public ValueWatcher<bool> CameraTakeVideo { get { return _take_video; } }
        readonly ValueWatcher<bool> _take_video = new ValueWatcher<bool>();
        /// <summary>連続した撮影を終えたときに呼び出されます。</summary>
        protected virtual void CameraTakeVideoFinished() { }


        /// <summary>メニューを表示/非表示を切り替えます。</summary>
        [MenuStripItem(indexInnerCoreLast - 1, indexVisual, __s_visual, Shortcut = (Keys.LButton | Keys.MButton | Keys.Back | Keys.Shift | Keys.Alt), ValueExportable = true)]
        public bool MenuBar
        {
            get { return _menu.Visible; }
            set
            {
                _menu.Visible = value;
                // Clears any pending Alt hide handler, so an explicit setting is not undone the
                // next time the menu loses focus.
                _menu.Leave -= _delete_menu;
                _delete_menu = null;
            }
        }

        /// <summary>ステータスバーを表示/非表示を切り替えます。</summary>
        [MenuStripItem(indexInnerCoreLast, indexVisual, Shortcut = (Keys.LButton | Keys.MButton | Keys.Back | Keys.Alt), ValueExportable = true)]
        public bool StatusBar
        {
            get { return _status.Visible; }
            set { _status.Visible = value; }
        }

        /// <summary>バージョン情報を表示します。</summary>
        [MenuStripItem(indexInnerCoreLast, indexHelp, "Help")]
        public virtual void Version()
        {
            // The dialog shows VersionImageImpl and VersionNameImpl, both of which can be
            // overridden. The default name drops MenuSet and then Menu from the type string, so
            // PaintMenuSet gives Paint.
            DesktopGraphicUserInterfaces.ShowDialogLocated(WindowForms.VersionView(VersionImageImpl(), VersionNameImpl(), true), _page.Window);
        }
        /// <summary>バージョン情報に表示するイメージを取得します。</summary>
        protected virtual Image VersionImageImpl() { return PelsaVan.Resources.Logo.Image; }
        /// <summary>バージョン情報に表示する名前を取得します。</summary>
        protected virtual string VersionNameImpl() { return this.GetType().ToTypeString().Replace("MenuSet", "").Replace("Menu", ""); }



        /// <summary>型名からメニューの名前を作って返します。</summary>
        /// <returns>メニューの名前です。</returns>
        public override string ToString()
        {
            // Every occurrence of each word is removed, in the order Menu, Set, Core, wherever it
            // appears in the name.
            return this.ToTypeString().Replace("Menu", "").Replace("Set", "").Replace("Core", "");
        }
    }


    /// <summary>コンテント領域のコントロールの型を指定してメニューを構成します。</summary>
    /// <typeparam name="TControl">コンテント領域のコントロールの型です。</typeparam>
    public abstract class MenuSetCore<TControl> : MenuSetCore where TControl : Control, new()
    {
        /// <summary>管理する Control を取得します。</summary>
        protected new TControl Content { get { return (TControl)base.Content; } }


        readonly ToolStripStatusLabel _message = new ToolStripStatusLabel();


        /// <summary>メニューが使用するページを指定して初期化します。</summary>
        /// <param name="page">メニューが使用するページです。</param>
        protected MenuSetCore(PageInfo page)
            : base(page, new TControl())
        {
            // The handler stays subscribed for the page's lifetime and is removed on Closed, so
            // the observer stops updating a closed page.
            Consoles.OriginalObserver.TextChanged += UpdateMessage;
            this.PageInfo.Closed += () =>
            {
                Consoles.OriginalObserver.TextChanged -= UpdateMessage;
            };
            // Cleared on Loaded, which drops any text that arrived before the page was shown.
            this.PageInfo.Loaded += () => { _message.Text = ""; };
        }

        private void UpdateMessage(StringChangedRanges _, IndexRange __)
        {
            // The text is read on the calling thread, and Invoke then runs the label update on the
            // content control's thread.
            var text = Consoles.OriginalObserver.Text;
            // Any exception from Invoke is dropped, for example when the control has no handle yet
            // or has been disposed, and the label keeps its previous text.
            try { Content.Invoke(TypeInference.Action(() => _message.Text = text)); }
            catch (Exception) { }
        }


        /// <summary>ステータスのメッセージラベルを取得します。</summary>
        [StatusStripItem(260)]
        public ToolStripStatusLabel Message { get { return _message; } }
    }
}
