/*
 * Turns the per-channel latencies of one event into a propagation path between channel positions.
 * Channel coordinates are registered first with AddChannel. Data then builds a PropagationPath
 * either automatically, from the earliest to the latest channel, or along the channel list in
 * PathChIDs, and raises EvtPath with every path it returns. Per-error flags in _errors start out
 * true and are set back to true by Reset, while SendEvtError switches a single flag. Both builders
 * look channel positions up in _channels, so any channel they use must have been added, or the
 * lookup throws KeyNotFoundException.
 */
using Branelor.MathTools;
using System;
using System.Collections.Generic;

namespace Branelor.CardioTools
{
    public class PathAnalyzer
    {
        #region types

        public enum enError
        {
            TimeStampOrder
        }

        #endregion types
        #region members

        /// <summary>
        /// Maps channel ID to position; Value holds -1 for no latency, and Reset writes -1 back.
        /// </summary>
        Dictionary<int, DataXY> _channels = new Dictionary<int, DataXY>();

        /// <summary>
        /// Holds one flag per enError value, filled in the constructor so that indexing by any
        /// value finds an entry.
        /// </summary>
        Dictionary<enError, bool> _errors = new Dictionary<enError, bool>();

        #endregion members
        #region properties

        public enPropagationPath PropagationPath { get; set; }

        public List<int> PathChIDs { get; set; }

        public enPropagationMultipleHitHandling MultipleHitHandling { get; set; }

        public bool IncludeInterpolatedLatenciesInManualPath { get; set; }

        #endregion properties
        #region construction and initialization

        public PathAnalyzer()
        {
            // Every enum value gets an entry before Reset runs, because Reset and SendEvtError
            // index the dictionary directly.
            foreach(enError error in (enError[])Enum.GetValues(typeof(enError)))
            {
                _errors.Add(error, true);
            }

            PathChIDs = new List<int>();

            // At this point _channels is empty, so Reset only sets the error flags.
            Reset();
        }

        /// <summary>
        /// Keeps the channel positions but puts every channel's Value back to -1 and turns all
        /// error flags on again.
        /// </summary>
        public void Reset()
        {
            foreach (var channel in _channels)
            {
                channel.Value.Value = -1;
            }
            
            //set all errors to be shown again
            foreach (enError error in (enError[])Enum.GetValues(typeof(enError)))
            {
                _errors[error] = true;
            }
        }
        /// <summary>
        /// Sets whether the given error kind is flagged; Reset turns every flag back on.
        /// </summary>
        public void SendEvtError(enError error, bool send)
        {
            _errors[error] = send;
        }

        public void ClearChannels()
        {
            _channels.Clear();
        }
        
        /// <summary>
        /// Dictionary.Add throws on a chID that is already present, so call ClearChannels before
        /// registering a layout again.
        /// </summary>
        public void AddChannel(int chID, int x, int y)
        {
            DataXY data = new DataXY()
            {
                ChID = chID,
                X = x,
                Y = y,
                Value = -1
            };

            _channels.Add(chID, data);
        }

        #endregion construction and initialization
        #region methods


        /// <summary>
        /// Carries an error kind, a message and whether the error is fatal to EvtError handlers.
        /// </summary>
        public class ErrorEventArgs : EventArgs
        {
            public enError Error { get; private set; }

            public string Message { get; private set; }
            
            public bool Fatal { get; private set; }

            public ErrorEventArgs(enError error, bool fatal, string message)
            {
                Error = error;
                Fatal = fatal;
                Message = message;
            }
        }

        /// <summary>
        /// Hands the built path to EvtPath handlers.
        /// </summary>
        public class PathEventArgs : EventArgs
        {
            PropagationPath _path;

            public PropagationPath Path
            {
                get { return _path; }
            }

            public PathEventArgs(PropagationPath path)
            {
                _path = path;
            }
        }

        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

        public event ErrorEventHandler EvtError;

        public delegate void PathEventHandler(object sender, PathEventArgs e);

        public event PathEventHandler EvtPath;

