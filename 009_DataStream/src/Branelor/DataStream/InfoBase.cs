/*
 * Abstract base for descriptive entries that write themselves to XML and read themselves back.
 * Subclasses implement Write and Read and use the protected helpers for the shared ID, GroupID and
 * Label attributes and for a SourceChannels list of InfoChannel entries keyed by channel ID.
 * Reading moves forward through the XML, so a subclass must read elements in the same order it
 * writes them. Copy transfers only the shared fields, and GetTypeSize gives the byte size of a raw
 * element type.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    public abstract class InfoBase
    {
        /// <summary>
        /// Name and Version can be read by anyone but changed only by subclasses, which set these
        /// fields.
        /// </summary>
        protected string name = "";
        protected int writeVersion = 1;

        private int id;
        private int groupID;
        private string label;

        public string Name
        {
            get => name;
        }

        public int ID
        {
            get => id;

            set => id = value;
        }

        public int GroupID
        {
            get => groupID;

            set => groupID = value;
        }

        public int Version
        {
            get => writeVersion;
        }

        public string Label
        {
            get => label;

            set => label = value;
        }

        public InfoBase()
        {
            // -1 marks an ID or group that has not been assigned.
            Label = "";
            ID = -1;
            GroupID = -1;
        }

        public abstract void Write(XmlWriter writer);

        public abstract void Read(XmlReader reader);

        /// <summary>
        /// Writes ID, GroupID and Label as attributes of the current element.
        /// </summary>
        protected void WriteBaseAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("GroupID", GroupID.ToString());
            writer.WriteAttributeString("Label", Label);
        }

        /// <summary>
        /// Moves the reader to the next element of the given name and reads ID, GroupID and Label from it.
        /// </summary>
        protected void ReadBaseAttributes(XmlReader reader, string elementName)
        {
            if (!reader.ReadToFollowing(elementName))
            {
                throw new FieldAccessException("Element " + elementName + " is missing");
            }
            // int.Parse throws when the attribute is absent or not a whole number, so a missing ID
            // or GroupID stops the read.
            ID = int.Parse(reader.GetAttribute("ID"));
            GroupID = int.Parse(reader.GetAttribute("GroupID"));
            Label = reader.GetAttribute("Label");
        }

        /// <summary>
        /// Writes the source channels of an entity as a SourceChannels element.
        /// </summary>
        protected static void WriteSourceChannels(XmlWriter writer, Dictionary<int, InfoChannel> sourceChannels)
        {
            writer.WriteStartElement("SourceChannels");
            // The count is written first so that ReadSourceChannels knows how many channel entries
            // to read back.
            writer.WriteAttributeString("Count", sourceChannels.Count.ToString());
            foreach (InfoChannel channel in sourceChannels.Values)
            {
                channel.Write(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the source channels written by WriteSourceChannels.
        /// </summary>
        protected static void ReadSourceChannels(XmlReader reader, Dictionary<int, InfoChannel> sourceChannels)
        {
            reader.ReadToFollowing("SourceChannels");
            int count = int.Parse(reader.GetAttribute("Count"));
            // Entries already in the dictionary are replaced; two channels with the same ID make
            // Add throw.
            sourceChannels.Clear();
            for (int i = 0; i < count; i++)
            {
                // Each pass reads the next channel entry through InfoChannel.Read and keys it by
                // the ID that entry carries.
                InfoChannel channel = new InfoChannel();
                channel.Read(reader);
                sourceChannels.Add(channel.ID, channel);
            }
        }

        /// <summary>
        /// Copies only the three shared fields; Name and Version are left as they are, and
        /// subclasses override this to copy their own data.
        /// </summary>
        public virtual void Copy(InfoBase info)
        {
            ID = info.ID;
            GroupID = info.GroupID;
            Label = info.Label;
        }

        /// <summary>
        /// Returns the size in bytes of one element of a raw type, for example 2 for Short and 8
        /// for Double; Undefined and String give -1 because they have no fixed size.
        /// </summary>
        protected int GetTypeSize(enRawDataType type)
        {
            switch (type)
            {
                case enRawDataType.Undefined:
                    {
                        return -1;
                    }

                case enRawDataType.Byte:
                case enRawDataType.SByte:
                    {
                        return 1;
                    }

                case enRawDataType.UShort:
                case enRawDataType.Short:
                    {
                        return 2;
                    }

                case enRawDataType.UInt:
                case enRawDataType.Int:
                    {
                        return 4;
                    }

                case enRawDataType.ULong:
                case enRawDataType.Long:
                    {
                        return 8;
                    }

                case enRawDataType.Single:
                    {
                        return 4;
                    }

                case enRawDataType.Double:
                    {
                        return 8;
                    }

                case enRawDataType.String:
                    {
                        return -1;
                    }
            }

            // Reached only for enum values not listed above, such as a number cast to the enum.
            throw new NotSupportedException("Unknown type");
        }
    }
}
