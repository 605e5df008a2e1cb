/*
 * Replays data from a recording file as a series of data events, limited to one or more regions of
 * interest (ROIs). There are two playback paths. Replay schedules a one-shot Timer whose callback,
 * DoStepsPT, sends one step of analog and frame data and then reschedules itself to pace the
 * output. Start runs DispatchStreams on a new thread, which sends analog, frame, segment and
 * timestamp streams round-robin with no pacing. Both paths keep the active ROI's start, end and
 * channels in shared fields, which the per-type dispatch helpers read to trim data. Start needs a
 * successful FileOpen first, and Stop only sets a flag that each path checks between steps.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;


/* An additional feature of this component is the possibility to replay subsections
 * (regions of interest) of a file either 
 * (a) repeatedly all the time, or
 * (b) repeatedly, but with incrementing time stamps each iteration, 
 * or until
 * (c) until we reach the end of a recording.
 * For that, some lists, dictionaries and a replay timer "playTimer" have been added.
 */

namespace Branelor.RawDataFileIO
{
    public class Dispatcher : DispatcherBase
    {


        #region PrivateVariable
        private object _padlock = new object();
        private Thread dispatcherThread;
        private Reader reader = new Reader();
        private Timer playTimer;
        /// <summary>
        /// Set while either playback path is active; the full Start overload returns without doing
        /// anything while it is true.
        /// </summary>
        private volatile bool running;
        /// <summary>
        /// Set by Stop or by the end of a non-repeating replay; read by the timer callback and the
        /// dispatch thread between steps, hence volatile.
        /// </summary>
        private volatile bool stopping;
        /// <summary>
        /// Streams handled by the thread path; the timer path uses sampledStreams instead.
        /// </summary>
        private List<Guid> streams;
        /// <summary>
        /// Index into thisROIs of the ROI the timer path is replaying.
        /// </summary>
        private int roiTraverse;
        /// <summary>
        /// Per-stream offset added to analog timestamps when IncrementTimeAfterEachLoop is set, so
        /// that each replay loop continues the timeline of the previous one; DispatchStreams sets
        /// it to null, which turns the offset off on the thread path.
        /// </summary>
        private Dictionary<Guid, long> lastTSOfPriorLoop;
        /// <summary>
        /// Per-stream end time of the last analog packet sent; -1 means nothing has been sent since
        /// the last loop restart.
        /// </summary>
        private Dictionary<Guid, long> lastTS;
        /// <summary>
        /// Times one timer step, so that the processing time can be taken off the next delay.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();
        private const long acceptedDeviation = 10000000;
        private const long segmentSearchInterval = 10000000;

        /// <summary>
        /// Streams the timer path replays; Replay adds only ANALOG and FRAME streams to this list.
        /// </summary>
        private List<Guid> sampledStreams = new List<Guid>();
        private int thisRecording = -1;
        /// <summary>
        /// Holds the recording index, not an ROI index; DispatchStreams passes it to the reader and
        /// to state events as the recording.
        /// </summary>
        private int thisROI = -1;
        private List<RegionOfInterest> thisROIs = new List<RegionOfInterest>();
        /// <summary>
        /// Divided by 1000 to give the timer delay in milliseconds (100000 / 1000 = 100), and also
        /// used as the span of frames read per step.
        /// </summary>
        private long minimumPlayTimeInMicroS = 100000;
        /// <summary>
        /// Start of the active ROI; FillReturnChunksForEXt and DispatchFrameStreams drop data
        /// stamped before it.
        /// </summary>
        private long lastTime = -1;
        /// <summary>
        /// End of the active ROI; data past it is cut off, and reaching it ends a stream.
        /// </summary>
        private long currentEndTime = -1;
        /// <summary>
        /// Channel subset of the active ROI; null means all channels of the stream.
        /// </summary>
        private List<int> currentChannels;
        private string fileMagic;
        private bool replayUntilStop;
        private bool incrementTimeAfterEachLoop;
        #endregion

        #region PublicVariable
        /// <summary>
        /// Must equal the magic read from the file header or FileOpen rejects the file; the
        /// constructor sets it to an empty string.
        /// </summary>
        public string FileMagic
        {
            get
            {
                return fileMagic;
            }
            set
            {
                fileMagic = value;
            }
        }


        /// <summary>
        /// Timer path only: when the last ROI finishes, replay starts again from the first ROI
        /// instead of raising FinishRecording. Defaults to true.
        /// </summary>
        public bool ReplayUntilStop
        {
            get
            {
                return replayUntilStop;
            }
            set
            {
                replayUntilStop = value;
            }
        }


        /// <summary>
        /// Timer path only: analog packet timestamps are shifted by the accumulated per-stream
        /// offset, so repeated loops yield rising times instead of repeating them. Defaults to
        /// false.
        /// </summary>
        public bool IncrementTimeAfterEachLoop
        {
            get
            {
                return incrementTimeAfterEachLoop;
            }
            set
            {
                incrementTimeAfterEachLoop = value;
            }
        }
        #endregion

