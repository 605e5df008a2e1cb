/*
 * Keeps one stimulator's device identity and stimulation settings in memory and stores them as an
 * XML section. Each notifying setter records which field changed in LastChangedValue, then calls
 * NotifyParameterChange. Reset, DeepCopy and Read set many fields at once. The two DeepCopy
 * overloads and Read switch Notify off while they assign, and the overload that copies into this
 * instance ends with a single NotifyParameterChange tagged All. Write emits the section under the
 * current name at version 2, and Read accepts that name or the older one and parses the matching
 * child elements.
 */
using System;
using System.Xml;

namespace Branelor.CardioFileIO
{
    /// <summary>
    ///     Property manager for setting/saving stimulator properties
    ///     Version 2: added attribute Version, currentRange, currentResolution, voltageRange, voltageResolution
    /// </summary>
    public class PropertyStimulate2100 : Property<PropertyStimulate2100>
    {
        /// <summary>
        /// Tags the field touched by the most recent notifying setter; All marks a bulk copy in
        /// which every field may have changed.
        /// </summary>
        public enum enValue
        {
            All,
            VendorID,
            ProductID,
            BCDDevice,
            DeviceName,
            SerialNumber,
            HardwareVersion,
            FirmwareVersion,
            StgMode,
            BlankingMode,
            CurrentRange,
            CurrentResolution,
            VoltageRange,
            VoltageResolution
        }


        public enum enStgMode
        {
            Voltage,
            Current,
        };


        public enum enBlankingMode
        {
            All,
            Selected
        };

        /// <summary>
        /// Write always uses this name, while Read also accepts RECORDING_NAME_20, so sections
        /// saved under the older name still load.
        /// </summary>
        private const string RECORDING_NAME = "Stimulate2100";         // name of config entry
        private const string RECORDING_NAME_20 = "StimulateMEA2100";   // name of config entry up to version 2.0
        /// <summary>
        /// Placeholder text that Reset gives the string identity fields before any device data has
        /// been read.
        /// </summary>
        private const string TEXT_NA = "N/A";
        /// <summary>
        /// Written as the version attribute; Read stores the file's own value in Version, which
        /// decides whether range and resolution elements are applied.
        /// </summary>
        private const int CURRENT_VERSION = 2;


        private int _vendorId;

        /// <summary>
        /// Reset goes through the setters, so a new instance already has LastChangedValue set to
        /// VoltageResolution, the last notifying setter Reset calls.
        /// </summary>
        public PropertyStimulate2100()
        {
            Reset();
        }

        public enValue LastChangedValue { get; private set; }

        public int VendorID
        {
            get => _vendorId;
            set
            {
                _vendorId = value;
                LastChangedValue = enValue.VendorID;
                NotifyParameterChange();
            }
        }

        private int _productId;

        public int ProductID
        {
            get => _productId;
            set
            {
                _productId = value;
                LastChangedValue = enValue.ProductID;
                NotifyParameterChange();
            }
        }

        private int _bcdDevice;

        public int BCDDevice
        {
            get => _bcdDevice;
            set
            {
                _bcdDevice = value;
                LastChangedValue = enValue.BCDDevice;
                NotifyParameterChange();
            }
        }

