/*
 * Saves and loads analysis results as an indented XML results file, with an optional averages file
 * beside it, and exports semicolon-separated text tables of beats, 2D propagation, averages and
 * dose-response data. It derives from Results and works on the inherited recordings collection,
 * using the SettingsMEA given to the constructor for both persistence and export. Save writes the
 * settings and then every recording under a single root element, and the averages file only when
 * averaging is switched on. Read reverses this: it clears the current results, loads the settings
 * and then the recordings, and pulls in averages only when the averages file belongs to the same
 * environment GUID. The export methods each create or truncate their target file and write one
 * header line followed by one row per beat, path, sample or recording.
 */
using Branelor.CardioTools;
using Branelor.MathTools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Adds file input and output to the inherited Results data. It depends on the SettingsMEA
    /// instance for the experiment, MEA channel and analysis configuration that both the files and
    /// the exports need.
    /// </summary>
    public class ResultsIO : Results
    {
        /// <summary>
        /// Written as the V attribute of the root element. On reading, any value above 1 selects
        /// the current settings reader and anything else selects the older one.
        /// </summary>
        const int fileVersion = 2;

        const string name     = "Cardio2D-Results";
        #region Properties

        /// <summary>
        /// Shared settings object that Read overwrites from the file and that Save and the exports
        /// read from. When it is null, Save returns false and Read does nothing.
        /// </summary>
        private SettingsMEA    settings   = null;

        #endregion

        #region Constructors

        public ResultsIO(SettingsMEA settings)
        {
            this.settings = settings;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Collects every channel's average list per recording into a channel-ID keyed dictionary
        /// and hands one dictionary per recording to the AverageWriter. The writer is built with
        /// the settings, so the file header can carry the environment GUID that ReadAverages later
        /// checks.
        /// </summary>
        public void SaveAverages(string fileName)
        {
            AverageWriter writer = new AverageWriter(settings);
            // If the file cannot be opened, nothing is written and no error is raised, so Save
            // still reports success.
            if(writer.OpenFile(fileName))
            {
                foreach(int recID in recordings.Keys)
                {
                    Dictionary<int, List<Results.Average>> averages = new Dictionary<int,List<Average>>();
                    foreach(int chID in recordings[recID].Channels.Keys)
                    {
                        averages.Add(chID, recordings[recID].Channels[chID].Averages);
                    }
                    writer.SaveRecording(recID, averages);
                }
                writer.CloseFile();
            }
        }

        /// <summary>
        /// Loads averages from the averages file into channels that already exist in recordings.
        /// Read therefore has to call it only after the recordings have been parsed.
        /// </summary>
        private void ReadAverages(string fileName)
        {
            AverageReader reader = new AverageReader();
            bool opened = reader.OpenFile(fileName);
            if(opened)
            {
                // Read loads the settings from the results file before this runs, so the
                // comparison ties the averages file to the results file just loaded. When the
                // GUIDs differ, the averages are skipped but the file is still closed.
                if(reader.FileHdr.Guid == settings.Environment.Guid)
                {
                    foreach(int recID in recordings.Keys)
                    {
                        foreach(int chID in recordings[recID].Channels.Keys)
                        {
                            recordings[recID].Channels[chID].Averages = reader.GetAverages(recID, chID);
                        }
                    }
                }
                reader.CloseFile();
            }
        }

        /// <summary>
        /// Returns false when no settings are present or the file name is empty, and true after
        /// both files have been written. XmlWriter.Create overwrites an existing results file.
        /// </summary>
        public bool Save(string fileName)
        {
            if(settings != null)
            {
                if(fileName.Length == 0)
                {
                    return false;
                }
                
                XmlWriterSettings xwSettings = new XmlWriterSettings();
                xwSettings.Indent = true;
                xwSettings.IndentChars = "   ";

                using (XmlWriter writer = XmlWriter.Create(fileName, xwSettings))
                {
                    // The root name and the V attribute are exactly what Read and FileGUID check
                    // first, so both must stay in step with the readers.
                    writer.WriteStartElement("Cardio2DResults");
                    writer.WriteAttributeString("V", fileVersion.ToString());
                    settings.Write(writer);
                    writer.WriteStartElement("Recordings");
                    // Read relies on this Count to know how many Recording.Read calls to make. It
                    // must therefore equal the number of recordings written below.
                    writer.WriteAttributeString("Count", recordings.Count.ToString());
                    foreach(int recID in recordings.Keys)
                    {
                        recordings[recID].Write(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.Flush();
                    writer.Close();
                }
                // The averages file name is the results file name with every occurrence of the
                // results extension replaced by the averages extension. Read derives it the same
                // way to find the file again.
                if(settings.Analyze.AveragerOn)
                {
                    string avgFileName = fileName;
                    avgFileName = avgFileName.Replace(ResultsFile.Extension, AverageFile.Extension);
                    SaveAverages(avgFileName);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads only the root element and the settings of a results file into a temporary
        /// SettingsMEA and returns its environment GUID. The instance's own settings and recordings
        /// are left untouched.
        /// </summary>
        public Guid FileGUID(string fileName)
        {
            if(File.Exists(fileName))
            {
                XmlReaderSettings xrSettings = new XmlReaderSettings();

                using (XmlReader reader = XmlReader.Create(fileName, xrSettings))
                {
                    reader.Read();
                    // IsStartElement moves the reader past the XML declaration and whitespace to
                    // the first element. This is why reader.Name is the root name on the next
                    // line.
                    reader.IsStartElement();
                    if("Cardio2DResults" != reader.Name)
                    {
                        throw new FieldAccessException("XMLRead/@Name");
                    }
                    // A file without a V attribute counts as version 1. For example, a missing
                    // attribute leads to ReadPreV3, while V="2" leads to Read.
                    int readFileVersion = 1;
                    if(reader.GetAttribute("V") != null)
                    {
                        readFileVersion = Int32.Parse(reader.GetAttribute("V"));
                    }
                    SettingsMEA fileSettings = new SettingsMEA();
                    if(readFileVersion > 1)
                    { 
                        fileSettings.Read(reader);
                    }
                    else
                    {
                        fileSettings.ReadPreV3(reader);
                    }
                    return fileSettings.Environment.Guid;
                }
            }
            else
            {
                // For a file that does not exist, a fixed GUID is returned instead of throwing.
                return new Guid("FF7AEA2C-F902-49c4-BDFC-4AAB011032A0");
            }
        }

        /// <summary>
        /// Fires EvtFileOpenStart, empties the current results, replaces the settings and
        /// recordings from the file, and then loads averages when a matching averages file exists.
        /// EvtFileOpenFinished is raised only if all of this completes without an exception.
        /// </summary>
        public void Read(string fileName)
        {
            if(settings != null)
            {
                if(EvtFileOpenStart != null)
                {
                    EvtFileOpenStart();
                }
                // Clearing first means recordings from an earlier file cannot mix with the ones
                // added below.
                Clear();
                
                XmlReaderSettings xrSettings = new XmlReaderSettings();
                using (XmlReader reader = XmlReader.Create(fileName, xrSettings))
                {
                    reader.Read();
                    reader.IsStartElement();
                    if("Cardio2DResults" != reader.Name)
                    {
                        throw new FieldAccessException("XMLRead/@Name");
                    }
                    int readFileVersion = 1;
                    if(reader.GetAttribute("V") != null)
                    {
                        readFileVersion = Int32.Parse(reader.GetAttribute("V"));
                    }

                    // Same version dispatch as in FileGUID, but it fills the shared settings
                    // object instead of a temporary one.
                    if(readFileVersion > 1)
                    { 
                        settings.Read(reader);
                    }
                    else
                    {
                        settings.ReadPreV3(reader);
                    }

                    // Scans forward after the settings until the closing root tag. Elements other
                    // than a non-empty Recordings element are passed over.
                    while (reader.Read())
                    {
                        if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "Cardio2DResults"))
                        {
                            break;
                        }

                        // An empty Recordings element is skipped, so a file with Count="0" written
                        // as a self-closing tag reads no recordings.
                        if((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement && (reader.Name       == "Recordings"))
                        {
                            // The Count attribute is parsed with int.Parse, so a missing or
                            // non-numeric value throws.
                            int recCount = int.Parse(reader.GetAttribute("Count"));

                            for (int recNo = 0; recNo < recCount; recNo++)
                            {
                                Recording rec = new Recording();
                                // Each Recording.Read consumes its own part of the XML from the
                                // shared reader, so the loop depends on the recordings appearing
                                // one after another in file order.
                                rec.Read(reader);
                                // Recordings are keyed by the RecordingID read from the file, not
                                // by their position.
                                recordings.Add(rec.RecordingID, rec);
                            }
                        }
                    }
                }

                // Uses the same extension swap as Save, so the averages file is looked for next to
                // the results file.
                string avgFileName = fileName;
                avgFileName = avgFileName.Replace(ResultsFile.Extension, AverageFile.Extension);
                if(File.Exists(avgFileName))
                {
                    ReadAverages(avgFileName);
                }
                if(EvtFileOpenFinished != null)
                {
                    EvtFileOpenFinished();
                }
            }
        }
        /// <summary>
        /// Writes one row per Na peak of a single recording and channel. Each flag adds its columns
        /// to both the header and every row, in the same fixed order, so header and data stay
        /// aligned.
        /// </summary>
        public void ExportHeartBeats(  string fileName, 
                                       int    recordingID, 
                                       int    channelID,
                                       bool   max,
                                       bool   min,
                                       bool   amplitude,
                                       bool   duration,
                                       bool   slope,
                                       bool   maxSlope,
                                       bool   beatRate,
                                       bool   interBeatIntervals)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            // FileMode.Create truncates an existing file. The try/finally block below closes the
            // writer and stream even if an export step throws.
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
            try
            {

            // Columns are appended with a leading separator, and a separator at the very start is
            // removed afterwards. For example, with only min selected, ";Min. Time;Min. Amplitude"
            // becomes "Min. Time;Min. Amplitude".
            string line = string.Empty;
            if(max              == true)
            {
                line += "Max. Time";
                line = line + ";" + "Max. Amplitude";
            }

            if(min              == true)
            {
                line = line + ";" + "Min. Time";
                line = line + ";" + "Min. Amplitude";
            }

            if(amplitude        == true)
            {
                line = line + ";" + "Peak-Peak Amplitude";
            }

            if(duration         == true)
            {
                line = line + ";" + "Duration";
            }

            if(slope            == true)
            {
                line = line + ";" + "Peak-Peak Slope";
            }

            if(maxSlope         == true)
            {
                line = line + ";" + "Max. Slope";
                line = line + ";" + "Slope Time";
                line = line + ";" + "Slope Amp";
            }

            if(beatRate         == true)
            {
                line = line + ";" + "Beat Rate";
            }

            if(interBeatIntervals == true)
            {
                line = line + ";" + "Interbeat Interval";
            }

            // When no flag is set, the line stays empty and an empty header line is written.
            if(line.StartsWith(";"))
            {
                line = line.Remove(0,1);
            }
            sw.WriteLine(line);

            // The recording's timestamp type picks which timestamp marks a beat: maximum, maximum
            // slope or minimum. Beat rate, interbeat interval and the tracking of the previous
            // beat all use it.
            enHBTimeStampType type = settings.Analyze.GetRecording(recordingID).HBTimeStampType;
            
            // -1 marks that no earlier beat has been seen yet, so the first peak gets empty beat
            // rate and interval cells.
            long lastTime = -1;
            foreach(NaPeak peak in GetNaPeaks(recordingID, channelID))
            {
                string peakStr = string.Empty;
                if(max          == true)
                {
                    peakStr += peak.MaximumTimeStamp.ToString();
                    peakStr = peakStr + ";" + peak.MaximumAmplitude.ToString();
                }

                if(min          == true)
                {
                    peakStr = peakStr + ";" + peak.MinimumTimeStamp.ToString();
                    peakStr = peakStr + ";" + peak.MinimumAmplitude.ToString();
                }

                if(amplitude    == true)
                {
                    peakStr = peakStr + ";" + peak.AmplitudePeakToPeak.ToString();
                }

                if(duration     == true)
                {
                    peakStr = peakStr + ";" + peak.DurationPeakToPeak.ToString();
                }

                if(slope        == true)
                {
                    // Slopes go through roundString, which gives three decimals with a dot
                    // separator. The other numbers use ToString with the current culture.
                    peakStr = peakStr + ";" + roundString(peak.SlopePeakToPeak, 3);
                }

                if(maxSlope     == true)
                {
                    peakStr = peakStr + ";" + roundString(peak.Slope, 3);
                    peakStr = peakStr + ";" + peak.SlopeAtTimeStamp;
                    peakStr = peakStr + ";" + peak.SlopeAtAmplitude;
                }

                // The separator is always added, so the column exists even on the first row where
                // the value is left empty.
                if(beatRate     == true)
                {
                    peakStr += ";";
                    if(-1          != lastTime)
                    {
                        double beatRateVal = 0.0;
                        switch(type)
                        {
                            case enHBTimeStampType.MaxAmp:
                            {
                                // The rate is 1e6 divided by the distance to the previous beat.
                                // For example, timestamps 1,000,000 and 1,800,000 differ by
                                // 800,000 and give 1.25.
                                beatRateVal = 1e6 / (peak.MaximumTimeStamp - lastTime);
                                break;
                            }
                            case enHBTimeStampType.MaxSlope:
                            {
                                beatRateVal = 1e6 / (peak.SlopeAtTimeStamp - lastTime);
                                break;
                            }                            
                            case enHBTimeStampType.MinAmp:
                            {
                                beatRateVal = 1e6 / (peak.MinimumTimeStamp - lastTime);
                                break;
                            }
                        }

                        peakStr += roundString(beatRateVal, 3);
                    }
                }

                // The interval is the raw timestamp difference, 800,000 in the example above,
                // written without rounding.
                if(interBeatIntervals     == true)
                {
                    peakStr += ";";
                    if(-1          != lastTime)
                    {
                        switch(type)
                        {
                            case enHBTimeStampType.MaxAmp:
                            {
                                peakStr += (peak.MaximumTimeStamp - lastTime).ToString();
                                break;
                            }
                            case enHBTimeStampType.MaxSlope:
                            {
                                peakStr += (peak.SlopeAtTimeStamp - lastTime).ToString();
                                break;
                            }                            
                            case enHBTimeStampType.MinAmp:
                            {
                                peakStr += (peak.MinimumTimeStamp - lastTime).ToString();
                                break;
                            }
                        }
                    }
                }

                // The previous-beat time is updated for every peak, whichever columns are
                // selected, so rate and interval always refer to the immediately preceding peak.
                switch(type)
                {
                    case enHBTimeStampType.MaxAmp:
                    {
                        lastTime = peak.MaximumTimeStamp;
                        break;
                    }
                    case enHBTimeStampType.MaxSlope:
                    {
                        lastTime = peak.SlopeAtTimeStamp;
                        break;
                    }                            
                    case enHBTimeStampType.MinAmp:
                    {
                        lastTime = peak.MinimumTimeStamp;
                        break;
                    }
                }

                // The row is trimmed the same way as the header so their columns line up.
                if(peakStr.StartsWith(";"))
                {
                    peakStr = peakStr.Remove(0,1);
                }
                sw.WriteLine(peakStr);
            }

            sw.Flush();
            }
            finally
            {
            sw.Close();
            fs.Close();
            }
            return;
        }

        /// <summary>
        /// Writes one row per propagation path of a recording. The path timestamp is always written
        /// first, and the flags choose the remaining columns. The matching 2D peak is looked up by
        /// the path's timestamp.
        /// </summary>
        public void ExportHeartBeats2D( string fileName, 
                                        int    recordingID,
                                        bool   latency,
                                        bool   velocity,
                                        bool   activeElectrodes,
                                        bool   firstElectrode,
                                        bool   lastElectrode,
                                        bool   electrodeLatencies)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
            try
            {

            // Because the header always begins with TimeStamp, no leading separator needs to be
            // trimmed here.
            string line = "TimeStamp";

            if(latency          == true)
            {
                line += ";Latency";
            }

            if(velocity         == true)
            {
                line += ";Velocity";
            }

            if(activeElectrodes == true)
            {
                line += ";Electrodes";
            }

            if(firstElectrode   == true)
            {
                line += ";First El.";
            }

            if(lastElectrode    == true)
            {
                line += ";Last El.";
            }

            if(electrodeLatencies    == true)
            {
                // Adds one latency column per MEA channel, named after the channel, in the order
                // of the settings' channel collection.
                foreach(PropertyChannel prob in settings.MEA.Channels.Values)
                {
                    line = line + ";" + prob.Name + " Lat.";
                }
            }
            sw.WriteLine(line);
                    //PropagationPath
            foreach(PropagationPath path in GetPropagationPath(recordingID))
            {
                // TimeStamp
                string peakStr = path.TimeStamp.ToString();

                // Naa Peak 2D
                NaPeak2D naPeak2D = GetNaPeak2D(recordingID, path.TimeStamp);

                // Each flag appends its value in the same order the header used.
                if(latency       == true)
                {
                    peakStr = peakStr + ";" + path.Complete.Latency.ToString();
                }

                if(velocity       == true)
                {
                    peakStr = peakStr + ";" + roundString(path.Complete.Velocity, 3);
                }

                if(activeElectrodes       == true)
                {
                    // The number of active electrodes is the number of channels that have an entry
                    // in the 2D peak's latency map.
                    peakStr = peakStr + ";" + naPeak2D.Latencies.Count.ToString();
                }

                if(firstElectrode == true)
                {
                    // The first and last electrodes are written as channel names looked up from
                    // the path's from-channel and to-channel IDs.
                    peakStr = peakStr + ";" + settings.MEA.Channels[path.Complete.FromChID].Name ;
                }

                if(lastElectrode == true)
                {
                    peakStr = peakStr + ";" + settings.MEA.Channels[path.Complete.ToChID].Name ;
                }

                if(electrodeLatencies == true)
                {
                    // Writes one cell per channel from the same Channels collection the header
                    // walked. A cell stays empty when the 2D peak has no latency for that channel
                    // or the latency is negative.
                    foreach(int probeID in settings.MEA.Channels.Keys)
                    {
                        peakStr += ";";
                        if((naPeak2D.Latencies.ContainsKey(probeID)      == true) &&
                            (naPeak2D.Latencies[probeID]                 >= 0))
                        {
                            peakStr += naPeak2D.Latencies[probeID];
                        }
                    }
                }

                sw.WriteLine(peakStr);
            }

            sw.Flush();
            }
            finally
            {
            sw.Close();
            fs.Close();
            }

            return;
        }

        /// <summary>
        /// Writes the average waveform of one recording and channel as rows of time, mean and
        /// standard deviation. When no average exists, only the header line is written.
        /// </summary>
        public void ExportAverage(   string fileName, 
                                     int recordingID, 
                                     int channelID,
                                     bool mean,
                                     bool standardDeviation)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);

            Average ave = GetAverage(recordingID, channelID);

            // The header labels carry the number of averaged samples. For example, 20 samples
            // gives "#mean_20Avg", and a missing average gives "#mean_0Avg".
            int samples = (ave != null) ? ave.Samples : 0;

            string line = "#time";
            if(mean           == true)
            {
                line = line + ";#mean_" + samples + "Avg";
            }

            if(standardDeviation      == true)
            {
                line = line + ";#std_dev_" + samples + "Avg";
            }
            sw.WriteLine(line);

            if(ave != null)
            {
                // Time starts at the average's From value and grows by the data source tick per
                // sample. For example, From 1000 and Tick 100 give 1000, 1100, 1200 and so on.
                long xVal = ave.From;
                for(int sampleNo = 0; sampleNo < ave.Mean.Length; sampleNo++)
                {
                    string peakStr = xVal.ToString();
                    if(mean           == true)
                    {
                        peakStr = peakStr + ";" + ave.Mean[sampleNo].ToString();
                    }

                    if(standardDeviation      == true)
                    {
                        peakStr = peakStr + ";" + ave.StdDev[sampleNo].ToString();
                    }
                    sw.WriteLine(peakStr);

                    xVal += settings.DataSource.Tick;
                }
            }

            sw.Flush();
            sw.Close();
            fs.Close();

            return;
        }

        /// <summary>
        /// Writes one summary row per recording for a single channel. Each row holds the recording
        /// ID, the dose, the peak count, and a mean and standard deviation for each selected
        /// measure, plus optional QT values.
        /// </summary>
        public void ExportDoseResponse(  string fileName, 
                                         int channelID,
                                         bool naPeakAmp,
                                         bool naPeakDuration,
                                         bool naPeakSlope,
                                         bool naPeakMaxSlope,
                                         bool hbInterval,
                                         bool heartRate,
                                         bool qt,
                                         bool qtAmp)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
            try
            {

            string line = "Recording;Dose [mol]";

            line = line + ";Nr Peaks"; 
            if(naPeakAmp            == true)
            {
                line = line + ";MeanAmp;StdDeviationAmp";
            }
            if(naPeakDuration                  == true)
            {
                line = line + ";MeanDuration;StdDeviationDuration";
            }
            if(naPeakSlope                == true)
            {
                line = line + ";MeanSlope;StdDeviationSlope";
            }
            if(naPeakMaxSlope                 == true)
            {
                line = line + ";MeanMaxSlope;StdDeviationMaxSlope";
            }
            if(hbInterval                 == true)
            {
                line = line + ";MeanHeartbeatInterval;StdDeviationHeartbeatInterval";
            }
            if(heartRate         == true)
            {
                line = line + ";MeanHeartRate;StdDeviationHeartRate";
            }
            if(qt                == true)
            {
                line = line + ";QT Time";
            }
            if(qtAmp                == true)
            {
                line = line + ";QT Amp";
            }
            sw.WriteLine(line);

            foreach(Recording recording in recordings.Values)
            {
                string recStr = recording.RecordingID.ToString();
                // The dose is filled in only for compound experiments. For other experiment types,
                // 0.0.ToString() writes "0".
                if(settings.Experiment.Experiment == enExperiment.Compound)
                {
                    recStr = recStr + ";" + settings.Experiment.GetDose(recording.RecordingID).ToString();
                }
                else
                {
                    recStr = recStr + ";" + 0.0.ToString();
                }

                int numberOfNaPeaks = 0;
                List<long> peakAmps  = new List<long>();
                List<long> peakDuras = new List<long>();
                List<double> slopePs   = new List<double>();
                List<double> slopes    = new List<double>();
                List<long> hbIntervals = new List<long>();
                List<double> rates   = new List<double>();
                long qtInterval = 0;
                long qtAmplitude = 0;
                // When the recording has no such channel, all lists stay empty. The row then shows
                // 0 peaks and N/A for every statistic.
                if(recording.Channels.ContainsKey(channelID) == true)
                {
                    Channel channel = recording.Channels[channelID];
                    numberOfNaPeaks = channel.NaPeaks.Count;
                    enHBTimeStampType type = settings.Analyze.GetRecording(recording.RecordingID).HBTimeStampType;

                    // Naa Peaks
                    long lastTime = -1;
                    foreach(NaPeak peak in channel.NaPeaks)
                    {
                        peakAmps.Add(peak.AmplitudePeakToPeak);
                        peakDuras.Add(peak.DurationPeakToPeak);
                        slopePs.Add(peak.SlopePeakToPeak);
                        slopes.Add(peak.Slope);
                        // Intervals and rates need a previous beat, so n peaks give n-1 values.
                        // For example, 5 peaks give 4 intervals, and a single peak gives N/A.
                        if(-1        != lastTime)
                        {
                            switch(type)
                            {
                                case enHBTimeStampType.MaxAmp:
                                {
                                    hbIntervals.Add(peak.MaximumTimeStamp - lastTime);
                                    // Uses the same 1e6-over-interval rate as ExportHeartBeats.
                                    // For example, an interval of 500,000 gives 2.0.
                                    rates.Add(1e6 / (peak.MaximumTimeStamp - lastTime));
                                    break;
                                }
                                case enHBTimeStampType.MaxSlope:
                                {
                                    hbIntervals.Add(peak.SlopeAtTimeStamp - lastTime);
                                    rates.Add(1e6 / (peak.SlopeAtTimeStamp - lastTime));
                                    break;
                                }                            
                                case enHBTimeStampType.MinAmp:
                                {
                                    hbIntervals.Add(peak.MinimumTimeStamp - lastTime);
                                    rates.Add(1e6 / (peak.MinimumTimeStamp - lastTime));
                                    break;
                                }
                            }
                        }
                        switch(type)
                        {
                            case enHBTimeStampType.MaxAmp:
                            {
                                lastTime = peak.MaximumTimeStamp;
                                break;
                            }
                            case enHBTimeStampType.MaxSlope:
                            {
                                lastTime = peak.SlopeAtTimeStamp;
                                break;
                            }                            
                            case enHBTimeStampType.MinAmp:
                            {
                                lastTime = peak.MinimumTimeStamp;
                                break;
                            }
                        }
                    }

                    // QT
                    if((channel.QTIntervalsFromAverage.Count > 0)  &&
                        (channel.QTIntervalsFromAverage.Values.First().TTimeStamp > 0))
                    {
                        // Only the first QT entry is used, and only when its T timestamp is
                        // positive. Otherwise qtInterval stays 0.
                        qtInterval = channel.QTIntervalsFromAverage.Values.First().TTimeStamp;
                        qtAmplitude = channel.QTIntervalsFromAverage.Values.First().TAmplitude;
                    }
                }

                // Na Peaks
                recStr = recStr + ";" + numberOfNaPeaks.ToString();

                // NaPeak Amp
                if(naPeakAmp == true)
                {
                    if(peakAmps.Count > 0)
                    {
                        // Integer measures are converted to double for TBUtil.Ave and rounded to
                        // whole numbers. Slope and rate measures are rounded to three decimals.
                        AveResult peakAmpAve = TBUtil.Ave(Array.ConvertAll(peakAmps.ToArray(), c => (double)c));
                        recStr = recStr + ";" + roundString(peakAmpAve.mean, 0) + ";" + roundString(peakAmpAve.stdDev, 0);
                    }
                    else
                    {
                        recStr += ";N/A;N/A";
                    }
                }

                // NaPeak Duration
                if(naPeakDuration == true)
                {
                    if(peakDuras.Count > 0)
                    {
                        AveResult peakDuraAve = TBUtil.Ave(Array.ConvertAll(peakDuras.ToArray(), c => (double)c));
                        recStr = recStr + ";" + roundString(peakDuraAve.mean, 0) + ";" + roundString(peakDuraAve.stdDev, 0);
                    }
                    else
                    {
                        recStr += ";N/A;N/A";
                    }
                }

                // NaPeak Slope
                if(naPeakSlope == true)
                {
                    if(slopePs.Count > 0)
                    {
                        AveResult slopePAve = TBUtil.Ave(slopePs.ToArray());
                        recStr = recStr + ";" + roundString(slopePAve.mean, 3) + ";" + roundString(slopePAve.stdDev, 3);
                    }
                    else
                    {
                        recStr += ";N/A;N/A";
                    }
                }

                // NaPeak MaxSlope
                if(naPeakMaxSlope == true)
                {
                    if(slopes.Count > 0)
                    {
                        AveResult slopeAve = TBUtil.Ave(slopes.ToArray());
                        recStr = recStr + ";" + roundString(slopeAve.mean, 3) + ";" + roundString(slopeAve.stdDev, 3);
                    }
                    else
                    {
                        recStr += ";N/A;N/A";
                    }
                }

                // HBInterval
                if(hbInterval == true)
                {
                    if(hbIntervals.Count > 0)
                    {
                        AveResult hbIntAve = TBUtil.Ave(Array.ConvertAll(hbIntervals.ToArray(), c => (double)c));
                        recStr = recStr + ";" + roundString(hbIntAve.mean, 0) + ";" + roundString(hbIntAve.stdDev, 0);
                    }
                    else
                    {
                        recStr += ";N/A;N/A";
                    }
                }

                // HBRate
                if(heartRate == true)
                {
                    if(rates.Count > 0)
                    {
                        AveResult ratesAve = TBUtil.Ave(rates.ToArray());
                        recStr = recStr + ";" + roundString(ratesAve.mean, 3) + ";" + roundString(ratesAve.stdDev, 3);
                    }
                    else
                    {
                        recStr += ";N/A;N/A";
                    }
                }

                // QT
                if(qt == true)
                {
                    recStr += ";";
                    // The QT cell is left empty when no positive QT interval was found.
                    if(qtInterval > 0)
                    {
                        recStr += qtInterval.ToString();
                    }
                }

                // QTAmp
                if(qtAmp == true)
                {
                    // The amplitude is gated by qtInterval as well, so both QT cells are either
                    // filled together or empty together.
                    recStr += ";";
                    if(qtInterval > 0)
                    {
                        recStr += qtAmplitude.ToString();
                    }
                }

                sw.WriteLine(recStr);
            }


            sw.Flush();
            }
            finally
            {
            sw.Close();
            fs.Close();
            }

            return;
        }

        /// <summary>
        /// Writes one summary row per recording from its propagation paths and 2D peaks. Each row
        /// holds the recording ID, the dose, the path count, and a mean and standard deviation for
        /// each selected measure.
        /// </summary>
        public void ExportDoseResponse2D(string fileName, 
                                         bool   latency,
                                         bool   velocity,
                                         bool   activeElectrodes)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
            try
            {

            string line = "Recording;Dose [mol]";

            line = line + ";Nr Peaks";
            if(latency      == true)
            {
                line = line + ";MeanLatency;StdDeviationLatency";
            }

            if(velocity      == true)
            {
                line = line + ";MeanVelocity;StdDeviationVelocity";
            }

            if(activeElectrodes      == true)
            {
                line = line + ";MeanActiveElectrodes;StdDeviationActiveElectrodes";
            }
            sw.WriteLine(line);

            foreach(Recording recording in recordings.Values)
            {
                string recStr = recording.RecordingID.ToString();
                if(settings.Experiment.Experiment == enExperiment.Compound)
                {
                    recStr = recStr + ";" + settings.Experiment.GetDose(recording.RecordingID).ToString();
                }
                else
                {
                    recStr = recStr + ";" + 0.0.ToString();
                }

                List<long> pathLatencies  = new List<long>();
                List<double> pathVelocities = new List<double>();
                // PropagationPath
                foreach(PropagationPath path in recording.PropagationPaths)
                {
                    // Latency and velocity are collected from each path's Complete part.
                    pathLatencies.Add(path.Complete.Latency);
                    pathVelocities.Add(path.Complete.Velocity);
                }

                // NaPeak 2D
                List<int> nrElectrodes = new List<int>();
                // The active-electrode count per 2D peak is the size of its latency map, as in
                // ExportHeartBeats2D.
                foreach(NaPeak2D naPeak2D in GetNaPeaks2D(recording.RecordingID))
                {
                    nrElectrodes.Add(naPeak2D.Latencies.Count);
                }

                // The "Nr Peaks" column here counts propagation paths, not 2D peaks.
                recStr = recStr + ";" + pathLatencies.Count.ToString();

                // Path Latencies
                if(latency      == true)
                {
                    if(pathLatencies.Count > 0)
                    {
                        AveResult latencyAve = TBUtil.Ave(Array.ConvertAll(pathLatencies.ToArray(), c => (double)c));
                        recStr = recStr + ";" + roundString(latencyAve.mean, 0) + ";" + roundString(latencyAve.stdDev, 0);
                    }
                    else
                    {
                        recStr += ";N/A;N/A";
                    }
                }

                // Path Velocities
                if(velocity      == true)
                {
                    if(pathVelocities.Count > 0)
                    {
                        AveResult velocityAve = TBUtil.Ave(pathVelocities.ToArray());
                        recStr = recStr + ";" + roundString(velocityAve.mean, 3) + ";" + roundString(velocityAve.stdDev, 3);
                    }
                    else
                    {
                        recStr += ";N/A;N/A";
                    }
                }

                // Active Electrodes
                if(activeElectrodes  == true)
                {
                    if(nrElectrodes.Count > 0)
                    {
                        AveResult nrElectrodesAve = TBUtil.Ave(Array.ConvertAll(nrElectrodes.ToArray(), c => (double)c));
                        // The electrode counts are whole numbers, but their mean and deviation are
                        // rounded to three decimals.
                        recStr = recStr + ";" + roundString(nrElectrodesAve.mean, 3) + ";" + roundString(nrElectrodesAve.stdDev, 3);
                    }
                    else
                    {
                        recStr += ";N/A;N/A";
                    }
                }

                sw.WriteLine(recStr);
            }


            sw.Flush();
            }
            finally
            {
            sw.Close();
            fs.Close();
            }

            return;
        }

        /// <summary>
        /// Rounds halves away from zero instead of using .NET's default banker's rounding, so 2.5
        /// with 0 digits gives "3", not "2". The invariant culture always writes a dot as the
        /// decimal separator, which keeps it distinct from the semicolon separator.
        /// </summary>
        private string roundString(double value, int round)
        {
            return Math.Round(value, round, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region Events

        /// <summary>
        /// Parameterless handlers, so subscribers are only told that a stage happened and get no
        /// file name or data.
        /// </summary>
        public delegate void FileOpenStartEventHandler();
        public delegate void FileOpenFinishedEventHandler();
        public delegate void ClearEventHandler();

        /// <summary>
        /// Read raises EvtFileOpenStart before clearing and EvtFileOpenFinished after the averages
        /// have been loaded. Both are checked for null subscribers first.
        /// </summary>
        public event FileOpenStartEventHandler   EvtFileOpenStart;
        public event ClearEventHandler           EvtClear;
        public event FileOpenFinishedEventHandler  EvtFileOpenFinished;
        #endregion
    }
}
