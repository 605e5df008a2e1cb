/*
 * Finds the largest and smallest raw sample inside a time window placed after each heartbeat, and
 * keeps running means and standard deviations of their times and amplitudes. Start sets the window
 * as offsets from a heartbeat, and AddHBTimeStamp turns those offsets into absolute times.
 * AddRawData writes samples into a ring buffer whose new-data event calls OnNewRawData. Once the
 * buffer covers the whole window, ProcessRawData smooths the samples, picks the extremes, folds
 * those inside the inner 90 percent of the window into the statistics and raises two events. Only
 * one window is pending at a time, and heartbeats arriving meanwhile are ignored.
 */
using System;
using System.Linq;
using Branelor.MathTools;
using Branelor.DataStream;

namespace Branelor.CardioTools
{
	/// <summary>
	///     Detects T_Detection Statistics on the raw data without using spike events
	/// </summary>
	public class TDetectorRaw : CardioTool
	{
		private RingBuffer<int> ringBuffer = new RingBuffer<int>();

		/// <summary>
		/// Time span of the raw data since the last Stop: the start of the first chunk and the end
		/// of the latest one, reported with each statistics event.
		/// </summary>
		private long primaryFrom = -1;
		private long primaryTo = -1;

		private bool itemIsRunning = false;
		public bool Running
		{
			get { return itemIsRunning; }
		}

		/// <summary>
		/// True while a heartbeat window is pending; it blocks further heartbeats until the window
		/// is processed or dropped.
		/// </summary>
		private bool itemSearchQTiStatistic = false;
		/// <summary>
		/// Window bounds relative to the heartbeat, as given to Start; searchFrom and searchTo hold
		/// the absolute bounds, and are -1 when no window is pending.
		/// </summary>
		private long itemSearchFrom = -1;
		private long itemSearchTo = -1;
		private long searchFrom = -1;
		private long searchTo = -1;

		/// <summary>
		/// Width of the moving average applied before the extremes are searched; 1 means no
		/// smoothing.
		/// </summary>
		private int pointsToAverage = 1;
		public int PointsToAverage
		{
			get { return pointsToAverage; }
			set
			{
				// Changes are ignored while running and for values below 1.
				if (itemIsRunning)
					return;
				if (value <= 0)
					return;

				lock (lockObj)
				{
					pointsToAverage = value;
				}
			}
		}

		public event Action<TDetectionStatisticsEventArgs> EvtTDetectionStatistics;
		public event Action<MinMaxInRawDataEventArgs> EvtTDetectionSingleMinMax;

		public long Tick
		{
			get
			{
				return ringBuffer.Tick;
			}
			// Setting the tick resets the buffer, so samples taken at the old spacing are
			// discarded.
			set
			{
				ringBuffer.Tick = value;
				ringBuffer.Reset();
			}
		}

		/// <summary>
		/// Each AveResult holds a running mean and standard deviation; the matching SS field holds
		/// the sum of squares of the values already added, which CalculateStdDev needs.
		/// </summary>
		private MathTools.AveResult T_DetectionMax = new AveResult();
		private long T_DetectionMaxSS = -1;
		private MathTools.AveResult T_DetectionMaxAmp = new AveResult();
		private long T_DetectionMaxAmpSS = -1;
		private MathTools.AveResult T_DetectionMin = new AveResult();
		private long T_DetectionMinSS = -1;
		private MathTools.AveResult T_DetectionMinAmp = new AveResult();
		private long T_DetectionMinAmpSS = -1;

		private object lockObj = new object();

		/// <summary>
		/// Initializes a new instance of the TDetectorRaw class.
		/// </summary>
		public TDetectorRaw(int channelID)
		{
			ChID = channelID;

			PointsToAverage = 1;
			ringBuffer.Size = 50;
			// Subscribing here makes OnNewRawData run whenever the buffer reports new data.
			ringBuffer.EvtNewData += OnNewRawData;
		}

		/// <summary>
		/// For example, offsets 200 and 400 and a later heartbeat at 1000 give the window 1200 to
		/// 1400. Any pending window is dropped, but the accumulated statistics are kept.
		/// </summary>
		public void Start(long searchIntervalFrom, long searchIntervalTo)
		{
			lock (lockObj)
			{
				itemSearchFrom = searchIntervalFrom;
				itemSearchTo = searchIntervalTo;
				searchFrom = -1;
				searchTo = -1;
				itemSearchQTiStatistic = false;

				itemIsRunning = true;
			}
		}

		/// <summary>
		/// Stops detection and clears the buffer and the data span; the accumulated statistics are
		/// kept until Reset.
		/// </summary>
		public void Stop()
		{
			lock (lockObj)
			{
				itemIsRunning = false;
				ringBuffer.Reset();
				primaryFrom = -1;
				primaryTo = -1;
			}
		}

