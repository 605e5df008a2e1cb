/*
 * Builds a palette of colors by linear interpolation of each ARGB channel between FromColor and
 * ToColor, and saves or restores those settings as XML. The number of colors is Ratio times a
 * factor; the public GetPalette uses a factor of 1. Write emits the element names that Read
 * looks for, and Read first calls Prepare so that any missing child keeps its default value.
 */
using System;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace IxvoVex
{
    public class CustomColorGradient : CustomColorBase
    {
        private const int Version = 1;
        /// <summary>
        /// A palette needs at least two entries. With one entry, the divider ratio - 1 would be
        /// zero.
        /// </summary>
        private const int MinRatio = 2;
        public static readonly string Name = "Gradient";
        private Color _FromColor;
        public Color FromColor
        {
            get
            {
                return _FromColor;
            }

            private set
            {
                _FromColor = value;
            }
        }
        private Color _ToColor;
        public Color ToColor
        {
            get
            {
                return _ToColor;
            }

            private set
            {
                _ToColor = value;
            }
        }
        
        public CustomColorGradient(Color fromColor, Color toColor, int ratio)
            :base(ratio)
        {
            FromColor = fromColor;
            ToColor = toColor;
        }

        /// <summary>
        /// Both colors stay at their default value until Prepare or Read sets them.
        /// </summary>
        internal CustomColorGradient()
            :base(2)
        {
        }

        public override Color[] GetPalette()
        {
            return GetPalette(1);
        }

        internal override Color[] GetPalette(int factor)
        {
            // For example, Ratio 3 and factor 2 give 6 colors. Any result below MinRatio,
            // including zero or a negative value, yields an empty array.
            var ratio = Ratio * factor;
            if (ratio < MinRatio)
            {
                return new Color[0];
            }
            var result = new Color[ratio];
            // Dividing by ratio - 1 makes the first entry equal to FromColor and the last equal to
            // ToColor. For example, alpha going from 0 to 255 over 4 colors steps by 85: 0, 85,
            // 170, 255.
            var divider = (double)(ratio - 1);
            double devA = ToColor.A - FromColor.A;
            double devR = ToColor.R - FromColor.R;
            double devG = ToColor.G - FromColor.G;
            double devB = ToColor.B - FromColor.B;
            
            // Calculate the 'step' between Colors
            devA = devA / divider;
            devR = devR / divider;
            devG = devG / divider;
            devB = devB / divider;

            for (var i = 0; i < result.Length; i++)
            {
                // Rounding away from zero sends a half step upward. A channel going from 0 to 1
                // over 3 colors gives 0, 0.5 (rounded to 1), 1. Each value lies between the two
                // endpoint channels, so it stays within 0 to 255 for Color.FromArgb.
                var a = (int)Math.Round(FromColor.A + i * devA, MidpointRounding.AwayFromZero);
                var r = (int)Math.Round(FromColor.R + i * devR, MidpointRounding.AwayFromZero);
                var g = (int)Math.Round(FromColor.G + i * devG, MidpointRounding.AwayFromZero);
                var b = (int)Math.Round(FromColor.B + i * devB, MidpointRounding.AwayFromZero);
                result[i] = Color.FromArgb(a, r, g, b);
            }
            return result;
        }

        /// <summary>
        /// Each color is written as a child element with A, R, G and B attributes, and Ratio is
        /// written as a text element, all inside the Name element.
        /// </summary>
        public override void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString(ResourceStrings.GetString(10719), Version.ToString());

            writer.WriteStartElement("FromColor");
            writer.WriteAttributeString("A", FromColor.A.ToString());
            writer.WriteAttributeString("R", FromColor.R.ToString());
            writer.WriteAttributeString("G", FromColor.G.ToString());
            writer.WriteAttributeString("B", FromColor.B.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("ToColor");
            writer.WriteAttributeString("A", ToColor.A.ToString());
            writer.WriteAttributeString("R", ToColor.R.ToString());
            writer.WriteAttributeString("G", ToColor.G.ToString());
            writer.WriteAttributeString("B", ToColor.B.ToString());
            writer.WriteEndElement();

            writer.WriteElementString("Ratio", Ratio.ToString());

            writer.WriteEndElement();
        }

        internal override void Read(XmlReader reader, int legacyVersion)
        {
            // Resetting first means that children missing from the XML leave transparent colors
            // and ratio 2, not values left over from an earlier state.
            Prepare();
            while (reader.Read())
            {
                // Stopping at this element's own end tag leaves the reader just after the
                // gradient, so the caller can continue with the sibling nodes.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
                {
                    break;
                }

                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if ("FromColor" == reader.Name)
                {
                    // Int32.Parse throws if an attribute is missing or not numeric, and
                    // Color.FromArgb throws if a value is outside 0 to 255.
                    var a = Int32.Parse(reader.GetAttribute("A"));
                    var r = Int32.Parse(reader.GetAttribute("R"));
                    var g = Int32.Parse(reader.GetAttribute("G"));
                    var b = Int32.Parse(reader.GetAttribute("B"));
                    FromColor = Color.FromArgb(a, r, g, b);
                    continue;
                }
                if ("ToColor" == reader.Name)
                {
                    var a = Int32.Parse(reader.GetAttribute("A"));
                    var r = Int32.Parse(reader.GetAttribute("R"));
                    var g = Int32.Parse(reader.GetAttribute("G"));
                    var b = Int32.Parse(reader.GetAttribute("B"));
                    ToColor = Color.FromArgb(a, r, g, b);
                    continue;
                }
                if ("Ratio" == reader.Name)
                {
                    // ReadString returns the text content of the Ratio element.
                    Ratio = Int32.Parse(reader.ReadString());
                    continue;
                }
            }
        }

        internal override void Prepare()
        {
            FromColor = Color.Transparent;
            ToColor = Color.Transparent;
            Ratio = 2;
        }
    }
}
