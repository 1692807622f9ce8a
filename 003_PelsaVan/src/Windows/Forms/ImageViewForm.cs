/*
 * A top-most window that shows one ImageData stretched into a picture box, with a status strip
 * reporting the image pixel under the cursor, the ARGB value of a clicked pixel and the current
 * scale percentage. SetImage is the single path by which an image enters; the constructor, paste
 * and the load binders all go through it, and it refreshes the bitmap, the size and the window
 * scale. The form's back color is also its TransparencyKey, so areas painted in it show through.
 * An optional callback receives press, drag and leave events in image coordinates. Load and save
 * go through binders, and _bind_info records which binder and file the current image belongs to.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Drawing;
using PelsaVan.IO;

#endregion

namespace PelsaVan.Windows.Forms
{
    public class ImageViewForm : DialogFormCore
    {
        /// <summary>
        /// Built in the constructor; each binder loads through SetImage, saves from ImageData, and
        /// is enabled only while ImageData is not null.
        /// </summary>
        private readonly IEnumerable<IOBinder> _binders;

        /// <summary>
        /// Binder and file from the last successful load or save-as; the default pair (both null)
        /// after construction or paste, which makes Save fall through to Save As.
        /// </summary>
        private KeyValuePair<IOBinder, FileInfo> _bind_info;

        /// <summary>
        /// On-screen size applied in OnLoad; starts as the image size and is enlarged for a
        /// multi-line caption.
        /// </summary>
        private Size _initial_size;

        /// <summary>
        /// Set to 1x1 while SetImage runs and when data is null, so the divisions in
        /// picturebox_location, OnSizeChanged and the ratio properties have a non-zero divisor
        /// without an image.
        /// </summary>
        private Size _img_size;
        /// <summary>
        /// Source for pixel sampling; when null, the ARGB readout is hidden and click sampling on
        /// the picture box is unhooked.
        /// </summary>
        private System.Drawing.Bitmap _bmp;
        private ImageData _data;

        private readonly Label _label;
        private readonly OnScreenMove _panel_move;

        private readonly Action<MouseEventHandler<ImageViewForm>> _mouse_event;
        private bool _mouse_draging;

        /// <summary>
        /// NaN means no preferred ratio, so SizeRatioFix falls back to SizeRatioMin.
        /// </summary>
        private float _size_ratio_desired = float.NaN;

        public ImageViewForm(ImageData data, string text, Action<MouseEventHandler<ImageViewForm>> mouseEvent)
        {
            Checker.ArgumentNotNull(data, 1);

            InitializeComponent();
            // Because this color is also the TransparencyKey, any area of the form or picture box
            // painted exactly in it is shown as transparent.
            var back = Color.FromArgb(3, 2, 1);
            BackColor = back;
            pictureBox_main.BackColor = back;
            TransparencyKey = back;
            this.TopMost = true;
            // The picture box covers the client area above the strip, so later background changes
            // on the form are copied to it to stay visible.
            this.BackColorChanged += (_, __) => { this.pictureBox_main.BackColor = this.BackColor; };
            this.BackgroundImageChanged +=
                (_, __) => { this.pictureBox_main.BackgroundImage = this.BackgroundImage; };
            this.BackgroundImageLayoutChanged +=
                (_, __) => { this.pictureBox_main.BackgroundImageLayout = this.BackgroundImageLayout; };
            // SetImage must run first because it fills _img_size, which _initial_size and both
            // caption ratios read.
            SetImage(data);
            _initial_size = _img_size;

            if (text != null)
            {
                _label = new Label();
                _label.Text = text;
                _label.ForeColor = Color.Black;
                _label.BackColor = Color.FromArgb(0);
                _label.TextAlign = ContentAlignment.MiddleCenter;
                _label.Dock = DockStyle.Fill;

                // Multi-line caption: the window grows until the label fits, plus half again.
                // Example: image 100x50, label 120x40 gives max(1.2, 0.8) = 1.2, scaled by 1.8 to
                // 180x90.
                if (text.Contains('\n'))
                {
                    var ratio = Math.Max(
                        _label.PreferredWidth/(float) _img_size.Width,
                        _label.PreferredHeight/(float) _img_size.Height);
                    _initial_size = _img_size.Mul(ratio*1.5f)
                        .ToSize();
                }
                else
                {
                    // Single line: the font is scaled by half the factor that would fit the label
                    // to the image. Example: image 200x100, label 100x20 gives min(2, 5) = 2, so
                    // the font size stays unchanged.
                    var ratio = Math.Min(
                        _img_size.Width/(float) _label.PreferredWidth,
                        _img_size.Height/(float) _label.PreferredHeight);
                    _label.Font = _label.Font.ChangeSize(_label.Font.Size*ratio/2f);
                }
                // The label lies over the picture box and would swallow its mouse events, so it
                // forwards them; with DockStyle.Fill its coordinates match the picture box, which
                // keeps picturebox_location correct.
                if (_bmp != null)
                    _label.MouseUp += pictureBox_main_MouseUp;
                _label.MouseMove += pictureBox_main_MouseMove;
                _label.AutoSize = false;
                this.pictureBox_main.Controls.Add(_label);
            }

            this._panel_move = new OnScreenMove(PanelClient);
            this._panel_move.SetEvent(statusStrip_main);
            // Each IO from Files.ImagesIO is bound with SetImage as loader, the ImageData getter
            // as source and a check that an image exists.
            _binders = Files.ImagesIO(null, false, _data, true)
                .ConcatItem()
                .Select(
                    io => io.Bind(SetImage, () => ImageData, null,
                        () => ImageData != null));

            this._mouse_event = mouseEvent;
            // The leave and down handlers call _mouse_event without a null check, so they are
            // attached only here. MouseUp goes to the leave handler, so releasing a button ends a
            // drag and reports Leave.
            if (_mouse_event != null)
            {
                this.pictureBox_main.MouseUp += this.pictureBox_main_MouseLeave;
                this.pictureBox_main.MouseLeave += this.pictureBox_main_MouseLeave;
                this.pictureBox_main.MouseDown += this.pictureBox_main_MouseDown;
                if (this._label != null)
                {
                    this._label.MouseUp += this.pictureBox_main_MouseLeave;
                    this._label.MouseLeave += this.pictureBox_main_MouseLeave;
                    this._label.MouseDown += this.pictureBox_main_MouseDown;
                }
            }
        }

        /// <summary>
        /// The action receives the button itself, so a click handler can change its text or state.
        /// </summary>
        public void AddButton(string name, Action<ToolStripButton> action)
        {
            Checker.ArgumentNotNull(name, 1);
            Checker.ArgumentNotNull(action, 1);
            var tool = new ToolStripButton(name);
            tool.Click += (_, __) => action(tool);
            this.statusStrip_main.Items.Add(tool);
        }

        public ImageData ImageData
        {
            get { return _data; }
        }

        /// <summary>
        /// Unhooking MouseUp before possibly adding it again keeps repeated calls from stacking
        /// handlers. On null, the display is cleared and false is returned, but _data keeps the
        /// previous image.
        /// </summary>
        public bool SetImage(ImageData data)
        {
            this._img_size = new Size(1, 1);
            this._bmp = null;
            this.pictureBox_main.MouseUp -= pictureBox_main_MouseUp;
            if (data == null)
            {
                this.pictureBox_main.Image = null;
                return false;
            }
            _data = data;
            _bmp = _data.GetBitmap();
            if (_bmp != null)
            {
                this.pictureBox_main.MouseUp += pictureBox_main_MouseUp;
                this._toolStripStatusLabel_argb.Visible = true;
                this._toolStripStatusLabel_argb_value.Visible = true;
            }
            else
            {
                this._toolStripStatusLabel_argb.Visible = false;
                this._toolStripStatusLabel_argb_value.Visible = false;
            }
            this._img_size = _data.GetImageSize();
            // Fits the new image to the current window, using the desired ratio if one is set.
            SizeRatioFix(float.NaN);
            this.pictureBox_main.Image = _data.GetImage();
            return true;
        }

        public IFileIO<Image> CurrentImageIO
        {
            // Null when nothing is bound or when the binder's Base is not an IFileIO<Image>.
            get { return _bind_info.Key == null ? default(IFileIO<Image>) : _bind_info.Key.Base as IFileIO<Image>; }
        }

        public System.IO.FileInfo CurrentImageFile
        {
            get { return CurrentImageIO == null ? default(System.IO.FileInfo) : _bind_info.Value; }
        }

        protected OnScreenMove PanelMove
        {
            get { return _panel_move; }
        }

        /// <summary>
        /// The client height not covered by the picture box, which is the status strip area.
        /// </summary>
        protected override int InValidClientBottom
        {
            get { return ClientSize.Height - pictureBox_main.Height; }
        }

        /// <summary>
        /// Converts picture box coordinates to image pixels using the stretch ratio, truncating
        /// toward zero. Example: a 400x300 image in a 200x150 box maps (50,30) to (100,60).
        /// </summary>
        private void picturebox_location(int ex, int ey, out int x, out int y)
        {
            x = (int) (ex*(double) _img_size.Width/pictureBox_main.Width);
            y = (int) (ey*(double) _img_size.Height/pictureBox_main.Height);
        }

        private void pictureBox_main_MouseUp(object sender, MouseEventArgs e)
        {
            int x, y;
            picturebox_location(e.X, e.Y, out x, out y);
            // The bounds check matters because mapped points can fall outside the bitmap, for
            // example at the box edge.
            if (_bmp != null && 0 <= x && x < _bmp.Width && 0 <= y && y < _bmp.Height)
            {
                var color = _bmp.GetPixel(x, y);
                _toolStripStatusLabel_argb_value.Text = color.A.ToString("X2") + " " +
                                                        color.R.ToString("X2") + " " + color.G.ToString("X2") + " " +
                                                        color.B.ToString("X2");
                // Dark colors (channel sum below 384) are shown in their own color. Light ones are
                // drawn with RGB inverted and alpha kept, so (255,240,200) is drawn as (0,15,55).
                if (color.R + color.G + color.B < 3*128)
                {
                    _toolStripStatusLabel_argb_value.ForeColor = color;
                }
                else
                {
                    _toolStripStatusLabel_argb_value.ForeColor = Color.FromArgb(color.ToArgb()^0xffffff);
                }
            }
        }

        /// <summary>
        /// The flag is cleared here, so a leave after a release is not reported a second time.
        /// </summary>
        private void pictureBox_main_MouseLeave(object sender, EventArgs e)
        {
            if (_mouse_draging)
            {
                _mouse_draging = false;
                _mouse_event(new MouseEventHandler<ImageViewForm>(this, Point.Empty, MouseEventType.Leave));
            }
        }

        /// <summary>
        /// Any button other than the left one is reported as Right.
        /// </summary>
        private void pictureBox_main_MouseDown(object sender, MouseEventArgs e)
        {
            _mouse_draging = true;
            int x, y;
            picturebox_location(e.X, e.Y, out x, out y);
            _mouse_event(new MouseEventHandler<ImageViewForm>(this, new Point(x, y)
                , e.Button == MouseButtons.Left ? MouseEventType.Left : MouseEventType.Right));
        }

        /// <summary>
        /// The coordinate readout updates on every move. Drag events are sent only between a press
        /// and a release or leave.
        /// </summary>
        private void pictureBox_main_MouseMove(object sender, MouseEventArgs e)
        {
            int x, y;
            picturebox_location(e.X, e.Y, out x, out y);
            _toolStripStatusLabel_location.Text = x + " x " + y;
            if (_mouse_event != null && _mouse_draging)
            {
                _mouse_event(new MouseEventHandler<ImageViewForm>(this, new Point(x, y), MouseEventType.Drag));
            }
        }

        /// <summary>
        /// IsSizeRatioFixed returns false when the label does not exist yet, so it can run before
        /// the null guard on the picture box. Example readout: a 200-pixel-wide box showing a
        /// 400-pixel image gives 50%.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (IsSizeRatioFixed)
            {
                SizeRatioFix(float.NaN);
            }
            if (pictureBox_main == null)
                return;
            var w = (int)(100.0*pictureBox_main.Width/_img_size.Width);
            var h = (int)(100.0*pictureBox_main.Height/_img_size.Height);
            _toolStripStatusLabel_size_per.Text = "(" + w + "% x " + h + "%)";
        }

        /// <summary>
        /// Sizes of 16 pixels wide or less are ignored, which leaves the size SetImage applied.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (_initial_size.Width > 16)
            {
                PanelClient.OnScreenSize = _initial_size;
            }
        }

        private void _toolStripStatusLabel_close_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The largest scale at which the whole image fits the current on-screen size. Example:
        /// panel 300x200, image 600x200 gives min(0.5, 1) = 0.5.
        /// </summary>
        public float SizeRatioMin
        {
            get
            {
                var size = PanelClient.OnScreenSize;
                var ratio = Math.Min(size.Width / (float)_img_size.Width, size.Height / (float)_img_size.Height);
                return ratio;
            }
        }

        /// <summary>
        /// The scale at which the image covers the whole on-screen size; for the same example, 1.
        /// </summary>
        public float SizeRatioMax
        {
            get
            {
                var size = PanelClient.OnScreenSize;
                var ratio = Math.Max(size.Width / (float)_img_size.Width, size.Height / (float)_img_size.Height);
                return ratio;
            }
        }

        /// <summary>
        /// Infinite values are ignored, and NaN clears the preference. Setting it does not resize;
        /// the new value is used on the next SizeRatioFix.
        /// </summary>
        public float SizeRatioDesired
        {
            get { return _size_ratio_desired; }
            set
            {
                if (float.IsInfinity(value))
                    return;
                _size_ratio_desired = value;
            }
        }

        /// <summary>
        /// With the default NaN, the desired ratio is used if set, otherwise the current fit ratio.
        /// The image size times the ratio becomes the on-screen size.
        /// </summary>
        public void SizeRatioFix(float sizeRatio = float.NaN)
        {
            if (float.IsNaN(sizeRatio))
            {
                sizeRatio = float.IsNaN(_size_ratio_desired) ? SizeRatioMin : _size_ratio_desired;
            }
            
            PanelClient.OnScreenSize = _img_size.Mul(sizeRatio).Round();
        }

        /// <summary>
        /// The label's border style is the toggle state: any style other than Flat means fixed.
        /// </summary>
        public bool IsSizeRatioFixed
        {
            get { return _toolStripStatusLabel_size_per.Cache().IfNotNull(label => label.BorderStyle != Border3DStyle.Flat, false); }
        }

        /// <summary>
        /// Turning on shows the image at scale 1. The size text is written after SizeRatioFix
        /// because a resize it causes runs OnSizeChanged, which rewrites this label. Later resizes
        /// apply SizeRatioFix with its default argument.
        /// </summary>
        private void _toolStripStatusLabel_size_per_Click(object sender, EventArgs e)
        {
            if (_toolStripStatusLabel_size_per.BorderStyle == Border3DStyle.Flat)
            {
                _toolStripStatusLabel_size_per.BorderSides = ToolStripStatusLabelBorderSides.All;
                _toolStripStatusLabel_size_per.BorderStyle = Border3DStyle.Sunken;
                SizeRatioFix(1);
                _toolStripStatusLabel_size_per.Text = "Size = " + _img_size;
            }
            else
            {
                _toolStripStatusLabel_size_per.BorderSides = ToolStripStatusLabelBorderSides.None;
                _toolStripStatusLabel_size_per.BorderStyle = Border3DStyle.Flat;
            }
        }

        /// <summary>
        /// The optional parameters let this serve as the CheckedChanged handler and also be called
        /// directly after a load, save or paste.
        /// </summary>
        private void FileNameSet(object sender = null, EventArgs e = null)
        {
            this.Text = this.fileNameToolStripMenuItem.Checked
                ? _bind_info.Value == null ? "NoName" : _bind_info.Value.Name 
                : "";
        }

        private void toolStripSplitButton_menu_ButtonClick(object sender, EventArgs e)
        {
            this.toolStripSplitButton_menu.ShowDropDown();
        }

        /// <summary>
        /// The binders' enable check needs ImageData, so loading is skipped until an image exists.
        /// Any failure is shown in a message box titled with the exception type.
        /// </summary>
        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ImageData == null)
                return;
            try
            {
                _bind_info = _binders.Load();
                FileNameSet();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Can't Load The File." + "\n" + ex.Message, ex.GetType().Name);
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ImageData == null)
                return;
            // With no bound file, this delegates to Save As and passes SaveDefault through the
            // sender argument.
            if (_bind_info.Value == null)
            {
                saveAsToolStripMenuItem_Click(FileOpenOptions.SaveDefault, e);
                return;
            }
            try
            {
                _bind_info.Key.SaveData(_bind_info.Value, FileOpenOptions.SaveDefault);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Can't Save This Image." + "\n" + ex.Message, ex.GetType().Name);
            }
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ImageData == null)
                return;
            try
            {
                // Clicked from the menu, the sender is a menu item, so no extra options are added.
                // Write, create and overwrite are always included.
                var opts = (sender is FileOpenOptions ? (FileOpenOptions)sender : FileOpenOptions.None)
                    | FileOpenOptions.Write | FileOpenOptions.CreateIfNotExist | FileOpenOptions.WriteOverwrite;
                _bind_info = _binders.Save(opts);
                FileNameSet();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Can't Save This Image." + "\n" + ex.Message, ex.GetType().Name);
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (ImageData != null)
                {
                    // Metafile sources go to the clipboard as an enhanced metafile, and only when
                    // a buffer exists. All other sources are copied as an image.
                    if (ImageData.SourceType == ImageSourceType.MetaImage)
                    {
                        var mi = ImageData.GetMetaImage().GetBuffer();
                        if(mi != null)
                            Clipboard.SetData(DataFormats.EnhancedMetafile, mi);
                    }
                    else
                    {
                        Clipboard.SetImage(ImageData.GetImage());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Can't Copy This Image." + "\n" + ex.Message, ex.GetType().Name);
            }
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The binding is cleared so that a later Save asks for a file rather than overwriting
            // the file loaded before.
            SetImage((ImageData)Clipboard.GetImage());
            _bind_info = default(KeyValuePair<IOBinder, FileInfo>);
            FileNameSet();
        }

        #region Designer

        private IContainer components = null;

        private StatusStrip statusStrip_main;
        private ToolStripStatusLabel _toolStripStatusLabel_close;
        private ToolStripStatusLabel _toolStripStatusLabel_location;
        private ToolStripStatusLabel _toolStripStatusLabel_argb_value;
        private ToolStripStatusLabel _toolStripStatusLabel_argb;
        private PictureBox pictureBox_main;
        private ToolStripStatusLabel _toolStripStatusLabel_size_per;
        private ToolStripSplitButton toolStripSplitButton_menu;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem loadToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem fileNameToolStripMenuItem;

        /// <summary>
        /// Disposes the designer container, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The status strip is laid out right to left, so items listed first sit at the right end.
        /// The picture box is anchored on all sides, so it resizes with the window.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusStrip_main = new StatusStrip();
            this._toolStripStatusLabel_close = new ToolStripStatusLabel();
            this.toolStripSplitButton_menu = new ToolStripSplitButton();
            this.copyToolStripMenuItem = new ToolStripMenuItem();
            this.pasteToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.loadToolStripMenuItem = new ToolStripMenuItem();
            this.saveToolStripMenuItem = new ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.closeToolStripMenuItem = new ToolStripMenuItem();
            this._toolStripStatusLabel_argb_value = new ToolStripStatusLabel();
            this._toolStripStatusLabel_argb = new ToolStripStatusLabel();
            this._toolStripStatusLabel_location = new ToolStripStatusLabel();
            this._toolStripStatusLabel_size_per = new ToolStripStatusLabel();
            this.pictureBox_main = new PictureBox();
            this.fileNameToolStripMenuItem = new ToolStripMenuItem();
            this.statusStrip_main.SuspendLayout();
            ((ISupportInitialize)this.pictureBox_main).BeginInit();
            this.SuspendLayout();
            // 
            // statusStrip_main
            // 
            this.statusStrip_main.Items.AddRange(new ToolStripItem[]
            {
                this._toolStripStatusLabel_close,
                this.toolStripSplitButton_menu,
                this._toolStripStatusLabel_argb_value,
                this._toolStripStatusLabel_argb,
                this._toolStripStatusLabel_location,
                this._toolStripStatusLabel_size_per
            });
            this.statusStrip_main.Location = new Point(0, 379);
            this.statusStrip_main.Name = "statusStrip_main";
            this.statusStrip_main.RenderMode = ToolStripRenderMode.Professional;
            this.statusStrip_main.RightToLeft = RightToLeft.Yes;
            this.statusStrip_main.Size = new Size(384, 27);
            this.statusStrip_main.TabIndex = 1;
            this.statusStrip_main.Text = "statusStrip_main";
            // 
            // _toolStripStatusLabel_close
            // 
            this._toolStripStatusLabel_close.BorderSides = ToolStripStatusLabelBorderSides.All;
            this._toolStripStatusLabel_close.BorderStyle = Border3DStyle.RaisedOuter;
            this._toolStripStatusLabel_close.Name = "_toolStripStatusLabel_close";
            this._toolStripStatusLabel_close.Size = new Size(20, 22);
            this._toolStripStatusLabel_close.Text = "X";
            this._toolStripStatusLabel_close.Click += this._toolStripStatusLabel_close_Click;
            // 
            // toolStripSplitButton_menu
            // 
            this.toolStripSplitButton_menu.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripSplitButton_menu.DropDownItems.AddRange(new ToolStripItem[]
            {
                this.copyToolStripMenuItem,
                this.pasteToolStripMenuItem,
                this.toolStripSeparator1,
                this.fileNameToolStripMenuItem,
                this.loadToolStripMenuItem,
                this.saveToolStripMenuItem,
                this.saveAsToolStripMenuItem,
                this.toolStripSeparator2,
                this.closeToolStripMenuItem
            });
            this.toolStripSplitButton_menu.ImageTransparentColor = Color.Magenta;
            this.toolStripSplitButton_menu.Name = "toolStripSplitButton_menu";
            this.toolStripSplitButton_menu.Size = new Size(55, 25);
            this.toolStripSplitButton_menu.Text = "&Menu";
            this.toolStripSplitButton_menu.ButtonClick += this.toolStripSplitButton_menu_ButtonClick;
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.C;
            this.copyToolStripMenuItem.Size = new Size(192, 22);
            this.copyToolStripMenuItem.Text = "&Copy";
            this.copyToolStripMenuItem.Click += this.copyToolStripMenuItem_Click;
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.V;
            this.pasteToolStripMenuItem.Size = new Size(192, 22);
            this.pasteToolStripMenuItem.Text = "&Paste";
            this.pasteToolStripMenuItem.Click += this.pasteToolStripMenuItem_Click;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(189, 6);
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            this.loadToolStripMenuItem.Size = new Size(192, 22);
            this.loadToolStripMenuItem.Text = "&Load";
            this.loadToolStripMenuItem.Click += this.loadToolStripMenuItem_Click;
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.S;
            this.saveToolStripMenuItem.Size = new Size(192, 22);
            this.saveToolStripMenuItem.Text = "&Save";
            this.saveToolStripMenuItem.Click += this.saveToolStripMenuItem_Click;
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.Alt | Keys.S;
            this.saveAsToolStripMenuItem.Size = new Size(192, 22);
            this.saveAsToolStripMenuItem.Text = "Save&As";
            this.saveAsToolStripMenuItem.Click += this.saveAsToolStripMenuItem_Click;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(189, 6);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.ShortcutKeys = Keys.Alt | Keys.F4;
            this.closeToolStripMenuItem.Size = new Size(192, 22);
            this.closeToolStripMenuItem.Text = "&Close";
            this.closeToolStripMenuItem.Click += this._toolStripStatusLabel_close_Click;
            // 
            // _toolStripStatusLabel_argb_value
            // 
            this._toolStripStatusLabel_argb_value.BorderSides = ToolStripStatusLabelBorderSides.Top
                | ToolStripStatusLabelBorderSides.Right | ToolStripStatusLabelBorderSides.Bottom;
            this._toolStripStatusLabel_argb_value.Name = "_toolStripStatusLabel_argb_value";
            this._toolStripStatusLabel_argb_value.RightToLeft = RightToLeft.No;
            this._toolStripStatusLabel_argb_value.Size = new Size(80, 22);
            this._toolStripStatusLabel_argb_value.Text = "00 00 00 00";
            // 
            // _toolStripStatusLabel_argb
            // 
            this._toolStripStatusLabel_argb.BorderSides = ToolStripStatusLabelBorderSides.Left
                | ToolStripStatusLabelBorderSides.Top | ToolStripStatusLabelBorderSides.Bottom;
            this._toolStripStatusLabel_argb.Name = "_toolStripStatusLabel_argb";
            this._toolStripStatusLabel_argb.RightToLeft = RightToLeft.No;
            this._toolStripStatusLabel_argb.Size = new Size(45, 22);
            this._toolStripStatusLabel_argb.Text = "ARGB";
            // 
            // _toolStripStatusLabel_location
            // 
            this._toolStripStatusLabel_location.Name = "_toolStripStatusLabel_location";
            this._toolStripStatusLabel_location.RightToLeft = RightToLeft.No;
            this._toolStripStatusLabel_location.Size = new Size(53, 22);
            this._toolStripStatusLabel_location.Text = "--- x ---";
            // 
            // _toolStripStatusLabel_size_per
            // 
            this._toolStripStatusLabel_size_per.Name = "_toolStripStatusLabel_size_per";
            this._toolStripStatusLabel_size_per.RightToLeft = RightToLeft.No;
            this._toolStripStatusLabel_size_per.Size = new Size(99, 22);
            this._toolStripStatusLabel_size_per.Text = "(100% x 100%)";
            this._toolStripStatusLabel_size_per.Click += this._toolStripStatusLabel_size_per_Click;
            // 
            // pictureBox_main
            // 
            this.pictureBox_main.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                | AnchorStyles.Left | AnchorStyles.Right;
            this.pictureBox_main.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBox_main.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox_main.Cursor = Cursors.Cross;
            this.pictureBox_main.Location = new Point(0, 0);
            this.pictureBox_main.Name = "pictureBox_main";
            this.pictureBox_main.Size = new Size(384, 376);
            this.pictureBox_main.TabIndex = 0;
            this.pictureBox_main.TabStop = false;
            this.pictureBox_main.MouseMove += this.pictureBox_main_MouseMove;
            // 
            // fileNameToolStripMenuItem
            // 
            this.fileNameToolStripMenuItem.CheckOnClick = true;
            this.fileNameToolStripMenuItem.Name = "fileNameToolStripMenuItem";
            this.fileNameToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.F;
            this.fileNameToolStripMenuItem.Size = new Size(192, 22);
            this.fileNameToolStripMenuItem.Text = "FileName";
            this.fileNameToolStripMenuItem.CheckedChanged += this.FileNameSet;
            // 
            // ImageViewForm
            // 
            this.ClientSize = new Size(384, 406);
            this.Controls.Add(this.statusStrip_main);
            this.Controls.Add(this.pictureBox_main);
            this.MinimumSize = new Size(100, 100);
            this.Name = "ImageViewForm";
            this.statusStrip_main.ResumeLayout(false);
            this.statusStrip_main.PerformLayout();
            ((ISupportInitialize)this.pictureBox_main).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
