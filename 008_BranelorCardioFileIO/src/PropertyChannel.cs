/*
 * Holds the settings of one data channel in private fields and moves them to and from XML. Each
 * public setter records which value changed in LastChangedValue before it calls
 * NotifyParameterChange from the Property<PropertyChannel> base. The string "AS" properties turn
 * ID, RecordData, ProcessData and ClusterID into attribute text and parse it back. Write emits one
 * Channel element that holds every value as an attribute, and Read parses such an element with
 * Notify switched off. LoadInfo reads a layout where the values are child elements instead. The
 * two DeepCopy methods set every value with Notify off; only the copy-into overload then raises
 * one change reported as All.
 */
using System;
using System.Linq;

namespace Branelor.CardioFileIO
{
    using System.Xml;
    using CaldaNor;

  /// <summary>
  /// Properties of a single channel (data channel inside a megacard).
  /// </summary>
  /// 
  public class PropertyChannel : Property<PropertyChannel>
  {
    #region Enums

    /// <summary>
    /// Values of the channel which may change.
    /// </summary>
    public enum enValue
    {
      /// <summary>
      /// All stands for no single field. DeepCopy(property, notify) sets it after copying every
      /// value, so the one notification it raises covers the whole channel.
      /// </summary>
      All = 0,
      ID = 1,
      Name = 2,
      RecordData = 3,
      ProcessData = 4,
      ClusterID = 5,
      ElectrodeX = 6,
      ElectrodeY = 7,
      ElectrodeZ = 8,
      ElectrodeDiameter = 9,
      DisplayGridColumn = 10,
      DisplayGridRow = 11,
      ElectrodeRecord = 12,
      ElectrodeStimulate = 13,
    }

    #endregion

    #region Fields

    /// <summary>
    /// Write uses this as the element name, and Read and LoadInfo require it as the name of the
    /// current element. Any other name throws FieldAccessException before a value is touched.
    /// </summary>
    private const string nameOfSection = "Channel";
    /// <summary>
    /// Write puts this constant in the Version attribute, so it always writes 1, whatever the
    /// Version property holds after Read or DeepCopy.
    /// </summary>
    private const int cVersion = 1;

    // attribute names of a channel element
    private const string str_V = "Version";
    private const string str_ID = "ID";
    private const string str_Name = "Name";
    private const string str_RecordData = "RecordData";
    private const string str_ProcessData = "ProcessData";
    private const string str_ClusterID = "ClusterID";
    /// <summary>
    /// The electrode values use the short names Ex, Ey, Ez and Ediameter. LoadInfo matches the same
    /// strings as child element names, written there as literals rather than through these
    /// constants.
    /// </summary>
    private const string str_ElectrodeX = "Ex";
    private const string str_ElectrodeY = "Ey";
    private const string str_ElectrodeZ = "Ez";
    private const string str_ElectrodeDiameter = "Ediameter";
    private const string str_DisplayGridRow = "DisplayGridRow";
    private const string str_DisplayGridColumn = "DisplayGridColumn";
    private const string str_ElectrodeStimulate = "ElectrodeStimulate";
    private const string str_ElectrodeRecord = "ElectrodeRecord";

    #region Fields private

    /// <summary>
    /// ID and the electrode and grid fields start at -1 and keep it until a setter, Read or
    /// LoadInfo replaces it. A channel that was never read or assigned is written with "-1" in
    /// those attributes.
    /// </summary>
    private int           channelID = -1;

    private string        channelName = "";
    /// <summary>
    /// The four flags start true, so Read leaves them true whenever their attribute is absent.
    /// </summary>
    private bool          recordData = true;
    private bool          processData = true;
    /// <summary>
    /// clusterID has no initializer, so it starts at the int default 0 rather than -1.
    /// </summary>
    private int           clusterID;
    private int           electrodeX = -1;
    private int           electrodeY = -1;
    private int           electrodeZ = -1;
    private int           electrodeDiameter = -1;
    private int           displayGridColumn = -1;
    private int           displayGridRow = -1;
    private bool          electrodeRecord = true;
    private bool          electrodeStimulate = true;

    #endregion

    #endregion

    #region Properties

    /// <summary>
    /// Property which last changed value.
    /// </summary>
    public enValue LastChangedValue { get; private set; }

