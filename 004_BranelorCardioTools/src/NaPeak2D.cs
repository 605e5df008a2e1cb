/*
 * Carries one propagation event across a cluster: cluster and pacemaker IDs, a time stamp, and
 * per-channel latencies keyed by channel ID, with interpolated latencies kept in a separate
 * dictionary. Write flattens both dictionaries into attributes of a single NaPeak2D element, and
 * Read rebuilds them from those attribute names.
 */
using Branelor.MathTools;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.CardioTools
{
    public class NaPeak2D
    {
        const string _cXMLTag = "NaPeak2D";

        #region properties

        /// <summary>
        /// cluster id the data object belongs to, may be -1 for channels not belonging to a cluster
        /// </summary>
        public int ClusterID { get; set; }

        /// <summary>
        /// pacemaker which fired for the given time stamp (?)
        /// </summary>
        public int PaceMakerID { get; set; }

        /// <summary>
        /// time stamp of the leading edge in the given cluster in microseconds
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// latencies relative to given time stamp
        /// </summary>
        public Dictionary<int, long> Latencies { get; set; }

        /// <summary>
        /// interpolated latencies
        /// </summary>
        public Dictionary<int, long> InterpolatedLatencies { get; set; }

        #endregion properties
        #region construction and initialization

        /// <summary>
        /// -1 marks the IDs and time stamp as unset; both dictionaries start empty so that Read can
        /// add to them.
        /// </summary>
        public NaPeak2D()
        {
            ClusterID = -1;
            PaceMakerID = -1;
            TimeStamp = -1;
            Latencies = new Dictionary<int, long>();
            InterpolatedLatencies = new Dictionary<int, long>();
        }

        #endregion construction and initialization
        #region serialization and deserialization

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(_cXMLTag);
            writer.WriteAttributeString("ClusterID", ClusterID.ToString());
            writer.WriteAttributeString("PaceMakerID", PaceMakerID.ToString());
            writer.WriteAttributeString("TimeStamp", TimeStamp.ToString());

            // Each entry becomes one attribute named by a prefix plus the channel ID. For example,
            // channel 12 with latency 340 gives LAT_12="340", while interpolated entries use
            // LATI_.
            foreach (var lat in Latencies)
            {
                string chName = "LAT_" + lat.Key;
                writer.WriteAttributeString(chName, lat.Value.ToString());
            }

            foreach (var lat in InterpolatedLatencies)
            {
                string chName = "LATI_" + lat.Key;
                writer.WriteAttributeString(chName, lat.Value.ToString());
            }

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();

            // Same element check as in NaPeak: after MoveToContent the current node must be named
            // NaPeak2D.
            if (_cXMLTag != reader.Name)
            {
                throw new FieldAccessException("Unhandled Keyword in XLM file found!");
            }

            if (reader.GetAttribute("ClusterID") != null)
            {
                ClusterID = int.Parse(reader.GetAttribute("ClusterID"));
            }
            if (reader.GetAttribute("PaceMakerID") != null)
            {
                PaceMakerID = int.Parse(reader.GetAttribute("PaceMakerID"));
            }
            if (reader.GetAttribute("TimeStamp") != null)
            {
                TimeStamp = long.Parse(reader.GetAttribute("TimeStamp"));
            }

            // Starts at index 3 because Write emits ClusterID, PaceMakerID and TimeStamp first;
            // the remaining attributes are matched by prefix.
            for (int i = 3; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                if (reader.Name.Contains("LAT_"))
                {
                    // Remove(0, 4) strips "LAT_" to leave the channel ID, so LAT_12 gives 12.
                    // Dictionary.Add throws on a channel that is already present, so this expects
                    // the dictionaries to start empty.
                    Latencies.Add(int.Parse(reader.Name.Remove(0, 4)), long.Parse(reader.Value));
                }
                else if (reader.Name.Contains("LATI_"))
                {
                    // LATI_ is five characters long, hence Remove(0, 5).
                    InterpolatedLatencies.Add(int.Parse(reader.Name.Remove(0, 5)), long.Parse(reader.Value));
                }
            }
        }
        #endregion serialization and deserialization
    }
}
