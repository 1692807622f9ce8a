/*
 * Base form that sets the application logo, removes the splash window on load, and restores or
 * saves style options on load and close when Initialize is true. It offers two IPanel views:
 * PanelForm over the whole window, created lazily by WindowArea, and PanelClient, which shrinks
 * the client area by four InValidClient margins. The explicit IWindow and IOnScreen members
 * forward to PanelForm, so callers through those interfaces work with the whole window.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using PelsaVan.Drawing;
namespace PelsaVan.Windows.Forms {
	public class FormCore: Form, IWindow {
		public FormCore() {
			InitializeComponent();
			this.Icon = Resources.Logo.Icon;
		}
		protected virtual bool Initialize {
			get {
				return true;
			}
		}
		/// <summary>
		/// Export is not skipped when a Closing handler has set e.Cancel.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e) {
			base.OnClosing(e);
			if(Initialize)
				ApplicationStyleOptions.Export(this);
		}
		protected override void OnLoad(EventArgs e) {
			// Import errors are swallowed, so saved styles that fail to apply do not stop the form
			// from loading.
			WindowForms.DeleteSplashWindow();
			try {
				if(Initialize)
					ApplicationStyleOptions.Import(this);
			} catch(Exception) { }
			base.OnLoad(e);
		}

		/// <summary>
		/// Margins that subclasses reserve inside the client area; all are zero here, which makes
		/// PanelClient cover the full client area.
		/// </summary>
		protected virtual int InValidClientTop {
			get {
				return 0;
			}
		}
		protected virtual int InValidClientBottom {
			get {
				return 0;
			}
		}
		protected virtual int InValidClientLeft {
			get {
				return 0;
			}
		}
		protected virtual int InValidClientRight {
			get {
				return 0;
			}
		}
		private class BasePanelClientArea: BasePanelFormArea {
			private FormCore _owner;
			public BasePanelClientArea(FormCore owner): base(owner) {
				_owner = owner;
			}
			public override Point OnScreenPoint {
				get {
					// Example: with left 10 and top 20, and _owner.OnScreenPoint() returning (100,
					// 50), the panel reports (110, 70); the setter subtracts the same margins
					// before passing the point on.
					return _owner.OnScreenPoint().Add(_owner.InValidClientLeft, _owner.InValidClientTop);
				}
				set {
					_owner.OnScreenPointClient(value.Add(-_owner.InValidClientLeft, -_owner.InValidClientTop));
				}
			}
			public override Size OnScreenSize {
				get {
					// Width loses the left and right margins and height the top and bottom ones;
					// e.g. client 384x362 with every margin 10 reports 364x342, and setting
					// 364x342 restores 384x362.
					return _owner.ClientSize.Add(-_owner.InValidClientLeft - _owner.InValidClientRight, -_owner.InValidClientTop - _owner.InValidClientBottom);
				}
				set {
					_owner.ClientSize = value.Add(_owner.InValidClientLeft + _owner.InValidClientRight, _owner.InValidClientTop + _owner.InValidClientBottom);
				}
			}
		}
		/// <summary>
		/// Both panels are created on first access and then reused.
		/// </summary>
		private IPanel _panel_form;
		private IPanel _panel_client;
		public IPanel PanelForm {
			get {
				if(_panel_form == null) {
					_panel_form = this.WindowArea();
				}
				return _panel_form;
			}
		}
		public IPanel PanelClient {
			get {
				if(_panel_client == null) {
					_panel_client = new BasePanelClientArea(this);
				}
				return _panel_client;
			}
		}
		bool IWindow.IsMaximized {
			get {
				return PanelForm.IsMaximized;
			}
			set {
				PanelForm.IsMaximized = value;
			}
		}
		string IOnScreen.Title {
			get {
				return PanelForm.Title;
			}
			set {
				PanelForm.Title = value;
			}
		}
		Point IOnScreen.OnScreenPoint {
			get {
				return PanelForm.OnScreenPoint;
			}
			set {
				PanelForm.OnScreenPoint = value;
			}
		}
		Size IOnScreen.OnScreenSize {
			get {
				return PanelForm.OnScreenSize;
			}
			set {
				PanelForm.OnScreenSize = value;
			}
		}
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// FormCore
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(384, 362);
			this.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.KeyPreview = true;
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MinimumSize = new System.Drawing.Size(250, 100);
			this.Name = "FormCore";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.ResumeLayout(false);

		}

		#endregion

		void IWindow.Select() {
			base.Select();
		}
		void IWindow.Close() {
			this.Close();
		}
	}
}
