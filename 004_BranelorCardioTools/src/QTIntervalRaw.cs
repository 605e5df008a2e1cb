using System;
using System.Linq;
using System.Xml;

namespace Branelor.CardioTools
{
    /// <summary>
    /// defines the complex which is containing the detected outer extremes of the dominant T wavec (either maxima and minima) 
    /// </summary>
    public class QTIntervalRaw
    {

        /// <summary>
        /// from which type of T wave the QT interval was computed
        /// </summary>
        public enum enRecommendedDetection
        {
            /// <summary>
            /// undefined
            /// </summary>
            Undefined,
            Maximum,
            Minimum

        }

        const string m_sXmlName = "QTIntervalFromRawData";

        const int m_nVersion = 1;

        /// <summary>
        /// Index in the detected complex
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// the maximum detected
        /// </summary>
        public StatisticalValues Maximum { get; set; }
        /// <summary>
        /// the minimum detected
        /// </summary>
        public StatisticalValues Minimum { get; set; }
        /// <summary>
        /// flag stating from which sample the average QT interval is computed
        /// </summary>
        public enRecommendedDetection Recommendation { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public QTIntervalRaw()
        {
            Maximum = new StatisticalValues("Maximum");
            Minimum = new StatisticalValues("Minimum");

            Index = -1;
        }

        /// <summary>
        /// Reads the property values from an xml
        /// </summary>
        public void Read(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    if (m_sXmlName != reader.Name)
                    {
                        throw new FieldAccessException("QTIntervalRaw");
                    }
                    if (reader.GetAttribute("Version") != null)
                    {
                        int.Parse(reader.GetAttribute("Version"));
                    }
                    if (reader.GetAttribute("WaveIndex") != null)
                    {
                        Index = int.Parse(reader.GetAttribute("WaveIndex"));
                    }
                    break;
                }
            }

            Maximum.ReadFrom(reader);
            Minimum.ReadFrom(reader);
        }

        /// <summary>
        /// Writes the property values to an xml
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(m_sXmlName);
            writer.WriteAttributeString("Version", m_nVersion.ToString());
            writer.WriteAttributeString("WaveIndex", Index.ToString());
            Maximum.WriteTo(writer);
            Minimum.WriteTo(writer);
            writer.WriteEndElement();

        }

        /// <summary>
        /// This class defines statistical values such as the samples and the avearge timestamps and amplitude of the detected extremes
        /// </summary>
        public class StatisticalValues
        {


            private readonly string m_sXmlInstanceName;
            /// <summary>
            /// Mean timestamp of the max/min events
            /// </summary>
            public long TimeStampMean { get; set; }
            /// <summary>
            /// Standard deviation of the timestamp of the max/min events
            /// </summary>
            public long TimeStampStdDev { get; set; }
            /// <summary>
            /// Mean amplitude of the max/min events
            /// </summary>
            public long AmplitudeMean { get; set; }
            /// <summary>
            /// Standard deviation of the amplitude of the max/min events
            /// </summary>
            public long AmplitudeStdDev { get; set; }

            /// <summary>
            /// number of samples used to compute the values.
            /// </summary>
            public int Samples { get; set; }


            /// <summary>
            /// Constructor
            /// </summary>
            public StatisticalValues(string name)
            {
                m_sXmlInstanceName = name;
                TimeStampMean = 0;
                TimeStampStdDev = 0;
                AmplitudeMean = 0;
                AmplitudeStdDev = 0;
                Samples = 0;
            }

            /// <summary>
            /// Reads the property values from an xml
            /// </summary>
            internal void ReadFrom(XmlReader x)
            {
                while (x.Read())
                {
                    if (x.IsStartElement())
                    {
                        if (m_sXmlInstanceName != x.Name)
                        {
                            throw new FieldAccessException("QTStatisticalValues");
                        }
                        if (x.GetAttribute("Samples") != null)
                        {
                            Samples = int.Parse(x.GetAttribute("Samples"));
                        }
                        if (x.GetAttribute("TimeStampMean") != null)
                        {
                            TimeStampMean = long.Parse(x.GetAttribute("TimeStampMean"));
                        }
                        if (x.GetAttribute("TimeStampStdDev") != null)
                        {
                            TimeStampStdDev = long.Parse(x.GetAttribute("TimeStampStdDev"));
                        }
                        if (x.GetAttribute("AmplitudeMean") != null)
                        {
                            AmplitudeMean = long.Parse(x.GetAttribute("AmplitudeMean"));
                        }
                        if (x.GetAttribute("AmplitudeStdDev") != null)
                        {
                            AmplitudeStdDev = long.Parse(x.GetAttribute("AmplitudeStdDev"));
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// Writes the property values to an xml
            /// </summary>
            internal void WriteTo(XmlWriter x)
            {
                x.WriteStartElement(m_sXmlInstanceName);
                x.WriteAttributeString("Samples", Samples.ToString());
                x.WriteAttributeString("TimeStampMean", TimeStampMean.ToString());
                x.WriteAttributeString("TimeStampStdDev", TimeStampStdDev.ToString());
                x.WriteAttributeString("AmplitudeMean", AmplitudeMean.ToString());
                x.WriteAttributeString("AmplitudeStdDev", AmplitudeStdDev.ToString());
                x.WriteEndElement();
            }

        }
    }

}