        #region PublicMethods

        public Dispatcher()
        {
            this.FileMagic = "";
            this.ReplayUntilStop = true;
            this.IncrementTimeAfterEachLoop = false;
        }

        public override InfoFile GetFileInfo(string fileName)
        {
            // Passes through to the reader and does not need an open file.
            return this.reader.GetFileInfo(fileName);
        }


        /// <summary>
        /// Opens a file for reading.
        /// </summary>
        /// <param name="fileName">File name and path of the file to open.</param>
        /// <exception cref="Branelor.RawDataFileIO.ExcFileIO">If the file could not be open.</exception>
        public override void FileOpen(string fileName)
        {
            // Close the currently open file first, if there is one. 
            if (this.IsFileOpen == true)
                this.FileClose();

            // Check if the file exists.
            if (File.Exists(fileName) == false)
                throw new ExcFileIO(">" + fileName + "< does not exist.");

            // Check the file magic.
            InfoFile infoFile = this.reader.GetFileInfo(fileName);
            // With the default empty FileMagic, only files whose magic reads as empty pass this
            // check; a version below 5 is rejected even when the magic matches.
            if (infoFile.Magic != this.FileMagic)
                throw new ExcFileIO(">" + fileName + "< is not an analyzer file.");
            else if (infoFile.Version < 5)
                throw new ExcFileIO(">" + fileName + "< uses an outdated file format.");

            // Open the file.
            this.reader.FileOpen(fileName);
            // Headers are copied from the reader only after reader.FileOpen, so a failed open
            // leaves the previous state closed by FileClose.
            this.FileHeader = this.reader.FileHdr;
            this.RecordingHeader = this.reader.RecordingHdr;

            // Read the records
            this.Recordings = this.reader.Recordings.Count;

            // Everything is fine, the file is now open.
            this.IsFileOpen = true;
        }

        /// <summary>
        /// Closes an opened file.
        /// </summary>
        public override void FileClose()
        {
            // Close the file.
            if (this.reader != null) this.reader.FileClose();
            // Resets the base-class state to its "no file" values; Recordings and Recording use -1
            // as the unset marker.
            this.IsFileOpen = false;
            this.Recording = -1;
            this.Recordings = -1;
            this.FileHeader = null;
            this.RecordingHeader.Clear();
        }

        /// <summary>
        /// Builds one ROI that covers the whole recording, from 0 to its Duration, and replays it
        /// on the timer path.
        /// </summary>
        public override void Replay(int recording, List<Guid> streams)
        {

            // thisROIs can still point to a list a caller passed to an earlier call, so clearing
            // it here also empties that list.
            this.thisROIs.Clear();
            RegionOfInterest roi = new RegionOfInterest();
            roi.From = 0;
            roi.To = this.reader.RecordingHdr[recording].Duration;
            RegionOfInterest newROI = roi;
            this.thisROIs.Add(newROI);
            Replay(recording, streams, this.thisROIs);
        }

        public override void Replay(int recording, List<Guid> streams, List<RegionOfInterest> rois)
        {
            // initialize/prepare the lists/dictionaries
            this.lastTSOfPriorLoop = new Dictionary<Guid, long>();
            // Each stream starts with offset 0 and lastTS -1, so the first packet never looks like
            // a loop restart.
            this.lastTS = new Dictionary<Guid, long>();

            foreach (Guid stream in streams)
            {
                this.lastTSOfPriorLoop.Add(stream, 0);
                this.lastTS.Add(stream, -1);
            }

            // Check whether a recording with this index exists.
            if (this.reader.RecordingHdr.ContainsKey(recording) == false)
                return;

            // Start an continuous dispatching of data.
            this.stopping = false;
            this.thisRecording = recording;
            // The recording index is also stored as thisROI, so the ROI state events carry the
            // recording number.
            this.thisROI = recording;

            this.sampledStreams.Clear();
            this.thisROIs = rois;
            // Only ANALOG and FRAME streams are kept; segment and timestamp streams passed to
            // Replay are ignored on this path.
            foreach (Guid i in streams)
            {
                enStreamType type = this.reader.RecordingHdr[this.thisRecording].GetStreamType(i);
                if (type == enStreamType.ANALOG)
                {
                    this.sampledStreams.Add(i);
                }
                else if (type == enStreamType.FRAME)
                {
                    this.sampledStreams.Add(i);
                }
            }
            // With an empty ROI list nothing is positioned, running stays false and no timer is
            // created.
            if (this.thisROIs.Count > 0)
            {
                this.lastTime = this.thisROIs[0].From;
                this.currentEndTime = this.thisROIs[0].To;
                this.currentChannels = this.thisROIs[0].Channels;
                this.roiTraverse = 0;
                foreach (Guid i in this.sampledStreams)
                {
                    // Each sampled stream is moved to the first ROI's start before the first timer
                    // callback reads from it.
                    this.reader.SetReaderPosition(this.thisRecording, i, this.lastTime);
                }
                this.running = true;
                // tell, that we start with the first recording
                this.DispatchEvtState(this.thisRecording, enState.NextRecording);
                this.DispatchEvtState(this.thisROI, enState.NextROI);

                // The timer has no period. Change(0, -1) fires the callback once at once, and each
                // callback schedules the next one, so callbacks never overlap.
                this.playTimer = new Timer(new TimerCallback(this.DoStepsPT));
                this.playTimer.Change(0, -1);
            }
        }

