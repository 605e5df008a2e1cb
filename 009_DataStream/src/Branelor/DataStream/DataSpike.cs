/*
 * A DataSpike holds a sensor id, a timestamp and an optional waveform of doubles, and turns them
 * into a flat byte array and back. The layout is 4 bytes of id, then 8 bytes of timestamp, then 8
 * bytes per sample, all in the machine's byte order as written by BitConverter and
 * Buffer.BlockCopy. The byte-array constructor reads the layout that ToArray writes. A SpikePacket
 * groups lists of spikes under int keys, together with a stream Guid and a from/to range.
 */
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class DataSpike
	{
        private int sensorID;

        private long timeStamp;

        private double[] waveform;

        public int SensorID
		{
			get
			{
				return this.sensorID;
			}
			set
			{
				this.sensorID = value;
			}
		}

        public long TimeStamp
		{
			get
			{
				return this.timeStamp;
			}
			set
			{
				this.timeStamp = value;
			}
		}

        public double[] Waveform
		{
			get
			{
				return this.waveform;
			}
			set
			{
				this.waveform = value;
			}
		}

		public DataSpike(int sensorID, long timeStamp)
		{
			this.SensorID = sensorID;
			this.TimeStamp = timeStamp;
		}

		public DataSpike(int sensorID, long timeStamp, double[] waveform)
		{
			this.SensorID = sensorID;
			this.TimeStamp = timeStamp;
			this.Waveform = waveform;
		}

		/// <summary>
		/// The copy gets the same waveform array reference, so changing a sample through either
		/// spike shows in both.
		/// </summary>
		public DataSpike(DataSpike spike)
		{
			this.SensorID = spike.SensorID;
			this.TimeStamp = spike.TimeStamp;
			this.Waveform = spike.Waveform;
		}

		/// <summary>
		/// For a 28-byte array, the id comes from bytes 0–3 and the timestamp from bytes 4–11. The
		/// remaining 16 bytes become 2 doubles. A 12-byte array leaves Waveform null.
		/// </summary>
		public DataSpike(byte[] array)
		{
			int num = 0;
			this.SensorID = BitConverter.ToInt32(array, num);
			this.TimeStamp = BitConverter.ToInt64(array, num += 4);
			if (array.Length > (num += 8))
			{
				this.Waveform = new double[(array.Length - num) / 8];
				Buffer.BlockCopy(array, num, this.Waveform, 0, array.Length - num);
			}
		}

		public byte[] ToArray()
		{
			List<byte> bytes = new List<byte>();
			bytes.AddRange(BitConverter.GetBytes(this.SensorID));
			bytes.AddRange(BitConverter.GetBytes(this.TimeStamp));
			if (Waveform != null)
			{
				byte[] buff = new byte[Waveform.Length * 8];
				Buffer.BlockCopy(Waveform, 0, buff, 0, buff.Length);
				bytes.AddRange(buff);
			}
			return bytes.ToArray();
		}

		/// <summary>
		/// Writes the same layout as ToArray but puts newTimeStamp in the timestamp slot; the
		/// spike's own TimeStamp is left unchanged.
		/// </summary>
		public byte[] ToArray(long newTimeStamp)
		{
			List<byte> bytes = new List<byte>();
			bytes.AddRange(BitConverter.GetBytes(this.SensorID));
			bytes.AddRange(BitConverter.GetBytes(newTimeStamp));
			if (Waveform != null)
			{
				byte[] buff = new byte[Waveform.Length * 8];
				Buffer.BlockCopy(Waveform, 0, buff, 0, buff.Length);
				bytes.AddRange(buff);
			}
			return bytes.ToArray();
		}
	}

	public class SpikePacket
	{
        private Guid stream;

        private long from;

        private long to;

        private Dictionary<int, List<DataSpike>> spikes;

        public Guid Stream
		{
			get
			{
				return this.stream;
			}
			private set
			{
				this.stream = value;
			}
		}

		public long From
		{
			get
			{
				return this.from;
			}
			private set
			{
				this.from = value;
			}
		}

		public long To
		{
			get
			{
				return this.to;
			}
			private set
			{
				this.to = value;
			}
		}

		public Dictionary<int, List<DataSpike>> Spikes
		{
			get
			{
				return this.spikes;
			}
			private set
			{
				this.spikes = value;
			}
		}

		public SpikePacket(Guid stream, long from, long to, Dictionary<int, List<DataSpike>> spikes)
		{
			this.Stream = stream;
			this.From = from;
			this.To = to;
			this.Spikes = spikes;
		}
	}

}
