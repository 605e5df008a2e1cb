using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// This class wraps and manages meta data used by the dispatcher application and the application using the dispatcher
    /// </summary>
    public class Configuration
    {
        private const string xmlRootConfiguration = "Configuration";

        private System.Collections.Generic.List<Device> listDevices;
        private string strFileName;
        private bool boolPowerUser;
        private bool booleanRecord;
        private bool boolSimulate;
        private string strSimulateFile;

        #region Properties
        #region PossibleDevices

        public System.Collections.Generic.List<Device> PossibleDevices
        {
            get { return listDevices; }
            private set { listDevices = value; }
        }
        #endregion

        #region FileName

        public string FileName
        {
            get { return strFileName; }
            set { strFileName = value; }
        }
        #endregion

        #region PowerUser

        public bool PowerUser
        {
            get { return boolPowerUser; }
            set { boolPowerUser = value; }
        }
        #endregion

        #region Record

        public bool Record
        {
            get { return booleanRecord; }
            set { booleanRecord = value; }
        }
        #endregion

        #region Simulate

        public bool Simulate
        {
            get { return boolSimulate; }
            set { boolSimulate = value; }
        }
        #endregion

        #region SimulateFile

        public string SimulateFile
        {
            get { return strSimulateFile; }
            set { strSimulateFile = value; }
        }
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an empty configuration
        /// </summary>
        public Configuration()
        {
            this.PossibleDevices = new List<Device>();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns if the device is allowd to connect or not
        /// </summary>
        /// <param name="vendorID">The vendor ID of the device</param>
        /// <param name="productID">The product ID of the device</param>
        /// <returns>true if the desired device is allowed to connect, otherwise false</returns>
        public bool DeviceAllowed(int vendorID, int productID)
        {
            return Configuration.DeviceAllowed(vendorID, productID, PossibleDevices);
        }

        /// <summary>
        /// Static method to check if a device is present in a configuration
        /// </summary>
        /// <param name="vendorID">The vendor ID of the device</param>
        /// <param name="productID">The product ID of the device</param>
        /// <param name="devices">The list of good devices that are allowed to connect</param>
        /// <returns>true if the desired device is allowed to connect, otherwise false</returns>
        public static bool DeviceAllowed(int vendorID, int productID, List<Device> devices)
        {
            foreach (Device device in devices)
            {
                if (device.VendorID != vendorID)
                    continue;
                if (device.ProductID == productID)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the configuration for a device
        /// </summary>
        /// <param name="vendorID">The vendor ID of the device</param>
        /// <param name="productID">The product ID of the device</param>
        /// <returns>
        /// If the device is present in the configuration the desired device object is returned.
        /// If the device is not configured, null is returned.
        /// </returns>
        public Device GetDevice(int vendorID, int productID)
        {
            return Configuration.GetDevice(vendorID, productID, this.PossibleDevices);
        }

        /// <summary>
        /// Gets the configuration for a device
        /// </summary>
        /// <param name="vendorID">The vendor ID of the device</param>
        /// <param name="productID">The product ID of the device</param>
        /// <param name="devices">The list of good devices that are allowed to connect</param>
        /// <returns>
        /// If the device is present in the list of configured devices the desired device object is returned.
        /// If the device is not configured, null is returned.
        /// </returns>
        public static Device GetDevice(int vendorID, int productID, List<Device> devices)
        {
            foreach (Device device in devices)
            {
                if (device.VendorID != vendorID)
                    continue;

                if (device.ProductID == productID)
                    return device;
            }

            return null;
        }

        /// <summary>
        /// Gets all possible MEA layouts that could be connected to a device
        /// </summary>
        /// <param name="vendorID">The vendor ID of the device</param>
        /// <param name="productID">The product ID of the device</param>
        /// <param name="meaConnectorType">Returns the Chip MeaLayouts of this specific connector type.</param>
        public List<enLayout> GetMEALayouts(int vendorID, int productID, enMEAConnector meaConnectorType)
        {
            return Configuration.GetMEALayouts(vendorID, productID, this.PossibleDevices, meaConnectorType);
        }

        /// <summary>
        /// Gets all possible MEA layouts that could be connected to a device
        /// </summary>
        /// <param name="vendorID">The vendor ID of the device</param>
        /// <param name="productID">The product ID of the device</param>
        /// <param name="devices">The list of good devices that are allowed to connect</param>
        /// <param name="meaConnectorType">Returns the Chip MeaLayouts of this specific connector type.</param>
        public static List<enLayout> GetMEALayouts(int vendorID, int productID, List<Device> devices, enMEAConnector meaConnectorType)
        {
            List<enLayout> allLayouts = new List<enLayout>();
            foreach (Device device in devices)
            {
                if (device.VendorID != vendorID)
                    continue;

                if (device.ProductID == productID)
                {
                    // Fill list of layouts of the matching connector
                    foreach (MEAConnector meaCon in device.MEAConnectors)
                    {
                        if (meaCon.MEAConnectorType == meaConnectorType)
                        {
                            foreach (MEAChip chip in meaCon.Chips)
                                allLayouts.Add(chip.ChipLayout);

                            return allLayouts;
                        }
                    }
                }
            }

            return allLayouts;
        }

        /// <summary>
        /// Gets a ChipConfiguration for a given ChipLayout
        /// </summary>
        /// <param name="vendorID">The vendor ID of the device</param>
        /// <param name="productID">The product ID of the device</param>
        /// <param name="chipLayout">The desired ChipLayout</param>
        public MEAChip GetMEAChip(int vendorID, int productID, enLayout chipLayout)
        {
            foreach (Configuration.Device device in this.PossibleDevices)
            {
                if (device.VendorID != vendorID)
                    continue;

                if (device.ProductID != productID)
                    continue;

                Configuration.MEAChip ccFound = device.GetMEAChip(chipLayout);
                if (ccFound == null)
                    continue;

                return ccFound;
            }

            return null;
        }

        /// <summary>
        /// Reads a configuration from disk.
        /// The full path and name of the configuration must be set in the property Configuration.FileName
        /// </summary>
        /// <returns>true in case of success, otherwise false</returns>
        public bool Read()
        {
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            using (XmlReader readerXml = XmlReader.Create(this.FileName, xmlSettings))
            {
                readerXml.Read();
                readerXml.IsStartElement();
                if (Configuration.xmlRootConfiguration != readerXml.Name)
                {
                    throw new System.FieldAccessException("Cannot find root element 'Configuration'.");
                }

                while (readerXml.Read())
                {
                    if (readerXml.NodeType == XmlNodeType.EndElement &&
                        readerXml.Name == Configuration.xmlRootConfiguration)
                    {
                        break;
                    }

                    if (readerXml.NodeType != XmlNodeType.Element || readerXml.IsEmptyElement)
                    {
                        continue;
                    }

                    if ("PowerUser" == readerXml.Name)
                    {
                        this.PowerUser = Boolean.Parse(readerXml.ReadString());
                    }

                    if ("Record" == readerXml.Name)
                    {
                        this.Record = Boolean.Parse(readerXml.ReadString());
                    }

                    if ("Simulate" == readerXml.Name)
                    {
                        this.Simulate = Boolean.Parse(readerXml.ReadString());
                    }

                    if ("SimulateFile" == readerXml.Name)
                    {
                        this.SimulateFile = readerXml.ReadString();
                    }
                    
                    if ("PossibleDevices" == readerXml.Name)
                    {
                        this.PossibleDevices.Clear();
                        int countDevices = Int32.Parse(readerXml.GetAttribute("count"));
                        for (int i = 0; i < countDevices; i++)
                        {
                            Device newDevice = new Device();
                            newDevice.Read(readerXml);
                            this.PossibleDevices.Add(newDevice);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes a configuration to disk.
        /// The full path and name of the configuration must be set in the property Configuration.FileName
        /// </summary>
        /// <returns>true in case of success, otherwise false</returns>
        public bool Write()
        {
            if (string.IsNullOrEmpty(this.FileName))
                return false;
            
            XmlWriterSettings xmlsettings = new XmlWriterSettings { Indent = true, IndentChars = "  " };

            using (XmlWriter writer = XmlWriter.Create(this.FileName, xmlsettings))
            {
                // add the root element
                writer.WriteStartElement(Configuration.xmlRootConfiguration);

                writer.WriteElementString("PowerUser", this.PowerUser.ToString());

                writer.WriteElementString("Record", this.Record.ToString());

                writer.WriteElementString("Simulate", this.Simulate.ToString());

                writer.WriteElementString("SimulateFile", this.SimulateFile);

                writer.WriteStartElement("PossibleDevices");
                writer.WriteAttributeString("count",this.PossibleDevices.Count.ToString());
                foreach (Device dev in this.PossibleDevices)
                {
                    dev.Write(writer);
                }
                writer.WriteEndElement();

                // close the root element
                writer.WriteEndElement();

                writer.Flush();


                writer.Close();
            }

            return true;
        }
        #endregion

        #region Subclass MEAChip
        /// <summary>
        /// A specifc MEA chip layout of a MEA connector
        /// </summary>
        public class MEAChip
        {
            private const string xmlRootMEAChip = "Chip";

            #region Private fields

            private enLayout chipLayout;

            private enChannelRouting channelRouting;

            private List<string> listWells;
            #endregion

            #region Public properties
            #region ChipLayout

            /// <summary>
            /// Gets the layout of the chip 
            /// </summary>
            public enLayout ChipLayout
            {
                get { return this.chipLayout; }
                private set { this.chipLayout = value; }
            }
            #endregion

            #region ChannelRouting

            /// <summary>
            /// Gets the channel routing of the chip
            /// </summary>
            public enChannelRouting ChannelRouting
            {
                get { return this.channelRouting; }
                private set { this.channelRouting = value; }
            }
            #endregion

            #region Wells

            /// <summary>
            /// Gets the wells.
            /// </summary>
            public List<string> Wells
            {
                get { return this.listWells; }
                private set { this.listWells = value; }
            }
            #endregion
            #endregion

            #region Overrides
            /// <summary>
            /// Creates a new instance of the class.
            /// </summary>
            public MEAChip()
            {
                this.Wells = new List<string>();
            }
            #endregion


            #region Read / Write information from disk
            /// <summary>
            /// Read the information from disk
            /// </summary>
            public void Read(XmlReader reader)
            {
                bool end = false;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.EndElement:
                            if (reader.Name == MEAChip.xmlRootMEAChip)
                            { end = true; }
                            break;
                        case XmlNodeType.Element:
                            if (!reader.IsEmptyElement)
                            {
                                if ("ChipLayout" == reader.Name)
                                {
                                    this.ChipLayout = (enLayout)System.Enum.Parse(typeof(enLayout), reader.ReadString());
                                }

                                if ("ChannelRouting" == reader.Name)
                                {
                                    string strRouting = reader.ReadString();
                                    if (strRouting == "Default")
                                    {
                                        this.ChannelRouting = enChannelRouting.Undefined;
                                    }
                                    else
                                    {
                                        this.ChannelRouting = (enChannelRouting)System.Enum.Parse(typeof(enChannelRouting), strRouting);
                                    }
                                }

                                if ("Wells" == reader.Name)
                                {
                                    this.Wells.Clear();

                                    int countWells = System.Int32.Parse(reader.GetAttribute("count"));
                                    while (reader.Read())
                                    {
                                        if ((XmlNodeType.EndElement == reader.NodeType) && (reader.Name == "Wells"))
                                            break;

                                        if ((XmlNodeType.Element == reader.NodeType) && (false == reader.IsEmptyElement))
                                        {
                                            if ("WellDescription" == reader.Name)
                                            {
                                                this.Wells.Add(reader.ReadString());
                                            }
                                        }
                                    }
                                }
                            }

                            break;
                        default:
                            break;
                    }

                    if (end)
                    { break; }
                }

            }

            /// <summary>
            /// Write the information to disk
            /// </summary>
            public void Write(XmlWriter writer)
            {
                writer.WriteStartElement(MEAChip.xmlRootMEAChip);
                writer.WriteElementString("ChipLayout", this.ChipLayout.ToString());
                writer.WriteElementString("ChannelRouting", this.ChannelRouting.ToString());
                writer.WriteStartElement("Wells");
                writer.WriteAttributeString("count", this.Wells.Count.ToString());
                foreach (string strName in this.Wells)
                {
                    writer.WriteElementString("WellDescription", strName);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            #endregion

        }
        #endregion

        #region Subclass MEAConnector
        /// <summary>
        /// A specific MEA Connector
        /// </summary>
        public class MEAConnector
        {
            #region XML constants
            private const string xmlRootMEAConnector = "MEAConnector";
            #endregion

            #region Private fields
            private enMEAConnector enMEAConnectorType;

            private int intMaxParallelChips;

            private List<MEAChip> listChips;
            #endregion

            #region Public properties

            #region MEAConnectorType

            /// <summary>
            /// Gets the MEA connector type
            /// </summary>
            public enMEAConnector MEAConnectorType
            {
                get { return this.enMEAConnectorType; }
                private set { this.enMEAConnectorType = value; }
            }
            #endregion

            #region MaxParallelChips

            /// <summary>
            /// Gets the maximum number of parallel chips of this connector
            /// </summary>
            public int MaxParallelChips
            {
                get { return this.intMaxParallelChips; }
                private set { this.intMaxParallelChips = value; }
            }
            #endregion

            #region Chips

            /// <summary>
            /// Gets the chips.
            /// </summary>
            public List<MEAChip > Chips
            {
                get { return this.listChips; }
                private set { this.listChips = value; }
            }
            #endregion
            #endregion

            #region Overrides
            /// <summary>
            /// Creates a new instance of the class.
            /// </summary>
            public MEAConnector()
            {
                this.Chips = new List<MEAChip>();
            }
            #endregion


            #region Read / Write information from disk
            /// <summary>
            /// Read the information from disk
            /// </summary>
            public void Read(XmlReader reader)
            {
                bool end = false;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.EndElement:
                            if (reader.Name == MEAConnector.xmlRootMEAConnector)
                            { end = true; }
                            break;
                        case XmlNodeType.Element:
                            if (!reader.IsEmptyElement)
                            {
                                if ("MEAConnectorType" == reader.Name)
                                {
                                    this.MEAConnectorType = (enMEAConnector)System.Enum.Parse(typeof(enMEAConnector), reader.ReadString());
                                }

                                if ("MaxParallelChips" == reader.Name)
                                {
                                    this.MaxParallelChips = System.Int32.Parse(reader.ReadString());
                                }

                                if ("Chips" == reader.Name)
                                {
                                    this.Chips.Clear();
                                    int countChips = System.Int32.Parse(reader.GetAttribute("count"));
                                    int cntChip = 0;

                                    while (cntChip < countChips)
                                    {
                                        MEAChip chip = new MEAChip();
                                        chip.Read(reader);
                                        this.Chips.Add(chip);
                                        cntChip++;
                                    }
                                }
                            }

                            break;
                        default:
                            break;
                    }

                    if (end)
                    { break; }
                }

            }

            /// <summary>
            /// Write the information to disk
            /// </summary>
            public void Write(XmlWriter writer)
            {
                writer.WriteStartElement(MEAConnector.xmlRootMEAConnector);
                writer.WriteElementString("MEAConnectorType", this.MEAConnectorType.ToString());
                writer.WriteElementString("MaxParallelChips", this.MaxParallelChips.ToString());

                writer.WriteStartElement("Chips");
                writer.WriteAttributeString("count", this.Chips.Count.ToString());
                foreach (MEAChip chip in this.Chips)
                {
                    chip.Write(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            #endregion

        }
        #endregion

        #region Subclass Device
        /// <summary>
        /// A device MEA device that is physically present on the system.
        /// </summary>
        public class Device
        {
            #region XML constants
            private const string xmlRootDevice = "Device";
            #endregion

            #region Private fields
            private string strDeviceName;
            private int intVendorID;
            private int intProductID;
            private int intBCDDevice;
            private int intMaxParallelMEAConnectors;

            private List<MEAConnector> listMEAConnectors;
            #endregion

            #region Public properties

            #region DeviceName

            /// <summary>
            /// Gets the device name.
            /// </summary>
            public string DeviceName
            {
                get { return this.strDeviceName; }
                private set { this.strDeviceName = value; }
            }
            #endregion

            #region VendorID

            /// <summary>
            /// Gets the vendor ID.
            /// </summary>
            public int VendorID
            {
                get { return this.intVendorID; }
                private set { this.intVendorID = value; }
            }
            #endregion

            #region ProductID

            /// <summary>
            /// Gets the product ID.
            /// </summary>
            public int ProductID
            {
                get { return this.intProductID; }
                private set { this.intProductID = value; }
            }
            #endregion

            #region BCDDevice

            /// <summary>
            /// Gets the BCD device version.
            /// </summary>
            public int BCDDevice
            {
                get { return this.intBCDDevice; }
                private set { this.intBCDDevice = value; }
            }
            #endregion

            #region MaxParallelMEAConnectors

            /// <summary>
            /// Gets the maximum number of parallel MEA connectors.
            /// </summary>
            public int MaxParallelMEAConnectors
            {
                get { return this.intMaxParallelMEAConnectors; }
                private set { this.intMaxParallelMEAConnectors = value; }
            }
            #endregion

            #region MEAConnectors

            /// <summary>
            /// Gets the MEA connectors of the device
            /// </summary>
            public List<MEAConnector> MEAConnectors
            {
                get { return this.listMEAConnectors; }
                private set { this.listMEAConnectors = value; }
            }
            #endregion
            #endregion

            #region Overrides
            /// <summary>
            /// Creates a new instance of the class.
            /// </summary>
            public Device()
            {
                this.MEAConnectors = new List<MEAConnector>();
            }
            #endregion

            #region Public methods

            /// <summary>
            /// Returns a specific MEAChip configuration that is managed by this device
            /// </summary>
            /// <param name="chipLayout">The desired layout</param>
            /// <returns>The matching chip configuration. If no matching chip configuration was found, null is returned</returns>
            public MEAChip GetMEAChip(enLayout chipLayout)
            {
                foreach (MEAConnector meaCon in this.MEAConnectors)
                {
                    foreach (MEAChip chipItem in meaCon.Chips)
                    {
                        if (chipItem.ChipLayout == chipLayout)
                        {
                            return chipItem;
                        }
                    }
                }

                return null;
            }
            #endregion

            #region Read / Write information from disk

            /// <summary>
            /// Read the information from disk
            /// </summary>
            public void Read(XmlReader reader)
            {
                bool end = false;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.EndElement:
                            if (reader.Name == Device.xmlRootDevice)
                            { end = true; }
                            break;
                        case XmlNodeType.Element:
                            if (!reader.IsEmptyElement)
                            {
                                if ("DeviceName" == reader.Name)
                                {
                                    this.DeviceName = reader.ReadString();
                                }

                                if ("VendorID" == reader.Name)
                                {
                                    this.VendorID = System.Convert.ToInt32(reader.ReadString(), 16);
                                }

                                if ("ProductID" == reader.Name)
                                {
                                    this.ProductID = System.Convert.ToInt32(reader.ReadString(), 16);
                                }

                                if ("BCDDevice" == reader.Name)
                                {
                                    this.BCDDevice = System.Convert.ToInt32(reader.ReadString(), 16);
                                }

                                if ("MaxParallelMEAConnectors" == reader.Name)
                                {
                                    this.MaxParallelMEAConnectors = System.Int32.Parse(reader.ReadString());
                                }

                                if ("MEAConnectors" == reader.Name)
                                {
                                    this.MEAConnectors.Clear();
                                    int countConnectors = System.Int32.Parse(reader.GetAttribute("count"));
                                    int cntConnector = 0;

                                    while (cntConnector < countConnectors)
                                    {
                                        MEAConnector con = new MEAConnector();
                                        con.Read(reader);
                                        this.MEAConnectors.Add(con);
                                        cntConnector++;
                                    }
                                }
                            }

                            break;
                        default:
                            break;
                    }

                    if (end)
                    { break; }
                }
            }

            /// <summary>
            /// Write the information to disk
            /// </summary>
            public void Write(XmlWriter writer)
            {
                writer.WriteStartElement(Device.xmlRootDevice);
                writer.WriteElementString("DeviceName", this.DeviceName);
                writer.WriteElementString("VendorID", "0x" + this.VendorID.ToString("X"));
                writer.WriteElementString("ProductID", "0x" + this.ProductID.ToString("X"));
                writer.WriteElementString("BCDDevice", "0x" + this.BCDDevice.ToString("X"));
                writer.WriteElementString("MaxParallelMEAConnectors", this.MaxParallelMEAConnectors.ToString());

                writer.WriteStartElement("MEAConnectors");
                writer.WriteAttributeString("count", this.MEAConnectors.Count.ToString());
                foreach (MEAConnector con in this.MEAConnectors)
                {
                    con.Write(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            #endregion
        }
        #endregion
    }
}
