using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Branelor.MathTools.MathNetHelpers;

namespace Branelor.MathTools.Clustering {
    public class ClusterCountOptimization {

        [Flags]
        public enum BealeDudaIndices {
            Beale = 1,
            DudaHart = 2,
            Pseudot2 = 4
        }

        /// <summary>
        /// Calculates the within group dispersion matrix from the given cluster matrices.
        /// </summary>
        /// <param name="clusterTuples">Tuple of a cluster matrix where each row is a data item
        ///  and the centroid of the given cluster</param>
        /// <returns>The Within dispersion matrix W</returns>
        public static MathNet.Numerics.LinearAlgebra.Matrix<double> WithinGroupDispersionMatrix(List<Tuple<MathNet.Numerics.LinearAlgebra.Matrix<double>, MathNet.Numerics.LinearAlgebra.Vector<double>>> clusterTuples) {
            int varCount = clusterTuples.First().Item1.ColumnCount;
            MathNet.Numerics.LinearAlgebra.Matrix<double> result = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(varCount,
                varCount);
            foreach (var cluster in clusterTuples) {
                for (int rowIdx = 0; rowIdx < cluster.Item1.RowCount; ++rowIdx) {
                    var vectorFromCentroid = cluster.Item1.Row(rowIdx).Subtract(cluster.Item2);
                    result = result.Add(vectorFromCentroid.ToColumnMatrix().Multiply(vectorFromCentroid.ToRowMatrix()));
                }
            }

            return result;
        }

        /// <summary>
        /// Calculates the between group dispersion matrix from the given cluster matrices.
        /// </summary>
        /// <returns>The between group dispersion matrix B</returns>
        public static MathNet.Numerics.LinearAlgebra.Matrix<double> BetweenGroupDispersionMatrix(List<Tuple<int,
            MathNet.Numerics.LinearAlgebra.Vector<double>>> clusterTuples, MathNet.Numerics.LinearAlgebra.Vector<double> overallMean) {
            int varCount = overallMean.Count;
            MathNet.Numerics.LinearAlgebra.Matrix<double> result = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(varCount,
                varCount);
            foreach (var cluster in clusterTuples) {
                var vectorFromCentroid = cluster.Item2.Subtract(overallMean);
                result = result.Add(vectorFromCentroid.ToColumnMatrix().Multiply(vectorFromCentroid.ToRowMatrix()).
                    Multiply(cluster.Item1));
            }

            return result;
        }

        /// <summary>
        /// Calculates the CH index from the within and between group dispersion matrix.
        ///  The index is also known as Calinski-Harbasz index or the Variance Ratio Criterion.
        /// </summary>
        /// <param name="WithinGroupDispersion">The within group dispersion matrix W</param>
        /// <param name="BetweenGroupDispersion">The between group dispersion matrix B</param>
        /// <param name="clusterCount">The number of clusters</param>
        /// <param name="sampleCount">The number of samples</param>
        /// <returns>The CH index according to Calinski and Harabasz (1974)</returns>
        public static double CalcCHIndex(MathNet.Numerics.LinearAlgebra.Matrix<double> WithinGroupDispersion,
            MathNet.Numerics.LinearAlgebra.Matrix<double> BetweenGroupDispersion, int clusterCount, int sampleCount) {
            return (BetweenGroupDispersion.Trace() / (clusterCount - 1)) / (WithinGroupDispersion.Trace() / (sampleCount - clusterCount));
        }

        public class CHIndexCalculator {
            public MathNet.Numerics.LinearAlgebra.Vector<double> GlobalMean { get; private set; }

            public double TotalSumOfSquares {
                get {
                    return totalVariance * dataMatrix.RowCount;
                }
            }

            public CHIndexCalculator(MathNet.Numerics.LinearAlgebra.Matrix<double> data) {
                dataMatrix = data;
                SetupGlobalStats();
            }

