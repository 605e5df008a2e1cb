/*
 * Groups heartbeat timestamps from several positioned channels into clusters: beats that fall
 * within PropagationTime of the earliest pending beat form one activation, reported as a NaPeak2D
 * with per-channel latencies. NewHB and SetProgress feed each channel's TimeStampQueue, Flush
 * pushes every analyzed channel's progress forward, and each of them then runs DiscoverCluster.
 * Discovery waits until the slowest analyzed channel has progressed far enough that no later beat
 * can still join the earliest pending one. It then takes the queue heads, builds a cluster,
 * interpolates latencies for channels without a beat and dequeues the used heads. Clusters are
 * collected under the lock and raised as EvtNaPeak2D only after it is released.
 */
using Branelor.MathTools;
using System;
using System.Collections.Generic;

namespace Branelor.CardioTools
{
    public class ClusterAnalyzer
    {
        /// <summary>
        /// Serializes DiscoverCluster runs; AddChannel, RemoveChannels and SetChannelActive change
        /// the channel dictionary without taking it.
        /// </summary>
        private readonly object lockObj = new object();


        public event Action<TimeStampQueue.ErrorEventArgs> EvtError;
        public event Action<NaPeak2DEventArgs> EvtNaPeak2D;

        #region FIELDS
        /// <summary>
        /// Keyed by channel ID; each queue holds that channel's pending beat timestamps, its grid
        /// position X/Y and its Analyze flag.
        /// </summary>
        private readonly Dictionary<int, TimeStampQueue> channels = new Dictionary<int, TimeStampQueue>();
        /// <summary>
        /// Lowest analyzed progress seen by the last discovery run; discovery is skipped until
        /// progress moves past it.
        /// </summary>
        private long lastCluster = 0;

        #endregion FIELDS

        #region PROPERTIES
        public long PropagationTime { get; set; }

        /// <summary>
        /// A group of heads within PropagationTime is reported only if it has at least this many
        /// channels; smaller groups produce no event.
        /// </summary>
        public int MinimumClusterChannels { get; set; }

        private int clusterID = -1;

        public long Tick { get; set; }

        #endregion PROPERTIES

        #region CONSTRUCTORS
        public ClusterAnalyzer(int clusterID)
        {
            this.clusterID = clusterID;
        }

        #endregion CONSTRUCTORS

        #region METHODS


        /// <summary>
        /// Throws if chID is already present, since Dictionary.Add rejects duplicate keys; the
        /// queue's errors are forwarded through EvtError.
        /// </summary>
        public void AddChannel(int chID, int x, int y, bool analyze = true)
        {
            TimeStampQueue queue = new TimeStampQueue(chID, x, y, analyze);
            queue.EvtError += new Action<TimeStampQueue.ErrorEventArgs>(OnError);
            channels.Add(chID, queue);
        }

        private void OnError(TimeStampQueue.ErrorEventArgs args)
        {
            EvtError?.Invoke(args);
        }

        public void RemoveChannels()
        {
            foreach (var item in channels.Values)
            {
                // Removing with a new delegate works because delegates to the same method on the
                // same target compare equal.
                item.EvtError -= new Action<TimeStampQueue.ErrorEventArgs>(OnError);
            }
            channels.Clear();
        }

        public void SetChannelActive(int channelID, bool analyze)
        {
            if (channels.ContainsKey(channelID))
                channels[channelID].Analyze = analyze;

        }

        /// <summary>
        /// Beats for unknown or inactive channels are ignored; otherwise the timestamp is queued
        /// and a discovery pass runs at once.
        /// </summary>
        public void NewHB(int chID, long timeStamp)
        {
            if (!channels.ContainsKey(chID))
                return;

            if (!channels[chID].Analyze)
                return;


            channels[chID].Enqueue(timeStamp);

            DiscoverCluster();
        }

        public void NewHBs(Dictionary<int, long> dictHB)
        {
            foreach (var item in dictHB)
            {
                NewHB(item.Key, item.Value);
            }
        }

        public void SetProgress(int chID, long timeStamp)
        {
            if (!channels.ContainsKey(chID))
                return;

            if (!channels[chID].Analyze)
                return;

            channels[chID].SetProgress(timeStamp);

            DiscoverCluster();
        }


        public void SetProgress(Dictionary<int, long> dictTS)
        {
            foreach (var item in dictTS)
            {
                SetProgress(item.Key, item.Value);
            }
        }


        /// <summary>
        /// Advances every analyzed channel to timeStampTo, so pending beats older than that can be
        /// clustered without waiting for more beats.
        /// </summary>
        public void Flush(long timeStampTo)
        {
            foreach (var item in channels.Values)
            {
                if (!item.Analyze)
                    continue;

                item.SetProgress(timeStampTo);
            }

            DiscoverCluster();
        }

