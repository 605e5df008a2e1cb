/*
 * Scores a k-means clustering of column-wise samples as the ratio of clusters to samples plus the
 * squared distance of each sample to its nearest centroid, relative to the data's total squared
 * magnitude.
 */
using System.Linq;
using Branelor.MathTools.Clustering;

namespace Branelor.MathTools.Optimization
{
    public static class MinimumDescriptionLength
    {
        public static double MDLforKMeans(KMeans clustering, MathNet.Numerics.LinearAlgebra.Matrix<double> data )
        {
            var labeling = clustering.Clusters.Nearest(data);

            var sampleAmplitude = System.Math.Pow(data.FrobeniusNorm(), 2);

            var errorAmplitude =
                labeling.Select((t, i) =>
                                    System.Math.Pow(
                                        clustering.Clusters.Distance(clustering.Clusters.Centroids[t], data.Column(i)),
                                        2)).Sum();

            // Example: 4 clusters over 200 columns contribute 0.02, and the error share is added
            // to that.
            return (double)clustering.Clusters.Count/(double)data.ColumnCount + (errorAmplitude/sampleAmplitude);
        }
    }
}
