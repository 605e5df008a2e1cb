/*
 * Holds two private static lists of display strings for the positive phase of a stimulation pulse,
 * one for amplitude and one for duration. Neither list is exposed through a property, and the
 * class has only an empty public constructor.
 */
namespace Cardio2D
{
    class PropertyDlgStimulate
    {
        public PropertyDlgStimulate()

        {
        }

        private static string[] posPhaseAmplitude = { "1000 mV", "1100 mV", "300 \u00B5s", "400 \u00B5s", "500 \u00B5s", "600 \u00B5s",
                                                        "700 \u00B5s", "800 \u00B5s", "900 \u00B5s", "1 ms", "2 ms" };
        
        /// <summary>
        /// Twenty entries in steps of 100 µs, from 100 µs to 2000 µs.
        /// </summary>
        private static string[] posPhaseDuration = { "100 \u00B5s", "200 \u00B5s", "300 \u00B5s", "400 \u00B5s", "500 \u00B5s", "600 \u00B5s",
                                                        "700 \u00B5s", "800 \u00B5s", "900 \u00B5s", "1000 \u00B5s", "1100 \u00B5s", "1200 \u00B5s",
                                                        "1300 \u00B5s", "1400 \u00B5s", "1500 \u00B5s", "1600 \u00B5s", "1700 \u00B5s", "1800 \u00B5s",
                                                        "1900 \u00B5s", "2000 \u00B5s" };
    }
}
