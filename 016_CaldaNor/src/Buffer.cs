/*
 * Keeps one integer array per channel ID, covering the time window From to To at one slot per
 * Tick, so a sample at time t lives at index (t - From) / Tick. Channels are registered with
 * AddChannel, filled with AddData, and read back by channel, by time stamp or as min/max over a
 * range. ResizeBuffer either cuts the current arrays down to a smaller window or reallocates them
 * empty and raises EvtNeedUpdate so a listener can supply data again. AddData and a narrowing
 * resize raise EvtChUpdateFinished per channel and EvtUpdateFinished for the whole buffer. Most
 * members lock on the channel dictionary, and events are raised while that lock is held.
 */
using System.Collections.Generic;
using CaldaNor;

namespace CaldaNor
{
    public class Buffer
    {
        //event
        #region class EventArgs
        public class NeedUpdateEventArgs : System.EventArgs
        {
            public NeedUpdateEventArgs(long from, long to)
            {
                From = from;
                To = to;
            }

            public long From
            {
                get;
                private set;
            }

            public long To
            {
                get;
                private set;
            }
        }

        public class UpdateFinishedEventArgs : System.EventArgs
        {
            public UpdateFinishedEventArgs(Buffer buffer)
            {
                Buffer = buffer;
            }

            public Buffer Buffer
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Carries only the channel's array, not its channel ID.
        /// </summary>
        public class ChUpdateFinishedEventArgs : System.EventArgs
        {
            public ChUpdateFinishedEventArgs(int[] chBuffer)
            {
                ChBuffer = chBuffer;
            }

            public int[] ChBuffer
            {
                get;
                private set;
            }
        }
        #endregion

        #region Delegate
        public delegate void NeedUpdateEventHandler(object sender, NeedUpdateEventArgs e);
        public delegate void UpdateFinishedEventHandler(object sender, UpdateFinishedEventArgs e);
        public delegate void ChUpdateFinishedEventHandler(object sender, ChUpdateFinishedEventArgs e);
        #endregion

        #region Event 
        public event NeedUpdateEventHandler EvtNeedUpdate;
        public event UpdateFinishedEventHandler EvtUpdateFinished;
        public event ChUpdateFinishedEventHandler EvtChUpdateFinished;
        #endregion

        #region Property
        /// <summary>
        /// The Tick setter treats a From or To of 0 as a window not yet set.
        /// </summary>
        public long From { get; private set; }
        public long To { get; private set; }
        public long Tick
        {
            get => tick;
            set
            {
                // Locking here makes the tick change and the reallocation one step for readers
                // that lock on the same dictionary.
                lock (buffer)
                {
                    if (tick == value)
                        return;

                    tick = value;

                    if (From == 0)
                        return;
                    if (To == 0)
                        return;

                    // A new tick changes how many slots the window needs, so every array is
                    // rebuilt at the new Size and old samples are dropped.
                    ResizeBuffer(From, To, true);
                }
            }
        }

        /// <summary>
        /// Window length divided by tick, truncated: From 1000, To 2000, tick 10 gives 100 slots; a
        /// tick of 0 gives 0 instead of dividing by zero.
        /// </summary>
        public int Size
        {
            get
            {
                if (tick == 0)
                    return 0;
                else
                    return (int)((To - From) / tick);
            }
        }

        /// <summary>
        /// Returns a copy of the keys, so callers can hold it while channels are added or removed.
        /// </summary>
        public int[] ChIDs
        {
            get
            {
                int[] chIDs = new int[buffer.Count];
                buffer.Keys.CopyTo(chIDs, 0);
                return chIDs;
            }
        }
        #endregion
        public Buffer()
        {
        }

        public bool Exist(int chID)
        {
            return buffer.ContainsKey(chID);
        }

