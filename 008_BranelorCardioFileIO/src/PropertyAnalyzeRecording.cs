using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.CardioTools;
using CaldaNor;

namespace Branelor.CardioFileIO
{
    /// <summary>Stores all properties for spike and HB bursts analysis per MCRecording.</summary>
    public class PropertyAnalyzeRecording : Property<PropertyAnalyzeRecording>
    {
        /// <summary>Property changed enum.</summary>
        /// <remarks>A flag to tell which property value was changed last.</remarks>
        public enum enValue : int
        {
            All,
            /// <summary>RecordingID</summary>
            RecordingID,
            /// <summary>AnalyzeThisRecording</summary>
            AnalyzeThisRecording,
            /// <summary>RawDataCutOuts</summary>
            RawDataCutOuts,
            /// <summary>RawDataCutOutsType</summary>
            RawDataCutOutsType,
            /// <summary>HBDetectOn</summary>
            HBDetectionOn,
            /// <summary>DetectMinRiseTime</summary>
            DetectMinRiseTime,
            /// <summary>DetectMaxRiseTime</summary>
            DetectMaxRiseTime,
            /// <summary>DetectStdDevFactor</summary>
            DetectStdDevFactor,
            /// <summary>DetectFixedThreshold</summary>
            DetectFixedThreshold,
            /// <summary>DetectDeadTime</summary>
            DetectDeadTime,
            /// <summary>DetectSearchInterval</summary>
            DetectSearchInterval,
            /// <summary>HBDetectMode</summary>
            HBDetectMode,
            /// <summary>HBMinMaxMode</summary>
            HBMinMaxMode,
            /// <summary>HBTimeStampType</summary>
            HBTimeStampType,
            /// <summary>PropagationOn</summary>
            PropagationOn,
            /// <summary>MinimumClusterChannels</summary>
            MinimumClusterChannels,
            /// <summary>PropagationTimeMax</summary>
            PropagationTimeMax,
            /// <summary>PropagationUnit</summary>
            PropagationUnit,
            /// <summary>PropagationPath</summary>
            PropagationPath,
            /// <summary>PropagationPathElectrodeIDs</summary>
            PropagationPathElectrodeIDs,
            /// <summary>AveragePreHBInterval</summary>
            AveragePreHBInterval,
            /// <summary>AveragePostHBInterval</summary>
            AveragePostHBInterval,
            /// <summary>TDetectorDiffNeighbours</summary>
            TDetectorDiffNeighbours,
            /// <summary>TDetectorPeakFactor</summary>
            TDetectorPeakFactor,
            /// <summary>TDetectorNoiseTime</summary>
            TDetectorNoiseTime,
            /// <summary>TDetectorMinPeakDuration</summary>
            TDetectorMinPeakDuration,
            /// <summary>TDetectorDetectionMode</summary>
            TDetectorDetectionMode,
            /// <summary>TDetectorSearchStart</summary>
            TDetectorSearchStart,
            /// <summary>TDetectorSearchStop</summary>
            TDetectorSearchStop,
            /// <summary>All values (same as All)</summary>
            Default = All
        }

        /// <summary>Contains information about one time segment (with start and stop time).</summary>
        public class CutOut : IComparable
        {
            private long _start;
            /// <summary>Get or set the start time of a CutOut.</summary>
            /// <value>Start time in microseconds.</value>
            public long Start
            {
                get { return _start; }
                set { _start = value; }
            }
            private long _stop;
            /// <summary>Get or set the stop time of a CutOut.</summary>
            /// <value>Stop time in microseconds.</value>
            public long Stop
            {
                get { return _stop; }
                set { _stop = value; }
            }

            /// <summary>Copy values from another CutOut to itself.</summary>
            /// <param name="cutOut">CutOut object to copy from.</param>
            public void DeepCopy(CutOut cutOut)
            {
                Start = cutOut.Start;
                Stop = cutOut.Stop;
            }

            /// <summary>Copy all values to a new instance of CutOut.</summary>
            /// <returns>New instance of CutOut as a deep copy from this one.</returns>
            public CutOut DeepCopy()
            {
                return new CutOut() { Start = this.Start, Stop = this.Stop };
            }

            /// <summary>Compare this and another CutOut object.</summary>
            /// <param name="obj">Other CutOut object to compare.</param>
            /// <returns>1 for this is greater than the other, 0 for equal, -1 for other is greater</returns>
            public int CompareTo(object obj)
            {
                if(obj is CutOut)
                {
                    CutOut other = (CutOut)obj;
                    return (this.Start > other.Start ? 1 : (this.Start < other.Start ? -1 : (this.Stop > other.Stop ? 1 : (this.Stop < other.Stop ? -1 : 0))));
                }
                throw (new ArgumentException("object is not a CutOut"));
            }
        }