            private void SetupGlobalStats() {
                var columnStats = new List<MathNet.Numerics.Statistics.RunningStatistics>(dataMatrix.ColumnCount);
                for (int colIdx = 0; colIdx < dataMatrix.ColumnCount; ++colIdx) {
                    columnStats.Add(new MathNet.Numerics.Statistics.RunningStatistics());
                }
                for (int i=0; i < dataMatrix.RowCount; ++i) {
                    for (int j = 0; j < columnStats.Count; ++j) { 
                        MathNet.Numerics.Statistics.RunningStatistics stats = columnStats[j];
                        double value = dataMatrix[i, j];
                        stats.Push(value);
                    }
                }

                GlobalMean = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(columnStats.Count, c => columnStats[c].Mean);
                totalVariance = columnStats.Select(c => c.PopulationVariance).Sum();
            }

            public double CalcBetweenSumOfSquaresFromWithinSumOfSquares(double withinSumOfSquares) {
                return this.TotalSumOfSquares - withinSumOfSquares;
            }

            public double CalcWithinSumOfSquaresFromBetweenSumOfSquares(double betweenSumOfSquares) {
                return this.TotalSumOfSquares - betweenSumOfSquares;
            }

            public double CalcWithinSumOfSquares(List<Tuple<List<int>, MathNet.Numerics.LinearAlgebra.Vector<double>>> clustering) {
                double sum = 0;
                foreach (var cluster in clustering) {
                    foreach (int rowIdx in cluster.Item1) {
                        for (int c = 0; c < cluster.Item2.Count; ++c) {
                            double diff = dataMatrix[rowIdx, c] - cluster.Item2[c];
                            sum += diff * diff;
                        }
                    }
                }

                return sum;
            }

            public double GetIndexFor(List<Tuple<List<int>, MathNet.Numerics.LinearAlgebra.Vector<double>>> clustering) {
                double withinSumOfSquares = CalcWithinSumOfSquares(clustering);
                double betweenSumOfSquares = CalcBetweenSumOfSquaresFromWithinSumOfSquares(withinSumOfSquares);

                double divider = withinSumOfSquares / (dataMatrix.RowCount - clustering.Count);
                double divisor = betweenSumOfSquares / (clustering.Count - 1);
                return divisor / divider;
            }

            Matrix<double> dataMatrix;
            double totalVariance;
        }

        /// <summary>
        /// Searches a local maximum for the CHIndex from 2 to upperLimitClusterCount - 1 clusters. 
        /// The kMeans algorithm is used for clustering. Important pre requisite is that the number of
        /// samples is significantly above the upperLimitClusterCount.
        /// Look up <see cref="CalcCHIndex(Matrix{double}, Matrix{double}, int, int)"/> for an explanation of
        /// the CHIndex.
        /// </summary>
        /// <param name="upperLimitClusterCount">The upper limit for the cluster count search</param>
        /// <param name="data">The data of which cluster count is searched. The data matrix is expected to be of the format
        /// rows: variables | columns: samples</param>
        /// <returns>The optimum clustering found in terms of the CH index, which allows the calculation of the assumed
        /// number of clusters in the given data.</returns>
        public static KMeans FindOptimalClusteringCH(int upperLimitClusterCount, Matrix<double> data) {
            CHIndexCalculator chCalc = new CHIndexCalculator(data);
            double optimum = double.MinValue;
            KMeans optimalClustering = null;

            for (int attempedClusterCount = 2;
                attempedClusterCount < upperLimitClusterCount; ++attempedClusterCount) {
                KMeans clustering = new KMeans(attempedClusterCount);
                var clusterNrsForData = clustering.PerformClustering(data.Transpose());
                System.Collections.Generic.Dictionary<int, List<int>> clusterRowsDictionary =
                    new System.Collections.Generic.Dictionary<int, List<int>>();
                for (int dataIdx = 0; dataIdx < clusterNrsForData.Count; ++dataIdx) {
                    if (!clusterRowsDictionary.ContainsKey(clusterNrsForData[dataIdx])) {
                        clusterRowsDictionary[clusterNrsForData[dataIdx]] = new List<int>();
                    }

                    clusterRowsDictionary[clusterNrsForData[dataIdx]].Add(dataIdx);
                }

                List<Tuple<List<int>, Vector<double>>> clusterRowsTuples = new List<Tuple<List<int>, Vector<double>>>();
                foreach (int fromClusterNr in clusterRowsDictionary.Keys) {
                    var tuple = new Tuple<List<int>, Vector<double>>(clusterRowsDictionary[fromClusterNr],
                        clustering.Clusters[fromClusterNr].Centroid);
                    clusterRowsTuples.Add(tuple);
                }

                double index = chCalc.GetIndexFor(clusterRowsTuples);
                if (optimum <= index) {
                    optimum = index;
                    optimalClustering = clustering;
                }
            }

            return optimalClustering;
        }

