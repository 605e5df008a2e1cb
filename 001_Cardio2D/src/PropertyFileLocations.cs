/*
 * Holds three folder paths, for raw data, results and log files, each starting as an empty string.
 * The paths are stored in XML as a Location element with RawData, Results and LogFile children.
 * Write emits that element at the writer's current position. Read expects the next node to be the
 * Location start element and reads until its end tag.
 */
using System;
using System.Xml;

namespace Cardio2D
{
    class PropertyFileLocations
    {
        private string rawDataPath = "";
        public string RawDataPath { get { return rawDataPath; } set { rawDataPath = value; } }

        private string resultsPath = "";
        public string ResultsPath { get { return resultsPath; } set { resultsPath = value; } }

        private string logPath = "";
        public string LogPath { get { return logPath; } set { logPath = value; } }

        public PropertyFileLocations()
        {
        }

        /// <summary>
        /// The element name shared by Write and Read, which Read checks before reading anything.
        /// </summary>
        private const string name = "Location";

        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);

            writer.WriteElementString("RawData", rawDataPath);
            writer.WriteElementString("Results", resultsPath);
            writer.WriteElementString("LogFile", logPath);

            writer.WriteEndElement();
        }

        internal void Read(XmlReader reader)
        {
            reader.Read();
            // The result is discarded; the call only moves the reader past whitespace to the next
            // content node.
            reader.IsStartElement();

            if (name != reader.Name)
            {
                // Thrown when the reader is not positioned on a Location element, so settings
                // written in another layout are rejected.
                throw new System.FieldAccessException("Cannot read location info from settings file.");
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) { break; }
                // Empty elements are skipped, so a path written as an empty tag keeps its current
                // value. Children with other names are passed over.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("RawData" == reader.Name) { RawDataPath = reader.ReadString(); }
                    if ("Results" == reader.Name) { ResultsPath = reader.ReadString(); }
                    if ("LogFile" == reader.Name) { LogPath = reader.ReadString(); }
                }
            }
        }
    }
}
