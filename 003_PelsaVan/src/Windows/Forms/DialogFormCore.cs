/*
 * A dialog window whose Initialize is false, so FormCore neither imports nor exports style options
 * for it. Its designer setup removes the control box, icon and taskbar entry and centres it on its
 * parent.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using PelsaVan;
namespace PelsaVan.Windows.Forms {
	public class DialogFormCore: FormCore {
		public DialogFormCore() {
			InitializeComponent();
		}
		protected override bool Initialize {
			get {
				return false;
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
			// DialogFormCore
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.ClientSize = new System.Drawing.Size(384, 384);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogFormCore";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
