/*
 * Provides a double-buffered panel that represents one grid cell. It is placed by fractions of its
 * parent's rectangle, draws an optional label and border, and reports clicks with its ID. The
 * parent calls SetPosition on resize, which also sizes the label area that OnPaint draws into.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CardioPlots.MEA
{
    public class Plot : Panel
    {
        /// <summary>
        /// Label settings shared by every paint. LabelCentered switches the string format between
        /// centred and top-left alignment.
        /// </summary>
        protected Font labelFont = new Font("Arial", 8);
        protected StringFormat labelStringFormat = new StringFormat();
        protected bool labelCentered = false;
        protected Rectangle labelRectangle = new Rectangle(0, 0, 0, 0);

        public delegate void MouseClickEventHandler(object sender, MouseClickEventArgs e);
        public event MouseClickEventHandler EvtMouseClick;

        public class MouseClickEventArgs : EventArgs
        {
            public int ChID { get; set; }

            public MouseClickEventArgs(int chID)
            {
                this.ChID = chID;
            }
        }

        protected Pen borderline;
        public Padding PaddingControls { get; set; }

        public int ID { get; private set; }
        /// <summary>
        /// Fractions of the parent rectangle used by SetPosition. For example, 0.25 with a 400
        /// pixel wide parent gives an offset of 100 pixels.
        /// </summary>
        public double RelativeTop { get; set; }
        public double RelativeLeft { get; set; }
        public double RelativeWidth { get; set; }
        public double RelativeHeight { get; set; }

        public bool Selected { get; set; }
        public bool Excluded { get; set; }

        public string Label { get; set; }
        public Brush LabelBrush { get; set; }
        public bool LabelCentered
        {
            get { return labelCentered; }
            set
            {
                this.labelCentered = value;
                if (labelCentered)
                {
                    this.labelStringFormat.Alignment = StringAlignment.Center;
                    this.labelStringFormat.LineAlignment = StringAlignment.Center;
                }
                else
                {
                    this.labelStringFormat.Alignment = StringAlignment.Near;
                    this.labelStringFormat.LineAlignment = StringAlignment.Near;
                }
            }
        }

        public Plot(int id)
        {
            this.ID = id;
            Init();

            this.Selected = false;
            this.Excluded = false;
        }
        private void Init()
        {
            this.DoubleBuffered = true;
            this.LabelCentered = false;
            this.LabelBrush = Brushes.Black;
        }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Raises the click event with this plot's ID before the base handler runs, so
            // subscribers can find the plot by ID.
            this.EvtMouseClick?.Invoke(this, new MouseClickEventArgs(ID));

            base.OnMouseClick(e);
        }
        public override string ToString()
        {
            return "MyPlot";
        }
        /// <summary>
        /// Passing false sets the pen to null, which makes OnPaint skip the border.
        /// </summary>
        public void SetBorderLine(bool visible, Color color, int width = 1)
        {
            if (visible)
                borderline = new Pen(color, width);
            else
                borderline = null;
        }
        /// <summary>
        /// Truncates the computed values to int. For example, a parent at (10,20) sized 400x300
        /// with left 0.25, top 0.5, width 0.25 and height 0.5 gives Left 110, Top 170, Width 100
        /// and Height 150.
        /// </summary>
        public void SetPosition(Rectangle parentRect)
        {
            int newWidth = (int)(parentRect.Width * RelativeWidth);
            int newHeight = (int)(parentRect.Height * RelativeHeight);

            this.Left = (int)(parentRect.Left + parentRect.Width * RelativeLeft);
            this.Top = (int)(parentRect.Top + parentRect.Height * RelativeTop);
            this.Width = newWidth;
            this.Height = newHeight;

            // The label rectangle stays at the origin and covers the whole plot, so the alignment
            // set by LabelCentered decides where the text lands.
            this.labelRectangle.Width = this.Width;
            this.labelRectangle.Height = this.Height;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            if (!string.IsNullOrEmpty(Label))
                g.DrawString(Label, labelFont, LabelBrush, labelRectangle, labelStringFormat);

            // Width-1 and Height-1 keep the rectangle outline inside the client area.
            if (borderline != null)
                g.DrawRectangle(borderline, 0, 0, this.Width - 1, this.Height - 1);
        }
    }
}
