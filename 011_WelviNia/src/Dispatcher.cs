using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using CaldaNor;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.DataInterface;

namespace WelviNia
{
    /// <summary>
    /// This class contains the dispatching logic used to read raw data files and dispatch read data to registered listeners.
    /// </summary>
    public class Dispatcher : DispatcherBase
    {
        #region Members

        private Thread ThdDispatch;

        /// <summary>
        /// A timer thread implementing the precise timing
        /// </summary>
        private Timer ThdTm;

        /// <summary>
        /// Determines, whether the dispatching has started, as an indication that the dispatching
        /// should continue or has to be stopped.
        /// </summary>
        private volatile bool IsPlaying = false;

        /// <summary>
        /// If set to true, the dispatching is finished even if not all streams
        /// have reached their last packet.
        /// </summary>
        private volatile bool StopRecordingWhenFinished = false;

        /// <summary>
        /// The index of the region of interest that is currently dispatched.
        /// </summary>
        private int DispatchingROIndex;

        /// <summary>
        /// this dictionary contain current position in stream of last dispatched data
        /// it is use in multiroi dispatching mode to detect if new roi data started
        /// </summary>
        private Dictionary<Guid, long> LastTimestampPosition;

        /// <summary>
        /// this dictionary contain stream dependent offset of time positions
        /// it is use in multiroi dispatching mode to emulate consistent time line when loop back is true
        /// </summary>
        private Dictionary<Guid, long> ExternalTimestampOffset;

        public const long TimeStampDispatchInterval = 1000000;
        public const long SegmentDispatchInterval = 1000000;
        public const long EventDispatchInterval = 1000000;
        private bool mStopBeforeEof = false;
        /// <summary>
        /// This property can be changed to force a certain "RawFileMagic" for raw datafiles
        /// that are treated valid by this dispatcher.
        /// By default ""
        /// </summary>
        public string FileMagic { get; set; }

        /// <summary>
        /// If true, the replay starts again with the first region of interest
        /// after the last one has been dispatched.
        /// </summary>
        public bool ReplayUntilStop { get; set; }

        /// <summary>
        /// If true, the timestamps of the replayed data are shifted after each loop,
        /// so that the replayed time line stays continuous.
        /// </summary>
        public bool IncrementTimeAfterEachLoop { get; set; } 

        /// <summary>
        /// The reader used to access the opened file.
        /// </summary>
        private IRawDataReader rawDataReader = new Reader();

        /// <summary>
        /// Measures the time needed to dispatch one block of data during replay.
        /// </summary>
        private readonly Stopwatch computingTime = new Stopwatch();

        /// <summary>
        /// The analog and frame streams that are replayed.
        /// </summary>
        private readonly List<(Guid StreamID, List<int> ChannelIDs)> Streams = new List<(Guid StreamID, List<int> ChannelIDs)>();

        private int RecordingToReplay = -1;

        private int DispatchingROIRecording = -1;

        private List<(RegionOfInterest roi, List<(Guid StreamID, List<int> ChannelIDs)> streams)> RegionsOfInterest = new List<(RegionOfInterest roi, List<(Guid StreamID, List<int> ChannelIDs)> streams)>();

        /// <summary>
        /// The duration of data dispatched at once for frame streams and the default replay interval.
        /// </summary>
        private long DefaultDataTimingUs = 100000;

        /// <summary>
        /// Begin of the region of interest that is currently dispatched.
        /// </summary>
        private long RoiBeginUs = -1;

        /// <summary>
        /// End of the region of interest that is currently dispatched.
        /// </summary>
        private long RoiEndUs = -1;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Constructor of the Dispatcher class.
        /// </summary>
        public Dispatcher()
        {
            FileMagic = "";
            ReplayUntilStop = true;
            IncrementTimeAfterEachLoop = false;
        }

        #endregion Constructor

        /// <summary>
        /// Reads the header data of a raw data file to allow evaluation
        /// of the metadata.
        /// </summary>
        /// <param name="fileName">The path to the raw data file.</param>
        /// <returns>
        /// The file information of the raw data file.
        /// </returns>
        public override InfoFile GetFileInfo(string fileName)
        {
            return this.rawDataReader?.GetFileInfo(fileName);
        }

        #region File Handling

