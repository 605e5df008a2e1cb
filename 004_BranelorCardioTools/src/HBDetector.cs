/*
 * Detects heartbeats in a stream of integer samples for one channel and reports each beat's peak
 * features and timestamp through events. AddRawData writes chunks into a ring buffer, whose
 * new-data event drives RawBuf_EvtNewData. In SignalDefinedThreshold mode that handler first
 * gathers samples to derive the threshold from their standard deviation, and only afterwards
 * passes each chunk to detectLinegraphPeak. When a rise passes the threshold, detection waits
 * until half of DetectSearchInterval has passed; detectHB then scans a window centred on the
 * trigger, raises EvtNaPeak and then EvtHBTimeStamp with the interval since the previous beat.
 * Property setters and the data handler share state under lockObj, and Reset re-arms detection for
 * the current mode.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.MathTools;

namespace Branelor.CardioTools
{
    public class HBDetector : CardioTool
    {
        //-------------------------------------------------------------------------
        #region HB Detect Event

        public class NaPeakEventArgs : EventArgs
        {
            /// <summary>
            /// Filled from the detector's ChID when detectHB raises EvtNaPeak.
            /// </summary>
            public int ChID { get; private set; }
            public NaPeak HBNaPeak { get; private set; }

            public NaPeakEventArgs(int chID, NaPeak hbNaPeak)
            {
                ChID = chID;
                HBNaPeak = hbNaPeak;
            }
        }

        public delegate void NaPeakEventHandler(object sender, NaPeakEventArgs e);

        /// <summary>
        /// Raised from detectHB once per accepted beat, before EvtHBTimeStamp, while the raising
        /// thread still holds lockObj.
        /// </summary>
        public event NaPeakEventHandler EvtNaPeak;

        public class HBTimeStampEventArgs : EventArgs
        {
            public int ChID { get; private set; }
            public long HBTimeStamp { get; private set; }
            public long HBAmplitude { get; private set; }
            /// <summary>
            /// Microseconds between this beat's timestamp and the previous one, or -1
            /// (NOT_DETECTED) for the first beat after a reset or ResetDetectionTime.
            /// </summary>
            public long HBRRI { get; private set; }
            public double HeartRate
            {
                get
                {
                    // A negative interval means there is no previous beat. Otherwise the result is
                    // beats per second, e.g. HBRRI 800000 gives 1000000.0 / 800000 = 1.25.
                    if (HBRRI < 0)
                    {
                        return -1.0;
                    }

                    //μs単位のHB周期から算出する
                    return 1000000.0 / HBRRI;
                }
            }

            public HBTimeStampEventArgs(int chID, long hbTimeStamp, long hbAmplitude, long hbRRI)
            {
                ChID = chID;
                HBTimeStamp = hbTimeStamp;
                HBAmplitude = hbAmplitude;
                HBRRI = hbRRI;
            }
        }

        public delegate void HBTimeStampEventHandler(object sender, HBTimeStampEventArgs e);

        public event HBTimeStampEventHandler EvtHBTimeStamp;

        public class ProgressEventArgs : EventArgs
        {
            public int ChID { get; set; }
            public long TimeStampTo { get; set; }   //microsec

            public ProgressEventArgs(int chID, long timeStampTo)
            {
                ChID = chID;
                TimeStampTo = timeStampTo;
            }
        }

        /// <summary>
        /// Raised after each chunk that reaches detection, carrying the chunk's end time minus half
        /// the search interval, because a trigger near the chunk's end is still waiting for the
        /// rest of its window.
        /// </summary>
        public event Action<ProgressEventArgs> EvtProgress;
        #endregion
        //-------------------------------------------------------------------------

        private enHBTimeStampType _HBTimeStampType;
        /// <summary>
        /// Chooses which feature stands for the beat (minimum, maximum or steepest fall) in
        /// GetTimeStampEventArgs and setHBTimeStamp; the constructor sets Minimum.
        /// </summary>
        public enHBTimeStampType HBTimeStampType
        {
            set
            {
                _HBTimeStampType = value;
            }
            get
            {
                return _HBTimeStampType;
            }
        }

        private const int MAX_BUF_SIZE_IN_HB_DETECT = 3;

        /// <summary>
        /// Marks "no previous beat" in beforeTimeStamp and the unset outputs of
        /// GetTimeStampEventArgs.
        /// </summary>
        const long NOT_DETECTED = -1;

        long prevHBTime = NOT_DETECTED;

        //検出時刻探索用
        long HBSearchInterval;

        //生理学的不応期(μs単位)
        long _DeadTime = 10000L;


        /// <summary>
        /// detectLinegraphPeak copies this into t_MinRiseTime, so no new trigger is tested before
        /// the last trigger time plus DeadTime; with the default of 10000 that is 10 ms later.
        /// </summary>
        public long DeadTime
        {
            set
            {
                lock (lockObj)
                {
                    _DeadTime = value;
                }
            }
            get
            {
                return _DeadTime;
            }
        }

        /// <summary>
        /// Guards the settings and the detection state shared by the setters and RawBuf_EvtNewData.
        /// Monitor locks are reentrant, so the nested lock in calcAnalogStats on the same thread
        /// does not block.
        /// </summary>
        object lockObj = new object();

        /// <summary>
        /// Samples collected for the signal-derived threshold; stdDetectTimeSpan adds one Tick per
        /// sample to tell when SignalDefinedThresholdDuration has been covered.
        /// </summary>
        List<double> stdBuf = new List<double>();
        long stdDetectTimeSpan = 0;

        /// <summary>
        /// Rise times converted to sample counts with truncating division, e.g. MaxRiseTime 5500
        /// and Tick 1000 give 5. _Threshold is in raw sample units.
        /// </summary>
        int _MinCounter;
        int _MaxCounter;
        int _Threshold;

        long _tick;
        /// <summary>
        /// Sample period, also passed to rawBuf. A value of 0 leaves the counters as they were, and
        /// MinRiseTime and MaxRiseTime set earlier are converted here once Tick is known.
        /// </summary>
        public long Tick
        {
            set
            {
                lock (lockObj)
                {
                    _tick = value;
                    rawBuf.Tick = value;
                    if (_tick != 0)
                    {
                        _MinCounter = (int)(this.MinRiseTime / _tick);
                        _MaxCounter = (int)(this.MaxRiseTime / _tick);
                    }
                }
            }
            get
            {
                return _tick;
            }
        }

        long _ConversionFactor;
        /// <summary>
        /// Multiplier from raw samples to output units. In user-threshold mode it also turns the
        /// user threshold into raw units by long division, e.g. 50000 / 100 = 500.
        /// </summary>
        public long ConversionFactor
        {
            set
            {
                lock (lockObj)
                {
                    _ConversionFactor = value;
                    if (_HBDetectMode == enHBDetectMode.UserDefinedThreshold)
                    {
                        if (_ConversionFactor != 0)
                        {
                            _Threshold = (int)(_UserDefinedThreshold / _ConversionFactor);
                        }
                    }
                }
            }
            get
            {
                return _ConversionFactor;
            }
        }

        long _MaxRiseTime;
        /// <summary>
        /// Recomputes _MaxCounter only when Tick is already set; otherwise the Tick setter does it,
        /// so the order of setting the two does not matter.
        /// </summary>
        public long MaxRiseTime
        {
            set
            {
                lock (lockObj)
                {
                    _MaxRiseTime = value;
                    if (Tick != 0) _MaxCounter = (int)(this.MaxRiseTime / Tick);
                }
            }
            get
            {
                return _MaxRiseTime;
            }
        }

        long _MinRiseTime;
        /// <summary>
        /// Recomputes _MinCounter only when Tick is already set, in the same way as MaxRiseTime.
        /// </summary>
        public long MinRiseTime
        {
            set
            {
                lock (lockObj)
                {
                    _MinRiseTime = value;
                    if (Tick != 0) _MinCounter = (int)(this.MinRiseTime / Tick);
                }
            }
            get
            {
                return _MinRiseTime;
            }
        }

        long _UserDefinedThreshold;
        /// <summary>
        /// In user-threshold mode the raw _Threshold is recomputed here, but only while
        /// ConversionFactor is positive; in signal mode the value is just stored.
        /// </summary>
        public long UserDefinedThreshold
        {
            set
            {
                lock (lockObj)
                {
                    _UserDefinedThreshold = value;
                    if (_HBDetectMode == enHBDetectMode.UserDefinedThreshold)
                    {
                        if (_ConversionFactor > 0.0)
                        {
                            _Threshold = (int)(_UserDefinedThreshold / _ConversionFactor);
                        }
                    }
                }
            }
            get
            {
                return _UserDefinedThreshold;
            }
        }

        long _SignalDefinedThreshold;
        /// <summary>
        /// Multiplier applied to the standard deviation in calcAnalogStats. Changing it discards
        /// the gathered statistics, and in signal mode it sends the following chunks back to
        /// collection instead of detection.
        /// </summary>
        public long SignalDefinedThreshold
        {
            set
            {
                lock (lockObj)
                {
                    _SignalDefinedThreshold = value;
                    stdBuf.Clear();
                    stdDetectTimeSpan = 0;
                    if (_HBDetectMode == enHBDetectMode.SignalDefinedThreshold) needCalcThreshold = true;
                }
            }
            get
            {
                return _SignalDefinedThreshold;
            }
        }

        /// <summary>
        /// How much signal, as a sum of Tick per sample, is collected before the threshold is
        /// computed; the default is 500 * 1000.
        /// </summary>
        long _SignalDefinedThresholdDuration = 500 * 1000;
        public long SignalDefinedThresholdDuration
        {
            set
            {
                lock (lockObj)
                {
                    _SignalDefinedThresholdDuration = value;
                    stdBuf.Clear();
                    stdDetectTimeSpan = 0;
                    if (_HBDetectMode == enHBDetectMode.SignalDefinedThreshold) needCalcThreshold = true;
                }
            }
            get
            {
                return _SignalDefinedThresholdDuration;
            }
        }

        /// <summary>
        /// needCalcThreshold routes chunks to calcAnalogStats. trigDetectHB true means a rise is
        /// being searched for; false means one was found and the window is awaited. triggerFound
        /// marks that pending trigger.
        /// </summary>
        bool needCalcThreshold = true;
        bool trigDetectHB = true;
        bool triggerFound = false;


        long _DetectSearchInterval = 10000;
        /// <summary>
        /// Width of the window detectHB scans, centred on the trigger. With the default 10000, a
        /// trigger at T is examined over T - 5000 to T + 5000 once a sample past T + 5000 arrives.
        /// </summary>
        public long DetectSearchInterval
        {
            set
            {
                lock (lockObj)
                {
                    _DetectSearchInterval = value;
                }
            }
            get
            {
                return _DetectSearchInterval;
            }
        }

        enHBDetectMode _HBDetectMode = enHBDetectMode.SignalDefinedThreshold;

        /// <summary>
        /// Reset is called after the lock is released; it takes the lock itself and reinitialises
        /// the threshold source and search start for the new mode.
        /// </summary>
        public enHBDetectMode HBDetectMode
        {
            set
            {
                lock (lockObj)
                {
                    _HBDetectMode = value;
                }
                Reset();
            }
            get
            {
                return _HBDetectMode;
            }
        }

        enHBMinMaxMode _HBMinMaxMode = enHBMinMaxMode.Global;
        /// <summary>
        /// Global takes max, min and steepest fall over the whole window; Local walks outward from
        /// near the window's middle while the signal keeps its direction.
        /// </summary>
        public enHBMinMaxMode HBMinMaxMode
        {
            set
            {
                lock (lockObj)
                {
                    _HBMinMaxMode = value;
                }
            }
            get
            {
                return _HBMinMaxMode;
            }
        }

        int _SignalExponent = -9;
        /// <summary>
        /// Rescales UserDefinedThreshold so it keeps the same physical size, e.g. going from -9 to
        /// -6 multiplies by 10^-3, turning 5000 into 5. The assignment goes through the setter, so
        /// _Threshold is recomputed in user mode.
        /// </summary>
        public int SignalExponent
        {
            set
            {
                int oldVal = _SignalExponent;
                int newVal = value;

                if (oldVal != newVal)
                {
                    UserDefinedThreshold = (long)(UserDefinedThreshold * Math.Pow(10.0, (_SignalExponent - value)));
                    _SignalExponent = value;
                }
            }
            get
            {
                return _SignalExponent;
            }
        }

        /// <summary>
        /// Holds recent samples; the detector reads its current and previous chunks and time
        /// windows out of it.
        /// </summary>
        RingBuffer<int> rawBuf;

        /// <summary>
        /// HB追加analyze用コンストラクタ
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="exponent"></param>
        public HBDetector(int chID, int exponent = -9)
        {
            this.ChID = chID;
            // Assigned to the field directly, so no threshold rescaling takes place during
            // construction.
            this._SignalExponent = exponent;
            this.HBTimeStampType = enHBTimeStampType.Minimum;
            this.rawBuf = new RingBuffer<int>();
            this.rawBuf.Size = 50;
            // From here on, every AddRawData write that makes rawBuf raise EvtNewData runs the
            // detection handler below.
            this.rawBuf.EvtNewData += RawBuf_EvtNewData;
        }

        private void RawBuf_EvtNewData(object sender, RingBuffer<int>.NewDataEventArgs e)
        {
            // Holds the lock for the whole chunk, so property changes from other threads wait
            // until the chunk is processed and any events it raises have returned.
            lock (lockObj)
            {
                //Stdの算出
                if (needCalcThreshold)
                {
                    // calcAnalogStats returns false once enough signal has been gathered, so the
                    // chunk that completes the statistics is used only for them and detection
                    // starts with the next chunk.
                    needCalcThreshold = calcAnalogStats(rawBuf.GetCurrentChunk());
                    return;
                }

                //HBの検出
                try
                {
                    // Any exception from detection or from an EvtProgress handler ends work on
                    // this chunk here and is not passed to the writer.
                    detectLinegraphPeak(rawBuf.GetCurrentChunk());

                    //プログレス更新
                    var progTime = e.To - DetectSearchInterval / 2;
                    // For example, To 2000000 and the default interval 10000 report progress up to
                    // 1995000; values not above 0 are not reported.
                    if (progTime > 0)
                    {
                        var handler = EvtProgress;
                        if (handler != null)
                        {
                            handler.Invoke(new ProgressEventArgs(this.ChID, progTime));
                        }
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Adds samples one at a time until the summed Tick reaches the duration. It then sets
        /// _Threshold to SignalDefinedThreshold times the standard deviation from TBUtil.Ave, e.g.
        /// 3 × 120 = 360, and stops adding samples from this chunk. It returns true while still
        /// collecting, and always true when Tick is not positive.
        /// </summary>
        bool calcAnalogStats(DataChunk<int> Buf)
        {
            lock (lockObj)
            {
                bool result = true;

                if (Tick > 0)
                {
                    foreach (int val in Buf.Data)
                    {
                        stdBuf.Add(val);

                        //考え方
                        //・最初の算出の際、しきい値を超えていてもそのまま続行し、HBを検出する。
                        stdDetectTimeSpan = stdDetectTimeSpan + Tick;
                        if (stdDetectTimeSpan >= _SignalDefinedThresholdDuration)
                        {
                            var stdBufArray = stdBuf.ToArray();
                            var res = TBUtil.Ave(stdBufArray, 3);

                            _Threshold = (int)(_SignalDefinedThreshold * res.stdDev);
                            result = false;
                            break;
                        }
                    }
                }

                if (!result)
                {
                    // Clears the elapsed span so a later recalculation measures a fresh duration.
                    stdDetectTimeSpan = 0;
                }

                return result;
            }
        }

        //不応期の経過後，以下[A], [B] 両方を満たした場合に，HBの発生とする
        //・[A] MaxRiseTime 前からの変化がしきい値未満
        //・[B] MinRiseTime 前からの変化がしきい値を超える
        void detectLinegraphPeak(DataChunk<int> Buf)
        {
            long t_MinRiseTime;
            int t_MinCounter;
            int t_MaxCounter;
            int t_Threshold;

            // Copies the settings once, so the whole chunk is checked against one consistent set
            // of counters and threshold.
            lock (lockObj)
            {
                // Despite its name this holds the refractory time, not MinRiseTime.
                t_MinRiseTime = _DeadTime;

                t_MinCounter = _MinCounter;
                t_MaxCounter = _MaxCounter;
                t_Threshold = _Threshold;
            }


            // Time just past the chunk's last sample, e.g. TimeStamp 1000000 with 100 samples at
            // Tick 1000 gives 1100000.
            long bufTimeStamp = Buf.TimeStamp + Buf.Data.Length * Tick;

            // Earliest time a new trigger may be tested: the last trigger time, or the start set
            // by Reset, plus the refractory time.
            long currMinRiseTime = HBSearchInterval + t_MinRiseTime;
            // While searching, a chunk that ends before that time holds nothing to test and is
            // skipped.
            if (trigDetectHB && (bufTimeStamp < currMinRiseTime))
            {
                return;
            }

            int startIdx = 0;
            // Jumps over the refractory part of this chunk, e.g. limit 1050000, TimeStamp 1000000
            // and Tick 1000 give startIdx 50. While a trigger is pending, scanning starts at 0.
            if (trigDetectHB && (currMinRiseTime > Buf.TimeStamp))
            {
                startIdx = (int)((currMinRiseTime - Buf.TimeStamp) / Tick);
            }

            var data = Buf.Data;

            for (int bufCnt = startIdx; bufCnt < data.Length; bufCnt++)
            {
                if (trigDetectHB)
                {
                    //不応期中はこの処理skip
                    if (Buf.TimeStamp + Tick * bufCnt > currMinRiseTime)
                    {
                        // Change since t_MaxCounter samples ago. When that sample lies before this
                        // chunk, it is taken from the end of the previous chunk, e.g. bufCnt 2 and
                        // t_MaxCounter 5 use index Length - 3. If the look-back also reaches past
                        // that chunk, m_a stays 0.
                        int m_a = 0;
                        //t_MaxCounter分前のデータを参照、先頭要素数の場合Bufferの後ろから該当データを作る
                        if (bufCnt - t_MaxCounter < 0)
                        {
                            var bufferedChunk = rawBuf.GetPreviousChunk();
                            if (bufferedChunk != null)
                            {
                                int bufferedIndex = bufferedChunk.Data.Length - (t_MaxCounter - bufCnt);
                                if (bufferedIndex >= 0) m_a = data[bufCnt] - bufferedChunk.Data[bufferedIndex];
                            }
                            else
                            {
                                //Bufferの後ろに前のtickに対応した値はなし
                                m_a = 0;
                            }
                        }
                        else
                        {
                            m_a = data[bufCnt] - data[bufCnt - t_MaxCounter];
                        }


                        // Change since t_MinCounter samples ago, looked up across the chunk
                        // boundary in the same way as m_a.
                        int m_b = 0;
                        // t_MinCounter分前のデータを参照、先頭要素数の場合Bufferの後ろから該当データを作る
                        if (bufCnt - t_MinCounter < 0)
                        {
                            var bufferedChunk = rawBuf.GetPreviousChunk();
                            if (bufferedChunk != null)
                            {
                                int bufferedIndex = bufferedChunk.Data.Length - (t_MinCounter - bufCnt);
                                if (bufferedIndex >= 0) m_b = data[bufCnt] - bufferedChunk.Data[bufferedIndex];
                            }
                            else
                            {
                                //Bufferの後ろに前のtickに対応した値はなし
                                m_b = 0;
                            }
                        }
                        else
                        {
                            m_b = data[bufCnt] - data[bufCnt - t_MinCounter];
                        }

                        // Example with threshold 300 and a current sample of 1000: 900 at the long
                        // look-back gives m_a 100, and 600 at the short one gives m_b 400, so a
                        // trigger is recorded at this sample's time and the loop switches to
                        // waiting.
                        if ((m_a < t_Threshold) && (m_b > t_Threshold))
                        {
                            HBSearchInterval = Buf.TimeStamp + Tick * bufCnt;
                            trigDetectHB = false;
                            triggerFound = true;
                        }
                    }
                }
                else
                {
                    //HBが起きたと確定し、HB検出時刻を探索中
                    if (triggerFound && (Buf.TimeStamp + Tick * bufCnt - HBSearchInterval > DetectSearchInterval / 2))
                    {
                        // By now rawBuf holds the full window around the trigger, e.g. trigger
                        // 2000000 and interval 10000 fire at the first sample after 2005000 and
                        // read 1995000 to 2005000.
                        detectHB(HBSearchInterval, DetectSearchInterval);

                        //次のHB検出が始まってもいいように設定
                        trigDetectHB = true;
                        triggerFound = false;

                        // The refractory limit is measured from the same trigger. If it lies
                        // beyond this chunk the rest is skipped; otherwise the time test in the
                        // loop skips samples until the limit.
                        currMinRiseTime = HBSearchInterval + t_MinRiseTime;
                        if (currMinRiseTime > bufTimeStamp)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the window centred on the trigger, finds the largest and smallest samples and the
        /// steepest sample-to-sample fall, and only emits a beat when the maximum and minimum
        /// differ in both value and time.
        /// </summary>
        void detectHB(long bufferTimeStamp, long bufferDuration)
        {
            int maximumAmplitude = int.MinValue;
            int minimumAmplitude = int.MaxValue;

            int firstEdgeInOverflow = 0;
            int minimumDerivative = 0;

            long maximumAmplitudeTimeStamp = 0;
            long minimumAmplitudeTimeStamp = 0;
            long minimumDerivativeTimeStamp = 0;
            int maximumSlopeAtAmplitude = 0;

            long ConversionFactorCopy = 0;
            int bufCounter1;
            int ampTmp;

            lock (lockObj)
            {
                // Read under the lock so one beat is scaled with a single factor.
                ConversionFactorCopy = ConversionFactor;
            }

            //HB発生時刻を中心に探索区間分のデータを取る
            long wantTimeStampFrom = bufferTimeStamp - bufferDuration / 2;
            long wantTimeStampTo = bufferTimeStamp + bufferDuration / 2;
            var rawBufArray = rawBuf.Read(wantTimeStampFrom, wantTimeStampTo);
            // When rawBuf returns no data for the window, no beat is emitted and nothing is
            // changed.
            if (rawBufArray == null) return;

            if(_HBMinMaxMode == enHBMinMaxMode.Global)
            {
                // Starting from the first sample makes the first difference 0. Because
                // minimumDerivative starts at 0, only falling steps can set the steepest-fall time
                // and amplitude.
                int lastAmp = rawBufArray[0];
                for (bufCounter1 = 0; bufCounter1 < rawBufArray.Length; bufCounter1++)
                {
                    ampTmp = rawBufArray[bufCounter1];

                    //Max
                    if (ampTmp > maximumAmplitude)
                    {
                        maximumAmplitude = ampTmp;
                        maximumAmplitudeTimeStamp = wantTimeStampFrom + bufCounter1 * Tick;
                    }

                    // Min
                    if (ampTmp < minimumAmplitude)
                    {
                        minimumAmplitude = ampTmp;
                        minimumAmplitudeTimeStamp = wantTimeStampFrom + bufCounter1 * Tick;
                    }

                    // Difference from the previous sample; negative means the signal is falling.
                    firstEdgeInOverflow = ampTmp - lastAmp;
                    lastAmp = ampTmp;

                    if (firstEdgeInOverflow < minimumDerivative)
                    {
                        minimumDerivative = firstEdgeInOverflow;
                        maximumSlopeAtAmplitude = ampTmp;
                        minimumDerivativeTimeStamp = wantTimeStampFrom + bufCounter1 * Tick;
                    }
                }
            }
            else if(_HBMinMaxMode == enHBMinMaxMode.Local)
            {
                //HBの中心付近から前後に進め、その範囲でmax/min/diffを取得
                int maximumPoint = rawBufArray.Length / 2 + 1;

                //波形が終わるまで進める
                int previousAmp = rawBufArray[maximumPoint];
                // Walks forward from just past the middle while the signal does not rise, tracking
                // the minimum and the steepest fall; the first rise ends the walk. With 9 samples
                // it starts at index 5.
                for (bufCounter1 = maximumPoint; bufCounter1 < rawBufArray.Length; bufCounter1++)
                {
                    int currentAmp = rawBufArray[bufCounter1];

                    if (currentAmp > previousAmp)
                    {
                        //もう中心付近を超えてそう。I-wave(呼吸の山)にぶつかってる？
                        break;
                    }

                    // Min
                    if (currentAmp < minimumAmplitude)
                    {
                        minimumAmplitude = currentAmp;
                        minimumAmplitudeTimeStamp = wantTimeStampFrom + bufCounter1 * Tick;
                    }

                    int currentDeriv = currentAmp - previousAmp;
                    if (currentDeriv < minimumDerivative)
                    {
                        minimumDerivative = currentDeriv;

                        maximumSlopeAtAmplitude = currentAmp;
                        minimumDerivativeTimeStamp = wantTimeStampFrom + bufCounter1 * Tick;
                    }

                    previousAmp = currentAmp;
                }

                //開始地点以前
                previousAmp = rawBufArray[maximumPoint];
                // Walks back from the same point while the signal does not fall, tracking the
                // maximum; the first drop ends the walk.
                for (bufCounter1 = maximumPoint; bufCounter1 >= 0; bufCounter1--)
                {
                    int currentAmp = rawBufArray[bufCounter1];

                    if (currentAmp < previousAmp)
                    {
                        //もう中心付近を超えてそう。I-wave(呼吸の山)にぶつかってる？
                        break;
                    }

                    // Max
                    if (currentAmp > maximumAmplitude)
                    {
                        maximumAmplitude = currentAmp;
                        maximumAmplitudeTimeStamp = wantTimeStampFrom + bufCounter1 * Tick;
                    }

                    previousAmp = currentAmp;
                }
            }

            // A window where the maximum and minimum coincide in time or value produces no NaPeak
            // and no timestamp event.
            if (maximumAmplitudeTimeStamp != minimumAmplitudeTimeStamp && maximumAmplitude != minimumAmplitude)
            {
                NaPeak naPeak = new NaPeak(SignalExponent);
                // Amplitudes are raw samples times ConversionFactor, keeping the SignalExponent
                // given to NaPeak.
                naPeak.MaximumAmplitude = maximumAmplitude * ConversionFactorCopy;
                naPeak.MinimumAmplitude = minimumAmplitude * ConversionFactorCopy;
                naPeak.MaximumTimeStamp = maximumAmplitudeTimeStamp;
                naPeak.MinimumTimeStamp = minimumAmplitudeTimeStamp;
                naPeak.SlopeAtTimeStamp = minimumDerivativeTimeStamp;
                naPeak.SlopeAtAmplitude = maximumSlopeAtAmplitude * ConversionFactorCopy;
                // Per-sample fall scaled to output units, divided by 10^(-6 - SignalExponent) and
                // by Tick, e.g. derivative -50, factor 100, exponent -9 and Tick 1000 give -5000 /
                // 1000 / 1000 = -0.005.
                naPeak.Slope = (double)minimumDerivative * (double)ConversionFactorCopy / Math.Pow(10, -6 - SignalExponent) / Tick;

                var handler = EvtNaPeak;
                if (handler != null)
                {
                    handler.Invoke(this, new NaPeakEventArgs(ChID, naPeak));
                }

                //HB Timestamp
                setHBTimeStamp(naPeak);

            }
        }

        /// <summary>
        /// Only writes into rawBuf; detection runs in RawBuf_EvtNewData when rawBuf raises
        /// EvtNewData.
        /// </summary>
        public void AddRawData(DataChunk<int> dataChunk)
        {
            rawBuf.Write(dataChunk);
        }

        //通知用
        long beforeTimeStamp = NOT_DETECTED;
        /// <summary>
        /// The event arguments are built before beforeTimeStamp changes, so their interval is
        /// measured from the previous beat. This beat's timestamp of the selected type then becomes
        /// the reference for the next beat.
        /// </summary>
        void setHBTimeStamp(NaPeak naPeak)
        {
            var timeStampEventArgs = GetTimeStampEventArgs(naPeak);

            switch (HBTimeStampType)
            {
                case enHBTimeStampType.Minimum:
                    beforeTimeStamp = naPeak.MinimumTimeStamp;
                    break;
                case enHBTimeStampType.Maximum:
                    beforeTimeStamp = naPeak.MaximumTimeStamp;
                    break;
                case enHBTimeStampType.MaxSlope:
                    beforeTimeStamp = naPeak.SlopeAtTimeStamp;
                    break;
            }

            //通知
            var handler = EvtHBTimeStamp;
            if (handler != null)
            {
                handler.Invoke(this, timeStampEventArgs);
            }
        }

        /// <summary>
        /// Reads but does not change state. For example, a previous beat at 1000000 and this one at
        /// 1800000 give an interval of 800000. A type outside the three cases leaves timestamp,
        /// amplitude and interval at -1.
        /// </summary>
        public HBTimeStampEventArgs GetTimeStampEventArgs(NaPeak naPeak)
        {
            long ampOut = NOT_DETECTED;
            long TSOut = NOT_DETECTED;
            long RRIOut = NOT_DETECTED;

            switch (HBTimeStampType)
            {
                case enHBTimeStampType.Minimum:
                    TSOut = naPeak.MinimumTimeStamp;
                    ampOut = naPeak.MinimumAmplitude;
                    break;
                case enHBTimeStampType.Maximum:
                    TSOut = naPeak.MaximumTimeStamp;
                    ampOut = naPeak.MaximumAmplitude;
                    break;
                case enHBTimeStampType.MaxSlope:
                    TSOut = naPeak.SlopeAtTimeStamp;
                    ampOut = naPeak.SlopeAtAmplitude;
                    break;
                default:
                    break;
            }

            if (beforeTimeStamp != NOT_DETECTED)
            {
                RRIOut = TSOut - beforeTimeStamp;
            }

            return new HBTimeStampEventArgs(ChID, TSOut, ampOut, RRIOut);
        }

        /// <summary>
        /// Clears the statistics and the previous-beat reference and re-arms trigger search, but
        /// keeps the buffered samples. In signal mode the search starts after the collection
        /// duration plus DeadTime, 510000 with the defaults; in user mode it starts at DeadTime
        /// with the threshold derived immediately.
        /// </summary>
        public override void Reset()
        {
            lock (lockObj)
            {
                stdBuf.Clear();
                stdDetectTimeSpan = 0;

                beforeTimeStamp = NOT_DETECTED;
                prevHBTime = _MaxRiseTime;
                trigDetectHB = true;
                triggerFound = false;


                //閾値設定モードによって探索開始時刻やしきい値を初期化
                if (_HBDetectMode == enHBDetectMode.SignalDefinedThreshold)
                {
                    needCalcThreshold = true;
                    HBSearchInterval = _SignalDefinedThresholdDuration;
                }
                else
                {
                    needCalcThreshold = false;
                    HBSearchInterval = 0;

                    // Leaves the previous threshold in place while ConversionFactor is 0.
                    if (ConversionFactor != 0)
                    {
                        _Threshold = (int)(_UserDefinedThreshold / _ConversionFactor);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the buffered samples and any pending trigger, but keeps the threshold, the
        /// previous-beat reference and the search start.
        /// </summary>
        public void ResetBuffer()
        {
            rawBuf.Reset();

            lock (lockObj)
            {
                trigDetectHB = true;
                triggerFound = false;
            }
        }

        /// <summary>
        /// Forgets the previous beat, so the next interval is -1, and lets triggers start from
        /// DeadTime. The threshold and buffered samples are kept.
        /// </summary>
        public void ResetDetectionTime()
        {
            lock (lockObj)
            {
                beforeTimeStamp = NOT_DETECTED;
                prevHBTime = _MaxRiseTime;
                HBSearchInterval = 0;
            }
        }
    }
}
