namespace CardioPlots
{
    /// <summary>
    /// The resources of the plot panels under the plain name some panels use: every image and string of
    /// <see cref="Properties.Resources"/>.
    /// </summary>
    internal class Resources : Properties.Resources
    {
    }

    /// <summary>
    /// Texts of the heartbeat sorting and region-of-interest tool strips.
    /// </summary>
    internal static class LanguageStrings
    {
        public const string QC_Button_Pointer = "Pointer";
        public const string QC_Button_ResetView = "Reset view";
        public const string QC_Button_ShowIocompToolStrip = "Show plot toolbar";
        public const string QC_Button_Start = "Start";
        public const string QC_Button_Stop = "Stop";
        public const string QC_Button_StepBackwards = "Step backwards";
        public const string QC_Button_StepForward = "Step forward";
        public const string QC_Dropdown_Cluster = "Cluster";
        public const string QC_Unit = "Unit";
    }

    /// <summary>
    /// Texts of the zoom and detection panels.
    /// </summary>
    internal static class Localization
    {
        public const string YRange = "Y range";
        public const string XRange = "X range";
        public const string ResetXYRange = "Reset X/Y range";
        public const string ControlPanel = "Control panel";
        public const string NoParticipant = "No participant";
        public const string XTimeSpan_ms = "X time span [ms]";
        public const string DetectionCursor = "Detection cursor";
    }

    /// <summary>
    /// Texts that are looked up by an ID.
    /// </summary>
    internal enum TransID
    {
        plotMultiROIUseThisDataForAnalysis,
        plotMultiROIDelete
    }

    /// <summary>
    /// Translations of the plot texts.
    /// </summary>
    internal static class PlotRes
    {
        public static string GetTranslation(TransID id)
        {
            switch (id)
            {
                case TransID.plotMultiROIUseThisDataForAnalysis: return "Use this data for analysis";
                default: return "Delete";
            }
        }
    }
}

namespace CardioPlots.util
{
    /// <summary>
    /// Texts of the colour map panel.
    /// </summary>
    internal static class constant
    {
        public const string strMovieStart = "Start movie recording";
        public const string strMovieStop = "Stop movie recording";
        public const string strCopyClipboard = "Copy to clipboard";
        public const string strSaveToFile = "Save to file";
        public const string strSettings = "Settings";
        public const string strSetPath = "Set path";
        public const string strPause = "Pause";
        public const string strRun = "Run";
        public const string strPng = "PNG image|*.png";
    }
}

/// <summary>
/// The string table an obfuscator left behind. Its texts are hidden and not decoded: every lookup is empty.
/// </summary>
internal static class o
{
    internal static string aig(int id)
    {
        return string.Empty;
    }
}
