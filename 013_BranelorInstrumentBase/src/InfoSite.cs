/*
 * Holds one site's ID, name, point coordinates and grid position, and saves or loads them as an
 * XML element named InfoSite that carries a version attribute. Write emits one child element per
 * property. Read expects the reader to sit just before that element and fills the properties from
 * its children, so the element names in the two methods must match. Copy returns an independent
 * duplicate.
 */
using System.Xml;

namespace Branelor.InstrumentBase
{
    public class InfoSite
    {
        private const string dataStructName = "InfoSite";
        private const int dataStructVersion = 1;
        private int m_dataStructVersion;
        private int m_ID;
        private string m_Name;
        private int m_X;
        private int m_Y;
        private int m_GridX;
        private int m_GridY;

        public int ID { get { return m_ID; } set { m_ID = value; } }
        public string Name { get { return m_Name; } set { m_Name = value; } }
        public int X { get { return m_X; } set { m_X = value; } }
        public int Y { get { return m_Y; } set { m_Y = value; } }
        public int GridX { get { return m_GridX; } set { m_GridX = value; } }
        public int GridY { get { return m_GridY; } set { m_GridY = value; } }

        public InfoSite Copy()
        {
            // Name gets a new string instance, and the other properties are value types.
            return new InfoSite
            {
                ID = this.ID,
                Name = this.Name == null ? null : string.Copy(this.Name),
                X = this.X,
                Y = this.Y,
                GridX = this.GridX,
                GridY = this.GridY
            };
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(dataStructName);
            // The version goes into an attribute so that Read can pick it up before it walks the
            // children.
            writer.WriteAttributeString("Vers", dataStructVersion.ToString());
            {
                writer.WriteElementString("ID", ID.ToString());
                writer.WriteElementString("Name", Name);
                writer.WriteElementString("X", X.ToString());
                writer.WriteElementString("Y", Y.ToString());
                writer.WriteElementString("GridX", GridX.ToString());
                writer.WriteElementString("GridY", GridY.ToString());
            }
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // The reader advances once and then skips any whitespace or declaration, so it must
            // start before the InfoSite element. The result of IsStartElement is ignored, and only
            // the name test below decides.
            reader.Read();
            reader.IsStartElement();

            if (dataStructName == reader.Name)
            {
                string logDeviceVersion = reader.GetAttribute("Vers");
                if (null == logDeviceVersion)
                {
                    // A missing Vers attribute is treated as version 1.
                    m_dataStructVersion = 1;
                }
                else
                {
                    m_dataStructVersion = int.Parse(logDeviceVersion);
                }
            }
            else
            {
                throw new System.FieldAccessException("Unknown Element in XML Setting file");
            }

            // The loop runs until the closing InfoSite tag and skips child end tags and text
            // nodes. An empty child element leaves its property at its current value.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == dataStructName) break;
                }
                if (reader.NodeType != XmlNodeType.Element) continue;
                if (reader.IsEmptyElement) continue;

                // int.Parse throws on text that is not a number. Element names not matched here
                // fall through and are skipped.
                if ("ID" == reader.Name) { ID = int.Parse(reader.ReadString()); continue; }
                if ("Name" == reader.Name) { Name = reader.ReadString(); continue; }
                if ("X" == reader.Name) { X = int.Parse(reader.ReadString()); continue; }
                if ("Y" == reader.Name) { Y = int.Parse(reader.ReadString()); continue; }
                if ("GridX" == reader.Name) { GridX = int.Parse(reader.ReadString()); continue; }
                if ("GridY" == reader.Name) { GridY = int.Parse(reader.ReadString()); continue; }
            }
        }
    }
}
