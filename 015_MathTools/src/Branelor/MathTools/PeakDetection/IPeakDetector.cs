using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.PeakDetection
{
	/// <summary>
	/// This interface provides methods for peak detection in signals.
	/// </summary>
	public interface IPeakDetector
	{
		/// <summary>
		/// The time stamp of the data vector.
		/// </summary>
		Int64 Tick { get; set; }

		/// <summary>
		/// The minimum peak height.
		/// </summary>
		Double MinPeakHeight { get; set; }

		/// <summary>
		/// Finds local maxima in a vector.
		/// </summary>
		/// <param name="data">The input vector.</param>
		/// <returns>The positions of all maxima, including their heights.</returns>
		IEnumerable<Peak> FindPeaks(Vector<Double> data);
	}
}
