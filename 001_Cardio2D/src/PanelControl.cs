/*
 * Builds a WinForms side panel that holds a column of clickable items: lab book, viability, an
 * experiment slot, stimulate, analyze and start/stop. Each item has a picture, caption and
 * clickable flag for each of its states. The panel subscribes to the shared control object for
 * task state switches, new recordings, recording timestamps, experiment changes and settings
 * resets. Those handlers move onto the UI thread where needed and then change item states and
 * captions. The experiment slot at y=150 is rebuilt as a Basic or Compound item whenever the
 * selected experiment changes. Clicks either send Start, Stop or NextRecording commands to the
 * control object or open dialogs, and a flag keeps each modeless dialog to a single open instance.
 */
using Cardio2D.Properties;
using Branelor.CardioFileIO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Cardio2D
{
  class PanelControl : Panel
  {
    /// <summary>
    /// Basic and Compound share the single experiment slot, so at most one of them is in
    /// controlItems at a time.
    /// </summary>
    public enum enGUIItem { Labbook, Viability, Analyze, Start, Basic, Compound, Stimulate };
    public enum enGUIItemState { Disabled, Enabled, EnabledMouseOver, Running, RunningMouseOver, Information };

    /// <summary>
    /// The order matters. exp2GUIItem must be filled before Initialize, because Initialize calls
    /// SetExperiment, which looks the experiment up there. An experiment value missing from that
    /// map would make the dictionary indexer throw. NoSelection falls back to the Basic item.
    /// </summary>
    public PanelControl(Control control)
    {
      this.control = control;

      this.Subscribe(control);

      exp2GUIItem = new Dictionary<enExperiment, enGUIItem>();
      exp2GUIItem[enExperiment.TemporalRef] = enGUIItem.Basic;
      exp2GUIItem[enExperiment.Series] = enGUIItem.Compound;
      exp2GUIItem[enExperiment.NoSelection] = enGUIItem.Basic;

      Initialize();

      // Lets a device change close a stimulus dialog that no longer matches the connected
      // hardware.
      control.Settings.DataSource.EvtPropertyChanged += OnDataSourceEvtPropertyChanged;
    }

    /// <summary>
    /// This only acts while a stimulus dialog is open and the last change was ProductID or
    /// MEAConnectors. It closes the dialog whose type no longer fits the device: the ExtSTG dialog
    /// if the device now tests as STG2100, otherwise the MEA2100 dialog. Closing raises FormClosed,
    /// and OnDlgStimulateClosed then clears both dialog fields and the open flag.
    /// </summary>
    private void OnDataSourceEvtPropertyChanged(object sender)
    {
      if (dlgStimulateOpen)
      {
        if (control.Settings.DataSource.LastChangedValue == PropertyDataSource.enValue.ProductID ||
          control.Settings.DataSource.LastChangedValue == PropertyDataSource.enValue.MEAConnectors)
        {
          if (dlgStimulusExtSTG != null && DeviceHelper.IsStg2100(control.Settings.DataSource))
          {
            dlgStimulusExtSTG.Close();
          }
          if (dlgStimulusMEA2100 != null && !DeviceHelper.IsStg2100(control.Settings.DataSource))
          {
            dlgStimulusMEA2100.Close();
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds the item dictionary from scratch. The fixed items sit at x=30 with y from 50 to 300
    /// in steps of 50. The gap at y=150 is left for the experiment item that SetExperiment adds.
    /// </summary>
    public void Initialize()
    {
      Dock = DockStyle.Fill;

      BackColor = Color.Orange;
      Padding = new Padding(0);

      controlItems = new Dictionary<enGUIItem, PanelControlItem>();

      // Layout is suspended while several children are added, so the panel lays itself out only
      // once, at ResumeLayout.
      SuspendLayout();

      controlItems[enGUIItem.Viability] = new PanelControlItem(enGUIItem.Viability, new Point(30, 50));
      controlItems[enGUIItem.Labbook] = new PanelControlItem(enGUIItem.Labbook, new Point(30, 100));
      controlItems[enGUIItem.Stimulate] = new PanelControlItem(enGUIItem.Stimulate, new Point(30, 200));
      controlItems[enGUIItem.Analyze] = new PanelControlItem(enGUIItem.Analyze, new Point(30, 250));
      controlItems[enGUIItem.Start] = new PanelControlItem(enGUIItem.Start, new Point(30, 300));

      // Labbook
      controlItems[enGUIItem.Labbook].SetLayout(5, new Size(50, 32), 20);
      controlItems[enGUIItem.Labbook].AddState(enGUIItemState.Disabled, Resources.labbook_disabled, "Lab Book", Color.DarkGray, false);
      controlItems[enGUIItem.Labbook].AddState(enGUIItemState.Enabled, Resources.labbook_enabled, "Lab Book", Color.Black, true);
      controlItems[enGUIItem.Labbook].AddState(enGUIItemState.EnabledMouseOver, Resources.labbook_mouseover, "Settings", Color.White, true);
      controlItems[enGUIItem.Labbook].AddState(enGUIItemState.Running, Resources.labbook_running, "Lab Book", Color.White, false);
      controlItems[enGUIItem.Labbook].SetState(enGUIItemState.Enabled);
      controlItems[enGUIItem.Labbook].EvtMouseEnter += OnEvtMouseEnter;
      controlItems[enGUIItem.Labbook].EvtMouseLeave += OnEvtMouseLeave;
      controlItems[enGUIItem.Labbook].EvtMouseClick += OnLabbookClick;

      // Stimulate
      controlItems[enGUIItem.Stimulate].SetLayout(5, new Size(50, 32), 20);
      controlItems[enGUIItem.Stimulate].AddState(enGUIItemState.Disabled, Resources.stimulation_disabled, "Stimulate", Color.DarkGray, false);
      controlItems[enGUIItem.Stimulate].AddState(enGUIItemState.Enabled, Resources.stimulation_enabled, "Stimulate", Color.Black, true);
      controlItems[enGUIItem.Stimulate].AddState(enGUIItemState.EnabledMouseOver, Resources.stimulation_mouseover, "Settings", Color.White, true);
      controlItems[enGUIItem.Stimulate].AddState(enGUIItemState.Running, Resources.stimulation_running, "Stimulating", Color.White, false);
      controlItems[enGUIItem.Stimulate].AddState(enGUIItemState.RunningMouseOver, Resources.stimulation_running, "Settings", Color.White, true);
      // In the simulation configuration the Stimulate item starts Disabled. In every other
      // configuration it starts Enabled.
      if (!control.Configuration.Simulate)
      {
        controlItems[enGUIItem.Stimulate].SetState(enGUIItemState.Enabled);
      }
      else
      {
        controlItems[enGUIItem.Stimulate].SetState(enGUIItemState.Disabled);
      }
      controlItems[enGUIItem.Stimulate].EvtMouseEnter += OnEvtMouseEnter;
      controlItems[enGUIItem.Stimulate].EvtMouseLeave += OnEvtMouseLeave;
      controlItems[enGUIItem.Stimulate].EvtMouseClick += OnStimulateClick;

      // Analyze
      controlItems[enGUIItem.Analyze].SetLayout(5, new Size(50, 32), 20);
      controlItems[enGUIItem.Analyze].AddState(enGUIItemState.Disabled, Resources.analyze_disabled, "Analyze", Color.DarkGray, false);
      controlItems[enGUIItem.Analyze].AddState(enGUIItemState.Enabled, Resources.analyze_enabled, "Analyze", Color.Black, true);
      controlItems[enGUIItem.Analyze].AddState(enGUIItemState.EnabledMouseOver, Resources.analyze_mouseover, "Settings", Color.White, true);
      controlItems[enGUIItem.Analyze].AddState(enGUIItemState.Running, Resources.analyze_running, "Analyzing", Color.White, false);
      controlItems[enGUIItem.Analyze].SetState(enGUIItemState.Enabled);
      controlItems[enGUIItem.Analyze].EvtMouseEnter += OnEvtMouseEnter;
      controlItems[enGUIItem.Analyze].EvtMouseLeave += OnEvtMouseLeave;
      controlItems[enGUIItem.Analyze].EvtMouseClick += OnAnalyzeClick;

      // Viability
      controlItems[enGUIItem.Viability].SetLayout(5, new Size(50, 32), 20);
      controlItems[enGUIItem.Viability].AddState(enGUIItemState.Disabled, Resources.viability_disabled, "Viability", Color.DarkGray, false);
      controlItems[enGUIItem.Viability].AddState(enGUIItemState.Enabled, Resources.viability_enabled, "Viability", Color.Black, true);
      controlItems[enGUIItem.Viability].AddState(enGUIItemState.EnabledMouseOver, Resources.viability_mouseover, "Start", Color.White, true);
      // While running, the Viability item shows the stop picture and stays clickable, so a click
      // sends Stop through OnViablitiyClick.
      controlItems[enGUIItem.Viability].AddState(enGUIItemState.Running, Resources.stop_enabled, "Running", Color.White, true);
      controlItems[enGUIItem.Viability].AddState(enGUIItemState.RunningMouseOver, Resources.stop_mouseover, "Stop", Color.White, true);
      controlItems[enGUIItem.Viability].SetState(enGUIItemState.Enabled);
      controlItems[enGUIItem.Viability].EvtMouseEnter += OnEvtMouseEnter;
      controlItems[enGUIItem.Viability].EvtMouseLeave += OnEvtMouseLeave;
      controlItems[enGUIItem.Viability].EvtMouseClick += OnViablitiyClick;

      // Start
      controlItems[enGUIItem.Start].SetLayout(5, new Size(50, 32), 20);
      controlItems[enGUIItem.Start].AddState(enGUIItemState.Disabled, Resources.start_disabled, "Start", Color.DarkGray, false);
      controlItems[enGUIItem.Start].AddState(enGUIItemState.Enabled, Resources.start_enabled, "Start", Color.Black, true);
      controlItems[enGUIItem.Start].AddState(enGUIItemState.EnabledMouseOver, Resources.start_mouseover, "Start", Color.White, true);
      // The running states of Start use the stop pictures and stay clickable, which matches
      // OnStartStopClick sending Stop in those task states.
      controlItems[enGUIItem.Start].AddState(enGUIItemState.Running, Resources.stop_enabled, "Stop", Color.Black, true);
      controlItems[enGUIItem.Start].AddState(enGUIItemState.RunningMouseOver, Resources.stop_mouseover, "Stop", Color.White, true);
      controlItems[enGUIItem.Start].SetState(enGUIItemState.Enabled);
      controlItems[enGUIItem.Start].EvtMouseEnter += OnEvtMouseEnter;
      controlItems[enGUIItem.Start].EvtMouseLeave += OnEvtMouseLeave;
      controlItems[enGUIItem.Start].EvtMouseClick += OnStartStopClick;

      Controls.Add(controlItems[enGUIItem.Labbook]);
      Controls.Add(controlItems[enGUIItem.Stimulate]);
      Controls.Add(controlItems[enGUIItem.Analyze]);
      Controls.Add(controlItems[enGUIItem.Viability]);
      Controls.Add(controlItems[enGUIItem.Start]);

      // On this first call the old key is the field default, Basic, but controlItems was just
      // recreated empty, so nothing is removed.
      SetExperiment(control.Settings.Experiment.Experiment);

      // Replays the current task states through the normal handler, so the items match states that
      // were set before this panel existed. Experiment goes first. If Viability is running, its
      // handler then disables the experiment item after the experiment branch has set it.
      OnEvtStateSwitch(new Control.StateSwitchEventArgs(0, enTask.Experiment, control.GetTaskState(enTask.Experiment)));
      OnEvtStateSwitch(new Control.StateSwitchEventArgs(0, enTask.Viability, control.GetTaskState(enTask.Viability)));

      ResumeLayout();
    }

    /// <summary>
    /// Swaps the experiment slot. It disposes and removes the previous item, then creates and adds
    /// a fresh one at (30,150). For example, going from TemporalRef to Series removes Basic and
    /// builds Compound. Going from TemporalRef to NoSelection maps Basic to Basic, so the Basic
    /// item is rebuilt. Either way the new item starts Enabled with its default captions, whatever
    /// the current task state is.
    /// </summary>
    private void SetExperiment(enExperiment exp)
    {
      enGUIItem old = experimentGUIItem;
      experimentGUIItem = exp2GUIItem[exp];

      // The old item is disposed as well as removed from Controls, because it is replaced and
      // never reused.
      if (controlItems.ContainsKey(old))
      {
        Controls.Remove(controlItems[old]);
        controlItems[old].Dispose();
        controlItems.Remove(old);
      }

      controlItems[experimentGUIItem] = new PanelControlItem(experimentGUIItem, new Point(30, 150));

      if (experimentGUIItem == enGUIItem.Basic)
      {
        controlItems[experimentGUIItem].SetLayout(5, new Size(50, 32), 20);
        controlItems[experimentGUIItem].AddState(enGUIItemState.Disabled, Resources.manual_disabled, "Basic", Color.DarkGray, false);
        controlItems[experimentGUIItem].AddState(enGUIItemState.EnabledMouseOver, Resources.manual_mouseover, "Settings", Color.White, true);
        controlItems[experimentGUIItem].AddState(enGUIItemState.Enabled, Resources.manual_enabled, "Basic", Color.Black, true);
        // The running captions set here are placeholders. OnEvtNewRecording and OnEvtStateSwitch
        // overwrite them once recordings start.
        controlItems[experimentGUIItem].AddState(enGUIItemState.Running, Resources.manual_running, "Rec 0", Color.White, false);
        controlItems[experimentGUIItem].AddState(enGUIItemState.RunningMouseOver, Resources.manual_running, "Rec 0", Color.White, true);
        controlItems[experimentGUIItem].SetState(enGUIItemState.Enabled);
        controlItems[experimentGUIItem].EvtMouseEnter += OnEvtMouseEnter;
        controlItems[experimentGUIItem].EvtMouseLeave += OnEvtMouseLeave;
        controlItems[experimentGUIItem].EvtMouseClick += OnManualClick;
      }
      else if (experimentGUIItem == enGUIItem.Compound)
      {
        controlItems[experimentGUIItem].SetLayout(5, new Size(50, 32), 20);
        controlItems[experimentGUIItem].AddState(enGUIItemState.Disabled, Resources.series_disabled, "Compound", Color.DarkGray, false);
        controlItems[experimentGUIItem].AddState(enGUIItemState.EnabledMouseOver, Resources.series_mouseover, "Settings", Color.White, true);
        controlItems[experimentGUIItem].AddState(enGUIItemState.Enabled, Resources.series_enabled, "Compound", Color.Black, true);
        controlItems[experimentGUIItem].AddState(enGUIItemState.Running, Resources.series_running, "Compound", Color.White, false);
        controlItems[experimentGUIItem].AddState(enGUIItemState.RunningMouseOver, Resources.series_running, "Compound", Color.White, true);
        controlItems[experimentGUIItem].SetState(enGUIItemState.Enabled);
        controlItems[experimentGUIItem].EvtMouseEnter += OnEvtMouseEnter;
        controlItems[experimentGUIItem].EvtMouseLeave += OnEvtMouseLeave;
        controlItems[experimentGUIItem].EvtMouseClick += OnPerfuseClick;
      }

      Controls.Add(controlItems[experimentGUIItem]);
    }

    /// <summary>
    /// Items tied to the experiment (Start, Basic, Compound) fall back to Enabled or Running
    /// depending on the Experiment task. The Viability item does the same using the Viability task.
    /// If neither check matches, for example while a task is disabled, the item keeps its current
    /// state. Every other item simply returns to Enabled.
    /// </summary>
    private void OnEvtMouseLeave(object sender, PanelControlItem.MouseLeaveEventArgs e)
    {
      enGUIItem item = ((PanelControlItem)sender).GUIItem;

      if (item == enGUIItem.Start || item == enGUIItem.Basic || item == enGUIItem.Compound)
      {
        if (enTaskState.Enabled == control.GetTaskState(enTask.Experiment))
        {
          controlItems[item].SetState(enGUIItemState.Enabled);
        }
        else if (control.IsTaskRunning(enTask.Experiment))
        {
          controlItems[item].SetState(enGUIItemState.Running);
        }
      }
      else if (item == enGUIItem.Viability)
      {
        if (enTaskState.Enabled == control.GetTaskState(enTask.Viability))
        {
          controlItems[item].SetState(enGUIItemState.Enabled);
        }
        else if (control.IsTaskRunning(enTask.Viability))
        {
          controlItems[item].SetState(enGUIItemState.Running);
        }
      }
      else
      {
        controlItems[item].SetState(enGUIItemState.Enabled);
      }
    }

    /// <summary>
    /// Mirrors OnEvtMouseLeave, choosing the hover variant of the state instead: EnabledMouseOver
    /// when the task is enabled, RunningMouseOver when it is running. Other task states leave the
    /// item unchanged.
    /// </summary>
    private void OnEvtMouseEnter(object sender, PanelControlItem.MouseEnterEventArgs e)
    {
      enGUIItem item = ((PanelControlItem)sender).GUIItem;

      if (item == enGUIItem.Start || item == enGUIItem.Basic || item == enGUIItem.Compound)
      {
        if (enTaskState.Enabled == control.GetTaskState(enTask.Experiment))
        {
          controlItems[item].SetState(enGUIItemState.EnabledMouseOver);
        }
        else if (control.IsTaskRunning(enTask.Experiment))
        {
          controlItems[item].SetState(enGUIItemState.RunningMouseOver);
        }
      }
      else if (item == enGUIItem.Viability)
      {
        if (enTaskState.Enabled == control.GetTaskState(enTask.Viability))
        {
          controlItems[item].SetState(enGUIItemState.EnabledMouseOver);
        }
        else if (control.IsTaskRunning(enTask.Viability))
        {
          controlItems[item].SetState(enGUIItemState.RunningMouseOver);
        }
      }
      else
      {
        controlItems[item].SetState(enGUIItemState.EnabledMouseOver);
      }
    }

    /// <summary>
    /// Takes the control instance as a parameter, but the lambda below reads the same object
    /// through its captured parameter.
    /// </summary>
    private void Subscribe(Control control)
    {
      control.DataSource.EvtTimeStamp += OnDataSourceEvtTimeStamp;
      control.EvtStateSwitch += OnEvtStateSwitch;
      control.EvtNewRecording += OnEvtNewRecording;
      // A reset rebuilds the experiment slot from whatever experiment the settings now hold.
      control.Settings.Experiment.EvtExperiment += OnEvtExperiment;
      // a template is read with the experiment's notifications off
      control.Settings.EvtReset += sender => SetExperiment(control.Settings.Experiment.Experiment);
    }

    /// <summary>
    /// Sends the state and caption to the item's Update. The colour passed on is always white. Like
    /// SetItemState, this needs the item to be present in controlItems, or the dictionary lookup
    /// throws.
    /// </summary>
    private void UpdateItemText(enGUIItem item, enGUIItemState itemState, string text, Color textColor)
    {
      controlItems[item].Update(itemState, text, Color.White);
    }

    private void SetItemState(enGUIItem item, enGUIItemState itemState)
    {
      controlItems[item].SetState(itemState);
    }

    #region EventHandler

    delegate void DelegateOnDataSourceEvtTimeStamp(DataSource.TimeStampEventArgs e);
    /// <summary>
    /// The modulo filter runs before the thread check, so only timestamps that are exact multiples
    /// of 1,000,000 are marshalled to the UI thread.
    /// </summary>
    private void OnDataSourceEvtTimeStamp(DataSource.TimeStampEventArgs e)
    {
      if ((e.TimeStampRecording % 1000000) == 0)
      {
        if (this.InvokeRequired)
        {
          // Invoke blocks the raising thread until the UI thread has run this handler, then
          // returns so the body does not run twice.
          Invoke(new DelegateOnDataSourceEvtTimeStamp(OnDataSourceEvtTimeStamp), new object[] { e });
          return;
        }

        // A DateTime tick is 100 ns, so multiplying by 10 treats the timestamp as microseconds,
        // and the filter above gives one update per second. For example, 3,723,000,000 becomes
        // 37,230,000,000 ticks, which is 3723 s and shows as "01:02:03". Because the format is HH,
        // the display wraps after 24 hours.
        var dateTime = new DateTime(e.TimeStampRecording * 10);

        // Viability takes precedence. The Start caption is only updated when viability is not
        // running.
        if (control.IsTaskRunning(enTask.Viability))
        {
          string text = "Running " + dateTime.ToString("HH:mm:ss");
          UpdateItemText(enGUIItem.Viability, enGUIItemState.Running, text, Color.White);
        }
        else if (control.IsTaskRunning(enTask.Experiment))
        {
          string text = "Running " + dateTime.ToString("HH:mm:ss");

          if (enTaskState.StandBy == control.GetTaskState(enTask.Experiment))
          {
            text = "Standby " + dateTime.ToString("HH:mm:ss");
          }

          UpdateItemText(enGUIItem.Start, enGUIItemState.Running, text, Color.White);
        }
      }
    }

    delegate void DelegateOnEvtNewRecording(Control.NewRecordingEventArgs e);
    /// <summary>
    /// Only acts while the experiment task is running. Basic shows the recording ID from the event.
    /// Compound shows the dose from the event, or "Standby" if the experiment task is in StandBy.
    /// </summary>
    private void OnEvtNewRecording(Control.NewRecordingEventArgs e)
    {
      if (this.InvokeRequired)
      {
        Invoke(new DelegateOnEvtNewRecording(OnEvtNewRecording), new object[] { e });
        return;
      }

      if (control.IsTaskRunning(enTask.Experiment))
      {
        int recordingId = e.RecordingID;

        if (experimentGUIItem == enGUIItem.Basic)
        {
          string text = "Recording " + recordingId.ToString();
          UpdateItemText(experimentGUIItem, enGUIItemState.Running, text, Color.White);
        }

        if (experimentGUIItem == enGUIItem.Compound)
        {
          string text = "Dose " + e.Dose;

          if (enTaskState.StandBy == control.GetTaskState(enTask.Experiment))
          {
            text = "Standby";
          }

          UpdateItemText(experimentGUIItem, enGUIItemState.Running, text, Color.White);
        }
      }
    }

    delegate void DelegateOnEvtStateSwitch(Control.StateSwitchEventArgs e);
    /// <summary>
    /// Marshals to the UI thread first, because state switches can be raised off the UI thread.
    /// Only the Experiment and Viability tasks are handled. Task states not tested below, such as
    /// Starting, leave every item as it is.
    /// </summary>
    private void OnEvtStateSwitch(Control.StateSwitchEventArgs e)
    {
      if (this.InvokeRequired)
      {
        Invoke(new DelegateOnEvtStateSwitch(OnEvtStateSwitch), new object[] { e });
        return;
      }

      #region Experiment

      if (e.Task == enTask.Experiment)
      {
        if (e.TaskState == enTaskState.Running || e.TaskState == enTaskState.StandBy)
        {
          // The caption sent for the experiment item's RunningMouseOver state names how the next
          // recording is triggered. An unlisted trigger value leaves that caption unchanged.
          switch (control.Settings.Experiment.SwitchRecordingTrigger)
          {
            case enSwitchRecordingTrigger.Manual: UpdateItemText(experimentGUIItem, enGUIItemState.RunningMouseOver, "Next Recording", Color.White); break;
            case enSwitchRecordingTrigger.Timer: UpdateItemText(experimentGUIItem, enGUIItemState.RunningMouseOver, "Timer", Color.White); break;
            case enSwitchRecordingTrigger.ExternalTrigger: UpdateItemText(experimentGUIItem, enGUIItemState.RunningMouseOver, "External Trigger", Color.White); break;
          }

          if (e.TaskState == enTaskState.Running)
          {
            UpdateItemText(enGUIItem.Start, enGUIItemState.Running, "Running", Color.White);
          }
          if (e.TaskState == enTaskState.StandBy)
          {
            UpdateItemText(enGUIItem.Start, enGUIItemState.Running, "Standby", Color.White);
          }

          // The Start item is set to Running only after its caption has been updated.
          SetItemState(enGUIItem.Start, enGUIItemState.Running);
        }
        if (e.TaskState == enTaskState.Enabled)
        {
          // Puts back the "Settings" hover caption, which the running branch replaced, before both
          // items return to Enabled.
          UpdateItemText(experimentGUIItem, enGUIItemState.EnabledMouseOver, "Settings", Color.White);

          SetItemState(enGUIItem.Start, enGUIItemState.Enabled);
          SetItemState(experimentGUIItem, enGUIItemState.Enabled);
        }
        if (e.TaskState == enTaskState.Disabled)
        {
          // Only Start is disabled here; the experiment item keeps its current state.
          SetItemState(enGUIItem.Start, enGUIItemState.Disabled);
        }
      }

      #endregion

      #region Viability

      if (e.Task == enTask.Viability)
      {
        if (e.TaskState == enTaskState.Running)
        {
          UpdateItemText(enGUIItem.Viability, enGUIItemState.Running, "Running", Color.White);
          SetItemState(enGUIItem.Viability, enGUIItemState.Running);

          // While viability runs, the experiment item is disabled, and it is enabled again once
          // viability returns to Enabled.
          SetItemState(experimentGUIItem, enGUIItemState.Disabled);
        }
        if (e.TaskState == enTaskState.Enabled)
        {
          SetItemState(enGUIItem.Viability, enGUIItemState.Enabled);

          SetItemState(experimentGUIItem, enGUIItemState.Enabled);
        }
        if (e.TaskState == enTaskState.Disabled)
        {
          SetItemState(enGUIItem.Viability, enGUIItemState.Disabled);
        }
      }

      #endregion
    }

    /// <summary>
    /// Raised when the experiment selection changes; the experiment slot is rebuilt for the new
    /// experiment.
    /// </summary>
    private void OnEvtExperiment(object sender, PropertyExperiment.ExperimentEventArgs e)
    {
      SetExperiment(e.Experiment);
    }

    /// <summary>
    /// The lab book dialog is modal and opens at the cursor, so this handler returns only after the
    /// dialog is closed.
    /// </summary>
    private void OnLabbookClick(object sender, MouseEventArgs e)
    {
      DlgLabbook dlg = new DlgLabbook(control);
      dlg.Location = MousePosition;
      dlg.ShowDialog();
    }

    /// <summary>
    /// Picks the stimulus dialog type from the device. Both dialog types share one open flag, so
    /// while either is open a click brings the stored dialog of the current device type to the
    /// front. The dialog is modeless and owned by the main form. The flag and field are set before
    /// Show.
    /// </summary>
    private void OnStimulateClick(object sender, MouseEventArgs e)
    {
      if (DeviceHelper.IsStg2100(control.Settings.DataSource))
      {
        if (dlgStimulateOpen)
        {
          dlgStimulusMEA2100.BringToFront();
          return;
        }

        var dlg = new DlgStimulusMEA2100(control.StimulationTool.SelectionView);
        dlg.Owner = control.MainForm;
        dlg.Location = MousePosition;
        dlg.FormClosed += OnDlgStimulateClosed;
        dlgStimulateOpen = true;
        dlgStimulusMEA2100 = dlg;
        dlg.Show();
      }
      else
      {
        if (dlgStimulateOpen)
        {
          dlgStimulusExtSTG.BringToFront();
          return;
        }

        var dlg = new DlgStimulusExtSTG(control);
        dlg.Owner = control.MainForm;
        dlg.Location = MousePosition;
        dlg.FormClosed += OnDlgStimulateClosed;
        dlgStimulateOpen = true;
        dlgStimulusExtSTG = dlg;
        dlg.Show();
      }
    }

    /// <summary>
    /// Clears both dialog fields together, because only one of them can be the one that just
    /// closed.
    /// </summary>
    private void OnDlgStimulateClosed(object sender, FormClosedEventArgs e)
    {
      dlgStimulusExtSTG = null;
      dlgStimulusMEA2100 = null;
      dlgStimulateOpen = false;
    }

    /// <summary>
    /// Modeless and limited to one instance by dlgAnalyzerOpen. Clicks while the dialog is open do
    /// nothing.
    /// </summary>
    private void OnAnalyzeClick(object sender, MouseEventArgs e)
    {
      if (!dlgAnalyzerOpen)
      {
        DlgAnalyzerSettings dlg = new DlgAnalyzerSettings(control);

        dlg.Owner = control.MainForm;
        dlg.Location = MousePosition;

        dlg.Show();
        dlg.FormClosed += new FormClosedEventHandler(OnDlgAnalyzeClosed);
        dlgAnalyzerOpen = true;
      }
    }

    private void OnDlgAnalyzeClosed(object sender, FormClosedEventArgs e)
    {
      dlgAnalyzerOpen = false;
    }

    /// <summary>
    /// Enabled starts the viability task and Running stops it. Clicks in any other state are
    /// ignored.
    /// </summary>
    private void OnViablitiyClick(object sender, MouseEventArgs e)
    {
      if (enTaskState.Enabled == control.GetTaskState(enTask.Viability))
      {
        control.Command(enTask.Viability, enCommand.Start);
      }
      else if (enTaskState.Running == control.GetTaskState(enTask.Viability))
      {
        control.Command(enTask.Viability, enCommand.Stop);
      }
    }

    /// <summary>
    /// Stop is also sent while the experiment is Starting or in StandBy, so a start can be
    /// cancelled before it reaches Running.
    /// </summary>
    private void OnStartStopClick(object sender, MouseEventArgs e)
    {
      var taskState = control.GetTaskState(enTask.Experiment);

      if (taskState == enTaskState.Enabled)
      {
        control.Command(enTask.Experiment, enCommand.Start);
      }
      else if (taskState == enTaskState.Starting || taskState == enTaskState.Running || taskState == enTaskState.StandBy)
      {
        control.Command(enTask.Experiment, enCommand.Stop);
      }
    }

    /// <summary>
    /// While running with a manual trigger, a click asks for the next recording. With an apply
    /// phase the click is ignored when CurrentRecordingID is -1, or when the apply phase is
    /// recorded and the ID is even. For example, with RecordApplyPhase set, ID 2 is ignored and ID
    /// 3 advances. With a timer or external trigger, clicks while running do nothing. When not
    /// running, a click opens the modal basic settings dialog.
    /// </summary>
    private void OnManualClick(object sender, MouseEventArgs e)
    {
      if (control.IsTaskRunning(enTask.Experiment))
      {
        if (control.Settings.Experiment.SwitchRecordingTrigger == enSwitchRecordingTrigger.Manual)
        {
          if (control.Settings.Experiment.ExperimentWithApplyPhase)
          {
            if ((control.Settings.Experiment.RecordApplyPhase && (control.CurrentRecordingID % 2 == 0)) || (control.CurrentRecordingID == -1))
            {
              return;
            }
          }
          control.Command(enTask.Experiment, enCommand.NextRecording);
        }
      }
      else
      {
        DlgBasicSettings dlg = new DlgBasicSettings(control);
        dlg.Location = MousePosition;
        dlg.ShowDialog();
      }
    }

    /// <summary>
    /// Like OnManualClick, but it also stops the experiment at the end. recordingCountMax becomes
    /// the last valid recording ID: the recording count for TemporalRef or the series length for
    /// Series, doubled when the apply phase is recorded, then reduced by one. For example, 4 doses
    /// with the apply phase recorded gives 8, so 7.
    /// </summary>
    private void OnPerfuseClick(object sender, MouseEventArgs e)
    {
      if (control.IsTaskRunning(enTask.Experiment))
      {
        if (control.Settings.Experiment.SwitchRecordingTrigger == enSwitchRecordingTrigger.Manual)
        {
          int recordingCountMax = 0;
          if (control.Settings.Experiment.Experiment == enExperiment.TemporalRef)
          {
            recordingCountMax = control.Settings.Experiment.RecordingCount;
          }
          else
          if (control.Settings.Experiment.Experiment == enExperiment.Series)
          {
            recordingCountMax = control.Settings.Experiment.Series.Length;
          }

          if (control.Settings.Experiment.ExperimentWithApplyPhase)
          {
            if (control.Settings.Experiment.RecordApplyPhase)
            {
              recordingCountMax = recordingCountMax * 2;
            }
          }

          recordingCountMax--;

          if (control.Settings.Experiment.ExperimentWithApplyPhase)
          {
            // Uses the same rule as OnManualClick for ignoring clicks, and it is checked before
            // deciding between NextRecording and Stop.
            if ((control.Settings.Experiment.RecordApplyPhase && (control.CurrentRecordingID % 2 == 0)) || (control.CurrentRecordingID == -1))
            {
              return;
            }
          }

          // If the ID is below the last one, the click advances; otherwise it stops. With a
          // maximum of 7, ID 5 advances. If the ID still reads 5 afterwards, 7 == 5+2 under
          // RecordApplyPhase, so the caption changes to "Stop Experiment". A click at ID 7 then
          // sends Stop.
          if (recordingCountMax > control.CurrentRecordingID)
          {
            control.Command(enTask.Experiment, enCommand.NextRecording);
            if (control.Settings.Experiment.Experiment == enExperiment.Series &&
              ((!control.Settings.Experiment.RecordApplyPhase && (recordingCountMax == (control.CurrentRecordingID + 1))) ||
                (control.Settings.Experiment.RecordApplyPhase && (recordingCountMax == (control.CurrentRecordingID + 2)))))
            {
              UpdateItemText(experimentGUIItem, enGUIItemState.RunningMouseOver, "Stop Experiment", Color.White);
            }
          }
          else
          {
            control.Command(enTask.Experiment, enCommand.Stop);
          }
        }
      }
      else
      {
        DlgCompoundSettings dlg = new DlgCompoundSettings(control);
        dlg.Location = MousePosition;
        dlg.ShowDialog();
      }
    }

    #endregion

    /// <summary>
    /// Invalidates the whole panel after a resize so it is fully repainted.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      Invalidate();
    }

    /// <summary>
    /// Shared object that supplies settings, task states, the current recording ID and the Command
    /// entry point used throughout.
    /// </summary>
    private Control control;
    /// <summary>
    /// Holds the five fixed items plus one experiment item, keyed by the current experimentGUIItem.
    /// </summary>
    private Dictionary<enGUIItem, PanelControlItem> controlItems;

    /// <summary>
    /// Maps each experiment to the item shown in the experiment slot, and is filled in the
    /// constructor.
    /// </summary>
    private Dictionary<enExperiment, enGUIItem> exp2GUIItem;
    private bool dlgAnalyzerOpen;
    /// <summary>
    /// Set while either stimulus dialog is open, and cleared only by OnDlgStimulateClosed.
    /// </summary>
    private bool dlgStimulateOpen;
    private DlgStimulusExtSTG dlgStimulusExtSTG;
    private DlgStimulusMEA2100 dlgStimulusMEA2100;
    /// <summary>
    /// Key of the current experiment slot. It starts as Basic, so the first SetExperiment looks for
    /// Basic in an empty dictionary and removes nothing.
    /// </summary>
    private enGUIItem experimentGUIItem = enGUIItem.Basic;
  }
}
