using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

using Branelor.MathTools.MathNetHelpers;

namespace Branelor.MathTools.Analysis.ICA
{
    /// <summary>
    /// A fast, exact and robust implementation of Independent Component Analysis.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This is an implementation of the FastICA algorithm developed at Helsinki University of Technology.
    /// The algorithm used is the symmetric one, due to the reasons outlined in the FastICA paper.
    /// </para>
    /// <para>
    /// The implementation has not been generified. It only handles double observations.
    /// </para>
    /// <para>
    /// The algorithm assumes that observations map to rows of the input data matrix. So if there are a
    /// total of M rows of N-dimensional observations, the input matrix has dimension:
    /// Matrix(observations) = MxN: M Observations, with N dimensions each.
    /// </para>
    /// </remarks>
    public class FastICATallMatrix : Branelor.MathTools.Analysis.ICA.FastICA
    {
        public ICAResult Process(Branelor.MathTools.MathNetHelpers.TallMatrix data, System.Threading.CancellationToken token, int components = -1, MathNet.Numerics.LinearAlgebra.Matrix<double> initial = null, bool batched = false)
        {
            if(token.IsCancellationRequested)
            {
                throw new System.Threading.Tasks.TaskCanceledException();
            }
        
            ICAResult result = new ICAResult();
            Matrix<double> C;
            TallMatrix covMat = data.WhiteningAlongColumn(out C, true);

            TallMatrix whitened = covMat;
            if(components == -1)
            {
                components = data.ColumnCount;
            }
            if(initial == null)
            {
                initial = Matrix<double>.Build.Random(components, data.ColumnCount);
            }
            Matrix<double> demixingMatrix = batched ? this.BatchEstimate(whitened, token, components, initial) 
                                                    : this.Estimate(whitened, token, components, initial);
            demixingMatrix = C.TransposeAndMultiply(demixingMatrix);
            result.DemixingMatrix = demixingMatrix;

            Matrix<double> mixingMatrix = result.DemixingMatrix.PseudoInverse();
            result.MixingMatrix = mixingMatrix;
            if(token.IsCancellationRequested)
            {
                throw new System.Threading.Tasks.TaskCanceledException();
            }

            result.SourceSignal = new List<Vector<double>>();
            for(int i = 0; i < result.DemixingMatrix.ColumnCount; i++)
            {
                // Get the corresponding row (or column)
                result.SourceSignal.Add(data.Multiply(result.DemixingMatrix.Column(i)));
            }
            return result;
        }

        private TallMatrix DiagonalMatrix(TallMatrix matrix)
        {
            TallMatrix diagonal = new TallMatrix();
            foreach(Matrix<double> mat in matrix.GetMatrices())
            {
                // Initialize the matrix
                diagonal.Append(DenseMatrix.Create(mat.RowCount, mat.ColumnCount, 0.0d));
            }
            return diagonal;

        }

        private TallMatrix ComponentBuffer(TallMatrix matrix, int components)
        {
            TallMatrix buffer = new TallMatrix();
            foreach(Matrix<double> mat in matrix.GetMatrices())
            {
                buffer.Append(DenseMatrix.Create(mat.RowCount, components, 0.0d));
            }
            return buffer;
        }