        /// <summary>
        /// Calculates the Hartigan index from the within group dispersion matrix.
        /// </summary>
        /// <param name="WithinGroupDispersionK">The within group dispersion matrix in a situation with k clusters</param>
        /// <param name="WithinGroupDispersionKplus1">Same as above, but with k+1 clusters</param>
        /// <param name="k">The number of clusters in the context of WithinGroupDispersionK</param>
        /// <param name="sampleCount">The total number of samples</param>
        /// <returns>The Hartigan index according to Hartigan (1975)</returns>
        public static double CalcHartiganIndex(MathNet.Numerics.LinearAlgebra.Matrix<double> WithinGroupDispersionK,
            MathNet.Numerics.LinearAlgebra.Matrix<double> WithinGroupDispersionKplus1, int k, int sampleCount) {
            return ((WithinGroupDispersionK.Trace() / WithinGroupDispersionKplus1.Trace()) - 1) * (sampleCount - k - 1);
        }

        /// <summary>
        /// Calculates the Hartigan index from the within group dispersion matrix.
        /// </summary>
        /// <param name="WithinGroupSumOfSquaresForK">The within group dispersion matrix in a situation with k clusters</param>
        /// <param name="WithinGroupSumOfSquaresForKplus1">Same as above, but with k+1 clusters</param>
        /// <param name="k">The number of clusters in the context of WithinGroupDispersionMatrixForK</param>
        /// <param name="sampleCount">The total number of samples</param>
        /// <returns>The Hartigan index according to Hartigan (1975)</returns>
        public static double CalcHartiganIndex(double WithinGroupSumOfSquaresForK,
            double WithinGroupSumOfSquaresForKplus1, int k, int sampleCount) {
            return ((WithinGroupSumOfSquaresForK / WithinGroupSumOfSquaresForKplus1) - 1) * (sampleCount - k - 1);
        }

        /// <summary>
        /// Searches the largest change of the Hartigan index from 2 to upperLimitClusterCount - 1 clusters. 
        /// The kMeans algorithm is used for clustering. Important pre requisite is that the number of
        /// samples is significantly above the upperLimitClusterCount.
        /// Look up <see cref="CalcHartiganIndex(Matrix{double}, Matrix{double}, int, int)"/> for an explanation of
        /// the HartiganIndex
        /// </summary>
        /// <param name="upperLimitClusterCount">The upper limit for the cluster count search</param>
        /// <param name="data">The data of which cluster count is searched. The data matrix is expected to be of the format
        /// rows: variables | columns: samples</param>
        /// <returns>The assumed number of clusters in the given data according to Hartigan (1975).</returns>
        public static int FindOptimalClusteringHartigan(int upperLimitClusterCount, MathNet.Numerics.LinearAlgebra.Matrix<double> data) {
            List<double> hartiganIndexValues = new List<double>();
            double lastWithinSumOfSquares = double.NaN;

            for (int attempedClusterCount = 2; attempedClusterCount < upperLimitClusterCount; ++attempedClusterCount) {
                KMeans clusteringAttempt = new KMeans(attempedClusterCount);
                List<int> clusterNrForDataInRows = clusteringAttempt.PerformClustering(data.Transpose());
                double currentWithinSumOfSquares = 0;
                for (int rowIdx = 0; rowIdx < clusterNrForDataInRows.Count; ++rowIdx) {
                    double norm = MathNet.Numerics.Distance.Euclidean(data.Row(rowIdx), 
                        clusteringAttempt.Clusters[clusterNrForDataInRows[rowIdx]].Centroid);
                    currentWithinSumOfSquares += norm * norm;
                }

                if (!double.IsNaN(lastWithinSumOfSquares)) {
                    double hartiganIndex = CalcHartiganIndex(lastWithinSumOfSquares, currentWithinSumOfSquares, attempedClusterCount - 1,
                        data.RowCount);
                    hartiganIndexValues.Add(hartiganIndex);
                }

                lastWithinSumOfSquares = currentWithinSumOfSquares;
            }

            if (hartiganIndexValues.Count < 2) {
                return 2;
            }
            else {
                double maxDiff = double.MinValue;
                int attemptNrAtMaxDiff = 0;
                for (int hartiganIdx = 1; hartiganIdx < hartiganIndexValues.Count; hartiganIdx++) {
                    double diff = Math.Abs(hartiganIndexValues[hartiganIdx] - hartiganIndexValues[hartiganIdx - 1]);
                    if (maxDiff < diff) {
                        maxDiff = diff;
                        attemptNrAtMaxDiff = hartiganIdx + 2;
                    }
                }

                return attemptNrAtMaxDiff;
            }
        }

