using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.RawDataFileIO;

namespace WelviNia
{
    /// <summary>
    /// Base class to connect a data dipatcher to a recorded file.
    /// </summary>
    /// <remarks>
    /// The concrete classes <see cref="RawDataFileSource"/> and <see cref="McdSource"/> will implements single file and multifile
    /// access and dispatch data to it's subscribers.
    /// </remarks>
    public abstract class DispatcherBase
    {
        #region Event-related
        /// <summary>
        /// Delegate for the StateEvent.
        /// </summary>
        public delegate void StateEventHandler(object source, StateEventArgs args);
        /// <summary>
        /// Event Argument to pass recording change.
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            /// <summary>
            /// New state.
            /// </summary>
            public enState State { get; private set; }
            public int Recording { get; private set; }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="recording">New recoring.</param>
            public StateEventArgs(int recording, enState state)
            {
                Recording = recording;
                State = state;
            }
        }
        #endregion

        #region Event declarations
        /// <summary>
        /// Event triggered when int32 data has been read.
        /// </summary>
        public event Action<Guid, RawDataPacket<Int32>> EvtRawDataInt32;
        /// <summary>
        /// Event triggered when int16 data has been read.
        /// </summary>
        public event Action<Guid, RawDataPacket<Int16>> EvtRawDataInt16;
        /// <summary>
        /// Event triggered when time stamps has been read.
        /// </summary>
        public event Action<Guid, Int64, Int64, Dictionary<int, DataTimeStamp>> EvtTimestamp;
        /// <summary>
        /// Event triggered when segment data has been read.
        /// </summary>
        /// <remarks>
        /// Tuple: Stream, from, to, segment Id, DataSegment
        /// </remarks>
        public event Action<Guid, Int64, Int64, Dictionary<int, List<DataSegment<int>>>> EvtSegments;
        /// <summary>
        /// Event triggered when data events has been read.
        /// </summary>
        /// <remarks>
        /// Tuple: Stream, from, to, stream Id, DataEvent
        /// </remarks>
        public event Action<Guid, Int64, Int64, Dictionary<int, List<DataEvent<int>>>> EvtDataEvents;
        /// <summary>
        /// Event triggered when a stream has been discovered to be finished (all frames read).
        /// </summary>
        public event Action<Guid> EvtStreamFinished;
        /// <summary>
        /// Event triggered when the source state or recoring changes.
        /// </summary>
        public event StateEventHandler EvtState;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        protected DispatcherBase()
        {
            IsFileOpen = false;
            Recording = -1;
        }

        #region I/O Handling
        /// <summary>
        /// Retrieve only the file information
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>Information about the file including detailed file, recoring, session and tissue information.</returns>
        public abstract InfoFile GetFileInfo(string fileName);

        /// <summary>
        /// Opens a file given its path and file name.
        /// </summary>
        /// <param name="fileName">Name of the rdf to be opened.</param>
        public abstract void FileOpen(string fileName);

        /// <summary>
        /// Opens a rdf and an mcd file given its path and file name.
        /// </summary>
        /// <param name="fileName">RDF file name</param>
        /// <param name="pathToConfigFiles">Path to the mcd files</param>
        public abstract void FileOpenMcd(string fileName, String pathToConfigFiles);

        /// <summary>
        /// Closes the previously opened file.
        /// </summary>
        public abstract void FileClose();

        /// <summary>
        /// Indicator if a file is open.
        /// </summary>
        public bool IsFileOpen { get; protected set; }

        /// <summary>
        /// Information about the file.
        /// </summary>
        public FileHeader FileHeader { get; protected set; }

        /// <summary>
        /// Information about the recoring.
        /// </summary>
        public Dictionary<int, RecordingHeader> RecordingHeader { get; protected set; }

        /// <summary>
        /// Returns the recording IDs within the file.
        /// </summary>
        /// <returns>Recording IDs.</returns>
        public List<int> GetRecordingIDs()
        {
            var ret = new List<int>();
            if (IsFileOpen)
                ret = new List<int>(RecordingHeader.Keys);
            return ret;
        }
        #endregion

