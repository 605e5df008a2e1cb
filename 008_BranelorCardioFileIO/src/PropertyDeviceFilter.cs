/*
 * Holds the high-pass and low-pass filter settings of one device, identified by a serial string,
 * and moves them to and from an XML element named DeviceFilterSettings. The constructor and Reset
 * put every value into a blank state, and DeepCopy overwrites this object from another one. Write
 * and Read form a matching pair: Write emits one child element per value, and Read walks the same
 * children back. Cut-off frequencies travel as text with a trailing " Hz" unit, produced by
 * ParseFrequency2String and parsed back by ParseFrequency2Decimal.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.IO;



namespace Branelor.CardioFileIO
{
    /// 
    /// Cardio-Settings-File Interface - Properties for describing the device filter.
    /// 
    public class PropertyDeviceFilter
    {
        #region definition


        /// 
        ///  file format version
        /// 
        private const int VERSION = 1;
        /// 
        /// file format element name
        /// 
        private const string ELEMENTNAME = "DeviceFilterSettings";


        #endregion

        #region declaration

        /// <summary>
        /// The constructor calls Reset, which replaces these initial values, so a new object starts
        /// with -1 orders and frequencies, not 0.
        /// </summary>
        string serial = string.Empty;
        string highPassFilterType = string.Empty;
        int    highPassFilterOrder = 0;
        decimal highPassFilterCutOffFrequency = 0;
        string lowPassFilterType = string.Empty;
        int    lowPassFilterOrder = 0;
        decimal lowPassFilterCutOffFrequency = 0;

        #endregion

        #region properties

        public string Serial { get => serial; set => serial = value; }
        public string HighPassFilterType { get => highPassFilterType; set => highPassFilterType = value; }
        public int HighPassFilterOrder { get => highPassFilterOrder; set => highPassFilterOrder = value; }
        public decimal HighPassFilterCutOffFrequency { get => highPassFilterCutOffFrequency; set => highPassFilterCutOffFrequency = value; }
        public string LowPassFilterType { get => lowPassFilterType; set => lowPassFilterType = value; }
        public int LowPassFilterOrder { get => lowPassFilterOrder; set => lowPassFilterOrder = value; }
        public decimal LowPassFilterCutOffFrequency { get => lowPassFilterCutOffFrequency; set => lowPassFilterCutOffFrequency = value; }
        #endregion

        #region constructor/destructor

        public PropertyDeviceFilter()
            {
            Reset();
            }

  


        /// <summary>
        /// Restores the blank state: empty strings, and -1 for both orders and both cut-off
        /// frequencies. Read calls it first, so any element missing from the XML keeps these
        /// values.
        /// </summary>
        public void Reset()
            {
            this.Serial = String.Empty; 
            this.HighPassFilterType = String.Empty;
            this.HighPassFilterOrder = -1;
            this.HighPassFilterCutOffFrequency = -1;
            this.LowPassFilterType = String.Empty;
            this.LowPassFilterOrder = -1;
            this.LowPassFilterCutOffFrequency = -1;
            }

        public void DeepCopy(PropertyDeviceFilter filterSettings)
            {

            // A null source is not an error; it leaves this object reset instead of copied.
            if (filterSettings != null)
                {
                this.Serial = filterSettings.Serial;
                this.HighPassFilterType = filterSettings.HighPassFilterType;
                this.HighPassFilterOrder = filterSettings.HighPassFilterOrder;
                this.HighPassFilterCutOffFrequency = filterSettings.HighPassFilterCutOffFrequency;
                this.LowPassFilterType = filterSettings.LowPassFilterType;
                this.LowPassFilterOrder = filterSettings.LowPassFilterOrder;
                this.LowPassFilterCutOffFrequency = filterSettings.LowPassFilterCutOffFrequency;
                }
            else
                {
                Reset();
                }
            }    
        #endregion

        private string ParseFrequency2String(decimal freq)
            {
            // A decimal with no fractional part (remainder by one is zero) keeps its plain
            // invariant text: 50 becomes "50 Hz" and the reset value -1 becomes "-1 Hz". Any other
            // value is fixed to two decimals: 0.5 becomes "0.50 Hz" and 12.3456 becomes "12.35
            // Hz".
            if (freq % decimal.One == decimal.Zero)
                {
                // Invariant culture keeps a dot as the decimal separator, so the text parses back
                // the same way on any machine.
                return freq.ToString(System.Globalization.CultureInfo.InvariantCulture) + " Hz";
                }
            else
                {
                return freq.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " Hz";
                }
            }

        private decimal ParseFrequency2Decimal(string textFreq)
            {
            decimal freq;
            // The unit is removed and whitespace trimmed before parsing, so "0.50 Hz" yields 0.50.
            // The TryParse result is ignored: text that fails to parse leaves freq at 0, so a
            // malformed frequency reads back as 0 instead of throwing.
            decimal.TryParse(textFreq.Replace("Hz", "").Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out freq);
            return freq;
            }

        ///  
        ///  write properties into an xml file
        /// 
        /// 
        public void Write(System.Xml.XmlWriter writer)
            {
            // The child element names written here must match the names Read compares against.
            writer.WriteStartElement(ELEMENTNAME);
            writer.WriteAttributeString("version", VERSION.ToString());

            writer.WriteElementString("DeviceSerial", this.Serial);
            writer.WriteElementString("HighPassFilterType", this.HighPassFilterType);
            writer.WriteElementString("HighPassFilterOrder", this.HighPassFilterOrder.ToString());
            writer.WriteElementString("HighPassFilterCutOffFrequency", ParseFrequency2String(this.HighPassFilterCutOffFrequency));
            writer.WriteElementString("LowPassFilterType", this.LowPassFilterType);
            writer.WriteElementString("LowPassFilterOrder", this.LowPassFilterOrder.ToString());
            writer.WriteElementString("LowPassFilterCutOffFrequency", ParseFrequency2String(this.LowPassFilterCutOffFrequency));

            writer.WriteEndElement();
            }

        public void Read(System.Xml.XmlReader reader)
            {
            // first reset content
            Reset();

            // The reader is expected to sit just before the settings element. Read advances one
            // node, and IsStartElement then moves on to the next content node, skipping
            // whitespace, so that node's name can be checked.
            reader.Read();
            reader.IsStartElement();

            if (reader.Name == ELEMENTNAME)
                {
                // there is only one version
                string version = reader.GetAttribute("version");
                }
            else
                {
                throw new System.FieldAccessException("missing property FilterSettings");
                }

            // Stops at the end tag of DeviceFilterSettings or when the reader runs out of nodes.
            // The first pass begins on the start tag itself and only advances.
            while ((reader.NodeType != System.Xml.XmlNodeType.EndElement || !(reader.Name == ELEMENTNAME))
                && reader.Read())
                {
                // Empty child elements are skipped, so <DeviceSerial/> leaves the reset value in
                // place; children with unknown names are ignored.
                if ((reader.NodeType == System.Xml.XmlNodeType.Element) &&
                    (!reader.IsEmptyElement))
                    {

                    if ("DeviceSerial" == reader.Name)
                        {
                        this.Serial = reader.ReadString();
                        }

                    else if ("HighPassFilterType" == reader.Name)
                        {
                        this.HighPassFilterType = reader.ReadString();
                        }

                    else if ("HighPassFilterOrder" == reader.Name)
                        {
                        // XmlConvert.ToInt32 throws on text that is not an integer, which ends the
                        // whole Read with only the fields filled so far.
                        this.HighPassFilterOrder = System.Xml.XmlConvert.ToInt32(reader.ReadString());
                        }

                    else if ("HighPassFilterCutOffFrequency" == reader.Name)
                        {
                        this.HighPassFilterCutOffFrequency = ParseFrequency2Decimal(reader.ReadString());
                        }

                    else if ("LowPassFilterType" == reader.Name)
                        {
                        this.LowPassFilterType = reader.ReadString();
                        }

                    else if ("LowPassFilterOrder" == reader.Name)
                        {
                        this.LowPassFilterOrder = System.Xml.XmlConvert.ToInt32(reader.ReadString());
                        }

                    else if ("LowPassFilterCutOffFrequency" == reader.Name)
                        {
                        this.LowPassFilterCutOffFrequency = ParseFrequency2Decimal(reader.ReadString());
                        }
                    }

                }

            }
        }
}