        /// <summary>
        /// Calculates the Beale Index from the corresponding parameters. According to Zhang et al. (2020)
        /// it performs best among the examined stopping rules.
        /// </summary>
        /// <param name="WithinGroupSumOfSquaresForM">The within sum of squares of the next merge to be performed</param>
        /// <param name="WithinGroupSumOfSquaresForK">The within sum of squares of the first cluster which gets merged</param>
        /// <param name="WithinGroupSumOfSquaresForL">The within sum of squares of the second cluster which gets merged</param>
        /// <param name="samplesInM">The number of samples in the next cluster to be split</param>
        /// <param name="varCount">The dimensionality of the space</param>
        /// <returns>The index is Beale (1969)</returns>
        public static double CalcBealeIndex(double WithinGroupSumOfSquaresForM, double WithinGroupSumOfSquaresForK,
            double WithinGroupSumOfSquaresForL, int samplesInM, int varCount) {
            return
                ((WithinGroupSumOfSquaresForM / (WithinGroupSumOfSquaresForK + WithinGroupSumOfSquaresForL)) - 1) /
                ((Math.Pow(2.0, 2.0 / varCount) * ((samplesInM - 1.0) / (samplesInM - 2.0))) - 1);
        }

        public static double CalcCriticalValueBealeIndex(double bealeIndex, int samplesInM, int varCount) {
            if (samplesInM > 2 && !double.IsNaN(bealeIndex)) {
                Accord.Statistics.Distributions.Univariate.FDistribution fdist = 
                    new Accord.Statistics.Distributions.Univariate.FDistribution(varCount, (samplesInM - 2) * varCount);
                return 1.0 - fdist.DistributionFunction(bealeIndex);
            }

            return 1.0;
        }

        /// <summary>
        /// Calculates the within group sum of squares for the given set of rows
        /// </summary>
        /// <param name="data">The complete data matrix</param>
        /// <param name="rowsInCluster">A set of rows which make up a cluster</param>
        /// <returns>The within sum of squares as defined in Zhang et al. (2020) and Beale (1969)</returns>
        public static double WithinGroupSumOfSquares(MathNet.Numerics.LinearAlgebra.Matrix<double> data,
            HashSet<int> rowsInCluster) {
            var centroid = data.ColumnMeansOfSelectedRows(rowsInCluster);
            double result = 0.0;
            foreach (var rowIdx in rowsInCluster) {
                double norm = MathNet.Numerics.Distance.Euclidean(data.Row(rowIdx), centroid);
                result += norm * norm;
            }

            return result;
        }

        /// <summary>
        /// Finds the optimal number of clusters according to the beale index.
        /// See Zhang et al. (2020) Appendix Module 10 for further details
        /// </summary>
        /// <param name="data">The input data matrix with the format variables in rows | samples in columns</param>
        /// <param name="alphaBeale">The critical value for the Pseudo-F index</param>
        /// <returns>The estimation for the optimum number of clusters according to the Beale rule
        ///  in combination with Ward's hierarchical clustering (see Zhang et al., 2020)</returns>
        public static int FindOptimalClusteringBeale(MathNet.Numerics.LinearAlgebra.Matrix<double> data, double alphaBeale=0.1,
            HierarchicalClustering.AgglomerativeMethods agnesMethod= HierarchicalClustering.AgglomerativeMethods.Ward) {
            return FindOptimalClusteringCombinedIndices(data, BealeDudaIndices.Beale, agnesMethod, alphaBeale)[BealeDudaIndices.Beale];
        }