        /// <summary>
        /// Opens a raw data file.
        /// </summary>
        /// <param name="fileName">The path to the raw data file.</param>
        public override void FileOpen(string fileName)
        {
            if (IsFileOpen)
            {
                FileClose();
            }

            if (File.Exists(fileName))
            {
                InfoFile info = rawDataReader.GetFileInfo(fileName);
                
                if (info.Magic == this.FileMagic)
                {
                    if (info.Version >= 5)
                    {
                        rawDataReader.FileOpen(fileName);
                        FileHeader = rawDataReader.FileHdr;
                    }
                    else
                    {
                        throw new ExcFileIO("Incompatible file version while opening raw data file: " + fileName + " !");
                    }
                }
                else
                {
                    throw new ExcFileIO("The file " + fileName + " has no valid Raw Data File magic!");
                }
            }
            else
            {
                throw new ExcFileIO("The file " + fileName + " does not exist!");
            }
            RecordingHeader = this.rawDataReader.RecordingHdr;
            Recordings = this.rawDataReader.Recordings.Count;
            IsFileOpen = true;
        }

        /// <summary>
        /// Opens a MCD file.
        /// </summary>
        /// <param name="fileName">The path to the mcd file.</param>
        /// <param name="pathToConfigFiles">The path to the config files.</param>
        public override void FileOpenMcd(string fileName, string pathToConfigFiles)
        {
            if (IsFileOpen)
            {
                FileClose();
            }

            if (File.Exists(fileName))
            {
                string dir = Path.GetDirectoryName(fileName);
                string name = Path.GetFileName(fileName);

                rawDataReader = new McdFileHandler(pathToConfigFiles);
                
                ResultTuple isMCDOpened = ((McdFileHandler)rawDataReader).OpenMcdFile(new ExperimentFileInfo { FileDirectory = dir, FileName = name }, false, out McdFileInfo _);

                IsFileOpen = isMCDOpened.IsOK();
            }
            else
            {
                throw new ExcFileIO("The file " + fileName + " does not exist!");
            }
        }

        /// <summary>
        /// Closes the currently opened raw data file.
        /// </summary>
        public override void FileClose()
        {            
            // Close the open file:
            this.rawDataReader?.FileClose();
            IsFileOpen = false;
            Recordings = -1;
            Recording = -1;
            FileHeader = null;
            this.RecordingHeader.Clear();
        }

        #endregion File Handling

        #region Replay

        /// <summary>
        /// Replays a recording of a loaded raw data file.
        /// The given analog and frame streams of the whole recording will be replayed.
        /// </summary>
        /// <param name="recording">The recording index of the recording to replay.</param>
        /// <param name="streams">A list of tuples containing the streamIDs + channelIDs to replay.</param>
        override public void Replay(int recording, List<(Guid StreamID, List<int> ChannelIDs)> streams)
		{
            RegionsOfInterest.Clear();

            RegionOfInterest roi = new RegionOfInterest { From = 0, To = this.rawDataReader.RecordingHdr[recording].Duration };
            this.Replay(recording, streams, new List<RegionOfInterest>() { roi });
		}

        /// <summary>
        /// Replays a recording of a loaded raw data file on certain streams and regions of interest.
        /// Only analog and frame streams are replayed.
        /// </summary>
        /// <param name="recording">The recording index of the recording to replay.</param>
        /// <param name="streams">A list of tuples containing the streamIDs + channelIDs to replay.</param>
        /// <param name="rois">The regions of interest to replay.</param>
        override public void Replay(int recording, List<(Guid StreamID, List<int> ChannelIDs)> streams, List<RegionOfInterest> rois)
		{
            // The timer of a previous replay must not fire again and read along with the new one.
            if (this.ThdTm != null)
            {
                using (ManualResetEvent disposed = new ManualResetEvent(false))
                {
                    if (this.ThdTm.Dispose(disposed))
                        disposed.WaitOne();
                }
                this.ThdTm = null;
            }
            LastTimestampPosition = new Dictionary<Guid, long>();
            ExternalTimestampOffset = new Dictionary<Guid, long>();
            foreach ((Guid StreamID, List<int> ChannelIDs) m in streams)
            {
                LastTimestampPosition.Add(m.StreamID, -1);
                ExternalTimestampOffset.Add(m.StreamID, 0);
            }

            if (!this.rawDataReader.RecordingHdr.ContainsKey(recording)) 
            {
                return;
            }

            this.StopRecordingWhenFinished = false;
            this.RecordingToReplay = recording;
            this.DispatchingROIRecording = recording;

			this.Streams.Clear();
            RegionsOfInterest = rois.Select(roi => (roi, streams)).ToList();

            foreach ((Guid StreamID, List<int> ChannelIDs) stream in streams)
            {
                if (enStreamType.Analog == this.rawDataReader.RecordingHdr[this.RecordingToReplay].GetStreamType(stream.StreamID) ||
                    enStreamType.Frame == this.rawDataReader.RecordingHdr[this.RecordingToReplay].GetStreamType(stream.StreamID))
                {
                    this.Streams.Add(stream);
                }
            }

            if (this.RegionsOfInterest.Count <= 0)
            {
                return;
            }

            this.RoiBeginUs = this.RegionsOfInterest[0].roi.From;
            this.RoiEndUs = this.RegionsOfInterest[0].roi.To;
            this.DispatchingROIndex = 0; // store index of start roi

            foreach ((Guid StreamID, List<int> ChannelIDs) in this.Streams)
            {
                this.rawDataReader.SetReaderPosition(RecordingToReplay, StreamID, ChannelIDs, this.RoiBeginUs);
            }

            // Start play timer:
            this.IsPlaying = true;

            this.DispatchEvtState(this.RecordingToReplay, enState.NextRecording);
            this.DispatchEvtState(this.DispatchingROIRecording, enState.NextROI);

            this.ThdTm = new Timer(TmPlaying);
            ThdTm.Change(0, -1);
        }

