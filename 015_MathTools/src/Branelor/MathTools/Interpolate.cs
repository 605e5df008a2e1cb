using System;
using System.Collections.Generic;

namespace Branelor.MathTools
{
    /// <summary>
    /// Container of interpolation and resampling methods
    /// </summary>
    public static class Interpolate
    {        
        /// <summary>
        /// Specifies missing data method
        /// </summary>
        public enum enMissingData
        {
            Ignore,
            NearestNeighbor,
            Anode
        }

        
        /// <summary>
        /// 2D resampling methods
        /// </summary>
        public enum en2DResample
        {
            NearestNeighbor,
            Bilinear,
            Cubic
        }

        /// <summary>
        /// Linear interpolation
        /// </summary>
        /// <param name="x1">x-coordinate of the 1st point</param>
        /// <param name="y1">y-coordinate of the 1st point</param>
        /// <param name="x2">x-coordinate of the 2nd point</param>
        /// <param name="y2">y-coordinate of the 2nd point</param>
        /// <param name="x">x-coordinate of the value to interpolate</param>
        /// <returns>The interpolated value</returns>
        public static double Linear(double x1, double y1, double x2, double y2, double x)
        {
            if (x < x1 || x > x2) return 0;
            return (y1 + (x - x1) * (y2 - y1) / (x2 - x1));
        }

        /// <summary>
        /// Linear interpolation
        /// </summary>
        /// <param name="v1">First value</param>
        /// <param name="v2">Second value</param>
        /// <param name="x">X value to interpolate</param>
        /// <returns>Interpolated value</returns>
        public static double Linear(double v1, double v2, double x)
        {
            return Linear(0, v1, 1, v2, x);
        }

        /// <summary>
        /// Bilinear interpolation in 2D
        /// </summary>
        /// <param name="v1">1st value</param>
        /// <param name="v2">2nd value</param>
        /// <param name="v3">3rd value</param>
        /// <param name="v4">4th value</param>
        /// <param name="x">X value to interpolate</param>
        /// <param name="y">Y value to interpolate</param>
        /// <returns>Interpolated value</returns>
        public static double Bilinear(double v1, double v2, double v3, double v4, double x, double y)
        {
            if (x < 0 || x > 1 || y < 0 || y > 1) return 0;
            return (v1 + (v2 - v1) * x + (v3 - v1) * y + (v1 - v2 - v3 + v4) * x * y);
        }

        static double[,] Bicubic(double[,] data, int outHeight, int outWidth)
        {
            int inHeight = data.GetLength(0);
            int inWidth = data.GetLength(1);

            double[,] result = new double[outHeight, outWidth];

            double inYstep = (double)outHeight / (inHeight - 1);
            double inXstep = (double)outWidth / (inWidth - 1);

            for (int y = 0; y < outWidth; ++y)
            {
                for (int x = 0; x < outHeight; ++x)
                {
                    int modX = (int)Math.Round((double)y / inXstep);
                    int modY = (int)Math.Round((double)x / inYstep);

                    if (modY < inHeight && modX < inWidth)
                    {
                        result[x, y] = data[modY, modX];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resamples 2D array
        /// </summary>
        /// <param name="type">Resampling method</param>
        /// <param name="data">Input data</param>
        /// <param name="outHeight">Vertical sise of the output data</param>
        /// <param name="outWidth">Horizontal size of the output data</param>
        /// <returns>Resampled data</returns>
        public static double[,] Resample2D(en2DResample type, double[,] data, int outHeight, int outWidth)
        {
            if (ContainsNaN(data))
                throw new ArgumentException("Input data contains NaNs");

            int inHeight = data.GetLength(0);
            int inWidth = data.GetLength(1);

            double[,] result = new double[outHeight, outWidth];

            switch (type)
            {
                case en2DResample.NearestNeighbor:
                    result = Bicubic(data, outHeight, outWidth);
                    break;
                case en2DResample.Bilinear:
                    Helpers.InterpolateWithNativeData(ref data, inHeight, inWidth, ref result, outHeight, outWidth);
                    break;
                case en2DResample.Cubic:
                    Helpers.InterpolateWithoutNativeData(ref data, inHeight, inWidth, ref result, outHeight, outWidth);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Interpolated the data on the positions specified in interpolate parameter
        /// </summary>
        /// <param name="data">Native data</param>
        /// <param name="interpolate">Interpolation (position) parameters</param>
        /// <returns>Interpolated data</returns>
        public static List<DataXY> InterpolateMissingData(List<DataXY> data, List<DataXY> interpolate)
        {
            List<DataXY> m_output = new List<DataXY>();
            List<int> distMatrix = new List<int>();

            for (int i = 0; i < interpolate.Count; ++i)
            {
                int minDist = int.MaxValue;

                //Compute distances from interpolate values to all data points
                for (int j = 0; j < data.Count; ++j)
                {
                    int x = interpolate[i].X - data[j].X;
                    int y = interpolate[i].Y - data[j].Y;

                    int res = x * x + y * y;
                    distMatrix.Add(res);
                    if (res < minDist)
                    {
                        minDist = res;
                    }
                }

                DataXY newPoint = new DataXY
                {
                    ChID = interpolate[i].ChID,
                    X = interpolate[i].X,
                    Y = interpolate[i].Y,
                    Value = 0
                };

                int mi = 0;
                for (int j = 0; j < distMatrix.Count; ++j)
                {
                    if (distMatrix[j] == minDist)
                    {
                        ++mi;
                        newPoint.Value += data[j].Value;
                    }
                }

                //Vypocitat prumer pokud existuije
                if (mi > 0)
                {
                    newPoint.Value /= mi;
                }

                m_output.Add(newPoint);

                distMatrix.Clear();
            }

            return m_output;
        }

        //NaN check
        private static bool ContainsNaN(double[,] data)
        {
            for (int i = 0; i < data.GetLength(0); ++i)
            {
                for (int j = 0; j < data.GetLength(1); ++j)
                {
                    if (double.IsNaN(data[i, j])) return true;
                }
            }
            return false;
        }
    }
}
