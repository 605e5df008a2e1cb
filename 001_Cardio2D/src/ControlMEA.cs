/*
 * Binds one electrode array to the shared Control. Incoming raw packets go to an Analyzer, and
 * each detected Na peak becomes a propagation map for its cluster through a MapCreator; maps and
 * legends are added to a MovieRecorder while a task is running. The class subscribes to Control's
 * state and recording events so it can reset analysis, drive the raw-data Recorder, and then
 * republish those events to its own listeners. Settings are looked up through Control by MEAID on
 * every access. Control keeps delegates to this instance until UnSubscribe is called with the same
 * Control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Cardio2D
{
    class ControlMEA
    {
        /// <summary>
        /// Settings for this MEA.
        /// </summary>
        public Branelor.CardioFileIO.SettingsMEA Settings { get { return this.Control.Settings.MEAs[this.MEAID]; } }

        /// <summary>
        /// The Cardio2D world
        /// </summary>
        public Control Control { get; private set; }

        /// <summary>
        /// ID of this MEA as set in Cardio2D.
        /// </summary>
        public int MEAID { get; private set; }

        /// <summary>
        /// Name of this MEA instance.
        /// </summary>
        public string MEAName { get; private set; }

        /// <summary>
        /// Receives every packet from DispatchRawData; its EvtNaPeak2D is the only path from
        /// analysis to map creation.
        /// </summary>
        public CardioInstruments.Analyzer Analyzer { get; private set; }

        /// <summary>
        /// Receives an all-zero initial map at construction, when a task starts, and whenever the
        /// electrode layout changes.
        /// </summary>
        public IxvoVex.MapCreator MapCreator { get; private set; }

        /// <summary>
        /// Handles the recoridng of the currently selected MEA system.
        /// </summary>
        public Branelor.CardioFileIO.Movie.MovieRecorder MovieRecorder { get; private set; }
        /// <summary>
        /// Assigned in the constructor only when Control.Configuration.Record is true; otherwise it
        /// stays null.
        /// </summary>
        private Recorder recorder = null;

        /// <summary>
        /// Raised once per packet, after the analyzer has received that packet.
        /// </summary>
        public event System.Action<RawDataEventArgs> EvtRawData;
        public class RawDataEventArgs : EventArgs
        {
            public Branelor.DataStream.RawDataPacket<int> RawDataPacket { get; private set; }
            /// <summary>
            /// Passed through unchanged from DispatchRawData; this class never reads it.
            /// </summary>
            public bool SaveCapabilities { get; private set; }

            public RawDataEventArgs(Branelor.DataStream.RawDataPacket<int> rawDataPacket, bool saveCapabilities)
            {
                this.RawDataPacket = rawDataPacket;
                this.SaveCapabilities = saveCapabilities;
            }
        }

        /// <summary>
        /// Re-raised with this instance as sender, so listeners can tell which array it came from.
        /// </summary>
        public event Branelor.CardioFileIO.PropertyDataSource.ModifySignalEventHandler EvtModifySignal;

        /// <summary>
        /// Both events are forwarded only after this instance has done its own handling, so
        /// listeners see analysis already reset or the recording already registered.
        /// </summary>
        public event System.Action<Control.StateSwitchEventArgs> EvtStateSwitch;
        public event System.Action<Control.NewRecordingEventArgs> EvtNewRecording;

        public ControlMEA(Control control, int meaID, string meaName)
        {
            this.Control = control;
            this.MEAID = meaID;
            this.MEAName = meaName;

            // Hooks into Control before Analyzer, MapCreator and recorder are assigned in the
            // lines below, even though the handlers use all three.
            Subscribe(control);

            this.Analyzer = new CardioInstruments.Analyzer(Settings);
            this.Analyzer.EvtNaPeak2D += OnAnalyzerEvtNaPeak2D;

            // The layout must be set before the initial map, so that the map is drawn on the
            // current electrode grid.
            this.MapCreator = new IxvoVex.MapCreator(Settings.MapPropagation);
            SetMapCreatorLayout();
            SetMapCreatorInitialMap();
            // Live peak maps use Synchron false; SetMapCreatorInitialMap switches it on only for
            // its own call and then restores it.
            this.MapCreator.Synchron = false;
            this.MapCreator.EvtNewMap += OnMapCreatorEvtNewMap;
            this.MapCreator.EvtNewLegend += OnMapCreatorEvtNewLegend;

            this.MovieRecorder = new Branelor.CardioFileIO.Movie.MovieRecorder(Settings.MoviePropagation);

            // Only layout changes are acted on; see OnSettingsMEAEvtPropertyChanged.
            this.Settings.MEA.EvtPropertyChanged += OnSettingsMEAEvtPropertyChanged;

            if (control.Configuration.Record == true)
                recorder = new Recorder(this);

            // ensure post improvement data interpolation
            if (control.GetTaskState(enTask.Viability) == enTaskState.Starting
                ||
                control.GetTaskState(enTask.Viability) == enTaskState.Running)
                InitDataProcessing();
        }

        /// <summary>
        /// Each Action wrapper is a new delegate instance, but removal in UnSubscribe still
        /// matches, because delegate equality compares the target and the method.
        /// </summary>
        private void Subscribe(Control control)
        {
            control.EvtStateSwitch += new Action<Control.StateSwitchEventArgs>(OnControlEvtStateSwitch);
            control.EvtNewRecording += new Action<Control.NewRecordingEventArgs>(OnControlEvtNewRecording);
            control.EvtFinishedRecording += new Action<Control.FinishedRecordingEventArgs>(OnControlEvtFinishedRecording);

            control.Settings.DataSource.EvtModifySignal += OnSettingsDataSourceEvtModifySignal;
        }

        public void UnSubscribe(Control control)
        {
            control.EvtStateSwitch -= new Action<Control.StateSwitchEventArgs>(OnControlEvtStateSwitch);
            control.EvtNewRecording -= new Action<Control.NewRecordingEventArgs>(OnControlEvtNewRecording);
            control.EvtFinishedRecording -= new Action<Control.FinishedRecordingEventArgs>(OnControlEvtFinishedRecording);

            control.Settings.DataSource.EvtModifySignal -= OnSettingsDataSourceEvtModifySignal;
        }

        /// <summary>
        /// For Experiment, Starting resets analysis and opens a new raw-data file, and Finished
        /// closes the map creator and then the raw-data recording. Viability only resets analysis
        /// and finishes maps, with no recorder calls. Running and StandBy do nothing for either
        /// task. The event is forwarded in every case, including for other tasks.
        /// </summary>
        private void OnControlEvtStateSwitch(Control.StateSwitchEventArgs e)
        {
            if (e.Task == enTask.Experiment)
            {
                if (e.TaskState == enTaskState.Starting)
                {
                    InitDataProcessing();

                    // initialize new raw data file
                    recorder?.ExperimentStart();
                }
                else if (e.TaskState == enTaskState.Running)
                {

                }
                else if (e.TaskState == enTaskState.StandBy)
                {
                }
                else if (e.TaskState == enTaskState.Finished)
                {
                    MapCreator.Finish();

                    // finish raw data recording
                    recorder?.ExperimentFinished();
                }
            }
            else if (e.Task == enTask.Viability)
            {
                if (e.TaskState == enTaskState.Starting)
                    InitDataProcessing();
                else if (e.TaskState == enTaskState.Running)
                {
                }
                else if (e.TaskState == enTaskState.StandBy)
                {
                }

                if (e.TaskState == enTaskState.Finished)
                    MapCreator.Finish();
            }

            if (EvtStateSwitch != null) EvtStateSwitch(e);
        }

        /// <summary>
        /// Clears the stored analysis results, resets the analyzer and redraws the zero-latency
        /// map, so a task starts with no earlier peaks. Called when either task is Starting, and
        /// from the constructor if Viability is already starting or running.
        /// </summary>
        private void InitDataProcessing()
        {
            // create empty capabilites for new data
            Settings.Analyze.Clear();

            this.Analyzer.Reset();
            SetMapCreatorInitialMap();
        }

        /// <summary>
        /// The analyzer learns of every recording, including monitoring, but only non-monitoring
        /// IDs open a recorder entry, which gets the type's name and the time stamp.
        /// </summary>
        private void OnControlEvtNewRecording(Control.NewRecordingEventArgs e)
        {
            Analyzer.SetRecording(e.RecordingID);

            if (e.RecordingID != Branelor.CardioFileIO.Define.MonitoringRecordingID)
            {
                recorder?.SetNewRecording(e.RecordingID, e.RecordingType.ToString(), e.TimeStamp);
            }

            if (EvtNewRecording != null) EvtNewRecording(e);
        }

        private void OnControlEvtFinishedRecording(Control.FinishedRecordingEventArgs e)
        {
            // write raw data of the electrodes
            // write an entry to the xml file
            recorder?.RecordingFinished(e.Duration);
        }

        /// <summary>
        /// The source of analyzed singals was modified.
        /// Pass the event on.
        /// </summary>
        private void OnSettingsDataSourceEvtModifySignal(object sender, Branelor.CardioFileIO.PropertyDataSource.ModifySignalEventArgs e)
        {
            if (EvtModifySignal != null)
                EvtModifySignal(this, e);
        }

        /// <summary>
        /// A new Na peak was detected.
        /// Create the propagation map of its cluster.
        /// </summary>
        void OnAnalyzerEvtNaPeak2D(object sender, CardioInstruments.Analyzer.NaPeak2DEventArgs e)
        {
            // A peak whose cluster ID is missing from HBCluster produces no map; otherwise the
            // cluster's channel list selects the electrodes, and the measured and interpolated
            // latencies are passed along with it.
            if (Settings.MEA.HBCluster.ContainsKey(e.NaPeak2D.ClusterID))
            {
                List<int> channels = Settings.MEA.HBCluster[e.NaPeak2D.ClusterID];
                MapCreator.Create(e.NaPeak2D.TimeStamp, channels, e.NaPeak2D.Latencies, e.NaPeak2D.InterpolatedLatencies);
            }
        }

        /// <summary>
        /// A new map was generated.
        /// Add it to the movie.
        /// </summary>
        void OnMapCreatorEvtNewMap(object sender, IxvoVex.MapCreator.NewMapEventArgs e)
        {					
            // check if the video is currently recording and dataprocessing is running
            if (MovieRecorder.IsRecording)
            {
                // Maps reach the movie only while it is recording and Viability or Experiment is
                // Running, so maps created during Starting or StandBy are dropped.
                if (this.Control.GetTaskState(enTask.Viability) == enTaskState.Running
                    ||
                    this.Control.GetTaskState(enTask.Experiment) == enTaskState.Running)
                {
                    // A new Bitmap gives the movie its own copy of the pixels, independent of what
                    // later happens to e.Map.
                    Bitmap image = new Bitmap(e.Map);
                    MovieRecorder.AddMap(image);
                }
            }
        }

        /// <summary>
        /// A new legend was generated.
        /// Add it to the movie.
        /// </summary>
        void OnMapCreatorEvtNewLegend(object sender, IxvoVex.MapCreator.NewLegendEventArgs e)
        {
            // check if the video is currently recording and dataprocessing is running
            if (MovieRecorder.IsRecording)
            {
                // Legends pass the same recording and task-state check as maps, so legends and
                // maps are added for the same periods.
                if (this.Control.GetTaskState(enTask.Viability) == enTaskState.Running
                    ||
                    this.Control.GetTaskState(enTask.Experiment) == enTaskState.Running)
                    MovieRecorder.AddLegend(e.Legend);
            }
        }

        /// <summary>
        /// If the layout of the MEA was changed
        /// update the electrode grid of the maps.
        /// </summary>
        void OnSettingsMEAEvtPropertyChanged(object sender)
        {
            // sender is cast to PropertyMEA, so this handler works only when it is attached to a
            // PropertyMEA event, as in the constructor.
            switch (((Branelor.CardioFileIO.PropertyMEA)sender).LastChangedValue)
            {
                case Branelor.CardioFileIO.PropertyMEA.enValue.Layout:
                    // The new grid size is copied into both the field-potential and propagation
                    // map settings; the map creator is then given the new layout, and the initial
                    // map is redrawn on it.
                    Settings.MapFieldPotential.ElectrodeGridColumns = ((Branelor.CardioFileIO.PropertyMEA)sender).GridColumns;
                    Settings.MapFieldPotential.ElectrodeGridRows = ((Branelor.CardioFileIO.PropertyMEA)sender).GridRows;
                    Settings.MapPropagation.ElectrodeGridColumns = ((Branelor.CardioFileIO.PropertyMEA)sender).GridColumns;
                    Settings.MapPropagation.ElectrodeGridRows = ((Branelor.CardioFileIO.PropertyMEA)sender).GridRows;
                    SetMapCreatorLayout();
                    SetMapCreatorInitialMap();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Set this layout under copnsideration of electrode selection.
        /// </summary>
        public void SetMapCreatorLayout()
        {
            // Copies each channel's ID, name and display cell into MapCreator's own channel type,
            // in the dictionary's enumeration order.
            List<IxvoVex.MapCreator.Channel> tmp = new List<IxvoVex.MapCreator.Channel>();
            foreach (KeyValuePair<int, Branelor.CardioFileIO.PropertyChannel> channel in Settings.MEA.Channels)
            {
                IxvoVex.MapCreator.Channel tmpChannel = new IxvoVex.MapCreator.Channel();
                tmpChannel.ID = channel.Value.ID;
                tmpChannel.Name = channel.Value.Name;
                tmpChannel.GridColumn = channel.Value.DisplayGridColumn;
                tmpChannel.GridRow = channel.Value.DisplayGridRow;
                tmp.Add(tmpChannel);
            }

            // The overall grid size comes from the MEA settings, while each channel carries its
            // own display column and row.
            this.MapCreator.SetChannelLayout(
                this.Settings.MEA.GridColumns, this.Settings.MEA.GridRows,
                tmp,
                true);
        }

        internal void SetMapCreatorInitialMap()
        {
            // Saved so that forcing synchronous creation for this one map leaves the mode used for
            // live peaks unchanged.
            bool synchronOld = MapCreator.Synchron;

            // Sets the map's value range to 0 through 20000 before drawing.
            MapCreator.Property.Min = 0;
            MapCreator.Property.Max = 20000;
            List<int> channels = new List<int>();
            Dictionary<int, long> latencies = new Dictionary<int, long>();
            foreach (KeyValuePair<int, Branelor.CardioFileIO.PropertyChannel> channel in Settings.MEA.Channels)
            {
                channels.Add(channel.Value.ID);
                // Every channel gets latency 0 and no interpolated latencies, which produces a
                // uniform map; Add throws if two channels share an ID.
                latencies.Add(channel.Value.ID, 0);
            }
            MapCreator.Synchron = true;
            MapCreator.Create(0, channels, latencies, new Dictionary<int, long>());
            MapCreator.Synchron = synchronOld;
            MapCreator.ShowLayout();
        }

        /// <summary>
        /// Records and publishes raw data while experiment is running.
        /// </summary>
        public void RecordRawData<T>(Branelor.DataStream.RawDataPacket<T> electrodeData, Branelor.DataStream.RawDataPacket<T> digitalData, Branelor.DataStream.RawDataPacket<T> analogData)
            where T : struct
        {
            // The merged packet starts and ends at electrodeData.From; only its Data dictionary is
            // used below.
            Branelor.DataStream.RawDataPacket<T> dataChunks = new Branelor.DataStream.RawDataPacket<T>(electrodeData.From, electrodeData.From,
                new Dictionary<int, Branelor.DataStream.DataChunk<T>>());

            // Digital channels are merged first, then analog, then electrode channels; a key that
            // appears in more than one packet makes Add throw, so channel IDs must be unique
            // across all three.
            if (digitalData != null)
            {
                foreach (KeyValuePair<int, Branelor.DataStream.DataChunk<T>> kvp in digitalData.Data)
                    dataChunks.Data.Add(kvp.Key, kvp.Value);
            }
            if (analogData != null)
            {
                foreach (KeyValuePair<int, Branelor.DataStream.DataChunk<T>> kvp in analogData.Data)
                    dataChunks.Data.Add(kvp.Key, kvp.Value);
            }
            foreach (KeyValuePair<int, Branelor.DataStream.DataChunk<T>> kvp in electrodeData.Data)
                dataChunks.Data.Add(kvp.Key, kvp.Value);

			// on the fly data saving through a dedicated recorder class 
            recorder?.AddChannelData<T>(dataChunks.Data);
        }

		/// <summary>
		/// Analyze and publish the raw capabilities.
		/// </summary>
		/// <param name="rawDataPacket">A sample chunk consisting of the number of channels from the beginning to the end of the sample range.</param>
		public void DispatchRawData(Branelor.DataStream.RawDataPacket<int> rawDataPacket, bool saveCapabilities)
        {
            // on the fly analysis
            this.Analyzer.NewRawData(rawDataPacket);

            // The analyzer receives the packet before any EvtRawData subscriber does.
            if (EvtRawData != null) EvtRawData(new RawDataEventArgs(rawDataPacket, saveCapabilities));
        }
    }
}