        /// <summary>Specified how the cut outs should be applied.</summary>
        public enum enCutOutType
        {
            /// <summary>The cut outs will be excluded from raw data stream.</summary>
            Exclude,
            /// <summary>The cut cuts will be included in raw data stream.</summary>
            Include
        }

        private const int _version = 2;
        private const string _tag = "AnalyzeRecording";
        private int _recordingID;
        private bool _analyzeThisRecording;
        private bool _hbDetectOn = false;
        private long _detectMinRiseTime = -1;
        private long _detectMaxRiseTime = -1;
        private long _detectFixedThreshold = -1;
        private long _detectStdDevFactor = -1;
        private long _detectDeadTime = -1;
        private long _detectSearchInterval = -1;
        private long _propagationTimeMax = -1;
        private int _minimumClusterChannels = 1;
        private List<int> _propagationPathElectrodeIDs = new List<int>();
        private long _averagePreHBInterval = -1;
        private long _averagePostHBInterval = -1;
        private int _tDetectorDiffNeighbours = -1;
        private int _tDetectorPeakFactor = -1;
        private long _tDetectorNoiseTime = -1;
        private long _tDetectorMinPeakDuration = -1;
        private long _tDetectorSearchStart = -1;
        private long _tDetectorSearchStop = -1;
        private List<CutOut> _rawdataCutOuts = new List<CutOut>();
        private enHBDetectMode _hbDetectMode;
        private enHBTimeStampType _hbTimeStampType;
        private enHBMinMaxMode _hbMinMaxMode;
        private enCutOutType _rawdataCutOutsType;
        private bool _propagationOn = false;
        private enPropagationPath _propagationPath;
        private enPropagationUnit _propagationUnit;
        private enTDetectionTarget _tDetectorDetectionMode;
        private enValue _lastChangedValue;

        /// <summary>Get last changed propertie value (see enValue enum)</summary>
        public enValue LastChangedValue
        {
            get { return _lastChangedValue; }
            private set { _lastChangedValue = value; }
        }

        /// <summary>Selector for the list of PropertyAnalyzeRecordings and the MCRecording files.</summary>
        /// <remarks>The ID of the recording to which the file belongs to.</remarks>
        public int RecordingID
        {
            get { return _recordingID; }
            set { _recordingID = value; LastChangedValue = enValue.RecordingID; NotifyParameterChange(); }
        }

        /// <summary>AnalyzeThisRecording</summary>
        public bool AnalyzeThisRecording
        {
            get { return _analyzeThisRecording; }
            set { _analyzeThisRecording = value; LastChangedValue = enValue.AnalyzeThisRecording; NotifyParameterChange(); }
        }

        /// <summary>Get or set a list of start and stop times in which the raw data signal is excluded or replaced by artificial values for HB and spike detection.</summary>
        public List<CutOut> RawDataCutOuts
        {
            get { return _rawdataCutOuts; }
            set { _rawdataCutOuts = value; LastChangedValue = enValue.RawDataCutOuts; NotifyParameterChange(); }
        }

        /// <summary>Specified how the cut outs should be applied.</summary>
        public enCutOutType RawDataCutOutsType
        {
            get { return _rawdataCutOutsType; }
            set { _rawdataCutOutsType = value; LastChangedValue = enValue.RawDataCutOutsType; NotifyParameterChange(); }
        }

        /// <summary>HBDetectionOn</summary>
        public bool HBDetectOn
        {
            get { return _hbDetectOn; }
            set { _hbDetectOn = value; LastChangedValue = enValue.HBDetectionOn; NotifyParameterChange(); }
        }

        /// <summary>Get or set the minimum rise time of the r peak. (as string)</summary>
        public string DetectMinRiseTimeAS
        {
            get { return CaldaNor.Convert.Time(DetectMinRiseTime); }
            set { DetectMinRiseTime = CaldaNor.Convert.Time(value); }
        }

        /// <summary>Get or set the minimum rise time of the r peak. (in microseconds)</summary>
        public long DetectMinRiseTime
        {
            get { return _detectMinRiseTime; }
            set { _detectMinRiseTime = value; LastChangedValue = enValue.DetectMinRiseTime; NotifyParameterChange(); }
        }

        /// <summary>Get or set the maximum rise time of the r peak. (as string)</summary>
        public string DetectMaxRiseTimeAS
        {
            get { return CaldaNor.Convert.Time(DetectMaxRiseTime); }
            set { DetectMaxRiseTime = CaldaNor.Convert.Time(value); }
        }

