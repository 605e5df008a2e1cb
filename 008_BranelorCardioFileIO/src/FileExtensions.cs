/*
 * File name extensions and magic header strings that mark the raw data, settings, results and
 * averages files. They are public static fields, not constants, so their values can be changed at
 * runtime.
 */
namespace Branelor.CardioFileIO
{
    public static class RawDataFile
    {
        public static string Extension = ".generic.cmcr";
        public static string Magic = "CMCRaw";
    }

    public static class SettingsFile
    {
        public static string Extension = ".CardioSettings";
    }

    public static class ResultsFile
    {
        public static string Extension = ".recording.analyzed";
    }

    public static class AverageFile
    {
        /// <summary>
        /// Adds ".averaged" to the raw data extension.
        /// </summary>
        public static string Extension = ".generic.cmcr.averaged";
        public static string Magic = "CMCAvgBinary";
    }
}
