/*
 * Checks the digital event tool end to end: event definitions are stored in its settings, the
 * tool's detector scans the words of a digital channel between Start and Finish and raises one
 * event per match, and the settings, definitions included, survive an XML round trip. The Settings
 * helper sets 16 digital bits and a digital input stream with one channel, ID 0, at tick 100, and
 * selects that channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Branelor.DataStream;
using Branelor.DigitalEventTool;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// The digital event tool: definitions edited in its settings reach the detector, which finds the events in a
    /// digital channel (needs a display for the view: xvfb-run).
    /// </summary>
    public class DigitalEventTests
    {
        private static SettingsDigitalEventTool Settings()
        {
            var settings = new SettingsDigitalEventTool();
            settings.Initialize(16);
            var input = new InfoStreamAnalog { Stream = Guid.NewGuid(), StreamType = enStreamType.Analog, DataSubType = enAnalogSubType.Digital, Label = "Digital In" };
            input.Entities.Add(new InfoChannel { ID = 0, Label = "D0", Tick = 100 });
            // The assert ends the test at once if the input stream is not accepted.
            Assert.True(settings.SetInputStream(input));
            settings.SelectedChannels = new List<int> { 0 };
            return settings;
        }

        private static EventDefinition Definition(int id, enCombineMode mode, params enBitState[] bits)
        {
            var definition = new EventDefinition { EventID = id, DigitalChannelID = 0, Label = "Event " + id, CombineMode = mode };
            // BitStates holds one state per bit, from bit 0 upwards, as the expected stamps traced
            // below bear out.
            definition.BitStates.AddRange(bits);
            return definition;
        }

        [Fact]
        public void DetectorFindsEdgeAndLevelEvents()
        {
            SettingsDigitalEventTool settings = Settings();
            var tool = new DigitalEventTool(settings, false);
            var detected = new List<(int, long)>();
            tool.Detector.EvtDetect += e => detected.Add((e.DataEvent.EventID, e.DataEvent.TimeStamp));
            settings.SetEventDefinition(Definition(1, enCombineMode.OR, enBitState.Ignore, enBitState.Ignore, enBitState.RisingEdge));
            settings.SetEventDefinition(Definition(2, enCombineMode.OR, enBitState.FallingEdge));
            settings.SetEventDefinition(Definition(3, enCombineMode.AND, enBitState.RisingEdge, enBitState.FallingEdge));
            // Words are stamped 0..800 in steps of 100. Bit 2 rises only at 100, which gives event
            // 1, and bit 0 falls only at 600, which gives event 2. AND event 3 is expected at 400,
            // where bit 0 rises while bit 1 stays low, and at 800, where bit 1 falls while bit 0
            // stays high, but not at 700, where both bits rise.
            int[] words = { 0, 4, 4, 0, 1, 1, 0, 3, 1 };

            tool.Detector.Start();
            tool.Detector.Work(new Dictionary<int, RawDataPacket<int>>
            {
                { 0, new RawDataPacket<int>(0, 899, new Dictionary<int, DataChunk<int>> { { 0, new DataChunk<int>(0, 0, false, words) } }) }
            });
            tool.Detector.Finish();

            // Sorting by ID and stamp makes the check independent of the order in which events are
            // raised.
            Assert.Equal(new[] { (1, 100L), (2, 600L), (3, 400L), (3, 800L) }, detected.OrderBy(d => d.Item1).ThenBy(d => d.Item2));
        }

        [Fact]
        public void SettingsWriteAndReadBack()
        {
            SettingsDigitalEventTool settings = Settings();
            settings.SetEventDefinition(Definition(5, enCombineMode.AND, enBitState.Ignore, enBitState.RisingEdge, enBitState.FallingEdge));
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                settings.Write(writer);

            var read = new SettingsDigitalEventTool();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
                read.Read(reader);

            Assert.Equal(16, read.DigitalBits);
            Assert.Equal(new List<int> { 0 }, read.SelectedChannels);
            Assert.Equal(settings.OutputStreamEvent.Stream, read.OutputStreamEvent.Stream);
            EventDefinition definition = read.GetEventDefinition(5);
            Assert.Equal(enCombineMode.AND, definition.CombineMode);
            Assert.Equal(new[] { enBitState.Ignore, enBitState.RisingEdge, enBitState.FallingEdge }, definition.BitStates.ToArray());
            // Each definition is expected to appear in the output event stream as an entity whose
            // ID is its EventID.
            Assert.Equal(5, read.OutputStreamEvent.Entities.GetIDs().Single());
        }
    }
}
