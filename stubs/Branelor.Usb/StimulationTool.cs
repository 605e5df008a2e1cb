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
