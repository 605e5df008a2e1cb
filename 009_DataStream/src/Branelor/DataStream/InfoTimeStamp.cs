/*
 * Holds a time stamp entity's unit and the channels it came from. It stores them as one
 * InfoTimeStamp element, with the source channels following the unit attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Meta data of one time stamp entity and its source channels.
    /// </summary>
    public class InfoTimeStamp : InfoBase
    {
        private const string XmlElementName = "InfoTimeStamp";

        public Unit Unit { get; set; } = new Unit();

        public Dictionary<int, InfoChannel> SourceChannels { get; } = new Dictionary<int, InfoChannel>();

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName);
            WriteBaseAttributes(writer);
            // Unit is split into its type and exponent, which Read rebuilds into a new Unit.
            writer.WriteAttributeString("UnitType", Unit.Type.ToString());
            writer.WriteAttributeString("UnitExponent", Unit.Exponent.ToString());
            WriteSourceChannels(writer, SourceChannels);
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // Expects the reader to stand on the element itself, since it does not advance first.
            ReadBaseAttributes(reader, XmlElementName);
            Unit = new Unit((enUnit)Enum.Parse(typeof(enUnit), reader.GetAttribute("UnitType")), int.Parse(reader.GetAttribute("UnitExponent")));
            ReadSourceChannels(reader, SourceChannels);
        }
    }
}
