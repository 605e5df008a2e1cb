/*
 * Base for plot panels that group traces by channel: each registered channel ID maps to a sorted
 * table from well/recording key to the trace index returned by AddTrace. A channel must be
 * registered with AddChannel before AddChannelTrace adds to it, and the removal methods delete the
 * traces from the plot as well as their table entries.
 */
namespace CardioPlots.IOPlot
{
    using System;
    using System.Collections.Generic;

    public abstract class PanelIOCMode : PanelIOC
    {
        protected PropertyPlotRawData propPlotRawData;
        /// <summary>
        /// A null value marks a registered channel with no traces yet; AddChannelTrace creates its
        /// table on first use.
        /// </summary>
        protected Dictionary<int, SortedDictionary<TraceKey, int>> channels = new Dictionary<int, SortedDictionary<TraceKey, int>>();

        public PanelIOCMode(PropertyPlotRawData propPlotRawData)
        {
            this.DisplayMode = enDisplayMode.Overlay;
            this.propPlotRawData = propPlotRawData;
        }

        /// <summary>
        /// Returns the new trace index, or -1 without adding a trace if the channel is not
        /// registered. A repeated well/recording pair for one channel makes SortedDictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public int AddChannelTrace(int chID, int wellID, int recordingID)
        {
            if (this.channels.ContainsKey(chID))
            {
                int num = base.AddTrace("", this.propPlotRawData.GetNextUnusedColor());
                TraceKey key = new TraceKey(wellID, recordingID);
                if (this.channels[chID] == null)
                {
                    this.channels[chID] = new SortedDictionary<TraceKey, int>();
                }
                this.channels[chID].Add(key, num);
                return num;
            }
            return -1;
        }

        public void AddChannel(int chID)
        {
            if (!this.channels.ContainsKey(chID))
            {
                this.channels.Add(chID, null);
            }
        }

        public void RemoveChannel(int chID)
        {
            if (this.channels.ContainsKey(chID))
            {
                this.RemoveChannelTraces(chID);
                this.channels.Remove(chID);
            }
        }

        public void RemoveChannels()
        {
            // Keys are copied first, since removing entries while enumerating the dictionary
            // itself would throw.
            foreach (int key in new List<int>(this.channels.Keys))
            {
                this.RemoveChannelTraces(key);
                this.channels.Remove(key);
            }
        }

        public void RemoveChannelTraces(int chID)
        {
            if (this.channels.ContainsKey(chID) && (this.channels[chID] != null))
            {
                foreach (KeyValuePair<TraceKey, int> pair in this.channels[chID])
                {
                    base.RemoveTrace(pair.Value);
                }
                // The channel stays registered with an empty table, and the used colors are reset
                // so new traces can reuse them.
                this.channels[chID].Clear();
                this.propPlotRawData.ResetUsedColor();
            }
        }

        public void RemoveChannelTraces()
        {
            foreach (KeyValuePair<int, SortedDictionary<TraceKey, int>> pair in this.channels)
            {
                this.RemoveChannelTraces(pair.Key);
            }
        }

        public enDisplayMode DisplayMode { get; set; }

        public enum enDisplayMode
        {
            Single,
            Overlay,
            Concatenate
        }
    }
}