        /// <summary>
        /// Returns null when there are fewer than two latencies or when the chosen builder finds no
        /// path; otherwise it raises EvtPath before returning. For a PropagationPath mode other
        /// than the two handled cases, the empty path created here is raised and returned.
        /// </summary>
        public PropagationPath Data(NaPeak2D naPeak2D)
        {
            PropagationPath path = new PropagationPath();
            
            //### less than 2 latencies
            if (naPeak2D.Latencies.Count < 2)
            {
                return null;
            }
            else
            {
                switch (PropagationPath)
                {
                   case enPropagationPath.ManualPath:
                        path = Manual(naPeak2D);
                        break;
                    case enPropagationPath.AutomaticShortest:
                        path = Automatic(naPeak2D);
                        break;
                }
            }

            //### not enough channels in path yet
            if (path == null)
            {
                return null;
            }
            else
            {
                // The null-conditional call raises nothing when no handler is attached.
                EvtPath?.Invoke(this, new PathEventArgs(path));
            }

            return path;
           
        }
        /// <summary>
        /// Connects the channel with the smallest latency to the one with the largest. Example:
        /// latencies {1: 0, 2: 50, 3: 120, 4: 120} give the minimum 0 on channel 1 and the maximum
        /// 120 on channels 3 and 4. ShortestDistance then picks whichever of 3 or 4 lies closer to
        /// channel 1, and the complete latency is 120 - 0 = 120.
        /// </summary>
        private PropagationPath Automatic(NaPeak2D naPeak2D)
        {
            var path = new PropagationPath();

            long minimum = Int64.MaxValue;
            long maximum = Int64.MinValue;

            foreach (var latency in naPeak2D.Latencies) //get min and max latency
            {
                if (latency.Value < minimum)
                {
                    minimum = latency.Value;
                }

                if (latency.Value > maximum)
                {
                    maximum = latency.Value;
                }
            }

            // When all latencies are equal there is no direction of travel, so no path is built.
            if (minimum == maximum)
            {
                return null;
            }

            // These are lists rather than single channels because several channels can share the
            // extreme latency.
            List<DataXY> minChannel = new List<DataXY>();
            List<DataXY> maxChannel = new List<DataXY>();

            foreach (var latency in naPeak2D.Latencies)
            {

                if (minimum == latency.Value) //channel with shortest (min) latency found
                {
                    // The position comes from the registered channel; a latency for an
                    // unregistered channel throws here.
                    DataXY data = new DataXY()
                    {
                        ChID = latency.Key,
                        X = _channels[latency.Key].X,
                        Y = _channels[latency.Key].Y,
                        Value = latency.Value
                    };

                    minChannel.Add(data);
                }

                if (maximum == latency.Value) //channel with longest (max) latency found
                {
                    DataXY data = new DataXY()
                    {
                        ChID = latency.Key,
                        X = _channels[latency.Key].X,
                        Y = _channels[latency.Key].Y,
                        Value = latency.Value
                    };

                    maxChannel.Add(data);
                }
            }

            int fromChID = -1;
            int toChID = -1;
            double distance = 0;

            // LowermostChannelID takes the first tied channel in the enumeration order of
            // Latencies, while the other two modes search all min/max pairs. For any other mode
            // the IDs stay -1 and the distance stays 0.
            switch (MultipleHitHandling)
            {
                case enPropagationMultipleHitHandling.LowermostChannelID:
                    fromChID = minChannel[0].ChID;
                    toChID = maxChannel[0].ChID;
                    distance = TBUtil.Distance(minChannel[0].X, minChannel[0].Y, maxChannel[0].X, maxChannel[0].Y);
                    break;
                case enPropagationMultipleHitHandling.ShortestDistance:
                    GetShortestDistance(minChannel, maxChannel, out distance, out fromChID, out toChID);
                    break;
                case enPropagationMultipleHitHandling.LongestDistance:
                    GetLongestDistance(minChannel, maxChannel, out distance, out fromChID, out toChID);
                    break;
            }

            path.ClusterID = naPeak2D.ClusterID;
            path.PaceMakerID = naPeak2D.PaceMakerID;
            path.TimeStamp = naPeak2D.TimeStamp;
            path.Complete.FromChID = fromChID;
            path.Complete.ToChID = toChID;
            // Every entry in each list shares the same latency, so index 0 gives the span.
            path.Complete.Latency = maxChannel[0].Value - minChannel[0].Value;
            // The cast truncates the distance toward zero.
            path.Complete.Distance = (int)distance;

            return path;
        }

