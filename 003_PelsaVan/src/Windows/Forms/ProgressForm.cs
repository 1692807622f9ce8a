/*
 * Shows a progress dialog for a ProgressControl, with one text label and one 0–256 progress bar
 * for each entry in its InnerList. Loading the form runs StartCore, which enables Cancel, hooks
 * the click and closing handlers and starts a UI timer that redraws every entry at the control's
 * DisplayInterval, adding rows when the list grows. Cancel or any close attempt stops the timer
 * and calls Abort, and the close itself is refused while the closing handler is hooked. Start and
 * Stop let other threads drive this through Invoke, and TimerClose closes the form after a delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Analysis;
using PelsaVan.Analysis.Interfaces;
using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Text;
using System.Timers;

namespace PelsaVan.Windows.Forms
{
    internal class ProgressForm : DialogFormCore
    {
        readonly OnScreenMove _move;
        readonly ProgressControl _prog;
        readonly List<Label> _labels = new List<Label>();
        readonly List<ProgressBar> _bars = new List<ProgressBar>();

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel0;
        private Label label0;
        private ProgressBar progressBar0;
        private System.Windows.Forms.Timer timer0;
        private Button button_cancel;

        private ProgressForm()
        { this.InitializeComponent(); }
        public ProgressForm(ProgressControl prog)
            : this()
        {
            // The designer-made label and bar become level 0, so entry i of _prog.InnerList always
            // maps to _labels[i] and _bars[i].
            this._labels.Add(this.label0);
            this._bars.Add(this.progressBar0);

            this.SetLabel(this.label0);
            this.SetBar0x100(this.progressBar0);

            this._move = new OnScreenMove(this);
            this._move.SetEvent(this.tableLayoutPanel0);

            this._prog = prog;
            // Replaces the designer's 500 ms default with the refresh period the progress source
            // asks for.
            this.timer0.Interval = prog.DisplayInterval;
        }

        public void TimerClose(int waitTime)
        {
            // A System.Timers.Timer fires on a pool thread, so Close is marshalled to the UI
            // thread with Invoke. AutoReset false makes it fire once, and the timer disposes
            // itself in its handler. Interval must be positive, hence the floor of 1 ms. The close
            // only goes through once StopCore has unhooked ProgressForm_FormClosing; while that
            // handler is hooked it aborts the work and cancels the close.
            var timer = new System.Timers.Timer();
            timer.Interval = Math.Max(1, waitTime);
            timer.AutoReset = false;
            timer.Elapsed += (_, __) => { timer.Dispose(); this.Invoke(new Action(() => { this.Close(); })); };
            timer.Enabled = true;
        }

        public void Start()
        {
            // Does nothing until the form is shown, so calls from a worker thread are not
            // marshalled to a hidden form.
            if (this.Visible)
                this.Invoke(new Action(this.StartCore));
        }
        public void Stop()
        {
            if (this.Visible)
                this.Invoke(new Action(this.StopCore));
        }

        private void StartCore()
        {
            this.button_cancel.Enabled = true;
            // Removing before adding keeps a single subscription each, so calling StartCore again
            // does not make one cancel or close run Abort twice.
            this.button_cancel.Click -= this.button_cancel_Click;
            this.button_cancel.Click += this.button_cancel_Click;
            this.FormClosing -= this.ProgressForm_FormClosing;
            this.FormClosing += this.ProgressForm_FormClosing;

            this.UpdateProgressCore();
            this.timer0.Enabled = true;
        }
        private void StopCore()
        {
            // One last refresh after the timer stops leaves the final state on screen.
            this.timer0.Enabled = false;
            this.Invoke(new Action(this.UpdateProgressCore));

            this.button_cancel.Enabled = false;
            this.button_cancel.Click -= this.button_cancel_Click;
            this.FormClosing -= this.ProgressForm_FormClosing;
        }

        /// <summary>
        /// Walks InnerList in order and writes each entry into its row, adding a row whenever the
        /// list is longer than the rows shown. Any exception goes to Checker.Inform instead of
        /// escaping the timer tick.
        /// </summary>
        void UpdateProgressCore()
        {
            try
            {
                int i = -1;
                foreach (var p in this._prog.InnerList)
                {
                    i++;

                    if (this._labels.Count <= i)
                        this.AddLevel();

                    var label = this._labels[i];
                    var bar = this._bars[i];

                    var dmain = p.DescriptionMain;
                    var dinner = p.DescriptionInner;

                    var step = p.Step;
                    var span = p.StepLength;
                    var cnt = (int)p.CurrentStep;
                    var tnt = (int)p.TotalStep;

                    var et = (System.DateTime.Now - p.StartTime).TotalMilliseconds;

                    // The label lines are the task name, the main description and the inner
                    // description, each only when non-empty, then "step / span", then the
                    // remaining time only when it is positive.
                    var texts = Enumerable.Empty<string>();
                    if (p.TaskName.Length >0)
                        texts = texts.ConcatItem(p.TaskName);

                    if (dmain.Length > 0)
                        texts = texts.ConcatItem(dmain);
                    if (dinner.Length > 0)
                        texts = texts.ConcatItem(dinner);

                    texts = texts.ConcatItem(step + " / " + span);

                    var rest = p.EstimetedRemainingPeriod;
                    if (rest.TotalSeconds > 0)
                        texts = texts.ConcatItem(OperationInfoTimeSpan.ToString(rest) + " left");

                    label.Text = texts.ToSingleStringLines();

                    // A total of 0 shows a full bar. Otherwise the ratio is scaled to 0–256 in
                    // long arithmetic, so cnt * 256 cannot overflow int. For example, 3 of 4 gives
                    // 768 / 4 = 192.
                    if (tnt == 0)
                        bar.Value = 256;
                    else
                        bar.Value = (int)((long)cnt * 256 / tnt);
                }
            }
            catch (Exception ex) { Checker.Inform(ex); }
        }

        void SetLabel(Label label)
        {
            label.Dock = DockStyle.Fill;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// The fixed 0–256 range matches the scaling in UpdateProgressCore.
        /// </summary>
        void SetBar0x100(ProgressBar bar)
        {
            bar.Dock = DockStyle.Fill;
            bar.Minimum = 0;
            bar.Maximum = 256;

            bar.MarqueeAnimationSpeed = 0;
        }

        void AddLevel()
        {
            // Rows hold lv percent label rows, then lv 30-pixel bar rows, then one button row, so
            // (count - 1) / 2 is both the current level count and the index of the new level. With
            // the designer's three rows lv is 1. Inserting a percent row at 1 and an absolute row
            // at 2 gives five rows: labels in 0–1, bars in 2–3, Cancel in 4.
            var lv = (this.tableLayoutPanel0.RowStyles.Count - 1) / 2;

            var row0 = new RowStyle(SizeType.Percent, 100f);
            var row1 = new RowStyle(SizeType.Absolute, 30f);

            this._labels.Add(new Label());
            this._bars.Add(new ProgressBar());

            this.SetLabel(this._labels[lv]);
            this.SetBar0x100(this._bars[lv]);

            this.tableLayoutPanel0.RowStyles.Insert(lv, row0);
            this.tableLayoutPanel0.RowStyles.Insert(lv * 2, row1);

            // Every control is re-added at its new row because the inserts shift all rows below
            // the labels.
            this.tableLayoutPanel0.Controls.Clear();
            for (int i = 0; i <= lv; i++)
            {
                //label
                this.tableLayoutPanel0.Controls.Add(this._labels[i], 0, i);
                //bar
                this.tableLayoutPanel0.Controls.Add(this._bars[i], 0, lv + 1 + i);
            }
            // cancel
            this.tableLayoutPanel0.Controls.Add(this.button_cancel, 0, this.tableLayoutPanel0.RowStyles.Count - 1);

            // Makes room for the added label and bar.
            this.Height += 70;
        }

        #region イベント
        private void button_cancel_Click(object sender, EventArgs e)
        {
            this.StopCore();
            this._prog.Abort();
        }

        /// <summary>
        /// Refuses the close while this handler is hooked and aborts the work instead. The form can
        /// only close after StopCore has removed this handler.
        /// </summary>
        private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.StopCore();
            this._prog.Abort();
            e.Cancel = true;
        }

        private void timer0_Tick(object sender, EventArgs e)
        { this.UpdateProgressCore(); }

        private void ProgressForm_Load(object sender, EventArgs e)
        {
            this.StartCore();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// One column with a percent row for label0 and two 30-pixel rows for the bar and Cancel.
        /// CancelButton makes Esc trigger the same click handler as the button.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanel0 = new TableLayoutPanel();
            this.label0 = new Label();
            this.progressBar0 = new ProgressBar();
            this.button_cancel = new Button();
            this.timer0 = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanel0.SuspendLayout();
            this.SuspendLayout();
            // tableLayoutPanel0
            this.tableLayoutPanel0.ColumnCount = 1;
            this.tableLayoutPanel0.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel0.Controls.Add(this.label0, 0, 0);
            this.tableLayoutPanel0.Controls.Add(this.progressBar0, 0, 1);
            this.tableLayoutPanel0.Controls.Add(this.button_cancel, 0, 2);
            this.tableLayoutPanel0.Dock = DockStyle.Fill;
            this.tableLayoutPanel0.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel0.Name = "tableLayoutPanel0";
            this.tableLayoutPanel0.RowCount = 3;
            this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            this.tableLayoutPanel0.Size = new System.Drawing.Size(284, 234);
            this.tableLayoutPanel0.TabIndex = 0;
            // label0
            this.label0.Dock = DockStyle.Fill;
            this.label0.Location = new System.Drawing.Point(3, 0);
            this.label0.Name = "label0";
            this.label0.Size = new System.Drawing.Size(278, 174);
            this.label0.TabIndex = 0;
            this.label0.Text = "-";
            this.label0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // progressBar0
            this.progressBar0.Dock = DockStyle.Fill;
            this.progressBar0.Location = new System.Drawing.Point(3, 177);
            this.progressBar0.Name = "progressBar0";
            this.progressBar0.Size = new System.Drawing.Size(278, 24);
            this.progressBar0.TabIndex = 1;
            // button_cancel
            this.button_cancel.DialogResult = DialogResult.Cancel;
            this.button_cancel.Dock = DockStyle.Right;
            this.button_cancel.Location = new System.Drawing.Point(206, 207);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 24);
            this.button_cancel.TabIndex = 2;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            // timer0
            this.timer0.Interval = 500;
            this.timer0.Tick += this.timer0_Tick;
            // ProgressForm
            this.CancelButton = this.button_cancel;
            this.ClientSize = new System.Drawing.Size(284, 234);
            this.Controls.Add(this.tableLayoutPanel0);
            this.Name = "ProgressForm";
            this.Load += this.ProgressForm_Load;
            this.tableLayoutPanel0.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
