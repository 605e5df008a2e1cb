/*
 * Holds display settings for a plot view along with a trace-color allocator, a helper that
 * shortens a backslash-separated path to fit a pixel width, and three tool strip items that host a
 * CheckBox, a NumericUpDown and a TrackBar. In SettingsGUI the instance flags in fUsedIndexes and
 * the static _TraceColors table are paired by position, so slot n of one describes color n of the
 * other. Each hosted item attaches to its inner control's change event in the ToolStripControlHost
 * subscribe override, detaches in the unsubscribe override, and raises that change again as its
 * own event.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Branelor.FormsTools
{
    public class SettingsGUI
    {
        #region Private Membesr

        /// <summary>
        /// One flag per entry of _TraceColors, so both arrays have 14 slots; true means
        /// GetNextUnusedColor has handed out that color and it has not been reset since.
        /// </summary>
        bool[] fUsedIndexes= new bool[14];

        #endregion

        #region Constructor

        /// <summary>
        /// Defaults: system control back colors, zero padding, no borders, black border, axis and
        /// label colors, empty axis labels, zero min and span on every axis, and unit factors of 1.
        /// </summary>
        public SettingsGUI()
        {
            ViewBackColor = SystemColors.Control;
            ViewPadding = new Padding(0,0,0,0);
            ViewBorder = false;
            ViewBorderColor = Color.Black;

            GridBackColor = SystemColors.Control;
            GridPadding = new Padding(0, 0, 0, 0);
            GridBorder = false;
            GridBorderColor = Color.Black;

            PlotBackColor = SystemColors.Control;
            PlotGridLineColor = SystemColors.Control;
            PlotPadding = new Padding(0, 0, 0, 0);
            PlotBorder = false;
            PlotBorderColor = Color.Black;

            PlotAxisXLabel = "";
            PlotAxisXMin = 0;
            PlotAxisXSpan = 0;
            PlotAxisXUnitFactor = 1;
            PlotAxisYLabel = "";
            PlotAxisYMin = 0;
            PlotAxisYSpan = 0;
            PlotAxisYUnitFactor = 1;
            PlotAxisYrLabel = "";
            PlotAxisY2Min = 0;
            PlotAxisY2Span = 0;
            PlotAxisY2UnitFactor = 1;
            PlotAxisColor = Color.Black;

            PlotLabelColor = Color.Black;
        }

        #endregion

        #region Properties

        public Color ViewBackColor { get; set; }
        public Padding ViewPadding { get; set; }
        public bool ViewBorder { get; set; }
        public Color ViewBorderColor { get; set; }

        public Color GridBackColor { get; set; }
        public Padding GridPadding { get; set; }
        public bool GridBorder { get; set; }
        public Color GridBorderColor { get; set; }

        public Color PlotBackColor { get; set; }
        public Color PlotGridLineColor { get; set; }
        public Padding PlotPadding { get; set; }
        public bool PlotBorder { get; set; }
        public Color PlotBorderColor { get; set; }

        public string PlotAxisXLabel { get; set; }
        /// <summary>
        /// The X axis min and span are long, while both Y axes use double.
        /// </summary>
        public long PlotAxisXMin { get; set; }
        public long PlotAxisXSpan { get; set; }
        public double PlotAxisXUnitFactor { get; set; }
        public string PlotAxisYLabel { get; set; }
        public double PlotAxisYMin { get; set; }
        public double PlotAxisYSpan { get; set; }
        public double PlotAxisYUnitFactor { get; set; }
        public string PlotAxisYrLabel { get; set; }
        public double PlotAxisY2Min { get; set; }
        public double PlotAxisY2Span { get; set; }
        public double PlotAxisY2UnitFactor { get; set; }

        public Color PlotLabelColor { get; set; }
        public Color PlotAxisColor { get; set; }

        #endregion

        #region Public methids

        /// <summary>
        /// Scans the flags from slot 0 and claims the first free one, so colors come out in table
        /// order: Black, Green, Blue and so on. A freed color is reused before any later one. For
        /// example, after three calls (Black, Green Blue) and ResetUsedColor(Color.Green), the next
        /// call returns Green. Once all 14 slots are taken it returns Black without marking
        /// anything, so Black can come back many times.
        /// </summary>
        public Color GetNextUnusedColor()
        {
            for (int n = 0; n < fUsedIndexes.Length; n++)
                if (!fUsedIndexes[n])
                {
                    fUsedIndexes[n] = true;
                    return _TraceColors[n];
                }

            return Color.Black;
        }

        /// <summary>
        /// Frees only the first table entry equal to the color; a color not in the table changes
        /// nothing. Color equality also compares the known-color name, so Color.FromArgb with
        /// Green's ARGB value does not match Color.Green.
        /// </summary>
        public void ResetUsedColor(Color color)
        {
            for (int n = 0; n < _TraceColors.Length; n++)
                if (_TraceColors[n] == color)
                {
                    fUsedIndexes[n] = false;
                    return;
                }
        }

        /// <summary>
        /// Clears every flag, so the next GetNextUnusedColor starts again at Black.
        /// </summary>
        public void ResetUsedColor()
        {
            for (int n = 0; n < fUsedIndexes.Length; n++)
                fUsedIndexes[n] = false;
        }

        #endregion

        #region Public static methids

        /// <summary>
        /// Does not touch the used flags; it maps any ID onto the table by remainder, e.g. ID 15
        /// gives 15 % 14 = 1, Green. ID must not be negative, because C#'s % keeps the sign and -1
        /// would give index -1.
        /// </summary>
        public static Color GetTraceColor(int ID)
        {
            int index = ID % _TraceColors.Length;
            return _TraceColors[index];
        }

        #endregion

        #region Constant members

        /// <summary>
        /// The order here sets the hand-out order of GetNextUnusedColor, and its length must stay
        /// equal to fUsedIndexes.
        /// </summary>
        private static Color[] _TraceColors = new Color[] {Color.Black, Color.Green, Color.Blue,
            Color.Orange, Color.YellowGreen, Color.Aqua, Color.Violet, Color.Yellow,
            Color.Crimson, Color.MediumPurple, Color.Salmon, Color.Chocolate,
            Color.Olive, Color.Magenta};

        #endregion
    }

    public static class StringTools
    {
        #region Static methods

        /// <summary>
        /// Tries three outcomes in turn. If the full path fits, it is returned unchanged. If even
        /// the first element plus "\...\" plus the file name is too wide, only the file name is
        /// returned. Otherwise leading folders are added one at a time, and the last candidate that
        /// still fit is kept. For "C:\a\b\c.txt" the candidates are "C:\...\c.txt",
        /// "C:\a\...\c.txt" and "C:\a\b\...\c.txt".
        /// </summary>
        public static string PathShorten(string path, int availableWidth, Font textFont)
        {
            var pathElements = path.Split('\\');
            var fileName = pathElements[pathElements.Length - 1];
            // The capacity is only a sizing hint; the builder collects the leading folders, each
            // with its trailing backslash.
            StringBuilder stringBuilder = new System.Text.StringBuilder(path.Length);
            var shortestVersionOfPathString= "";
            
            // Widths come from TextRenderer in the given font, and the test is strict, so a width
            // equal to availableWidth counts as not fitting.
            var textSize = TextRenderer.MeasureText(path, textFont);
            if (textSize.Width < availableWidth)
                return path;

            textSize = TextRenderer.MeasureText(pathElements[0] + @"\...\" + fileName, textFont);
            if (textSize.Width >= availableWidth)
                return fileName;

            for (int n = 0; n < pathElements.Length - 1; n++)
            {
                stringBuilder.Append(pathElements[n] + @"\");
                // The first pass measures the same string already accepted above, so
                // shortestVersionOfPathString is set before any later candidate can fail.
                textSize = TextRenderer.MeasureText(stringBuilder.ToString() + @"...\" + fileName, textFont);

                if (textSize.Width >= availableWidth)
                    return shortestVersionOfPathString;

                shortestVersionOfPathString = stringBuilder.ToString() + @"...\" + fileName;
            }
            return shortestVersionOfPathString;
        }

        #endregion
    }

    [System.ComponentModel.DesignerCategory("code"),
    System.Windows.Forms.Design.ToolStripItemDesignerAvailabilityAttribute(
    System.Windows.Forms.Design.ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripCheckBox: ToolStripControlHost
    {
        #region  Constructor

        /// <summary>
        /// The control is built by a static method because the base constructor argument is
        /// evaluated before the instance exists, where instance members cannot be used.
        /// </summary>
        public ToolStripCheckBox() : base(CreateControlInstance()) { }
        private static Control CreateControlInstance()
        {
            return new CheckBox();
        }

        protected override void  OnSubscribeControlEvents(Control c)
        {
            base.OnSubscribeControlEvents(c);
            ((CheckBox)c).CheckedChanged +=
                new EventHandler(ToolStripCheckBoxControl_CheckedChanged);
        }

        /// <summary>
        /// The new delegate to the same method compares equal to the one added, so the -= removes
        /// the earlier subscription.
        /// </summary>
        protected override void  OnUnsubscribeControlEvents(Control c)
        {
            base.OnUnsubscribeControlEvents(c);
            ((CheckBox)c).CheckedChanged -=
                new EventHandler(ToolStripCheckBoxControl_CheckedChanged);
        }

        /// <summary>
        /// Passes this as sender, so handlers receive the tool strip item rather than the inner
        /// CheckBox.
        /// </summary>
        private void ToolStripCheckBoxControl_CheckedChanged(object sender, EventArgs e)
        {
            if (CheckedChanged != null) CheckedChanged(this, e);
        }

        public event EventHandler CheckedChanged;

        #endregion

        #region Properties

        public CheckBox CheckBoxControl
        {
            get { return Control as CheckBox; }
        }

        public bool Checked
        {
            get { return CheckBoxControl.Checked; }
            set { CheckBoxControl.Checked = value; }
        }

        /// <summary>
        /// Both get and set go straight to the hosted CheckBox's Text.
        /// </summary>
        public override string Text
        {
            get { return CheckBoxControl.Text; }
            set { CheckBoxControl.Text = value; }
        }

        #endregion
    }

    [System.ComponentModel.DesignerCategory("code"),
    System.Windows.Forms.Design.ToolStripItemDesignerAvailabilityAttribute(
    System.Windows.Forms.Design.ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripNumericUpDown : ToolStripControlHost
    {
        #region Constructor


        /// <summary>
        /// The NumericUpDown is created inline here; the static CreateControlInstance below is not
        /// what supplies it.
        /// </summary>
        public ToolStripNumericUpDown() : base(new NumericUpDown())
        { }

        public NumericUpDown NumericUpDownControl
        {
            get { return Control as NumericUpDown; }
        }

        private static Control CreateControlInstance()
        {
            return new NumericUpDown();
        }

        #endregion

        #region Properties


        public decimal Value
        {
            get { return NumericUpDownControl.Value; }
            // NumericUpDown rejects values outside Minimum..Maximum with
            // ArgumentOutOfRangeException, so widen the range before setting Value.
            set { NumericUpDownControl.Value = value; }
        }

        public decimal Maximum
        {
            get { return NumericUpDownControl.Maximum; }
            set { NumericUpDownControl.Maximum = value; }
        }

        public decimal Minimum
        {
            get { return NumericUpDownControl.Minimum; }
            set { NumericUpDownControl.Minimum = value; }
        }

        public decimal Increment
        {
            get { return NumericUpDownControl.Increment; }
            set { NumericUpDownControl.Increment = value; }
        }

        public int DecimalPlaces
        {
            get { return NumericUpDownControl.DecimalPlaces; }
            set { NumericUpDownControl.DecimalPlaces = value; }
        }

        protected override void  OnSubscribeControlEvents(Control c)
        {
            base.OnSubscribeControlEvents(c);
            ((NumericUpDown)c).ValueChanged +=
                new EventHandler(NumericUpDown_ValueChanged);
        }

        protected override void  OnUnsubscribeControlEvents(Control c)
        {
            base.OnUnsubscribeControlEvents(c);
            ((NumericUpDown)c).ValueChanged -=
                new EventHandler(NumericUpDown_ValueChanged);
        }

        #endregion

        #region Events

        public event System.EventHandler ValueChanged;

        /// <summary>
        /// Raises the event with this as sender, as ToolStripCheckBox does.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null) ValueChanged(this, e);
        }

        #endregion
    }

    [System.ComponentModel.DesignerCategory("code"),
   System.Windows.Forms.Design.ToolStripItemDesignerAvailabilityAttribute(
   System.Windows.Forms.Design.ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripBranelorTrackbar : ToolStripControlHost
    {
        #region Constructor

        public ToolStripBranelorTrackbar() : base(CreateControlInstance())
        { }

        private static Control CreateControlInstance()
           {
            // The range is fixed at 10 to 100 with no ticks; AutoSize is off so that the 100x22
            // DefaultSize below can be applied.
            return new TrackBar() { AutoSize = false, TickStyle = TickStyle.None, Minimum = 10, Maximum = 100 };
           
        }

        protected override System.Drawing.Size DefaultSize
        {
            get
            {
                return new Size(100, 22);
            }
        }

        public TrackBar TrackBar
        {
            get { return Control as TrackBar; }
        }

        #endregion

        #region Properties

        [System.ComponentModel.DefaultValue(0)]
        public int Value
        {
            get
            {
                return this.TrackBar.Value;
            }
            set
            {
                // TrackBar throws ArgumentOutOfRangeException for a value outside 10 to 100.
                this.TrackBar.Value = value;
            }
        }

        #endregion

        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);

            // Add event handler.
            (control as TrackBar).ValueChanged += new EventHandler(TrackBar_ValueChanged);
        }

        protected override void OnUnsubscribeControlEvents(Control control)
        {
            // Call the base method
            base.OnUnsubscribeControlEvents(control);

            // Remove event handler.
            (control as TrackBar).ValueChanged -= new EventHandler(TrackBar_ValueChanged);
        }

        void TrackBar_ValueChanged(object sender, EventArgs e)
        {
            // Raise the ValueChanged event when the Value property 
            // of the TrackBar changes.
            if (ValueChanged != null)
            {
                // Unlike the other two hosts, this passes the original sender, which is the inner
                // TrackBar and not this item.
                ValueChanged(sender, e);
            }
        }

        // Declare the ValueChanged event.
        public event EventHandler ValueChanged;
    }
}