        /// <summary>Get or set the maximum rise time of the r peak. (in microseconds)</summary>
        public long DetectMaxRiseTime
        {
            get { return _detectMaxRiseTime; }
            set { _detectMaxRiseTime = value; LastChangedValue = enValue.DetectMaxRiseTime; NotifyParameterChange(); }
        }

        /// <summary>Get or set the detect std dev factor. (as string)</summary>
        public string DetectStdDevFactorAS
        {
            get { return DetectStdDevFactor.ToString(); }
            set { DetectStdDevFactor = long.Parse(value); }
        }

        /// <summary>Get or set the detect std dev factor. (in micro volts)</summary>
        public long DetectStdDevFactor
        {
            get { return _detectStdDevFactor; }
            set { _detectStdDevFactor = value; LastChangedValue = enValue.DetectStdDevFactor; NotifyParameterChange(); }
        }

        /// <summary>Get or set the detect fixed threshold. (as string)</summary>
        public string DetectFixedThresholdAS
        {
            get { return CaldaNor.Convert.Voltage(DetectFixedThreshold, -9); }
            set { DetectFixedThreshold = CaldaNor.Convert.Voltage(value, -9); }
        }

        /// <summary>Get of set the detect fixed threshold. Must be zero or greater than 0. (in nano volts)</summary>
        public long DetectFixedThreshold
        {
            get { return _detectFixedThreshold; }
            set { _detectFixedThreshold = value; LastChangedValue = enValue.DetectFixedThreshold; NotifyParameterChange(); }
        }

        /// <summary>Get or set the detect dead time. (as string)</summary>
        public string DetectDeadTimeAS
        {
            get { return CaldaNor.Convert.Time(DetectDeadTime); }
            set { DetectDeadTime = CaldaNor.Convert.Time(value); }
        }

        /// <summary>Get or set the detect dead time. (in microseconds)</summary>
        public long DetectDeadTime
        {
            get { return _detectDeadTime; }
            set { _detectDeadTime = value; LastChangedValue = enValue.DetectDeadTime; NotifyParameterChange(); }
        }

        /// <summary>Get or set the detect search interval. (as string)</summary>
        public string DetectSearchIntervalAS
        {
            get { return "± " + CaldaNor.Convert.Time(DetectSearchInterval/2); }
            set { DetectSearchInterval = CaldaNor.Convert.Time(value); }
        }

        /// <summary>Get or set the detect search interval. (in microseconds)</summary>
        public long DetectSearchInterval
        {
            get { return _detectSearchInterval; }
            set { _detectSearchInterval = value; LastChangedValue = enValue.DetectSearchInterval; NotifyParameterChange(); }
        }

        /// <summary>Get or set the HB detection mode.</summary>
        public string HBDetectModeAS
        {
            get { return HBDetectMode.ToString(); }
            set { HBDetectMode = (enHBDetectMode)Enum.Parse(typeof(enHBDetectMode), value); }
        }

        /// <summary>HBDetectMode</summary>
        public enHBDetectMode HBDetectMode
        {
            get { return _hbDetectMode; }
            set { _hbDetectMode = value; LastChangedValue = enValue.HBDetectMode; NotifyParameterChange(); }
        }

        /// <summary>Get or set the HB maximum or minimum reference mode.</summary>
        public string HBMinMaxTypeAS
        {
            get { return HBMinMaxMode.ToString(); }
            set { HBMinMaxMode = (enHBMinMaxMode)Enum.Parse(typeof(enHBMinMaxMode), value); }
        }

        /// <summary>Get or set the HB maximum or minimum reference mode.</summary>
        public enHBMinMaxMode HBMinMaxMode
        {
            get { return _hbMinMaxMode; }
            set { _hbMinMaxMode = value; LastChangedValue = enValue.HBMinMaxMode; NotifyParameterChange(); }
        }

        /// <summary>Get or set the HB time stamp type.</summary>
        public string HBTimeStampTypeAS
        {
            get { return _hbTimeStampType.ToString(); }
            set { HBTimeStampType = (enHBTimeStampType)Enum.Parse(typeof(enHBTimeStampType), value); }
        }

        /// <summary>Get or set the HB time stamp type.</summary>
        public enHBTimeStampType HBTimeStampType
        {
            get { return _hbTimeStampType; }
            set { _hbTimeStampType = value; LastChangedValue = enValue.HBTimeStampType; NotifyParameterChange(); }
        }

        /// <summary>Get or set the PropagationOn.</summary>
        public bool PropagationOn
        {
            get { return _propagationOn; }
            set { _propagationOn = value; LastChangedValue = enValue.PropagationOn; NotifyParameterChange(); }
        }