        private void TmPlaying(object foo)
        {
            bool anyStreamActive = true;

            computingTime.Reset();
            computingTime.Start();

            long dataTimingUs = -1;

            // Dispatch next part of data for each registered stream of the current ROI
            if (!this.StopRecordingWhenFinished)
            {
                foreach ((Guid StreamID, List<int> ChannelIDs) stream in this.Streams)
                {
                    if (this.rawDataReader.RecordingHdr[RecordingToReplay].GetStreamType(stream.StreamID) == enStreamType.Analog)
                    {
                        anyStreamActive = DispatchAnalogInt32(this.RecordingToReplay, stream.StreamID, stream.ChannelIDs, out long dataDurationUs);
                        if (dataTimingUs == -1)
                        {
                            dataTimingUs = dataDurationUs;
                        }
                    }
                    else if (this.rawDataReader.RecordingHdr[RecordingToReplay].GetStreamType(stream.StreamID) == enStreamType.Frame)
                    {
                        anyStreamActive = DispatchFrameStream(this.RecordingToReplay, stream.StreamID, DefaultDataTimingUs);
                    }
                }
            }

            if (!anyStreamActive)
            {
                this.DispatchEvtState(this.DispatchingROIRecording, enState.FinishROI); 

                // Finishing this region of interest

                if (this.DispatchingROIndex < this.RegionsOfInterest.Count - 1)
                {
                    ++this.DispatchingROIndex;

                    this.RoiBeginUs = this.RegionsOfInterest[this.DispatchingROIndex].roi.From;
                    this.RoiEndUs = this.RegionsOfInterest[this.DispatchingROIndex].roi.To;

                    foreach ((Guid StreamID, List<int> ChannelIDs) in this.Streams)
                    {
                        this.rawDataReader.SetReaderPosition(RecordingToReplay, StreamID, ChannelIDs, this.RoiBeginUs);
                    }

                    this.DispatchEvtState(this.DispatchingROIRecording, enState.NextROI);
                }
                else if (ReplayUntilStop)
                {
                    this.DispatchingROIndex = 0; // all ROIs have been played, dispatch all regions again
                    this.RoiBeginUs = this.RegionsOfInterest[0].roi.From;
                    this.RoiEndUs = this.RegionsOfInterest[0].roi.To;
                    foreach ((Guid StreamID, List<int> ChannelIDs) in this.Streams)
                    {
                        this.rawDataReader.SetReaderPosition(RecordingToReplay, StreamID, ChannelIDs, this.RoiBeginUs);
                    }

                    this.DispatchEvtState(this.DispatchingROIRecording, enState.NextROI);
                }
                else
                {
                    StopRecordingWhenFinished = true; // all ROIs have been played
                }
            }

            if (StopRecordingWhenFinished)
            {
                this.DispatchEvtState(this.DispatchingROIRecording, enState.FinishRecording);
                this.ThdTm.Dispose();
                IsPlaying = false;
                return;
            }

            computingTime.Stop();
            long comp = computingTime.ElapsedMilliseconds;

            // Sleeping for at least dataTimingUs:
            if (dataTimingUs == -1)
            {
                if (comp < DefaultDataTimingUs / 1000)
                {
                    ThdTm.Change((DefaultDataTimingUs / 1000) - comp, -1);
                }
                else
                {
                    ThdTm.Change(0, -1);
                }
            }
            else
            {
                if (comp < dataTimingUs / 1000)
                {
                    ThdTm.Change((dataTimingUs / 1000) - comp, -1);
                }
                else
                {
                    ThdTm.Change(0, -1);
                }
            }
        }

