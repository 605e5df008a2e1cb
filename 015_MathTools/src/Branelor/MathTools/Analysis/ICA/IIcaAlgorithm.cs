using System.Threading;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.ICA
{
    /// <summary>
    /// An independent component analysis algorithm.
    /// </summary>
    public interface IIcaAlgorithm
    {
        /// <summary>
        /// Separates the columns of data into independent components.
        /// </summary>
        ICAResult Process(Matrix<double> data, CancellationToken token, int components = -1, Matrix<double> initial = null);
    }
}
