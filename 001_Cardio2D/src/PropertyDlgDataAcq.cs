/*
 * Display strings for the data acquisition settings: sample rates, input ranges and labels for the
 * ME2100 reference electrode switch. Each property returns the shared static field, so changes
 * made through it are visible to every caller.
 */
using System.Collections.Generic;
using Branelor.CardioFileIO;

namespace Cardio2D
{
    internal static class PropertyDlgDataAcq
    {
        private static string[] sampleRates = { "1 kHz", "5 kHz", "10 kHz", "20 kHz", "40 kHz" };
        public static string[] SampleRates { get { return sampleRates; } }

        /// <summary>
        /// Listed from the widest range to the narrowest.
        /// </summary>
        private static string[] mcCardRanges = { "± 4096 mV", "± 2048 mV", "± 819 mV", "± 410 mV" };
        public static string[] MCCardRanges { get { return mcCardRanges; } }

        /// <summary>
        /// Maps each of the five switch positions, Off and channels 8, 16, 24 and 32, to the label
        /// shown for it.
        /// </summary>
        private static Dictionary<enMe2100Hs32ReferenceElectrodeSwitch, string> me2100ExtReference = new Dictionary<enMe2100Hs32ReferenceElectrodeSwitch, string>()
                                                                          { { enMe2100Hs32ReferenceElectrodeSwitch.Off, "Off" },
                                                                            { enMe2100Hs32ReferenceElectrodeSwitch.Channel8, "Channel 8" },
                                                                            { enMe2100Hs32ReferenceElectrodeSwitch.Channel16, "Channel 16" },
                                                                            { enMe2100Hs32ReferenceElectrodeSwitch.Channel24, "Channel 24" },
                                                                            { enMe2100Hs32ReferenceElectrodeSwitch.Channel32, "Channel 32" }  };
        public static Dictionary<enMe2100Hs32ReferenceElectrodeSwitch, string> Me2100ExtReference { get { return me2100ExtReference; } }
    }
}
