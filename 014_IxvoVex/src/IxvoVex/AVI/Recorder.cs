using System;
using System.Drawing;
using System.Drawing.Imaging;
using CydeVo;

namespace IxvoVex.AVI
{
    /// <summary>
    /// Writes frames into an AVI file. The frames are handed on to CydeVo's VideoCreator, which encodes them with
    /// the external video program: MPEG-4 when compressed, Motion JPEG otherwise.
    /// </summary>
    public class Recorder
    {
        private VideoCreator videoCreator;

        public bool WriteCompressed { get; set; } = true;

        public double FrameRate { get; set; } = 30;

        public int FrameWidth { get; set; }

        public int FrameHeight { get; set; }

        public PixelFormat PixelFormat { get; set; } = PixelFormat.Format32bppArgb;

        public void Open(string fileName)
        {
            videoCreator = new VideoCreator();
            videoCreator.Settings.InputFrameRate = (int)Math.Round(FrameRate);
            videoCreator.Settings.OutputFrameRate = (int)Math.Round(FrameRate);
            videoCreator.Settings.OutputSize = new Size(FrameWidth, FrameHeight);
            videoCreator.Settings.PixelFormat = PixelFormat;
            videoCreator.Settings.Codec = WriteCompressed ? VideoCreatorSettings.enCodec.MPEG4 : VideoCreatorSettings.enCodec.MJPEG;
            videoCreator.Settings.Format = VideoCreatorSettings.enFormat.Avi;
            videoCreator.Initialize(fileName);
            videoCreator.Start();
        }

        public void AddFrame(Bitmap bm)
        {
            videoCreator.Add(bm);
        }

        public void Close()
        {
            videoCreator.Stop();
        }
    }
}
