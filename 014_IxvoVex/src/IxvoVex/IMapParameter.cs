/*
 * Describes one map parameter: its unit, default range, contour interval and time stamp,
 * value-dialog settings, and conversions between text, long values and dialog units.
 */
namespace IxvoVex
{
    public interface IMapParameter
    {
        string Unit { get; }
        enMapParameter Parameter { get; }
        string DefaultMax { get; }
        string DefaultMin { get; }
        string DefaultContourInterval { get; }
        enShowTimeStamp DefaultTimeStamp { get; }

        /// <summary>
        /// Smallest increment in value dialog
        /// </summary>
        decimal DialogIncrement { get; } 
        decimal DialogMinimum { get; } 

        System.Collections.Generic.List<string> DialogContourIntervals { get; } 
        /// <summary>
        /// Parse turns text into the long form that ToString(long) and the dialog conversions take.
        /// </summary>
        long Parse(string value);
        string ToString(long value);
        string ToString(double value);
        string ToString(double value, string unit);
        long ConvertToDialogUnit(long value);
        long ConvertFromDialogUnit(long value);
    }
}
