/*
 * A two-tab settings dialog that edits a caller-supplied MapCreatorProperty in place for map
 * display: time stamp, interpolation of missing data, color map, contour, arrows, value bounds,
 * size mode and marker options. InitializeComponent builds the controls and InitializeDialog then
 * fills each list from the MapCreatorDlgIni option sets. Each control is set to the current
 * property value before its change handler is attached. From then on, every user change is written
 * straight back into the shared property object. The Close button only closes the form, so nothing
 * is committed or rolled back at that point.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using static Branelor.MathTools.Interpolate;
using System.Drawing;

namespace IxvoVex
{
	public class MapCreatorDlg : Form
	{
		protected TabControl tabControl;
		/// <summary>
		/// Shared settings object that every change handler writes into directly; it is only
		/// assigned by the two-argument constructor.
		/// </summary>
		private MapCreatorProperty property;
		private System.ComponentModel.IContainer components;
		private Button btnOK;
		private TabPage TAB_SETTINGS;
		private ComboBox cmbContour;
		private Label lbContour;
		/// <summary>
		/// Despite its name, this box is bound to ColorMapInvert in InitializeDialog, and the
		/// designer labels it "Local".
		/// </summary>
		private CheckBox checkMinAuto;
		/// <summary>
		/// Drives the lower-bound auto mode: its Checked reflects property.MinAuto and the designer
		/// routes it to CheckUseMinAutoCheckedChanged.
		/// </summary>
		private CheckBox checkMaxAuto;
		/// <summary>
		/// Drives the upper-bound auto mode: its Checked reflects property.MaxAuto and the designer
		/// routes it to CheckUseMaxAutoCheckedChanged.
		/// </summary>
		private CheckBox checkMinMaxAutomatic;
		private ComboBox cmbArrowStyle;
		private ComboBox cmbMapContour;
		private ComboBox cmbMapInterpolation;
		private ComboBox cmbColor;
		private Label lbContourLevel;
		private Label lbContourStyle;
		private Label lbArrowStyle;
		private Label lbMinValue;
		private Label lbMaxValue;
		private Label lbColorMap;
		private NumericUpDownSize numericUpDownSizeFactor;
		private NumericUpDownUnit numericUpDownUnitMin;
		private NumericUpDownUnit numericUpDownUnitMax;
		private TabPage TAB_DISPLAY;
		private ComboBox cmbTimeStamp;
		private Label lbTimeStamp;
		private GroupBox boxMissingData;
		private ComboBox cmbMissingChannelInterpolation;
		private ComboBox cmbMissingDataInterpolation;
		private Label lbValuesIn;
		private Label lbChannelsIn;
		/// <summary>
		/// Bound to property.ShowElectrodes ("Show electrodes:" in the designer).
		/// </summary>
		private CheckBox checkPlotGrid;
		/// <summary>
		/// Hidden in the designer; checked means SizeMode.Auto and unchecked means
		/// SizeMode.UserDefined.
		/// </summary>
		private CheckBox checkMinTickPlottingMode;
		/// <summary>
		/// Bound to property.ShowMinMaxMarkers, and shown only when the property asks for that
		/// option.
		/// </summary>
		private CheckBox checkMinMaxTickPlottingMode;

		/// <summary>
		/// Keeps the property reference before InitializeDialog runs, because InitializeDialog
		/// reads it for every control. Controls must exist first, so InitializeComponent has to run
		/// before InitializeDialog.
		/// </summary>
		public MapCreatorDlg(string label, MapCreatorProperty property)
		{
			this.property = property;

			InitializeComponent();
			InitializeDialog();

			// Prefixes the caller's label to the designer title, e.g. label "Left" gives "Left:
			// Map Display".
			Text = label + ": " + Text;
		}

		/// <summary>
		/// Builds the controls only; no property is bound and the option lists stay empty.
		/// </summary>
		public MapCreatorDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// For each option, the combo items or check state are filled from the property first, and
		/// only then is the handler subscribed, so the setup assignments do not write back into the
		/// property.
		/// </summary>
		private void InitializeDialog()
		{
			// Index 1 is the Display tab, because InitializeComponent adds Settings first and
			// Display second.
			tabControl.SelectedIndex = 1;

			foreach (enShowTimeStamp x in MapCreatorDlgIni.TimeStamps) {
				cmbTimeStamp.Items.Add (x);
			}
			// FindStringExact returns -1 when no item text equals the property's ToString(), and
			// SelectedIndex -1 leaves the combo with no selection.
			cmbTimeStamp.SelectedIndex = cmbTimeStamp.FindStringExact (property.ShowTimeStamp.ToString ());
			cmbTimeStamp.SelectedIndexChanged += new EventHandler (CmbTimeStampSelectedIndexChanged);

			foreach (enMissingData x in MapCreatorDlgIni.MissingDataInterpolation) {
				cmbMissingDataInterpolation.Items.Add (x);
			}
			cmbMissingDataInterpolation.SelectedIndex = cmbMissingDataInterpolation.FindStringExact (property.MissingDataInterpolation.ToString ());
			cmbMissingDataInterpolation.SelectedIndexChanged += new EventHandler (CmbMissingDataInterpolationSelectedIndexChanged);

			foreach (enMissingData x in MapCreatorDlgIni.MissingChannelInterpolation) {
				cmbMissingChannelInterpolation.Items.Add (x);
			}
			cmbMissingChannelInterpolation.SelectedIndex = cmbMissingChannelInterpolation.FindStringExact (property.MissingChannelInterpolation.ToString ());
			cmbMissingChannelInterpolation.SelectedIndexChanged += new EventHandler (CmbMissingChannelInterpolationSelectedIndexChanged);

			// Upper bound
			numericUpDownUnitMax.Unit = property.MapParameter.Unit;
			if (property.MaxInDlgUnits > (double)numericUpDownUnitMax.Maximum) {
				numericUpDownUnitMax.Maximum = (decimal)property.MaxInDlgUnits;
			}
			if (property.MaxInDlgUnits < (double)numericUpDownUnitMax.Minimum) {
				numericUpDownUnitMax.Minimum = (decimal)property.MaxInDlgUnits;
			}
			numericUpDownUnitMax.Value = (decimal)property.MaxInDlgUnits;
			// Manual entry is disabled while the upper bound is automatic.
			numericUpDownUnitMax.Enabled = !property.MaxAuto;
			numericUpDownUnitMax.ValueChanged += new EventHandler (NumericUpDownUnitMaxValueChanged);
			// The designer already subscribed CheckUseMaxAutoCheckedChanged. When this assignment
			// changes Checked, that handler runs and re-applies the same Enabled state and MaxAuto
			// value.
			checkMinMaxAutomatic.Checked = property.MaxAuto;

			// Lower bound
			numericUpDownUnitMin.Unit = property.MapParameter.Unit;
			if (property.MinInDlgUnits > (double)numericUpDownUnitMin.Maximum) {
				numericUpDownUnitMin.Maximum = (decimal)property.MinInDlgUnits;
			}
			if (property.MinInDlgUnits < (double)numericUpDownUnitMin.Minimum) {
				numericUpDownUnitMin.Minimum = (decimal)property.MinInDlgUnits;
			}
			numericUpDownUnitMin.Value = (decimal)property.MinInDlgUnits;
			numericUpDownUnitMin.Enabled = !property.MinAuto;
			numericUpDownUnitMin.ValueChanged += new EventHandler (NumericUpDownUnitMinValueChanged);
			// Assigning Checked here can run CheckUseMinAutoCheckedChanged. With MinAuto true,
			// that handler sets the spinner to MinInDlgUnits, and the ValueChanged handler is
			// already attached at this point.
			checkMaxAuto.Checked = property.MinAuto;

			// Increment / Minimum for divisions of values
			numericUpDownUnitMax.Increment = property.MapParameter.DialogIncrement;
			numericUpDownUnitMin.Increment = property.MapParameter.DialogIncrement;
			numericUpDownUnitMin.Minimum = property.MapParameter.DialogMinimum;

			// MapColorMap
			foreach (enMapColor i in MapCreatorDlgIni.MapColorMap) {
				cmbColor.Items.Add (i);
			}
			cmbColor.SelectedIndex = cmbColor.FindStringExact (property.ColorMap.ToString ());
			cmbColor.SelectedIndexChanged += new EventHandler (CmbColorSelectedIndexChanged);

			// MapInterpolation
			foreach (en2DResample i in MapCreatorDlgIni.MapInterpolation) {
				cmbMapInterpolation.Items.Add (i);
			}
			cmbMapInterpolation.SelectedIndex = cmbMapInterpolation.FindStringExact (property.MapInterpolation.ToString ());
			cmbMapInterpolation.SelectedIndexChanged += new EventHandler (CmbMapInterpolationSelectedIndexChanged);

			// MapContour
			foreach (enMapContour i in MapCreatorDlgIni.MapContour) {
				cmbMapContour.Items.Add (i);
			}
			cmbMapContour.SelectedIndex = cmbMapContour.FindStringExact (property.Contour.ToString ());
			cmbMapContour.SelectedIndexChanged += new EventHandler (CmbMapContourSelectedIndexChanged);

			// MapContourInterval
			foreach (string s in property.MapParameter.DialogContourIntervals) {
				cmbContour.Items.Add (s);
			}
			// The current interval is formatted with the same MapParameter so its text can match
			// one of the listed strings exactly.
			var intervalString = property.MapParameter.ToString (property.ContourInterval);
			cmbContour.SelectedIndex = cmbContour.FindStringExact (intervalString);
			cmbContour.SelectedIndexChanged += new EventHandler (CmbContourSelectedIndexChanged); 

			// MapArrows
			foreach (enMapArrow i in MapCreatorDlgIni.MapArrows) {
				cmbArrowStyle.Items.Add (i);
			}
			cmbArrowStyle.SelectedIndex = cmbArrowStyle.FindStringExact (property.Arrow.ToString ());
			cmbArrowStyle.SelectedIndexChanged += new EventHandler (CmbArrowStyleSelectedIndexChanged);

			// ColorMapInvert
			checkMinAuto.Checked = property.ColorMapInvert;
			checkMinAuto.CheckedChanged += new EventHandler (CheckPlotGridCheckedChanged);

			// SizeMode
			numericUpDownSizeFactor.ValueMinHeight = property.ElectrodeGridRows;
			numericUpDownSizeFactor.ValueMinWidth = property.ElectrodeGridColumns;
			numericUpDownSizeFactor.ValueScaleFactor = property.ScaleFactor;
			numericUpDownSizeFactor.Enabled = property.SizeMode == enSizeMode.UserDefined;
			numericUpDownSizeFactor.ValueChanged += new EventHandler (NumericUpDownSizeValueChanged);
			// Checked means Auto size mode. The box itself was set invisible in the designer.
			checkMinTickPlottingMode.Checked = property.SizeMode == enSizeMode.Auto;
			checkMinTickPlottingMode.CheckedChanged += new EventHandler (CheckMapElectrodesCheckedChanged);

			// ShowElectrodes
			checkPlotGrid.Checked = property.ShowElectrodes;
			checkPlotGrid.CheckedChanged += new EventHandler (CheckMapHideElectrodesCheckedChanged);

			// ShowMinMaxMarkers - settings
			checkMinMaxTickPlottingMode.Visible = property.DisplayMinMaxMarkerOptionInSettingsDialog;
			checkMinMaxTickPlottingMode.Checked = property.ShowMinMaxMarkers;
			checkMinMaxTickPlottingMode.CheckedChanged += new EventHandler (CheckMinMaxMarkersCheckedChanged);
		}

		void CmbTimeStampSelectedIndexChanged (object sender, EventArgs e)
		{
			// SelectedItem holds the boxed enShowTimeStamp added in InitializeDialog, so the cast
			// recovers the chosen value.
			property.ShowTimeStamp = (enShowTimeStamp)((ComboBox)sender).SelectedItem;
		}

		void CmbMissingDataInterpolationSelectedIndexChanged (object sender, EventArgs e)
		{
			property.MissingDataInterpolation = (enMissingData)((ComboBox)sender).SelectedItem;
		}

		void CmbMissingChannelInterpolationSelectedIndexChanged (object sender, EventArgs e)
		{
			property.MissingChannelInterpolation = (enMissingData)((ComboBox)sender).SelectedItem;
		}

		void CmbContourSelectedIndexChanged (object sender, EventArgs e)
		{
			// Converts the selected interval text back to a value through MapParameter.Parse, the
			// reverse of the formatting used when the list was filled.
			property.ContourInterval = property.MapParameter.Parse(((ComboBox)sender).SelectedItem.ToString ());
		}

		void NumericUpDownUnitMaxValueChanged (object sender, EventArgs e)
		{
			// The decimal spinner value is cast to long, which drops any fraction toward zero,
			// e.g. 12.7 becomes 12, before it is stored.
			property.MaxInDlgUnits = (long)numericUpDownUnitMax.Value;
		}

		void NumericUpDownUnitMinValueChanged (object sender, EventArgs e)
		{
			// Same truncating conversion as the upper bound, e.g. -3.9 becomes -3.
			property.MinInDlgUnits = (long)numericUpDownUnitMin.Value;
		}

		void CmbColorSelectedIndexChanged (object sender, EventArgs e)
		{
			property.ColorMap = (enMapColor)((ComboBox)sender).SelectedItem;
		}

		void CmbMapInterpolationSelectedIndexChanged (object sender, EventArgs e)
		{
			property.MapInterpolation = (en2DResample)((ComboBox)sender).SelectedItem;
		}

		void CmbMapContourSelectedIndexChanged (object sender, EventArgs e)
		{
			property.Contour = (enMapContour)((ComboBox)sender).SelectedItem;
		}

		void CmbArrowStyleSelectedIndexChanged (object sender, EventArgs e)
		{
			property.Arrow = (enMapArrow)((ComboBox)sender).SelectedItem;
		}

		/// <summary>
		/// Wired to checkMinAuto in InitializeDialog, so this stores the color-map inversion flag.
		/// </summary>
		void CheckPlotGridCheckedChanged (object sender, EventArgs e)
		{
			property.ColorMapInvert = ((CheckBox)sender).Checked;
		}

		void NumericUpDownSizeValueChanged (object sender, EventArgs e)
		{
			// Reads the scale factor from the size control instead of the sender's plain Value.
			property.ScaleFactor = numericUpDownSizeFactor.ValueScaleFactor;
		}

		void CheckMapElectrodesCheckedChanged (object sender, EventArgs e)
		{
			// Toggling between Auto and UserDefined is the only way this dialog changes SizeMode.
			property.SizeMode = ((CheckBox)sender).Checked ? enSizeMode.Auto : enSizeMode.UserDefined;
		}

		void CheckMapHideElectrodesCheckedChanged (object sender, EventArgs e)
		{
			property.ShowElectrodes = ((CheckBox)sender).Checked;
		}

		void CheckMinMaxMarkersCheckedChanged (object sender, EventArgs e)
		{
			property.ShowMinMaxMarkers = ((CheckBox)sender).Checked;
		}

		/// <summary>
		/// Bound to btnOK, the "Close" button. Since handlers have already written every change,
		/// closing needs no extra save step.
		/// </summary>
		void Button2Click (object sender, EventArgs e)
		{
			Close ();
		}

		/// <summary>
		/// Called for checkMinMaxAutomatic. It disables manual entry while the maximum is automatic
		/// and stores the flag; the spinner value is left as is.
		/// </summary>
		private void CheckUseMaxAutoCheckedChanged (object sender, EventArgs e)
		{
			bool maxAuto = ((CheckBox)sender).Checked;
			numericUpDownUnitMax.Enabled = !maxAuto;
			property.MaxAuto = maxAuto;
		}

		/// <summary>
		/// Called for checkMaxAuto. When auto is switched on, the spinner is first reset to the
		/// stored MinInDlgUnits so it shows the property value, then manual entry is disabled and
		/// the flag is stored.
		/// </summary>
		private void CheckUseMinAutoCheckedChanged (object sender, EventArgs e)
		{
			bool minAuto = ((CheckBox)sender).Checked;
			if (minAuto) numericUpDownUnitMin.Value = (decimal)property.MinInDlgUnits;
			numericUpDownUnitMin.Enabled = !minAuto;
			property.MinAuto = minAuto;
		}

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			// Managed components are released only on an explicit Dispose, not from a finalizer;
			// base.Dispose still runs in both cases.
			if (disposing) {
				if (components != null) {
					components.Dispose ();
				}
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent ()
		{
			this.btnOK = new System.Windows.Forms.Button ();
			this.TAB_DISPLAY = new System.Windows.Forms.TabPage ();
			this.checkMinMaxTickPlottingMode = new System.Windows.Forms.CheckBox ();
			this.checkMinTickPlottingMode = new System.Windows.Forms.CheckBox ();
			this.cmbContour = new System.Windows.Forms.ComboBox ();
			this.lbContour = new System.Windows.Forms.Label ();
			this.checkMinAuto = new System.Windows.Forms.CheckBox ();
			this.checkMaxAuto = new System.Windows.Forms.CheckBox ();
			this.checkMinMaxAutomatic = new System.Windows.Forms.CheckBox ();
			this.cmbArrowStyle = new System.Windows.Forms.ComboBox ();
			this.cmbMapContour = new System.Windows.Forms.ComboBox ();
			this.cmbMapInterpolation = new System.Windows.Forms.ComboBox ();
			this.cmbColor = new System.Windows.Forms.ComboBox ();
			this.lbContourLevel = new System.Windows.Forms.Label ();
			this.lbContourStyle = new System.Windows.Forms.Label ();
			this.lbArrowStyle = new System.Windows.Forms.Label ();
			this.lbMinValue = new System.Windows.Forms.Label ();
			this.lbMaxValue = new System.Windows.Forms.Label ();
			this.lbColorMap = new System.Windows.Forms.Label ();
			this.numericUpDownSizeFactor = new IxvoVex.NumericUpDownSize ();
			this.numericUpDownUnitMin = new IxvoVex.NumericUpDownUnit ();
			this.numericUpDownUnitMax = new IxvoVex.NumericUpDownUnit ();
			this.checkPlotGrid = new System.Windows.Forms.CheckBox ();
			this.TAB_SETTINGS = new System.Windows.Forms.TabPage ();
			this.cmbTimeStamp = new System.Windows.Forms.ComboBox ();
			this.lbTimeStamp = new System.Windows.Forms.Label ();
			this.boxMissingData = new System.Windows.Forms.GroupBox ();
			this.cmbMissingChannelInterpolation = new System.Windows.Forms.ComboBox ();
			this.cmbMissingDataInterpolation = new System.Windows.Forms.ComboBox ();
			this.lbValuesIn = new System.Windows.Forms.Label ();
			this.lbChannelsIn = new System.Windows.Forms.Label ();
			this.tabControl = new System.Windows.Forms.TabControl ();
			// Layout and component initialization are suspended while dozens of properties are
			// set, and resumed in the matching calls at the end of this method.
			this.TAB_DISPLAY.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSizeFactor)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownUnitMin)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownUnitMax)).BeginInit ();
			this.TAB_SETTINGS.SuspendLayout ();
			this.boxMissingData.SuspendLayout ();
			this.tabControl.SuspendLayout ();
			this.SuspendLayout ();
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			// The button is named btnOK but is labelled "Close" and only closes the form through
			// Button2Click.
			this.btnOK.Location = new System.Drawing.Point (129, 330);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size (75, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "Close";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler (this.Button2Click);
			this.TAB_DISPLAY.BackColor = System.Drawing.Color.Transparent;
			this.TAB_DISPLAY.Controls.Add (this.checkMinMaxTickPlottingMode);
			this.TAB_DISPLAY.Controls.Add (this.checkMinTickPlottingMode);
			this.TAB_DISPLAY.Controls.Add (this.checkPlotGrid);
			this.TAB_DISPLAY.Controls.Add (this.cmbContour);
			this.TAB_DISPLAY.Controls.Add (this.lbContour);
			this.TAB_DISPLAY.Controls.Add (this.checkMinAuto);
			this.TAB_DISPLAY.Controls.Add (this.checkMaxAuto);
			this.TAB_DISPLAY.Controls.Add (this.checkMinMaxAutomatic);
			this.TAB_DISPLAY.Controls.Add (this.cmbArrowStyle);
			this.TAB_DISPLAY.Controls.Add (this.cmbMapContour);
			this.TAB_DISPLAY.Controls.Add (this.cmbMapInterpolation);
			this.TAB_DISPLAY.Controls.Add (this.cmbColor);
			this.TAB_DISPLAY.Controls.Add (this.lbContourLevel);
			this.TAB_DISPLAY.Controls.Add (this.lbContourStyle);
			this.TAB_DISPLAY.Controls.Add (this.lbArrowStyle);
			this.TAB_DISPLAY.Controls.Add (this.lbMinValue);
			this.TAB_DISPLAY.Controls.Add (this.lbMaxValue);
			this.TAB_DISPLAY.Controls.Add (this.lbColorMap);
			this.TAB_DISPLAY.Controls.Add (this.numericUpDownSizeFactor);
			this.TAB_DISPLAY.Controls.Add (this.numericUpDownUnitMin);
			this.TAB_DISPLAY.Controls.Add (this.numericUpDownUnitMax);
			this.TAB_DISPLAY.Location = new System.Drawing.Point (4, 22);
			this.TAB_DISPLAY.Name = "TAB_DISPLAY";
			this.TAB_DISPLAY.Padding = new System.Windows.Forms.Padding (3);
			this.TAB_DISPLAY.Size = new System.Drawing.Size (306, 281);
			// TabIndex here is the tab page's focus order; the page's position in the tab control
			// comes from the order of Controls.Add further down.
			this.TAB_DISPLAY.TabIndex = 1;
			this.TAB_DISPLAY.Text = "Display";
			this.TAB_DISPLAY.UseVisualStyleBackColor = true;
			this.checkMinMaxTickPlottingMode.AutoSize = true;
			this.checkMinMaxTickPlottingMode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkMinMaxTickPlottingMode.Location = new System.Drawing.Point (148, 252);
			this.checkMinMaxTickPlottingMode.Name = "checkMinMaxTickPlottingMode";
			this.checkMinMaxTickPlottingMode.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.checkMinMaxTickPlottingMode.Size = new System.Drawing.Size (145, 17);
			this.checkMinMaxTickPlottingMode.TabIndex = 25;
			this.checkMinMaxTickPlottingMode.Text = "Plot min/max electrodes:";
			this.checkMinMaxTickPlottingMode.UseVisualStyleBackColor = true;
			this.checkMinTickPlottingMode.AutoSize = true;
			this.checkMinTickPlottingMode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkMinTickPlottingMode.Location = new System.Drawing.Point (230, 181);
			this.checkMinTickPlottingMode.Name = "checkMinTickPlottingMode";
			this.checkMinTickPlottingMode.Size = new System.Drawing.Size (45, 17);
			this.checkMinTickPlottingMode.TabIndex = 24;
			this.checkMinTickPlottingMode.Text = "Auto";
			this.checkMinTickPlottingMode.UseVisualStyleBackColor = true;
			// This checkbox starts hidden, so the Auto size mode toggle is not visible to the
			// user.
			this.checkMinTickPlottingMode.Visible = false;
			this.checkPlotGrid.AutoSize = true;
			this.checkPlotGrid.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkPlotGrid.Location = new System.Drawing.Point (15, 252);
			this.checkPlotGrid.Name = "checkPlotGrid";
			this.checkPlotGrid.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.checkPlotGrid.Size = new System.Drawing.Size (103, 17);
			this.checkPlotGrid.TabIndex = 23;
			this.checkPlotGrid.Text = "Show electrodes:";
			this.checkPlotGrid.UseVisualStyleBackColor = true;
			this.cmbContour.DropDownHeight = 200;
			this.cmbContour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbContour.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbContour.FormattingEnabled = true;
			this.cmbContour.IntegralHeight = false;
			this.cmbContour.Location = new System.Drawing.Point (230, 41);
			this.cmbContour.Name = "cmbContour";
			this.cmbContour.Size = new System.Drawing.Size (63, 21);
			this.cmbContour.TabIndex = 22;
			this.lbContour.AutoSize = true;
			this.lbContour.Location = new System.Drawing.Point (17, 183);
			this.lbContour.Name = "lbContour";
			this.lbContour.Size = new System.Drawing.Size (66, 13);
			this.lbContour.TabIndex = 20;
			this.lbContour.Text = "Arrow level:";
			this.checkMinAuto.AutoSize = true;
			this.checkMinAuto.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkMinAuto.Location = new System.Drawing.Point (230, 14);
			this.checkMinAuto.Name = "checkMinAuto";
			this.checkMinAuto.Size = new System.Drawing.Size (50, 17);
			this.checkMinAuto.TabIndex = 19;
			this.checkMinAuto.Text = "Local";
			this.checkMinAuto.UseVisualStyleBackColor = true;
			this.checkMaxAuto.AutoSize = true;
			this.checkMaxAuto.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkMaxAuto.Location = new System.Drawing.Point (230, 139);
			this.checkMaxAuto.Name = "checkMaxAuto";
			this.checkMaxAuto.Size = new System.Drawing.Size (45, 17);
			this.checkMaxAuto.TabIndex = 18;
			this.checkMaxAuto.Text = "Auto";
			this.checkMaxAuto.UseVisualStyleBackColor = true;
			// checkMaxAuto is routed to the lower-bound handler, matching its binding to MinAuto
			// in InitializeDialog.
			this.checkMaxAuto.CheckedChanged += new System.EventHandler (this.CheckUseMinAutoCheckedChanged);
			this.checkMinMaxAutomatic.AutoSize = true;
			this.checkMinMaxAutomatic.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkMinMaxAutomatic.Location = new System.Drawing.Point (230, 112);
			this.checkMinMaxAutomatic.Name = "checkMinMaxAutomatic";
			this.checkMinMaxAutomatic.Size = new System.Drawing.Size (45, 17);
			this.checkMinMaxAutomatic.TabIndex = 17;
			this.checkMinMaxAutomatic.Text = "Auto";
			this.checkMinMaxAutomatic.UseVisualStyleBackColor = true;
			// checkMinMaxAutomatic is routed to the upper-bound handler, matching its binding to
			// MaxAuto.
			this.checkMinMaxAutomatic.CheckedChanged += new System.EventHandler (this.CheckUseMaxAutoCheckedChanged);
			this.cmbArrowStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbArrowStyle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbArrowStyle.FormattingEnabled = true;
			this.cmbArrowStyle.Location = new System.Drawing.Point (108, 69);
			this.cmbArrowStyle.Name = "cmbArrowStyle";
			this.cmbArrowStyle.Size = new System.Drawing.Size (106, 21);
			this.cmbArrowStyle.TabIndex = 16;
			this.cmbMapContour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMapContour.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbMapContour.FormattingEnabled = true;
			this.cmbMapContour.Location = new System.Drawing.Point (108, 41);
			this.cmbMapContour.Name = "cmbMapContour";
			this.cmbMapContour.Size = new System.Drawing.Size (106, 21);
			this.cmbMapContour.TabIndex = 15;
			// Unlike the other combos, no DropDownStyle is set here, so this combo keeps the
			// ComboBox default style.
			this.cmbMapInterpolation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbMapInterpolation.FormattingEnabled = true;
			this.cmbMapInterpolation.Location = new System.Drawing.Point (108, 207);
			this.cmbMapInterpolation.Name = "cmbMapInterpolation";
			this.cmbMapInterpolation.Size = new System.Drawing.Size (106, 21);
			this.cmbMapInterpolation.TabIndex = 14;
			this.cmbColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbColor.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.cmbColor.FormattingEnabled = true;
			this.cmbColor.Location = new System.Drawing.Point (108, 13);
			this.cmbColor.Name = "cmbColor";
			this.cmbColor.Size = new System.Drawing.Size (106, 21);
			this.cmbColor.TabIndex = 13;
			this.lbContourLevel.AutoSize = true;
			this.lbContourLevel.Location = new System.Drawing.Point (17, 71);
			this.lbContourLevel.Name = "lbContourLevel";
			this.lbContourLevel.Size = new System.Drawing.Size (39, 13);
			this.lbContourLevel.TabIndex = 10;
			this.lbContourLevel.Text = "Arrow direction:";
			this.lbContourStyle.AutoSize = true;
			this.lbContourStyle.Location = new System.Drawing.Point (17, 44);
			this.lbContourStyle.Name = "lbContourStyle";
			this.lbContourStyle.Size = new System.Drawing.Size (44, 13);
			this.lbContourStyle.TabIndex = 9;
			this.lbContourStyle.Text = "Contour:";
			this.lbArrowStyle.AutoSize = true;
			this.lbArrowStyle.Location = new System.Drawing.Point (17, 210);
			this.lbArrowStyle.Name = "lbArrowStyle";
			this.lbArrowStyle.Size = new System.Drawing.Size (65, 13);
			this.lbArrowStyle.TabIndex = 3;
			this.lbArrowStyle.Text = "Interpolation";
			this.lbMinValue.AutoSize = true;
			this.lbMinValue.Location = new System.Drawing.Point (17, 17);
			this.lbMinValue.Name = "lbMinValue";
			this.lbMinValue.Size = new System.Drawing.Size (55, 13);
			this.lbMinValue.TabIndex = 2;
			this.lbMinValue.Text = "Color map:";
			this.lbMaxValue.AutoSize = true;
			this.lbMaxValue.Location = new System.Drawing.Point (17, 141);
			this.lbMaxValue.Name = "lbMaxValue";
			this.lbMaxValue.Size = new System.Drawing.Size (48, 13);
			this.lbMaxValue.TabIndex = 1;
			this.lbMaxValue.Text = "Maximum";
			this.lbColorMap.AutoSize = true;
			this.lbColorMap.Location = new System.Drawing.Point (17, 114);
			this.lbColorMap.Name = "lbColorMap";
			this.lbColorMap.Size = new System.Drawing.Size (51, 13);
			this.lbColorMap.TabIndex = 0;
			this.lbColorMap.Text = "Minimum";
			this.numericUpDownSizeFactor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.numericUpDownSizeFactor.Location = new System.Drawing.Point (108, 179);
			// decimal(int[]) takes the low, mid and high 32-bit words and a flags word, so {200,
			// 0, 0, 0} is 200.
			this.numericUpDownSizeFactor.Maximum = new decimal (new int[] {200, 0, 0, 0});
			this.numericUpDownSizeFactor.Name = "numericUpDownSizeFactor";
			// ReadOnly blocks typing; the value can still change through the up/down buttons.
			this.numericUpDownSizeFactor.ReadOnly = true;
			this.numericUpDownSizeFactor.Size = new System.Drawing.Size (106, 20);
			this.numericUpDownSizeFactor.TabIndex = 21;
			this.numericUpDownSizeFactor.ValueMinHeight = 0;
			this.numericUpDownSizeFactor.ValueMinWidth = 0;
			this.numericUpDownSizeFactor.ValueScaleFactor = 0;
			this.numericUpDownUnitMin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.numericUpDownUnitMin.Increment = new decimal (new int[] {10, 0, 0, 0});
			this.numericUpDownUnitMin.Location = new System.Drawing.Point (108, 110);
			this.numericUpDownUnitMin.Maximum = new decimal (new int[] {15000, 0, 0, 0});
			// A flags word of Int32.MinValue sets only the sign bit with scale 0, so this Minimum
			// is -15000. The default range is therefore -15000..15000, and InitializeDialog widens
			// it when a stored bound falls outside.
			this.numericUpDownUnitMin.Minimum = new decimal (new int[] {15000, 0, 0, System.Int32.MinValue});
			this.numericUpDownUnitMin.Name = "numericUpDownUnitMin";
			this.numericUpDownUnitMin.Size = new System.Drawing.Size (106, 20);
			this.numericUpDownUnitMin.TabIndex = 12;
			// Unit starts null and is replaced by MapParameter.Unit in InitializeDialog.
			this.numericUpDownUnitMin.Unit = null;
			this.numericUpDownUnitMax.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.numericUpDownUnitMax.Increment = new decimal (new int[] {10, 0, 0, 0});
			this.numericUpDownUnitMax.Location = new System.Drawing.Point (108, 137);
			this.numericUpDownUnitMax.Maximum = new decimal (new int[] {15000, 0, 0, 0});
			this.numericUpDownUnitMax.Minimum = new decimal (new int[] {15000, 0, 0, System.Int32.MinValue});
			this.numericUpDownUnitMax.Name = "numericUpDownUnitMax";
			this.numericUpDownUnitMax.Size = new System.Drawing.Size (106, 20);
			this.numericUpDownUnitMax.TabIndex = 11;
			this.numericUpDownUnitMax.Unit = null;
			this.TAB_SETTINGS.BackColor = System.Drawing.Color.Transparent;
			this.TAB_SETTINGS.Controls.Add (this.cmbTimeStamp);
			this.TAB_SETTINGS.Controls.Add (this.lbTimeStamp);
			this.TAB_SETTINGS.Controls.Add (this.boxMissingData);
			this.TAB_SETTINGS.Location = new System.Drawing.Point (4, 22);
			this.TAB_SETTINGS.Name = "TAB_SETTINGS";
			this.TAB_SETTINGS.Padding = new System.Windows.Forms.Padding (3);
			this.TAB_SETTINGS.Size = new System.Drawing.Size (306, 281);
			this.TAB_SETTINGS.TabIndex = 0;
			this.TAB_SETTINGS.Text = "Settings";
			this.TAB_SETTINGS.UseVisualStyleBackColor = true;
			this.cmbTimeStamp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbTimeStamp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbTimeStamp.FormattingEnabled = true;
			this.cmbTimeStamp.Location = new System.Drawing.Point (131, 121);
			this.cmbTimeStamp.Name = "cmbTimeStamp";
			this.cmbTimeStamp.Size = new System.Drawing.Size (145, 21);
			this.cmbTimeStamp.TabIndex = 7;
			this.lbTimeStamp.AutoSize = true;
			this.lbTimeStamp.Location = new System.Drawing.Point (29, 123);
			this.lbTimeStamp.Name = "lbTimeStamp";
			this.lbTimeStamp.Size = new System.Drawing.Size (93, 13);
			this.lbTimeStamp.TabIndex = 6;
			this.lbTimeStamp.Text = "Time stamp format:";
			this.boxMissingData.Controls.Add (this.cmbMissingChannelInterpolation);
			this.boxMissingData.Controls.Add (this.cmbMissingDataInterpolation);
			this.boxMissingData.Controls.Add (this.lbValuesIn);
			this.boxMissingData.Controls.Add (this.lbChannelsIn);
			this.boxMissingData.Location = new System.Drawing.Point (14, 10);
			this.boxMissingData.Name = "boxMissingData";
			this.boxMissingData.Size = new System.Drawing.Size (278, 89);
			this.boxMissingData.TabIndex = 5;
			this.boxMissingData.TabStop = false;
			this.boxMissingData.Text = "Interpolation";
			this.cmbMissingChannelInterpolation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMissingChannelInterpolation.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.cmbMissingChannelInterpolation.FormattingEnabled = true;
			this.cmbMissingChannelInterpolation.Location = new System.Drawing.Point (117, 52);
			this.cmbMissingChannelInterpolation.Name = "cmbMissingChannelInterpolation";
			this.cmbMissingChannelInterpolation.Size = new System.Drawing.Size (145, 21);
			this.cmbMissingChannelInterpolation.TabIndex = 4;
			this.cmbMissingDataInterpolation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMissingDataInterpolation.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.cmbMissingDataInterpolation.FormattingEnabled = true;
			this.cmbMissingDataInterpolation.Location = new System.Drawing.Point (117, 24);
			this.cmbMissingDataInterpolation.Name = "cmbMissingDataInterpolation";
			this.cmbMissingDataInterpolation.Size = new System.Drawing.Size (145, 21);
			this.cmbMissingDataInterpolation.TabIndex = 1;
			this.lbValuesIn.AutoSize = true;
			this.lbValuesIn.Location = new System.Drawing.Point (14, 54);
			this.lbValuesIn.Name = "lbValuesIn";
			this.lbValuesIn.Size = new System.Drawing.Size (84, 13);
			this.lbValuesIn.TabIndex = 3;
			this.lbValuesIn.Text = "Channels in time:";
			this.lbChannelsIn.AutoSize = true;
			this.lbChannelsIn.Location = new System.Drawing.Point (14, 27);
			this.lbChannelsIn.Name = "lbChannelsIn";
			this.lbChannelsIn.Size = new System.Drawing.Size (68, 13);
			this.lbChannelsIn.TabIndex = 2;
			this.lbChannelsIn.Text = "Samples time:";
			// The order of adding the pages fixes their indices: Settings is 0 and Display is 1,
			// the index InitializeDialog selects.
			this.tabControl.Controls.Add (this.TAB_SETTINGS);
			this.tabControl.Controls.Add (this.TAB_DISPLAY);
			this.tabControl.Location = new System.Drawing.Point (12, 12);
			// The control's Name differs from the field name tabControl; anything that looks
			// controls up by Name must use this string.
			this.tabControl.Name = "TAB_CONTROLS";
			// Set to 0 at design time, then overridden to 1 by InitializeDialog when the dialog is
			// bound to a property.
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size (314, 307);
			this.tabControl.TabIndex = 0;
			this.AutoScaleDimensions = new System.Drawing.SizeF (6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size (336, 390);
			// With no title-bar control box, the Close button is the dialog's visible way to
			// close.
			this.ControlBox = false;
			this.Controls.Add (this.tabControl);
			this.Controls.Add (this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "OptionDlg";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			// Manual start position places the form at its Location instead of centering it.
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Map Display";
			// TopMost keeps the dialog above other windows while settings are edited.
			this.TopMost = true;
			this.TAB_DISPLAY.ResumeLayout (false);
			// PerformLayout after ResumeLayout(false) applies the pending layout, including
			// AutoSize labels and checkboxes, once all properties are set.
			this.TAB_DISPLAY.PerformLayout ();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSizeFactor)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownUnitMin)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownUnitMax)).EndInit ();
			this.TAB_SETTINGS.ResumeLayout (false);
			this.TAB_SETTINGS.PerformLayout ();
			this.boxMissingData.ResumeLayout (false);
			this.boxMissingData.PerformLayout ();
			this.tabControl.ResumeLayout (false);
			// The form's own layout resumes last, after all child containers are laid out.
			this.ResumeLayout (false);
		}
	}
}