        /// <summary>Get or set the minimum number of connected channels in a cluster.</summary>
        public int MinimumClusterChannels
        {
            get { return _minimumClusterChannels; }
            set { _minimumClusterChannels = value; LastChangedValue = enValue.MinimumClusterChannels; NotifyParameterChange(); }
        }

        /// <summary>Get or set the maximum permissible difference between the activation times of the channels in the propagation path.</summary>
        public long PropagationTimeMax
        {
            get { return _propagationTimeMax; }
            set {
                _propagationTimeMax = value; LastChangedValue = enValue.PropagationTimeMax; NotifyParameterChange();
            }
        }

        /// <summary>Get or set the maximum permissible difference between the activation times of the channels in the propagation path. (as string)</summary>
        public string PropagationTimeMaxAS
        {
            get { return CaldaNor.Convert.Time(this.PropagationTimeMax); }
            set { PropagationTimeMax = CaldaNor.Convert.Time(value); }
        }

        /// <summary>Get or set the unit used for the velocity of propagation (Micrometers/Second, Millimeters/Second).</summary>
        public enPropagationUnit PropagationUnit
        {
            get { return _propagationUnit; }
            set { _propagationUnit = value; LastChangedValue = enValue.PropagationUnit; NotifyParameterChange(); }
        }

        /// <summary>Get or set the unit used for the velocity of propagation (Micrometers/Second, Millimeters/Second).(as string)</summary>
        public string PropagationUnitAS
        {
            get { return PropagationUnit.ToString(); }
            set { PropagationUnit = (enPropagationUnit)Enum.Parse(typeof(enPropagationUnit), value); }
        }

        /// <summary>Get or set the propagation path for the calculation of the velocity of propagation (all, horizontal, vertical, diagonal_a, diagonal_b).</summary>
        public enPropagationPath PropagationPath
        {
            get { return _propagationPath; }
            set { _propagationPath = value; LastChangedValue = enValue.PropagationPath; NotifyParameterChange(); }
        }

        /// <summary>Get or set the electrode ids if propagation path is set to choice electrodes.</summary>
        public List<int> PropagationPathElectrodeIDs
        {
            get { return _propagationPathElectrodeIDs; }
            set { _propagationPathElectrodeIDs = value; LastChangedValue = enValue.PropagationPathElectrodeIDs;  NotifyParameterChange(); }
        }

        /// <summary>Get or set the average pre HB interval. (in microseconds)</summary>
        public long AveragePreHBInterval
        {
            get { return _averagePreHBInterval; }
            set { _averagePreHBInterval = value; LastChangedValue = enValue.AveragePreHBInterval; NotifyParameterChange(); }
        }

        /// <summary>Get or set the average post HB interval. (in microseconds)</summary>
        public long AveragePostHBInterval
        {
            get { return _averagePostHBInterval; }
            set { _averagePostHBInterval = value; TDetectorSearchStop = _averagePostHBInterval; LastChangedValue = enValue.AveragePostHBInterval; NotifyParameterChange(); }
        }

        /// <summary>Get or set the tdetector diff neighbours.</summary>
        public int TDetectorDiffNeighbours
        {
            get { return _tDetectorDiffNeighbours; }
            set { _tDetectorDiffNeighbours = value; LastChangedValue = enValue.TDetectorDiffNeighbours; NotifyParameterChange(); }
        }

        /// <summary>Get or set the t detector peak factor.</summary>
        public int TDetectorPeakFactor
        {
            get { return _tDetectorPeakFactor; }
            set { _tDetectorPeakFactor = value; LastChangedValue = enValue.TDetectorPeakFactor; NotifyParameterChange(); }
        }

        /// <summary>Get or set the t detector noise time. (in microseconds)</summary>
        public long TDetectorNoiseTime
        {
            get { return _tDetectorNoiseTime; }
            set { _tDetectorNoiseTime = value; LastChangedValue = enValue.TDetectorNoiseTime; NotifyParameterChange(); }
        }

        /// <summary>Get or set the t detector min peak duration. (in microseconds)</summary>
        public long TDetectorMinPeakDuration
        {
            get { return _tDetectorMinPeakDuration; }
            set { _tDetectorMinPeakDuration = value; LastChangedValue = enValue.TDetectorMinPeakDuration; NotifyParameterChange(); }
        }

        /// <summary>TDetectorDetectionMode</summary>
        public enTDetectionTarget TDetectorDetectionMode
        {
            get { return _tDetectorDetectionMode; }
            set { _tDetectorDetectionMode = value; LastChangedValue = enValue.TDetectorDetectionMode; NotifyParameterChange(); }
        }

        /// <summary>Get or set the t detector search start. (in microseconds)</summary>
        public long TDetectorSearchStart
        {
            get { return _tDetectorSearchStart; }
            set { _tDetectorSearchStart = value; LastChangedValue = enValue.TDetectorSearchStart; NotifyParameterChange(); }
        }

