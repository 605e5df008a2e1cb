using System;
using System.Xml;

namespace Branelor.DataStream
{
    public abstract class InfoBase
    {
        protected string name = "";
        protected int writeVersion = 1;

        private int bg;
        private int bh;
        private string bi;

        public string Name
        {
            get => name;
        }

        public int ID
        {
            get => bg;

            set => bg = value;
        }

        public int GroupID
        {
            get => bh;

            set => bh = value;
        }

        public int Version
        {
            get => writeVersion;
        }

        public string Label
        {
            get => bi;

            set => bi = value;
        }

        public InfoBase()
        {
            Label = "";
            ID = -1;
            GroupID = -1;
        }

        public abstract void Write(XmlWriter writer);

        public abstract void Read(XmlReader reader);

        public virtual void Copy(InfoBase info)
        {
            ID = info.ID;
            GroupID = info.GroupID;
            Label = info.Label;
        }

        protected int GetTypeSize(enRawDataType type)
        {
            switch (type)
            {
                case enRawDataType.None:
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

            throw new NotSupportedException("Unknown type");
        }
    }
}