        #region Recording Handling
        /// <summary>Type for region of interest</summary>
        /// <remarks>
        /// Times in microsecond precision.
        /// </remarks>
        public class RegionOfInterest
        {
            /// <summary>Start time in microsec of ROI</summary>
            public Int64 From { get; set; } = 0;
            /// <summary>End Time in microsec of ROI</summary>
            public Int64 To { get; set; } = 0;
        }

        /// <summary>
        /// Start the reading for a given recoring and stream.
        /// </summary>
        /// <param name="recording">Recording id.</param>
        /// <param name="stream">Stream </param>
        public abstract void Start(int recording, (Guid StreamID, List<int> ChannelIDs) stream);

        /// <summary>
        /// Start the reading for a given recoring, stream and region of interest.
        /// </summary>
        /// <param name="recording">Recording id.</param>
        /// <param name="stream">Stream.</param>
        /// <param name="rois">List of regions of interest.</param>
        /// <param name="stopBeforeEof">True to stop the reading loop prior to reaching EOF.</param>
        public abstract void Start(int recording, (Guid StreamID, List<int> ChannelIDs) stream, List<RegionOfInterest> rois, bool stopBeforeEof);

        /// <summary>
        /// Start the reading for a given recoring and multiple streams.
        /// </summary>
        /// <param name="recording">Recording id.</param>
        /// <param name="streams">Streams. </param>
        public abstract void Start(int recording, List<(Guid StreamID, List<int> ChannelIDs)> streams);

        /// <summary>
        /// Start the reading for a given recoring, multiple streams and region of interest.
        /// </summary>
        /// <param name="recording">Recording id.</param>
        /// <param name="streams">Streams.</param>
        /// <param name="rois">List of regions of interest.</param>
        /// <param name="stopBeforeEof">True to stop the reading loop prior to reaching EOF.</param>
        public abstract void Start(int recording, List<(Guid StreamID, List<int> ChannelIDs)> streams, List<RegionOfInterest> rois, bool stopBeforeEof);

        /// <summary>
        /// Start the reading for a given recording, list of streams and region of interest.
        /// </summary>
        /// <param name="recording">Recording id.</param>
        /// <param name="rois">List of streams with their regions of interest.</param>
        /// <param name="stopBeforeEof">True to stop the reading loop prior to reaching EOF.</param>
        public abstract void Start(int recording, List<(RegionOfInterest roi, Guid StreamID, List<int> ChannelIDs)> rois, bool stopBeforeEof);

        /// <summary>
        /// Start the reading for a given recording, list of streams and region of interest.
        /// </summary>
        /// <param name="recording">Recording id.</param>
        /// <param name="rois">List of streams with their regions of interest.</param>
        /// <param name="stopBeforeEof">True to stop the reading loop prior to reaching EOF.</param>
        public abstract void Start(int recording, List<(RegionOfInterest roi, List<(Guid StreamID, List<int> ChannelIDs)> streams)> rois, bool stopBeforeEof);

        /// <summary>
        /// Start the reading for a given recording, multiple streams and rois and stop prior to eof
        /// </summary>
        /// <param name="recording">Recording id.</param>
        /// <param name="streams">Streams. </param>
        public abstract void Replay(int recording, List<(Guid StreamID, List<int> ChannelIDs)> streams);

        /// <summary>
        /// Start the reading for a given recording, multiple streams and rois and stop prior to eof
        /// </summary>
        /// <param name="recording">Recording id.</param>
        /// <param name="streams">Streams. </param>
        /// <param name="rois">List of regions of interest.</param>
        public abstract void Replay(int recording, List<(Guid StreamID, List<int> ChannelIDs)> streams, List<RegionOfInterest> rois);

        /// <summary>
        /// Stop the file reading.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Enum for the state.
        /// </summary>
        public enum enState
        {
            NextRecording,
            NextROI,
            FinishROI,
            FinishRecording,
        }

        /// <summary>
        /// The current reading recording.
        /// </summary>
        public int Recording { get; protected set; }

        /// <summary>
        /// Number of Recordings.
        /// </summary>
        public int Recordings { get; protected set; }

        /// <summary>
        /// Helper method to raise the EvtSate event.
        /// </summary>
        /// <param name="recording">The event data.</param>
        protected void DispatchEvtState(int recording, enState state)
        {
            EvtState?.Invoke(this, new StateEventArgs(recording, state));
        }