        /// <summary>Get or set the t detector search stop. (in microseconds)</summary>
        public long TDetectorSearchStop
        {
            get { return _tDetectorSearchStop; }
            set { _tDetectorSearchStop = value; LastChangedValue = enValue.TDetectorSearchStop; NotifyParameterChange(); }
        }

        /// <summary>Constructor of a PropertyAnalyzeRecording.</summary>
        public PropertyAnalyzeRecording()
        {
            Reset();
        }

        /// <summary>Reset all values to default values.</summary>
        public override void Reset()
        {
            AnalyzeThisRecording = true;
            _hbDetectMode = enHBDetectMode.NoTCalc;
            _hbTimeStampType = enHBTimeStampType.Max;
            _hbMinMaxMode = enHBMinMaxMode.TwentyPercent;
            DetectMinRiseTimeAS = "-1 Milliseconds";
            DetectMaxRiseTimeAS = "-1 Microseconds";
            DetectStdDevFactorAS = "-1";
            DetectFixedThresholdAS = "-1 Voltage";
            DetectDeadTimeAS = "-1 Microseconds";
            DetectSearchIntervalAS = "-1 Microseconds";
            PropagationPath = enPropagationPath.EntireArray;
            PropagationTimeMaxAS = "-1 Microseconds";
            MinimumClusterChannels = 9;  
            RawDataCutOuts = new List<CutOut>();
            RawDataCutOutsType = PropertyAnalyzeRecording.enCutOutType.Exclude;
            AveragePreHBInterval = 50000;
            AveragePostHBInterval = 500000;
            TDetectorSearchStart = 50000;
            TDetectorDiffNeighbours = 100;
            TDetectorPeakFactor = 2000;
            TDetectorNoiseTime = 20000;
            TDetectorMinPeakDuration = 2000;
            TDetectorDetectionMode = enTDetectionTarget.Negative;
        }

        /// <summary>Take over all values from another PropertyAnalyzie.</summary>
        /// <param name="property">The values are taken over from this PropertyAnalyzieRecording.</param>
        /// <param name="notify">Send notification or not?</param>
        public override void DeepCopy(PropertyAnalyzeRecording property, bool notify)
        {
            bool currentNotify = this.Notify;
            this.Notify = false;

            this.AnalyzeThisRecording = property.AnalyzeThisRecording;
            this.AveragePostHBInterval = property.AveragePostHBInterval;
            this.AveragePreHBInterval = property.AveragePreHBInterval;
            this.DetectDeadTime = property.DetectDeadTime;
            this.DetectFixedThreshold = property.DetectFixedThreshold;
            this.DetectMaxRiseTime = property.DetectMaxRiseTime;
            this.DetectMinRiseTime = property.DetectMinRiseTime;
            this.DetectSearchInterval = property.DetectSearchInterval;
            this.DetectStdDevFactor = property.DetectStdDevFactor;
            this.HBDetectMode = property.HBDetectMode;
            this.HBDetectOn = property.HBDetectOn;
            this.HBMinMaxMode = property.HBMinMaxMode;
            this.HBTimeStampType = property.HBTimeStampType;
            this.MinimumClusterChannels = property.MinimumClusterChannels;
            this.PropagationOn = property.PropagationOn;
            this.PropagationPath = property.PropagationPath;
            this.PropagationPathElectrodeIDs.Clear();
            foreach (int i in property.PropagationPathElectrodeIDs)
                this.PropagationPathElectrodeIDs.Add(i);
            this.PropagationTimeMax = property.PropagationTimeMax;
            this.PropagationUnit = property.PropagationUnit;
            this.RawDataCutOuts.Clear();
            foreach (CutOut c in property.RawDataCutOuts)
            {
                CutOut newC = new CutOut();
                newC.DeepCopy(c);
                this.RawDataCutOuts.Add(newC);
            }
            this.RawDataCutOutsType = property.RawDataCutOutsType;
            this.RecordingID = property.RecordingID;
            this.TDetectorDetectionMode = property.TDetectorDetectionMode;
            this.TDetectorDiffNeighbours = property.TDetectorDiffNeighbours;
            this.TDetectorMinPeakDuration = property.TDetectorMinPeakDuration;
            this.TDetectorNoiseTime = property.TDetectorNoiseTime;
            this.TDetectorPeakFactor = property.TDetectorPeakFactor;
            this.TDetectorSearchStart = property.TDetectorSearchStart;
            this.TDetectorSearchStop = property.TDetectorSearchStop;
            this.Version = property.Version;
            LastChangedValue = enValue.All;

            this.Notify = notify;
            NotifyParameterChange();
            Notify = currentNotify;
        }