        #endregion Replay

        #region Start

        /// <summary>
        /// Dispatches a single stream of a recording as fast as possible.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The streamID + channelIDs to dispatch.</param>
        public override void Start(int recording, (Guid StreamID, List<int> ChannelIDs) stream)
        {
            RegionOfInterest roi = new RegionOfInterest { From = 0, To = this.rawDataReader.RecordingHdr[recording].Duration };
            List<(Guid StreamID, List<int> ChannelIDs)> streams = new List<(Guid StreamID, List<int> ChannelIDs)>() { stream };
            Start(recording, streams, new List<RegionOfInterest>() { roi }, false);
        }

        /// <summary>
        /// Dispatches a single stream of a recording in the given regions of interest.
        /// </summary>
        public override void Start(int recording, (Guid StreamID, List<int> ChannelIDs) stream, List<RegionOfInterest> rois, bool stopBeforeEof)
        {
            List<(Guid StreamID, List<int> ChannelIDs)> streams = new List<(Guid StreamID, List<int> ChannelIDs)>() { stream };
            Start(recording, streams, rois, stopBeforeEof);
        }

        /// <summary>
        /// Dispatches the given streams of a recording.
        /// </summary>
        public override void Start(int recording, List<(Guid StreamID, List<int> ChannelIDs)> streams)
        {
            RegionOfInterest roi = new RegionOfInterest { From = 0, To = this.rawDataReader.RecordingHdr[recording].Duration };
            Start(recording, streams, new List<RegionOfInterest>() { roi }, false);
        }

        /// <summary>
        /// Dispatches the given streams of a recording in the given regions of interest.
        /// </summary>
        public override void Start(int recording, List<(Guid StreamID, List<int> ChannelIDs)> streams, List<RegionOfInterest> rois, bool stopBeforeEof)
        {
            Start(recording, rois.Select(roi => (roi, streams)).ToList(), stopBeforeEof);
        }

        /// <summary>
        /// Dispatches one stream per region of interest.
        /// </summary>
        public override void Start(int recording, List<(RegionOfInterest roi, Guid StreamID, List<int> ChannelIDs)> rois, bool stopBeforeEof)
        {
            Start(recording, rois.Select(r => (r.roi, new List<(Guid StreamID, List<int> ChannelIDs)>() { (r.StreamID, r.ChannelIDs) })).ToList(), stopBeforeEof);
        }

        /// <summary>
        /// Dispatches the streams of each region of interest on a separate thread.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="rois">The regions of interest together with the streams to dispatch.</param>
        /// <param name="stopBeforeEof">Determines whether the dispatching of timestamps, segments and events stops before the end of the file.</param>
        public override void Start(int recording, List<(RegionOfInterest roi, List<(Guid StreamID, List<int> ChannelIDs)> streams)> rois, bool stopBeforeEof)
        {
            if (IsPlaying)
            {
                return;
            }

            if (!IsFileOpen)
            {
                return;
            }

            if (!this.rawDataReader.RecordingHdr.ContainsKey(recording))
            {
                return;
            }

            StopRecordingWhenFinished = false;
            this.mStopBeforeEof = stopBeforeEof;
            this.DispatchingROIRecording = recording;
            this.RegionsOfInterest = rois;

            IsPlaying = true;
            this.ThdDispatch = new Thread(DataPump);
            ThdDispatch.Start();
        }

        /// <summary>
        /// Pauses the currently running dispatching/replay.
        /// </summary>
        public override void Stop()
        {
            StopRecordingWhenFinished = true;
        }

