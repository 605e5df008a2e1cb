/*
 * Records the runtime environment of the settings (program name and version, a file version
 * number, a Guid and a raw-data path) and stores it as an XML element named Environment. Each
 * public setter stores its value, records which member changed in LastChangedValue and calls
 * NotifyParameterChange from the Property base class. DeepCopy and Reset go through those setters,
 * while Read writes the backing fields directly, holding the base Notify flag off and restoring it
 * afterwards. Write and Read use the same child element names.
 */
using System;
using System.Xml;

namespace Branelor.CardioFileIO

{
    /// 
    /// this class describes the runtime environment where the properties are used, like program name and version
    /// 
    public class PropertyEnvironment : Property<PropertyEnvironment>

        {
        #region definition

        /// 
        /// Environment Index
        /// 
        public enum enValue
            {
            /// 
            /// all will reset all values
            /// 
            All = 0,
            /// 
            /// name of the program
            /// 
            ProgramName,
            /// 
            /// version of the program
            /// 
            ProgramVersion,
            /// 
            /// unique identifier
            /// 
            Guid,
            /// 
            /// path to the raw data
            /// 
            PathToRawData
            }




        /// 
        /// file format version
        /// 
        private const int VERSION = 1;
        /// 
        /// file format element name
        /// 
        private const string ELEMENTNAME = "Environment";
        #endregion

        #region declaration

        private string programName = System.String.Empty;
        private string programVersion = System.String.Empty;
        /// <summary>
        /// FileVersion has no setter, so this field changes only through DeepCopy and Read.
        /// </summary>
        private int fileVersion = 1;
        private System.Guid guid;
        private string pathToRawData = System.String.Empty;

        #endregion

        #region properties

        /// <summary>
        /// Typed as this class's enValue and settable only inside the class. Each setter stores its
        /// own member here, and DeepCopy stores All.
        /// </summary>
        public enValue LastChangedValue { get; private set; }

        public string ProgramName
            {
            get
                {
                return this.programName;
                }
            set
                {
                this.programName = value;
                // The change is recorded before NotifyParameterChange is called, so
                // LastChangedValue already names ProgramName during that call.
                this.LastChangedValue = enValue.ProgramName;

                this.NotifyParameterChange();
                }
            }



        /// <summary>
        /// The version of the program
        /// </summary>
        public string ProgramVersion
            {
            get
                {
                return this.programVersion;
                }
            set
                {
                this.programVersion = value;
                this.LastChangedValue = enValue.ProgramVersion;

                this.NotifyParameterChange();
                }
            }

        public int FileVersion
            {
            get
                {
                return this.fileVersion;
                }
            }

        public System.Guid Guid
            {
            get
                {
                return this.guid;
                }
            set
                {
                this.guid = value;
                this.LastChangedValue = enValue.Guid;

                this.NotifyParameterChange();
                }
            }


        public string PathToRawData
            {
            get
                {
                return this.pathToRawData;
                }
            set
                {
                this.pathToRawData = value;
                this.LastChangedValue = enValue.PathToRawData;

                this.NotifyParameterChange();
                }
            }


        #endregion

        #region constructor/destructor
        /// <summary>
        /// Reset is not called, so a new object keeps the field initializers: empty strings and
        /// file version 1.
        /// </summary>
        public PropertyEnvironment() : base()
            {
            }
        #endregion

        #region method
        public override void DeepCopy(PropertyEnvironment property, bool notify)
            {
            bool OldNotify = this.Notify;
            this.Notify = false;

            // fileVersion has no setter and is copied by field. The other values pass through
            // setters, and each setter records itself in LastChangedValue, so All is written after
            // them to report the whole copy. String.Copy gives new string instances with the same
            // text.
            this.fileVersion = property.FileVersion;
            this.Guid = new System.Guid(property.guid.ToByteArray());
            this.PathToRawData = System.String.Copy(property.PathToRawData);
            this.ProgramName = System.String.Copy(property.ProgramName);
            this.ProgramVersion = System.String.Copy(property.ProgramVersion);
            this.Version = property.Version;

            this.LastChangedValue = enValue.All;


            // Notify takes the caller's flag only for this one NotifyParameterChange call and is
            // then restored to the value it had on entry.
            this.Notify = notify;
            this.NotifyParameterChange();
            this.Notify = OldNotify;
            }

