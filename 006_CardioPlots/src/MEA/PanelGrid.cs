/*
 * Hosts a Grid inside a tool-strip panel and sizes it to fill the panel minus PaddingControls, or,
 * when ForceSquareGrid is set, to the largest centred square. SetGridLayout clears the grid and
 * stores the column and row counts, which SetRelativePlotPosition then uses to give a plot its
 * cell as fractions of the grid. An optional border pen set by SetBorderLine is drawn around the
 * panel edge on every paint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CardioPlots.MEA
{
    public class PanelGrid : PanelToolStrip
    {
        protected Grid panelGrid;
        protected int gridColumns;
        protected int gridRows;
        private System.Drawing.Pen penBorderLine;

        private bool _forceSquareGrid;
        public bool ForceSquareGrid
        {
            get { return _forceSquareGrid; }
            set { _forceSquareGrid = value; }
        }

        public PanelGrid()
        {
            this.panelGrid = new Grid();
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.DoubleBuffered = true;
            this.BackColor = SystemColors.Control;
            this.PaddingControls = new Padding(0, 0, 0, 0);
        }

        public void SetGridLayout(int columns, int rows)
        {
            // Clearing comes first, so plots from the previous layout are dropped before the new
            // counts apply.
            panelGrid.Clear();
            this.gridColumns = columns;
            this.gridRows = rows;
        }

        protected void SetRelativePlotPosition(Plot p, int electrodeGridX, int electrodeGridY)
        {
            // Positions are left unchanged until both counts are non-zero, avoiding infinite
            // fractions. Example: 4 columns, 3 rows and electrode (2,1) give width 0.25, height
            // 1/3, left 0.5 and top 1/3.
            if (this.gridColumns != 0 && this.gridRows != 0)
            {
                p.RelativeWidth = 1.0 / this.gridColumns;
                p.RelativeHeight = 1.0 / this.gridRows;

                p.RelativeLeft = electrodeGridX * p.RelativeWidth;
                p.RelativeTop = electrodeGridY * p.RelativeHeight;
            }
        }

        public void SetBorderLine(bool visible, Color color, int width)
        {
            // The previous pen is disposed on every call; a null pen afterwards means OnPaint
            // draws no border.
            if (this.penBorderLine != null)
            {
                this.penBorderLine.Dispose();
            }

            if (visible)
            {
                this.penBorderLine = new Pen(color, width);
            }
            else
            {
                this.penBorderLine = null;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            this.SuspendLayout();

            panelGrid.SuspendLayout();
            
            if (this._forceSquareGrid)
            {
                int gridSize = 0;
                int left = 0;
                int top = 0;

                // The shorter side sets the square and the leftover length on the longer side is
                // split evenly. Example: a 300x200 panel gives a 200 square with left 50 and top
                // 0, before padding is subtracted.
                if (this.Width < this.Height)
                {
                    gridSize = this.Width;
                    top = (this.Height - gridSize) / 2;
                }
                else
                {
                    gridSize = this.Height;
                    left = (this.Width - gridSize) / 2;
                }

                panelGrid.Location = new Point(left + PaddingControls.Left, top + PaddingControls.Top);
                panelGrid.Size = new Size(gridSize - PaddingControls.Left - PaddingControls.Right, gridSize - PaddingControls.Top - PaddingControls.Bottom);
            }
            else
            {
                panelGrid.Location = new Point(PaddingControls.Left, PaddingControls.Top);
                panelGrid.Size = new Size(this.Width - PaddingControls.Left - PaddingControls.Right, this.Height - PaddingControls.Top - PaddingControls.Bottom);
            }

            this.ResumeLayout();

            panelGrid.ResumeLayout();
            Invalidate(true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (this.penBorderLine != null)
            {
                // Width-1 and Height-1 keep the right and bottom edges of the rectangle inside the
                // drawable area.
                e.Graphics.DrawRectangle(this.penBorderLine, 0, 0, this.Width - 1, this.Height - 1);
            }
        }
    }
}