        /// <summary>Copy all values from this to a new instance of PropertyAnalyzeRecording</summary>
        /// <returns>New instance of PropertyAnalyzeRecording as a deep copy from this one.</returns>
        public override PropertyAnalyzeRecording DeepCopy()
        {
            PropertyAnalyzeRecording newProperty = new PropertyAnalyzeRecording();
            newProperty.Notify = false;

            newProperty.AnalyzeThisRecording = AnalyzeThisRecording;
            newProperty.AveragePostHBInterval = AveragePostHBInterval;
            newProperty.AveragePreHBInterval = AveragePreHBInterval;
            newProperty.DetectDeadTime = DetectDeadTime;
            newProperty.DetectFixedThreshold = DetectFixedThreshold;
            newProperty.DetectMaxRiseTime = DetectMaxRiseTime;
            newProperty.DetectMinRiseTime = DetectMinRiseTime;
            newProperty.DetectSearchInterval = DetectSearchInterval;
            newProperty.DetectStdDevFactor = DetectStdDevFactor;
            newProperty.HBDetectMode = HBDetectMode;
            newProperty.HBDetectOn = HBDetectOn;
            newProperty.HBMinMaxMode = HBMinMaxMode;
            newProperty.HBTimeStampType = HBTimeStampType;
            newProperty.MinimumClusterChannels = MinimumClusterChannels;
            newProperty.PropagationOn = PropagationOn;
            newProperty.PropagationPath = PropagationPath;
            newProperty.PropagationPathElectrodeIDs = new List<int>();
            for (int i = 0; i < PropagationPathElectrodeIDs.Count; i++)
                newProperty.PropagationPathElectrodeIDs.Add(PropagationPathElectrodeIDs[i]);
            newProperty.PropagationTimeMax = PropagationTimeMax;
            newProperty.PropagationUnit = PropagationUnit;
            newProperty.RawDataCutOuts = new List<CutOut>();
            for (int i = 0; i < RawDataCutOuts.Count; i++)
            {
                CutOut c = new CutOut();
                c.Start = this.RawDataCutOuts[i].Start;
                c.Stop = this.RawDataCutOuts[i].Stop;
                newProperty.RawDataCutOuts.Add(c);
            }
            newProperty.RawDataCutOutsType = RawDataCutOutsType;
            newProperty.RecordingID = RecordingID;
            newProperty.TDetectorDetectionMode = TDetectorDetectionMode;
            newProperty.TDetectorDiffNeighbours = TDetectorDiffNeighbours;
            newProperty.TDetectorMinPeakDuration = TDetectorMinPeakDuration;
            newProperty.TDetectorNoiseTime = TDetectorNoiseTime;
            newProperty.TDetectorPeakFactor = TDetectorPeakFactor;
            newProperty.TDetectorSearchStart = TDetectorSearchStart;
            newProperty.TDetectorSearchStop = TDetectorSearchStop;

            newProperty.Notify = true;
            return newProperty;
        }

        /// <summary>Get a list of Cutouts of raw data ROI's valid to analyze with respect to RawDataCutOuts and HBDetectTimeMax.</summary>
        /// <param name="tick">The tick.</param>
        /// <param name="recordingDuration">Duration Time of the Recroding file</param>
        /// <returns>List of time segments of ROI's (start and stop times in micro seconds</returns>
        public List<CutOut> GetROIToAnalyze(long tick, long recordingDuration)
        {
            List<CutOut> toAnalyze = new List<CutOut>();
            List<CutOut> overlap = new List<CutOut>();
            CutOut[] cutouts = new CutOut[RawDataCutOuts.Count];
            RawDataCutOuts.CopyTo(cutouts);
            List<CutOut> lCutOuts = new List<CutOut>();
            lCutOuts.AddRange(cutouts);
            lCutOuts.Sort();
            while (lCutOuts.Count > 0)
            {
                if (lCutOuts[0].Stop < 0)
                {
                    lCutOuts.RemoveAt(0);
                    continue;       // Cut out before analyze range.
                }
                if (lCutOuts[0].Start > recordingDuration)
                {
                    lCutOuts.RemoveAt(0);
                    continue;       // no cut outs inside to analyze range
                }
                CutOut cut = lCutOuts[0].DeepCopy();
                lCutOuts.RemoveAt(0);
                while (lCutOuts.Count > 0)
                {
                    if (cut.Stop + tick < lCutOuts[0].Start)
                        break;
                    if (cut.Stop < lCutOuts[0].Stop)
                    {
                        cut.Stop = lCutOuts[0].Stop;
                        lCutOuts.RemoveAt(0);
                    }
                    else
                        lCutOuts.RemoveAt(0);
                }
                if (cut.Start < 0)
                    cut.Start = 0;
                if (cut.Stop > recordingDuration)
                    cut.Stop = recordingDuration;
                overlap.Add(cut);
            }

            if (RawDataCutOutsType == enCutOutType.Exclude)
            {
                long start = 0;
                long stop = recordingDuration;
                if (overlap.Count > 0)
                {
                    if (overlap[0].Start <= 0)
                    {
                        start = overlap[0].Stop + tick;
                        overlap.RemoveAt(0);
                    }
                    if (overlap.Count > 0)
                    {
                        if (overlap[overlap.Count - 1].Stop >= recordingDuration)
                        {
                            stop = overlap[overlap.Count - 1].Start - tick;
                            overlap.RemoveAt(overlap.Count - 1);
                        }
                    }
                }
                if (overlap.Count > 0)
                {
                    for (int i = 0; i <= overlap.Count; i++)
                    {
                        CutOut co = new CutOut();
                        if (i == 0)
                        {
                            co.Start = start;
                            co.Stop = overlap[i].Start - tick;
                        }
                        else if (i == overlap.Count)
                        {
                            co.Start = overlap[i - 1].Stop + tick;
                            co.Stop = stop;
                        }
                        else
                        {
                            co.Start = overlap[i - 1].Stop + tick;
                            co.Stop = overlap[i].Start - tick;
                        }
                        toAnalyze.Add(co);
                    }
                }
                else if (start < stop)
                {
                    CutOut co = new CutOut();
                    co.Start = start;
                    co.Stop = stop;
                    toAnalyze.Add(co);
                }
            }
            else
                toAnalyze = overlap;
            return toAnalyze;
        }