        private void DataPump()
        {
            ExternalTimestampOffset = null;
            LastTimestampPosition = null;

            Dictionary<Guid, bool> streamActive = new Dictionary<Guid, bool>();
            Dictionary<Guid, long> timeStampPositions = new Dictionary<Guid, long>();
            Dictionary<Guid, long> segmentPositions = new Dictionary<Guid, long>();
            Dictionary<Guid, long> eventPositions = new Dictionary<Guid, long>();

            IsPlaying = true;
            this.DispatchEvtState(this.DispatchingROIRecording, enState.NextRecording);

            foreach ((RegionOfInterest roi, List<(Guid StreamID, List<int> ChannelIDs)> streams) region in this.RegionsOfInterest)
            {
                this.RoiBeginUs = region.roi.From;
                this.RoiEndUs = region.roi.To;

                if (this.RoiBeginUs < 0 || this.RoiBeginUs > this.RoiEndUs)
                {
                    continue;
                }

                this.DispatchEvtState(this.DispatchingROIRecording, enState.NextROI);

                foreach ((Guid StreamID, List<int> ChannelIDs) stream in region.streams)
                {
                    if (stream.ChannelIDs == null)
                    {
                        this.rawDataReader.SetReaderPosition(this.DispatchingROIRecording, stream.StreamID, this.RoiBeginUs);
                    }
                    else
                    {
                        this.rawDataReader.SetReaderPosition(this.DispatchingROIRecording, stream.StreamID, stream.ChannelIDs, this.RoiBeginUs);
                    }

                    streamActive[stream.StreamID] = true;

                    switch (this.rawDataReader.RecordingHdr[this.DispatchingROIRecording].GetStreamType(stream.StreamID))
                    {
                        case enStreamType.Segment:
                            segmentPositions[stream.StreamID] = this.RoiBeginUs;
                            break;
                        case enStreamType.TimeStamp:
                            timeStampPositions[stream.StreamID] = this.RoiBeginUs;
                            break;
                        case enStreamType.Event:
                            eventPositions[stream.StreamID] = this.RoiBeginUs;
                            break;
                        case enStreamType.Analog:
                            break;
                        case enStreamType.Frame:
                            break;
                    }
                }

                while (true)
                {
                    foreach ((Guid StreamID, List<int> ChannelIDs) stream in region.streams)
                    {
                        if (!streamActive[stream.StreamID])
                        {
                            continue;
                        }

                        bool active;
                        switch (this.rawDataReader.RecordingHdr[this.DispatchingROIRecording].GetStreamType(stream.StreamID))
                        {
                            case enStreamType.Analog:
                                active = stream.ChannelIDs == null
                                    ? DispatchAnalogInt32(this.DispatchingROIRecording, stream.StreamID, out _)
                                    : DispatchAnalogInt32(this.DispatchingROIRecording, stream.StreamID, stream.ChannelIDs, out _);
                                break;
                            case enStreamType.Segment:
                                active = stream.ChannelIDs == null
                                    ? DispatchDataSegment(this.DispatchingROIRecording, stream.StreamID, segmentPositions[stream.StreamID])
                                    : DispatchDataSegments(this.DispatchingROIRecording, stream.StreamID, stream.ChannelIDs, segmentPositions[stream.StreamID]);
                                segmentPositions[stream.StreamID] += SegmentDispatchInterval;
                                break;
                            case enStreamType.TimeStamp:
                                active = stream.ChannelIDs == null
                                    ? DispatchTimeStamp(this.DispatchingROIRecording, stream.StreamID, timeStampPositions[stream.StreamID])
                                    : DispatchTimeStamp(this.DispatchingROIRecording, stream.StreamID, stream.ChannelIDs, timeStampPositions[stream.StreamID]);
                                timeStampPositions[stream.StreamID] += TimeStampDispatchInterval;
                                break;
                            case enStreamType.Event:
                                active = stream.ChannelIDs == null
                                    ? DispatchEvents(this.DispatchingROIRecording, stream.StreamID, eventPositions[stream.StreamID])
                                    : DispatchEvents(this.DispatchingROIRecording, stream.StreamID, stream.ChannelIDs, eventPositions[stream.StreamID]);
                                eventPositions[stream.StreamID] += EventDispatchInterval;
                                break;
                            case enStreamType.Frame:
                                active = DispatchFrameStream(this.DispatchingROIRecording, stream.StreamID, DefaultDataTimingUs);
                                break;
                            default:
                                IsPlaying = false;
                                this.DispatchEvtState(this.DispatchingROIRecording, enState.FinishROI);
                                this.DispatchEvtState(this.DispatchingROIRecording, enState.FinishRecording);
                                return;
                        }

                        if (streamActive[stream.StreamID] && !active)
                        {
                            streamActive[stream.StreamID] = false;
                            DispatchEvtStreamFinished(stream.StreamID);
                        }
                    }

                    if (!streamActive.Any(s => s.Value))
                    {
                        break;
                    }

                    if (StopRecordingWhenFinished)
                    {
                        break;
                    }
                }

                foreach ((Guid StreamID, List<int> ChannelIDs) stream in region.streams)
                {
                    if (streamActive[stream.StreamID])
                    {
                        DispatchEvtStreamFinished(stream.StreamID);
                    }
                }

                this.DispatchEvtState(this.DispatchingROIRecording, enState.FinishROI);

                if (StopRecordingWhenFinished)
                {
                    break;
                }
            }

            IsPlaying = false;
            this.DispatchEvtState(this.DispatchingROIRecording, enState.FinishRecording);
        }

        #endregion Start

        #region Dispatching