        /// <summary>
        /// The forced path takes no lock of its own; the Tick setter and the two-argument overload
        /// call it while already holding the lock, and Monitor locks are reentrant.
        /// </summary>
        public void ResizeBuffer(long newFrom, long newTo, bool forceUpdate)
        {
            if (forceUpdate)
            {
                From = newFrom;
                To = newTo;
                // Keys are copied first so the loop does not enumerate the dictionary while it
                // reassigns that dictionary's values.
                int[] keys = new int[buffer.Count];
                buffer.Keys.CopyTo(keys, 0);
                for (int i = 0; i < keys.Length; i++)
                {
                    int key = keys[i];
                    buffer[key] = new int[Size];
                    updated[key] = false;
                    // MaxValue and MinValue act as "no sample yet" markers that the first AddData
                    // sample replaces.
                    min[key] = int.MaxValue;
                    max[key] = int.MinValue;
                }

                // Listeners are expected to refill the new window through AddData; updated flags
                // are false until each channel's last slot is written.
                if (EvtNeedUpdate != null)
                    EvtNeedUpdate(this, new NeedUpdateEventArgs(newFrom, newTo));
            }
            else
                ResizeBuffer(newFrom, newTo);
        }

        public void ResizeBuffer(long newFrom, long newTo)
        {
            lock (buffer)
            {
            // Only a window inside the current one can be served from data already held; anything
            // else falls through to a full reallocation.
            if (newFrom >= From && newTo <= To)
            {
                // From 1000, To 2000, tick 10, new window 1200 to 1500: offset 20, size 30, so
                // slots 20 to 49 are copied into a 30-slot array.
                int offset = (int)((newFrom - From) / tick);
                int size = (int)((newTo - newFrom) / tick);
                int last = offset + size - 1;
                int[] keys = new int[buffer.Count];
                buffer.Keys.CopyTo(keys, 0);
                foreach (int key in keys)
                {
                    // Min and max are recomputed from the copied slice only, since samples outside
                    // the new window no longer count.
                    min[key] = int.MaxValue;
                    max[key] = int.MinValue;
                    int[] newBuffer = new int[size];
                    for (int i = 0, j = offset; j <= last; j++, i++)
                    {
                        newBuffer[i] = buffer[key][j];
                        if (max[key] < newBuffer[i])
                            max[key] = newBuffer[i];
                        if (min[key] > newBuffer[i])
                            min[key] = newBuffer[i];
                    }
                    
                    buffer[key] = newBuffer;

                    if (EvtChUpdateFinished != null)
                        EvtChUpdateFinished(this, new ChUpdateFinishedEventArgs(buffer[key]));
                }
                // From and To change only after all slices are taken, because the offsets above
                // are relative to the old From.
                From = newFrom;
                To = newTo;

                if (EvtUpdateFinished != null)
                    EvtUpdateFinished(this, new UpdateFinishedEventArgs(this));
            }
            else
            {
                ResizeBuffer(newFrom, newTo, true);
            }
            }
        }

        /// <summary>
        /// Writes a block of consecutive samples starting at timeStamp's slot; unknown channels and
        /// stamps outside the window are ignored.
        /// </summary>
        public void AddData(int chID, long timeStamp, int[] data)
        {
            int last = -1;

            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    return;
                }

                if (timeStamp < From || timeStamp > To)
                    return;
            
                // From 1000, tick 10, timeStamp 1250 gives offset 25; with 100 samples last would
                // be 124, clipped to 99 for a 100-slot array, so only 75 samples are kept.
                int offset = (int)((timeStamp - From) / tick);
                last = offset + data.Length - 1;
                if (last >= buffer[chID].Length)
                    last = buffer[chID].Length - 1;

                int j = 0;
                // Cached min and max only widen here; earlier values in overwritten slots are not
                // removed from them.
                for(int i = offset; i <= last; i++)
                {
                    buffer[chID][i] = data[j];
                    if (buffer[chID][i] > max[chID])
                        max[chID] = buffer[chID][i];
                    if (buffer[chID][i] < min[chID])
                        min[chID] = buffer[chID][i];
                    j++;
                }

            // A channel counts as complete once a write reaches its final slot, regardless of
            // whether earlier slots were written.
            if (last == buffer[chID].Length - 1)
            {
                updated[chID] = true;
                if (EvtChUpdateFinished != null)
                    EvtChUpdateFinished(this, new ChUpdateFinishedEventArgs(buffer[chID]));
            }