        /// <summary>Write all values from the PropertyAnalysisRecording object in a xml writer stream.</summary>
        /// <param name="writer">Reference to a XmlWriter that will write the internal values of the object.</param>
        public void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(_tag);
            {
                writer.WriteAttributeString("Version", _version.ToString());
                writer.WriteElementString("RecordingID", RecordingID.ToString());
                writer.WriteElementString("AnalyzeThisRecording", AnalyzeThisRecording.ToString());
                writer.WriteStartElement("RawDataCutOuts");
                {
                    writer.WriteAttributeString("cutOutType", RawDataCutOutsType.ToString());
                    writer.WriteAttributeString("count", RawDataCutOuts.Count.ToString());
                    foreach (CutOut c in RawDataCutOuts)
                    {
                        writer.WriteElementString("Start", c.Start.ToString());
                        writer.WriteElementString("Stop", c.Stop.ToString());
                    }
                }
                writer.WriteEndElement();  // end RawDataCutOuts

                writer.WriteElementString("HBDetectMode", HBDetectModeAS);
                writer.WriteElementString("HBTimeStampType", HBTimeStampTypeAS);
                writer.WriteElementString("HBMinMaxType", HBMinMaxTypeAS);
                writer.WriteElementString("DetectMinRiseTime", DetectMinRiseTimeAS);
                writer.WriteElementString("DetectMaxRiseTime", DetectMaxRiseTimeAS);
                writer.WriteElementString("DetectFixedThreshold", DetectFixedThresholdAS);
                writer.WriteElementString("DetectStdDevFactor", DetectStdDevFactorAS);
                writer.WriteElementString("DetectDeadTime", DetectDeadTimeAS);
                writer.WriteElementString("DetectSearchInterval", DetectSearchIntervalAS);

                writer.WriteElementString("PropagationPath", this.PropagationPath.ToString());
                writer.WriteElementString("PropagationTimeUnit", PropagationUnitAS);
                writer.WriteElementString("PropagationTimeMax", PropagationTimeMaxAS);
                writer.WriteElementString("MinimumClusterChannels", this.MinimumClusterChannels.ToString());

                writer.WriteStartElement("PropagationPathElectrodeIDs");
                {
                    writer.WriteAttributeString("count", this.PropagationPathElectrodeIDs.Count.ToString());
                    for (int i = 0; i < PropagationPathElectrodeIDs.Count; i++)
                        writer.WriteElementString("PropagationPathElectrodeID", this.PropagationPathElectrodeIDs[i].ToString());
                }
                writer.WriteEndElement();

                writer.WriteElementString("AveragePreHBInterval", AveragePreHBInterval.ToString());
                writer.WriteElementString("AveragePostHBInterval", AveragePostHBInterval.ToString());
                writer.WriteElementString("TDetectorSearchStart", TDetectorSearchStart.ToString());
                writer.WriteElementString("TDetectorSearchStop", TDetectorSearchStop.ToString());
                writer.WriteElementString("TDetectorDiffNeighbours", TDetectorDiffNeighbours.ToString());
            }
            writer.WriteEndElement();
        }

