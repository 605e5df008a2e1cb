// Stand-in for the vendor's stimulation tool library (namespace Branelor.StimulationTool) and the driver's
// device serial constants, which can't be had: only the members the program calls.
using System;
using System.Xml;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// Settings of the stimulation tool. The stand-in has no settings of its own: it writes one empty, versioned
    /// element and reads it back, so that the settings after it in the same file stay in place.
    /// </summary>
    public class SettingsStimulationTool
    {
        private const string ElementName = "StimulationTool";
        private const int CurrentVersion = 1;

        /// <summary>
        /// The version of the element last read.
        /// </summary>
        public int Version { get; private set; } = CurrentVersion;

        /// <summary>
        /// Writes the settings element.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(ElementName);
            writer.WriteAttributeString("Version", CurrentVersion.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the settings element: the next element of the reader, up to its end.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            if (!reader.IsStartElement(ElementName))
                throw new FieldAccessException("Element " + ElementName + " not found.");
            Version = int.Parse(reader.GetAttribute("Version"));
            if (reader.IsEmptyElement) return;
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name == ElementName)) { }
        }

        /// <summary>
        /// A copy of these settings.
        /// </summary>
        public SettingsStimulationTool DeepCopy()
        {
            return new SettingsStimulationTool { Version = Version };
        }
    }
    /// <summary>
    /// A point of a stimulus pattern: how long (µs) a value holds.
    /// </summary>
    public class DataPoint
    {
        public DataPoint(long time, int value)
        {
            Time = time;
            Value = value;
        }

        public long Time { get; set; }

        public int Value { get; set; }
    }

    /// <summary>
    /// Settings of a stimulator of the stimulation tool.
    /// </summary>
    public class SettingsStimulator
    {
        public enum enArtefactSuppression
        {
            Blanking_ElectrodeDisconnect,
            Blanking_ElectrodeKeepConnected,
            VoltageBlanking_ElectrodeDisconnect,
            OpenFuseSwitch,
            OpenFuseSwitchAndList1,
            Buffer
        }
    }

    /// <summary>
    /// The stimulation tool of the program: the view where the user picks stimulation sites. The stand-in has no
    /// stimulator to offer and shows so.
    /// </summary>
    public class StimulationToolApp
    {
        private readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> sites = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();

        public System.Windows.Forms.Control SelectionView { get; } = new System.Windows.Forms.Label
        {
            Text = "No stimulator of the stimulation tool is available.",
            Dock = System.Windows.Forms.DockStyle.Fill,
            TextAlign = System.Drawing.ContentAlignment.MiddleCenter
        };

        /// <summary>
        /// Drops the stimulation sites chosen on an MEA.
        /// </summary>
        public void RemoveSites(int meaID)
        {
            sites.Remove(meaID);
        }
    }
}

namespace Branelor
{
    /// <summary>
    /// Serial number suffixes by which the driver tells the filter devices apart.
    /// </summary>
    public static class BranelorDeviceSerialIDsFilter
    {
        public static class Values
        {
            public const string SerialNameAnalogPostFilter = "-APF";
            public const string SerialNameDigitalPostFilter = "-DPF";
        }
    }
}