        /// <summary>
        /// Estimates the solution (equation-space)
        /// </summary>
        /// <param name="matrix">The whitened data.</param>
        /// <param name="token">The cancellation token.</param>
        /// <param name="components">The number of components to estimate.</param>
        /// <param name="W">The initial estimate.</param>
        /// <returns></returns>
        private Matrix<double> Estimate(TallMatrix matrix, CancellationToken token, int components, Matrix<double> W)
        {
            if(token.IsCancellationRequested)
            {
                throw new System.Threading.Tasks.TaskCanceledException();
            }

            // HUT: Helsinki University of Technology
            // Use FastICA

            Matrix<double> W1 = W;
            Matrix<double> A = Matrix<double>.Build.Dense(components, components);

            // Cache column wise mean
            Vector<double> GDashSum = DenseVector.Create(components, 0.0d);
            bool converged = false;
            this.hasConverged = false;
            this.numIterations = 0;

            // Cache these matrices as this may be used over and over
            TallMatrix temp = this.ComponentBuffer(matrix, components);
            TallMatrix squared = this.ComponentBuffer(matrix, components);

            Matrix<double> squaredProduct = DenseMatrix.Create(matrix.ColumnCount, components, 0.0);
            while(!converged)
            {
                if(token.IsCancellationRequested)
                {
                    throw new System.Threading.Tasks.TaskCanceledException();
                }
                // Equation (2) from HUT Report A41
                Eigen(components, W1, ref A);
                W1 = A.Multiply(W1);
                double diff = MeasureDifference(W, W1);
                if(this.numIterations > 0)
                {
                    if((1.0 - diff) < this.Tolerance || this.numIterations >= this.MaxIterations)
                    {
                        this.hasConverged = (this.numIterations < this.MaxIterations) ? true : false;
                        converged = true;
                        break;
                    }
                }
                W = W1;
                ++this.numIterations;
                // Equation (3)
                matrix.TransposeAndMultiply(W, temp);

                GDashProcess(temp, squared, GDashSum);
                matrix.TransposeThisAndMultiply(squared, squaredProduct);

                double sampleCount = (double)matrix.RowCount;
                squaredProduct.Divide(sampleCount, squaredProduct);
                W1 = Matrix<double>.Build.Dense(components, matrix.ColumnCount);
                for(int i = 0; i < components; ++i)
                {
                    W1.SetRow(i, (squaredProduct.Column(i) - (W.Row(i).Multiply(GDashSum[i]))));
                }
            }
            return W1;
        }

        /// <summary>
        /// Estimates the solution (equation-space), processing the data block by block.
        /// </summary>
        /// <param name="matrix">The whitened data.</param>
        /// <param name="token">The cancellation token.</param>
        /// <param name="components">The number of components to estimate.</param>
        /// <param name="W">The initial estimate.</param>
        /// <returns></returns>
        private Matrix<double> BatchEstimate(TallMatrix matrix, CancellationToken token, int components, Matrix<double> W)
        {
            if(token.IsCancellationRequested)
            {
                throw new System.Threading.Tasks.TaskCanceledException();
            }

            // HUT: Helsinki University of Technology
            // Use FastICA

            Matrix<double> W1 = W;
            Matrix<double> A = Matrix<double>.Build.Dense(components, components);

            // Cache column wise mean
            Vector<double> meanBuffer = DenseVector.Create(W.ColumnCount, 0.0d);
            bool converged = false;
            this.hasConverged = false;
            this.numIterations = 0;

            // Cache these matrices as this may be used over and over
            Matrix<double> squareProdBuffer = DenseMatrix.Create(matrix.ColumnCount, matrix.ColumnCount, 0.0d);

            Matrix<double> temp = null;
            Matrix<double> squared = null;
            while(!converged)
            {
                if(token.IsCancellationRequested)
                {
                    throw new System.Threading.Tasks.TaskCanceledException();
                }
                // Equation (2) from HUT Report A41
                Eigen(components, W1, ref A);
                W1 = A.Multiply(W1);
                double diff = MeasureDifference(W, W1);
                if(this.numIterations > 0)
                {
                    if((1.0 - diff) < this.Tolerance || this.numIterations >= this.MaxIterations)
                    {
                        this.hasConverged = (this.numIterations < this.MaxIterations) ? true : false;
                        converged = true;
                        break;
                    }
                }
                W = W1;
                ++this.numIterations;

                squareProdBuffer.Clear();
                meanBuffer.Clear();
                
                foreach(Matrix<double> tmat in matrix.GetMatrices())
                {
                    GetResized(tmat, ref temp);
                    // Equation (3)
                    tmat.TransposeAndMultiply(W, temp);

                    GetResized(tmat, ref squared);
                    meanBuffer.Add(GDashProcess(temp, squared), meanBuffer);
                    squareProdBuffer.Add(tmat.TransposeThisAndMultiply(squared), squareProdBuffer);
                }

                meanBuffer.Divide(matrix.RowCount, meanBuffer);
                squareProdBuffer.Divide(matrix.RowCount, squareProdBuffer);
                W1 = Matrix<double>.Build.Dense(components, matrix.ColumnCount);
                for(int i = 0; i < components; ++i)
                {
                    W1.SetRow(i, (squareProdBuffer.Column(i) - (W.Row(i).Multiply(meanBuffer[i]))));
                }
            }
            return W1;
        }