        /// <summary>
        /// One paced step of the timer path. It sends one chunk per analog stream and one frame
        /// batch per frame stream, moves to the next ROI or ends when the data runs out, and then
        /// reschedules the timer. Each path through the loop either returns or breaks, so one
        /// callback does one step.
        /// </summary>
        private void DoStepsPT(object obj)
        {
            bool again = true;
            while (again)
            {
                this.stopWatch.Reset();
                this.stopWatch.Start();
                long waitTime = -1;
                if (this.stopping == false)
                {
                    // again is overwritten for each stream, so the stream processed last decides
                    // whether the ROI continues.
                    for (int i = 0; i < this.sampledStreams.Count; i++)
                    {
                        Guid guid = this.sampledStreams[i];
                        if (this.reader.RecordingHdr[this.thisRecording].GetStreamType(guid) == enStreamType.ANALOG)
                        {
                            long chunkDataDuration;
                            again = this.DispatchAnalogTSEach(this.thisRecording, guid, out chunkDataDuration);
                            // The first analog stream's chunk duration sets the pace for this
                            // step.
                            if (waitTime == -1)
                                waitTime = chunkDataDuration;
                            continue;
                        }
                        else if (this.reader.RecordingHdr[this.thisRecording].GetStreamType(guid) == enStreamType.FRAME)
                        {
                            again = this.DispatchFrameStreams(thisRecording, guid, minimumPlayTimeInMicroS);
                            // needn't set waitTime, since it stays the same. 
                            continue;
                        }
                    }
                }
                // The current ROI is used up. Move to the next ROI, loop back to the first if
                // ReplayUntilStop is set, or otherwise stop.
                if (again == false)
                {
                    this.DispatchEvtState(this.thisROI, enState.FinishROI);
                    if (roiTraverse < (this.thisROIs.Count - 1))
                    {
                        roiTraverse++;
                        this.lastTime = this.thisROIs[roiTraverse].From;
                        this.currentEndTime = this.thisROIs[roiTraverse].To;
                        this.currentChannels = this.thisROIs[roiTraverse].Channels;
                        foreach (Guid i in this.sampledStreams)
                        {
                            // Repositioning each stream is needed because the reader keeps its own
                            // read position per stream, which otherwise stays at the end of the
                            // finished ROI.
                            this.reader.SetReaderPosition(this.thisRecording, i, this.lastTime);
                        }
                        this.DispatchEvtState(this.thisROI, enState.NextROI);

                    }
                    else if (ReplayUntilStop)
                    {
                        // Looping back to the first ROI makes analog timestamps jump backwards,
                        // and DispatchAnalogTSEach detects this and grows lastTSOfPriorLoop.
                        roiTraverse = 0;
                        this.lastTime = this.thisROIs[0].From;
                        this.currentEndTime = this.thisROIs[0].To;
                        this.currentChannels = this.thisROIs[0].Channels;
                        foreach (Guid i in this.sampledStreams)
                        {
                            this.reader.SetReaderPosition(this.thisRecording, i, this.lastTime);
                        }
                        this.DispatchEvtState(this.thisROI, enState.NextROI);

                    }
                    else
                    {
                        this.stopping = true;
                    }
                }
                // Reached after Stop or after the last ROI when not looping; the timer is disposed
                // here, so no further callbacks are scheduled.
                if (this.stopping)
                {

                    this.DispatchEvtState(this.thisROI, enState.FinishRecording);
                    this.playTimer.Dispose();
                    this.running = false;
                    return;
                }

                this.stopWatch.Stop();
                long timeDelta = this.stopWatch.ElapsedMilliseconds;

                // No analog stream set a duration (frame-only replay), so the fixed minimum play
                // time paces the step: 100 ms minus the time this step took, or at once if the
                // step took longer.
                if (waitTime == -1)
                {
                    if (timeDelta < minimumPlayTimeInMicroS / 1000)
                        this.playTimer.Change(minimumPlayTimeInMicroS / 1000 - timeDelta, -1);
                    else
                        this.playTimer.Change(0, -1);
                    break;
                }
                else
                {
                    // The chunk duration is turned into milliseconds and the step's own time is
                    // taken off. For example, a 50000 chunk duration gives 50 ms, and a step that
                    // took 12 ms waits 38 ms more.
                    if (timeDelta < waitTime / 1000)
                        this.playTimer.Change(waitTime / 1000 - timeDelta, -1);
                    else
                        this.playTimer.Change(0, -1);
                    break;
                }
            }
        }


