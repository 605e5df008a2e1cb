/*
 * Pins the text forms of the CaldaNor unit converter: times in µs, voltages as integers scaled by
 * a power-of-ten exponent, doses in pM, frequencies in Hz, distances in µm and resistances in Ω,
 * plus the nanosecond time and the distance converter of InstrumentBase. Most cases run both ways,
 * so that formatting a value and parsing the text gives the value back. The others cover the
 * spellings the parser accepts and how it fails on malformed text.
 */
using System;
using CaldaNor;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// CaldaNor.Convert: the unit strings that settings files, dialogs and templates write and read back.
    /// </summary>
    public class ConvertTests
    {
        /// <summary>
        /// In these cases each value is shown in the largest unit that keeps it whole, so 500 µs
        /// stays in µs and 5000 µs becomes 5 ms; the sign carries over.
        /// </summary>
        [Theory]
        [InlineData(500L, "500 µs")]
        [InlineData(5000L, "5 ms")]
        [InlineData(30000000L, "30 s")]
        [InlineData(120000000L, "2 min")]
        [InlineData(-1000L, "-1 ms")]
        public void TimeRoundTripsInMicroseconds(long microseconds, string text)
        {
            Assert.Equal(text, CaldaNor.Convert.Time(microseconds));
            Assert.Equal(microseconds, CaldaNor.Convert.Time(text));
        }

        /// <summary>
        /// Parsing accepts a unit without a space, ASCII "us" for µs, mm:ss and h:mm:ss (00:30 is
        /// 30 s, 1:00:00 one hour) and a spelled-out unit, and ± yields the whole span: ±5 ms reads
        /// as 10000 µs.
        /// </summary>
        [Theory]
        [InlineData("500ms", 500000L)]
        [InlineData("10us", 10L)]
        [InlineData("00:30", 30000000L)]
        [InlineData("1:00:00", 3600000000L)]
        [InlineData("-1 Milliseconds", -1000L)]
        [InlineData("±5 ms", 10000L)]
        public void TimeReadsTheLiteralsCallersPass(string text, long microseconds)
        {
            Assert.Equal(microseconds, CaldaNor.Convert.Time(text));
        }

        [Fact]
        public void TimeWithUnitConvertsFromMicroseconds()
        {
            Assert.Equal("3 ms", CaldaNor.Convert.Time(3000, "ms"));
            Assert.Equal("3000000 ns", CaldaNor.Convert.Time(3000, "ns"));
        }

        /// <summary>
        /// An unknown unit, a unit with no number and a non-numeric colon part must each fail both
        /// ways: TryConvertTime returns a result that is not OK and carries a message, and Time
        /// throws ArgumentException.
        /// </summary>
        [Theory]
        [InlineData("5 parsecs")]
        [InlineData("ms")]
        [InlineData("1:x")]
        public void MalformedTimeFailsWithAMessage(string text)
        {
            long time;
            ResultTuple result = CaldaNor.Convert.TryConvertTime(text, out time);
            Assert.False(result.IsOK());
            Assert.NotEmpty(result.Message);
            Assert.Throws<ArgumentException>(() => CaldaNor.Convert.Time(text));
        }

        [Fact]
        public void VoltageRoundTripsAndReadsSymmetricRanges()
        {
            // At exponent -9 the values are in nV: 2500000 is 2.5 mV, shown as 2500 µV; "+-4096mV"
            // reads as the whole span of 8192 mV, and a unit letter A parses like V.
            Assert.Equal("2500 µV", CaldaNor.Convert.Voltage(2500000L, -9));
            Assert.Equal(2500000L, CaldaNor.Convert.Voltage("2500 µV", -9));
            Assert.Equal(8192000000L, CaldaNor.Convert.Voltage("+-4096mV", -9));
            Assert.Equal(1L, CaldaNor.Convert.Voltage("1nA", -9));
            Assert.Equal(-1000000000L, CaldaNor.Convert.Voltage("-1 Voltage", -9));
        }

        /// <summary>
        /// 300000 pM comes out as 300 nM, not as 0.3 µM.
        /// </summary>
        [Theory]
        [InlineData(0L, "0 pM")]
        [InlineData(1000L, "1 nM")]
        [InlineData(10000000L, "10 µM")]
        [InlineData(300000L, "300 nM")]
        public void DoseRoundTripsInPicomolar(long picomolar, string text)
        {
            Assert.Equal(text, CaldaNor.Convert.Dose(picomolar));
            Assert.Equal(picomolar, CaldaNor.Convert.Dose(text));
        }

        [Fact]
        public void DoseReadsABareNumberAndMoleUnits()
        {
            // A bare number needs no unit, and nmol reads like nM: 3 nmol is 3000 pM.
            Assert.Equal(0L, CaldaNor.Convert.Dose("0"));
            Assert.Equal(3000L, CaldaNor.Convert.Dose("3 nmol"));
        }

        [Fact]
        public void FrequencyAndDistanceRoundTrip()
        {
            Assert.Equal("20 kHz", CaldaNor.Convert.Frequency(20000));
            Assert.Equal(20000, CaldaNor.Convert.Frequency("20 kHz"));
            Assert.Equal(500, CaldaNor.Convert.Frequency("500Hz"));
            Assert.Equal("200 µm", CaldaNor.Convert.Distance(200));
            Assert.Equal(200, CaldaNor.Convert.Distance("200 µm"));
            // This only requires that formatting 1000 µm and reading it back gives 1000, whatever
            // text is chosen.
            Assert.Equal(1000, CaldaNor.Convert.Distance(CaldaNor.Convert.Distance(1000)));
        }

        [Fact]
        public void InstrumentBaseTimeAndDistanceRoundTripInNanoseconds()
        {
            // This converter works in ns, so 2 min is 120000000000. Whole minutes and hours format
            // as min and h, but one second comes out as 1000 ms, and distances keep the ASCII "um"
            // spelling they were read with.
            Assert.Equal(120000000000L, Branelor.InstrumentBase.Convert.Time("2 min"));
            Assert.Equal(3600000000000L, Branelor.InstrumentBase.Convert.Time("1 h"));
            Assert.Equal("2 min", Branelor.InstrumentBase.Convert.Time(120000000000L));
            Assert.Equal("1 h", Branelor.InstrumentBase.Convert.Time(3600000000000L));
            Assert.Equal("1000 ms", Branelor.InstrumentBase.Convert.Time(1000000000L));
            Assert.Equal("60 ms", Branelor.InstrumentBase.Convert.Time(60000000L));
            Assert.Equal("2 min", Branelor.InstrumentBase.Convert.Time(120000000000L, "min"));
            Assert.Equal("1 m", Branelor.InstrumentBase.Convert.Distance(Branelor.InstrumentBase.Convert.Distance("1 m")));
            Assert.Equal("3 um", Branelor.InstrumentBase.Convert.Distance(Branelor.InstrumentBase.Convert.Distance("3 um")));
        }

        [Fact]
        public void ResistanceReadsKiloOhm()
        {
            Assert.Equal(20000L, CaldaNor.Convert.Resistance("20 k\u2126"));
            Assert.Equal(20000L, CaldaNor.Convert.Resistance(CaldaNor.Convert.Resistance(20000L)));
        }
    }
}