    /// <summary>
    /// The channelID of the channel.
    /// </summary>
    public int ID
    {
      get
      {
        return this.channelID;
      }

      set
      {
        // The changed value is recorded before the field is assigned and before
        // NotifyParameterChange is called. A handler that reacts to the notification can therefore
        // read LastChangedValue to learn which value changed. Every setter below follows the same
        // order.
        this.LastChangedValue = enValue.ID;
        this.channelID = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Attribute constructor for int ID
    /// </summary>
    public string IDAS
    {
      get
      {
        return this.ID.ToString();
      }

      set
      {
        // int.Parse throws FormatException for non-numeric text and OverflowException outside the
        // int range, for example "3000000000". Read assigns this property, so such an attribute
        // aborts the whole read.
        this.ID = int.Parse(value);
      }
    }

    /// <summary>
    /// The name of the channel.
    /// </summary>
    public string Name
    {
      get
      {
        return this.channelName;
      }

      set
      {
        this.LastChangedValue = enValue.Name;
        this.channelName = value;
        this.NotifyParameterChange();
      }
    }
    /// <summary>
    /// Determines if the channel should be recorded or not.
    /// </summary>
    public bool RecordData
    {
      get
      {
        return this.recordData;
      }

      set
      {
        this.LastChangedValue = enValue.RecordData;
        this.recordData = value;
        this.NotifyParameterChange();
      }
    }
    /// <summary>
    /// Attribute constructor for bool RecordData
    /// </summary>
    public string RecordDataAS
    {
      get
      {
        // bool.ToString yields "True" or "False", and bool.Parse accepts these case-insensitively,
        // so what Write produces reads back unchanged. Any other text, such as "1", throws
        // FormatException.
        return this.RecordData.ToString();
      }

      set
      {
        this.RecordData = bool.Parse(value);
      }
    }
    /// <summary>
    /// Determines if the channel should be processed or not.
    /// </summary>
    public bool ProcessData
    {
      get
      {
        return this.processData;
      }
      set
      {
        this.LastChangedValue = enValue.ProcessData;
        this.processData = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Attribute constructor for bool ProcessData
    /// </summary>
    public string ProcessDataAS
    {
      get
      {
        return this.ProcessData.ToString();
      }

      set
      {
        this.ProcessData = bool.Parse(value);
      }
    }

    /// <summary>
    /// Unused parameter used to distinguish different brigdes in the electrodecap.
    /// </summary>
    public int ClusterID
    {
      get
      {
        return this.clusterID;
      }

      set
      {
        this.LastChangedValue = enValue.ClusterID;
        this.clusterID = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Attribute constructor for int ClusterID
    /// </summary>
    public string ClusterIDAS
    {
      get
      {
        return this.ClusterID.ToString();
      }

      set
      {
        this.ClusterID = int.Parse(value);
      }
    }
    /// <summary>
    /// Unused parameter specifying the X coordinate of the electrode.
    /// </summary>
    public int ElectrodeX
    {
      get
      {
        return this.electrodeX;
      }

      set
      {
        this.LastChangedValue = enValue.ElectrodeX;
        this.electrodeX = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Unused parameter specifying the Y coordinate of the electrode.
    /// </summary>
    public int ElectrodeY
    {
      get
      {
        return this.electrodeY;
      }

      set
      {
        this.LastChangedValue = enValue.ElectrodeY;
        this.electrodeY = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Unused parameter specifying the Z coordinate of the electrode.
    /// </summary>
    public int ElectrodeZ
    {
      get
      {
        return this.electrodeZ;
      }

      set
      {
        this.LastChangedValue = enValue.ElectrodeZ;
        this.electrodeZ = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Unused parameter specifying the diameter of the electrode.
    /// </summary>
    public int ElectrodeDiameter
    {
      get
      {
        return this.electrodeDiameter;
      }

      set
      {
        this.LastChangedValue = enValue.ElectrodeDiameter;
        this.electrodeDiameter = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Unused parameter specifying the display column of the EMA
    /// </summary>
    public int DisplayGridColumn
    {
      get
      {
        return this.displayGridColumn;
      }

      set
      {
        this.LastChangedValue = enValue.DisplayGridColumn;
        this.displayGridColumn = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Unused parameter specifying the dispaly row of the EMA
    /// </summary>
    public int DisplayGridRow
    {
      get
      {
        return this.displayGridRow;
      }

      set
      {
        this.LastChangedValue = enValue.DisplayGridRow;
        this.displayGridRow = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Unused parameter specifying if electrode is used for recording.
    /// </summary>
    public bool ElectrodeRecord
    {
      get
      {
        return this.electrodeRecord;
      }

      set
      {
        this.LastChangedValue = enValue.ElectrodeRecord;
        this.electrodeRecord = value;
        this.NotifyParameterChange();
      }
    }

    /// <summary>
    /// Unused parameter specifying if electrode is used for stimulation.
    /// </summary>
    public bool ElectrodeStimulate
    {
      get
      {
        return this.electrodeStimulate;
      }

      set
      {
        this.LastChangedValue = enValue.ElectrodeStimulate;
        this.electrodeStimulate = value;
        this.NotifyParameterChange();
      }
    }

    #endregion

    #region Members

    #region Methods Public

    #region Methods Public Copy

    /// <summary>
    /// Copies all values of a Channel object into this one.
    /// </summary>
    /// <param name="property">original Property</param>
    /// <param name="notify">notify if property has changed</param>
    public override void DeepCopy(PropertyChannel property, bool notify)
    {
      // The object's own Notify flag is saved here and restored at the end, so DeepCopy leaves it
      // as it found it. The notify argument governs only the single NotifyParameterChange after
      // the copy.
      bool tmpNotify = Notify;
      Notify = false;
      ClusterID = property.ClusterID;
      DisplayGridColumn = property.DisplayGridColumn;
      DisplayGridRow = property.DisplayGridRow;
      ElectrodeDiameter = property.ElectrodeDiameter;
      ElectrodeRecord = property.ElectrodeRecord;
      ElectrodeStimulate = property.ElectrodeStimulate;
      ElectrodeX = property.ElectrodeX;
      ElectrodeY = property.ElectrodeY;
      ElectrodeZ = property.ElectrodeZ;
      ID = property.ID;
      // string.Copy creates a separate string instance with the same contents. It throws
      // ArgumentNullException if the source Name is null, which is possible because the Name
      // setter accepts null.
      Name = string.Copy(property.Name);
      ProcessData = property.ProcessData;
      RecordData = property.RecordData;
      Version = property.Version;
      // Each setter above overwrote LastChangedValue with its own member, ending with RecordData.
      // Setting All here makes the final notification describe the whole copy.
      LastChangedValue = enValue.All;
      // Notify takes the caller's choice only around this last call. With notify true, listeners
      // get one change marked All instead of one per field.
      Notify = notify;
      NotifyParameterChange();
      Notify = tmpNotify;
    }

    /// <summary>
    /// A deep copy of a Channel object.
    /// Notify is always true.
    /// </summary>
    /// <returns>A deep copy of the channel</returns>
    public override PropertyChannel DeepCopy()
    {
      // A new channel starts from the field defaults, and every value is then overwritten, so none
      // of those defaults remain in the copy.
      PropertyChannel channel = new PropertyChannel();
      channel.Notify = false;
      channel.ClusterID = ClusterID;
      channel.DisplayGridColumn = DisplayGridColumn;
      channel.DisplayGridRow = DisplayGridRow;
      channel.ElectrodeDiameter = ElectrodeDiameter;
      channel.ElectrodeRecord = ElectrodeRecord;
      channel.ElectrodeStimulate = ElectrodeStimulate;
      channel.ElectrodeX = ElectrodeX;
      channel.ElectrodeY = ElectrodeY;
      channel.ElectrodeZ = ElectrodeZ;
      channel.ID = ID;
      channel.Name = string.Copy(Name);
      channel.ProcessData = ProcessData;
      channel.RecordData = RecordData;
      channel.Version = Version;
      // Notify ends true whatever this object's flag is. The copy's LastChangedValue stays
      // RecordData, from the last setter called, because nothing sets All or notifies once Notify
      // is back on.
      channel.Notify = true;

      return channel;
    }

    #endregion

    #region Methods Public Reset

    public override void Reset()
    {
    }
    #endregion

    #region Methods Public XML
    /// <summary>
    /// Writes the xml of the channel data.
    /// 
    /// <para>ID = channelID</para>
    /// <para>ProcessData = processData</para>
    /// <para>RecordData = recordData</para>
    /// </summary>
    public void Write(XmlWriter writer)
    {
      // Writes a single empty element that carries every value as an attribute. Read looks each
      // attribute up by name, so their order does not matter, for example <Channel Version="1"
      // ID="3" Name="A1" RecordData="True" .../>.
      writer.WriteStartElement(nameOfSection);
        writer.WriteAttributeString(str_V, cVersion.ToString());
        writer.WriteAttributeString(str_ID, this.IDAS);
        writer.WriteAttributeString(str_Name, this.Name);
        writer.WriteAttributeString(str_RecordData, this.RecordDataAS);
        writer.WriteAttributeString(str_ProcessData, this.ProcessDataAS);
        writer.WriteAttributeString(str_ClusterID, this.ClusterIDAS);
        writer.WriteAttributeString(str_ElectrodeX, this.ElectrodeX.ToString());
        writer.WriteAttributeString(str_ElectrodeY, this.ElectrodeY.ToString());
        writer.WriteAttributeString(str_ElectrodeZ, this.ElectrodeZ.ToString());
        writer.WriteAttributeString(str_ElectrodeDiameter, this.ElectrodeDiameter.ToString());
        writer.WriteAttributeString(str_DisplayGridRow, this.DisplayGridRow.ToString());
        writer.WriteAttributeString(str_DisplayGridColumn, this.DisplayGridColumn.ToString());
        // ElectrodeStimulate is written before ElectrodeRecord, the reverse of their enum order.
        // This has no effect on reading.
        writer.WriteAttributeString(str_ElectrodeStimulate, this.ElectrodeStimulate.ToString());
        writer.WriteAttributeString(str_ElectrodeRecord, this.ElectrodeRecord.ToString());
      writer.WriteEndElement();
    }
    /// <summary>
    /// Reads the xml of the channel data.
    /// 
    /// <para>required for MEGAWIN 1.1.3 channel electrode map</para>
    /// </summary>
    public void Read(XmlReader reader)
    {
      // Notify stays off for the whole read, and the finally block turns it on again even if a
      // parse throws. It always ends true, not at whatever value it had before.
      Notify = false;
      try
      {
      // Read advances one node first, so the caller must leave the reader just before the Channel
      // element. IsStartElement is called for its MoveToContent step, which skips whitespace and
      // comments; its return value is ignored, and the name check below does the validation.
      reader.Read();
      reader.IsStartElement();
      if (nameOfSection != reader.Name)
      {
        throw new FieldAccessException("Error: start element mismatch!");
      }
      // Every attribute is optional, and a missing one leaves the current value in place. An
      // element without the electrode attributes, for example, keeps -1 in those fields. Each
      // present attribute is looked up twice, once for the null test and once for the value.
      if (reader.GetAttribute(str_V) != null)
      {
        // Version is taken from the file when present; otherwise the channel keeps the Version it
        // already had.
        Version = int.Parse(reader.GetAttribute(str_V));
      }
      if (reader.GetAttribute(str_ID) != null)
      {
        // ID, RecordData, ProcessData and ClusterID go through their string properties, which
        // apply the same int.Parse and bool.Parse used directly for the other fields.
        this.IDAS = reader.GetAttribute(str_ID);
      }
      if (reader.GetAttribute(str_Name) != null)
      {
        this.Name = reader.GetAttribute(str_Name);
      }
      if (reader.GetAttribute(str_RecordData) != null)
      {
        this.RecordDataAS = reader.GetAttribute(str_RecordData);
      }
      if (reader.GetAttribute(str_ProcessData) != null)
      {
        this.ProcessDataAS = reader.GetAttribute(str_ProcessData);
      }
      if (reader.GetAttribute(str_ClusterID) != null)
      {
        this.ClusterIDAS = reader.GetAttribute(str_ClusterID);
      }
      if (reader.GetAttribute(str_ElectrodeX) != null)
      {
        this.ElectrodeX = int.Parse(reader.GetAttribute(str_ElectrodeX));
      }
      if (reader.GetAttribute(str_ElectrodeY) != null)
      {
        this.ElectrodeY = int.Parse(reader.GetAttribute(str_ElectrodeY));
      }
      if (reader.GetAttribute(str_ElectrodeZ) != null)
      {
        this.ElectrodeZ = int.Parse(reader.GetAttribute(str_ElectrodeZ));
      }
      if (reader.GetAttribute(str_ElectrodeDiameter) != null)
      {
        this.ElectrodeDiameter = int.Parse(reader.GetAttribute(str_ElectrodeDiameter));
      }
      if (reader.GetAttribute(str_DisplayGridRow) != null)
      {
        this.DisplayGridRow = int.Parse(reader.GetAttribute(str_DisplayGridRow));
      }
      if (reader.GetAttribute(str_DisplayGridColumn) != null)
      {
        this.DisplayGridColumn = int.Parse(reader.GetAttribute(str_DisplayGridColumn));
      }
      if (reader.GetAttribute(str_ElectrodeStimulate) != null)
      {
        this.ElectrodeStimulate = bool.Parse(reader.GetAttribute(str_ElectrodeStimulate));
      }
      if (reader.GetAttribute(str_ElectrodeRecord) != null)
      {
        this.ElectrodeRecord = bool.Parse(reader.GetAttribute(str_ElectrodeRecord));
      }
      }
      finally
      {
        Notify = true;
      }
    }

    /// <summary>
    /// Load channel information from xml stream (MEGAWIN 1.0.7).
    /// Required for reading old sts files
    /// </summary>
    /// <param name="reader">Information of current element reader</param>
    public void LoadInfo(XmlReader reader)
    {
      // Positions the reader the same way as Read. Unlike Read, LoadInfo leaves Notify unchanged,
      // so assigning through ID and Name runs their setters, while every other value is written
      // straight into its field without LastChangedValue or NotifyParameterChange.
      reader.Read();
      reader.IsStartElement();
      if (nameOfSection != reader.Name)
        throw new FieldAccessException("Error: start element mismatch!");

      // Walks the child nodes until the closing Channel end tag. If the stream ends first,
      // reader.Read returns false and the loop stops without an error.
      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == nameOfSection))
        {
          break;  // Statement exit
        }

        // Skips text, whitespace, closing tags of children and empty elements such as <Name/>, so
        // an empty child leaves its value unchanged.
        if ((reader.NodeType != XmlNodeType.Element) || reader.IsEmptyElement)
          continue;  // Statement continue

        // ReadString returns the child's text and leaves the reader on the child's end tag, whose
        // name is the same. Later comparisons in this pass therefore cannot match a different
        // field.
        if ("ID" == reader.Name)
          this.IDAS = reader.ReadString();

        if ("Name" == reader.Name)
          this.Name = reader.ReadString();

        // Electrode coordinates and diameter go through CaldaNor.Convert.Distance, whereas Read
        // parses the matching attributes with int.Parse.
        if ("Ex" == reader.Name)
          this.electrodeX = CaldaNor.Convert.Distance(reader.ReadString());
        
        if ("Ey" == reader.Name)
          this.electrodeY = CaldaNor.Convert.Distance(reader.ReadString());

        if ("Ez" == reader.Name)
          this.electrodeZ = CaldaNor.Convert.Distance(reader.ReadString());

        if ("Ediameter" == reader.Name)
          this.electrodeDiameter = CaldaNor.Convert.Distance(reader.ReadString());

        // Grid positions use int.Parse and the flags bool.Parse. RecordData, ProcessData and
        // ClusterID have no child element here, so they keep their current values.
        if ("DisplayGridColumn" == reader.Name)
          this.displayGridColumn = int.Parse(reader.ReadString());

        if ("DisplayGridRow" == reader.Name)
          this.displayGridRow = int.Parse(reader.ReadString());

        if ("ElectrodeRecord" == reader.Name)
          this.electrodeRecord = bool.Parse(reader.ReadString());

        if ("ElectrodeStimulate" == reader.Name)
          this.electrodeStimulate = bool.Parse(reader.ReadString());
      }
    }
    #endregion

    #endregion

    #endregion
  }
}
