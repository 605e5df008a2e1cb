/*
 * Writes the raw data of one MEA to a file and keeps the matching settings file up to date.
 * ExperimentStart opens the writer and writes the file header. SetNewRecording writes a recording
 * header declaring an electrode stream and, when enabled, a digital and an auxiliary analog
 * stream; RecordingFinished ends that recording. ExperimentFinished flushes, closes the file and
 * saves the analyzer results. Incoming chunks pass through AddChannelData into a buffer guarded by
 * bufferLock, and WriteFromBuffer sends each chunk to its stream by channel ID; the writer exists
 * only after ExperimentStart has run.
 */
using Branelor.CardioFileIO;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cardio2D
{
    internal class Recorder
    {
        private Writer rdwriter;
        private ControlMEA controlMEA;
        /// <summary>
        /// The three stream GUIDs are made once per Recorder, so every recording header it writes
        /// reuses the same stream identities, and WriteFromBuffer addresses chunks by them.
        /// </summary>
        private Guid analogElectrodeStreamGuid = Guid.NewGuid();
        private Guid analogAuxStreamGuid = Guid.NewGuid();
        private Guid digitalStreamGuid = Guid.NewGuid();
        private RecordingHeader currentRecordingHdr;
        private object bufferLock = new object();
        private readonly int writeBufferSize = 1; // For MEA69_513_RE_GI we need more buffering to avoid lost chunks due to late timestamps
        /// <summary>
        /// Typed as a non-generic ICollection because its element type, int or ushort chunk
        /// dictionaries, is fixed only by the first AddChannelData call.
        /// </summary>
        private ICollection writeBuffer;
        /// <summary>
        /// Set from the shared data source tick in the constructor and settable from outside.
        /// </summary>
        public long Tick { get; set; }

        public Recorder(ControlMEA controlMEA) 
        {
            this.controlMEA = controlMEA;
            this.Tick = controlMEA.Control.Settings.DataSource.Tick;

            // Adjust buffer size for non-continuous recording modes with LayoutIndex 20.
            // Since these modes record timestamp and data at different points in time, 
            // we need to increase the buffer size to avoid timestamps with shifted index
            // as a result of late arrival of the following data chunk.
            if (controlMEA.Control.Settings.MEAs[controlMEA.MEAID].MEA.Layout == Branelor.CardioFileIO.enLayout.MEA69_513_RE_GI)
                this.writeBufferSize = 10; 
        }

        public void ExperimentStart()
        {
            // The name is RawDataPath, a separator, the lab book file name, an underscore, the MEA
            // name and the raw data extension; for example, file name Exp1 and MEA name A give
            // Exp1_A plus the extension.
            string fileName = this.controlMEA.Control.ApplicationSettings.FileLocations.RawDataPath + System.IO.Path.DirectorySeparatorChar + 
                              this.controlMEA.Settings.LabBook.FileName + "_" +
                              this.controlMEA.MEAName + RawDataFile.Extension;

            this.controlMEA.Settings.Environment.ProgramName = this.controlMEA.Control.AssemblyProduct;
            this.controlMEA.Settings.Environment.ProgramVersion = this.controlMEA.Control.AssemblyVersion;
            // A fresh GUID is set before the settings file is written and is copied into the file
            // header below, so the settings file and the raw data file carry the same GUID.
            this.controlMEA.Settings.Environment.Guid = Guid.NewGuid();
            this.controlMEA.Control.Settings.WriteMEASettings(this.GetSettingsFileName(), this.controlMEA.MEAID);

            this.rdwriter = new Writer();
            this.rdwriter.Magic = RawDataFile.Magic;
            this.rdwriter.Open(fileName);

            FileHeader hdr = new FileHeader();
            hdr.MeaName = this.controlMEA.Settings.MEA.Layout.ToString();
            hdr.DateTicks = this.controlMEA.Control.DateTicksStartExperiment;
            hdr.ProgramName = this.controlMEA.Settings.Environment.ProgramName;
            hdr.ProgramVersion = this.controlMEA.Settings.Environment.ProgramVersion;
            hdr.Guid = this.controlMEA.Settings.Environment.Guid;
            hdr.Comment = "";
            hdr.CheckSum = -1;
            this.rdwriter.WriteFileHdr(hdr);
        }

        public void ExperimentFinished()
        {
            // Chunks still in the buffer are flushed before Close, otherwise the last partial
            // buffer would not reach the file.
            this.WriteFromBuffer();
            this.rdwriter.Close();
            this.controlMEA.Control.Settings.WriteMEASettings(this.GetSettingsFileName(), this.controlMEA.MEAID);

            // The results file shares the raw data file's base name but goes to ResultsPath with
            // the results extension.
            string fileName = this.controlMEA.Control.ApplicationSettings.FileLocations.ResultsPath + System.IO.Path.DirectorySeparatorChar + 
                              this.controlMEA.Settings.LabBook.FileName + "_" +
                              this.controlMEA.MEAName + ResultsFile.Extension;
            this.controlMEA.Analyzer.Results.Save(fileName);
        }

        private string GetSettingsFileName()
        {
            // Same folder and base name as the raw data file, differing only in the settings
            // extension. It is rewritten at experiment start, after each recording header, at each
            // recording end and at experiment end.
            return ((("" + this.controlMEA.Control.ApplicationSettings.FileLocations.RawDataPath) + System.IO.Path.DirectorySeparatorChar) + this.controlMEA.Settings.LabBook.FileName) + "_" + this.controlMEA.MEAName + SettingsFile.Extension;
        }

        public void SetNewRecording(int recordingID, string recordingType, long timeStamp)
        {
            this.currentRecordingHdr = new RecordingHeader();
            this.currentRecordingHdr.RecordingID = recordingID;
            this.currentRecordingHdr.RecordingType = recordingType;
            this.currentRecordingHdr.TimeStamp = timeStamp;
            this.currentRecordingHdr.Duration = 0;    // the duration be read at the end of the recording
            this.currentRecordingHdr.Label = "";
            this.currentRecordingHdr.Comment = "";

            // The electrode stream is always declared, with one channel per ID in RecordDataChIDs,
            // in that list's order.
            this.currentRecordingHdr.AddAnalogStream(this.analogElectrodeStreamGuid, Guid.Empty, enAnalogSubType.RawData, "Electrode Raw Data");

            foreach (int ID in this.controlMEA.Settings.MEA.RecordDataChIDs)
            {
                InfoChannel infoCh = new InfoChannel();
                infoCh.ID = ID;
                infoCh.Label = this.controlMEA.Settings.MEA.Channels[infoCh.ID].Name;
                // AD zero, conversion factor, tick and raw data type come from the shared Control
                // settings, while the filter values below are read per MEA and channel.
                infoCh.ADZero = this.controlMEA.Control.Settings.DataSource.ADZero;
                infoCh.ConversionFactor = this.controlMEA.Control.Settings.DataSource.ConversionFactor;
                infoCh.Tick = this.controlMEA.Control.Settings.DataSource.Tick;
                infoCh.RawDataType = this.controlMEA.Control.Settings.DataSource.RawDataType;

                PropertyDeviceFilter filterPorperty = this.controlMEA.Settings.DataSource.GetFilterSettings(this.controlMEA.Settings.MEA.MEAID, ID);
                infoCh.HighPassFilterType = filterPorperty.HighPassFilterType;
                infoCh.HighPassFilterOrder = filterPorperty.HighPassFilterOrder;
                infoCh.HighPassFilterCutOffFrequency = filterPorperty.HighPassFilterCutOffFrequency;
                infoCh.LowPassFilterType = filterPorperty.LowPassFilterType;
                infoCh.LowPassFilterOrder = filterPorperty.LowPassFilterOrder;
                infoCh.LowPassFilterCutOffFrequency = filterPorperty.LowPassFilterCutOffFrequency;

                infoCh.Unit.Type = enUnit.U;
                infoCh.Unit.Exponent = -9;

                this.currentRecordingHdr.AddAnalogStreamChannel(this.analogElectrodeStreamGuid, infoCh);
            }

            if (this.controlMEA.Settings.DataSource.DigitalChannelEnabled)
            {
                // Create digital stream
                this.currentRecordingHdr.AddAnalogStream(digitalStreamGuid, Guid.Empty, enAnalogSubType.Digital, "Digital Data");

                // Add single channel at constant ID because there is never more than one digital channel
                InfoChannel infoCh = new InfoChannel();
                // ID 0 matches the fixed index 0 that WriteFromBuffer uses for digital chunks.
                infoCh.ID = 0;
                infoCh.Label = "Digital Channel";
                infoCh.ADZero = 0;
                infoCh.ConversionFactor = 1;
                infoCh.Tick = this.controlMEA.Settings.DataSource.Tick;
                infoCh.RawDataType = this.controlMEA.Settings.DataSource.RawDataType;
                infoCh.Unit.Type = enUnit.Bit;
                infoCh.Unit.Exponent = 1; // Factor 10


                this.currentRecordingHdr.AddAnalogStreamChannel(digitalStreamGuid, infoCh);
            }

            // Only if there are actually channels that are enabled for the header, add a separate analog stream for aux analog channels
            bool auxChannelAddedToHeader = false;
            // Only entries that are both available and switched on are written. The aux stream is
            // declared at the first such entry, so no empty aux stream appears when none qualify.
            var auxChEnabledList = this.controlMEA.Settings.DataSource.AuxAnalogChannelsEnabled.Values;
            foreach (var auxChEnabled in auxChEnabledList)
            {
                if (auxChEnabled.availability && auxChEnabled.state)
                {
                    if (auxChannelAddedToHeader == false)
                    {
                        auxChannelAddedToHeader = true;

                        // Create analog stream
                        this.currentRecordingHdr.AddAnalogStream(this.analogAuxStreamGuid, Guid.Empty, enAnalogSubType.AuxiliaryAnalog, "Analog Raw Data");
                    }

                    InfoChannel infoCh = new InfoChannel();
                    // The channel ID is the aux index, so index 2 is labelled Analog In 2.
                    infoCh.ID = auxChEnabled.index;
                    infoCh.Label = "Analog In " + auxChEnabled.index; 
                    infoCh.ADZero = this.controlMEA.Settings.DataSource.ADZero;
                    infoCh.ConversionFactor = this.controlMEA.Settings.DataSource.AnalogConversionFactor;
                    infoCh.Tick = this.controlMEA.Settings.DataSource.Tick;
                    infoCh.RawDataType = this.controlMEA.Settings.DataSource.RawDataType;
                    infoCh.Unit.Type = enUnit.U;
                    infoCh.Unit.Exponent = -9;

                    this.currentRecordingHdr.AddAnalogStreamChannel(this.analogAuxStreamGuid, infoCh);
                }
            }

            // Declares in the file the stream GUIDs that WriteFromBuffer later writes chunks
            // under.
            this.rdwriter.WriteRecordingHdr(this.currentRecordingHdr);
            this.controlMEA.Control.Settings.WriteMEASettings(this.GetSettingsFileName(), this.controlMEA.MEAID);
        }

        public void RecordingFinished(long duration)
        {
            // Chunks still buffered are flushed before FinishRecording, so they are written ahead
            // of the recording's end.
            this.WriteFromBuffer();
            this.rdwriter.FinishRecording(duration);
            this.controlMEA.Control.Settings.WriteMEASettings(this.GetSettingsFileName(), this.controlMEA.MEAID);
        }

        /// <summary>
        /// Writes every buffered chunk dictionary, then empties the list, all under bufferLock so
        /// AddChannelData cannot add meanwhile. Each chunk is routed by ID: the two digital IDs go
        /// to the digital stream at index 0, IDs in AuxAnalogChannelIDs go to the aux stream at ID
        /// minus AuxAnalogChannelOffset, and any other ID goes to the electrode stream with the ID
        /// itself as index. For example, an aux ID one above the offset lands at aux index 1.
        /// </summary>
        private void WriteFromBuffer()
        {
            // writeBuffer is shared with AddChannelData
            lock (bufferLock)
            {
		        // Null until the first AddChannelData call, so a flush before any data arrives
		        // writes nothing.
		        if (writeBuffer != null) {
                    foreach (object newWriteBuffer in writeBuffer)
                    {
                        if (newWriteBuffer is Dictionary<int, DataChunk<int>>) {
                            foreach (Branelor.DataStream.DataChunk<int> item in ((Dictionary<int, DataChunk<int>>)newWriteBuffer).Values)
                            {
                                if (item.ID == Define.DigitalChannelID || item.ID == Define.DigitalChannelID_B)
                                {
                                    // digital stream has just one channel, which is always at index 0
                                    int digitalChannelIndex = 0;
                                    this.rdwriter.WriteAnalog(this.digitalStreamGuid, digitalChannelIndex, item.TimeStamp, item.Data, 4); // 4 bytes per data item
                                }
                                else if (this.controlMEA.Settings.DataSource.AuxAnalogChannelIDs.Contains(item.ID))
                                {
                                    // The aux stream channel index is the channel ID minus the aux offset
                                    int auxChannelIndex = item.ID - Define.AuxAnalogChannelOffset;
                                    this.rdwriter.WriteAnalog(this.analogAuxStreamGuid, auxChannelIndex, item.TimeStamp, item.Data, 4); // 4 bytes per data item
                                }
                                else // Electrode channel (EL and ES layout)
                                    this.rdwriter.WriteAnalog(this.analogElectrodeStreamGuid, item.ID, item.TimeStamp, item.Data, 4); // 4 bytes per data item
                            }
                            // Skips the ushort check once an int dictionary has been written.
                            continue;
                        }

                        // Same routing as above, with 2 bytes per sample for ushort data instead
                        // of 4.
                        if (newWriteBuffer is Dictionary<int, DataChunk<ushort>>) {
                            foreach (Branelor.DataStream.DataChunk<ushort> item in ((Dictionary<int, DataChunk<ushort>>)newWriteBuffer).Values)
                            {
                                if (item.ID == Define.DigitalChannelID || item.ID == Define.DigitalChannelID_B)
                                {
                                    int digitalChannelIndex = 0;
                                    this.rdwriter.WriteAnalog(this.digitalStreamGuid, digitalChannelIndex, item.TimeStamp, item.Data, 2); // 2 bytes per data item
                                }
                                else if (this.controlMEA.Settings.DataSource.AuxAnalogChannelIDs.Contains(item.ID))
                                {
                                    int auxChannelIndex = item.ID - Define.AuxAnalogChannelOffset;
                                    this.rdwriter.WriteAnalog(this.analogAuxStreamGuid, auxChannelIndex, item.TimeStamp, item.Data, 2); // 2 bytes per data item
                                }
                                else // Electrode channel (EL and ES layout)
                                    this.rdwriter.WriteAnalog(this.analogElectrodeStreamGuid, item.ID, item.TimeStamp, item.Data, 2); // 2 bytes per data item
                            }
                        }
                    }

                    // Clearing after the loop means each chunk is written once; the pattern match
                    // picks whichever list type AddChannelData created.
                    if (writeBuffer is List<Dictionary<int, DataChunk<int>>> writeListInt)
                    {
                        writeListInt.Clear();
                    }
	                else if (writeBuffer is List<Dictionary<int, DataChunk<ushort>>> writeListUShort)
                    {
                        writeListUShort.Clear();
                    }
		        }
            }
        }

        public void AddChannelData<T>(Dictionary<int, DataChunk<T>> dataChunks) where T:struct
        {
            // Buffering chunks to write and write them to the file in WriteFromBuffer().
            // The performance impact on the recording code are considerable and cause data corruptions (dropped frames),
            // especially when recording 128 channels at 10 kHz sampling rate.
            int writeBufferCount = 0;
            // The count is read inside the lock, and the flush below takes the lock again inside
            // WriteFromBuffer.
            lock (this.bufferLock)
            {
                // The first call fixes the list element type by T; a later call with a different T
                // fails the cast below with InvalidCastException.
                if (this.writeBuffer == null)
                {
                    // Create as a new List for int or UShort depending on first call with given DataChunk type.
                    this.writeBuffer = new List<Dictionary<int, DataChunk<T>>>() { };
                }

                ((List<Dictionary<int, DataChunk<T>>>)this.writeBuffer).Add(dataChunks);

                writeBufferCount = this.writeBuffer.Count;
            }
            // Flushes when the count reaches writeBufferSize: with size 1 every call writes at
            // once, and with size 10 every tenth call writes the ten buffered dictionaries, after
            // which the clear resets the count to zero.
            if (writeBufferCount == this.writeBufferSize)
            {
	            this.WriteFromBuffer();
            }
        }
    }
}
