using Branelor.CardioFileIO;

namespace Cardio2D
{
    internal static class PropertyDlgAnalyze
    {
        private static string[] minRiseTimes = { "100 \u00B5s", "200 \u00B5s", "300 \u00B5s", "400 \u00B5s", "500 \u00B5s", "600 \u00B5s",
                                                  "700 \u00B5s", "800 \u00B5s", "900 \u00B5s", "1 ms", "2 ms" };
        public static string[] MinRiseTimes { get { return minRiseTimes; } }

        /// <summary>
        /// At every index the maximum entry is larger than the minimum entry at the same index, for
        /// example 900 µs and 1 ms at index 8.
        /// </summary>
        private static string[] maxRiseTimes = { "200 \u00B5s", "300 \u00B5s", "400 \u00B5s", "500 \u00B5s", "600 \u00B5s", "700 \u00B5s",
                                                  "800 \u00B5s", "900 \u00B5s", "1 ms", "2 ms", "5 ms" };
        public static string[] MaxRiseTimes { get { return maxRiseTimes; } }

        /// <summary>
        /// The factors and the fixed thresholds are all negative values.
        /// </summary>
        private static string[] stdDevFactors = { "-1", "-3", "-5", "-10", "-15", "-20", "-50" };
        public static string[] StdDevFactors { get { return stdDevFactors; } }

        private static string[] fixedThresholds = { "-10 \u00B5V", "-20 \u00B5V", "-50 \u00B5V", "-100 \u00B5V", "-200 \u00B5V",
                                                     "-300 \u00B5V", "-400 \u00B5V", "-500 \u00B5V", "-600 \u00B5V", "-700 \u00B5V",
                                                     "-800 \u00B5V", "-900 \u00B5V", "-1 mV" };
        public static string[] FixedThresholds { get { return fixedThresholds; } }

        private static string[] deadTimes = { "1 ms", "2 ms", "5 ms", "10 ms", "20 ms", "50 ms", "100 ms", "200 ms", "500 ms" };
        public static string[] DeadTimes { get { return deadTimes;  } }

        /// <summary>
        /// Each interval is symmetric, written as plus or minus a duration.
        /// </summary>
        private static string[] searchIntervals = { "\u00B1 1 ms", "\u00B1 2 ms", "\u00B1 5 ms", "\u00B1 10 ms", "\u00B1 20 ms", "\u00B1 50 ms", "\u00B1 100 ms", "\u00B1 200 ms" };
        public static string[] SearchIntervals { get { return searchIntervals; } }
    }
}
