/*
 * Extends the analog meta data with a per-channel conversion factor, which is written as one extra
 * attribute on an InfoChannel element.
 */
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Meta data of one analog channel.
    /// </summary>
    public class InfoChannel : InfoBaseAnalog
    {
        private const string XmlElementName = "InfoChannel";

        /// <summary>
        /// Value of one AD step in units of Unit.
        /// </summary>
        public long ConversionFactor { get; set; }

        public override void Copy(InfoBase info)
        {
            // The analog fields come from the base copy. The factor is taken only when the source
            // is another channel.
            base.Copy(info);
            if (info is InfoChannel channel)
            {
                ConversionFactor = channel.ConversionFactor;
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName);
            WriteAnalogAttributes(writer);
            writer.WriteAttributeString("ConversionFactor", ConversionFactor.ToString());
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // Does not move the reader, so the reader must already stand on the InfoChannel start
            // element.
            ReadAnalogAttributes(reader, XmlElementName);
            ConversionFactor = long.Parse(reader.GetAttribute("ConversionFactor"));
        }
    }
}
