/*
 * Holds a kernel density estimate: its bandwidth, and density values indexed to match the grid
 * points they were evaluated at.
 */
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Statistics
{
    public class KernelDensityEstimate
    {
        public double Bandwidth { get; set; }
        public Vector<double> Density { get; set; }
        public Vector<double> CDF { get; set; }
        public Vector<double> GridPoints { get; set; }
    }
}
