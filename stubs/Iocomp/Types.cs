// Stand-in for the Iocomp plotting component (Iocomp.Types): the enumerations 006 uses.
namespace Iocomp.Types
{
    public enum AlignmentQuadSide { Left, Right, Top, Bottom }

    public enum BorderStyleControl { None, Sunken, Raised, Flat }

    public enum PlotBrushStyle { Solid, Clear }

    public enum PlotClippingStyle { None, DataView }

    public enum PlotDataViewAxesControlStyle { None, XY }

    public enum PlotDataViewMouseMode { Select, ZoomBox }

    public enum PlotMarkerStyle { Circle, Square, Round, Marker }

    public enum PlotToolBarCommandStyle
    {
        None, Fit, MagnifyX, MagnifyY, PlotToolOptions, PointMark, ZoomToFitHorizontal, ZoomToFitVertical, Print, Save,
        CustomCommand1, CustomCommand2, CustomCommand3, CustomCommand4, CustomCommand5,
        CustomCommand6, CustomCommand7, CustomCommand8, CustomCommand9, CustomCommand10
    }

    /// <summary>
    /// How an axis follows new data; the styles are flags (Crosshair | Xy).
    /// </summary>
    [System.Flags]
    public enum PlotTrackingStyle
    {
        None = 0, ExpandCollapse = 1, ScrollSmooth = 2, Minimum = 4, Maximum = 8, Expand = 16,
        LineVertical = 32, TrackPoints = 64, Crosshair = 128, Xy = 256
    }

    /// <summary>
    /// Coordinate system of an annotation's position or size.
    /// </summary>
    public enum PlotUnitType
    {
        Units, Percent, DataView, Normalized, Axis, RELATIVE, User, pixel, index, Seconds, XData,
        iocPlotUnitTypeAbsoluteLeft, iocPlotUnitTypeAbsoluteTop
    }

    public enum PrecisionStyle { Precision, SignificantDigits, Significant, Precise, EngineeringDigits }

    public enum ScaleType { Linear, Logarithmic }

    public enum TextFormatDoubleStyle { Number, Scientific, Engineering }
}
