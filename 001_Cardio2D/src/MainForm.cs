/*
 * Builds the main window around one shared Control object and routes the user's menu actions to
 * it. The constructor creates Control, subscribes to its state-switch event and applies the
 * -PowerUser argument. It then builds the control and log panels, fills the designer's split
 * containers and data dock, initializes Control and selects the first selected MEA tab.
 * State-switch events, which may arrive off the UI thread, disable template and experiment menu
 * items while a task runs and detach the data dock during acquisition setup. Menu handlers read
 * and write Control.Settings, load or save templates, open dialogs and run the update check, while
 * closing is refused during an Experiment or Viability task.
 */
using Branelor.CardioFileIO;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace Cardio2D
{
  internal partial class MainForm : Form
    {
        #region Fields
        /// <summary>
        /// Shared with the panels, the dock and every dialog; all settings, task states and
        /// hardware are reached through it.
        /// </summary>
        private Control control;
        /// <summary>
        /// Created inside a try block in the constructor, so a failure there is only reported in a
        /// message box.
        /// </summary>
        private DockData dockData;
        private PanelControl panelControl;
        private PanelLog panelLog;
        /// <summary>
        /// Prevents a second offset-correction window: set when the window is shown and cleared by
        /// its FormClosed handler.
        /// </summary>
        private bool dlgOffsetCorrectionOpen;
        /// <summary>
        /// One menu item per experiment value; InitializeMenu replaces this initial dictionary with
        /// a new one.
        /// </summary>
        private Dictionary<enExperiment, ToolStripMenuItem> menuExperimentItems = new Dictionary<enExperiment, ToolStripMenuItem>();

        /// <summary>
        /// Used with Invoke to re-run the state-switch handler on the UI thread.
        /// </summary>
        private delegate void DelegateOnEvtStateSwitch(Control.StateSwitchEventArgs e);
        #endregion

        #region Constructor
        public MainForm(String[] args)
        {

          

            // Must come before InitializeMenu, which reads Configuration.PowerUser as set by the
            // argument loop below.
            control = new Control(this);
            control.EvtStateSwitch += new Action<Control.StateSwitchEventArgs>(OnControlEvtStateSwitch);
            foreach (String i in args)
            {
                // Exact, case-sensitive match; any other argument is ignored, and repeating it has
                // no further effect.
                if (i == "-PowerUser")
                {
                    control.Configuration.PowerUser = true;
                }
            }

            

            
            // The panels are built here but added only after InitializeComponent, because the
            // split containers do not exist before that call.
            panelControl = new PanelControl(control);
            panelLog = new PanelLog(control);
         

          

           
          




            InitializeComponent();
            // Must follow InitializeComponent because it adds items to MenuExperiment and sets the
            // Configuration item's visibility.
            InitializeMenu();
          

            // Replaces the designer's distance of 301 between the left panes and the data area.
            splitCtrlData.SplitterDistance = 200;
             splitCtrlControlLog.Panel1.Controls.Add(panelControl);
             splitCtrlControlLog.Panel2.Controls.Add(panelLog);
             // Lets the control panel claim more height whenever the left split container is
             // resized.
             splitCtrlControlLog.ClientSizeChanged += OnSplitCtrlControlLogClientSizeChanged;

            try
            {
                dockData = new DockData(control);
                dockData.Dock = DockStyle.Fill;
                splitCtrlData.Panel2.Controls.Add(dockData);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Initialize Docking failed: "+ex.Message);
                throw;
            }
           
            // Runs after the panels and dock are in place; the MEA selection and summary page
            // below read settings after it.
            control.Initialize();
            
            
            // Picks the first MEA in MEAIDs order whose Selected flag is set; if none is set, no
            // tab is selected.
            foreach (int id in control.Settings.MEAs.MEAIDs)
            {
                if (control.Settings.MEAs[id].MEA.Selected)
                {
                    dockData.SelectTab(id);
                    break;
                }
            }
            // The summary page is offered only with more than one MEA and when the settings enable
            // it.
            if (control.Settings.MEAs.MEAIDs.Length>1 && control.Settings.SummaryPage.Enabled)
            {
                dockData.EnableSummaryPage = true;
            }

            // InitializeMenu created an entry for every enum value, so the stored experiment is
            // found as long as it is a defined member.
            this.menuExperimentItems[control.Settings.Experiment.Experiment].CheckState = CheckState.Checked;
            this.Focus();
           
        }
        #endregion

        #region Private methods
        #region Events
        private void OnControlEvtStateSwitch(Control.StateSwitchEventArgs e)
        {
            // Events from other threads are re-dispatched synchronously through Invoke, so menus
            // and docked controls are only touched on the UI thread; the raising thread waits
            // until the handler finishes.
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateOnEvtStateSwitch(this.OnControlEvtStateSwitch), e);
            }
            else
            {
                // DetectCardio and Experiment behave the same: menus are disabled on Starting and
                // enabled again on Finished, and other states leave them unchanged.
                if (e.Task == enTask.DetectCardio)
                {
                    if (e.TaskState == enTaskState.Starting)
                    {
                        EnableMenu(false);
                    }
                    else if (e.TaskState == enTaskState.Finished)
                    {
                        EnableMenu(true);
                    }
                }

                if (e.Task == enTask.Experiment)
                {
                    if (e.TaskState == enTaskState.Starting)
                    {
                        EnableMenu(false);
                    }
                    else if (e.TaskState == enTaskState.Finished)
                    {
                        EnableMenu(true);
                    }
                }
                // While acquisition setup runs, the dock is taken out of the data area; on
                // Finished the tab is chosen again and the dock put back.
                if (e.Task == enTask.DataAcquisitionSetup)
                {
                    if (e.TaskState == enTaskState.Running)
                    {
                        splitCtrlData.Panel2.Controls.Remove(dockData);
                        
                    }
                    else if (e.TaskState == enTaskState.Finished)
                    {
                        // Same rule as in the constructor, since setup may have changed which MEA
                        // is selected.
                        foreach (int id in control.Settings.MEAs.MEAIDs)
                        {
                            if (control.Settings.MEAs[id].MEA.Selected)
                            {
                                dockData.SelectTab(id);
                                break;
                            }
                        }
                        splitCtrlData.Panel2.Controls.Add(dockData);
                        // A template may have changed the experiment.
                        foreach (KeyValuePair<enExperiment, ToolStripMenuItem> pair in menuExperimentItems)
                            pair.Value.CheckState = pair.Key == control.Settings.Experiment.Experiment ? CheckState.Checked : CheckState.Unchecked;
                    }
                }
            }
        }

        #region Size Changed

        /// <summary>
        /// Only ever grows the top pane. Example: preferred height 500, splitter at 426, client
        /// height 973 gives a splitter at 520; a preferred height of 1000 leaves it unchanged.
        /// </summary>
        private void OnSplitCtrlControlLogClientSizeChanged(object sender, EventArgs e)
        {
            if (panelControl.PreferredSize.Height > splitCtrlControlLog.SplitterDistance)
            {
                if (panelControl.PreferredSize.Height < splitCtrlControlLog.ClientSize.Height)
                {
                    // Adds a 20-pixel margin below the control panel's preferred height.
                    splitCtrlControlLog.SplitterDistance = panelControl.PreferredSize.Height + 20;
                }
            }
        }

        #endregion
        #region Menu Events
        /// <summary>
        /// Initialize the menu
        /// </summary>
        private void InitializeMenu()
        {
            menuExperimentItems = new Dictionary<enExperiment, ToolStripMenuItem>();
            // Each item's Name and Text are the enum member's ToString, which
            // MenuExperimentItemClicked parses back into the value.
            foreach (enExperiment x in ((enExperiment[])(Enum.GetValues(typeof(enExperiment)))).Distinct())
            {
                menuExperimentItems[x] = new ToolStripMenuItem();
                menuExperimentItems[x].Name = x.ToString();
                menuExperimentItems[x].Size = new Size(152, 22);
                menuExperimentItems[x].Text = x.ToString();
                menuExperimentItems[x].Checked = true;
                menuExperimentItems[x].CheckState = CheckState.Unchecked;
                menuExperimentItems[x].Click += MenuExperimentItemClicked;
                MenuExperiment.DropDownItems.Add(menuExperimentItems[x]);

             
            }

            // The Configuration dialog can only be reached when the program was started with
            // -PowerUser.
            if (control.Configuration.PowerUser)
            {
                this.menuSettingsConfiguration.Visible = true;
            }
            else
            {
                this.menuSettingsConfiguration.Visible = false;
            }
        }


        /// <summary>
        /// Switches only the template, defaults and experiment items; Exit, Tools, Settings and
        /// Help stay usable.
        /// </summary>
        private void EnableMenu(Boolean enable)
        {
            menuFileOpenTemplate.Enabled = enable;         
            menuFileSaveTemplate.Enabled = enable;
            menuFileRestoreDefaults.Enabled = enable;
            menuFileSaveDefaults.Enabled = enable;
            foreach (KeyValuePair<enExperiment, ToolStripMenuItem> pair in menuExperimentItems)
            {
                pair.Value.Enabled = enable;
            }
      

        }

        private void MenuExperimentItemClicked(object sender, EventArgs e)
        {
            // Recovers the experiment from the item Name set in InitializeMenu; Enum.Parse throws
            // if the name is not a member.
            Branelor.CardioFileIO.enExperiment experiment = (Branelor.CardioFileIO.enExperiment)Enum.Parse(typeof(Branelor.CardioFileIO.enExperiment), ((ToolStripMenuItem)sender).Name);

            // Unchecks every item and then checks the clicked one, so exactly one experiment is
            // marked.
            foreach (KeyValuePair<enExperiment, ToolStripMenuItem> pair in this.menuExperimentItems)
            {                
                pair.Value.CheckState = CheckState.Unchecked;
            }
            menuExperimentItems[experiment].CheckState = CheckState.Checked;
            this.control.Settings.Experiment.Experiment = experiment;
        }

        private void MenuFileExitClicked(object sender, EventArgs e)
        {
            // Application.Exit raises FormClosing, so OnFormClosing can still cancel the exit.
            Application.Exit();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Recording is checked first; while it runs the form never closes and stimulation is
            // not touched.
            if (control.IsTaskRunning(enTask.Experiment) || control.IsTaskRunning(enTask.Viability))
            {
                MessageBox.Show("Cardio2D is recording data.\nStop measurement before programm exit.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                e.Cancel = true;
                return;
            }

            if (control.Settings.StimulateExtStg.Stimulate || control.Settings.Stimulate2100.Stimulate)
            {
                // Yes stops stimulation and disconnects; No closes without stopping or
                // disconnecting; Cancel keeps the window open.
                DialogResult diaResult = MessageBox.Show("Stimulation is still running.\n\nStop STG(s) now?", "", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                if (diaResult == DialogResult.Yes)
                {
                    control.StopStimulation();
                    control.Stimulator2100.Disconnect();
                }
                if (diaResult == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                // Without active stimulation, the stimulator is disconnected before the window
                // closes.
                control.Stimulator2100.Disconnect();
            }
        }

        private void MenuFileSaveDefaultsClicked(object sender, EventArgs e)
        {
            // Overwrites the default template file with the current settings.
            control.Settings.WriteTemplate(control.DefaultTemplateFile);
        }

        private void MenuFileRestoreDefaultsClicked(object sender, EventArgs e)
        {
            control.LoadFromTemplate(control.DefaultTemplateFile, true);
        }

        private void MenuFileOpenTemplateClicked(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = control.TemplatesPath;
            dlg.Filter = "Template files (*.xml)|*.xml";
            dlg.Title = "Open Template";
            
            // The dialog reopens until a file loads successfully or the user cancels it.
            while (dlg.ShowDialog() == DialogResult.OK)
            {
                if (control.LoadFromTemplate(dlg.FileName, false))
                {
                    break;
                }
             }
        }

        private void MenuFileSaveTemplateClicked(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.InitialDirectory = control.TemplatesPath;
            dlg.Filter = "Template files (*.xml)|*.xml";
            dlg.Title = "Save Template";

            
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                control.Settings.WriteTemplate(dlg.FileName);
            }
        }
        private void MenuSettingsConfigurationClick(object sender, EventArgs e)
        {
            DlgConfiguration dlgConfiguration = new DlgConfiguration(control);
            // Settings dialogs open modally at the cursor position.
            dlgConfiguration.Location = Control.MousePosition;
            dlgConfiguration.ShowDialog();
        }

        private void MenuSettingsDataAcquisitionClicked(object sender, EventArgs e)
        {
            DlgDataAcquisitionSettings dlgDataAcquisitionSettings = new DlgDataAcquisitionSettings(control);
            dlgDataAcquisitionSettings.Location = Control.MousePosition;
            dlgDataAcquisitionSettings.ShowDialog();       
        }

        private void MenuSettingsFileLocationsClicked(object sender, EventArgs e)
        {
            DlgLocationSettings dlgLocationSettings = new DlgLocationSettings(control);
            dlgLocationSettings.Location = Control.MousePosition;
            dlgLocationSettings.ShowDialog();
        }

        private void MenuHelpAboutClicked(object sender, EventArgs e)
        {
            DlgAbout dlgAbout = new DlgAbout(control);
            dlgAbout.ShowDialog();    
        }

        private void MenuHelpHelpClicked(object sender, EventArgs e)
        {
            Process.Start("http://www.vendor.example/documents/manuals/Cardio2D_Manual.pdf");
        }

        /// <summary>
        /// An async void handler, so the window stays responsive while StartUpdate is awaited.
        /// </summary>
        private async void MenuHelpUpdatesClicked(object sender, EventArgs e)
        {
            WebUpdateDialog dlg = new WebUpdateDialog();
            dlg.AppProduct = "Cardio2D";
            dlg.Parameter = "Start";

            // Three outcomes: OK (checked, with or without a patch), WU_NOT_READY, or any other
            // result, which counts as a failed check.
            DialogResult result = await dlg.StartUpdate("Cardio2D", "Start", this);
            if (result == DialogResult.OK)
            {
                // After an OK result, a null PatchFile means there is nothing newer to download.
                if (dlg.PatchFile != null)
                {
                    Debug.WriteLine("Start downloading {0}...", dlg.PatchFile);
                    FileDownload downloadDlg = new FileDownload();
                    downloadDlg.DialogText = "Downloading patch...";
                    downloadDlg.DownloadFileFinished += OnDownloadUpdateFinished;
                    result = downloadDlg.StartDownload(dlg.PatchFile, this);
                    if (result == DialogResult.OK)
                    {
                        // The download folder opens only if the download dialog returns OK.
                        downloadDlg.OpenDlFolder();
                    }
                }
                else
                {
                    MessageBox.Show("Already up to date.");
                }
            }
            else if (result == WebUpdateDialog.WU_NOT_READY)
            {
                MessageBox.Show("WebUpdate not ready.\nPlease wait a moment.");
            }
            else
            {
                MessageBox.Show("Unable to check for updates!");
            }
        }

        private void OnDownloadUpdateFinished(object sender, FileDownloadFinishedEventArgs e)
        {
            MessageBox.Show("Download finished");
        }
        #endregion
        #endregion
        private void OnMenuToolsOffsetCorrection(object sender, EventArgs e)
        {
            // The window is shown modeless and owned by this form; the flag stops repeated clicks
            // from opening more of them.
            if (!this.dlgOffsetCorrectionOpen)
            {
                DlgOffsetCorrection dlgOffsetCorrection = new DlgOffsetCorrection(control);
                dlgOffsetCorrection.Owner = this;
                dlgOffsetCorrection.Location = Control.MousePosition;
                dlgOffsetCorrection.Show();
                dlgOffsetCorrection.FormClosed += OnOffsetCorrectionFormClosed;
                dlgOffsetCorrectionOpen = true;
            }
        }

        private void OnOffsetCorrectionFormClosed(object sender, FormClosedEventArgs e)
        {
            this.dlgOffsetCorrectionOpen = false;
            // Syncs the menu check mark with DataSource.CorrectOffset, which the closed window may
            // have changed.
            this.menuToolsOffsetCorrection.Checked = control.DataSource.CorrectOffset;
        }

        private void MenuFileClick(object sender, EventArgs e)
        {
            // Recomputed every time File is clicked, so this overrides what EnableMenu last set:
            // Restore Defaults is enabled only when the default file exists and acquisition setup
            // is in the Enabled state.
            menuFileRestoreDefaults.Enabled = File.Exists(control.DefaultTemplateFile) && control.GetTaskState(enTask.DataAcquisitionSetup) == enTaskState.Enabled;
        }

        private void OnMenuSettingsViewSummaryClick(object sender, EventArgs e)
        {
            // CheckOnClick has already toggled Checked before Click is raised, so this passes on
            // the new state.
            this.dockData.EnableSummaryPage = menuSettingsViewSummary.Checked;
        }

        private void OnSettingsToolStripMenuItemClick(object sender, EventArgs e)
        {
            // The summary toggle is enabled only with more than one MEA and no Experiment or
            // Viability task running; its check mark is refreshed from the dock each time.
            if (control.Settings.MEAs.MEAIDs.Length>1 && !control.IsTaskRunning(enTask.Experiment) && !control.IsTaskRunning(enTask.Viability))
            {
                this.menuSettingsViewSummary.Enabled = true;
            }
            else
            {
                this.menuSettingsViewSummary.Enabled = false;
            }
            this.menuSettingsViewSummary.Checked = this.dockData.SummaryPageActivated;
        }
        #endregion
    }
}