		/// <summary>
		/// Set raw data for input range.
		/// </summary>
		/// <param name="chunk">Raw data samples with the global start time stamp of the input raw data.</param>
		public void AddRawData(DataChunk<int> chunk)
		{
			// Samples arriving while stopped are discarded, so primaryFrom starts again with the
			// first chunk after Start.
			if (itemIsRunning == false)
				return;

			if (primaryFrom == -1)
				primaryFrom = chunk.TimeStamp;
			// The end time is the chunk start plus one Tick per sample, e.g. 100 samples at Tick
			// 10 starting at 5000 end at 6000.
			primaryTo = chunk.TimeStamp + (chunk.Data.Length * Tick);

			ringBuffer.Write(chunk);
		}

		public void AddHBTimeStamp(long hbTimeStamp)
		{
			lock (lockObj)
			{
					if (itemIsRunning == false)
						return;

					// A window is still pending, so this heartbeat is ignored.
					if (itemSearchQTiStatistic)
						return;

					itemSearchQTiStatistic = true;

					searchFrom = hbTimeStamp + itemSearchFrom;
					searchTo = hbTimeStamp + itemSearchTo;
				}
		}

		/// <summary>
		/// There are three cases: if the buffer spans the whole window it is processed; if the
		/// window start is still buffered but its end has not arrived, it waits; otherwise the
		/// start has already left the buffer and the window is dropped.
		/// </summary>
		private void OnNewRawData(object sender, RingBuffer<int>.NewDataEventArgs e)
		{
			if (itemSearchQTiStatistic == false)
				return;

			if ((searchFrom >= e.From) && (searchTo <= e.To))
			{
				ProcessRawData();
				return;
			}

			if (searchFrom >= e.From)
				return;

			searchFrom = -1;
			searchTo = -1;
			itemSearchQTiStatistic = false;
		}