        /// <summary>
        /// Finds the optimal number of clusters according to the beale index.
        /// See Zhang et al. (2020) Appendix Module 10 for further details
        /// </summary>
        /// <param name="data">The input data matrix with the format variables in rows | samples in columns</param>
        /// <param name="dendrogram">The dendrogram object from which the split decisions are derived.</param>
        /// <param name="alphaBeale">The critical value for the Pseudo-F index</param>
        /// <returns>The estimation for the optimum number of clusters according to the Beale rule
        ///  in combination with Ward's hierarchical clustering (see Zhang et al., 2020)</returns>
        public static int FindOptimalClusteringBeale(MathNet.Numerics.LinearAlgebra.Matrix<double> data,
            Dendrogram dendrogram, double alphaBeale = 0.1) {
            return FindOptimalClusteringCombinedIndices(data, BealeDudaIndices.Beale, dendrogram, alphaBeale)[BealeDudaIndices.Beale];

        }

        public static double CalcDHIndex(double WithinGroupSumOfSquaresForM, double WithinGroupSumOfSquaresForK, 
            double WithinGroupSumOfSquaresForL) {
            return (WithinGroupSumOfSquaresForK + WithinGroupSumOfSquaresForL) / WithinGroupSumOfSquaresForM;
        }

        public static double CalcCriticalValueDHIndex(int samplesInM, int varCount, double standardNormalScore=3.2) {
            return 1.0 - (2.0 / (Math.PI * varCount)) -
                standardNormalScore * Math.Sqrt(2.0 / ((double)samplesInM * varCount) * (1.0 - (8.0 / (Math.PI * Math.PI * varCount))));
        }

        public static int FindOptimalClusteringDH(MathNet.Numerics.LinearAlgebra.Matrix<double> data,
            HierarchicalClustering.AgglomerativeMethods agnesMethod = HierarchicalClustering.AgglomerativeMethods.Ward,
            double standardNormalScore = 3.2) {
            return FindOptimalClusteringCombinedIndices(data, BealeDudaIndices.DudaHart, agnesMethod, standardNormalScore: standardNormalScore)[BealeDudaIndices.DudaHart];
        }

        public static int FindOptimalClusteringDH(MathNet.Numerics.LinearAlgebra.Matrix<double> data,
            Dendrogram dendrogram, double standardNormalScore = 3.2) {
            return FindOptimalClusteringCombinedIndices(data, BealeDudaIndices.DudaHart, dendrogram, standardNormalScore: standardNormalScore)[BealeDudaIndices.DudaHart];

        }

        public static double CalcPseudot2(double WithinGroupSumOfSquaresForM, double WithinGroupSumOfSquaresForK,
            double WithinGroupSumOfSquaresForL, int samplesInK, int samplesInL) {
            return (WithinGroupSumOfSquaresForM / (WithinGroupSumOfSquaresForK + WithinGroupSumOfSquaresForL) - 1.0) * (samplesInK + samplesInL - 2.0);
        }

        public static double CalcCriticalValuePseudot2(double criticalValueDHIndex, int samplesInK, int samplesInL) {
            return ((1.0 / criticalValueDHIndex) - 1.0) * (samplesInK + samplesInL - 2.0);
        }

        public static int FindOptimalClusteringPseudot2(MathNet.Numerics.LinearAlgebra.Matrix<double> data,
            HierarchicalClustering.AgglomerativeMethods agnesMethod = HierarchicalClustering.AgglomerativeMethods.Ward,
            double standardNormalScore = 3.2) {
            return FindOptimalClusteringCombinedIndices(data, BealeDudaIndices.Pseudot2,
                agnesMethod, standardNormalScore: standardNormalScore)[BealeDudaIndices.Pseudot2];
        }

        public static int FindOptimalClusteringPseudot2(MathNet.Numerics.LinearAlgebra.Matrix<double> data,
            Dendrogram dendrogram, double standardNormalScore = 3.2) {
            return FindOptimalClusteringCombinedIndices(data, BealeDudaIndices.Pseudot2, dendrogram, standardNormalScore: standardNormalScore)[BealeDudaIndices.Pseudot2];
        }