        /// <summary>
        /// Instructs the dispatcher to start dispatching data of a specified recording and stream.
        /// </summary>
        /// <param name="recording">The index of the recording to read data from.</param>
        /// <param name="stream">The index of the stream in that recording from which to read data.</param>
        public override void Start(int recording, Guid stream)
        {

            // Builds one ROI covering the whole recording; From is set on the copy because
            // RegionOfInterest may be a struct.
            this.thisROIs.Clear();
            RegionOfInterest roi = new RegionOfInterest();
            long from = 0;
            roi.To = this.reader.RecordingHdr[recording].Duration;
            RegionOfInterest newROI = roi;
            newROI.From = from;
            this.thisROIs.Add(newROI);

            List<Guid> streams = new List<Guid>();
            streams.Add(stream);
            // The list passed on is thisROIs itself, which the full overload then assigns back to
            // thisROIs.
            Start(recording, streams, this.thisROIs);
        }


        /// <summary>
        /// Instructs the dispatcher to start dispatching data of a specified recording and stream.
        /// </summary>
        /// <param name="recording">The index of the recording to read data from.</param>
        /// <param name="stream">The index of the stream in that recording from which to read data.</param>
        public override void Start(int recording, Guid stream, List<DispatcherBase.RegionOfInterest> rois)
        {
            // Wraps the single stream in a list so that the multi-stream overload does the work.
            List<Guid> streams = new List<Guid>();
            streams.Add(stream);
            Start(recording, streams, rois);
        }

        public override void Start(int recording, List<Guid> streams)
        {
            // Same full-recording ROI as the single-stream overload, but for several streams.
            this.thisROIs.Clear();
            RegionOfInterest roi = new RegionOfInterest();
            long from = 0;
            roi.To = this.reader.RecordingHdr[recording].Duration;
            RegionOfInterest newROI = roi;
            newROI.From = from;
            this.thisROIs.Add(newROI);

            Start(recording, streams, this.thisROIs);
        }
        public override void Start(int recording, List<Guid> streams, List<DispatcherBase.RegionOfInterest> rois)
        {
            // Each guard returns silently, so a caller gets no sign that nothing started.
            if (this.running == true)
                return;

            if (this.IsFileOpen == false)
                return;

            // Check whether a recording with this index exists.
            if (this.reader.RecordingHdr.ContainsKey(recording) == false)
                return;

            // Start an continuous dispatching of data.
            this.stopping = false;
            this.thisROI = recording;
            // The stream list is stored as given and not copied, so a caller that changes it later
            // affects the dispatch thread.
            this.streams = streams;
            this.thisROIs = rois;


            // running is set before the thread starts so that a second Start call in between is
            // refused.
            this.running = true;
            this.dispatcherThread = new Thread(new ThreadStart(this.DispatchStreams));
            this.dispatcherThread.Start();
        }

        /// <summary>
        /// Stops dispatching.
        /// </summary>
        public override void Stop()
        {
            // Only requests a stop. The timer path acts on it at its next callback, and the thread
            // path after the current round of streams.
            this.stopping = true;
        }

        #endregion

        #region PublicGetMethods

        /// <summary>
        /// Passes through to the reader, which reads events independently of any playback in
        /// progress.
        /// </summary>
        public override List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int id)
        {
            return this.reader.GetEvents<T>(recording, stream, id);
        }