        /// <summary>
        /// Helper method to raise the EvtDataInt32 event.
        /// </summary>
        /// <param name="packet">The event data.</param>
        /// <param name="stream">The stream name</param>
        protected void DispatchEvtDataInt32(Guid stream, RawDataPacket<Int32> packet)
        {
            EvtRawDataInt32?.Invoke(stream, packet);
        }
        /// <summary>
        /// Helper method to raise the EvtDataInt16 event.
        /// </summary>
        /// <param name="packet">The event data.</param>
        /// <param name="stream">The stream name  </param>
        protected void DispatchEvtDataInt16(Guid stream, RawDataPacket<Int16> packet)
        {
            EvtRawDataInt16?.Invoke(stream, packet);
        }
        /// <summary>
        /// Helper method to raise the EvtTimeStamp event.
        /// </summary>
        /// <param name="timeStamps">the event data.</param>
        /// <param name="stream">The stream  </param>
        protected void DispatchEvtTimestamps(Guid stream, Int64 from, Int64 to, Dictionary<int, DataTimeStamp> timeStamps)
        {
            EvtTimestamp?.Invoke(stream, from, to, timeStamps);
        }
        /// <summary>
        /// Helper method to raise the EvtSegment event.
        /// </summary>
        /// <param name="segments">The event data.</param>
        /// <param name="stream">The stream </param>
        protected void DispatchEvtSegments(Guid stream, Int64 from, Int64 to, Dictionary<int, List<DataSegment<int>>> segments)
        {
            EvtSegments?.Invoke(stream, from, to, segments);
        }
        /// <summary>
        /// Helper method to raise the EvtDataEvent event.
        /// </summary>
        /// <param name="dataEvents">The event data.</param>
        /// <param name="stream">The stream.</param> 
        protected void DispatchEvtDataEvents(Guid stream, Int64 from, Int64 to, Dictionary<int, List<DataEvent<int>>> dataEvents)
        {
            EvtDataEvents?.Invoke(stream, from, to, dataEvents);
        }

        /// <summary>
        /// Helper method to raise the EvtStreamFinished event.
        /// </summary>
        /// <param name="stream">The finished stream.</param>
        protected void DispatchEvtStreamFinished(Guid stream)
        {
            EvtStreamFinished?.Invoke(stream);
        }

        #endregion

        #region Data query/download
        /// <summary>
        /// Download channel data for the given query.
        /// </summary>
        /// <typeparam name="T">Type of the raw data.</typeparam>
        /// <param name="recording">Recording to be processed.</param>
        /// <param name="stream">Name of the stream of the channel to be queried.</param>
        /// <param name="id">ChannelID of the channel to be queried.</param>
        /// <returns>Dictionary of frameNumber and channel data for given query.</returns>
        public abstract Dictionary<Int64, T[]> GetChannelData<T>(int recording, Guid stream, int id) where T : struct;

        /// <summary>
        /// Download channel data for the given query.
        /// </summary>
        /// <typeparam name="T">Type of the raw data.</typeparam>
        /// <param name="recording">Recording to be processed.</param>
        /// <param name="stream">Name of the stream of the channel to be queried.</param>
        /// <param name="id">ChannelID of the channel to be queried.</param>
        /// <param name="from">Microsecond offset for download start time.</param>
        /// <param name="to">Microsecond offset for download stop time.</param>
        /// <returns>Dictionary of microsecond timestamp and channel data for given query.</returns>
        public abstract Dictionary<Int64, T[]> GetChannelData<T>(int recording, Guid stream, int id, Int64 from, Int64 to) where T : struct;

        /// <summary>
        /// Download data events for the given query.
        /// </summary>
        /// <typeparam name="T">Type of the raw data.</typeparam>
        /// <param name="recording">Recording to be processed.</param>
        /// <param name="stream">Name of the stream of the channel to be queried.</param>
        /// <param name="id">Id of the stream of the data events to be queried.</param>
        /// <returns>List of <see cref="DataEvent{T}"/> for given query.</returns>
        public abstract List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int id) where T : struct;
        #endregion
    }
}