        public static Dictionary<BealeDudaIndices, int> FindOptimalClusteringCombinedIndices(MathNet.Numerics.LinearAlgebra.Matrix<double> data,
            BealeDudaIndices indices, 
            HierarchicalClustering.AgglomerativeMethods agnesMethod =
            HierarchicalClustering.AgglomerativeMethods.Ward,
            double alphaBeale = 0.1,
            double standardNormalScore = 3.2) {
            var distanceMatrix = data.DistanceMatrixAlongRows(MathNet.Numerics.Distance.Euclidean);
            Dendrogram dendrogram = new Dendrogram(agnesMethod, distanceMatrix);

            return FindOptimalClusteringCombinedIndices(data, indices, dendrogram, alphaBeale, standardNormalScore);
        }

        /// <summary>
        /// Finds the optimal number of clusters according to the combination of multiple stopping indices.
        /// The combination is proposed according to the recommendation of Zhang et al. (2020)
        /// using at least the efficacious Beale Index. The other indices, namely the Duda Hart and
        /// the Pseudo-T^2 index are added so that an estimation can be given should an cluster
        /// number of 1 be stated by Beale's index.
        /// </summary>
        /// <param name="data">The data to perform the clustering on (in the format variables in rows, samples in columns)</param>
        /// <param name="indices">Which indices should be used in the estimation</param>
        /// <param name="dendrogram">The dendrogram from which to deduce the next split</param>
        /// <param name="standardNormalScore">If DH and/or Pseudo-T^2 indices are enabled, then this 
        /// parameter states the decision to split a cluster</param>
        /// <returns>A combined estimate of the optimum cluster count in <paramref name="data"/> 
        /// according to the stopping rule indices supplied</returns>
        public static Dictionary<BealeDudaIndices, int> FindOptimalClusteringCombinedIndices(MathNet.Numerics.LinearAlgebra.Matrix<double> data, BealeDudaIndices indices,
            Dendrogram dendrogram,
            double alphaBeale = 0.1,
            double standardNormalScore = 3.2) {
            Dictionary<int, double> withinSumOfSquaresForCluster = new Dictionary<int, double>();
            withinSumOfSquaresForCluster[dendrogram.RootNode] =
                WithinGroupSumOfSquares(data, new HashSet<int>(Enumerable.Range(0, data.RowCount)));
            var nextSplit = dendrogram.NextSplit.GetEnumerator();
            HashSet<int> currentClusters = new HashSet<int>() { dendrogram.RootNode };
            Dictionary<BealeDudaIndices, int> result = new Dictionary<BealeDudaIndices, int>();
            foreach (BealeDudaIndices idx in Enum.GetValues(typeof(BealeDudaIndices))) {
                if ((indices & idx) != idx) {
                    continue;
                }
                result[idx] = 0;
            }

            while (nextSplit.MoveNext()) {
                withinSumOfSquaresForCluster[nextSplit.Current.Item2] = WithinGroupSumOfSquares(data,
                    new HashSet<int>(dendrogram.GetContainedLeafs(nextSplit.Current.Item2)));
                withinSumOfSquaresForCluster[nextSplit.Current.Item3] = WithinGroupSumOfSquares(data,
                    new HashSet<int>(dendrogram.GetContainedLeafs(nextSplit.Current.Item3)));
                currentClusters.Remove(nextSplit.Current.Item1);
                currentClusters.Add(nextSplit.Current.Item2);
                currentClusters.Add(nextSplit.Current.Item3);

                if (result.ContainsKey(BealeDudaIndices.Beale) && result[BealeDudaIndices.Beale] == 0) {
                    double bealeIndex = CalcBealeIndex(withinSumOfSquaresForCluster[nextSplit.Current.Item1],
                        withinSumOfSquaresForCluster[nextSplit.Current.Item2],
                        withinSumOfSquaresForCluster[nextSplit.Current.Item3],
                            dendrogram.GetContainedLeafs(nextSplit.Current.Item1).Count,
                            data.ColumnCount);
                    double criticalValueBeale = CalcCriticalValueBealeIndex(bealeIndex,
                        dendrogram.GetContainedLeafs(nextSplit.Current.Item1).Count,
                        data.ColumnCount);
                    if (criticalValueBeale > alphaBeale) {
                        result[BealeDudaIndices.Beale] = currentClusters.Count - 1;
                    }
                }

                if (result.ContainsKey(BealeDudaIndices.DudaHart) &&
                    result[BealeDudaIndices.DudaHart] == 0) {
                    double dhIndex = CalcDHIndex(withinSumOfSquaresForCluster[nextSplit.Current.Item1],
                        withinSumOfSquaresForCluster[nextSplit.Current.Item2],
                        withinSumOfSquaresForCluster[nextSplit.Current.Item3]);
                    double criticalValueDH = CalcCriticalValueDHIndex(dendrogram.GetContainedLeafs(nextSplit.Current.Item1).Count,
                        data.ColumnCount,
                        standardNormalScore);
                    if (criticalValueDH <= dhIndex) {
                        result[BealeDudaIndices.DudaHart] = currentClusters.Count - 1;
                    }
                }

                if (result.ContainsKey(BealeDudaIndices.Pseudot2) &&
                    result[BealeDudaIndices.Pseudot2] == 0) {
                    double pseudot2 = CalcPseudot2(
                        withinSumOfSquaresForCluster[nextSplit.Current.Item1],
                        withinSumOfSquaresForCluster[nextSplit.Current.Item2],
                        withinSumOfSquaresForCluster[nextSplit.Current.Item3],
                        dendrogram.GetContainedLeafs(nextSplit.Current.Item2).Count,
                        dendrogram.GetContainedLeafs(nextSplit.Current.Item3).Count);
                    double criticalPseudot2 = CalcCriticalValuePseudot2(
                        CalcCriticalValueDHIndex(dendrogram.GetContainedLeafs(nextSplit.Current.Item1).Count,
                        data.ColumnCount,
                        standardNormalScore),
                        dendrogram.GetContainedLeafs(nextSplit.Current.Item2).Count,
                        dendrogram.GetContainedLeafs(nextSplit.Current.Item3).Count);
                    if (pseudot2 <= criticalPseudot2) {
                        result[BealeDudaIndices.Pseudot2] = currentClusters.Count - 1;
                    }
                }

                if (!result.Values.Any(c => c == 0)) {
                    break;
                }
            }

            foreach (BealeDudaIndices idx in result.Keys.ToList()) {
                if (result[idx] == 0)
                    result[idx] = currentClusters.Count;
            }

            return result;
        }

