/*
 * Turns buffered channel samples into a sequence of maps on a background thread. StartMovie
 * launches a worker running DoCreateMovie, which walks time from the recorder property's From
 * towards To in SampleInterval steps. At each step it scales the samples by ConversionFactor and
 * passes them with ShowChIDs to the map creator. StopMovie and PauseMovie only set volatile flags
 * that the worker polls once per step. Subscribers to EvtState are told when the run starts and
 * when it ends, on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IxvoVex;
using CaldaNor;
using Branelor.CardioFileIO.Movie;

namespace Branelor.CardioFileIO.Movie
{
    public class MovieCreator
    {
        #region enum enTask

        public enum enTask
        {
            CreateMovie,
        }

        #endregion

        #region enum enTaskState

        public enum enTaskState
        {
            Running,
            Finished,
        }

        #endregion

        #region class StateEventArgs

        public class StateEventArgs : EventArgs
        {
            #region Properties

            public enTask Task { get; private set; }
            public enTaskState TaskState { get; private set; }

            #endregion

            #region Methods

            public StateEventArgs(enTask task, enTaskState taskState)
            {
                Task = task;
                TaskState = taskState;
            }

            #endregion
        }

        #endregion

        #region Delegates

        public delegate void StateEventHandler(Object sender, StateEventArgs e);
        #endregion

        #region Members

        CaldaNor.Buffer _buffer;
        PropertyMovieRecorder _propMovieRecorder;
        MapCreator _mapCreator;
        private Thread _thread;
        private volatile bool _break;
        private volatile bool _pause;

        private event StateEventHandler _evtState;

        #endregion

        #region Properties

        /// <summary>
        /// Subscription is lock-free: both accessors build the new delegate list from a snapshot
        /// and swap it in only if _evtState still holds that snapshot; otherwise the loop retries
        /// with the value another thread installed.
        /// </summary>
        public event StateEventHandler EvtState
        {
            add
            {
                StateEventHandler handler = _evtState;
                StateEventHandler prevHandler;
                StateEventHandler newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (StateEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<StateEventHandler>(ref _evtState, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                StateEventHandler handler = _evtState;
                StateEventHandler prevHandler;
                StateEventHandler newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (StateEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<StateEventHandler>(ref _evtState, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        /// <summary>
        /// ConversionFactor, ShowChIDs and ProcessDataChIDs are not set by the constructor, and the
        /// worker reads them afresh on every step, so they are assigned before StartMovie.
        /// </summary>
        public long ConversionFactor
        {
            get { return _conversionFactor; }
            set { _conversionFactor = value; }
        }
        public List<int> ShowChIDs
        {
            get { return _showChIDs; }
            set { _showChIDs = value; }
        }
        public List<int> ProcessDataChIDs
        {
            get { return _processDataChIDs; }
            set { _processDataChIDs = value; }
        }
        #endregion
        #region fields
        long _conversionFactor;
        List<int> _showChIDs;
        List<int> _processDataChIDs;
        #endregion

        #region  Methods
        public MovieCreator(CaldaNor.Buffer buffer, MapCreator mapCreator, PropertyMovieRecorder property)
        {
            this._buffer = buffer;
            this._mapCreator = mapCreator;

            this._propMovieRecorder = property;
        }

        public void StartMovie()
        {
            _break = false;

            // Each call creates and starts a new worker thread, and StartMovie returns at once.
            _thread = new Thread(DoCreateMovie);
            _thread.Start();
        }

        public void StopMovie()
        {
            // Only raises the flag; the worker leaves the loop at its next check and still reports
            // Finished.
            _break = true;
        }

        public void PauseMovie(bool pause)
        {
            _pause = pause;
        }

        private void DoCreateMovie()
        {
            OnState(enTask.CreateMovie, enTaskState.Running);

            long from = _propMovieRecorder.From;
            long to = _propMovieRecorder.To;
            long step = _propMovieRecorder.SampleInterval;

            _mapCreator.Update();

            // With From 0, To 1000 and SampleInterval 250, maps are made for t = 0, 250, 500 and
            // 750; t only grows by step, so the loop ends when t reaches To or _break is set.
            for (long t = from; t < to; )
            {
                if (_break)
                    break;

                // While paused, t does not advance and the flag is polled every 100 ms; _break is
                // tested first, so stopping also works during a pause.
                if (_pause)
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }

                Dictionary<int, int> data = this._buffer.Get(this.ProcessDataChIDs, t);

                Dictionary<int, long> dataShowPropLayout = new Dictionary<int, long>();
                Dictionary<int, long> dataShowMap = new Dictionary<int, long>();

                foreach (var item in data)
                    dataShowPropLayout.Add(item.Key, item.Value * this.ConversionFactor);

                // dataShowMap is passed in as a new empty dictionary on every step.
                this._mapCreator.Create(t, this.ShowChIDs, dataShowPropLayout, dataShowMap);

                t = t + step;
            }

            // Reached both after a full run and after StopMovie.
            OnState(enTask.CreateMovie, enTaskState.Finished);
        }

        private void OnState(enTask task, enTaskState taskState)
        {
            // Copying the delegate to a local first keeps a concurrent unsubscribe between the
            // null test and the call from leaving a null to invoke.
            StateEventHandler handler = _evtState;
            if (handler != null)
                handler(this, new StateEventArgs(task, taskState));
        }
        #endregion
    }
}
