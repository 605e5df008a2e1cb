using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.CardioFileIO
{
  /// <summary>
  /// Assignment of the digital input bits to the phases of an experiment that is switched by an external trigger.
  /// Each role holds at most one bit, and each bit serves at most one role.
  /// </summary>
  public class PropertyExternalTriggerConfig : Property<PropertyExternalTriggerConfig>
  {
    public enum enValue
    {
      All,
      StartExperiment,
      EndExperiment,
      StartApplyPhase,
      StartMeasurementPhase,
    }

    private List<int> mAvailableDigInBits = new List<int>();

    #region properties

    public PropertyDigitalTrigger StartExperiment { get; } = new PropertyDigitalTrigger { ID = (int)enValue.StartExperiment };
    public PropertyDigitalTrigger EndExperiment { get; } = new PropertyDigitalTrigger { ID = (int)enValue.EndExperiment };
    public PropertyDigitalTrigger StartApplyPhase { get; } = new PropertyDigitalTrigger { ID = (int)enValue.StartApplyPhase };
    public PropertyDigitalTrigger StartMeasurementPhase { get; } = new PropertyDigitalTrigger { ID = (int)enValue.StartMeasurementPhase };

    private PropertyDigitalTrigger[] Triggers
    {
      get { return new[] { StartExperiment, EndExperiment, StartApplyPhase, StartMeasurementPhase }; }
    }

    #endregion

    #region trigger assignment

    /// <summary>
    /// Sets the digital input bits that can be assigned.
    /// </summary>
    public void InitializeAvailableDigInBits(List<int> bits)
    {
      mAvailableDigInBits = new List<int>(bits);
    }

    /// <summary>
    /// The label of the bit assigned to a role, or an empty string.
    /// </summary>
    public string GetTriggerBitDisplayLabel(PropertyDigitalTrigger trigger)
    {
      return trigger.Bit < 0 ? String.Empty : BitLabel(trigger.Bit);
    }

    /// <summary>
    /// The labels of the bits that a role may take: its own and those no other role holds.
    /// </summary>
    public IEnumerable<string> GetAvailableTrigger(PropertyDigitalTrigger trigger)
    {
      return mAvailableDigInBits.Where(bit => bit == trigger.Bit || !Triggers.Any(t => t.Bit == bit)).Select(BitLabel);
    }

    /// <summary>
    /// Assigns the bit with the given label to a role.
    /// </summary>
    public void AssignTriggerToProperty(PropertyDigitalTrigger trigger, string label)
    {
      trigger.Bit = mAvailableDigInBits.Where(bit => BitLabel(bit) == label).DefaultIfEmpty(-1).First();
      trigger.Label = label;
      LastChangedValue = (enValue)trigger.ID;
      NotifyParameterChange();
    }

    private static string BitLabel(int bit)
    {
      return "Bit " + bit;
    }

    #endregion

    #region Reset, DeepCopy, Read, Write

    public override void Reset()
    {
      foreach (PropertyDigitalTrigger vT in Triggers) vT.Reset();
    }

    public override void DeepCopy(PropertyExternalTriggerConfig property, bool notify)
    {
      bool vNotify = Notify;
      Notify = false;
      mAvailableDigInBits = new List<int>(property.mAvailableDigInBits);
      for (int vI = 0; vI < Triggers.Length; vI++) Triggers[vI].DeepCopy(property.Triggers[vI], false);
      LastChangedValue = enValue.All;
      Notify = notify;
      NotifyParameterChange();
      Notify = vNotify;
    }

    public override PropertyExternalTriggerConfig DeepCopy()
    {
      PropertyExternalTriggerConfig vTarget = new PropertyExternalTriggerConfig();
      vTarget.DeepCopy(this, false);
      vTarget.Notify = true;
      return vTarget;
    }

    /// <summary>
    /// Writes the four roles inside the element the caller opened.
    /// </summary>
    public void Write(XmlWriter writer)
    {
      foreach (PropertyDigitalTrigger vT in Triggers) vT.Write(writer);
    }

    /// <summary>
    /// Reads the four roles; the reader stands on the element the caller wrote around them.
    /// </summary>
    public void Read(XmlReader reader)
    {
      foreach (PropertyDigitalTrigger vT in Triggers) vT.Read(reader);
    }

    #endregion
  }
}
