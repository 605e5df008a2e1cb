/*
 * Keeps a fixed table of which codecs each container format accepts, and answers lookups against
 * it: whether one codec/format pair is valid, which formats accept a given codec, and which codecs
 * a given format accepts. The remaining methods return hand-written pair lists for browser
 * playback and for Windows 7, 8 and 10 playback. These lists are built separately from the table,
 * but every pair in them is also accepted by IsValidCombination. Each method builds a fresh list,
 * so callers may change the result without touching the shared table or other callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CydeVo
{
    /// <summary>
    /// Supporting Class to check encoding/codec/format combinations
    /// </summary>
    public static class CodecFormatChecker
    {
        /// <summary>    
        /// Dictionary contains:
        /// a list of supporting codecs (value) for each format (key)
        /// </summary>
        private static Dictionary<VideoCreatorSettings.enFormat, VideoCreatorSettings.enCodec[]> compatible_codecs = new Dictionary<VideoCreatorSettings.enFormat, VideoCreatorSettings.enCodec[]>
        {
            { VideoCreatorSettings.enFormat.Avi ,      new[] { VideoCreatorSettings.enCodec.MJPEG,
                                                        VideoCreatorSettings.enCodec.MPEG1,
                                                        VideoCreatorSettings.enCodec.MPEG4,
                                                        VideoCreatorSettings.enCodec.WMV }},

            { VideoCreatorSettings.enFormat.Mkv ,      new[] { VideoCreatorSettings.enCodec.MJPEG,
                                                        VideoCreatorSettings.enCodec.MPEG1,
                                                        VideoCreatorSettings.enCodec.MPEG4,
                                                        VideoCreatorSettings.enCodec.WMV,
                                                        VideoCreatorSettings.enCodec.VP9
            }},

            { VideoCreatorSettings.enFormat.Mov ,      new[] { VideoCreatorSettings.enCodec.MJPEG,
                                                        VideoCreatorSettings.enCodec.MPEG4 }},

            { VideoCreatorSettings.enFormat.Mp4 ,      new[] { VideoCreatorSettings.enCodec.MJPEG,
                                                        VideoCreatorSettings.enCodec.MPEG1,
                                                        VideoCreatorSettings.enCodec.MPEG4 }},

            { VideoCreatorSettings.enFormat.Mpeg1 ,     new[] { VideoCreatorSettings.enCodec.MPEG1 }},

            { VideoCreatorSettings.enFormat.WebM ,      new[] { VideoCreatorSettings.enCodec.VP9 }},

            { VideoCreatorSettings.enFormat.MpegTs ,    new[] { VideoCreatorSettings.enCodec.MPEG1,
                                                        VideoCreatorSettings.enCodec.MPEG4 }}

        };


        /// <summary>
        /// tell if a combination of codec and format is valid
        /// </summary>
        public static bool IsValidCombination(VideoCreatorSettings.enCodec codec, VideoCreatorSettings.enFormat format)
        {
            // ContainsKey is checked first, so a format missing from the table yields false
            // instead of a KeyNotFoundException. Example: (VP9, Mov) finds Mov's array {MJPEG,
            // MPEG4}, and VP9 is not in it, so the result is false.
            return (compatible_codecs.ContainsKey(format) && compatible_codecs[format].Contains(codec));
        }

        /// <summary>
        /// Get all formats that are compatible with a given codec
        /// </summary>
        public static List<VideoCreatorSettings.enFormat> GetValidFormats(VideoCreatorSettings.enCodec codec)
        {
            // Scans every table entry and keeps the formats whose codec array holds the codec.
            // MPEG1, for example, gives Avi, Mkv, Mp4, Mpeg1 and MpegTs. A codec that no entry
            // lists gives an empty list, not an exception.
            return compatible_codecs.Where(keyval => keyval.Value.Contains(codec))
                                    .Select(keyval => keyval.Key).ToList();
        }
        /// <summary>
        /// Get all codecs that are compatible with a given format
        /// </summary>
        public static List<VideoCreatorSettings.enCodec> GetValidCodecs(VideoCreatorSettings.enFormat format)
        {

            // Unlike IsValidCombination, this uses the indexer directly, so a format missing from
            // the table throws KeyNotFoundException. ToList copies the array, so the caller cannot
            // reach the shared table entry through the result.
            return compatible_codecs[format].ToList();
        }

        /// <summary>
        /// Returns codec/format pairs meant for browser playback; the flag narrows the list to the
        /// Firefox-compatible subset.
        /// </summary>
        public static List<Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>> GetBrowserCompatibleCombinations(bool firefoxCompatibleOnly = false)
        {
            // VP9 in WebM is always included, whatever the flag.
            List <Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>> combinations = new List<Tuple< VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat >>
                {
                    new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.VP9 , VideoCreatorSettings.enFormat.WebM ),                 };
            // With the flag false the list holds two pairs, VP9/WebM and VP9/Mkv; with it true
            // only VP9/WebM remains.
            if (!firefoxCompatibleOnly)
            {
                combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.VP9, VideoCreatorSettings.enFormat.Mkv));
            }
            return combinations;
        }

        /// <summary>
        /// Nine fixed pairs for Windows 7 playback, covering MJPEG, MPEG1, MPEG4 and WMV; VP9 does
        /// not appear.
        /// </summary>
        public static List< Tuple <VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>> GetWin7CompatibleCombinations()
        {
            return new List<Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>>
            {
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MJPEG ,  VideoCreatorSettings.enFormat.Avi ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MJPEG ,  VideoCreatorSettings.enFormat.Mov ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG1 ,  VideoCreatorSettings.enFormat.Mp4 ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG1 ,  VideoCreatorSettings.enFormat.Mpeg1 ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG1 ,  VideoCreatorSettings.enFormat.MpegTs ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG4 ,  VideoCreatorSettings.enFormat.Avi ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG4 ,  VideoCreatorSettings.enFormat.Mov ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG4 ,  VideoCreatorSettings.enFormat.Mp4 ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.WMV ,  VideoCreatorSettings.enFormat.Avi )

            };

        }
        /// <summary>
        /// Matches the Windows 7 list except that MPEG1 in MpegTs is left out, giving eight pairs.
        /// </summary>
        public static List<Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>> GetWin8CompatibleCombinations()
        {
            return new List<Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>>
            {
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MJPEG ,  VideoCreatorSettings.enFormat.Avi ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MJPEG ,  VideoCreatorSettings.enFormat.Mov ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG1 ,  VideoCreatorSettings.enFormat.Mp4 ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG1 ,  VideoCreatorSettings.enFormat.Mpeg1 ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG4 ,  VideoCreatorSettings.enFormat.Avi ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG4 ,  VideoCreatorSettings.enFormat.Mov ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG4 ,  VideoCreatorSettings.enFormat.Mp4 ),
                new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.WMV ,  VideoCreatorSettings.enFormat.Avi )

            };

        }
        /// <summary>
        /// Builds the Windows 10 list in two tiers: seven pairs always, and seven more unless only
        /// pairs for the video app are wanted.
        /// </summary>
        public static List<Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>> GetWin10CompatibleCombinations(bool videoAppCompatibleOnly = false)
        {
            List <Tuple< VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat >> combinations = new List<Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>>();

            // MJPEG pairs for the base tier: Avi and Mov.
            combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MJPEG, VideoCreatorSettings.enFormat.Avi));
            combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MJPEG, VideoCreatorSettings.enFormat.Mov));

            // MPEG4 pairs for the base tier: Avi, Mov and Mp4.
            combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG4, VideoCreatorSettings.enFormat.Avi));
            combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG4, VideoCreatorSettings.enFormat.Mov));
            combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG4, VideoCreatorSettings.enFormat.Mp4));

            // WMV pairs for the base tier: Avi and Mkv.
            combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.WMV, VideoCreatorSettings.enFormat.Avi));
            combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.WMV, VideoCreatorSettings.enFormat.Mkv));

            // Passing true stops here with the seven base pairs; passing false adds MJPEG/Mkv,
            // four MPEG1 pairs and both VP9 pairs, for fourteen in total.
            if (!videoAppCompatibleOnly)
            {
                combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MJPEG, VideoCreatorSettings.enFormat.Mkv));
                combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG1, VideoCreatorSettings.enFormat.Avi));
                combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG1, VideoCreatorSettings.enFormat.Mkv));
                combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG1, VideoCreatorSettings.enFormat.Mp4));
                combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.MPEG1, VideoCreatorSettings.enFormat.Mpeg1));

                combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.VP9, VideoCreatorSettings.enFormat.Mkv));
                combinations.Add(new Tuple<VideoCreatorSettings.enCodec, VideoCreatorSettings.enFormat>(VideoCreatorSettings.enCodec.VP9, VideoCreatorSettings.enFormat.WebM));
            };


            // A new list is built on every call, so adding to or removing from it affects only
            // this caller.
            return combinations;
        }
    }
}
