/*
 * Holds one MEA's complete settings as a set of sub-setting objects and stores them as XML, either
 * as a full file rooted at "Cardio2D-Settings" or as a smaller "Cardio2D-Template". Every private
 * setter stores its object, records which part changed in LastChangedValue and, except for
 * StimulationTool, calls NotifyParameterChange, so the bulk operations clear Notify around their
 * assignments. Reading dispatches on the root's Version attribute: above 2 it also reads the
 * Stimulate2100 and StimulationTool sections, otherwise ReadPreV3 runs. Sections are read strictly
 * in the order Write emits them, and both full readers finish by raising EvtReset.
 */
using System;
using System.IO;
using System.Xml;

using WelviNia;


namespace Branelor.CardioFileIO
{
  public class SettingsMEA : Property<SettingsMEA>
  {
    /// <summary>
    /// Identifies which sub-setting a setter last replaced; All marks the bulk changes made by
    /// Reset and DeepCopy(SettingsMEA, bool).
    /// </summary>
    public enum enValue
    {
      All,
      Environment,
      Labbook,
      DataSource,
      Experiment,
      MEA,
      Stimulate,
      Stimulate2100,
      StimulationTool,
      Analyze,
      MapFieldPotential,
      MapPropagation,
      MovieFieldPotential,
      MoviePropagation,
      LayoutPath,
    }

    public delegate void ResetEventHandler(object sender);

    /// <summary>
    /// Raised at the end of Read(XmlReader) and ReadPreV3 once every section has been loaded;
    /// ReadFromTemplate does not raise it.
    /// </summary>
    public event ResetEventHandler EvtReset;
    /// <summary>
    /// Set before NotifyParameterChange in each setter, so a listener can check which part changed.
    /// </summary>
    public enValue LastChangedValue { get; private set; }

    public PropertyEnvironment Environment        { get { return environment; }         private set { environment = value;                      LastChangedValue = enValue.Environment; NotifyParameterChange(); } }
    public PropertyLabBook LabBook                { get { return labbook; }             private set { labbook = value;                          LastChangedValue = enValue.Labbook; NotifyParameterChange(); } }
    public PropertyDataSource DataSource          { get { return dataSource; }          private set { dataSource = value;                       LastChangedValue = enValue.DataSource; NotifyParameterChange(); } }
    public PropertyExperiment Experiment          { get { return experiment; }          private set { experiment = value;                       LastChangedValue = enValue.Experiment; NotifyParameterChange(); } }
    public PropertyMEA MEA                        { get { return mea; }                 private set { mea = value;                              LastChangedValue = enValue.MEA; NotifyParameterChange(); } }
    public PropertyStimulateExtSTG StimulateExtStg{ get { return stimulate; }           private set { stimulate = value;                        LastChangedValue = enValue.Stimulate; NotifyParameterChange(); } }
    public PropertyStimulate2100 Stimulate2100    { get { return stimulate2100; }       private set { stimulate2100 = value;                    LastChangedValue = enValue.Stimulate2100; NotifyParameterChange(); } }
    /// <summary>
    /// Unlike the other setters, this one only updates LastChangedValue and does not call
    /// NotifyParameterChange.
    /// </summary>
    public Branelor.StimulationTool.SettingsStimulationTool StimulationTool { get { return stimulationTool; } private set { stimulationTool = value;     LastChangedValue = enValue.StimulationTool; } }
    public PropertyAnalyze Analyze                { get { return analyze; }             private set { analyze = value;                          LastChangedValue = enValue.Analyze; NotifyParameterChange(); } }
    public IxvoVex.MapCreatorProperty MapFieldPotential  { get { return mapFieldpotential; } private set { mapFieldpotential = value;           LastChangedValue = enValue.MapFieldPotential; NotifyParameterChange(); } }
    public IxvoVex.MapCreatorProperty MapPropagation     { get { return mapPropagation; }     private set { mapPropagation = value;               LastChangedValue = enValue.MapPropagation; NotifyParameterChange(); } }
    public Branelor.CardioFileIO.Movie.PropertyMovieRecorder MovieFieldPotential { get { return movieFieldPotential; } private set { movieFieldPotential = value; LastChangedValue = enValue.MovieFieldPotential; NotifyParameterChange(); } }
    public Branelor.CardioFileIO.Movie.PropertyMovieRecorder MoviePropagation    { get { return moviePropagation; }    private set { moviePropagation = value;    LastChangedValue = enValue.MoviePropagation; NotifyParameterChange(); } }

