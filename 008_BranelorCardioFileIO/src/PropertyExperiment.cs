/*
 * Holds the settings of an experiment as a change-notifying property object and reads and writes
 * them as XML. These settings are the experiment type, recording count, switch trigger,
 * apply-phase flags, a dose series, a timer duration, per-recording info and an external trigger
 * config. Most setters store the value, record which value changed in LastChangedValue and then
 * call NotifyParameterChange. Setting Experiment also adjusts the apply-phase flags and raises
 * EvtExperiment when Notify is on. DeepCopy and Read switch Notify off while assigning many values
 * and restore it afterwards. The nested InfoRecording type follows the same pattern for one
 * recording and its own XML element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.CardioFileIO
{
  /// <summary>
  /// Listeners can tell which setting just changed by reading LastChangedValue during the
  /// NotifyParameterChange call that each setter makes.
  /// </summary>
  public class PropertyExperiment : Property<PropertyExperiment>
  {
    /// <summary>
    /// Identifies the value that changed last; All marks a whole-object copy rather than a single
    /// setter.
    /// </summary>
    public enum enValue
    {
      All,                        //0
      SetRecordingCount,          //1
      RecordingCount,             //2
      SwitchRecordingTrigger,     //3
      RecordApplyPhase,           //4
      ExperimentWithApplyPhase,   //5
      InfoRecordings,             //6
      Series,                     //7
      TimerDuration,              //8
      Experiment,                 //9
      RecordingIDs,               //10
      ExternalTriggerConfig,
    }

    /// <summary>
    /// Always written as the Version attribute by Write; Read compares a loaded Version against it,
    /// so files below 2 get the external trigger config reset to defaults.
    /// </summary>
    private const int kVersion = 2;
    private const string sElement = "Experiment";
    private enExperiment mExperiment;
    private bool mSetRecordingCount;
    private int mRecordingCount;
    private enSwitchRecordingTrigger mSwitchRecordingTrigger;
    private bool mApplyPhase;
    private bool mExperimentWithApplyPhase;
    /// <summary>
    /// Replaced only in the constructor; afterwards the list is changed in place with Clear and
    /// Add, which goes around the setter and sends no notification.
    /// </summary>
    private List<InfoRecording> mInfoRecordings;
    /// <summary>
    /// Doses indexed by GetDose; edited as text through SeriesAS.
    /// </summary>
    private long[] mSeries;
    private long mTimerDuration;

    private PropertyExternalTriggerConfig _propertyExternalTriggerConfig;

    public event ExperimentEventHandler EvtExperiment;
    public enValue LastChangedValue { get; private set; }

    #region properties

    public bool SetRecordingCount {
      get { return mSetRecordingCount; }
      set {
        mSetRecordingCount = value;
        LastChangedValue = enValue.SetRecordingCount;
        NotifyParameterChange();
      }
    }

    public int RecordingCount
    {
      get { return mRecordingCount; }
      set
      {
        mRecordingCount = value;
        LastChangedValue = enValue.RecordingCount;
        NotifyParameterChange();
      }
    }

    public enSwitchRecordingTrigger SwitchRecordingTrigger
    {
      get { return mSwitchRecordingTrigger; }
      set
      {
        mSwitchRecordingTrigger = value;
        LastChangedValue = enValue.SwitchRecordingTrigger;
        NotifyParameterChange();
      }
    }

    public bool RecordApplyPhase
    {
      get { return mApplyPhase; }
      set
      {
        mApplyPhase = value;
        LastChangedValue = enValue.RecordApplyPhase;
        NotifyParameterChange();
      }
    }

    public bool ExperimentWithApplyPhase
    {
      get { return mExperimentWithApplyPhase; }
      set
      {
        mExperimentWithApplyPhase = value;
        LastChangedValue = enValue.ExperimentWithApplyPhase;
        NotifyParameterChange();
      }
    }

    public List<InfoRecording> InfoRecordings
    {
      get { return mInfoRecordings; }
      // Sends two notifications, RecordingIDs first and then InfoRecordings, because RecordingIDs
      // is derived from this list and has no setter of its own.
      private set
      {
        mInfoRecordings = value;
        LastChangedValue = enValue.RecordingIDs;
        NotifyParameterChange();
        LastChangedValue = enValue.InfoRecordings;
        NotifyParameterChange();
      }
    }

    public long[] Series
    {
      get { return mSeries; }
      set {
        mSeries = value;
        LastChangedValue = enValue.Series;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Text form of Series: the getter formats each dose with CaldaNor.Convert.Dose, joins them
    /// with ", " and trims the trailing separator; the setter splits on commas, trims each piece
    /// and parses it back, so "0" yields a one-element array.
    /// </summary>
    public string SeriesAS
    {
      get
      {
        string vStr = "";
        for (int vI = 0; vI < Series.Length; vI++) vStr += CaldaNor.Convert.Dose(Series[vI]) + ", ";
        vStr = vStr.TrimEnd(new char[] { ' ', ',' });
        return vStr;
      }
      set
      {
        string[] vStr1 = value.Split(new char[1] { ',' });
        long[] vS = new long[vStr1.Length];
        for (int vI = 0; vI < vStr1.Length; vI++)
        {
          vStr1[vI] = vStr1[vI].Trim();
          vS[vI] = CaldaNor.Convert.Dose(vStr1[vI]);
        }
        // Assigning the whole array through Series gives a single notification instead of one per
        // element.
        Series = vS;
      }
    }

    public long TimerDuration
    {
      get
      {
        return mTimerDuration;
      }
      set
      {
        mTimerDuration = value;
        LastChangedValue = enValue.TimerDuration;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Text form of TimerDuration, converted with CaldaNor.Convert.Time; used in XML and for the
    /// constructor default "00:30".
    /// </summary>
    public string TimerDurationAS
    {
      get
      {
        return CaldaNor.Convert.Time(TimerDuration);
      }
      set
      {
        TimerDuration = CaldaNor.Convert.Time(value);
      }
    }

    public enExperiment Experiment
    {
      get
      {
        return mExperiment;
      }
      set
      {
        mExperiment = value;
        // NoSelection clears both apply-phase flags, and Compound turns ExperimentWithApplyPhase
        // on; any other value leaves the flags as they are. Those flag setters notify before the
        // Experiment notification below.
        switch (mExperiment) 
        {
          case enExperiment.NoSelection:
              ExperimentWithApplyPhase = false;
              RecordApplyPhase = false;
            break;
          case enExperiment.Compound:
              if (mExperiment == enExperiment.Compound)
              {
                ExperimentWithApplyPhase = true;
              }
            break;
        }
        LastChangedValue = enValue.Experiment;
        NotifyParameterChange();
        // The event fires only when Notify is on and a handler is attached, after the property
        // notification.
        if (Notify && EvtExperiment != null) EvtExperiment(this, new ExperimentEventArgs(mExperiment));
      }
    }

    /// <summary>
    /// Builds a new list on each call, in InfoRecordings order, so changing the returned list does
    /// not touch the stored recordings.
    /// </summary>
    public List<int> RecordingIDs
    {
      get
      {
        List<int> vIDs = new List<int>();
        for (int vI = 0; vI < InfoRecordings.Count; vI++) vIDs.Add(InfoRecordings[vI].RecordingID);
        return vIDs;
      }
    }

    public PropertyExternalTriggerConfig ExternalTriggerConfig
    {
      get { return _propertyExternalTriggerConfig; }
      set
      {
        _propertyExternalTriggerConfig = value;
        LastChangedValue = enValue.ExternalTriggerConfig;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Digital input bits 0 to 3 handed to the trigger config on Reset and when reading an older
    /// file; ToList passes a fresh copy each time.
    /// </summary>
    private readonly IReadOnlyList<int> _availableDigInBits = new List<int>() { 0, 1, 2, 3 };

    #endregion

    #region Reset, DeepCopy, Read, Write

    public PropertyExperiment() : base()
    {
      // The list and the trigger config must exist before Reset, which clears and resets them;
      // Series and TimerDuration are set after Reset because Reset does not touch them.
      InfoRecordings = new List<InfoRecording>();
      ExternalTriggerConfig = new PropertyExternalTriggerConfig();
            Reset();
            SeriesAS = "0";
            TimerDurationAS = "00:30";
        }

        /// <summary>
        /// Negative IDs are Control recordings. Recordings alternate when the experiment is
        /// Compound, or when it is NoSelection with ExperimentWithApplyPhase set. When they
        /// alternate, even IDs are Apply and odd IDs are Test, so under Compound ID 0 gives Apply
        /// and ID 3 gives Test. Otherwise every non-negative ID is Test.
        /// </summary>
        public enRecordingType GetRecordingType(int recordingID)
        {
            if (recordingID < 0) return enRecordingType.Control;

            bool alternating;
            switch (Experiment)
            {
                case enExperiment.NoSelection:
                    alternating = ExperimentWithApplyPhase;
                    break;
                default:
                    alternating = Experiment == enExperiment.Compound;
                    break;
            }

            if (alternating)
            {
                if (recordingID % 2 == 0) return enRecordingType.Apply;
                return enRecordingType.Test;
            }
            return enRecordingType.Test;
        }
        
        /// <summary>
        /// With RecordApplyPhase, two consecutive recordings share one dose: IDs 4 and 5 both map
        /// to index 2. For ID -1, Floor(-0.5) gives -1, which the range check rejects. Any index
        /// outside Series returns -1.
        /// </summary>
        public long GetDose(int recordingID)
        {
            int index;
            if (RecordApplyPhase) index = (int)Math.Floor(recordingID / 2.0);
            else index = recordingID;

            if (index < Series.Length && index >= 0) return Series[index];

            return -1;
        }

    /// <summary>
    /// Each assignment here goes through a notifying setter. Setting Experiment to NoSelection
    /// already clears both apply-phase flags, and the clear of InfoRecordings sends no
    /// notification.
    /// </summary>
    public override void Reset()
    {
      Experiment = enExperiment.NoSelection;
      SwitchRecordingTrigger = enSwitchRecordingTrigger.None;
      InfoRecordings.Clear();
      ExperimentWithApplyPhase = false;
      RecordApplyPhase = false;
      SetRecordingCount = false;
      RecordingCount = 1;
      ExternalTriggerConfig.Reset();
      ExternalTriggerConfig.InitializeAvailableDigInBits(_availableDigInBits.ToList());
    }

    public override void DeepCopy(PropertyExperiment property, bool notify)
    {
      // Saves the caller's Notify state so it can be restored at the end; the single notification
      // at the end uses the notify argument instead.
      bool vNotify = Notify;
      Notify = false;
      // Experiment is copied before the two apply-phase flags because its setter overwrites them;
      // copying the flags afterwards keeps the source's values.
      Experiment = property.Experiment;
      ExperimentWithApplyPhase = property.ExperimentWithApplyPhase;
      ExternalTriggerConfig.DeepCopy(property.ExternalTriggerConfig, notify);
      InfoRecordings.Clear();
      foreach (InfoRecording vI in property.InfoRecordings)
      {
        InfoRecording vIR = new InfoRecording();
        vIR.DeepCopy(vI, false);
        InfoRecordings.Add(vIR);
      }
      RecordApplyPhase = property.RecordApplyPhase;
      RecordingCount = property.RecordingCount;
      // The series is copied through its text form, so the values pass through
      // CaldaNor.Convert.Dose formatting and parsing.
      SeriesAS = String.Copy(property.SeriesAS);
      SetRecordingCount = property.SetRecordingCount;
      SwitchRecordingTrigger = property.SwitchRecordingTrigger;
      TimerDuration = property.TimerDuration;
      Version = property.Version;
      // Reports the whole object as changed in one notification, sent with Notify set to the
      // notify argument.
      LastChangedValue = enValue.All;
      Notify = notify;
      NotifyParameterChange();
      Notify = vNotify;
    }

    /// <summary>
    /// The new instance first runs the constructor and Reset. The copy is then filled with Notify
    /// off, and its Notify is left on when returned, whatever the source's state.
    /// </summary>
    public override PropertyExperiment DeepCopy()
    {
      PropertyExperiment vTarget = new PropertyExperiment();
      vTarget.Notify = false;
      vTarget.Experiment = Experiment;
      vTarget.ExperimentWithApplyPhase = ExperimentWithApplyPhase;
      // Replaces the target's trigger config with a separate copy rather than copying into the
      // existing one.
      vTarget.ExternalTriggerConfig = ExternalTriggerConfig.DeepCopy();
            foreach (InfoRecording vIR in InfoRecordings) vTarget.InfoRecordings.Add(vIR.DeepCopy());
            vTarget.RecordApplyPhase = RecordApplyPhase;
            vTarget.RecordingCount = RecordingCount;
            vTarget.SeriesAS = String.Copy(SeriesAS);
            vTarget.SetRecordingCount = SetRecordingCount;
            vTarget.SwitchRecordingTrigger = SwitchRecordingTrigger;
            vTarget.TimerDuration = TimerDuration;
            vTarget.Version = Version;
            vTarget.Notify = true;

            return vTarget;
    }

    public void Write(XmlWriter writer, bool saveRecordings)
    {
      writer.WriteStartElement(sElement);
            // Writes kVersion, not the Version property, so a saved file always carries the
            // current format number.
            writer.WriteAttributeString("Version", kVersion.ToString());
            writer.WriteElementString("Experiment", Experiment.ToString());
            writer.WriteElementString("SwitchRecordingTrigger", SwitchRecordingTrigger.ToString());
            writer.WriteElementString("SetRecordingCount", SetRecordingCount.ToString());
            writer.WriteElementString("RecordingCount", RecordingCount.ToString());
            writer.WriteElementString("TimerDuration", TimerDurationAS);
            writer.WriteElementString("ExperimentWithApplyPhase", ExperimentWithApplyPhase.ToString());
            writer.WriteElementString("RecordApplyPhase", RecordApplyPhase.ToString());
      // Series is stored only for Compound experiments. On Read, a file without it leaves the
      // current Series unchanged.
      if (Experiment == enExperiment.Compound) writer.WriteElementString("Series", SeriesAS);
      if (saveRecordings)
      {
        writer.WriteStartElement("InfoRecordings");
                writer.WriteAttributeString("Count", InfoRecordings.Count.ToString());
                foreach (InfoRecording vIR in InfoRecordings)
        {
          vIR.Write(writer);
        }
        writer.WriteEndElement();
      }
      else
      {
        writer.WriteStartElement("InfoRecordings");
                writer.WriteAttributeString("Count", "0");
                writer.WriteEndElement();
      }

      // The wrapper element lets Read hand the reader to ExternalTriggerConfig.Read when it
      // reaches this name.
      writer.WriteStartElement("ExternalTriggerConfig");

      ExternalTriggerConfig.Write(writer);

      writer.WriteEndElement();
      writer.WriteEndElement();
    }

    /// <summary>
    /// Skips to the first start element, which must be Experiment; a missing Version attribute
    /// means version 1. Child elements are then handled until the closing Experiment tag. Children
    /// absent from the file, or written empty, leave the current values unchanged.
    /// </summary>
    public void Read(XmlReader reader)
    {
      bool vNotify = Notify;
      Notify = false;
      try
      {
      while (reader.Read())
      {
        if (reader.IsStartElement())
        {
          if ("Experiment" == reader.Name)
          {
            string s = reader.GetAttribute("Version");
            if (s != null) Version = int.Parse(s);
            else Version = 1;
          }
          else throw new FieldAccessException("Branelor.Cardio.Experiment: Illegal XML-Element");
          while (reader.Read())
          {
            // ReadString leaves the reader on each child's end tag, and the next Read moves past
            // it, so the end tag of the inner Experiment value element is never tested here.
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Experiment") break;
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
              // Experiment precedes the flag elements in Write's order, so the stored flags read
              // later overwrite what its setter changed.
              if ("Experiment" == reader.Name) Experiment = (enExperiment)Enum.Parse(typeof(enExperiment), reader.ReadString());
              if ("SwitchRecordingTrigger" == reader.Name) SwitchRecordingTrigger = (enSwitchRecordingTrigger)Enum.Parse(typeof(enSwitchRecordingTrigger), reader.ReadString());
              if ("SetRecordingCount" == reader.Name) SetRecordingCount = bool.Parse(reader.ReadString());
              if ("RecordingCount" == reader.Name) RecordingCount = int.Parse(reader.ReadString());
              if ("TimerDuration" == reader.Name) TimerDurationAS = reader.ReadString();
              if ("ExperimentWithApplyPhase" == reader.Name) ExperimentWithApplyPhase = bool.Parse(reader.ReadString());
              if ("RecordApplyPhase" == reader.Name) RecordApplyPhase = bool.Parse(reader.ReadString());
              if ("Series" == reader.Name)
              {
                SeriesAS = reader.ReadString();
              }
              if ("InfoRecordings" == reader.Name)
              {
                InfoRecordings.Clear();
                // Each InfoRecording.Read consumes one InfoRecording element, so the Count
                // attribute decides how many are read.
                int vIC = int.Parse(reader.GetAttribute("Count"));
                for (int vI = 0; vI < vIC; vI++)
                {
                  InfoRecording vIR = new InfoRecording();
                  vIR.Read(reader);
                  InfoRecordings.Add(vIR);
                }
              }
              if ("ExternalTriggerConfig" == reader.Name)
              {
                ExternalTriggerConfig.Read(reader);
              }
            }
          }
          break;
        }
      }

      // Files older than kVersion get the trigger config reset to defaults with bits 0 to 3
      // available.
      if (Version < kVersion)
      {
        ExternalTriggerConfig.Reset();
        ExternalTriggerConfig.InitializeAvailableDigInBits(_availableDigInBits.ToList());
      }

      }
      finally
      {
        // Restores Notify even when parsing throws.
        Notify = vNotify;
      }
    }
    #endregion

    /// <summary>
    /// Data for one recording. ID, timestamp and duration default to -1 and the texts default to
    /// empty.
    /// </summary>
    public class InfoRecording : Property<InfoRecording>
    {
      public enum enValue
      {
        All,              //0
        RecordingID,      //1
        RecordingType,    //2
        TimeStamp,        //3
        Duration,         //4
        Compound,         //5
        Dose,             //6
        Comment,          //7
      }

      private const string sElement = "InfoRecording";
      private int mRecordingID = -1;
      private enRecordingType mRecordingType;
      private long mTimeStamp = -1, mDuration = -1;
      private string mCompound = "";
      private long mDose;
      private string mComment = "";

      public enValue LastChangedValue { get; private set; }

      #region properties

      public int RecordingID
      {
        get { return mRecordingID; }
        set
        {
          mRecordingID = value;
          LastChangedValue = enValue.RecordingID;
          NotifyParameterChange();
        }
      }

      public enRecordingType RecordingType
      {
        get { return mRecordingType; }
        set
        {
          mRecordingType = value;
          LastChangedValue = enValue.RecordingType;
          NotifyParameterChange();
        }
      }

      public long TimeStamp
      {
        get { return mTimeStamp; }
        set
        {
          mTimeStamp = value;
          LastChangedValue = enValue.TimeStamp;
          NotifyParameterChange();
        }
      }

      public long Duration
      {
        get { return mDuration; }
        set
        {
          mDuration = value;
          LastChangedValue = enValue.Duration;
          NotifyParameterChange();
        }
      }

      public string Compound
      {
        get { return mCompound; }
        set
        {
          mCompound = value;
          LastChangedValue = enValue.Compound;
          NotifyParameterChange();
        }
      }

      public long Dose
      {
        get { return mDose; }
        set
        {
          mDose = value;
          LastChangedValue = enValue.Dose;
          NotifyParameterChange();
        }
      }

      public string Comment
      {
        get { return mComment; }
        set
        {
          mComment = value;
          LastChangedValue = enValue.Comment;
          NotifyParameterChange();
        }
      }
      #endregion

      #region public functions
      /// <summary>
      /// Same pattern as the outer DeepCopy: Notify is off while copying, then one All notification
      /// is sent with the notify argument, and the old Notify state is restored.
      /// </summary>
      public override void DeepCopy(InfoRecording property, bool notify)
      {
        bool vNotify = Notify;
        Notify = false;
        Comment = String.Copy(property.Comment);
        Compound = String.Copy(property.Compound);
        Dose = property.Dose;
        Duration = property.Duration;
        RecordingID = property.RecordingID;
        RecordingType = property.RecordingType;
        TimeStamp = property.TimeStamp;
        LastChangedValue = enValue.All;
        Notify = notify;
        NotifyParameterChange();
        Notify = vNotify;
      }

      /// <summary>
      /// Assigns through the notifying setters of the new object, without switching Notify off.
      /// </summary>
      public override InfoRecording DeepCopy()
      {
        InfoRecording vTarget = new InfoRecording();
        vTarget.Comment = String.Copy(this.Comment);
        vTarget.Compound = String.Copy(this.Compound);
        vTarget.Dose = this.Dose;
        vTarget.Duration = this.Duration;
        vTarget.RecordingID = this.RecordingID;
        vTarget.RecordingType = this.RecordingType;
        vTarget.TimeStamp = this.TimeStamp;
        return vTarget;
      }

      public override void Reset()
      {
        RecordingID = -1;
        RecordingType = enRecordingType.None;
        TimeStamp = -1;
        Duration = -1;
        Compound = "";
        Dose = 0;
        Comment = "";
      }

      /// <summary>
      /// Times and the dose are written as text through CaldaNor.Convert, and Read converts them
      /// back with the same methods.
      /// </summary>
      public void Write(XmlWriter writer)
      {
        writer.WriteStartElement(sElement);
                writer.WriteElementString("RecordingID", RecordingID.ToString());
                writer.WriteElementString("RecordingType", RecordingType.ToString());
                writer.WriteElementString("TimeStamp", CaldaNor.Convert.Time(TimeStamp));
                writer.WriteElementString("Duration", CaldaNor.Convert.Time(Duration));
                writer.WriteElementString("Compound", Compound);
                writer.WriteElementString("Dose", CaldaNor.Convert.Dose(Dose));
                writer.WriteElementString("Comment", Comment);
                writer.WriteEndElement();
      }

      /// <summary>
      /// Assigns the backing fields directly, so reading sends no change notifications and leaves
      /// LastChangedValue unchanged. Skips to the first start element, which must be InfoRecording,
      /// and stops at its end tag. Empty child elements are skipped, so those fields keep the
      /// values they had before Read.
      /// </summary>
      public void Read(XmlReader reader)
      {
        while (reader.Read())
        {
          if (reader.IsStartElement())
          {
            if (sElement != reader.Name) throw new FieldAccessException("Branelor.Cardio.InfoRecording: Illegal XML-Element");

            while (reader.Read())
            {
              if (reader.NodeType == XmlNodeType.EndElement && reader.Name == sElement) break;
              if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
              {
                if ("RecordingID" == reader.Name) mRecordingID = int.Parse(reader.ReadString());
                if ("RecordingType" == reader.Name) mRecordingType = (enRecordingType)Enum.Parse(typeof(enRecordingType), reader.ReadString());
                if ("TimeStamp" == reader.Name) mTimeStamp = CaldaNor.Convert.Time(reader.ReadString());
                if ("Duration" == reader.Name) mDuration = CaldaNor.Convert.Time(reader.ReadString());
                if ("Compound" == reader.Name) mCompound = reader.ReadString();
                if ("Dose" == reader.Name) mDose = CaldaNor.Convert.Dose(reader.ReadString());
                if ("Comment" == reader.Name) mComment = reader.ReadString();
              }
            }
            break;
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// Carries the experiment type that was just set, for EvtExperiment handlers.
    /// </summary>
    public class ExperimentEventArgs : EventArgs
    {
      private enExperiment mExperiment;

      public ExperimentEventArgs(enExperiment experiment)
      {
        mExperiment = experiment;
      }

      public enExperiment Experiment
      {
        get { return mExperiment; }
      }

    }

    public delegate void ExperimentEventHandler(object sender, ExperimentEventArgs e);
  }
}
