namespace Branelor.DataStream
{
    public class DataBlockMeta
    {
        private long ae;
        private long af;
        private long ag;
        private Frame ah;
        private int[,] ai;
        private long[,] aj;

        public long Tick
        {
            get => ae;

            set => ae = value;
        }

        public long From
        {
            get => af;

            set => af = value;
        }

        public long To
        {
            get => ag;

            set => ag = value;
        }

        public Frame Region
        {
            get => ah;

            set => ah = value;
        }

        public int[,] SensorID
        {
            get => ai;

            set => ai = value;
        }

        public long[,] ConversionFactor
        {
            get => aj;

            set => aj = value;
        }

        public DataBlockMeta()
        {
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
            System.Buffer.BlockCopy(source.SensorID, 0, SensorID, 0, source.SensorID.Length * sizeof(int));

            ConversionFactor = new long[source.ConversionFactor.GetLength(0), source.ConversionFactor.GetLength(1)];
            System.Buffer.BlockCopy(source.ConversionFactor, 0, ConversionFactor, 0, source.ConversionFactor.Length * sizeof(long));
        }
    }
}