        private string _deviceName;

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                _deviceName = value;
                LastChangedValue = enValue.DeviceName;
                NotifyParameterChange();
            }
        }

        private string _serialNumber;

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                LastChangedValue = enValue.SerialNumber;
                NotifyParameterChange();
            }
        }

        private string _hardwareVersion;

        public string HardwareVersion
        {
            get => _hardwareVersion;
            set
            {
                _hardwareVersion = value;
                LastChangedValue = enValue.HardwareVersion;
                NotifyParameterChange();
            }
        }

        private string _firmwareVersion;

        public string FirmwareVersion
        {
            get => _firmwareVersion;
            set
            {
                _firmwareVersion = value;
                LastChangedValue = enValue.FirmwareVersion;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Unlike the fields above, this property neither updates LastChangedValue nor calls
        /// NotifyParameterChange.
        /// </summary>
        public bool Stimulate { get; set; }


        private enStgMode _stgMode;

        public enStgMode StgMode
        {
            get => _stgMode;
            set
            {
                _stgMode = value;
                LastChangedValue = enValue.StgMode;
                NotifyParameterChange();
            }
        }

        private enBlankingMode _blankingMode;

        public enBlankingMode BlankingMode
        {
            get => _blankingMode;
            set
            {
                _blankingMode = value;
                LastChangedValue = enValue.BlankingMode;
                NotifyParameterChange();
            }
        }

        private long _currentRange;

        public long CurrentRange
        {
            get => _currentRange;
            set
            {
                _currentRange = value;
                LastChangedValue = enValue.CurrentRange;
                NotifyParameterChange();
            }
        }

        private int _currentResolution;

        public int CurrentResolution
        {
            get => _currentResolution;
            set
            {
                _currentResolution = value;
                LastChangedValue = enValue.CurrentResolution;
                NotifyParameterChange();
            }
        }

        private long _voltageRange;

        public long VoltageRange
        {
            get => _voltageRange;
            set
            {
                _voltageRange = value;
                LastChangedValue = enValue.VoltageRange;
                NotifyParameterChange();
            }
        }

        private int _voltageResolution;

        public int VoltageResolution
        {
            get => _voltageResolution;
            set
            {
                _voltageResolution = value;
                LastChangedValue = enValue.VoltageResolution;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Not written by Write or read by Read, so it keeps its Reset value unless set directly or
        /// copied by DeepCopy.
        /// </summary>
        public int MemorySizePerChannel { get; set; }

        /// <summary>
        /// Assigns defaults through the notifying setters, one field at a time. Read does not call
        /// it, so it is where the values that a file leaves out come from.
        /// </summary>
        public override void Reset()
        {
            // -1 marks an unknown USB identity; Write turns it into "0xFFFFFFFF", and Read's
            // base-16 parse turns that back into -1.
            VendorID = -1;
            ProductID = -1;
            BCDDevice = -1;
            DeviceName = TEXT_NA;
            SerialNumber = TEXT_NA;
            HardwareVersion = TEXT_NA;
            FirmwareVersion = TEXT_NA;
            Stimulate = false;
            StgMode = enStgMode.Voltage;
            BlankingMode = enBlankingMode.All;
            CurrentRange = 1500000;
            CurrentResolution = 50;
            VoltageRange = 12000000;
            VoltageResolution = 571;
            // 32 * 1048576 = 33554432.
            MemorySizePerChannel = 32 * 1048576; // = 32 MB
        }

        /// <summary>
        /// Copies every field from property into this instance, with Notify held false so that the
        /// individual setters run with notification off. It then sets LastChangedValue to All, sets
        /// Notify to the caller's notify argument for one NotifyParameterChange call, and finally
        /// restores the Notify value saved on entry.
        /// </summary>
        public override void DeepCopy(PropertyStimulate2100 property, bool notify)
        {
            var notifyState = Notify;

            Notify = false;
            BCDDevice = property.BCDDevice;
            DeviceName = property.DeviceName;
            FirmwareVersion = property.FirmwareVersion;
            HardwareVersion = property.HardwareVersion;
            ProductID = property.ProductID;
            SerialNumber = property.SerialNumber;
            StgMode = property.StgMode;
            VendorID = property.VendorID;
            Version = property.Version;
            Stimulate = property.Stimulate;
            StgMode = property.StgMode;
            BlankingMode = property.BlankingMode;
            CurrentRange = property.CurrentRange;
            CurrentResolution = property.CurrentResolution;
            VoltageRange = property.VoltageRange;
            VoltageResolution = property.VoltageResolution;
            MemorySizePerChannel = property.MemorySizePerChannel;
            LastChangedValue = enValue.All;
            // Whether this single call has an effect depends on the notify argument and not on the
            // state this object had before the copy.
            Notify = notify;
            NotifyParameterChange();

            Notify = notifyState; // restore to the state before deep copy
        }

        /// <summary>
        /// Builds a separate instance with Notify false during the copy and sets it to true before
        /// returning. The constructor's Reset still runs first with the new object's initial Notify
        /// value.
        /// </summary>
        public override PropertyStimulate2100 DeepCopy()
        {
            var propertyStimulate2100 = new PropertyStimulate2100 { Notify = false };
            propertyStimulate2100.BCDDevice = BCDDevice;
            propertyStimulate2100.DeviceName = DeviceName;
            propertyStimulate2100.FirmwareVersion = FirmwareVersion;
            propertyStimulate2100.HardwareVersion = HardwareVersion;
            propertyStimulate2100.ProductID = ProductID;
            propertyStimulate2100.SerialNumber = SerialNumber;
            propertyStimulate2100.StgMode = StgMode;
            propertyStimulate2100.VendorID = VendorID;
            propertyStimulate2100.Version = Version;
            propertyStimulate2100.Stimulate = Stimulate;
            propertyStimulate2100.StgMode = StgMode;
            propertyStimulate2100.BlankingMode = BlankingMode;
            propertyStimulate2100.CurrentRange = CurrentRange;
            propertyStimulate2100.CurrentResolution = CurrentResolution;
            propertyStimulate2100.VoltageRange = VoltageRange;
            propertyStimulate2100.VoltageResolution = VoltageResolution;
            propertyStimulate2100.MemorySizePerChannel = MemorySizePerChannel;
            propertyStimulate2100.Notify = true;

            return propertyStimulate2100;
        }

        /// <summary>
        ///     Reads the parameters for stimulation out of the xml configuration file
        /// </summary>
        /// <param name="reader">xml reader</param>
        public void Read(XmlReader reader)
        {
            Notify = false;

            reader.Read();
            // The return value is ignored; the call is there for its side effect of skipping
            // whitespace and comments so that reader.Name is the section element.
            reader.IsStartElement();
            if (RECORDING_NAME == reader.Name || RECORDING_NAME_20 == reader.Name)
            {
                // A missing version attribute makes GetAttribute return null, which int.Parse
                // rejects with an exception.
                Version = int.Parse(reader.GetAttribute("version"));
            }
            else
            {
                throw new FieldAccessException("Element " + RECORDING_NAME + " or " + RECORDING_NAME_20 + " not found.");
            }
            while (!
                (reader.NodeType == XmlNodeType.EndElement && (reader.Name == RECORDING_NAME || reader.Name == RECORDING_NAME_20)))
            {
                // Empty elements such as <SerialNumber/> are skipped, so the field keeps its
                // previous value. Names that match no case, including StimulationSetting itself,
                // are also passed over.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    switch (reader.Name)
                    {
                        case "DeviceName":
                            // ReadString consumes the element's text and leaves the reader on its
                            // end tag; the Read call at the bottom of the loop then moves past it.
                            DeviceName = reader.ReadString();
                            break;
                        case "VendorID":
                            // Base 16 accepts the "0x" prefix that Write adds, so "0x1234" yields
                            // 4660.
                            VendorID = Convert.ToInt32(reader.ReadString(), 16);
                            break;
                        case "ProductID":
                            ProductID = Convert.ToInt32(reader.ReadString(), 16);
                            break;
                        case "BCD":
                            BCDDevice = Convert.ToInt32(reader.ReadString(), 16);
                            break;
                        case "SerialNumber":
                            SerialNumber = reader.ReadString();
                            break;
                        case "HardwareVersion":
                            HardwareVersion = reader.ReadString();
                            break;
                        case "FirmwareVersion":
                            FirmwareVersion = reader.ReadString();
                            break;
                        case "Stimulate":
                            Stimulate = bool.Parse(reader.ReadString());
                            break;
                        case "StgMode":
                            // Enum.Parse needs the exact member name that Write produced with
                            // ToString, for example "Current". An unknown name throws.
                            StgMode = (enStgMode)Enum.Parse(typeof(enStgMode), reader.ReadString());
                            break;
                        case "BlankingMode":
                            BlankingMode = (enBlankingMode)Enum.Parse(typeof(enBlankingMode), reader.ReadString());
                            break;
                        case "CurrentRange":
                            // In a version-1 file these elements are ignored even if present, so
                            // the four range and resolution fields keep their current values (the
                            // Reset defaults on a fresh instance).
                            if (Version >= 2)
                            {
                                CurrentRange = XmlConvert.ToInt64(reader.ReadString());
                            }

                            break;
                        case "CurrentResolution":
                            if (Version >= 2)
                            {
                                CurrentResolution = XmlConvert.ToInt32(reader.ReadString());
                            }

                            break;
                        case "VoltageRange":
                            if (Version >= 2)
                            {
                                VoltageRange = XmlConvert.ToInt64(reader.ReadString());
                            }

                            break;
                        case "VoltageResolution":
                            if (Version >= 2)
                            {
                                VoltageResolution = XmlConvert.ToInt32(reader.ReadString());
                            }

                            break;
                    }
                // Stops the loop if the input ends before the section's end element is found.
                if (!reader.Read())
                {
                    break;
                }
            }

            Notify = true;
        }

        /// <summary>
        ///     Writing the stimulator properties to the xml configuration file
        /// </summary>
        /// <param name="writer">xml writer</param>
        public void Write(XmlWriter writer)
        {
            // The version attribute is always CURRENT_VERSION, whatever value Version holds, so a
            // section loaded as version 1 is saved as version 2.
            writer.WriteStartElement(RECORDING_NAME);
            writer.WriteAttributeString("version", CURRENT_VERSION.ToString());
            writer.WriteElementString("DeviceName", DeviceName);
            // X4 pads to at least four hex digits: 255 becomes "0x00FF", while a negative value
            // prints all eight digits.
            writer.WriteElementString("VendorID", @"0x" + VendorID.ToString(@"X4"));
            writer.WriteElementString("ProductID", @"0x" + ProductID.ToString(@"X4"));
            writer.WriteElementString("BCD", @"0x" + BCDDevice.ToString(@"X4"));
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteElementString("HardwareVersion", HardwareVersion);
            writer.WriteElementString("FirmwareVersion", FirmwareVersion);
            // Groups the stimulation settings in a child element; Read does not require this
            // nesting because it scans every node in the section.
            writer.WriteStartElement("StimulationSetting");
            writer.WriteElementString("Stimulate", Stimulate.ToString());
            writer.WriteElementString("StgMode", StgMode.ToString());
            writer.WriteElementString("BlankingMode", BlankingMode.ToString());
            writer.WriteElementString("CurrentRange", CurrentRange.ToString());
            writer.WriteElementString("CurrentResolution", CurrentResolution.ToString());
            writer.WriteElementString("VoltageRange", VoltageRange.ToString());
            writer.WriteElementString("VoltageResolution", VoltageResolution.ToString());
            writer.WriteEndElement();
            // Closes the RECORDING_NAME element that Read looks for as its end marker; the
            // previous call closes StimulationSetting.
            writer.WriteEndElement();
        }
    }
}
