using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Clustering
{
	/// <summary>
	/// Provides methods for classification of multi-dimensional data into clusters.
	/// </summary>
	public interface IMultiDimClustering
	{
		Boolean EstimatesClusterNumber { get; }

		void SetClusterNumber(Int32 clusterNumber);

		/// <summary>
		/// Perform the clustering procedure.
		/// </summary>
		/// <param name="observations"></param>
		/// <returns>The list of cluster IDs. The cluster ID is a zero-based integer.</returns>
		List<Int32> PerformClustering(Matrix<Double> observations);

		List<(Int32, Double)> GetClusterMembershipWithConfidence(Matrix<Double> observations);

		List<List<(Int32, Double)>> GetAllClusterMembershipConfidences(Matrix<Double> observations);
	}
}
