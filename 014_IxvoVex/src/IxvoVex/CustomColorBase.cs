/*
 * An abstract base for custom color definitions, each carrying an integer Ratio, with abstract
 * palette, XML and preparation members. CreateFromFile reads the next element and builds a
 * CustomColorConstant or CustomColorGradient from its name, returning null for any other name or
 * any exception.
 */
using System;
using System.Drawing;
using System.Xml;

namespace IxvoVex
{
    public abstract class CustomColorBase
    {
        public CustomColorBase(int ratio)
        {
            this.Ratio = ratio;
        }

        public int Ratio { get; protected set; }

        public abstract Color[] GetPalette();

        internal abstract Color[] GetPalette(int scalingUpFactor);

        public abstract void Write(XmlWriter writer);

        internal abstract void Read(XmlReader reader, int ratio);

        internal abstract void Prepare();

        public static CustomColorBase CreateFromFile(XmlReader reader)
        {
            CustomColorBase customColor = null;

            try
            {
                reader.Read();
                reader.IsStartElement();

                int ratio = int.MaxValue;
                if (reader.Name == CustomColorConstant.Name)
                {
                    // TryParse writes 0 when the attribute is missing or not an integer, so the
                    // int.MaxValue start value is overwritten in both branches.
                    int.TryParse(reader.GetAttribute("Ratio"), out ratio);  // the ratio is read from its element
                    customColor = new CustomColorConstant();
                    customColor.Read(reader, ratio);
                }
                else if (reader.Name == CustomColorGradient.Name)
                {
                    int.TryParse(reader.GetAttribute("Ratio"), out ratio);  // the ratio is read from its element
                    customColor = new CustomColorGradient();
                    customColor.Read(reader, ratio);
                }
            }
            catch (Exception)
            {
                customColor = null;
            }

            return customColor;
        }
    }
}