        public static int FindOptimalClusteringMDLforKMeans(int upperLimitClusterCount, Matrix<double> data) {
            List<double> mdls = new List<double>();
            for (int attempedClusterCount = 1; attempedClusterCount <= upperLimitClusterCount;
                attempedClusterCount++) {

                KMeans clustering = new KMeans(attempedClusterCount);
                MathNet.Numerics.LinearAlgebra.Matrix<double> transposedData = data.Transpose();
                var clusterNrsForData = clustering.PerformClustering(transposedData);
                mdls.Add(Branelor.MathTools.Optimization.MinimumDescriptionLength.MDLforKMeans(clustering, transposedData));
            }

            double minMdl = double.MaxValue;
            int minMdlIdx = 0;
            for (int i = 0; i < mdls.Count; ++i) {
                if (mdls[i] < minMdl) {
                    minMdl = mdls[i];
                    minMdlIdx = i + 1;
                }
            }

            return minMdlIdx;
        }

        public class ClusterIndices {
            public int? CalinskiHarabasz { 
                get {
                    if (CurrentIndexNames.Contains(KnownIndices.CalinskiHarabasz)) {
                        return indexClusterNumbers[KnownIndices.CalinskiHarabasz];
                    }
                    return null;
                }
                set {
                    if (value.HasValue == false && this.CurrentIndexNames.Contains(KnownIndices.CalinskiHarabasz)) {
                        this.indexClusterNumbers.Remove(KnownIndices.CalinskiHarabasz);
                    }

                    if (value.HasValue == false) {
                        return;
                    }

                    if (value.Value > 0) {
                        indexClusterNumbers[KnownIndices.CalinskiHarabasz] = value.Value;
                    }
                } 
            }

