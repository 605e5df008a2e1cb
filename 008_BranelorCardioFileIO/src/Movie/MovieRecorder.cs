using System;
using System.Drawing;
using CydeVo;

namespace Branelor.CardioFileIO.Movie
{
    /// <summary>
    /// Class to record a movie from a sequence of images,
    /// and (if wanted) add a color legend to the side of the images.
    /// </summary>
    public class MovieRecorder
    {
        #region Enums
        public enum enTask
        {
            Recording
        }

        public enum enTaskState
        {
            Running,
            Finished
        }
        #endregion

        #region Public Classes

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

        #region Fields

        private const int LEGEND_WIDTH = 100;

        private readonly PropertyMovieRecorder _props;

        private VideoCreator _videoCreator;
        private Bitmap _videoFrame;
        private bool _hasLegend;
        private bool _isRecording; // true when a movie is recorded, otherwise false

        private event EventHandler<StateEventArgs> _evtState;

        #endregion

        #region Properties

        public bool IsRecording
        {
            get { return _isRecording; }
            set { _isRecording = value; }
        }

        public event EventHandler<StateEventArgs> EvtState
        {
            add
            {
                EventHandler<StateEventArgs> handler = _evtState;
                EventHandler<StateEventArgs> prevHandler;
                EventHandler<StateEventArgs> newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (EventHandler<StateEventArgs>)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<StateEventArgs>>(ref _evtState, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                EventHandler<StateEventArgs> handler = _evtState;
                EventHandler<StateEventArgs> prevHandler;
                EventHandler<StateEventArgs> newHandler;

                do
                {
                    prevHandler = handler;
                    newHandler = (EventHandler<StateEventArgs>)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<StateEventArgs>>(ref _evtState, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        #endregion

        #region Public Methods

        public MovieRecorder(PropertyMovieRecorder prop)
        {
            _props = prop;
            _videoCreator = new VideoCreator(false);
        }

        ///<summary>
        /// Start the movie recording
        ///</summary>
        ///<param name="fileName">File name of the movie file.</param>
        ///<param name="width">Width of an image of the input movie in pixels.</param>
        ///<param name="height">Height of an image of the input movie in pixels.</param>
        ///<param name="addLegend">If true: a color legend is added to the side of the movie</param>
        public void Start(string fileName, int width, int height, bool addLegend)
        {
            _hasLegend = addLegend;

            if (_hasLegend)
                AddVideoCreatorSettings((width + LEGEND_WIDTH), height); // set movie size    
            else
                AddVideoCreatorSettings(width, height); // set movie size    

            _videoCreator.Initialize(fileName);

            IsRecording = true;

            _evtState?.Invoke(this, (new StateEventArgs(enTask.Recording, enTaskState.Running)));

            _videoCreator.Start();
        }

        /// <summary>
        /// add settings to video creator
        /// </summary>
        /// <param name="frameWidth"></param>
        /// <param name="frameHeight"></param>
        private void AddVideoCreatorSettings(int frameWidth, int frameHeight)
        {
            _videoCreator.Settings.Codec = VideoCreatorSettings.enCodec.MotionJpeg;

            _videoCreator.Settings.Format = VideoCreatorSettings.enFormat.Auto;
            _videoCreator.Settings.InputFrameRate = _props.FrameRate;
            _videoCreator.Settings.OutputFrameRate = _props.FrameRate;
            _videoCreator.Settings.OutputSize = new Size(frameWidth, frameHeight);

            _videoFrame?.Dispose();
            _videoFrame = new Bitmap(frameWidth, frameHeight);
        }

        /// <summary>
        /// Add a bitmap contain a color legend.
        /// </summary>
        /// <param name="bm">Bitmap which should be added to the movie.
        /// The bitmap with be scaled to the height of the movie,
        /// its width should be LEGEND_WIDTH (100) pixels.</param>
        public void AddLegend(Bitmap bm)
        {
            if (!_hasLegend)
                return;

            using (Graphics grf = Graphics.FromImage(_videoFrame))
            {
                int width = Math.Min(LEGEND_WIDTH, bm.Width);
                grf.DrawImage(bm, new Rectangle((_videoFrame.Width - width), 0, width, _videoFrame.Height));
            }

            this.Add(_videoFrame);
        }

        public void AddMap(Bitmap bm)
        {
            if (_hasLegend)
            {
                this.AddEmptyLegendRectangle();

                using (Graphics grf = Graphics.FromImage(_videoFrame))
                {
                    grf.DrawImage(bm, new Rectangle(0, 0, (_videoFrame.Width - LEGEND_WIDTH), _videoFrame.Height));
                }
            }
            else
            {
                this.Add(bm);
            }
        }

        private void Add(Bitmap frame)
        {
            int frameWidth = frame.Width;
            int videoWidth = _videoCreator.Settings.OutputSize.Width;
            if (frame.Height == _videoCreator.Settings.OutputSize.Height && frameWidth == videoWidth)
            {
                _videoCreator.Add(frame);
            }
            else // video sizes should not differ here...
            {
                _videoCreator.Add(frame, _videoCreator.Settings.OutputSize);
            }
        }

        /// <summary>
        /// Add an empty rectangle to the movie, where the color legend of the maps should be placed.
        /// </summary>
        private void AddEmptyLegendRectangle()
        {
            using (Graphics grf = Graphics.FromImage(_videoFrame))
            {
                using (SolidBrush brushBgContol = new SolidBrush(SystemColors.Control))
                {
                    grf.FillRectangle(brushBgContol, 0, 0, _videoFrame.Width, _videoFrame.Height);
                }
            }
        }

        /// <summary>
        /// end the movie recording.
        /// </summary>
        public void Stop()
        {
            var vc = _videoCreator;

            vc.Stop();

            IsRecording = false;

            _evtState?.Invoke(this, (new StateEventArgs(enTask.Recording, enTaskState.Finished)));
        }

        #endregion
    }
}