        private void DiscoverCluster()
        {

            List<NaPeak2D> lstNaPeak2D = new List<NaPeak2D>();

            lock (this.lockObj)
            {

                // Get the smallest timestamp. It represents the farthest progress.
                long minTS = long.MaxValue;
                // Only analyzed channels count toward progress, so an inactive channel cannot hold
                // back discovery.
                foreach (var item in channels.Values)
                {
                    if (!item.Analyze)
                        continue;

                    long ts = item.GetProgress();

                    if (ts < minTS)
                        minTS = ts;
                }

                // No channel has moved past the last run's progress, so no new cluster can have
                // become complete.
                if (minTS <= lastCluster)
                    return;

                lastCluster = minTS;

                while (true)
                {

                    // Get the smallest TS of the queues
                    Dictionary<int, long> queuesTS = new Dictionary<int, long>();
                    long tsSmallest = long.MaxValue;
                    foreach (var item in channels.Values)
                    {
                        long? peek = item.Peek();

                        if (!peek.HasValue)
                            continue;

                        long ts = peek.GetValueOrDefault();



                        queuesTS.Add(item.ID, ts);

                        if (ts < tsSmallest)
                            tsSmallest = ts;
                    }

                    // Stops while the earliest head is still within PropagationTime of the
                    // progress and some channel has no head, because a later beat on that channel
                    // could still join this cluster. With PropagationTime 100 and progress 1000, a
                    // head at 950 waits but a head at 850 is processed.
                    if (minTS - tsSmallest < this.PropagationTime &&
                        queuesTS.Count < channels.Count)
                        break;

                    if (queuesTS.Count == 0)
                        break;



                    List<DataXY> foundChannels = new List<DataXY>();
                    List<DataXY> notFoundChannels = new List<DataXY>();

                    foreach (var item in channels.Keys)
                    {
                        DataXY xy = new DataXY()
                        {
                            ChID = item,
                            X = channels[item].X,
                            Y = channels[item].Y,
                            Value = -1
                        };

                        if (queuesTS.ContainsKey(item))
                        {
                            xy.Value = queuesTS[item];

                            // Heads within PropagationTime of the earliest head join the cluster;
                            // later heads and channels with an empty queue (Value -1) count as
                            // missing. Example: heads 850, 900 and 1200 with PropagationTime 100
                            // give found 850 and 900, and missing 1200.
                            if ((queuesTS[item] - tsSmallest) <= this.PropagationTime)
                            {
                                foundChannels.Add(xy);
                            }
                            else
                            {
                                notFoundChannels.Add(xy);
                            }
                        }
                        else
                        {
                            notFoundChannels.Add(xy);
                        }
                    }

                    NaPeak2D naPeak2D;
                    if (AddCluster(foundChannels, notFoundChannels, out naPeak2D))
                        lstNaPeak2D.Add(naPeak2D);


                    foreach (var item in foundChannels)
                    {
                        // A reported cluster consumes all its heads; if the group was too small,
                        // only heads earlier than progress plus PropagationTime are dropped, so
                        // the loop moves on to later beats.
                        if (naPeak2D != null || item.Value < (minTS + this.PropagationTime))
                            channels[item.ChID].Dequeue();
                    }
                }
            }

            // Collected clusters are raised only after the lock is released, in the order they
            // were found.
            foreach (var item in lstNaPeak2D)
            {
                EvtNaPeak2D?.Invoke(new NaPeak2DEventArgs(item));
            }
        }

        private bool AddCluster(List<DataXY> foundChannels, List<DataXY> notFoundChannels, out NaPeak2D naPeak2D)
        {

            int foundChNo = foundChannels.Count;

            if (foundChNo >= this.MinimumClusterChannels)
            {

                // The cluster's timestamp is its earliest beat and latencies are offsets from it,
                // so the first channel gets 0.
                long tsFirst = long.MaxValue;

                foreach (var item in foundChannels)
                {
                    if (item.Value < tsFirst)
                        tsFirst = item.Value;
                }


                NaPeak2D np = new NaPeak2D()
                {
                    ClusterID = clusterID,
                    PaceMakerID = 0,
                    TimeStamp = tsFirst,
                };

                foreach (var item in foundChannels)
                {
                    long relTS = item.Value - tsFirst;
                    np.Latencies.Add(item.ChID, relTS);
                }


                // Times for the missing channels are computed by
                // Interpolate.InterpolateMissingData from the found channels.
                List<DataXY> interpolation = Interpolate.InterpolateMissingData(foundChannels, notFoundChannels);


                foreach (var item in interpolation)
                {

                    // The interpolated time is rounded down to a multiple of Tick before the
                    // offset is taken, and only offsets below PropagationTime are kept. Example:
                    // Tick 10, value 1234 and tsFirst 1200 give 1230 - 1200 = 30.
                    long relTS = (item.Value / this.Tick) * this.Tick - tsFirst;

                    if (relTS < this.PropagationTime)
                    {
                        np.InterpolatedLatencies.Add(item.ChID, relTS);
                    }
                }


                naPeak2D = np;
                return true;

            }

            else
            {
                naPeak2D = null;
                return false;
            }
        }

        /// <summary>
        /// Resets every queue and clears lastCluster, so the next call runs discovery again for any
        /// positive progress.
        /// </summary>
        public void Reset()
        {
            foreach (var item in channels.Values)
            {
                item.Reset();
            }

            this.lastCluster = 0;
        }



        /// <summary>
        /// Carries one discovered cluster to EvtNaPeak2D subscribers.
        /// </summary>
        public class NaPeak2DEventArgs : EventArgs
        {
            private readonly NaPeak2D naPeak2D;

            public NaPeak2D NaPeak2D { get { return naPeak2D; } }

            public NaPeak2DEventArgs(NaPeak2D naPeak2D)
            {
                this.naPeak2D = naPeak2D;
            }
        }

        #endregion METHODS
    }
}
