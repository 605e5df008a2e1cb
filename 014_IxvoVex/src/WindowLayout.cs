/*
 * A mutable container for a window's sizes, location, bounds and two named points, using the
 * System.Drawing value types.
 */
using System.Drawing;

internal class WindowLayout
{
    /// <summary>
    /// Each member starts as the all-zero value of its type, so an unfilled layout reads as empty
    /// sizes at point zero.
    /// </summary>
    public WindowLayout()
    {
        ClientSize  = new Size();
        MinimumSize = new Size();
        Location    = new Point();
        Bounds      = new Rectangle();
        Anchor      = new Point();
        Origin      = new Point();
    }

    public Size  ClientSize { get; set; }

    public Size  MinimumSize { get; set; }

    public Point Location { get; set; }

    public Rectangle Bounds { get; set; }

    public Point Anchor { get; set; }

    public Point Origin { get; set; }
}
