namespace Branelor.DataStream
{
    /// <summary>
    /// Rectangle with inclusive integer bounds on all four sides, used as a region by DataBlockMeta
    /// and DataBlock.
    /// </summary>
    public class Frame
    {
        private int left;
        private int top;
        private int right;
        private int bottom;

        public int Left
        {
            get => left;

            set => left = value;
        }

        public int Top
        {
            get => top;

            set => top = value;
        }

        public int Right
        {
            get => right;

            set => right = value;
        }

        public int Bottom
        {
            get => bottom;

            set => bottom = value;
        }

        /// <summary>
        /// The bounds are inclusive, so Left 2 and Right 5 give a width of 4, and equal bounds give
        /// 1.
        /// </summary>
        public int Width => 1 + Right - Left;

        public int Height => 1 + Bottom - Top;

        public Frame(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Frame(Frame frame)
        {
            Left = frame.Left;
            Top = frame.Top;
            Right = frame.Right;
            Bottom = frame.Bottom;
        }

        public Frame()
        {
            // The default is a single cell at (1,1), not an empty area.
            Left = 1;
            Top = 1;
            Right = 1;
            Bottom = 1;
        }

        public bool Containes(int x, int y)
        {
            // Points on an edge count as inside.
            return (x >= Left && x <= Right && y >= Top && y <= Bottom);
        }

        public bool Containes(Frame frame)
        {
            // True only when the whole given frame lies within this one, edges included.
            return (frame.Left >= Left && frame.Right <= Right && frame.Top >= Top && frame.Bottom <= Bottom);
        }

        public bool Overlaps(Frame frame)
        {
            // Frames that only share an edge also overlap, for example Right 5 against another
            // frame's Left 5.
            return (Left <= frame.Right && Right >= frame.Left && Top <= frame.Bottom && Bottom >= frame.Top);
        }

        public override bool Equals(object obj)
        {
            // A subclass instance never equals a plain Frame because the runtime types must match
            // exactly.
            if (obj != null && GetType().Equals(obj.GetType()))
            {
                Frame frame = (Frame)obj;
                return (Left == frame.Left) && (Right == frame.Right) && (Top == frame.Top) && (Bottom == frame.Bottom);
            }

            return false;
        }

        public override string ToString()
        {
            return "Left: " + Left.ToString() + "Top: " + Top.ToString() + "Right: " + Right.ToString() + "Bottom: " + Bottom.ToString();
        }
    }
}