        private bool DispatchAnalogInt32(int recording, Guid streamID, out long dataDurationUs)
        {
            List<int> ids = this.rawDataReader.RecordingHdr[recording].AnalogStreams[streamID].Entities.GetIDs();
            return DispatchAnalogInt32(recording, streamID, ids, out dataDurationUs);
        }

        private bool DispatchAnalogInt32(int recording, Guid streamID, List<int> ids, out long dataDurationUs)
        {
            Dictionary<int, DataChunk<int>> analogDict = new Dictionary<int, DataChunk<int>>();
            long startUs = -1;
            long durationUs = -1;

            bool res = ReadAnalogChunks(recording, streamID, ids, ref startUs, ref durationUs, analogDict);

            if (ExternalTimestampOffset != null && LastTimestampPosition != null && LastTimestampPosition[streamID] > startUs)
            {
                ExternalTimestampOffset[streamID] += LastTimestampPosition[streamID];
                LastTimestampPosition[streamID] = -1;
            }

            if (ExternalTimestampOffset != null && LastTimestampPosition != null && IncrementTimeAfterEachLoop)
            {
                DispatchEvtDataInt32(streamID, new RawDataPacket<int>(ExternalTimestampOffset[streamID] + startUs, ExternalTimestampOffset[streamID] + startUs + durationUs, analogDict));
            }
            else // replay all from the very beginning
            {
                DispatchEvtDataInt32(streamID, new RawDataPacket<int>(startUs, startUs + durationUs, analogDict));
            }

            if (LastTimestampPosition != null)
            {
                LastTimestampPosition[streamID] = startUs + durationUs;
            }

            dataDurationUs = durationUs;
            return res;
        }

        private bool ReadAnalogChunks(int recording, Guid streamID, List<int> ids, ref long startUs, ref long durationUs, Dictionary<int, DataChunk<int>> analogDict)
        {
            bool res = true;

            foreach (int id in ids)
            {
                InfoChannel infoChannel = this.rawDataReader.RecordingHdr[recording].AnalogStreams[streamID].Entities.GetItem(id);

                DataChunk<int> tmp = null;

                switch (infoChannel.RawDataType)
                {
                    case enRawDataType.Int32:
                        tmp = this.rawDataReader.ReadNextAnalog<int>(streamID, id, infoChannel.RawDataBytes);
                        break;
                    case enRawDataType.UInt16:
                        DataChunk<ushort> tmpUInt16 = this.rawDataReader.ReadNextAnalog<ushort>(streamID, id, infoChannel.RawDataBytes);

                        if (tmpUInt16 != null)
                        {
                            // Convert raw data counts to zero-leveled counts (e.g. needed for UInt16 raw data representation)
                            tmp = new DataChunk<int>(tmpUInt16.ID, tmpUInt16.TimeStamp, tmpUInt16.Last, Array.ConvertAll(tmpUInt16.Data, val => val - infoChannel.ADZero));
                        }
                        break;
                    case enRawDataType.Int16:
                        DataChunk<short> tmpInt16 = this.rawDataReader.ReadNextAnalog<short>(streamID, id, infoChannel.RawDataBytes);
                        if (tmpInt16 != null)
                        {
                            tmp = new DataChunk<int>(tmpInt16.ID, tmpInt16.TimeStamp, tmpInt16.Last, Array.ConvertAll(tmpInt16.Data, val => (int)val));
                        }
                        break;
                }

                if (tmp != null)
                {
                    long frac;

                    // correcting the offset if  starts not at ROI 
                    if (tmp.TimeStamp < RoiBeginUs) 
                    {
                        frac = (RoiBeginUs - tmp.TimeStamp) / infoChannel.Tick;
                        long n = tmp.Data.Length - frac;
                        int[] dat = new int[n];
                        Array.Copy(tmp.Data, frac, dat, 0, n);

                        tmp = new DataChunk<int>(tmp.ID, RoiBeginUs, tmp.Last, dat);
                    }

                    // correcting the length if  it goes beyond the ROI 
                    if (tmp.TimeStamp + (tmp.Data.Length * infoChannel.Tick) > RoiEndUs && 
                        RoiEndUs - tmp.TimeStamp >= 0)
                    { 
                        frac = (RoiEndUs - tmp.TimeStamp) / infoChannel.Tick;
                        int[] dat = new int[frac];
                        Array.Copy(tmp.Data, 0, dat, 0, frac);

                        tmp = new DataChunk<int>(tmp.ID, tmp.TimeStamp, tmp.Last, dat);
                    }

                    if (startUs == -1)
                    {
                        startUs = tmp.TimeStamp;
                    }

                    analogDict.Add(infoChannel.ID, tmp);
                    durationUs = tmp.Data.Length * infoChannel.Tick;

                    if (tmp.Last || tmp.TimeStamp + durationUs + infoChannel.Tick >= RoiEndUs)
                    {
                        res = false;
                        tmp.SetLast();
                    }
                }
                else
                {
                    res = false;
                }
            }

            return res;
        }

