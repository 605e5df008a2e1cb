/*
 * Supplies the option lists for the map creator dialog. Fixed string arrays hold contour interval
 * choices for time, voltage, count and impedance. The enum-based properties list every value of
 * the interpolation, colour map, contour, arrow and time stamp enums. Each property builds a new
 * List on every read, so a caller may add, remove or sort items without affecting the static
 * arrays or what later callers receive. The class keeps no state beyond the read-only arrays, and
 * its members can be called in any order.
 */
using Branelor.MathTools;
using static Branelor.MathTools.Interpolate;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxvoVex
{
    public static class MapCreatorDlgIni
    {
        /// <summary>
        /// The interval arrays are filled once, when the class is first used. Their element order
        /// is the order callers see. This one holds nine entries.
        /// </summary>
        private static readonly string[] contourIntervalsTime =
        {
            ResourceStrings.aaa(10829), ResourceStrings.aaa(10821), ResourceStrings.aaa(10845),
            ResourceStrings.aaa(10837), ResourceStrings.aaa(10832), ResourceStrings.aaa(10859),
            ResourceStrings.aaa(10854), ResourceStrings.aaa(10848), ResourceStrings.aaa(10874)
        };

        /// <summary>
        /// Holds fourteen entries, built in the same way as the time intervals.
        /// </summary>
        private static readonly string[] contourIntervalsVoltage =
        {
            ResourceStrings.aaa(10868), ResourceStrings.aaa(11662), ResourceStrings.aaa(11656),
            ResourceStrings.aaa(11650), ResourceStrings.aaa(11675), ResourceStrings.aaa(11668),
            ResourceStrings.aaa(11693), ResourceStrings.aaa(11685), ResourceStrings.aaa(11709),
            ResourceStrings.aaa(11701), ResourceStrings.aaa(11696), ResourceStrings.aaa(11723),
            ResourceStrings.aaa(11718), ResourceStrings.aaa(11712)
        };

        /// <summary>
        /// Holds fourteen entries, in the order returned to callers.
        /// </summary>
        private static readonly string[] contourIntervalsCount =
        {
            ResourceStrings.aaa(11738), ResourceStrings.aaa(11736), ResourceStrings.aaa(11734),
            ResourceStrings.aaa(11732), ResourceStrings.aaa(11729), ResourceStrings.aaa(11758),
            ResourceStrings.aaa(11755), ResourceStrings.aaa(11751), ResourceStrings.aaa(11747),
            ResourceStrings.aaa(11775), ResourceStrings.aaa(11770), ResourceStrings.aaa(11765),
            ResourceStrings.aaa(11760), ResourceStrings.aaa(11530)
        };

        /// <summary>
        /// Holds seven entries, the shortest of the interval sets.
        /// </summary>
        private static readonly string[] contourIntervalsImpedance =
        {
            ResourceStrings.aaa(11524), ResourceStrings.aaa(11549), ResourceStrings.aaa(11542),
            ResourceStrings.aaa(11567), ResourceStrings.aaa(11559), ResourceStrings.aaa(11583),
            ResourceStrings.aaa(11575)
        };

        /// <summary>
        /// Possible time intervalls;
        /// </summary>
        public static List<string> ContourIntervalTime
        {
            get
            {
                // The copy matters because readonly only fixes the array reference, not its
                // elements. Handing out the array itself would let one caller's edits show up for
                // every later caller.
                return new List<string>(contourIntervalsTime);
            }
        }

        /// <summary>
        /// Possible voltage intervalls;
        /// </summary>
        public static List<string> ContourIntervalVoltage
        {
            get
            {
                // Returns a fresh copy, so callers cannot change the shared voltage array through
                // the result.
                return new List<string>(contourIntervalsVoltage);
            }
        }

        /// <summary>
        /// Possible count intervalls;
        /// </summary>
        public static List<string> ContourIntervalCount
        {
            get
            {
                // Returns a fresh copy, so callers cannot change the shared count array through
                // the result.
                return new List<string>(contourIntervalsCount);
            }
        }

        /// <summary>
        /// Possible impedance intervalls;
        /// </summary>
        public static List<string> ContourIntervalImpedance => new List<string>(contourIntervalsImpedance);

        /// <summary>
        /// List available methods for interpolation
        /// </summary>
        public static List<enMissingData> MissingChannelInterpolation => new List<enMissingData>((enMissingData[])Enum.GetValues(typeof(enMissingData)));

        /// <summary>
        /// List available methods for replacing missing data;
        /// </summary>
        public static List<enMissingData> MissingDataInterpolation => new List<enMissingData>((enMissingData[])Enum.GetValues(typeof(enMissingData)));

        /// <summary>
        /// List available methods for MAP interpolation;
        /// </summary>
        public static List<en2DResample> MapInterpolation => new List<en2DResample>((en2DResample[])Enum.GetValues(typeof(en2DResample)));

        /// <summary>
        /// List available mapColors;
        /// </summary>
        public static List<enMapColor> MapColorMap
        {
            get
            {
                // Built step by step because one enum member has to be filtered out before the
                // list is returned.
                var lst = new List<enMapColor>();
                // Enum.GetValues yields the values sorted by their underlying numeric value, so
                // the list follows that order rather than declaration order.
                lst.AddRange((enMapColor[])Enum.GetValues(typeof(enMapColor)));
                // Custom is removed so that only the predefined colour maps are offered.
                // List.Remove deletes the first matching element and would just return false if
                // none were found.
                lst.Remove(enMapColor.Custom);
                // Each read returns a new list, so a caller removing further entries does not
                // affect other callers.
                return lst;
            }
        }

        /// <summary>
        /// List of available contour lines;
        /// </summary>
        public static List<enMapContour> MapContour => new List<enMapContour>((enMapContour[])Enum.GetValues(typeof(enMapContour)));

        /// <summary>
        /// List of map arrows
        /// </summary>
        public static List<enMapArrow> MapArrows => new List<enMapArrow>((enMapArrow[])Enum.GetValues(typeof(enMapArrow)));

        /// <summary>
        /// Possible time stamps of an episode
        /// </summary>
        public static List<enShowTimeStamp> TimeStamps => new List<enShowTimeStamp>((enShowTimeStamp[])Enum.GetValues(typeof(enShowTimeStamp)));
    }
}
