using System;
using System.Linq;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;


namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// Contains classes and methods for computing functions on networks with components.
    /// </summary>
    public static class NetworkComponents
    {
        /// <summary>
        /// Computes the components of a relation.
        /// </summary>
        /// <param name="matrix">
        /// The binary relation in matrix format, where the 1 indicates the two values in the corresponding columns and required are connected to one another.
        /// </param>
        public static Network Compute(Matrix<double> matrix)
        {
            Network retval = new Network();
            int initialRows = matrix.RowCount;
            var backup = Matrix<double>.Build.DenseOfMatrix(matrix);
            var current = backup;
            current.SetDiagonal(new double[initialRows]);
            current = current + current.Transpose();
            bool[] visited = new bool[initialRows];

            for (int i = 0; i < initialRows; i++)
            {
                if (visited[i]) continue;

                List<int> cluster = ComputeFor(i, visited, current);
                retval.AddCluster(cluster);
            }

            return retval;
        }


        /// <summary>
        /// Represents a network, where a network is a collection of subsets of points that are connected to one another.
        /// </summary>
        public class Network
        {
            /// <summary>
            /// Gets the number of distinct clusters in this network.
            /// </summary>
            public int ClusterCount => Clusters.Count;


            /// <summary>
            /// The array of clusters that form this network.
            /// </summary>
            private List<List<int>> _Clusters;

            /// <summary>
            /// Gets or sets the array of clusters that form this network.
            /// </summary>
            public List<List<int>> Clusters
            {
                get => _Clusters;
                set => _Clusters = value;
            }


            /// <summary>
            /// The index of the largest cluster within this network, determined on the basis of the number of items within each.
            /// </summary>
            private int _LargestClusterIndex;

            /// <summary>
            /// Gets or sets the index of the largest cluster within this network, determined on the basis of the number of items within each.
            /// </summary>
            public int LargestClusterIndex
            {
                get => _LargestClusterIndex;
                set => _LargestClusterIndex = value;
            }


            /// <summary>
            /// Initializes a network.
            /// </summary>
            public Network()
            {
                Clusters = new List<List<int>>();
            }
        }

        /// <summary>
        /// Performs the actual computations on behalf of the method to compute a cluster and its connected elements.
        /// </summary>
        private static List<int> ComputeFor(int start, bool[] visited, Matrix<double> matrix)
        {
            var cluster = new List<int>();
            cluster.Add(start);
            visited[start] = true;

            int current = 0;
            while(current < cluster.Count)
            {
                var colsWith1 = Enumerable.Range(0, matrix.RowCount).ToList().Where(c => matrix[c, cluster[current]] > 0).Where(m => !visited[m]);
                foreach (int col in colsWith1)
                {
                    visited[col] = true;
                    cluster.Add(col);
                }

                current++;
            }

            return cluster;
        }


        /// <summary>
        /// Adds the specified cluster to the collection of representatives.
        /// </summary>
        private static void AddCluster(this Network c, List<int> cluster)
        {
            c.Clusters.Add(cluster);

            if (cluster.Count > c.Clusters[c.LargestClusterIndex].Count)
                c.LargestClusterIndex = c.ClusterCount - 1;
        }
    }
}
