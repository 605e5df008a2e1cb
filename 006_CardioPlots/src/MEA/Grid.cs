/*
 * Keeps Plot controls keyed by integer id and keeps that dictionary in step with the panel's child
 * controls. The indexer adds or replaces a plot, and Remove and Clear drop plots from both places.
 * Every plot is stretched to fill the panel minus PaddingControls when the size changes or
 * SizePlots is called, so a newly set plot is positioned only at that point. An optional border
 * pen, owned by the grid, is drawn in OnPaint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace CardioPlots.MEA
{
    public class Grid : Panel, IEnumerable<KeyValuePair<int, Plot>>
    {
        Dictionary<int, Plot> Plots;
        private Pen PenBorder;

        // Constructor
        public Grid()
        {
            Plots = new Dictionary<int, Plot>();
            Init();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<int, Plot>> GetEnumerator()
        {
            return Plots.GetEnumerator();
        }

        public int Count
        {
            get { return Plots.Count; }
        }

        public Plot this[int id] {
            get
            {
                // An unknown id yields null rather than throwing.
                if (Plots.ContainsKey(id))
                    return Plots[id];
                else
                    return null;
            }
            set
            {
                // The old plot is detached from Controls first, so the panel never shows two plots
                // for one id.
                if (Plots.ContainsKey(id))
                {
                    Controls.Remove(Plots[id]);
                    Plots[id] = value;
                    Controls.Add(value);
                }
                else
                {
                    Plots[id] = value;
                    Controls.Add(value);
                }
            }
        }

        /// <summary>
        /// Returns true only when the id was present and removed.
        /// </summary>
        public bool Remove(int id)
        {
            if (Plots.ContainsKey(id))
            {
                Controls.Remove(Plots[id]);
                return Plots.Remove(id);
            } else
            {
                return (false);
            }
        }

        // Sets the the padding internal to Grid panel

        public Padding PaddingControls
        {
            get; set;
        }


        // Initializes
        private void Init()
        {
            // Double buffering reduces flicker when the panel and its border repaint.
            DoubleBuffered = true;

            // Initialize the Padding
            PaddingControls = new Padding(0, 0, 0, 0);

            // Stretch Background size when resized
            this.BackgroundImageLayout = ImageLayout.Stretch;

        }

        // Clears the Plots
        public void Clear()
        {
            // Controls.Clear removes every child control, including any not added through the
            // indexer.
            Controls.Clear();
            Plots.Clear();
        }

        // Sets the Image file for the Panel container
        public void SetBackgroundImage(Bitmap image)
        {
            this.BackgroundImage = image;
            // Plots become transparent so the background image shows through them.
            foreach (KeyValuePair<int, Plot> plot in Plots)
            {
                plot.Value.BackColor = Color.Transparent;
            }
        }

        public void SetBorderLine(bool visible, Color color)
        {
            SetBorderLine(visible, color, 1);
        }

        public void SetBorderLine(bool visible, Color color, int width)
        {
            // The old pen is disposed before it is replaced, and a null pen turns border drawing
            // off.
            if (PenBorder != null)
                PenBorder.Dispose();
            if (visible)
                PenBorder = new Pen(color, width);
            else
                PenBorder = null;
        }

        protected override void Dispose(bool disposing)
        {
            // The pen is released only on explicit disposal, not from a finalizer.
            if (disposing && PenBorder != null)
            {
                PenBorder.Dispose();
                PenBorder = null;
            }
            base.Dispose(disposing);
        }

        // Sizes the Plots in the Plot container
        public void SizePlots()
        {
            // Layout is suspended so moving many plots triggers one layout pass.
            SuspendLayout();
            foreach (KeyValuePair<int, Plot> plot in Plots)
            {
                    // Every plot gets the same rectangle: a 400x300 grid with padding 10 on all
                    // sides gives (10, 10, 380, 280).
                    plot.Value.SetPosition(
                        new Rectangle(
                        PaddingControls.Left,
                        PaddingControls.Top,
                        Width - PaddingControls.Left - PaddingControls.Right,
                        Height - PaddingControls.Top - PaddingControls.Bottom));
            }
            ResumeLayout();
        }


         protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            SizePlots();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (PenBorder != null)
            {
                // Width - 1 and Height - 1 keep the right and bottom edges of a one-pixel border
                // inside the client area.
                e.Graphics.DrawRectangle(PenBorder, 0, 0, Width - 1, Height - 1);
            }
        }
    }

}
