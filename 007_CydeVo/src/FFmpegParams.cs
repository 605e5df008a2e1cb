/*
 * Turns encoder settings into an ffmpeg command line that reads raw frames from standard input and
 * writes an encoded file. It then runs ffmpeg as a hidden child process and pipes frame bytes into
 * it. A caller passes BuildCommand's string with the ffmpeg path to the FfmpegProcess constructor,
 * then calls Start, then Write for each frame, then Close. Close shuts stdin so ffmpeg can finish
 * and waits for it to exit. The last line ffmpeg printed to stderr is kept and used as the message
 * of FfmpegProcessException when a write or the final exit fails.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using CydeVo;

using static CydeVo.VideoCreatorSettings;

internal static class FfmpegArgumentBuilder
{
    #region FFmpeg argument generation

    /// <summary>
    /// Example: 30000/1001 fps input, 24bpp RGB, 1920x1080, MPEG4 codec, Mp4 format and output rate
    /// 30 give "-f rawvideo -framerate 30000/1001 -pix_fmt bgr24 -video_size 1920x1080 -i pipe:0 -f
    /// mp4 -q:v 2 -c:v mpeg4 -r 30 -pix_fmt yuv420p "out.mp4" -y". The path is quoted so spaces
    /// survive, and -y lets ffmpeg overwrite an existing file.
    /// </summary>
    internal static string BuildCommand(VideoCreatorSettings settings, string outputFilePath)
    {
        string input_arg = MakeInputArg(settings);
        string encoder_arg = MakeEncoderArg(settings);

        string args = "-f rawvideo" + input_arg + "-i pipe:0";
        string format_name = GetFormatName(settings.Format);

        args = args + " -f " + format_name + encoder_arg
                        + "\"" + outputFilePath + "\" "
                        + "-y";

        return args;
    }

    /// <summary>
    /// The leading and trailing spaces let this be pasted between "-f rawvideo" and "-i pipe:0"
    /// without extra separators. The frame size comes from OutputSize, so each frame written to the
    /// pipe must have exactly those dimensions in the chosen pixel format.
    /// </summary>
    static string MakeInputArg(VideoCreatorSettings settings)
    {
        string input_arg = " ";
        input_arg = input_arg + "-framerate " + MakeFractionalString(settings.InputFrameRate, settings.InputFrameRateDenom) + " ";
        input_arg = input_arg + "-pix_fmt " + GetInputPixelFormat(settings.PixelFormat) + " ";
        input_arg += "-video_size ";
        input_arg = input_arg + settings.OutputSize.Width.ToString() + "x" + settings.OutputSize.Height.ToString() + " ";

        return input_arg;
    }


    /// <summary>
    /// Every option here follows "-i", so ffmpeg applies it to the output file rather than the raw
    /// input.
    /// </summary>
    static string MakeEncoderArg(VideoCreatorSettings settings)
    {
        string encoder_options = " ";
        encoder_options = encoder_options + GetQualityOption(settings.Codec) + " ";
        encoder_options = encoder_options + "-c:v " + GetCodecName(settings.Codec) + " ";
        encoder_options = encoder_options + "-r " + settings.OutputFrameRate.ToString();
        encoder_options = encoder_options + " -pix_fmt " + GetOutputPixelFormat(settings.Codec) + " ";

        // option for mpeg-ts
        if (settings.Format == enFormat.MpegTs)
        {
            // For MpegTs the muxer is named again and the mux delay is set to zero.
            encoder_options += "-f mpegts ";
            encoder_options += "-muxdelay 0 ";
        }

        return encoder_options;
    }
    #endregion

    #region Helper functions

    /// <summary>
    /// MJPEG keeps full chroma resolution with yuv444p; every other codec gets yuv420p. A codec not
    /// listed throws.
    /// </summary>
    static string GetOutputPixelFormat(enCodec codec)
    {
        switch (codec)
        {
            case enCodec.MPEG1:
            case enCodec.MPEG4:
            case enCodec.VP9:
            case enCodec.WMV:
                return "yuv420p";
            case enCodec.MJPEG:
                return "yuv444p";

            default:
                throw new ArgumentOutOfRangeException("setting.Codec", codec, null);
        }
    }

    /// <summary>
    /// VP9 uses constant-quality mode, with bitrate 0 and CRF 30. The other codecs use the fixed
    /// quantizer scale "-q:v 2".
    /// </summary>
    static string GetQualityOption(enCodec codec)
    {
        switch (codec)
        {
            case enCodec.MPEG1:
            case enCodec.MPEG4:
            case enCodec.MJPEG:
            case enCodec.WMV:
                return "-q:v 2";
            case enCodec.VP9:
                return "-b:v 0 -crf 30";

            default:
                throw new ArgumentOutOfRangeException("setting.Codec", codec, null);
        }
    }

    /// <summary>
    /// A denominator of 1 gives just the numerator, e.g. 30 gives "30". A larger one gives a
    /// fraction, e.g. 30000 and 1001 give "30000/1001". Zero or a negative value throws.
    /// </summary>
    static string MakeFractionalString(int numerator, int denominator)
    {
        string frac_string = string.Empty;

        if (denominator == 1)
            frac_string += numerator;
        else if (denominator > 1)
            frac_string += numerator + "/" + denominator;
        else
            throw new ArgumentOutOfRangeException("denominator", "invalid");

        return frac_string;

    }

    /// <summary>
    /// GDI+ 24bpp RGB and 32bpp ARGB bitmaps store bytes as B,G,R(,A) in memory, so they map to
    /// ffmpeg's bgr24 and bgra. Any other pixel format throws.
    /// </summary>
    static string GetInputPixelFormat(PixelFormat pixelFormat)
    {
        string pix_fmt;
        switch (pixelFormat)
        {
            case PixelFormat.Format24bppRgb:
                pix_fmt = "bgr24";
                break;
            case PixelFormat.Format32bppArgb:
                pix_fmt = "bgra";
                break;

            default:
                throw new ArgumentOutOfRangeException("setting.PixelFormat", pixelFormat, null);
        }

        return pix_fmt;
    }

    /// <summary>
    /// Maps each codec to an ffmpeg encoder name; WMV uses the wmv1 encoder.
    /// </summary>
    static string GetCodecName(enCodec codec)
    {
        string codec_options;
        switch (codec)
        {
            case enCodec.MPEG1:
                codec_options = "mpeg1video";
                break;
            case enCodec.MPEG4:
                codec_options = "mpeg4";
                break;
            case enCodec.MJPEG:
                codec_options = "mjpeg";
                break;
            case enCodec.VP9:
                codec_options = "vp9";
                break;
            case enCodec.WMV:
                codec_options = "wmv1";
                break;

            default:
                throw new ArgumentOutOfRangeException("setting.Codec", codec, null);
        }

        return codec_options;
    }

    /// <summary>
    /// Maps formats to ffmpeg muxer names, which differ from the enum names for Mkv ("matroska")
    /// and Mpeg1 ("mpeg").
    /// </summary>
    static string GetFormatName(enFormat format)
    {
        switch (format)
        {
            case enFormat.Avi:
                return "avi";
            case enFormat.WebM:
                return "webm";
            case enFormat.Mkv:
                return "matroska";
            case enFormat.Mpeg1:
                return "mpeg";
            case enFormat.Mp4:
                return "mp4";
            case enFormat.Mov:
                return "mov";
            case enFormat.MpegTs:
                return "mpegts";

            default:
                throw new ArgumentOutOfRangeException("setting.PixelFormat", format, null);
        }
    }

    #endregion


}

internal class FfmpegProcess
{
    /// <summary>
    /// Carries ffmpeg's exit code. The code is -1 when the failure did not come from a real
    /// non-zero exit, such as a failed start or an early exit with code 0.
    /// </summary>
    public class FfmpegProcessException : System.Exception
    {
        public FfmpegProcessException(int exitCode, string message) : base(message)
        {
            ExitCode = exitCode;
        }

        public int ExitCode
        {
            get { return _exitCode; }
            private set { _exitCode = value; }
        }
        int _exitCode;
    }

    private string arg;
    private Process ffmpegProcess = null;
    private string exceptionReason;
    private string ffmpegPath;


    /// <summary>
    /// Only stores the path and arguments; no process exists until Start is called.
    /// </summary>
    internal FfmpegProcess(string ffmpegPath, string ffmpegArgument)
    {
        arg = ffmpegArgument;
        this.ffmpegPath = ffmpegPath;
    }

    internal void Start()
    {
        // The path is checked before launch so a missing executable gives a FileNotFoundException
        // that names the path.
        if (!File.Exists(ffmpegPath))
        {
            throw new FileNotFoundException("FFmpeg.exe not found. " + ffmpegPath);
        }
       
        // UseShellExecute must be false for stdin, stdout and stderr to be redirected.
        // "-hide_banner" is put in front of the built arguments.
        var ffmpegstarter = new ProcessStartInfo(ffmpegPath, "-hide_banner " + arg)
                            {
                                WindowStyle = ProcessWindowStyle.Hidden,
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                WorkingDirectory = Path.GetDirectoryName(ffmpegPath),
                                RedirectStandardInput = true,
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                StandardOutputEncoding = System.Text.Encoding.Default
                            };

        ffmpegProcess = Process.Start(ffmpegstarter);
        if (ffmpegProcess == null)
            throw new FfmpegProcessException(-1, "ProcessStart() returns null.");

        // The error text is reset before stderr reading begins, so only this run's messages can
        // show up in exceptions.
        exceptionReason = "";
        ffmpegProcess.ErrorDataReceived += new DataReceivedEventHandler(ErrorProcessEventHandler);
        // Stderr lines arrive asynchronously through ErrorProcessEventHandler from this point on.
        ffmpegProcess.BeginErrorReadLine();
    }

    /// <summary>
    /// Keeps only the most recent non-null stderr line, overwriting earlier ones; a null line marks
    /// the end of the stream and is ignored.
    /// </summary>
    private void ErrorProcessEventHandler(object sendingprocess, DataReceivedEventArgs errLine)
    {
        if (errLine.Data == null)
            return;

        exceptionReason = errLine.Data;
    }


    /// <summary>
    /// Requires Start to have run. Every call first checks whether ffmpeg has already exited, so a
    /// crash shows up on the next write instead of as a broken-pipe error.
    /// </summary>
    internal void Write(byte[] buff, int offset, int length)
    {
        if (ffmpegProcess.HasExited)
        {
            // A non-zero exit code is reported with the last stderr line when one exists. An exit
            // with code 0 during writing is still treated as a failure and reported as -1.
            if (ffmpegProcess.ExitCode != 0)
                throw new FfmpegProcessException(ffmpegProcess.ExitCode, (string.IsNullOrEmpty(exceptionReason) ? "FFMpeg conversion failed." : exceptionReason));
            else
                throw new FfmpegProcessException(-1, "FFMpeg conversion failed.");
        }
        ffmpegProcess.StandardInput.BaseStream.Write(buff, offset, length);
        // Flushing after each write pushes the frame to ffmpeg at once rather than leaving it in
        // the stream buffer.
        ffmpegProcess.StandardInput.BaseStream.Flush();
    }

    /// <summary>
    /// Returns at once if Start never ran or Close already ran, so repeated calls do nothing.
    /// </summary>
    internal void Close(bool kill = false)
    {
        if (ffmpegProcess == null)
            return;
        
        var stdin = ffmpegProcess.StandardInput.BaseStream;

        //変換終了を通知
        stdin.Close();

        // The kill branch runs after stdin is closed, so it still ends with the wait below and its
        // exit-code check.
        if (kill)
        {
            //プロセスを強制終了したい場合（変換の終了が保証されないため、通常公開はできない）
            //フレームバッファをクリアしてから終了するものの、ファイルのヘッダーの書き込みが
            //行われる前に終了してしまうため、mp4ファイル等は再生が不能になってしまう。
            KillProcess();
        }

        //変換待機
        try
        {
            WaitConversion();
        }
        finally
        {
            // The field is cleared even when the wait throws, so a later Close or Write cannot
            // reuse the closed process.
            ffmpegProcess = null;
        }
    }


    //変換終了を待機
    private void WaitConversion()
    {
        // Blocks until ffmpeg exits, then turns a non-zero exit code into an
        // FfmpegProcessException.
        Process ffmpegProc = ffmpegProcess;
        while (!ffmpegProcess.HasExited)
        {
            ffmpegProc.WaitForExit();
        }

        // The exit code is read before Process.Close, because it can no longer be read once the
        // process object is closed.
        int exitCode = ffmpegProcess.ExitCode;
        ffmpegProcess.Close();

        if (exitCode != 0)
        {
            throw new FfmpegProcessException(exitCode, exceptionReason ?? "Unknown Error");
        }

    }

    //プロセスの強制終了
    private void KillProcess()
    {
        // Ends ffmpeg at once, whatever state its output file is in.
        ffmpegProcess.Kill();
    }




}
