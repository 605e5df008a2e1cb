/*
 * Provides three WinForms controls: a panel that stacks docked tool strips around a display
 * rectangle, a horizontal track bar built on that panel, and two NumericUpDown variants that show
 * a unit suffix or a "width x height" size. PanelToolStrip keeps rectDisplay equal to its client
 * area minus padding and any docked tool strips, and re-centres the items of the strips marked for
 * centring whenever the size or the padding changes. BRANELORTrackBar lays out its bar, slider,
 * labels and arrow triangles from rectDisplay as fractions of the control size. Mouse drags and
 * arrow clicks go through SliderValue, which moves the slider, raises EvtValueChanged and
 * repaints.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace CardioPlots
{
	#region BRANELOR Track Bar

	/// <summary>
	/// Track bar drawn by hand on top of PanelToolStrip; because the base constructor runs first,
	/// the Dock set there is replaced by None here.
	/// </summary>
	public class BRANELORTrackBar : PanelToolStrip
	{
		#region Properties Section

		private Color _controlColor = SystemColors.Control;
		private Color _sliderColor = Color.White;

		/// <summary>
		/// Three-stop horizontal gradient used to shade the slider: track colour at both edges and
		/// slider colour in the middle.
		/// </summary>
		private ColorBlend _colorBlend = new ColorBlend();
		private int _sliderMax = 100;
		public int SliderMin { 
			get { return _sliderMin; }
			set { _sliderMin = value; _labelMin.Text = _sliderMin.ToString(); } 
		}
		public int SliderMax { 
			get { return _sliderMax; } 
			set { _sliderMax = value; _labelMax.Text = _sliderMax.ToString(); } 
		}
		/// <summary>
		/// Maps the value linearly onto the bar and moves the slider and its label; nothing happens
		/// when the value is unchanged, so EvtValueChanged fires only on a real change. Values
		/// outside SliderMin..SliderMax are not clamped here.
		/// </summary>
		public int SliderValue { 
			get { return _sliderValue; } 
			set 
			{
				if (_sliderValue != value)
				{ 
					_sliderValue = value;
					_labelValue.Text = _sliderValue.ToString();

					int marginY;
					if (_isHeightDefined)
						marginY = rectDisplay.Height;
					else
						marginY = _heightMinDefined;

					// With xMin 0.15, length 0.7, range 0..100 and value 50, the centre is 0.15 +
					// 0.5 * 0.7 = 0.5 of the width; at 400 px the slider starts at 400 * (0.5 -
					// 0.01) = 196 and is 8 px wide.
					_centerStartBar = _xMin + ((double)(_sliderValue - _sliderMin) / (_sliderMax - _sliderMin)) * _length;

					_rectSlider.X = (int)(this.Width * (_centerStartBar - _widthSlider / 2));
					_rectSlider.Y = (int)(marginY * _yMin) + 1;
					_rectSlider.Width = (int)(this.Width * _widthSlider);
					_rectSlider.Height = (int)(marginY * _height) - 1;

					_labelValue.Left = _rectSlider.X + _rectSlider.Width / 2 - _labelValue.Width / 2;
					this.Invalidate();

					// notifies that the slider was moved
					if (EvtValueChanged != null)
						EvtValueChanged(this, new ValueChangedEventArgs(_sliderValue));
				}
			} 
		}
		/// <summary>
		/// Writes straight into the blend's colour array, which the constructor creates with three
		/// entries.
		/// </summary>
		public Color SliderColor { 
			get { return _sliderColor; }
			set { _sliderColor = value; _colorBlend.Colors[1] = _sliderColor; }
		}
		public Color TrackBarColor { 
			get { return _controlColor; } 
			set { _controlColor = value; _colorBlend.Colors[0] = _controlColor; _colorBlend.Colors[2] = _controlColor; }
		}
		private bool _isHeightDefined;
		/// <summary>
		/// When true, the vertical layout scales with rectDisplay.Height; when false it uses a
		/// fixed 50 px reference height.
		/// </summary>
		public bool SizeHeight {
			get { return _isHeightDefined; }
			set { _isHeightDefined = value; }
		}
		#endregion

		#region events
		public class ValueChangedEventArgs : EventArgs
		{
			private int _value;
			public ValueChangedEventArgs( int value )
			{
				_value = value;
			}
			public int Value
			{
				get { return _value; }
			}
		}
		public delegate void ValueChangedEventHandler ( object sender, ValueChangedEventArgs e );
		public event ValueChangedEventHandler EvtValueChanged;

		public delegate void ValueChangedFinishedEventHandler(object sender, ValueChangedEventArgs e);
		public event ValueChangedFinishedEventHandler EvtValueChangedFinished;
		#endregion

		#region Constructor and Designer

		#region Variable Declaration

		/// <summary>
		/// Horizontal and vertical layout fractions; the bar runs from _xMin to _xMin + _length of
		/// the width, so the value maps onto 0.15..0.85.
		/// </summary>
		private double _xMin;
		private double _yMin;
		private double _length;
		private double _height;
		private double _widthSlider;
		/// <summary>
		/// Slider centre as a fraction of the control width, kept in step with both dragging and
		/// SliderValue.
		/// </summary>
		private double _centerStartBar;

		private Rectangle _rectSlider;
		/// <summary>
		/// Region in which a drag is tracked: the bar without the half-slider overhang at each end.
		/// </summary>
		private Rectangle _rectCentralPosition;
		private Rectangle _rectTrackBar;

		/// <summary>
		/// True only between a mouse-down on the slider and the next mouse-up.
		/// </summary>
		private bool _selected;
		/// <summary>
		/// Set by a mouse-down on either arrow; the mouse-up then checks it before stepping the
		/// value.
		/// </summary>
		private bool _incrementSliderValue;
		private int _sliderMin;
		private int _sliderValue;

		private Label _labelMin = new Label();
		private Label _labelMax = new Label();
		private Label _labelValue = new Label();

		private GraphicsPath _gPLeftArrow = new GraphicsPath();
		private GraphicsPath _gPRightArrow = new GraphicsPath();

		private Region _regionLeftArrow = new Region();
		private Region _regionRightArrow = new Region();
		/// <summary>
		/// Reference height in pixels used when SizeHeight is false.
		/// </summary>
		private int _heightMinDefined = 50;

		#endregion

		public BRANELORTrackBar()
		{
			Dock = DockStyle.None;
			this.MinimumSize = new Size(50, 10);
			this.DoubleBuffered = true;

			_xMin = 0.15;
			_yMin = 0.1;
			_length = .7;
			_height = 0.3;
			_widthSlider = 0.02;

			// Starts the slider at the left end of the bar, which matches the default value equal
			// to the default minimum.
			_centerStartBar = _xMin;

			_colorBlend= new ColorBlend();
			_colorBlend.Colors = new Color[3];
			_colorBlend.Colors[0] = _controlColor;
			_colorBlend.Colors[1] = _sliderColor;
			_colorBlend.Colors[2] = _controlColor;
			_colorBlend.Positions = new float[3];
			_colorBlend.Positions[0] = 0;
			_colorBlend.Positions[1] = 0.5f;
			_colorBlend.Positions[2] = 1;

			_labelMin.TextAlign = ContentAlignment.MiddleRight;
			_labelMin.AutoSize = true;

			_labelMax.TextAlign = ContentAlignment.MiddleLeft;
			_labelMax.AutoSize = true;

			_labelValue.TextAlign = ContentAlignment.MiddleCenter;
			_labelValue.AutoSize = true;

			// The labels become child controls; OnSizeChanged places them under the bar.
			Controls.Add(_labelMin);
			Controls.Add(_labelMax);
			Controls.Add(_labelValue);
		}
		#endregion
		#region Mouse Methods
		/// <summary>
		/// While dragging, turns the pointer's x into a fraction of the width and then into a
		/// rounded value. At width 400, x = 200 gives 0.5 and (0.35 / 0.7) * 100 + 0.5 = 50.5,
		/// which truncates to 50. Moves outside the central rectangle are ignored, so the slider
		/// stops at the bar ends. The cursor becomes a hand over the slider or either arrow.
		/// </summary>
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (_selected)
			{
				if (_rectCentralPosition.Contains(e.X, e.Y))
				{
					_centerStartBar = (double)(e.X) / (double)(this.Width);
					_rectSlider.X = (int)(this.Width * (_centerStartBar - _widthSlider / 2));
					_labelValue.Left = _rectSlider.X + _rectSlider.Width / 2 - _labelValue.Width / 2;

					// Going through the property snaps the slider to the rounded value and raises
					// EvtValueChanged when the value changes.
					SliderValue = (int)(((_centerStartBar - _xMin) / _length) * (_sliderMax - _sliderMin) + 0.5) + _sliderMin; // Rounded						
					
					this.Invalidate();
				}
			}
			if (_rectSlider.Contains(e.X, e.Y))
			{
				Cursor = Cursors.Hand;
				return;
			}
			if (_regionRightArrow.IsVisible(new Point(e.X, e.Y)) == true)
			{
				Cursor = Cursors.Hand;
				return;
			}
			if (_regionLeftArrow.IsVisible(new Point(e.X, e.Y)) == true)
			{
				Cursor = Cursors.Hand;
				return;
			}
			Cursor = Cursors.Arrow;
		}
		/// <summary>
		/// Starts a drag on the slider, or marks an arrow press; a press anywhere else changes no
		/// state.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (_rectSlider.Contains(e.X, e.Y))
			{
				_selected = true;
				return;
			}

			if (_regionRightArrow.IsVisible(new Point(e.X, e.Y)) == true)
			{
				_incrementSliderValue = true;
				return;
			}

			if (_regionLeftArrow.IsVisible(new Point(e.X, e.Y)) == true)
			{
				_incrementSliderValue = true;
				return;
			}
		}
		/// <summary>
		/// After a drag, raises EvtValueChangedFinished with the final value. Otherwise a release
		/// over an arrow steps the value by one toward that arrow, staying within
		/// SliderMin..SliderMax.
		/// </summary>
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (_selected == true)
			{
				_selected = false;

				// notifies to the parent that the value is definitively modified
				if (EvtValueChangedFinished != null)
					EvtValueChangedFinished(this, new ValueChangedEventArgs(_sliderValue));
			}
			else if (_regionLeftArrow.IsVisible(new Point(e.X, e.Y)) == true)
			{
				if (_incrementSliderValue == true)
				{
					if (SliderValue > SliderMin)
						SliderValue--;
				}
				return;
			}
			else if (_regionRightArrow.IsVisible(new Point(e.X, e.Y)) == true)
			{
				if (_incrementSliderValue == true)
				{
					if (SliderValue < SliderMax)
						SliderValue++;
				}
			}
		}
		#endregion
		#region Base Class Methods
		/// <summary>
		/// Calls the base first so rectDisplay is recomputed before it is used here. The bar,
		/// central rectangle and slider are derived from the width fractions and the chosen height.
		/// With a 50 px reference, the bar is at y = 5 with height 15, and the slider sits 1 px
		/// inside it vertically.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			int marginY;
			if (_isHeightDefined)
				marginY = rectDisplay.Height;
			else
				marginY = _heightMinDefined;

			// Default Display Rectangle
			_rectTrackBar.X = (int)(rectDisplay.Width * (_xMin - _widthSlider/2));
			_rectTrackBar.Y = (int)(marginY * _yMin);
			_rectTrackBar.Width = (int)(rectDisplay.Width * (_length + _widthSlider));
			_rectTrackBar.Height = (int)(marginY * _height);

			_rectCentralPosition.X = (int)(rectDisplay.Width * _xMin);
			_rectCentralPosition.Y = (int)(marginY * _yMin);
			_rectCentralPosition.Width = (int)(rectDisplay.Width * _length);
			_rectCentralPosition.Height = (int)(marginY * _height);

			// Slider Rectangle
			_rectSlider.X = (int)(rectDisplay.Width * (_centerStartBar - _widthSlider / 2));
			_rectSlider.Y = (int)(marginY * _yMin) + 1;
			_rectSlider.Width = (int)(rectDisplay.Width * _widthSlider);
			_rectSlider.Height = (int)(marginY * _height) - 1;
														
			// Texts
			int space = _rectTrackBar.Y + _rectTrackBar.Height + 10;
			_labelMin.Left = _rectTrackBar.X - _labelMin.Width;
			_labelMin.Top = space;
			_labelMax.Left = _rectTrackBar.X + _rectTrackBar.Width;
			_labelMax.Top = space;
			_labelValue.Left = _rectSlider.X + _rectSlider.Width / 2 - _labelValue.Width / 2;
			_labelValue.Top = space;

			// Arrows
			_gPLeftArrow.Dispose();
			_regionLeftArrow.Dispose();
			_gPRightArrow.Dispose();
			_regionRightArrow.Dispose();
			_gPLeftArrow = new GraphicsPath();
			Point[] pt = new Point[4];
			pt[0].X = _rectTrackBar.X - 5;
			pt[0].Y = _rectTrackBar.Y;
			pt[1].X = pt[0].X;
			pt[1].Y = _rectTrackBar.Y + _rectTrackBar.Height;
			// Each arrow is a triangle 5 px outside the bar whose apex lies h / √2 away from its
			// base; for h = 15 that is 10 px.
			pt[2].X = pt[0].X - (int)(_rectTrackBar.Height / Math.Sqrt(2));
			pt[2].Y = _rectTrackBar.Y + _rectTrackBar.Height / 2;
			pt[3].X = pt[0].X;
			pt[3].Y = pt[0].Y;
			_gPLeftArrow.AddPolygon(pt);
			_regionLeftArrow = new Region(_gPLeftArrow);

			_gPRightArrow = new GraphicsPath();
			pt = new Point[4];
			pt[0].X = _rectTrackBar.X + _rectTrackBar.Width + 5;
			pt[0].Y = _rectTrackBar.Y;
			pt[1].X = pt[0].X;
			pt[1].Y = _rectTrackBar.Y + _rectTrackBar.Height;
			pt[2].X = pt[0].X + (int)(_rectTrackBar.Height / Math.Sqrt(2));
			pt[2].Y = _rectTrackBar.Y + _rectTrackBar.Height / 2;
			pt[3].X = pt[0].X;
			pt[3].Y = pt[0].Y;
			_gPRightArrow.AddPolygon(pt);
			_regionRightArrow = new Region(_gPRightArrow);
			
			Invalidate();
		}
		/// <summary>
		/// Paints in order: track fill, gradient slider, track outline, then both arrows filled
		/// with the slider colour and outlined in black.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics g = e.Graphics;
						
			Brush brush = new SolidBrush(_controlColor);
			g.FillRectangle(brush, _rectTrackBar);
			brush.Dispose();

			LinearGradientBrush linGrBrush = new LinearGradientBrush(_rectSlider, Color.White, Color.Black, LinearGradientMode.Horizontal);
			linGrBrush.InterpolationColors = _colorBlend;
			g.FillRectangle(linGrBrush, _rectSlider);
			linGrBrush.Dispose();


			Pen pen = new Pen(Color.Black, 1);
			g.DrawRectangle(pen, _rectTrackBar);
			pen.Dispose();

			// Arrows
			pen = new Pen(Color.Black, 1);
			brush = new SolidBrush(_sliderColor);
			g.FillRegion(brush, _regionLeftArrow);
			g.DrawPath(pen, _gPLeftArrow);
			g.FillRegion(brush, _regionRightArrow);
			g.DrawPath(pen, _gPRightArrow);
			pen.Dispose();

			brush.Dispose();
		}
		#endregion
	}
	#endregion

	#region NumericUpDown with units
	/// <summary>
	/// NumericUpDown whose text shows the value followed by a space and a unit.
	/// </summary>
	public class NumericUpDownUnit : NumericUpDown
	{
		/// <summary>
		/// Makes ValidateEditText return at once when a call is already in progress.
		/// </summary>
		private volatile bool guard = false;

		/// <summary>
		/// Gets or sets the control unit.
		/// </summary>
		/// <value>The unit as text. Default is the empty string.</value>
		public string Unit
		{
			get { return _unit; }
			set { _unit = value; UpdateEditText(); }
		}

		private string _unit = "";

		/// <summary>
		/// Initialises a new instance of the <see cref="NumericUpDownUnit"/> class.
		/// </summary>
		public NumericUpDownUnit()
		{
		}

		/// <summary>
		/// For Value 120 and unit "ms" the text becomes "120 ms"; with the empty unit a trailing
		/// space remains.
		/// </summary>
		protected override void UpdateEditText() => Text = Value.ToString() + " " + _unit;

		/// <summary>
		/// Removes the unit suffix before parsing, so " 120 ms " becomes "120". A number inside
		/// Minimum..Maximum that differs from Value is assigned directly. Anything else, including
		/// an unchanged value, goes to the base validation.
		/// </summary>
		protected override void ValidateEditText()
		{
			if (guard) return;
			guard = true;

			var text = Text.Trim();
			if (!string.IsNullOrEmpty(_unit))
			{
				if (text.EndsWith(_unit) && text.Length >= _unit.Length)
				{
					text = text.Remove(text.Length - _unit.Length);
					text = text.TrimEnd();
				}
			}

			if (decimal.TryParse(text, out var val)
				&& val >= Minimum && val <= Maximum
				&& this.Value != val)
			{
				this.Value = val;
			}
			else
			{
				base.ValidateEditText();
			}

			guard = false;
		}
	}
	#endregion

	#region NumericUpDown with size
	/// <summary>
	/// NumericUpDown whose integer value is a scale factor applied to a minimum width and height.
	/// </summary>
	public class NumericUpDownSize : NumericUpDown
	{
		public int ValueScaleFactor 
		{
			get { return (int)Value; }
			set { Value = value; }
		}
		public int ValueMinWidth {
			get { return _minWidth; }
			set { _minWidth = value; }
		}
		public int ValueMinHeight
		{
			get { return _minHeight; }
			set { _minHeight = value; }
		}
		public int ValueWidth {
			get { return _width; }
		}
		public int ValueHeight
		{
			get { return _height; }
		}
		
		private int _minWidth;
		private int _minHeight;
		private int _width;
		private int _height;

		/// <summary>
		/// Recomputes the scaled size each time the text is refreshed; with minimums 320 x 240 and
		/// value 2 it shows "640 x 480". ValueWidth and ValueHeight only change here.
		/// </summary>
		protected override void UpdateEditText()
		{        
				_width = ValueMinWidth * ValueScaleFactor;
				_height = ValueMinHeight * ValueScaleFactor;
				Text = _width.ToString() + " x " + _height.ToString();
		}
	}
	#endregion

	#region ToolStrip
	/// <summary>
	/// Panel that hosts ToolStrips and keeps rectDisplay as the area left for content.
	/// </summary>
	public class PanelToolStrip : Panel
	{
		public Size DefaultComboboxSize { get { return defaultComboboxSize; } }
		/// <summary>
		/// Setting the padding recomputes rectDisplay and re-centres the items at once.
		/// </summary>
		public Padding PaddingControls
		{
			get { return _paddingControls; }
			set
			{
				_paddingControls = value;
				rectDisplay.Location = new Point(_paddingControls.Left, _paddingControls.Top);
				ChangedPaddingControls();
			}
		}

		protected Padding _paddingControls;
		protected List<ToolStrip> toolStrip = new List<ToolStrip>();
		/// <summary>
		/// Indices into toolStrip of the strips whose items are centred.
		/// </summary>
		protected List<int> centerToolStripItems = new List<int>();

		protected Rectangle rectDisplay;
		protected Size defaultComboboxSize = new Size(70, 21);

		protected const int marginLR = 3;
		protected const int defaultSeparation = 25;

		public PanelToolStrip()
		{
			this.Dock = DockStyle.Fill;

			DisplayChanged();
		}
		/// <summary>
		/// Called from the constructor; the padding is still zero then, so the rectangle covers the
		/// whole control.
		/// </summary>
		private void DisplayChanged()
		{
			rectDisplay.X = _paddingControls.Left;
			rectDisplay.Y = _paddingControls.Top;
			rectDisplay.Width = this.Width;
			rectDisplay.Height = this.Height;
		}
		/// <summary>
		/// Index of a tool strip.
		/// </summary>
		public enum enIndex
		{
			/// <summary>
			/// Names index 0, the first strip added.
			/// </summary>
			Left
		}
		public int AddToolStrip()
		{
			return AddToolStrip(DockStyle.Bottom, false);
		}
		/// <summary>
		/// Creates a strip, registers it and lays it out again; the returned index is its position
		/// in toolStrip and is what the item methods expect.
		/// </summary>
		public int AddToolStrip(DockStyle dock, bool centerItems)
		{
			ToolStrip newToolStrip = new ToolStrip();
			newToolStrip.SuspendLayout();
			newToolStrip.Padding = new Padding(0, 2, 0, 2);
			newToolStrip.GripStyle = ToolStripGripStyle.Hidden;
			newToolStrip.Dock = dock;
			newToolStrip.RenderMode = ToolStripRenderMode.System;
			newToolStrip.Name = "toolStripDisplay" + toolStrip.Count.ToString();
			newToolStrip.Text = "toolStripDisplay" + toolStrip.Count.ToString();
			newToolStrip.Size = new Size(402, 34);
			newToolStrip.TabIndex = 0;
			newToolStrip.ResumeLayout();

			toolStrip.Add(newToolStrip);
			Controls.Add(newToolStrip);

			int index = toolStrip.Count - 1;
			if (centerItems)
				centerToolStripItems.Add(index);

			ChangedPaddingControls();

			return index;
		}
		public void AddToolStripItem(int index, ToolStripItem item)
		{
			AddToolStripItem(index, item, marginLR, marginLR);
		}
		public void AddToolStripItem(enIndex index, ToolStripItem item)
		{
			AddToolStripItem((int)index, item);
		}
		public void AddToolStripItem(int index, ToolStripItem item, ToolStripItemAlignment alignment)
		{
			item.Alignment = alignment;
			AddToolStripItem(index, item);
		}
		/// <summary>
		/// Margins go along the strip's direction: left/right for top or bottom docking, top/bottom
		/// for left or right docking. Adding an item does not re-centre the strip; that happens on
		/// the next size or padding change.
		/// </summary>
		public void AddToolStripItem(int index, ToolStripItem item, int marginLeft, int marginRight)
		{
			if (index >= toolStrip.Count)
				throw new System.ArgumentException("The specified tollstrip doesn't exists. Please create it before adding items to it.");

			if (toolStrip[index].Dock == DockStyle.Top || toolStrip[index].Dock == DockStyle.Bottom)
				item.Margin = new Padding(marginLeft, 0, marginRight, 0);
			if (toolStrip[index].Dock == DockStyle.Left || toolStrip[index].Dock == DockStyle.Right)
				item.Margin = new Padding(0, marginLeft, 0, marginRight);

			toolStrip[index].Items.Add(item);
		}
		/// <summary>
		/// Uses fixed 3 px side margins and an explicit size, whatever the docking.
		/// </summary>
		public void AddToolStripItem(int index, ToolStripItem item, Size size)
		{
			if (index >= toolStrip.Count)
				throw new System.ArgumentException("The specified tollstrip doesn't exists. Please create it before adding items to it.");

			item.Margin = new Padding(3, 0, 3, 0);
			item.Size = size;

			toolStrip[index].Items.Add(item);
		}
		public virtual void EnableToolStrip(int index, bool enable)
		{
			if (index >= toolStrip.Count)
				throw new System.ArgumentException("The specified tollstrip doesn't exists. Please create it before adding items to it.");

			foreach (ToolStripItem item in toolStrip[index].Items)
				item.Enabled = enable;
		}
		public virtual void EnableToolStrip(bool enable)
		{
			foreach (ToolStrip toolstrip in toolStrip)
				foreach (ToolStripItem item in toolstrip.Items)
					item.Enabled = enable;
		}
		public virtual void ToolStripVisible(int index, bool visible)
		{
			if (index >= toolStrip.Count)
				throw new System.ArgumentException("The specified tollstrip doesn't exists. Please create it before adding items to it.");

			toolStrip[index].Visible = visible;
		}
		public virtual void ToolStripVisible(bool visible)
		{
			foreach (ToolStrip toolstrip in toolStrip)
				toolstrip.Visible = visible;
		}
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			ChangedPaddingControls();
		}
		/// <summary>
		/// Subtracts the padding and then the thickness of each docked strip from the control size
		/// to get rectDisplay.
		/// </summary>
		private void ChangedPaddingControls()
		{
			rectDisplay.X = _paddingControls.Left;
			rectDisplay.Y = _paddingControls.Top;
			rectDisplay.Width = this.Width - _paddingControls.Left - _paddingControls.Right;
			rectDisplay.Height = this.Height - _paddingControls.Top - _paddingControls.Bottom;

			// Adjust display rect with respect to docked toolstrips
			foreach (ToolStrip tolstrip in toolStrip)
			{
				if (tolstrip.Dock == DockStyle.Bottom)
					rectDisplay.Height -= tolstrip.Height;
				else if (tolstrip.Dock == DockStyle.Top)
				{
					rectDisplay.Y += tolstrip.Height;
					rectDisplay.Height -= tolstrip.Height;
				}
				else if (tolstrip.Dock == DockStyle.Left)
				{
					rectDisplay.X += tolstrip.Width;
					rectDisplay.Width -= tolstrip.Width;
				}
				else if (tolstrip.Dock == DockStyle.Right)
					rectDisplay.Width -= tolstrip.Width;
			}

			// Center toolbars
			foreach (int index in centerToolStripItems)
			{
				if (toolStrip[index].Items.Count > 0)
				{
					int length = 0;
					bool vertical = toolStrip[index].Dock == DockStyle.Left || toolStrip[index].Dock == DockStyle.Right;
					for (int i = 0; i < toolStrip[index].Items.Count; i++)
					{
						length += vertical ? toolStrip[index].Items[i].Height : toolStrip[index].Items[i].Width;
						length += vertical ? toolStrip[index].Items[i].Margin.Top : toolStrip[index].Items[i].Margin.Left;
						length += vertical ? toolStrip[index].Items[i].Margin.Bottom : toolStrip[index].Items[i].Margin.Right;
					}
					// The first item's left margin is taken out of the total, so repeated calls
					// give the same result. At width 400 with items 50 and 70 px and 3 px margins:
					// 132 - 3 = 129, pad = (400 - 129) / 2 = 135, which becomes the first item's
					// leading margin.
					int pad = ((vertical ? this.Height : this.Width) - (length - (vertical ? toolStrip[index].Items[0].Margin.Top : toolStrip[index].Items[0].Margin.Left))) / 2;
					if (toolStrip[index].Dock == DockStyle.Bottom || toolStrip[index].Dock == DockStyle.Top)
							toolStrip[index].Items[0].Margin = new Padding(pad, 0, toolStrip[index].Items[0].Margin.Right, 0);
					if (toolStrip[index].Dock == DockStyle.Left || toolStrip[index].Dock == DockStyle.Right)
							toolStrip[index].Items[0].Margin = new Padding(0, pad, 0, toolStrip[index].Items[0].Margin.Bottom);
				}
			}
		}
	}
	#endregion
}
