using System;
using System.Linq;
using System.Xml;
using static Branelor.CardioTools.QTIntervalRaw;

namespace Branelor.CardioTools
{
    /// <summary>
    /// define complex which is containing the dominant T wave event of an averaged complex together with its type and its index in the sample list
    /// </summary>
    public class QTIntervalAve
    {

        private int m_nSignalExpo;

        const int m_nVersion = 2;
        const string m_sXmlName = "QTInterval";
        const string m_sXmlAlternateName = "QTIntervalFromAverage";

        /// <summary>
        /// timestamp of the dominant T Wave in the averaged complex
        /// </summary>
        public long TTimeStamp { get; set; }
        /// <summary>
        /// amplitude of the averaged value
        /// </summary>
        public long TAmplitude { get; set; }
        /// <summary>
        /// true if the value has been changed manually due to explicite setting
        /// </summary>
        public bool ManuallyChanged { get; set; }
        /// <summary>
        /// Index of the corresponding complex in the list of detections
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// type of the original T detection.
        /// </summary>
        public enTDetectionType DetectionType { get; set; }

        /// <summary>
        /// Signal Exponent
        /// </summary>
        public int SignalExponent
        {
            get
            {
                return this.m_nSignalExpo;
            }
            set
            {
                double num = Math.Pow(10.0, (double)(this.m_nSignalExpo - value));
                this.TAmplitude = (long)((double)this.TAmplitude * num);
                this.m_nSignalExpo = value;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public QTIntervalAve(int signalExponent = -9)
        {
            TTimeStamp = -1;
            TAmplitude = 0;
            ManuallyChanged = false;
            Index = -1;
            DetectionType = enTDetectionType.Undefined;
            m_nSignalExpo = signalExponent;
        }

        /// <summary>Reads the property values from an xml</summary>
        public void Read(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    if (m_sXmlName == reader.Name && reader.GetAttribute("Version") != null)
                    {
                        int.Parse(reader.GetAttribute("Version"));
                    }
                    else if (m_sXmlAlternateName != reader.Name)
                    {
                        throw new FieldAccessException("QTInterval");
                    }
                    break;
                }
            }
            if (reader.GetAttribute("SignalExponent") != null)
            {
                SignalExponent = int.Parse(reader.GetAttribute("SignalExponent"));
            }
            if (reader.GetAttribute("WaveIndex") != null)
            {
                Index = int.Parse(reader.GetAttribute("WaveIndex"));
            }
            if (reader.GetAttribute("TimeStamp") != null)
            {
                TTimeStamp = long.Parse(reader.GetAttribute("TimeStamp"));
            }
            if (reader.GetAttribute("Amplitude") != null)
            {
                TAmplitude = long.Parse(reader.GetAttribute("Amplitude"));
            }
            if (reader.GetAttribute("ManuallyChanged") != null)
            {
                ManuallyChanged = bool.Parse(reader.GetAttribute("ManuallyChanged"));
            }
            if (reader.GetAttribute("DetectionType") != null)
            {
                DetectionType = (enTDetectionType)Enum.Parse(typeof(enTDetectionType), reader.GetAttribute("DetectionType"));
            }
        }

        /// <summary>Writes the property values to an xml</summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(m_sXmlName);
            writer.WriteAttributeString("Version", m_nVersion.ToString());
            writer.WriteAttributeString("SignalExponent", SignalExponent.ToString());
            writer.WriteAttributeString("WaveIndex", Index.ToString());
            writer.WriteAttributeString("TimeStamp", TTimeStamp.ToString());
            writer.WriteAttributeString("Amplitude", TAmplitude.ToString());
            writer.WriteAttributeString("ManuallyChanged", ManuallyChanged.ToString());
            writer.WriteAttributeString("DetectionType", DetectionType.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Set all values of the current object to the values of the source
        /// </summary>
        /// <param name="source"></param>
        public void Copy(QTIntervalAve source)
        {
            SignalExponent = source.SignalExponent;
            TTimeStamp = source.TTimeStamp;
            TAmplitude = source.TAmplitude;
            ManuallyChanged = source.ManuallyChanged;
            Index = source.Index;
            DetectionType = source.DetectionType;
        }
    }
}
