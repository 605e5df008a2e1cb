/*
 * Holds the description of one recording: a table of stream info per stream kind, keyed by stream
 * Guid, plus a per-stream map from each entity ID to an internal running number. That running
 * number is the key for the data sizes in idDataSizes. A stream must be registered with its
 * Add*Stream method before its entities are added, because the entity adders index both the kind
 * table and EntityIds by the Guid directly and throw KeyNotFoundException for an unknown stream.
 * SetSize and GetSize go from (stream, entity ID) through that map to the size. File positions and
 * block tables start at -1 or empty and are set through the internal properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    public class RecordingHeader
    {
        #region ==>> member variables

        /// <summary>
        /// File offsets of this header, its data and its end; the constructor sets all three to -1,
        /// so -1 reads as "not placed yet".
        /// </summary>
        long startPosition;
        long dataPosition;
        long endPosition;

        /// <summary>
        /// For each stream Guid, maps an entity ID to the running number taken from currentId when
        /// the entity was added; an inner map exists once any Add*Stream call has run for that
        /// Guid.
        /// </summary>
        Dictionary<Guid, Dictionary<Int32, Int32>> entityIds;

        Int32 recordingId;
        String recordingType;
        Dictionary<Guid, InfoStreamAnalog> analogStreams;
        Dictionary<Guid, InfoStreamFrame> frameStreams;
        Dictionary<Guid, InfoStreamSegment> segmentStreams;
        Dictionary<Guid, InfoStreamEvent> eventStreams;
        Dictionary<Guid, InfoStreamTimeStamp> timeStampStreams;

        /// <summary>
        /// Starts at 0 and is incremented before use, so the first entity gets number 1; numbers
        /// are shared by all streams of this header, so they are unique across kinds.
        /// </summary>
        Int32 currentId;    //Increasing IDs...
        internal Dictionary<Int32, Int64[,]> entityBlocks = new Dictionary<Int32, Int64[,]>();

        /// <summary>
        /// Keyed by data item, read by GetItemDataSize; this is a separate table from idDataSizes,
        /// and SetSize does not write here.
        /// </summary>
        internal Dictionary<Int32, Int64> itemDataSizes = new Dictionary<Int32, Int64>();

        /// <summary>
        /// Keyed by the internal running number, not by entity ID; each entity add creates its
        /// entry with size 0, and SetSize overwrites it.
        /// </summary>
        internal Dictionary<Int32, Int64> idDataSizes = new Dictionary<Int32, Int64>();    //from ID to dataSize
        #endregion ==>> member variables

        #region ==>> properties

        internal long StartPosition {
            get {
                return startPosition;
            }
             set {
                startPosition = value;
            }
        }

        internal long DataPosition {
            get {
                return dataPosition;
            }
             set {
                dataPosition = value;
            }
        }

        internal long EndPosition {
            get {
                return endPosition;
            }
             set {
                endPosition = value;
            }
        }

        /// <summary>
        /// Only the constructor assigns this, so the outer dictionary instance stays the same for
        /// the header's lifetime.
        /// </summary>
        internal Dictionary<Guid, Dictionary<Int32, Int32>> EntityIds {
            get {
                return entityIds;
            }
             private set {
                entityIds = value;
            }
        }

        // The Writer and the Reader know these members under their own names.

        internal Dictionary<Guid, Dictionary<Int32, Int32>> DataItems => EntityIds;

        internal Dictionary<Guid, Dictionary<Int32, Int32>> streamEntityIDs => EntityIds;

        internal Dictionary<Int32, Int64> DataItemCounts => idDataSizes;

        internal Dictionary<Int32, Int64[,]> currentHDRInfo => entityBlocks;

        internal Dictionary<Int32, Int64> fsInfoHDR => itemDataSizes;

        /// <summary>
        /// Position of the first data part of the recording.
        /// </summary>
        internal long ThisRecordingThisRecordingHeaderPosition { get => DataPosition; set => DataPosition = value; }

        /// <summary>
        /// End of the recorded data, where the lookup table starts.
        /// </summary>
        internal long ThisRecordingThisRecordingHeaderPosition_old { get => EndPosition; set => EndPosition = value; }

        /// <summary>
        /// Position of the next recording header, -1 for the last recording.
        /// </summary>
        internal long ThisRecordingNextRecordingHeaderPosition { get; set; } = -1;

        /// <summary>
        /// Position of the first data part of each data item.
        /// </summary>
        internal Dictionary<Int32, Int64> channelHDRPositions { get; } = new Dictionary<Int32, Int64>();

        public Int32 RecordingID {
            get {
                return recordingId;
            }
             set {
                recordingId = value;
            }
        }

        public String RecordingType {
            get {
                return recordingType;
            }
             set {
                recordingType = value;
            }
        }

        /// <summary>
        /// The setter is private, but callers can still add to the dictionary itself; a stream
        /// added that way gets no EntityIds entry, and adding entities to it then throws.
        /// </summary>
        public Dictionary<Guid, InfoStreamAnalog> AnalogStreams {
            get {
                return analogStreams;
            }
             private set {
                analogStreams = value;
            }
        }

        public Dictionary<Guid, InfoStreamFrame> FrameStreams {
            get {
                return frameStreams;
            }
             private set {
                frameStreams = value;
            }
        }

        public Dictionary<Guid, InfoStreamSegment> SegmentStreams {
            get {
                return segmentStreams;
            }
             private set {
                segmentStreams = value;
            }
        }

        public Dictionary<Guid, InfoStreamEvent> EventStreams {
            get {
                return eventStreams;
            }
             private set {
                eventStreams = value;
            }
        }

        public Dictionary<Guid, InfoStreamTimeStamp> TimeStampStreams {
            get {
                return timeStampStreams;
            }
             private set {
                timeStampStreams = value;
            }
        }

        public String Label {
            get {
                return label;
            }
             set {
                label = value;
            }
        }

        public String Comment {
            get {
                return comment;
            }
             set {
                comment = value;
            }
        }

        /// <summary>
        /// Like Duration, starts at -1 until set.
        /// </summary>
        public Int64 TimeStamp {
            get {
                return timeStamp;
            }
             set {
                timeStamp = value;
            }
        }

        public Int64 Duration {
            get {
                return duration;
            }
             set {
                duration = value;
            }
        }
        #endregion ==>> properties

        /// <summary>
        /// Backing fields for Label, Comment, TimeStamp and Duration; the constructor gives the
        /// strings "" and the numbers -1.
        /// </summary>
        String label;
        String comment;
        Int64 timeStamp;
        Int64 duration;

        #region ==>> constructors

        /// <summary>
        /// -1 is the "unset" value for positions, ID, time stamp and duration, matching the -1 that
        /// GetSize and GetFirstPacketPosition return for missing entries.
        /// </summary>
        public RecordingHeader()
        {
            StartPosition = DataPosition = EndPosition = -1;
            RecordingID = -1;
            RecordingType = "";
            EntityIds = new Dictionary<Guid, Dictionary<Int32, Int32>>();
            AnalogStreams = new Dictionary<Guid, InfoStreamAnalog>();
            FrameStreams = new Dictionary<Guid, InfoStreamFrame>();
            SegmentStreams = new Dictionary<Guid, InfoStreamSegment>();
            EventStreams = new Dictionary<Guid, InfoStreamEvent>();
            TimeStampStreams = new Dictionary<Guid, InfoStreamTimeStamp>();

            Label = "";
            Comment = "";
            TimeStamp = Duration = -1;
        }
        #endregion ==>> constructors

        #region ==>> public API
        /// <summary>
        /// The first registration of a Guid wins: a repeated call keeps the existing label, source
        /// and subtype. Each kind checks only its own table, so one Guid can sit in two kind tables
        /// and then shares one EntityIds map.
        /// </summary>
        public void AddAnalogStream(Guid stream, Guid sourceStream, enAnalogSubType subType, String streamLabel)
        {
            if (AnalogStreams.ContainsKey(stream))
                return;

            var si = new InfoStreamAnalog { StreamType = enStreamType.Analog, DataSubType = subType };

            si.SourceStream = sourceStream;
            si.Stream = stream;
            si.Label = streamLabel;
            AnalogStreams.Add(si.Stream, si);

            if (!EntityIds.ContainsKey(stream))
                EntityIds.Add(stream, new Dictionary<Int32, Int32>());
        }

        /// <summary>
        /// Precondition: AddAnalogStream ran for this Guid. The counter is bumped and the entity is
        /// added to Entities before the ID check. So adding ID 5 twice maps 5 to 1, and the second
        /// call still uses number 2 and creates idDataSizes[2] = 0, which no entity ID points to.
        /// </summary>
        public void AddAnalogStreamChannel(Guid stream, InfoChannel info)
        {
            currentId++;
            AnalogStreams[stream].Entities.Add(info);

            if (!EntityIds[stream].ContainsKey(info.ID))
                EntityIds[stream].Add(info.ID, currentId);

            // currentId was just incremented and only earlier numbers are ever stored, so this
            // normally adds a fresh entry with size 0.
            if (!idDataSizes.ContainsKey(currentId))
                idDataSizes.Add(currentId, 0);
        }

        /// <summary>
        /// Same registration rules as AddAnalogStream, for frame streams.
        /// </summary>
        public void AddFrameStream(Guid stream, Guid sourceStream, enFrameSubType subType, String streamLabel)
        {
            if (FrameStreams.ContainsKey(stream))
                return;

            var si = new InfoStreamFrame { StreamType = enStreamType.Frame, DataSubType = subType };

            si.SourceStream = sourceStream;
            si.Stream = stream;
            si.Label = streamLabel;
            FrameStreams.Add(si.Stream, si);

            if (!EntityIds.ContainsKey(stream))
                EntityIds.Add(stream, new Dictionary<Int32, Int32>());
        }

        /// <summary>
        /// Same numbering as AddAnalogStreamChannel. The frame stream must already be registered,
        /// and a repeated frame ID still uses up a number.
        /// </summary>
        public void AddFrameStreamEntity(Guid stream, InfoFrame info)
        {
            currentId++;
            FrameStreams[stream].Entities.Add(info);

            if (!EntityIds[stream].ContainsKey(info.ID))
                EntityIds[stream].Add(info.ID, currentId);

            if (!idDataSizes.ContainsKey(currentId))
                idDataSizes.Add(currentId, 0);
        }

        /// <summary>
        /// Same registration rules as AddAnalogStream, for event streams.
        /// </summary>
        public void AddEventStream(Guid stream, Guid sourceStream, enEventSubType subType, String streamLabel)
        {
            if (EventStreams.ContainsKey(stream))
                return;

            var si = new InfoStreamEvent { StreamType = enStreamType.Event, DataSubType = subType };

            si.SourceStream = sourceStream;
            si.Stream = stream;
            si.Label = streamLabel;
            EventStreams.Add(si.Stream, si);

            if (!EntityIds.ContainsKey(stream))
                EntityIds.Add(stream, new Dictionary<Int32, Int32>());
        }

        /// <summary>
        /// Same numbering as AddAnalogStreamChannel. The event stream must be registered first.
        /// </summary>
        public void AddEventStreamEntity(Guid stream, InfoEvent info)
        {
            currentId++;
            EventStreams[stream].Entities.Add(info);

            if (!EntityIds[stream].ContainsKey(info.ID))
                EntityIds[stream].Add(info.ID, currentId);

            if (!idDataSizes.ContainsKey(currentId))
                idDataSizes.Add(currentId, 0);
        }

        /// <summary>
        /// Same registration rules as AddAnalogStream, for time stamp streams.
        /// </summary>
        public void AddTimeStampStream(Guid stream, Guid sourceStream, enTimeStampSubType subType, String streamLabel)
        {
            if (TimeStampStreams.ContainsKey(stream))
                return;

            var si = new InfoStreamTimeStamp { StreamType = enStreamType.TimeStamp, DataSubType = subType };

            si.SourceStream = sourceStream;
            si.Stream = stream;
            si.Label = streamLabel;
            TimeStampStreams.Add(si.Stream, si);

            if (!EntityIds.ContainsKey(stream))
                EntityIds.Add(stream, new Dictionary<Int32, Int32>());
        }

        /// <summary>
        /// Same numbering as AddAnalogStreamChannel. The time stamp stream must be registered
        /// first.
        /// </summary>
        public void AddTimeStampStreamEntity(Guid stream, InfoTimeStamp info)
        {
            currentId++;
            TimeStampStreams[stream].Entities.Add(info);

            if (!EntityIds[stream].ContainsKey(info.ID))
                EntityIds[stream].Add(info.ID, currentId);

            if (!idDataSizes.ContainsKey(currentId))
                idDataSizes.Add(currentId, 0);
        }

        /// <summary>
        /// Same registration rules as AddAnalogStream, for segment streams.
        /// </summary>
        public void AddSegmentStream(Guid stream, Guid sourceStream, enSegmentSubType subType, String streamLabel)
        {
            if (SegmentStreams.ContainsKey(stream))
                return;

            var si = new InfoStreamSegment { StreamType = enStreamType.Segment, DataSubType = subType };

            si.SourceStream = sourceStream;
            si.Stream = stream;
            si.Label = streamLabel;
            SegmentStreams.Add(si.Stream, si);

            if (!EntityIds.ContainsKey(stream))
                EntityIds.Add(stream, new Dictionary<Int32, Int32>());
        }

        /// <summary>
        /// Same numbering as AddAnalogStreamChannel. The segment stream must be registered first.
        /// </summary>
        public void AddSegmentStreamEntity(Guid stream, InfoSegment info)
        {
            currentId++;
            SegmentStreams[stream].Entities.Add(info);

            if (!EntityIds[stream].ContainsKey(info.ID))
                EntityIds[stream].Add(info.ID, currentId);

            if (!idDataSizes.ContainsKey(currentId))
                idDataSizes.Add(currentId, 0);
        }

        /// <summary>
        /// Checks the tables in the order Analog, Frame, TimeStamp, Event, Segment, so a Guid
        /// registered under two kinds reports the earlier one. Unregistered Guids give Unknown.
        /// </summary>
        public enStreamType GetStreamType(Guid stream)
        {
            if (AnalogStreams.ContainsKey(stream))
                return enStreamType.Analog;
            if (FrameStreams.ContainsKey(stream))
                return enStreamType.Frame;
            if (TimeStampStreams.ContainsKey(stream))
                return enStreamType.TimeStamp;
            if (EventStreams.ContainsKey(stream))
                return enStreamType.Event;
            if (SegmentStreams.ContainsKey(stream))
                return enStreamType.Segment;

            return enStreamType.Unknown;
        }

        /// <summary>
        /// Unknown streams or entity IDs are ignored without error. Example: if stream S gets
        /// entity IDs 7 then 3 as the first two adds, they map to 1 and 2, and SetSize(S, 3, 4096)
        /// stores idDataSizes[2] = 4096.
        /// </summary>
        public void SetSize(Guid stream, Int32 id, Int64 size)
        {
            if (!EntityIds.ContainsKey(stream))
                return;

            if (!EntityIds[stream].ContainsKey(id))
                return;

            var p = EntityIds[stream][id];

            if (!idDataSizes.ContainsKey(p))
                idDataSizes.Add(p, size);
            else
                idDataSizes[p] = size;
        }

        /// <summary>
        /// Returns -1 for an unknown stream, entity ID or number. An entity that was added but
        /// never sized returns 0.
        /// </summary>
        public Int64 GetSize(Guid stream, Int32 id)
        {
            Int64 ret = -1;

            if (!EntityIds.ContainsKey(stream))
                return ret;

            if (!EntityIds[stream].ContainsKey(id))
                return ret;

            var p = EntityIds[stream][id];

            if (!idDataSizes.ContainsKey(p))
                return ret;

            return idDataSizes[p];
        }

        #endregion ==>> public API

        #region ==>> Internal Member Functions

        /// <summary>
        /// Only analog, frame and segment streams give a tick; time stamp and event streams,
        /// unknown streams and missing entities fall through to -1. The else-if chain stops at the
        /// first table holding the Guid, so a miss there is not retried in another kind.
        /// </summary>
        internal Int64 GetTick(Guid stream, Int32 ent)
        {
            if (AnalogStreams.ContainsKey(stream))
            {
                var chan = AnalogStreams[stream].Entities.GetItem(ent);

                if (chan != null)
                    return chan.Tick;
            }
            else if (FrameStreams.ContainsKey(stream))
            {
                var frame = FrameStreams[stream].Entities.GetItem(ent);

                if (frame != null)
                    return frame.Tick;
            }
            else if (SegmentStreams.ContainsKey(stream))
            {
                var seg = SegmentStreams[stream].Entities.GetItem(ent);

                if (seg != null)
                {
                    // A segment has no tick of its own here; it takes the tick of the first key
                    // its SourceChannels collection enumerates. A segment with no source channels
                    // returns -1.
                    var ch = new List<Int32>(seg.SourceChannels.Keys);

                    if (ch.Count > 0)
                        return seg.SourceChannels[ch[0]].Tick;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns a new list, so callers may change it freely. The values are the entity IDs from
        /// Entities, not the internal running numbers; an unknown stream yields an empty list.
        /// </summary>
        internal List<Int32> GetEntityIds(Guid stream)
        {
            var ids = new List<Int32>();

            if (AnalogStreams.ContainsKey(stream))
                ids = new List<Int32>(AnalogStreams[stream].Entities.GetIDs());
            else if (FrameStreams.ContainsKey(stream))
                ids = new List<Int32>(FrameStreams[stream].Entities.GetIDs());
            else if (TimeStampStreams.ContainsKey(stream))
                ids = new List<Int32>(TimeStampStreams[stream].Entities.GetIDs());
            else if (EventStreams.ContainsKey(stream))
                ids = new List<Int32>(EventStreams[stream].Entities.GetIDs());
            else if (SegmentStreams.ContainsKey(stream))
                ids = new List<Int32>(SegmentStreams[stream].Entities.GetIDs());

            return ids;
        }

        /// <summary>
        /// Asks the stream's Entities collection, not EntityIds, so it reflects what was added to
        /// the stream info. It is false for unregistered Guids.
        /// </summary>
        internal Boolean ContainsEntity(Guid stream, Int32 item)
        {
            if (AnalogStreams.ContainsKey(stream))
                return AnalogStreams[stream].Entities.Contains(item);

            if (FrameStreams.ContainsKey(stream))
                return FrameStreams[stream].Entities.Contains(item);

            if (TimeStampStreams.ContainsKey(stream))
                return TimeStampStreams[stream].Entities.Contains(item);

            if (EventStreams.ContainsKey(stream))
                return EventStreams[stream].Entities.Contains(item);

            if (SegmentStreams.ContainsKey(stream))
                return SegmentStreams[stream].Entities.Contains(item);

            return false;
        }

        /// <summary>
        /// Same dispatch and fallbacks as GetTick: segments use the first source channel's byte
        /// count, and every other miss returns -1.
        /// </summary>
        internal Int32 GetRawDataBytes(Guid stream, Int32 ent)
        {
            if (AnalogStreams.ContainsKey(stream))
            {
                var chan = AnalogStreams[stream].Entities.GetItem(ent);

                if (chan != null)
                    return chan.RawDataBytes;
            }
            else if (FrameStreams.ContainsKey(stream))
            {
                var frame = FrameStreams[stream].Entities.GetItem(ent);

                if (frame != null)
                    return frame.RawDataBytes;
            }
            else if (SegmentStreams.ContainsKey(stream))
            {
                var seg = SegmentStreams[stream].Entities.GetItem(ent);

                if (seg != null)
                {
                    var ch = new List<Int32>(seg.SourceChannels.Keys);

                    if (ch.Count > 0)
                        return seg.SourceChannels[ch[0]].RawDataBytes;
                }
            }

            return -1;
        }

        /// <summary>
        /// Alternate names that forward to GetEntityIds, ContainsEntity and GetRawDataBytes without
        /// change.
        /// </summary>
        internal List<Int32> GetStreamEntitiyIDs(Guid stream) => GetEntityIds(stream);

        internal Boolean DoesSteamIDExist(Guid stream, Int32 item) => ContainsEntity(stream, item);

        internal Int32 GetStreamRawDataBytes(Guid stream, Int32 ent) => GetRawDataBytes(stream, ent);

        /// <summary>
        /// Position of the first data part of a data item, -1 if it has none.
        /// </summary>
        internal Int64 GetFirstPacketPosition(Int32 item)
        {
            Int64 pos;
            return channelHDRPositions.TryGetValue(item, out pos) ? pos : -1;
        }

        /// <summary>
        /// Looks up itemDataSizes by data item and returns -1 when there is no entry; sizes stored
        /// through SetSize are not seen here.
        /// </summary>
        internal Int64 GetItemDataSize(Int32 item)
        {
            Int64 ret = -1;

            if (itemDataSizes.ContainsKey(item))
                ret = itemDataSizes[item];

            return ret;
        }
        #endregion ==>> Internal Member Functions
    }
}
