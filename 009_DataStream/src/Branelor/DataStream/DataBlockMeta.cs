/*
 * Describes a DataBlock: a tick, a From/To range, the region it covers and two-dimensional tables
 * of sensor IDs and conversion factors. The copy constructor makes a deep copy of the region and
 * both tables, so a block built from it shares nothing with the source.
 */
namespace Branelor.DataStream
{
    public class DataBlockMeta
    {
        private long tick;
        private long from;
        private long to;
        private Frame region;
        private int[,] sensorID;
        private long[,] conversionFactor;

        public long Tick
        {
            get => tick;

            set => tick = value;
        }

        public long From
        {
            get => from;

            set => from = value;
        }

        public long To
        {
            get => to;

            set => to = value;
        }

        public Frame Region
        {
            get => region;

            set => region = value;
        }

        public int[,] SensorID
        {
            get => sensorID;

            set => sensorID = value;
        }

        public long[,] ConversionFactor
        {
            get => conversionFactor;

            set => conversionFactor = value;
        }

        public DataBlockMeta()
        {
            // -1 marks an unset tick, range and region; both tables start as 1x1 with a zero
            // entry.
            Tick = -1;
            From = -1;
            To = -1;
            Region = new Frame(-1, -1, -1, -1);
            SensorID = new int[1, 1];
            ConversionFactor = new long[1, 1];
        }

        public DataBlockMeta(DataBlockMeta source)
        {
            Tick = source.Tick;
            From = source.From;
            To = source.To;
            Region = new Frame(source.Region);

            SensorID = new int[source.SensorID.GetLength(0), source.SensorID.GetLength(1)];
            // Buffer.BlockCopy counts bytes, and Length of a 2D array counts all its elements, so
            // a 2x3 int table copies 6*4 = 24 bytes.
            System.Buffer.BlockCopy(source.SensorID, 0, SensorID, 0, source.SensorID.Length * sizeof(int));

            ConversionFactor = new long[source.ConversionFactor.GetLength(0), source.ConversionFactor.GetLength(1)];
            System.Buffer.BlockCopy(source.ConversionFactor, 0, ConversionFactor, 0, source.ConversionFactor.Length * sizeof(long));
        }
    }
}
