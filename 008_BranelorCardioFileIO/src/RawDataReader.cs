/*
 * Reads a recording file whose header and segment fields are fixed-width text blocks of the form
 * key=value, and whose samples are binary 16-bit values. FileOpen parses the file header, then
 * follows each recording header's NextRecPos link to collect the recordings into RecordingHdr.
 * JumpToData moves the stream to a recording's first segment. After that, ReadNextDataSegment, its
 * channel-filtering overload and ReadPreviousDataSegment walk the segments using the position
 * links held in the m_*Pos fields. GetFileInfo and FileGUID borrow m_reader for another file and
 * put the previous reader back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Branelor.DataStream;
using Branelor.RawDataFileIO;

namespace Branelor.CardioFileIO
{
    public class RawDataReader : RawDataIO
    {
        private BinaryReader                          m_reader;
        /// <summary>
        /// Recording headers in the order the NextRecPos chain visits them. The segment readers
        /// index this list by recording ID, so they expect each ID to equal its list position.
        /// </summary>
        private List<RawDataRecordingHdr>             m_hdr        = new List<RawDataRecordingHdr>();
        /// <summary>
        /// Stays -1 until JumpToData finds a recording; segment reads use it to look up channel
        /// ticks.
        /// </summary>
        private int                                   m_curRecID   = -1;
        /// <summary>
        /// Links taken from the most recently read segment header, with -1 marking the end of a
        /// chain. m_nextChPos starts at -1, so ReadNextDataSegment returns null until JumpToData
        /// sets it.
        /// </summary>
        private long                                  m_predSegPos = -1;
        private long                                  m_nextSegPos = -1;            
        private long                                  m_nextChPos  = -1;
        private long                                  m_curChPos   = -1;
        private RawDataFileHdr                        m_File;
        private bool                                  m_fileOpen;
        
        public RawDataFileHdr FileHdr
        {
            get { return m_File; }
        }

        public List<RawDataRecordingHdr> RecordingHdr
        {
            get { return m_hdr; }
        }

        public bool IsFileOpen
        {
            get { return m_fileOpen; }
        }

        public RawDataReader()
        {
            
        }

        /// <summary>
        /// Closes any previously open reader before opening the new file. If any header fails to
        /// parse, the new reader is closed, the exception is rethrown and IsFileOpen stays false.
        /// </summary>
        public void FileOpen(string fileName)
        {
            m_hdr.Clear();
            if (m_reader != null)
            {
                m_reader.Close();
                m_fileOpen = false;
            }
            m_reader = new BinaryReader(File.OpenRead(fileName));
            try
            {
                // The file header must be read first: it sets m_File, and ReadRecordingProperty
                // checks FileHdr.FileVersion to decide whether to read the sync-out fields.
                m_File = ReadFileProperty();
                if (m_File.DataPos != -1)
                {
                    // Remembers every recording position already read, so a NextRecPos that points
                    // back into the chain raises an error instead of looping forever.
                    HashSet<long> visitedRecPos = new HashSet<long>();
                    visitedRecPos.Add(m_File.DataPos);
                    m_hdr.Add(ReadRecordingProperty(m_File.DataPos));
                    while (m_hdr[m_hdr.Count - 1].NextRecPos != -1)
                    {
                        if (!visitedRecPos.Add(m_hdr[m_hdr.Count - 1].NextRecPos))
                        {
                            throw new InvalidDataException("Recording chain refers back to an earlier recording.");
                        }
                        m_hdr.Add(ReadRecordingProperty(m_hdr[m_hdr.Count - 1].NextRecPos));
                    }
                }
            }
            catch
            {
                m_reader.Close();
                throw;
            }

            m_fileOpen = true;
        }

        /// <summary>
        /// Returns the first two fields only when their keys, with '#' removed, are FIVersion and
        /// GUID. Otherwise it returns "" or -1 for the mismatched field. A missing file gives ("",
        /// -1).
        /// </summary>
        public InfoFile GetFileInfo(string fileName)
        {
            if (File.Exists(fileName))
            {
                BinaryReader previousReader = m_reader;
                try
                {
                    // Assigning the new reader to m_reader makes the shared Read helpers use it;
                    // the finally block puts the caller's reader back even if parsing throws.
                    using (BinaryReader reader = m_reader = new BinaryReader(File.OpenRead(fileName)))
                    {
                        string version = ReadValueString("FIVersion" , 50);
                        int    guid    = ReadValueInt("GUID"      , 50);
                        // Strips '#' and the trailing spaces and line breaks left over from the
                        // fixed-width field.
                        return new InfoFile(version.Replace("#", "").TrimEnd(' ', '\r', '\n'), guid);
                    }
                }
                finally
                {
                    m_reader = previousReader;
                }
            }

            return new InfoFile("", -1);
        }

        /// <summary>
        /// Clears the file header and the open flag. RecordingHdr keeps its entries until the next
        /// FileOpen clears them.
        /// </summary>
        public void FileClose()
        {
            m_File  = null;
            m_fileOpen     = false;
            m_reader.Close();
        }

        /// <summary>
        /// Parses the whole file header of another file just to get its Guid. The Guid field is
        /// only read when FileVersion is 2 or higher. A missing file gives a zero Guid.
        /// </summary>
        public Guid FileGUID(string fileName)
        {
            if (File.Exists(fileName))
            { 
                BinaryReader previousReader = m_reader;
                try
                {
                    using (BinaryReader reader = m_reader = new BinaryReader(File.OpenRead(fileName)))
                    {
                        return ReadFileProperty().Guid;
                    }
                }
                finally
                {
                    m_reader = previousReader;
                }
            }

            return new Guid("00000000-0000-0000-0000-000000000000");
        }

        /// <summary>
        /// Searches the recordings in chain order. Setting m_nextChPos to FirstSegPos takes it off
        /// -1, which lets ReadNextDataSegment read again. Returns false and leaves the position
        /// unchanged when no recording has the ID.
        /// </summary>
        public bool JumpToData(int recordingID)
        {
            foreach (RawDataRecordingHdr recHdr in m_hdr)
            {
                if (recHdr.RecordingID == recordingID)
                {
                    m_curRecID = recHdr.RecordingID;
                    m_nextChPos = recHdr.FirstSegPos;
                    m_reader.BaseStream.Seek(recHdr.FirstSegPos, SeekOrigin.Begin);
                    return true;
                }
                
            }
            return false;
        }

        /// <summary>
        /// A segment's end time is TimeStamp plus sample count times the channel Tick. For example,
        /// TimeStamp 1000 with 500 samples and Tick 20 gives 11000.
        /// </summary>
        public bool JumpToData(int recordingID, long timeStamp)
        {
            if (JumpToData(recordingID))
            {
                RawDataSegment read = ReadNextDataSegment();
                if (read != null)
                {
                    int chID = read.ChID;
                    long endTime = read.TimeStamp + (read.Data.Length * ((InfoBaseAnalog)m_hdr[recordingID].Channels[chID]).Tick);
                    // When the target falls inside the first segment, the method jumps back to the
                    // recording start, so the next read returns that first segment again.
                    if (timeStamp < endTime)
                    {
                        return JumpToData(recordingID);
                    }
                    read = ReadNextDataSegment(chID);
                    if (read == null)
                    {
                        return false;
                    }
                    endTime = read.TimeStamp + (read.Data.Length * ((InfoBaseAnalog)m_hdr[recordingID].Channels[chID]).Tick);
                    // Moves forward through segments of the first segment's channel until one ends
                    // at or after timeStamp. Running off the end of the channel chain returns
                    // false.
                    while (timeStamp > endTime)
                    {
                        read = ReadNextDataSegment(chID);
                        if (read == null)
                        {
                            return false;
                        }
                        endTime = read.TimeStamp + (read.Data.Length * ((InfoBaseAnalog)m_hdr[recordingID].Channels[chID]).Tick);
                    }
                    // Re-reads the segment at the predecessor link of the last segment found,
                    // which leaves the stream and the link fields at that position.
                    ReadPreviousDataSegment();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The while acts as an if: it reads at most one segment, straight from the current stream
        /// position. Field order is channel, four links, timestamp, sample count, then data. It
        /// returns null once the previous segment reported no next-channel link.
        /// </summary>
        public RawDataSegment ReadNextDataSegment()
        {
            while (m_nextChPos != -1)
            {
                RawDataSegment read = new RawDataSegment();
                read.RecordingID = m_curRecID;
                read.ChID        = ReadInt(50);
                read.Tick        = ((InfoBaseAnalog)m_hdr[m_curRecID].Channels[read.ChID]).Tick;
                m_predSegPos     = ReadInt64(50);
                m_nextSegPos     = ReadInt64(50);
                m_nextChPos      = ReadInt64(50);
                m_curChPos       = ReadInt64(50);
                read.TimeStamp   = ReadInt64(50);
                int length = ReadInt(50);
                read.Data        = ReadSegmentData(length);
                return read;
            }
            return null;
        }

        /// <summary>
        /// Reads segment headers, seeking along the next-channel link past segments of other
        /// channels. It returns null when the chain ends before a segment of chID appears.
        /// </summary>
        public RawDataSegment ReadNextDataSegment(int chID)
        {
            while (m_nextChPos != -1)
            {
                RawDataSegment read = new RawDataSegment();
                read.RecordingID = m_curRecID;
                while (true)
                {
                    read.ChID    = ReadInt(50);
                    m_predSegPos = ReadInt64(50);
                    m_nextSegPos = ReadInt64(50);
                    m_nextChPos  = ReadInt64(50);
                    m_curChPos   = ReadInt64(50);
                    if (m_nextChPos == -1 && read.ChID != chID)
                    {
                        return null;
                    }
                    if (read.ChID != chID && m_nextChPos != -1)
                    {
                        m_reader.BaseStream.Seek(m_nextChPos, SeekOrigin.Begin);
                    }
                    if (read.ChID == chID)
                    {
                        break;
                    }
                }
                read.TimeStamp = ReadInt64(50);
                read.Tick      = ((InfoBaseAnalog)m_hdr[m_curRecID].Channels[read.ChID]).Tick;
                int length     = ReadInt(50);
                read.Data     = ReadSegmentData(length);
                // After reading the data, jumps to the stored m_curChPos link, if there is one, so
                // the next call starts from there rather than from the end of this segment's data.
                if (m_curChPos != -1)
                {
                    m_reader.BaseStream.Seek(m_curChPos, SeekOrigin.Begin);
                }
                return read;
            }
            return null;
        }

        /// <summary>
        /// Seeks to the predecessor link stored by the last segment read and reads that segment in
        /// full. Returns null when that link is -1.
        /// </summary>
        public RawDataSegment ReadPreviousDataSegment()
        {
            while (m_predSegPos != -1)
            {
                RawDataSegment read = new RawDataSegment();
                long seek = m_reader.BaseStream.Seek(m_predSegPos, SeekOrigin.Begin);
                read.RecordingID = m_curRecID;
                read.ChID        = ReadInt(50);
                m_predSegPos     = ReadInt64(50);
                m_nextSegPos     = ReadInt64(50);
                m_nextChPos      = ReadInt64(50);
                m_curChPos       = ReadInt64(50);
                read.TimeStamp   = ReadInt64(50);
                read.Tick        = ((InfoBaseAnalog)m_hdr[m_curRecID].Channels[read.ChID]).Tick;
          
                int length = ReadInt(50);
                read.Data = ReadSegmentData(length);
                return read;
            }
            return null;
        }

        /// <summary>
        /// Reads the file header fields in fixed order. Experiment and Layout must name enum
        /// members, or Enum.Parse throws. The field between Layout and DateTicks is read only to
        /// skip past it.
        /// </summary>
        private RawDataFileHdr ReadFileProperty()
        {
            RawDataFileHdr hdr = new RawDataFileHdr();
            hdr.Magic       = ReadValueString(50);
            hdr.FileVersion = ReadInt(50);
            hdr.DataPos      = ReadInt64(50);
            string experiment = ReadValueString(50);
            hdr.Experiment   = (enExperiment)(Enum.Parse(typeof(enExperiment), experiment));
            string layout = ReadValueString(50);
            hdr.Layout       = (enLayout)(Enum.Parse(typeof(enLayout), layout));
            ReadValueString(50);
            hdr.DateTicks    = ReadInt64(50);
            hdr.FileType     = ReadValueString(50);
            hdr.ProgramVersion = ReadValueString(50);
            if (hdr.FileVersion >= 2)
            {
                hdr.Guid         = new Guid(ReadValueString(50));
            }
            hdr.Comment      = ReadValueString(fieldCommentSize);
            hdr.CheckSum     = ReadInt64(50);

            return hdr;
        }

        /// <summary>
        /// Reads one recording header at pos. The stimulation parameters are present only when the
        /// parsed Stimulate flag is set, and the sync-out pair only for file version 3 or higher.
        /// </summary>
        private RawDataRecordingHdr ReadRecordingProperty(Int64 pos)
        {
            m_reader.BaseStream.Seek(pos, SeekOrigin.Begin);

            RawDataRecordingHdr hdr = new RawDataRecordingHdr();
            hdr.RecordingID     = ReadInt(50);

            hdr.FirstSegPos     = ReadInt64(50);
            hdr.LastSegPos      = ReadInt64(50);
            hdr.NextRecPos      = ReadInt64(50);
            hdr.RecordingTypeAS = ReadValueString(50);
            hdr.TimeStampAS     = ReadValueString(50);
            hdr.DurationAS      = ReadValueString(50);
            hdr.DoseAS          = ReadValueString(50);
            hdr.Label           = ReadValueString(50);
            hdr.Comment         = ReadValueString(fieldCommentSize);
            
            hdr.Stimulate = new PropertyStimulateExtSTG();

            hdr.Stimulate.StimulateAS = ReadValueString(50);

            if (hdr.Stimulate.Stimulate)
            {
                hdr.Stimulate.StgModeAS                 = ReadValueString(50);
                hdr.Stimulate.FirstPhaseAmplitudeAS     = ReadValueString(50);
                hdr.Stimulate.FirstPhaseDurationAS      = ReadValueString(50);
                hdr.Stimulate.SecondPhaseAmplitudeAS    = ReadValueString(50);
                hdr.Stimulate.SecondPhaseDurationAS     = ReadValueString(50);
                hdr.Stimulate.InterPulseIntervalAS      = ReadValueString(50);

				if (FileHdr.FileVersion >= 3)
				{
                    hdr.Stimulate.SyncOutAS             = ReadValueString(50);
                    hdr.Stimulate.SyncOutExtensionAS    = ReadValueString(50);
                }
            }

            // A count of zero or less leaves the recording without channels. Each channel's unit
            // is fixed at 1e-9 V, and it is added under its own ID.
            int channelCount = ReadInt(50);

            for (int i = 0; i < channelCount; i++)
            {
                InfoChannel ch = new InfoChannel();
                ch.ID                          = ReadInt(50);
                ch.ADZero                      = ReadInt(50);
                ch.ConversionFactor            = CaldaNor.Convert.Voltage(ReadValueString(50), -9);
                ch.Tick                        = CaldaNor.Convert.Time(ReadValueString(50));
                ch.Unit.Exponent = -9;//Voltage always 1e-9V
                ch.Unit.Type                   = enUnit.Voltage;
                hdr.Channels.Add(ch.ID, ch);
            }
            return hdr;
        }

        /// <summary>
        /// Rejects a negative count or one needing more bytes than remain, before allocating. For
        /// example, 1001 bytes left allows at most 500 samples.
        /// </summary>
        private ushort[] ReadSegmentData(int length)
        {
            long remaining = m_reader.BaseStream.Length - m_reader.BaseStream.Position;
            if (length < 0 || length > remaining / sizeof(ushort))
            {
                throw new InvalidDataException("Segment length exceeds the remaining file size.");
            }
            ushort[] data = new ushort[length];
            for (int i = 0; i < length; i++)
            {
                data[i] = m_reader.ReadUInt16();
            }
            return data;
        }

        /// <summary>
        /// Trims the field and returns only the text between the first and second '='. For example,
        /// "Label=a=b" gives "a", and a field with no '=' gives "".
        /// </summary>
        private string ReadValueString(int valueLength)
        {
            string text = new string(m_reader.ReadChars(valueLength));
            string[] splitString = text.Trim().Split('=');
            if (splitString.Length > 1)
            {
                return splitString[1];
            }
            return "";
        }

        /// <summary>
        /// Checks the key, ignoring '#', but does not trim the value, so any padding stays in the
        /// returned string.
        /// </summary>
        private string ReadValueString(string key, int valueLength)
        {
            string[] pair = ReadKeyValue(valueLength);
            if (pair.Length > 1)
            {
                if (pair[0].Replace("#", "") == key)
                {
                    return pair[1];
                }
            }
            return "";
        }

        /// <summary>
        /// Returns -1 when the field has no '=' or the key does not match; a value that is not an
        /// integer makes int.Parse throw.
        /// </summary>
        private int ReadValueInt(string key, int valueLength)
        {
            string[] pair = ReadKeyValue(valueLength);
            if (pair.Length > 1)
            {
                if (pair[0].Replace("#", "") == key)
                {
                    return int.Parse(pair[1]);
                }
            }
            return -1;
        }

        private string[] ReadKeyValue(int valueLength)
        {
            string text = new string(m_reader.ReadChars(valueLength));
            return text.Split('=');
        }

        /// <summary>
        /// A field with no '=' reads as 0, so a missing link here is 0 rather than the -1 end
        /// marker.
        /// </summary>
        private int ReadInt(int valueLength)
        {
            string text = new string(m_reader.ReadChars(valueLength));
            string[] splitString = text.Split('=');
            if (splitString.Length > 1)
            {
                return int.Parse(splitString[1]);
            }
            return 0;
        }

        private Int64 ReadInt64(int valueLength)
        {
            string text = new string(m_reader.ReadChars(valueLength));
            string[] splitString = text.Split('=');
            if (splitString.Length > 1)
            {
                return Int64.Parse(splitString[1]);
            }
            return 0;
        }

        /// <summary>
        /// double.Parse here follows the current culture's decimal separator.
        /// </summary>
        private double ReadDouble(int valueLength)
        {
            string text = new string(m_reader.ReadChars(valueLength));
            string[] splitString = text.Split('=');
            if (splitString.Length > 1)
            {
                return double.Parse(splitString[1]);
            }
            return 0;
        }
    }
}
