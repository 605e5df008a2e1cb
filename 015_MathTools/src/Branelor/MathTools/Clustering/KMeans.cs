using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Math.Decompositions;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Branelor.MathTools.MathNetHelpers;
using Branelor.MathTools.Statistics;


namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// Performs k-means clustering of data.
    /// </summary>
    public class KMeans : I1DClustering, IMultiDimClustering
    {
        /// <summary>
        /// Store the value added to the diagonal of a covariance matrix in each attempt to make it positive definite.
        /// </summary>
        private static double MinimumSquaredDifference = 1;


        /// <summary>
        /// Store the collection of clusters to which each observation belongs.
        /// </summary>
        private ClusterCollection _Clusters;

        /// <summary>
        /// Store the clusters that carry the observations sorted by its centroids.
        /// </summary>
        public ClusterCollection Clusters { get => _Clusters; set => _Clusters = value; }

        /// <summary>
        /// Gets or sets the seeding algorithm to use when initializing the collection of random observations.
        /// </summary>
        public ClusterCollection.enSeeding Seeding
        {
            get { return this.Clusters.Seeding; }
            set { this.Clusters.Seeding = value; }
        }


        /// <summary>
        /// Gets or sets the means of calculating distances between cluster centroids and observations.
        /// </summary>
        public ClusterCollection.DelegateDistance Distance
        {
            get { return this.Clusters.Distance; }
            set { this.Clusters.Distance = value; }
        }


        /// <summary>
        /// Store the maximal number of iterations the algorithm will perform until returning the intermediate cluster association even there has not been convergence.
        /// </summary>
        private int _MaxIterations;

        /// <summary>
        /// The maximum number of iterations performed.
        /// </summary>
        public int MaxIterations { get => _MaxIterations; set => _MaxIterations = value; }


        /// <summary>
        /// Store the tolerance, i.e., the acceptable difference between the distance between the cluster centroids of the last iteration to the cluster centroids of the current
        /// iteration of the algorithm. If the relative distances between centroids are below the tolerance value, the algorithm is presumed to have converged and will return.
        /// </summary>
        private double _Tolerance;

        /// <summary>
        /// The tolerance, i.e., the acceptable difference between the distance between the cluster centroids of the last iteration to the cluster centroids of the current
        /// iteration of the algorithm. If the relative distances between centroids are below the tolerance value, the algorithm is presumed to have converged and will return.
        /// </summary>
        public double Tolerance { get => _Tolerance; set => _Tolerance = value; }


        /// <summary>
        /// Creates a new instance of this KMeans clustering object tha initializes the specified number of centroids using Kmeans++ and calculates observation deviations
        /// using the Euclidean distance from the cluster centroids to each observation.
        /// </summary>
        /// <param name="clusters">The number of centroids to initialize.</param>
        public KMeans(int clusters)
        {
            this.Clusters = new ClusterCollection(clusters);
            this.Distance = MathNet.Numerics.Distance.Euclidean;
            this.Seeding = ClusterCollection.enSeeding.KMeansPlusPlus;
            this.MaxIterations = 1000;
            this.Tolerance = 1e-5;
        }

        /// <summary>
        /// Creates a new instance of this KMeans clustering object that initializes the specified number of centroids using Kmeans++ and calculates observation deviations
        /// using the specified distance function from the cluster centroids to each observation.
        /// </summary>
        /// <param name="clusters">The number of centroids to initialize.</param>
        public KMeans(int clusters, ClusterCollection.DelegateDistance distance)
        {
            this.Clusters = new ClusterCollection(clusters);
            this.Distance = distance;
            this.Seeding = ClusterCollection.enSeeding.KMeansPlusPlus;
            this.MaxIterations = 1000;
            this.Tolerance = 1e-5;
        }

        /// <summary>
        /// Performs single-dimensional clustering on the specified list and returns the list of group indexes for each corresponding entry of the argument.
        /// </summary>
        public List<int> PerformClustering(List<double> values)
        {
            DenseVector dv = DenseVector.OfEnumerable(values);
            DenseMatrix dm = DenseMatrix.OfRowVectors(dv);
            return this.PerformClustering(dm);
        }


        /// <summary>
        /// Gets a value indicating whether the kmeans class estimates the cluster number, which it does not.
        /// </summary>
        public bool EstimatesClusterNumber => false;


        /// <summary>
        /// Sets the number of clusters to be estimated by this algorithm.
        /// </summary>
        public void SetClusterNumber(int clusterNumber)
        {
            ClusterCollection.DelegateDistance distance = this.Distance;
            this.Clusters = new ClusterCollection(clusterNumber);
            this.Distance = distance;
            this.Seeding = ClusterCollection.enSeeding.KMeansPlusPlus;
        }


        /// <summary>
        /// Performs k-means clustering on the specified matrix of observations and returns the arrays of indices of the last cluster to which each observation is assigned.
        /// </summary>
        /// <param name="observations">The observation matrix, given with the observations in the columns of the matrix, and the measurements in the rows of the matrix.</param>
        /// <returns>The index of the cluster to which each observation is assigned.</returns>
        public List<int> PerformClustering(Matrix<double> observations)
        {
            if (this.Clusters.Count > observations.ColumnCount)
                throw new ArgumentException("The number of clusters inside the clustering base object is greater than the number of observations to classify.");

            if (this.Clusters.Count == 0 || this.Clusters.Any(m => m.Value.Centroid == null))
                this.Clusters.Initialize(observations);

            int iterations = 0;
            List<int> nearest = this.Clusters.Nearest(observations);
            bool finished = false;
            do
            {

                var newmeans = this.Clusters.ToDictionary(m => m.Key, m => Vector<double>.Build.Dense(observations.RowCount, 0));

                //now loop through each observation and assign them to the closest mean
                foreach (var obsvalue in observations.EnumerateColumnsIndexed())
                {
                    newmeans[nearest[obsvalue.Item1]].Add(obsvalue.Item2, newmeans[nearest[obsvalue.Item1]]);
                }

                //now calculate the new centroid for each cluster
                foreach (var key in newmeans)
                {
                    int count = nearest.Count(m => m == key.Key);
                    if (count > 0)
                        key.Value.Divide(count, key.Value);
                    else
                        this.Clusters[key.Key].Centroid.CopyTo(key.Value);
                }

                // Tick the algorithm (if we want to iterate more than that)
                iterations++;

                // Determine if we have converged
                finished = HasConvergenceOccurred(iterations, this.Clusters.Centroids, newmeans);

                // Update the clusters' centroids
                this.Clusters.SetCentroids(newmeans);

                // Update the nearest cluster each observation belongs to
                nearest = this.Clusters.Nearest(observations);

            } while (!finished);

            UpdateClustersBasedOnObservation(observations, nearest);
            return nearest;
        }

        /// <summary>
        /// Creates a multivariate normal distribution from the specified means and covariances; a covariance matrix that is not positive definite
        /// is regularized by repeatedly adding to its diagonal until its Cholesky decomposition succeeds.
        /// </summary>
        private static MultivariateNormalDistribution CalculateGaussianClusterMembershipProbability(double[] means, double[,] covariances)
        {
            CholeskyDecomposition cd = new CholeskyDecomposition(covariances, false, false, Accord.Math.MatrixType.Diagonal);
            bool firstStage = cd.IsPositiveDefinite;

            if (firstStage != true)
            {
                double d = MinimumSquaredDifference;
                if (d > 0)
                {
                    int size = covariances.GetLength(0);
                    while (!cd.IsPositiveDefinite)                      // Continue until the matrix is PD.
                    {
                        for (int i = 0; i < size; i++)                  // First, replace any non-finite elements.
                        {
                            for (int j = 0; j < size; j++)
                            {
                                if (double.IsNaN(covariances[i, j]) || double.IsInfinity(covariances[i, j]))
                                    covariances[i, j] = 0;
                            }

                            covariances[i, i] += d;
                        }

                        cd = new CholeskyDecomposition(covariances, false, true, Accord.Math.MatrixType.Diagonal);
                    }
                }
            }

            if(!cd.IsPositiveDefinite)
                throw new Accord.NonPositiveDefiniteMatrixException("Covariance matrix can't be made positive definite; an approximation was attempted using the least squares algorithm algorithm.");

            return new MultivariateNormalDistribution(means, covariances, true);
        }


        /// <summary>
        /// Gets the most likely cluster membership with some confidence
        /// </summary>
        public List<(int, double)> GetClusterMembershipWithConfidence(Matrix<double> observations)
        {
            var identities = new Dictionary<int, MultivariateNormalDistribution>();

            foreach(var cluster in this.Clusters.Values)
            {
                identities[cluster.ID] = new MultivariateNormalDistribution(cluster.Centroid.ToArray(), cluster.CovarianceMatrix.ToArray(), true);
            }

            List<(int ClusterIndex, double Confidence)> retval = new List<(int ClusterIndex, double Confidence)>(observations.ColumnCount);
            foreach(var observation in observations.EnumerateColumnsIndexed())
            {
                double[] values = observation.Item2.ToArray();
                var order = identities.Select(m => (m.Key, m.Value.ProbabilityDensityFunction(values))).OrderByDescending(m => m.Item2);
                retval.Add(order.First());
            }

            return retval;
        }

        /// <summary>
        /// Gets the confidences of membership in every cluster, ordered from the most to the least likely.
        /// </summary>
        public List<List<(int, double)>> GetAllClusterMembershipConfidences(Matrix<double> observations)
        {
            var identities = new Dictionary<int, MultivariateNormalDistribution>();

            foreach (var cluster in this.Clusters.Values)
            {
                identities[cluster.ID] = new MultivariateNormalDistribution(cluster.Centroid.ToArray(), cluster.CovarianceMatrix.ToArray(), true);
            }

            List<List<(int ClusterIndex, double Confidence)>> retval = new List<List<(int ClusterIndex, double Confidence)>>(observations.ColumnCount);
            foreach (var observation in observations.EnumerateColumnsIndexed())
            {
                double[] values = observation.Item2.ToArray();
                var order = identities.Select(m => (m.Key, m.Value.ProbabilityDensityFunction(values))).OrderByDescending(m => m.Item2);
                retval.Add(order.ToList());
            }

            return retval;
        }


        /// <summary>
        /// Updates the clusters with the observations once they have been determined.
        /// </summary>
        private void UpdateClustersBasedOnObservation(Matrix<double> observations, List<int> clusters)
        {
            foreach (var key in this.Clusters.Keys)
            {
                this.Clusters[key].MemberCount = clusters.Aggregate(0, (a, b) => { if (b == key) return a + 1; else return a; });

                if (this.Clusters[key].MemberCount > 0)
                {
                    // Calculate the covariances.
                    var cov = observations.EnumerateColumnsIndexed().Where(m => clusters[m.Item1] == key).Select(m => m.Item2);
                    DenseMatrix cm = DenseMatrix.OfColumnVectors(cov);

                    this.Clusters[key].CovarianceMatrix = cm.CovarianceMatrixAlongRow();
                }
            }
        }


        /// <summary>
        /// Determines whether the algorithm has converged by comparing the distance from the cluster centroids for the previous iteration and the means for the current iteration.
        /// </summary>
        /// <param name="iteration">The current iteration number.</param>
        /// <param name="means">The collection of cluster centroids from the last iteration.</param>
        /// <param name="newmeans">The collection of cluster centroids for the current iteration.</param>
        /// <returns>True if the algorithm has converged and may exit; otherwise, false.</returns>
        private bool HasConvergenceOccurred(int iteration, Dictionary<int, Vector<double>> means, Dictionary<int, Vector<double>> newmeans)
        {
            if (iteration >= this.MaxIterations)
                return true;

            foreach(var mean in means)
            {
                double d = this.Distance(mean.Value, newmeans[mean.Key]);
                double p1 = this.Distance(mean.Value, Vector<double>.Build.Dense(mean.Value.Count, 0));
                double d2 = this.Distance(newmeans[mean.Key], Vector<double>.Build.Dense(mean.Value.Count, 0));
                double relative = Math.Max(Math.Abs(p1), Math.Abs(d2));

                if (relative > 0 && Math.Abs(d / relative) >= this.Tolerance)
                    return false;

            }

            return true;
        }


        /// <summary>
        /// Performs k-means clustering on the specified matrix of observations and returns the arrays of indices of the last cluster to which each observation is assigned, and provides
        /// the total square error between the observation and the cluster in which the observation was placed.
        /// </summary>
        /// <param name="observations">The observation matrix, given with the observations in the columns of the matrix, and the measurements in the rows of the matrix.</param>
        /// <param name="error">The squared error from the sample to the cluster centroid.</param>
        /// <returns>The index of the cluster to which each observation is assigned.</returns>
        public List<int> PerformClustering(Matrix<double> observations, out double error)
        {
            List<int> retval = this.PerformClustering(observations);

            error = 0;
            for (int i = 0; i < retval.Count; i++)
            {
                error += this.Distance(observations.Column(i), this.Clusters[retval[i]].Centroid);
            }
            error = error / observations.ColumnCount;

            return retval;
        }


        /// <summary>
        /// Initializes the clusters with the specified dataset; this is required to reinitialize the cluster centroids before running a new iteration of the algorithm.
        /// </summary>
        public void Randomize(Matrix<double> observations)
        {
            this.Clusters.Initialize(observations);
        }
    }
}
