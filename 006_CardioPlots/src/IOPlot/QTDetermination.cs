using System;
using System.Drawing;
using System.Windows.Forms;
using Iocomp.Classes;
using Iocomp.Delegates;
using Iocomp.Instrumentation.Plotting;
using Iocomp.Types;

namespace CardioPlots.IOPlot
{
	/// <summary>
	/// Interaction logic for the QT determination of an ECG recording
	/// </summary>
	public class QTDetermination : PanelIocomp
	{
		protected PropertyPlotRawData property;

		protected long tick;

		private Label recordingInfoLabel = new Label();

		private int downSampleFactor = 1;

		private int downSampleRate = 5000;

		private long qtIntervalLength = -1L;

		private bool selected = true;

		private bool qtManuallyChanged;

		private long conversionFactor;

		private long timeStamp;

		private long timeStampStep;

		private bool supplementDownSampling;

		private PlotAnnotationText timeStampLabel = new PlotAnnotationText();

		private long stepAmmount = 10000L;

		private Color colorQTManuallyChanged = Color.Red;

		private Color colorQTComputerGenerated = Color.Blue;

		private Color colorQTNotFound = Color.Red;

		private Color colorDeselected = Color.Gray;

		private int recordingID;

		private bool userCanSelect;

		/// <summary>
		/// Gets / Sets whether the signal is down-sampled
		/// </summary>
		protected bool DownSampling
		{
			get
			{
				return supplementDownSampling;
			}
			set
			{
				supplementDownSampling = value;
			}
		}

		/// <summary>
		/// Gets / Sets the target sample rate for the down-sampling
		/// </summary>
		protected int DownSampleRate
		{
			get
			{
				return downSampleRate;
			}
			set
			{
				downSampleRate = value;
			}
		}

		/// <summary>
		/// Gets / Sets the starting time for the plots
		/// </summary>
		public long XMin
		{
			get
			{
				return property.PlotAxisXMin;
			}
			set
			{
				property.PlotAxisXMin = value;
				plot.XAxes[xAxisID].Min = property.PlotAxisXMin * property.PlotAxisXUnitFactor;
			}
		}

		/// <summary>
		/// Gets / Sets the span of the X-Axis of the plots
		/// </summary>
		public long XSpan
		{
			get
			{
				return property.PlotAxisXSpan;
			}
			set
			{
				property.PlotAxisXSpan = value;
				plot.XAxes[xAxisID].Span = property.PlotAxisXSpan * property.PlotAxisXUnitFactor;
			}
		}

		/// <summary>
		/// Gets / Sets the minimal value for the Y-Axis of the plots
		/// </summary>
		public double YMin
		{
			get
			{
				return property.PlotAxisYMin;
			}
			set
			{
				property.PlotAxisYMin = value;
				plot.YAxes[yAxisID].Min = property.PlotAxisYMin * property.PlotAxisYUnitFactor;
			}
		}

		/// <summary>
		/// Gets / Sets the span of the Y-Axis of the plots
		/// </summary>
		public double YSpan
		{
			get
			{
				return property.PlotAxisYSpan;
			}
			set
			{
				property.PlotAxisYSpan = value;
				plot.YAxes[yAxisID].Span = property.PlotAxisYSpan * property.PlotAxisYUnitFactor;
			}
		}

		/// <summary>
		/// Gets / Sets whether the the trace is visible or not
		/// </summary>
		public bool TraceVisible
		{
			get
			{
				return ((PlotObject)plot.Channels[0]).Visible;
			}
			set
			{
				((PlotObject)plot.Channels[0]).Visible = value;
			}
		}

		/// <summary>
		/// Gets / Sets whether the values changed by the user should be tracked or not (X axis)
		/// </summary>
		public bool TrackingEnableX
		{
			get
			{
				return plot.XAxes[xAxisID].Tracking.Enabled;
			}
			set
			{
				plot.XAxes[xAxisID].Tracking.Enabled = value;
			}
		}

		/// <summary>
		/// Gets / Sets whether the values changed by the user should be tracked or not (Y axis)
		/// </summary>
		public bool TrackingEnableY
		{
			get
			{
				return plot.YAxes[yAxisID].Tracking.Enabled;
			}
			set
			{
				plot.YAxes[yAxisID].Tracking.Enabled = value;
			}
		}

