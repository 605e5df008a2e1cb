/*
 * Shows and edits the experiment settings of the passed control in a dialog, and writes each
 * change straight into that shared `PropertyExperiment` as the user makes it. The constructor
 * loads the stored values into the controls. `UpdateControls` then enables the phase duration or
 * the external trigger inputs to match the chosen switching mode. The four trigger lists are
 * rebuilt together by `UpdateAvailableTriggers` whenever one trigger changes. The `notify` flag
 * stops that rebuild from re-entering the trigger handlers. The dose series text is the only value
 * checked and stored at closing, and a series that does not parse keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Branelor.CardioFileIO;
using CaldaNor;

namespace Cardio2D {
	#region DlgCompoundSettings

	internal class DlgCompoundSettings : Form {
		#region private members

		private IContainer components;
		private Button buttonClose;
		private TextBox textBoxSeries;
		private Button buttonSeries1to10;
		private Button buttonSeries1to3;
		private GroupBox groupBoxExternalTrigger;
		private Label labelApplyStartTrigger;
		private Label labelExperimentEndTrigger;
		private Label labelExperimentStartTrigger;
		private ComboBox comboBoxMeasurementStartTrigger;
		private ComboBox comboBoxExperimentStartTrigger;
		private ComboBox comboBoxExperimentEndTrigger;
		private ComboBox comboBoxApplyStartTrigger;
		private Label labelMeasurementStartTrigger;
		private GroupBox groupBoxExperimentProcedure;
		private Label labelSwitchRecordingTrigger;
		private ComboBox comboBoxPhaseDuration;
		private CheckBox checkBoxApplyRecord;
		private Label labelPhaseDuration;
		private ComboBox comboBoxSwitchRecordingTrigger;
		/// <summary>
		/// Shared settings object taken from the caller's control; every handler writes into it
		/// directly, so there is no cancel that restores earlier values.
		/// </summary>
		private PropertyExperiment propExperiment;
		private GroupBox groupBoxSeries;
		private CheckBox checkBoxApplyPhase;
		/// <summary>
		/// Set false only by `UpdateAvailableTriggers` while it clears and refills the four trigger
		/// lists, so their `SelectedIndexChanged` handlers ignore those programmatic changes.
		/// </summary>
		private bool notify = true;         // used to disable the notify events
		/// <summary>
		/// Preset series written by the "1:10" and "1:3" buttons; each entry must still parse with
		/// `Convert.Dose` when the dialog closes.
		/// </summary>
		private const string series1_10 = "0 pM, 100 pM, 1 nM, 10 nM, 100 nM, 1 µM, 10 µM, 100 µM";
		private const string series1_3 = "0 pM, 300 pM, 1 nM, 3 nM, 10 nM, 30 nM, 100 nM, 300 nM, 1 µM, 3 µM, 10 µM, 30 µM";
		#endregion

		#region public members
		/// <summary>
		/// `Closing` is hooked before any values load, so every close path, including the Close
		/// button, runs the series check.
		/// </summary>
		public DlgCompoundSettings(Control control) {
			InitializeComponent();
			Closing += OnClosing;
			propExperiment = control.Settings.Experiment;
			// Must follow the assignment of `propExperiment`, because `Initialize` reads it and
			// the handlers it triggers write to it.
			Initialize(DeviceHelper.IsDigitalChannelAllowed(control.Settings.DataSource.DataAcquisitionSystem));
		}

		#endregion

		#region private methods

		/// <summary>
		/// Setting `Checked` and `SelectedIndex` here already fires the handlers wired in
		/// `InitializeComponent`, which write the same stored values back into `propExperiment`.
		/// </summary>
		private void Initialize(bool deviceHasDigitalChannel) {
			textBoxSeries.Text = propExperiment.SeriesAS;
			checkBoxApplyPhase.Checked = propExperiment.ExperimentWithApplyPhase;
			checkBoxApplyRecord.Checked = propExperiment.RecordApplyPhase;

			foreach (enSwitchRecordingTrigger switchRecordingTrigger in PropertyDlgBasicSettings.GetValidSwitchRecordingTriggerForDevice(deviceHasDigitalChannel)) {
				comboBoxSwitchRecordingTrigger.Items.Add(PropertyDlgBasicSettings.SwitchRecordingTriggerEnumToString[switchRecordingTrigger]);
			}

			// If the stored trigger is not valid for this device, the list stays unselected while
			// `propExperiment` keeps the stored trigger, and `UpdateControls` still acts on that
			// stored value.
			if (PropertyDlgBasicSettings.GetValidSwitchRecordingTriggerForDevice(deviceHasDigitalChannel).Contains(propExperiment.SwitchRecordingTrigger))
				comboBoxSwitchRecordingTrigger.SelectedIndex = comboBoxSwitchRecordingTrigger.FindStringExact(PropertyDlgBasicSettings.SwitchRecordingTriggerEnumToString[propExperiment.SwitchRecordingTrigger]);

			foreach (string timerDuration in PropertyDlgBasicSettings.FixedRecordingDurations) {
				comboBoxPhaseDuration.Items.Add(timerDuration);
			}
			// `FindStringExact` returns -1 when the stored duration is not in the list, which
			// leaves nothing selected; the duration handler ignores that null item.
			comboBoxPhaseDuration.SelectedIndex = comboBoxPhaseDuration.FindStringExact(propExperiment.TimerDurationAS);
			// The trigger lists are filled first so that `UpdateControls` has items to select in
			// them.
			UpdateAvailableTriggers();
			UpdateControls();
		}

		private void UpdateControls() {
			buttonSeries1to10.Enabled = true;
			buttonSeries1to3.Enabled = true;
			textBoxSeries.Enabled = true;
			// The apply-phase box only displays the stored value; no handler writes it back.
			checkBoxApplyPhase.Enabled = false;
			checkBoxApplyRecord.Enabled = true;

			comboBoxSwitchRecordingTrigger.Enabled = true;

			bool isFixedRecording = propExperiment.SwitchRecordingTrigger == enSwitchRecordingTrigger.FixedDurationRecording;
			labelPhaseDuration.Enabled = isFixedRecording;
			comboBoxPhaseDuration.Enabled = isFixedRecording;
			// Clearing to -1 when not in fixed mode fires the duration handler with a null item,
			// so the stored `TimerDurationAS` is kept for when fixed mode is chosen again.
			comboBoxPhaseDuration.SelectedIndex = isFixedRecording? comboBoxPhaseDuration.FindStringExact(propExperiment.TimerDurationAS) : -1;

			 bool isExternalTriggerRecording = propExperiment.SwitchRecordingTrigger == enSwitchRecordingTrigger.ExternalTrigger;
			 groupBoxExternalTrigger.Enabled = isExternalTriggerRecording;

			 // With `notify` true, a non-negative index here runs the trigger handler, which
			 // assigns the same bit again and rebuilds the lists; -1 is skipped by the null check,
			 // so the stored triggers survive other modes.
			 comboBoxExperimentStartTrigger.SelectedIndex = isExternalTriggerRecording? comboBoxExperimentStartTrigger.FindStringExact(propExperiment.ExternalTriggerConfig.GetTriggerBitDisplayLabel(propExperiment.ExternalTriggerConfig.StartExperiment)) : -1;
			 comboBoxExperimentEndTrigger.SelectedIndex = isExternalTriggerRecording? comboBoxExperimentEndTrigger.FindStringExact(propExperiment.ExternalTriggerConfig.GetTriggerBitDisplayLabel(propExperiment.ExternalTriggerConfig.EndExperiment)) : -1;
			 comboBoxApplyStartTrigger.SelectedIndex = isExternalTriggerRecording? comboBoxApplyStartTrigger.FindStringExact(propExperiment.ExternalTriggerConfig.GetTriggerBitDisplayLabel(propExperiment.ExternalTriggerConfig.StartApplyPhase)) : -1;
			 comboBoxMeasurementStartTrigger.SelectedIndex = isExternalTriggerRecording? comboBoxMeasurementStartTrigger.FindStringExact(propExperiment.ExternalTriggerConfig.GetTriggerBitDisplayLabel(propExperiment.ExternalTriggerConfig.StartMeasurementPhase)) : -1;
		
		}
		#endregion

		#region private event handler

		/// <summary>
		/// Parses every comma-separated entry, so "0 pM, 1 nM" becomes "0 pM" and "1 nM" after
		/// trimming. The first entry that makes `Dose` throw cancels the close and leaves
		/// `SeriesAS` unchanged.
		/// </summary>
		private void OnClosing(object sender, CancelEventArgs e) {
			try {
				string[] series = textBoxSeries.Text.Split(',');
				long[] v = new long[series.Length];
				for (int n = 0; n < series.Length; n++) {
					series[n] = series[n].Trim();
					v[n] = CaldaNor.Convert.Dose(series[n]);
				}
			}
			catch (Exception) {
				MessageBox.Show("Error in Series string. Please check the syntax.");
				e.Cancel = true;
				return;
			}
			// Stores the text as typed, untrimmed, and only after every entry has parsed.
			propExperiment.SeriesAS = textBoxSeries.Text;
		}

		private void OnButtonCloseClick(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// Writes `SeriesAS` immediately; the text still goes through the close check like typed
		/// input.
		/// </summary>
		private void OnButton1To10Clicked(object sender, System.EventArgs e) {
			propExperiment.SeriesAS = series1_10;
			textBoxSeries.Text = propExperiment.SeriesAS;
		}

		private void OnButton1To3Clicked(object sender, System.EventArgs e) {
			propExperiment.SeriesAS = series1_3;
			textBoxSeries.Text = propExperiment.SeriesAS;
		}

		private void OnComboBoxSwitchRecordingTriggerSelectedIndexChanged(object sender, EventArgs e) {
			// Looks the enum up by its display text in the same map that filled the list, so the
			// list text must round-trip through that map.
			propExperiment.SwitchRecordingTrigger = PropertyDlgBasicSettings.SwitchRecordingTriggerEnumToString[((ComboBox)sender).SelectedItem.ToString()];
			UpdateControls();
		}

		private void OnComboBoxPhaseDurationSelectedIndexChanged(object sender, EventArgs e) {
			// `SelectedItem` is null after `UpdateControls` sets the index to -1.
			if (comboBoxPhaseDuration.SelectedItem != null) {
				propExperiment.TimerDurationAS = comboBoxPhaseDuration.SelectedItem.ToString();
			}
		}

		private void OnCheckBoxRecordApplyPhaseCheckedChanged(object sender, EventArgs e) {
			propExperiment.RecordApplyPhase = ((CheckBox)sender).Checked;
		}

		/// <summary>
		/// The same pattern as the other three trigger handlers: assign the chosen bit to its role,
		/// then rebuild all lists, because one assignment changes what the other roles may offer.
		/// </summary>
		private void OnComboBoxExperimentStartTriggerSelectedIndexChanged(object sender, EventArgs e) {
			if (notify && ((ComboBox)sender).SelectedItem != null) {
				propExperiment.ExternalTriggerConfig.AssignTriggerToProperty(propExperiment.ExternalTriggerConfig.StartExperiment, ((ComboBox)sender).SelectedItem.ToString());
				UpdateAvailableTriggers();
			}
		}

		private void OnComboBoxExperimentEndTriggerSelectedIndexChanged(object sender, EventArgs e) {
			if (notify && ((ComboBox)sender).SelectedItem != null) {
				propExperiment.ExternalTriggerConfig.AssignTriggerToProperty(propExperiment.ExternalTriggerConfig.EndExperiment, ((ComboBox)sender).SelectedItem.ToString());
				UpdateAvailableTriggers();
			}
		}

		private void OnComboBoxApplyStartTriggerSelectedIndexChanged(object sender, EventArgs e) {
			if (notify && ((ComboBox)sender).SelectedItem != null) {
				propExperiment.ExternalTriggerConfig.AssignTriggerToProperty(propExperiment.ExternalTriggerConfig.StartApplyPhase, ((ComboBox)sender).SelectedItem.ToString());
				UpdateAvailableTriggers();
			}
		}

		private void OnComboBoxMeasurementStartTriggerSelectedIndexChanged(object sender, EventArgs e) {
			if (notify && ((ComboBox)sender).SelectedItem != null) {
				propExperiment.ExternalTriggerConfig.AssignTriggerToProperty(propExperiment.ExternalTriggerConfig.StartMeasurementPhase, ((ComboBox)sender).SelectedItem.ToString());
				UpdateAvailableTriggers();
			}
		}

		/// <summary>
		/// Each list is cleared, refilled with the bits `GetAvailableTrigger` allows for its role,
		/// and set back to that role's current label. Without `notify` false, `Items.Clear` and the
		/// reselection would re-enter the handlers and trigger further rebuilds.
		/// </summary>
		private void UpdateAvailableTriggers() {
			notify = false;
			comboBoxExperimentStartTrigger.Items.Clear();
			foreach (string triggerBit in propExperiment.ExternalTriggerConfig.GetAvailableTrigger(propExperiment.ExternalTriggerConfig.StartExperiment)) {
				comboBoxExperimentStartTrigger.Items.Add(triggerBit);
			}
			comboBoxExperimentStartTrigger.SelectedIndex = comboBoxExperimentStartTrigger.FindStringExact(propExperiment.ExternalTriggerConfig.GetTriggerBitDisplayLabel(propExperiment.ExternalTriggerConfig.StartExperiment));
			
			comboBoxExperimentEndTrigger.Items.Clear();
			foreach (string triggerBit in propExperiment.ExternalTriggerConfig.GetAvailableTrigger(propExperiment.ExternalTriggerConfig.EndExperiment)) {
				comboBoxExperimentEndTrigger.Items.Add(triggerBit);
			}
			comboBoxExperimentEndTrigger.SelectedIndex = comboBoxExperimentEndTrigger.FindStringExact(propExperiment.ExternalTriggerConfig.GetTriggerBitDisplayLabel(propExperiment.ExternalTriggerConfig.EndExperiment));
		  
			comboBoxApplyStartTrigger.Items.Clear();
			foreach (string triggerBit in propExperiment.ExternalTriggerConfig.GetAvailableTrigger(propExperiment.ExternalTriggerConfig.StartApplyPhase)) {
				comboBoxApplyStartTrigger.Items.Add(triggerBit);
			}
			comboBoxApplyStartTrigger.SelectedIndex = comboBoxApplyStartTrigger.FindStringExact(propExperiment.ExternalTriggerConfig.GetTriggerBitDisplayLabel(propExperiment.ExternalTriggerConfig.StartApplyPhase));
		  
			comboBoxMeasurementStartTrigger.Items.Clear();
			foreach (string triggerBit in propExperiment.ExternalTriggerConfig.GetAvailableTrigger(propExperiment.ExternalTriggerConfig.StartMeasurementPhase)) {
				comboBoxMeasurementStartTrigger.Items.Add(triggerBit);
			}
			comboBoxMeasurementStartTrigger.SelectedIndex = comboBoxMeasurementStartTrigger.FindStringExact(propExperiment.ExternalTriggerConfig.GetTriggerBitDisplayLabel(propExperiment.ExternalTriggerConfig.StartMeasurementPhase));

			// Restored only after all four lists are consistent, so later user choices are handled
			// again.
			notify = true;
		}
		#endregion

		#region private methods

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout and wires every handler, so the handlers are already live while
		/// `Initialize` loads values; `StartPosition` Manual leaves placement to the caller.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgCompoundSettings));
			buttonClose = new System.Windows.Forms.Button();
			textBoxSeries = new System.Windows.Forms.TextBox();
			buttonSeries1to10 = new System.Windows.Forms.Button();
			buttonSeries1to3 = new System.Windows.Forms.Button();
			groupBoxExternalTrigger = new System.Windows.Forms.GroupBox();
			labelApplyStartTrigger = new System.Windows.Forms.Label();
			labelExperimentEndTrigger = new System.Windows.Forms.Label();
			labelExperimentStartTrigger = new System.Windows.Forms.Label();
			comboBoxMeasurementStartTrigger = new System.Windows.Forms.ComboBox();
			comboBoxExperimentStartTrigger = new System.Windows.Forms.ComboBox();
			comboBoxExperimentEndTrigger = new System.Windows.Forms.ComboBox();
			comboBoxApplyStartTrigger = new System.Windows.Forms.ComboBox();
			labelMeasurementStartTrigger = new System.Windows.Forms.Label();
			groupBoxExperimentProcedure = new System.Windows.Forms.GroupBox();
			checkBoxApplyPhase = new System.Windows.Forms.CheckBox();
			labelSwitchRecordingTrigger = new System.Windows.Forms.Label();
			comboBoxPhaseDuration = new System.Windows.Forms.ComboBox();
			checkBoxApplyRecord = new System.Windows.Forms.CheckBox();
			labelPhaseDuration = new System.Windows.Forms.Label();
			comboBoxSwitchRecordingTrigger = new System.Windows.Forms.ComboBox();
			groupBoxSeries = new System.Windows.Forms.GroupBox();
			groupBoxExternalTrigger.SuspendLayout();
			groupBoxExperimentProcedure.SuspendLayout();
			groupBoxSeries.SuspendLayout();
			SuspendLayout();
			// 
			// buttonClose
			// 
			buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			buttonClose.Location = new System.Drawing.Point(130, 440);
			buttonClose.Name = "buttonClose";
			buttonClose.Size = new System.Drawing.Size(75, 23);
			buttonClose.TabIndex = 6;
			buttonClose.Text = "Close";
			buttonClose.UseVisualStyleBackColor = true;
			buttonClose.Click += OnButtonCloseClick;
			// 
			// textBoxSeries
			// 
			textBoxSeries.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			textBoxSeries.Location = new System.Drawing.Point(14, 19);
			textBoxSeries.Multiline = true;
			textBoxSeries.Name = "textBoxSeries";
			textBoxSeries.Size = new System.Drawing.Size(280, 35);
			textBoxSeries.TabIndex = 2;
			// 
			// buttonSeries1to10
			// 
			buttonSeries1to10.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			buttonSeries1to10.Location = new System.Drawing.Point(212, 60);
			buttonSeries1to10.Name = "buttonSeries1to10";
			buttonSeries1to10.Size = new System.Drawing.Size(38, 23);
			buttonSeries1to10.TabIndex = 0;
			buttonSeries1to10.Text = "1:10";
			buttonSeries1to10.UseVisualStyleBackColor = true;
			buttonSeries1to10.Click += OnButton1To10Clicked;
			// 
			// buttonSeries1to3
			// 
			buttonSeries1to3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			buttonSeries1to3.Location = new System.Drawing.Point(256, 60);
			buttonSeries1to3.Name = "buttonSeries1to3";
			buttonSeries1to3.Size = new System.Drawing.Size(38, 23);
			buttonSeries1to3.TabIndex = 1;
			buttonSeries1to3.Text = "1:3";
			buttonSeries1to3.UseVisualStyleBackColor = true;
			buttonSeries1to3.Click += OnButton1To3Clicked;
			// 
			// groupBoxExternalTrigger
			// 
			groupBoxExternalTrigger.Controls.Add(labelApplyStartTrigger);
			groupBoxExternalTrigger.Controls.Add(labelExperimentEndTrigger);
			groupBoxExternalTrigger.Controls.Add(labelExperimentStartTrigger);
			groupBoxExternalTrigger.Controls.Add(comboBoxMeasurementStartTrigger);
			groupBoxExternalTrigger.Controls.Add(comboBoxExperimentStartTrigger);
			groupBoxExternalTrigger.Controls.Add(comboBoxExperimentEndTrigger);
			groupBoxExternalTrigger.Controls.Add(comboBoxApplyStartTrigger);
			groupBoxExternalTrigger.Controls.Add(labelMeasurementStartTrigger);
			groupBoxExternalTrigger.Location = new System.Drawing.Point(14, 272);
			groupBoxExternalTrigger.Name = "groupBoxExternalTrigger";
			groupBoxExternalTrigger.Size = new System.Drawing.Size(309, 153);
			groupBoxExternalTrigger.TabIndex = 38;
			groupBoxExternalTrigger.TabStop = false;
			groupBoxExternalTrigger.Text = "External Trigger";
			// 
			// labelApplyStartTrigger
			// 
			labelApplyStartTrigger.AutoSize = true;
			labelApplyStartTrigger.Location = new System.Drawing.Point(11, 89);
			labelApplyStartTrigger.Name = "labelApplyStartTrigger";
			labelApplyStartTrigger.Size = new System.Drawing.Size(91, 13);
			labelApplyStartTrigger.TabIndex = 30;
			labelApplyStartTrigger.Text = "Apply Phase Start";
			// 
			// labelExperimentEndTrigger
			// 
			labelExperimentEndTrigger.AutoSize = true;
			labelExperimentEndTrigger.Location = new System.Drawing.Point(12, 59);
			labelExperimentEndTrigger.Name = "labelExperimentEndTrigger";
			labelExperimentEndTrigger.Size = new System.Drawing.Size(84, 13);
			labelExperimentEndTrigger.TabIndex = 33;
			labelExperimentEndTrigger.Text = "Experiment End ";
			// 
			// labelExperimentStartTrigger
			// 
			labelExperimentStartTrigger.AutoSize = true;
			labelExperimentStartTrigger.Location = new System.Drawing.Point(12, 29);
			labelExperimentStartTrigger.Name = "labelExperimentStartTrigger";
			labelExperimentStartTrigger.Size = new System.Drawing.Size(84, 13);
			labelExperimentStartTrigger.TabIndex = 32;
			labelExperimentStartTrigger.Text = "Experiment Start";
			// 
			// comboBoxMeasurementStartTrigger
			// 
			comboBoxMeasurementStartTrigger.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxMeasurementStartTrigger.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxMeasurementStartTrigger.FormattingEnabled = true;
			comboBoxMeasurementStartTrigger.Location = new System.Drawing.Point(169, 116);
			comboBoxMeasurementStartTrigger.Name = "comboBoxMeasurementStartTrigger";
			comboBoxMeasurementStartTrigger.Size = new System.Drawing.Size(125, 21);
			comboBoxMeasurementStartTrigger.TabIndex = 26;
			comboBoxMeasurementStartTrigger.SelectedIndexChanged += OnComboBoxMeasurementStartTriggerSelectedIndexChanged;
			// 
			// comboBoxExperimentStartTrigger
			// 
			comboBoxExperimentStartTrigger.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxExperimentStartTrigger.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxExperimentStartTrigger.FormattingEnabled = true;
			comboBoxExperimentStartTrigger.Location = new System.Drawing.Point(170, 26);
			comboBoxExperimentStartTrigger.Name = "comboBoxExperimentStartTrigger";
			comboBoxExperimentStartTrigger.Size = new System.Drawing.Size(124, 21);
			comboBoxExperimentStartTrigger.TabIndex = 28;
			comboBoxExperimentStartTrigger.SelectedIndexChanged += OnComboBoxExperimentStartTriggerSelectedIndexChanged;
			// 
			// comboBoxExperimentEndTrigger
			// 
			comboBoxExperimentEndTrigger.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxExperimentEndTrigger.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxExperimentEndTrigger.FormattingEnabled = true;
			comboBoxExperimentEndTrigger.Location = new System.Drawing.Point(170, 56);
			comboBoxExperimentEndTrigger.Name = "comboBoxExperimentEndTrigger";
			comboBoxExperimentEndTrigger.Size = new System.Drawing.Size(124, 21);
			comboBoxExperimentEndTrigger.TabIndex = 29;
			comboBoxExperimentEndTrigger.SelectedIndexChanged += OnComboBoxExperimentEndTriggerSelectedIndexChanged;
			// 
			// comboBoxApplyStartTrigger
			// 
			comboBoxApplyStartTrigger.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxApplyStartTrigger.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxApplyStartTrigger.FormattingEnabled = true;
			comboBoxApplyStartTrigger.Location = new System.Drawing.Point(169, 86);
			comboBoxApplyStartTrigger.Name = "comboBoxApplyStartTrigger";
			comboBoxApplyStartTrigger.Size = new System.Drawing.Size(125, 21);
			comboBoxApplyStartTrigger.TabIndex = 27;
			comboBoxApplyStartTrigger.SelectedIndexChanged += OnComboBoxApplyStartTriggerSelectedIndexChanged;
			// 
			// labelMeasurementStartTrigger
			// 
			labelMeasurementStartTrigger.AutoSize = true;
			labelMeasurementStartTrigger.Location = new System.Drawing.Point(11, 119);
			labelMeasurementStartTrigger.Name = "labelMeasurementStartTrigger";
			labelMeasurementStartTrigger.Size = new System.Drawing.Size(129, 13);
			labelMeasurementStartTrigger.TabIndex = 31;
			labelMeasurementStartTrigger.Text = "Measurement Phase Start";
			// 
			// groupBoxExperimentProcedure
			// 
			groupBoxExperimentProcedure.Controls.Add(checkBoxApplyPhase);
			groupBoxExperimentProcedure.Controls.Add(labelSwitchRecordingTrigger);
			groupBoxExperimentProcedure.Controls.Add(comboBoxPhaseDuration);
			groupBoxExperimentProcedure.Controls.Add(checkBoxApplyRecord);
			groupBoxExperimentProcedure.Controls.Add(labelPhaseDuration);
			groupBoxExperimentProcedure.Controls.Add(comboBoxSwitchRecordingTrigger);
			groupBoxExperimentProcedure.Location = new System.Drawing.Point(13, 114);
			groupBoxExperimentProcedure.Name = "groupBoxExperimentProcedure";
			groupBoxExperimentProcedure.Size = new System.Drawing.Size(310, 152);
			groupBoxExperimentProcedure.TabIndex = 37;
			groupBoxExperimentProcedure.TabStop = false;
			groupBoxExperimentProcedure.Text = "Experiment Procedure";
			// 
			// checkBoxApplyPhase
			// 
			checkBoxApplyPhase.AutoSize = true;
			checkBoxApplyPhase.Checked = true;
			checkBoxApplyPhase.CheckState = System.Windows.Forms.CheckState.Checked;
			checkBoxApplyPhase.Enabled = false;
			checkBoxApplyPhase.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			checkBoxApplyPhase.Location = new System.Drawing.Point(15, 27);
			checkBoxApplyPhase.Name = "checkBoxApplyPhase";
			checkBoxApplyPhase.Size = new System.Drawing.Size(159, 17);
			checkBoxApplyPhase.TabIndex = 25;
			checkBoxApplyPhase.Text = "Experiment with Apply Phase";
			checkBoxApplyPhase.UseVisualStyleBackColor = true;
			// 
			// labelSwitchRecordingTrigger
			// 
			labelSwitchRecordingTrigger.AutoSize = true;
			labelSwitchRecordingTrigger.Location = new System.Drawing.Point(12, 88);
			labelSwitchRecordingTrigger.Name = "labelSwitchRecordingTrigger";
			labelSwitchRecordingTrigger.Size = new System.Drawing.Size(141, 13);
			labelSwitchRecordingTrigger.TabIndex = 24;
			labelSwitchRecordingTrigger.Text = "Experiment Phase Switching";
			// 
			// comboBoxPhaseDuration
			// 
			comboBoxPhaseDuration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxPhaseDuration.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxPhaseDuration.FormattingEnabled = true;
			comboBoxPhaseDuration.Location = new System.Drawing.Point(170, 115);
			comboBoxPhaseDuration.Name = "comboBoxPhaseDuration";
			comboBoxPhaseDuration.Size = new System.Drawing.Size(125, 21);
			comboBoxPhaseDuration.TabIndex = 1;
			comboBoxPhaseDuration.SelectedIndexChanged += OnComboBoxPhaseDurationSelectedIndexChanged;
			// 
			// checkBoxApplyRecord
			// 
			checkBoxApplyRecord.AutoSize = true;
			checkBoxApplyRecord.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			checkBoxApplyRecord.Location = new System.Drawing.Point(15, 57);
			checkBoxApplyRecord.Name = "checkBoxApplyRecord";
			checkBoxApplyRecord.Size = new System.Drawing.Size(120, 17);
			checkBoxApplyRecord.TabIndex = 5;
			checkBoxApplyRecord.Text = "Record Apply Phase";
			checkBoxApplyRecord.UseVisualStyleBackColor = true;
			checkBoxApplyRecord.CheckedChanged += OnCheckBoxRecordApplyPhaseCheckedChanged;
			// 
			// labelPhaseDuration
			// 
			labelPhaseDuration.AutoSize = true;
			labelPhaseDuration.Location = new System.Drawing.Point(12, 118);
			labelPhaseDuration.Name = "labelPhaseDuration";
			labelPhaseDuration.Size = new System.Drawing.Size(147, 13);
			labelPhaseDuration.TabIndex = 21;
			labelPhaseDuration.Text = "Measurement Phase Duration";
			// 
			// comboBoxSwitchRecordingTrigger
			// 
			comboBoxSwitchRecordingTrigger.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxSwitchRecordingTrigger.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			comboBoxSwitchRecordingTrigger.FormattingEnabled = true;
			comboBoxSwitchRecordingTrigger.Location = new System.Drawing.Point(170, 85);
			comboBoxSwitchRecordingTrigger.Name = "comboBoxSwitchRecordingTrigger";
			comboBoxSwitchRecordingTrigger.Size = new System.Drawing.Size(125, 21);
			comboBoxSwitchRecordingTrigger.TabIndex = 0;
			comboBoxSwitchRecordingTrigger.SelectedIndexChanged += OnComboBoxSwitchRecordingTriggerSelectedIndexChanged;
			// 
			// groupBoxSeries
			// 
			groupBoxSeries.Controls.Add(textBoxSeries);
			groupBoxSeries.Controls.Add(buttonSeries1to10);
			groupBoxSeries.Controls.Add(buttonSeries1to3);
			groupBoxSeries.Location = new System.Drawing.Point(13, 12);
			groupBoxSeries.Name = "groupBoxSeries";
			groupBoxSeries.Size = new System.Drawing.Size(309, 96);
			groupBoxSeries.TabIndex = 39;
			groupBoxSeries.TabStop = false;
			groupBoxSeries.Text = "Series";
			// 
			// DlgCompoundSettings
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoSize = true;
			ClientSize = new System.Drawing.Size(334, 476);
			Controls.Add(groupBoxSeries);
			Controls.Add(groupBoxExternalTrigger);
			Controls.Add(groupBoxExperimentProcedure);
			Controls.Add(buttonClose);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DlgCompoundSettings";
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			Text = "Compound Settings";
			groupBoxExternalTrigger.ResumeLayout(false);
			groupBoxExternalTrigger.PerformLayout();
			groupBoxExperimentProcedure.ResumeLayout(false);
			groupBoxExperimentProcedure.PerformLayout();
			groupBoxSeries.ResumeLayout(false);
			groupBoxSeries.PerformLayout();
			ResumeLayout(false);
		}
		#endregion
	}
	#endregion
}