        /// 
        /// return a copy of this object
        /// 
        public override PropertyEnvironment DeepCopy()
            {
            PropertyEnvironment c = new PropertyEnvironment();
            // Notify is off while the setters fill the new object and is then set to true, not
            // copied from this object. The copy's LastChangedValue is left at ProgramVersion, the
            // last setter called.
            c.Notify = false;
            c.fileVersion = this.FileVersion;
            c.Guid = new System.Guid(this.Guid.ToByteArray());
            c.PathToRawData = System.String.Copy(this.PathToRawData);
            c.ProgramName = System.String.Copy(this.ProgramName);
            c.ProgramVersion = System.String.Copy(this.ProgramVersion);
            c.Version = this.Version;
            c.Notify = true;
            return c;
            }

            ///
            ///  reset all values of this object
            /// 
            public override void Reset()
            {
            // Each assignment goes through a setter, so this calls NotifyParameterChange four
            // times and leaves LastChangedValue at PathToRawData. FileVersion and Version are not
            // touched.
            this.ProgramName = System.String.Empty;
            this.ProgramVersion = System.String.Empty;
            this.Guid = System.Guid.Empty;
            this.PathToRawData = System.String.Empty;
            }

        /// 
        ///  write properties into an xml file
        /// 
        /// 
        public void Write(XmlWriter writer)
            {
            writer.WriteStartElement(ELEMENTNAME);
            writer.WriteAttributeString("version", VERSION.ToString());

            writer.WriteElementString("ProgramName", this.programName);
            writer.WriteElementString("ProgramVersion", this.programVersion);
            writer.WriteElementString("FileVersion", this.fileVersion.ToString());
            // Guid.ToString gives the default hyphenated form, which the Guid string constructor
            // in Read accepts.
            writer.WriteElementString("Guid", this.guid.ToString());
            writer.WriteElementString("PathToRawData", this.pathToRawData);
            writer.WriteEndElement();
            }

        /// 
        /// 
        ///  read settings from an xml file
        /// 
        public void Read(XmlReader reader)
            {


            // The old Notify value is restored in finally, so it comes back even when parsing
            // throws.
            bool OldNotify = this.Notify;
            this.Notify = false;
            try
                {
            reader.Read();
            reader.IsStartElement();

            if (reader.Name == ELEMENTNAME)
                {
                // there is only one version
                string sVersion = reader.GetAttribute("version");
                // A missing version attribute is read as version 1 instead of failing.
                if (null == sVersion)
                    {
                    this.Version = 1;
                    }
                else
                    {
                    this.Version = int.Parse(sVersion);
                    }
                }
            else
                {
                throw new System.FieldAccessException("missing property Environment");
                }

            // Nothing is reset first: children missing from the XML keep the current values, and
            // empty or unknown children are skipped.
            while ((reader.NodeType != XmlNodeType.EndElement || !(reader.Name == ELEMENTNAME))
                && reader.Read())
                {
                if ((reader.NodeType == XmlNodeType.Element) &&
                    (!reader.IsEmptyElement))
                    {

                    // ProgramName
                    if ("ProgramName" == reader.Name)
                        {
                        // Fields are assigned directly, bypassing the setters, so reading neither
                        // updates LastChangedValue nor calls NotifyParameterChange for these
                        // values.
                        this.programName = reader.ReadString();
                        }

                    // ProgramVersion
                    if ("ProgramVersion" == reader.Name)
                        {
                        this.programVersion = reader.ReadString();
                        }

                    // FileVersion
                    if ("FileVersion" == reader.Name)
                        {
                        // int.Parse and the Guid constructor throw on malformed text, such as a
                        // FileVersion of "1.0", which ends the read with only the earlier children
                        // applied.
                        this.fileVersion = int.Parse(reader.ReadString());
                        }

                    // GUID (notastring)
                    if ("Guid" == reader.Name)
                        {
                        this.guid = new System.Guid(reader.ReadString());
                        }

                    // PathToRawData
                    if ("PathToRawData" == reader.Name)
                        {
                        this.pathToRawData = reader.ReadString();
                        }
                    }
                }
                }
            finally
                {
                this.Notify = OldNotify;
                }
            }

        #endregion
        }
}