		/// <summary>
		/// Gets / Sets the unique recording ID being displayed
		/// </summary>
		public int RecordingID
		{
			get
			{
				return recordingID;
			}
			set
			{
				recordingID = value;
			}
		}

		/// <summary>
		/// Gets / Sets whether the X axis is visible
		/// </summary>
		public bool XAxisVisible
		{
			get
			{
				return plot.XAxes[xAxisID].Visible;
			}
			set
			{
				plot.XAxes[xAxisID].Visible = value;
			}
		}

		/// <summary>
		/// Gets / Sets whether the Y axis is visible
		/// </summary>
		public bool YAxisVisible
		{
			get
			{
				return plot.YAxes[yAxisID].Visible;
			}
			set
			{
				plot.YAxes[yAxisID].Visible = value;
			}
		}

		/// <summary>
		/// Gets / Sets whether the X axis is enabled
		/// </summary>
		public bool XAxisEnabled
		{
			get
			{
				return plot.XAxes[xAxisID].Enabled;
			}
			set
			{
				plot.XAxes[xAxisID].Enabled = value;
			}
		}

		/// <summary>
		/// Gets / Sets whether the Y axis is enabled
		/// </summary>
		public bool YAxisEnabled
		{
			get
			{
				return plot.YAxes[yAxisID].Enabled;
			}
			set
			{
				plot.YAxes[yAxisID].Enabled = value;
			}
		}

		/// <summary>
		/// Gets / Sets whether the label with recording info is visible or not
		/// </summary>
		public bool RecordingInfoVisible
		{
			get
			{
				return recordingInfoLabel.Visible;
			}
			set
			{
				recordingInfoLabel.Visible = value;
			}
		}