            // The whole-buffer event fires only when every registered channel's flag is true;
            // Clear and a forced resize reset the flags.
            bool isUpdated = true;
            foreach (var upd in updated)
            {
                isUpdated &= upd.Value;
            }

            if (isUpdated && EvtUpdateFinished != null)
                EvtUpdateFinished(this, new UpdateFinishedEventArgs(this));
            }
        }

        /// <summary>
        /// The array is sized from the current window, so a channel added before Tick, From and To
        /// are set gets an empty array until the next forced resize.
        /// </summary>
        public void AddChannel(int chID)
        {
            lock (buffer)
            {
                if (buffer.ContainsKey(chID))
                {
                    return;
                }
                // All four dictionaries are kept in step: every channel ID present in one is
                // present in the others.
                buffer.Add(chID, new int[Size]);
                updated.Add(chID, false);
                min.Add(chID, int.MaxValue);
                max.Add(chID, int.MinValue);
            }
        }

        /// <summary>
        /// Drops every channel; the window and tick stay as they are.
        /// </summary>
        public void Remove()
        {
            lock (buffer)
            {
                buffer.Clear();
                updated.Clear();
                min.Clear();
                max.Clear();
            }
        }

        public void Remove(int chID)
        {
            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    return;
                }

                buffer.Remove(chID);
                updated.Remove(chID);
                min.Remove(chID);
                max.Remove(chID);
            }
        }

        /// <summary>
        /// Zeroes samples but keeps channels, array lengths and the window.
        /// </summary>
        public void Clear()
        {
            lock(buffer)
            { 
                foreach (int key in buffer.Keys)
                {
                    for (int i = 0; i < buffer[key].Length; i++)
                    {
                        buffer[key][i] = 0;
                    }
                    updated[key] = false;
                    min[key] = int.MaxValue;
                    max[key] = int.MinValue;
                }
            }
        }

        public void Clear(int chID)
        {
            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    return;
                }
                for (int i = 0; i < buffer[chID].Length; i++)
                {
                    buffer[chID][i] = 0;
                }
                updated[chID] = false;
                min[chID] = int.MaxValue;
                max[chID] = int.MinValue;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so later writes by AddData show through and caller
        /// changes affect the buffer.
        /// </summary>
        public int[] Get(int chID)
        {
            lock(buffer)
            { 
                if (!buffer.ContainsKey(chID))
                {
                    return null;
                }

                return buffer[chID];
            }
        }

        public int Get(int chID, long timeStamp)
        {
            lock(buffer)
            { 
                if (!buffer.ContainsKey(chID))
                {
                    return 0;
                }

                // To is excluded because (To - From) / tick equals Size, one past the last slot; 0
                // is returned for a missing channel or stamp out of range.
                if (timeStamp < From || timeStamp >= To)
                    return 0;

                int offset = (int)((timeStamp - From) / tick);
                return buffer[chID][offset];
            }
        }

        public Dictionary<int, int> Get(long timeStamp)
        {
            Dictionary<int, int> val = new Dictionary<int, int>();
            lock (buffer)
            {
                // Returns an empty dictionary rather than dividing by a zero tick.
                if (timeStamp < From || tick == 0)
                    return val;
                if (timeStamp >= To)
                    return val;

                int offset = (int)((timeStamp - From) / tick);
                foreach (int chID in buffer.Keys)
                {
                    val.Add(chID, buffer[chID][offset]);
                }
            }
            return val;
        }

        /// <summary>
        /// Walks the buffer's channels and keeps those in chIDs, so IDs in the list that are not
        /// registered are silently left out.
        /// </summary>
        public Dictionary<int, int> Get(List<int> chIDs, long timeStamp)
        {
            Dictionary<int, int> val = new Dictionary<int, int>();

            lock (buffer)
            {
                if (timeStamp < From)
                    return val;
                if (timeStamp >= To)
                    return val;
                if (tick == 0)
                    return val;

                int offset = (int)((timeStamp - From) / tick);
                foreach (int chID in buffer.Keys)
                {
                    if (!chIDs.Contains(chID))
                        continue;
                    val.Add(chID, buffer[chID][offset]);
                }
            }
            return val;
        }

        /// <summary>
        /// Combines the cached per-channel minimums; with no channels, or no samples written, the
        /// result is int.MaxValue.
        /// </summary>
        public int Min()
        {
            int min = int.MaxValue;
            foreach (int chID in buffer.Keys)
            {
                if (min > this.min[chID])
                    min = this.min[chID];
            }
            return min;
        }

        public int Max()
        {
            int max = int.MinValue;
            foreach (int chID in buffer.Keys)
            {
                if (max < this.max[chID])
                    max = this.max[chID];
            }
            return max;
        }

        /// <summary>
        /// Reads the cached value directly, so an unknown channel throws KeyNotFoundException from
        /// the dictionary indexer.
        /// </summary>
        public int Min(int chID)
        {
            return this.min[chID];
        }

        public int Max(int chID)
        {
            return this.max[chID];
        }

        /// <summary>
        /// Scans the slots inclusively from from's slot through to's slot, capped at the last slot:
        /// From 1000, tick 10, range 1000 to 2000 gives offsets 0 to min(100, 99) = 99.
        /// </summary>
        public int Min(int chID, long from, long to)
        {
            lock(buffer)
            { 
                if (!buffer.ContainsKey(chID))
                {
                    return 0;
                }

                // A range reaching outside the window yields 0, which callers cannot tell apart
                // from a real sample of 0.
                if (from < From || to > To)
                    return 0;

                int offsetFrom = (int)((from - From) / tick);
                int offsetTo = System.Math.Min(offsetFrom + (int)((to - from) / tick), buffer[chID].Length - 1);

                int min = int.MaxValue;
                for (int i = offsetFrom; i <= offsetTo; i++)
                {
                    if (min > buffer[chID][i])
                        min = buffer[chID][i];
                }

                return min;
            }
        }

        public int Max(int chID, long from, long to)
        {
            lock (buffer)
            { 
                if (!buffer.ContainsKey(chID))
                {
                    return 0;
                }

                if (from < From || to > To)
                    return 0;

                int offsetFrom = (int)((from - From) / tick);
                int offsetTo = System.Math.Min(offsetFrom + (int)((to - from) / tick), buffer[chID].Length - 1);

                int max = int.MinValue;
                for (int i = offsetFrom; i <= offsetTo; i++)
                {
                    if (max < buffer[chID][i])
                        max = buffer[chID][i];
                }

                return max;
            }
        }

        /// <summary>
        /// Each channel's result comes from the range overload, so an out-of-window range makes
        /// every channel return 0 and the combined minimum is 0.
        /// </summary>
        public int Min(long from, long to)
        {
            int offsetFrom = (int)((from - From) / tick);
            int offsetTo = offsetFrom + (int)((to - from) / tick);

            int min = int.MaxValue;
            foreach (int chID in buffer.Keys)
            {
                int tMin = Min(chID, from, to);
                if (min > tMin)
                    min = tMin;
            }

            return min;
        }

        /// <summary>
        /// Same combination as Min over a range, keeping the largest per-channel result instead.
        /// </summary>
        public int Max(long from, long to)
        {
            int offsetFrom = (int)((from - From) / tick);
            int offsetTo = offsetFrom + (int)((to - from) / tick);

            int max = int.MinValue;
            foreach (int chID in buffer.Keys)
            {
                int tMax = Max(chID, from, to);
                if (max < tMax)
                    max = tMax;
            }

            return max;
        }

        /// <summary>
        /// Channel ID to sample array; this dictionary is also the lock object for the whole class.
        /// </summary>
        private Dictionary<int, int[]> buffer = new Dictionary<int, int[]>();
        private long tick;
        /// <summary>
        /// Per-channel flag set once the final slot has been written, read by AddData to decide on
        /// the whole-buffer event.
        /// </summary>
        private Dictionary<int, bool> updated = new Dictionary<int, bool>();
        private Dictionary<int, int> min = new Dictionary<int, int>();
        private Dictionary<int, int> max = new Dictionary<int, int>();
    }
}
