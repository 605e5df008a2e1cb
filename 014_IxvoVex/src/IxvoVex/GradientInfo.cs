/*
 * Holds per-cell X and Y gradients for a rows-by-columns grid, prefilled with NaN so cells that
 * Gradient.Compute skips stay marked, plus the largest vector length, which starts at 0.
 */
namespace IxvoVex
{
	public class GradientInfo
	{
		#region Properties

		public int Rows { get; }
		public int Cols { get; }
		public double[,] GradientY { get; }
		public double[,] GradientX { get; }
		public double MaxVectorLength { get; set; }

		#endregion


		#region Constructor

		public GradientInfo(int rows, int columns)
		{
			Rows = rows;
			Cols = columns;
			GradientY = new double[Rows, Cols];
			GradientX = new double[Rows, Cols];

			for (var i = 0; i < Rows; i++)
			{
				for (var j = 0; j < Cols; j++)
				{
					GradientY[i, j] = double.NaN;
					GradientX[i, j] = double.NaN;
				}
			}
		}

		#endregion
	}
}