            public int? Hartigan {
                get {
                    if (CurrentIndexNames.Contains(KnownIndices.Hartigan)) {
                        return indexClusterNumbers[KnownIndices.Hartigan];
                    }
                    return null;
                }
                set {
                    if (value.HasValue == false && this.CurrentIndexNames.Contains(KnownIndices.Hartigan)) {
                        this.indexClusterNumbers.Remove(KnownIndices.Hartigan);
                    }

                    if (value.HasValue == false) {
                        return;
                    }

                    if (value.Value > 0) {
                        indexClusterNumbers[KnownIndices.Hartigan] = value.Value;
                    }
                }
            }

            public int? Beale {
                get {
                    if (CurrentIndexNames.Contains(KnownIndices.Beale)) {
                        return indexClusterNumbers[KnownIndices.Beale];
                    }
                    return null;
                }
                set {
                    if (value.HasValue == false && this.CurrentIndexNames.Contains(KnownIndices.Beale)) {
                        this.indexClusterNumbers.Remove(KnownIndices.Beale);
                    }

                    if (value.HasValue == false) {
                        return;
                    }

                    if (value.Value > 0) {
                        indexClusterNumbers[KnownIndices.Beale] = value.Value;
                    }
                }
            }

            public int? DudaHart {
                get {
                    if (CurrentIndexNames.Contains(KnownIndices.DudaHart)) {
                        return indexClusterNumbers[KnownIndices.DudaHart];
                    }
                    return null;
                }
                set {
                    if (value.HasValue == false && this.CurrentIndexNames.Contains(KnownIndices.DudaHart)) {
                        this.indexClusterNumbers.Remove(KnownIndices.DudaHart);
                    }

                    if (value.HasValue == false) {
                        return;
                    }

                    if (value.Value > 0) {
                        indexClusterNumbers[KnownIndices.DudaHart] = value.Value;
                    }
                }
            }

            public int? Pseudot2 {
                get {
                    if (CurrentIndexNames.Contains(KnownIndices.Pseudot2)) {
                        return indexClusterNumbers[KnownIndices.Pseudot2];
                    }
                    return null;
                }
                set {
                    if (value.HasValue == false && this.CurrentIndexNames.Contains(KnownIndices.Pseudot2)) {
                        this.indexClusterNumbers.Remove(KnownIndices.Pseudot2);
                    }

                    if (value.HasValue == false) {
                        return;
                    }

                    if (value.Value > 0) {
                        indexClusterNumbers[KnownIndices.Pseudot2] = value.Value;
                    }
                }
            }

            public ImmutableHashSet<string> KnownClusterIndices;

            public IEnumerable<string> CurrentIndexNames {
                get { return indexClusterNumbers.Keys;  }
            }

            public IEnumerable<int> CurrentIndexValues {
                get { return indexClusterNumbers.Values; }
            }

            public ClusterIndices() {
                indexClusterNumbers = new Dictionary<string, int>();
                KnownClusterIndices = ImmutableHashSet<string>.Empty.Add(KnownIndices.CalinskiHarabasz).
                    Add(KnownIndices.Hartigan).Add(KnownIndices.Beale).Add(KnownIndices.DudaHart).Add(KnownIndices.Pseudot2);
            }

            static public int CombineAnClusterNumberEstimateFromIndices(ClusterIndices indices) {
                const double weightCH = 0.2;
                const double weightDudaHartFewClusters = 0.4;
                const double weightHartiganFewClusters = 0.4;
                const double weightDudaHart = 0.5;
                const double weightHartigan = 0.3;
                const double weightPseudot2 = 0.2;

                if (indices.Beale == 1) {
                    if (indices.DudaHart < 3 && indices.CalinskiHarabasz < 3) {
                        return 1;
                    }
                }

                if (indices.DudaHart < 4 && indices.Hartigan < 4)
                {
                    return (int)((weightCH * (indices.CalinskiHarabasz ?? 0)) + (weightDudaHartFewClusters * (indices.DudaHart ?? 0)) +
                        (weightHartiganFewClusters * (indices.Hartigan ?? 0)));
                }

                return (int)((weightDudaHart * (indices.DudaHart ?? 0)) +
                    (weightHartigan * (indices.Hartigan ?? 0)) + (weightPseudot2 * (indices.Pseudot2 ?? 0)));
            }

            System.Collections.Generic.Dictionary<string, int> indexClusterNumbers;

        }
    }
}
