using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Meta data of one event entity and the channels it is detected on.
    /// </summary>
    public class InfoEvent : InfoBase
    {
        private const string XmlElementName = "InfoEvent";

        public enRawDataType RawDataType { get; set; }

        public Dictionary<int, InfoChannel> SourceChannels { get; } = new Dictionary<int, InfoChannel>();

        /// <summary>
        /// Byte size of one event value.
        /// </summary>
        public int RawDataBytes => GetTypeSize(RawDataType);

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName);
            WriteBaseAttributes(writer);
            writer.WriteAttributeString("RawDataType", RawDataType.ToString());
            WriteSourceChannels(writer, SourceChannels);
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            ReadBaseAttributes(reader, XmlElementName);
            RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.GetAttribute("RawDataType"));
            ReadSourceChannels(reader, SourceChannels);
        }
    }
}
