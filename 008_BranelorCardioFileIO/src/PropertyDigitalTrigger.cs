/*
 * Describes one digital trigger (an ID, a label, a source, an input bit and an edge) and stores it
 * as an XML element named DigitalTrigger. It builds on the generic Property base class and uses
 * that class's Notify flag, NotifyParameterChange call, LastChangedValue and Version while copying
 * and reading. Write and Read are a matching pair: Write emits each value as a child element, with
 * enums written as their names, and Read parses them back into this instance.
 */
using System;
using System.Xml;

namespace Branelor.CardioFileIO
{
    /// 
    /// a class to describe trigger settings
    /// 
    public class PropertyDigitalTrigger : Property<PropertyDigitalTrigger>

        {
        #region definition

        private const string ELEMENTNAME = "DigitalTrigger";

        /// 
        /// Digital Trigger value index
        /// 
        public enum enValue
            {
            /// <summary>
            /// These are the values recorded in LastChangedValue; DeepCopy reports All because it
            /// changes several values at once.
            /// </summary>
            All = 0,
            Label,
            Bit,
            Edge
            }

        ///  
        ///  the trigger source
        /// 
        public enum enSource
            {
            DigitalIn = 0
            }


        /// 
        /// the edge of the trigger
        /// 
        public enum enEdge
            {
            Rising,
            Falling
            }


        ///
        /// file format version
        /// 
        private const int VERSION = 1;
        #endregion

        #region declaration


        ///
        ///  digital trigger ID
        /// 
        private int id;

        /// 
        /// label of the digital trigger
        /// 
        private string label;

        /// 
        /// the source of the digital trigger
        /// 
        private PropertyDigitalTrigger.enSource source;

        /// 
        /// the bit of the digital input which triggers
        /// 
        private int bit;

        /// 
        /// edge en [Rising, Falling] of the digital trigger signal
        /// 
        private enEdge edge;

        #endregion

        #region properties

        public int ID { get => id; set => id = value; }
        public string Label { get => label; set => label = value; }
        public enSource Source { get => source; set => source = value; }
        public int Bit { get => bit; set => bit = value; }
        public enEdge Edge { get => edge; set => edge = value; }
        #endregion

        #region constructor/destructor

        /// <summary>
        /// ID, Label and Source are set only here and not in Reset, so Reset restores just Bit to
        /// -1 and Edge to Rising.
        /// </summary>
        public PropertyDigitalTrigger()
            {
            this.ID = -1;
            this.Label = System.String.Empty;
            this.Source = enSource.DigitalIn;
            Reset();
            }

        #endregion

        #region method
        ///
        ///  reset all values of this object
        /// 
        public override void Reset()
            {
            this.Bit = -1;
            this.Edge = enEdge.Rising;
            }


        /// <summary>
        /// Copies only Label, Bit and Edge from property, and this object keeps its own ID and
        /// Source; property must not be null. Notify is off during the copy, then set to the
        /// caller's notify flag for one NotifyParameterChange call reporting All, and finally
        /// restored to its earlier value.
        /// </summary>
        public override void DeepCopy(PropertyDigitalTrigger property, bool notify)
            {
            bool OldNotify = this.Notify;
            this.Notify = false;

            this.Label = property.Label;
            this.Bit = property.Bit;
            this.Edge = property.Edge;
            this.LastChangedValue = (System.Enum)enValue.All;

            this.Notify = notify;
            this.NotifyParameterChange();
            this.Notify = OldNotify;
            }

        /// 
        /// return a copy of this object
        /// 
        public override PropertyDigitalTrigger DeepCopy()
            {
            // The new object comes from the constructor, so its ID is -1 and its Source is
            // DigitalIn whatever this object holds.
            PropertyDigitalTrigger c = new PropertyDigitalTrigger();
            c.Label = this.Label;
            c.Bit = this.Bit;
            c.Edge = this.Edge;
            return c;
            }


        /// 
        ///  write properties into an xml file
        /// 
        /// 
        public void Write(System.Xml.XmlWriter writer)
            {
            writer.WriteStartElement(ELEMENTNAME);
            writer.WriteAttributeString("version", VERSION.ToString());

            writer.WriteElementString("ID", this.ID.ToString());
            writer.WriteElementString("Label", this.Label);
            // Enums are written as their names, so Edge becomes "Rising" or "Falling", which
            // Enum.Parse in Read turns back into values.
            writer.WriteElementString("Source", this.Source.ToString());
            writer.WriteElementString("Bit", this.Bit.ToString());
            writer.WriteElementString("Edge", this.Edge.ToString());
            writer.WriteEndElement();
            }

        /// 
        /// 
        ///  read settings from an xml file
        /// 
        public void Read(System.Xml.XmlReader reader)
            {

            // Notify stays off for the whole read and is set to true at the end rather than
            // restored. If any parse throws, that last line is skipped and Notify stays false.
            this.Notify = false;

            reader.Read();
            reader.IsStartElement();

            // The version attribute is required: a missing attribute hands int.Parse a null
            // string, which throws.
            if (reader.Name == ELEMENTNAME)
                {
                // there is only one version
                this.Version = int.Parse(reader.GetAttribute("version"));
                }
            else
                {
                throw new System.FieldAccessException("file read error in " + ELEMENTNAME);
                }

            // Nothing is reset first, so children missing from the XML leave the current values
            // unchanged; empty and unknown children are skipped.
            while ((reader.NodeType != XmlNodeType.EndElement || !(reader.Name == ELEMENTNAME))
                && reader.Read())
                {
                if ((reader.NodeType == XmlNodeType.Element) &&
                    (!reader.IsEmptyElement))
                    {

                    // ID
                    if ("ID" == reader.Name)
                        {
                        this.ID = int.Parse(reader.ReadString());
                        }

                    // Label
                    if ("Label" == reader.Name)
                        {
                        this.Label = reader.ReadString();
                        }

                    // Source
                    if ("Source" == reader.Name)
                        {
                        // Enum.Parse is case-sensitive and throws on a name that is not a member,
                        // such as "rising" for Edge. Numeric text such as "1" is also accepted.
                        this.Source = (enSource)System.Enum.Parse(typeof(enSource), reader.ReadString());
                        }

                    // Bit
                    if ("Bit" == reader.Name)
                        {
                        this.Bit = int.Parse(reader.ReadString());
                        }

                    // Edge
                    if ("Edge" == reader.Name)
                        {
                        this.Edge = (enEdge)System.Enum.Parse(typeof(enEdge), reader.ReadString());
                        }
                    }
                }
            this.Notify = true;
            }

        #endregion
        }
}
