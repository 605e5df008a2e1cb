/*
 * Defines enums that classify streams, their subtypes, raw sample types and units. Many members
 * are aliases: they reuse the value of another member rather than adding a new one, so aliases
 * compare equal to the member they repeat.
 */
namespace Branelor.DataStream
{
    public enum enAnalogSubType
    {
        Electrode = 0,
        Auxiliary = 1,
        Digital = 2,
        StgWaveform = 3,
        AcquisitionInfo = 4,
        /// <summary>
        /// RAW and RawData both equal Electrode (0), so a switch statement cannot list them as
        /// separate cases alongside Electrode.
        /// </summary>
        RAW = Electrode,
        RawData = Electrode,
        AuxiliaryAnalog = Auxiliary,
        DIGITAL = Digital,
    }

    public enum enEventSubType
    {
        UserInput = 0,
        DigitalPort = 1,
        DataBased = 2,
        Timer = 3,
        StgSideband = 4,
        ScuStgSideband = 5,
        Feedback = 6,
        Acquisition = 7,
        SINGLE_SAMPLED = 8,
    }

    public enum enFrameSubType
    {
        Unknown = 0,
        CMosSensor = 1,
        RAW = CMosSensor,
    }

    public enum enRawDataType
    {
        Undefined = 0,
        SByte = 1,
        Short = 2,
        Int = 3,
        Long = 4,
        Byte = 5,
        UShort = 6,
        UInt = 7,
        ULong = 8,
        Single = 9,
        Double = 10,
        String = 11,
        /// <summary>
        /// The alias members below add no new values: Int16 and Int32 equal Short and Int, and
        /// UInt16 equals UShort.
        /// </summary>
        Int16 = Short,
        Int32 = Int,
        UInt16 = UShort,
        // acquisition formats: 16 bit samples come as ushort around ADZero, 24/32 bit samples as signed int
        MultiDataInt16 = UShort,
        /// <summary>
        /// MillivoltScaled shares value 6 with UShort and MultiDataInt16, and Microvolt shares 3
        /// with Int, so these cannot be told apart once stored.
        /// </summary>
        MillivoltScaled = UShort,
        MultiDataInt32 = Int,
        Microvolt = Int,
    }

    public enum enSegmentSubType
    {
        Unknown = 0,
        Spike = 1,
        Sweep = 2,
        Average = 3,
        SPIKE = Spike,
    }

    public enum enSegmentType
    {
        Undefined = 0,
        Cutout = 1,
        Average = 2,
        Analog = 3,
    }

    public enum enSpikeSubType
    {
        Unknown = 0,
        Single = 1,
    }

    public enum enStreamType
    {
        Undefined = 0,
        Analog = 1,
        Frame = 2,
        Segment = 3,
        Event = 4,
        TimeStamp = 5,
        Spike = 6,
        /// <summary>
        /// Unknown is the same value as Undefined (0), and every upper-case name below repeats one
        /// of the first six types.
        /// </summary>
        Unknown = Undefined,
        ANALOG = Analog,
        FRAME = Frame,
        SEGMENT = Segment,
        EVENT = Event,
        TIMESTAMP = TimeStamp,
        TIME_STAMP = TimeStamp,
        STREAM_ANALOG = Analog,
        STREAM_EVENT = Event,
    }

    public enum enTimeStampSubType
    {
        NeuralSpike = 0,
    }

    public enum enUnit
    {
        NoUnit = 0,
        Volt = 1,
        Second = 2,
        Kelvin = 3,
        Ampere = 4,
        Bps = 5,
        Gram = 6,
        DegreePerSecond = 7,
        Bit = 8,
        /// <summary>
        /// U, V and Voltage are all Volt (1).
        /// </summary>
        U = Volt,
        V = Volt,
        Voltage = Volt,
    }
}
