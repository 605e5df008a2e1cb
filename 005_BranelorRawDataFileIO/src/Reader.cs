/*
 * Reads recording files whose header fields are fixed-width "key = value" text entries and returns
 * their data blocks as typed arrays. FileOpen parses the file header and follows the chain of
 * recording-header positions into RecordingHdr. Each recording header maps every channel ID to the
 * key of its block chain and indexes each chain by (timestamp, file position) pairs.
 * SetReaderPosition uses that index and walks the linked blocks to set a per-chain cursor in
 * blockReadPos; the ReadNext methods read the block under the cursor and advance it to the stored
 * successor. The Get methods combine both steps over time ranges, all sharing the one reader fr
 * and its position.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Branelor.RawDataFileIO
{
    // some comments concerning optimization:

    // 1) generally we use arrays instead of lists for the raw data as data size is known and arrays have better performance (use lists only if the number of items is unknown a priori)
    // 2) only read meta data when opening file -> faster!

    public class Reader : DataIO, IRawDataReader
    {
        /// <summary>
        /// The one reader every parsing and block-reading helper goes through. Its stream position
        /// is shared state, so each block read seeks first and never assumes where an earlier call
        /// left the stream.
        /// </summary>
        private BinaryReader fr;

        /// <summary>
        /// Null until FileOpen has parsed the header, and reset to null by ReaderClear. The
        /// recording-header parsers read FileHdr.FileVersion to choose field widths, so it must be
        /// set before any recording header is read.
        /// </summary>
        public FileHeader FileHdr { get; private set; }

        /// <summary>
        /// Keyed by the RecordingID read from each recording header. The instance is created once
        /// in the constructor and only cleared afterwards; a repeated ID in the file makes
        /// Dictionary.Add throw during FileOpen.
        /// </summary>
        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }

        /// <summary>
        /// Builds a new list from the keys on every access, so callers can change the returned list
        /// without touching RecordingHdr.
        /// </summary>
        public List<int> Recordings
        {
            get { return new List<int>(RecordingHdr.Keys); }
        }

        /// <summary>
        /// Becomes true only after FileOpen has read every recording header. Every ReaderExists
        /// variant returns false while it is false, which makes the validated read methods return
        /// empty results.
        /// </summary>
        public bool IsFileOpen { get; private set; }

        /// <summary>
        /// Recording whose headers the ReadNext methods use to turn a channel ID into a chain key.
        /// Positioning calls set it, and it stays -1 until the first one.
        /// </summary>
        private int currentRecording = -1;
        /// <summary>
        /// Cursor used while FileOpen walks the chain of recording headers; -1 ends the walk.
        /// </summary>
        private long curPosRecordingHeader = -1;
        /// <summary>
        /// Holds a header field of the most recently read or located block; -1 after ReaderClear.
        /// </summary>
        private long currentRecordingHdr = -1;
        /// <summary>
        /// Holds the block field of the most recently read or located block.
        /// ReadAnalogDataChannel(recording, id) turns it into its success flag, where -1 means the
        /// chain has no first block.
        /// </summary>
        private long currentBlock = -1;
        /// <summary>
        /// Per chain key, the file position of the block before the cursor, taken from each read
        /// block's header. Backward ReadSegments follows it, and -1 means there is no earlier
        /// block.
        /// </summary>
        private Dictionary<int, long> preBlockReadPos = new Dictionary<int, long>();
        /// <summary>
        /// Per chain key, the file position of the next block to read. Every ReadNext method
        /// returns null when it is -1, and a chunk is flagged Last when reading it leaves the value
        /// at -1.
        /// </summary>
        private Dictionary<int, long> blockReadPos = new Dictionary<int, long>();
        /// <summary>
        /// The invariant culture, passed only to decimal.Parse so decimal fields parse the same on
        /// any machine; the integer and double parsers use the current culture.
        /// </summary>
        private CultureInfo ci = new CultureInfo("");

        // default constructors sets all to null
        public Reader()
        {
            // FileHdr stays null and RecordingHdr empty until FileOpen succeeds, so Recordings
            // returns an empty list on a fresh reader.
            FileHdr = null;
            RecordingHdr = new Dictionary<int, RecordingHeader>();
        }

        // open file
        public void FileOpen(string fileName)
        {
            // A previously opened file is closed first, so the reader is left closed even if the
            // new file turns out to be missing.
            if (IsFileOpen)
                FileClose();
            // Checked before ReaderClear, so a missing file throws ExcFileIO while the headers of
            // any earlier file still sit in RecordingHdr, with IsFileOpen false.
            if (!File.Exists(fileName)) // file does not exist
                throw new ExcFileIO("Error:FileIO:FileNotFound:" + fileName); // throw exception
            // Resets cursors and drops the headers of any earlier file before the new stream is
            // opened, so stale chain positions cannot point into the new file.
            ReaderClear(); // delete all data
            fr = new BinaryReader(File.OpenRead(fileName)); // create reader
            try
            {
            // A freshly opened stream starts at offset 0, so the file header is read from the
            // start of the file without a seek. ReadRecordingHeader needs FileHdr set here because
            // it reads FileHdr.FileVersion.
            FileHdr = ReadFileHeader(); // read file header            
            // go through recording headers in chain and read them in dictionary
            curPosRecordingHeader = FileHdr.FileFirstRecordingHeaderPosition;
            // Each header stores the position of the next one. A first position of -1 gives a file
            // with no recordings, and the loop ends when a header's next link is -1.
            while (curPosRecordingHeader != -1)
            {
                RecordingHeader hdr = ReadRecordingHeader(curPosRecordingHeader); // read recording header
                // Dictionary.Add throws ArgumentException on a repeated RecordingID; the catch
                // below then closes the file and rethrows.
                RecordingHdr.Add(hdr.RecordingID, hdr);
                curPosRecordingHeader = hdr.ThisRecordingNextRecordingHeaderPosition; // update position            
            }
            }
            catch
            {
                // Any parse failure closes the new stream and rethrows. IsFileOpen stays false,
                // but FileHdr and the recording headers read so far remain in place.
                fr.Close();
                throw;
            }
            // Set last, so validity checks pass only after all headers have been read without
            // error.
            IsFileOpen = true;
        }

        // close file  
        public void FileClose()
        {
            // The flag is cleared before closing. FileHdr and RecordingHdr are kept, but the
            // ReaderExists checks fail from now on, so validated reads return empty results.
            IsFileOpen = false;
            fr.Close();
        }

        // get basic file info without reading whole file
        public InfoFile GetFileInfo(string fileName)
        {
            // Returned unchanged when the file does not exist: an empty name and version -1.
            InfoFile result = new InfoFile("", -1);
            if (File.Exists(fileName))
            {
                // The Read helpers always read through fr, so the field is borrowed for the probed
                // file, and finally restores the caller's reader even if parsing throws. The open
                // file's position is untouched because the probe uses its own stream.
                BinaryReader openReader = fr;
                try
                {
                    // The using block disposes the temporary reader and its file stream before
                    // finally puts the saved reader back.
                    using (fr = new BinaryReader(File.OpenRead(fileName)))
                    {
                        // Only the first two header entries are read: the keyed name entry, which
                        // throws ExcFileIO if its key does not match, and the version entry.
                        string name = ReadString(StrHeader.Name, 50);
                        int fileVersion = ReadInt32(StrHeader.FileVersion, 50);
                        // Strips the NameTag marker and the trailing spaces, carriage returns and
                        // line feeds that pad the fixed-width entry.
                        result = new InfoFile(name.Replace(StrHeader.NameTag, "").TrimEnd(new char[] { ' ', '\r', '\n' }), fileVersion);
                    }
                }
                finally
                {
                    fr = openReader;
                }
            }
            return result;
        }

        // set reader position (current recording, current stream and channel)
        public bool SetReaderPosition(int recording, Guid stream, int id)
        {
            // Returned as false when the file is closed or the recording, stream or channel is
            // unknown; no cursor is touched in that case.
            bool result = false;
            if (!ReaderExists(recording, stream, id))
                return result;
            // Set before the lookup below so later ReadNext calls resolve channel IDs in this
            // recording.
            currentRecording = recording;

            // set position to beginning of stream
            int analogID = RecordingHdr[currentRecording].streamEntityIDs[stream][id];
            // streamEntityIDs maps the caller's channel ID to the chain key that indexes
            // blockReadPos. The cursor goes to the chain's first block for any stream type, and
            // false means that position is -1.
            return ReadAnalogDataChannel(recording, analogID); // set position
        }

        // set reader position (current recording, current stream and channel)
        public bool SetReaderPosition(int recording, Guid stream)
        {
            // Starts true and turns false if any channel lacks a first block; the loop still
            // positions every channel of the stream.
            bool result = true;
            if (!ReaderExists(recording, stream))
                return false;
            currentRecording = recording;

            // The dictionary values are chain keys, not channel IDs, so they go straight to
            // ReadAnalogDataChannel. Copying them into a list fixes the set before the loop runs.
            List<int> streamEntityIDs = new List<int>(RecordingHdr[recording].streamEntityIDs[stream].Values);
            foreach (int channelID in streamEntityIDs)
            {
                if (!ReadAnalogDataChannel(recording, channelID))
                    result = false;
            }
            return result;
        }

        // set reader position (current recording, current stream, channel and time stamp)
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp)
        {
            // False here means the recording, stream or channel is unknown or the file is closed;
            // the search helpers below return false when no fitting block exists.
            bool result = false;

            if (!ReaderExists(recording, stream, id))
                return result;

            int analogID = RecordingHdr[recording].streamEntityIDs[stream][id];
            // Sample period and bytes per sample of the channel; the analog search below uses both
            // to compute where each block ends.
            long tick = RecordingHdr[recording].GetTick(stream, id);
            int rawDataBytes = RecordingHdr[recording].GetStreamRawDataBytes(stream, id);

            // Chooses the search by stream type. Frames and segments look for the first block
            // starting at or after timeStamp, and timestamp streams for the block containing it.
            // Every other type, EVENT included, goes to the analog search.
            if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.FRAME)
            {
                return ReadFrameDataChannel(recording, analogID, timeStamp, rawDataBytes);
            }
            else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.TIMESTAMP)
            {
                return ReadTimestampDataChannel(recording, analogID, timeStamp);
            }
            else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.SEGMENT)
            {
                // forward=true places the cursor on the found block itself. first=false sends the
                // cursor to -1 when every segment starts before timeStamp, so the next
                // ReadNextSegment returns null.
                return ReadSegmentDataChannel(recording, analogID, timeStamp, tick, rawDataBytes, true, false);
            }
            else
            {
                return ReadAnalogDataChannel(recording, analogID, timeStamp, tick, rawDataBytes);
            }
        }

        // set reader position (current recording, current stream, channel and time stamp) and search forward or backward
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward)
        {
            bool result = false;

            if (!ReaderExists(recording, stream, id))
                return result;

            enStreamType streamType = RecordingHdr[recording].GetStreamType(stream);
            // Only segment streams support the forward/backward choice; other types return false
            // and leave the cursor where it was.
            if (streamType != enStreamType.SEGMENT)
                return result;

            int analogID = RecordingHdr[recording].streamEntityIDs[stream][id];
            long tick = RecordingHdr[recording].GetTick(stream, id);
            int rawDataBytes = RecordingHdr[recording].GetStreamRawDataBytes(stream, id);

            // first=true keeps both cursors on the last examined block when no segment starts at
            // or after timeStamp. Reads in either direction then still start there, although false
            // is returned.
            return ReadSegmentDataChannel(recording, analogID, timeStamp, tick, rawDataBytes, forward, true);
        }

        // set reader position (current recording, current stream, all channels and time stamp)
        public bool SetReaderPosition(int recording, Guid stream, long timeStamp)
        {
            // RecordingHdr is indexed before any validity check, so an unknown recording throws
            // KeyNotFoundException here rather than returning false.
            List<int> channelIDs = RecordingHdr[recording].GetStreamEntitiyIDs(stream); // get all channel IDs
            // Stays true only if every channel was positioned; a failing channel does not stop the
            // others from being positioned.
            bool result = true;
            foreach (int channelID in channelIDs)
            {
                if (!SetReaderPosition(recording, stream, channelID, timeStamp))
                    result = false;
            }
            return result;
        }

        // set reader position (current recording, current stream, subset of channels and time stamp)
        public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp)
        {
            bool result = true;
            foreach (int channelID in channelIDs)
            {
                // Channel IDs not in the stream only turn the result false and are skipped; the
                // remaining channels are still positioned.
                if (!RecordingHdr[recording].DoesSteamIDExist(stream, channelID))
                    result = false;
                else if (!SetReaderPosition(recording, stream, channelID, timeStamp))
                    result = false;
            }
            return result;
        }

        // read next sample block from an analog channel and return datachunk object
        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // get all the relevant information about this analog stream
            int analogID = RecordingHdr[currentRecording].streamEntityIDs[stream][id];

            // Stays null when the cursor is -1, which tells callers the chain has no more blocks.
            DataChunk<T> dataChunk = null;
            // if the current block is valid
            if (blockReadPos[analogID] != -1)
            {
                // Seeking from the stored position makes reads on different channels independent
                // of each other even though they share one stream.
                fr.BaseStream.Seek(blockReadPos[analogID], SeekOrigin.Begin);
                // "DataAnalog"
                if (analogID == ReadInt32(50))
                {
                    // The block layout after the chain key just checked is: recording-header
                    // field, previous-block position, block field, next-block position, start
                    // timestamp, data size, then the raw bytes. A cursor that does not land on
                    // this chain's key throws ExcFileIO instead.
                    currentRecordingHdr = ReadInt64(50);
                    preBlockReadPos[analogID] = ReadInt64(50);
                    currentBlock = ReadInt64(50);
                    // The stored successor becomes the new cursor, so repeated calls walk the
                    // chain; -1 means this was the final block.
                    blockReadPos[analogID] = ReadInt64(50);
                    long sampleTimestamp = ReadInt64(50);
                    // read block and convert to raw data and sample count
                    int rawDataSize = ReadInt32(50);
                    // ReadRawData rejects a size that is negative or larger than the rest of the
                    // file before anything is allocated.
                    byte[] rawData = ReadRawData(rawDataSize);
                    // typeSize is expected to be the byte size of T, and rawDataSize a multiple of
                    // it: 4000 bytes with typeSize 4 give 1000 samples. If the array ends up
                    // smaller than rawDataSize bytes, Buffer.BlockCopy throws ArgumentException.
                    T[] samplesAD = new T[rawDataSize / typeSize];
                    Buffer.BlockCopy(rawData, 0, samplesAD, 0, rawDataSize);
                    // The chunk carries the caller's channel ID, not the chain key, and Last is
                    // true when the cursor just became -1.
                    dataChunk = new DataChunk<T>(id, sampleTimestamp, blockReadPos[analogID] == -1, samplesAD);
                }
                else
                    throw new ExcFileIO("Error:DataRead:Incorrect file position" + analogID.ToString());
            }
            return dataChunk;
        }

        // read next sample block from an analog channel and return datachunk object
        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // Same block layout and cursor handling as ReadNextAnalog; no separate state is kept.
            return ReadNextAnalog<T>(stream, id, typeSize);
        }

        // read next sample block from a frame channel and return datachunk object
        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // Frame blocks are read with the analog block layout; GetFrameChannelData later picks
            // single entries out of the returned array.
            return ReadNextAnalog<T>(stream, id, typeSize);
        }

        // read next sample average from an average channel and return DataAverage object
        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct
        {
            // get all the relevant information about this analog stream
            int analogID = RecordingHdr[currentRecording].streamEntityIDs[stream][averageID];

            // Null when the chain is exhausted, as in ReadNextAnalog.
            DataAverage<T> sampleBlock = null;
            // if the current block is valid
            if (blockReadPos[analogID] != -1)
            {
                fr.BaseStream.Seek(blockReadPos[analogID], SeekOrigin.Begin);
                // "DataAnalog"
                if (analogID == ReadInt32(50))
                {
                    // After the same link fields as an analog block, an average block holds a
                    // skipped 64-bit entry, two timestamps and a count. Two sized byte sections
                    // follow, each preceded by a skipped string entry, and both sections are
                    // converted with the same typeSize.
                    currentRecordingHdr = ReadInt64(50);
                    preBlockReadPos[analogID] = ReadInt64(50);
                    currentBlock = ReadInt64(50);
                    blockReadPos[analogID] = ReadInt64(50);
                    ReadInt64(50); // dummy
                    long sampleTimestampStart = ReadInt64(50);
                    long sampleTimestamp = ReadInt64(50);
                    int count = ReadInt32(50); // number of blocks used for averaging
                    ReadString(50); // dummy
                    int rawDataSize = ReadInt32(50);
                    byte[] rawData = ReadRawData(rawDataSize);
                    // The element count follows the same rule as in ReadNextAnalog: rawDataSize
                    // divided by typeSize, so 800 bytes with typeSize 2 give 400 values.
                    T[] samplesAD = new T[rawDataSize / typeSize];
                    Buffer.BlockCopy(rawData, 0, samplesAD, 0, rawDataSize);
                    ReadString(50); // dummy
                    rawDataSize = ReadInt32(50);
                    rawData = ReadRawData(rawDataSize);
                    T[] averageSamplesAD = new T[rawDataSize / typeSize];
                    Buffer.BlockCopy(rawData, 0, averageSamplesAD, 0, rawDataSize);
                    // Keyed by the caller's averageID rather than the chain key; Last again comes
                    // from the successor link being -1.
                    sampleBlock = new DataAverage<T>(averageID, sampleTimestampStart, sampleTimestamp, blockReadPos[analogID] == -1, samplesAD, averageSamplesAD, count);
                }
                else
                    throw new ExcFileIO("Error:DataRead:Incorrect file position" + analogID.ToString());
            }
            return sampleBlock;
        }

        // read next sample block from a segmemt channel and return DataSegment object
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            // get all the relevant information about this analog stream
            int analogID = RecordingHdr[currentRecording].streamEntityIDs[stream][segmentID];

            DataSegment<T> dataSegment = null;
            // Null when the cursor is -1. Otherwise the block at the cursor must carry this
            // chain's key, or ExcFileIO is thrown.
            if (blockReadPos[analogID] != -1)
            {
                fr.BaseStream.Seek(blockReadPos[analogID], SeekOrigin.Begin);
                // "DataAnalog"
                if (analogID == ReadInt32(50))
                {
                    currentRecordingHdr = ReadInt64(50);
                    preBlockReadPos[analogID] = ReadInt64(50);
                    currentBlock = ReadInt64(50);
                    blockReadPos[analogID] = ReadInt64(50);
                    long timeStamp = ReadInt64(50); // timestamp of the segment
                    int rawDataSize = ReadInt32(50); // number of bytes for any stream of the current segment (all segment streams have the same size)
                    int numberOfStreams = ReadInt32(50); // number of streams within the current segment
                    Dictionary<int, T[]> rawDataStreamsSamplesAD = new Dictionary<int, T[]>();
                    // Each sub-stream entry is an index entry followed by exactly rawDataSize raw
                    // bytes, so all sub-streams of one segment hold the same number of samples.
                    for (int i = 0; i < numberOfStreams; i++)
                    {
                        int streamIndex = ReadInt32(50);
                        byte[] rawData = ReadRawData(rawDataSize);
                        T[] samplesAD = new T[rawDataSize / typeSize];
                        Buffer.BlockCopy(rawData, 0, samplesAD, 0, rawDataSize);
                        // A repeated sub-stream index inside one block makes Dictionary.Add throw
                        // ArgumentException.
                        rawDataStreamsSamplesAD.Add(streamIndex, samplesAD);
                    }
                    // Last reflects only whether this segment block has a successor.
                    dataSegment = new DataSegment<T>(segmentID, timeStamp, blockReadPos[analogID] == -1, rawDataStreamsSamplesAD);
                }
                else
                    throw new ExcFileIO("Error:DataRead:Incorrect file position" + analogID.ToString());
            }
            return dataSegment;
        }

        // read requested number of segments within the specified position range ("forward" or "backward") 
        // for calculation of leading (forward) and lagging (backward) indicator after "SetReaderPosition" has been called (see above)
        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            // get all the relevant information about this analog stream
            int analogID = RecordingHdr[currentRecording].streamEntityIDs[stream][segmentID];

            // Expects a prior SetReaderPosition for this segment channel. The list is empty when
            // the relevant cursor is already -1 or numberOfSegments is zero or negative.
            List<DataSegment<T>> dataSegments = new List<DataSegment<T>>();

            // Forward follows the successor links from blockReadPos; backward follows the
            // predecessor links from preBlockReadPos.
            if (forward == true)
            {
                // Stops after numberOfSegments blocks or when the successor link turns -1,
                // whichever comes first.
                for (int i = 0; blockReadPos[analogID] != -1 && i < numberOfSegments; i++)
                {
                    fr.BaseStream.Seek(blockReadPos[analogID], SeekOrigin.Begin);

                    // get stream id
                    int nextAnalogID = ReadInt32(50);

                    if (analogID == nextAnalogID)
                    {

                        currentRecordingHdr = ReadInt64(50);
                        preBlockReadPos[analogID] = ReadInt64(50);
                        currentBlock = ReadInt64(50);
                        // Both cursors advance with every block, so a later ReadNextSegment
                        // continues right after the last block returned here.
                        blockReadPos[analogID] = ReadInt64(50);
                        long timeStamp = ReadInt64(50); // timestamp of the segment
                        int rawDataSize = ReadInt32(50); // number of bytes for any stream of the current segment (all segment streams have the same size)
                        int numberOfStreams = ReadInt32(50); // number of streams within the current segment
                        Dictionary<int, T[]> rawDataStreamsSamplesAD = new Dictionary<int, T[]>();
                        for (int j = 0; j < numberOfStreams; j++)
                        {
                            int streamIndex = ReadInt32(50);
                            byte[] rawData = ReadRawData(rawDataSize);
                            T[] samplesAD = new T[rawDataSize / typeSize];
                            Buffer.BlockCopy(rawData, 0, samplesAD, 0, rawDataSize);
                            rawDataStreamsSamplesAD.Add(streamIndex, samplesAD);
                        }
                        dataSegments.Add(new DataSegment<T>(segmentID, timeStamp, blockReadPos[analogID] == -1, rawDataStreamsSamplesAD));
                    }
                    else
                        throw new ExcFileIO("Error:DataRead:Incorrect file position" + analogID.ToString());
                }
            }
            else
            {
                // Backward reading starts at the block before the cursor. Example: the cursor is
                // on C with predecessor B, B's predecessor is A and A's predecessor is -1. Asking
                // for 3 reads B, then A, then stops because the predecessor is -1, giving two
                // blocks.
                for (int i = 0; preBlockReadPos[analogID] != -1 && i < numberOfSegments; i++)
                {
                    fr.BaseStream.Seek(preBlockReadPos[analogID], SeekOrigin.Begin);

                    // get stream id
                    int nextAnalogID = ReadInt32(50);

                    if (analogID == nextAnalogID)
                    {

                        currentRecordingHdr = ReadInt64(50);
                        // Reading a block sets preBlockReadPos to that block's predecessor and
                        // blockReadPos to its successor. The predecessor update is what moves the
                        // loop one block further back each time.
                        preBlockReadPos[analogID] = ReadInt64(50);
                        currentBlock = ReadInt64(50);
                        blockReadPos[analogID] = ReadInt64(50);
                        long timeStamp = ReadInt64(50); // timestamp of the segment
                        int rawDataSize = ReadInt32(50); // number of bytes for any stream of the current segment (all segment streams have the same size)
                        int numberOfStreams = ReadInt32(50); // number of streams within the current segment
                        Dictionary<int, T[]> rawDataStreamsSamplesAD = new Dictionary<int, T[]>();
                        for (int j = 0; j < numberOfStreams; j++)
                        {
                            int streamIndex = ReadInt32(50);
                            byte[] rawData = ReadRawData(rawDataSize);
                            T[] samplesAD = new T[rawDataSize / typeSize];
                            Buffer.BlockCopy(rawData, 0, samplesAD, 0, rawDataSize);
                            rawDataStreamsSamplesAD.Add(streamIndex, samplesAD);
                        }
                        // Last is true only for the chain's final block, even though blocks are
                        // collected in reverse here.
                        dataSegments.Add(new DataSegment<T>(segmentID, timeStamp, blockReadPos[analogID] == -1, rawDataStreamsSamplesAD));
                    }
                    else
                        throw new ExcFileIO("Error:DataRead:Incorrect file position" + analogID.ToString());
                }
                // Reversed so the list comes back in chain order: the example above returns A,
                // then B.
                dataSegments.Reverse();
            }
            return dataSegments;
        }

        // read next event block from an analog channel and return DataChunk object
        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            // get all the relevant information about this events stream
            int analogID = RecordingHdr[currentRecording].streamEntityIDs[stream][eventID];

            DataEvent<T> dataEvent = null;
            // if the current block is valid
            if (blockReadPos[analogID] != -1)
            {
                fr.BaseStream.Seek(blockReadPos[analogID], SeekOrigin.Begin);
                // "DataEvent"
                if (analogID == ReadInt32(50))
                {
                    currentRecordingHdr = ReadInt64(50);
                    preBlockReadPos[analogID] = ReadInt64(50);
                    currentBlock = ReadInt64(50);
                    blockReadPos[analogID] = ReadInt64(50);
                    long timeStampStart = ReadInt64(50);
                    // Event blocks store both a start and an end timestamp, unlike analog blocks,
                    // whose end is derived from the sample count and tick.
                    long timeStampEnd = ReadInt64(50);
                    // read block and convert to raw data
                    int rawDataSize = ReadInt32(50);
                    byte[] rawData = ReadRawData(rawDataSize);
                    T[] pointsAD = new T[rawDataSize / typeSize];
                    Buffer.BlockCopy(rawData, 0, pointsAD, 0, rawDataSize);
                    // Keyed by the caller's eventID; the raw points use the same typeSize rule as
                    // analog samples.
                    dataEvent = new DataEvent<T>(eventID, timeStampStart, timeStampEnd, blockReadPos[analogID] == -1, pointsAD);
                }
                else
                    throw new ExcFileIO("Error:DataRead:Incorrect file position" + analogID.ToString());
            }
            return dataEvent;
        }

        // read next timeStamp block from an analog channel and return DataTimeStamp object
        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
        {
            // get all the relevant information about this analog stream
            int analogID = RecordingHdr[currentRecording].streamEntityIDs[stream][timeStampID];

            DataTimeStamp timeStamps = null;
            // if the current block is valid
            if (blockReadPos[analogID] != -1)
            {
                fr.BaseStream.Seek(blockReadPos[analogID], SeekOrigin.Begin);
                // "DataTimeStamp"
                if (analogID == ReadInt32(50))
                {
                    currentRecordingHdr = ReadInt64(50);
                    preBlockReadPos[analogID] = ReadInt64(50);
                    currentBlock = ReadInt64(50);
                    blockReadPos[analogID] = ReadInt64(50);
                    long timeStampStart = ReadInt64(50);
                    long timeStampEnd = ReadInt64(50);
                    // read block and convert to raw data and sample count
                    int rawDataSize = ReadInt32(50);
                    byte[] rawData = ReadRawData(rawDataSize);
                    // Timestamps are stored as 8-byte integers, so 80 bytes give 10 values. A size
                    // that is not a multiple of 8 makes Buffer.BlockCopy throw ArgumentException.
                    long[] samplesAD = new long[rawDataSize / 8]; // 64 bits timestamps
                    Buffer.BlockCopy(rawData, 0, samplesAD, 0, rawDataSize);
                    // Start and end timestamps come from the block header; Last is set when the
                    // block has no successor.
                    timeStamps = new DataTimeStamp(timeStampID, timeStampStart, timeStampEnd, blockReadPos[analogID] == -1, samplesAD);
                }
                else
                    throw new ExcFileIO("Error:DataRead:Incorrect file position" + analogID.ToString());
            }
            return timeStamps;
        }

        // read event blocks from an analog channel and return List of DataEvent with actual event type
        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            List<DataEvent<T>> result = new List<DataEvent<T>>();

            // RecordingHdr[recording].Duration is evaluated before ReaderExists runs, so an
            // unknown recording throws KeyNotFoundException instead of returning the empty list.
            if (!ReaderExists(recording, stream, eventID, 0, RecordingHdr[recording].Duration))
                return result;

            // check if stream is an events stream
            if (!RecordingHdr[recording].EventStreams.ContainsKey(stream))
                return result;

            // Bytes per event point of this entity, used as typeSize when each block is converted.
            int rawDataBytes = RecordingHdr[recording].EventStreams[stream].Entities.GetItem(eventID).RawDataBytes;
            // The return value is not checked. If the chain has no first block, the cursor is -1
            // and the first ReadNextEvent returns null, which leaves the list empty.
            SetReaderPosition(recording, stream, eventID); // set position to first sample of the channel

            DataEvent<T> dataAnalog = null;
            // Reads the whole chain from its first block; the loop ends at a null read or at a
            // block flagged Last.
            do
            {
                dataAnalog = ReadNextEvent<T>(stream, eventID, rawDataBytes);
                if (dataAnalog != null)
                {
                    result.Add(dataAnalog);
                }
            }
            while (dataAnalog != null && !dataAnalog.Last);

            return result;
        }

        // read time stamp blocks from an analog channel and return List of times
        public long[] GetTimeStamps(int recording, Guid stream, int timeStampID)
        {
            // Collects the values of every block into one flat list, which becomes an empty array
            // on any failed check.
            List<long> result = new List<long>();

            if (!ReaderExists(recording, stream, timeStampID))
                return result.ToArray(); ;

            // check if stream is an time stamps stream
            if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
                return result.ToArray(); ;

            // set position to first sample of the channel
            if (!SetReaderPosition(recording, stream, timeStampID))
                return result.ToArray(); ;
            
            // Same loop shape as GetEvents: start at the first block and stop at null or at a
            // block flagged Last.
            DataTimeStamp dataAnalog = null;
            do
            {
                dataAnalog = ReadNextTimeStamp(stream, timeStampID);
                if (dataAnalog != null)
                {
                    result.AddRange(dataAnalog.GetTimeStampsForAllTags());
                }
            }
            while (dataAnalog != null && !dataAnalog.Last);

            return result.ToArray();
        }
        
        // read timestamp blocks from an analog channel and return array
        public long[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to)
        {
            List<long> result = new List<long>();

            // check validity of parameters
            if (!ReaderExistsTmp(recording, stream, timeStampID, from, to))
                return result.ToArray();

            // check if stream is an timestamp stream
            if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
                return result.ToArray();

            // read data
            if (!SetReaderPosition(recording, stream, timeStampID, from)) // set position to first sample of the channel
                return result.ToArray();

            // The first block is the one containing from, or the first after it, and is taken
            // whole, so it can contribute values earlier than from; only the upper bound is
            // filtered per value.
            DataTimeStamp dataAnalog;
            while ((dataAnalog = ReadNextTimeStamp(stream, timeStampID)) != null)
            {
                // Once a block reaches to, only its values below to are kept and reading stops.
                // For to=500 and a block ending at 600 with values 450 and 520, only 450 is kept.
                if (dataAnalog.To >= to)
                {
                    result.AddRange(dataAnalog.GetTimeStampsForAllTags().Where(x => x < to));
                    break;
                }
                else
                {
                    result.AddRange(dataAnalog.GetTimeStampsForAllTags());
                    // A block ending before to that is the chain's final block also ends the loop,
                    // so the result can stop short of to.
                    if (dataAnalog.Last)
                        break;
                }
            }
            return result.ToArray();
        }

        // read timestamp blocks from an analog channel and return a single trimmed DataTimestamp object
        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to)
        {
            // check validity of parameters
            if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
                return null;

            // read data
            DataTimeStamp dataTimeStamp = null;
            // Values are gathered as in the ranged GetTimeStamps, and dataTimeStamp keeps the last
            // block read, or null when reading ran out. No ReaderExists check runs, so an unknown
            // recording has already thrown KeyNotFoundException at the TimeStampStreams lookup.
            List<long> result = new List<long>();
            // SetReaderPosition performs the validity checks here; when it fails, nothing is read
            // and the method returns null below.
            if (SetReaderPosition(recording, stream, timeStampID, from)) // set position to first sample of the channel
            {
                while ((dataTimeStamp = ReadNextTimeStamp(stream, timeStampID)) != null)
                {
                    if (dataTimeStamp.To >= to)
                    {
                        result.AddRange(dataTimeStamp.GetTimeStampsForAllTags().Where(x => x < to));
                        break;
                    }
                    else
                    {
                        result.AddRange(dataTimeStamp.GetTimeStampsForAllTags());
                        if (dataTimeStamp.Last)
                            break;
                    }
                }
            }

            // dataTimeStamp is null when positioning failed or the chain ran out before reaching
            // to. Any collected values then come back as one block from `from` to the recording's
            // Duration, flagged last.
            if (dataTimeStamp == null)
            {
                if (result.Count > 0)
                    return new DataTimeStamp(timeStampID, from, RecordingHdr[recording].Duration, true, result.ToArray());
                return null;
            }

            // Last is kept only if reading stopped on the chain's final block and the final kept
            // value equals that block's final value, meaning the to filter cut nothing off it; an
            // empty list yields false.
            bool isLast = result.Any() && result.Last() == dataTimeStamp.GetTimeStampsForAllTags().Last() && dataTimeStamp.Last;

            // fill result
            DataTimeStamp dataTimeStampTrim = new DataTimeStamp(timeStampID, from, isLast ? RecordingHdr[recording].Duration : to, isLast, result.ToArray());
            return dataTimeStampTrim;
        }

        // read timestamps between from and to; with stopBeforeEof only up to the end of the region of interest, and the block that reaches it is the last
        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long roiEnd, bool stopBeforeEof)
        {
            // Clamps the range to the region of interest: to=1000 and roiEnd=800 give end 800.
            // Without stopBeforeEof the range is left as given.
            long end = stopBeforeEof ? Math.Min(to, roiEnd) : to;
            DataTimeStamp dataTimeStamp = GetDataTimeStamp(recording, stream, timeStampID, from, end);
            // Reaching roiEnd forces the Last flag: with end 800 and roiEnd 800 the block is
            // marked last, while with to=600 it is not.
            if (dataTimeStamp != null && stopBeforeEof && end >= roiEnd)
                dataTimeStamp.SetLast();
            return dataTimeStamp;
        }

        // read segments between from and to (with stopBeforeEof up to the end of the region of interest); remaining tells if segments follow after the interval
        public (bool endOfDataSegments, List<DataSegment<int>> dataSegments) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long roiEnd, bool stopBeforeEof, ref bool remaining)
        {
            // Same clamp as GetDataTimeStamp: with stopBeforeEof, end is the smaller of to and
            // roiEnd.
            long end = stopBeforeEof ? Math.Min(to, roiEnd) : to;
            bool segmentsAfterEnd;
            List<DataSegment<int>> dataSegments = GetDataSegment(recording, stream, segmentID, from, end, out segmentsAfterEnd);
            // OR-ed into the caller's flag, so once a call sees a segment at or after end, the
            // flag stays true until the caller resets it.
            remaining |= segmentsAfterEnd;
            // The first tuple item is true when this call reached the end of the region of
            // interest; dataSegments is null when no segment fell in the range.
            return (stopBeforeEof && end >= roiEnd, dataSegments);
        }

        // read the events between from and to (with stopBeforeEof up to the end of the region of interest); null once no event follows
        public List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long roiEnd, bool stopBeforeEof)
        {
            long end = stopBeforeEof ? Math.Min(to, roiEnd) : to;
            // All events of the entity are read on every call and filtered in memory; GetEvents
            // also moves this chain's shared cursor to the end of the chain.
            List<DataEvent<int>> allEvents = GetEvents<int>(recording, stream, eventID);
            // Null means either that no event starts at or after from or that the clamped range is
            // empty (from >= end).
            if (!allEvents.Any(e => e.TimeStamp >= from) || from >= end)
                return null;

            // The window is half-open, [from, end): an event exactly at end is left out.
            List<DataEvent<int>> dataEvents = allEvents.Where(e => e.TimeStamp >= from && e.TimeStamp < end).ToList();
            // The window's final event is flagged via SetLast when it is the entity's final event
            // or when the region of interest has been reached.
            if (dataEvents.Count > 0 && (dataEvents.Last() == allEvents.Last() || (stopBeforeEof && end >= roiEnd)))
                dataEvents.Last().SetLast();
            return dataEvents;
        }

        // read segment blocks from a segment channel and return a list of DataSegment objects and a bool meaning if there would be further segments within the segment interval
        public List<DataSegment<int>> GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, out bool segmentWithTimestampLargerThanToExits)
        {
            // Assigned first so the out value is defined on every return path, including the early
            // null return.
            segmentWithTimestampLargerThanToExits = false;

            // check validity of parameters
            if (!RecordingHdr[recording].SegmentStreams.ContainsKey(stream))
                return null;
            // Filled only with segments starting before to; the method returns null instead of an
            // empty list.
            List<DataSegment<int>> dataSegments = new List<DataSegment<int>>();

            // read data
            if (SetReaderPosition(recording, stream, segmentID, from)) // set position to first sample of the channel
            {
                // read data and return
                DataSegment<int> dataSegment;
                // typeSize 4 matches int, the element type fixed by this overload.
                while ((dataSegment = ReadNextSegment<int>(stream, segmentID, 4)) != null)
                {
                    // The segment at or after to has already been read, so the cursor now lies
                    // beyond it. It is not returned and only sets the out flag.
                    if (dataSegment.TimeStamp >= to)
                    {
                        segmentWithTimestampLargerThanToExits = true;
                        break;
                    }
                    // Segments are appended in chain order; a block flagged Last ends the loop
                    // after being kept.
                    dataSegments.Add(dataSegment);
                    if (dataSegment.Last)
                        break;
                }
            }
            if (dataSegments.Count > 0)
                return dataSegments;
            return null;
        }

        // read channel data and return dictionary for corresponding channelIDs
        // dictionary with key1=channel ID and value2=dictionary with key3=timestamp and item4=datachunk array
        public Dictionary<int, Dictionary<long, T[]>> GetChannelData<T>(int recording, Guid stream, IEnumerable<int> channelIDs, long from, long to) where T : struct
        {
            // check validity of parameters
            Dictionary<int, Dictionary<long, T[]>> result = new Dictionary<int, Dictionary<long, T[]>>();
            // Every requested channel must pass the strict check (0 <= from <= to <= Duration); a
            // single failure returns the empty dictionary.
            if (channelIDs.Any(entityID => !ReaderExists(recording, stream, entityID, from, to)))
                return result;
            if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
                return result;

            // Per channel, the samples gathered for the current run of gapless blocks, kept until
            // they are flushed into result under timeStampForFilteredBlock.
            Dictionary<int, List<T>> filteredChannelData = new Dictionary<int, List<T>>();

            // Per-channel working state: the channel info and the copy bounds within the current
            // chunk. It also keeps the start and end time of the current chunk, the end time of
            // the previous chunk, the start time of the current run and the chunk itself.
            Dictionary<int, InfoChannel> chanelInfos = new Dictionary<int, InfoChannel>();
            Dictionary<int, int> indexBlockFrom = new Dictionary<int, int>();
            Dictionary<int, int> indexBlockTo = new Dictionary<int, int>();
            Dictionary<int, long> timeStampChannelDataBlockStart = new Dictionary<int, long>();
            Dictionary<int, long> timeStampChannelDataBlockEnd = new Dictionary<int, long>();
            Dictionary<int, long> lastReadTimestamp = new Dictionary<int, long>();
            Dictionary<int, long> timeStampForFilteredBlock = new Dictionary<int, long>();
            Dictionary<int, DataChunk<T>> dataChunk = new Dictionary<int, DataChunk<T>>();

            // dispose all data structures
            foreach (int channelID in channelIDs)
            {
                result[channelID] = new Dictionary<long, T[]>();
                filteredChannelData[channelID] = new List<T>();
                chanelInfos[channelID] = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);
                indexBlockFrom[channelID] = 0;
                indexBlockTo[channelID] = 0;
                timeStampChannelDataBlockStart[channelID] = 0;
                timeStampChannelDataBlockEnd[channelID] = 0;
                timeStampForFilteredBlock[channelID] = 0;
                lastReadTimestamp[channelID] = 0;
                dataChunk[channelID] = null;
            }

            // Scratch set of channels that finished during the current pass. It is removed from
            // the active set after each pass, because a HashSet cannot change while it is being
            // enumerated.
            HashSet<int> moreData = new HashSet<int>();
            // Channels whose chain ran out before a block reaching from was found; they stay out
            // of the second phase and keep an empty entry in result.
            HashSet<int> internalDone = new HashSet<int>();
            // Active set of channels; both phases loop until it is empty.
            HashSet<int> channelIDsRemainsToRead = new HashSet<int>();
            foreach (int channelID in channelIDs)
            {
                channelIDsRemainsToRead.Add(channelID);
            }


            // read inital datachunk
            SetReaderPosition(recording, stream, from);
            // First phase: read chunks until each channel holds one that ends after from. Usually
            // the first read suffices because positioning already chose the block containing from.
            do
            {
                foreach (int channelID in channelIDsRemainsToRead)
                {
                    InfoChannel chanelInfo = chanelInfos[channelID];
                    dataChunk[channelID] = ReadNextAnalog<T>(stream, channelID, chanelInfo.RawDataBytes);

                    // maybe channels are of different length => may return null
                    if (dataChunk[channelID] == null)
                    {
                        // A null read means this chain has nothing at or after from, so the
                        // channel is both dropped from this phase and excluded from the next.
                        internalDone.Add(channelID);
                        moreData.Add(channelID);
                        continue;
                    }

                    timeStampChannelDataBlockStart[channelID] = dataChunk[channelID].TimeStamp;
                    // End time = start + sample count * tick; a chunk at 1000 with 100 samples and
                    // tick 10 ends at 2000.
                    timeStampChannelDataBlockEnd[channelID] = dataChunk[channelID].TimeStamp + dataChunk[channelID].Data.Length * chanelInfo.Tick;

                    timeStampForFilteredBlock[channelID] = timeStampChannelDataBlockStart[channelID];

                    // The channel is done with this phase once its chunk ends after from;
                    // from=1500 against the 1000..2000 chunk qualifies at once.
                    if (from < timeStampChannelDataBlockEnd[channelID])
                        moreData.Add(channelID);
                }

                if (moreData.Count > 0)
                {
                    channelIDsRemainsToRead.ExceptWith(moreData);
                    moreData.Clear();
                }
            }
            while (channelIDsRemainsToRead.Count > 0); // end: fill first sample of each stream

            // fill channels with remaining channels
            foreach (int channelID in channelIDs)
            {
                channelIDsRemainsToRead.Add(channelID);
            }
            // The second phase restarts from all requested channels except those that never
            // produced a chunk.
            channelIDsRemainsToRead.ExceptWith(internalDone);

            // read data and return
            do
            {
                foreach (int channelID in channelIDsRemainsToRead)
                {
                    InfoChannel chanelInfo = chanelInfos[channelID];

                    //blocks in HDR
                    if (from > timeStampChannelDataBlockStart[channelID] && from < timeStampChannelDataBlockEnd[channelID])
                    {
                        // cross HDR border
                        indexBlockFrom[channelID] = (int)((from - timeStampChannelDataBlockStart[channelID]) / chanelInfo.Tick);
                        // The start index rounds down to a whole sample: chunk start 1000, tick 10
                        // and from 1234 give index 23, and the run is keyed 1230. A from at or
                        // before the chunk start copies from index 0.
                        timeStampForFilteredBlock[channelID] = timeStampChannelDataBlockStart[channelID] + indexBlockFrom[channelID] * chanelInfo.Tick;
                    }
                    else
                        indexBlockFrom[channelID] = 0;

                    // A chunk that starts after to contributes nothing, and the channel finishes.
                    if (to < timeStampChannelDataBlockStart[channelID])
                    {
                        moreData.Add(channelID);
                        continue;
                    }
                    // The stop index is exclusive and rounds down: start 1000, tick 10 and to 1555
                    // give index 55, so samples through timestamp 1540 are copied. A to at or past
                    // the chunk end copies through the last sample.
                    if (to > timeStampChannelDataBlockStart[channelID] && to < timeStampChannelDataBlockEnd[channelID])
                    {
                        //cross HDR border
                        indexBlockTo[channelID] = (int)((to - dataChunk[channelID].TimeStamp) / chanelInfo.Tick);
                    }
                    else
                        indexBlockTo[channelID] = dataChunk[channelID].Data.Length;

                    // fill one with data from one HDR block
                    for (int j = indexBlockFrom[channelID]; j < indexBlockTo[channelID]; j++)
                    {
                        filteredChannelData[channelID].Add(dataChunk[channelID].Data[j]);
                    }

                    // On the chain's final chunk the pending run is flushed and the channel
                    // finishes.
                    if (dataChunk[channelID].Last)
                    {
                        result[channelID].Add(timeStampForFilteredBlock[channelID], filteredChannelData[channelID].ToArray());
                        filteredChannelData[channelID].Clear();
                        moreData.Add(channelID);
                        continue;
                    }

                    // Remembers where the current chunk ends, so the check below can tell whether
                    // the next chunk continues it without a gap.
                    lastReadTimestamp[channelID] = timeStampChannelDataBlockEnd[channelID];
                    dataChunk[channelID] = ReadNextAnalog<T>(stream, channelID, chanelInfo.RawDataBytes);
                    if (dataChunk[channelID] == null)// maybe channels are of different length => may return null
                    {
                        // A chain that ends without a Last flag is handled like the final chunk:
                        // flush and finish.
                        result[channelID].Add(timeStampForFilteredBlock[channelID], filteredChannelData[channelID].ToArray());
                        filteredChannelData[channelID].Clear();
                        moreData.Add(channelID);
                        continue;
                    }
                    // read new DataBlock and update time values
                    timeStampChannelDataBlockStart[channelID] = dataChunk[channelID].TimeStamp;
                    timeStampChannelDataBlockEnd[channelID] = dataChunk[channelID].TimeStamp + dataChunk[channelID].Data.Length * chanelInfo.Tick;

                    // copy data in case if its the last chance - e.g. timeStampHDR[i] == timeStampHDREnd[i]
                    if (to <= timeStampChannelDataBlockStart[channelID])
                    {
                        // The new chunk starts at or after to, so it is not copied; the run so far
                        // is flushed and the channel finishes.
                        result[channelID].Add(timeStampForFilteredBlock[channelID], filteredChannelData[channelID].ToArray());
                        filteredChannelData[channelID].Clear();
                        moreData.Add(channelID);
                        continue;
                    }
                    // if really a new block was read
                    if (lastReadTimestamp[channelID] != timeStampChannelDataBlockStart[channelID])
                    {
                        // A gap between chunks closes the run. A chunk covering 1000..2000
                        // followed by one at 2000 continues the same array, while one at 2500
                        // flushes the run keyed 1000 and starts a new run keyed 2500.
                        result[channelID].Add(timeStampForFilteredBlock[channelID], filteredChannelData[channelID].ToArray());
                        filteredChannelData[channelID].Clear();
                        timeStampForFilteredBlock[channelID] = timeStampChannelDataBlockStart[channelID];
                    }
                }
                if (moreData.Count > 0)
                {
                    channelIDsRemainsToRead.ExceptWith(moreData);
                    moreData.Clear();
                }
            }
            while (channelIDsRemainsToRead.Count > 0); // end: read till reaches "to"
            // Each channel maps run start times to sample arrays; channels that produced nothing
            // keep an empty dictionary.
            return result;
        }

        // read channel data and return dictionary for corresponding channelIDs
        // the dictionary has a key which represents the start time of the following array of datapoints
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
        {
            // check validity of parameters
            Dictionary<long, T[]> result = new Dictionary<long, T[]>();
            // The lenient check allows to beyond the recording's Duration but requires from to lie
            // before it: with Duration 1000, from 900 and to 1200 pass.
            if (!ReaderExistsTmp(recording, stream, channelID, from, to))
                return result;
            if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
                return result;

            List<T> filteredChannelData = new List<T>();

            InfoChannel chanelInfo = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);
            int indexBlockFrom;
            int indexBlockTo;
            long timeStampChannelDataBlockStart;
            long timeStampChannelDataBlockEnd;
            long lastReadTimestamp;
            // Start time of the current run, the key under which its samples are stored.
            long timeStampForFilteredBlock = 0;
            DataChunk<T> dataChunk;

            // fill
            if (!SetReaderPosition(recording, stream, channelID, from))
                return result;

            // fill first DataChunk
            do
            {
                // Skips chunks ending before from; a null read before reaching it returns the
                // empty result.
                dataChunk = ReadNextAnalog<T>(stream, channelID, chanelInfo.RawDataBytes);
                if (dataChunk == null)
                    return result;
                timeStampChannelDataBlockStart = dataChunk.TimeStamp;
                // Block end = start + samples * tick, for example 1000 + 100 * 10 = 2000.
                timeStampChannelDataBlockEnd = dataChunk.TimeStamp + dataChunk.Data.Length * chanelInfo.Tick;
                timeStampForFilteredBlock = timeStampChannelDataBlockStart;
            } while (from > timeStampChannelDataBlockEnd);
            // read data and return
            do
            {
                // Same index rules as the multi-channel overload: the start index rounds down to a
                // whole sample, and the run key moves to that sample's time.
                if (from > timeStampChannelDataBlockStart && from < timeStampChannelDataBlockEnd)
                {
                    indexBlockFrom = (int)((from - timeStampChannelDataBlockStart) / chanelInfo.Tick);
                    timeStampForFilteredBlock = timeStampChannelDataBlockStart + indexBlockFrom * chanelInfo.Tick;
                    // cross datachunk border
                }
                else
                    indexBlockFrom = 0;

                // Only the first chunk can start after to here, since later chunks starting at or
                // after to end the loop further down.
                if (to < timeStampChannelDataBlockStart) // no more data
                    break;
                // Exclusive stop index, rounded down, as in the multi-channel overload.
                if (to > timeStampChannelDataBlockStart && to < timeStampChannelDataBlockEnd)
                {
                    //cross datachunk border
                    indexBlockTo = (int)((to - dataChunk.TimeStamp) / chanelInfo.Tick);
                }
                else
                    indexBlockTo = dataChunk.Data.Length;

                for (int j = indexBlockFrom; j < indexBlockTo; j++)
                {
                    filteredChannelData.Add(dataChunk.Data[j]);
                }

                // The chain's final chunk flushes the run and ends reading.
                if (dataChunk.Last)
                {
                    result.Add(timeStampForFilteredBlock, filteredChannelData.ToArray());
                    break;
                }

                // End of the chunk just copied, compared below with the next chunk's start to
                // detect a gap.
                lastReadTimestamp = timeStampChannelDataBlockEnd;
                dataChunk = ReadNextAnalog<T>(stream, channelID, chanelInfo.RawDataBytes);

                // maybe channels are of different length => may return null
                if (dataChunk == null)
                {
                    // A chain that ends without a Last flag flushes the run the same way.
                    result.Add(timeStampForFilteredBlock, filteredChannelData.ToArray());
                    break;
                }

                // read new datachunk and update time values
                timeStampChannelDataBlockStart = dataChunk.TimeStamp;
                timeStampChannelDataBlockEnd = dataChunk.TimeStamp + dataChunk.Data.Length * chanelInfo.Tick;

                // copy data when loop should break
                if (to <= timeStampChannelDataBlockStart)
                {
                    // The next chunk starts at or after to, so the run is flushed without copying
                    // that chunk.
                    result.Add(timeStampForFilteredBlock, filteredChannelData.ToArray());
                    break;
                }

                // if a new datachunk was read
                if (lastReadTimestamp != timeStampChannelDataBlockStart)
                {
                    // A gap starts a new run: the finished samples are stored under their run
                    // start, and the new run takes the new chunk's start time as its key.
                    result.Add(timeStampForFilteredBlock, filteredChannelData.ToArray());

                    // create new datachunk 
                    filteredChannelData = new List<T>();

                    // update timestamp
                    timeStampForFilteredBlock = timeStampChannelDataBlockStart;
                }
            }
            while (true);

            return result;
        }

        // read channel data and return dictionary for corresponding channelIDs
        // dictionary with key1=channel ID and value2=one DataBlock
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct
        {
            //  check validity of parameters
            Dictionary<long, T[]> result = new Dictionary<long, T[]>();
            // Reads the whole channel, so only recording, stream and channel are checked;
            // non-analog streams return the empty dictionary.
            if (!ReaderExists(recording, stream, channelID))
                return result;
            if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
                return result;

            List<T> channelData = new List<T>();
            InfoChannel chanelInfo = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);
            long timeStampChannel;
            long timeStampChannelData;
            long timeStampChannelDataEnd;
            long lastReadTimestamp;
            DataChunk<T> dataChunk;

            // read data
            if (!SetReaderPosition(recording, stream, channelID))
                return result;
            // First chunk after positioning on the chain's first block; a null here returns the
            // empty result.
            dataChunk = ReadNextAnalog<T>(stream, channelID, chanelInfo.RawDataBytes);

            // maybe channels are of different length => may return null
            if (dataChunk == null)
                return result;
            timeStampChannelData = dataChunk.TimeStamp;
            timeStampChannelDataEnd = dataChunk.TimeStamp + dataChunk.Data.Length * chanelInfo.Tick;
            // Key of the current run of gapless chunks.
            timeStampChannel = timeStampChannelData;
            while (true)
            {
                // The whole chunk is copied; no range filtering applies in this overload.
                channelData.AddRange(dataChunk.Data);
                if (dataChunk.Last)
                {
                    result.Add(timeStampChannel, channelData.ToArray());
                    break;
                }

                lastReadTimestamp = timeStampChannelDataEnd;
                dataChunk = ReadNextAnalog<T>(stream, channelID, chanelInfo.RawDataBytes);
                if (dataChunk == null)// maybe channels are of different length => may return null
                {
                    result.Add(timeStampChannel, channelData.ToArray());
                    break;
                }

                timeStampChannelData = dataChunk.TimeStamp;
                timeStampChannelDataEnd = dataChunk.TimeStamp + dataChunk.Data.Length * chanelInfo.Tick;

                // if a new datablock was read
                if (lastReadTimestamp != timeStampChannelData)
                {
                    // Contiguous chunks join one array; a gap flushes the run and starts a new one
                    // keyed with the new chunk's start, as in the ranged overload.
                    result.Add(timeStampChannel, channelData.ToArray());
                    channelData.Clear();
                    timeStampChannel = timeStampChannelData;
                }
            }

            return result;
        }

        // analgous to GetChannelData
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct
        {
            // Covers the whole recording, 0 to Duration, which passes the strict range check
            // whenever the file is open and the channel exists.
            return GetFrameData<T>(recording, stream, frameID, 0, RecordingHdr[recording].Duration);
        }

        // read frame data and return RawDataPacket
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct
        {
            // check validity of parameters
            Dictionary<int, DataChunk<T>> resultTmp = new Dictionary<int, DataChunk<T>>();
            // Returned empty, with both times 0, when a check fails.
            RawDataPacket<T> result = new RawDataPacket<T>(0, 0, resultTmp);
            if (!ReaderExists(recording, stream, frameID, from, to))
                return result;
            if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream))
                return result;

            InfoFrame chanelInfo = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);
            // Upper bound on frames read: from 0, to 1000 and tick 40 give 25 frames; fewer come
            // back if the chain ends earlier.
            long iterationCount = (to - from) / chanelInfo.Tick;
            // Non-null placeholder so the packet's end time can be taken below even when no frame
            // was read.
            DataChunk<T> dataChunkFrame = new DataChunk<T>();

            // read data
            if (SetReaderPosition(recording, stream, frameID, from))
            {
                for (int i = 0; i < iterationCount; i++)
                {
                    // Frames are read in chain order, and their timestamps are not compared with
                    // to; only the count and the chain end limit the loop.
                    DataChunk<T> nextChunkFrame = ReadNextAnalog<T>(stream, frameID, chanelInfo.RawDataBytes);
                    if (nextChunkFrame == null)// maybe channels are of different length => may return null
                        break;
                    dataChunkFrame = nextChunkFrame;
                    // Keyed by the frame's index within this call, starting at 0.
                    resultTmp.Add(i, dataChunkFrame);
                }
                // The packet runs from the requested start to the timestamp of the last frame
                // read.
                result = new RawDataPacket<T>(from, dataChunkFrame.TimeStamp, resultTmp);
            }
            return result;
        }

        // analgous to GetChannelData
        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct
        {
            return GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex, 0, RecordingHdr[recording].Duration);
        }

        // read frame data and return channel of that frame
        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct
        {
            // check validity of parameters
            Dictionary<long, T[]> result = new Dictionary<long, T[]>();
            // Strict range check: to may not exceed the recording's Duration.
            if (!ReaderExists(recording, stream, frameID, from, to))
                return result;
            if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream))
                return result;

            List<T> channelData = new List<T>();
            InfoFrame chanelInfo = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);

            // read data
            SetReaderPosition(recording, stream, frameID, from);
            // The positioning result is not checked, so reading starts wherever the cursor was
            // left; a null first read returns the empty result.
            DataChunk<T> dataChunkFrame = ReadNextAnalog<T>(stream, frameID, chanelInfo.RawDataBytes);

            // maybe channels are of different length => may return null
            if (dataChunkFrame == null)
                return result;

            // Key of the current run of values.
            long timeStampChannelDataBlockEnd = dataChunkFrame.TimeStamp;
            long timeStampChannelData = dataChunkFrame.TimeStamp;
            do
            {
                // One value per frame; frameChannelIndex must lie within the frame's data array,
                // otherwise IndexOutOfRangeException is thrown.
                channelData.Add(dataChunkFrame.Data[frameChannelIndex]);

                timeStampChannelData = dataChunkFrame.TimeStamp;
                dataChunkFrame = ReadNextAnalog<T>(stream, frameID, chanelInfo.RawDataBytes);
                if (dataChunkFrame == null)// maybe channels are of different length => may return null
                {
                    result.Add(timeStampChannelDataBlockEnd, channelData.ToArray());
                    break;
                }

                // A frame whose timestamp differs from the previous frame's closes the run, so
                // frames with distinct timestamps each end up as a one-value array keyed by their
                // own time.
                if (timeStampChannelData != dataChunkFrame.TimeStamp) // if a new datablock was read
                {
                    result.Add(timeStampChannelDataBlockEnd, channelData.ToArray());
                    channelData = new List<T>();
                    timeStampChannelDataBlockEnd = dataChunkFrame.TimeStamp;
                }

            } while (dataChunkFrame.TimeStamp < to);
            // Reading stops once the next frame starts at or after to; that frame's value is not
            // added.
            return result;
        }

        // check validity of recording and stream
        private bool ReaderExists(int recording, Guid stream)
        {
            // Shared first checks: the file must be open and the recording must exist.
            if (!IsFileOpen)
                return false; // option not ok
            if (!RecordingHdr.ContainsKey(recording))
                return false; // recording does not exist
            // Stream existence is tested on streamEntityIDs, which every stream parser fills, so
            // this passes for frame, analog, event, segment and timestamp streams alike.
            if (!RecordingHdr[recording].streamEntityIDs.ContainsKey(stream))
                return false; // stream does not exist
            return true;
        }

        // check validity of recording, stream and channel
        private bool ReaderExists(int recording, Guid stream, int channel)
        {
            if (!IsFileOpen)
                return false; // option not ok
            if (!RecordingHdr.ContainsKey(recording))
                return false; // recording does not exist
            if (!RecordingHdr[recording].streamEntityIDs.ContainsKey(stream))
                return false; // stream does not exist
            // Channel IDs here are the caller's IDs, the keys of streamEntityIDs, not chain keys.
            if (!RecordingHdr[recording].streamEntityIDs[stream].ContainsKey(channel))
                return false; // channel within the stream does not exist
            return true;
        }

        // check validity of recording, stream and channel
        private bool ReaderExists(int recording, Guid stream, int channel, long from, long to)
        {
            if (!IsFileOpen)
                return false; // option not ok
            if (!RecordingHdr.ContainsKey(recording))
                return false; // recording does not exist
            if (!RecordingHdr[recording].streamEntityIDs.ContainsKey(stream))
                return false; // stream does not exist
            if (!RecordingHdr[recording].streamEntityIDs[stream].ContainsKey(channel))
                return false; // channel within the stream does not exist
            // Strict range rule: 0 <= from <= to <= Duration; from equal to to passes.
            if (from < 0)
                return false; // position error
            if (from > to)
                return false; // position error
            if (RecordingHdr[recording].Duration < to)
                return false; // position error
            return true;
        }

        // check validity of recording, stream and channel
        private bool ReaderExistsTmp(int recording, Guid stream, int channel, long from, long to)
        {
            if (!IsFileOpen)
                return false; // option not ok
            if (!RecordingHdr.ContainsKey(recording))
                return false; // recording does not exist
            if (!RecordingHdr[recording].streamEntityIDs.ContainsKey(stream))
                return false; // stream does not exist
            if (!RecordingHdr[recording].streamEntityIDs[stream].ContainsKey(channel))
                return false; // channel within the stream does not exist
            if (from < 0)
                return false; // position error
            if (from > to)
                return false; // position error
            // Unlike ReaderExists, to is not bounded by Duration, but from must lie strictly
            // before it: with Duration 1000, from 1000 fails while from 999 and to 5000 pass.
            if (RecordingHdr[recording].Duration <= from)
                return false; // position error
            return true;
        }

        /// <summary>
        /// Resets the cursors to -1 and empties the per-chain positions and the header table in
        /// place, so the RecordingHdr instance stays the same object.
        /// </summary>
        private void ReaderClear()
        {
            curPosRecordingHeader = -1;
            currentRecordingHdr = -1;
            currentBlock = -1;
            preBlockReadPos.Clear();
            blockReadPos.Clear();
            FileHdr = null;
            RecordingHdr.Clear();
        }

        // set reading position to the first block of the channel (first call of SetReaderPosition)
        private bool ReadAnalogDataChannel(int recording, int id)
        {
            bool result = false;
            currentRecording = recording;
            // The chain's first block position comes from the recording header, and -1 makes the
            // method return false. preBlockReadPos is not changed here.
            blockReadPos[id] = RecordingHdr[recording].GetFirstPacketPosition(id);
            currentBlock = blockReadPos[id];
            if (currentBlock != -1)
                result = true;
            return result;
        }

        // search the timestamp block containing timeStamp (or the first one after it) and set reading position to this block
        private bool ReadTimestampDataChannel(int recording, int id, long timeStamp)
        {
            // The search has two stages: the in-memory index narrows the start, then the block
            // headers on disk are walked from there.
            bool result = false;
            // search first block of this channel
            if (RecordingHdr[recording].currentHDRInfo.ContainsKey(id) && RecordingHdr[recording].currentHDRInfo[id][0, 0] <= timeStamp)
            {
                // currentHDRInfo[id] holds rows of (block start time, file position); the scan
                // keeps the last row starting at or before timeStamp. With rows (0,p0), (1000,p1),
                // (2000,p2) and timeStamp 1500, the start is p1. Without an index, or when
                // timeStamp precedes the first row, the chain's first block is used.
                for (int i = 0; i < RecordingHdr[recording].currentHDRInfo[id].GetLength(0); i++)
                {
                    if (RecordingHdr[recording].currentHDRInfo[id][i, 0] > timeStamp)
                        break;
                    blockReadPos[id] = RecordingHdr[recording].currentHDRInfo[id][i, 1];
                }
            }
            else
                blockReadPos[id] = RecordingHdr[recording].GetFirstPacketPosition(id);
            // A start position of -1 ends the search at once with false; reads then return null.
            if (blockReadPos[id] == -1)
                return false;

            long nextPos = blockReadPos[id];
            long readRecordingHdr = -1;
            long readPreBlock = -1;
            long readBlock = -1;
            long blockPos = -1;
            long prevRecordingHdr = -1;
            long prevPreBlock = -1;
            long prevBlock = -1;

            // Each pass saves the fields of the previously examined block in the prev variables
            // before reading the block at nextPos. On success those saved values go into the
            // shared state; they are all -1 if the first examined block was chosen.
            do
            {
                prevRecordingHdr = readRecordingHdr;
                prevPreBlock = readPreBlock;
                prevBlock = readBlock;
                blockPos = nextPos;
                fr.BaseStream.Seek(blockPos, SeekOrigin.Begin);

                // The chain key at the start of each block is skipped without comparison here.
                ReadInt32(50);
                readRecordingHdr = ReadInt64(50);
                readPreBlock = ReadInt64(50);
                readBlock = ReadInt64(50);
                nextPos = ReadInt64(50); // next block of the channel
                long timeStampStart = ReadInt64(50);
                long timeStampEnd = ReadInt64(50);

                // if interested time stamp is in current block -> done!
                if (timeStampStart <= timeStamp && timeStamp < timeStampEnd)
                {
                    // A block whose half-open span [start, end) holds timeStamp is chosen; failing
                    // that, the first block starting after timeStamp is taken.
                    result = true;
                }
                // if interested time stamp is smaller we do not find the corresponding block, we use first block to have at least some discontinious alignment in data
                else if (timeStamp < timeStampStart)
                {
                    result = true;
                }
            }
            while (readBlock != -1 && nextPos != -1 && !result);

            // Without a match, false is returned and the cursor stays on the block the index
            // search chose.
            if (result)
            {
                currentRecordingHdr = prevRecordingHdr;
                preBlockReadPos[id] = prevPreBlock;
                currentBlock = prevBlock;
                blockReadPos[id] = blockPos;
                currentRecording = recording;
            }
            return result;
        }

        // search the first frame block starting at or after timeStamp and set reading position to this block
        private bool ReadFrameDataChannel(int recording, int id, long timeStamp, int rawDataBytes)
        {
            bool result = false;
            // search first block of this channel
            if (RecordingHdr[recording].currentHDRInfo.ContainsKey(id) && RecordingHdr[recording].currentHDRInfo[id][0, 0] <= timeStamp)
            {
                for (int i = 0; i < RecordingHdr[recording].currentHDRInfo[id].GetLength(0); i++)
                {
                    if (RecordingHdr[recording].currentHDRInfo[id][i, 0] > timeStamp)
                        break;
                    blockReadPos[id] = RecordingHdr[recording].currentHDRInfo[id][i, 1];
                }
            }
            else
                blockReadPos[id] = RecordingHdr[recording].GetFirstPacketPosition(id);
            if (blockReadPos[id] == -1)
                return false;

            long nextPos = blockReadPos[id];
            long readRecordingHdr = -1;
            long readPreBlock = -1;
            long readBlock = -1;
            long blockPos = -1;
            long prevRecordingHdr = -1;
            long prevPreBlock = -1;
            long prevBlock = -1;

            do
            {
                prevRecordingHdr = readRecordingHdr;
                prevPreBlock = readPreBlock;
                prevBlock = readBlock;
                blockPos = nextPos;
                fr.BaseStream.Seek(blockPos, SeekOrigin.Begin);

                ReadInt32(50);
                readRecordingHdr = ReadInt64(50);
                readPreBlock = ReadInt64(50);
                readBlock = ReadInt64(50);
                nextPos = ReadInt64(50); // next block of the channel
                long timeStampStart = ReadInt64(50);

                // Frames carry only a start time, so the first frame starting at or after
                // timeStamp is chosen. With frames at 0, 40 and 80, timeStamp 50 gives the frame
                // at 80 and timeStamp 40 the one at 40.
                if (timeStamp <= timeStampStart)
                    result = true;
            }
            while (readBlock != -1 && nextPos != -1 && !result);

            // On success the cursor and the saved prev fields go into shared state as in the
            // timestamp search; otherwise nothing is written.
            if (result)
            {
                currentRecordingHdr = prevRecordingHdr;
                preBlockReadPos[id] = prevPreBlock;
                currentBlock = prevBlock;
                blockReadPos[id] = blockPos;
                currentRecording = recording;
            }
            return result;
        }

        // search the analog block containing timeStamp (or the first one after it) and set reading position to this block
        private bool ReadAnalogDataChannel(int recording, int id, long timeStamp, long tick, int rawDataBytes)
        {
            bool result = false;
            // search first block of this channel
            if (RecordingHdr[recording].currentHDRInfo.ContainsKey(id) && RecordingHdr[recording].currentHDRInfo[id][0, 0] <= timeStamp)
            {
                for (int i = 0; i < RecordingHdr[recording].currentHDRInfo[id].GetLength(0); i++)
                {
                    if (RecordingHdr[recording].currentHDRInfo[id][i, 0] > timeStamp)
                        break;
                    blockReadPos[id] = RecordingHdr[recording].currentHDRInfo[id][i, 1];
                }
            }
            else
                blockReadPos[id] = RecordingHdr[recording].GetFirstPacketPosition(id);
            if (blockReadPos[id] == -1)
                return false;

            long nextPos = blockReadPos[id];
            long readRecordingHdr = -1;
            long readPreBlock = -1;
            long readBlock = -1;
            long blockPos = -1;
            long prevRecordingHdr = -1;
            long prevPreBlock = -1;
            long prevBlock = -1;

            do
            {
                prevRecordingHdr = readRecordingHdr;
                prevPreBlock = readPreBlock;
                prevBlock = readBlock;
                blockPos = nextPos;
                fr.BaseStream.Seek(blockPos, SeekOrigin.Begin);

                ReadInt32(50);
                readRecordingHdr = ReadInt64(50);
                readPreBlock = ReadInt64(50);
                readBlock = ReadInt64(50);
                nextPos = ReadInt64(50); // next block of the channel
                long timeStampStart = ReadInt64(50);
                int rawDataSize = ReadInt32(50);
                // Analog blocks store no end time, so it is derived: 2000 bytes, 2 bytes per
                // sample and tick 50 give 1000 samples and an end 50000 after the start. The
                // division runs first, so a partial trailing sample is ignored, and rawDataBytes
                // must not be 0.
                long timeStampEnd = timeStampStart + rawDataSize / rawDataBytes * tick;

                // if interested time stamp is in current block -> done!
                if (timeStampStart <= timeStamp && timeStamp < timeStampEnd)
                {
                    result = true;
                }
                // if interested time stamp is smaller we do not find the corresponding block, we use first block to have at least some discontinious alignment in data
                else if (timeStamp < timeStampStart)
                {
                    result = true;
                }
            }
            while (readBlock != -1 && nextPos != -1 && !result);

            // A block containing timeStamp, or the first block after it, is chosen, as in the
            // timestamp search.
            if (result)
            {
                currentRecordingHdr = prevRecordingHdr;
                preBlockReadPos[id] = prevPreBlock;
                currentBlock = prevBlock;
                blockReadPos[id] = blockPos;
                currentRecording = recording;
                return result;
            }
            // time stamp is behind the last block
            currentRecordingHdr = prevBlock;
            // When the walk ends without a match, the cursor becomes -1, so the next
            // ReadNextAnalog returns null, while preBlockReadPos keeps the last examined block.
            preBlockReadPos[id] = blockPos;
            currentBlock = -1;
            blockReadPos[id] = -1;
            currentRecording = recording;
            return result;
        }

        // read one block where timestamps of block >= timeStamp and position to it ("leading"/"forward indicator") or behind it ("lagging"/"backward indicator")
        private bool ReadSegmentDataChannel(int recording, int id, long timeStamp, long tick, int rawDataBytes, bool forward, bool first)
        {
            bool result = false;
            // search first block of this channel
            if (RecordingHdr[recording].currentHDRInfo.ContainsKey(id) && RecordingHdr[recording].currentHDRInfo[id][0, 0] <= timeStamp)
            {
                for (int i = 0; i < RecordingHdr[recording].currentHDRInfo[id].GetLength(0); i++)
                {
                    if (RecordingHdr[recording].currentHDRInfo[id][i, 0] > timeStamp)
                        break;
                    blockReadPos[id] = RecordingHdr[recording].currentHDRInfo[id][i, 1];
                }
            }
            else
                blockReadPos[id] = RecordingHdr[recording].GetFirstPacketPosition(id);
            if (blockReadPos[id] == -1)
                return false;

            long nextPos = blockReadPos[id];
            long readRecordingHdr = -1;
            long readPreBlock = -1;
            long readBlock = -1;
            long blockPos = -1;
            long prevRecordingHdr = -1;
            long prevPreBlock = -1;
            long prevBlock = -1;

            do
            {
                prevRecordingHdr = readRecordingHdr;
                prevPreBlock = readPreBlock;
                prevBlock = readBlock;
                blockPos = nextPos;
                fr.BaseStream.Seek(blockPos, SeekOrigin.Begin);

                ReadInt32(50);
                readRecordingHdr = ReadInt64(50);
                readPreBlock = ReadInt64(50);
                readBlock = ReadInt64(50);
                nextPos = ReadInt64(50); // next block of the channel
                long timeStampStart = ReadInt64(50);
                // The segment size entry is read only to move past it.
                ReadInt32(50); // segment size

                // The first segment starting at or after timeStamp ends the walk.
                if (timeStamp <= timeStampStart)
                    result = true;
            }
            while (readBlock != -1 && nextPos != -1 && !result);

            if (result)
            {
                // Forward: the cursor goes onto the found segment itself, so it is the first one
                // that ReadNextSegment or forward ReadSegments returns.
                if (forward)
                {
                    currentRecordingHdr = prevRecordingHdr;
                    preBlockReadPos[id] = prevPreBlock;
                    currentBlock = prevBlock;
                    blockReadPos[id] = blockPos;
                    currentRecording = recording;
                    return result;
                }
                // Backward: the cursors take the found segment's own links. Forward reads continue
                // after it, and backward ReadSegments starts at the segment before it.
                currentRecordingHdr = readRecordingHdr;
                preBlockReadPos[id] = readPreBlock;
                currentBlock = readBlock;
                blockReadPos[id] = nextPos;
                currentRecording = recording;
                return result;
            }
            // When the walk ends without a match and first is set, both cursors stay on the last
            // examined segment, so reading in either direction starts from it.
            if (first)
            {
                currentRecordingHdr = prevBlock;
                preBlockReadPos[id] = blockPos;
                currentBlock = prevBlock;
                blockReadPos[id] = blockPos;
                currentRecording = recording;
                return result;
            }
            // Otherwise the forward cursor becomes -1, so reads return null, and preBlockReadPos
            // keeps the last examined segment.
            currentRecordingHdr = prevBlock;
            preBlockReadPos[id] = blockPos;
            currentBlock = -1;
            blockReadPos[id] = -1;
            currentRecording = recording;
            return result;
        }

        // read file header
        private FileHeader ReadFileHeader()
        {
            // Fields are read in file order from the current position, so their sequence and
            // widths must match the file layout exactly; a mismatch shifts every later entry.
            FileHeader hdr = new FileHeader();
            // The only keyed entry of the file header here; a wrong key throws ExcFileIO and
            // rejects files that do not start with the expected name entry.
            hdr.Magic = ReadString(StrHeader.Name, 50);
            hdr.FileVersion = ReadInt32(50);
            hdr.FileFirstRecordingHeaderPosition = ReadInt64(50);
            // Version gates widths: versions above 13 use 100-character entries for this name and
            // for the layout, earlier ones 50.
            if (hdr.FileVersion > 13)
                hdr.MeaName = ReadString(100);
            else
                hdr.MeaName = ReadString(50);
            // Versions 10 and later carry two string entries here; earlier versions have one
            // integer entry, which is read and discarded.
            if (hdr.FileVersion >= 10)
            {
                hdr.MeaSN = ReadString(50);
                if (hdr.FileVersion > 13)
                    hdr.MeaLayout = ReadString(100);
                else
                    hdr.MeaLayout = ReadString(50);
            }
            else
                ReadInt32(50);
            // One entry is skipped in every version.
            ReadString(50);
            hdr.DateTicks = ReadInt64(50);
            hdr.ProgramName = ReadString(50);
            hdr.ProgramVersion = ReadString(50);
            // Parsed with the Guid constructor, which throws FormatException if the entry is not a
            // valid Guid.
            hdr.Guid = new Guid(ReadString(50));
            if (hdr.FileVersion >= 13)
            {
                // The tick unit exists from version 13 on; Enum.Parse throws ArgumentException on
                // an unknown unit name.
                enUnit tickUnitType = (enUnit)Enum.Parse(typeof(enUnit), ReadString(50));
                int tickUnitExp = ReadInt32(50);
                hdr.TickUnit = new Unit(tickUnitType, tickUnitExp);
            }
            // The comment uses the width fieldCommentSize instead of a fixed 50 and is followed by
            // the checksum entry.
            hdr.Comment = ReadString(fieldCommentSize);
            hdr.CheckSum = ReadInt64(50);

            return hdr;
        }

        // read recording header at the given position
        private RecordingHeader ReadRecordingHeader(long pos)
        {
            // Recording headers sit at arbitrary positions, so each read seeks to its own position
            // first.
            fr.BaseStream.Seek(pos, SeekOrigin.Begin);

            RecordingHeader hdr = new RecordingHeader();
            // Keyed read: a wrong key throws ExcFileIO, which stops FileOpen when a chain link
            // points at something other than a recording header.
            hdr.RecordingID = ReadInt32(StrHeader.RecordingID, 50);
            hdr.ThisRecordingThisRecordingHeaderPosition = ReadInt64(50);
            hdr.ThisRecordingNextRecordingHeaderPosition = ReadInt64(50);

            // From version 10 the header carries the position of a table of ID and position
            // entries. ReadStreamMetaData reads it and returns the stream to this point, so
            // sequential reading can go on.
            if (FileHdr.FileVersion >= 10)
            {
                hdr.ThisRecordingThisRecordingHeaderPosition_old = ReadInt64(50);
                ReadStreamMetaData(hdr, hdr.ThisRecordingThisRecordingHeaderPosition_old);
            }
            hdr.RecordingType = ReadString(50);
            hdr.TimeStamp = ReadInt64(50);
            hdr.Duration = ReadInt64(50);
            if (FileHdr.FileVersion > 13)
                hdr.Label = ReadString(200);
            else
                hdr.Label = ReadString(50);

            // Three stream-table formats exist by version. Before 7 there are fixed frame, analog
            // and segment groups; exactly 7 has lists per stream kind; after 7 there is one
            // self-describing record per stream.
            if (FileHdr.FileVersion < 7)
                ReadStreamMetaDataRecordingHeaderOld(hdr);
            else if (FileHdr.FileVersion == 7)
                ReadStreamMetaDataRecordingHeaderMain(hdr);
            else
            {
                // read stream headers
                int cntStreams = ReadInt32(StrHeader.RecordingStreams, 50);
                for (int i = 0; i < cntStreams; i++)
                {
                    Guid streamGUID = new Guid(ReadString(StrHeader.RecordingStreamGUID, 50));
                    // Each record names its stream type. Enum.Parse throws on an unknown name, and
                    // a parsed type with no case here reads nothing more for that stream.
                    enStreamType streamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadString(50));
                    switch (streamType)
                    {
                        case enStreamType.FRAME:
                            ReadStreamMetaDataFrame(hdr, streamGUID);
                            break;
                        case enStreamType.ANALOG:
                            ReadStreamMetaDataAnalog(hdr, streamGUID);
                            break;
                        case enStreamType.EVENT:
                            ReadStreamMetaDataEvents(hdr, streamGUID);
                            break;
                        case enStreamType.SEGMENT:
                            ReadStreamMetaDataSegment(hdr, streamGUID);
                            break;
                        case enStreamType.TIMESTAMP:
                            ReadStreamMetaDataTimeStamp(hdr, streamGUID);
                            break;
                    }
                }
            }
            // The recording comment follows the stream table, so it can only be read after all
            // stream records.
            hdr.Comment = ReadString(fieldCommentSize); // let it be the last entry
            return hdr;
        }

        // read stream meta data and save it into recording header for all streams for older file versions < 7.0
        private void ReadStreamMetaDataRecordingHeaderOld(RecordingHeader hdr)
        {
            //  redundant due to backward compatibility!!! :-(
            int cntStreams = ReadInt32(StrHeader.RecordingChannelCountFrame, 50);

            if (cntStreams > 0)
            {
                InfoStreamFrame infoStreamFrame = new InfoStreamFrame();
                // Files of these versions store no stream GUIDs, so a new Guid is generated on
                // every open, and the same file yields different stream keys each time it is
                // opened.
                infoStreamFrame.Stream = Guid.NewGuid();
                infoStreamFrame.StreamType = enStreamType.FRAME;
                infoStreamFrame.DataSubType = enFrameSubType.RAW;
                infoStreamFrame.SourceStream = Guid.Empty;

                if (!hdr.FrameStreams.ContainsKey(infoStreamFrame.Stream))
                {
                    hdr.FrameStreams.Add(infoStreamFrame.Stream, infoStreamFrame);
                    hdr.streamEntityIDs.Add(infoStreamFrame.Stream, new Dictionary<int, int>());

                    for (int i = 0; i < cntStreams; i++)
                    {
                        int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);

                        InfoFrame fi = ReadStreamFrameInfo(hdr);

                        hdr.FrameStreams[infoStreamFrame.Stream].Entities.Add(fi);
                        hdr.streamEntityIDs[infoStreamFrame.Stream].Add(fi.ID, fileCHDRPos);
                        // Stores Duration / Tick per chain key; Duration 1,000,000 and Tick 50
                        // give 20,000.
                        hdr.fsInfoHDR.Add(fileCHDRPos, hdr.Duration / fi.Tick);
                    }
                }
            }

            cntStreams = ReadInt32(StrHeader.RecordingChannelCountAnalog, 50);

            InfoStreamAnalog infoStreamsAnalog;
            if (cntStreams > 0)
            {
                infoStreamsAnalog = new InfoStreamAnalog();
                infoStreamsAnalog.Stream = Guid.NewGuid();
                infoStreamsAnalog.StreamType = enStreamType.ANALOG;
                infoStreamsAnalog.DataSubType = enAnalogSubType.RAW;
                infoStreamsAnalog.SourceStream = Guid.Empty;
                if (!hdr.AnalogStreams.ContainsKey(infoStreamsAnalog.Stream))
                {
                    hdr.AnalogStreams.Add(infoStreamsAnalog.Stream, infoStreamsAnalog);
                    hdr.streamEntityIDs.Add(infoStreamsAnalog.Stream, new Dictionary<int, int>());

                    for (int i = 0; i < cntStreams; i++)
                    {
                        int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);
                        InfoChannel fi = ReadStreamAnalogueInfo(hdr);
                        hdr.AnalogStreams[infoStreamsAnalog.Stream].Entities.Add(fi);
                        hdr.streamEntityIDs[infoStreamsAnalog.Stream].Add(fi.ID, fileCHDRPos);
                        hdr.fsInfoHDR.Add(fileCHDRPos, hdr.Duration / fi.Tick);
                    }
                }
            }

            // The event count is read and discarded; no event streams are built for these
            // versions.
            ReadInt32(StrHeader.RecordingChannelCountEvent, 50); // cntEvents
            int cntSegments = ReadInt32(StrHeader.RecordingChannelCountSegment, 50);

            if (cntSegments > 0)
            {
                InfoStreamSegment infoStreamsSegment = new InfoStreamSegment();
                infoStreamsSegment.Stream = Guid.NewGuid();
                infoStreamsSegment.StreamType = enStreamType.SEGMENT;
                infoStreamsSegment.DataSubType = enSegmentSubType.SPIKE;
                infoStreamsSegment.SourceStream = Guid.Empty;
                if (!hdr.SegmentStreams.ContainsKey(infoStreamsSegment.Stream))
                {
                    hdr.SegmentStreams.Add(infoStreamsSegment.Stream, infoStreamsSegment);
                    hdr.streamEntityIDs.Add(infoStreamsSegment.Stream, new Dictionary<int, int>());

                    for (int ii = 0; ii < cntSegments; ii++)
                    {
                        int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);

                        InfoSegment fi = ReadSegmentStreamInfo(hdr);
                        hdr.SegmentStreams[infoStreamsSegment.Stream].Entities.Add(fi);
                        hdr.streamEntityIDs[infoStreamsSegment.Stream].Add(fi.ID, fileCHDRPos);
                        // Segment chains store 1 instead of a Duration / Tick value.
                        hdr.fsInfoHDR.Add(fileCHDRPos, 1);
                    }
                }
            }
        }

        // read stream meta data and save it into recording header for all streams for older file versions = 7.0
        private void ReadStreamMetaDataRecordingHeaderMain(RecordingHeader hdr)
        {
            // read frame streams
            int cntStreams = ReadInt32(StrHeader.RecordingStreams, 50);
            // Frame streams come first, each with GUID, type and subtype entries followed by its
            // channel count and channel records.
            for (int i = 0; i < cntStreams; i++)
            {
                InfoStreamFrame infoStreamFrame = new InfoStreamFrame();
                infoStreamFrame.Stream = new Guid(ReadString(StrHeader.RecordingStreamGUID, 50));
                infoStreamFrame.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadString(50));
                infoStreamFrame.DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadString(50));
                infoStreamFrame.SourceStream = Guid.Empty;

                // A stream whose GUID is already known is not added again, and its channel count
                // and records are not read.
                if (!hdr.FrameStreams.ContainsKey(infoStreamFrame.Stream))
                {
                    hdr.FrameStreams.Add(infoStreamFrame.Stream, infoStreamFrame);
                    hdr.streamEntityIDs.Add(infoStreamFrame.Stream, new Dictionary<int, int>());

                    int cntChannels = ReadInt32(StrHeader.RecordingChannelCount, 50);
                    for (int ii = 0; ii < cntChannels; ii++)
                    {
                        int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);
                        InfoFrame fi = ReadStreamFrameInfo(hdr);
                        hdr.FrameStreams[infoStreamFrame.Stream].Entities.Add(fi);
                        hdr.streamEntityIDs[infoStreamFrame.Stream].Add(fi.ID, fileCHDRPos);
                        hdr.fsInfoHDR.Add(fileCHDRPos, hdr.Duration / fi.Tick);
                    }
                }
            }

            // read analog streams
            cntStreams = ReadInt32(StrHeader.RecordingStreams, 50);
            for (int i = 0; i < cntStreams; i++)
            {
                InfoStreamAnalog infoStreamsAnalog = new InfoStreamAnalog();
                infoStreamsAnalog.Stream = new Guid(ReadString(StrHeader.RecordingStreamGUID, 50));
                infoStreamsAnalog.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadString(50));
                infoStreamsAnalog.DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadString(50));
                infoStreamsAnalog.SourceStream = Guid.Empty;
                if (!hdr.AnalogStreams.ContainsKey(infoStreamsAnalog.Stream))
                {
                    hdr.AnalogStreams.Add(infoStreamsAnalog.Stream, infoStreamsAnalog);
                    hdr.streamEntityIDs.Add(infoStreamsAnalog.Stream, new Dictionary<int, int>());

                    int cntChannels = ReadInt32(StrHeader.RecordingChannelCount, 50);
                    for (int ii = 0; ii < cntChannels; ii++)
                    {
                        int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);
                        InfoChannel fi = ReadStreamAnalogueInfo(hdr);
                        hdr.AnalogStreams[infoStreamsAnalog.Stream].Entities.Add(fi);
                        hdr.streamEntityIDs[infoStreamsAnalog.Stream].Add(fi.ID, fileCHDRPos);
                        hdr.fsInfoHDR.Add(fileCHDRPos, hdr.Duration / fi.Tick);
                    }
                }
            }

            // The event count is read and discarded, as in older files; the segment count that
            // follows is checked against a different key than the other counts.
            ReadInt32(StrHeader.RecordingStreams, 50); // cntEvents
            cntStreams = ReadInt32(StrHeader.RecordingChannelCountSegment, 50);

            for (int i = 0; i < cntStreams; i++)
            {
                InfoStreamSegment infoStreamsSegment = new InfoStreamSegment();
                infoStreamsSegment.Stream = new Guid(ReadString(StrHeader.RecordingStreamGUID, 50));
                infoStreamsSegment.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadString(50));
                infoStreamsSegment.DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadString(50));
                infoStreamsSegment.SourceStream = Guid.Empty;
                if (!hdr.SegmentStreams.ContainsKey(infoStreamsSegment.Stream))
                {
                    hdr.SegmentStreams.Add(infoStreamsSegment.Stream, infoStreamsSegment);
                    hdr.streamEntityIDs.Add(infoStreamsSegment.Stream, new Dictionary<int, int>());

                    int cntChannels = ReadInt32(StrHeader.RecordingChannelCount, 50);
                    for (int ii = 0; ii < cntChannels; ii++)
                    {
                        int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);

                        InfoSegment fi = ReadSegmentStreamInfo(hdr);
                        hdr.SegmentStreams[infoStreamsSegment.Stream].Entities.Add(fi);
                        hdr.streamEntityIDs[infoStreamsSegment.Stream].Add(fi.ID, fileCHDRPos);
                        hdr.fsInfoHDR.Add(fileCHDRPos, 1);
                    }
                }
            }

        }

        // read meta data of stream frame and save it within recording header
        private void ReadStreamMetaDataFrame(RecordingHeader hdr, Guid streamGUID)
        {
            InfoStreamFrame infoStream = new InfoStreamFrame();
            infoStream.Stream = streamGUID;
            infoStream.StreamType = enStreamType.FRAME;
            infoStream.DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadString(50));
            // Label width: 200 characters above version 13, 50 otherwise.
            if (FileHdr.FileVersion > 13)
                infoStream.Label = ReadString(200);
            else
                infoStream.Label = ReadString(50);
            // The source stream GUID entry is 100 characters wide in every version.
            infoStream.SourceStream = new Guid(ReadString(100));
            if (!hdr.FrameStreams.ContainsKey(infoStream.Stream))
            {
                hdr.FrameStreams.Add(infoStream.Stream, infoStream);
                hdr.streamEntityIDs.Add(infoStream.Stream, new Dictionary<int, int>());
                // In this format no Duration / Tick entry is put into fsInfoHDR; from version 10
                // that table is filled by ReadStreamMetaData instead.
                int cntChannels = ReadInt32(StrHeader.RecordingChannelCount, 50);

                for (int ii = 0; ii < cntChannels; ii++)
                {
                    int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);
                    InfoFrame channel = ReadStreamFrameInfo(hdr);
                    hdr.FrameStreams[infoStream.Stream].Entities.Add(channel);
                    hdr.streamEntityIDs[infoStream.Stream].Add(channel.ID, fileCHDRPos);
                }
            }
        }

        // read meta data of analog streams and save it within recording header
        private void ReadStreamMetaDataAnalog(RecordingHeader hdr, Guid streamGUID)
        {
            InfoStreamAnalog infoStream = new InfoStreamAnalog();
            infoStream.Stream = streamGUID;
            infoStream.StreamType = enStreamType.ANALOG;
            infoStream.DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadString(50));
            // Analog stream labels exist only from version 10; versions 8 and 9 go straight to the
            // source GUID entry.
            if (FileHdr.FileVersion >= 10)
                if (FileHdr.FileVersion > 13)
                    infoStream.Label = ReadString(200);
                else
                    infoStream.Label = ReadString(50);
            infoStream.SourceStream = new Guid(ReadString(100));
            if (!hdr.AnalogStreams.ContainsKey(infoStream.Stream))
            {
                hdr.AnalogStreams.Add(infoStream.Stream, infoStream);
                hdr.streamEntityIDs.Add(infoStream.Stream, new Dictionary<int, int>());
                int cntChannels = ReadInt32(StrHeader.RecordingChannelCount, 50);

                for (int ii = 0; ii < cntChannels; ii++)
                {
                    int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);
                    InfoChannel channel = ReadStreamAnalogueInfo(hdr);
                    hdr.AnalogStreams[infoStream.Stream].Entities.Add(channel);
                    hdr.streamEntityIDs[infoStream.Stream].Add(channel.ID, fileCHDRPos);
                }
            }
        }

        // read meta data of events streams and save it within recording header
        private void ReadStreamMetaDataEvents(RecordingHeader hdr, Guid streamGUID)
        {
            InfoStreamEvent infoStream = new InfoStreamEvent();
            infoStream.Stream = streamGUID;
            infoStream.StreamType = enStreamType.EVENT;
            infoStream.DataSubType = (enEventSubType)Enum.Parse(typeof(enEventSubType), ReadString(50));
            if (FileHdr.FileVersion > 13)
                infoStream.Label = ReadString(200);
            else
                infoStream.Label = ReadString(50);
            infoStream.SourceStream = new Guid(ReadString(100));
            if (!hdr.EventStreams.ContainsKey(infoStream.Stream))
            {
                hdr.EventStreams.Add(infoStream.Stream, infoStream);
                hdr.streamEntityIDs.Add(infoStream.Stream, new Dictionary<int, int>());
                int cntChannels = ReadInt32(StrHeader.RecordingChannelCount, 50);

                for (int ii = 0; ii < cntChannels; ii++)
                {
                    int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);
                    InfoEvent channel = ReadStreamEventInfo(hdr);
                    hdr.EventStreams[infoStream.Stream].Entities.Add(channel);
                    hdr.streamEntityIDs[infoStream.Stream].Add(channel.ID, fileCHDRPos);
                }
            }
        }

        // read meta data of stream timeStamp and save it within recording header
        private void ReadStreamMetaDataTimeStamp(RecordingHeader hdr, Guid streamGUID)
        {
            InfoStreamTimeStamp infoStream = new InfoStreamTimeStamp();
            infoStream.Stream = streamGUID;
            infoStream.StreamType = enStreamType.TIMESTAMP;
            infoStream.DataSubType = (enTimeStampSubType)Enum.Parse(typeof(enTimeStampSubType), ReadString(50));
            if (FileHdr.FileVersion > 13)
                infoStream.Label = ReadString(200);
            else
                infoStream.Label = ReadString(50);
            infoStream.SourceStream = new Guid(ReadString(100));
            if (!hdr.TimeStampStreams.ContainsKey(infoStream.Stream))
            {
                hdr.TimeStampStreams.Add(infoStream.Stream, infoStream);
                hdr.streamEntityIDs.Add(infoStream.Stream, new Dictionary<int, int>());
                int cntChannels = ReadInt32(StrHeader.RecordingChannelCount, 50);

                for (int ii = 0; ii < cntChannels; ii++)
                {
                    int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);
                    InfoTimeStamp channel = ReadStreamTimeStampInfo(hdr);
                    hdr.TimeStampStreams[infoStream.Stream].Entities.Add(channel);
                    hdr.streamEntityIDs[infoStream.Stream].Add(channel.ID, fileCHDRPos);
                }
            }
        }

        // read meta data of streams segment and save it within recording header
        private void ReadStreamMetaDataSegment(RecordingHeader hdr, Guid streamGUID)
        {
            InfoStreamSegment infoStream = new InfoStreamSegment();
            infoStream.Stream = streamGUID;
            infoStream.StreamType = enStreamType.SEGMENT;
            infoStream.DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadString(50));
            // Segment labels appear above version 9, the same threshold as analog labels.
            if (FileHdr.FileVersion > 9)
                if (FileHdr.FileVersion > 13)
                    infoStream.Label = ReadString(200);
                else
                    infoStream.Label = ReadString(50);
            infoStream.SourceStream = new Guid(ReadString(100));
            if (!hdr.SegmentStreams.ContainsKey(infoStream.Stream))
            {
                hdr.SegmentStreams.Add(infoStream.Stream, infoStream);
                hdr.streamEntityIDs.Add(infoStream.Stream, new Dictionary<int, int>());
                int cntChannels = ReadInt32(StrHeader.RecordingChannelCount, 50);

                for (int ii = 0; ii < cntChannels; ii++)
                {
                    int fileCHDRPos = ReadChannelDataHeaderPositionInFile(hdr);
                    InfoSegment channel = ReadSegmentStreamInfo(hdr);
                    hdr.SegmentStreams[infoStream.Stream].Entities.Add(channel);
                    hdr.streamEntityIDs[infoStream.Stream].Add(channel.ID, fileCHDRPos);
                }
            }
        }

        // read channel ID and the positions of its channel header data
        private int ReadChannelDataHeaderPositionInFile(RecordingHeader hdr)
        {
            // Returns the chain key: the ID entry read first, stored together with the two
            // positions that follow it.
            int channelIDtmp;

            // The key name of the ID entry differs for version 6 and earlier, so the keyed read
            // checks a different key for those files.
            if (FileHdr.FileVersion <= 6)
                channelIDtmp = ReadInt32(StrHeader.RecordingChannelCurrentHDRfilePositionID, 50);
            else
                channelIDtmp = ReadInt32(StrHeader.BinaryID, 50);
            long channelHDRPosition = ReadInt64(50);
            // Keyed by chain ID; a repeated ID throws ArgumentException from Dictionary.Add.
            hdr.channelHDRPositions.Add(channelIDtmp, channelHDRPosition);
            long currCHDRfilePosition = ReadInt64(50);
            // The second position points at a block index that ReadBinaryData reads elsewhere in
            // the file before returning to the current position.
            ReadBinaryData(hdr, currCHDRfilePosition);

            return channelIDtmp;
        }

        // read info of frame channel of a stream
        private InfoFrame ReadStreamFrameInfo(RecordingHeader hdr)
        {
            InfoFrame info = new InfoFrame();

            int refFrameSensorsPerRow = ReadInt32(50);
            int refFrameSensorsPerColumn = ReadInt32(50);
            int refFrameSensorResolutionHorizontal = ReadInt32(50);
            int refFrameSensorResolutionVertical = ReadInt32(50);
            info.ReferenceFrame = new Frame(refFrameSensorsPerRow, refFrameSensorsPerColumn, refFrameSensorResolutionHorizontal, refFrameSensorResolutionVertical);

            // The ID follows the reference frame; a group ID exists from version 8.
            info.ID = ReadInt32(50);
            if (FileHdr.FileVersion >= 8)
                info.GroupID = ReadInt32(50);

            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString(50);

            int frameStartSensorAddressRow = ReadInt32(50);
            int frameStartSensorAddressColumn = ReadInt32(50);
            int frameEndSensorAddressRow = ReadInt32(50);
            int frameEndSensorAddressColumn = ReadInt32(50);
            info.Frame = new Frame(frameStartSensorAddressRow, frameStartSensorAddressColumn, frameEndSensorAddressRow, frameEndSensorAddressColumn);

            // The raw data type name is parsed with Enum.Parse; an unknown name throws
            // ArgumentException.
            info.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadString(50));
            info.ADZero = ReadInt32(50);
            if (FileHdr.FileVersion >= 12)
                info.ADCBits = ReadInt32(50);

            if (FileHdr.FileVersion >= 7)
            {
                enUnit unitTypeTmp = (enUnit)Enum.Parse(typeof(enUnit), ReadString(50));
                int unitExpTmp = ReadInt32(50);
                info.Unit = new Unit(unitTypeTmp, unitExpTmp);
            }

            // quantize all sensor pixel - we split back into framed structure here
            int lenTmp = ReadInt32(StrHeader.RecordingChannelFrameCFs, 50);
            // The conversion-factor count entry is keyed and read in every version but drives the
            // loop only for version 10 and earlier; later versions store all factors as one
            // space-separated string.
            if (FileHdr.FileVersion > 10)
            {
                string[] cfs = ReadCF().Split(' ');
                int count = 0;
                // Factors are consumed with the outer loop running Left to Right and the inner
                // loop Top to Bottom: with both spans 1..2 the order is (1,1), (1,2), (2,1),
                // (2,2). Too few factors make cfs[count] throw IndexOutOfRangeException.
                for (int x = info.Frame.Left; x <= info.Frame.Right; x++)
                {
                    for (int y = info.Frame.Top; y <= info.Frame.Bottom; y++)
                    {
                        info.SetSensorConversionFactor(x, y, long.Parse(cfs[count]));
                        count++;
                    }
                }
            }
            else
            {
                // older files store frame info differently
                // quantize all sensor pixel
                for (int i = 0; i < lenTmp; ++i)
                {
                    // Records of versions before 7 carry two extra 20-character entries per
                    // factor, which are read and ignored.
                    if (FileHdr.FileVersion < 7)
                    {
                        // these were by mistake in v6, but do actually not exist yet!
                        ReadInt32(20);// ADsensorRow
                        ReadInt32(20);// ADSensorCol
                    }
                    long convFactor = ReadInt32(20);
                    // The linear index is split by the reference frame's Height into 1-based
                    // coordinates: Height 8 and i = 10 give row 1 and column 2, stored at (2, 3).
                    int row = i / info.ReferenceFrame.Height;
                    int col = i % info.ReferenceFrame.Height;
                    info.SetSensorConversionFactor(row + 1, col + 1, convFactor);
                }
            }

            // Tick and filter settings close the frame record in every version.
            info.Tick = ReadInt64(50);
            info.HighPassFilterType = ReadString(50);
            info.HighPassFilterOrder = ReadInt32(50);
            info.HighPassFilterCutOffFrequency = ReadDecimal(50);
            info.LowPassFilterType = ReadString(50);
            info.LowPassFilterOrder = ReadInt32(50);
            info.LowPassFilterCutOffFrequency = ReadDecimal(50);

            return info;
        }

        // read info of analog stream
        private InfoChannel ReadStreamAnalogueInfo(RecordingHeader hdr)
        {
            InfoChannel info = new InfoChannel();

            // Also used for the source channels listed in event, timestamp and segment records, so
            // its field order affects all of them.
            info.ID = ReadInt32(50);
            if (FileHdr.FileVersion >= 8)
                info.GroupID = ReadInt32(50);
            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString(50);

            info.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadString(50));
            info.ADZero = ReadInt32(50);
            if (FileHdr.FileVersion >= 12)
                info.ADCBits = ReadInt32(50);

            if (FileHdr.FileVersion >= 7)
            {
                enUnit unitTypeTmp = (enUnit)Enum.Parse(typeof(enUnit), ReadString(50));
                int unitExpTmp = ReadInt32(50);
                info.Unit = new Unit(unitTypeTmp, unitExpTmp);
            }
            // The conversion factor is stored as a 64-bit integer. It is followed by the tick and
            // two filter descriptions whose cutoff values go through ReadDecimal.
            info.ConversionFactor = ReadInt64(50);
            info.Tick = ReadInt64(50);
            info.HighPassFilterType = ReadString(50);
            info.HighPassFilterOrder = ReadInt32(50);
            info.HighPassFilterCutOffFrequency = ReadDecimal(50);
            info.LowPassFilterType = ReadString(50);
            info.LowPassFilterOrder = ReadInt32(50);
            info.LowPassFilterCutOffFrequency = ReadDecimal(50);

            return info;
        }

        // read info of event stream
        private InfoEvent ReadStreamEventInfo(RecordingHeader hdr)
        {
            InfoEvent info = new InfoEvent();

            info.ID = ReadInt32(50);
            info.GroupID = ReadInt32(50);
            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString(50);

            info.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadString(50));

            // Count of source channel records, each a full analog channel record; a repeated
            // source ID makes Dictionary.Add throw.
            int len = ReadInt32(StrHeader.RecordingChannelEventsSourceID, 50);
            for (int i = 0; i < len; ++i)
            {
                InfoChannel channel = ReadStreamAnalogueInfo(hdr);
                info.SourceChannels.Add(channel.ID, channel);
            }
            return info;
        }

        // read info of timestamp stream
        private InfoTimeStamp ReadStreamTimeStampInfo(RecordingHeader hdr)
        {
            InfoTimeStamp info = new InfoTimeStamp();

            info.ID = ReadInt32(50);
            info.GroupID = ReadInt32(50);
            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString(50);
            info.Unit.Type = (enUnit)Enum.Parse(typeof(enUnit), ReadString(50));
            info.Unit.Exponent = ReadInt32(50);

            // Same source channel list as in event records.
            int len = ReadInt32(StrHeader.RecordingChannelTimeStampSourceID, 50);
            for (int i = 0; i < len; ++i)
            {
                InfoChannel channel = ReadStreamAnalogueInfo(hdr);
                info.SourceChannels.Add(channel.ID, channel);
            }
            return info;
        }

        // read info of segment stream
        private InfoSegment ReadSegmentStreamInfo(RecordingHeader hdr)
        {
            InfoSegment info = new InfoSegment();

            // Segments have their own ID only from version 7 and a group ID only from version 8.
            if (FileHdr.FileVersion >= 7)
                info.ID = ReadInt32(50);
            if (FileHdr.FileVersion >= 8)
                info.GroupID = ReadInt32(50);
            info.SegmentType = (enSegmentType)Enum.Parse(typeof(enSegmentType), ReadString(50));
            if (FileHdr.FileVersion > 13)
                info.Label = ReadString(200);
            else
                info.Label = ReadString(50);
            // Pre and post interval entries, read as 32-bit integers.
            info.PreInterval = ReadInt32(50);
            info.PostInterval = ReadInt32(50);

            int len = ReadInt32(StrHeader.RecordingChannelSegmentSourceChannelsID, 50);
            for (int i = 0; i < len; ++i)
            {
                InfoChannel channel = ReadStreamAnalogueInfo(hdr);
                info.SourceChannels.Add(channel.ID, channel);
            }

            if (FileHdr.FileVersion < 7)
            {
                // before version 7 a segment has no ID of its own, the ID of the source channel with index 0 is used
                List<int> channelList = new List<int>(info.SourceChannels.Keys);
                // Needs at least one source channel; with none, channelList[0] throws
                // ArgumentOutOfRangeException.
                info.ID = info.SourceChannels[channelList[0]].ID;
            }
            return info;
        }

        // read header positions of all channels stored at the given position
        private void ReadStreamMetaData(RecordingHeader hdr, long pos)
        {
            // -1 means the header has no such table.
            if (pos == -1)
                return;
            // The current position is saved and restored because the caller is partway through the
            // recording header.
            long curposTmp = fr.BaseStream.Position;
            fr.BaseStream.Seek(pos, SeekOrigin.Begin);

            // read all channel HDP links for all channels in file
            int countTmp = ReadInt32(StrHeader.BinaryCount, 50);
            for (int i = 0; i < countTmp; i++)
            {
                int idTmp = ReadInt32(StrHeader.BinaryID, 50);
                long positionTmp = ReadInt64(StrHeader.BinaryPosition, 50);
                // Each entry pairs an ID with a position in fsInfoHDR; a repeated ID throws
                // ArgumentException.
                hdr.fsInfoHDR.Add(idTmp, positionTmp);
            }

            fr.BaseStream.Seek(curposTmp, SeekOrigin.Begin);
        }

        // read block positions (pairs of timestamp and file position) of a channel stored at the given position
        private void ReadBinaryData(RecordingHeader hdr, long pos)
        {
            // -1 means there is no index at that position, so currentHDRInfo gets no entry from
            // this call.
            if (pos == -1)
                return;
            long curposTmp = fr.BaseStream.Position;
            fr.BaseStream.Seek(pos, SeekOrigin.Begin);

            int idTmp;
            // The key of the ID entry depends on the file version; the count of 64-bit values
            // follows it.
            if (FileHdr.FileVersion > 6)
                idTmp = ReadInt32(StrHeader.RecordingChannelCurrentHDRfilePosition, 50);
            else
                idTmp = ReadInt32(StrHeader.BinaryCountHDR, 50);
            int countTmp = ReadInt32(50);
            if (countTmp > 0)
            {
                // Checked as a long so that a large count cannot overflow in the check itself.
                CheckBlockSize((long)countTmp * 8);
                int byteCount = countTmp * 8;
                byte[] rawData = ReadRawData(byteCount);
                long[] value = new long[countTmp];
                Buffer.BlockCopy(rawData, 0, value, 0, byteCount);

                // Values come in (timestamp, position) pairs, so the count is expected to be even:
                // 6 values give 3 rows. An odd count leaves the last value without a row, and the
                // assignment throws IndexOutOfRangeException; a repeated ID throws from
                // Dictionary.Add.
                hdr.currentHDRInfo.Add(idTmp, new long[countTmp / 2, 2]);
                int iTmp = 0;
                int jTmp = 0;
                hdr.currentHDRInfo[idTmp][iTmp, jTmp] = value[0];

                // Even indexes start a new row in column 0 and odd ones fill column 1: values t0,
                // p0, t1, p1 become rows (t0, p0) and (t1, p1).
                for (int j = 1; j < value.Length; j++)
                {
                    if (j % 2 == 0)
                    {
                        ++iTmp;
                        jTmp = 0;
                    }
                    else
                        jTmp = 1;
                    hdr.currentHDRInfo[idTmp][iTmp, jTmp] = value[j];
                }
            }

            // Returns to where the channel record was being read.
            fr.BaseStream.Seek(curposTmp, SeekOrigin.Begin);
        }

        // read a fixed length entry and split it into key and value
        private string[] ReadString_Extended(int fl)
        {
            // Reads fl characters, not bytes, through the reader's encoding. Every header field
            // has a fixed width in characters, and the trim below removes the padding.
            string txt = new string(fr.ReadChars(fl));
            // Splits on '=' and trims each part, so a padded "key = 42" entry becomes key and 42.
            // A value containing '=' is cut at that sign, because callers use only the second
            // part.
            return txt.Split(new char[] { '=' }).Select(x => x.Trim()).ToArray();
        }

        private string ReadString(int fl)
        {
            string[] s = ReadString_Extended(fl);
            // Unkeyed reads are lenient: without '=' they give an empty string, and the numeric
            // helpers below give 0, instead of throwing.
            if (s.Length > 1)
                return s[1];
            return "";
        }

        private int ReadInt32(int fl)
        {
            string[] s = ReadString_Extended(fl);
            if (s.Length > 1)
            {
                // int.Parse uses the current culture and throws FormatException on non-numeric
                // text.
                return int.Parse(s[1]);
            }
            return 0;
        }

        private long ReadInt64(int fl)
        {
            string[] s = ReadString_Extended(fl);
            if (s.Length > 1)
            {
                return long.Parse(s[1]);
            }
            return 0L;
        }

        private double ReadDouble(int fl)
        {
            string[] s = ReadString_Extended(fl);
            if (s.Length > 1)
            {
                // double.Parse uses the current culture, whereas ReadDecimal passes ci.
                return double.Parse(s[1]);
            }
            return 0;
        }

        // decimal values are stored with '.' as separator
        private decimal ReadDecimal(int fl)
        {
            string[] s = ReadString_Extended(fl);
            if (s.Length > 1)
            {
                return decimal.Parse(s[1], ci);
            }
            return decimal.Zero;
        }

        // read an entry and check its key
        private string ReadString(string key, int fl)
        {
            string[] values = ReadString_Extended(fl);
            // Keyed reads compare the key part, minus NameTag, with the expected key. A mismatch
            // or a missing '=' throws ExcFileIO, which catches a misaligned read early.
            if (values.Length > 1 && values[0].Replace(StrHeader.NameTag, "") == key)
                return values[1];
            throw new ExcFileIO("Error reading" + key);
        }

        private int ReadInt32(string key, int fl)
        {
            // Same key check as the keyed ReadString; the value then goes to int.Parse, which
            // throws FormatException for non-numeric text.
            string[] values = ReadString_Extended(fl);
            if (values.Length > 1 && values[0].Replace(StrHeader.NameTag, "") == key)
                return int.Parse(values[1]);
            throw new ExcFileIO("Error reading" + key);
        }

        private long ReadInt64(string key, int fl)
        {
            string[] values = ReadString_Extended(fl);
            if (values.Length > 1 && values[0].Replace(StrHeader.NameTag, "") == key)
                return long.Parse(values[1]);
            throw new ExcFileIO("Error reading" + key);
        }

        private double ReadDouble(string key, int fl)
        {
            string[] values = ReadString_Extended(fl);
            if (values.Length > 1 && values[0].Replace(StrHeader.NameTag, "") == key)
                return double.Parse(values[1]);
            throw new ExcFileIO("Error reading" + key);
        }

        // decimal values are stored with '.' as separator
        private decimal ReadDecimal(string key, int fl)
        {
            string[] values = ReadString_Extended(fl);
            if (values.Length > 1 && values[0].Replace(StrHeader.NameTag, "") == key)
                return decimal.Parse(values[1], ci);
            throw new ExcFileIO("Error reading" + key);
        }

        // reads a string of arbitrary length preceded by its length
        private string ReadCF()
        {
            // A keyed length entry gives the number of characters that follow.
            int len = ReadInt32(StrHeader.RecordingChannelCommentByteLength, 50);
            // Negative or too-large lengths throw ExcFileIO before any characters are read.
            CheckBlockSize(len);

            // The characters follow the length entry directly, without a key or padding.
            return new string(fr.ReadChars(len));
        }

        // check that a size read from the file fits into the remaining part of the file
        private void CheckBlockSize(long size)
        {
            // Rejects sizes below 0 or beyond the remaining bytes: a 10,000-byte file at position
            // 9,990 accepts up to 10 and throws for 16.
            if (size < 0 || size > fr.BaseStream.Length - fr.BaseStream.Position)
                throw new ExcFileIO("Error:DataRead:Incorrect block size" + size.ToString());
        }

        // read a block of raw data whose size is given in the file
        private byte[] ReadRawData(int size)
        {
            CheckBlockSize(size);
            // After the check, enough bytes remain in the file for ReadBytes to return the full
            // count.
            return fr.ReadBytes(size);
        }
    }
}
