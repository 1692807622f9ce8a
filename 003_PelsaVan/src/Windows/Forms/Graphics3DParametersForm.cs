/*
 * Lets the user edit a Graphics3DParameters object through a grid of numeric controls and raises
 * ParameterChanged after each change. The form writes straight into the object it was given and
 * keeps a separate copy of the starting values for the Reset button. SetToControls pushes
 * parameter values into the controls while a guard flag is set. A user edit then runs
 * numericUpDown_ValueChanged, which copies every control back through SetToParameters and fires
 * the event. Clicking a label picks an edit mode and recolors the labels to show which group is
 * active.
 */
using System;
using System.Linq;
using PelsaVan.Drawing;
using PelsaVan.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// カスタムパラメータを指定するフォームを表します。
    /// </summary>
    public partial class Graphics3DParametersForm : DialogFormCore
    {
        #region 定数。

        #region 編集モード。
        /// <summary>
        /// 編集モードを表します。
        /// </summary>
        public enum VisualEditModeType
        {
            /// <summary>
            /// 座標軸の傾きを編集中です。
            /// </summary>
            Axis,

            /// <summary>
            /// 中心位置を編集中です。
            /// </summary>
            Center,

            /// <summary>
            /// 視点距離を編集中です。
            /// </summary>
            ViewpointDistance
        }
        #endregion
        #endregion

        #region プロパティ。

        #region 編集モード。
        /// <summary>
        /// 編集モードを取得します。
        /// </summary>
        public VisualEditModeType VisualEditMode { get { return this._mode; } }
        /// <summary>
        /// Starts as Axis, the enum's zero value. Label clicks and VisualEditModeChange change it,
        /// but only the label clicks also recolor the labels.
        /// </summary>
        private VisualEditModeType _mode;
        /// <summary>
        /// Only VisualEditModeChange reads this flag; the label click handlers switch modes whether
        /// or not it is set.
        /// </summary>
        private readonly bool _visual_edit;
        /// <summary>
        /// A separate object that receives the values present at construction; button_resett_Click
        /// copies it back into _params.
        /// </summary>
        private readonly Graphics3DParameters _initial_params;
        /// <summary>
        /// The caller's own object, or a new one when null was passed; SetToParameters writes edits
        /// into it in place, so the caller sees them without a copy step.
        /// </summary>
        private readonly Graphics3DParameters _params;
        /// <summary>
        /// Built from PanelForm and attached to the table panel that fills the form.
        /// </summary>
        private readonly OnScreenMove _panel_move;

        /// <summary>
        /// パネルの移動処理を取得します。
        /// </summary>
        protected OnScreenMove PanelMove { get { return this._panel_move; } }
        #endregion

        #region ハイライト。
        /// <summary>
        /// In Axis mode label_axis gets this as its text color on a _hignlight background; every
        /// other highlighted label only gets _hignlight as its text color.
        /// </summary>
        private readonly System.Drawing.Color _hignlight_fore = System.Drawing.SystemColors.HighlightText;
        private readonly System.Drawing.Color _hignlight = System.Drawing.SystemColors.Highlight;
        #endregion
        #endregion

        #region デザイナのメソッド。

        /// <summary>
        /// カスタムパラメータを指定するフォームを生成します。
        /// </summary>
        public Graphics3DParametersForm() : this(null, false)
        {
        }
        /// <summary>
        /// カスタムパラメータを指定するフォームを生成します。
        /// </summary>
        /// <param name="parameters">入力を行う<see cref="Graphics3DParameters"/>オブジェクトです。</param>
        /// <param name="visualEdit">ビジュアル編集モードで起動する場合に指定します。</param>
        public Graphics3DParametersForm(Graphics3DParameters parameters, bool visualEdit = false)
        {
            // Must run first, because every later step reads or sets the designer's controls.
            InitializeComponent();

            #region パネルに動作を登録。
            this._visual_edit = visualEdit;
            this._params = parameters ?? new Graphics3DParameters();
            this._initial_params = new Graphics3DParameters();
            // Copying the values, rather than keeping a reference, makes Reset return to the
            // opening state instead of the latest edits.
            this._initial_params.SetValues(this._params);
            this._panel_move = new OnScreenMove(this.PanelForm);
            this._panel_move.SetEvent(this._tableLayoutPanel0);
            #endregion

            #region パラメータ反映。
            // _ignore_parameter_change is set during this fill, so no ParameterChanged fires while
            // the form is being built.
            this.SetToControls();
            #endregion

            #region 設定値をコンボボックスに登録。
            // The enum values are stored as boxed objects so comboBox_reset_SelectedIndexChanged
            // can cast SelectedItem back to DefaultType.
            var ls = typeof(Graphics3DParameters.DefaultType).GetEnumValues().Cast<object>().ToArray();
            this.comboBox_reset.Items.AddRange(ls);
            #endregion

            #region ビジュアル編集モードならそのように見た目を変更。
            // In visual mode the initial Axis mode is highlighted at once; otherwise the labels
            // keep their designer colors.
            if (visualEdit)
                this.VisualEditModeChanged();
            #endregion
        }

        /// <summary>
        /// ビジュアル編集モードを変更します。
        /// </summary>
        public void VisualEditModeChange()
        {
            // Cycles Axis, Center, ViewpointDistance, then back: from ViewpointDistance (2),
            // (2+1)%3 gives 0, which is Axis. The labels are not recolored here.
            if (this._visual_edit)
                this._mode = (VisualEditModeType)(((int)this._mode + 1) % 3);
        }
        private void VisualEditModeChanged()
        {
            // 全部リセット。
            this.label_axis.ForeColor = this.ForeColor;
            // label_axis is the only label whose BackColor changes in any mode, so it is the only
            // one reset here.
            this.label_axis.BackColor = this.BackColor;
            this.label_c.ForeColor = this.ForeColor;
            this.label_v.ForeColor = this.ForeColor;
            this.label_f.ForeColor = this.ForeColor;
            this.label_x.ForeColor = this.ForeColor;
            this.label_y.ForeColor = this.ForeColor;
            this.label_z.ForeColor = this.ForeColor;
            this.label_x0.ForeColor = this.ForeColor;
            this.label_y0.ForeColor = this.ForeColor;
            this.label_z0.ForeColor = this.ForeColor;

            // 個別に強調表示。
            switch (this._mode)
            {
                // 座標軸。
                case VisualEditModeType.Axis:
                    this.label_axis.ForeColor = _hignlight_fore;
                    this.label_axis.BackColor = _hignlight;
                    this.label_x.ForeColor = _hignlight;
                    this.label_y.ForeColor = _hignlight;
                    this.label_z.ForeColor = _hignlight;
                    // The X0/Y0/Z0 row labels are lit in both Axis and Center mode, because those
                    // rows hold both the matrix entries and the center coordinates.
                    this.label_x0.ForeColor = _hignlight;
                    this.label_y0.ForeColor = _hignlight;
                    this.label_z0.ForeColor = _hignlight;
                    break;

                // 中心位置。
                case VisualEditModeType.Center:
                    this.label_c.ForeColor = _hignlight;
                    this.label_x0.ForeColor = _hignlight;
                    this.label_y0.ForeColor = _hignlight;
                    this.label_z0.ForeColor = _hignlight;
                    break;

                // 視点距離。
                case VisualEditModeType.ViewpointDistance:
                    // Both labels belong to this mode; clicks on label_f and label_v both go to
                    // label_v_Click.
                    this.label_v.ForeColor = _hignlight;
                    this.label_f.ForeColor = _hignlight;
                    break;
            }
        }
        #endregion

        #region イベント。

        /// <summary>
        /// カスタムパラメータ値が変更されました。
        /// </summary>
        public event Action ParameterChanged;
        #endregion

        #region コントロール値の変換。
        /// <summary>
        /// While true, the ValueChanged handler returns at once. Without it, each single assignment
        /// in SetToControls would write the half-updated controls back into _params.
        /// </summary>
        bool _ignore_parameter_change;

        /// <summary>
        /// パラメータをコントロールの値に反映します。
        /// </summary>
        public void SetToControls()
        {
            // The finally block clears the guard even if an assignment throws. NumericUpDown.Value
            // throws ArgumentOutOfRangeException outside its range, which is -4 to 4 for the axis
            // controls.
            try
            {
                this._ignore_parameter_change = true;
                this.numericUpDown_xx.Value = (decimal)this._params.Axis.X.X;
                this.numericUpDown_xy.Value = (decimal)this._params.Axis.X.Y;
                this.numericUpDown_xz.Value = (decimal)this._params.Axis.X.Z;
                this.numericUpDown_yx.Value = (decimal)this._params.Axis.Y.X;
                this.numericUpDown_yy.Value = (decimal)this._params.Axis.Y.Y;
                this.numericUpDown_yz.Value = (decimal)this._params.Axis.Y.Z;
                this.numericUpDown_zx.Value = (decimal)this._params.Axis.Z.X;
                this.numericUpDown_zy.Value = (decimal)this._params.Axis.Z.Y;
                this.numericUpDown_zz.Value = (decimal)this._params.Axis.Z.Z;
                this.numericUpDown_cx.Value = (decimal)this._params.Center.X;
                this.numericUpDown_cy.Value = (decimal)this._params.Center.Y;
                this.numericUpDown_cz.Value = (decimal)this._params.Center.Z;
                this.numericUpDown_dz.Value = (decimal)this._params.ViewpointDistance.Limit(0.1001, 9998.9999);
                this.numericUpDown_w.Value = (decimal)this._params.Width.Limit(0.1001, 9998.9999);
                // The designer adds "Mono" at index 0 and "Stereo" at index 1.
                this.comboBox_type.SelectedIndex = this._params.ModeStereo ? 1 : 0;
            }
            finally
            {
                this._ignore_parameter_change = false;
            }
        }

        /// <summary>
        /// コントロールの値をパラメータ値に反映します。
        /// </summary>
        public void SetToParameters()
        {
            // The arguments go row by row through the grid: xx, yx and zx sit in the X0 row under
            // the X', Y' and Z' columns, then the Y0 row follows, then the Z0 row.
            this._params.Axis = new Numerics.Matrixes.SpatialMatrix(
                (double)this.numericUpDown_xx.Value,
                (double)this.numericUpDown_yx.Value,
                (double)this.numericUpDown_zx.Value,
                (double)this.numericUpDown_xy.Value,
                (double)this.numericUpDown_yy.Value,
                (double)this.numericUpDown_zy.Value,
                (double)this.numericUpDown_xz.Value,
                (double)this.numericUpDown_yz.Value,
                (double)this.numericUpDown_zz.Value);
            this._params.Center = new Numerics.Matrixes.SpatialVector(
                (double)this.numericUpDown_cx.Value,
                (double)this.numericUpDown_cy.Value,
                (double)this.numericUpDown_cz.Value);
            this._params.ViewpointDistance = (double)this.numericUpDown_dz.Value;
            // Height is rescaled before Width is overwritten, so the ratio still uses the old
            // width. For example, with Height 3, Width 4 and a new width of 8, Height becomes
            // 8*(3/4)=6. Reversing the order would give 8*(3/8)=3, leaving Height unchanged.
            this._params.Height = (double)(this.numericUpDown_w.Value) * (this._params.Height / this._params.Width);
            this._params.Width = (double)this.numericUpDown_w.Value;
            // SelectedIndex is -1 when nothing is selected, and then the stereo flag is left as it
            // was.
            if (this.comboBox_type.SelectedIndex >= 0)
                this._params.ModeStereo = this.comboBox_type.SelectedIndex == 0 ? false : true;
        }
        #endregion

        #region イベント。
        private void numericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // Skips edits caused by SetToControls, whose callers raise ParameterChanged themselves
            // where needed.
            if (this._ignore_parameter_change)
                return;
            this.SetToParameters();
            if (this.ParameterChanged != null)
                this.ParameterChanged();
        }

        private void label_axis_Click(object sender, EventArgs e)
        {
            this._mode = VisualEditModeType.Axis;
            this.VisualEditModeChanged();
        }

        private void label_c_Click(object sender, EventArgs e)
        {
            this._mode = VisualEditModeType.Center;
            this.VisualEditModeChanged();
        }

        private void label_v_Click(object sender, EventArgs e)
        {
            this._mode = VisualEditModeType.ViewpointDistance;
            this.VisualEditModeChanged();
        }

        private void button_resett_Click(object sender, EventArgs e)
        {
            // SetToControls sets the guard, so the control events it triggers are ignored and the
            // event must be raised here explicitly.
            this._params.SetValues(this._initial_params);
            this.SetToControls();
            if (this.ParameterChanged != null)
                this.ParameterChanged();
        }

        private void comboBox_reset_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection (-1) does nothing. The combo box keeps its selection, so
            // choosing the same entry again does not raise this event.
            if (this.comboBox_reset.SelectedIndex >= 0)
            {
                this._params.SetDefaultType(
                    (Graphics3DParameters.DefaultType)this.comboBox_reset.SelectedItem);
                this.SetToControls();
                if (this.ParameterChanged != null)
                    this.ParameterChanged();
            }
        }
        #endregion
    }
}
