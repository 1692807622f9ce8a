namespace PelsaVan.Windows.Forms
{
	partial class FolderBrowserForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel _tableLayoutPanel1;
		private System.Windows.Forms.TextBox _textBox_path;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null)) this.components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this._textBox_path = new System.Windows.Forms.TextBox();
			this._tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _tableLayoutPanel1
			// 
			this._tableLayoutPanel1.ColumnCount = 1;
			this._tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._tableLayoutPanel1.Controls.Add(this._textBox_path, 0, 0);
			this._tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this._tableLayoutPanel1.Name = "_tableLayoutPanel1";
			this._tableLayoutPanel1.RowCount = 2;
			this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._tableLayoutPanel1.Size = new System.Drawing.Size(384, 354);
			this._tableLayoutPanel1.TabIndex = 0;
			// 
			// _textBox_path
			// 
			this._textBox_path.Dock = System.Windows.Forms.DockStyle.Fill;
			this._textBox_path.Location = new System.Drawing.Point(3, 3);
			this._textBox_path.Name = "_textBox_path";
			this._textBox_path.ReadOnly = true;
			this._textBox_path.Size = new System.Drawing.Size(378, 22);
			this._textBox_path.TabIndex = 0;
			// 
			// FolderBrowserForm
			// 
			this.ClientSize = new System.Drawing.Size(384, 384);
			this.Controls.Add(this._tableLayoutPanel1);
			this.Name = "FolderBrowserForm";
			this.Controls.SetChildIndex(this._tableLayoutPanel1, 0);
			this._tableLayoutPanel1.ResumeLayout(false);
			this._tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
