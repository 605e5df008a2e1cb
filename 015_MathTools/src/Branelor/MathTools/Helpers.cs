namespace Branelor.MathTools
{
    /// <summary>
    /// Resampling of a 2D grid onto a grid of another size; corner points of both grids coincide.
    /// </summary>
    internal static class Helpers
    {
        /// <summary>
        /// Bilinear resampling: every output point is interpolated from its 4 neighbouring input points.
        /// </summary>
        public static void InterpolateWithNativeData(ref double[,] input, int inHeight, int inWidth, ref double[,] output, int outHeight, int outWidth)
        {
            for (int y = 0; y < outHeight; y++)
            {
                double fy = Position(y, outHeight, inHeight);
                int y0 = System.Math.Min((int)fy, inHeight - 1);
                int y1 = System.Math.Min(y0 + 1, inHeight - 1);
                for (int x = 0; x < outWidth; x++)
                {
                    double fx = Position(x, outWidth, inWidth);
                    int x0 = System.Math.Min((int)fx, inWidth - 1);
                    int x1 = System.Math.Min(x0 + 1, inWidth - 1);
                    output[y, x] = Interpolate.Bilinear(input[y0, x0], input[y0, x1], input[y1, x0], input[y1, x1], fx - x0, fy - y0);
                }
            }
        }

        /// <summary>
        /// Bicubic resampling: every output point is interpolated from the 4x4 neighbouring input points.
        /// </summary>
        public static void InterpolateWithoutNativeData(ref double[,] input, int inHeight, int inWidth, ref double[,] output, int outHeight, int outWidth)
        {
            double[] column = new double[4];
            for (int y = 0; y < outHeight; y++)
            {
                double fy = Position(y, outHeight, inHeight);
                int y0 = (int)fy;
                for (int x = 0; x < outWidth; x++)
                {
                    double fx = Position(x, outWidth, inWidth);
                    int x0 = (int)fx;
                    for (int i = 0; i < 4; i++)
                    {
                        int row = Clamp(y0 - 1 + i, inHeight);
                        column[i] = CubicInterpolator.F(input[row, Clamp(x0 - 1, inWidth)], input[row, Clamp(x0, inWidth)],
                            input[row, Clamp(x0 + 1, inWidth)], input[row, Clamp(x0 + 2, inWidth)], fx - x0);
                    }
                    output[y, x] = CubicInterpolator.F(column[0], column[1], column[2], column[3], fy - y0);
                }
            }
        }

        /// <summary>
        /// Position of output index i on the input grid.
        /// </summary>
        private static double Position(int i, int outSize, int inSize)
        {
            return outSize > 1 ? (double)i * (inSize - 1) / (outSize - 1) : 0;
        }

        private static int Clamp(int i, int size)
        {
            return System.Math.Max(0, System.Math.Min(size - 1, i));
        }
    }
}