        public override Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id)
        {
            // Uses the whole recording, from 0 to its header Duration, as the range.
            return GetChannelData<T>(recording, stream, id, 0, this.reader.RecordingHdr[recording].Duration);
        }

        public override Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id, long from, long to)
        {
            return this.reader.GetChannelData<T>(recording, stream, id, from, to);
        }

        #endregion

        /// <summary>
        /// A thread method that will continuously send new data packets from a recording and a stream
        /// to a callback method.
        /// </summary>
        #region PrivateMethods

        private void DispatchStreams()
        {
            // Nulling these turns off loop detection and time offsets in the analog helpers, so
            // the thread path sends the reader's own timestamps.
            this.lastTSOfPriorLoop = null;
            this.lastTS = null;
            // for all given RoIs:
            Dictionary<Guid, bool> streamReaderStillHasContent = new Dictionary<Guid, bool>();
            // Start time of the next timestamp search window for each TIME_STAMP stream.
            Dictionary<Guid, long> TimestampCounters = new Dictionary<Guid, long>();
            // Start time of the next segment search window for each SEGMENT stream.
            Dictionary<Guid, long> SegmentCounters = new Dictionary<Guid, long>();
            this.running = true;
            this.DispatchEvtState(this.thisROI, enState.NextRecording);
            foreach (RegionOfInterest roi in this.thisROIs)
            {
                long time = roi.From;
                this.lastTime = time;
                this.currentEndTime = roi.To;
                this.currentChannels = roi.Channels;
                // ROIs with a negative start or a start after their end are skipped without any
                // state events.
                if (this.lastTime < 0 || this.lastTime > this.currentEndTime)
                    continue;

                this.DispatchEvtState(this.thisROI, enState.NextROI);
                foreach (Guid stream in this.streams)
                {
                    if (this.currentChannels == null)
                    {
                        this.reader.SetReaderPosition(this.thisROI, stream, this.lastTime);
                    }
                    else
                    {
                        // With a channel subset, the reader is positioned only for those channels,
                        // and the helpers below use the matching channel-list overloads.
                        this.reader.SetReaderPosition(this.thisROI, stream, this.currentChannels, this.lastTime);
                    }
                    streamReaderStillHasContent[stream] = true;
                    switch (this.reader.RecordingHdr[this.thisROI].GetStreamType(stream))
                    {
                        case enStreamType.SEGMENT:
                            // Window-based streams begin their first search window at the ROI
                            // start.
                            SegmentCounters[stream] = this.lastTime;
                            break;
                        case enStreamType.TIME_STAMP:
                            TimestampCounters[stream] = this.lastTime;
                            break;
                    }
                }
                // Round-robin: each pass gives every unfinished stream one step, until all of them
                // report done or Stop is requested.
                while (streamReaderStillHasContent.Any(x => x.Value == true))
                {
                    foreach (Guid stream in this.streams)
                    {
                        if (streamReaderStillHasContent[stream] == true)
                        {
                            bool cont;
                            enStreamType streamType = this.reader.RecordingHdr[this.thisROI].GetStreamType(stream);
                            switch (streamType)
                            {
                                case enStreamType.ANALOG:
                                    long chunkDataDuration;
                                    if (this.currentChannels == null)
                                    {
                                        cont = this.DispatchAnalogTSEach(this.thisROI, stream, out chunkDataDuration);
                                    }
                                    else
                                    {
                                        cont = this.DispatchAnalogTSIndex(this.thisROI, stream, this.currentChannels, out chunkDataDuration);
                                    }
                                    break;
                                case enStreamType.FRAME:
                                    cont = this.DispatchFrameStreams(this.thisROI, stream, minimumPlayTimeInMicroS);
                                    break;
                                case enStreamType.SEGMENT:
                                    if (this.currentChannels == null)
                                    {
                                        cont = this.DispatchSegmentStreamWithSEGMENTs(this.thisROI, stream, SegmentCounters[stream]);
                                    }
                                    else
                                    {
                                        cont = this.DispatchSegmentStreamWithSEGMENTs(this.thisROI, stream, this.currentChannels, SegmentCounters[stream]);
                                    }
                                    // Segment and timestamp streams advance by a fixed window each
                                    // pass. With a start of 0 and an ROI end of 25000000, windows
                                    // start at 0, 10000000 and 20000000, after which the counter
                                    // reaches 30000000 and the stream ends.
                                    SegmentCounters[stream] += segmentSearchInterval;
                                    if (SegmentCounters[stream] >= this.currentEndTime)
                                        cont = false;
                                    break;
                                case enStreamType.TIME_STAMP:
                                    if (this.currentChannels == null)
                                    {
                                        cont = this.DispatchEventTillTime(this.thisROI, stream, TimestampCounters[stream]);
                                    }
                                    else
                                    {
                                        cont = this.DispatchEventTillTime(this.thisROI, stream, this.currentChannels, TimestampCounters[stream]);
                                    }
                                    TimestampCounters[stream] += segmentSearchInterval;
                                    if (TimestampCounters[stream] >= this.currentEndTime)
                                        cont = false;
                                    break;
                                default:
                                    // An unknown stream type ends the whole dispatch at once, with
                                    // FinishROI and FinishRecording and no stream-finished events.
                                    this.running = false;
                                    this.DispatchEvtState(this.thisROI, enState.FinishROI);
                                    this.DispatchEvtState(this.thisROI, enState.FinishRecording);
                                    return;
                            }
                            // The finished event is raised only on the change from true to false,
                            // so each stream gets it once per ROI.
                            if (streamReaderStillHasContent[stream] == true && cont == false)
                            {
                                streamReaderStillHasContent[stream] = false;
                                this.DispatchEvtStreamFinished(stream);
                            }
                        }
                    }
                    if (this.stopping)
                        break;
                }
                // Streams still marked active here were cut short by Stop, and they get their
                // finished event now.
                foreach (Guid stream in this.streams)
                {
                    if (streamReaderStillHasContent[stream] == true)
                        this.DispatchEvtStreamFinished(stream);
                }
                this.DispatchEvtState(this.thisROI, enState.FinishROI);

                if (this.stopping)
                    break;
            }
            this.running = false;
            this.DispatchEvtState(this.thisROI, enState.FinishRecording);
        }


        /// <summary>
        /// Reads the next chunk from every channel of an analog stream, sends them as one Int32
        /// packet and returns true while more data remains. The chunk duration comes back through
        /// readChunkTime for pacing.
        /// </summary>
        private bool DispatchAnalogTSEach(int rec, Guid id, out long readChunkTime)
        {
            Dictionary<int, DataChunk<int>> returnChunks = new Dictionary<int, DataChunk<int>>();
            long minTime = -1;
            long chunkDataDuration = -1;
            List<int> channels = this.reader.RecordingHdr[rec].AnalogStreams[id].Entities.GetIDs();

            bool cont = this.FillReturnChunksForEXt(rec, id, channels, ref minTime, ref chunkDataDuration, returnChunks);
            // the replay started again from the beginning, so continue the time line of the prior loop
            if (this.lastTSOfPriorLoop != null && this.lastTS != null && this.lastTS[id] > minTime)
            {
                this.lastTSOfPriorLoop[id] += this.lastTS[id];
                this.lastTS[id] = -1;
            }
            if (this.lastTSOfPriorLoop != null && this.lastTS != null && this.IncrementTimeAfterEachLoop)
            {
                // The packet spans from the earliest channel's start to that start plus the
                // duration of the last channel read, shifted by the loop offset.
                this.DispatchEvtDataInt32(id, new RawDataPacket<int>(this.lastTSOfPriorLoop[id] + minTime, this.lastTSOfPriorLoop[id] + minTime + chunkDataDuration, returnChunks));
            }
            else
            {
                this.DispatchEvtDataInt32(id, new RawDataPacket<int>(minTime, minTime + chunkDataDuration, returnChunks));
            }
            if (this.lastTS != null)
            {
                // Recorded after sending, so the next call can compare its start against this end.
                this.lastTS[id] = minTime + chunkDataDuration;
            }
            readChunkTime = chunkDataDuration;
            return cont;
        }

        /// <summary>
        /// Same as DispatchAnalogTSEach, but only reads the given channels, which come from the
        /// active ROI's channel list.
        /// </summary>
        private bool DispatchAnalogTSIndex(int rec, Guid guid, List<int> channels, out long chunkDataDuration)
        {
            Dictionary<int, DataChunk<int>> returnChunks = new Dictionary<int, DataChunk<int>>();
            long minTime = -1;
            long readChunkTime = -1;

            // minTime and readChunkTime come back as -1 when no channel returned a chunk.
            bool cont = this.FillReturnChunksForEXt(rec, guid, channels, ref minTime, ref readChunkTime, returnChunks);
            // the replay started again from the beginning, so continue the time line of the prior loop
            if (this.lastTSOfPriorLoop != null && this.lastTS != null && this.lastTS[guid] > minTime)
            {
                this.lastTSOfPriorLoop[guid] += this.lastTS[guid];
                this.lastTS[guid] = -1;
            }
            if (this.lastTSOfPriorLoop != null && this.lastTS != null && this.IncrementTimeAfterEachLoop)
            {
                this.DispatchEvtDataInt32(guid, new RawDataPacket<int>(this.lastTSOfPriorLoop[guid] + minTime, this.lastTSOfPriorLoop[guid] + minTime + readChunkTime, returnChunks));
            }
            else
            {
                this.DispatchEvtDataInt32(guid, new RawDataPacket<int>(minTime, minTime + readChunkTime, returnChunks));
            }
            if (this.lastTS != null)
            {
                // Stored after sending so the next call can detect a loop restart by a start
                // earlier than this end.
                this.lastTS[guid] = minTime + readChunkTime;
            }
            chunkDataDuration = readChunkTime;
            return cont;
        }

        /// <summary>
        /// Reads the next chunk for each channel, turns it into int samples and trims it to the
        /// active ROI. It fills returnChunks, the first chunk start (minTime) and the last chunk's
        /// duration. It returns true only while every channel has data left before the ROI end.
        /// </summary>
        private bool FillReturnChunksForEXt(int rec, Guid guid, List<int> channels, ref long minTime, ref long chunkDataDuration, Dictionary<int, DataChunk<int>> returnChunks)
        {
            bool last = true;
            foreach (int channel in channels)
            {
                // The channel header gives the sample type, byte width, tick (time per sample) and
                // AD zero used below.
                InfoChannel infoCh = this.reader.RecordingHdr[rec].AnalogStreams[guid].Entities.GetItem(channel);
                DataChunk<int> chunk = null;
                if (infoCh.RawDataType == enRawDataType.Int32)
                {
                    chunk = this.reader.ReadNextAnalog<int>(guid, channel, infoCh.RawDataBytes);
                } else
                if (infoCh.RawDataType == enRawDataType.UInt16)
                {
                    DataChunk<ushort> ch = this.reader.ReadNextAnalog<ushort>(guid, channel, infoCh.RawDataBytes);
                    if (ch != null)
                    {
                        // Unsigned samples are centered by subtracting the channel's AD zero, so
                        // all types reach listeners as signed ints.
                        chunk = new DataChunk<int>(ch.ID, ch.TimeStamp, ch.Last, System.Array.ConvertAll(ch.Data, delegate(ushort x) { return x - infoCh.ADZero; }));
                    }
                } else
                if (infoCh.RawDataType == enRawDataType.Int16)
                {
                    DataChunk<short> ch = this.reader.ReadNextAnalog<short>(guid, channel, infoCh.RawDataBytes);
                    if (ch != null)
                    {
                        chunk = new DataChunk<int>(ch.ID, ch.TimeStamp, ch.Last, System.Array.ConvertAll(ch.Data, delegate(short x) { return (int)x; }));
                    }
                }
                if (chunk != null)
                {
                    // check for overlaps at the beginning (from) of the ROI
                    if (chunk.TimeStamp < this.lastTime)
                    {
                        // Drops the samples that come before the ROI start. With an ROI start of
                        // 1000, a chunk at 800 and a tick of 50, the first 4 samples are dropped
                        // and the chunk is restamped to start at 1000.
                        long start = (this.lastTime - chunk.TimeStamp) / infoCh.Tick;
                        long elements = chunk.Data.Length - start;
                        int[] data = new int[elements];
                        System.Array.Copy(chunk.Data, start, data, 0, elements);
                        chunk = new DataChunk<int>(chunk.ID, this.lastTime, chunk.Last, data);
                    }
                    // check for overlaps at the end (to) of the ROI
                    if (chunk.TimeStamp + (chunk.Data.Length * infoCh.Tick) > this.currentEndTime && this.currentEndTime - chunk.TimeStamp >= 0)
                    {
                        long stop = (this.currentEndTime - chunk.TimeStamp) / infoCh.Tick;
                        int[] data = new int[stop];
                        System.Array.Copy(chunk.Data, 0, data, 0, stop);
                        chunk = new DataChunk<int>(chunk.ID, chunk.TimeStamp, chunk.Last, data);
                    }
                    // minTime is taken from the first channel that returns a chunk, and
                    // chunkDataDuration is overwritten by each later channel.
                    if (minTime == -1)
                        minTime = chunk.TimeStamp;
                    returnChunks.Add(infoCh.ID, chunk);
                    chunkDataDuration = chunk.Data.Length * infoCh.Tick;
                    // The stream ends when the reader marks the chunk as last, or when the next
                    // sample would be at or past the ROI end; for example, 1000 + 1000 + 50 >=
                    // 2000.
                    if (chunk.Last ||
                        (chunk.TimeStamp + chunkDataDuration + infoCh.Tick) >= this.currentEndTime)
                    {
                        last = false;
                    }
                }
                else
                {
                    // A channel with no more data also ends the whole stream.
                    last = false;
                }

            }
            return last;
        }

        /// <summary>
        /// Reads up to minPlayTimeInMicroS / Tick frames from each frame entity, keeps those inside
        /// the active ROI and sends them as one Int16 packet. It returns false once a frame lies
        /// past the ROI end or the reader runs out.
        /// </summary>
        private bool DispatchFrameStreams(int rec, System.Guid guid, long minPlayTimeInMicroS)
        {
            bool last = true;
            Dictionary<int, DataChunk<short>> returnChunks = new Dictionary<int, DataChunk<short>>();
            long min = -1;
            long max = -1;
            foreach (int channel in this.reader.RecordingHdr[rec].FrameStreams[guid].Entities.GetIDs())
            {
                InfoFrame infoFS = this.reader.RecordingHdr[rec].FrameStreams[guid].Entities.GetItem(channel);

                if (infoFS.RawDataType == enRawDataType.Int16)
                {
                    // Frames per step come from the play time and the frame tick. For example,
                    // 100000 / 20000 gives 5 frames; a tick larger than the play time gives 0, and
                    // nothing is read.
                    int length = (int)(minPlayTimeInMicroS / infoFS.Tick);
                    for (int i = 0; i < length; i++)
                    {
                        DataChunk<short> chunk = this.reader.ReadNextFrame<short>(guid, channel, infoFS.RawDataBytes);
                        if (chunk != null)
                        {
                            // min is set from the first frame read for each entity, so with
                            // several entities it holds the value from the last one.
                            if (i == 0)
                                min = chunk.TimeStamp;
                            // Frames before the ROI start are read but skipped. The first frame
                            // past the ROI end stops this entity and ends the stream.
                            if (chunk.TimeStamp >= this.lastTime)
                            {
                                if (chunk.TimeStamp <= this.currentEndTime)
                                {
                                    max = chunk.TimeStamp;
                                    // Keys are running indices over all accepted frames, not
                                    // entity IDs.
                                    returnChunks.Add(returnChunks.Count, chunk);
                                }
                                else
                                {
                                    last = false;
                                    break;
                                }
                            }
                        }
                        else
                            last = false;
                    }
                }
                else
                {
                    // Any entity that is not Int16 ends the stream at once, without sending the
                    // frames already gathered.
                    return false;
                }
            }
            if (returnChunks.Count > 0)
            {
                DispatchEvtDataInt16(guid, new RawDataPacket<short>(min, max, returnChunks));
            }
            return last;
        }

        /// <summary>
        /// Fetches each channel's timestamps inside the window from time to time +
        /// segmentSearchInterval and sends them as one event, even when no channel returned
        /// anything. Returns true while any returned chunk is not marked last.
        /// </summary>
        private bool DispatchEventTillTime(int rec, System.Guid guid, long time)
        {
            bool last = false;
            Dictionary<int, DataTimeStamp> returnChunks = new Dictionary<int, DataTimeStamp>();
            foreach (int channel in this.reader.RecordingHdr[rec].TimeStampStreams[guid].Entities.GetIDs())
            {
                DataTimeStamp chunk = this.reader.GetDataTimeStamp(rec, guid, channel, time, time + segmentSearchInterval);
                if (chunk != null)
                {
                    returnChunks.Add(channel, chunk);
                    if (!chunk.Last)
                        last = true;
                }
            }
            // The event always carries the full window bounds, so listeners can follow time even
            // through empty windows.
            DispatchEvtTimestamps(guid, time, time + segmentSearchInterval, returnChunks);

            return last;
        }

        /// <summary>
        /// Channel-subset form of the method above, used when the active ROI names channels.
        /// </summary>
        private bool DispatchEventTillTime(int rec, System.Guid guid, List<int> channels, long time)
        {
            bool last = false;
            Dictionary<int, DataTimeStamp> returnChunks = new Dictionary<int, DataTimeStamp>();
            foreach (int channel in channels)
            {
                DataTimeStamp chunk = this.reader.GetDataTimeStamp(rec, guid, channel, time, time + segmentSearchInterval);
                if (chunk != null)
                {
                    returnChunks.Add(channel, chunk);
                    if (!chunk.Last)
                        last = true;
                }
            }
            DispatchEvtTimestamps(guid, time, time + segmentSearchInterval, returnChunks);

            // Returns false when every channel returned null or a chunk marked last, which ends
            // the stream for DispatchStreams.
            return last;
        }
        /**
		 * Dispatches an SegmentAndTimestampStream contains dynamic sized chunks in SEGMENTS with an interval and a duration
		 *                                                     SEGMENTs ---TIMESTAMPs
		 */
        private bool DispatchSegmentStreamWithSEGMENTs(int rec, System.Guid guid, long time)
        {
            // helper vars
            bool last;
            // Maps each channel ID to the list of segments the reader found in the window.
            Dictionary<int, List<DataSegment<int>>> returnChunks = new Dictionary<int, List<DataSegment<int>>>();

            last = false;
            foreach (int channel in this.reader.RecordingHdr[rec].SegmentStreams[guid].Entities.GetIDs())
            {
                bool endReached;
                List<DataSegment<int>> chunks = this.reader.GetDataSegment(rec, guid, channel, time, time + segmentSearchInterval, out endReached);
                // endReached from the reader also sets the result to true, the same as a final
                // segment not marked Last. DispatchStreams ends the stream separately once its
                // window counter reaches the ROI end.
                if (endReached)
                    last = true;
                if (chunks != null && chunks.Count > 0)
                {
                    returnChunks.Add(channel, chunks);
                    if (!chunks.Last().Last)
                        last = true;
                }
            }
            // Sent for every window, with the window bounds, even when no channel found segments.
            DispatchEvtSegments(guid, time, time + segmentSearchInterval, returnChunks);

            return last;
        }

        /// <summary>
        /// Channel-subset form of the method above, used when the active ROI names channels.
        /// </summary>
        private bool DispatchSegmentStreamWithSEGMENTs(int rec, System.Guid guid, List<int> channels, long time)
        {
            // helper vars
            bool last = false;
            Dictionary<int, List<DataSegment<int>>> returnChunks = new Dictionary<int, List<DataSegment<int>>>();
            foreach (int channel in channels)
            {
                bool endReached;
                List<DataSegment<int>> chunks = this.reader.GetDataSegment(rec, guid, channel, time, time + segmentSearchInterval, out endReached);
                if (endReached)
                    last = true;
                // Channels with no segments in the window are left out of the event instead of
                // getting an empty list.
                if (chunks != null && chunks.Count > 0)
                {
                    returnChunks.Add(channel, chunks);
                    if (!chunks.Last().Last)
                        last = true;
                }
            }
            DispatchEvtSegments(guid, time, time + segmentSearchInterval, returnChunks);

            // A result of false, with no channel still producing segments, ends this stream in
            // DispatchStreams.
            return last;
        }

        #endregion
    }
}
