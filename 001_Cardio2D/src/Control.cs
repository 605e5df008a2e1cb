/*
 * The Cardio2D world shared by the main window, its panels, the per-MEA engines and the dialogs.
 * The constructor reads the configuration, the application settings and the default template from
 * the program's data folder (creating them with defaults when missing), and builds the activity
 * log, the data source and the stimulators. Initialize lists the devices or opens the replay file,
 * creates one ControlMEA per MEA and raises the initial task states. Control alone switches the
 * task states; it turns the data source's events into recordings and routes every raw packet to
 * the ControlMEA of its MEA.
 */
using Branelor.CardioFileIO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Cardio2D
{
    /// <summary>
    /// Coordinates the task states, the recording counter and the per-MEA engines from three
    /// directions: commands from the UI through Command, asynchronous callbacks from the data
    /// source, and add, remove and selection events from the settings' MEA list. Initialize must
    /// run after construction and before acquisition, because it subscribes to the data source and
    /// sets sourceReady, which EnableAcquisition reads. A start goes Command, StartAcquisition,
    /// DataSource.Start; each new-recording callback then advances CurrentRecordingID, and the
    /// stopped callback closes the run and re-enables the tasks. taskStates is read and written
    /// under stateLock, while CurrentRecordingID and the timer are shared by UI, timer and
    /// data-source callbacks.
    /// </summary>
    internal class Control
    {
        #region Nested types
        /// <summary>
        /// Within this class the time stamp is always 0, because SwitchState is the only place that
        /// builds these arguments.
        /// </summary>
        public class StateSwitchEventArgs : EventArgs
        {
            public long TimeStamp { get; private set; }
            public enTask Task { get; private set; }
            public enTaskState TaskState { get; private set; }

            public StateSwitchEventArgs(long timeStamp, enTask task, enTaskState taskState)
            {
                TimeStamp = timeStamp;
                Task = task;
                TaskState = taskState;
            }
        }

        /// <summary>
        /// The dose text is empty for the monitoring announcement and when GetDose returns a
        /// negative dose; otherwise it is formatted by CaldaNor.Convert.Dose.
        /// </summary>
        public class NewRecordingEventArgs : EventArgs
        {
            public int RecordingID { get; private set; }
            public enRecordingType RecordingType { get; private set; }
            public long TimeStamp { get; private set; }
            public string Dose { get; private set; }

            public NewRecordingEventArgs(int recordingID, enRecordingType recordingType, long timeStamp, string dose)
            {
                RecordingID = recordingID;
                RecordingType = recordingType;
                TimeStamp = timeStamp;
                Dose = dose;
            }
        }

        /// <summary>
        /// Carries the duration the data source reports for the closed recording, either the
        /// previous one at a switch or the last one at the stop.
        /// </summary>
        public class FinishedRecordingEventArgs : EventArgs
        {
            public long Duration { get; private set; }

            public FinishedRecordingEventArgs(long duration)
            {
                Duration = duration;
            }
        }

        /// <summary>
        /// Used for both EvtAddMEA and EvtRemoveMEA.
        /// </summary>
        public class MEAEventArgs : EventArgs
        {
            public ControlMEA CtrlMEA { get; private set; }

            public MEAEventArgs(ControlMEA ctrlMEA)
            {
                CtrlMEA = ctrlMEA;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised after every SwitchState call, even when the state is unchanged, and outside
        /// stateLock, so handlers already read the new state.
        /// </summary>
        public event Action<StateSwitchEventArgs> EvtStateSwitch;
        public event Action<NewRecordingEventArgs> EvtNewRecording;
        public event Action<FinishedRecordingEventArgs> EvtFinishedRecording;
        /// <summary>
        /// Raised when a selected MEA's engine is created and again whenever an MEA is selected;
        /// EvtRemoveMEA is raised on deselection and for every engine when all MEAs are removed.
        /// </summary>
        public event Action<MEAEventArgs> EvtAddMEA;
        public event Action<MEAEventArgs> EvtRemoveMEA;
        #endregion

        #region Fields
        /// <summary>
        /// Holds one entry for each of the three tasks, all Disabled after construction; a task
        /// without an entry reads as Disabled.
        /// </summary>
        private readonly Dictionary<enTask, enTaskState> taskStates = new Dictionary<enTask, enTaskState>();
        /// <summary>
        /// Engines keyed by MEA id, filled by AddControlMEA and emptied only when the settings
        /// remove all MEAs.
        /// </summary>
        private readonly Dictionary<int, ControlMEA> ctrlMEAs = new Dictionary<int, ControlMEA>();
        private readonly object stateLock = new object();
        private string applicationSettingsFile;
        /// <summary>
        /// Taken from Initialize's result and refreshed when the setup task stops (except while
        /// replaying); EnableAcquisition requires it.
        /// </summary>
        private bool sourceReady;
        /// <summary>
        /// Exists only during an experiment whose recordings switch on the timer; StopAcquisition
        /// disposes it.
        /// </summary>
        private System.Threading.Timer recordingTimer;
        /// <summary>
        /// Passed to System.Threading.Timer, so it is in milliseconds: TimerDuration is divided by
        /// 1000, e.g. 5,000,000 gives 5000 ms.
        /// </summary>
        private long recordingPeriod;
        /// <summary>
        /// The previous digital word per chunk id, so that edges spanning two packets are seen;
        /// cleared at each start so that the first word of a run can't form an edge.
        /// </summary>
        private readonly Dictionary<int, int> lastDigitalWords = new Dictionary<int, int>();
        #endregion

        #region Properties
        /// <summary>
        /// WinForms' mouse position: inside MainForm the simple name Control binds to this class.
        /// </summary>
        public static Point MousePosition => System.Windows.Forms.Control.MousePosition;

        /// <summary>
        /// Owner window for the file-name conflict dialog.
        /// </summary>
        public MainForm MainForm { get; private set; }
        public Settings Settings { get; private set; }
        public Configuration Configuration { get; private set; }
        public DataSource DataSource { get; private set; }
        public ActivityLog ActivityLog { get; private set; }
        public ApplicationSettings ApplicationSettings { get; private set; }
        public Stimulator2100 Stimulator2100 { get; private set; }
        public StimulatorExtSTG StimulatorExtSTG { get; private set; }
        public Branelor.StimulationTool.StimulationToolApp StimulationTool { get; private set; }

        /// <summary>
        /// -1 (monitoring) while no recording is open, then 0, 1, 2... during an experiment.
        /// </summary>
        public int CurrentRecordingID { get; private set; } = Define.MonitoringRecordingID;

        /// <summary>
        /// The program's data folder: configuration, application settings, templates, and by default
        /// raw data, results and log files.
        /// </summary>
        public string DataFolder { get; private set; }
        public string TemplatesPath { get; private set; }
        public string DefaultTemplateFile { get; private set; }
        /// <summary>
        /// Set from DateTime.Now at each experiment start.
        /// </summary>
        public long DateTicksStartExperiment { get; private set; }

        /// <summary>
        /// Falls back to "Cardio2D" when the assembly has no product attribute.
        /// </summary>
        public string AssemblyProduct => Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "Cardio2D";
        public string AssemblyVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        #endregion

        #region Constructor
        public Control(MainForm mainForm)
        {
            MainForm = mainForm;
            // The data folder sits under the user's roaming application data.
            DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cardio2D");
            TemplatesPath = Path.Combine(DataFolder, "Templates");
            DefaultTemplateFile = Path.Combine(TemplatesPath, "Default.xml");
            // Also creates the data folder itself; it does nothing when the folders already exist.
            Directory.CreateDirectory(TemplatesPath);
            // The shipped default template is copied only when missing, so a user-edited default
            // is kept.
            if (!File.Exists(DefaultTemplateFile))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "Default.xml"), DefaultTemplateFile);

            Configuration = new Configuration { FileName = Path.Combine(DataFolder, "Configuration.xml"), SimulateFile = "" };
            // As with the template, the shipped configuration is copied only when missing.
            if (!File.Exists(Configuration.FileName))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml"), Configuration.FileName);
            Configuration.Read();

            // Must run before the activity log is built, because the log path comes from the
            // application settings.
            ReadApplicationSettings();
            ActivityLog = new ActivityLog(ApplicationSettings.FileLocations.LogPath, AssemblyProduct + " " + AssemblyVersion);
            Log(ActivityLog.Event.enEvent.ProgramStart, AssemblyProduct + " " + AssemblyVersion);

            // The layout path is passed with a trailing directory separator.
            string layoutPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MEALayouts") + Path.DirectorySeparatorChar;
            Settings = new Settings(DefaultTemplateFile, layoutPath, Configuration);
            DataSource = new DataSource(Settings.DataSource);
            Stimulator2100 = new Stimulator2100();
            // one stimulation setting: the stimulator reports into the settings the program saves and reads
            Stimulator2100.Settings.DeepCopy(Settings.Stimulate2100, false);
            // From here the stimulator's settings and Settings.Stimulate2100 are one object, so
            // changes on either side are seen by the other.
            Settings.Stimulate2100 = Stimulator2100.Settings;
            StimulatorExtSTG = new StimulatorExtSTG(Settings.StimulateExtStg);
            StimulationTool = new Branelor.StimulationTool.StimulationToolApp();

            // Only these three tasks get entries; the states stay Disabled until Initialize calls
            // EnableAcquisition.
            foreach (enTask task in new[] { enTask.Viability, enTask.Experiment, enTask.DataAcquisitionSetup })
                taskStates[task] = enTaskState.Disabled;

            // The MEA events may fire before Initialize; engines created then are skipped by
            // Initialize's ContainsKey check.
            Settings.MEAs.EvtAddMEA += OnSettingsMEAsEvtAddMEA;
            Settings.MEAs.EvtRemoveMEAs += OnSettingsMEAsEvtRemoveMEAs;
            Settings.MEAs.EvtSelection += OnSettingsMEAsEvtSelection;
        }

        /// <summary>
        /// Reads the file locations, fills empty ones with folders in the data folder and creates them.
        /// </summary>
        private void ReadApplicationSettings()
        {
            // Starts from defaults, so a missing settings file yields default values rather than a
            // failure.
            ApplicationSettings = new ApplicationSettings();
            applicationSettingsFile = Path.Combine(DataFolder, "Cardio2D-Settings.xml");
            if (File.Exists(applicationSettingsFile))
                ApplicationSettings.Read(applicationSettingsFile);

            PropertyFileLocations locations = ApplicationSettings.FileLocations;
            // Only empty locations are replaced; a configured path is kept, and CreateDirectory
            // below creates it if absent.
            if (string.IsNullOrEmpty(locations.RawDataPath)) locations.RawDataPath = Path.Combine(DataFolder, "RawData");
            if (string.IsNullOrEmpty(locations.ResultsPath)) locations.ResultsPath = Path.Combine(DataFolder, "Results");
            if (string.IsNullOrEmpty(locations.LogPath)) locations.LogPath = Path.Combine(DataFolder, "Log");
            Directory.CreateDirectory(locations.RawDataPath);
            Directory.CreateDirectory(locations.ResultsPath);
            Directory.CreateDirectory(locations.LogPath);
            // Written back on every start, so the filled-in default locations persist to the file.
            ApplicationSettings.Write(applicationSettingsFile);
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Lists the devices (or opens the replay file), creates the engines of the MEAs and raises the
        /// initial task states.
        /// </summary>
        public bool Initialize()
        {
            DataSource.FirmwarePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmware");
            DataSource.PossibleDevices = Configuration.PossibleDevices;
            // Replay forces the file-reader bus and loads the settings stored next to the raw
            // file, e.g. "run" plus the raw extension becomes "run" plus the settings extension.
            if (Configuration.Simulate)
            {
                Settings.DataSource.DeviceBus = enDeviceBus.FileReader;
                DataSource.SimulateFile = Configuration.SimulateFile;
                string settingsFile = Configuration.SimulateFile.Replace(RawDataFile.Extension, SettingsFile.Extension);
                // When the path doesn't contain the raw extension, Replace returns it unchanged;
                // the inequality then keeps the raw file from being read as settings.
                if (settingsFile != Configuration.SimulateFile && File.Exists(settingsFile))
                    Settings.ReadSettingsSimulatorMode(settingsFile);
            }
            else if (Settings.DataSource.DeviceBus == enDeviceBus.FileReader)
            {
                // a template saved while replaying keeps the file reader: without replay the bus is USB again
                Settings.DataSource.DeviceBus = enDeviceBus.USB;
            }

            bool initialized = false;
            // A failing device list is only logged: initialized stays false, the handlers and
            // engines are still set up, and Viability and Experiment end Disabled.
            try
            {
                initialized = DataSource.Initialize();
                ActivityLog.DataSourceInfo = DataSource.GetDeviceInfo();
            }
            catch (Exception ex)
            {
                Log(ActivityLog.Event.enEvent.Warning, "Data source: " + ex.Message);
            }

            DataSource.EvtMeaDataI += OnDataSourceEvtMeaDataI;
            DataSource.EvtMeaDataUS += OnDataSourceEvtMeaDataUS;
            DataSource.EvtDigitalDataI += OnDataSourceEvtDigitalDataI;
            DataSource.EvtStartNewRecording += OnDataSourceEvtStartNewRecording;
            DataSource.EvtStopped += OnDataSourceEvtStopped;
            DataSource.EvtDeviceError += e => Log(ActivityLog.Event.enEvent.DeviceError, e.Message);

            // Creates engines for the MEAs already present in the settings.
            foreach (int meaID in Settings.MEAs.MEAIDs)
            {
                if (!ctrlMEAs.ContainsKey(meaID))
                    AddControlMEA(meaID);
            }

            // sourceReady must be set before EnableAcquisition, which reads it.
            sourceReady = initialized;
            ConnectStimulator();
            EnableAcquisition();
            // Setup is enabled even when the data source failed, so the user can choose another
            // device.
            SwitchState(enTask.DataAcquisitionSetup, enTaskState.Enabled);
            return initialized;
        }
        #endregion

        #region Tasks
        public enTaskState GetTaskState(enTask task)
        {
            // All reads and writes of taskStates go through stateLock, since the timer and
            // data-source callbacks call in from other threads.
            lock (stateLock)
            {
                return taskStates.TryGetValue(task, out enTaskState state) ? state : enTaskState.Disabled;
            }
        }

        /// <summary>
        /// True from Starting to Stopping.
        /// </summary>
        public bool IsTaskRunning(enTask task)
        {
            // Finished, Enabled and Disabled count as not running.
            enTaskState state = GetTaskState(task);
            return state == enTaskState.Starting || state == enTaskState.StandBy || state == enTaskState.Running || state == enTaskState.Stopping;
        }

        private void SwitchState(enTask task, enTaskState state)
        {
            lock (stateLock)
            {
                taskStates[task] = state;
            }
            EvtStateSwitch?.Invoke(new StateSwitchEventArgs(0, task, state));
        }

        /// <summary>
        /// Starts, stops or advances a task; a command the current states don't allow is ignored.
        /// </summary>
        public void Command(enTask task, enCommand command)
        {
            switch (task)
            {
                case enTask.Viability:
                case enTask.Experiment:
                    // A start also requires the setup task not to be Running, through
                    // IsAnyTaskRunning.
                    if (command == enCommand.Start && GetTaskState(task) == enTaskState.Enabled && !IsAnyTaskRunning())
                        StartAcquisition(task);
                    else if (command == enCommand.Stop && IsTaskRunning(task) && GetTaskState(task) != enTaskState.Stopping)
                        StopAcquisition(task);
                    else if (command == enCommand.NextRecording && task == enTask.Experiment && IsTaskRunning(task))
                        DataSource.SyncNextRecording();
                    break;
                case enTask.DataAcquisitionSetup:
                    // Setup's start doesn't check its own state, only that no acquisition runs.
                    if (command == enCommand.Start && !IsTaskRunning(enTask.Viability) && !IsTaskRunning(enTask.Experiment))
                        SwitchState(enTask.DataAcquisitionSetup, enTaskState.Running);
                    else if (command == enCommand.Stop && GetTaskState(enTask.DataAcquisitionSetup) == enTaskState.Running)
                    {
                        // Finished and then Enabled, so listeners see the end of the setup before
                        // it can be started again.
                        SwitchState(enTask.DataAcquisitionSetup, enTaskState.Finished);
                        SwitchState(enTask.DataAcquisitionSetup, enTaskState.Enabled);
                        // the setup may have chosen a device or a replay file
                        if (Settings.DataSource.DeviceBus != enDeviceBus.FileReader)
                            sourceReady = DataSource.Initialized;
                        ConnectStimulator();
                        EnableAcquisition();
                    }
                    break;
            }
        }

        /// <summary>
        /// Viability and Experiment can start while the data source is ready and an MEA is active.
        /// </summary>
        private void EnableAcquisition()
        {
            // Example: a ready source with no selected MEA disables both tasks; either condition
            // failing is enough.
            enTaskState acquisition = sourceReady && GetActiveMEAs().Count > 0 ? enTaskState.Enabled : enTaskState.Disabled;
            SwitchState(enTask.Viability, acquisition);
            SwitchState(enTask.Experiment, acquisition);
        }

        private bool IsAnyTaskRunning()
        {
            return IsTaskRunning(enTask.Viability) || IsTaskRunning(enTask.Experiment) || GetTaskState(enTask.DataAcquisitionSetup) == enTaskState.Running;
        }

        private void StartAcquisition(enTask task)
        {
            // File-name conflicts are resolved before any state changes, so a cancelled dialog
            // leaves every state untouched.
            if (task == enTask.Experiment && Configuration.Record && !ResolveFileNameConflicts())
                return;
            enTask other = task == enTask.Viability ? enTask.Experiment : enTask.Viability;
            SwitchState(other, enTaskState.Disabled);
            SwitchState(enTask.DataAcquisitionSetup, enTaskState.Disabled);
            CurrentRecordingID = Define.MonitoringRecordingID;
            // Clearing the digital words makes the first word of this run the baseline for edge
            // detection.
            lastDigitalWords.Clear();
            if (task == enTask.Experiment)
            {
                DateTicksStartExperiment = DateTime.Now.Ticks;
                Settings.Experiment.InfoRecordings.Clear();
            }
            SwitchState(task, enTaskState.Starting);
            Log(task == enTask.Viability ? ActivityLog.Event.enEvent.ViabilityStart : ActivityLog.Event.enEvent.ExperimentStandby, task == enTask.Viability ? "Viability started" : "Experiment in standby");

            // Builds one (MEA id, channel id) row per channel of each selected MEA in enumeration
            // order, e.g. MEA 1 with channels 10 and 11 and MEA 2 with channel 5 give the rows
            // {1,10}, {1,11}, {2,5}.
            List<int[]> channels = new List<int[]>();
            foreach (ControlMEA ctrlMEA in GetActiveMEAs().Values)
                foreach (int chID in ctrlMEA.Settings.MEA.ChIDs)
                    channels.Add(new[] { ctrlMEA.MEAID, chID });
            int[,] meaIDchID = new int[channels.Count, 2];
            for (int i = 0; i < channels.Count; i++)
            {
                meaIDchID[i, 0] = channels[i][0];
                meaIDchID[i, 1] = channels[i][1];
            }
            DataSource.SetChannels(meaIDchID);

            // An experiment waits in StandBy with the monitoring id -1 until its first recording
            // opens; viability runs at once.
            SwitchState(task, task == enTask.Experiment ? enTaskState.StandBy : enTaskState.Running);
            // The monitoring recording is announced before DataSource.Start, so listeners are set
            // up before data arrives.
            EvtNewRecording?.Invoke(new NewRecordingEventArgs(CurrentRecordingID, Settings.Experiment.GetRecordingType(CurrentRecordingID), 0, ""));
            DataSource.Start();
            // a Manual experiment with an apply phase leaves its standby and its recorded apply phases on the timer:
            // the panel's clicks switch only the test phases
            bool timer = Settings.Experiment.SwitchRecordingTrigger == enSwitchRecordingTrigger.Timer ||
                (Settings.Experiment.SwitchRecordingTrigger == enSwitchRecordingTrigger.Manual && Settings.Experiment.ExperimentWithApplyPhase);
            if (task == enTask.Experiment && timer && Settings.Experiment.TimerDuration > 0)
            {
                // A positive duration under 1000 would give 0 ms; Math.Max raises it to 1 ms.
                recordingPeriod = Math.Max(1, Settings.Experiment.TimerDuration / 1000);
                // The first tick comes one period after the start;
                // OnDataSourceEvtStartNewRecording restarts the countdown at every switch.
                recordingTimer = new System.Threading.Timer(OnRecordingTimer, null, recordingPeriod, recordingPeriod);
            }
        }

        /// <summary>
        /// Switches to the next recording after each timer duration, and stops after the last recording: the set
        /// recording count, or a compound series' last dose.
        /// </summary>
        private void OnRecordingTimer(object state)
        {
            // Runs on a thread-pool thread, not the UI thread.
            PropertyExperiment experiment = Settings.Experiment;
            // In standby (id -1) the timer opens the first recording. With recorded apply phases,
            // even ids are apply phases and odd ids are test phases, so e.g. recording 0 is
            // switched by the timer and recording 1 waits for the click; without them every open
            // recording waits.
            if (experiment.SwitchRecordingTrigger == enSwitchRecordingTrigger.Manual && CurrentRecordingID >= 0 && !(experiment.RecordApplyPhase && CurrentRecordingID % 2 == 0))
                return;     // a test phase of a Manual experiment ends by the panel's click
            // Example: a compound series of 4 doses with recorded apply phases gives last 7,
            // without them 3; otherwise a set count of 5 gives 4, and no set count gives
            // int.MaxValue, which the timer never reaches.
            int last = experiment.Experiment == enExperiment.Compound ? experiment.Series.Length * (experiment.RecordApplyPhase ? 2 : 1) - 1
                : experiment.SetRecordingCount ? experiment.RecordingCount - 1 : int.MaxValue;
            if (CurrentRecordingID >= last)
                Command(enTask.Experiment, enCommand.Stop);
            else
                DataSource.SyncNextRecording();
        }

        /// <summary>
        /// Offers another file name (or overwriting) for each MEA whose raw data file exists already; false when the
        /// user cancels.
        /// </summary>
        private bool ResolveFileNameConflicts()
        {
            string path = ApplicationSettings.FileLocations.RawDataPath;
            string appliedToAll = null;
            // Conflicts are checked only for selected MEAs, each against the name FileName + "_" +
            // MEA name + raw extension, e.g. "Exp" and MEA "A" give "Exp_A".
            foreach (ControlMEA ctrlMEA in GetActiveMEAs().Values)
            {
                PropertyLabBook labBook = ctrlMEA.Settings.LabBook;
                if (!File.Exists(Path.Combine(path, labBook.FileName + "_" + ctrlMEA.MEAName + RawDataFile.Extension)))
                    continue;
                if (appliedToAll == null)
                {
                    using (DlgFileNameConflict dialog = new DlgFileNameConflict(path, labBook.FileName, DlgFileNameConflict.enArrayDenomination.MEA))
                    {
                        // A cancel stops the loop, but names already changed for earlier MEAs keep
                        // their new values.
                        if (dialog.ShowDialog(MainForm) != DialogResult.OK)
                            return false;
                        labBook.FileName = dialog.FileName;
                        if (dialog.ApplyToAll)
                            appliedToAll = dialog.FileName;
                    }
                }
                else
                {
                    labBook.FileName = appliedToAll;
                }
            }
            return true;
        }

        private void StopAcquisition(enTask task)
        {
            // The timer is disposed first so that it can't open another recording during the stop;
            // the final states follow in OnDataSourceEvtStopped.
            recordingTimer?.Dispose();
            recordingTimer = null;
            SwitchState(task, enTaskState.Stopping);
            DataSource.SyncStop();
        }

        /// <summary>
        /// Yields Viability whenever no experiment runs, including when nothing runs.
        /// </summary>
        private enTask RunningAcquisition => IsTaskRunning(enTask.Experiment) ? enTask.Experiment : enTask.Viability;
        #endregion

        #region Data source events
        private void OnDataSourceEvtMeaDataI(DataSource.MeaDataIEventArgs e)
        {
            ControlMEA ctrlMEA;
            if (!ctrlMEAs.TryGetValue(e.MEAID, out ctrlMEA))
                return;
            // Int data are always passed to the engine for analysis; they are recorded here only
            // when recording and the device doesn't record its ushort samples instead.
            bool record = IsRecording() && !RecordsUShort();
            ctrlMEA.DispatchRawData(e.ElectrodeData, record);
            if (record)
                ctrlMEA.RecordRawData(e.ElectrodeData, e.DigitalData, e.AnalogData);
        }

        private void OnDataSourceEvtMeaDataUS(DataSource.MeaDataUSEventArgs e)
        {
            ControlMEA ctrlMEA;
            // The ushort data are only recorded, never dispatched; analysis uses the int event.
            if (ctrlMEAs.TryGetValue(e.MEAID, out ctrlMEA) && IsRecording() && RecordsUShort())
                ctrlMEA.RecordRawData(e.ElectrodeData, e.DigitalData, e.AnalogData);
        }

        /// <summary>
        /// Switches an experiment whose recordings switch on the external trigger at the edges of the digital input bits
        /// its trigger configuration assigns: the start bit opens the first recording, the apply and measurement phase
        /// bits open the next recording of their type, the end bit stops.
        /// </summary>
        private void OnDataSourceEvtDigitalDataI(DataSource.DigitalDataEventArgs e)
        {
            if (!IsTaskRunning(enTask.Experiment) || Settings.Experiment.SwitchRecordingTrigger != enSwitchRecordingTrigger.ExternalTrigger)
                return;
            PropertyExternalTriggerConfig config = Settings.Experiment.ExternalTriggerConfig;
            foreach (Branelor.DataStream.DataChunk<int> chunk in e.DigData.Data.Values)
            {
                // The state is re-read for each word because a switch or stop inside this loop
                // changes what the next word may trigger.
                foreach (int word in chunk.Data)
                {
                    int last;
                    // The first word seen for a chunk id becomes its own baseline, so it can't
                    // trigger.
                    if (!lastDigitalWords.TryGetValue(chunk.ID, out last))
                        last = word;
                    lastDigitalWords[chunk.ID] = word;
                    enTaskState state = GetTaskState(enTask.Experiment);
                    if (state == enTaskState.Stopping)
                        return;
                    // The end bit is checked before the next-recording bit, so a word with both
                    // edges only stops.
                    if (IsTriggered(config.EndExperiment, last, word))
                    {
                        Log(ActivityLog.Event.enEvent.DigitalEvent, config.GetTriggerBitDisplayLabel(config.EndExperiment));
                        Command(enTask.Experiment, enCommand.Stop);
                        return;
                    }
                    PropertyDigitalTrigger next;
                    // In standby the start bit opens recording 0; afterwards the type of the next
                    // recording chooses the bit, e.g. with recording 2 open and recording 3 an
                    // apply phase, the apply bit is watched.
                    if (state == enTaskState.StandBy)
                        next = config.StartExperiment;
                    else
                        next = Settings.Experiment.GetRecordingType(CurrentRecordingID + 1) == enRecordingType.Apply ? config.StartApplyPhase : config.StartMeasurementPhase;
                    if (IsTriggered(next, last, word))
                    {
                        Log(ActivityLog.Event.enEvent.DigitalEvent, config.GetTriggerBitDisplayLabel(next));
                        DataSource.SyncNextRecording();
                    }
                }
            }
        }

        private static bool IsTriggered(PropertyDigitalTrigger trigger, int last, int word)
        {
            // A negative bit turns the trigger off.
            if (trigger.Bit < 0)
                return false;
            // Example with bit 3 and a rising edge: last 0b0000 and word 0b1000 trigger; a falling
            // edge needs 0b1000 followed by 0b0000.
            bool wasHigh = (last & (1 << trigger.Bit)) != 0;
            bool isHigh = (word & (1 << trigger.Bit)) != 0;
            return trigger.Edge == PropertyDigitalTrigger.enEdge.Rising ? !wasHigh && isHigh : wasHigh && !isHigh;
        }

        /// <summary>
        /// 16-bit devices deliver their samples to be recorded as ushort; a replayed file delivers int only.
        /// </summary>
        private bool RecordsUShort()
        {
            return Settings.DataSource.RawDataType == Branelor.DataStream.enRawDataType.MultiDataInt16 && Settings.DataSource.DeviceBus != enDeviceBus.FileReader;
        }

        /// <summary>
        /// Raw data are written while an experiment has a recording open and recording is configured.
        /// </summary>
        private bool IsRecording()
        {
            // The monitoring id -1 fails the id check, so standby data are never written.
            return Configuration.Record && CurrentRecordingID >= 0 && IsTaskRunning(enTask.Experiment);
        }

        private void OnDataSourceEvtStartNewRecording(DataSource.NewRecordingEventArgs e)
        {
            // Viability runs don't count recordings, so this callback is ignored for them.
            if (!IsTaskRunning(enTask.Experiment))
                return;
            // Closes the previous recording first; at the first switch the id is -1 and
            // FinishRecording does nothing.
            FinishRecording(e.DurationPreviousRecording);
            CurrentRecordingID++;
            enRecordingType type = Settings.Experiment.GetRecordingType(CurrentRecordingID);
            long dose = Settings.Experiment.GetDose(CurrentRecordingID);
            // The info list was cleared at the experiment start, so it holds one entry per
            // recording of this experiment.
            Settings.Experiment.InfoRecordings.Add(new PropertyExperiment.InfoRecording
            {
                RecordingID = CurrentRecordingID,
                RecordingType = type,
                TimeStamp = e.TimeStampDataAcquisition,
                Dose = dose
            });
            Log(type == enRecordingType.Apply ? ActivityLog.Event.enEvent.ApplyPhase : ActivityLog.Event.enEvent.TestPhase, "Recording " + CurrentRecordingID);
            // The first recording ends standby, whatever opened it: timer, click or trigger.
            if (GetTaskState(enTask.Experiment) == enTaskState.StandBy)
            {
                SwitchState(enTask.Experiment, enTaskState.Running);
                Log(ActivityLog.Event.enEvent.ExperimentStart, "Experiment started");
            }
            EvtNewRecording?.Invoke(new NewRecordingEventArgs(CurrentRecordingID, type, e.TimeStampDataAcquisition, dose >= 0 ? CaldaNor.Convert.Dose(dose) : ""));
            // Resetting the timer gives every phase the full duration from its own start,
            // including phases opened by a click or trigger.
            recordingTimer?.Change(recordingPeriod, recordingPeriod);      // each phase lasts the duration from its start
        }

        /// <summary>
        /// Closes the open recording with its duration.
        /// </summary>
        private void FinishRecording(long duration)
        {
            // No entry and no event for the monitoring id, so EvtFinishedRecording is raised only
            // for real recordings.
            if (CurrentRecordingID < 0)
                return;
            PropertyExperiment.InfoRecording info = Settings.Experiment.InfoRecordings.Find(r => r.RecordingID == CurrentRecordingID);
            if (info != null)
                info.Duration = duration;
            EvtFinishedRecording?.Invoke(new FinishedRecordingEventArgs(duration));
        }

        private void OnDataSourceEvtStopped(DataSource.ExperimentStoppedEventArgs e)
        {
            // Taken before any state changes, while the stopped task still counts as running.
            enTask task = RunningAcquisition;
            if (task == enTask.Experiment)
                FinishRecording(e.DurationLastRecording);
            // Finishes the analyzer of every engine, selected or not.
            foreach (ControlMEA ctrlMEA in ctrlMEAs.Values)
                ctrlMEA.Analyzer.Finish();
            CurrentRecordingID = Define.MonitoringRecordingID;
            SwitchState(task, enTaskState.Finished);
            Log(task == enTask.Viability ? ActivityLog.Event.enEvent.ViabilityStop : ActivityLog.Event.enEvent.ExperimentStop, task == enTask.Viability ? "Viability stopped" : "Experiment stopped");
            // The experiment log is named after the lab-book file name of the first MEA id.
            if (task == enTask.Experiment && Settings.MEAs.MEAIDs.Length > 0)
                ActivityLog.WriteExperimentLog(ApplicationSettings.FileLocations.RawDataPath, Settings.MEAs[Settings.MEAs.MEAIDs[0]].LabBook.FileName);
            // Both acquisition tasks and the setup are set Enabled directly, without
            // EnableAcquisition's check of the source and selected MEAs.
            SwitchState(task, enTaskState.Enabled);
            SwitchState(task == enTask.Viability ? enTask.Experiment : enTask.Viability, enTaskState.Enabled);
            SwitchState(enTask.DataAcquisitionSetup, enTaskState.Enabled);
        }
        #endregion

        #region MEAs
        public Dictionary<int, ControlMEA> GetAllMEAs()
        {
            // A copy, so callers can iterate while engines are added or removed.
            return new Dictionary<int, ControlMEA>(ctrlMEAs);
        }

        /// <summary>
        /// The engines of the selected MEAs.
        /// </summary>
        public Dictionary<int, ControlMEA> GetActiveMEAs()
        {
            // An id the settings no longer resolve is left out, like a deselected MEA.
            return ctrlMEAs.Where(kv => Settings.MEAs[kv.Key] != null && Settings.MEAs[kv.Key].MEA.Selected).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        private void AddControlMEA(int meaID)
        {
            // The engine receives this Control; the log entry is written for every MEA, selected
            // or not.
            ControlMEA ctrlMEA = new ControlMEA(this, meaID, Settings.MEAs[meaID].MEA.Name);
            ctrlMEAs[meaID] = ctrlMEA;
            Log(ActivityLog.Event.enEvent.MeaAdded, ctrlMEA.MEAName);
            if (Settings.MEAs[meaID].MEA.Selected)
                EvtAddMEA?.Invoke(new MEAEventArgs(ctrlMEA));
        }

        private void OnSettingsMEAsEvtAddMEA(object sender, SettingsMEAs.AddMEAEventArgs e)
        {
            // An engine already created is kept, so a repeated add event doesn't replace it.
            if (ctrlMEAs.ContainsKey(e.MEAID))
                return;
            AddControlMEA(e.MEAID);
        }

        private void OnSettingsMEAsEvtRemoveMEAs(object sender)
        {
            // Removes every engine, selected or not: listeners are told first, then the engine
            // unsubscribes, then the dictionary is emptied.
            foreach (ControlMEA ctrlMEA in ctrlMEAs.Values)
            {
                EvtRemoveMEA?.Invoke(new MEAEventArgs(ctrlMEA));
                ctrlMEA.UnSubscribe(this);
                Log(ActivityLog.Event.enEvent.MeaRemoved, ctrlMEA.MEAName);
            }
            ctrlMEAs.Clear();
        }

        private void OnSettingsMEAsEvtSelection(object sender, SettingsMEAs.SelectionEventArgs e)
        {
            ControlMEA ctrlMEA;
            if (!ctrlMEAs.TryGetValue(e.MEAID, out ctrlMEA))
                return;
            // An unknown id is ignored; otherwise listeners see the MEA added or removed.
            if (e.Selected)
                EvtAddMEA?.Invoke(new MEAEventArgs(ctrlMEA));
            else
                EvtRemoveMEA?.Invoke(new MEAEventArgs(ctrlMEA));
            // While a task runs its states are kept; enablement is recalculated only when nothing
            // runs.
            if (!IsAnyTaskRunning())
                EnableAcquisition();
        }
        #endregion

        #region Templates, devices, stimulation
        /// <summary>
        /// Replaces the settings with those of a template; false when the file can't be read or a task runs.
        /// </summary>
        public bool LoadFromTemplate(string file, bool isDefault)
        {
            if (IsTaskRunning(enTask.Viability) || IsTaskRunning(enTask.Experiment))
                return false;
            // Framing the read with setup Start and Stop makes the Stop recalculate sourceReady,
            // the stimulator connection and acquisition enablement.
            Command(enTask.DataAcquisitionSetup, enCommand.Start);
            try
            {
                Settings.ReadTemplate(file);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show((isDefault ? "The default template" : "The template") + " could not be read:\n" + ex.Message, "Open Template", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            finally
            {
                // Runs even when the read fails; if the setup was already Running before the call,
                // this Stop ends it.
                Command(enTask.DataAcquisitionSetup, enCommand.Stop);
            }
        }

        public void StopStimulation()
        {
            // Both stimulators are stopped and both stimulate flags cleared, whichever was in use.
            Stimulator2100.Stop();
            StimulatorExtSTG.Stop();
            Settings.Stimulate2100.Stimulate = false;
            Settings.StimulateExtStg.Stimulate = false;
        }

        /// <summary>
        /// Takes a data acquisition device; the data source copies its ids and connectors into the settings.
        /// </summary>
        public void SetDevice(DataSource.DataAcquisitionDevices device)
        {
            DataSource.CurrentDevice = device;
            // A null device is accepted and clears the device info and the log text.
            ActivityLog.DataSourceInfo = device == null ? "" : DataSource.GetDeviceInfo();
            Log(ActivityLog.Event.enEvent.DacqSelection, device == null ? "" : device.DeviceName + " " + device.SerialNumber);
        }

        /// <summary>
        /// Connects the stimulator integrated in the data acquisition device, with the device's MEA connectors.
        /// </summary>
        private void ConnectStimulator()
        {
            // Only a device with the integrated stimulator, and not while replaying.
            if (!DeviceHelper.IsStg2100(Settings.DataSource) || Settings.DataSource.DeviceBus == enDeviceBus.FileReader)
                return;
            if (Stimulator2100.SetDevice((Branelor.Usb.ProductIdEnumNet)Settings.DataSource.ProductID, Settings.DataSource.SerialNumber))
            {
                // Keys are the connectors' list positions, e.g. the list [X, Y] becomes {0: X, 1:
                // Y}; when SetDevice fails, no headstage configuration is sent.
                var connectors = new SortedDictionary<int, enMEAConnector>();
                for (int i = 0; i < Settings.DataSource.MEAConnectors.Count; i++)
                    connectors[i] = Settings.DataSource.MEAConnectors[i];
                Stimulator2100.SetHeadstageConfiguration(Settings.DataSource.SerialNumber, connectors);
            }
        }

        public void RemoveStimulationToolSites(int meaID)
        {
            StimulationTool.RemoveSites(meaID);
        }
        #endregion

        private void Log(ActivityLog.Event.enEvent type, string message)
        {
            // Every entry is stamped with the local time at logging.
            ActivityLog.Log(new ActivityLog.Event { Type = type, DateTime = DateTime.Now, Message = message }, true);
        }
    }
}
