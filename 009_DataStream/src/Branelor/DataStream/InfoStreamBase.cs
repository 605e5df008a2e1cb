/*
 * Splits a stream's meta data into a non-generic base and a generic layer. The base holds the
 * identity and a change event, and the generic layer adds a typed sub type and an entity
 * collection. When the collection raises its state event, the stream re-raises it as EvtEntities
 * carrying itself. Write emits the stream attributes and then the entities inside one element. The
 * concrete classes only fix StreamType.
 */
using System;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Meta data common to every stream: its ID, type, label and the stream it was derived from.
    /// </summary>
    public abstract class InfoStreamBase
    {
        /// <summary>
        /// Raised when entities of the stream are added, set or removed.
        /// </summary>
        public class EntitiesEventArgs : EventArgs
        {
            public InfoStreamBase Stream { get; private set; }

            public EntitiesEventArgs(InfoStreamBase stream)
            {
                Stream = stream;
            }
        }

        /// <summary>
        /// The handler receives the stream itself, so one handler can serve several streams.
        /// </summary>
        public event Action<EntitiesEventArgs> EvtEntities;

        public Guid Stream { get; set; }

        public enStreamType StreamType { get; set; }

        public string Label { get; set; } = "";

        public Guid SourceStream { get; set; }

        protected void OnEntitiesChanged()
        {
            // With no subscribers the call is skipped and no event args are built.
            EvtEntities?.Invoke(new EntitiesEventArgs(this));
        }

        /// <summary>
        /// The sub type arrives as text because only the generic layer knows its type. The caller
        /// must have the element open.
        /// </summary>
        protected void WriteStreamAttributes(XmlWriter writer, string dataSubType)
        {
            writer.WriteAttributeString("Stream", Stream.ToString());
            writer.WriteAttributeString("StreamType", StreamType.ToString());
            writer.WriteAttributeString("DataSubType", dataSubType);
            writer.WriteAttributeString("Label", Label);
            writer.WriteAttributeString("SourceStream", SourceStream.ToString());
        }

        public abstract void Write(XmlWriter writer);
    }

    /// <summary>
    /// A stream with its data sub type and its entities.
    /// </summary>
    public abstract class InfoStream<TSubType, TEntity> : InfoStreamBase where TEntity : InfoBase, new()
    {
        public TSubType DataSubType { get; set; }

        public StreamItems<TEntity> Entities { get; } = new StreamItems<TEntity>();

        protected InfoStream()
        {
            // Links the collection's state event to EvtEntities for the lifetime of the stream.
            Entities.EvtState += OnEntitiesChanged;
        }

        public override void Write(XmlWriter writer)
        {
            // The element is named after the runtime class, such as InfoStreamAnalog, so each
            // subclass gets its own element without overriding Write.
            writer.WriteStartElement(GetType().Name);
            WriteStreamAttributes(writer, DataSubType.ToString());
            Entities.Write(writer);
            writer.WriteEndElement();
        }
    }

    public class InfoStreamAnalog : InfoStream<enAnalogSubType, InfoChannel>
    {
        public InfoStreamAnalog()
        {
            // The stream type is set here and is not derived from the generic arguments.
            StreamType = enStreamType.Analog;
        }
    }

    public class InfoStreamFrame : InfoStream<enFrameSubType, InfoFrame>
    {
        public InfoStreamFrame()
        {
            StreamType = enStreamType.Frame;
        }
    }

    public class InfoStreamEvent : InfoStream<enEventSubType, InfoEvent>
    {
        public InfoStreamEvent()
        {
            StreamType = enStreamType.Event;
        }
    }

    public class InfoStreamSegment : InfoStream<enSegmentSubType, InfoSegment>
    {
        public InfoStreamSegment()
        {
            StreamType = enStreamType.Segment;
        }
    }

    public class InfoStreamTimeStamp : InfoStream<enTimeStampSubType, InfoTimeStamp>
    {
        public InfoStreamTimeStamp()
        {
            StreamType = enStreamType.TimeStamp;
        }
    }
}
