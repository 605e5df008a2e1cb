/*
 * Lists the two map arrow settings, Off and Gradient.
 */
namespace IxvoVex
{
    public enum enMapArrow
    {
        Off,
        Gradient
    }
}
