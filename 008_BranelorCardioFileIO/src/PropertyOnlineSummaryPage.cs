/*
 * Holds the online summary page settings, an enabled flag, a running flag and a latency map
 * property, and moves them to and from an XML fragment. Each public setter stores its value,
 * records which value changed in LastChangedValue and calls NotifyParameterChange. DeepCopy and
 * Read change several values at once with Notify switched off. Write emits the same element names
 * that Read matches.
 */
using IxvoVex;
using System;
using System.Xml;

namespace Branelor.CardioFileIO
{
    public class PropertyOnlineSummaryPage : Property<PropertyOnlineSummaryPage>
    {
        #region private fields ...................................................................................
        const int cm_version = 1;
        const string cm_xmlELEMENT = "OnlineSummaryPage";

        /// <summary>
        /// XML names of the summary page settings
        /// </summary>
        public static class stg_common
        {
            public const string xmlATTRIBUTE_VERSION = "Version";
            public const string xmlELEMENT_ENABLED = "Enabled";
            public const string xmlELEMENT_RUNNING = "Running";
            public const string xmlELEMENT_MAP_CREATOR_LATENCY = "MapCreatorLatency";
        }
        private bool m_enabled = true;
        private bool m_running = true;
        /// <summary>
        /// Created with the OnlineSummary_Latency map parameter. Reset and DeepCopy change this
        /// instance's members rather than assigning a new object.
        /// </summary>
        private IxvoVex.MapCreatorProperty m_mapCreatorLatency = new IxvoVex.MapCreatorProperty( enMapParameter.OnlineSummary_Latency );
        #endregion private fields

        #region public fields ....................................................................................
        public enum enValue
        {
            All,
            Enabled,
            Running,
            MapCreatorLatency,
        }
        public PropertyOnlineSummaryPage.enValue LastChangedValue;
        #endregion public fields

        #region public properties ................................................................................
        public bool Enabled {
            set {
                m_enabled = value;
                LastChangedValue = enValue.Enabled;
                NotifyParameterChange();
            }
            get {
                return m_enabled;
            }
        }

        public bool Running {
            set {
                m_running = value;
                LastChangedValue = enValue.Running;
                NotifyParameterChange();
            }
            get {
                return m_running;
            }
        }

        public IxvoVex.MapCreatorProperty MapCreatorLatency {
            set {
                m_mapCreatorLatency = value;
                LastChangedValue = enValue.MapCreatorLatency;
                NotifyParameterChange();
            }
            get {
                return m_mapCreatorLatency;
            }
        }

        #endregion public properties

        #region public methods ...................................................................................
        public PropertyOnlineSummaryPage()
        {
            Reset();
        }

        public override void DeepCopy( PropertyOnlineSummaryPage property, bool notify )
        {
            // Notify is saved, kept false while Enabled and Running are copied, then set to the
            // caller's notify for the single closing NotifyParameterChange, which reports All, and
            // finally restored to the saved value.
            bool notifyCurrent = Notify;
            Notify = false;
            Enabled = property.Enabled;
            Running = property.Running;
            MapCreatorLatency.DeepCopy( property.MapCreatorLatency, notify );
            LastChangedValue = enValue.All;
            Notify = notify;
            NotifyParameterChange();
            Notify = notifyCurrent;
        }

        public override PropertyOnlineSummaryPage DeepCopy()
        {
            // Initializers run in written order, so Notify is false before Enabled and Running are
            // assigned. The constructor's Reset has already set the latency defaults, which the
            // DeepCopy below overwrites, and the copy ends with Notify true whatever the source
            // had.
            PropertyOnlineSummaryPage newProperty = new PropertyOnlineSummaryPage()
            {
                Notify = false,
                Enabled = Enabled,
                Running = Running
            };
            newProperty.MapCreatorLatency.DeepCopy( MapCreatorLatency, false );
            newProperty.Notify = true;
            return newProperty;
        }

        public override void Reset()
        {
            // reset all parameters
            m_enabled = true;
            m_running = true;
            // Backing fields are written directly, so none of this class's setters run and
            // LastChangedValue keeps its old value. The latency range defaults to 0 through 20000.
            m_mapCreatorLatency.SizeMode = enSizeMode.MinMax;
            m_mapCreatorLatency.Min = 0;
            m_mapCreatorLatency.Max = 20000;
            m_mapCreatorLatency.ShowTimeStamp = enShowTimeStamp.Off;
        }

        public void Read( XmlReader reader )
        {
            Notify = false;
            // Read steps onto the first node, and IsStartElement then moves past whitespace or a
            // declaration so reader.Name names the first element. A missing Version attribute
            // makes Int32.Parse throw, and any other element name throws FieldAccessException.
            reader.Read();
            // skip to the start element
            reader.IsStartElement();
            if (cm_xmlELEMENT == reader.Name) {
                Version = Int32.Parse( reader.GetAttribute( stg_common.xmlATTRIBUTE_VERSION ) );
            } else {
                throw new System.FieldAccessException( "*** Error: Unkown XML element " + reader.Name + ". ***" );
            }

            // Runs until the matching OnlineSummaryPage end tag or the end of input. Empty child
            // elements are skipped, so their values stay as they were, and unknown names are
            // ignored. Boolean.Parse takes True or False in any case and throws on other text.
            while (reader.Read()) {
                // end of fragment?
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == cm_xmlELEMENT)
                    break;

                // all elements of fragment
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) {
                    if (PropertyOnlineSummaryPage.stg_common.xmlELEMENT_ENABLED == reader.Name) {
                        Enabled = Boolean.Parse( reader.ReadString() );
                    }
                    if (PropertyOnlineSummaryPage.stg_common.xmlELEMENT_RUNNING == reader.Name) {
                        Running = Boolean.Parse( reader.ReadString() );
                    }
                    if (PropertyOnlineSummaryPage.stg_common.xmlELEMENT_MAP_CREATOR_LATENCY == reader.Name) {
                        // The latency object gets the reader while it sits on the
                        // MapCreatorLatency start tag, matching Write, which wraps
                        // MapCreatorLatency.Write in that element.
                        MapCreatorLatency.Read( reader );
                    }
                }
            }
            // Notify ends as true rather than its value on entry, and it is not reset here if
            // parsing above throws.
            Notify = true;
        }

        public void Write( XmlWriter writer )
        {
            writer.WriteStartElement( cm_xmlELEMENT );
            writer.WriteAttributeString( PropertyOnlineSummaryPage.stg_common.xmlATTRIBUTE_VERSION, cm_version.ToString() );
            writer.WriteElementString( PropertyOnlineSummaryPage.stg_common.xmlELEMENT_ENABLED, Enabled.ToString() );
            writer.WriteElementString( PropertyOnlineSummaryPage.stg_common.xmlELEMENT_RUNNING, Running.ToString() );
            writer.WriteStartElement( PropertyOnlineSummaryPage.stg_common.xmlELEMENT_MAP_CREATOR_LATENCY );
            MapCreatorLatency.Write( writer );
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        #endregion public methods
    }
}
