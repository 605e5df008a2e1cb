/*
 * Fixed error message texts for checks on frame length, order and input length, kept as internal
 * compile-time string constants so code in the same assembly can name them directly.
 */
namespace Branelor.MathTools
{
    /// <summary>
    /// Error messages of the signal processing classes.
    /// </summary>
    internal static class Resources
    {
        internal const string ERR_SIZEEVEN = "The frame length must be odd.";
        internal const string ERR_ORDERLOW = "The frame length must not be negative.";
        internal const string ERR_ORDERPOSETIVE = "The order must not be negative.";
        internal const string ERR_ORDERHIGH = "The order must be less than the frame length.";
        internal const string ERR_FRAMELONG = "The input must be at least as long as the frame.";
    }
}
