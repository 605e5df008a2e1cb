/*
 * Holds one fixed colour plus the base ratio and turns them into a palette whose every entry is
 * that colour. The palette length is the ratio times a factor. Write emits the colour's four
 * channels and the ratio as XML under an element named by Name. The internal reader first calls
 * Prepare to reset defaults, then overwrites them from whatever child elements it finds before
 * that element closes.
 */
using System;
using System.Drawing;
using System.Xml;

namespace IxvoVex
{
    /// <summary>
    /// The constant custom coloring mode. Use this to set a constant color in the map.
    /// </summary>
    public class CustomColorConstant : CustomColorBase
    {
        /// <summary>
        /// The name of the custom coloring. 
        /// </summary>
        public static readonly string Name = "Constant";

        /// <summary>
        /// Written as an attribute on the root element so that readers can tell which layout
        /// produced the XML.
        /// </summary>
        private const int SerialisationVersion = 1;

        #region Public properties
        /// <summary>
        /// Gets the color of the populated channels.
        /// </summary>
        public System.Drawing.Color Color { get; private set; }
        #endregion

        #region Constructors and destructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CustomColorConstant"/> class that has a constant color
        /// </summary>
        /// <param name="color">
        /// The color of populated channels.
        /// </param>
        /// <param name="ratio">
        /// The ratio of number of color states to number of channels. 
        /// </param>
        public CustomColorConstant(System.Drawing.Color color, int ratio) 
            : base(ratio)
        {
            Color = color; 
        }

        /// <summary>
        /// Parameterless constructor with ratio 1 and the default Color, meant to be filled by the
        /// internal reader.
        /// </summary>
        internal CustomColorConstant()
            : base(1)
        {
        }
        #endregion

        /// <summary>
        /// Get a palette of custom colours
        /// </summary>
        public override System.Drawing.Color[] GetPalette()
        {
            // A factor of 1 makes the palette length equal to Ratio.
            return GetPalette(1);
        }

        internal override System.Drawing.Color[] GetPalette(int factor)
        {
            // For example, Ratio 3 and factor 2 give 6 identical entries; a zero or negative
            // product gives an empty array rather than an exception.
            int size = Ratio * factor;
            if (size < 1) return new System.Drawing.Color[0];
            // The source array only sets the length; the lambda ignores each element and builds a
            // colour from Color's A, R, G and B.
            return Array.ConvertAll(new System.Drawing.Color[size],
                s => System.Drawing.Color.FromArgb(Color.A, Color.R, Color.G, Color.B));
        }

        #region Serialisation
        /// <summary>
        /// Write the serialization data
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString(ResourceStrings.aaa(10719), SerialisationVersion.ToString());

            writer.WriteStartElement("Color");
            writer.WriteAttributeString("A", Color.A.ToString());
            writer.WriteAttributeString("R", Color.R.ToString());
            writer.WriteAttributeString("G", Color.G.ToString());
            writer.WriteAttributeString("B", Color.B.ToString());
            writer.WriteEndElement();

            writer.WriteElementString("Ratio", Ratio.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Consumes nodes until the end tag named by Name, so the reader must start inside that
        /// element.
        /// </summary>
        internal override void Read(XmlReader reader, int v)
        {
            // Resetting first means a missing Color or Ratio element leaves Transparent or 1
            // instead of stale values.
            Prepare();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
                    break;

                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                if (reader.Name == "Color")
                {
                    // int.Parse throws if an attribute is absent, and FromArgb throws for values
                    // outside 0–255.
                    int A = int.Parse(reader.GetAttribute("A"));
                    int R = int.Parse(reader.GetAttribute("R"));
                    int G = int.Parse(reader.GetAttribute("G"));
                    int B = int.Parse(reader.GetAttribute("B"));
                    Color = System.Drawing.Color.FromArgb(A, R, G, B);
                }
                else if (reader.Name == "Ratio")
                    Ratio = int.Parse(reader.ReadString());
            }
        }

        internal override void Prepare()
        {
            Color = System.Drawing.Color.Transparent;
            Ratio = 1;
        }
        #endregion
    }
}