        private bool DispatchFrameStream(int recording, Guid streamID, long durationUs)
        {
            bool anyStreamActive = true;
            Dictionary<int, DataChunk<short>> frameDict = new Dictionary<int, DataChunk<short>>();

            long firstTimestamp = -1;
            long lastTimestamp = -1;
            foreach (int id in rawDataReader.RecordingHdr[recording].FrameStreams[streamID].Entities.GetIDs())
            {
                InfoFrame infoFrame = rawDataReader.RecordingHdr[recording].FrameStreams[streamID].Entities.GetItem(id);

                if (infoFrame.RawDataType != enRawDataType.Int16)
                {
                    return false;
                }

                int nFrames = (int)(durationUs / infoFrame.Tick);

                for (int i = 0; i < nFrames; i++)
                {
                    DataChunk<short> frame = this.rawDataReader.ReadNextFrame<short>(streamID, id, infoFrame.RawDataBytes);

                    if (frame != null)
                    {
                        if (i == 0)
                        {
                            firstTimestamp = frame.TimeStamp;
                        }

                        if (frame.TimeStamp >= RoiBeginUs) // frames before the ROI are ignored
                        {
                            if (frame.TimeStamp > RoiEndUs) // frame starts after the ROI, finished this part of the recording
                            {
                                anyStreamActive = false;
                                break;
                            }

                            lastTimestamp = frame.TimeStamp;
                            frameDict.Add(i, frame);
                        }
                    }
                    else
                    {
                        anyStreamActive = false;
                    }
                }
            }

            if (frameDict.Count > 0)
            {
                DispatchEvtDataInt16(streamID, new RawDataPacket<short>(firstTimestamp, lastTimestamp, frameDict));
            }

            return anyStreamActive;
        }

        private bool DispatchTimeStamp(int recording, Guid streamID, long fromUs)
        {
            List<int> tsIDs = rawDataReader.RecordingHdr[recording].TimeStampStreams[streamID].Entities.GetIDs();
            return DispatchTimeStamp(recording, streamID, tsIDs, fromUs);
        }

        private bool DispatchTimeStamp(int recording, Guid streamID, List<int> ids, long fromUs)
        {
            bool anyStreamActive = false;
            Dictionary<int, DataTimeStamp> timestampToDispatchDict = new Dictionary<int, DataTimeStamp>();

            foreach (int id in ids)
            {
                DataTimeStamp ts = rawDataReader.GetDataTimeStamp(recording, streamID, id, fromUs, fromUs + TimeStampDispatchInterval, RoiEndUs, mStopBeforeEof);
                anyStreamActive = AddTimeStamp(ts, timestampToDispatchDict, id, anyStreamActive);
            }

            DispatchEvtTimestamps(streamID, fromUs, fromUs + TimeStampDispatchInterval, timestampToDispatchDict);

            return anyStreamActive;
        }

        private bool AddTimeStamp(DataTimeStamp ts, Dictionary<int, DataTimeStamp> timestampToDispatchDict, int id, bool streamStillActive)
        {
            bool anyStreamActive = streamStillActive;

            if (ts != null)
            {
                timestampToDispatchDict.Add(id, ts);

                if (!ts.Last)
                {
                    anyStreamActive = true;
                }
            }

            return anyStreamActive;
        }

        private bool DispatchDataSegment(int recording, Guid streamID, long fromUs)
        {
            bool dataSegmentsRemaining = false;
            bool anyStreamActive = false;
            Dictionary<int, List<DataSegment<int>>> segmentsDict = new Dictionary<int, List<DataSegment<int>>>();

            List<int> segmentIDs = rawDataReader.RecordingHdr[recording].SegmentStreams[streamID].Entities.GetIDs();
            foreach (int id in segmentIDs)
            {
                (bool endOfDataSegments, List<DataSegment<int>> dataSegments) = this.rawDataReader.GetDataSegment(recording, streamID, id, fromUs, fromUs + SegmentDispatchInterval, RoiEndUs, mStopBeforeEof, ref dataSegmentsRemaining);

                if (this.mStopBeforeEof)
                {
                    if (endOfDataSegments)
                    {
                        anyStreamActive = false;
                    }
                    else if (dataSegmentsRemaining)
                    {
                        anyStreamActive = true;
                    }
                }
                else if (dataSegmentsRemaining)
                {
                    anyStreamActive = true;
                }

                if (dataSegments != null && dataSegments.Count > 0)
                {
                    segmentsDict.Add(id, dataSegments);

                    if (!dataSegments.Last().Last)
                    {
                        anyStreamActive = true;
                    }
                }
            }

            DispatchEvtSegments(streamID, fromUs, fromUs + SegmentDispatchInterval, segmentsDict);

            return anyStreamActive;
        }

