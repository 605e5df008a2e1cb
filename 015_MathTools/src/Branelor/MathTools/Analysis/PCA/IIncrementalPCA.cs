using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
    /// <summary>
    /// A principal component analysis computed batch by batch.
    /// </summary>
    public interface IIncrementalPCA
    {
        void BeginBatch(int dataColumns);

        void ComputeNextBatch(Matrix<double> data);

        void EndBatch();

        void Transform(Matrix<double> matrix, enCenteringMethod centering, ref Matrix<double> output, int components = -1);
    }
}
