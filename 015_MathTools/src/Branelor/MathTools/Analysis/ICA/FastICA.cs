/*
 * Estimates independent components. Process whitens the data, then icaEstimationTPL runs a
 * symmetric fixed-point iteration with a cubic non-linearity to find an unmixing matrix in
 * whitened space. Process maps that matrix back through the whitening transform, takes its
 * pseudo-inverse as the mixing matrix, and projects the raw data onto each demixing column to get
 * one source signal per component. Inside the loop, calculateUPT decorrelates the rows,
 * applyNonlinearity supplies the update terms and calculateDifference drives the stopping test.
 * HasConverged and NumIterations are reset at the start of every iteration run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;
using Branelor.MathTools.MathNetHelpers;

namespace Branelor.MathTools.Analysis.ICA
{
	public class FastICA : IIcaAlgorithm
	{
		/// <summary>
		/// Iteration cap; when it is reached the loop stops and HasConverged reports false.
		/// </summary>
		private int maxIterations = 1000;

		/// <summary>
		/// The loop stops once every row of the new estimate, dotted with its previous row, is
		/// within this distance of 1 in absolute value.
		/// </summary>
		private double tolerance = 0.0001;

		protected bool hasConverged;

		protected int numIterations;

		public bool HasConverged
		{
			get { return hasConverged; }
		}

		public int NumIterations
		{
			get { return numIterations; }
		}

		public int MaxIterations
		{
			get { return maxIterations; }
			set { maxIterations = value; }
		}

		public double Tolerance
		{
			get { return tolerance; }
			set { tolerance = value; }
		}

		public ICAResult Process(Matrix<double> data, CancellationToken token, int components = -1, Matrix<double> initial = null)
		{
			if (token.IsCancellationRequested)
				throw new TaskCanceledException();

			var result = new ICAResult();

			#region 1. Whitening

			Matrix<double> zToX = null;

			var whitenedData = data.WhiteningAlongColumn(out zToX, true);

			#endregion

			#region 2. FastICA iterations

            // -1 means one component per data column.
            if (components == -1)
                components = data.ColumnCount;

			// The random start has one row per component and one column per data column, the row
			// layout the loop uses for wz.
			if (initial == null)
				initial = Matrix<double>.Build.Random(components, data.ColumnCount);

			var B = icaEstimationTPL(whitenedData, token, components, initial);

			// Revert from whitened space to observation space
            B = zToX.TransposeAndMultiply(B);

			result.DemixingMatrix = B;

			// Calculate the InverseMatrix and
			// Mixing matrix B^{-1} (the pseudo-inverse when there are fewer components than columns)
			Matrix<double> invB = result.DemixingMatrix.PseudoInverse();

			result.MixingMatrix = invB;

			// Get the result of FastICA and recovery the data
			// from the least ICA iteration
			if (token.IsCancellationRequested)
				throw new TaskCanceledException();
			result.SourceSignal = new List<Vector<double>>();
			// Each source signal is the raw data, not the whitened data, times one demixing
			// column, so it has one entry per data row.
			for (var i = 0; i < result.DemixingMatrix.ColumnCount; i++)
			{
                result.SourceSignal.Add(data.Multiply(result.DemixingMatrix.Column(i)));
            }

            #endregion

            return result;
		}

        private Matrix<double> orthogonalize(Matrix<double> B)
        {
            return Matrix<double>.Build.SameAs(B);
        }

		private Matrix<double> icaEstimationTPL(Matrix<double> whiteningData, CancellationToken token, int i, Matrix<double> initial)
		{
            if (token.IsCancellationRequested)
				throw new TaskCanceledException();

			var n = whiteningData.RowCount;
			var p = whiteningData.ColumnCount;

            hasConverged = false;
            numIterations = 0;

			// wz holds the previous estimate and ws the current one; ws is rebuilt as a new matrix
			// on each step, so after wz = ws the update never writes into wz.
			var wz = initial;
			var ws = initial;
			var temp = Matrix<double>.Build.Dense(i, i);

            var wx = Matrix<double>.Build.Dense(n, i);
            var gwx = Matrix<double>.Build.Dense(n, i);
			var update = DenseMatrix.Create(p, i, 0);
			var e = DenseVector.Create(i, 0);

			while (true)
			{
                if (token.IsCancellationRequested)
					throw new TaskCanceledException();

                // Symmetric decorrelation: ws <- (ws * t(ws))^(-1/2) * ws
                calculateUPT(i, ws, ref temp);

				ws = temp.Multiply(ws);

				// check if the algorithm converged from last iteration.
				var lim = calculateDifference(wz, ws);
				// The first pass is skipped because wz is still the undecorrelated start, so the
				// test only begins after one fixed-point step.
				if (numIterations > 0)
				{
					// Example: with tolerance 0.0001, a smallest absolute diagonal of 0.99995
					// gives 0.00005 and stops the loop.
					if ((1 - lim) < tolerance || numIterations >= maxIterations)
					{
						// Reaching the cap counts as not converged, even if the tolerance test
						// also passed on that pass.
						hasConverged = (numIterations < maxIterations);
						break;
					}
				}

				wz = ws;

				numIterations++;

				// Fixed-point step with the cubic non-linearity:
				// ws <- t(X) %*% g(X %*% t(wz)) / n - diag(E[g'(X %*% t(wz))]) %*% wz
				whiteningData.TransposeAndMultiply(wz, wx);
				applyNonlinearity(wx, gwx, e);
				whiteningData.TransposeThisAndMultiply(gwx, update);
				// Dividing by the row count n turns the column sums into sample means.
				update.Divide(n, update);

				ws = Matrix<double>.Build.Dense(i, p);
				for (var row = 0; row < i; row++)
					ws.SetRow(row, update.Column(row) - wz.Row(row).Multiply(e[row]));
			}

			return ws;
		}

		/// <summary>
		/// Writes the sum over k of u[row,k]*u[col,k]/s[k] into target_matrix, skipping zero
		/// entries of s so that no division by zero occurs. Only the leading n by n block is
		/// written.
		/// </summary>
		private static void calculateUPT(int n, Matrix<double> ws, ref Matrix<double> target_matrix)
		{
			SvdHelper.ComputeSvd(ws, out var u, out var s);

            for (var row = 0; row < n; row++)
            {
                for (var col = 0; col < n; col++)
                {
                    var value = 0.0;
                    for (var k = 0; k < s.Count; k++)
                    {
                        if (s[k] != 0.0)
                            value += u[row, k] * u[col, k] / s[k];
                    }
                    target_matrix[row, col] = value;
                }
            }
		}

		/// <summary>
		/// gwx first holds the squares so their column means can give 3*E[wx^2], and is then
		/// overwritten in place by the cubes, so the three steps must stay in this order.
		/// </summary>
		private static void applyNonlinearity(Matrix<double> wx, Matrix<double> gwx, Vector<double> derivativeMeans)
		{
			// gwx <- wx^2
			wx.PointwiseMultiply(wx, gwx);

			// E[g'(wx)] = 3 * mean(wx^2)
			gwx.ColumnMeans().Multiply(3.0, derivativeMeans);

			// gwx <- wx^3
			gwx.PointwiseMultiply(wx, gwx);
		}

		/// <summary>
		/// Sign flips are ignored, so a row that only changed sign still counts as matched.
		/// </summary>
		private static double calculateDifference(Matrix<double> wz, Matrix<double> ws)
		{
			// w*-new %*% t(old) <- (wz) * t(ws)
			var match = ws.TransposeAndMultiply(wz)
				.Diagonal();

			return match.AbsoluteMinimum();
		}
	}
}
