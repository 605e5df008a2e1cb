/*
 * Exercises three parts of the data stream library: a queue that raises an event for each added
 * packet and for its start and finish, a ring buffer addressed by timestamp rather than by index,
 * and channel and stream meta data that writes to XML and reads back. Each test drives its object
 * directly and checks the result right after the last call.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Branelor.DataStream;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// Branelor.DataStream: the data queue that carries packets between threads, the ring buffer the
    /// detectors read from, and the stream meta data that settings files store.
    /// </summary>
    public class DataStreamTests
    {
        [Fact]
        public void DataQueueDeliversAddedPacketsInOrderBetweenStartedAndFinished()
        {
            var queue = new DataQueue<int>();
            var received = new List<int>();
            var states = new List<enDataQueueState>();
            queue.EvtData += (sender, e) => received.Add(e);
            queue.EvtState += (sender, e) => states.Add(e.State);

            queue.Start();
            for (int i = 0; i < 20; i++)
            {
                queue.Add(i);
            }
            // The asserts follow Finish with no wait, so they depend on every packet and both
            // state events having been raised by the time Finish returns.
            queue.Finish();

            Assert.Equal(Enumerable(20), received);
            Assert.Equal(new List<enDataQueueState> { enDataQueueState.Started, enDataQueueState.Finished }, states);
            Assert.False(queue.Running);
        }

        [Fact]
        public void RingBufferReadsSamplesByTimeStampAcrossChunks()
        {
            var buffer = new RingBuffer<int>();
            // With Tick 100, sample n carries timestamp n * 100; the chunk at 400 continues the
            // first, giving samples 0..7 at 0..700, all still readable with Size 4.
            buffer.Size = 4;
            buffer.Tick = 100;
            buffer.Write(new DataChunk<int>(1, 0, false, new[] { 0, 1, 2, 3 }));
            buffer.Write(new DataChunk<int>(1, 400, false, new[] { 4, 5, 6, 7 }));

            Assert.Equal(0, buffer.From);
            Assert.Equal(700, buffer.To);
            Assert.Equal(5, buffer.Read(500));
            // Read(500) is sample 5; the range form returns the stamps 200, 300, 400 and 500, so
            // its end at 600 is excluded, and it spans both chunks.
            Assert.Equal(new[] { 2, 3, 4, 5 }, buffer.Read(200, 600));
        }

        [Fact]
        public void StreamItemsOfChannelsWriteAndReadBackTheirMetaData()
        {
            var items = new StreamItems<InfoChannel>();
            var channel = new InfoChannel { ID = 12, GroupID = 1, Label = "E12", ConversionFactor = 113, Tick = 100, ADZero = 32768, RawDataType = enRawDataType.Int16 };
            channel.Unit.Type = enUnit.Volt;
            channel.Unit.Exponent = -9;
            channel.HighPassFilterCutOffFrequency = 0.5m;
            items.Add(channel);
            // A channel holding only an ID and a label must also survive the round trip, and
            // GetIDs is expected in insertion order.
            items.Add(new InfoChannel { ID = 13, Label = "E13" });

            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                items.Write(writer);
            }
            var read = new StreamItems<InfoChannel>();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                read.Read(reader);
            }

            Assert.Equal(new List<int> { 12, 13 }, read.GetIDs());
            InfoChannel back = read[12];
            Assert.Equal("E12", back.Label);
            Assert.Equal(113, back.ConversionFactor);
            Assert.Equal(100, back.Tick);
            // Int16 is expected to read back as Short with 2 bytes per sample, and the unit is
            // compared by value with a new instance.
            Assert.Equal(enRawDataType.Short, back.RawDataType);
            Assert.Equal(2, back.RawDataBytes);
            Assert.Equal(new Unit(enUnit.Volt, -9), back.Unit);
            Assert.Equal(0.5m, back.HighPassFilterCutOffFrequency);
        }

        [Fact]
        public void StreamEntityChangesRaiseTheStreamEvent()
        {
            var stream = new InfoStreamAnalog();
            int raised = 0;
            stream.EvtEntities += e => raised++;

            // Adding and then removing an entity each raise EvtEntities once, which makes the
            // count 2.
            stream.Entities.Add(new InfoChannel { ID = 1 });
            stream.Entities.Remove(1);

            Assert.Equal(2, raised);
        }

        /// <summary>
        /// Returns 0..count - 1, the order in which the queue test adds its packets.
        /// </summary>
        private static List<int> Enumerable(int count)
        {
            var list = new List<int>();
            for (int i = 0; i < count; i++)
            {
                list.Add(i);
            }
            return list;
        }
    }
}