        /// <summary>
        /// Walks PathChIDs in order, linking each channel that has a latency to the next listed
        /// channel that also has one. Example: the list [5, 7, 9] with no latency on 7 gives one
        /// section 5→9, since 7 is skipped as a start and 9 is the last entry; with all three
        /// present it gives 5→7 and 7→9.
        /// </summary>
        private PropagationPath Manual(NaPeak2D naPeak2D)
        {
            var path = new PropagationPath();
            int nChPath = PathChIDs.Count;
            int nPath = 2;

            // if not enough path channel cannot build path
            if (nChPath < nPath)
            {
                return null;
            }
            path.ClusterID = naPeak2D.ClusterID;
            path.PaceMakerID = naPeak2D.PaceMakerID;
            path.TimeStamp = naPeak2D.TimeStamp;

            // The last listed channel can only be an end, so the outer loop stops one short.
            for (int iChPath1 = 0; iChPath1 < PathChIDs.Count - 1; iChPath1++)
            {

                bool bExistLatencyFrom = naPeak2D.Latencies.ContainsKey(PathChIDs[iChPath1]);
                // Interpolated latencies count only when IncludeInterpolatedLatenciesInManualPath
                // is set; a measured latency is preferred over an interpolated one for the same
                // channel.
                bool bExistInterpolatedLatencyFrom = IncludeInterpolatedLatenciesInManualPath && naPeak2D.InterpolatedLatencies.ContainsKey(PathChIDs[iChPath1]);
                if (bExistLatencyFrom ||
                    bExistInterpolatedLatencyFrom)
                {
                    for (int iChPath2 = iChPath1 + 1; iChPath2 < PathChIDs.Count; iChPath2++)
                    {
                        bool bExistLatencyTo = naPeak2D.Latencies.ContainsKey(PathChIDs[iChPath2]);
                        bool bExistInterpolatedLatencyTo = IncludeInterpolatedLatenciesInManualPath && naPeak2D.InterpolatedLatencies.ContainsKey(PathChIDs[iChPath2]);
                        if (bExistLatencyTo ||
                            bExistInterpolatedLatencyTo)
                        {
                            long latencyFrom = 0;
                            if (bExistLatencyFrom)
                            {
                                latencyFrom = naPeak2D.Latencies[PathChIDs[iChPath1]];
                            }
                            else if(bExistInterpolatedLatencyFrom)
                            {
                                latencyFrom = naPeak2D.InterpolatedLatencies[PathChIDs[iChPath1]];
                            }

                            long latencyTo = 0;
                            if (bExistLatencyTo)
                            {
                                latencyTo = naPeak2D.Latencies[PathChIDs[iChPath2]];
                            }
                            else if(bExistInterpolatedLatencyTo)
                            {
                                latencyTo = naPeak2D.InterpolatedLatencies[PathChIDs[iChPath2]];
                            }

                            PropagationPath.Section section = new PropagationPath.Section();
                            section.FromChID = PathChIDs[iChPath1];
                            section.ToChID = PathChIDs[iChPath2];
                            section.Distance = (int)TBUtil.Distance(_channels[section.ToChID].X, _channels[section.ToChID].Y,
                                                                   _channels[section.FromChID].X, _channels[section.FromChID].Y);
                            // The absolute difference keeps the section latency non-negative
                            // whichever end fired first.
                            section.Latency = Math.Abs(latencyTo - latencyFrom);

                            path.Sections.Add(section);

                            // if only one section set complete to this section,
                            // otherwise add current to actual complete section 
                            if (path.Sections.Count == 1)
                            {
                                path.Complete.Latency = section.Latency;
                                path.Complete.Distance = section.Distance;
                            }
                            else
                            {
                                path.Complete.Latency += section.Latency;
                                path.Complete.Distance += section.Distance;
                            }
                            // Stops after the first reachable end, so each start channel yields at
                            // most one section.
                            break;
                        }
                    }
                }
            }

            // if not any section of overall path found return null
            if (path.Sections.Count == 0)
            {
                // No listed pair had latencies on both ends.
                return null;
            }
            else
            {
                // set complete start channel to channel of first section start
                path.Complete.FromChID = path.Sections[0].FromChID;
                // set complete end channel to channel of last section end
                path.Complete.ToChID = path.Sections[path.Sections.Count-1].ToChID;
            }

            return path;
        }

        /// <summary>
        /// Tries every pair across the two lists, and the strict &lt; keeps the first pair found on
        /// a tie. If either list is empty, the distance stays Double.MaxValue and both IDs stay -1.
        /// </summary>
        private void GetShortestDistance(List<DataXY> list1, List<DataXY> list2,
            out double shortestDistance, out int onList1chID, out int onList2chID)
        {
            double min = Double.MaxValue;
            shortestDistance = min;
            onList1chID = -1;
            onList2chID = -1;

            foreach (DataXY datalist1 in list1)
            {
                foreach (DataXY datalist2 in list2)
                {
                    double distance = TBUtil.Distance(datalist1.X, datalist1.Y, datalist2.X, datalist2.Y);
                    if(distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        onList1chID = datalist1.ChID;
                        onList2chID = datalist2.ChID;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors GetShortestDistance with &gt;, so the first pair with the greatest distance
        /// wins; empty input leaves double.MinValue and both IDs at -1.
        /// </summary>
        private void GetLongestDistance(List<DataXY> list1, List<DataXY> list2,
            out double longestDistance, out int onList1chID, out int onList2chID)
        {
            double max = double.MinValue;
            longestDistance = max;
            onList1chID = -1;
            onList2chID = -1;

            foreach (DataXY datalist1 in list1)
            {
                foreach (DataXY datalist2 in list2)
                {
                    double distance = TBUtil.Distance(datalist1.X, datalist1.Y, datalist2.X, datalist2.Y);
                    if (distance > longestDistance)
                    {
                        longestDistance = distance;
                        onList1chID = datalist1.ChID;
                        onList2chID = datalist2.ChID;
                    }
                }
            }
        }

        #endregion methods 
    }
}
