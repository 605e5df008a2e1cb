/*
 * Holds one propagation path: cluster and pacemaker IDs, a timestamp, one separate Section named
 * Complete and an ordered list of Sections. Each Section gives from and to channel IDs, a distance
 * and a latency, from which a velocity is derived. Write emits a PropagationPath element holding a
 * Complete element and a Sections element with a Count attribute. Read walks the same layout back,
 * relying on that count and on each Section.Read scanning forward to the next Section node. Read
 * and Write must therefore stay in step, since reordering elements or dropping Count breaks
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.CardioTools
{
    /// <summary>
    /// This class contains the definition of the propagation path of a certain ectopic beat from its start (first cardiac tissue which contracted out of regular) to the current position.
    /// </summary>
    public class PropagationPath
    {
        private int m_nClusterID;
        private int m_nPaceMakerID;
        private long m_nStamp;
        /// <summary>
        /// Kept apart from Sections and serialized inside its own Complete element; the constructor
        /// does not leave it null.
        /// </summary>
        private PropagationPath.Section m_theComplete;
        private List<PropagationPath.Section> m_theSections;
        private const int k_iVersion = 1;
        private const string m_sXmlName = "PropagationPath";
        
        public int ClusterID
        {
            get
            {
                return this.m_nClusterID;
            }
            set
            {
                this.m_nClusterID = value;
            }
        }

        public int PaceMakerID
        {
            get
            {
                return this.m_nPaceMakerID;
            }
            set
            {
                this.m_nPaceMakerID = value;
            }
        }

        public long TimeStamp
        {
            get
            {
                return this.m_nStamp;
            }
            set
            {
                this.m_nStamp = value;
            }
        }

        public PropagationPath.Section Complete
        {
            get
            {
                return this.m_theComplete;
            }
            set
            {
                this.m_theComplete = value;
            }
        }

        public List<PropagationPath.Section> Sections
        {
            get
            {
                return this.m_theSections;
            }
            set
            {
                this.m_theSections = value;
            }
        }

        /// <summary>
        /// Numeric values start at -1, which Read keeps for any attribute that is absent; Complete
        /// and Sections are created here so Write works on a fresh instance.
        /// </summary>
        public PropagationPath()
        {
            this.ClusterID = -1;
            this.PaceMakerID = -1;
            this.TimeStamp = -1L;
            this.Complete = new PropagationPath.Section();
            this.Sections = new List<PropagationPath.Section>();
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("PropagationPath");
            // Version is written as the literal 1; Read does not look at it.
            writer.WriteAttributeString("Version", "1");
            writer.WriteAttributeString("ClusterID", this.ClusterID.ToString());
            writer.WriteAttributeString("PaceMakerID", this.PaceMakerID.ToString());
            writer.WriteAttributeString("TimeStamp", this.TimeStamp.ToString());
            writer.WriteStartElement("Complete");
            // A null Complete still yields an empty Complete element, keeping the element layout
            // that Read walks through.
            this.Complete?.Write(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("Sections");
            // Read uses Count to decide how many Section.Read calls to make, so it must match the
            // number of Section elements written below.
            writer.WriteAttributeString("Count", this.Sections.Count.ToString());
            foreach (Section section in this.Sections)
                section.Write(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Skips leading nodes such as the declaration and whitespace until the first start
            // element, which must be PropagationPath or a FieldAccessException is thrown.
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    if ("PropagationPath" != reader.Name)
                        throw new FieldAccessException("PropagationPath");
                    // Each attribute is optional; when absent the current value is kept (-1 on a
                    // fresh object), while a present value that is not a valid number makes Parse
                    // throw.
                    if (reader.GetAttribute("ClusterID") != null)
                        this.ClusterID = int.Parse(reader.GetAttribute("ClusterID"));
                    if (reader.GetAttribute("PaceMakerID") != null)
                        this.PaceMakerID = int.Parse(reader.GetAttribute("PaceMakerID"));
                    if (reader.GetAttribute("TimeStamp") != null)
                        this.TimeStamp = long.Parse(reader.GetAttribute("TimeStamp"));
                    // Walks the children until the closing PropagationPath tag; end tags of
                    // Complete and Sections match none of the branches below and are passed over.
                    while (reader.Read())
                    {
                        if ("PropagationPath" == reader.Name && reader.NodeType == XmlNodeType.EndElement)
                            break;
                        else if ("Complete" == reader.Name && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // A new Section replaces the old one; its Read moves the reader
                            // forward to the Section element nested inside Complete.
                            this.Complete = new PropagationPath.Section();
                            this.Complete.Read(reader);
                        }
                        else if ("Sections" == reader.Name && !reader.IsEmptyElement && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Existing sections are discarded only when a non-empty Sections
                            // element is met; a self-closing Sections element leaves the list as
                            // it was.
                            this.Sections.Clear();
                            // Count is required here, since a missing attribute makes int.Parse
                            // throw. With Count 3, three Section.Read calls each advance to the
                            // next Section element in document order.
                            int num = int.Parse(reader.GetAttribute("Count"));
                            for (int index = 0; index < num; ++index)
                            {
                                PropagationPath.Section section = new PropagationPath.Section();
                                section.Read(reader);
                                this.Sections.Add(section);
                            }
                        }
                    }
                    // Only the first top-level element is handled; the outer loop stops after it.
                    break;
                }
            }
        }

        /// <summary>
        /// This class defines a portion of a certain propagation path
        /// </summary>
        public class Section
        {
            private const int k_iVersion = 1;
            private const string m_sXmlName = "Section";
            private int m_nFromChID;
            private int m_nToChID;
            private int m_nDistance;
            private long m_nLatency;
            public int FromChID
            {
                get
                {
                    return this.m_nFromChID;
                }
                set
                {
                    this.m_nFromChID = value;
                }
            }

            public int ToChID
            {
                get
                {
                    return this.m_nToChID;
                }
                set
                {
                    this.m_nToChID = value;
                }
            }

            public int Distance
            {
                get
                {
                    return this.m_nDistance;
                }
                set
                {
                    this.m_nDistance = value;
                }
            }

            public long Latency
            {
                get
                {
                    return this.m_nLatency;
                }
                set
                {
                    this.m_nLatency = value;
                }
            }

            /// <summary>
            /// This is the conduction velocity of the associated part/section of the original proapgation potentially varying over the course (distance) of the original propagation of the original system. 
            /// </summary>
            public double Velocity
            {
                // Distance divided by Latency in whatever units those hold. For example, Distance
                // 30 and Latency 10 give 3.0, and a zero latency gives NaN rather than an
                // infinity.
                get
                {
                    double num;
                    if (this.Latency == 0L)
                        num = double.NaN;
                    else
                        num = (double)this.Distance / (double)this.Latency;
                    return num;
                }
            }

            /// <summary>
            /// All four values start at -1 and stay so for any attribute missing when read.
            /// </summary>
            public Section()
            {
                this.FromChID = -1;
                this.ToChID = -1;
                this.Distance = -1;
                this.Latency = -1L;
            }

            /// <summary>Writes the property values to an xml</summary>
            public void Write(XmlWriter writer)
            {
                // A self-closing element carrying only attributes, which is all Section.Read looks
                // at.
                writer.WriteStartElement("Section");
                writer.WriteAttributeString("Version", "1");
                writer.WriteAttributeString("FromChID", this.FromChID.ToString());
                writer.WriteAttributeString("ToChID", this.ToChID.ToString());
                writer.WriteAttributeString("Distance", this.Distance.ToString());
                writer.WriteAttributeString("Latency", this.Latency.ToString());
                writer.WriteEndElement();
            }

            /// <summary>Reads the property values from an xml</summary>
            public void Read(XmlReader reader)
            {
                // Advances at least one node, then on to the next node named Section, start or
                // end. This lets consecutive calls step from one Section to the next, and lets
                // Complete.Read step from the Complete tag into its child.
                while (reader.Read())
                {
                    if (reader.Name == "Section")
                        break;
                }
                // If the scan runs out of nodes or stops on a Section end tag, nothing is read and
                // the values stay as they were.
                if (reader.IsStartElement())
                {
                    if ("Section" != reader.Name)
                        throw new FieldAccessException("Section");
                    string attribute1 = reader.GetAttribute("FromChID");
                    if (attribute1 != null)
                        this.FromChID = int.Parse(attribute1);
                    string attribute2 = reader.GetAttribute("ToChID");
                    if (attribute2 != null)
                        this.ToChID = int.Parse(attribute2);
                    string attribute3 = reader.GetAttribute("Distance");
                    if (attribute3 != null)
                        this.Distance = int.Parse(attribute3);
                    string attribute4 = reader.GetAttribute("Latency");
                    if (attribute4 != null)
                        this.Latency = long.Parse(attribute4);
                }
            }
        }
    }
}
