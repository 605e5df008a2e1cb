/*
 * Wraps an AVI Recorder so callers can open a file, push bitmaps and close it, while subscribers
 * hear when recording starts and stops. On tracks whether a file is open. Open and Close act only
 * from the matching state, so repeated calls are ignored, and each real transition raises EvtState
 * with Running or Finished. Frame size, frame rate and pixel format are stored on the Recorder
 * itself. Compression is turned into the recorder's WriteCompressed flag at Open time.
 */
namespace IxvoVex
{
    using IxvoVex.AVI;
    using System;
    using System.Drawing.Imaging;
    using System.Threading;

    public class MovieRecorder
    {
        private enMovieType movieType;
        private enMovieCompression compression;
        /// <summary>
        /// Created once and reused across every Open and Close cycle, so frame settings carry over
        /// from one recording to the next.
        /// </summary>
        private Recorder recorder = new Recorder();
        private StateEventHandler stateHandler;
        private bool on;

        /// <summary>
        /// The accessors update the delegate without a lock: CompareExchange stores the new
        /// delegate only if stateHandler hasn't changed since it was read, otherwise the loop
        /// retries.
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

        public MovieRecorder()
        {
            this.On = false;
        }

        /// <summary>
        /// No On check is made here; the bitmap goes straight to the recorder.
        /// </summary>
        public void AddFrame(System.Drawing.Bitmap bm)
        {
            this.recorder.AddFrame(bm);
        }

        public void Close()
        {
            if (this.On)
            {
                // Cleared before the recorder is closed, so an exception from recorder.Close still
                // leaves On false, and no Finished event is raised.
                this.On = false;
                this.recorder.Close();
                this.OnState(enTask.Recording, enTaskState.Finished);
            }
        }

        public void Open(string fileName)
        {
            if (!this.On)
            {
                // Compression is read only here, so changing it while a file is open affects the
                // next Open. A value other than On or Off leaves WriteCompressed as an earlier
                // Open set it.
                enMovieCompression compression = this.compression;
                if (compression == enMovieCompression.On)
                {
                    this.recorder.WriteCompressed = true;
                }
                else if (compression == enMovieCompression.Off)
                {
                    this.recorder.WriteCompressed = false;
                }
                // If this throws, On stays false and no Running event is raised, so a later Open
                // can try again.
                this.recorder.Open(fileName);
                this.On = true;
                this.OnState(enTask.Recording, enTaskState.Running);
            }
        }

        private void OnState(enTask task, enTaskState taskState)
        {
            if (this.stateHandler != null)
            {
                this.stateHandler(this, new StateEventArgs(task, taskState));
            }
        }

        public bool On
        {
            get => 
                this.on;
            private set
            {
                this.on = value;
            }
        }

        public enMovieType MovieType
        {
            get => 
                this.movieType;
            set
            {
                this.movieType = value;
            }
        }

        /// <summary>
        /// This and the next two properties forward to the recorder's own settings and keep no
        /// local copy.
        /// </summary>
        public double FrameRate
        {
            get => 
                this.recorder.FrameRate;
            set
            {
                this.recorder.FrameRate = value;
            }
        }

        public int FrameWidth
        {
            get => 
                this.recorder.FrameWidth;
            set
            {
                this.recorder.FrameWidth = value;
            }
        }

        public int FrameHeight
        {
            get => 
                this.recorder.FrameHeight;
            set
            {
                this.recorder.FrameHeight = value;
            }
        }

        public System.Drawing.Imaging.PixelFormat PixelFormat
        {
            get => 
                this.recorder.PixelFormat;
            set
            {
                this.recorder.PixelFormat = value;
            }
        }

        public enMovieCompression Compression
        {
            get => 
                this.compression;
            set
            {
                this.compression = value;
            }
        }

        public class StateEventArgs : EventArgs
        {
            private MovieRecorder.enTask task;
            private MovieRecorder.enTaskState taskState;

            public StateEventArgs(MovieRecorder.enTask task, MovieRecorder.enTaskState taskState)
            {
                this.Task = task;
                this.TaskState = taskState;
            }

            public MovieRecorder.enTask Task
            {
                get => 
                    this.task;
                private set
                {
                    this.task = value;
                }
            }

            public MovieRecorder.enTaskState TaskState
            {
                get => 
                    this.taskState;
                private set
                {
                    this.taskState = value;
                }
            }
        }

        public delegate void StateEventHandler(object sender, MovieRecorder.StateEventArgs e);

        public enum enTask
        {
            Recording
        }

        public enum enTaskState
        {
            Running,
            Finished
        }
    }
}
