/*
 * Holds analysis settings: two global switches, a monitoring recording that serves as the
 * template, and a dictionary of per-recording settings keyed by recording ID. New recordings start
 * as copies of the monitoring entry, and each subscribed recording's change event is passed on
 * through EvtPropertyAnalyzeRecordingChanged with its ID while Notify is set. Changes to this
 * class's own settings first store which setting changed in LastChangedValue and then call
 * NotifyParameterChange. Settings go to XML in two forms: a full form with every dictionary
 * recording, plus a legacy version 1 read path that fills only the monitoring entry, and a
 * template form holding the switches and the monitoring entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.CardioTools;

namespace Branelor.CardioFileIO
{
    public class PropertyAnalyze : Property<PropertyAnalyze>
    {
        #region Constants
        /// <summary>
        /// Format version written by Write and WriteToTemplate; Read takes the full-form path only
        /// when the file carries this value, and otherwise falls back to the version 1 path or
        /// skips the body.
        /// </summary>
        private const int VERSION = 2;

        /// <summary>
        /// Element name that every read method requires as the containing node and that both write
        /// methods open.
        /// </summary>
        private const string mNODE_NAME = "Analyze";

        #endregion

        #region Members
        /// <summary>
        /// Per-recording settings keyed by recording ID; the monitoring entry is kept outside this
        /// dictionary, so Write, Clear and GetRecordingIDs never see it.
        /// </summary>
        private Dictionary<int, PropertyAnalyzeRecording> mPropertyAnalyzeRecordings;

        /// <summary>
        /// Settings for Define.MonitoringRecordingID, returned by GetRecording for that ID and used
        /// as the source that AddRecording(int) copies from.
        /// </summary>
        private PropertyAnalyzeRecording mPropertyAnalyzeRecordingMonitoring;

        private bool mAveragerOn;

        private bool mQTAnalyzerOn;

        /// <summary>
        /// Set before each NotifyParameterChange call so a listener can tell which setting
        /// triggered it; All marks a full copy.
        /// </summary>
        private enValue mLastChangedValue;
        #endregion

        #region Events
        public enum enValue
        {
            All,
            AveragerOn,
            QTAnalyzerOn,
            PropagationPath,
            PropagationPathElectrodeIDs,
            /// <summary>
            /// Default and Enable_AveragerOn are aliases that share the numeric values of All and
            /// AveragerOn, so they compare equal to those members.
            /// </summary>
            Default = All,
            Enable_AveragerOn = AveragerOn
        }

        public delegate void PropertyAnalyzeRecordingChangedEventHandler(object obj, PropertyAnalyzeRecordingChangedEventArgs e);

        /// <summary>
        /// Payload for the relayed recording event: the recording's ID, the recording itself and
        /// the value that recording reported as last changed.
        /// </summary>
        public class PropertyAnalyzeRecordingChangedEventArgs : EventArgs
        {
            public int RecordingID { get; private set; }
            public PropertyAnalyzeRecording PropertyAnalyzeRecording { get; private set; }
            public PropertyAnalyzeRecording.enValue ChangedValue { get; private set; }

            public PropertyAnalyzeRecordingChangedEventArgs(int recordingID, PropertyAnalyzeRecording property, PropertyAnalyzeRecording.enValue changedValue)
            {
                RecordingID = recordingID;
                PropertyAnalyzeRecording = property;
                ChangedValue = changedValue;
            }
        }

        /// <summary> PropertyChanged Event um im übergeordneten Objekt Änderungen der Einstellungen 
        /// feststellen zu können. </summary>
        public event PropertyAnalyzeRecordingChangedEventHandler EvtPropertyAnalyzeRecordingChanged;
        #endregion

        #region Propertys
        public enValue LastChangedValue
        {
            get
            {
                return mLastChangedValue;
            }

            private set
            {
                mLastChangedValue = value;
            }
        }

        /// <summary> An (true) / Aus (false) </summary>
        public bool AveragerOn
        {
            get { return mAveragerOn; }
            set
            {
                mAveragerOn = value;
                LastChangedValue = enValue.AveragerOn;
                NotifyParameterChange();
            }
        }

        /// <summary> An (true) / Aus (false) </summary>
        public bool QTAnalyzerOn
        {
            get { return mQTAnalyzerOn; }
            set
            {
                mQTAnalyzerOn = value;
                LastChangedValue = enValue.QTAnalyzerOn;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Write-only; the value goes to the monitoring entry and to every dictionary recording, so
        /// all of them end up with the same propagation path.
        /// </summary>
        public enPropagationPath PropagationPath
        {
            set
            {
                PropertyAnalyzeRecording propertyAnalyzeRecording = mPropertyAnalyzeRecordingMonitoring;
                propertyAnalyzeRecording.PropagationPath = value;
                foreach (KeyValuePair<int, PropertyAnalyzeRecording> pair in mPropertyAnalyzeRecordings)
                    pair.Value.PropagationPath = value;
                LastChangedValue = enValue.PropagationPath;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Write-only; the same list instance is passed to the monitoring entry and to each
        /// dictionary recording before one notification is raised.
        /// </summary>
        public List<int> PropagationPathElectrodeIDs
        {
            set
            {
                PropertyAnalyzeRecording propertyAnalyzeRecording = mPropertyAnalyzeRecordingMonitoring;
                propertyAnalyzeRecording.PropagationPathElectrodeIDs = value;
                foreach (KeyValuePair<int, PropertyAnalyzeRecording> pair in mPropertyAnalyzeRecordings)
                    pair.Value.PropagationPathElectrodeIDs = value;
                LastChangedValue = enValue.PropagationPathElectrodeIDs;
                NotifyParameterChange();
            }
        }

        #endregion

        #region Constructor
        public PropertyAnalyze()
        {
            Init();
        }
        #endregion

        #region Init
        /// <summary>
        /// The monitoring entry is subscribed here so its changes are relayed like those of any
        /// added recording.
        /// </summary>
        private void Init()
        {
            mPropertyAnalyzeRecordings = new Dictionary<int, PropertyAnalyzeRecording>();

            mAveragerOn = false;

            mQTAnalyzerOn = false;

            mPropertyAnalyzeRecordingMonitoring = new PropertyAnalyzeRecording();
            mPropertyAnalyzeRecordingMonitoring.RecordingID = Define.MonitoringRecordingID;

            SubscribeEventsRecording(mPropertyAnalyzeRecordingMonitoring);
        }
        #endregion

        #region AddRemoveGet
        /// <summary>
        /// Because the new entry copies the monitoring entry with notify false, a recording added
        /// as 7 starts with the monitoring settings and only its ID changed to 7.
        /// </summary>
        public void AddRecording(int recordingID)
        {
            PropertyAnalyzeRecording propertyAnalyzeRecording = new PropertyAnalyzeRecording();
            propertyAnalyzeRecording.DeepCopy(mPropertyAnalyzeRecordingMonitoring, false);
            propertyAnalyzeRecording.RecordingID = recordingID;
            AddRecording(recordingID, propertyAnalyzeRecording);
        }

        /// <summary>
        /// A duplicate ID is silently ignored: the passed object is neither stored nor subscribed,
        /// and the existing entry stays in place.
        /// </summary>
        public void AddRecording(int recordingID, PropertyAnalyzeRecording propertyAnalyzeRecording)
        {
            bool recordingContainsID = mPropertyAnalyzeRecordings.ContainsKey(recordingID);
            if (!recordingContainsID)
            {
                propertyAnalyzeRecording.RecordingID = recordingID;
                SubscribeEventsRecording(propertyAnalyzeRecording);
                mPropertyAnalyzeRecordings.Add(recordingID, propertyAnalyzeRecording);
            }
        }

        private void SubscribeEventsRecording(PropertyAnalyzeRecording propertyAnalyTze)
        {
            propertyAnalyTze.EvtPropertyChanged += new Property<PropertyAnalyzeRecording>.PropertyChangedEventHandler(OnPropertyAnalyzeRecordingChanged);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown ID because the indexer is used; the handler
        /// is detached first so the removed object no longer reaches
        /// OnPropertyAnalyzeRecordingChanged.
        /// </summary>
        public void RemoveRecording(int recordingID)
        {
            UnsubscribeEventsRecording(mPropertyAnalyzeRecordings[recordingID]);
            mPropertyAnalyzeRecordings.Remove(recordingID);
        }

        private void UnsubscribeEventsRecording(PropertyAnalyzeRecording propertyAnalyze)
        {
            propertyAnalyze.EvtPropertyChanged -= new Property<PropertyAnalyzeRecording>.PropertyChangedEventHandler(OnPropertyAnalyzeRecordingChanged);
        }

        public void Clear()
        {
            // The keys are copied into an array first because RemoveRecording changes the
            // dictionary, and enumerating Keys while removing would throw.
            int[] ids = new int[mPropertyAnalyzeRecordings.Count];
            mPropertyAnalyzeRecordings.Keys.CopyTo(ids, 0);
            foreach (int recordingID in ids)
            {
                RemoveRecording(recordingID);
            }
        }

        #endregion

        #region Reset
        /// <summary>
        /// Only the dictionary recordings are removed; the monitoring entry, AveragerOn and
        /// QTAnalyzerOn keep their values.
        /// </summary>
        public override void Reset()
        {
            Clear();
        }
        #endregion

        #region DeepCopy
        /// <summary>
        /// Copies the first recording in dictionary enumeration order, which is not necessarily the
        /// lowest ID, into the monitoring entry and then removes all recordings; with an empty
        /// dictionary the monitoring entry stays as it is.
        /// </summary>
        public void CopySettingsForMonitoring()
        {
            foreach (int recordingID in mPropertyAnalyzeRecordings.Keys)
            {
                mPropertyAnalyzeRecordingMonitoring.DeepCopy(mPropertyAnalyzeRecordings[recordingID], false);
                // Set again after the copy so the monitoring entry keeps
                // Define.MonitoringRecordingID whatever ID the copy carried over.
                mPropertyAnalyzeRecordingMonitoring.RecordingID = Define.MonitoringRecordingID;
                break;
            }
            Clear();
        }

        /// <summary>
        /// Notify is held false while copying, so the property setters and relayed recording events
        /// stay silent; it is then set to the notify argument for one NotifyParameterChange with
        /// LastChangedValue All, and finally the caller's previous Notify value is restored.
        /// </summary>
        public override void DeepCopy(PropertyAnalyze property, bool notify)
        {
            bool notify2 = Notify;
            Notify = false;
            Reset();
            AveragerOn = property.AveragerOn;
            foreach (int recordingID in property.GetRecordingIDs())
            {
                // Each recording is first created from this object's current monitoring entry and
                // then overwritten from the source, because the source's monitoring entry is
                // copied only after this loop.
                AddRecording(recordingID);
                mPropertyAnalyzeRecordings[recordingID].DeepCopy(property.GetRecording(recordingID), notify);
            }
            mPropertyAnalyzeRecordingMonitoring.DeepCopy(property.mPropertyAnalyzeRecordingMonitoring, notify);
            QTAnalyzerOn = property.QTAnalyzerOn;
            Version = property.Version;
            LastChangedValue = enValue.All;
            Notify = notify;
            NotifyParameterChange();
            Notify = notify2;
        }

        /// <summary>
        /// Builds an independent clone and replaces the default monitoring entry that the
        /// constructor made: the default is unsubscribed first so no handler remains on the
        /// discarded object, and the clone is subscribed instead.
        /// </summary>
        public override PropertyAnalyze DeepCopy()
        {
            PropertyAnalyze propertyAnalyze = new PropertyAnalyze();
            propertyAnalyze.Notify = false;
            propertyAnalyze.AveragerOn = AveragerOn;
            propertyAnalyze.UnsubscribeEventsRecording(propertyAnalyze.mPropertyAnalyzeRecordingMonitoring);
            propertyAnalyze.mPropertyAnalyzeRecordingMonitoring = mPropertyAnalyzeRecordingMonitoring.DeepCopy();
            propertyAnalyze.SubscribeEventsRecording(propertyAnalyze.mPropertyAnalyzeRecordingMonitoring);
            foreach (int num in GetRecordingIDs())
            {
                // The overload AddRecording(int, PropertyAnalyzeRecording) subscribes each cloned
                // recording, so the copy relays its own events.
                propertyAnalyze.AddRecording(num, mPropertyAnalyzeRecordings[num].DeepCopy());
            }
            propertyAnalyze.QTAnalyzerOn = QTAnalyzerOn;
            propertyAnalyze.Version = Version;
            // Notify ends true on the copy regardless of the Notify value of the source.
            propertyAnalyze.Notify = true;
            return propertyAnalyze;
        }

        public PropertyAnalyzeRecording GetRecording(int recordingID)
        {
            // The monitoring ID is checked before the dictionary, so it always returns the
            // monitoring entry; an ID in neither place returns null.
            if (recordingID == Define.MonitoringRecordingID) return mPropertyAnalyzeRecordingMonitoring;
            if (mPropertyAnalyzeRecordings.ContainsKey(recordingID)) return mPropertyAnalyzeRecordings[recordingID];
            return null;
        }

        /// <summary>
        /// Returns a new list sorted ascending, for example keys added as 5, 2, 9 come back as 2,
        /// 5, 9; callers can change the list without touching the dictionary.
        /// </summary>
        public List<int> GetRecordingIDs()
        {
            List<int> list = new List<int>();
            foreach (int recordingID in mPropertyAnalyzeRecordings.Keys)
            {
                list.Add(recordingID);
            }
            list.Sort();
            return list;
        }
        #endregion

        #region Read/Write from/to xml file
        /// <summary>
        /// Reads the full form produced by Write; with a missing version attribute the file is
        /// treated as version 1, a version other than 1 or 2 leaves the body unread, and an
        /// exception leaves Notify false.
        /// </summary>
        public void Read(XmlReader reader)
        {
            mPropertyAnalyzeRecordings.Clear();
            Notify = false;
            reader.Read();
            // The boolean result is discarded; the call is used for its move to the content node
            // so that Name refers to the containing element.
            reader.IsStartElement();
            string attribute;
            if (mNODE_NAME == reader.Name)
            {
                attribute = reader.GetAttribute("version");
                if (attribute == null)
                {
                    Version = 1;
                }
                else
                {
                    Version = int.Parse(attribute);
                }
            }
            else
            {
                throw new FieldAccessException("Cardio Exception: Containing node is not expected node.");
            }
            // Version 1 has a flat layout whose elements all fill the monitoring entry; unknown
            // element names are skipped by the chain of independent ifs.
            if (Version == 1)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == mNODE_NAME)
                    {
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("HBDetectMode" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.HBDetectModeAS = reader.ReadString();
                        }
                        if ("HBTimeStampType" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.HBTimeStampTypeAS = reader.ReadString();
                        }
                        if ("HBMinMaxType" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.HBMinMaxTypeAS = reader.ReadString();
                        }
                        if ("DetectMinRiseTime" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.DetectMinRiseTimeAS = reader.ReadString();
                        }
                        if ("DetectMaxRiseTime" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.DetectMaxRiseTimeAS = reader.ReadString();
                        }
                        if ("DetectFixedThreshold" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.DetectFixedThresholdAS = reader.ReadString();
                        }
                        if ("DetectStdDevFactor" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.DetectStdDevFactorAS = reader.ReadString();
                        }
                        if ("DetectDeadTime" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.DetectDeadTimeAS = reader.ReadString();
                        }
                        if ("DetectSearchInterval" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.DetectSearchIntervalAS = reader.ReadString();
                        }
                        if ("PropagationPath" == reader.Name)
                        {
                            // Enum.Parse throws ArgumentException if the text is not an
                            // enPropagationPath name.
                            mPropertyAnalyzeRecordingMonitoring.PropagationPath = (enPropagationPath)Enum.Parse(typeof(enPropagationPath), reader.ReadString());
                        }
                        if ("PropagationUnit" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.PropagationUnitAS = reader.ReadString();
                        }
                        if ("PropagationTimeMax" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.PropagationTimeMaxAS = reader.ReadString();
                        }
                        if ("MinimumClusterChannels" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.MinimumClusterChannels = int.Parse(reader.ReadString());
                        }
                        // The electrode list is emptied and refilled from nested Electrode
                        // children until the matching end tag, so a file replaces rather than
                        // extends the list.
                        if ("PropagationPathElectrodes" == reader.Name)
                        {
                            mPropertyAnalyzeRecordingMonitoring.PropagationPathElectrodeIDs.Clear();
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PropagationPathElectrodes")
                                {
                                    break;
                                }
                                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "Electrode" == reader.Name)
                                {
                                    mPropertyAnalyzeRecordingMonitoring.PropagationPathElectrodeIDs.Add(int.Parse(reader.ReadString()));
                                }
                            }
                        }
                    }
                }
                // Set after the loop so the monitoring entry has the monitoring ID even though
                // version 1 stores no ID.
                mPropertyAnalyzeRecordingMonitoring.RecordingID = Define.MonitoringRecordingID;
            }
            else if (Version == VERSION)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == mNODE_NAME)
                    {
                        break;
                    }
                    if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
                    {
                        continue;
                    }
                    if ("AveragerOn" == reader.Name)
                    {
                        // bool.Parse accepts the True or False text that Write produces, ignoring
                        // case, and throws on anything else.
                        AveragerOn = bool.Parse(reader.ReadString());
                    }
                    if ("QTAnalyzerOn" == reader.Name)
                    {
                        QTAnalyzerOn = bool.Parse(reader.ReadString());
                    }
                    // Any element other than the recordings container is skipped, including the
                    // children inside AveragerOn or QTAnalyzerOn that ReadString has already
                    // passed.
                    if (!("PropertyAnalyzeRecordings" == reader.Name))
                    {
                        continue;
                    }
                    mPropertyAnalyzeRecordings.Clear();
                    // The count attribute decides how many recording elements are read; each
                    // PropertyAnalyzeRecording.Read consumes one, and a missing attribute makes
                    // int.Parse throw.
                    int num = int.Parse(reader.GetAttribute("count"));
                    for (int i = 0; i < num; i++)
                    {
                        PropertyAnalyzeRecording propertyAnalyze = new PropertyAnalyzeRecording();
                        propertyAnalyze.Read(reader);
                        // Keyed by the ID read from the file, so two recordings with the same ID
                        // make Dictionary.Add throw ArgumentException.
                        mPropertyAnalyzeRecordings.Add(propertyAnalyze.RecordingID, propertyAnalyze);
                        propertyAnalyze.EvtPropertyChanged += new Property<PropertyAnalyzeRecording>.PropertyChangedEventHandler(OnPropertyAnalyzeRecordingChanged);
                    }
                }
            }
            // Always ends with Notify true, whatever its value was before the call.
            Notify = true;
        }

        /// <summary>
        /// The monitoring entry is not written here; the count attribute equals the number of
        /// recordings written, which is what Read relies on to know how many to read back.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(mNODE_NAME);
            writer.WriteAttributeString("version", VERSION.ToString());
            writer.WriteElementString("AveragerOn", AveragerOn.ToString());
            writer.WriteElementString("QTAnalyzerOn", QTAnalyzerOn.ToString());
            writer.WriteStartElement("PropertyAnalyzeRecordings");
            writer.WriteAttributeString("count", mPropertyAnalyzeRecordings.Count.ToString());
            foreach (int id in mPropertyAnalyzeRecordings.Keys)
            {
                // Recordings are written in dictionary enumeration order, not sorted by ID.
                mPropertyAnalyzeRecordings[id].Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the template form produced by WriteToTemplate; the dictionary is emptied, and a
        /// file of version 1 or without a version attribute leaves the switches and the monitoring
        /// entry unchanged.
        /// </summary>
        public void ReadFromTemplate(XmlReader reader)
        {
            mPropertyAnalyzeRecordings.Clear();
            Notify = false;
            reader.Read();
            reader.IsStartElement();
            if (mNODE_NAME == reader.Name)
            {
                string attribute = reader.GetAttribute("version");
                if (attribute == null)
                {
                    Version = 1;
                }
                else
                {
                    Version = int.Parse(attribute);
                }
            }
            else
            {
                throw new FieldAccessException("Cardio Exception: Containing node is not expected node.");
            }
            if (Version > 1)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == mNODE_NAME)
                    {
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("AveragerOn" == reader.Name)
                        {
                            AveragerOn = bool.Parse(reader.ReadString());
                        }

                        if ("QTAnalyzerOn" == reader.Name)
                        {
                            QTAnalyzerOn = bool.Parse(reader.ReadString());
                            // The monitoring element directly follows QTAnalyzerOn in
                            // WriteToTemplate, so it is read right after that flag and not in a
                            // separate branch.
                            mPropertyAnalyzeRecordingMonitoring.Read(reader);
                        }
                    }
                }
            }
            Notify = true;
        }

        /// <summary>
        /// Stores only the switches and the monitoring entry, so a template carries no dictionary
        /// recordings.
        /// </summary>
        public void WriteToTemplate(XmlWriter writer)
        {
            writer.WriteStartElement(mNODE_NAME);
            writer.WriteAttributeString("version", VERSION.ToString());
            writer.WriteElementString("AveragerOn", AveragerOn.ToString());
            writer.WriteElementString("QTAnalyzerOn", QTAnalyzerOn.ToString());
            mPropertyAnalyzeRecordingMonitoring.Write(writer);
            writer.WriteEndElement();
        }
        #endregion

        #region EventHandling
        /// <summary>
        /// Forwards a recording's change with its ID and its own LastChangedValue; nothing is
        /// raised while Notify is false or no handler is attached, and an object that is not a
        /// PropertyAnalyzeRecording would fail the cast.
        /// </summary>
        private void OnPropertyAnalyzeRecordingChanged(object obj)
        {
            if (Notify)
            {
                if (null != EvtPropertyAnalyzeRecordingChanged)
                {
                    PropertyAnalyzeRecording propertyAnalyzeRecording = (PropertyAnalyzeRecording)obj;
                    EvtPropertyAnalyzeRecordingChanged(this, new PropertyAnalyzeRecordingChangedEventArgs(propertyAnalyzeRecording.RecordingID, propertyAnalyzeRecording, propertyAnalyzeRecording.LastChangedValue));
                }
            }
        }
        #endregion
    }
}