		private void ProcessRawData()
		{
			// Extremes start at the opposite limits so the first sample always replaces them; the
			// timestamps stay -1 if no sample is read.
			long maxAmp = long.MinValue, minAmp = long.MaxValue;
			long maxTimeStamp = -1, minTimeStamp = -1;

			lock (this.lockObj)
			{
				int[] rawData = ringBuffer.Read(searchFrom, searchTo);

				// Moving average over pointsToAverage samples, with r as a circular window; n
				// samples give n - p + 1 values, so with p of 3 the samples 4, 6, 8, 10 give 6 and
				// 8.
				int[] ra = new int[rawData.Length - pointsToAverage + 1];
				if (pointsToAverage > 1)
				{
					int[] r = new int[pointsToAverage];
					for (int i = 0; i < rawData.Length; i++)
					{
						r[i % pointsToAverage] = rawData[i];
						if (i >= (pointsToAverage - 1))
						{
							double sum = 0.0;
							foreach (int ent in r)
								sum += ent;
							sum /= (double)pointsToAverage;
							ra[i + 1 - pointsToAverage] = (int)Math.Round(sum);
						}
					}
					rawData = ra.ToArray();
				}

				// Strict comparisons keep the earliest of equal extremes. The time adds p/2 ticks
				// to point at the middle of the averaging window, e.g. p of 3 and index 0 give
				// searchFrom plus one Tick.
				for (int i = 0; i < rawData.Length; i++)
				{
					if (rawData[i] > maxAmp)
					{
						maxAmp = rawData[i];
						maxTimeStamp = searchFrom + (i + pointsToAverage / 2) * Tick;
					}
					if (rawData[i] < minAmp)
					{
						minAmp = rawData[i];
						minTimeStamp = searchFrom + (i + pointsToAverage / 2) * Tick;
					}
				}

				//Integrities are cutted from 5% of search interval right and left site
				long integrity = (long)(((searchTo - searchFrom) / 100.0) * 5);
				// A window from 1000 to 2000 gives a margin of 50, so only extremes strictly
				// between 1050 and 1950 count.
				long integrityFrom = searchFrom + integrity;
				long integrityTo = searchTo - integrity;

				//Are search interval and integrity have a common interval
				bool maxInRange = (maxTimeStamp > integrityFrom && maxTimeStamp < integrityTo);
				bool minInRange = (minTimeStamp > integrityFrom && minTimeStamp < integrityTo);

				// When the window has no positive length the margin test cannot pass, so both
				// extremes are accepted.
				if (integrityFrom >= integrityTo)
				{
					//something went wrong
					maxInRange = minInRange = true;
				}

				// Accepted extremes are made relative to the heartbeat by replacing searchFrom
				// with the offset from Start, and amplitudes are scaled by ConversionFactor;
				// rejected ones reach the single event with absolute time and raw amplitude.
				if (maxInRange)
				{
					maxTimeStamp = maxTimeStamp - searchFrom + itemSearchFrom;
					maxAmp *= ConversionFactor;

					//QT_Max time stamp
					T_DetectionMax.samples++;
					// Incremental mean: with a mean of 10 after one sample and a second value of
					// 20, (10*1 + 20)/2 gives 15.
					T_DetectionMax.mean = (T_DetectionMax.mean * (T_DetectionMax.samples - 1) + maxTimeStamp) / T_DetectionMax.samples;
					// The sum of squares is updated only after CalculateStdDev, which adds the
					// square of the new value itself.
					T_DetectionMax.stdDev = this.CalculateStdDev(T_DetectionMaxSS, maxTimeStamp, T_DetectionMax.mean, T_DetectionMax.samples);
					T_DetectionMaxSS += maxTimeStamp * maxTimeStamp;

					//QT_Max amplitude
					T_DetectionMaxAmp.samples++;
					T_DetectionMaxAmp.mean = (T_DetectionMaxAmp.mean * (T_DetectionMaxAmp.samples - 1) + maxAmp) / T_DetectionMaxAmp.samples;
					T_DetectionMaxAmp.stdDev = this.CalculateStdDev(T_DetectionMaxAmpSS, maxAmp, T_DetectionMaxAmp.mean, T_DetectionMaxAmp.samples);
					T_DetectionMaxAmpSS += maxAmp * maxAmp;
				}
				if (minInRange)
				{
					minTimeStamp = minTimeStamp - searchFrom + itemSearchFrom;
					minAmp *= ConversionFactor;

					//QT_Min timestamp
					T_DetectionMin.samples++;
					T_DetectionMin.mean = (T_DetectionMin.mean * (T_DetectionMin.samples - 1) + minTimeStamp) / T_DetectionMin.samples;
					T_DetectionMin.stdDev = this.CalculateStdDev(T_DetectionMinSS, minTimeStamp, T_DetectionMin.mean, T_DetectionMin.samples);
					T_DetectionMinSS += minTimeStamp * minTimeStamp;

					//QT_Min amplitude
					T_DetectionMinAmp.samples++;
					T_DetectionMinAmp.mean = (T_DetectionMinAmp.mean * (T_DetectionMinAmp.samples - 1) + minAmp) / T_DetectionMinAmp.samples;
					T_DetectionMinAmp.stdDev = this.CalculateStdDev(T_DetectionMinAmpSS, minAmp, T_DetectionMinAmp.mean, T_DetectionMinAmp.samples);
					T_DetectionMinAmpSS += minAmp * minAmp;
				}
				// Clearing the pending window lets the next heartbeat start a new search.
				searchFrom = -1;
				searchTo = -1;
				itemSearchQTiStatistic = false;
			}

			// Both events are raised outside the lock, after the statistics are updated.
			if (EvtTDetectionSingleMinMax != null)
				EvtTDetectionSingleMinMax(new MinMaxInRawDataEventArgs(ChID, maxTimeStamp, maxAmp,
											minTimeStamp, minAmp));

			if (EvtTDetectionStatistics != null)
			{
				QTIntervalRaw tDetectionStatistics = new QTIntervalRaw();

				tDetectionStatistics.Maximum.Samples = T_DetectionMax.samples;
				// Means and deviations are rounded to whole numbers, with halves rounded away from
				// zero.
				tDetectionStatistics.Maximum.AmplitudeMean = (long)Math.Round(T_DetectionMaxAmp.mean, MidpointRounding.AwayFromZero);
				tDetectionStatistics.Maximum.AmplitudeStdDev = (long)Math.Round(T_DetectionMaxAmp.stdDev, MidpointRounding.AwayFromZero);
				tDetectionStatistics.Maximum.TimeStampMean = (long)Math.Round(T_DetectionMax.mean, MidpointRounding.AwayFromZero);
				tDetectionStatistics.Maximum.TimeStampStdDev = (long)Math.Round(T_DetectionMax.stdDev, MidpointRounding.AwayFromZero);
				tDetectionStatistics.Minimum.Samples = T_DetectionMin.samples;
				tDetectionStatistics.Minimum.AmplitudeMean = (long)Math.Round(T_DetectionMinAmp.mean, MidpointRounding.AwayFromZero);
				tDetectionStatistics.Minimum.AmplitudeStdDev = (long)Math.Round(T_DetectionMinAmp.stdDev, MidpointRounding.AwayFromZero);
				tDetectionStatistics.Minimum.TimeStampMean = (long)Math.Round(T_DetectionMin.mean, MidpointRounding.AwayFromZero);
				tDetectionStatistics.Minimum.TimeStampStdDev = (long)Math.Round(T_DetectionMin.stdDev, MidpointRounding.AwayFromZero);

				EvtTDetectionStatistics(new TDetectionStatisticsEventArgs(ChID, primaryFrom, primaryTo, tDetectionStatistics));
			}
		}

