/*
 * Reads channel averages back from an averaged raw data file through a RawDataFileIO Reader.
 * OpenFile creates a new Reader and opens the file. The header properties then return that
 * reader's data, or null while no file is open. GetAverages walks every average-type segment
 * stream of one recording and collects the channel's averages into Results.Average objects.
 * CloseFile closes the reader.
 */
using System;
using System.Collections.Generic;

/// Own assemblies
using Branelor.RawDataFileIO;

namespace Branelor.CardioFileIO
{
    public class AverageReader
    {
        /// <summary>
        /// Reader for raw data files
        /// </summary>
        private Branelor.RawDataFileIO.Reader myRawReader = new Reader();

        /// <summary>
        /// Null while no file is open, so callers can check it instead of IsFileOpen; RecordingHdr
        /// and RecordingIDs follow the same rule.
        /// </summary>
        public FileHeader FileHdr
        {
            get
            {
                if (myRawReader.IsFileOpen)
                {
                    return myRawReader.FileHdr;
                }
                else
                {
                    return null;
                }
            }

        }

        public Dictionary<int, RecordingHeader> RecordingHdr
        {
            get
            {
                if (myRawReader.IsFileOpen)
                {
                    return myRawReader.RecordingHdr;
                }
                else
                {
                    return null;
                }
            }
        }

        public List<int> RecordingIDs
        {
            get
            {
                if (myRawReader.IsFileOpen)
                {
                    return myRawReader.Recordings;
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsFileOpen
        {
            get
            {
                return myRawReader.IsFileOpen;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AverageReader()
        {
        }

        public bool OpenFile(string fileName)
        {
            // A fresh Reader per file drops any state from the previous file. The result is true
            // whenever FileOpen returns.
            myRawReader = new Reader();
            myRawReader.FileOpen(fileName);
            return true;
        }

        public void CloseFile()
        {
            myRawReader.FileClose();
        }

        /// <summary>
        /// Needs an open file, because RecordingHdr is read directly. An unknown recordingID yields
        /// an empty list. Averages from several average streams are appended in stream order into
        /// one list.
        /// </summary>
        public List<Branelor.CardioFileIO.Results.Average> GetAverages(int recordingID, int chID)
        {
            int channelID = chID;

            List<Branelor.CardioFileIO.Results.Average> result = new List<Results.Average>();

            if (myRawReader.RecordingHdr.ContainsKey(recordingID))
            {
                foreach (Guid segStreamID in myRawReader.RecordingHdr[recordingID].SegmentStreams.Keys)
                {
                    if (myRawReader.RecordingHdr[recordingID].SegmentStreams[segStreamID].DataSubType == DataStream.enSegmentSubType.Average)
                    {
                        // Streams in which the reader cannot be positioned on this channel are
                        // skipped.
                        if (myRawReader.SetReaderPosition(recordingID, segStreamID, channelID))
                        {
                            bool repeat = true;
                            do
                            {
                                // The 8 matches the value AverageWriter passes to WriteAverage for
                                // the same long type.
                                Branelor.DataStream.DataAverage<long> average = myRawReader.ReadNextAverage<long>(segStreamID, channelID, 8);

                                if (average == null) { break; }

                                // The average flagged Last is still added below; only then does
                                // the loop stop. A null read ends the loop at once and adds
                                // nothing.
                                if (average.Last)
                                {
                                    repeat = false;
                                }

                                Branelor.CardioFileIO.Results.Average resultAverage = new Results.Average();

                                resultAverage.From = average.From;
                                resultAverage.To = average.To;
                                resultAverage.Mean = average.Mean;
                                resultAverage.StdDev = average.StdDev;
                                resultAverage.Samples = average.Samples;

                                result.Add(resultAverage);

                            } while (repeat);
                        }
                    }
                }
            }

            return result;
        }
    }
}
