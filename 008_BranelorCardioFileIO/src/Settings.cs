/*
 * Holds the program's global settings groups and a set of per-MEA settings, loads and saves them
 * as XML templates, and keeps each MEA's analysis and lab book settings in step with the global
 * ones. Both constructors build every group through MyConstructer, which also wires change events
 * from the global analysis, its monitoring recording and the global lab book to handlers that copy
 * the changed value into every MEA. ReadTemplate and WriteTemplate walk the same order of
 * sections, with reading gated by the version attribute of the top element.
 * ReadSettingsSimulatorMode instead replaces all MEAs with a single one read from a file. Both
 * readers raise EvtReset once loading ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Holds all settings
    /// </summary>
    public class Settings
    {

        /// <summary>
        /// This event is raised whenever the settings are reset to default or if a template is read.
        /// </summary>
        public event ResetEventHandler EvtReset;

        /// <summary>
        /// Default ctor. If the template file exists its settings are used, otherwise the default settings.
        /// </summary>
        /// <param name="defaultTemplate">The default template path - may be set but does not need to exist.</param>
        public Settings(string defaultTemplate, string settingsPath, Configuration config)
        {
            // MyConstructer must run first: ReadTemplate and the loop below use MEAs, DataSource
            // and the other groups, which are null until it creates them.
            MyConstructer(settingsPath,config);

            // A missing template is not an error; the object then keeps the freshly built defaults
            // from MyConstructer and only the loop below runs.
            if (true == File.Exists(defaultTemplate))
            {
                ReadTemplate(defaultTemplate);
            }
            // Every MEA is passed back to SetMEA with its own ID, name and layout plus this
            // settings object, so each entry is set up again against this instance. With no
            // template loaded the loop sees whatever MEAs the new SettingsMEAs holds.
            foreach (KeyValuePair<int, SettingsMEA> mea in MEAs)
            {
                MEAs.SetMEA(mea.Value.MEA.MEAID,mea.Value.MEA.Name,mea.Value.MEA.Layout,this);
            }
        }

        /// <summary>
        /// Builds the default groups only; no template is read and the per-MEA SetMEA pass of the
        /// other constructor is not done.
        /// </summary>
        public Settings(string settingsPath, Configuration config)
        {
            MyConstructer(settingsPath, config);
        }

        // for both constructors
        private void MyConstructer(string path, Configuration config)
        {
            // Each group is replaced by a new instance, so any object a caller held from an
            // earlier call is no longer the one this Settings uses.
            Experiment = new PropertyExperiment();
            DataSource = new PropertyDataSource();
            GlobalLabBook = new PropertyLabBook();
            GlobalAnalyze = new PropertyAnalyze();
            StimulateExtStg = new PropertyStimulateExtSTG();
            Stimulate2100 = new PropertyStimulate2100();
            StimulationTool = new Branelor.StimulationTool.SettingsStimulationTool();
            SummaryPage = new PropertyOnlineSummaryPage();
            MEAs = new SettingsMEAs();
            // The same path is handed to both the channel routing and the MEA layouts, so both
            // look up their files in one settings folder.
            DataSource.ChannelRoutingPath = path;
            MEAs.LayoutPath = path;

            //Connect the events
            GlobalAnalyze.EvtPropertyChanged += new PropertyAnalyze.PropertyChangedEventHandler(GlobalPropertyAnalyzeChanged);
            // The handler is attached to the recording object GetRecording returns at this point.
            // Changes to the monitoring recording are then pushed to every MEA by enachste, as
            // changes to GlobalAnalyze itself are by GlobalPropertyAnalyzeChanged.
            GlobalAnalyze.GetRecording(Define.MonitoringRecordingID).EvtPropertyChanged += new PropertyAnalyzeRecording.PropertyChangedEventHandler(enachste);
            // Edits to the global lab book reach each MEA's lab book through
            // LabBook_EvtPropertyChanged.
            GlobalLabBook.EvtPropertyChanged += new PropertyLabBook.PropertyChangedEventHandler(LabBook_EvtPropertyChanged);
        }

        /// <summary>
        /// Changes define in GlobalAnalyze, kopies the global analyze settings to the individual ones of every MEA.
        /// </summary>
        private void GlobalPropertyAnalyzeChanged(object arg0)
        {
            // The loop runs once per MEA, and the switch is evaluated inside it, so one changed
            // value is written into every MEA; with no MEAs nothing is copied.
            foreach (int meaID in MEAs.MEAIDs)
            {
                // LastChangedValue tells which single field changed, so only that field is copied;
                // values not listed in this switch are not passed on to the MEAs at all.
                switch ((((PropertyAnalyze)arg0).LastChangedValue))
                {
                    case PropertyAnalyze.enValue.All:
                        // All copies the whole global analysis into the MEA's analysis in one
                        // step, for changes that touch more than one field.
                        MEAs[meaID].Analyze.DeepCopy((PropertyAnalyze)arg0, false);
                        break;
                    case PropertyAnalyze.enValue.AveragerOn:
                        MEAs[meaID].Analyze.AveragerOn = ((PropertyAnalyze)arg0).AveragerOn;
                        break;
                    case PropertyAnalyze.enValue.PropagationPath:
                        // The path is taken from the global monitoring recording rather than from
                        // a field on PropertyAnalyze itself.
                        MEAs[meaID].Analyze.PropagationPath = ((PropertyAnalyze)arg0).GetRecording(Define.MonitoringRecordingID).PropagationPath;
                        break;
                    case PropertyAnalyze.enValue.PropagationPathElectrodeIDs:
                        {
                            // A new list is built for each MEA, so every MEA owns its own copy of
                            // the electrode IDs and later changes to one list do not show up in
                            // the global one or in other MEAs.
                            List<int> neuerList = new List<int>();
                            foreach (int PPEId in ((PropertyAnalyze)arg0).GetRecording(Define.MonitoringRecordingID).PropagationPathElectrodeIDs)
                            { neuerList.Add(PPEId); }
                            MEAs[meaID].Analyze.PropagationPathElectrodeIDs = neuerList;
                        }
                        break;
                    case PropertyAnalyze.enValue.QTAnalyzerOn:
                        MEAs[meaID].Analyze.QTAnalyzerOn = ((PropertyAnalyze)arg0).QTAnalyzerOn;
                        break;
             }
            }
        }

        /// <summary>
        /// Changes define in Analyze Recording, kopies the analyzerecordings settings to the individual ones of every MEA.
        /// </summary>
        private void enachste(object arg0)
        {
            foreach (int meaID in MEAs.MEAIDs)
            {
                // Same scheme as GlobalPropertyAnalyzeChanged, one level down: the changed field
                // of the global monitoring recording is copied into the monitoring recording of
                // each MEA.
                switch ((((PropertyAnalyzeRecording)arg0).LastChangedValue))
                {

                    case PropertyAnalyzeRecording.enValue.All:
                        // All deep-copies every field of the global recording into the MEA's
                        // recording, used when several fields change at once.
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).DeepCopy((PropertyAnalyzeRecording)arg0, false);
                        break;
                    case PropertyAnalyzeRecording.enValue.AnalyzeThisRecording:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).AnalyzeThisRecording = ((PropertyAnalyzeRecording)arg0).AnalyzeThisRecording;
                        break;
                    case PropertyAnalyzeRecording.enValue.AveragePostHBInterval:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).AveragePostHBInterval = ((PropertyAnalyzeRecording)arg0).AveragePostHBInterval;
                        break;
                    case PropertyAnalyzeRecording.enValue.AveragePreHBInterval:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).AveragePreHBInterval = ((PropertyAnalyzeRecording)arg0).AveragePreHBInterval;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectDeadTime:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).DetectDeadTime = ((PropertyAnalyzeRecording)arg0).DetectDeadTime;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectFixedThreshold:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).DetectFixedThreshold = ((PropertyAnalyzeRecording)arg0).DetectFixedThreshold;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectMaxRiseTime:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).DetectMaxRiseTime = ((PropertyAnalyzeRecording)arg0).DetectMaxRiseTime;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectMinRiseTime:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).DetectMinRiseTime = ((PropertyAnalyzeRecording)arg0).DetectMinRiseTime;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectSearchInterval:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).DetectSearchInterval = ((PropertyAnalyzeRecording)arg0).DetectSearchInterval;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectStdDevFactor:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).DetectStdDevFactor = ((PropertyAnalyzeRecording)arg0).DetectStdDevFactor;
                        break;
                    case PropertyAnalyzeRecording.enValue.HBDetectionOn:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).HBDetectOn = ((PropertyAnalyzeRecording)arg0).HBDetectOn;
                        break;
                    case PropertyAnalyzeRecording.enValue.HBDetectMode:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).HBDetectMode = ((PropertyAnalyzeRecording)arg0).HBDetectMode;
                        break;
                    case PropertyAnalyzeRecording.enValue.HBMinMaxMode:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).HBMinMaxMode = ((PropertyAnalyzeRecording)arg0).HBMinMaxMode;
                        break;
                    case PropertyAnalyzeRecording.enValue.HBTimeStampType:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).HBTimeStampType = ((PropertyAnalyzeRecording)arg0).HBTimeStampType;
                        break;
                    case PropertyAnalyzeRecording.enValue.MinimumClusterChannels:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).MinimumClusterChannels = ((PropertyAnalyzeRecording)arg0).MinimumClusterChannels;
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationOn:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationOn = ((PropertyAnalyzeRecording)arg0).PropagationOn;
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationPath:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationPath = ((PropertyAnalyzeRecording)arg0).PropagationPath;
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationPathElectrodeIDs:
                        // Unlike the analysis-level handler, the MEA's existing electrode ID list
                        // is kept and refilled in place: cleared first, then given each global ID
                        // in order, so the MEA ends with the same IDs in the same order.
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationPathElectrodeIDs.Clear();
                        foreach (int PPEId in ((PropertyAnalyzeRecording)arg0).PropagationPathElectrodeIDs)
                        {
                            MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationPathElectrodeIDs.Add(PPEId);
                        }
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationTimeMax:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationTimeMax = ((PropertyAnalyzeRecording)arg0).PropagationTimeMax;
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationUnit:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationUnit = ((PropertyAnalyzeRecording)arg0).PropagationUnit;
                        break;
                    case PropertyAnalyzeRecording.enValue.RawDataCutOuts:
                        // Cut-outs are cleared and rebuilt rather than assigned, so repeated
                        // events do not pile up duplicates in the MEA's list.
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).RawDataCutOuts.Clear();
                        foreach (PropertyAnalyzeRecording.CutOut cutout in ((PropertyAnalyzeRecording)arg0).RawDataCutOuts)
                        {
                            // Each cut-out is copied into a new CutOut object, so an MEA never
                            // holds the same cut-out instance as the global recording or another
                            // MEA. For two global cut-outs and three MEAs this makes six new
                            // objects.
                            PropertyAnalyzeRecording.CutOut iutout = new PropertyAnalyzeRecording.CutOut();
                            iutout.DeepCopy(cutout);
                            MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).RawDataCutOuts.Add(iutout);
                        }
                        break;
                    case PropertyAnalyzeRecording.enValue.RawDataCutOutsType:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).RawDataCutOutsType = ((PropertyAnalyzeRecording)arg0).RawDataCutOutsType;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorDetectionMode:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorDetectionMode = ((PropertyAnalyzeRecording)arg0).TDetectorDetectionMode;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorDiffNeighbours:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorDiffNeighbours = ((PropertyAnalyzeRecording)arg0).TDetectorDiffNeighbours;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorMinPeakDuration:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorMinPeakDuration = ((PropertyAnalyzeRecording)arg0).TDetectorMinPeakDuration;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorNoiseTime:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorNoiseTime = ((PropertyAnalyzeRecording)arg0).TDetectorNoiseTime;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorPeakFactor:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorPeakFactor = ((PropertyAnalyzeRecording)arg0).TDetectorPeakFactor;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorSearchStart:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorSearchStart = ((PropertyAnalyzeRecording)arg0).TDetectorSearchStart;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorSearchStop:
                        MEAs[meaID].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorSearchStop = ((PropertyAnalyzeRecording)arg0).TDetectorSearchStop;
                        break;
                }
            }
        }

        /// <summary>
        /// Changes define in Labbook, kopies the labbook to the individual ones of every MEA.
        /// </summary>
        private void LabBook_EvtPropertyChanged(object arg0)
        {
            foreach (int meaID in MEAs.MEAIDs)
            {
                // Same pattern as the analysis handlers: one changed lab book field is copied into
                // the lab book of each MEA, and All copies the whole lab book.
                switch ((((PropertyLabBook)arg0).LastChangedValue))
                {

                    case PropertyLabBook.enValue.All:
                        MEAs[meaID].LabBook.DeepCopy((PropertyLabBook)arg0, false);
                        break;
                    case PropertyLabBook.enValue.Age:
                        // string.Copy makes a separate string instance for each MEA. It throws
                        // ArgumentNullException when the global field is null, so the global lab
                        // book fields must hold a string, possibly empty, when this event fires.
                        MEAs[meaID].LabBook.Age = string.Copy(((PropertyLabBook)arg0).Age);
                        break;
                    case PropertyLabBook.enValue.Comment:
                        MEAs[meaID].LabBook.Comment = string.Copy(((PropertyLabBook)arg0).Comment);
                        break;
                    case PropertyLabBook.enValue.Company:
                        MEAs[meaID].LabBook.Company = string.Copy(((PropertyLabBook)arg0).Company);
                        break;
                    case PropertyLabBook.enValue.Compound:
                        MEAs[meaID].LabBook.Compound = string.Copy(((PropertyLabBook)arg0).Compound);
                        break;
                    case PropertyLabBook.enValue.Date:
                        MEAs[meaID].LabBook.Date = string.Copy(((PropertyLabBook)arg0).Date);
                        break;
                    case PropertyLabBook.enValue.Department:
                        MEAs[meaID].LabBook.Department = string.Copy(((PropertyLabBook)arg0).Department);
                        break;
                    case PropertyLabBook.enValue.Director:
                        MEAs[meaID].LabBook.Director = string.Copy(((PropertyLabBook)arg0).Director);
                        break;
                    case PropertyLabBook.enValue.FileName:
                        MEAs[meaID].LabBook.FileName = string.Copy(((PropertyLabBook)arg0).FileName);
                        break;
                    case PropertyLabBook.enValue.OperatorName:
                        // The enum member is OperatorName while the property copied is Operator.
                        MEAs[meaID].LabBook.Operator = string.Copy(((PropertyLabBook)arg0).Operator);
                        break;
                    case PropertyLabBook.enValue.Scientist:
                        MEAs[meaID].LabBook.Scientist = string.Copy(((PropertyLabBook)arg0).Scientist);
                        break;
                    case PropertyLabBook.enValue.Species:
                        MEAs[meaID].LabBook.Species = string.Copy(((PropertyLabBook)arg0).Species);
                        break;
                    case PropertyLabBook.enValue.StudyID:
                        MEAs[meaID].LabBook.StudyID = string.Copy(((PropertyLabBook)arg0).StudyID);
                        break;
                }
            }
        }

        #region public properties

        /// <summary>
        /// Gets or sets the experiment parameter
        /// </summary>
        public PropertyExperiment Experiment { get; set; }
        
        /// <summary>
        /// Gets or sets the data source settings
        /// </summary>
        public PropertyDataSource DataSource { get; set; }

        /// <summary>
        /// Gets or sets the global lab book
        /// </summary>
        public PropertyLabBook GlobalLabBook { get; set; }

        /// <summary>
        /// Gets or sets the global analysis setting. these settings are only used as default
        /// settings. This setting is used to initialize all MEA analysis settings
        /// </summary>
        public PropertyAnalyze GlobalAnalyze { get; set; }

        /// <summary>
        /// Gets the global analysis settings. There is only one analysis settings now!
        /// </summary>
        public PropertyAnalyzeRecording GlobalAnalyzeRecording
        {
            // The getter hands out the live monitoring recording of GlobalAnalyze, so edits
            // through it raise that recording's change events and reach every MEA.
            get { return GlobalAnalyze.GetRecording(Define.MonitoringRecordingID);}
            // The setter copies the content of value into the recording object GetRecording
            // returns rather than storing value itself, so later edits to value do not change
            // these settings.
            set { GlobalAnalyze.GetRecording(Define.MonitoringRecordingID).DeepCopy(value,false); }        
        }

        /// <summary>
        /// Gets or sets the stimulation settings.
        /// </summary>
        public PropertyStimulateExtSTG StimulateExtStg { get; set; }

        /// <summary>
        /// Gets or sets the stimulation settings.
        /// </summary>
        public PropertyStimulate2100 Stimulate2100{ get; set; }

        /// <summary>
        /// Gets or sets the stimulation tool settings.
        /// </summary>
        public Branelor.StimulationTool.SettingsStimulationTool StimulationTool { get; set; }

        /// <summary>
        /// Gets or sets the online summary print page settings.
        /// </summary>
        public PropertyOnlineSummaryPage SummaryPage { get; set; }

        /// <summary>
        /// A set with all MEA indexed by MEAId.
        /// </summary>
        public SettingsMEAs MEAs
        {
            get; set;
        }

        #endregion

        #region XML template loading and saving

        /// <summary>
        /// Reads the settings from the given template file.
        /// </summary>
        /// <param name="fileName">The file as full path.</param>
        /// <returns>True success, false if not.</returns>
        public bool ReadSettingsSimulatorMode(string fileName)
        {
            #region Xml Setup
            // setup the xml reader and read the first node info
            System.Xml.XmlReaderSettings settings = new XmlReaderSettings();
            #endregion 

            // The XmlReader is forward only, so the Read calls below must follow the order of
            // sections in the file; a changed order makes each group read the wrong section.
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                // All MEAs are dropped before anything is parsed, so an exception while reading
                // leaves the set empty instead of holding the previous MEAs.
                MEAs.RemoveMEAs();

                SettingsMEA MEA = new SettingsMEA();
                MEA.InitializeWithoutEvents(this);
                // Moves the reader onto the first node, which must be the template's top element
                // or the check below throws.
                reader.Read();
                reader.IsStartElement();
                // A file whose first element is not the template top node fails with a
                // FieldAccessException whose message is the expected node name.
                if (Define.TemplateToplevelNode != reader.Name)
                    throw new System.FieldAccessException(Define.TemplateToplevelNode);
                // Files without attributes count as version 1. With attributes, int.Parse throws
                // when the version attribute is missing or not a whole number.
                int version = 1;
                if (reader.HasAttributes)
                { version = int.Parse(reader.GetAttribute(Define.TemplateVersionAttr)); }

                //Read the global properties
                MEA.LabBook.Read(reader);
                MEA.Environment.Read(reader);
                MEA.Experiment.Read(reader);
                MEA.StimulateExtStg.Read(reader);
                // Stimulate2100 and StimulationTool sections are only read for version 3 and
                // above; for version 1 or 2 files those groups keep their state from
                // InitializeWithoutEvents.
                if (version > 2)
                {
                    MEA.Stimulate2100.Read(reader);
                    MEA.StimulationTool.Read(reader);
                }

                MEA.DataSource.Read(reader);
                MEA.DataSource.DeviceBus = enDeviceBus.Simulator; // this line forces the simulator to be the data source
                MEA.MEA.Read(reader);
                MEA.Analyze.Read(reader);
                MEA.Analyze.CopySettingsForMonitoring(); // the recording's analysis settings are the live ones
                MEA.MapFieldPotential.Read(reader);
                MEA.MapPropagation.Read(reader);
                MEA.MovieFieldPotential.Read(reader);
                MEA.MoviePropagation.Read(reader);

                // The MEA is stored under the MEAID read from the file, so after this call the set
                // holds exactly this one MEA under that ID.
                MEAs[MEA.MEA.MEAID] = MEA;
                
                // Listeners are told after the whole MEA is stored; if parsing throws they are not
                // notified.
                if (null != EvtReset)EvtReset(this);
            } // using           

            // Always true; failures come out as exceptions from XmlReader, int.Parse or the
            // section readers, not as false.
            return true;
        } // Settings Read Settings

        /// <summary>
        /// Reads the setting from the given template file.
        /// </summary>
        /// <param name="fileName">Name with path.</param>
        /// <returns></returns>
        public bool ReadTemplate(string fileName)
        {
            #region Xml Setup
            // setup the xml reader and read the first node info
            System.Xml.XmlReaderSettings settings = new XmlReaderSettings();
            #endregion 

            // Sections must be read in the order WriteTemplate writes them, because the XmlReader
            // cannot go back.
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                #region Toplevel Read
                // Read the first setting with error check
                reader.Read();
                // The first element must be the template top node, otherwise a
                // FieldAccessException carrying the expected name is thrown.
                if (!reader.IsStartElement() || (Define.TemplateToplevelNode != reader.Name))
                    throw new System.FieldAccessException(Define.TemplateToplevelNode);
                // Version defaults to 1 for a top element without attributes and gates which
                // sections exist below.
                int version = 1;
                if (reader.HasAttributes)
                { version = int.Parse(reader.GetAttribute(Define.TemplateVersionAttr)); }

                // DataSource and Experiment come first in files of every version.
                DataSource.Read(reader);
                Experiment.Read(reader);

                //read all settings of toplevel node
                if (2 <= version)
                {
                    // Version 2 and up hold the global lab book, external STG stimulation and
                    // global analysis sections. For example a version 3 file is read as
                    // DataSource, Experiment, LabBook, StimulateExtStg, GlobalAnalyze,
                    // SummaryPage, then the MEAs.
                    GlobalLabBook.Read(reader);
                    StimulateExtStg.Read(reader);
                    if (4 <= version)
                    {
                        // Only version 4 files have these two sections; older files leave them as
                        // they were before the call.
                        Stimulate2100.Read(reader);
                        StimulationTool.Read(reader);
                    }
                    // read global analyze settings, there may be some or none
                    GlobalAnalyze.ReadFromTemplate(reader);
                }
                if (3 <= version)
                {
                    // Summary page settings exist from version 3 on.
                    SummaryPage.Read(reader);
                }

                //Read the property set of the MEAs
                MEAs.ReadFromTemplate(reader,this);
                // Version 1 files carry no global sections, so the globals are filled from the
                // first MEA read. This requires the file to hold at least one MEA, since MEAIDs[0]
                // is indexed directly.
                if (version <= 1)
                {
                    // The false flag is passed here as in the change handlers above.
                    GlobalLabBook.DeepCopy(MEAs[MEAs.MEAIDs[0]].LabBook,false);
                    StimulateExtStg.DeepCopy(MEAs[MEAs.MEAIDs[0]].StimulateExtStg, false);
                    GlobalAnalyze.DeepCopy(MEAs[MEAs.MEAIDs[0]].Analyze, false);
                }
                // Listeners hear of the load only once all sections, MEAs included, are in place.
                if (null != EvtReset)EvtReset(this);
               #endregion 
            } // using           

            // Always true; a bad file ends in an exception instead.
            return true;
        } // Settings Read Settings

        /// <summary>
        /// Writes the template with the given filename.
        /// </summary>
        /// <param name="fileName">File name full path.</param>
        /// <returns>True success, false if not.</returns>
        public bool WriteTemplate(string fileName)
        {
            // check for illigal file name
            if (0 == fileName.Length) 
                return false;

            // setup the xml writer
            XmlWriterSettings settings = new XmlWriterSettings();
            // Two-space indenting keeps the written template readable by hand; ReadTemplate does
            // not depend on it.
            settings.Indent = true;
            settings.IndentChars = "  ";

            // The writer creates or overwrites the file at fileName. A null fileName throws a
            // NullReferenceException at the length check above, before any file is touched.
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                // write the first node info header
                writer.WriteStartElement(Define.TemplateToplevelNode);
                // The version written is always Cargofileversion, so ReadTemplate reads back every
                // version-gated section of a file written here.
                writer.WriteAttributeString(Define.TemplateVersionAttr, Cargofileversion.ToString());
                // write all settings of toplevel node

                DataSource.Write(writer);
                // This order has to match ReadTemplate's order for the current version:
                // DataSource, Experiment, LabBook, StimulateExtStg, Stimulate2100,
                // StimulationTool, GlobalAnalyze, SummaryPage, MEAs. Moving a line here without
                // moving its partner there breaks reading.
                Experiment.Write(writer,false);
                GlobalLabBook.Write(writer);
                StimulateExtStg.Write(writer);
                Stimulate2100.Write(writer);
                StimulationTool.Write(writer);
                GlobalAnalyze.WriteToTemplate(writer);
                SummaryPage.Write(writer);
                                              
                // The MEAs are written last, matching MEAs.ReadFromTemplate being the last read in
                // ReadTemplate.
                MEAs.WriteToTemplate(writer);
                // Closes the top element opened at the start, so the file is a single well-formed
                // root element.
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            } // using

            // True once the file is written; write errors surface as exceptions, and false only
            // comes from an empty name.
            return true;
        } // Settings Write Settings

        /// <summary>
        /// Writes the MEAs settings.
        /// </summary>
        /// <param name="fileName">Name with path.</param>
        /// <param name="meaID">The mea identifier.</param>
        /// <returns></returns>
        public bool WriteMEASettings(string fileName, int meaID)
        {
            // check for illigal file name
            if (0 == fileName.Length) 
                return false;

            // Writing the file is left entirely to the MEA's own Write method; meaID must name an
            // MEA held in MEAs.
            MEAs[meaID].Write(fileName);
           
            // True after the MEA wrote its file; the only false case is the empty file name above.
            return true;
        } // Settings Write Settings


        #endregion   

        /// <summary>
        /// Signature used for EvtReset, raised with this Settings object as its argument after a
        /// template or simulator file is read.
        /// </summary>
        public delegate void ResetEventHandler(object arg0);

        /// <summary>
        /// Version number written into each template. When a new section is added, WriteTemplate,
        /// this number and the version gating in ReadTemplate have to change together so older
        /// files still read.
        /// </summary>
        private const int Cargofileversion = 4;
        // MEA template identifier.
        private const string MeaIdentifier = "Cardio2D-Template";
    }
}
