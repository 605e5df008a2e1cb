using System.Drawing;

namespace Branelor.DigitalEventTool
{
    public partial class UIView
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.cb_x_range = new System.Windows.Forms.ToolStripComboBox();
            this.btn_resetAll = new System.Windows.Forms.ToolStripButton();
            this.btn_play = new System.Windows.Forms.ToolStripButton();
            this.btn_maximize = new System.Windows.Forms.ToolStripButton();
            this.panel = new System.Windows.Forms.Panel();
            this.cb_combine = new System.Windows.Forms.ComboBox();
            this.btn_reset = new System.Windows.Forms.Button();
            this.lbl_combine_mode = new System.Windows.Forms.Label();
            this.num_event_id = new System.Windows.Forms.NumericUpDown();
            this.lbl_event_id = new System.Windows.Forms.Label();
            this.group = new System.Windows.Forms.Panel();
            this.chart = new Steema.TeeChart.TChart();
            this.toolStrip.SuspendLayout();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.num_event_id)).BeginInit();
            this.group.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cb_x_range,
            this.btn_resetAll,
            this.btn_play,
            this.btn_maximize});
            this.toolStrip.Location = new System.Drawing.Point(0, 345);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(348, 31);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip";
            // 
            // cb_x_range
            // 
            this.cb_x_range.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.cb_x_range.Name = "cb_x_range";
            this.cb_x_range.Size = new System.Drawing.Size(75, 31);
            // 
            // btn_resetAll
            // 
            this.btn_resetAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btn_resetAll.Image = global::Branelor.DigitalEventTool.Properties.Resources.Refresh;
            this.btn_resetAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btn_resetAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btn_resetAll.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.btn_resetAll.Name = "btn_resetAll";
            this.btn_resetAll.Size = new System.Drawing.Size(28, 31);
            this.btn_resetAll.ToolTipText = "Reset all traces";
            this.btn_resetAll.Click += new System.EventHandler(this.btn_resetAll_Click);
            // 
            // btn_play
            // 
            this.btn_play.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btn_play.Image = global::Branelor.DigitalEventTool.Properties.Resources.Stop;
            this.btn_play.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btn_play.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btn_play.Name = "btn_play";
            this.btn_play.Size = new System.Drawing.Size(28, 28);
            this.btn_play.Text = "btn_play";
            this.btn_play.ToolTipText = "Stop";
            this.btn_play.Click += new System.EventHandler(this.btn_play_Click);
            // 
            // btn_maximize
            // 
            this.btn_maximize.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btn_maximize.Image = global::Branelor.DigitalEventTool.Properties.Resources.Maximize;
            this.btn_maximize.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btn_maximize.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btn_maximize.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.btn_maximize.Name = "btn_maximize";
            this.btn_maximize.Size = new System.Drawing.Size(28, 31);
            this.btn_maximize.Text = "Maximize section";
            this.btn_maximize.ToolTipText = "Maximize section";
            this.btn_maximize.Click += new System.EventHandler(this.btn_maximize_Click);
            // 
            // panel
            // 
            this.panel.Controls.Add(this.cb_combine);
            this.panel.Controls.Add(this.btn_reset);
            this.panel.Controls.Add(this.lbl_combine_mode);
            this.panel.Controls.Add(this.num_event_id);
            this.panel.Controls.Add(this.lbl_event_id);
            this.panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(348, 220);
            this.panel.TabIndex = 1;
            // 
            // cb_combine
            // 
            this.cb_combine.FormattingEnabled = true;
            this.cb_combine.Location = new System.Drawing.Point(102, 39);
            this.cb_combine.Name = "cb_combine";
            this.cb_combine.Size = new System.Drawing.Size(60, 21);
            this.cb_combine.TabIndex = 4;
            this.cb_combine.SelectedValueChanged += new System.EventHandler(this.cb_combine_SelectedValueChanged);
            // 
            // btn_reset
            // 
            this.btn_reset.Location = new System.Drawing.Point(168, 11);
            this.btn_reset.Name = "btn_reset";
            this.btn_reset.Size = new System.Drawing.Size(60, 23);
            this.btn_reset.TabIndex = 3;
            this.btn_reset.Text = "Reset";
            this.btn_reset.UseVisualStyleBackColor = true;
            this.btn_reset.Click += new System.EventHandler(this.btn_reset_Click);
            // 
            // lbl_combine_mode
            // 
            this.lbl_combine_mode.AutoSize = true;
            this.lbl_combine_mode.Location = new System.Drawing.Point(17, 43);
            this.lbl_combine_mode.Name = "lbl_combine_mode";
            this.lbl_combine_mode.Size = new System.Drawing.Size(48, 13);
            this.lbl_combine_mode.TabIndex = 2;
            this.lbl_combine_mode.Text = "Combine mode:";
            // 
            // num_event_id
            // 
            this.num_event_id.Location = new System.Drawing.Point(102, 13);
            this.num_event_id.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.num_event_id.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.num_event_id.Name = "num_event_id";
            this.num_event_id.Size = new System.Drawing.Size(60, 20);
            this.num_event_id.TabIndex = 1;
            this.num_event_id.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.num_event_id.ValueChanged += new System.EventHandler(this.num_event_id_ValueChanged);
            // 
            // lbl_event_id
            // 
            this.lbl_event_id.AutoSize = true;
            this.lbl_event_id.Location = new System.Drawing.Point(17, 17);
            this.lbl_event_id.Name = "lbl_event_id";
            this.lbl_event_id.Size = new System.Drawing.Size(35, 13);
            this.lbl_event_id.TabIndex = 0;
            this.lbl_event_id.Text = "ID:";
            // 
            // group
            // 
            this.group.Controls.Add(this.chart);
            this.group.Dock = System.Windows.Forms.DockStyle.Fill;
            this.group.Location = new System.Drawing.Point(0, 220);
            this.group.Name = "group";
            this.group.Size = new System.Drawing.Size(348, 125);
            this.group.TabIndex = 2;
            // 
            // chart
            // 
            this.chart.Aspect.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            this.chart.Aspect.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.chart.Aspect.View3D = false;
            this.chart.Axes.Automatic = false;
            this.chart.Axes.Bottom.Automatic = false;
            this.chart.Axes.Bottom.AutomaticMaximum = false;
            this.chart.Axes.Bottom.AutomaticMinimum = false;
            this.chart.Axes.Bottom.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Bottom.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.chart.Axes.Bottom.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.chart.Axes.Bottom.Grid.Visible = true;
            this.chart.Axes.Bottom.Labels.Font.Name = "Segoe UI";
            this.chart.Axes.Bottom.Maximum = 0D;
            this.chart.Axes.Bottom.Minimum = 0D;
            this.chart.Axes.Bottom.Ticks.Length = 2;
            this.chart.Axes.Bottom.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Bottom.TicksInner.Visible = true;
            this.chart.Axes.Bottom.Title.Font.Name = "Segoe UI";
            this.chart.Axes.Depth.Automatic = false;
            this.chart.Axes.Depth.AutomaticMaximum = false;
            this.chart.Axes.Depth.AutomaticMinimum = false;
            this.chart.Axes.Depth.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Depth.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.chart.Axes.Depth.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.chart.Axes.Depth.Labels.Font.Name = "Segoe UI";
            this.chart.Axes.Depth.Maximum = 0D;
            this.chart.Axes.Depth.Minimum = 0D;
            this.chart.Axes.Depth.Ticks.Length = 2;
            this.chart.Axes.Depth.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Depth.TicksInner.Visible = true;
            this.chart.Axes.Depth.Title.Font.Name = "Segoe UI";
            this.chart.Axes.DepthTop.Automatic = false;
            this.chart.Axes.DepthTop.AutomaticMaximum = false;
            this.chart.Axes.DepthTop.AutomaticMinimum = false;
            this.chart.Axes.DepthTop.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.DepthTop.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.chart.Axes.DepthTop.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.chart.Axes.DepthTop.Labels.Font.Name = "Segoe UI";
            this.chart.Axes.DepthTop.Maximum = 0D;
            this.chart.Axes.DepthTop.Minimum = 0D;
            this.chart.Axes.DepthTop.Ticks.Length = 2;
            this.chart.Axes.DepthTop.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.DepthTop.TicksInner.Visible = true;
            this.chart.Axes.DepthTop.Title.Font.Name = "Segoe UI";
            this.chart.Axes.Left.Automatic = false;
            this.chart.Axes.Left.AutomaticMaximum = false;
            this.chart.Axes.Left.AutomaticMinimum = false;
            this.chart.Axes.Left.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Left.AxisPen.Visible = true;
            this.chart.Axes.Left.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.chart.Axes.Left.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.chart.Axes.Left.Labels.Font.Name = "Segoe UI";
            this.chart.Axes.Left.Labels.ValueFormat = "#";
            this.chart.Axes.Left.Labels.Visible = false;
            this.chart.Axes.Left.Maximum = 10D;
            this.chart.Axes.Left.Minimum = 0D;
            this.chart.Axes.Left.MinorTicks.Visible = true;
            this.chart.Axes.Left.Ticks.Length = 2;
            this.chart.Axes.Left.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Left.TicksInner.Visible = true;
            this.chart.Axes.Left.Title.Font.Name = "Segoe UI";
            this.chart.Axes.Right.Automatic = false;
            this.chart.Axes.Right.AutomaticMaximum = false;
            this.chart.Axes.Right.AutomaticMinimum = false;
            this.chart.Axes.Right.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Right.AxisPen.Visible = true;
            this.chart.Axes.Right.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.chart.Axes.Right.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.chart.Axes.Right.Labels.Font.Name = "Segoe UI";
            this.chart.Axes.Right.Maximum = 0D;
            this.chart.Axes.Right.Minimum = 0D;
            this.chart.Axes.Right.Ticks.Length = 2;
            this.chart.Axes.Right.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Right.TicksInner.Visible = true;
            this.chart.Axes.Right.Title.Font.Name = "Segoe UI";
            this.chart.Axes.Top.Automatic = false;
            this.chart.Axes.Top.AutomaticMaximum = false;
            this.chart.Axes.Top.AutomaticMinimum = false;
            this.chart.Axes.Top.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Top.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.chart.Axes.Top.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.chart.Axes.Top.Labels.Font.Name = "Segoe UI";
            this.chart.Axes.Top.Maximum = 0D;
            this.chart.Axes.Top.Minimum = 0D;
            this.chart.Axes.Top.Ticks.Length = 2;
            this.chart.Axes.Top.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.chart.Axes.Top.TicksInner.Visible = true;
            this.chart.Axes.Top.Title.Font.Name = "Segoe UI";
            this.chart.CurrentTheme = Steema.TeeChart.ThemeType.Dark;
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Header.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.chart.Header.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.chart.Header.Brush.Gradient.SigmaFocus = 0F;
            this.chart.Header.Brush.Gradient.SigmaScale = 0F;
            this.chart.Header.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.chart.Header.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 255);
            this.chart.Header.Font.Name = "Segoe UI";
            this.chart.Header.Pen.Visible = false;
            this.chart.Header.Shadow.Height = 0;
            this.chart.Header.Shadow.Width = 0;
            this.chart.Header.Visible = false;
            this.chart.Legend.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.chart.Legend.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.chart.Legend.Brush.Gradient.SigmaFocus = 0F;
            this.chart.Legend.Brush.Gradient.SigmaScale = 0F;
            this.chart.Legend.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.chart.Legend.Font.Name = "Segoe UI";
            this.chart.Legend.LegendStyle = Steema.TeeChart.LegendStyles.Series;
            this.chart.Legend.Pen.Visible = true;
            this.chart.Legend.Shadow.Visible = false;
            this.chart.Location = new System.Drawing.Point(0, 0);
            this.chart.Name = "TEECHART";
            this.chart.Panel.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.chart.Panel.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.chart.Panel.Brush.Gradient.SigmaFocus = 0F;
            this.chart.Panel.Brush.Gradient.SigmaScale = 0F;
            this.chart.Panel.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.chart.Panel.Brush.Gradient.UseMiddle = false;
            this.chart.Panel.Brush.Gradient.Visible = false;
            this.chart.Panel.MarginBottom = 0D;
            this.chart.Panel.MarginLeft = 2D;
            this.chart.Panel.MarginRight = 2D;
            this.chart.Panel.MarginTop = 0D;
            this.chart.Panel.Shadow.Height = 0;
            this.chart.Panel.Shadow.Width = 0;
            this.chart.Panel.Transparent = true;
            this.chart.Size = new System.Drawing.Size(348, 125);
            this.chart.TabIndex = 0;
            this.chart.Walls.Back.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.chart.Walls.Back.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.chart.Walls.Back.Brush.Gradient.SigmaFocus = 0F;
            this.chart.Walls.Back.Brush.Gradient.SigmaScale = 0F;
            this.chart.Walls.Back.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.chart.Walls.Back.Brush.Gradient.Visible = false;
            this.chart.Walls.Back.Brush.Visible = false;
            this.chart.Walls.Back.Pen.Visible = false;
            this.chart.Walls.Back.Transparent = true;
            this.chart.Walls.Back.Visible = false;
            this.chart.Walls.Bottom.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.chart.Walls.Bottom.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.chart.Walls.Bottom.Brush.Gradient.SigmaFocus = 0F;
            this.chart.Walls.Bottom.Brush.Gradient.SigmaScale = 0F;
            this.chart.Walls.Bottom.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.chart.Walls.Bottom.Visible = false;
            this.chart.Walls.Left.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.chart.Walls.Left.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.chart.Walls.Left.Brush.Gradient.SigmaFocus = 0F;
            this.chart.Walls.Left.Brush.Gradient.SigmaScale = 0F;
            this.chart.Walls.Left.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.chart.Walls.Left.Visible = false;
            this.chart.Walls.Right.Brush.Color = System.Drawing.Color.FromArgb(192, 192, 192);
            this.chart.Walls.Right.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.chart.Walls.Right.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.chart.Walls.Right.Brush.Gradient.SigmaFocus = 0F;
            this.chart.Walls.Right.Brush.Gradient.SigmaScale = 0F;
            this.chart.Walls.Right.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            // 
            // UIView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.group);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.toolStrip);
            this.Name = "UIView";
            this.Size = new System.Drawing.Size(348, 376);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.num_event_id)).EndInit();
            this.group.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripComboBox cb_x_range;
        private System.Windows.Forms.ToolStripButton btn_resetAll;
        private System.Windows.Forms.ToolStripButton btn_play;
        private System.Windows.Forms.ToolStripButton btn_maximize;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.NumericUpDown num_event_id;
        private System.Windows.Forms.Label lbl_event_id;
        private System.Windows.Forms.Panel group;
        private Steema.TeeChart.TChart chart;
        private System.Windows.Forms.Label lbl_combine_mode;
        private System.Windows.Forms.Button btn_reset;
        private System.Windows.Forms.ComboBox cb_combine;
    }
}