        /// <summary>
        /// Makes sure the buffer has the same dimensionality as the given matrix.
        /// </summary>
        /// <param name="same"></param>
        /// <param name="resize"></param>
        static private void GetResized(Matrix<double> same, ref Matrix<double> resize)
        {
            Matrix<double> m = resize;
            while(m != null)
            {
                if(same.ColumnCount != resize.ColumnCount)
                {
                    break;
                }
                if(same.RowCount != resize.RowCount)
                {
                    break;
                }
                return;
            }
            resize = Matrix<double>.Build.SameAs(same);
        }

        /// <summary>
        /// Computes the symmetric decorrelation matrix of the given vectors.
        /// </summary>
        /// <param name="components"></param>
        /// <param name="vectors"></param>
        /// <param name="result"></param>
        static private void Eigen(int components, Matrix<double> vectors, ref Matrix<double> result)
        {
            Matrix<double> vectorsT;
            Vector<double> values;
            SvdHelper.ComputeSvd(vectors, out vectorsT, out values);
            for(int i = 0; i < components; ++i)
            {
                for(int k = 0; k < components; ++k)
                {
                    double sum = 0.0;
                    for(int j = 0; j < values.Count; ++j)
                    {
                        double v = values[j];
                        if(v == 0.0)
                        {
                            continue;
                        }
                        sum += (vectorsT[i, j] * vectorsT[k, j]) / v;
                    }
                    result[i, k] = sum;
                }
            }
        }

        /// <summary>
        /// Determines the G and G-dash scaling matrices.
        /// </summary>
        /// <param name="view">The current view of the whitened, transposed matrix.</param>
        /// <param name="squaredView">The 'squared' variant of view.</param>
        /// <param name="means">The mean vector to fill in.</param>
        static private void GDashProcess(TallMatrix view, TallMatrix squaredView, Vector<double> means)
        {
            // View is the transposed, underlying data as transposetimes(u) * view (see above).
            // Each of the G and G-dash matrices are just 'squared matrices', averaged for each
            // column of the underlying, whitened, transposed data.
            view.PointwiseMultiply(view, squaredView);

            // and average across to obtain the "mean"
            squaredView.ColumnMeans().Multiply(3.0d, means);

            // Post-process
            squaredView.PointwiseMultiply(view, squaredView);
        }

        /// <summary>
        /// Determines the G and G-dash values for a single block.
        /// </summary>
        /// <param name="m1"></param>
        /// <param name="m2"></param>
        /// <returns></returns>
        static private Vector<double> GDashProcess(Matrix<double> m1, Matrix<double> m2)
        {
            m1.PointwiseMultiply(m1, m2);
            Vector<double> result = m2.ColumnSums().Multiply(3.0d);
            m2.PointwiseMultiply(m1, m2);
            return result;
        }
        
        /// <summary>
        /// According to the HUT report A41 this is the additional correction to the convergence.
        /// </summary>
        /// <param name="vector1"></param>
        /// <param name="vector2"></param>
        /// <returns></returns>
        static private double MeasureDifference(Matrix<double> vector1, Matrix<double> vector2)
        {
            return vector2.TransposeAndMultiply(vector1).Diagonal().AbsoluteMinimum();
        }
    }
}
