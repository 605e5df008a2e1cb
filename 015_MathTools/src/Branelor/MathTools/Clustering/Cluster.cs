/*
 * Implements k-means-style clustering state: each Cluster holds a centroid, member count and
 * covariance under a fixed ID, and ClusterCollection keys the clusters by IDs 0 to count-1.
 * Initialize seeds the centroids from a matrix whose columns are observations, either by a random
 * pick of distinct columns or by k-means++ sampling. Nearest then maps every observation to the ID
 * of its closest centroid under the chosen distance delegate. SetCentroids is the shared step
 * through which both seeding paths write their results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Clustering
{
    public class Cluster
    {
        /// <summary>
        /// Stays null until a seeding path or SetCentroids assigns it; Nearest reads it for every
        /// cluster.
        /// </summary>
        private Vector<double> _Centroid;
        private int _MemberCount;
        private readonly int _ID;
        private Matrix<double> _Covariance;

        public Vector<double> Centroid { get { return _Centroid; } set { _Centroid = value; } }
        public int MemberCount { get { return _MemberCount; } set { _MemberCount = value; } }
        public int ID { get { return _ID; } }
        public Matrix<double> CovarianceMatrix { get { return _Covariance; } set { _Covariance = value; } }
        public Cluster(int id) { _ID = id; }
    }
    public class ClusterCollection : Dictionary<int, Cluster>
    {
        public delegate double DelegateDistance(Vector<double> p0, Vector<double> p1);
        /// <summary>
        /// Eigenmedian has the same underlying value as KMeansPlusPlusFixed, so Initialize seeds it
        /// the same reproducible way.
        /// </summary>
        public enum enSeeding { Random, KMeansPlusPlus, KMeansPlusPlusFixed, Eigenmedian = KMeansPlusPlusFixed }

        private DelegateDistance _Distance;
        private enSeeding _Seeding;

        /// <summary>
        /// Builds a new dictionary on every read, so a loop that reads it again sees any centroid
        /// set since the previous read.
        /// </summary>
        public Dictionary<int, Vector<double>> Centroids { get { return this.ToDictionary(c => c.Key, c => c.Value.Centroid); } }
        public DelegateDistance Distance { get { return _Distance; } set { _Distance = value; } }
        public enSeeding Seeding { get { return _Seeding; } set { _Seeding = value; } }
        public Dictionary<int, Matrix<double>> Covariances { get { return this.ToDictionary(c => c.Key, c => c.Value.CovarianceMatrix); } }

        public ClusterCollection(int clusters)
        {
            Distance = MathNet.Numerics.Distance.Euclidean;
            for (int i = 0; i < clusters; i++)
            {
                Cluster Temp = new Cluster(i);
                Add(i, Temp);
            }
        }
        /// <summary>
        /// Only the given keys are updated; the dictionary indexer throws if a key has no cluster
        /// here.
        /// </summary>
        public void SetCentroids(Dictionary<int, Vector<double>> centroids)
        {
            foreach (int i in centroids.Keys)
            {
                this[i].Centroid = centroids[i];
            }
        }
        public List<int> Nearest(Matrix<double> observations)
        {
            // A single-row matrix is treated as one-dimensional data: the row holds one value per
            // observation and takes the midpoint path.
            if (observations.RowCount == 1) return Nearest(observations.Row(0));
            List<int> Result = new List<int>();
            foreach (Vector<double> Current in observations.EnumerateColumns())
            {
                double Minimum = double.MaxValue;
                int ClusterId = -1;
                foreach (KeyValuePair<int, Vector<double>> Pair in Centroids)
                {
                    // Strict less-than keeps the first centroid found on ties, and an observation
                    // is tagged -1 only if no distance is below double.MaxValue.
                    double Temp = Distance.Invoke(Pair.Value, Current);
                    if (Temp < Minimum)
                    {
                        Minimum = Temp;
                        ClusterId = Pair.Key;
                    }
                }
                Result.Add(ClusterId);
            }
            return Result;
        }
        /// <summary>
        /// Compares each value with the first coordinate of every centroid. With sorted centroid
        /// values 1, 5 and 9, the boundaries are 3, 7 and double.MaxValue, so 6 goes to the
        /// centroid at 5.
        /// </summary>
        private List<int> Nearest(Vector<double> observation)
        {
            if (Centroids.Count < 2)
            {
                return Enumerable.Repeat(0, observation.Count).ToList();
            }
            else
            {
                List<int> result = new List<int>();
                // When two centroids share a first coordinate, only the first such cluster ID is
                // kept, so that value always maps to it.
                var distDictionary = Centroids.GroupBy(p => p.Value[0]).ToDictionary(g => g.Key, g => g.First().Key);
                List<double> dists = Centroids.Values.Select(v => v[0]).ToList();
                dists.Sort();
                List<double> distHalfWay = new List<double>();
                for (int i = 0; i < dists.Count - 1; i++)
                {
                    distHalfWay.Add((dists[i] + dists[i + 1]) / 2);
                }
                // The final boundary catches every value above the last midpoint.
                distHalfWay.Add(double.MaxValue);
                List<int> clusterId = dists.Select(v => distDictionary[v]).ToList();

                foreach (double d in observation)
                {
                    for (int i = 0; i < distHalfWay.Count; i++)
                    {
                        if (distHalfWay[i] > d)
                        {
                            result.Add(clusterId[i]);
                            break;
                        }
                    }
                }
                return result;
            }
        }
        public void Initialize(Matrix<double> observations)
        {
            switch (Seeding)
            {
                case enSeeding.Random:
                    InitRandom(observations);
                    break;
                case enSeeding.KMeansPlusPlus:
                    InitKMPP(observations);
                    break;
                case enSeeding.KMeansPlusPlusFixed:
                    InitKMPP(observations, true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        private void InitRandom(Matrix<double> observations)
        {
            // Requires at least as many observation columns as clusters, because each key takes
            // the next entry of the permutation.
            MathNet.Numerics.Permutation Permutation = new MathNet.Numerics.Permutation(MathNet.Numerics.Combinatorics.GeneratePermutation(observations.ColumnCount));
            int j = 0;
            Dictionary<int, Vector<double>> Initializations = new Dictionary<int, Vector<double>>();
            foreach (int i in Keys)
            {
                Initializations[i] = observations.Column(Permutation[j]);
                j++;
            }
            SetCentroids(Initializations);
        }
        private void InitKMPP(Matrix<double> observations, bool fixedSeed = false)
        {
            Dictionary<int, Vector<double>> Initializations = new Dictionary<int, Vector<double>>();

            // A fixed seed makes the KMeansPlusPlusFixed result repeatable for the same
            // observations.
            Random rnd = fixedSeed ? new Random(42) : new Random();
            int firstSeedCandidateIndex = rnd.Next(observations.ColumnCount);

            // Later steps read keys 0 to Count-1, so this path assumes the collection uses those
            // keys.
            Initializations[0] = observations.Column(firstSeedCandidateIndex); //first seed is chosen randomly with uniform distribution.

            List<double> distanceStorage = Enumerable.Repeat<double>(double.MaxValue, observations.ColumnCount).ToList();
            ///compute distance of each observation to closest seed.
            for (int k = 1; k < Count; k++)
            {
                // Squared distances to the newest seed only; the Zip with Math.Min below keeps
                // each observation's minimum over all chosen seeds.
                var temp = observations.EnumerateColumns().Select(observation => Distance.Invoke(Initializations[k - 1], observation)).Select(Q => Q * Q);
                distanceStorage = distanceStorage.Zip(temp, Math.Min).ToList();

                //now we choose the observation of the next seed at random according to
                //the distribution defined by their previously computed distance,
                //where random observations that are close to an already chosen seed are weighted less.
                double sum = distanceStorage.Sum();
                // Roulette selection over the squared distances. For weights 1, 4, 0, 5 (sum 10)
                // and toFind 6, the running sums are 1, 5, 5 and 10, so index 3 is chosen;
                // zero-weight columns, such as those already chosen, are passed over.
                double toFind = rnd.NextDouble() * sum;
                int index = 0;
                double accumulated = distanceStorage[0];
                while (accumulated < toFind)
                {
                    index++;
                    accumulated += distanceStorage[index];
                }
                Initializations[k] = observations.Column(index);
            }
            SetCentroids(Initializations);
        }
    }
}
