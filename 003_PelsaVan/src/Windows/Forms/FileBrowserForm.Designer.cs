namespace PelsaVan.Windows.Forms
{
	partial class FileBrowserForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel _tableLayoutPanel1;
		private System.Windows.Forms.TextBox _textBox_file;
		private System.Windows.Forms.TextBox _textBox_path;
		private System.Windows.Forms.ListView _listView_file;
		private System.Windows.Forms.ComboBox _comboBox_file_kind;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null)) this.components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this._textBox_file = new System.Windows.Forms.TextBox();
			this._textBox_path = new System.Windows.Forms.TextBox();
			this._listView_file = new System.Windows.Forms.ListView();
			this._comboBox_file_kind = new System.Windows.Forms.ComboBox();
			this._tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _tableLayoutPanel1
			// 
			this._tableLayoutPanel1.ColumnCount = 2;
			this._tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._tableLayoutPanel1.Controls.Add(this._textBox_file, 0, 2);
			this._tableLayoutPanel1.Controls.Add(this._textBox_path, 0, 0);
			this._tableLayoutPanel1.Controls.Add(this._listView_file, 1, 1);
			this._tableLayoutPanel1.Controls.Add(this._comboBox_file_kind, 0, 3);
			this._tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this._tableLayoutPanel1.Name = "_tableLayoutPanel1";
			this._tableLayoutPanel1.RowCount = 4;
			this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this._tableLayoutPanel1.Size = new System.Drawing.Size(384, 354);
			this._tableLayoutPanel1.TabIndex = 1;
			// 
			// _textBox_file
			// 
			this._tableLayoutPanel1.SetColumnSpan(this._textBox_file, 2);
			this._textBox_file.Dock = System.Windows.Forms.DockStyle.Fill;
			this._textBox_file.Location = new System.Drawing.Point(3, 302);
			this._textBox_file.Name = "_textBox_file";
			this._textBox_file.Size = new System.Drawing.Size(378, 22);
			this._textBox_file.TabIndex = 2;
			this._textBox_file.WordWrap = false;
			// 
			// _textBox_path
			// 
			this._tableLayoutPanel1.SetColumnSpan(this._textBox_path, 2);
			this._textBox_path.Dock = System.Windows.Forms.DockStyle.Fill;
			this._textBox_path.Location = new System.Drawing.Point(3, 3);
			this._textBox_path.Name = "_textBox_path";
			this._textBox_path.ReadOnly = true;
			this._textBox_path.Size = new System.Drawing.Size(378, 22);
			this._textBox_path.TabIndex = 0;
			// 
			// _listView_file
			// 
			this._listView_file.Dock = System.Windows.Forms.DockStyle.Fill;
			this._listView_file.Location = new System.Drawing.Point(195, 28);
			this._listView_file.Name = "_listView_file";
			this._listView_file.Size = new System.Drawing.Size(186, 268);
			this._listView_file.TabIndex = 1;
			this._listView_file.UseCompatibleStateImageBehavior = false;
			this._listView_file.View = System.Windows.Forms.View.List;
			this._listView_file.SelectedIndexChanged += new System.EventHandler(this._listView1_SelectedIndexChanged);
			// 
			// _comboBox_file_kind
			// 
			this._tableLayoutPanel1.SetColumnSpan(this._comboBox_file_kind, 2);
			this._comboBox_file_kind.Dock = System.Windows.Forms.DockStyle.Fill;
			this._comboBox_file_kind.FormattingEnabled = true;
			this._comboBox_file_kind.Location = new System.Drawing.Point(3, 327);
			this._comboBox_file_kind.Name = "_comboBox_file_kind";
			this._comboBox_file_kind.Size = new System.Drawing.Size(378, 22);
			this._comboBox_file_kind.TabIndex = 3;
			this._comboBox_file_kind.SelectedIndexChanged += new System.EventHandler(this.SelectedChanged);
			// 
			// FileBrowserForm
			// 
			this.ClientSize = new System.Drawing.Size(384, 384);
			this.Controls.Add(this._tableLayoutPanel1);
			this.Name = "FileBrowserForm";
			this.Controls.SetChildIndex(this._tableLayoutPanel1, 0);
			this._tableLayoutPanel1.ResumeLayout(false);
			this._tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
