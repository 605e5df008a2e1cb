using System.Collections.Generic;

namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// Provides classification of one-dimensional data into clusters.
    /// </summary>
    public interface I1DClustering
    {
        /// <summary>
        /// Perform the clustering procedure.
        /// </summary>
        /// <returns>The zero-based cluster ID of each value.</returns>
        List<int> PerformClustering(List<double> values);
    }
}