    /// <summary>
    /// The value lives on the MEA object, so replacing MEA through DeepCopy or Read also replaces
    /// the layout path.
    /// </summary>
    public string LayoutPath { get { return MEA.LayoutPath; } set { MEA.LayoutPath = value; LastChangedValue = enValue.LayoutPath; NotifyParameterChange(); } }

    /// <summary>
    /// Written as the root Version attribute; readers treat any value above 2 as this format.
    /// </summary>
    private const int VersionMax = 3;
    private const string XmlName = "Cardio2D-Settings";

    private PropertyEnvironment environment        = new PropertyEnvironment();
    private PropertyLabBook labbook                = new PropertyLabBook();
    private PropertyDataSource dataSource          = new PropertyDataSource();
    private PropertyExperiment experiment          = new PropertyExperiment();
    private PropertyStimulateExtSTG stimulate      = new PropertyStimulateExtSTG();
    private PropertyStimulate2100  stimulate2100   = new PropertyStimulate2100();
    private Branelor.StimulationTool.SettingsStimulationTool stimulationTool = new Branelor.StimulationTool.SettingsStimulationTool();
    private PropertyMEA mea                        = new PropertyMEA();
    private PropertyAnalyze analyze                = new PropertyAnalyze();
    private IxvoVex.MapCreatorProperty mapFieldpotential = new IxvoVex.MapCreatorProperty(IxvoVex.enMapParameter.FieldPotential);
    private IxvoVex.MapCreatorProperty mapPropagation    = new IxvoVex.MapCreatorProperty(IxvoVex.enMapParameter.Propagation);
    private Branelor.CardioFileIO.Movie.PropertyMovieRecorder movieFieldPotential = new Branelor.CardioFileIO.Movie.PropertyMovieRecorder(IxvoVex.enMapParameter.FieldPotential);
    private Branelor.CardioFileIO.Movie.PropertyMovieRecorder moviePropagation    = new Branelor.CardioFileIO.Movie.PropertyMovieRecorder(IxvoVex.enMapParameter.Propagation);

    /// <summary>
    /// The field initializers have already built every sub-object, so this body only adjusts
    /// defaults: per-map autoscaling and 30 fps for field potential, advanced autoscaling and 2 fps
    /// for propagation.
    /// </summary>
    public SettingsMEA()
    {
      MapFieldPotential.MaxAutoScaleMode = IxvoVex.enAutoScaleMode.PerMap;
      MapFieldPotential.MinAutoScaleMode = IxvoVex.enAutoScaleMode.PerMap;
      MapFieldPotential.ShowMinMaxMarkers = false;
      MapFieldPotential.DisplayMinMaxMarkerOptionInSettingsDialog = false;

      MapPropagation.MaxAutoScaleMode = IxvoVex.enAutoScaleMode.Advanced;
      MapPropagation.MinAutoScaleMode = IxvoVex.enAutoScaleMode.Advanced;
      MapPropagation.ShowMinMaxMarkers = false;
      MapPropagation.DisplayMinMaxMarkerOptionInSettingsDialog = true;

      MovieFieldPotential.FrameRate = 30;
      MoviePropagation.FrameRate = 2;

    }

