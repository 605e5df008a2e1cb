/*
 * Steps through a time range on a worker thread and turns each sample into a map frame. StartMovie
 * launches Run, which reads From, To and SampleInterval from the MovieProperty once and refreshes
 * the MapCreator. For each time step it fetches values for ProcessDataChIDs from the buffer,
 * scales them by ConversionFactor and hands them to MapCreator.Create. PauseMovie and StopMovie
 * only flip volatile flags that the loop polls. EvtState reports Running when a run begins and
 * Finished when it ends.
 */
namespace IxvoVex
{
    using CaldaNor;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public class MovieCreator
    {
        private CaldaNor.Buffer buffer;
        private MovieProperty property;
        private MapCreator mapCreator;
        private Thread thread;
        /// <summary>
        /// Volatile so that a flag written on the calling thread is seen by the worker loop without
        /// locking.
        /// </summary>
        private volatile bool stopRequested;
        private volatile bool paused;
        private StateEventHandler stateHandler;

        /// <summary>
        /// The accessors update the delegate without a lock. Each builds the combined or reduced
        /// delegate and swaps it in with CompareExchange, retrying if another thread changed
        /// stateHandler between the read and the swap.
        /// </summary>
        public event StateEventHandler EvtState
        {
            add
            {
                StateEventHandler handler;
                StateEventHandler current = this.stateHandler;
                do
                {
                    handler = current;
                    StateEventHandler combined = (StateEventHandler) Delegate.Combine(handler, value);
                    current = Interlocked.CompareExchange<StateEventHandler>(ref this.stateHandler, combined, handler);
                }
                while (current != handler);
            }
            remove
            {
                StateEventHandler handler;
                StateEventHandler current = this.stateHandler;
                do
                {
                    handler = current;
                    StateEventHandler removed = (StateEventHandler) Delegate.Remove(handler, value);
                    current = Interlocked.CompareExchange<StateEventHandler>(ref this.stateHandler, removed, handler);
                }
                while (current != handler);
            }
        }

        public MovieCreator(CaldaNor.Buffer buffer, MapCreator mapCreator, MovieProperty property)
        {
            this.buffer = buffer;
            this.mapCreator = mapCreator;
            this.property = property;
        }

        public void PauseMovie(bool pause)
        {
            this.paused = pause;
        }

        /// <summary>
        /// From, To and SampleInterval are copied on entry, so editing the property during a run
        /// doesn't move the range, while the channel lists and ConversionFactor are read again on
        /// every step. Frames are made at From, From+interval and onward while below To: From 0, To
        /// 1000 and interval 250 give times 0, 250, 500 and 750. SampleInterval must be positive
        /// for the loop to reach To; otherwise only StopMovie ends it.
        /// </summary>
        private void Run()
        {
            this.OnState(MovieCreator.enTask.CreateMovie, MovieCreator.enTaskState.Running);
            long from = this.property.From;
            long to = this.property.To;
            long sampleInterval = this.property.SampleInterval;
            this.mapCreator.Update();
            long time = from;
            while (time < to)
            {
                // A stop ends the loop early but still falls through to the Finished event.
                if (this.stopRequested)
                {
                    break;
                }
                // While paused, time doesn't advance, so resuming continues at the same sample;
                // the sleep keeps the wait from spinning.
                if (this.paused)
                {
                    Thread.Sleep(100);
                    continue;
                }
                Dictionary<int, int> dictionary = this.buffer.Get(this.ProcessDataChIDs, time);
                Dictionary<int, long> scanData = new Dictionary<int, long>();
                Dictionary<int, long> startPoint = new Dictionary<int, long>();
                foreach (KeyValuePair<int, int> pair in dictionary)
                {
                    // The int sample is widened to long before the multiply, so 7 with
                    // ConversionFactor 1000 gives 7000. Keys come from a dictionary, so Add never
                    // sees a duplicate.
                    scanData.Add(pair.Key, pair.Value * this.ConversionFactor);
                }
                this.mapCreator.Create(time, this.ShowChIDs, scanData, startPoint);
                time += sampleInterval;
            }
            this.OnState(MovieCreator.enTask.CreateMovie, MovieCreator.enTaskState.Finished);
        }

        private void OnState(MovieCreator.enTask task, MovieCreator.enTaskState taskState)
        {
            // Copying to a local means a concurrent unsubscribe can't make the field null between
            // the check and the call.
            StateEventHandler handler = this.stateHandler;
            if (handler != null)
            {
                handler(this, new MovieCreator.StateEventArgs(task, taskState));
            }
        }

        public void StartMovie()
        {
            // Cleared first so that a movie stopped earlier can be started again.
            this.stopRequested = false;
            this.thread = new Thread(new ThreadStart(this.Run));
            this.thread.Start();
        }

        public void StopMovie()
        {
            this.stopRequested = true;
        }

        public long ConversionFactor { get; set; }

        public List<int> ProcessDataChIDs { get; set; }

        public List<int> ShowChIDs { get; set; }

        public class StateEventArgs : EventArgs
        {
            private MovieCreator.enTask task;
            private MovieCreator.enTaskState taskState;

            public StateEventArgs(MovieCreator.enTask task, MovieCreator.enTaskState taskState)
            {
                this.Task = task;
                this.TaskState = taskState;
            }

            public MovieCreator.enTask Task
            {
                get => 
                    this.task;
                private set
                {
                    this.task = value;
                }
            }

            public MovieCreator.enTaskState TaskState
            {
                get => 
                    this.taskState;
                private set
                {
                    this.taskState = value;
                }
            }
        }

        public delegate void StateEventHandler(object sender, MovieCreator.StateEventArgs e);

        public enum enTask
        {
            CreateMovie
        }

        public enum enTaskState
        {
            Running,
            Finished
        }
    }
}
