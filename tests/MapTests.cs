/*
 * Exercises colour map creation, legend drawing, XML persistence of map settings, and video
 * output. MapCreator delivers maps through EvtNewMap after SetChannelLayout has given it the grid.
 * The tests then inspect the maps' pixels or hand them to MovieRecorder. Video files from
 * VideoCreator and MovieRecorder are checked by counting their frames with the external ffprobe
 * program, which must be on the path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using CydeVo;
using IxvoVex;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// Colour maps (IxvoVex) and videos (CydeVo, through the external ffmpeg).
    /// </summary>
    public class MapTests
    {
        private static List<MapCreator.Channel> Grid3x3()
        {
            // Channels 1 to 9 on a 3x3 grid filled row by row: ID 1 at column 0, row 0; ID 5 in
            // the centre; ID 9 at column 2, row 2.
            return Enumerable.Range(0, 9).Select(i => new MapCreator.Channel { ID = i + 1, Name = "E" + (i + 1), GridColumn = i % 3, GridRow = i / 3 }).ToList();
        }

        /// <summary>
        /// Index of the map colour nearest to a pixel's colour.
        /// </summary>
        private static int NearestColor(List<Color> colors, Color pixel)
        {
            // The distance is the sum of the absolute red, green and blue differences. OrderBy is
            // stable, so a tie goes to the lowest index.
            return colors.Select((c, i) => (Distance: Math.Abs(c.R - pixel.R) + Math.Abs(c.G - pixel.G) + Math.Abs(c.B - pixel.B), Index: i)).OrderBy(t => t.Distance).First().Index;
        }

        [Fact]
        public void MapCreatorColoursTheEarliestAndLatestElectrodes()
        {
            var property = new MapCreatorProperty(enMapParameter.Propagation);
            var creator = new MapCreator(property);
            List<MapCreator.Channel> layout = Grid3x3();
            MapCreator.NewMapEventArgs map = null;
            creator.EvtNewMap += (s, e) => map = e;
            creator.SetChannelLayout(3, 3, layout, false);

            // Values rise by 1000 per ID, from 0 for ID 1 to 8000 for ID 9, which gives the
            // asserted range of 0 to 8000.
            creator.Create(1000, layout.Select(c => c.ID).ToList(), layout.ToDictionary(c => c.ID, c => (long)(c.ID - 1) * 1000), new Dictionary<int, long>());

            Assert.Equal(0, map.MapMin);
            Assert.Equal(8000, map.MapMax);
            // The pixel positions take each grid cell as ScaleFactor pixels wide. scale/2 + 5 lies
            // in cell (0,0), which holds the earliest value; 5*scale/2 - 5 lies in cell (2,2), the
            // latest; 3*scale/2 + 5 lies in column 1 of row 0.
            int scale = property.ScaleFactor;
            int earliest = NearestColor(map.Colors, map.Map.GetPixel(scale / 2 + 5, scale / 2 + 5));
            int latest = NearestColor(map.Colors, map.Map.GetPixel(5 * scale / 2 - 5, 5 * scale / 2 - 5));
            int middle = NearestColor(map.Colors, map.Map.GetPixel(3 * scale / 2 + 5, scale / 2 + 5));
            Assert.InRange(earliest, 0, 6);
            Assert.InRange(latest, map.Colors.Count - 7, map.Colors.Count - 1);
            Assert.InRange(middle, 10, map.Colors.Count - 10);
        }

        [Fact]
        public void LegendIsDrawnForTheMapHeight()
        {
            var property = new MapCreatorProperty(enMapParameter.FieldPotential);

            Bitmap legend = ColorMapLegend.Create(property);

            // The legend's height equals MapHeight, and more than 20 distinct pixel colours show
            // it is a gradient rather than a flat fill.
            Assert.Equal(property.MapHeight, legend.Height);
            var colours = new HashSet<Color>();
            for (int y = 0; y < legend.Height; y++)
            {
                for (int x = 0; x < legend.Width; x++)
                {
                    colours.Add(legend.GetPixel(x, y));
                }
            }
            Assert.True(colours.Count > 20);
        }

        [Fact]
        public void MapCreatorPropertyWritesAndReadsBackItsSettings()
        {
            var property = new MapCreatorProperty(enMapParameter.Latency);
            property.Max = 250000;
            property.ColorMap = enMapColor.Hot;
            property.MapInterpolation = Branelor.MathTools.Interpolate.en2DResample.Bilinear;
            property.MaxAutoScaleMode = enAutoScaleMode.PerMap;

            // Write adds its content inside a Root element that the test opens. On reading,
            // MoveToContent places the reader on Root before Read is called.
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("Root");
                property.Write(writer);
                writer.WriteEndElement();
            }
            // A fresh property of the same parameter, so every asserted value can only have come
            // from the XML.
            var read = new MapCreatorProperty(enMapParameter.Latency);
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                read.Read(reader);
            }

            Assert.Equal(250000, read.Max);
            Assert.Equal(enMapColor.Hot, read.ColorMap);
            Assert.Equal(Branelor.MathTools.Interpolate.en2DResample.Bilinear, read.MapInterpolation);
            Assert.Equal(enAutoScaleMode.PerMap, read.MaxAutoScaleMode);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]      // the frames go through the creator's queue, and Stop finishes the video after them
        public void VideoCreatorWritesTheFramesWithTheVideoProgram(bool asynchronous)
        {

            // A GUID name keeps concurrent or leftover files from colliding.
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
            var video = new VideoCreator(asynchronous);
            video.Settings.OutputSize = new Size(64, 48);
            video.Initialize(fileName);
            video.Start();
            for (int i = 0; i < 12; i++)
            {
                using (var frame = new Bitmap(64, 48, PixelFormat.Format32bppArgb))
                using (Graphics g = Graphics.FromImage(frame))
                {
                    // Each frame has its own colour, moving from blue toward red by 20 per frame.
                    g.Clear(Color.FromArgb(255, i * 20, 0, 255 - i * 20));
                    // The bitmap is disposed as soon as Add returns, in both the synchronous and
                    // the queued case.
                    video.Add(frame);
                }
            }
            video.Stop();

            Assert.True(File.Exists(fileName));
            // ffprobe prints the decoded frame count as text, so the count is compared as the
            // string "12".
            Assert.Equal("12", CountFrames(fileName));
            File.Delete(fileName);
        }

        [Fact]
        public void MovieRecorderRecordsTheMapsIntoAnAviFile()
        {
            var property = new MapCreatorProperty(enMapParameter.FieldPotential);
            var creator = new MapCreator(property);
            // A 4x4 grid of IDs 0 to 15, filled row by row.
            List<MapCreator.Channel> layout = Enumerable.Range(0, 16).Select(i => new MapCreator.Channel { ID = i, Name = "E" + i, GridColumn = i % 4, GridRow = i / 4 }).ToList();
            creator.SetChannelLayout(4, 4, layout, false);
            var recorder = new MovieRecorder { Compression = enMovieCompression.Off, FrameRate = 10 };
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
            creator.EvtNewMap += (s, e) =>
            {
                // The recorder opens on the first map and takes its frame size from that map's
                // bitmap.
                if (!recorder.On)
                {
                    recorder.FrameWidth = e.Map.Width;
                    recorder.FrameHeight = e.Map.Height;
                    recorder.Open(fileName);
                }
                recorder.AddFrame(e.Map);
            };

            for (int frame = 0; frame < 5; frame++)
            {
                // Values shift by one channel per frame, ((ID + frame) mod 16) times 100000, so
                // each of the five maps differs.
                creator.Create(frame * 1000, layout.Select(c => c.ID).ToList(), layout.ToDictionary(c => c.ID, c => (long)((c.ID + frame) % 16) * 100000), new Dictionary<int, long>());
            }
            recorder.Close();

            Assert.Equal("5", CountFrames(fileName));
            File.Delete(fileName);
        }

        private static string CountFrames(string fileName)
        {
            // Decodes the first video stream to count its frames (-count_frames) and prints only
            // that number, with no header (csv=p=0).
            var info = new ProcessStartInfo("ffprobe", "-v error -count_frames -select_streams v:0 -show_entries stream=nb_read_frames -of csv=p=0 \"" + fileName + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // hold up the child process.
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }
    }
}
