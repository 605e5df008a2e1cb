/*
 * Lets the user edit heartbeat detection, heartbeat averaging and 2D propagation settings, either
 * for one electrode array's monitoring recording or for the global settings. Each constructor
 * picks which PropertyAnalyze and PropertyAnalyzeRecording to edit, then Initialize fills the
 * controls from them, attaches change handlers, subscribes to Control and settings events and
 * applies the highlight colours. User edits go through OnSettingsChanged, which checks the
 * rise-time and dead-time pairs before writing into the shared settings objects. Settings events
 * are marshalled to the UI thread and either mirror the changed value into its control or only
 * recompute the highlight. Experiment state switches lock and unlock the inputs, and Unsubscribe
 * must run before the form closes.
 */
using CardioPlots;
using Branelor.CardioFileIO;
using Branelor.CardioTools;
using CaldaNor;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Cardio2D
{
  internal class DlgAnalyzerSettings : Form
  {
    #region Delegates

    /// <summary>
    /// Each delegate matches one event handler below, so that handler can call itself again through
    /// Invoke on the form's UI thread when its event is raised on another thread.
    /// </summary>
    private delegate void Delegate_OnAnalyze_EvtPropertyAnalyzeRecordingChanged(object sender, PropertyAnalyze.PropertyAnalyzeRecordingChangedEventArgs e);
    private delegate void Delegate_OnAnalyze_EvtPropertyChanged(object sender);
    private delegate void Delegate_OnControl_EvtAddMEA(Control.MEAEventArgs e);
    private delegate void Delegate_OnControl_EvtRemoveMEA(Control.MEAEventArgs e);
    private delegate void Delegate_OnControl_EvtStateSwitch(Control.StateSwitchEventArgs e);
    private delegate void Delegate_OnLocalAnalyze_EvtPropertyAnalyzeRecordingChanged(object sender, PropertyAnalyze.PropertyAnalyzeRecordingChangedEventArgs e);
    private delegate void Delegate_OnLocalAnalyze_EvtPropertyChanged(object sender);

    #endregion Delegates

    #region Fields

    /// <summary>
    /// Source of the settings tree, task state and MEA add/remove events; it is shared with the
    /// rest of the program and never owned by this dialog.
    /// </summary>
    private Control control;
    /// <summary>
    /// Index into control.Settings.MEAs for the edited array; the global constructor sets it to -1,
    /// and it is only used as an index when isGlobalSettingsDialog is false.
    /// </summary>
    private int meaID;
    /// <summary>
    /// Analyze settings being edited: an array's Analyze object or GlobalAnalyze. It holds
    /// AveragerOn and raises the events this dialog listens to.
    /// </summary>
    private PropertyAnalyze propAnalyze;
    /// <summary>
    /// Per-recording settings being edited. They start as the monitoring recording or the global
    /// recording, and a FileOffline start replaces them with the current recording's settings.
    /// </summary>
    private PropertyAnalyzeRecording propAnalyzeRecording;
    /// <summary>
    /// Picks between the two modes: what the highlight compares against, which extra events are
    /// subscribed, and whether settings events are mirrored into the controls.
    /// </summary>
    private bool isGlobalSettingsDialog;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.TabControl tabControl;
    private System.Windows.Forms.TabPage tabPageHBDetection;
    private System.Windows.Forms.TabPage tabPage2D;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ComboBox comboBoxMaxRiseTime;
    private System.Windows.Forms.ComboBox comboBoxMinRiseTime;
    private System.Windows.Forms.ComboBox comboBoxStdDev;
    private System.Windows.Forms.RadioButton radioButtonSignalDependent;
    private System.Windows.Forms.ComboBox comboBoxFixedThreshold;
    private System.Windows.Forms.RadioButton radioButtonFixedAmplitude;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.ComboBox comboBoxTimeStampType;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.ComboBox comboBoxMinMaxSearch;
    private System.Windows.Forms.ComboBox comboBoxMinMaxType;
    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.ComboBox comboBoxDetectionDeadTime;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label8;
    private CardioPlots.NumericUpDownUnit upDown2DPropagationTime;
    private System.Windows.Forms.NumericUpDown upDown2DMinClusterChannels;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.TabPage tabPageHBAverager;
    private CardioPlots.NumericUpDownUnit upDownAveragerPostInterval;
    private System.Windows.Forms.Label label18;
    private CardioPlots.NumericUpDownUnit upDownAveragerPreInterval;
    private System.Windows.Forms.Label label17;
    private System.Windows.Forms.CheckBox checkBoxAveragingOn;

    #endregion Fields

    // public Constructors ////////////////////////////////////////////////////

    #region public Constructors

    public DlgAnalyzerSettings(Control control, int meaID)
    {
      // Per-array mode edits that array's monitoring recording, so the highlight compares it with
      // the global settings.
      isGlobalSettingsDialog = false;
      this.meaID = meaID;
      this.control = control;
      propAnalyze = control.Settings.MEAs[meaID].Analyze;
      propAnalyzeRecording = control.Settings.MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID);

      // The designer controls must exist before Initialize fills and wires them.
      InitializeComponent();

      Initialize();

    }

    /// <summary>
    /// Constructs the dialog for GlobalAnalyze.
    /// </summary>
    public DlgAnalyzerSettings(Control control)
    {

      // Global mode has no array index. It edits GlobalAnalyze and GlobalAnalyzeRecording, and the
      // highlight marks values that differ from any selected array.
      isGlobalSettingsDialog = true;
      meaID = -1;
      this.control = control;
      propAnalyze = control.Settings.GlobalAnalyze;
      propAnalyzeRecording = control.Settings.GlobalAnalyzeRecording;

      InitializeComponent();

      Initialize();

    }

    /// <summary>
    /// Convenience overload that takes the control and array index from a ControlMEA and runs the
    /// per-array constructor.
    /// </summary>
    public DlgAnalyzerSettings(ControlMEA controlMEA)
      : this(controlMEA.Control, controlMEA.MEAID)
    {
    }

    /// <summary>
    /// Each list is filled and its current value selected before its change handler is attached, so
    /// loading the stored values does not call OnSettingsChanged and write them back. The combos
    /// are DropDownList, so FindStringExact maps the stored text to an index; if no entry matches,
    /// it returns -1 and the combo shows no selection.
    /// </summary>
    private void Initialize()
    {
            
      // The choices come from the fixed lists in PropertyDlgAnalyze, and each is matched by its
      // text against the matching ...AS string of the recording.
      foreach (var time in PropertyDlgAnalyze.MinRiseTimes)
        comboBoxMinRiseTime.Items.Add(time);
      comboBoxMinRiseTime.SelectedIndex = comboBoxMinRiseTime.FindStringExact(propAnalyzeRecording.DetectMinRiseTimeAS);
      comboBoxMinRiseTime.SelectedIndexChanged += OnSettingsChanged;

      foreach (var time in PropertyDlgAnalyze.MaxRiseTimes)
        comboBoxMaxRiseTime.Items.Add(time);
      comboBoxMaxRiseTime.SelectedIndex = comboBoxMaxRiseTime.FindStringExact(propAnalyzeRecording.DetectMaxRiseTimeAS);
      comboBoxMaxRiseTime.SelectedIndexChanged += OnSettingsChanged;

      foreach (var thresh in PropertyDlgAnalyze.FixedThresholds)
        comboBoxFixedThreshold.Items.Add(thresh);
      comboBoxFixedThreshold.SelectedIndex = comboBoxFixedThreshold.FindStringExact(propAnalyzeRecording.DetectFixedThresholdAS);
      comboBoxFixedThreshold.SelectedIndexChanged += OnSettingsChanged;

      foreach (var factor in PropertyDlgAnalyze.StdDevFactors)
        comboBoxStdDev.Items.Add(factor);
      comboBoxStdDev.SelectedIndex = comboBoxStdDev.FindStringExact(propAnalyzeRecording.DetectStdDevFactorAS);
      comboBoxStdDev.SelectedIndexChanged += OnSettingsChanged;

      foreach (var deadTime in PropertyDlgAnalyze.DeadTimes)
        comboBoxDetectionDeadTime.Items.Add(deadTime);
      comboBoxDetectionDeadTime.SelectedIndex = comboBoxDetectionDeadTime.FindStringExact(propAnalyzeRecording.DetectDeadTimeAS);
      comboBoxDetectionDeadTime.SelectedIndexChanged += OnSettingsChanged;

      // The two radio buttons have AutoCheck turned off, so the code sets both Checked states
      // itself. Only the threshold combo for the active mode is enabled: the fixed threshold combo
      // for FixedAmplitude, and the standard deviation combo for any other mode.
      if (propAnalyzeRecording.HBDetectMode == enHBDetectMode.FixedAmplitude)
      {
        radioButtonFixedAmplitude.Checked = true;
        radioButtonSignalDependent.Checked = false;
        comboBoxFixedThreshold.Enabled = true;
        comboBoxStdDev.Enabled = false;
      }
      else
      {
        radioButtonFixedAmplitude.Checked = false;
        radioButtonSignalDependent.Checked = true;
        comboBoxFixedThreshold.Enabled = false;
        comboBoxStdDev.Enabled = true;
      }
      // Click is used rather than CheckedChanged because the radios never toggle on their own, and
      // the Checked changes made here and in the handlers do not call OnSettingsChanged.
      radioButtonFixedAmplitude.Click += OnSettingsChanged;
      radioButtonSignalDependent.Click += OnSettingsChanged;

      foreach (var searchInterval in PropertyDlgAnalyze.SearchIntervals)
        comboBoxMinMaxSearch.Items.Add(searchInterval);
      comboBoxMinMaxSearch.SelectedIndex = comboBoxMinMaxSearch.FindStringExact(propAnalyzeRecording.DetectSearchIntervalAS);
      comboBoxMinMaxSearch.SelectedIndexChanged += OnSettingsChanged;

      // The items are the enum values themselves, so IndexOf finds the stored value directly and
      // OnSettingsChanged can cast SelectedItem back to the enum.
      foreach (enHBTimeStampType enumVal in Enum.GetValues(typeof(enHBTimeStampType)))
        comboBoxTimeStampType.Items.Add(enumVal);
      comboBoxTimeStampType.SelectedIndex = comboBoxTimeStampType.Items.IndexOf(propAnalyzeRecording.HBTimeStampType);
      comboBoxTimeStampType.SelectedIndexChanged += OnSettingsChanged;

      foreach (enHBMinMaxMode enumVal in Enum.GetValues(typeof(enHBMinMaxMode)))
        comboBoxMinMaxType.Items.Add(enumVal);
      comboBoxMinMaxType.SelectedIndex = comboBoxMinMaxType.Items.IndexOf(propAnalyzeRecording.HBMinMaxMode);
      comboBoxMinMaxType.SelectedIndexChanged += OnSettingsChanged;

      // AveragerOn is stored on the Analyze object itself, while the intervals below come from the
      // recording.
      checkBoxAveragingOn.Checked = propAnalyze.AveragerOn;
      checkBoxAveragingOn.Click += OnSettingsChanged;

      upDownAveragerPostInterval.Unit = "ms";
      // The stored intervals are scaled by 1e-3 to fit the control's "ms" unit and truncated by
      // the long cast. For example, 250000 shows as 250 and 1999 shows as 1; OnSettingsChanged
      // multiplies by 1000 when writing back.
      upDownAveragerPostInterval.Value = (long)(propAnalyzeRecording.AveragePostHBInterval * 1e-3);
      upDownAveragerPostInterval.ValueChanged += OnSettingsChanged;

      upDownAveragerPreInterval.Unit = "ms";
      upDownAveragerPreInterval.Value = (long)(propAnalyzeRecording.AveragePreHBInterval * 1e-3);
      upDownAveragerPreInterval.ValueChanged += OnSettingsChanged;

      upDown2DPropagationTime.Unit = "ms";
      upDown2DPropagationTime.Value = (long)(propAnalyzeRecording.PropagationTimeMax * 1e-3);
      upDown2DPropagationTime.ValueChanged += OnSettingsChanged;

      // In global mode the maximum starts at 256 and drops to the smallest channel count of any
      // array. For example, arrays with 60 and 120 channels give 60, so the global value fits
      // every array. In per-array mode the maximum is that array's ChIDs count.
      if (isGlobalSettingsDialog)
      {
        upDown2DMinClusterChannels.Maximum = 256;
        foreach (var kv in control.Settings.MEAs)
        {
          if (kv.Value.MEA.Channels.Count < upDown2DMinClusterChannels.Maximum)
          {
            upDown2DMinClusterChannels.Maximum = kv.Value.MEA.Channels.Count;
          }
        }
      }
      else
      {
        upDown2DMinClusterChannels.Maximum = control.Settings.MEAs[meaID].MEA.ChIDs.Count;
      }

      // A stored value above the new maximum is shown clamped to the maximum, because a
      // NumericUpDown does not accept a Value outside Minimum..Maximum. The clamped value is not
      // written back unless the user changes it.
      if (propAnalyzeRecording.MinimumClusterChannels <= upDown2DMinClusterChannels.Maximum)
      {
        upDown2DMinClusterChannels.Value = propAnalyzeRecording.MinimumClusterChannels;
      }
      else
      {
        upDown2DMinClusterChannels.Value = upDown2DMinClusterChannels.Maximum;
      }
      upDown2DMinClusterChannels.ValueChanged += OnSettingsChanged;

      buttonClose.Click += OnButtonCloseClick;

      // Subscribing to Control and settings events runs after all the controls are filled, and
      // Enable locks the inputs at once if an experiment is already running.
      Subscribe();
      Enable(!control.IsTaskRunning(enTask.Experiment));

      if (!isGlobalSettingsDialog)
      {
        // Puts the array's name in front of the designer title, for example "A1  Analyzer
        // Settings", so that dialogs for different arrays can be told apart.
        Text = control.Settings.MEAs[meaID].MEA.Name + "  " + Text;
      }
      // Colours are applied last, once every control shows its stored value.
      SetBackColors(); 
    }

    /// <summary>
    /// hight light the changed setting
    /// </summary>
    private void SetBackColors()
    {
      // Collects the Name of each control whose value differs from its reference, then paints
      // those controls orange and all others in the window colour. A name may be added more than
      // once; only whether it is present counts.
      List<string> changedSettings = new List<string>();

      if (isGlobalSettingsDialog)
      {
        // Global mode compares the global values with the monitoring recording of every selected
        // array. One differing array is enough to mark a control; unselected arrays are ignored.
        foreach (KeyValuePair<int, SettingsMEA> kv in control.Settings.MEAs)
        {
          if (kv.Value.MEA.Selected == true)
          {
            if (propAnalyze.AveragerOn != kv.Value.Analyze.AveragerOn)
              changedSettings.Add(checkBoxAveragingOn.Name);
            if (propAnalyzeRecording.AveragePostHBInterval != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).AveragePostHBInterval)
              changedSettings.Add(upDownAveragerPostInterval.Name);
            if (propAnalyzeRecording.AveragePreHBInterval != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).AveragePreHBInterval)
              changedSettings.Add(upDownAveragerPreInterval.Name);
            if (propAnalyzeRecording.DetectDeadTime != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).DetectDeadTime)
              changedSettings.Add(comboBoxDetectionDeadTime.Name);
            if (propAnalyzeRecording.DetectFixedThreshold != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).DetectFixedThreshold)
              changedSettings.Add(comboBoxFixedThreshold.Name);
            if (propAnalyzeRecording.DetectMaxRiseTime != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).DetectMaxRiseTime)
              changedSettings.Add(comboBoxMaxRiseTime.Name);
            if (propAnalyzeRecording.DetectMinRiseTime != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).DetectMinRiseTime)
              changedSettings.Add(comboBoxMinRiseTime.Name);
            if (propAnalyzeRecording.DetectSearchInterval != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).DetectSearchInterval)
              changedSettings.Add(comboBoxMinMaxSearch.Name);
            if (propAnalyzeRecording.DetectStdDevFactor != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).DetectStdDevFactor)
              changedSettings.Add(comboBoxStdDev.Name);
            // A differing detection mode marks both radio buttons, because the mode is shown
            // across the pair.
            if (propAnalyzeRecording.HBDetectMode != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).HBDetectMode)
            {
              changedSettings.Add(radioButtonFixedAmplitude.Name);
              changedSettings.Add(radioButtonSignalDependent.Name);
            }
            if (propAnalyzeRecording.HBMinMaxMode != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).HBMinMaxMode)
              changedSettings.Add(comboBoxMinMaxType.Name);
            if (propAnalyzeRecording.HBTimeStampType != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).HBTimeStampType)
              changedSettings.Add(comboBoxTimeStampType.Name);
            if (propAnalyzeRecording.MinimumClusterChannels != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).MinimumClusterChannels)
              changedSettings.Add(upDown2DMinClusterChannels.Name);
            if (propAnalyzeRecording.PropagationTimeMax != kv.Value.Analyze.GetRecording(Define.MonitoringRecordingID).PropagationTimeMax)
              changedSettings.Add(upDown2DPropagationTime.Name);
          }
        }
      }
      else
      {
        // Per-array mode compares this array's values with GlobalAnalyze and
        // GlobalAnalyzeRecording.
        if (propAnalyze.AveragerOn != control.Settings.GlobalAnalyze.AveragerOn)
          changedSettings.Add(checkBoxAveragingOn.Name);
        if (propAnalyzeRecording.AveragePostHBInterval != control.Settings.GlobalAnalyzeRecording.AveragePostHBInterval)
          changedSettings.Add(upDownAveragerPostInterval.Name);
        if (propAnalyzeRecording.AveragePreHBInterval != control.Settings.GlobalAnalyzeRecording.AveragePreHBInterval)
          changedSettings.Add(upDownAveragerPreInterval.Name);
        if (propAnalyzeRecording.DetectDeadTime != control.Settings.GlobalAnalyzeRecording.DetectDeadTime)
          changedSettings.Add(comboBoxDetectionDeadTime.Name);
        if (propAnalyzeRecording.DetectFixedThreshold != control.Settings.GlobalAnalyzeRecording.DetectFixedThreshold)
          changedSettings.Add(comboBoxFixedThreshold.Name);
        if (propAnalyzeRecording.DetectMaxRiseTime != control.Settings.GlobalAnalyzeRecording.DetectMaxRiseTime)
          changedSettings.Add(comboBoxMaxRiseTime.Name);
        if (propAnalyzeRecording.DetectMinRiseTime != control.Settings.GlobalAnalyzeRecording.DetectMinRiseTime)
          changedSettings.Add(comboBoxMinRiseTime.Name);
        if (propAnalyzeRecording.DetectSearchInterval != control.Settings.GlobalAnalyzeRecording.DetectSearchInterval)
          changedSettings.Add(comboBoxMinMaxSearch.Name);
        if (propAnalyzeRecording.DetectStdDevFactor != control.Settings.GlobalAnalyzeRecording.DetectStdDevFactor)
          changedSettings.Add(comboBoxStdDev.Name);
        if (propAnalyzeRecording.HBDetectMode != control.Settings.GlobalAnalyzeRecording.HBDetectMode)
        {
          changedSettings.Add(radioButtonFixedAmplitude.Name);
          changedSettings.Add(radioButtonSignalDependent.Name);
        }
        if (propAnalyzeRecording.HBMinMaxMode != control.Settings.GlobalAnalyzeRecording.HBMinMaxMode)
          changedSettings.Add(comboBoxMinMaxType.Name);
        if (propAnalyzeRecording.HBTimeStampType != control.Settings.GlobalAnalyzeRecording.HBTimeStampType)
          changedSettings.Add(comboBoxTimeStampType.Name);
        if (propAnalyzeRecording.MinimumClusterChannels != control.Settings.GlobalAnalyzeRecording.MinimumClusterChannels)
          changedSettings.Add(upDown2DMinClusterChannels.Name);
        if (propAnalyzeRecording.PropagationTimeMax != control.Settings.GlobalAnalyzeRecording.PropagationTimeMax)
          changedSettings.Add(upDown2DPropagationTime.Name);
      }

      // Every control is repainted, so a value that matches again goes back to the window colour.
      checkBoxAveragingOn.BackColor = changedSettings.Contains(checkBoxAveragingOn.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      upDownAveragerPostInterval.BackColor = changedSettings.Contains(upDownAveragerPostInterval.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      upDownAveragerPreInterval.BackColor = changedSettings.Contains(upDownAveragerPreInterval.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      comboBoxDetectionDeadTime.BackColor = changedSettings.Contains(comboBoxDetectionDeadTime.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      comboBoxFixedThreshold.BackColor = changedSettings.Contains(comboBoxFixedThreshold.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      comboBoxMaxRiseTime.BackColor = changedSettings.Contains(comboBoxMaxRiseTime.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      comboBoxMinRiseTime.BackColor = changedSettings.Contains(comboBoxMinRiseTime.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      comboBoxMinMaxSearch.BackColor = changedSettings.Contains(comboBoxMinMaxSearch.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      comboBoxStdDev.BackColor = changedSettings.Contains(comboBoxStdDev.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      radioButtonFixedAmplitude.BackColor = changedSettings.Contains(radioButtonFixedAmplitude.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      radioButtonSignalDependent.BackColor = changedSettings.Contains(radioButtonSignalDependent.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      comboBoxMinMaxType.BackColor = changedSettings.Contains(comboBoxMinMaxType.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      comboBoxTimeStampType.BackColor = changedSettings.Contains(comboBoxTimeStampType.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      upDown2DMinClusterChannels.BackColor = changedSettings.Contains(upDown2DMinClusterChannels.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
      upDown2DPropagationTime.BackColor = changedSettings.Contains(upDown2DPropagationTime.Name) ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Window;
    }

    #endregion public Constructors

    #region Subscribe / Unsubscribe

    /// <summary>
    /// Unsubscribe must mirror this list exactly; otherwise the settings objects keep delegates
    /// that call into the closed form. In global mode every array's Analyze is also watched, so
    /// editing one array refreshes the global highlight. Arrays added or removed later are handled
    /// by OnControlEvtAddMEA and OnControlEvtRemoveMEA.
    /// </summary>
    private void Subscribe()
    {
      control.EvtNewRecording += OnControlEvtNewRecording;
      control.EvtStateSwitch += OnControlEvtStateSwitch;
      control.EvtAddMEA += OnControlEvtAddMEA;
      control.EvtRemoveMEA += OnControlEvtRemoveMEA;
      propAnalyze.EvtPropertyChanged += OnThisAnalyzeEvtPropertyChanged;
      propAnalyze.EvtPropertyAnalyzeRecordingChanged += OnThisAnalyzeEvtPropertyAnalyzeRecordingChanged;

      if (isGlobalSettingsDialog == true)
      {
        foreach (KeyValuePair<int, SettingsMEA> kv in control.Settings.MEAs)
        {
          kv.Value.Analyze.EvtPropertyChanged += OnLocalAnalyzeEvtPropertyChanged;
          kv.Value.Analyze.EvtPropertyAnalyzeRecordingChanged += OnLocalAnalyzeEvtPropertyAnalyzeRecordingChanged;
        }
      }
    }

    /// <summary>
    /// Called before every Close in this class. It detaches from the same objects Subscribe used,
    /// plus any arrays still in the dictionary, which includes those added later.
    /// </summary>
    private void Unsubscribe()
    {
      control.EvtNewRecording -= OnControlEvtNewRecording;
      control.EvtStateSwitch -= OnControlEvtStateSwitch;
      control.EvtAddMEA -= OnControlEvtAddMEA;
      control.EvtRemoveMEA -= OnControlEvtRemoveMEA;
      propAnalyze.EvtPropertyChanged -= OnThisAnalyzeEvtPropertyChanged;
      propAnalyze.EvtPropertyAnalyzeRecordingChanged -= OnThisAnalyzeEvtPropertyAnalyzeRecordingChanged;

      if (isGlobalSettingsDialog == true)
      {
        foreach (KeyValuePair<int, SettingsMEA> kv in control.Settings.MEAs)
        {
          kv.Value.Analyze.EvtPropertyChanged -= OnLocalAnalyzeEvtPropertyChanged;
          kv.Value.Analyze.EvtPropertyAnalyzeRecordingChanged -= OnLocalAnalyzeEvtPropertyAnalyzeRecordingChanged;
        }
      }
    }

    #endregion

    #region ---- Control events ---

    private void OnControlEvtNewRecording(Control.NewRecordingEventArgs e)
    {
    }

    /// <summary>
    /// Event handler. Called by Control for event Control.EvtStateSwitch.
    /// </summary>
    private void OnControlEvtStateSwitch(Control.StateSwitchEventArgs e)
    {
      // Control may raise this on another thread, so the call is re-sent to the UI thread and the
      // original call returns.
      if (InvokeRequired == true)
      {
        Invoke(new Delegate_OnControl_EvtStateSwitch(OnControlEvtStateSwitch), e);
        return;
      }

      // Only the experiment's Starting and Finished states change the lock; Running and StandBy
      // keep whatever Starting set.
      if (e.Task == enTask.Experiment)
      {
        if (e.TaskState == enTaskState.Starting)
        {
          Enable(false);
        }
        else if (e.TaskState == enTaskState.Running)
        {
        }
        else if (e.TaskState == enTaskState.StandBy)
        {
        }
        else if (e.TaskState == enTaskState.Finished)
        {
          Enable(true);
        }
      }
      else if (e.Task == enTask.FileOffline)
      {
        if (e.TaskState == enTaskState.Starting)
        {
          // propAnalyzeRecording is replaced before the controls are refreshed. Each assignment
          // below that changes a selection calls OnSettingsChanged, which must check against and
          // write to the new recording. Otherwise the old recording would be overwritten and its
          // limits used.
          propAnalyzeRecording = propAnalyze.GetRecording(control.CurrentRecordingID);
          comboBoxMinRiseTime.SelectedIndex = comboBoxMinRiseTime.FindStringExact(propAnalyzeRecording.DetectMinRiseTimeAS);
          comboBoxMaxRiseTime.SelectedIndex = comboBoxMaxRiseTime.FindStringExact(propAnalyzeRecording.DetectMaxRiseTimeAS);
          comboBoxFixedThreshold.SelectedIndex = comboBoxFixedThreshold.FindStringExact(propAnalyzeRecording.DetectFixedThresholdAS);
          comboBoxStdDev.SelectedIndex = comboBoxStdDev.FindStringExact(propAnalyzeRecording.DetectStdDevFactorAS);
          comboBoxDetectionDeadTime.SelectedIndex = comboBoxDetectionDeadTime.FindStringExact(propAnalyzeRecording.DetectDeadTimeAS);
          // The radio pair and the enabled threshold combo follow the same rule as in Initialize.
          if (propAnalyze.GetRecording(control.CurrentRecordingID).HBDetectMode == enHBDetectMode.FixedAmplitude)
          {
            radioButtonFixedAmplitude.Checked = true;
            radioButtonSignalDependent.Checked = false;
            comboBoxFixedThreshold.Enabled = true;
            comboBoxStdDev.Enabled = false;
          }
          else
          {
            radioButtonFixedAmplitude.Checked = false;
            radioButtonSignalDependent.Checked = true;
            comboBoxFixedThreshold.Enabled = false;
            comboBoxStdDev.Enabled = true;
          }
          comboBoxMinMaxSearch.SelectedIndex = comboBoxMinMaxSearch.FindStringExact(propAnalyzeRecording.DetectSearchIntervalAS);
          comboBoxTimeStampType.SelectedIndex = comboBoxTimeStampType.Items.IndexOf(propAnalyzeRecording.HBTimeStampType);
          comboBoxMinMaxType.SelectedIndex = comboBoxMinMaxType.Items.IndexOf(propAnalyzeRecording.HBMinMaxMode);
          upDown2DPropagationTime.Value = (long)(propAnalyzeRecording.PropagationTimeMax * 1e-3);
          // As in Initialize, this value is clamped to the maximum.
          upDown2DMinClusterChannels.Value = Math.Min(propAnalyzeRecording.MinimumClusterChannels, upDown2DMinClusterChannels.Maximum);

          checkBoxAveragingOn.Checked = propAnalyze.AveragerOn;
          upDownAveragerPostInterval.Value = (long)(propAnalyzeRecording.AveragePostHBInterval * 1e-3);
          upDownAveragerPreInterval.Value = (long)(propAnalyzeRecording.AveragePreHBInterval * 1e-3);

        }
      }
    }

    /// <summary>
    /// This function is called, if a mea is added.
    /// Event handler. Called by Control for event Control.EvtAddMEA.
    /// </summary>
    private void OnControlEvtAddMEA(Control.MEAEventArgs e)
    {
      // Same UI-thread hand-off as the state switch handler.
      if (InvokeRequired == true)
      {
        Invoke(new Delegate_OnControl_EvtAddMEA(OnControlEvtAddMEA), e);
        return;
      }

      // Only global mode watches every array. A new array is subscribed so that the highlight
      // follows its edits, and it is included in the comparison at once.
      if (isGlobalSettingsDialog)
      {
        e.CtrlMEA.Settings.Analyze.EvtPropertyChanged += OnLocalAnalyzeEvtPropertyChanged;
        e.CtrlMEA.Settings.Analyze.EvtPropertyAnalyzeRecordingChanged += OnLocalAnalyzeEvtPropertyAnalyzeRecordingChanged;
        SetBackColors();
      }
    }

    /// <summary>
    /// This function is called, if a mea is removed.
    /// Event handler. Called by Control for event Control.EvtRemoveMEA.
    /// </summary>
    private void OnControlEvtRemoveMEA(Control.MEAEventArgs e)
    {
      if (InvokeRequired == true)
      {
        Invoke(new Delegate_OnControl_EvtRemoveMEA(OnControlEvtRemoveMEA), e);
        return;
      }

      if (isGlobalSettingsDialog)
      {
        // The removed array is unsubscribed and the highlight recomputed. In per-array mode the
        // dialog closes only when its own array is removed, and it unsubscribes before closing.
        e.CtrlMEA.Settings.Analyze.EvtPropertyChanged -= OnLocalAnalyzeEvtPropertyChanged;
        e.CtrlMEA.Settings.Analyze.EvtPropertyAnalyzeRecordingChanged -= OnLocalAnalyzeEvtPropertyAnalyzeRecordingChanged;
        SetBackColors();
      }
      else
      {
        if (e.CtrlMEA.MEAID == meaID)
        {
          Unsubscribe();
          Close();  // implies Dispose()

        }
      }
    }

    #endregion ---- Control events

    #region Events of this Analyze

    /// <summary>
    /// Raised by propAnalyze, which may also happen as a result of this dialog's own edits. In
    /// per-array mode an AveragerOn change is mirrored into the checkbox, and the interval inputs
    /// are enabled to match. Both modes recompute the highlight.
    /// </summary>
    private void OnThisAnalyzeEvtPropertyChanged(object sender)
    {
      if (InvokeRequired == true)
      {
        Invoke(new Delegate_OnAnalyze_EvtPropertyChanged(OnThisAnalyzeEvtPropertyChanged), sender);
        return;
      }

      if (!isGlobalSettingsDialog)
      {
        if (((PropertyAnalyze)sender).LastChangedValue == PropertyAnalyze.enValue.AveragerOn)
        {
          checkBoxAveragingOn.Checked = ((PropertyAnalyze)sender).AveragerOn;
          upDownAveragerPreInterval.Enabled = propAnalyze.AveragerOn;
          upDownAveragerPostInterval.Enabled = propAnalyze.AveragerOn;
        }
      }
      SetBackColors();
    }

    /// <summary>
    /// In per-array mode the single value named by ChangedValue is copied from
    /// e.PropertyAnalyzeRecording into its control, using the same ms scaling as Initialize. Global
    /// mode only recomputes the highlight.
    /// </summary>
    private void OnThisAnalyzeEvtPropertyAnalyzeRecordingChanged(object sender, PropertyAnalyze.PropertyAnalyzeRecordingChangedEventArgs e)
    {
      if (InvokeRequired == true)
      {
        Invoke(new Delegate_OnAnalyze_EvtPropertyAnalyzeRecordingChanged(OnThisAnalyzeEvtPropertyAnalyzeRecordingChanged), sender, e);
        return;
      }

      if (!isGlobalSettingsDialog)
      {
        switch (e.ChangedValue)
        {
          case PropertyAnalyzeRecording.enValue.AveragePostHBInterval:
            upDownAveragerPostInterval.Value = (long)(e.PropertyAnalyzeRecording.AveragePostHBInterval * 1e-3);
            break;
          case PropertyAnalyzeRecording.enValue.AveragePreHBInterval:
            upDownAveragerPreInterval.Value = (long)(e.PropertyAnalyzeRecording.AveragePreHBInterval * 1e-3);
            break;
          case PropertyAnalyzeRecording.enValue.DetectMinRiseTime:
            comboBoxMinRiseTime.SelectedIndex = comboBoxMinRiseTime.FindStringExact(e.PropertyAnalyzeRecording.DetectMinRiseTimeAS);
            break;
          case PropertyAnalyzeRecording.enValue.DetectMaxRiseTime:
            comboBoxMaxRiseTime.SelectedIndex = comboBoxMaxRiseTime.FindStringExact(e.PropertyAnalyzeRecording.DetectMaxRiseTimeAS);
            break;
          case PropertyAnalyzeRecording.enValue.DetectFixedThreshold:
            comboBoxFixedThreshold.SelectedIndex = comboBoxFixedThreshold.FindStringExact(e.PropertyAnalyzeRecording.DetectFixedThresholdAS);
            break;
          case PropertyAnalyzeRecording.enValue.DetectStdDevFactor:
            comboBoxStdDev.SelectedIndex = comboBoxStdDev.FindStringExact(e.PropertyAnalyzeRecording.DetectStdDevFactorAS);
            break;
          case PropertyAnalyzeRecording.enValue.DetectDeadTime:
            comboBoxDetectionDeadTime.SelectedIndex = comboBoxDetectionDeadTime.FindStringExact(e.PropertyAnalyzeRecording.DetectDeadTimeAS);
            break;
          case PropertyAnalyzeRecording.enValue.DetectSearchInterval:
            comboBoxMinMaxSearch.SelectedIndex = comboBoxMinMaxSearch.FindStringExact(e.PropertyAnalyzeRecording.DetectSearchIntervalAS);
            break;
          case PropertyAnalyzeRecording.enValue.HBDetectMode:
            // Sets both radios from the mode, but does not switch which threshold combo is
            // enabled.
            radioButtonFixedAmplitude.Checked = e.PropertyAnalyzeRecording.HBDetectMode == enHBDetectMode.FixedAmplitude;
            radioButtonSignalDependent.Checked = e.PropertyAnalyzeRecording.HBDetectMode == enHBDetectMode.StandardDeviation;
            break;
          case PropertyAnalyzeRecording.enValue.HBMinMaxMode:
            // The enum-valued combos are matched by text here: FindStringExact compares against
            // each item's display text, which is the enum member's name. A selection is made only
            // when the ...AS string equals that name.
            comboBoxMinMaxType.SelectedIndex = comboBoxMinMaxType.FindStringExact(e.PropertyAnalyzeRecording.HBMinMaxTypeAS);
            break;
          case PropertyAnalyzeRecording.enValue.HBTimeStampType:
            comboBoxTimeStampType.SelectedIndex = comboBoxTimeStampType.FindStringExact(e.PropertyAnalyzeRecording.HBTimeStampTypeAS);
            break;
          case PropertyAnalyzeRecording.enValue.MinimumClusterChannels:
            upDown2DMinClusterChannels.Value = e.PropertyAnalyzeRecording.MinimumClusterChannels;
            break;
          case PropertyAnalyzeRecording.enValue.PropagationTimeMax:
            upDown2DPropagationTime.Value = (long)(e.PropertyAnalyzeRecording.PropagationTimeMax * 1e-3);
            break;
          default:
            break;
        }
      }
      SetBackColors();
    }

    /// <summary>
    /// Another array's analyze settings changed, and in global mode that can change which values
    /// differ, so only the highlight is recomputed.
    /// </summary>
    private void OnLocalAnalyzeEvtPropertyChanged(object sender)
    {
      if (InvokeRequired == true)
      {
        Invoke(new Delegate_OnLocalAnalyze_EvtPropertyChanged(OnLocalAnalyzeEvtPropertyChanged), sender);
        return;
      }

      SetBackColors();
    }

    /// <summary>
    /// Same as above for a change to a recording of another array.
    /// </summary>
    private void OnLocalAnalyzeEvtPropertyAnalyzeRecordingChanged(object sender, PropertyAnalyze.PropertyAnalyzeRecordingChangedEventArgs e)
    {

      if (InvokeRequired == true)
      {
        Invoke(new Delegate_OnLocalAnalyze_EvtPropertyAnalyzeRecordingChanged(OnLocalAnalyzeEvtPropertyAnalyzeRecordingChanged), sender, e);
        return;
      }

      SetBackColors();
    }
    #endregion Events of this Analyze

    /// <summary>
    /// With enable false every input is locked. With true, only the threshold combo of the checked
    /// detection mode is enabled, and the pre/post interval inputs stay disabled while AveragerOn
    /// is false.
    /// </summary>
    private void Enable(bool enable)
    {

      comboBoxMinRiseTime.Enabled = enable;
      comboBoxMaxRiseTime.Enabled = enable;
      radioButtonFixedAmplitude.Enabled = enable;
      radioButtonSignalDependent.Enabled = enable;

      if (enable == true)
      {
        comboBoxFixedThreshold.Enabled = radioButtonFixedAmplitude.Checked;
        comboBoxStdDev.Enabled = radioButtonSignalDependent.Checked;
      }
      else
      {
        comboBoxFixedThreshold.Enabled = enable;
        comboBoxStdDev.Enabled = enable;
      }

      comboBoxDetectionDeadTime.Enabled = enable;
      comboBoxMinMaxType.Enabled = enable;
      comboBoxMinMaxSearch.Enabled = enable;
      comboBoxTimeStampType.Enabled = enable;
      checkBoxAveragingOn.Enabled = enable;
      if (propAnalyze.AveragerOn == true)
      {
        upDownAveragerPreInterval.Enabled = enable;
        upDownAveragerPostInterval.Enabled = enable;
      }
      else
      {
        upDownAveragerPreInterval.Enabled = false;
        upDownAveragerPostInterval.Enabled = false;
      }
      upDown2DPropagationTime.Enabled = enable;
      upDown2DMinClusterChannels.Enabled = enable;
    }

    /// <summary>
    /// Finds the control that changed by comparing the sender's Name with each field's Name, then
    /// writes the new value into propAnalyzeRecording or propAnalyze. Paired limits are checked
    /// first: search interval below dead time, and min rise time below max rise time. A rejected
    /// choice shows a message and reselects the stored text; that reselection calls this handler
    /// again with a value that passes. Every branch, rejected or not, ends by recomputing the
    /// highlight.
    /// </summary>
    private void OnSettingsChanged(object sender, EventArgs e)
    {
      if (comboBoxMinMaxType.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        propAnalyzeRecording.HBMinMaxMode = (enHBMinMaxMode)((ComboBox)sender).SelectedItem;
      }
      else if (comboBoxTimeStampType.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        propAnalyzeRecording.HBTimeStampType = (enHBTimeStampType)((ComboBox)sender).SelectedItem;
      }
      else if (comboBoxMinMaxSearch.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        // The chosen text is converted with CaldaNor.Convert.Time and compared with the stored
        // DetectDeadTime. For example, if both come to 100, the >= rejects it because the search
        // interval must be strictly shorter.
        if (CaldaNor.Convert.Time(((ComboBox)sender).SelectedItem.ToString()) >= propAnalyzeRecording.DetectDeadTime)
        {
          MessageBox.Show("The Min/Max Search Interval has to be shorter than the Detection Dead Time.");
          comboBoxMinMaxSearch.SelectedIndex = comboBoxMinMaxSearch.FindStringExact(propAnalyzeRecording.DetectSearchIntervalAS);
        }
        else
        {
          propAnalyzeRecording.DetectSearchIntervalAS = ((ComboBox)sender).SelectedItem.ToString();
        }

      }
      else if (radioButtonSignalDependent.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        // Choosing a mode sets both radios and swaps which threshold combo is enabled before
        // storing the mode.
        radioButtonFixedAmplitude.Checked = false;
        radioButtonSignalDependent.Checked = true;
        comboBoxFixedThreshold.Enabled = false;
        comboBoxStdDev.Enabled = true;
        propAnalyzeRecording.HBDetectMode = enHBDetectMode.StandardDeviation;
      }
      else if (radioButtonFixedAmplitude.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        radioButtonFixedAmplitude.Checked = true;
        radioButtonSignalDependent.Checked = false;
        comboBoxFixedThreshold.Enabled = true;
        comboBoxStdDev.Enabled = false;
        propAnalyzeRecording.HBDetectMode = enHBDetectMode.FixedAmplitude;
      }
      else if (comboBoxDetectionDeadTime.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        // The reverse of the search interval check: a dead time equal to or below the stored
        // search interval is rejected.
        if (CaldaNor.Convert.Time(((ComboBox)sender).SelectedItem.ToString()) <= propAnalyzeRecording.DetectSearchInterval)
        {
          MessageBox.Show("The Detection Dead Time has to be longer than the Min/Max Search Interval.");
          comboBoxDetectionDeadTime.SelectedIndex = comboBoxDetectionDeadTime.FindStringExact(propAnalyzeRecording.DetectDeadTimeAS);
        }
        else
        {
          propAnalyzeRecording.DetectDeadTimeAS = ((ComboBox)sender).SelectedItem.ToString();
        }
      }
      else if (comboBoxStdDev.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        propAnalyzeRecording.DetectStdDevFactorAS = ((ComboBox)sender).SelectedItem.ToString();
      }
      else if (comboBoxFixedThreshold.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        propAnalyzeRecording.DetectFixedThresholdAS = ((ComboBox)sender).SelectedItem.ToString();
      }
      else if (comboBoxMinRiseTime.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        // Minimum rise time must be strictly below the stored maximum, and a rejected choice
        // reverts before the message shows.
        if (CaldaNor.Convert.Time(((ComboBox)sender).SelectedItem.ToString()) >= propAnalyzeRecording.DetectMaxRiseTime)
        {
          comboBoxMinRiseTime.SelectedIndex = comboBoxMinRiseTime.FindStringExact(propAnalyzeRecording.DetectMinRiseTimeAS);
          MessageBox.Show("The Minimum Rise Time has to be shorter than the Maximum Rise Time.");
        }
        else
        {
          propAnalyzeRecording.DetectMinRiseTimeAS = ((ComboBox)sender).SelectedItem.ToString();
        }
      }
      else if (comboBoxMaxRiseTime.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        // Maximum rise time must be strictly above the stored minimum.
        if (CaldaNor.Convert.Time(((ComboBox)sender).SelectedItem.ToString()) <= propAnalyzeRecording.DetectMinRiseTime)
        {
          comboBoxMaxRiseTime.SelectedIndex = comboBoxMaxRiseTime.FindStringExact(propAnalyzeRecording.DetectMaxRiseTimeAS);
          MessageBox.Show("The Maximum Rise Time has to be longer than the Minimum Rise Time.");
        }
        else
        {
          propAnalyzeRecording.DetectMaxRiseTimeAS = ((ComboBox)sender).SelectedItem.ToString();
        }
      }
      else if (checkBoxAveragingOn.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        // AveragerOn is stored on propAnalyze. The interval inputs follow it, the same way Enable
        // treats them.
        propAnalyze.AveragerOn = ((CheckBox)sender).Checked;
        upDownAveragerPreInterval.Enabled = propAnalyze.AveragerOn;
        upDownAveragerPostInterval.Enabled = propAnalyze.AveragerOn;
      }
      else if (upDownAveragerPreInterval.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        // Converts the whole-ms control value back to the stored scale; for example, 150 is stored
        // as 150000.
        propAnalyzeRecording.AveragePreHBInterval = (long)((NumericUpDownUnit)sender).Value * 1000L;
      }
      else if (upDownAveragerPostInterval.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        propAnalyzeRecording.AveragePostHBInterval = (long)((NumericUpDownUnit)sender).Value * 1000L;
      }
      else if (upDown2DPropagationTime.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        propAnalyzeRecording.PropagationTimeMax = (long)((NumericUpDownUnit)sender).Value * 1000L;
      }
      else if (upDown2DMinClusterChannels.Name == ((System.Windows.Forms.Control)sender).Name)
      {
        // The control's Maximum, set in Initialize, keeps this value within the channel limit
        // worked out there.
        propAnalyzeRecording.MinimumClusterChannels = (int)((NumericUpDown)sender).Value;
      }
      SetBackColors();
    }

    /// <summary>
    /// Events are detached before Close, so Control and the settings objects stop calling into this
    /// form.
    /// </summary>
    private void OnButtonCloseClick(object sender, EventArgs e)
    {
      Unsubscribe();
      Close();
    }

    /// <summary>
    /// Detaches from Control and the settings objects however the form was closed, for example through the window's
    /// close box.
    /// </summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      Unsubscribe();
      base.OnFormClosed(e);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Disposes the designer's component container if it was created, then lets Form release the
    /// rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout with three tabs: detection, averager and 2D. Its limits matter to the code
    /// above. All combos are DropDownList, so only listed text can be chosen. Both radios have
    /// AutoCheck off. Pre HB accepts up to 1000 and Post HB up to 2000, propagation time ranges
    /// from 1 to 200, and min cluster channels ranges from 2 to 60 until Initialize replaces the
    /// maximum.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgAnalyzerSettings));
      this.panel1 = new System.Windows.Forms.Panel();
      this.tabControl = new System.Windows.Forms.TabControl();
      this.tabPageHBDetection = new System.Windows.Forms.TabPage();
      this.comboBoxDetectionDeadTime = new System.Windows.Forms.ComboBox();
      this.label7 = new System.Windows.Forms.Label();
      this.comboBoxMinMaxSearch = new System.Windows.Forms.ComboBox();
      this.comboBoxMinMaxType = new System.Windows.Forms.ComboBox();
      this.label6 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.comboBoxTimeStampType = new System.Windows.Forms.ComboBox();
      this.label4 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.comboBoxStdDev = new System.Windows.Forms.ComboBox();
      this.radioButtonSignalDependent = new System.Windows.Forms.RadioButton();
      this.comboBoxFixedThreshold = new System.Windows.Forms.ComboBox();
      this.radioButtonFixedAmplitude = new System.Windows.Forms.RadioButton();
      this.comboBoxMaxRiseTime = new System.Windows.Forms.ComboBox();
      this.comboBoxMinRiseTime = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.tabPageHBAverager = new System.Windows.Forms.TabPage();
      this.checkBoxAveragingOn = new System.Windows.Forms.CheckBox();
      this.upDownAveragerPostInterval = new CardioPlots.NumericUpDownUnit();
      this.label18 = new System.Windows.Forms.Label();
      this.upDownAveragerPreInterval = new CardioPlots.NumericUpDownUnit();
      this.label17 = new System.Windows.Forms.Label();
      this.tabPage2D = new System.Windows.Forms.TabPage();
      this.upDown2DMinClusterChannels = new System.Windows.Forms.NumericUpDown();
      this.label9 = new System.Windows.Forms.Label();
      this.upDown2DPropagationTime = new CardioPlots.NumericUpDownUnit();
      this.label8 = new System.Windows.Forms.Label();
      this.buttonClose = new System.Windows.Forms.Button();
      this.panel1.SuspendLayout();
      this.tabControl.SuspendLayout();
      this.tabPageHBDetection.SuspendLayout();
      this.tabPageHBAverager.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.upDownAveragerPostInterval)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.upDownAveragerPreInterval)).BeginInit();
      this.tabPage2D.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.upDown2DMinClusterChannels)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.upDown2DPropagationTime)).BeginInit();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.tabControl);
      this.panel1.Location = new System.Drawing.Point(12, 12);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(270, 282);
      this.panel1.TabIndex = 0;
      // 
      // tabControl
      // 
      this.tabControl.Controls.Add(this.tabPageHBDetection);
      this.tabControl.Controls.Add(this.tabPageHBAverager);
      this.tabControl.Controls.Add(this.tabPage2D);
      this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl.Location = new System.Drawing.Point(0, 0);
      this.tabControl.Name = "tabControl";
      this.tabControl.SelectedIndex = 0;
      this.tabControl.Size = new System.Drawing.Size(270, 282);
      this.tabControl.TabIndex = 0;
      // 
      // tabPageHBDetection
      // 
      this.tabPageHBDetection.Controls.Add(this.comboBoxDetectionDeadTime);
      this.tabPageHBDetection.Controls.Add(this.label7);
      this.tabPageHBDetection.Controls.Add(this.comboBoxMinMaxSearch);
      this.tabPageHBDetection.Controls.Add(this.comboBoxMinMaxType);
      this.tabPageHBDetection.Controls.Add(this.label6);
      this.tabPageHBDetection.Controls.Add(this.label5);
      this.tabPageHBDetection.Controls.Add(this.comboBoxTimeStampType);
      this.tabPageHBDetection.Controls.Add(this.label4);
      this.tabPageHBDetection.Controls.Add(this.label2);
      this.tabPageHBDetection.Controls.Add(this.comboBoxStdDev);
      this.tabPageHBDetection.Controls.Add(this.radioButtonSignalDependent);
      this.tabPageHBDetection.Controls.Add(this.comboBoxFixedThreshold);
      this.tabPageHBDetection.Controls.Add(this.radioButtonFixedAmplitude);
      this.tabPageHBDetection.Controls.Add(this.comboBoxMaxRiseTime);
      this.tabPageHBDetection.Controls.Add(this.comboBoxMinRiseTime);
      this.tabPageHBDetection.Controls.Add(this.label3);
      this.tabPageHBDetection.Controls.Add(this.label1);
      this.tabPageHBDetection.Location = new System.Drawing.Point(4, 22);
      this.tabPageHBDetection.Name = "tabPageHBDetection";
      this.tabPageHBDetection.Padding = new System.Windows.Forms.Padding(3);
      this.tabPageHBDetection.Size = new System.Drawing.Size(262, 256);
      this.tabPageHBDetection.TabIndex = 0;
      this.tabPageHBDetection.Text = "HB Detection";
      this.tabPageHBDetection.UseVisualStyleBackColor = true;
      // 
      // comboBoxDetectionDeadTime
      // 
      this.comboBoxDetectionDeadTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxDetectionDeadTime.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.comboBoxDetectionDeadTime.FormattingEnabled = true;
      this.comboBoxDetectionDeadTime.Location = new System.Drawing.Point(134, 143);
      this.comboBoxDetectionDeadTime.Name = "comboBoxDetectionDeadTime";
      this.comboBoxDetectionDeadTime.Size = new System.Drawing.Size(85, 21);
      this.comboBoxDetectionDeadTime.TabIndex = 4;
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(15, 149);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(101, 13);
      this.label7.TabIndex = 14;
      this.label7.Text = "Detection Deadtime";
      // 
      // comboBoxMinMaxSearch
      // 
      this.comboBoxMinMaxSearch.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxMinMaxSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.comboBoxMinMaxSearch.FormattingEnabled = true;
      this.comboBoxMinMaxSearch.Location = new System.Drawing.Point(134, 197);
      this.comboBoxMinMaxSearch.Name = "comboBoxMinMaxSearch";
      this.comboBoxMinMaxSearch.Size = new System.Drawing.Size(85, 21);
      this.comboBoxMinMaxSearch.TabIndex = 6;
      // 
      // comboBoxMinMaxType
      // 
      this.comboBoxMinMaxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxMinMaxType.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.comboBoxMinMaxType.FormattingEnabled = true;
      this.comboBoxMinMaxType.Location = new System.Drawing.Point(134, 170);
      this.comboBoxMinMaxType.Name = "comboBoxMinMaxType";
      this.comboBoxMinMaxType.Size = new System.Drawing.Size(85, 21);
      this.comboBoxMinMaxType.TabIndex = 5;
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(15, 173);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(76, 13);
      this.label6.TabIndex = 13;
      this.label6.Text = "Min/Max Type";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(15, 202);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(86, 13);
      this.label5.TabIndex = 12;
      this.label5.Text = "Min/Max Search";
      // 
      // comboBoxTimeStampType
      // 
      this.comboBoxTimeStampType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxTimeStampType.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.comboBoxTimeStampType.FormattingEnabled = true;
      this.comboBoxTimeStampType.Location = new System.Drawing.Point(134, 224);
      this.comboBoxTimeStampType.Name = "comboBoxTimeStampType";
      this.comboBoxTimeStampType.Size = new System.Drawing.Size(85, 21);
      this.comboBoxTimeStampType.TabIndex = 7;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(15, 228);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(76, 13);
      this.label4.TabIndex = 10;
      this.label4.Text = "HB Timestamp";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(221, 97);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(43, 13);
      this.label2.TabIndex = 9;
      this.label2.Text = "StdDev";
      // 
      // comboBoxStdDev
      // 
      this.comboBoxStdDev.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxStdDev.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.comboBoxStdDev.FormattingEnabled = true;
      this.comboBoxStdDev.Location = new System.Drawing.Point(134, 93);
      this.comboBoxStdDev.Name = "comboBoxStdDev";
      this.comboBoxStdDev.Size = new System.Drawing.Size(85, 21);
      this.comboBoxStdDev.TabIndex = 3;
      // 
      // radioButtonSignalDependent
      // 
      this.radioButtonSignalDependent.AutoCheck = false;
      this.radioButtonSignalDependent.AutoSize = true;
      this.radioButtonSignalDependent.Location = new System.Drawing.Point(15, 96);
      this.radioButtonSignalDependent.Name = "radioButtonSignalDependent";
      this.radioButtonSignalDependent.Size = new System.Drawing.Size(110, 17);
      this.radioButtonSignalDependent.TabIndex = 3;
      this.radioButtonSignalDependent.Text = "Signal Dependent";
      this.radioButtonSignalDependent.UseVisualStyleBackColor = true;
      // 
      // comboBoxFixedThreshold
      // 
      this.comboBoxFixedThreshold.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxFixedThreshold.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.comboBoxFixedThreshold.FormattingEnabled = true;
      this.comboBoxFixedThreshold.Location = new System.Drawing.Point(134, 66);
      this.comboBoxFixedThreshold.Name = "comboBoxFixedThreshold";
      this.comboBoxFixedThreshold.Size = new System.Drawing.Size(85, 21);
      this.comboBoxFixedThreshold.TabIndex = 2;
      // 
      // radioButtonFixedAmplitude
      // 
      this.radioButtonFixedAmplitude.AutoCheck = false;
      this.radioButtonFixedAmplitude.AutoSize = true;
      this.radioButtonFixedAmplitude.Location = new System.Drawing.Point(15, 69);
      this.radioButtonFixedAmplitude.Name = "radioButtonFixedAmplitude";
      this.radioButtonFixedAmplitude.Size = new System.Drawing.Size(99, 17);
      this.radioButtonFixedAmplitude.TabIndex = 2;
      this.radioButtonFixedAmplitude.Text = "Fixed Amplitude";
      this.radioButtonFixedAmplitude.UseVisualStyleBackColor = true;
      // 
      // comboBoxMaxRiseTime
      // 
      this.comboBoxMaxRiseTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxMaxRiseTime.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.comboBoxMaxRiseTime.FormattingEnabled = true;
      this.comboBoxMaxRiseTime.Location = new System.Drawing.Point(134, 39);
      this.comboBoxMaxRiseTime.Name = "comboBoxMaxRiseTime";
      this.comboBoxMaxRiseTime.Size = new System.Drawing.Size(85, 21);
      this.comboBoxMaxRiseTime.TabIndex = 1;
      // 
      // comboBoxMinRiseTime
      // 
      this.comboBoxMinRiseTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxMinRiseTime.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.comboBoxMinRiseTime.FormattingEnabled = true;
      this.comboBoxMinRiseTime.Location = new System.Drawing.Point(134, 12);
      this.comboBoxMinRiseTime.Name = "comboBoxMinRiseTime";
      this.comboBoxMinRiseTime.Size = new System.Drawing.Size(85, 21);
      this.comboBoxMinRiseTime.TabIndex = 0;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(15, 44);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(101, 13);
      this.label3.TabIndex = 2;
      this.label3.Text = "Maximum Rise Time";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(15, 16);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(98, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Minimum Rise Time";
      // 
      // tabPageHBAverager
      // 
      this.tabPageHBAverager.Controls.Add(this.checkBoxAveragingOn);
      this.tabPageHBAverager.Controls.Add(this.upDownAveragerPostInterval);
      this.tabPageHBAverager.Controls.Add(this.label18);
      this.tabPageHBAverager.Controls.Add(this.upDownAveragerPreInterval);
      this.tabPageHBAverager.Controls.Add(this.label17);
      this.tabPageHBAverager.Location = new System.Drawing.Point(4, 22);
      this.tabPageHBAverager.Name = "tabPageHBAverager";
      this.tabPageHBAverager.Padding = new System.Windows.Forms.Padding(3);
      this.tabPageHBAverager.Size = new System.Drawing.Size(262, 256);
      this.tabPageHBAverager.TabIndex = 2;
      this.tabPageHBAverager.Text = "HB Averager";
      this.tabPageHBAverager.UseVisualStyleBackColor = true;
      // 
      // checkBoxAveragingOn
      // 
      this.checkBoxAveragingOn.AutoSize = true;
      this.checkBoxAveragingOn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.checkBoxAveragingOn.Location = new System.Drawing.Point(18, 17);
      this.checkBoxAveragingOn.Name = "checkBoxAveragingOn";
      this.checkBoxAveragingOn.Size = new System.Drawing.Size(37, 17);
      this.checkBoxAveragingOn.TabIndex = 20;
      this.checkBoxAveragingOn.Text = "On";
      this.checkBoxAveragingOn.UseVisualStyleBackColor = true;
      // 
      // upDownAveragerPostInterval
      // 
      this.upDownAveragerPostInterval.Location = new System.Drawing.Point(144, 66);
      this.upDownAveragerPostInterval.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
      this.upDownAveragerPostInterval.Name = "upDownAveragerPostInterval";
      this.upDownAveragerPostInterval.Size = new System.Drawing.Size(85, 20);
      this.upDownAveragerPostInterval.TabIndex = 19;
      this.upDownAveragerPostInterval.Unit = "";
      // 
      // label18
      // 
      this.label18.AutoSize = true;
      this.label18.Location = new System.Drawing.Point(15, 68);
      this.label18.Name = "label18";
      this.label18.Size = new System.Drawing.Size(84, 13);
      this.label18.TabIndex = 18;
      this.label18.Text = "Post HB Interval";
      // 
      // upDownAveragerPreInterval
      // 
      this.upDownAveragerPreInterval.Location = new System.Drawing.Point(144, 40);
      this.upDownAveragerPreInterval.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
      this.upDownAveragerPreInterval.Name = "upDownAveragerPreInterval";
      this.upDownAveragerPreInterval.Size = new System.Drawing.Size(85, 20);
      this.upDownAveragerPreInterval.TabIndex = 17;
      this.upDownAveragerPreInterval.Unit = "";
      // 
      // label17
      // 
      this.label17.AutoSize = true;
      this.label17.Location = new System.Drawing.Point(15, 44);
      this.label17.Name = "label17";
      this.label17.Size = new System.Drawing.Size(79, 13);
      this.label17.TabIndex = 16;
      this.label17.Text = "Pre HB Interval";
      // 
      // tabPage2D
      // 
      this.tabPage2D.Controls.Add(this.upDown2DMinClusterChannels);
      this.tabPage2D.Controls.Add(this.label9);
      this.tabPage2D.Controls.Add(this.upDown2DPropagationTime);
      this.tabPage2D.Controls.Add(this.label8);
      this.tabPage2D.Location = new System.Drawing.Point(4, 22);
      this.tabPage2D.Name = "tabPage2D";
      this.tabPage2D.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage2D.Size = new System.Drawing.Size(262, 256);
      this.tabPage2D.TabIndex = 1;
      this.tabPage2D.Text = "2D";
      this.tabPage2D.UseVisualStyleBackColor = true;
      // 
      // upDown2DMinClusterChannels
      // 
      this.upDown2DMinClusterChannels.Location = new System.Drawing.Point(144, 40);
      this.upDown2DMinClusterChannels.Maximum = new decimal(new int[] { 60, 0, 0, 0 });
      this.upDown2DMinClusterChannels.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
      this.upDown2DMinClusterChannels.Name = "upDown2DMinClusterChannels";
      this.upDown2DMinClusterChannels.Size = new System.Drawing.Size(85, 20);
      this.upDown2DMinClusterChannels.TabIndex = 5;
      this.upDown2DMinClusterChannels.Value = new decimal(new int[] { 2, 0, 0, 0 });
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Location = new System.Drawing.Point(15, 43);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(106, 13);
      this.label9.TabIndex = 4;
      this.label9.Text = "Min Cluster Channels";
      // 
      // upDown2DPropagationTime
      // 
      this.upDown2DPropagationTime.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.upDown2DPropagationTime.Location = new System.Drawing.Point(144, 14);
      this.upDown2DPropagationTime.Maximum = new decimal(new int[] { 200, 0, 0, 0 });
      this.upDown2DPropagationTime.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      this.upDown2DPropagationTime.Name = "upDown2DPropagationTime";
      this.upDown2DPropagationTime.Size = new System.Drawing.Size(85, 20);
      this.upDown2DPropagationTime.TabIndex = 1;
      this.upDown2DPropagationTime.Unit = null;
      this.upDown2DPropagationTime.Value = new decimal(new int[] { 1, 0, 0, 0 });
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(15, 16);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(90, 13);
      this.label8.TabIndex = 0;
      this.label8.Text = "Propagation Time";
      // 
      // buttonClose
      // 
      this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonClose.Location = new System.Drawing.Point(110, 304);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(75, 23);
      this.buttonClose.TabIndex = 1;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      // 
      // DlgAnalyzerSettings
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.ClientSize = new System.Drawing.Size(294, 335);
      this.Controls.Add(this.buttonClose);
      this.Controls.Add(this.panel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DlgAnalyzerSettings";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Analyzer Settings";
      this.panel1.ResumeLayout(false);
      this.tabControl.ResumeLayout(false);
      this.tabPageHBDetection.ResumeLayout(false);
      this.tabPageHBDetection.PerformLayout();
      this.tabPageHBAverager.ResumeLayout(false);
      this.tabPageHBAverager.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.upDownAveragerPostInterval)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.upDownAveragerPreInterval)).EndInit();
      this.tabPage2D.ResumeLayout(false);
      this.tabPage2D.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.upDown2DMinClusterChannels)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.upDown2DPropagationTime)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion
  }
}
