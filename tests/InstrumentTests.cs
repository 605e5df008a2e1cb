/*
 * Checks that an Instrument subclass handles every packet passed to Work in the order given, both
 * when it runs asynchronously and when it does not. CountingInstrument records the From stamp of
 * each packet and counts its Initialize calls. The test subscribes to EvtState before Start, feeds
 * ten packets and calls Finish. It then compares the recorded stamps, the single initialization
 * and the reported state changes.
 */
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// Branelor.InstrumentBase.Instrument: an asynchronous instrument works through its packets on its data queue.
    /// </summary>
    public class InstrumentTests
    {
        private class CountingInstrument : Instrument<int>
        {
            /// <summary>
            /// From stamps of the key 0 packet, in the order DoWork received them.
            /// </summary>
            public readonly List<long> From = new List<long>();
            public int Initialized;

            public CountingInstrument(bool asynchron) : base(1, "Counter", asynchron)
            {
            }

            public override void DoWork(Dictionary<int, RawDataPacket<int>> packets)
            {
                From.Add(packets[0].From);
            }

            public override void Initialize()
            {
                Initialized++;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InstrumentWorksThroughPacketsInOrder(bool asynchron)
        {
            var instrument = new CountingInstrument(asynchron);
            var states = new List<Instrument<int>.enState>();
            instrument.EvtState += (sender, e) => states.Add(e.State);

            // Work is called between Start and Finish, and From is read right after Finish, so the
            // ordered list must be complete once Finish returns.
            instrument.Start();
            for (long ts = 0; ts < 1000; ts += 100)
            {
                instrument.Work(new Dictionary<int, RawDataPacket<int>> { { 0, new RawDataPacket<int>(ts, ts + 99, new Dictionary<int, DataChunk<int>>()) } });
            }
            instrument.Finish();

            Assert.Equal(1, instrument.Initialized);
            Assert.Equal(new long[] { 0, 100, 200, 300, 400, 500, 600, 700, 800, 900 }, instrument.From);
            // Only the asynchronous run reports its data queue starting and finishing. The
            // synchronous run raises no state events at all.
            Assert.Equal(asynchron ? new[] { Instrument<int>.enState.DataQueueStarted, Instrument<int>.enState.DataQueueFinished } : new Instrument<int>.enState[0], states.ToArray());
        }
    }
}
