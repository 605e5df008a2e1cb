/*
 * Holds the values VideoCreator reads: frame rates, codec and container format passed to the
 * process, the exact size and pixel format every added bitmap must have, and drawing options for
 * resizing and text. Each VideoCreator creates its own instance with the defaults set in the
 * constructor.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace CydeVo
{

    public class VideoCreatorSettings
    {
        /// <summary>
        /// MotionJpeg shares MJPEG's underlying value, so the two compare equal.
        /// </summary>
        public enum enCodec
        {
            MPEG1,  
            MPEG4,  
            MJPEG, //Motion JPEG
            VP9,
            WMV,
            MotionJpeg = MJPEG
        }

        /// <summary>
        /// Auto shares Avi's underlying value, so choosing it is the same as choosing Avi wherever
        /// these values are compared.
        /// </summary>
        public enum enFormat
        {
            Avi,
            WebM,
            Mkv,
            Mpeg1,
            Mp4,
            Mov,
            MpegTs, //MPEG-TS -> for UDP stream with: ffplay udp://127.0.0.1:55555
            Auto = Avi //the format of the program's movies
        }


        #region Public
        public int InputFrameRate
        {
            get { return mInputFrameRate; }
            set { mInputFrameRate = value; }
        }

        public int InputFrameRateDenom
        {
            get { return mInputFrameRateDenom; }
            set { mInputFrameRateDenom = value; }
        }

        public int OutputFrameRate
        {
            get { return mOutputFrameRate; }
            set { mOutputFrameRate = value; }
        }

        /// <summary>
        /// Add rejects any bitmap whose width or height differs from this, including resized ones.
        /// </summary>
        public System.Drawing.Size OutputSize
        {
            get { return mOutputSize; }
            set { mOutputSize = value; }
        }

        /// <summary>
        /// Every bitmap given to Add must have exactly this format, and EncodeFrame derives bytes
        /// per pixel from it; the default 32bpp ARGB gives 4 bytes per pixel.
        /// </summary>
        public PixelFormat PixelFormat
        {
            get { return mPixelFormat; }
            set { mPixelFormat = value; }
        }

        public enCodec Codec
        {
            get { return mCodec; }
            set { mCodec = value; }
        }

        public enFormat Format
        {
            get { return mFormat; }
            set { mFormat = value; }
        }

        /// <summary>
        /// Used only by the Add overloads that resize.
        /// </summary>
        public InterpolationMode InterpolationMode
        {
            get { return mInterpolationMode; }
            set { mInterpolationMode = value; }
        }

        /// <summary>
        /// Used only by the Add overloads that draw text.
        /// </summary>
        public Font Font
        {
            get { return mFont; }
            set { mFont = value; }
        }

        public Color TextColor
        {
            get { return mTextColor; }
            set { mTextColor = value; }
        }
        #endregion

        #region Private
        private int mInputFrameRate;
        private int mInputFrameRateDenom;
        private int mOutputFrameRate;
        private System.Drawing.Size mOutputSize;
        private PixelFormat mPixelFormat;
        private enCodec mCodec;
        private enFormat mFormat;

        private InterpolationMode mInterpolationMode;
        private Font mFont;
        private Color mTextColor;
        #endregion

        #region .ctor
        /// <summary>
        /// Defaults to 640x480 at 30 frames with MJPEG in Avi, a pair that must pass the
        /// combination check in Initialize before encoding starts.
        /// </summary>
        public VideoCreatorSettings()
        {
            InputFrameRate = 30;
            InputFrameRateDenom = 1;
            OutputFrameRate = 30;
            OutputSize = new System.Drawing.Size(640, 480);
            PixelFormat = PixelFormat.Format32bppArgb;
            Codec = enCodec.MJPEG;
            Format = enFormat.Avi;

            InterpolationMode = InterpolationMode.NearestNeighbor;
            Font = new Font(FontFamily.GenericSansSerif, 12);
            TextColor = Color.Black;
        }
        #endregion
    }
}
