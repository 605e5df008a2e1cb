/*
 * Holds analysis results in memory, keyed first by recording ID and then by channel ID, and writes
 * and reads the nested recording and channel data as XML. A caller must register a recording and
 * its channel IDs with AddRecording first. Every later add, set or get checks those IDs through
 * CheckRecordingAndChID or CheckRecordingID, and on an unknown ID it does nothing or returns an
 * empty list, null, -1 or a new default object instead of throwing. Per-channel data (Na peaks,
 * averages, QT intervals) sits in Channel objects inside a Recording, and per-recording data (2D
 * Na peaks, propagation paths) sits in Recording itself. List getters hand back the stored lists,
 * so a caller's edits change the stored results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.CardioTools;



namespace Branelor.CardioFileIO
{

    public class Results
    {
        /// <summary>
        /// Each value's RecordingID is set to its key in AddRecording, so the key and the ID
        /// written to XML agree.
        /// </summary>
        protected Dictionary<Int32, Recording> recordings = new Dictionary<int, Recording>();

        #region Constructor
        public Results()
        {
        }
        #endregion Constructor


        #region Public Methods

        /// <summary>
        /// Removes every recording, so all getters return their empty or null defaults until
        /// AddRecording is called again.
        /// </summary>
        public void Clear()
        {
            recordings.Clear();
        }

        /// <summary>
        /// Keeps the recording key but empties its channels, 2D peaks and paths, so channel-level
        /// calls fail the ID check afterwards; an unknown recordingID throws KeyNotFoundException
        /// from the dictionary indexer.
        /// </summary>
        public void Clear(Int32 recordingID)
        {
            recordings[recordingID].Clear();
        }

        /// <summary>
        /// Channels can only be registered here: if the recording already exists the call returns
        /// at once, even when chIDs holds new channel IDs.
        /// </summary>
        public void AddRecording(Int32 recordingID, List<Int32> chIDs)
        {
            if (recordings.ContainsKey(recordingID))
                return;

            // The recording is added before the channel loop, so a null chIDs throws inside the
            // foreach and leaves the recording registered with no channels.
            recordings.Add(recordingID, new Recording());
            recordings[recordingID].RecordingID = recordingID;

            foreach (Int32 chID in chIDs)
            {
                // Duplicate IDs in chIDs are skipped, so the list [1, 1, 2] gives two channels.
                if (recordings[recordingID].Channels.ContainsKey(chID))
                    continue;
                recordings[recordingID].Channels.Add(chID, new Channel());
                recordings[recordingID].Channels[chID].ChID = chID;
            }
        }

        public bool HasRecording(Int32 recordingID)
        {
            return recordings.ContainsKey(recordingID);
        }

        /// <summary>
        /// Returns a new list, so changing it does not add or remove recordings.
        /// </summary>
        public List<Int32> GetRecordingIDs()
        {
            List<Int32> recordingIDs = new List<Int32>();
            foreach (Int32 id in recordings.Keys)
            {
                recordingIDs.Add(id);
            }
            return recordingIDs;
        }

        /// <summary>
        /// An unknown recordingID gives an empty list, not null.
        /// </summary>
        public List<Int32> GetChIDs(Int32 recordingID)
        {
            List<Int32> chIDs = new List<Int32>();
            if (recordings.ContainsKey(recordingID))
            {
                foreach (Int32 chID in recordings[recordingID].Channels.Keys)
                {
                    chIDs.Add(chID);
                }
            }
            return chIDs;
        }


        public void AddNaPeak(Int32 recordingID, Int32 chID, NaPeak naPeak)
        {

            // Peaks for an unknown recording or channel are dropped without notice.
            if (CheckRecordingAndChID(recordingID, chID))
            {
                recordings[recordingID].Channels[chID].NaPeaks.Add(naPeak);
            }
        }

        /// <summary>
        /// Returns the stored list itself; for unknown IDs the fallback is a new empty list, and
        /// anything added to it is not kept.
        /// </summary>
        public List<NaPeak> GetNaPeaks(Int32 recordingID, Int32 chID)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                return recordings[recordingID].Channels[chID].NaPeaks;
            }
            return new List<NaPeak>();
        }


        /// <summary>
        /// Appends a placeholder Average whose Mean is null and returns its index, for example 2
        /// when the channel already had two averages; GetAverage does not return the placeholder
        /// until SetAverage fills it. Returns -1 for unknown IDs.
        /// </summary>
        public Int32 AddAverage(Int32 recordingID, Int32 chID)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                recordings[recordingID].Channels[chID].Averages.Add(new Average());
                return recordings[recordingID].Channels[chID].Averages.Count - 1;
            }
            return -1;
        }

        /// <summary>
        /// Replaces the whole object at index instead of editing it, and stores the mean and stdDev
        /// array references as given. An index at or past Count is ignored, while a negative index
        /// throws ArgumentOutOfRangeException from the List indexer.
        /// </summary>
        public void SetAverage(Int32 recordingID, Int32 chID, Int32 index, Int64 from, Int64 to, Int64[] mean, Int64[] stdDev, Int32 samples)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                if (index < recordings[recordingID].Channels[chID].Averages.Count)
                {
                    Average average = new Average();
                    average.From = from;
                    average.To = to;
                    average.Mean = mean;
                    average.StdDev = stdDev;
                    average.Samples = samples;

                    recordings[recordingID].Channels[chID].Averages[index] = average;
                }
            }
        }

        /// <summary>
        /// -1 marks unknown IDs, unlike 0, which is a known channel with no averages.
        /// </summary>
        public Int32 GetAverageCount(Int32 recordingID, Int32 chID)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                return recordings[recordingID].Channels[chID].Averages.Count;
            }
            return -1;
        }

        public Average GetAverage(Int32 recordingID, Int32 chID, Int32 index)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                // Returns null both for an index past the end and for a slot that AddAverage
                // reserved but SetAverage never filled.
                if ((index < recordings[recordingID].Channels[chID].Averages.Count) && (recordings[recordingID].Channels[chID].Averages[index].Mean != null))
                {
                    return recordings[recordingID].Channels[chID].Averages[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only at slot 0, with the same rule that a null Mean counts as unset.
        /// </summary>
        public Average GetAverage(Int32 recordingID, Int32 chID)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                if ((recordings[recordingID].Channels[chID].Averages.Count > 0) && (recordings[recordingID].Channels[chID].Averages[0].Mean != null))
                {
                    return recordings[recordingID].Channels[chID].Averages[0];
                }
            }
            return null;
        }



        /// <summary>
        /// Stored under qtInterval.Index, so an interval with an Index already present replaces the
        /// old one.
        /// </summary>
        public void SetQTFromAverage(Int32 recordingID, Int32 chID, QTIntervalAve qtInterval)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                recordings[recordingID].Channels[chID].QTIntervalsFromAverage[qtInterval.Index] = qtInterval;
            }
        }

        /// <summary>
        /// Values.Last() takes the last value in the dictionary's enumeration order, which is not
        /// necessarily the highest Index.
        /// </summary>
        public QTIntervalAve GetQTFromAverage(Int32 recordingID, Int32 chID)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                if (recordings[recordingID].Channels[chID].QTIntervalsFromAverage.Count > 0)
                {
                    return recordings[recordingID].Channels[chID].QTIntervalsFromAverage.Values.Last();
                }
            }
            return null;
        }

        /// <summary>
        /// Exact lookup by Index; null when the IDs or the index are unknown.
        /// </summary>
        public QTIntervalAve GetQTFromAverage(Int32 recordingID, Int32 chID, Int32 qtIndex)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                if (recordings[recordingID].Channels[chID].QTIntervalsFromAverage.ContainsKey(qtIndex))
                    return recordings[recordingID].Channels[chID].QTIntervalsFromAverage[qtIndex];
            }
            return null;
        }


        /// <summary>
        /// Works like SetQTFromAverage but fills the separate raw-data dictionary.
        /// </summary>
        public void SetQTFromRawData(Int32 recordingID, Int32 chID, QTIntervalRaw qtInterval)
        {
            
            if (CheckRecordingAndChID(recordingID, chID))
            {
                recordings[recordingID].Channels[chID].QTIntervalsFromRawData[qtInterval.Index] = qtInterval;
            }
        }

        /// <summary>
        /// Same Values.Last() rule as GetQTFromAverage, applied to the raw-data dictionary.
        /// </summary>
        public QTIntervalRaw GetQTFromRawData(Int32 recordingID, Int32 chID)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                if (recordings[recordingID].Channels[chID].QTIntervalsFromRawData.Count > 0)
                {
                    return recordings[recordingID].Channels[chID].QTIntervalsFromRawData.Values.Last();
                }
            }
            return null;
        }

        /// <summary>
        /// Exact Index lookup in the raw-data dictionary; null when absent.
        /// </summary>
        public QTIntervalRaw GetQTFromRawData(Int32 recordingID, Int32 chID, Int32 qtIndex)
        {
            if (CheckRecordingAndChID(recordingID, chID))
            {
                if (recordings[recordingID].Channels[chID].QTIntervalsFromRawData.ContainsKey(qtIndex))
                    return recordings[recordingID].Channels[chID].QTIntervalsFromRawData[qtIndex];
            }
            return null;
        }



        /// <summary>
        /// 2D peaks belong to the recording rather than to a channel, so only the recording ID is
        /// checked.
        /// </summary>
        public void AddNaPeak2D(Int32 recordingID, NaPeak2D naPeak2D)
        {
            if (CheckRecordingID(recordingID))
            {
                recordings[recordingID].NaPeaks2D.Add(naPeak2D);
            }
        }

        public List<NaPeak2D> GetNaPeaks2D(Int32 recordingID)
        {
            if (CheckRecordingID(recordingID))
            {
                return recordings[recordingID].NaPeaks2D;
            }
            return new List<NaPeak2D>();
        }

        /// <summary>
        /// Collects each distinct PaceMakerID in first-seen order, so peaks with IDs 3, 1, 3, 2
        /// give [3, 1, 2]; List.Contains makes this quadratic in the number of peaks.
        /// </summary>
        public List<Int32> GetPaceMakerIDs(Int32 recordingID)
        {
            if (CheckRecordingID(recordingID))
            {
                List<Int32> paceMakerIDs = new List<Int32>();

                foreach (NaPeak2D naPeak2D in recordings[recordingID].NaPeaks2D)
                {
                    if (!paceMakerIDs.Contains(naPeak2D.PaceMakerID))
                        paceMakerIDs.Add(naPeak2D.PaceMakerID);
                }
                return paceMakerIDs;
            }
            return new List<Int32>();
        }


        /// <summary>
        /// Builds a new list of the peaks with the given PaceMakerID, in stored order; an unknown
        /// recording or pacemaker gives an empty list.
        /// </summary>
        public List<NaPeak2D> GetNaPeaks2D(Int32 recordingID, Int32 paceMakerID)
        {
            if (CheckRecordingID(recordingID))
            {


                List<NaPeak2D> naPeaks2Ds = new List<NaPeak2D>();

                Int32 i = 0;
                while (i < recordings[recordingID].NaPeaks2D.Count)
                {
                    Int32 actualPaceMakerDI = recordings[recordingID].NaPeaks2D[i].PaceMakerID;

                    if (actualPaceMakerDI == paceMakerID)
                        naPeaks2Ds.Add(recordings[recordingID].NaPeaks2D[i]);
                    i++;
                }
                return naPeaks2Ds;
            }
            return new List<NaPeak2D>();
        }

        /// <summary>
        /// Returns the first peak whose TimeStamp matches exactly. When none matches, or the
        /// recording is unknown, it returns the freshly constructed NaPeak2D, so the result is
        /// never null and a caller cannot use null to detect a miss.
        /// </summary>
        public NaPeak2D GetNaPeak2D(Int32 recordingID, Int64 timeStamp)
        {
            NaPeak2D naPeak2D = new NaPeak2D();
            if (CheckRecordingID(recordingID))
            {
                foreach (NaPeak2D item in recordings[recordingID].NaPeaks2D)
                {
                    if (item.TimeStamp == timeStamp)
                    {
                        naPeak2D = item;
                        break;
                    }
                }

                return naPeak2D;
            }
            return naPeak2D;
        }


        /// <summary>
        /// Paths for an unknown recording are dropped without notice.
        /// </summary>
        public void AddPropagationPath(Int32 recordingID, PropagationPath path)
        {
            if (CheckRecordingID(recordingID))
            {
                recordings[recordingID].PropagationPaths.Add(path);
            }
        }

        /// <summary>
        /// Returns the stored list, or a new empty list for an unknown recording.
        /// </summary>
        public List<PropagationPath> GetPropagationPath(Int32 recordingID)
        {
            if (CheckRecordingID(recordingID))
            {
                return recordings[recordingID].PropagationPaths;
            }
            return new List<PropagationPath>();
        }


        #endregion Public Methods


        #region Private Methods
        /// <summary>
        /// True only when the recording exists and has this channel registered; the public
        /// channel-level methods rely on it to avoid KeyNotFoundException.
        /// </summary>
        private Boolean CheckRecordingAndChID(Int32 recordingID, Int32 chID)
        {
            if (recordings.ContainsKey(recordingID))
            {
                if (recordings[recordingID].Channels.ContainsKey(chID))
                {
                    return true;
                }
            }
            return false;
        }

        private Boolean CheckRecordingID(Int32 recordingID)
        {
            if (recordings.ContainsKey(recordingID))
            {
                return true;
            }
            return false;
        }
        #endregion Private Methods


        #region SubClasses
        /// <summary>
        /// One recording's channels by channel ID, its 2D Na peaks and its propagation paths, plus
        /// the XML form of the channels and 2D peaks.
        /// </summary>
        protected class Recording
        {
            private const String XML_TAG_NAME = "Recording";

            private Int32 recordingID;

            private Dictionary<Int32, Channel> channels;

            private List<NaPeak2D> naPeaks2D;

            private List<PropagationPath> propagationPaths;

            #region Properties
            public Int32 RecordingID
            {
                get { return recordingID; }
                set { recordingID = value; }
            }

            public Dictionary<Int32, Channel> Channels
            {
                get { return channels; }
                private set { channels = value; }
            }

            public List<NaPeak2D> NaPeaks2D
            {
                get { return naPeaks2D; }
                private set { naPeaks2D = value; }
            }

            public List<PropagationPath> PropagationPaths
            {
                get { return propagationPaths; }
                private set { propagationPaths = value; }
            }
            #endregion Properties



            /// <summary>
            /// The collections are created once here and their setters are private, so Clear
            /// empties them in place and lists already handed out by Results are emptied as well.
            /// </summary>
            public Recording()
            {
                Channels = new Dictionary<Int32, Channel>();
                NaPeaks2D = new List<NaPeak2D>();
                PropagationPaths = new List<PropagationPath>();
            }

            public void Clear()
            {
                Channels.Clear();
                NaPeaks2D.Clear();
                PropagationPaths.Clear();
            }

            #region IO
            /// <summary>
            /// Writes a Recording element holding id, a channels element and a naPeaks2D element;
            /// each container carries a count attribute that Read uses to know how many children to
            /// parse.
            /// </summary>
            public void Write(XmlWriter writer)
            {
                writer.WriteStartElement(XML_TAG_NAME);

                writer.WriteElementString("id", RecordingID.ToString());

                writer.WriteStartElement("channels");
                writer.WriteAttributeString("count", Channels.Count.ToString());
                foreach (Int32 chID in Channels.Keys)
                {
                    Channels[chID].Write(writer);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("naPeaks2D");
                writer.WriteAttributeString("count", NaPeaks2D.Count.ToString());
                foreach (NaPeak2D np2D in NaPeaks2D)
                {
                    np2D.Write(writer);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            /// <summary>
            /// The reader must sit just before the Recording start tag: the first Read moves onto
            /// it, and any other element name throws FieldAccessException with the Tags message.
            /// </summary>
            public void Read(XmlReader reader)
            {
                reader.Read();
                reader.IsStartElement();
                if (XML_TAG_NAME != reader.Name)
                    throw new FieldAccessException(Tags.Error_wrong_Tag);

                // Loops until the matching Recording end tag. Child readers move the reader
                // themselves, so this loop only reacts to the container elements it knows.
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                    {
                        if (reader.Name == XML_TAG_NAME)
                            break;
                    }

                    else
                    {
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            // An empty container such as the one written for zero channels is
                            // self-closing, so it is skipped; its count is 0 and nothing would be
                            // read anyway.
                            if (reader.IsEmptyElement)
                                continue;

                            if ("id" == reader.Name)
                            {
                                // ReadString returns the element's text content, which Int32.Parse
                                // turns into the ID; non-numeric text throws FormatException.
                                RecordingID = Int32.Parse(reader.ReadString());
                                continue;
                            }

                            if ("channels" == reader.Name)
                            {
                                // Reads exactly count channels through Channel.Read; they are
                                // added to any channels already present, and a repeated ChID
                                // throws ArgumentException from Dictionary.Add.
                                Int32 count = Int32.Parse(reader.GetAttribute("count"));
                                for (Int32 i = 0; i < count; i++)
                                {
                                    Channel chn = new Channel();
                                    chn.Read(reader);
                                    Channels.Add(chn.ChID, chn);
                                }
                                continue;
                            }

                            if ("naPeaks2D" == reader.Name)
                            {
                                // Reads count 2D peaks and appends them to the existing list.
                                Int32 count = Int32.Parse(reader.GetAttribute("count"));
                                for (Int32 i = 0; i < count; i++)
                                {
                                    NaPeak2D np2D = new NaPeak2D();
                                    np2D.Read(reader);
                                    NaPeaks2D.Add(np2D);
                                }
                                continue;
                            }
                        }
                    }
                }
            }
            #endregion IO
        }

        /// <summary>
        /// One channel's Na peaks, averages and two QT interval maps keyed by interval Index, with
        /// a versioned XML form.
        /// </summary>
        protected class Channel
        {
            /// <summary>
            /// Written as the version attribute; Read treats a missing attribute as version 1.
            /// </summary>
            private const Int32 XML_VERSION = 2;
            private const String XML_TAG_NAME = "Channel";

            private Int32 chID;

            private List<NaPeak> naPeaks;

            private List<Average> averages;

            private Dictionary<Int32, QTIntervalAve> qtIntervalsFromAverage;

            private Dictionary<Int32, QTIntervalRaw> qtIntervalsFromRawData;

            #region Properties
            public Int32 ChID
            {
                get { return chID; }
                set { chID = value; }
            }

            public List<NaPeak> NaPeaks
            {
                get { return naPeaks; }
                set { naPeaks = value; }
            }

            public List<Average> Averages
            {
                get { return averages; }
                set { averages = value; }
            }

            public Dictionary<Int32, QTIntervalAve> QTIntervalsFromAverage
            {
                get { return qtIntervalsFromAverage; }
                set { qtIntervalsFromAverage = value; }
            }

            public Dictionary<Int32, QTIntervalRaw> QTIntervalsFromRawData
            {
                get { return qtIntervalsFromRawData; }
                set { qtIntervalsFromRawData = value; }
            }
            #endregion Properties


            public Channel()
            {
                Averages = new List<Average>();
                NaPeaks = new List<NaPeak>();
                QTIntervalsFromAverage = new Dictionary<Int32, QTIntervalAve>();
                QTIntervalsFromRawData = new Dictionary<Int32, QTIntervalRaw>();
            }


            #region IO

            /// <summary>
            /// Writes a Channel element with a version attribute, an id, and naPeaks,
            /// qtIntervalsFromAverage and qtIntervalsFromRawData containers, each with a count
            /// attribute.
            /// </summary>
            public void Write(XmlWriter writer)
            {
                writer.WriteStartElement(XML_TAG_NAME);
                writer.WriteAttributeString("version", XML_VERSION.ToString());

                writer.WriteElementString("id", ChID.ToString());

                writer.WriteStartElement("naPeaks");
                writer.WriteAttributeString("count", NaPeaks.Count.ToString());
                foreach (NaPeak naPeak in NaPeaks)
                {
                    naPeak.Write(writer);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("qtIntervalsFromAverage");
                writer.WriteAttributeString("count", QTIntervalsFromAverage.Count.ToString());
                foreach (QTIntervalAve qtInterval in QTIntervalsFromAverage.Values)
                {
                    qtInterval.Write(writer);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("qtIntervalsFromRawData");
                writer.WriteAttributeString("count", QTIntervalsFromRawData.Count.ToString());
                foreach (QTIntervalRaw qtInterval in QTIntervalsFromRawData.Values)
                {
                    qtInterval.Write(writer);
                }
                writer.WriteEndElement();




                writer.WriteEndElement();
            }

            /// <summary>
            /// Clears the peaks and both QT maps before parsing, so reading into a used Channel
            /// replaces them; like Recording.Read, it expects the reader just before its start tag.
            /// </summary>
            public void Read(XmlReader reader)
            {
                reader.Read();
                reader.IsStartElement();
                if (XML_TAG_NAME != reader.Name)
                    throw new FieldAccessException(Tags.Error_wrong_Tag);


                NaPeaks.Clear();
                QTIntervalsFromAverage.Clear();
                QTIntervalsFromRawData.Clear();

                // Version 1 files stored their QT intervals in a single qtIntervals element, and
                // version 2 splits them into from-average and from-raw-data elements.
                Int32 version = 1;
                if (reader.GetAttribute("version") != null)
                {
                    version = Int32.Parse(reader.GetAttribute("version"));
                }

                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                    {
                        if (reader.Name == XML_TAG_NAME)
                            break;
                    }

                    else
                    {
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            if (reader.IsEmptyElement)
                                continue;

                            if ("id" == reader.Name)
                            {
                                ChID = Int32.Parse(reader.ReadString());
                                continue;
                            }

                            // Reads count peaks, each of which advances the reader past its own
                            // XML.
                            if ("naPeaks" == reader.Name)
                            {
                                Int32 count = Int32.Parse(reader.GetAttribute("count"));
                                for (Int32 i = 0; i < count; i++)
                                {
                                    NaPeak naPeak = new NaPeak(-9);
                                    naPeak.Read(reader);
                                    NaPeaks.Add(naPeak);
                                }
                                continue;
                            }

                            // Intervals from a version 1 file are loaded into
                            // QTIntervalsFromAverage.
                            if ("qtIntervals" == reader.Name && version == 1)
                            {
                                Int32 count = Int32.Parse(reader.GetAttribute("count"));
                                for (Int32 i = 0; i < count; i++)
                                {
                                    QTIntervalAve queue = new QTIntervalAve(-9);
                                    queue.Read(reader);
                                    // Dictionary.Add throws ArgumentException when two intervals
                                    // in the file share an Index.
                                    QTIntervalsFromAverage.Add(queue.Index, queue);
                                }
                                continue;
                            }

                            if ("qtIntervalsFromAverage" == reader.Name && version > 1)
                            {
                                Int32 count = Int32.Parse(reader.GetAttribute("count"));
                                for (Int32 i = 0; i < count; i++)
                                {
                                    QTIntervalAve queue = new QTIntervalAve(-9);
                                    queue.Read(reader);
                                    QTIntervalsFromAverage.Add(queue.Index, queue);
                                }
                                continue;
                            }


                            // Raw-data intervals exist only from version 2 on, so version 1 files
                            // leave this map empty.
                            if ("qtIntervalsFromRawData" == reader.Name && version > 1)
                            {
                                Int32 count = Int32.Parse(reader.GetAttribute("count"));
                                for (Int32 i = 0; i < count; i++)
                                {
                                    QTIntervalRaw queue = new QTIntervalRaw();
                                    queue.Read(reader);
                                    QTIntervalsFromRawData.Add(queue.Index, queue);
                                }
                                continue;
                            }

                        }
                    }
                }
            }

            #endregion IO

        }


        #region Average
        /// <summary>
        /// One average with From and To bounds, per-point Mean and StdDev arrays and a sample
        /// count; a null Mean is how Results tells an unset slot from a filled one.
        /// </summary>
        public class Average
        {
            private Int64 from;

            private Int64 to;

            private Int64[] mean;

            private Int64[] stdDev;

            private Int32 samples;

            public Int64 From
            {
                get { return from; }
                set { from = value; }
            }

            public Int64 To
            {
                get { return to; }
                set { to = value; }
            }

            public Int64[] Mean
            {
                get { return mean; }
                set { mean = value; }
            }

            public Int64[] StdDev
            {
                get { return stdDev; }
                set { stdDev = value; }
            }

            public Int32 Samples
            {
                get { return samples; }
                set { samples = value; }
            }

            /// <summary>
            /// -1 bounds, null arrays and zero samples mark an average that SetAverage has not yet
            /// filled.
            /// </summary>
            public Average()
            {
                From = -1;
                To = -1;
                Mean = null;
                StdDev = null;
                Samples = 0;
            }
        }
        #endregion 

        #endregion SubClasses
    }

    /// <summary>
    /// Texts of the results file errors.
    /// </summary>
    internal static class Tags
    {
        /// <summary>
        /// Message passed to FieldAccessException when Recording.Read or Channel.Read finds an
        /// unexpected element name.
        /// </summary>
        public const string Error_wrong_Tag = "Error: wrong XML tag in results file";
    }
}
