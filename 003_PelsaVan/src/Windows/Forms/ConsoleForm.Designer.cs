namespace PelsaVan.Windows.Forms
{
	partial class ConsoleForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox _textBox_console;

		private void InitializeComponent()
		{
			this._textBox_console = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// _textBox_console
			// 
			this._textBox_console.BackColor = System.Drawing.Color.Black;
			this._textBox_console.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this._textBox_console.Dock = System.Windows.Forms.DockStyle.Fill;
			this._textBox_console.ForeColor = System.Drawing.Color.White;
			this._textBox_console.Location = new System.Drawing.Point(0, 0);
			this._textBox_console.Margin = new System.Windows.Forms.Padding(0);
			this._textBox_console.Multiline = true;
			this._textBox_console.Name = "_textBox_console";
			this._textBox_console.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this._textBox_console.Size = new System.Drawing.Size(384, 362);
			this._textBox_console.TabIndex = 0;
			this._textBox_console.WordWrap = false;
			this._textBox_console.TextChanged += new System.EventHandler(this._textBox_console_TextChanged);
			// 
			// ConsoleForm
			// 
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(384, 362);
			this.Controls.Add(this._textBox_console);
			this.ForeColor = System.Drawing.Color.White;
			this.Name = "ConsoleForm";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
