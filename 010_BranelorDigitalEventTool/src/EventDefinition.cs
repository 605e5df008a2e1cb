/*
 * What one digital event is: its ID, the digital channel it watches, its label, the state each bit must show
 * (the list position is the bit number) and how the bit conditions combine. It writes itself as one XML element
 * and reads exactly that element back.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DigitalEventTool
{
    /// <summary>
    /// The condition a bit of the digital word sets for an event.
    /// </summary>
    public enum enBitState
    {
        Ignore = 0,
        RisingEdge,
        FallingEdge
    }

    /// <summary>
    /// How the bit conditions of an event combine: OR fires on each configured edge, AND once all are met.
    /// </summary>
    public enum enCombineMode
    {
        OR,
        AND
    }

    public class EventDefinition
    {
        private const string ELEM_ROOT = "eventDefinition";

        public int EventID { get; set; }

        public int DigitalChannelID { get; set; } = -1;

        public string Label { get; set; } = "";

        public List<enBitState> BitStates { get; } = new List<enBitState>();

        public enCombineMode CombineMode { get; set; }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(ELEM_ROOT);
            writer.WriteAttributeString("eventID", EventID.ToString());
            writer.WriteAttributeString("digitalChannelID", DigitalChannelID.ToString());
            writer.WriteAttributeString("label", Label);
            writer.WriteAttributeString("combineMode", CombineMode.ToString());
            writer.WriteAttributeString("bitStates", string.Join(",", BitStates));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the next element, which must be an event definition.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            if (!reader.IsStartElement(ELEM_ROOT))
                throw new FieldAccessException("Trying to read from XML " + ELEM_ROOT + " is missing");
            EventID = int.Parse(reader.GetAttribute("eventID"));
            DigitalChannelID = int.Parse(reader.GetAttribute("digitalChannelID"));
            Label = reader.GetAttribute("label");
            CombineMode = (enCombineMode)Enum.Parse(typeof(enCombineMode), reader.GetAttribute("combineMode"));
            BitStates.Clear();
            foreach (string state in reader.GetAttribute("bitStates").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                BitStates.Add((enBitState)Enum.Parse(typeof(enBitState), state));
            if (!reader.IsEmptyElement)
                while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name == ELEM_ROOT)) { }
        }
    }

    /// <summary>
    /// The digital event tool: its settings, the detector that finds the events in the digital channel and the view
    /// that edits the definitions and plots the events, joined.
    /// </summary>
    public class DigitalEventTool
    {
        public SettingsDigitalEventTool Settings { get; private set; }

        public EventDetector Detector { get; private set; }

        public UIView View { get; private set; }

        /// <summary>
        /// Builds the tool on its settings; the detector reads the first selected channel of the input stream.
        /// </summary>
        public DigitalEventTool(SettingsDigitalEventTool settings, bool asynchron)
        {
            Settings = settings;
            Detector = new EventDetector(0, "Digital events", asynchron);
            View = new UIView();

            settings.EvtAddEventDefinition += OnSettingsEvtEventDefinition;
            settings.EvtSetEventDefinition += OnSettingsEvtEventDefinition;
            settings.EvtRemoveEventDefinition += e =>
            {
                Detector.Remove(e.EventDefinition);
                View.RemoveEvent(e.EventDefinition.EventID);
            };
            settings.EvtReset += e => Rebuild();
            settings.EvtSelectedChannels += e => Rebuild();
            View.EvtEventID += e => settings.SetEventDefinition(e.EventDefinition);
            View.EvtCombineMode += e => settings.SetEventDefinition(e.EventDefinition);
            View.EvtBitStates += e => settings.SetEventDefinition(e.EventDefinition);
            View.EvtControl += e =>
            {
                if (e.Command == UIView.enCommand.Clear)
                    View.ResetEvent(e.EventID);
                else
                    View.ResetAllEvent();
            };
            Detector.EvtDetect += e => View.AddEventSample(e.DataEvent.EventID, e.DataEvent.TimeStamp);
            Rebuild();
        }

        private void OnSettingsEvtEventDefinition(SettingsDigitalEventTool.EventDefinitionEventArgs e)
        {
            Detector.Add(e.EventDefinition);
            View.AddEvent(e.EventDefinition.EventID);
        }

        /// <summary>
        /// Takes the channel, the tick and the definitions of the settings anew.
        /// </summary>
        private void Rebuild()
        {
            int channelID = Settings.SelectedChannels.Count > 0 ? Settings.SelectedChannels[0] : -1;
            Detector.DigitalChannelID = channelID;
            Detector.Tick = channelID >= 0 && Settings.InputStreamDigital.Entities.Contains(channelID) ? Settings.InputStreamDigital.Entities.GetItem(channelID).Tick : -1;
            View.SelectedChannelID = channelID;
            View.BuildBitStates(Settings.DigitalBits);
            View.BuildCombinenModes(Settings.SelectableCombineModes);
            View.RemoveAllEvent();
            Detector.Clear();
            foreach (EventDefinition definition in Settings.GetEventDefinitions().Values)
            {
                Detector.Add(definition);
                View.AddEvent(definition.EventID);
            }
        }
    }
}

/// <summary>
/// The string table an obfuscator left behind. Its texts are hidden and not decoded: every lookup is empty.
/// </summary>
internal static class b
{
    internal static string fp(int id)
    {
        return string.Empty;
    }
}
