/*
 * Turns a series of Bitmaps into a video by writing each frame's raw pixel bytes to a process
 * started from VideoCreator.exe in the application's base directory, using arguments built from
 * Settings. Call Initialize first, which deletes any existing output file, checks the codec and
 * format pair and creates the process; then call Start, then Add or TryAdd once per frame, then
 * Stop. The resize and text overloads build their frame and pass it to Add(Bitmap), which checks
 * it against Settings. In asynchronous mode Add queues a clone, a DataQueue event handler encodes
 * and disposes it, and the queue's end state closes the process.
 */
using Branelor.DataStream;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace CydeVo
{
    public class VideoCreator
    {
        /// <summary>
        /// Thrown by the checks in Initialize and Add; the TryAdd overloads catch it along with any
        /// other exception.
        /// </summary>
        public class VideoCreatorException : Exception
        {
            public VideoCreatorException(string message) : base(message)
            {
            }
        }

        #region Public
        /// <summary>
        /// Read when Initialize builds the process arguments and again on every Add, so changing
        /// OutputSize or PixelFormat after Initialize changes which bitmaps Add accepts but not the
        /// arguments already given to the process.
        /// </summary>
        public VideoCreatorSettings Settings
        {
            get { return mSettings; }
            set { mSettings = value; }
        }
        #endregion

        #region Private
        /// <summary>
        /// Fixed at construction; decides whether Add queues clones or encodes on the caller's
        /// thread, and whether Stop finishes the queue or closes the process.
        /// </summary>
        private readonly bool mAsynchronous;
        /// <summary>
        /// Null until Initialize; every use goes through ?., so frames added before Initialize
        /// reach no process and are dropped without an error.
        /// </summary>
        private FfmpegProcess mRawVideoCreator;
        /// <summary>
        /// Created only in asynchronous mode and only touched behind mAsynchronous checks, so it
        /// stays null otherwise.
        /// </summary>
        private DataQueue<Bitmap> mDataQueue;
        private VideoCreatorSettings mSettings;
        #endregion

        #region .ctor
        public VideoCreator(bool asynchronous = false)
        {
            mAsynchronous = asynchronous;
            Settings = new VideoCreatorSettings();

            if (asynchronous)
            {
                mDataQueue = new DataQueue<Bitmap>();
                mDataQueue.EvtData += MDataQueue_EvtData;
                mDataQueue.EvtState += MDataQueue_EvtState;
            }
        }

        /// <summary>
        /// Closes the process once the queue reports Finished, which Stop requests, or Cancelled;
        /// in asynchronous mode this handler, not Stop, closes it.
        /// </summary>
        private void MDataQueue_EvtState(object sender, DataQueueState data)
        {
            if (data.State == enDataQueueState.Cancelled || data.State == enDataQueueState.Finished)
            {
                mRawVideoCreator?.Close(false);
            }
        }

        /// <summary>
        /// Runs for each queued clone; exceptions are logged, not passed back into the queue, and
        /// the clone is disposed either way because nothing else holds it.
        /// </summary>
        private void MDataQueue_EvtData(object sender, Bitmap data)
        {
            try
            {
                EncodeFrame(data);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                data.Dispose();
            }
        }

        #endregion

        #region Public
        /// <summary>
        /// Must run before Start and Add. The old file at fileName is deleted before the codec and
        /// format check, so a rejected combination still leaves it removed.
        /// </summary>
        public void Initialize(string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            if (!CodecFormatChecker.IsValidCombination(Settings.Codec, Settings.Format))
            {
                throw new VideoCreatorException("Combination of Codec '" + Settings.Codec.ToString() + "' and Format'" + Settings.Format.ToString() + "' is not supported!");
            }

            string ffmpegArgs = FfmpegArgumentBuilder.BuildCommand(Settings, fileName);

            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoCreator.exe");

            if (!File.Exists(exePath))
            {
                throw new VideoCreatorException("VideoCreator.exe not found!");
            }
            mRawVideoCreator = new FfmpegProcess(exePath, ffmpegArgs);
        }

        /// <summary>
        /// The queue is started before the process.
        /// </summary>
        public void Start()
        {
            if (mAsynchronous)
            {
                mDataQueue.Start();
            }
            mRawVideoCreator?.Start();
        }

        /// <summary>
        /// All four TryAdd overloads follow this pattern: any exception from the matching Add, such
        /// as a size or pixel-format mismatch, is printed and returned as false, and the frame is
        /// not encoded.
        /// </summary>
        public bool TryAdd(Bitmap bm)
        {
            try
            {
                Add(bm);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }

        public bool TryAdd(Bitmap bm, Size newSize)
        {
            try
            {
                Add(bm, newSize);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }

        public bool TryAdd(Bitmap bm, string text, Point position)
        {
            try
            {
                Add(bm, text, position);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }

        public bool TryAdd(Bitmap bm, Size newSize, string text, Point position)
        {
            try
            {
                Add(bm, newSize, text, position);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Width, height and pixel format must equal Settings exactly and nothing is converted
        /// here; with 640x480 32bpp ARGB settings, a 640x481 or 24bpp bitmap is rejected.
        /// </summary>
        public void Add(Bitmap bm)
        {
            if (bm.Width != Settings.OutputSize.Width)
            {
                throw new VideoCreatorException("Width of Bitmap '" + Settings.OutputSize.Width.ToString() + "' and Width input '" + bm.Width.ToString() + "' are not equal!");
            }
            if (bm.Height != Settings.OutputSize.Height)
            {
                throw new VideoCreatorException("Height of Bitmap '" + Settings.OutputSize.Height.ToString() + "' and Height input '" + bm.Height.ToString() + "' are not equal!");
            }
            if (bm.PixelFormat != Settings.PixelFormat)
            {
                throw new VideoCreatorException("PixelFormat of Bitmap '" + Settings.PixelFormat.ToString() + "' and PixelFormat input '" + bm.PixelFormat.ToString() + "' are not equal!");
            }

            if (mAsynchronous)
            {
                //clone bm as it will be disposed by main after this method!
                Bitmap item = bm.Clone(new Rectangle(0, 0, bm.Width, bm.Height), bm.PixelFormat);
                mDataQueue.Add(item);
            }
            else
            {
                EncodeFrame(bm);
            }
        }

        /// <summary>
        /// Copies the pixels into a packed array row by row because Stride can include padding past
        /// the visible pixels. At 640 wide and 32 bpp, rowLength is 640*32/8 = 2560 bytes, so a
        /// 480-row frame is 1,228,800 bytes whatever the stride.
        /// </summary>
        private void EncodeFrame(Bitmap bm, int reps = 1)
        {
            BitmapData bitmapData = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, bm.PixelFormat);

            byte[] data = null;

            int rowLength = bm.Width * Image.GetPixelFormatSize(bm.PixelFormat) / 8;
            byte[] bitmapDataByteArray = new byte[rowLength * bm.Height];

            for (int y = 0; y < bm.Height; y++)
            {
                Marshal.Copy(IntPtr.Add(bitmapData.Scan0, y * bitmapData.Stride), bitmapDataByteArray, y * rowLength, rowLength);
            }

            bm.UnlockBits(bitmapData);

            data = bitmapDataByteArray;

            // With reps above 1 the frame bytes are placed back to back reps times in one buffer
            // and written in a single call; reps 3 gives a buffer three frames long.
            if (reps > 1)
            {
                byte[] repsData = new byte[data.Length * reps];
                for (int i = 0; i < reps; i++)
                {
                    Array.Copy(data, 0, repsData, i * data.Length, data.Length);
                }
                mRawVideoCreator?.Write(repsData, 0, repsData.Length);
            }
            else
            {
                mRawVideoCreator?.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// The new bitmap gets Settings.PixelFormat, so the pixel-format check passes, but newSize
        /// must still equal Settings.OutputSize or Add throws. The resized bitmap is disposed when
        /// this returns, which is why the asynchronous path clones it.
        /// </summary>
        public void Add(Bitmap bm, Size newSize)
        {
            if (newSize.Width <= 0 || newSize.Height <= 0)
            {
                throw new VideoCreatorException("Resize Width and height must both be greater than zero!");
            }

            using (Bitmap resizedBitmap = new Bitmap(newSize.Width, newSize.Height, Settings.PixelFormat))
            {
                using (Graphics graphics = Graphics.FromImage(resizedBitmap))
                {
                    graphics.InterpolationMode = Settings.InterpolationMode;
                    graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    graphics.DrawImage(bm, new Rectangle(0, 0, resizedBitmap.Width, resizedBitmap.Height));
                }

                Add(resizedBitmap);
            }
        }

        /// <summary>
        /// Draws the text straight onto the caller's bitmap with Settings.Font and TextColor, so
        /// that bitmap stays changed even if the checks in Add then throw.
        /// </summary>
        public void Add(Bitmap bm, string text, Point position)
        {
            using (Graphics graphics = Graphics.FromImage(bm))
            {
                using (SolidBrush solidBrush = new SolidBrush(Settings.TextColor))
                {
                    graphics.DrawString(text, Settings.Font, solidBrush, position.X, position.Y);
                }
            }

            Add(bm);
        }

        /// <summary>
        /// Resizes first and draws the text on the resized copy, so position is in output-size
        /// coordinates and the caller's bitmap is left unchanged.
        /// </summary>
        public void Add(Bitmap bm, Size newSize, string text, Point position)
        {
            if (newSize.Width <= 0 || newSize.Height <= 0)
            {
                throw new VideoCreatorException("Resize Width and height must both be greater than zero!");
            }

            using (Bitmap resizedBitmap = new Bitmap(newSize.Width, newSize.Height, Settings.PixelFormat))
            {
                using (Graphics graphics = Graphics.FromImage(resizedBitmap))
                {
                    graphics.InterpolationMode = Settings.InterpolationMode;
                    graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    graphics.DrawImage(bm, new Rectangle(0, 0, resizedBitmap.Width, resizedBitmap.Height));
                }

                Add(resizedBitmap, text, position);
            }
        }

        /// <summary>
        /// In asynchronous mode this only asks the queue to finish, and the state handler closes
        /// the process later; otherwise the process is closed at once.
        /// </summary>
        public void Stop()
        {
            if (mAsynchronous)
            {
                mDataQueue.Finish();
            }
            else
            {
                mRawVideoCreator?.Close(false);
            }
        }
        #endregion

    }
}
