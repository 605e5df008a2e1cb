using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Meta data of one segment entity (cut-outs or averages around a time stamp) and its source channels.
    /// </summary>
    public class InfoSegment : InfoBase
    {
        private const string XmlElementName = "InfoSegment";

        public enSegmentType SegmentType { get; set; }

        /// <summary>
        /// Interval before the time stamp in µs.
        /// </summary>
        public long PreInterval { get; set; }

        /// <summary>
        /// Interval after the time stamp in µs.
        /// </summary>
        public long PostInterval { get; set; }

        public Dictionary<int, InfoChannel> SourceChannels { get; } = new Dictionary<int, InfoChannel>();

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName);
            WriteBaseAttributes(writer);
            writer.WriteAttributeString("SegmentType", SegmentType.ToString());
            writer.WriteAttributeString("PreInterval", PreInterval.ToString());
            writer.WriteAttributeString("PostInterval", PostInterval.ToString());
            WriteSourceChannels(writer, SourceChannels);
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            ReadBaseAttributes(reader, XmlElementName);
            SegmentType = (enSegmentType)Enum.Parse(typeof(enSegmentType), reader.GetAttribute("SegmentType"));
            PreInterval = long.Parse(reader.GetAttribute("PreInterval"));
            PostInterval = long.Parse(reader.GetAttribute("PostInterval"));
            ReadSourceChannels(reader, SourceChannels);
        }
    }
}
