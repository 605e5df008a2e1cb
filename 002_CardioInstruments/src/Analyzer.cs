/*
 * Runs per-channel heartbeat analysis for one electrode array and routes every result to storage
 * and to its own events. Raw data chunks enter through NewRawData and go to a per-channel
 * HBDetector. Detector events fan out to averagers, raw-data QT detectors and cluster analyzers,
 * and the cluster analyzers' 2D peaks feed per-cluster path analyzers. Each result is stored in
 * the in-memory monitoring results or the file-backed results, depending on whether recordingID
 * equals the monitoring ID, and is then re-raised as an Analyzer event. SetCardioToolsBox builds
 * the analyzer dictionaries, and SetRecordingSettingsToToolBox must follow it to configure them.
 * Dispatch and Get methods replay or collect stored results without feeding the live analyzers.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.CardioFileIO;
using Branelor.CardioTools;


namespace CardioInstruments
{
	/// <summary>
	/// Most handlers below only store a result and raise the matching event. The recording ID
	/// placed in each event is whatever this.recordingID holds at that moment, which
	/// DispatchHeartbeat and ReAnalyzePath change for a while.
	/// </summary>
	public class Analyzer
	{
		// Events
		public event ErrorEventHandler EvtError;		
		/// <summary>
		/// Dispatch and path tasks raise a Running/Finished pair. ReadResultFile and Reset raise
		/// only Finished.
		/// </summary>
		public event StateEventHandler EvtState;
		public event HBDetectedEventHandler EvtHBDetected;
		public event NaPeakEventHandler EvtNaPeak;
		public event HBAverageEventHandler EvtHBAverage;
		public event NaPeak2DEventHandler EvtNaPeak2D;
		public event PathEventHandler EvtPath;
		/// <summary>
		/// Raised once per TDetectorAve result, whether or not the result was stored (see
		/// OnTDetection).
		/// </summary>
		public event QTDetectionInAverageEventHandler EvtTDetectionInAverage;
		public event QTDetectionInRawDataEventHandler EvtTDetectionInRawData;

		// Event delegates
		public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
		/// <summary>
		/// The only code here that raises this event is OnClusterError, which always passes Fatal
		/// as true.
		/// </summary>
		public class ErrorEventArgs : EventArgs
		{
			public enError Error { get; private set; }
			public string Message { get; private set; }
			public bool Fatal { get; private set; }
			public ErrorEventArgs(enError error, bool fatal, string message)
			{
				this.Error = error;
				this.Fatal = fatal;
				this.Message = message;
			}
		}
		/// <summary>
		/// Mirrors the two TimeStampQueue errors that OnClusterError translates. A new value added
		/// here is registered automatically by the constructor's loop.
		/// </summary>
		public enum enError
		{
			TimeStampOrder,		
			TimeStampDoubleEntry
		}
		/// <summary>
		/// Enables or disables forwarding of one error type. The indexer overwrites the flag that
		/// the constructor stored for every enum value.
		/// </summary>
		public void SendEvtError(enError error, bool send)
		{
			errors[error] = send;
		}
		/// <summary>
		/// Cannot miss a key, because the constructor adds every enError value with the flag false.
		/// Until a caller enables a type, its errors are dropped silently.
		/// </summary>
		private bool SendEvtError(enError error)
		{
			return this.errors[error];
		}

		/// <summary>
		/// Carries which task changed state, so one handler can follow every task.
		/// </summary>
		public delegate void StateEventHandler(object sender, StateEventArgs e);
		public class StateEventArgs : EventArgs
		{
			public enTask Task { get; private set; }
			public enTaskState TaskState { get; private set; }
			public StateEventArgs(enTask task, enTaskState taskState)
			{
				this.Task = task;
				this.TaskState = taskState;
			}
		}
		/// <summary>
		/// Tasks reported through EvtState. DispatchQT is not raised anywhere in this class.
		/// </summary>
		public enum enTask
		{
			Reset,
			ReadResultFile,
			DispatchHeartbeat,
			DispatchNaPeak,
			DispatchNaPeak2D,
			DispatchAverageHB,
			DispatchQT,
			ReAnalyzePath
		}		
		public enum enTaskState
		{
			Running,
			Finished
		}

		/// <summary>
		/// Raised both for live detections and when stored NaPeaks are replayed by
		/// DispatchHeartbeat.
		/// </summary>
		public delegate void HBDetectedEventHandler(object sender, HBDetectedEventArgs e);
		public class HBDetectedEventArgs : EventArgs
		{
			public int RecordingID { get; private set; }
			public HBDetector.HBTimeStampEventArgs Heartbeat { get; private set; }
			/// <summary>
			/// Internal, so only this assembly can create heartbeat event arguments.
			/// </summary>
			internal HBDetectedEventArgs(int recordingID, HBDetector.HBTimeStampEventArgs heartbeat)
			{
				this.RecordingID = recordingID;
				this.Heartbeat = heartbeat;
			}
		}

		/// <summary>
		/// ChID is the channel the NaPeak was stored under, for both live and replayed peaks.
		/// </summary>
		public delegate void NaPeakEventHandler(object sender, NaPeakEventArgs e);
		public class NaPeakEventArgs : EventArgs
		{
			public int RecordingID { get; private set; }
			public int ChID { get; private set; }
			public NaPeak NaPeak { get; private set; }
			public NaPeakEventArgs(int recordingID, int chID, NaPeak naPeak)
			{
				this.RecordingID = recordingID;
				this.ChID = chID;
				this.NaPeak = naPeak;
			}
		}

		/// <summary>
		/// Average wraps the HBAverager arguments unchanged for live averages. For replayed
		/// averages it is rebuilt from stored data in DispatchAverageHB.
		/// </summary>
		public delegate void HBAverageEventHandler(object sender, HBAverageEventArgs e);
		public class HBAverageEventArgs : EventArgs
		{
			public int RecordingID { get; private set; }
			public HBAverager.AverageHBEventArgs Average { get; private set; }
			public HBAverageEventArgs(int recordingID, HBAverager.AverageHBEventArgs average)
			{
				this.RecordingID = recordingID;
				this.Average = average;
			}
		}

		/// <summary>
		/// NaPeak2D carries its own ClusterID, which later selects the path analyzer.
		/// </summary>
		public delegate void NaPeak2DEventHandler(object sender, NaPeak2DEventArgs e);
		public class NaPeak2DEventArgs : EventArgs
		{
			public int RecordingID { get; private set; }
			public NaPeak2D NaPeak2D { get; private set; }
			public NaPeak2DEventArgs(int recordingID, NaPeak2D naPeak2D)
			{
				this.RecordingID = recordingID;
				this.NaPeak2D = naPeak2D;
			}
		}

		/// <summary>
		/// Raised only while doGUIRefreshing is true, so AnalyzePath(false) re-analyzes without any
		/// of these events.
		/// </summary>
		public delegate void PathEventHandler(object sender, PathEventArgs e);
		public class PathEventArgs : EventArgs
		{
			public int RecordingID { get; private set; }
			public PropagationPath Path { get; private set; }
			public PathEventArgs(int recordingID, PropagationPath path)
			{
				this.RecordingID = recordingID;
				this.Path = path;
			}
		}

		/// <summary>
		/// Wraps the average-based T detection together with the recording it was attributed to.
		/// </summary>
		public delegate void QTDetectionInAverageEventHandler(object sender, QTDetectionInAverageEventArgs e);
		public class QTDetectionInAverageEventArgs : EventArgs
		{
			public int RecordingID { get; private set; }
			public TDetectorAve.TDetectionEventArgs TDetection { get; private set; }
			public QTDetectionInAverageEventArgs(int recordingID, TDetectorAve.TDetectionEventArgs tDetection)
			{
				this.RecordingID = recordingID;
				this.TDetection = tDetection;
			}
		}

		/// <summary>
		/// The wrapped statistics have already had their Recommendation set by OnQTIntervalRaw when
		/// this event is raised.
		/// </summary>
		public delegate void QTDetectionInRawDataEventHandler(object sender, QTDetectionInRawDataEventArgs e);
		public class QTDetectionInRawDataEventArgs : EventArgs
		{
			public int RecordingID { get; private set; }
			public TDetectorRaw.TDetectionStatisticsEventArgs TDetection { get; private set; }
			public QTDetectionInRawDataEventArgs(int recordingID, TDetectorRaw.TDetectionStatisticsEventArgs tDetection)
			{
				this.RecordingID = recordingID;
				this.TDetection = tDetection;
			}
		}

		// Private settings
		private SettingsMEA settings;
		/// <summary>
		/// Per-recording analysis settings. The constructor leaves this null; it is assigned by
		/// OnFileOpenFinished, Reset, SetNewRecording or SetRecording.
		/// SetRecordingSettingsToToolBox and ParseHeartbeat read it, so it must be assigned first.
		/// </summary>
		private PropertyAnalyzeRecording recordingSettings;

		// Current recording
		private Results resultsMonitoring;
		/// <summary>
		/// File-backed results. resultsMonitoring holds only the monitoring recording, kept in
		/// memory.
		/// </summary>
		private ResultsIO results;
		/// <summary>
		/// Decides where each live result is stored (see Monitoring) and which ID each event
		/// carries.
		/// </summary>
		private int recordingID;		

		// Available channels from/to cluster
		private Dictionary<int, int> chIDClusterID = new Dictionary<int, int>();

		// Analyzers
		private Dictionary<int, HBDetector> hbDetector = new Dictionary<int, HBDetector>();
		/// <summary>
		/// hbDetector, hbAverager, tdetectAve and tdetectRaw are keyed by channel ID.
		/// clusterAnalyzer and pathAnalyzer are keyed by cluster ID, and chIDClusterID bridges the
		/// two.
		/// </summary>
		private Dictionary<int, HBAverager> hbAverager = new Dictionary<int, HBAverager>();
		/// <summary>
		/// Filled only when the QT analyzer is enabled at the time SetCardioToolsBox runs.
		/// </summary>
		private Dictionary<int, TDetectorAve> tdetectAve = new Dictionary<int, TDetectorAve>();
		private Dictionary<int, TDetectorRaw> tdetectRaw = new Dictionary<int, TDetectorRaw>();
		private Dictionary<int, ClusterAnalyzer> clusterAnalyzer = new Dictionary<int, ClusterAnalyzer>();
		private Dictionary<int, PathAnalyzer> pathAnalyzer = new Dictionary<int, PathAnalyzer>();

		// Fast and direct dictionary for HBAverager
		private Dictionary<int, int> recordingAveID = new Dictionary<int, int>();
		/// <summary>
		/// For each channel, the average slot index returned by AddAverage, with -1 meaning no slot
		/// yet. recordingAveID serves file recordings and this one serves monitoring. Both are
		/// cleared on every recording switch, so the next average of each channel allocates a new
		/// slot.
		/// </summary>
		private Dictionary<int, int> recordingMonAveID = new Dictionary<int, int>();

		// Locking
		private object rwl = new object();

		// Do GUI refreshing of paths
		private bool doGUIRefreshing = true;

		// Errors that are sent as event
		private Dictionary<enError, bool> errors = new Dictionary<enError, bool>();

		// Public properties		
		public int MEAID
		{ 
			// Reads through to the MEA settings each time, so it follows later changes to the
			// settings object.
			get { return this.settings.MEA.MEAID; } 
		}		

		/// <summary>
		/// Exposes the live ResultsIO instance, not a copy built here.
		/// </summary>
		public ResultsIO Results
		{ 
			get { return this.results; } 
		}		

		public bool Monitoring
		{ 
			// True only while the current recording is the monitoring recording. Every handler
			// uses this to choose between resultsMonitoring and results.
			get { return this.recordingID == Define.MonitoringRecordingID; }
		}

		// Default setting for qt from raw decission
		private enum enDefDecissRawData
		{
			/// <summary>
			/// Tie-break rules for OnQTIntervalRaw, used only when the minimum and maximum
			/// detections were found about equally often.
			/// </summary>
			Maximum,
			Minimum,
			Time,
			TimeVariance,
			Count
		}

		/// <summary>
		/// TimeVariance recommends the detection whose time stamps have the smaller standard
		/// deviation.
		/// </summary>
		private enDefDecissRawData defaultDecissionRawData = enDefDecissRawData.TimeVariance;


		// Constructor
		// Connecting with the settigns class (includes the mea class)
		public Analyzer(SettingsMEA settings)
		{
			// The settings object is kept and shared, so later changes to it are seen by
			// SetRecordingSettingsToToolBox and by the property getters.
			this.settings = settings;
			ConnectSettingEvents(settings);
			
			// Every error type starts disabled, and SendEvtError(error, true) must be called
			// before EvtError fires.
			foreach (Analyzer.enError error in Enum.GetValues(typeof(Analyzer.enError)))
				this.errors.Add(error, false);

			// Create new results
			this.results = new ResultsIO(settings);
			// Opening a file tears the toolbox down at the start and rebuilds it when finished, so
			// no detector writes into results while they are being replaced.
			this.results.EvtFileOpenStart += new ResultsIO.FileOpenStartEventHandler(OnFileOpenStart);
			this.results.EvtFileOpenFinished += new ResultsIO.FileOpenFinishedEventHandler(OnFileOpenFinished);
			this.resultsMonitoring = new Results();
			// The monitoring recording is registered at once, so live data can be stored before
			// any recording has been selected.
			this.resultsMonitoring.AddRecording(Define.MonitoringRecordingID, settings.MEA.ProcessDataChIDs);

			// Set up cardio tool box
			SetCardioToolsBox();
		}

		private void OnFileOpenStart()
		{
			// Unsubscribes and drops every analyzer, so no detector event reaches the results
			// while the file is being read.
			ClearCardioToolBox();
		}

		// Set toolbox from the opened file (begin with the first recording) and analyze the propagation paths
		private void OnFileOpenFinished()
		{
			// Falls back to recording 0 when the experiment lists no recordings. For example, with
			// RecordingIDs [3, 5] the analyzer switches to recording 3.
			this.recordingID = 0;
			if (this.settings.Experiment.RecordingIDs.Count > 0)
				this.recordingID = this.settings.Experiment.RecordingIDs[0];
			// Settings must be fetched before the toolbox is configured, because
			// SetRecordingSettingsToToolBox reads recordingSettings.
			recordingSettings = this.settings.Analyze.GetRecording(this.recordingID);
			SetCardioToolsBox();
			SetRecordingSettingsToToolBox();

			// Rebuilds propagation paths from the loaded NaPeak2D data and raises EvtPath for each
			// new path.
			AnalyzePath(true);
			EvtState?.Invoke(this, new StateEventArgs(enTask.ReadResultFile, enTaskState.Finished));
		}

		/// <summary>
		/// Discards all stored results, returns to monitoring and rebuilds every analyzer from
		/// scratch.
		/// </summary>
		public void Reset()
		{
			results.Clear();
			resultsMonitoring.Clear();
			// Re-adds the monitoring recording after Clear, so live data can be stored again at
			// once.
			this.resultsMonitoring.AddRecording(Define.MonitoringRecordingID, settings.MEA.ProcessDataChIDs);
			this.recordingID = Define.MonitoringRecordingID;
			this.recordingSettings = this.settings.Analyze.GetRecording(this.recordingID);
			SetCardioToolsBox();
			SetRecordingSettingsToToolBox();
			EvtState?.Invoke(this, new StateEventArgs(enTask.Reset, enTaskState.Finished));
		}
				
		// Add new cardio toolbox
		private void SetCardioToolsBox()
		{
			// Before clear
			ClearCardioToolBox();

			// The lock keeps the dictionaries from being rebuilt while NewRawData or a Set method
			// walks them.
			lock (rwl)
			{
				// Set the chID
				foreach (int id in settings.MEA.ChIDs)
				{
					// Each channel in settings.MEA.ChIDs gets a detector and an averager, and each
					// event is wired to the handler that stores its result.
					this.hbDetector.Add(id, new HBDetector(id, -9));
					this.hbDetector[id].EvtHBTimeStamp += new HBDetector.HBTimeStampEventHandler(OnNewHBTimeStamp);
					this.hbDetector[id].EvtNaPeak += new HBDetector.NaPeakEventHandler(OnNaPeakDetected);
					// Progress time stamps let the channel's cluster analyzer know how far this
					// channel has been processed (see OnProgressChanged).
					this.hbDetector[id].EvtProgress += new Action<HBDetector.ProgressEventArgs>(OnProgressChanged);

					this.hbAverager.Add(id, new HBAverager(id));
					this.hbAverager[id].EvtAverageHB += new HBAverager.AverageHBEventHandler(OnNewAverageHB);

					// QT Detection
					if (settings.Analyze.QTAnalyzerOn)
					{
						TDetectorAve detector1 = new TDetectorAve();
						detector1.ChID = id;
						this.tdetectAve.Add(id, detector1);
						this.tdetectAve[id].EvtTDetection += new TDetectorAve.TDetectionEventHandler(OnTDetection);

						TDetectorRaw detector2 = new TDetectorRaw(id);
						this.tdetectRaw.Add(id, detector2);
						this.tdetectRaw[id].EvtTDetectionStatistics += new Action<TDetectorRaw.TDetectionStatisticsEventArgs>(OnQTIntervalRaw);
					}
				}

				// Clusterchannel dictionary
				foreach (int id in settings.MEA.ClusterIDs)
				{
					// Clusteranalyzers
					this.clusterAnalyzer.Add(id, new ClusterAnalyzer(id));

					// Pathanalyzers
					var pathAnalyzer = new PathAnalyzer();
					// Added to the dictionary before it is configured; the local variable hides
					// the field of the same name within this loop.
					this.pathAnalyzer.Add(id, pathAnalyzer);
					pathAnalyzer.IncludeInterpolatedLatenciesInManualPath = true;

					// Holds the channel IDs for this cluster.
					List<int> clusterChIDs = new List<int>();

					// For the first cluster (monitoring) add all chIDs
					if (id == settings.MEA.ClusterIDs[0])
					{
						// The first cluster gets a copy of all channels minus those assigned to
						// other clusters. The copy keeps Remove from changing the settings list.
						// Example: channels 1–4, ClusterIDs [0, 5] and HBCluster[5] = [2, 3] give
						// cluster 0 channels [1, 4] and cluster 5 channels [2, 3].
						clusterChIDs = new List<int>(this.settings.MEA.ChIDs);

						// Remove channels that allready included in the other clusters
						foreach (var keyValue in this.settings.MEA.HBCluster)
						{
							int clusterID = keyValue.Key;
							if (clusterID != id)
							{
								foreach (int chID in this.settings.MEA.HBCluster[clusterID])
								{
									if (clusterChIDs.Contains(chID))
										clusterChIDs.Remove(chID);
								}
							}
						}
					}
					// For the other clusters use the chIDs to the cluster defined by the user
					else
					{
						// The other clusters use the user-defined list from the settings directly;
						// it is only read here.
						clusterChIDs = this.settings.MEA.HBCluster[id];
					}
					foreach (int chID in clusterChIDs)
					{
						// Dictionary.Add throws on a duplicate key, so each channel may belong to
						// only one cluster.
						this.chIDClusterID.Add(chID, id);
						// Only channels listed in ProcessDataChIDs are flagged for display in the
						// cluster analyzer.
						bool gui = this.settings.MEA.ProcessDataChIDs.Contains(chID);
						// settings.MEA.Channels must hold an entry for every channel of the
						// cluster, because its electrode position is needed here.
						this.clusterAnalyzer[id].AddChannel(chID, this.settings.MEA.Channels[chID].ElectrodeX, this.settings.MEA.Channels[chID].ElectrodeY, gui);
						this.pathAnalyzer[id].AddChannel(chID, this.settings.MEA.Channels[chID].ElectrodeX, this.settings.MEA.Channels[chID].ElectrodeY);
					}					
					// The cluster analyzer's 2D peaks reach the path analyzer through
					// OnNewNaPeak2D, not through a direct subscription.
					this.clusterAnalyzer[id].EvtNaPeak2D += new Action<ClusterAnalyzer.NaPeak2DEventArgs>(OnNewNaPeak2D);
					this.clusterAnalyzer[id].EvtError += new Action<TimeStampQueue.ErrorEventArgs>(OnClusterError);
					this.pathAnalyzer[id].EvtPath += new PathAnalyzer.PathEventHandler(OnNewPropagationPath);
				}
			}
		}

		// Clear the toolbox
		public void ClearCardioToolBox()
		{
			// Unsubscribing with new delegate instances works because delegate equality compares
			// target and method. Each handler is detached before its dictionary is cleared.
			lock (rwl)
			{
				// Cleared first, so progress and heartbeat routing to clusters stops with the
				// teardown.
				this.chIDClusterID.Clear();

				// Cardiorings
				foreach (HBDetector detector in this.hbDetector.Values)
				{
					detector.EvtHBTimeStamp -= new HBDetector.HBTimeStampEventHandler(OnNewHBTimeStamp);
					detector.EvtNaPeak -= new HBDetector.NaPeakEventHandler(OnNaPeakDetected);
					detector.EvtProgress -= new Action<HBDetector.ProgressEventArgs>(OnProgressChanged);
				}
				this.hbDetector.Clear();
				foreach (HBAverager averager in this.hbAverager.Values)
				{
					averager.EvtAverageHB -= new HBAverager.AverageHBEventHandler(OnNewAverageHB);
				}
				this.hbAverager.Clear();

				// QT detection
				foreach (TDetectorAve tdetector in this.tdetectAve.Values)
				{
					tdetector.EvtTDetection -= new TDetectorAve.TDetectionEventHandler(OnTDetection);
				}
				this.tdetectAve.Clear();
				foreach (TDetectorRaw qt in this.tdetectRaw.Values)
				{
					qt.EvtTDetectionStatistics -= new Action<TDetectorRaw.TDetectionStatisticsEventArgs>(OnQTIntervalRaw);
				}
				this.tdetectRaw.Clear();

				// Cluster										
				foreach (ClusterAnalyzer ca in this.clusterAnalyzer.Values)
				{
					ca.EvtNaPeak2D -= new Action<ClusterAnalyzer.NaPeak2DEventArgs>(OnNewNaPeak2D);
					ca.EvtError -= new Action<TimeStampQueue.ErrorEventArgs>(OnClusterError);
				}
				this.clusterAnalyzer.Clear();

				// Propagation path
				foreach (PathAnalyzer analyzer in this.pathAnalyzer.Values)
				{
					analyzer.EvtPath -= new PathAnalyzer.PathEventHandler(OnNewPropagationPath);
				}
				this.pathAnalyzer.Clear();
			}
		}

		// Set all settings from property analyze recording (fires if a new or during recording property analyze recording settings has arrived)
		private void SetRecordingSettingsToToolBox()
		{
			// Device values (Tick, ConversionFactor) come from settings.DataSource, and analysis
			// values come from recordingSettings, which must be non-null.
			lock (rwl)
			{
				// HB detector
				foreach (HBDetector qtDetector in hbDetector.Values)
				{
					// Every HB detector receives the same settings.
					qtDetector.Tick = settings.DataSource.Tick;
					qtDetector.ConversionFactor = settings.DataSource.ConversionFactor;
					qtDetector.HBDetectMode = recordingSettings.HBDetectMode;
					qtDetector.HBMinMaxMode = recordingSettings.HBMinMaxMode;
					qtDetector.HBTimeStampType = recordingSettings.HBTimeStampType;
					qtDetector.DeadTime = recordingSettings.DetectDeadTime;
					qtDetector.MinRiseTime = recordingSettings.DetectMinRiseTime;
					qtDetector.MaxRiseTime = recordingSettings.DetectMaxRiseTime;
					qtDetector.UserDefinedThreshold = recordingSettings.DetectFixedThreshold;
					qtDetector.SignalDefinedThreshold = recordingSettings.DetectStdDevFactor;
					qtDetector.DetectSearchInterval = recordingSettings.DetectSearchInterval;
				}

				// HB Averager
				foreach (HBAverager averager in hbAverager.Values)
				{
					// Averagers take only the device values; their pre/post intervals are passed
					// when Start is called.
					averager.ConversionFactor = settings.DataSource.ConversionFactor;
					averager.Tick = settings.DataSource.Tick;					
				}

				// TDetector Average
				foreach (TDetectorAve tdetector in tdetectAve.Values)
				{
					tdetector.ConversionFactor = settings.DataSource.ConversionFactor;
					tdetector.Tick = settings.DataSource.Tick;					
					tdetector.FirstDiffNeighbours = this.recordingSettings.TDetectorDiffNeighbours;
					tdetector.InterPeakNoiseTime = this.recordingSettings.TDetectorNoiseTime;
					tdetector.MinPeakDuration = this.recordingSettings.TDetectorMinPeakDuration;
					tdetector.TDetectionMode = this.recordingSettings.TDetectorDetectionMode;
					tdetector.PeakFactor = this.recordingSettings.TDetectorPeakFactor;
					// The start and stop offsets are set as one pair through SetSearchInterval,
					// not as two separate properties.
					tdetector.SetSearchInterval(this.recordingSettings.TDetectorSearchStart, this.recordingSettings.TDetectorSearchStop);
				}

				// The raw-data QT detectors take only the device values.
				foreach (TDetectorRaw qt in tdetectRaw.Values)
				{
					qt.ConversionFactor = settings.DataSource.ConversionFactor;
					qt.Tick = settings.DataSource.Tick;					
				}

				// Cluster analyzers
				foreach (ClusterAnalyzer ca in clusterAnalyzer.Values)
				{
					// PropagationTimeMax and MinimumClusterChannels are recording settings; Tick
					// is a device value.
					ca.PropagationTime = this.recordingSettings.PropagationTimeMax;
					ca.MinimumClusterChannels = this.recordingSettings.MinimumClusterChannels;
					ca.Tick = settings.DataSource.Tick;					
				}

				// Path analyzers
				foreach (var analyzer in pathAnalyzer.Values)
				{
					// Every path analyzer gets the same path and electrode list, whatever its
					// cluster.
					analyzer.PropagationPath = this.recordingSettings.PropagationPath;
					analyzer.PathChIDs = this.recordingSettings.PropagationPathElectrodeIDs;
				}
			}
		}

		// Set new Raster or ROI region and reset (buffer) the analyzers for incomming data
		public void SetNewROI()
		{
			// Clears only the sample buffers of detectors, averagers and raw QT detectors. Cluster
			// analyzers and average-based T detectors keep their state.
			lock (rwl)
			{
				// HB detector
				foreach (HBDetector detector in hbDetector.Values)
				{
					detector.ResetBuffer();
				}

				// Cardio ring, Path and avarage QT
				foreach (HBAverager hbAverger in hbAverager.Values)
				{
					hbAverger.ResetBuffer();
				}

				// QT analyzer raw data
				foreach (TDetectorRaw qtAnalyzerRaw in this.tdetectRaw.Values)
				{
					qtAnalyzerRaw.ResetBuffer();
				}
			}
		}

		// Set new recording, the recording Id must become visible in the property recording					   
		public void SetNewRecording(int recordingID, List<int> chIDs)
		{
			// Switches the live target recording without registering it in settings.Analyze or
			// results, unlike SetRecording.
			lock (rwl)
			{				
				this.recordingID = recordingID;
				foreach (HBDetector detector in hbDetector.Values)
				{
					// Reset and ResetBuffer together drop both detection state and buffered
					// samples from the previous recording.
					detector.Reset();
					detector.ResetBuffer();
				}
				
				foreach (HBAverager averager in hbAverager.Values)
				{
					// Only averagers that are already running are restarted with the new
					// recording's intervals. Stopped ones are started later by NewRawData when the
					// averager is enabled.
					if (averager.Running)
					{
						averager.Stop();
						averager.Start(this.settings.Analyze.GetRecording(recordingID).AveragePreHBInterval, this.settings.Analyze.GetRecording(recordingID).AveragePostHBInterval);						 
					}
					// Remove last information					
					this.recordingAveID.Clear();
					this.recordingMonAveID.Clear();
				}

				// TDetector average
				foreach (TDetectorAve TDetector in this.tdetectAve.Values)
					TDetector.Reset();

				// Cluster analyzers
				foreach (ClusterAnalyzer ca in this.clusterAnalyzer.Values)
					ca.Reset();
			}
			// Assigned after the lock is released; SetRecordingSettingsToToolBox takes the lock
			// again itself.
			this.recordingSettings = this.settings.Analyze.GetRecording(recordingID);
			SetRecordingSettingsToToolBox();
		}

		// Set current recording by existing recording ID
		public void SetRecording(int recordingID)
		{
			// Switches to an existing recording, registers it where needed and restarts every
			// averager.
			lock (rwl)
			{		
				this.recordingID = recordingID;
				foreach (HBDetector hb in this.hbDetector.Values)
				{
					hb.Reset();
					hb.ResetBuffer();
				}
				foreach (HBAverager hb in this.hbAverager.Values)
				{
					// All averagers are stopped, whatever their state, and are restarted further
					// down once the recording is registered.
					hb.Stop();
					// Remove last information
					this.recordingAveID.Clear();
                    this.recordingMonAveID.Clear();
                }				
				foreach (TDetectorAve td in this.tdetectAve.Values)
					td.Reset();				

				// Cluster analyzers
				foreach (ClusterAnalyzer ca in this.clusterAnalyzer.Values)
					ca.Reset();

                // Update the property analyze recording
                if (Monitoring)
                {
                    resultsMonitoring.Clear();
					resultsMonitoring.AddRecording(Define.MonitoringRecordingID, settings.MEA.ProcessDataChIDs);
				}
                else
                {
                    // The recording is added to the analyze settings and the results before the
                    // averagers restart, so GetRecording below is called for a registered
                    // recording.
                    settings.Analyze.AddRecording(recordingID);					
					this.results.AddRecording(recordingID, settings.MEA.ProcessDataChIDs);
                }
					
				// Every averager is started here, whether or not it was running before the switch.
				foreach (HBAverager hb in this.hbAverager.Values)
					hb.Start(this.settings.Analyze.GetRecording(recordingID).AveragePreHBInterval, this.settings.Analyze.GetRecording(recordingID).AveragePostHBInterval);

				// Assigned inside the lock, before the settings are pushed to the analyzers.
				this.recordingSettings = this.settings.Analyze.GetRecording(recordingID);
			}

			// Set settings to box
			SetRecordingSettingsToToolBox();
		}

		// New raw data arrived
		public void NewRawData(RawDataPacket<int> packet)
		{
			// Detectors are fed under the lock. Their events, and so the handlers below, run
			// during these calls whenever the detectors raise them at once.
			lock (rwl)
			{
				// Each chunk belongs to one channel, and chunk.ID selects that channel's detector
				// and averager.
				foreach (DataChunk<int> chunk in packet.Data.Values)
				{
					// a replayed channel that the MEA's channel list lacks is skipped
					if (!this.hbDetector.ContainsKey(chunk.ID))
						continue;
					this.hbDetector[chunk.ID].AddRawData(chunk);

					// The averager is started on its first data chunk while the averager is
					// enabled, using the current recording's pre/post intervals.
					if (this.settings.Analyze.AveragerOn)
					{
						if (!this.hbAverager[chunk.ID].Running)
							this.hbAverager[chunk.ID].Start(recordingSettings.AveragePreHBInterval, recordingSettings.AveragePostHBInterval);
						this.hbAverager[chunk.ID].AddRawData(chunk);
					}
				}
			}
		}

		// Finish incoming datastream: Analyze not finished cluster groups in buffer and flush
		public void Finish()
		{
			// Flush(long.MaxValue) uses the largest possible time stamp as the limit, so every
			// pending cluster group is analyzed.
			lock (rwl)
			{
				foreach (ClusterAnalyzer ca in this.clusterAnalyzer.Values)
				{
					ca.Flush(long.MaxValue);
				}

				// QT detection in the averages
				if (this.settings.Analyze.QTAnalyzerOn)
				{
					// Runs T detection once per channel on the stored mean. File recordings use
					// average slot 0, and monitoring uses the two-argument lookup. Channels
					// without an average are skipped.
					foreach (var avg in this.tdetectAve)
					{
						Results.Average average = this.Monitoring ? resultsMonitoring.GetAverage(Define.MonitoringRecordingID, avg.Key) : results.GetAverage(this.recordingID, avg.Key, 0);
						if (average != null)
							avg.Value.Detect(average.Mean, this.settings.Analyze.GetRecording(this.recordingID).AveragePreHBInterval);
					}
				}
			}
		}

		// Resend of NaPeaks
		public void DispatchNaPeak(int recordingID)
		{
			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchNaPeak, enTaskState.Running));

			// Reads only the file-backed results; monitoring NaPeaks are not replayed here.
			foreach (int chID in results.GetChIDs(recordingID))
			{
				foreach (NaPeak naPeak in results.GetNaPeaks(recordingID, chID))
				{
					this.EvtNaPeak?.Invoke(this, new NaPeakEventArgs(recordingID, chID, naPeak));
				}
			}

			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchNaPeak, enTaskState.Finished));
		}

		// Dispatch heartbeat per channel from results file
		public void DispatchHeartbeat(int chID)
		{
			// Replays the channel for every recording in the file-backed results.
			DispatchHeartbeat(chID, results.GetRecordingIDs());
		}

		// Dispatch heartbeat per channel and recordings from results file
		public void DispatchHeartbeat(int chID, List<int> recordingIDs)
		{
			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchHeartbeat, enTaskState.Running));

			// this.recordingID is changed for each recording so that the events carry the replayed
			// ID, and it is restored afterwards. No lock is held during the replay.
			int currentRecordingID = this.recordingID;
			foreach (int recordingID in recordingIDs)
			{
                this.recordingID = recordingID;
                // hbDetector must contain chID, otherwise the indexer throws KeyNotFoundException.
                // The channel's detector is reset before each recording is converted.
                hbDetector[chID].Reset();
				foreach (NaPeak naPeak in results.GetNaPeaks(recordingID, chID))
				{
					HBDetector.HBTimeStampEventArgs timeStampEventArgs = hbDetector[chID].GetTimeStampEventArgs(naPeak);
					EvtHBDetected?.Invoke(this, new HBDetectedEventArgs(this.recordingID, timeStampEventArgs));
				}
			}
			this.recordingID = currentRecordingID;

			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchHeartbeat, enTaskState.Finished));
		}

		// Dispatch NaPeak2D from results file
		public void DispatchNaPeak2D(int recordingID)
		{
			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchNaPeak2D, enTaskState.Running));			

			// A recording not in the results raises only the Running/Finished pair.
			if (results.GetRecordingIDs().Contains(recordingID))
			{
				// Replays every stored 2D peak in its stored order.
				for (int i = 0; i < results.GetNaPeaks2D(recordingID).Count; i++)
				{
					NaPeak2D peak2D = results.GetNaPeaks2D(recordingID)[i];
					this.EvtNaPeak2D?.Invoke(this, new NaPeak2DEventArgs(recordingID, peak2D));
				}
			}

			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchNaPeak2D, enTaskState.Finished));
		}
		/// <summary>
		/// Replays one stored 2D peak. index must be a valid position in that recording's list.
		/// </summary>
		public void DispatchNaPeak2D(int recordingID, int index)
		{
			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchNaPeak2D, enTaskState.Running));

			if (results.GetRecordingIDs().Contains(recordingID))
			{
				this.EvtNaPeak2D?.Invoke(this, new NaPeak2DEventArgs(recordingID, results.GetNaPeaks2D(recordingID)[index]));
			}

			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchNaPeak2D, enTaskState.Finished));
		}

		// Dispatch average Signal and its parameters per channel and recording
		public void DispatchAverageHB(int recordingID, int chID)
		{
			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchAverageHB, enTaskState.Running));

			// No event is raised when the recording is unknown or the channel has no stored
			// average; only the state pair is sent.
			if (results.GetRecordingIDs().Contains(recordingID))
			{
				Results.Average average = results.GetAverage(recordingID, chID);
				if (average != null)
					this.EvtHBAverage?.Invoke(this, new HBAverageEventArgs(recordingID, new HBAverager.AverageHBEventArgs(chID, average.From, average.To, average.Mean, average.StdDev, average.Samples)));
			}

			// State event
			EvtState?.Invoke(this, new StateEventArgs(enTask.DispatchAverageHB, enTaskState.Finished));
		}

		// Get heartbeat time stamps per recording and electrode
		// Without cashing
		public Dictionary<int, List<HBDetector.HBTimeStampEventArgs>> GetHeartbeats(int chID)
		{
			// Rebuilt on every call from stored NaPeaks. The monitoring entry is always present,
			// even if empty, followed by one entry per file recording.
			Dictionary<int, List<HBDetector.HBTimeStampEventArgs>> heartbeats
				= new Dictionary<int, List<HBDetector.HBTimeStampEventArgs>>();
			heartbeats.Add(Define.MonitoringRecordingID,
				ParseHeartbeat(chID, resultsMonitoring.GetNaPeaks(Define.MonitoringRecordingID, chID)));

			foreach (int recordingID in results.GetRecordingIDs())
				heartbeats.Add(recordingID,
					ParseHeartbeat(chID, results.GetNaPeaks(recordingID, chID)));

			return heartbeats;
		}


		// Get the propgation path per recording and cluster
		// Without cashing
		public Dictionary<int, List<PropagationPath>> GetPropagationPaths()
		{
			Dictionary<int, List<PropagationPath>> paths =
				new Dictionary<int, List<PropagationPath>>();

			// The monitoring entry is added first and always; file recordings follow.
			paths.Add(Define.MonitoringRecordingID, resultsMonitoring.GetPropagationPath(Define.MonitoringRecordingID));

			foreach (int recordingID in results.GetRecordingIDs())
				paths.Add(recordingID, results.GetPropagationPath(recordingID));

			return paths;
		}

		// Get the signal parameters from average
		// Without cashing
		public Dictionary<int, HBAverager.AverageHBEventArgs> GetHBAverages(int chID)
		{
			Dictionary<int, HBAverager.AverageHBEventArgs> averages
				= new Dictionary<int, HBAverager.AverageHBEventArgs>();

			// Monitoring results
			Results.Average avgMonitoring = resultsMonitoring.GetAverage(Define.MonitoringRecordingID, chID);
			// Unlike GetHeartbeats, a recording or monitoring entry is added only when an average
			// exists.
			if (avgMonitoring != null)
				averages.Add(Define.MonitoringRecordingID,
					new HBAverager.AverageHBEventArgs(chID, avgMonitoring.From, avgMonitoring.To, avgMonitoring.Mean, avgMonitoring.StdDev, avgMonitoring.Samples));

			// Recording results (also, if monitoring was saved)
			foreach (int recordingID in results.GetRecordingIDs())
			{				
				Results.Average avg = results.GetAverage(recordingID, chID);
				if (avg != null)
					averages.Add(recordingID,
						new HBAverager.AverageHBEventArgs(chID, avg.From, avg.To, avg.Mean, avg.StdDev, avg.Samples));
			}
			return averages;
		}



		// Get all recording id's (monitoring is -1, if no monitoring is available, then first recording ID == 0)
		public List<int> GetRecordingIDs()
		{
			// While monitoring, only the monitoring ID is returned, even if the file results hold
			// recordings.
			List<int> recordingIDs = new List<int>();
			if (this.Monitoring)
				recordingIDs.Add(Define.MonitoringRecordingID);
			else
				recordingIDs = results.GetRecordingIDs();

			return recordingIDs;
		}

		// Get NaPeak2D count of a given recording id
		public int GetNaPeak2DCount(int recordingID)
		{
			// Returns 0 for a recording that is neither monitoring nor in the results.
			if (recordingID == Define.MonitoringRecordingID)
				return this.resultsMonitoring.GetNaPeaks2D(recordingID).Count;
			if (this.results.GetRecordingIDs().Contains(recordingID))
				return this.results.GetNaPeaks2D(recordingID).Count;

			return 0;
		}

		// Get naPeak2D
		public NaPeak2D GetNaPeak2D(int recordingID, int index)
		{
			// Returns null for an unknown recording or an index at or beyond the count. Only the
			// upper bound is checked, so index must not be negative.
			if (recordingID == Define.MonitoringRecordingID)
			{
				if (index < this.resultsMonitoring.GetNaPeaks2D(recordingID).Count)
					return this.resultsMonitoring.GetNaPeaks2D(recordingID)[index];
				return null;
			}
			if (this.results.GetRecordingIDs().Contains(recordingID))
			{
				if (index < this.results.GetNaPeaks2D(recordingID).Count)
					return this.results.GetNaPeaks2D(recordingID)[index];
			}
			return null;
		}

		// Get the index of NaPeak2D with the nearest time stamp
		public int GetNaPeak2DIndex(int recordingID, long timeStamp)
		{
			// Linear search for the peak whose time stamp is closest to the query. Ties keep the
			// earlier index because the comparison is strict. An empty list returns 0, and an
			// unknown recording returns -1. Example: time stamps [100, 200, 300] and query 250
			// give differences 150, 50, 50, so index 1.
			if (recordingID == Define.MonitoringRecordingID || this.results.GetRecordingIDs().Contains(recordingID))
			{
				var naPeaks2D = recordingID == Define.MonitoringRecordingID ? this.resultsMonitoring.GetNaPeaks2D(recordingID) : this.results.GetNaPeaks2D(recordingID);
				int foundIndex = 0;
				long minDifference = long.MaxValue;
				for (int i = 0; i < naPeaks2D.Count; i++)
				{
					long diff = Math.Abs(naPeaks2D[i].TimeStamp - timeStamp);
					if (diff < minDifference)
					{
						minDifference = diff;
						foundIndex = i;
					}
				}
				return foundIndex;
			}
			return -1;
		}

		// Analyze path with all available recordings in the results 
		public void AnalyzePath(bool sendEvents)
		{
			// doGUIRefreshing controls whether OnNewPropagationPath raises EvtPath during the
			// re-analysis. It is set back to true afterwards, so live paths are always reported.
			lock (rwl)
			{
				this.doGUIRefreshing = sendEvents;

				if (this.doGUIRefreshing)
					this.EvtState?.Invoke(this, new StateEventArgs(enTask.ReAnalyzePath, enTaskState.Running));

				// RecordingID -1
				if (this.resultsMonitoring.HasRecording(Define.MonitoringRecordingID))
					ReAnalyzePath(Define.MonitoringRecordingID);

				// Other recording id's
				List<int> RecordingIDs = results.GetRecordingIDs();
				for (int i = 0; i < RecordingIDs.Count; ++i)
					ReAnalyzePath(RecordingIDs[i]);

				if (this.doGUIRefreshing)
					this.EvtState?.Invoke(this, new StateEventArgs(enTask.ReAnalyzePath, enTaskState.Finished));

				// Always update the GUI for the next path refreshing
				this.doGUIRefreshing = true;
			}
		}

		// Heartbeat per NaPeak
		private List<HBDetector.HBTimeStampEventArgs> ParseHeartbeat(int chID, List<NaPeak> naPeaks)
		{
			// -1 is the marker for "not yet set". The first beat therefore gets period -1, and
			// each later beat the gap to the previous one. Example: time stamps 1000, 1800, 2500
			// give periods -1, 800, 700.
			long hbTS = -1;
			long hbValue = -1;
			long period = -1;
			long prevTS = -1;
			List<HBDetector.HBTimeStampEventArgs> hbTSs = new List<HBDetector.HBTimeStampEventArgs>();

			// The time stamp type is taken from the current recordingSettings, whichever recording
			// the peaks belong to. A type other than the three handled keeps the previous beat's
			// values.
			foreach (NaPeak na in naPeaks)
			{
				// Get time stamps
				if (this.recordingSettings.HBTimeStampType == enHBTimeStampType.Minimum)
				{
					hbTS = na.MinimumTimeStamp;
					hbValue = na.MinimumAmplitude;
				}
				else if (this.recordingSettings.HBTimeStampType == enHBTimeStampType.Maximum)
				{
					hbTS = na.MaximumTimeStamp;
					hbValue = na.MaximumAmplitude;
				}
				else if (this.recordingSettings.HBTimeStampType == enHBTimeStampType.Slope)
				{
					hbTS = na.SlopeAtTimeStamp;
					hbValue = na.SlopeAtAmplitude;
				}

				// Get period
				if (prevTS != -1)
				{
					// Get the time interval between these beats, except the first one
					period = hbTS - prevTS;
				}
				// Updated after the period is computed, so every beat is measured against the one
				// before it.
				prevTS = hbTS;
				hbTSs.Add(new HBDetector.HBTimeStampEventArgs(chID, hbTS, hbValue, period));
			}
			return hbTSs;
		}

		// Clear the propagation paths and set the NaPeak2D data again to the path analyzers
		private void ReAnalyzePath(int recordingID)
		{
			// this.recordingID is changed so that paths raised by the path analyzers are stored
			// under the recording being re-analyzed (see OnNewPropagationPath). It is restored at
			// the end.
			int currentRecordingID = this.recordingID;

			// Monitoring
			if (recordingID == Define.MonitoringRecordingID)
			{
				List<PropagationPath> paths = resultsMonitoring.GetPropagationPath(recordingID);
				// Stored paths are cleared before the peaks are fed again, so the analysis
				// rebuilds them.
				paths.Clear();
				this.recordingID = recordingID;
				// Pushes the current recordingSettings to the analyzers again; it does not look up
				// settings for the recording being re-analyzed.
				SetRecordingSettingsToToolBox();

				foreach (NaPeak2D naPeak2D in resultsMonitoring.GetNaPeaks2D(recordingID))
					this.pathAnalyzer[naPeak2D.ClusterID].Data(naPeak2D);
			}

			// Recordings
			if (results.HasRecording(recordingID))
			{
				results.GetPropagationPath(recordingID).Clear();
				this.recordingID = recordingID;
				SetRecordingSettingsToToolBox();

				foreach (NaPeak2D naPeak2D in results.GetNaPeaks2D(recordingID))
					this.pathAnalyzer[naPeak2D.ClusterID].Data(naPeak2D);
			}

			this.recordingID = currentRecordingID;
		}


		// Fires if a new averager has arrived
		// Save to results
		private void OnNewAverageHB(object sender, HBAverager.AverageHBEventArgs arg)
		{
			// Each channel gets one average slot per recording. The first average allocates it,
			// and later ones overwrite it. Example: the first average on channel 12 stores -1,
			// AddAverage returns a slot such as 0, and every later SetAverage for channel 12
			// writes slot 0.
			if (this.Monitoring)
			{		
				if (!this.recordingMonAveID.ContainsKey(arg.ChID))
					this.recordingMonAveID.Add(arg.ChID, -1);
				if (this.recordingMonAveID[arg.ChID] == -1)
					this.recordingMonAveID[arg.ChID] = this.resultsMonitoring.AddAverage(Define.MonitoringRecordingID, arg.ChID);
				this.resultsMonitoring.SetAverage(Define.MonitoringRecordingID, arg.ChID, this.recordingMonAveID[arg.ChID], arg.From, arg.To, arg.MeanHB, arg.StdDev, arg.Samples);
			}
			else
			{
				if (!this.recordingAveID.ContainsKey(arg.ChID))
					this.recordingAveID.Add(arg.ChID, -1);
				if (this.recordingAveID[arg.ChID] == -1)
					this.recordingAveID[arg.ChID] = this.results.AddAverage(recordingID, arg.ChID);
				this.results.SetAverage(recordingID, arg.ChID, this.recordingAveID[arg.ChID], arg.From, arg.To, arg.MeanHB, arg.StdDev, arg.Samples);
			}			
			// Raised for monitoring and recordings alike, after the average has been stored.
			this.EvtHBAverage?.Invoke(this, new HBAverageEventArgs(recordingID, arg));
		}

		// Fire, if a new QT observation has arrived from the TDetectionAve
		private void OnTDetection(object sender, TDetectorAve.TDetectionEventArgs e)
		{
			// The T time stamp and amplitude are copied from the detection, and the result is
			// marked as not manually changed.
			QTIntervalAve qtinterval = new QTIntervalAve(-9);
			qtinterval.TTimeStamp = e.TDetection.TimeStamp;
			qtinterval.TAmplitude = e.TDetection.Amplitude;
			qtinterval.ManuallyChanged = false;
			if (this.Monitoring)
			{
				// In monitoring, a detection with time stamp -1 or lower is not stored; file
				// recordings store every detection. The event below is raised in both cases.
				if (e.TDetection.TimeStamp > -1)
					this.resultsMonitoring.SetQTFromAverage(Define.MonitoringRecordingID, e.ChID, qtinterval);
			}
			else
			{
				this.results.SetQTFromAverage(recordingID, e.ChID, qtinterval);
			}
			this.EvtTDetectionInAverage?.Invoke(this, new QTDetectionInAverageEventArgs(recordingID, e));
		}

		// Fires, if a new QT observation has arrived from the TDetectionRaw
		private void OnQTIntervalRaw(TDetectorRaw.TDetectionStatisticsEventArgs e)
		{
			// The statistics object is given a recommendation and then stored as it is.
			QTIntervalRaw qtIntervalRaw = e.TDetectionStatistics;
			qtIntervalRaw.Recommendation = default(QTIntervalRaw.enRecommendedDetection);
			bool undecided = false;

			// A detection side wins when the other was found less than two thirds as often.
			// Example: minimum 5 and maximum 9 gives 5 < 6, so maximum. Minimum 8 and maximum 9 is
			// undecided, because neither 8 < 6 nor 9 < 5.33 holds. With no samples on either side,
			// nothing is stored and no event is raised.
			if (e.TDetectionStatistics.Minimum.Samples > 0 && e.TDetectionStatistics.Maximum.Samples > 0)
			{
				if (e.TDetectionStatistics.Minimum.Samples < 2d * e.TDetectionStatistics.Maximum.Samples / 3d)
					qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Maximum;
				else if (e.TDetectionStatistics.Maximum.Samples < 2d * e.TDetectionStatistics.Minimum.Samples / 3d)
					qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Minimum;
				else
					undecided = true;
			}
			else if (e.TDetectionStatistics.Maximum.Samples > 0)
				qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Maximum;
			else if (e.TDetectionStatistics.Minimum.Samples > 0)
				qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Minimum;
			else
				return;

			// Default decission, if both detections occur nearly equally often
			if (undecided)
			{
				// Time picks the side whose mean time stamp is later, and equal means go to
				// maximum.
				if (this.defaultDecissionRawData == enDefDecissRawData.Time)
				{
					if (e.TDetectionStatistics.Maximum.TimeStampMean >= e.TDetectionStatistics.Minimum.TimeStampMean)
						qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Maximum;
					else
						qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Minimum;
				}
				else if (this.defaultDecissionRawData == enDefDecissRawData.Maximum)
				{
					qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Maximum;
				}
				else if (this.defaultDecissionRawData == enDefDecissRawData.Minimum)
				{
					qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Minimum;
				}
				else if (this.defaultDecissionRawData == enDefDecissRawData.Count)
				{
					// Count picks the side found more often, and equal counts go to maximum.
					if (e.TDetectionStatistics.Maximum.Samples >= e.TDetectionStatistics.Minimum.Samples)
						qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Maximum;
					else
						qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Minimum;
				}
				else if (this.defaultDecissionRawData == enDefDecissRawData.TimeVariance)
				{
					// TimeVariance, the default, picks the side with the more consistent timing;
					// equal deviations go to maximum.
					if (e.TDetectionStatistics.Maximum.TimeStampStdDev <= e.TDetectionStatistics.Minimum.TimeStampStdDev)
						qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Maximum;
					else
						qtIntervalRaw.Recommendation = QTIntervalRaw.enRecommendedDetection.Minimum;
				}
			}

			// The recommendation is stored for the current recording or for monitoring, then
			// reported with the unchanged event statistics.
			if (this.Monitoring)
			{
				this.resultsMonitoring.SetQTFromRawData(Define.MonitoringRecordingID, e.ChannelID, qtIntervalRaw);
			}
			else
			{
				this.results.SetQTFromRawData(recordingID, e.ChannelID, qtIntervalRaw);
			}
			this.EvtTDetectionInRawData?.Invoke(this, new QTDetectionInRawDataEventArgs(recordingID, e));
		}

		// Errors in the time stamp qeue while building up the 2D matrix
		private void OnClusterError(TimeStampQueue.ErrorEventArgs e)
		{
			// Only the two known queue errors are forwarded, each only when enabled, always as
			// fatal and with the queue's message prefixed. Any other queue error is ignored.
			TimeStampQueue.enError error = e.Error;
			if (error == TimeStampQueue.enError.TimeStampOrder)
				if (SendEvtError(Analyzer.enError.TimeStampOrder))
					EvtError?.Invoke(this, new ErrorEventArgs(Analyzer.enError.TimeStampOrder, true, "Child: " + e.Message));
			if (e.Error == TimeStampQueue.enError.TimeStampDoubleEntry)
				if (SendEvtError(Analyzer.enError.TimeStampDoubleEntry))
					EvtError?.Invoke(this, new ErrorEventArgs(Analyzer.enError.TimeStampDoubleEntry, true, "Child: " + e.Message));
		}

		// New detected NaPeaks
		// Save to results
		private void OnNaPeakDetected(object sender, HBDetector.NaPeakEventArgs e)
		{
			// Stored before being raised, so subscribers can already find the peak in the results.
			if (this.Monitoring)
				this.resultsMonitoring.AddNaPeak(Define.MonitoringRecordingID, e.ChID, e.HBNaPeak);
			else
				this.results.AddNaPeak(recordingID, e.ChID, e.HBNaPeak);

			this.EvtNaPeak?.Invoke(this, new NaPeakEventArgs(recordingID, e.ChID, e.HBNaPeak));
		}

		// A node reached a new time stamp...
		private void OnProgressChanged(HBDetector.ProgressEventArgs e)
		{
			// Channels outside every cluster have no entry in chIDClusterID and are ignored.
			if (this.chIDClusterID.ContainsKey(e.ChID))
				this.clusterAnalyzer[this.chIDClusterID[e.ChID]].SetProgress(e.ChID, e.TimeStampTo);
		}

		// Fires if a new heart beat is detected...
		private void OnNewHBTimeStamp(object sender, HBDetector.HBTimeStampEventArgs arg)
		{
			// Order: report the heartbeat, then feed the channel's cluster analyzer, averager and
			// raw QT detector. The switches are read at event time, and the averager and QT
			// lookups need the channel to have those analyzers.
			this.EvtHBDetected?.Invoke(this, new HBDetectedEventArgs(recordingID, arg));

			// Feed cluster analyzers
			if (this.chIDClusterID.ContainsKey(arg.ChID))
				this.clusterAnalyzer[this.chIDClusterID[arg.ChID]].NewHB(arg.ChID, arg.HBTimeStamp);

			// Feed averagers
			if (this.settings.Analyze.AveragerOn)
				this.hbAverager[arg.ChID].AddHBTimeStamp(arg.HBTimeStamp);

			// Feed QT detector
			if (this.settings.Analyze.QTAnalyzerOn)
				this.tdetectRaw[arg.ChID].AddHBTimeStamp(arg.HBTimeStamp);
		}

		// New NaPeak2D from the cluster analyzer
		// Save to results and feed the path analyzer
		private void OnNewNaPeak2D(ClusterAnalyzer.NaPeak2DEventArgs e)
		{
			// Stored first, then reported, then passed to its cluster's path analyzer, which may
			// in turn raise OnNewPropagationPath.
			if (this.Monitoring)
				this.resultsMonitoring.AddNaPeak2D(Define.MonitoringRecordingID, e.NaPeak2D);
			else
				this.results.AddNaPeak2D(recordingID, e.NaPeak2D);

			this.EvtNaPeak2D?.Invoke(this, new NaPeak2DEventArgs(recordingID, e.NaPeak2D));
			// pathAnalyzer must contain the peak's ClusterID; each cluster analyzer has a path
			// analyzer with the same ID.
			this.pathAnalyzer[e.NaPeak2D.ClusterID].Data(e.NaPeak2D);
		}

		// New propagation path from the path analyzer
		// Save to results
		private void OnNewPropagationPath(object sender, PathAnalyzer.PathEventArgs e)
		{
			// Stored under the current recordingID, which ReAnalyzePath changes on purpose during
			// re-analysis.
			if (this.Monitoring)
				this.resultsMonitoring.AddPropagationPath(Define.MonitoringRecordingID, e.Path);
			else
				this.results.AddPropagationPath(recordingID, e.Path);

			// Paths are always stored, but during AnalyzePath(false) they are not reported.
			if (this.doGUIRefreshing)
				this.EvtPath?.Invoke(this, new PathEventArgs(recordingID, e.Path));
		}

		// Connect the setting events
		private void ConnectSettingEvents(SettingsMEA settings)
		{
			// Connect to change of datasource
			settings.DataSource.EvtModifySignal += new PropertyDataSource.ModifySignalEventHandler(OnNewDataSource);

			// Property Analyze						
			settings.Analyze.EvtPropertyChanged += new Property<PropertyAnalyze>.PropertyChangedEventHandler(OnNewAnalyzeSetting);
			// The constructor calls this before any analyzer exists. The handlers walk the
			// analyzer dictionaries, which are empty until SetCardioToolsBox runs.
			settings.Analyze.EvtPropertyAnalyzeRecordingChanged += new PropertyAnalyze.PropertyAnalyzeRecordingChangedEventHandler(OnNewRecordingSetting);
		}

		// Disconnect the setting events
		private void DisconnectSettingEvents(SettingsMEA settings)
		{
			// Disconnect from change of datasource
			settings.DataSource.EvtModifySignal -= new PropertyDataSource.ModifySignalEventHandler(OnNewDataSource);

			// Property Analyze											
			settings.Analyze.EvtPropertyChanged -= new Property<PropertyAnalyze>.PropertyChangedEventHandler(OnNewAnalyzeSetting);
			// Removes the same three handlers, matched by target and method.
			settings.Analyze.EvtPropertyAnalyzeRecordingChanged -= new PropertyAnalyze.PropertyAnalyzeRecordingChangedEventHandler(OnNewRecordingSetting);
		}

		#region EventHandling

		/// <summary>
		/// Updates only the HB detectors. Averagers, QT detectors and cluster analyzers keep their
		/// old Tick and ConversionFactor until SetRecordingSettingsToToolBox reads
		/// settings.DataSource again.
		/// </summary>
		private void OnNewDataSource(object sender, PropertyDataSource.ModifySignalEventArgs e)
		{
			foreach (HBDetector qtObserver in this.hbDetector.Values)
			{
				qtObserver.ConversionFactor = e.ConversionFactor;
				qtObserver.Tick = e.Tick;
			}
		}

		// Setting change of type property analyze
		private void OnNewAnalyzeSetting(object sender)
		{
			// sender is expected to be the PropertyAnalyze instance. Averagers are reset when the
			// averager switch changes or on Default, which stands for every value.
			PropertyAnalyze analyze = (PropertyAnalyze)sender;
			if (analyze.LastChangedValue == PropertyAnalyze.enValue.Enable_AveragerOn || analyze.LastChangedValue == PropertyAnalyze.enValue.Default)
			{
				foreach (HBAverager hb in this.hbAverager.Values)
					hb.Reset();
			}
		}

		// Change in PropertyAnalyzeRecording
		private void OnNewRecordingSetting(object sender, PropertyAnalyze.PropertyAnalyzeRecordingChangedEventArgs e)
		{
			// Restart running averager
			foreach (HBAverager hb in this.hbAverager.Values)
			{
				// Only running averagers are restarted, using the intervals in the event, not in
				// recordingSettings. The handler does not check that the event's recording is the
				// current one.
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.AveragePreHBInterval ||
					e.ChangedValue == PropertyAnalyzeRecording.enValue.AveragePostHBInterval ||
					e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (hb.Running)
					{
						hb.Stop();
						hb.Start(e.PropertyAnalyzeRecording.AveragePreHBInterval, e.PropertyAnalyzeRecording.AveragePostHBInterval);
					}
				}
			}

			// Each update method applies only the values named by ChangedValue; Default applies
			// all of them.
			RunningUpdateHBDetector(e);
			RunningUpdateClusterAnalyzer(e);
			RunningUpdatePathAnalyzer(e);
			RunningUpdateTDetectorAverage(e);
		}

		// ---- Cluster Analyzer updates ----
		private void RunningUpdateClusterAnalyzer(PropertyAnalyze.PropertyAnalyzeRecordingChangedEventArgs e)
		{
			// Cluster analyzers
			foreach (ClusterAnalyzer ca in clusterAnalyzer.Values)
			{
				// Assigned only when the value differs, so an unchanged setting does not reach the
				// analyzer's property setter.
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.PropagationTimeMax || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (ca.PropagationTime != e.PropertyAnalyzeRecording.PropagationTimeMax)
						ca.PropagationTime = e.PropertyAnalyzeRecording.PropagationTimeMax;
				}
				// Same compare-then-assign pattern for the minimum channel count of a cluster.
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.MinimumClusterChannels || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (ca.MinimumClusterChannels != e.PropertyAnalyzeRecording.MinimumClusterChannels)
						ca.MinimumClusterChannels = e.PropertyAnalyzeRecording.MinimumClusterChannels;
				}
			}
		}

		// ---- Path analyze updates ----
		private void RunningUpdatePathAnalyzer(PropertyAnalyze.PropertyAnalyzeRecordingChangedEventArgs e)
		{
			// Path analyzers
			foreach (var analyzer in pathAnalyzer.Values)
			{
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.PropagationPathElectrodeIDs || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					// The lists are compared element by element and in order. Example: [3, 7, 9]
					// against [3, 8, 9] is changed at index 1, while a different count is changed
					// at once.
					bool changed = false;
					if (analyzer.PathChIDs.Count != e.PropertyAnalyzeRecording.PropagationPathElectrodeIDs.Count)
						changed = true;
					else
					{
						for (int i = 0; i < analyzer.PathChIDs.Count; i++)
							if (analyzer.PathChIDs[i] != e.PropertyAnalyzeRecording.PropagationPathElectrodeIDs[i])
							{
								changed = true;
								break;
							}
					}
					if (changed)
					{
						// A new list is built and filled, so the analyzer does not share the
						// settings' list object.
						analyzer.PathChIDs = new List<int>();
						foreach (int pathID in e.PropertyAnalyzeRecording.PropagationPathElectrodeIDs)
							analyzer.PathChIDs.Add(pathID);
					}
				}
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.PropagationPath || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					// The path setting is assigned only when it differs from the analyzer's
					// current value.
					if (analyzer.PropagationPath != e.PropertyAnalyzeRecording.PropagationPath)
						analyzer.PropagationPath = e.PropertyAnalyzeRecording.PropagationPath;
				}
			}
		}

		// ---- TDetector Average updates ----
		private void RunningUpdateTDetectorAverage(PropertyAnalyze.PropertyAnalyzeRecordingChangedEventArgs e)
		{
			// Each T detector property is compared first and assigned only when its value differs.
			foreach (TDetectorAve tdetector in tdetectAve.Values)
			{
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.TDetectorDiffNeighbours || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (tdetector.FirstDiffNeighbours != e.PropertyAnalyzeRecording.TDetectorDiffNeighbours)
						tdetector.FirstDiffNeighbours = e.PropertyAnalyzeRecording.TDetectorDiffNeighbours;
				}

				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.TDetectorNoiseTime || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (tdetector.InterPeakNoiseTime != e.PropertyAnalyzeRecording.TDetectorNoiseTime)
						tdetector.InterPeakNoiseTime = e.PropertyAnalyzeRecording.TDetectorNoiseTime;
				}

				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.TDetectorMinPeakDuration || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (tdetector.MinPeakDuration != e.PropertyAnalyzeRecording.TDetectorMinPeakDuration)
						tdetector.MinPeakDuration = e.PropertyAnalyzeRecording.TDetectorMinPeakDuration;
				}

				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.TDetectorPeakFactor || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (tdetector.PeakFactor != e.PropertyAnalyzeRecording.TDetectorPeakFactor)
						tdetector.PeakFactor = e.PropertyAnalyzeRecording.TDetectorPeakFactor;
				}

				// Refresh search interval
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.TDetectorSearchStart || e.ChangedValue == PropertyAnalyzeRecording.enValue.TDetectorSearchStop || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					// A change to either offset resets both through SetSearchInterval, keeping the
					// pair consistent.
					if (tdetector.SearchIntervalStartOffset != e.PropertyAnalyzeRecording.TDetectorSearchStart
					|| tdetector.SearchIntervalStopOffset != e.PropertyAnalyzeRecording.TDetectorSearchStop)
						tdetector.SetSearchInterval(e.PropertyAnalyzeRecording.TDetectorSearchStart, e.PropertyAnalyzeRecording.TDetectorSearchStop);
				}

				// The detection mode follows the same compare-then-assign rule.
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.TDetectorDetectionMode || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (tdetector.TDetectionMode != e.PropertyAnalyzeRecording.TDetectorDetectionMode)
						tdetector.TDetectionMode = e.PropertyAnalyzeRecording.TDetectorDetectionMode;
				}
			}
		}

		// ---- HBDetector updates ----
		private void RunningUpdateHBDetector(PropertyAnalyze.PropertyAnalyzeRecordingChangedEventArgs e)
		{
			// HB detectors
			foreach (HBDetector hb in hbDetector.Values)
			{
				// HBDetector properties

				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.DetectDeadTime || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					// Every HB detector setting follows the same compare-then-assign rule for its
					// own ChangedValue or Default.
					if (hb.DeadTime != e.PropertyAnalyzeRecording.DetectDeadTime)
						hb.DeadTime = e.PropertyAnalyzeRecording.DetectDeadTime;
				}

				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.DetectFixedThreshold || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (hb.UserDefinedThreshold != e.PropertyAnalyzeRecording.DetectFixedThreshold)
						hb.UserDefinedThreshold = e.PropertyAnalyzeRecording.DetectFixedThreshold;
				}

				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.DetectMaxRiseTime || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (hb.MaxRiseTime != e.PropertyAnalyzeRecording.DetectMaxRiseTime)
						hb.MaxRiseTime = e.PropertyAnalyzeRecording.DetectMaxRiseTime;
				}
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.DetectMinRiseTime || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{					
						// MinRiseTime and MaxRiseTime are updated independently, so a single event
						// changes only one of them unless it is Default.
						if (hb.MinRiseTime != e.PropertyAnalyzeRecording.DetectMinRiseTime)
						hb.MinRiseTime = e.PropertyAnalyzeRecording.DetectMinRiseTime;
				}

				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.DetectSearchInterval || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (hb.DetectSearchInterval != e.PropertyAnalyzeRecording.DetectSearchInterval)
						hb.DetectSearchInterval = e.PropertyAnalyzeRecording.DetectSearchInterval;
				}

				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.DetectStdDevFactor || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (hb.SignalDefinedThreshold != e.PropertyAnalyzeRecording.DetectStdDevFactor)
						hb.SignalDefinedThreshold = e.PropertyAnalyzeRecording.DetectStdDevFactor;
				}

				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.HBDetectMode || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (hb.HBDetectMode != e.PropertyAnalyzeRecording.HBDetectMode)
						hb.HBDetectMode = e.PropertyAnalyzeRecording.HBDetectMode;
				}
				// The min/max mode and the time stamp type are separate settings, each handled on
				// its own.
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.HBMinMaxMode || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (hb.HBMinMaxMode != e.PropertyAnalyzeRecording.HBMinMaxMode)
						hb.HBMinMaxMode = e.PropertyAnalyzeRecording.HBMinMaxMode;
				}
				// ParseHeartbeat reads the time stamp type from recordingSettings, not from the
				// detectors updated here.
				if (e.ChangedValue == PropertyAnalyzeRecording.enValue.HBTimeStampType || e.ChangedValue == PropertyAnalyzeRecording.enValue.Default)
				{
					if (hb.HBTimeStampType != e.PropertyAnalyzeRecording.HBTimeStampType)
						hb.HBTimeStampType = e.PropertyAnalyzeRecording.HBTimeStampType;
				}
			}
		}

		#endregion EventHandling

	}
}