    /// <summary>
    /// Reads only the LabBook and Environment sections into throwaway objects, so this instance is
    /// untouched, and returns the environment Guid; a missing file yields the all-zero Guid. It
    /// depends on LabBook preceding Environment, as Write emits them.
    /// </summary>
    public Guid FileGUID(string fileName)
    {
      if( File.Exists(fileName) == true )
      {
        XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
        using( XmlReader xmlR = XmlReader.Create(fileName, xmlReaderSettings) )
        {
          xmlR.Read();
          // The result is ignored; the call is made for its move to the first content node, so
          // Name is the root element rather than the XML declaration.
          xmlR.IsStartElement();

          if( xmlR.Name != XmlName )
            throw new System.FieldAccessException("Failed to find start element '" + XmlName + "'.");

          PropertyLabBook l  = new PropertyLabBook();
          PropertyEnvironment e = new PropertyEnvironment();

          l.Read(xmlR);
          e.Read(xmlR);

          return e.Guid;
        }
      }
      return new Guid("{00000000-0000-0000-0000-000000000000}");
    }

    public override void Reset()
    {
      Analyze.Reset();
      DataSource.Reset();
      Environment.Reset();
      Experiment.Reset();
      LabBook.Reset();
      MEA.Reset();
      // The maps are reset after MEA.Reset so they take the grid size of the reset MEA.
      MapFieldPotential.Reset(MEA.GridColumns, MEA.GridRows);
      MapPropagation.Reset(MEA.GridColumns, MEA.GridRows);
      // Reapplies the value the constructor sets for the propagation map.
      MapPropagation.DisplayMinMaxMarkerOptionInSettingsDialog = true;
      MovieFieldPotential.Reset();
      MoviePropagation.Reset();
      StimulateExtStg.Reset();
      Stimulate2100.Reset();
      LastChangedValue = enValue.All;
    }

    /// <summary>
    /// Notify is cleared while the per-field setters run, then set to the caller's flag for the
    /// single NotifyParameterChange call, and finally restored to its previous value.
    /// </summary>
    public override void DeepCopy(SettingsMEA property, bool notify)
    {
      bool notifyOld = Notify;

      Notify = false;
      Analyze             = property.Analyze.DeepCopy();
      DataSource          = property.DataSource.DeepCopy();
      Environment         = property.Environment.DeepCopy();
      Experiment          = property.Experiment.DeepCopy();
      LabBook             = property.LabBook.DeepCopy();
      MapFieldPotential   = property.MapFieldPotential.DeepCopy();
      MapPropagation      = property.MapPropagation.DeepCopy();
      MEA                 = property.MEA.DeepCopy();
      MovieFieldPotential = property.MovieFieldPotential.DeepCopy();
      MoviePropagation    = property.MoviePropagation.DeepCopy();
      StimulateExtStg     = property.StimulateExtStg.DeepCopy();
      Stimulate2100       = property.Stimulate2100.DeepCopy();
      StimulationTool     = property.StimulationTool.DeepCopy();
      // All is stored because every sub-setting was replaced at once.
      LastChangedValue    = enValue.All;

      Notify = notify;
      NotifyParameterChange();

      Notify = notifyOld;
    }

    /// <summary>
    /// The clone's Notify is false during assignment and is then set to true, whatever this
    /// instance's flag is.
    /// </summary>
    public override SettingsMEA DeepCopy()
    {
      SettingsMEA s = new SettingsMEA();
      s.Notify = false;
      s.Analyze             = Analyze.DeepCopy();
      s.DataSource          = DataSource.DeepCopy();
      s.Environment         = Environment.DeepCopy();
      s.Experiment          = Experiment.DeepCopy();
      s.LabBook             = LabBook.DeepCopy();
      s.MapFieldPotential   = MapFieldPotential.DeepCopy();
      s.MapPropagation      = MapPropagation.DeepCopy();
      s.MEA                 = MEA.DeepCopy();
      s.MovieFieldPotential = MovieFieldPotential.DeepCopy();
      s.MoviePropagation    = MoviePropagation.DeepCopy();
      s.StimulateExtStg     = StimulateExtStg.DeepCopy();
      s.Stimulate2100       = Stimulate2100.DeepCopy();
      s.StimulationTool     = StimulationTool.DeepCopy();
      s.Notify = true;
      return s;
    }

