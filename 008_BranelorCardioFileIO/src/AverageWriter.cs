/*
 * Writes per-channel averages of recordings into a raw data file marked with AverageFile.Magic.
 * OpenFile creates the writer and writes a file header filled from the MEA settings. Each
 * SaveRecording call then filters out empty averages and writes one recording header. That header
 * holds a single average segment stream, with a segment and source channel per channel, followed
 * by the average values. CloseFile closes the writer, so calls must run OpenFile, then
 * SaveRecording any number of times, then CloseFile.
 */
using System;
using System.Collections.Generic;

/// Own assembilies
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using static Branelor.CardioFileIO.Results;

namespace Branelor.CardioFileIO
{
    public class AverageWriter
    {
        /// <summary>
        /// Writer for raw data files
        /// </summary>
        private Branelor.RawDataFileIO.Writer myRawWriter;

        /// <summary>
        /// Reference to global cardio settings
        /// </summary>
        private SettingsMEA myMEASettings;

        /// <summary>
        /// Unique ID for the segment stream containing the channel average segments
        /// </summary>
        private Guid mySegmentStreamID = Guid.NewGuid();

        //-------------------------------------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor
        /// </summary>
        public AverageWriter(SettingsMEA settings)
        {
            myMEASettings = settings;
        }

        public bool OpenFile(string pFileName)
        {
            myRawWriter = new Branelor.RawDataFileIO.Writer();
            // The magic must be set before Open so the file is tagged as an averages file, not a
            // plain raw data file.
            myRawWriter.Magic = Branelor.CardioFileIO.AverageFile.Magic;
            myRawWriter.Open(pFileName);
            Branelor.RawDataFileIO.FileHeader fileHdr = new Branelor.RawDataFileIO.FileHeader();
            fileHdr.MeaName = myMEASettings.MEA.Layout.ToString();
            fileHdr.ProgramName = myMEASettings.Environment.ProgramName;
            fileHdr.ProgramVersion = myMEASettings.Environment.ProgramVersion;
            fileHdr.Guid = myMEASettings.Environment.Guid;
            fileHdr.DateTicks = DateTime.Now.Ticks;
            fileHdr.Comment = "";
            // File header values come from the MEA layout and program environment, with the
            // current time as DateTicks and -1 as CheckSum.
            fileHdr.CheckSum = -1;

            myRawWriter.WriteFileHdr(fileHdr);

            return true;
        }

        /// <summary>
        /// Filters first and writes nothing, not even a header, if no average has Samples &gt; 0.
        /// Example: {1: [Samples 0], 2: [Samples 5, Samples 0]} becomes {1: [], 2: [Samples 5]},
        /// and hasData is true. Channel 1 still gets segment metadata, but no averages are written
        /// for it.
        /// </summary>
        public void SaveRecording(int recordingID, Dictionary<int, List<Average>> averages)
        {
            bool hasData = false;
            var validatedAverages = new Dictionary<int, List<Average>>();

            foreach (var channel in averages)
            {
                if (channel.Value.Count > 0)
                {
                    var validatedChannel = new List<Average>();

                    foreach (var average in channel.Value)
                    {
                        // skip all averages with no data (might happen when recording was aborted)
                        if (average.Samples > 0)
                        {
                            validatedChannel.Add(average);
                            hasData = true;
                        }
                    }

                    validatedAverages.Add(channel.Key, validatedChannel);
                }
            }

            if (!hasData)
            {
                // there are no average entities in this file
                return;
            }

            //** Create data object for writing
            Branelor.RawDataFileIO.RecordingHeader recordingHdr = new Branelor.RawDataFileIO.RecordingHeader();

            // recordingID must appear in Experiment.InfoRecordings, because the result is used
            // below without a null check.
            PropertyExperiment.InfoRecording infoRecording = myMEASettings.Experiment.InfoRecordings.Find(info => info.RecordingID == recordingID);
            recordingHdr.RecordingID = recordingID;
            recordingHdr.RecordingType = infoRecording.RecordingType.ToString();
            recordingHdr.TimeStamp = infoRecording.TimeStamp;
            recordingHdr.Duration = infoRecording.Duration;
            recordingHdr.Label = "";
            recordingHdr.Comment = "";

            // One stream of subtype Average per recording; AverageReader finds it by this subtype.
            recordingHdr.AddSegmentStream(mySegmentStreamID, Guid.Empty, enSegmentSubType.Average, "");

            //--- Add meta information

            foreach (var myChannelAverages in validatedAverages)
            {
                int channelID = myChannelAverages.Key;

                InfoSegment sourceSegment = new InfoSegment();
                sourceSegment.ID = channelID;
                sourceSegment.Label = "";
                // Pre- and post-heartbeat intervals come from the analysis settings of this
                // recording, so every channel segment shares them.
                sourceSegment.PreInterval = myMEASettings.Analyze.GetRecording(recordingID).AveragePreHBInterval;
                sourceSegment.PostInterval = myMEASettings.Analyze.GetRecording(recordingID).AveragePostHBInterval;

                sourceSegment.SegmentType = enSegmentType.Analog;
                recordingHdr.AddSegmentStreamEntity(mySegmentStreamID, sourceSegment);

                InfoChannel sourceChannel = new InfoChannel();
                sourceChannel.ID = channelID;
                sourceChannel.Label = myMEASettings.MEA.Channels[channelID].Name;
                sourceChannel.ADZero = myMEASettings.DataSource.ADZero;
                sourceChannel.ConversionFactor = myMEASettings.DataSource.ConversionFactor;
                sourceChannel.Tick = myMEASettings.DataSource.Tick;
                sourceChannel.RawDataType = myMEASettings.DataSource.RawDataType;
                // Filter settings are looked up per MEA and channel, so channels may carry
                // different filter metadata.
                PropertyDeviceFilter filterSettings = myMEASettings.DataSource.GetFilterSettings(myMEASettings.MEA.MEAID, channelID);
                sourceChannel.HighPassFilterType = filterSettings.HighPassFilterType;
                sourceChannel.HighPassFilterOrder = filterSettings.HighPassFilterOrder;
                sourceChannel.HighPassFilterCutOffFrequency = filterSettings.HighPassFilterCutOffFrequency;
                sourceChannel.LowPassFilterType = filterSettings.LowPassFilterType;
                sourceChannel.LowPassFilterOrder = filterSettings.LowPassFilterOrder;
                sourceChannel.LowPassFilterCutOffFrequency = filterSettings.LowPassFilterCutOffFrequency;
                // Type V with exponent -9 declares the stored values in nanovolts (10^-9 V).
                sourceChannel.Unit.Type = enUnit.V;
                sourceChannel.Unit.Exponent = -9;

                sourceSegment.SourceChannels.Add(sourceChannel.ID, sourceChannel);
            }

            //--- Write metainformation into file

            myRawWriter.WriteRecordingHdr(recordingHdr);

            //--- Write data
            foreach (var myChannelAverages in validatedAverages)
            {
                // Skips channels left empty by the filter above, such as channel 1 in the example.
                if (myChannelAverages.Value.Count > 0)
                {
                    foreach (var average in myChannelAverages.Value)
                    {
                        myRawWriter.WriteAverage<long>(mySegmentStreamID, myChannelAverages.Key, average.From, average.To, average.Mean, average.StdDev, average.Samples, 8);
                    }
                }
            }
        }

        public void CloseFile()
        {
            // Requires a prior OpenFile; otherwise myRawWriter is still null.
            myRawWriter.Close();
        }
    }
}
