using PelsaVan.Windows.Forms;
namespace PelsaVan.Windows.Forms
{
    partial class Graphics3DParametersForm
    {
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region コンポーネント デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
        {
            this._tableLayoutPanel0 = new System.Windows.Forms.TableLayoutPanel();
            this.comboBox_reset = new System.Windows.Forms.ComboBox();
            this.numericUpDown_w = new System.Windows.Forms.NumericUpDown();
            this.label_f = new System.Windows.Forms.Label();
            this.label_v = new System.Windows.Forms.Label();
            this.label_c = new System.Windows.Forms.Label();
            this.label_z0 = new System.Windows.Forms.Label();
            this.label_y0 = new System.Windows.Forms.Label();
            this.label_x0 = new System.Windows.Forms.Label();
            this.label_z = new System.Windows.Forms.Label();
            this.label_y = new System.Windows.Forms.Label();
            this.label_x = new System.Windows.Forms.Label();
            this.label_axis = new System.Windows.Forms.Label();
            this.numericUpDown_xx = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_xy = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_xz = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_yx = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_yy = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_yz = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_zx = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_zy = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_zz = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_cx = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_cy = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_cz = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_dz = new System.Windows.Forms.NumericUpDown();
            this.button_resett = new System.Windows.Forms.Button();
            this.comboBox_type = new System.Windows.Forms.ComboBox();
            this._tableLayoutPanel0.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_w)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_xx)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_xy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_xz)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_yx)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_yy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_yz)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_zx)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_zy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_zz)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_cx)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_cy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_cz)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_dz)).BeginInit();
            this.SuspendLayout();
            // 
            // _tableLayoutPanel0
            // 
            this._tableLayoutPanel0.ColumnCount = 8;
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 2F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 2F));
            this._tableLayoutPanel0.Controls.Add(this.comboBox_reset, 6, 7);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_w, 4, 7);
            this._tableLayoutPanel0.Controls.Add(this.label_f, 1, 7);
            this._tableLayoutPanel0.Controls.Add(this.label_v, 1, 6);
            this._tableLayoutPanel0.Controls.Add(this.label_c, 6, 1);
            this._tableLayoutPanel0.Controls.Add(this.label_z0, 1, 4);
            this._tableLayoutPanel0.Controls.Add(this.label_y0, 1, 3);
            this._tableLayoutPanel0.Controls.Add(this.label_x0, 1, 2);
            this._tableLayoutPanel0.Controls.Add(this.label_z, 4, 1);
            this._tableLayoutPanel0.Controls.Add(this.label_y, 3, 1);
            this._tableLayoutPanel0.Controls.Add(this.label_x, 2, 1);
            this._tableLayoutPanel0.Controls.Add(this.label_axis, 1, 1);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_xx, 2, 2);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_xy, 2, 3);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_xz, 2, 4);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_yx, 3, 2);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_yy, 3, 3);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_yz, 3, 4);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_zx, 4, 2);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_zy, 4, 3);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_zz, 4, 4);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_cx, 6, 2);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_cy, 6, 3);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_cz, 6, 4);
            this._tableLayoutPanel0.Controls.Add(this.numericUpDown_dz, 4, 6);
            this._tableLayoutPanel0.Controls.Add(this.button_resett, 6, 8);
            this._tableLayoutPanel0.Controls.Add(this.comboBox_type, 6, 6);
            this._tableLayoutPanel0.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableLayoutPanel0.Location = new System.Drawing.Point(0, 0);
            this._tableLayoutPanel0.Name = "_tableLayoutPanel0";
            this._tableLayoutPanel0.RowCount = 10;
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this._tableLayoutPanel0.Size = new System.Drawing.Size(434, 234);
            this._tableLayoutPanel0.TabIndex = 0;
            // 
            // comboBox_reset
            // 
            this.comboBox_reset.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBox_reset.FormattingEnabled = true;
            this.comboBox_reset.Location = new System.Drawing.Point(349, 168);
            this.comboBox_reset.Name = "comboBox_reset";
            this.comboBox_reset.Size = new System.Drawing.Size(72, 22);
            this.comboBox_reset.TabIndex = 25;
            this.comboBox_reset.SelectedIndexChanged += new System.EventHandler(this.comboBox_reset_SelectedIndexChanged);
            // 
            // numericUpDown_w
            // 
            this.numericUpDown_w.DecimalPlaces = 2;
            this.numericUpDown_w.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_w.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_w.Location = new System.Drawing.Point(245, 168);
            this.numericUpDown_w.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numericUpDown_w.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numericUpDown_w.Name = "numericUpDown_w";
            this.numericUpDown_w.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_w.TabIndex = 23;
            this.numericUpDown_w.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numericUpDown_w.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // label_f
            // 
            this.label_f.AutoSize = true;
            this._tableLayoutPanel0.SetColumnSpan(this.label_f, 3);
            this.label_f.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_f.Location = new System.Drawing.Point(11, 165);
            this.label_f.Name = "label_f";
            this.label_f.Size = new System.Drawing.Size(228, 30);
            this.label_f.TabIndex = 5;
            this.label_f.Text = "Focused Range = ";
            this.label_f.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label_f.Click += new System.EventHandler(this.label_v_Click);
            // 
            // label_v
            // 
            this.label_v.AutoSize = true;
            this._tableLayoutPanel0.SetColumnSpan(this.label_v, 3);
            this.label_v.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_v.Location = new System.Drawing.Point(11, 135);
            this.label_v.Name = "label_v";
            this.label_v.Size = new System.Drawing.Size(228, 30);
            this.label_v.TabIndex = 4;
            this.label_v.Text = "View Point Distance = ";
            this.label_v.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label_v.Click += new System.EventHandler(this.label_v_Click);
            // 
            // label_c
            // 
            this.label_c.AutoSize = true;
            this.label_c.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_c.Location = new System.Drawing.Point(349, 7);
            this.label_c.Name = "label_c";
            this.label_c.Size = new System.Drawing.Size(72, 30);
            this.label_c.TabIndex = 9;
            this.label_c.Text = "Center";
            this.label_c.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_c.Click += new System.EventHandler(this.label_c_Click);
            // 
            // label_z0
            // 
            this.label_z0.AutoSize = true;
            this.label_z0.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_z0.Location = new System.Drawing.Point(11, 97);
            this.label_z0.Name = "label_z0";
            this.label_z0.Size = new System.Drawing.Size(72, 30);
            this.label_z0.TabIndex = 3;
            this.label_z0.Text = "Z0";
            this.label_z0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_z0.Click += new System.EventHandler(this.label_axis_Click);
            // 
            // label_y0
            // 
            this.label_y0.AutoSize = true;
            this.label_y0.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_y0.Location = new System.Drawing.Point(11, 67);
            this.label_y0.Name = "label_y0";
            this.label_y0.Size = new System.Drawing.Size(72, 30);
            this.label_y0.TabIndex = 2;
            this.label_y0.Text = "Y0";
            this.label_y0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_y0.Click += new System.EventHandler(this.label_axis_Click);
            // 
            // label_x0
            // 
            this.label_x0.AutoSize = true;
            this.label_x0.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_x0.Location = new System.Drawing.Point(11, 37);
            this.label_x0.Name = "label_x0";
            this.label_x0.Size = new System.Drawing.Size(72, 30);
            this.label_x0.TabIndex = 1;
            this.label_x0.Text = "X0";
            this.label_x0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_x0.Click += new System.EventHandler(this.label_axis_Click);
            // 
            // label_z
            // 
            this.label_z.AutoSize = true;
            this.label_z.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_z.Location = new System.Drawing.Point(245, 7);
            this.label_z.Name = "label_z";
            this.label_z.Size = new System.Drawing.Size(72, 30);
            this.label_z.TabIndex = 8;
            this.label_z.Text = "Z\'";
            this.label_z.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_z.Click += new System.EventHandler(this.label_axis_Click);
            // 
            // label_y
            // 
            this.label_y.AutoSize = true;
            this.label_y.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_y.Location = new System.Drawing.Point(167, 7);
            this.label_y.Name = "label_y";
            this.label_y.Size = new System.Drawing.Size(72, 30);
            this.label_y.TabIndex = 7;
            this.label_y.Text = "Y\'";
            this.label_y.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_y.Click += new System.EventHandler(this.label_axis_Click);
            // 
            // label_x
            // 
            this.label_x.AutoSize = true;
            this.label_x.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_x.Location = new System.Drawing.Point(89, 7);
            this.label_x.Name = "label_x";
            this.label_x.Size = new System.Drawing.Size(72, 30);
            this.label_x.TabIndex = 6;
            this.label_x.Text = "X\'";
            this.label_x.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_x.Click += new System.EventHandler(this.label_axis_Click);
            // 
            // label_axis
            // 
            this.label_axis.AutoSize = true;
            this.label_axis.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_axis.Location = new System.Drawing.Point(11, 7);
            this.label_axis.Name = "label_axis";
            this.label_axis.Size = new System.Drawing.Size(72, 30);
            this.label_axis.TabIndex = 0;
            this.label_axis.Text = "Axis";
            this.label_axis.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_axis.Click += new System.EventHandler(this.label_axis_Click);
            // 
            // numericUpDown_xx
            // 
            this.numericUpDown_xx.DecimalPlaces = 5;
            this.numericUpDown_xx.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_xx.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_xx.Location = new System.Drawing.Point(89, 40);
            this.numericUpDown_xx.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown_xx.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.numericUpDown_xx.Name = "numericUpDown_xx";
            this.numericUpDown_xx.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_xx.TabIndex = 10;
            this.numericUpDown_xx.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_xx.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_xy
            // 
            this.numericUpDown_xy.DecimalPlaces = 5;
            this.numericUpDown_xy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_xy.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_xy.Location = new System.Drawing.Point(89, 70);
            this.numericUpDown_xy.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown_xy.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.numericUpDown_xy.Name = "numericUpDown_xy";
            this.numericUpDown_xy.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_xy.TabIndex = 11;
            this.numericUpDown_xy.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_xz
            // 
            this.numericUpDown_xz.DecimalPlaces = 5;
            this.numericUpDown_xz.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_xz.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_xz.Location = new System.Drawing.Point(89, 100);
            this.numericUpDown_xz.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown_xz.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.numericUpDown_xz.Name = "numericUpDown_xz";
            this.numericUpDown_xz.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_xz.TabIndex = 12;
            this.numericUpDown_xz.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_yx
            // 
            this.numericUpDown_yx.DecimalPlaces = 5;
            this.numericUpDown_yx.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_yx.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_yx.Location = new System.Drawing.Point(167, 40);
            this.numericUpDown_yx.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown_yx.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.numericUpDown_yx.Name = "numericUpDown_yx";
            this.numericUpDown_yx.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_yx.TabIndex = 13;
            this.numericUpDown_yx.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_yy
            // 
            this.numericUpDown_yy.DecimalPlaces = 5;
            this.numericUpDown_yy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_yy.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_yy.Location = new System.Drawing.Point(167, 70);
            this.numericUpDown_yy.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown_yy.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.numericUpDown_yy.Name = "numericUpDown_yy";
            this.numericUpDown_yy.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_yy.TabIndex = 14;
            this.numericUpDown_yy.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_yy.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_yz
            // 
            this.numericUpDown_yz.DecimalPlaces = 5;
            this.numericUpDown_yz.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_yz.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_yz.Location = new System.Drawing.Point(167, 100);
            this.numericUpDown_yz.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown_yz.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.numericUpDown_yz.Name = "numericUpDown_yz";
            this.numericUpDown_yz.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_yz.TabIndex = 15;
            this.numericUpDown_yz.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_zx
            // 
            this.numericUpDown_zx.DecimalPlaces = 5;
            this.numericUpDown_zx.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_zx.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_zx.Location = new System.Drawing.Point(245, 40);
            this.numericUpDown_zx.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown_zx.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.numericUpDown_zx.Name = "numericUpDown_zx";
            this.numericUpDown_zx.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_zx.TabIndex = 16;
            this.numericUpDown_zx.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_zy
            // 
            this.numericUpDown_zy.DecimalPlaces = 5;
            this.numericUpDown_zy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_zy.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_zy.Location = new System.Drawing.Point(245, 70);
            this.numericUpDown_zy.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown_zy.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.numericUpDown_zy.Name = "numericUpDown_zy";
            this.numericUpDown_zy.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_zy.TabIndex = 17;
            this.numericUpDown_zy.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_zz
            // 
            this.numericUpDown_zz.DecimalPlaces = 5;
            this.numericUpDown_zz.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_zz.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_zz.Location = new System.Drawing.Point(245, 100);
            this.numericUpDown_zz.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDown_zz.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.numericUpDown_zz.Name = "numericUpDown_zz";
            this.numericUpDown_zz.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_zz.TabIndex = 18;
            this.numericUpDown_zz.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_zz.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_cx
            // 
            this.numericUpDown_cx.DecimalPlaces = 2;
            this.numericUpDown_cx.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_cx.Location = new System.Drawing.Point(349, 40);
            this.numericUpDown_cx.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numericUpDown_cx.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.numericUpDown_cx.Name = "numericUpDown_cx";
            this.numericUpDown_cx.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_cx.TabIndex = 19;
            this.numericUpDown_cx.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_cy
            // 
            this.numericUpDown_cy.DecimalPlaces = 2;
            this.numericUpDown_cy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_cy.Location = new System.Drawing.Point(349, 70);
            this.numericUpDown_cy.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numericUpDown_cy.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.numericUpDown_cy.Name = "numericUpDown_cy";
            this.numericUpDown_cy.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_cy.TabIndex = 20;
            this.numericUpDown_cy.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_cz
            // 
            this.numericUpDown_cz.DecimalPlaces = 2;
            this.numericUpDown_cz.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_cz.Location = new System.Drawing.Point(349, 100);
            this.numericUpDown_cz.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numericUpDown_cz.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.numericUpDown_cz.Name = "numericUpDown_cz";
            this.numericUpDown_cz.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_cz.TabIndex = 21;
            this.numericUpDown_cz.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // numericUpDown_dz
            // 
            this.numericUpDown_dz.DecimalPlaces = 1;
            this.numericUpDown_dz.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDown_dz.Location = new System.Drawing.Point(245, 138);
            this.numericUpDown_dz.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numericUpDown_dz.Name = "numericUpDown_dz";
            this.numericUpDown_dz.Size = new System.Drawing.Size(72, 22);
            this.numericUpDown_dz.TabIndex = 22;
            this.numericUpDown_dz.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDown_dz.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // button_resett
            // 
            this.button_resett.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_resett.Location = new System.Drawing.Point(349, 198);
            this.button_resett.Name = "button_resett";
            this.button_resett.Size = new System.Drawing.Size(72, 24);
            this.button_resett.TabIndex = 26;
            this.button_resett.Text = "Reset";
            this.button_resett.UseVisualStyleBackColor = true;
            this.button_resett.Click += new System.EventHandler(this.button_resett_Click);
            // 
            // comboBox_type
            // 
            this.comboBox_type.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBox_type.FormattingEnabled = true;
            this.comboBox_type.Items.AddRange(new object[] {
            "Mono",
            "Stereo"});
            this.comboBox_type.Location = new System.Drawing.Point(349, 138);
            this.comboBox_type.Name = "comboBox_type";
            this.comboBox_type.Size = new System.Drawing.Size(72, 22);
            this.comboBox_type.TabIndex = 24;
            this.comboBox_type.SelectedIndexChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
            // 
            // Graphics3DParametersForm
            // 
            this.ClientSize = new System.Drawing.Size(434, 234);
            this.Controls.Add(this._tableLayoutPanel0);
            this.MinimumSize = new System.Drawing.Size(450, 240);
            this.Name = "Graphics3DParametersForm";
            this._tableLayoutPanel0.ResumeLayout(false);
            this._tableLayoutPanel0.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_w)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_xx)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_xy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_xz)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_yx)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_yy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_yz)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_zx)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_zy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_zz)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_cx)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_cy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_cz)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_dz)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion
		internal System.Windows.Forms.TableLayoutPanel _tableLayoutPanel0;
        private System.Windows.Forms.Label label_v;
        private System.Windows.Forms.Label label_c;
        private System.Windows.Forms.Label label_z0;
        private System.Windows.Forms.Label label_y0;
        private System.Windows.Forms.Label label_x0;
        private System.Windows.Forms.Label label_z;
        private System.Windows.Forms.Label label_y;
        private System.Windows.Forms.Label label_x;
        private System.Windows.Forms.Label label_axis;
        private System.Windows.Forms.NumericUpDown numericUpDown_xx;
        private System.Windows.Forms.NumericUpDown numericUpDown_xy;
        private System.Windows.Forms.NumericUpDown numericUpDown_xz;
        private System.Windows.Forms.NumericUpDown numericUpDown_yx;
        private System.Windows.Forms.NumericUpDown numericUpDown_yy;
        private System.Windows.Forms.NumericUpDown numericUpDown_yz;
        private System.Windows.Forms.NumericUpDown numericUpDown_zx;
        private System.Windows.Forms.NumericUpDown numericUpDown_zy;
        private System.Windows.Forms.NumericUpDown numericUpDown_zz;
        private System.Windows.Forms.NumericUpDown numericUpDown_cx;
        private System.Windows.Forms.NumericUpDown numericUpDown_cy;
        private System.Windows.Forms.NumericUpDown numericUpDown_cz;
        private System.Windows.Forms.NumericUpDown numericUpDown_dz;
        private System.Windows.Forms.Button button_resett;
        private System.Windows.Forms.NumericUpDown numericUpDown_w;
        private System.Windows.Forms.Label label_f;
        private System.Windows.Forms.ComboBox comboBox_type;
        private System.Windows.Forms.ComboBox comboBox_reset;
    }
}
