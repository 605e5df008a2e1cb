/*
 * Persists the file-location settings to and from an XML file whose root element is the name
 * constant, with PropertyFileLocations writing into and reading from the open writer or reader.
 * Write builds an indented document containing only that root and its content. Read checks the
 * root element, loads the locations into the existing FileLocations object and then raises
 * EvtReset so that listeners can pick up the loaded values.
 */
using System;
using System.Xml;

namespace Cardio2D
{
    /// <summary>
    /// Class is used to read and write the application properties from/to the Cardio2D-Settings.xml file.
    /// </summary>
    class ApplicationSettings
    {
        /// <summary>
        /// Root element name; Read rejects any file whose first start element has a different name,
        /// so files written with another value cannot be read back.
        /// </summary>
        private const string name = "Cardio2D-ApplicationSettings";

        /// <summary>
        /// File locations for preferences and device configiration.
        /// </summary>
        public PropertyFileLocations FileLocations { get { return fileLocations; } }
        /// <summary>
        /// Created once and kept for the object's lifetime; Read loads into this same instance, so
        /// references taken from FileLocations see the new values.
        /// </summary>
        private PropertyFileLocations fileLocations = new PropertyFileLocations();

        /// <summary>
        /// Contstructor.
        /// </summary>
        public ApplicationSettings()
        {
        }

        /// <summary>
        /// Writes the proeprty of all options to the specified xml file.
        /// </summary>
        /// <param name="fileName">File name including complete path.</param>
        /// <returns>True in case of success.</returns>
        public bool Write(string fileName)
        {
            // An empty name returns false before any file is created or overwritten.
            if (fileName.Length == 0)
                return false;

            // Four-space indentation keeps the file readable by hand and does not matter to Read.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
 
            // default settings will overwrite the xml file
            // use settings to overwrite other options (for details see MSDN)
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                // Everything FileLocations writes becomes a child of this root, which is the
                // element Read looks for.
                writer.WriteStartElement(name);

                // options
                this.FileLocations.Write(writer);

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }

            // Write problems such as an invalid path raise exceptions from XmlWriter.Create, so
            // false comes only from an empty name.
            return true;
        }

        /// <summary>
        /// Reads the property of all options from the specified xml file.
        /// </summary>
        /// <param name="fileName">File name including complete path.</param>
        /// <returns>True in case of success.</returns>
        public bool Read(string fileName)
        {
            // With default reader settings, a missing file or malformed XML throws instead of
            // returning false.
            XmlReaderSettings settings = new XmlReaderSettings();
 
            // default settings will reject xml file but will succeed if file is correct
            // use settings to overwrite (for details see MSDN)
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                // reak first line <?xml version="1.0" encoding="utf-8" standalone="yes"?>
                reader.Read(); 
 
                // read second line <Cardio2D-ApplicationSettings>
                if (reader.IsStartElement() && name == reader.Name)
                {
                    // The reader is handed over while it is positioned on the root element.
                    this.FileLocations.Read(reader);

                    // Raised only after a successful load, so handlers see the new locations;
                    // nothing happens if there are no subscribers.
                    if (this.EvtReset != null)
                        this.EvtReset(this);
                }
                else
                    throw new System.FieldAccessException("Wrong settings file.");
            }

            return true;
        }

        public delegate void ResetEventHandler(object sender);
        public event ResetEventHandler EvtReset = null;
    }
}