        private bool DispatchDataSegments(int recording, Guid streamID, List<int> ids, long fromUs)
        {
            bool dataSegmentsRemaining = false;
            bool anyStreamActive = false;
            Dictionary<int, List<DataSegment<int>>> segmentsDict = new Dictionary<int, List<DataSegment<int>>>();

            foreach (int id in ids)
            {
                (bool endOfDataSegments, List<DataSegment<int>> dataSegments) = this.rawDataReader.GetDataSegment(recording, streamID, id, fromUs, fromUs + SegmentDispatchInterval, RoiEndUs, mStopBeforeEof, ref dataSegmentsRemaining);

                if (endOfDataSegments)
                {
                    anyStreamActive = false;
                }

                if (!endOfDataSegments && dataSegmentsRemaining)
                {
                    anyStreamActive = true;
                }

                if (dataSegments != null && dataSegments.Count > 0)
                {
                    segmentsDict.Add(id, dataSegments);

                    if (!endOfDataSegments && !dataSegments.Last().Last)
                    {
                        anyStreamActive = true;
                    }
                }
            }

            DispatchEvtSegments(streamID, fromUs, fromUs + SegmentDispatchInterval, segmentsDict);

            return anyStreamActive;
        }

        private bool DispatchEvents(int recording, Guid streamID, long fromUs)
        {
            List<int> ids = rawDataReader.RecordingHdr[recording].EventStreams[streamID].Entities.GetIDs();
            return this.DispatchEvents(recording, streamID, ids, fromUs);
        }

        private bool DispatchEvents(int recording, Guid streamID, List<int> ids, long fromUs)
        {
            bool anyStreamActive = false;
            Dictionary<int, List<DataEvent<int>>> eventsDict = new Dictionary<int, List<DataEvent<int>>>();

            foreach (int id in ids)
            {
                List<DataEvent<int>> dataEvents = this.rawDataReader.GetDataEvents(recording, streamID, id, fromUs, fromUs + EventDispatchInterval, RoiEndUs, mStopBeforeEof);
                anyStreamActive = this.DispatchDataEvents(dataEvents, eventsDict, id, anyStreamActive);
            }

            DispatchEvtDataEvents(streamID, fromUs, fromUs + EventDispatchInterval, eventsDict);

            return anyStreamActive;
        }

        private bool DispatchDataEvents(List<DataEvent<int>> dataEvents, Dictionary<int, List<DataEvent<int>>> eventsDict, int id, bool streamStillActive)
        {
            bool anyStreamActive = streamStillActive;

            if (dataEvents == null)
            {
                return anyStreamActive;
            }

            eventsDict.Add(id, dataEvents);

            if (!dataEvents.Any())
            {
                return true;
            }

            if (!dataEvents.Last().Last)
            {
                anyStreamActive = true;
            }

            return anyStreamActive;
        }

        #endregion Dispatching

        #region Get Values

        /// <summary>
        /// Returns the events of the given stream and id
        /// </summary>
        /// <typeparam name="T">The value type of the DataEvent</typeparam>
        /// <param name="recording">The recording index</param>
        /// <param name="stream">The stream ID</param>
        /// <param name="id">The id</param>
        /// <returns>All events</returns>
        override public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int id)
        {
            List<DataEvent<T>> Events = rawDataReader.GetEvents<T>(recording, stream, id);

            return Events;
        }

        /// <summary>
        /// Returns the channel data for the given id in the whole recording.
        /// </summary>
        /// <param name="recording"></param>
        /// <param name="stream"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        override public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id)
        {
            return GetChannelData<T>(recording, stream, id, 0, this.rawDataReader.RecordingHdr[recording].Duration);
        }

        /// <summary>
        /// Returns the channel data for the given id in the given interval.
        /// </summary>
        /// <param name="recording"></param>
        /// <param name="stream"></param>
        /// <param name="id"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        override public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id, long from, long to)
        {
            Dictionary<long, T[]> Data = rawDataReader.GetChannelData<T>(recording, stream, id, from, to);

            return Data;
        }

        #endregion Get Values
    }
}
