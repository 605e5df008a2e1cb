/*
 * Holds one detected peak: the amplitudes and time stamps of its maximum, minimum and steepest
 * point, plus a slope value, each starting at -1 until set. Peak-to-peak duration, amplitude and
 * slope are computed from those fields on every read. SignalExponent ties the stored integer
 * amplitudes to a power-of-ten scale and rescales them in place when it changes. Read and Write
 * carry the fields through one XML element named NaPeak.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Branelor.CardioTools
{
    /// <summary>
    /// NaPeak for analysis
    /// </summary>
    public class NaPeak
    {
        #region properties

        public long MaximumAmplitude { get; set; }
        public long MaximumTimeStamp { get; set; }
        public long MinimumAmplitude { get; set; }
        public long MinimumTimeStamp { get; set; }
        public double Slope { get; set; }
        public long SlopeAtAmplitude { get; set; }
        public long SlopeAtTimeStamp { get; set; }

        /// <summary>
        /// Negated amplitude span divided by the duration scaled by 10^(-6 - SignalExponent); both
        /// spans are absolute, so the result is zero or negative. Example with exponent -9: span
        /// 500 over duration 2 gives -500 / (2 * 1000) = -0.25.
        /// </summary>
        public double SlopePeakToPeak
        {
            get
            {
                // Avoids dividing by zero: a non-zero amplitude span gives Double.MaxValue and a
                // zero one gives 0.
                if (DurationPeakToPeak == 0)
                {
                    if (AmplitudePeakToPeak > 0)
                    {
                        return Double.MaxValue;
                    }
                    else if (AmplitudePeakToPeak < 0)
                    {
                        return Double.MinValue;
                    }
                    else
                    {
                        return 0;
                    }
                }

                return (-1 * AmplitudePeakToPeak) / (DurationPeakToPeak * Math.Pow(10, -6 - SignalExponent));
            }
        }
        public long DurationPeakToPeak { get { return Math.Abs(MaximumTimeStamp - MinimumTimeStamp); } }
        public long AmplitudePeakToPeak { get { return Math.Abs(MaximumAmplitude - MinimumAmplitude); } }
        public int SignalExponent
        {
            get { return _exponent; }
            // Rescales the stored amplitudes by 10^(old - new) so they keep their physical size.
            // Going from -9 to -12 multiplies by 1000, so 5 becomes 5000; the reverse divides, and
            // the long cast truncates toward zero. An unset -1 is scaled too, while time stamps
            // and Slope stay as they are.
            set
            {
                double factor = Math.Pow(10, _exponent - value);
                MaximumAmplitude = (long) (MaximumAmplitude * factor);
                MinimumAmplitude = (long)(MinimumAmplitude * factor);
                SlopeAtAmplitude = (long) (SlopeAtAmplitude * factor);

                // Stored last, since the factor above depends on the old exponent.
                _exponent = value;
            }
        }
        private int _exponent = -9;

        #endregion properties
        #region construction and initialization

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="exponent">default exponent to for amplitudes to handle relation to slope threshold unit pV/µs</param>
        public NaPeak(int exponent = -9)
        {
            MaximumAmplitude = -1;
            MaximumTimeStamp = -1;
            MinimumAmplitude = -1;
            MinimumTimeStamp = -1;
            Slope = -1;
            SlopeAtAmplitude = -1;
            SlopeAtTimeStamp = -1;

            // Set on the field, not the property, so nothing is rescaled here.
            _exponent = exponent;
        }

        #endregion construction and initialization

        #region methods

        /// <summary>
        /// Any value other than the three handled kinds throws ArgumentOutOfRangeException.
        /// </summary>
        public long GetTimeStamp(enHBTimeStampType timeStampType)
        {
            switch (timeStampType)
            {
                default:
                    throw new ArgumentOutOfRangeException("timeStampType", timeStampType, null);
                case enHBTimeStampType.Minimum:
                    return MinimumTimeStamp;
                case enHBTimeStampType.Maximum:
                    return MaximumTimeStamp;
                case enHBTimeStampType.MaxSlope:
                    return SlopeAtTimeStamp;
            }
        }

        #endregion methods
        #region serialization and deserialization

        const string _cXMLTag = "NaPeak";

        public void Read(XmlReader reader)
        {
            // Advances one node, then IsStartElement runs MoveToContent so that Name reports the
            // element; its boolean result is ignored because the name check below does the
            // validation.
            reader.Read();
            reader.IsStartElement();

            if (_cXMLTag != reader.Name)
            {
                throw new FieldAccessException("Unhandled Keyword in XLM file found!");
            }

            // A missing attribute keeps the current value, which is -1 on a fresh instance;
            // long.Parse uses the current culture and throws on malformed text.
            if (reader.GetAttribute("MaxVal") != null)
            {
                MaximumAmplitude = long.Parse(reader.GetAttribute("MaxVal"));
            }
            if (reader.GetAttribute("MaxTicks") != null)
            {
                MaximumTimeStamp = long.Parse(reader.GetAttribute("MaxTicks"));
            }
            if (reader.GetAttribute("MinVal") != null)
            {
                MinimumAmplitude = long.Parse(reader.GetAttribute("MinVal"));
            }
            if (reader.GetAttribute("MinTicks") != null)
            {
                MinimumTimeStamp = long.Parse(reader.GetAttribute("MinTicks"));
            }
            if (reader.GetAttribute("SlopeVal") != null)
            {
                SlopeAtAmplitude = long.Parse(reader.GetAttribute("SlopeVal"));
            }
            if (reader.GetAttribute("SlopeTicks") != null)
            {
                SlopeAtTimeStamp = long.Parse(reader.GetAttribute("SlopeTicks"));
            }
            if (reader.GetAttribute("Slope") != null)
            {
                var sSlope = reader.GetAttribute("Slope");

                // A comma is read as a de-DE decimal separator; anything else is parsed
                // invariantly, which matches what Write emits.
                if (sSlope.Contains(","))
                {
                    Slope = double.Parse(sSlope, CultureInfo.GetCultureInfo("de-DE"));
                }
                else
                {
                    Slope = double.Parse(sSlope, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Integers use the current culture's ToString and Slope uses the invariant culture, which
        /// is the format Read falls back to.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(_cXMLTag);
            writer.WriteAttributeString("MaxVal", MaximumAmplitude.ToString());
            writer.WriteAttributeString("MaxTicks", MaximumTimeStamp.ToString());
            writer.WriteAttributeString("MinVal", MinimumAmplitude.ToString());
            writer.WriteAttributeString("MinTicks", MinimumTimeStamp.ToString());
            writer.WriteAttributeString("SlopeVal", SlopeAtAmplitude.ToString());
            writer.WriteAttributeString("SlopeTicks", SlopeAtTimeStamp.ToString());
            writer.WriteAttributeString("Slope", Slope.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion serialization and deserialization
    }
}