    public bool Write(string fileName)
    {
      // An empty name returns false without touching the disk; a null name throws on the Length
      // access.
      if( fileName.Length == 0 )
        return false;

      XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
      xmlWriterSettings.Indent = true;
      xmlWriterSettings.IndentChars = "\t";

      using( XmlWriter xmlWriter = XmlWriter.Create(fileName, xmlWriterSettings) )
      {
        Write(xmlWriter);
        xmlWriter.Flush();
        xmlWriter.Close();
      }
      return true;
    }

    /// <summary>
    /// The order of sections here defines the file layout; Read and ReadPreV3 consume them in the
    /// same sequence.
    /// </summary>
    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(XmlName);
      writer.WriteAttributeString("Version", VersionMax.ToString());

      LabBook.Write(writer);

      Environment.Write(writer);
      Experiment.Write(writer, true);
      StimulateExtStg.Write(writer);
      Stimulate2100.Write(writer);
      StimulationTool.Write(writer);

      DataSource.Write(writer);
      MEA.Write(writer);
      Analyze.Write(writer);
      MapFieldPotential.Write(writer);
      MapPropagation.Write(writer);
      MovieFieldPotential.Write(writer);
      MoviePropagation.Write(writer);

      writer.WriteEndElement();
    }
    
    /// <summary>
    /// Only LabBook, MEA, the template part of Analyze, the two maps and the two movies are
    /// written, under the same Version value as a full settings file.
    /// </summary>
    public void WriteToTemplate(XmlWriter writer)
    {
      writer.WriteStartElement("Cardio2D-Template");
      writer.WriteAttributeString("Version", VersionMax.ToString());

      LabBook.Write(writer);

      MEA.Write(writer);
      Analyze.WriteToTemplate(writer);
      MapFieldPotential.Write(writer);
      MapPropagation.Write(writer);
      MovieFieldPotential.Write(writer);
      MoviePropagation.Write(writer);

      writer.WriteEndElement();
    }

    /// <summary>
    /// Throws FieldAccessException when the root is not "Cardio2D-Settings"; on every path that
    /// does not throw it returns true.
    /// </summary>
    public bool Read(string fileName)
    {
      XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
      using( XmlReader xmlR = XmlReader.Create(fileName, xmlReaderSettings) )
      {
        xmlR.Read();
        xmlR.IsStartElement();

        if( xmlR.Name != XmlName )
          throw new System.FieldAccessException("Failed to find start element '" + XmlName + "'.");



        // A missing Version attribute counts as 2, so for example Version="3" goes to
        // Read(XmlReader), while an absent attribute goes to ReadPreV3.
        Version = 2;
        if( xmlR.GetAttribute("Version") != null )
          Version = int.Parse(xmlR.GetAttribute("Version"));

        if( Version > 2 )
          Read(xmlR);
        else
          ReadPreV3(xmlR);
      }
      return true;
    }

    /// <summary>
    /// Accepts a reader either on the root or before it, and parses the version again so it also
    /// works when called directly. If the root cannot be found, Version stays 2 and the
    /// Stimulate2100 and StimulationTool sections are skipped.
    /// </summary>
    public void Read(XmlReader reader)
    {
      if( reader.Name != XmlName )
      {
        reader.Read();
        reader.IsStartElement();
      }

      Version = 2;
      if( reader.Name == XmlName && reader.GetAttribute("Version") != null )
        Version = int.Parse(reader.GetAttribute("Version"));

      LabBook.Read(reader);

      Environment.Read(reader);
      Experiment.Read(reader);
      // Each recording takes its compound from the LabBook, so this must run after both sections
      // are read.
      foreach( PropertyExperiment.InfoRecording r in Experiment.InfoRecordings )
        r.Compound = LabBook.Compound;
      StimulateExtStg.Read(reader);

      if( Version > 2 )
      {
        Stimulate2100.Read(reader);
        StimulationTool.Read(reader);
      }

      DataSource.Read(reader);
      MEA.Read(reader);
      Analyze.Read(reader);
      // For Analyze data at version 1, every recording ID of the experiment is registered with
      // Analyze after both have been loaded.
      if( Analyze.Version == 1 )
      {
        foreach( int id in Experiment.RecordingIDs )
          Analyze.AddRecording(id);
      }
      MapFieldPotential.Read(reader);
      MapPropagation.Read(reader);
      MovieFieldPotential.Read(reader);
      MoviePropagation.Read(reader);

      if( EvtReset != null )
        EvtReset(this);
    }