		/// <summary>
		/// Sample standard deviation from the sum of squares, (s2 + x*x - n*mean*mean)/(n - 1),
		/// where s2 excludes x. Values 10 and 20 give (100 + 400 - 450)/1 = 50, whose root of about
		/// 7.07 the cast truncates to 7. A single sample gives 0.
		/// </summary>
		private double CalculateStdDev(long s2, long x, double meanX, int anz)
		{
			if (anz == 1)
				return 0.0f;
			return (long)Math.Sqrt(((double)s2 + x * x - anz * meanX * meanX) / (anz - 1));
		}

		/// <summary>
		/// Clears all statistics and any pending window and stops detection; primaryFrom and
		/// primaryTo are left as they are.
		/// </summary>
		public override void Reset()
		{
			lock (lockObj)
			{
				itemIsRunning = false;
				T_DetectionMax.mean = 0;
				T_DetectionMax.stdDev = 0;
				T_DetectionMax.samples = 0;
				T_DetectionMaxSS = 0;
				T_DetectionMaxAmp.mean = 0;
				T_DetectionMaxAmp.stdDev = 0;
				T_DetectionMaxAmp.samples = 0;
				T_DetectionMaxAmpSS = 0;
				T_DetectionMin.mean = 0;
				T_DetectionMin.stdDev = 0;
				T_DetectionMin.samples = 0;
				T_DetectionMinSS = 0;
				T_DetectionMinAmp.mean = 0;
				T_DetectionMinAmp.stdDev = 0;
				T_DetectionMinAmp.samples = 0;
				T_DetectionMinAmpSS = 0;
				searchFrom = -1;
				searchTo = -1;
				itemSearchQTiStatistic = false;
				ringBuffer.Reset();
				// Tick reads the buffer's own tick, so this applies the current spacing again
				// after the buffer reset.
				ringBuffer.Tick = Tick;
			}
		}

		/// <summary>
		/// Drops buffered samples and the pending window, but keeps the statistics and the running
		/// state.
		/// </summary>
		public void ResetBuffer()
		{
			lock (this.lockObj)
			{
				searchFrom = -1;
				searchTo = -1;
				itemSearchQTiStatistic = false;
				ringBuffer.Reset();
				ringBuffer.Tick = Tick;
			}
		}

		/// <summary>
		/// Payload of EvtTDetectionStatistics: the channel, the raw data span and the accumulated
		/// statistics.
		/// </summary>
		public class TDetectionStatisticsEventArgs : EventArgs
		{
			private int channelID;
			private long from;
			private long to;
			private QTIntervalRaw qTiStatistics;

			public int ChannelID
			{
				get { return channelID; }
				private set { channelID = value; }
			}
			public long From
			{
				get { return from; }
				private set { from = value; }
			}
			public long To
			{
				get { return to; }
				private set { to = value; }
			}
			public QTIntervalRaw TDetectionStatistics
			{
				get { return qTiStatistics; }
				private set { qTiStatistics = value; }
			}
			public TDetectionStatisticsEventArgs(int channelID, long from, long to, QTIntervalRaw tDetectionStatistics)
				: base()
			{
				this.ChannelID = channelID;
				this.From = from;
				this.To = to;
				this.TDetectionStatistics = tDetectionStatistics;
			}
		}

		/// <summary>
		/// Payload of EvtTDetectionSingleMinMax: the extremes found in one window.
		/// </summary>
		public class MinMaxInRawDataEventArgs : EventArgs
		{
			private int channelID;
			private long maxTimeStamp;
			private long maxAmplitude;
			private long minTimeStamp;
			private long minAmplitude;

			public int ChannelID
			{
				get { return channelID; }
				private set { channelID = value; }
			}
			public long MaxTimeStamp
			{
				get { return maxTimeStamp; }
				private set { maxTimeStamp = value; }
			}
			public long MaxAmplitude
			{
				get { return maxAmplitude; }
				private set { maxAmplitude = value; }
			}
			public long MinTimeStamp
			{
				get { return minTimeStamp; }
				private set { minTimeStamp = value; }
			}
			public long MinAmplitude
			{
				get { return minAmplitude; }
				private set { minAmplitude = value; }
			}

			public MinMaxInRawDataEventArgs(int channelID,
									long maxTimeStamp, long maxAmplitude,
									long minTimeStamp, long minAmplitude)
				: base()
			{
				this.ChannelID = channelID;
				this.MaxTimeStamp = maxTimeStamp; 
				this.MaxAmplitude = maxAmplitude;
				this.MinTimeStamp = minTimeStamp;
				this.MinAmplitude = minAmplitude;
			}
		}
	}
}