		/// <summary>
		/// Gets / Sets whether the Q-T interval is selected to be visualized (and edited)
		/// </summary>
		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				selected = value;
				UpdateColors();
			}
		}

		/// <summary>
		/// Gets / Sets whether the value of the Q-T interval was changed manually by the user
		/// </summary>
		public bool QTManuallyChanged
		{
			get
			{
				return qtManuallyChanged;
			}
			set
			{
				qtManuallyChanged = value;
				UpdateColors();
			}
		}

		/// <summary>
		/// Gets / Sets the color to be applied when the value of the Q-T interval is manually changed
		/// </summary>
		public Color ColorQTManuallyChanged
		{
			get
			{
				return colorQTManuallyChanged;
			}
			set
			{
				colorQTManuallyChanged = value;
				UpdateColors();
			}
		}

		/// <summary>
		/// Gets / Sets the color to be applied when the value of the Q-T interval is computer generated
		/// </summary>
		public Color ColorQTComputerGenerated
		{
			get
			{
				return colorQTComputerGenerated;
			}
			set
			{
				colorQTComputerGenerated = value;
				UpdateColors();
			}
		}

		/// <summary>
		/// Gets / Sets the color to be applied when the value of the Q-T interval is NOT found
		/// </summary>
		public Color ColorQTNotFound
		{
			get
			{
				return colorQTNotFound;
			}
			set
			{
				colorQTNotFound = value;
				UpdateColors();
			}
		}

		/// <summary>
		/// Gets / Sets the color to be applied when the Q-T interval is not selected
		/// </summary>
		public Color ColorDeselected
		{
			get
			{
				return colorDeselected;
			}
			set
			{
				colorDeselected = value;
				UpdateColors();
			}
		}

		/// <summary>
		/// Gets / Sets whether the user can select this Q-T interval
		/// </summary>
		public bool UserCanSelect
		{
			get
			{
				return userCanSelect;
			}
			set
			{
				userCanSelect = value;
			}
		}

		/// <summary>
		/// Fires when the user manually changes the value of the Q-T interval
		/// </summary>
		public event QTIntervalManuallyChangedEventHandler EvtQTIntervalManuallyChanged;

		/// <summary>
		/// Fires when the user changes the selection of the Q-T interval (select / deselect)
		/// </summary>
		public event RecordingSelectionChangedEventHandler EvtRecordingSelectionChanged;

		/// <summary>
		/// Constructor. Initializes the panel
		/// </summary>
		public QTDetermination(PropertyPlotRawData propPlotRawData)
		{
			property = propPlotRawData;
			InitializePlot();
		}

		private void InitializePlot()
		{
			UserCanSelect = true;
			BackColor = property.ViewBackColor;
			plot.BackColor = BackColor;
			plot.UpdateFrameRate = 5.0;
			LimitMinLower = false;
			LimitMaxUpper = false;

			plot.XAxes[xAxisID].Visible = true;
			plot.XAxes[xAxisID].ScaleDisplay.TextFormatting.PrecisionStyle = (PrecisionStyle)2;
			plot.XAxes[xAxisID].Title.Visible = false;
			plot.XAxes[xAxisID].Tracking.Enabled = false;
			plot.XAxes[xAxisID].Tracking.Style = (PlotTrackingStyle)3;
			plot.XAxes[xAxisID].PropertyChanged += new PropertyChangeEventHandler(OnAxisPropertyChanged);
			plot.XAxes[xAxisID].ScaleRange.PropertyChanged += new PropertyChangeEventHandler(OnScaleRangePropertyChanged);
			property.PlotAxisXLabel = "";

			plot.YAxes[yAxisID].Visible = true;
			plot.YAxes[yAxisID].ScaleDisplay.TextFormatting.PrecisionStyle = (PrecisionStyle)2;
			plot.YAxes[yAxisID].Title.Visible = false;
			plot.YAxes[yAxisID].Tracking.Enabled = false;
			plot.YAxes[yAxisID].PropertyChanged += new PropertyChangeEventHandler(OnAxisPropertyChanged);
			plot.YAxes[yAxisID].ScaleRange.PropertyChanged += new PropertyChangeEventHandler(OnScaleRangePropertyChanged);
			plot.DataViews[0].UserCanEdit = false;
			property.PlotAxisYLabel = "";

			AddTrace(0, "", Color.Black, false, false, false);

			BRANELORCursorX.Enabled = true;
			BRANELORCursorX.Visible = false;
			BRANELORCursorX.Pen.Thickness = 1.0;
			BRANELORCursorX.Pen.Color = Color.Red;
			BRANELORCursorX.Point1Y = -10.0;
			BRANELORCursorX.Point2Y = 10.0;
			BRANELORCursorX.PropertyChanged += new PropertyChangeEventHandler(OnCursorPropertyChanged);
			BRANELORCursorX.MouseUp += new MouseEventHandler(OnCursorMouseUp);
			BRANELORCursorX.KeyDown += new KeyEventHandler(OnCursorKeyDown);

			timeStampLabel.Enabled = true;
			timeStampLabel.ForeColor = Color.Blue;
			timeStampLabel.UnitTypeHeight = (PlotUnitType)3;
			timeStampLabel.UnitTypeWidth = (PlotUnitType)3;
			timeStampLabel.Width = 100.0;
			timeStampLabel.Height = 15.0;
			timeStampLabel.Visible = false;
			timeStampLabel.UserCanEdit = false;
			timeStampLabel.UserCanMove = false;
			timeStampLabel.UserCanSize = false;
			plot.Annotations.Add(timeStampLabel);

			SizeChanged += new EventHandler(OnSizeChanged);

			recordingInfoLabel.AutoSize = true;
			recordingInfoLabel.Text = "";
			recordingInfoLabel.Visible = false;
			recordingInfoLabel.ForeColor = Color.Black;
			recordingInfoLabel.BackColor = Color.LawnGreen;
			plot.Controls.Add(recordingInfoLabel);
			recordingInfoLabel.BringToFront();
			recordingInfoLabel.Click += new EventHandler(OnRecordingInfoClick);

			Controls.Add(plot);
			ApplyProperties(property);
		}

		private void ApplyProperties(PropertyPlotRawData prop)
		{
			PaddingControls = prop.ViewPadding;
			plot.BeginUpdate();
			plot.BackColor = prop.ViewBackColor;
			plot.DefaultGridLineColor = prop.PlotGridLineColor;
			plot.DataViews[viewID].FillInside.Brush.SolidColor = prop.PlotBackColor;

			plot.XAxes[xAxisID].Tracking.RestoreValuesOnResume = false;
			plot.XAxes[xAxisID].TitleText = prop.PlotAxisXLabel;
			plot.XAxes[xAxisID].Color = prop.PlotAxisXColor;
			plot.XAxes[xAxisID].Min = prop.PlotAxisXMin * prop.PlotAxisXUnitFactor;
			plot.XAxes[xAxisID].Span = prop.PlotAxisXSpan * prop.PlotAxisXUnitFactor;

			plot.YAxes[yAxisID].Tracking.RestoreValuesOnResume = false;
			plot.YAxes[yAxisID].TitleText = prop.PlotAxisYLabel;
			plot.YAxes[yAxisID].Color = prop.PlotAxisYColor;
			plot.YAxes[yAxisID].Min = prop.PlotAxisYMin * prop.PlotAxisYUnitFactor;
			plot.YAxes[yAxisID].Span = prop.PlotAxisYSpan * prop.PlotAxisYUnitFactor;
			plot.EndUpdate();

			xAxisUnitFactor = prop.PlotAxisXUnitFactor;
			yAxisUnitFactor = prop.PlotAxisYUnitFactor;
		}

		private void UpdateColors()
		{
			if (Selected)
			{
				recordingInfoLabel.BackColor = Color.LawnGreen;
				BRANELORCursorX.Enabled = true;
				traces[0].Color = Color.Black;
				plot.XAxes[xAxisID].Color = Color.Black;
				plot.YAxes[yAxisID].Color = Color.Black;
				if (QTManuallyChanged)
				{
					BRANELORCursorX.Pen.Color = ColorQTManuallyChanged;
					timeStampLabel.ForeColor = ColorQTManuallyChanged;
				}
				else if (qtIntervalLength == 0L)
				{
					BRANELORCursorX.Pen.Color = ColorQTNotFound;
					timeStampLabel.ForeColor = ColorQTNotFound;
				}
				else
				{
					BRANELORCursorX.Pen.Color = ColorQTComputerGenerated;
					timeStampLabel.ForeColor = ColorQTComputerGenerated;
				}
			}
			else
			{
				recordingInfoLabel.BackColor = Color.OrangeRed;
				BRANELORCursorX.Enabled = false;
				BRANELORCursorX.Pen.Color = ColorDeselected;
				timeStampLabel.ForeColor = ColorDeselected;
				traces[0].Color = ColorDeselected;
				plot.XAxes[xAxisID].Color = ColorDeselected;
				plot.YAxes[yAxisID].Color = ColorDeselected;
			}
		}

		private void OnCursorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.Name == "")
			{
				timeStampLabel.Visible = true;
				timeStampLabel.X = BRANELORCursorX.X;
				timeStampLabel.Text = BRANELORCursorX.X.ToString("") + "";
			}
		}

		private void OnCursorMouseUp(object sender, MouseEventArgs e)
		{
			if (BRANELORCursorX.X / property.PlotAxisXUnitFactor > XSpan - Math.Abs(XMin) || BRANELORCursorX.X < 0.0)
			{
				BRANELORCursorX.X = qtIntervalLength * property.PlotAxisXUnitFactor;
			}
			else if (BRANELORCursorX.X / property.PlotAxisXUnitFactor != qtIntervalLength)
			{
				qtIntervalLength = (long)(BRANELORCursorX.X / property.PlotAxisXUnitFactor);
				QTManuallyChanged = true;
				if (EvtQTIntervalManuallyChanged != null)
				{
					EvtQTIntervalManuallyChanged(this, new QTIntervalManuallyChangedEventArgs(RecordingID, qtIntervalLength));
				}
			}
		}

		private void OnCursorKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Left)
			{
				if (BRANELORCursorX.X / property.PlotAxisXUnitFactor - stepAmmount >= 0.0)
				{
					BRANELORCursorX.X = Math.Round(BRANELORCursorX.X, MidpointRounding.AwayFromZero) - stepAmmount * property.PlotAxisXUnitFactor;
					qtIntervalLength = (long)(BRANELORCursorX.X / property.PlotAxisXUnitFactor);
					QTManuallyChanged = true;
					if (EvtQTIntervalManuallyChanged != null)
					{
						EvtQTIntervalManuallyChanged(this, new QTIntervalManuallyChangedEventArgs(RecordingID, qtIntervalLength));
					}
				}
			}
			else if (e.KeyCode == Keys.Right)
			{
				if (BRANELORCursorX.X / property.PlotAxisXUnitFactor + stepAmmount <= XSpan - Math.Abs(XMin))
				{
					BRANELORCursorX.X = Math.Round(BRANELORCursorX.X, MidpointRounding.AwayFromZero) + stepAmmount * property.PlotAxisXUnitFactor;
					qtIntervalLength = (long)(BRANELORCursorX.X / property.PlotAxisXUnitFactor);
					QTManuallyChanged = true;
					if (EvtQTIntervalManuallyChanged != null)
					{
						EvtQTIntervalManuallyChanged(this, new QTIntervalManuallyChangedEventArgs(RecordingID, qtIntervalLength));
					}
				}
			}
		}

		private void OnScaleRangePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateTimeStampLabelPosition();
		}

		private void OnAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateTimeStampLabelPosition();
			UpdateRecordingInfoLocation();
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
			UpdateTimeStampLabelPosition();
			UpdateRecordingInfoLocation();
		}

		private void OnRecordingInfoClick(object sender, EventArgs e)
		{
			if (UserCanSelect)
			{
				Selected = !Selected;
				if (EvtRecordingSelectionChanged != null)
				{
					EvtRecordingSelectionChanged(this, new RecordingSelectionChangedEventArgs(RecordingID, Selected));
				}
			}
		}

		private void UpdateTimeStampLabelPosition()
		{
			timeStampLabel.Y = plot.YAxes[yAxisID].Max;
			timeStampLabel.Y -= plot.YAxes[yAxisID].PixelSpanToValue((int)timeStampLabel.Height / 2);
		}

		private void UpdateRecordingInfoLocation()
		{
			plot.Invalidate(true);
			plot.Update();
			int x = plot.XAxes[xAxisID].DataViewPixelsMin + 3;
			int y = plot.YAxes[yAxisID].DataViewPixelsMin + 3;
			recordingInfoLabel.Location = new Point(x, y);
		}

		/// <summary>
		/// Displays the signal of one heartbeat interval
		/// </summary>
		public void SetHBInterval(long preHBInterval, double[] data)
		{
			lock (update)
			{
				plot.BeginUpdate();
				RemoveAll();
				AddTrace(0, "", Color.Black, false, false, false);
				timeStamp = -preHBInterval;
				PlotChannelTrace trace = GetTrace(0);
				if (supplementDownSampling)
				{
					for (int i = 0; i < data.Length; i += downSampleFactor)
					{
						trace.AddXY(xAxisUnitFactor * timeStamp, yAxisUnitFactor * data[i] * conversionFactor);
						timeStamp += timeStampStep;
					}
				}
				else
				{
					for (int i = 0; i < data.Length; i++)
					{
						trace.AddXY(xAxisUnitFactor * timeStamp, yAxisUnitFactor * data[i] * conversionFactor);
						timeStamp += tick;
					}
				}
				timeStampLastValue = timeStamp;
				plot.EndUpdate();
				property.PlotAxisXMin = -preHBInterval;
				property.PlotAxisXSpan = data.Length * tick;
			}
		}

		/// <summary>
		/// Displays the signal of one heartbeat interval
		/// </summary>
		public void SetHBInterval(long preHBInterval, int[] data)
		{
			lock (update)
			{
				plot.BeginUpdate();
				RemoveAll();
				AddTrace(0, "", Color.Black, false, false, false);
				timeStamp = -preHBInterval;
				PlotChannelTrace trace = GetTrace(0);
				if (supplementDownSampling)
				{
					for (int i = 0; i < data.Length; i += downSampleFactor)
					{
						trace.AddXY(xAxisUnitFactor * timeStamp, yAxisUnitFactor * data[i] * conversionFactor);
						timeStamp += timeStampStep;
					}
				}
				else
				{
					for (int i = 0; i < data.Length; i++)
					{
						trace.AddXY(xAxisUnitFactor * timeStamp, yAxisUnitFactor * data[i] * conversionFactor);
						timeStamp += tick;
					}
				}
				timeStampLastValue = timeStamp;
				plot.EndUpdate();
				property.PlotAxisXMin = -preHBInterval;
				property.PlotAxisXSpan = data.Length * tick;
			}
		}

		/// <summary>
		/// Displays the signal of one heartbeat interval
		/// </summary>
		public void SetHBInterval(long preHBInterval, long[] data)
		{
			lock (update)
			{
				plot.BeginUpdate();
				RemoveAll();
				AddTrace(0, "", Color.Black, false, false, false);
				timeStamp = -preHBInterval;
				PlotChannelTrace trace = GetTrace(0);
				if (supplementDownSampling)
				{
					for (int i = 0; i < data.Length; i += downSampleFactor)
					{
						trace.AddXY(xAxisUnitFactor * timeStamp, yAxisUnitFactor * data[i] * conversionFactor);
						timeStamp += timeStampStep;
					}
				}
				else
				{
					for (int i = 0; i < data.Length; i++)
					{
						trace.AddXY(xAxisUnitFactor * timeStamp, yAxisUnitFactor * data[i] * conversionFactor);
						timeStamp += tick;
					}
				}
				timeStampLastValue = timeStamp;
				plot.EndUpdate();
				property.PlotAxisXMin = -preHBInterval;
				property.PlotAxisXSpan = data.Length * tick;
			}
		}

		/// <summary>
		/// Sets the conversion factor of the signal
		/// </summary>
		public void SetSignal(long conversionFactor)
		{
			this.conversionFactor = conversionFactor;
		}

		/// <summary>
		/// Sets the tick and computes the down-sampling factor
		/// </summary>
		public void SetTick(long tick)
		{
			this.tick = tick;
			int sampleRate = (int)(1000000L / tick);
			if (sampleRate == 25000)
			{
				downSampleFactor = 5;
			}
			else if (sampleRate >= downSampleRate)
			{
				downSampleFactor = sampleRate / downSampleRate;
			}
			else
			{
				downSampleFactor = 1;
			}
			timeStampStep = tick * downSampleFactor;
		}

		/// <summary>
		/// Removes all data from the plot
		/// </summary>
		public void ClearData()
		{
			lock (update)
			{
				plot.BeginUpdate();
				timeStamp = timeStampStep;
				plot.ClearAllData();
				RemoveChAnnotations();
				plot.EndUpdate();
			}
		}

		/// <summary>
		/// Places the cursor at the end of the Q-T interval
		/// </summary>
		public void SetTComponentTimeStamp(long qtIntervalLength)
		{
			BRANELORCursorX.Enabled = true;
			BRANELORCursorX.Visible = true;
			BRANELORCursorX.X = qtIntervalLength * property.PlotAxisXUnitFactor;
			this.qtIntervalLength = qtIntervalLength;
			timeStampLabel.Enabled = true;
			timeStampLabel.Visible = true;
			QTManuallyChanged = false;
			Selected = true;
		}

		/// <summary>
		/// Hides the cursor of the Q-T interval
		/// </summary>
		public void ClearTComponentTimeStamp()
		{
			BRANELORCursorX.Enabled = false;
			BRANELORCursorX.Visible = false;
			timeStampLabel.Enabled = false;
			timeStampLabel.Visible = false;
			qtIntervalLength = -1L;
		}

		/// <summary>
		/// Sets the text of the label with recording info
		/// </summary>
		public void SetRecordingInfo(string concentration, int samples)
		{
			recordingInfoLabel.Text = concentration + "" + samples.ToString();
		}

		public class QTIntervalManuallyChangedEventArgs : EventArgs
		{
			public int RecordingID { get; private set; }

			public long QTInterval { get; private set; }

			public QTIntervalManuallyChangedEventArgs(int recordingID, long qtInterval)
			{
				RecordingID = recordingID;
				QTInterval = qtInterval;
			}
		}

		public class RecordingSelectionChangedEventArgs : EventArgs
		{
			public int RecordingID { get; private set; }

			public bool Selected { get; private set; }

			public RecordingSelectionChangedEventArgs(int recordingID, bool selected)
			{
				RecordingID = recordingID;
				Selected = selected;
			}
		}

		public delegate void QTIntervalManuallyChangedEventHandler(object sender, QTIntervalManuallyChangedEventArgs e);

		public delegate void RecordingSelectionChangedEventHandler(object sender, RecordingSelectionChangedEventArgs e);
	}
}
