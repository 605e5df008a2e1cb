using System.Collections.Generic;

using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.ICA
{
    public class ICAResult
    {
        private Matrix<double> _demix;
        private Matrix<double> _mix;
        private List<Vector<double>> _sources;

        /// <summary>
        /// The demixing matrix: This takes the observed signal and produces signals
        /// composed of independent sources.
        /// </summary>
        public Matrix<double> DemixingMatrix
        {
            get { return _demix; }
            set { _demix = value; }
        }
        /// <summary>
        /// The mixing matrix: This takes N-dimensional signals of independent sources and produces
        /// K-dimensional mixed signals.
        /// </summary>
        public Matrix<double> MixingMatrix
        {
            get { return _mix; }
            set { _mix = value; }
        }

        /// <summary>
        /// The produced sources as estimated by the ICA algorithm.
        /// </summary>
        public List<Vector<double>> SourceSignal
        {
            get { return _sources; }
            set { _sources = value; }
        }
        
        /// <summary>
        /// Determines the number of components the result is composed of.
        /// </summary>
        public int ComponentCount { get { return (SourceSignal == null) ? 0 : SourceSignal.Count; } }
    }
}