        /// <summary>Read all values from a XmlReader.</summary>
        /// <param name="reader">Reader with the internal values of the object.</param>
        public void Read(System.Xml.XmlReader reader)
        {
            PropagationPathElectrodeIDs.Clear();
            RawDataCutOuts.Clear();
            Notify = false;
            reader.Read();
            reader.IsStartElement();
            if (_tag == reader.Name)
            {
                string strVersion = reader.GetAttribute("Version");
                if (strVersion == null)
                    this.Version = 1;
                else
                    this.Version = int.Parse(strVersion);
            }
            else
                throw new System.FieldAccessException("PropertyAnalyzeRecordingCollection.Read: Invalid XML Stream.");
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == _tag)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.IsEmptyElement)
                        continue;
                    if ("RecordingID" == reader.Name)
                        this.RecordingID = int.Parse(reader.ReadString());
                    if ("AnalyzeThisRecording" == reader.Name)
                        this.AnalyzeThisRecording = bool.Parse(reader.ReadString());
                    if ("RawDataCutOuts" == reader.Name)
                    {
                        this.RawDataCutOutsType = (enCutOutType)System.Enum.Parse(typeof(enCutOutType), reader.GetAttribute("cutOutType"));
                        int count = int.Parse(reader.GetAttribute("count"));
                        for (int k = 0; k < count; k++)
                        {
                            CutOut cutOut = new CutOut();
                            while (reader.Read())
                            {
                                if (reader.Name == "Start")
                                    cutOut.Start = reader.ReadElementContentAsLong();
                                if (reader.Name == "Stop")
                                {
                                    cutOut.Stop = reader.ReadElementContentAsLong();
                                    RawDataCutOuts.Add(cutOut);
                                    break;
                                }
                            }
                        }
                    }
                    if ("HBDetectMode" == reader.Name)
                        this.HBDetectModeAS = reader.ReadString();
                    if ("HBTimeStampType" == reader.Name)
                        this.HBTimeStampTypeAS = reader.ReadString();
                    if ("HBMinMaxType" == reader.Name)
                        this.HBMinMaxTypeAS = reader.ReadString();
                    if ("DetectMinRiseTime" == reader.Name)
                        this.DetectMinRiseTimeAS = reader.ReadString();
                    if ("DetectMaxRiseTime" == reader.Name)
                        this.DetectMaxRiseTimeAS = reader.ReadString();
                    if ("DetectFixedThreshold" == reader.Name)
                        this.DetectFixedThresholdAS = reader.ReadString();
                    if ("DetectStdDevFactor" == reader.Name)
                        this.DetectStdDevFactorAS = reader.ReadString();
                    if ("DetectDeadTime" == reader.Name)
                        this.DetectDeadTimeAS = reader.ReadString();
                    if ("DetectSearchInterval" == reader.Name)
                        this.DetectSearchIntervalAS = reader.ReadString();

                    if ("PropagationPath" == reader.Name)
                        this._propagationPath = (enPropagationPath)System.Enum.Parse(typeof(enPropagationPath), reader.ReadString());
                    if ("PropagationTimeUnit" == reader.Name)
                        this.PropagationUnitAS = reader.ReadString();
                    if ("PropagationTimeMax" == reader.Name)
                        this.PropagationTimeMaxAS = reader.ReadString();
                    if ("MinimumClusterChannels" == reader.Name)
                        this.MinimumClusterChannels = int.Parse(reader.ReadString());
                    if ("PropagationPathElectrodeIDs" == reader.Name)
                    {
                        PropagationPathElectrodeIDs.Clear();
                        int count = int.Parse(reader.GetAttribute("count"));
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PropagationPathElectrodeIDs")
                                break;
                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                            {
                                if ("PropagationPathElectrodeID" == reader.Name)
                                    PropagationPathElectrodeIDs.Add(int.Parse(reader.ReadString()));
                            }
                        }
                    }

                    if ("AveragePreHBInterval" == reader.Name)
                        this.AveragePreHBInterval = long.Parse(reader.ReadString());
                    if ("AveragePostHBInterval" == reader.Name)
                        this.AveragePostHBInterval = long.Parse(reader.ReadString());
                    if ("TDetectorSearchStart" == reader.Name)
                        this.TDetectorSearchStart = long.Parse(reader.ReadString());
                    if ("TDetectorSearchStop" == reader.Name)
                        this.TDetectorSearchStop = long.Parse(reader.ReadString());
                    if ("TDetectorDiffNeighbours" == reader.Name)
                        this.TDetectorDiffNeighbours = int.Parse(reader.ReadString());
                }
            }
            Notify = true;
        }

    }
}
