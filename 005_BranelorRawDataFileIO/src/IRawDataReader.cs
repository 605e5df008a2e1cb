using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace Branelor.RawDataFileIO
{
    public interface IRawDataReader
    {

        /// <summary>
        /// Get a copy of the file header
        /// </summary>
        FileHeader FileHdr { get; }

        /// <summary>
        ///Open the specified file.
        /// </summary>
        /// <param name="fileName">The name of the file to open.</param>
        void FileOpen(string fileName);

        /// <summary>
        /// Close all open files.
        /// </summary>
        void FileClose();

        /// <summary>
        /// Gets the recording headers.
        /// </summary>
        /// <value>
        /// The recording header.
        /// </value>
        Dictionary<Int32, RecordingHeader> RecordingHdr { get; }

        /// <summary>
        /// Gets the IDs of the recordings in the file.
        /// </summary>
        List<int> Recordings { get; }

        /// <summary>
        /// Gets file information.
        /// </summary>
        /// <param name="fileName">Name of the file to read.</param>
        /// <returns>File information.</returns>
        InfoFile GetFileInfo(string fileName);

        /// <summary>
        /// Set the reader to the first element of the stream.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The id.</param>
        bool SetReaderPosition(int recording, Guid stream, int id);

        /// <summary>
        /// Set the reader to the first element of the stream.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        bool SetReaderPosition(int recording, Guid stream);

        /// <summary>
        /// Sets the reader position to the element defined by the time pivot.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The id.</param>
        /// <param name="timeStamp">The timestamp of the pivot element.</param>
        bool SetReaderPosition(int recording, Guid stream, int id, Int64 timeStamp);

        /// <summary>
        /// Sets the reader position to the element defined by the time pivot.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The id.</param>
        /// <param name="timeStamp">The timestamp of the pivot element.</param>
        /// <param name="forward">If set to <c>true</c> the stream will be read in forward or backward direction starting at the pivot.</param>
        bool SetReaderPosition(int recording, Guid stream, int id, Int64 timeStamp, Boolean forward);

        /// <summary>
        /// Sets the reader position of ALL streams with the specified ID to the element defined by the time pivot.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="timeStamp">The timestamp of the pivot element.</param>
        bool SetReaderPosition(int recording, Guid stream, Int64 timeStamp);

        /// <summary>
        /// Sets the reader position of the given entities of a stream to the element defined by the time pivot.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="channelIDs">The entity IDs.</param>
        /// <param name="timeStamp">The timestamp of the pivot element.</param>
        bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, Int64 timeStamp);

        /// <summary>
        /// Gets the time stamps between from and to; with stopBeforeEof only up to the end of the region of interest.
        /// </summary>
        DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long roiEnd, bool stopBeforeEof);

        /// <summary>
        /// Gets the segments between from and to; remaining is set when segments follow after the interval.
        /// </summary>
        (bool endOfDataSegments, List<DataSegment<int>> dataSegments) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long roiEnd, bool stopBeforeEof, ref bool remaining);

        /// <summary>
        /// Gets the events between from and to; null once no event follows.
        /// </summary>
        List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long roiEnd, bool stopBeforeEof);

        /// <summary>
        /// Read the next or previous analog data element in a given stream.
        /// The stream is defined by the unique guid. If more than one stream
        /// uses the same guid you can use the ID as additional search criteria
        /// unique within a specific guid. If the ID is -1 it will not be used as discriminator.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the data buffer.</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The id.</param>
        /// <param name="typeSize">Size of the type.</param>
        DataChunk<T> ReadNextAnalog<T>(Guid stream, Int32 id, int typeSize) where T : struct;

        /// <summary>
        /// Read the next or previous analog data element in a given stream.
        /// The stream is defined by the unique guid. The ID gets the same
        /// ID than the ID of the last successful read attempt.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the data buffer.</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The ID.</param>
        /// <param name="typeSize">Size of the type.</param>
        DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, Int32 id, int typeSize) where T : struct;

        /// <summary>
        /// Read the next or previous frame element in a given stream.
        /// The stream is defined by the unique guid. If more than one stream
        /// uses the same guid you can use the ID as additional search criteria
        /// unique within a specific guid.If the ID is -1 it will not be used as discriminator.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the data buffer.</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="id">The id.</param>
        /// <param name="typeSize">Size of the type.</param>
        DataChunk<T> ReadNextFrame<T>(Guid stream, Int32 id, int typeSize) where T : struct;

        /// <summary>
        /// Read the next or previous event element in a given stream.
        /// The stream is defined by the unique guid. If more than one stream
        /// uses the same guid you can use the ID as additional search criteria
        /// unique within a specific guid.If the ID is -1 it will not be used as discriminator.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the data buffer.</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="eventID">The event ID.</param>
        /// <param name="typeSize">Size of the type.</param>
        DataEvent<T> ReadNextEvent<T>(Guid stream, Int32 eventID, int typeSize) where T : struct;

        /// <summary>
        /// Read the next or previous event element in a given stream.
        /// The stream is defined by the unique guid. If more than one stream
        /// uses the same guid you can use the ID as additional search criteria
        /// unique within a specific guid.If the ID is -1 it will not be used as discriminator.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the data buffer.</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="segmentID">The event ID.</param>
        /// <param name="typeSize">Size of the type.</param>
        DataSegment<T> ReadNextSegment<T>(Guid stream, Int32 segmentID, int typeSize) where T : struct;

        /// <summary>
        /// Read multiple next or previous event element in a given stream.
        /// The stream is defined by the unique guid. If more than one stream
        /// uses the same guid you can use the ID as additional search criteria
        /// unique within a specific guid.If the ID is -1 it will not be used as discriminator.
        /// Only the existing data elements will be read.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the data buffer.</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="segmentID">The event ID.</param>
        /// <param name="typeSize">Size of the type.</param>
        /// <param name="numberOfSegments">The number of segments</param>
        /// <param name="forward">The direction of the read operation.</param>
        List<DataSegment<T>> ReadSegments<T>(Guid stream, Int32 segmentID, int typeSize, Int32 numberOfSegments, bool forward) where T : struct;

        /// <summary>
        /// Read the next or previous average element in a given stream.
        /// The stream is defined by the unique guid. If more than one stream
        /// uses the same guid you can use the ID as additional search criteria
        /// unique within a specific guid.If the ID is -1 it will not be used as discriminator.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the data buffer.</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="averageID">The average ID.</param>
        /// <param name="typeSize">Size of the type.</param>
        DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct;

        /// <summary>
        /// Read the next or previous time stamp element in a given stream.
        /// The stream is defined by the unique guid. If more than one stream
        /// uses the same guid you can use the ID as additional search criteria
        /// unique within a specific guid.If the ID is -1 it will not be used as discriminator.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="timeStampID">The time stamp ID.</param>
        DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID);

        /// <summary>
        /// Gets all events. If the size of the datatype is one instead of being an array of arrays
        /// it is a conventional array.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="eventID">The event ID.</param>
        List<DataEvent<T>> GetEvents<T>(Int32 recording, Guid stream, int eventID) where T : struct;

        /// <summary>
        /// Gets the event or time stamps as an array of 64 bit integer.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="timeStampID">The time stamp ID.</param>
        Int64[] GetTimeStamps(Int32 recording, Guid stream, int timeStampID);

        /// <summary>
        /// Gets the event or time stamps as an array of 64 bit integer.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="timeStampID">The time stamp ID.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        Int64[] GetTimeStamps(Int32 recording, Guid stream, int timeStampID, Int64 from, Int64 to);

        /// <summary>
        /// Gets an individual analog data channel as a dictionary the key being the time stamp.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="channelID">The channel (ID) number.</param>
        Dictionary<Int64, T[]> GetChannelData<T>(Int32 recording, Guid stream, int channelID) where T : struct;

        /// <summary>
        /// Gets an individual analog data channel as a dictionary the key being the time stamp.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="channelID">The channel (ID) number.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        Dictionary<Int64, T[]> GetChannelData<T>(Int32 recording, Guid stream, int channelID, Int64 from, Int64 to) where T : struct;

        /// <summary>
        /// Gets the data structure encapsulating a full frame with all associated channels from a specific stream
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="frameID">The frame ID number.</param>
        RawDataPacket<T> GetFrameData<T>(Int32 recording, Guid stream, int frameID) where T : struct;

        /// <summary>
        /// Gets the frame between two time stamps
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="frameID">The frame ID number.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        RawDataPacket<T> GetFrameData<T>(Int32 recording, Guid stream, int frameID, Int64 from, Int64 to) where T : struct;

        /// <summary>
        /// Gets individual frame channel data as a dictionary the key being the time stamp.
        /// For frames, this function will pack together individual channels from frames.
        /// The frameChannelIndex is the index (as used in the frame buffer) of the channel in the frame buffer.
        /// It is not identical with the ID of the channel in a frame.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="frameID">The channel (ID) number.</param>
        /// <param name="frameChannelIndex">Index of the frame channel.</param>
        Dictionary<Int64, T[]> GetFrameChannelData<T>(Int32 recording, Guid stream, int frameID, int frameChannelIndex) where T : struct;

        /// <summary>
        /// Gets individual frame channel data as a dictionary the key being the time stamp.
        /// For frames, this function will pack together individual channels from frames.
        /// The frameChannelIndex is the index (as used in the frame buffer) of the channel in the frame buffer.
        /// It is not identical with the ID of the channel in a frame.
        /// </summary>
        /// <param name="recording">The recording index.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="frameID">The channel (ID) number.</param>
        /// <param name="frameChannelIndex">Index of the frame channel.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        Dictionary<Int64, T[]> GetFrameChannelData<T>(Int32 recording, Guid stream, int frameID, int frameChannelIndex, Int64 from, Int64 to) where T : struct;
    }
}