    /// <summary>
    /// Same sequence as Read(XmlReader) without the Stimulate2100 and StimulationTool sections; it
    /// expects the reader to be on the root already.
    /// </summary>
    public void ReadPreV3(XmlReader reader)
    {
      LabBook.Read(reader);

      Environment.Read(reader);
      Experiment.Read(reader);
      foreach( PropertyExperiment.InfoRecording r in Experiment.InfoRecordings )
        r.Compound = LabBook.Compound;
      StimulateExtStg.Read(reader);
      DataSource.Read(reader);
      MEA.Read(reader);
      Analyze.Read(reader);
      if( Analyze.Version == 1 )
      {
        foreach( int id in Experiment.RecordingIDs )
          Analyze.AddRecording(id);
      }
      MapFieldPotential.Read(reader);
      MapPropagation.Read(reader);
      MovieFieldPotential.Read(reader);
      MoviePropagation.Read(reader);

      if( EvtReset != null )
        EvtReset(this);
    }

    public void ReadFromTemplate(XmlReader reader)
    {
      reader.Read();
      reader.IsStartElement();

      if( "Cardio2D-Template" != reader.Name )
        throw new System.FieldAccessException("Failed to find start element 'Cardio2D-Template'.");
      // A template without attributes counts as version 1; with attributes but no Version,
      // int.Parse receives null and throws.
      int version = 1;
      if( reader.HasAttributes == true )
        version = int.Parse(reader.GetAttribute("Version"));

      LabBook.Read(reader);

      // Only version 1 templates carry a StimulateExtStg section; WriteToTemplate no longer writes
      // one.
      if( version == 1 )
        StimulateExtStg.Read(reader);
      MEA.Read(reader);
      if( version == 1 )
        Analyze.Read(reader);
      else
        Analyze.ReadFromTemplate(reader);
      Analyze.Clear();
      MapFieldPotential.Read(reader);
      MapPropagation.Read(reader);
      MovieFieldPotential.Read(reader);
      MoviePropagation.Read(reader);

      // Consumes any remaining nodes up to the template's closing element, so the reader is left
      // past the template.
      while( reader.Read() )
      {
        if( reader.NodeType == XmlNodeType.EndElement && reader.Name == "Cardio2D-Template" )
          break;
      }
    }

    /// <summary>
    /// Shares the recording settings (data source, experiment, stimulation) of the global settings with this MEA.
    /// </summary>
    public void UpdateChildSettingsPaths( Settings doc )
    {
      CopyRecordingSettings( doc );
    }

    /// <summary>
    /// Takes the layout folder and the recording settings of the global settings without raising change events.
    /// </summary>
    public void InitializeWithoutEvents( Settings doc )
    {
      // Setting LayoutPath writes into the current MEA object; the previous Notify flag is
      // restored afterwards.
      bool notify = Notify;
      Notify = false;
      LayoutPath = doc.MEAs.LayoutPath;
      CopyRecordingSettings( doc );
      Notify = notify;
    }

    /// <summary>
    /// A null doc leaves everything unchanged; otherwise the objects returned by doc are assigned
    /// directly, without DeepCopy.
    /// </summary>
    internal void CopyRecordingSettings( Settings doc )
    {
      if( doc != null )
      {
        PropertyDataSource ds = doc.DataSource;
        DataSource = ds;
        PropertyExperiment e = doc.Experiment;
        Experiment = e;
        StimulateExtStg = doc.StimulateExtStg;
        // Stimulate is cleared on the object taken from doc after the assignment, so the instance
        // doc returned is the one modified.
        StimulateExtStg.Stimulate = false;
        Stimulate2100 = doc.Stimulate2100;
        Stimulate2100.Stimulate = false;

        // This setter raises no parameter change, in contrast to the assignments above.
        this.StimulationTool = doc.StimulationTool;
      }
    }
  }
}
