/*
 * Computes finite-difference gradients of a 2D grid of values, at every cell or only where a mask
 * is true. For each chosen cell it takes the derivative along rows (Y) and along columns (X),
 * stores both in a GradientInfo and tracks the largest vector length. Cells that are not chosen
 * keep the NaN preset by GradientInfo.
 */
using System;

namespace IxvoVex
{
	public static class Gradient
	{
		#region Public compute methods

		public static GradientInfo Compute(double[,] values)
		{
			var pointsToCompute = new bool[values.GetLength(0), values.GetLength(1)];

			for (var row = 0; row < pointsToCompute.GetLength(0); row++)
			{
				for (var col = 0; col < pointsToCompute.GetLength(1); col++)
				{
					pointsToCompute[row, col] = true;
				}
			}

			return Compute(values, pointsToCompute);
		}

		public static GradientInfo Compute(double[,] values, bool[,] pointsToCompute)
		{
			var gradientInfo = new GradientInfo(values.GetLength(0), values.GetLength(1));
			for (var row = 0; row < gradientInfo.Rows; row++)
			{
				for (var col = 0; col < gradientInfo.Cols; col++)
				{
					// pointsToCompute must be at least as large as values; skipped cells stay NaN
					// and leave MaxVectorLength untouched.
					if (!pointsToCompute[row, col])
					{
						continue;
					}

					gradientInfo.GradientY[row, col] = GetGradientY(values, row, col, gradientInfo.Rows);
					gradientInfo.GradientX[row, col] = GetGradientX(values, col, row, gradientInfo.Cols);

					var vectorLength = Math.Sqrt(
						gradientInfo.GradientY[row, col] * gradientInfo.GradientY[row, col] +
						gradientInfo.GradientX[row, col]* gradientInfo.GradientX[row, col]);

					// A NaN length never passes this comparison, so NaN inputs cannot raise the
					// maximum.
					if (vectorLength > gradientInfo.MaxVectorLength)
					{
						gradientInfo.MaxVectorLength = vectorLength;
					}
				}
			}

			return gradientInfo;
		}

		#endregion


		#region Private 1D methods

		private static double GetGradientX(double[,] rowValues, int index, int row, int totalLength)
		{
			if (totalLength < 2)
			{
				return 0;
			}
			// Forward difference at the first index, backward at the last, central between, e.g.
			// [1, 4, 9] gives 3, 4 and 5; fewer than two points give 0.
			switch (index)
			{
				case 0:
					return rowValues[row, index + 1] - rowValues[row, index];
				default:
					if (index == totalLength - 1)
					{
						//backward difference
						return rowValues[row, index] - rowValues[row, index - 1];
					}
					//central difference
					return (rowValues[row, index + 1] - rowValues[row, index - 1]) / 2;
			}
		}

		private static double GetGradientY(double[,] colValues, int index, int col, int totalLength)
		{
			if (totalLength < 2)
			{
				return 0;
			}
			switch (index)
			{
				case 0:
					return colValues[index + 1, col] - colValues[index, col];
				default:
					if (index == totalLength - 1)
					{
						//backward difference
						return colValues[index, col] - colValues[index - 1, col];
					}
					//central difference
					return (colValues[index + 1, col] - colValues[index - 1, col]) / 2;
			}
		}

		#endregion
	}
}
