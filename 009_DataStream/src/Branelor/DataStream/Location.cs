namespace Branelor.DataStream
{
    /// <summary>
    /// Position of a sensor in a frame (column X, row Y).
    /// </summary>
    public class Location
    {
        public int X { get; set; }

        public int Y { get; set; }

        public Location(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
