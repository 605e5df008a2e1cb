namespace Branelor.MathTools.Clustering
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MathNet.Numerics.LinearAlgebra.Double;
    using MathNet.Numerics.Integration;
    using MathNet.Numerics.LinearAlgebra.Double;
    using MathNet.Numerics.Statistics;
    using MathNet.Numerics;
    using Branelor.MathTools.Clustering;
    using MathNet.Numerics.LinearAlgebra;

    /// <summary>
    /// Simple implementation of a straight-forward hierarchical clustering algorithm. Be careful, as the run-time is cubic!
    /// </summary>
    public class HierarchicalClustering : IMultiDimClustering
    {
        /// <summary>
        /// Whether the cluster number is estimated by the algorithm.
        /// </summary>
        private readonly bool estimatesClusterNumber;

        /// <summary>
        /// Checks equality of two stepwise dendrogrammes with respect to a probabilistic measure.
        /// </summary>
        /// <param name="denX">X's dendrogramme.</param>
        /// <param name="denY">Y's dendrogramme.</param>
        /// <param name="epsDist">Tolerance to compare to euqality of distances.</param>
        /// <returns>Whether the stepwise dendrogrammes are probabilistically equivalent.</returns>
        public static bool EqualStepwiseDendrograms(List<DendrogramEntry> denX, List<DendrogramEntry> denY, double epsDist = 0.0001)
        {
            List<LeafeLabelNodeEntry> nodesListX = HierarchicalClustering.RelabelInternalNodesToLeafeLabels(denX);
            List<LeafeLabelNodeEntry> nodesListY = HierarchicalClustering.RelabelInternalNodesToLeafeLabels(denY);

            if (nodesListX.Count != nodesListY.Count)
            {
                return false;
            }

            LeafeLabelNodeEntryComparer comp = new LeafeLabelNodeEntryComparer(epsDist);

            var idxX = 0;
            while (idxX < nodesListX.Count)
            {
                if (Math.Abs(nodesListX[idxX].Distance - nodesListY[idxX].Distance) > epsDist)
                {
                    return false;
                }

                var evalIdx = idxX + 1;
                LeafeLabelNodeEntry evalX = nodesListX[idxX];
                LeafeLabelNodeEntry evalY = nodesListY[idxX];
                while (evalIdx < nodesListX.Count && (nodesListX[evalIdx].Distance - nodesListX[idxX].Distance) < epsDist)
                {
                    evalX = nodesListX[evalIdx].ContainedNodes.Length > evalX.ContainedNodes.Length ? nodesListX[evalIdx] : evalX;
                    evalY = nodesListY[evalIdx].ContainedNodes.Length > evalY.ContainedNodes.Length ? nodesListY[evalIdx] : evalY;
                    evalIdx++;
                }

                idxX = evalIdx - 1;

                if (!comp.Equals(evalX, evalY))
                {
                    return false;
                }

                idxX++;
            }
            return true;
        }

        /// <summary>
        /// Compares two dendrogrammes node-wise ignoring their tree structure.
        /// </summary>
        /// <param name="denX">X's Dendrogramme.</param>
        /// <param name="denY">Y's Dendrogramme.</param>
        /// <param name="epsDist">Tolerance to compare to euqality of distances.</param>
        /// <returns><c>True</c> if both dendrogrammes feature the same distances and node splits.</returns>
        public static bool EqualSetsOfNonTrivialSplits(List<DendrogramEntry> denX, List<DendrogramEntry> denY, double epsDist = 0.0001)
        {
            NodeArrayComparer eq = new NodeArrayComparer();

            List<LeafeLabelNodeEntry> nodesListX = HierarchicalClustering.RelabelInternalNodesToLeafeLabels(denX);
            List<LeafeLabelNodeEntry> nodesListY = HierarchicalClustering.RelabelInternalNodesToLeafeLabels(denY);

            if (nodesListX.Count != nodesListY.Count)
            {
                return false;
            }

            Dictionary<int[], double> dict = new Dictionary<int[], double>(eq);
            foreach (LeafeLabelNodeEntry item in nodesListX)
            {
                dict[item.ContainedNodes] = item.Distance;
            }

            foreach (LeafeLabelNodeEntry item in nodesListY)
            {
                if (!(dict.ContainsKey(item.ContainedNodes) && Math.Abs(dict[item.ContainedNodes] - item.Distance) <= epsDist))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces internal node numbering with stepwise reindexing based on the underlying clusters.
        /// </summary>
        /// <param name="dendrogram">Dendrogram to relabel.</param>
        /// <returns>List of new node entries.</returns>
        public static List<LeafeLabelNodeEntry> RelabelInternalNodesToLeafeLabels(List<DendrogramEntry> dendrogram)
        {
            var sortedDen = dendrogram.OrderBy(x => x.Distance).ToList();
            var nodeIDs = new HashSet<int>(dendrogram.Select(x => x.NodeID));
            var currentMemberDict = new Dictionary<int, List<int>>();

            foreach (var denElement in sortedDen)
            {
                var currentList = new List<int>();
                if (nodeIDs.Contains(denElement.ContainedFirstNode))
                {
                    currentList.AddRange(currentMemberDict[denElement.ContainedFirstNode]);
                }
                else
                {
                    currentList.Add(denElement.ContainedFirstNode);
                }

                if (nodeIDs.Contains(denElement.ContainedSecondNode))
                {
                    currentList.AddRange(currentMemberDict[denElement.ContainedSecondNode]);
                }
                else
                {
                    currentList.Add(denElement.ContainedSecondNode);
                }

                currentList.Sort();
                currentMemberDict[denElement.NodeID] = currentList;
            }

            var ret = new List<LeafeLabelNodeEntry>();
            foreach (var denElement in sortedDen)
            {
                ret.Add(new LeafeLabelNodeEntry(currentMemberDict[denElement.NodeID].ToArray(), denElement.Distance));
            }

            return ret;
        }
        
        /// <summary>
        /// Available distance metrics for the agglomerative clustering algorithm.
        /// </summary>
        public enum AgglomerativeMethods
        {
            /// <summary>
            /// Single-linkage clustering.
            /// </summary>
            Single = 0,

            /// <summary>
            /// Complete-linkage clustering.
            /// </summary>
            Complete = 1,

            /// <summary>
            /// Unweighted average linkage / UPGMA.
            /// </summary>
            Average = 2,

            /// <summary>
            /// Weighted average linkage / WPGMA.
            /// </summary>
            Weighted = 3,

            /// <summary>
            /// Increase in variance (Ward's criterion).
            /// </summary>
            Ward = 4
        }

        /// <summary>
        /// Internally used distance comparison method.
        /// </summary>
        /// <param name="method">The applicable distance metric.</param>
        /// <param name="distanceMatrix">Matrix to take current distances from.</param>
        /// <param name="foundCluster">Node/Cluster number on merge.</param>
        /// <param name="lastCluster">Last node/cluster number on merge.</param>
        /// <param name="compCluster">Cluster to compute the distance to.</param>
        /// <returns>Resulting distance.</returns>
        private static double AgglomerativeMethodSwitch(AgglomerativeMethods method, DissimilarityStore distanceMatrix, int foundCluster, int lastCluster, int compCluster)
        {
            switch (method)
            {
                case AgglomerativeMethods.Single:
                    return Math.Min(distanceMatrix[foundCluster, compCluster], distanceMatrix[lastCluster, compCluster]);
                case AgglomerativeMethods.Complete:
                    return Math.Max(distanceMatrix[foundCluster, compCluster], distanceMatrix[lastCluster, compCluster]);
                case AgglomerativeMethods.Average:
                    return (distanceMatrix.ClusterSizes[foundCluster] * distanceMatrix[foundCluster, compCluster]
                            + distanceMatrix.ClusterSizes[lastCluster] * distanceMatrix[lastCluster, compCluster])
                           / (distanceMatrix.ClusterSizes[foundCluster] + distanceMatrix.ClusterSizes[lastCluster]);
                case AgglomerativeMethods.Weighted:
                    return (distanceMatrix[foundCluster, compCluster] + distanceMatrix[lastCluster, compCluster]) * 0.5;
                case AgglomerativeMethods.Ward:
                    long totalNi = distanceMatrix.ClusterSizes[foundCluster] + distanceMatrix.ClusterSizes[lastCluster] + distanceMatrix.ClusterSizes[compCluster];
                    var dist1 = (distanceMatrix.ClusterSizes[foundCluster] + distanceMatrix.ClusterSizes[compCluster]) * distanceMatrix[foundCluster, compCluster] / totalNi;
                    var dist2 = (distanceMatrix.ClusterSizes[lastCluster] + distanceMatrix.ClusterSizes[compCluster]) * distanceMatrix[lastCluster, compCluster] / totalNi;
                    var dist3 = (distanceMatrix.ClusterSizes[compCluster]) * distanceMatrix[foundCluster, lastCluster] / totalNi;

                    return dist1 + dist2 - dist3;
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Runs the NNChain-Algorithm until all possible pairs are merged.
        /// </summary>
        /// <param name="method">The wished distance metric.</param>
        /// <param name="dissMatrix">The distance matrix based on which the clustering is carried out.</param>
        /// <returns>List of dendrogramm entries taken throughout the process.</returns>
        public static List<DendrogramEntry> NNChainCore(AgglomerativeMethods method, Matrix<double> dissMatrix)
        {
            DissimilarityStore clusterMatrix = new DissimilarityStore(dissMatrix);
            List<int> currNNChain = new List<int>();
            List<DendrogramEntry> ret = new List<DendrogramEntry>();
            int last;
            int found;
            int minIndex = -1;

            while (clusterMatrix.ActiveNodes.Count > 1)
            {
                found = -1;
                last = -1;
                double minDist;

                if (currNNChain.Count > 3)
                {
                    found = currNNChain[currNNChain.Count - 4]; //Continue behind the merged pair.
                    last = currNNChain[currNNChain.Count - 3];
                    currNNChain.RemoveRange(currNNChain.Count - 3, 3);
                }
                else
                {
                    currNNChain.Clear(); //Fresh start.
                    found = clusterMatrix.ActiveNodes[0];
                    currNNChain.Add(found);
                    last = clusterMatrix.ActiveNodes[1];
                }

                do //Run until Reciprocal Nearest Neighbours are found. Add all computed to chain.
                {
                    int tmp = clusterMatrix.FindNearestNeighbor(found, last);
                    last = found;
                    found = tmp;
                    currNNChain.Add(found);
                }
                while (currNNChain.Count < 3 || found != currNNChain[currNNChain.Count - 3]);

                minDist = clusterMatrix[found, last];
                minIndex = clusterMatrix.MergeClusters(method, found, last);
                currNNChain[currNNChain.Count - 3] = minIndex;
                ret.Add(new DendrogramEntry(minIndex, found, last, minDist));
            }

            return ret;
        }

        /// <summary>
        /// Runs a stepwise NNChain-algorithm which guarantees linkage and reindexes appropriately.
        /// </summary>
        /// <param name="method">The wished distance metric.</param>
        /// <param name="dissMatrix">The distance matrix based on which the clustering is carried out.</param>
        /// <returns>List of dendrogramm entries taken throughout the process.</returns>
        public static List<DendrogramEntry> NNChainLinkage(AgglomerativeMethods method, Matrix<double> dissMatrix)
        {
            List<DendrogramEntry> ret = NNChainCore(method, dissMatrix).OrderBy(x => x.Distance).ToList();
            bool needsCorrection = false;

            Dictionary<int, int> nodeTransDict = new Dictionary<int, int>();

            for (int i = 0; i < ret.Count; i++)
            {
                int currNode = dissMatrix.RowCount + i;

                nodeTransDict[ret[i].NodeID] = currNode;

                if (ret[i].NodeID != currNode)
                {
                    needsCorrection = true;
                }
            }

            if (needsCorrection)
            {
                for (int i = 0; i < dissMatrix.RowCount; i++)
                {
                    nodeTransDict[i] = i;
                }

                for (int i = 0; i < ret.Count; i++) //In ascending order, all correct identifiers are accessable.
                {
                    var evalElement = ret[i];

                    evalElement.NodeID = nodeTransDict[evalElement.NodeID];
                    evalElement.ContainedFirstNode = nodeTransDict[evalElement.ContainedFirstNode];
                    evalElement.ContainedSecondNode = nodeTransDict[evalElement.ContainedSecondNode];

                    ret[i] = evalElement;
                }
            }

            return ret;
        }

        /// <summary>
        /// Whether the cluster number is estimated by the algorithm.
        /// </summary>
        public bool EstimatesClusterNumber
        {
            get
            {
                return this.estimatesClusterNumber;
            }
        }

        /// <summary>
        /// Setting a cluster number is not supported.
        /// </summary>
        /// <param name="clusterNumber">Number of clusters.</param>
        public void SetClusterNumber(int clusterNumber)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Direct clustering of observations is not supported.
        /// </summary>
        /// <param name="observations">Observations to cluster.</param>
        /// <returns>Cluster assignments.</returns>
        public List<int> PerformClustering(Matrix<double> observations)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Membership confidences are not supported.
        /// </summary>
        /// <param name="observations">Observations to cluster.</param>
        /// <returns>Cluster assignments with confidences.</returns>
        public List<(int, double)> GetClusterMembershipWithConfidence(Matrix<double> observations)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Membership confidences are not supported.
        /// </summary>
        /// <param name="observations">Observations to cluster.</param>
        /// <returns>All cluster confidences per observation.</returns>
        public List<List<(int, double)>> GetAllClusterMembershipConfidences(Matrix<double> observations)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Structure for the evaluation of leafe cluster elements. 
        /// </summary>
        public struct LeafeLabelNodeEntry
        {
            /// <summary>
            /// (sorted) Member nodes contained in this dendrogram node.
            /// </summary>
            public int[] ContainedNodes;
            /// <summary>
            /// Distance between them.
            /// </summary>
            public double Distance;

            /// <summary>
            /// Initializing constructor.
            /// </summary>
            /// <param name="nodes">Contained nodes.</param>
            /// <param name="dist">Optimal distance before joining.</param>
            public LeafeLabelNodeEntry(int[] nodes, double dist)
            {
                this.ContainedNodes = nodes;
                this.Distance = dist;
            }

            /// <summary>
            /// String override.
            /// </summary>
            /// <returns>Textual representation.</returns>
            override public string ToString()
            {
                return "Nodes: " + this.ContainedNodes.Aggregate("", (c, d) => c + String.Format("{0}, ", d)) + " Dist: " + Distance.ToString() + "\r";
            }
        }

        /// <summary>
        /// Class to compare leafe label node entries.
        /// </summary>
        public class LeafeLabelNodeEntryComparer : IEqualityComparer<LeafeLabelNodeEntry>
        {
            /// <summary>
            /// Tolerance for comaprison.
            /// </summary>
            private double eps;

            /// <summary>
            /// Default constructor.
            /// </summary>
            /// <param name="eps">Tolerance for comaprison.</param>
            public LeafeLabelNodeEntryComparer(double eps = 0.0001)
            {
                this.eps = eps;
            }

            /// <summary>
            /// Whether two entries are equal.
            /// </summary>
            /// <param name="x">Left operand.</param>
            /// <param name="y">Right operand.</param>
            /// <returns>Resulting equality.</returns>
            public bool Equals(LeafeLabelNodeEntry x, LeafeLabelNodeEntry y)
            {
                
                var setOperation = new HashSet<int>(x.ContainedNodes);
                var setEq = setOperation.SetEquals(y.ContainedNodes);

                var distEq = Math.Abs(x.Distance - y.Distance) <= eps;

                return setEq && distEq;
            }

            /// <summary>
            /// Hash method.
            /// </summary>
            /// <param name="obj">Object.</param>
            /// <returns>Hash.</returns>
            public int GetHashCode(LeafeLabelNodeEntry obj)
            {
                return obj.GetHashCode();
            }
        }


        /// <summary>
        /// Private class representing a node equality comparer for probabilistic comparison.
        /// </summary>
        private class NodeArrayComparer : IEqualityComparer<int[]>
        {
            /// <summary>
            /// Standard equals method for IEqualityComparer<int[]>.
            /// </summary>
            /// <param name="xField">First int[] object.</param>
            /// <param name="yField">Seconds int[] object.</param>
            /// <returns>Whether both contain the same node items.</returns>
            public bool Equals(int[] xField, int[] yField)
            {
                if (xField == yField)
                {
                    return true;
                }
                else if (xField == null || yField == null)
                {
                    return false;
                }
                return xField.Zip(yField, (x, y) => x == y).All(x => x);
            }

            /// <summary>
            /// Hash over the array's length and elements.
            /// </summary>
            /// <param name="array">Target array.</param>
            /// <returns>Hash.</returns>
            public int GetHashCode(int[] array)
            {
                int hash = array.Length;

                for (int i = 0; i < array.Length; ++i)
                {
                    hash = hash * 314159 + array[i];
                }

                return hash;
            }
        }
        private class DissimilarityStore
        {
            //lower diagonal dictionary
            private Dictionary<int, Dictionary<int, double>> NNChainLowerMatrix;

            //dictionary of indices which contain compound ones
            private Dictionary<int, int[]> memberDict;

            //dictionary of sizes of clusters
            private Dictionary<int, int> NiSizes;

            //Identifier of the last created node.
            private int CurrentSize;

            //list of currently active clusters
            private List<int> ClusterDict;

            /// <summary>
            /// Accessor for clusters sizes.
            /// </summary>
            public Dictionary<int, int> ClusterSizes
            {
                get
                {
                    return this.NiSizes;
                }
            }

            /// <summary>
            /// Accessor for the identifier of the last created node.
            /// </summary>
            public int LastNodeId
            {
                get
                {
                    return this.CurrentSize;
                }
            }

            /// <summary>
            /// Accessor for current clusters
            /// </summary>
            public List<int> ActiveNodes
            {
                get
                {
                    return this.ClusterDict;
                }
            }

            /// <summary>
            /// Accessor for the node keys currently held in the matrix.
            /// </summary>
            public List<int> NodeKeys
            {
                get
                {
                    return this.NNChainLowerMatrix.Keys.ToList();
                }
            }

            /// <summary>
            /// Returns the contained nodes of a cluster.
            /// </summary>
            /// <param name="node">ID of the node.</param>
            /// <returns>List of IDs available in this cluster.</returns>
            public int[] GetContainedNodes(int node)
            {
                if (memberDict.ContainsKey(node))
                {
                    return memberDict[node];
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Copy constructor based on a distance matrix.
            /// </summary>
            /// <param name="distanceMatrix">Square matrix with initial distances.</param>
            public DissimilarityStore(Matrix<double> distanceMatrix)
            {
                NNChainLowerMatrix = new Dictionary<int, Dictionary<int, double>>();

                for (int i = 0; i < distanceMatrix.RowCount; i++)
                {
                    NNChainLowerMatrix[i] = new Dictionary<int, double>();

                    for (int j = i + 1; j < distanceMatrix.ColumnCount; j++)
                    {
                        NNChainLowerMatrix[i][j] = distanceMatrix[i, j];
                    }
                }

                this.CurrentSize = distanceMatrix.RowCount - 1;

                memberDict = new Dictionary<int, int[]>();
                for (int i = 0; i < distanceMatrix.RowCount; i++)
                {
                    memberDict[i] = new int[] { i };
                }

                ClusterDict = new List<int>();
                NiSizes = new Dictionary<int, int>();
                for (int i = 0; i < distanceMatrix.RowCount; i++)
                {
                    NiSizes[i] = 1;
                    ClusterDict.Add(i);
                }
            }

            /// <summary>
            /// Indexer for setting/getting (lower-diagonal) matrix entries.
            /// </summary>
            /// <param name="x">X-position.</param>
            /// <param name="y">Y-position.</param>
            /// <returns>Element at position.</returns>
            public double this[int x, int y]
            {
                get
                {
                    if (x == y)
                    {
                        return 0;
                    }
                    else if (x > y)
                    {
                        return NNChainLowerMatrix[y][x];
                    }
                    else
                    {
                        return NNChainLowerMatrix[x][y];
                    }
                }
                set
                {
                    if (x == y)
                    {
                        return;
                    }
                    else if (x > y)
                    {
                        NNChainLowerMatrix[y][x] = value;
                    }
                    else
                    {
                        NNChainLowerMatrix[x][y] = value;
                    }
                }
            }

            /// <summary>
            /// Adds a new cluster item based on the selected merge-criterion. Returns new node number.
            /// </summary>
            /// <param name="method">Metric to be applied.</param>
            /// <param name="foundCluster">Node number 1.</param>
            /// <param name="lastCluster">Node number 2.</param>
            /// <returns>Node number of the newly generated node.</returns>
            public int MergeClusters(AgglomerativeMethods method, int foundCluster, int lastCluster)
            {
                this.CurrentSize++;

                memberDict[this.CurrentSize] = new int[] { foundCluster, lastCluster };

                NiSizes[this.CurrentSize] = NiSizes[foundCluster] + NiSizes[lastCluster];

                foreach (KeyValuePair<int, Dictionary<int, double>> keyValuePair in NNChainLowerMatrix)
                {
                    if (keyValuePair.Key != foundCluster && keyValuePair.Key != lastCluster)
                    {
                        double dist = AgglomerativeMethodSwitch(method, this, foundCluster, lastCluster, keyValuePair.Key);
                        keyValuePair.Value[this.CurrentSize] = dist;
                    }
                }

                NNChainLowerMatrix.Remove(foundCluster);
                NNChainLowerMatrix.Remove(lastCluster);

                NNChainLowerMatrix[this.CurrentSize] = new Dictionary<int, double>();

                ClusterDict.Remove(foundCluster);

                ClusterDict.Remove(lastCluster);

                ClusterDict.Add(this.CurrentSize);

                return this.CurrentSize;
            }

            /// <summary>
            /// Computes the current nearest neighbor for a given node.
            /// </summary>
            /// <param name="startNode">Internal node number.</param>
            /// <param name="lastNode">Last node number.</param>
            /// <returns>Internal number of the nearest neighbor.</returns>
            public int FindNearestNeighbor(int startNode, int lastNode)
            {
                double minDist = this[startNode, lastNode];
                int ret = lastNode;
                foreach (int key in ClusterDict)
                {
                    if (key != startNode && this[startNode, key] < minDist)
                    {
                        minDist = this[startNode, key];
                        ret = key;
                    }
                }

                return ret;
            }
        }
    }
}
