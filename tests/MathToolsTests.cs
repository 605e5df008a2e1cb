/*
 * Runs the numeric library's clustering, decomposition, peak finding, filtering, statistics,
 * graph, interpolation and root-finding routines on small inputs whose right answer can be worked
 * out by hand. Blobs builds one reproducible three-group data set, which the k-means, DBSCAN and
 * Calinski–Harabasz tests share. SamePartition compares label lists whatever number each group
 * happens to get. Every test builds its own data, so the tests share no state and can run in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.MathTools;
using Branelor.MathTools.Analysis.ICA;
using Branelor.MathTools.Analysis.PCA;
using Branelor.MathTools.Clustering;
using Branelor.MathTools.Optimization;
using Branelor.MathTools.PeakDetection;
using Branelor.MathTools.SignalProcessing;
using Branelor.MathTools.Statistics;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Cardio2D.Tests
{
    /// <summary>
    /// Branelor.MathTools: each job on input with a known answer.
    /// </summary>
    public class MathToolsTests
    {
        /// <summary>
        /// Three well separated blobs of 2-D points, as columns (one observation a column).
        /// </summary>
        private static Matrix<double> Blobs(out List<int> truth)
        {
            // The fixed seed makes the points, and so every clustering result built on them, the
            // same on each run.
            var random = new Random(1);
            double[][] centers = { new[] { 0.0, 0.0 }, new[] { 10.0, 0.0 }, new[] { 0.0, 10.0 } };
            var columns = new List<double[]>();
            truth = new List<int>();
            for (int c = 0; c < centers.Length; c++)
            {
                for (int i = 0; i < 20; i++)
                {
                    // Each coordinate is shifted by a value in [-0.5, 0.5), so every point stays
                    // inside a 1×1 square around its centre while the centres are 10 apart. Truth
                    // records the centre index of each point in the same order.
                    columns.Add(new[] { centers[c][0] + random.NextDouble() - 0.5, centers[c][1] + random.NextDouble() - 0.5 });
                    truth.Add(c);
                }
            }
            // Each point becomes a column, so the result has 2 rows and 60 columns.
            return Matrix<double>.Build.DenseOfColumnArrays(columns);
        }

        /// <summary>
        /// True when the labels split the observations exactly as the truth does.
        /// </summary>
        private static bool SamePartition(List<int> labels, List<int> truth)
        {
            // Checks every pair (i, j): two observations must share a label exactly when they
            // share a truth class. This makes the check blind to numbering, so labels {2,2,0}
            // match truth {0,0,1}. Truth must have at least as many entries as labels.
            for (int i = 0; i < labels.Count; i++)
            {
                for (int j = 0; j < labels.Count; j++)
                {
                    if ((labels[i] == labels[j]) != (truth[i] == truth[j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        [Fact]
        public void KMeansFindsTheBlobs()
        {
            List<int> truth;
            Matrix<double> data = Blobs(out truth);
            // Seeding is set explicitly here; the one-dimensional call below keeps whatever
            // KMeans(2) sets by default.
            var kmeans = new KMeans(3) { Seeding = ClusterCollection.enSeeding.KMeansPlusPlusFixed };

            Assert.True(SamePartition(kmeans.PerformClustering(data), truth));
            // The list overload takes scalars: the three values near 1 and the three near 20 must
            // fall into two groups.
            Assert.True(SamePartition(new KMeans(2).PerformClustering(new List<double> { 1, 1.2, 0.9, 20, 20.5, 19.8 }), new List<int> { 0, 0, 0, 1, 1, 1 }));

            var clusters = new ClusterCollection(3);      // two centroids at the same value
            clusters.SetCentroids(new Dictionary<int, Vector<double>> { { 0, Vector<double>.Build.Dense(new[] { 5.0 }) }, { 1, Vector<double>.Build.Dense(new[] { 5.0 }) }, { 2, Vector<double>.Build.Dense(new[] { 9.0 }) } });
            // One row of three values gives three one-dimensional observations as columns. 4.0 and
            // 5.5 lie at equal distance from centroids 0 and 1, which are both at 5, and must get
            // key 0, the lower key. 8.0 lies 1 from centroid 2 and 3 from 5, so it gets 2.
            Assert.Equal(new List<int> { 0, 0, 2 }, clusters.Nearest(Matrix<double>.Build.DenseOfRowArrays(new[] { 4.0, 5.5, 8.0 })));
        }

        [Fact]
        public void RandomSeedingDoesNotAlwaysTakeTheFirstObservations()
        {
            List<int> truth;
            Matrix<double> data = Blobs(out truth);
            // Each run's starting centroids are turned into a string, so the set counts how many
            // distinct starts ten runs produced.
            var seeds = new HashSet<string>();
            for (int i = 0; i < 10; i++)
            {
                var clusters = new ClusterCollection(3);
                clusters.Seeding = ClusterCollection.enSeeding.Random;
                clusters.Initialize(data);
                seeds.Add(string.Join(";", clusters.Centroids.Values.Select(c => c.ToString())));
            }
            // Ten identical starts would leave one entry and fail.
            Assert.True(seeds.Count > 1);
        }

        [Fact]
        public void DbScanFindsTheBlobsAndMarksNoise()
        {
            List<int> truth;
            Matrix<double> data = Blobs(out truth);
            // The point (50, 50) is appended as a 61st column, far from every blob.
            Matrix<double> withOutlier = data.Append(Matrix<double>.Build.DenseOfColumnArrays(new[] { new[] { 50.0, 50.0 } }));

            // The first argument, 2.0, is larger than any blob's spread (at most about 1.41, the
            // diagonal of a unit square) and far below the 10-unit gap between centres.
            List<int> labels = new DbScan(2.0, 3).PerformClustering(withOutlier);

            Assert.True(SamePartition(labels.Take(truth.Count).ToList(), truth));
            // The lone outlier must get a negative label.
            Assert.True(labels.Last() < 0);
        }

        [Fact]
        public void HierarchicalClusteringMergesTheClosestPairsFirst()
        {
            double[] points = { 0, 1, 10, 12 };
            // Pairwise absolute differences: 0–1 is 1, 10–12 is 2, and the closest pair across the
            // two groups, 1–10, is 9.
            Matrix<double> dissimilarity = Matrix<double>.Build.Dense(4, 4, (i, j) => Math.Abs(points[i] - points[j]));

            List<DendrogramEntry> dendrogram = HierarchicalClustering.NNChainLinkage(HierarchicalClustering.AgglomerativeMethods.Single, dissimilarity);

            // Single linkage merges at heights 1, 2 and 9. Sorting removes any dependence on the
            // order in which the chain algorithm emits its entries.
            Assert.Equal(new[] { 1.0, 2.0, 9.0 }, dendrogram.Select(e => e.Distance).OrderBy(d => d));
        }

        [Fact]
        public void CalinskiHarabaszChoosesThreeClusters()
        {
            List<int> truth;
            Matrix<double> data = Blobs(out truth);

            // The transpose has 60 rows by 2 columns, so this call takes one observation per row,
            // unlike the KMeans calls above.
            KMeans best = ClusterCountOptimization.FindOptimalClusteringCH(6, data.Transpose());

            Assert.Equal(3, best.Clusters.Count);
        }

        [Fact]
        public void PcaFindsTheDirectionOfLargestVariance()
        {
            // [[5,4],[4,5]] has eigenvalue 9 with eigenvector (1,1)/√2 and eigenvalue 1 with
            // (1,−1)/√2. The mean is a zero vector of length 2.
            Matrix<double> covariance = Matrix<double>.Build.DenseOfArray(new double[,] { { 5, 4 }, { 4, 5 } });
            PrincipalComponentAnalysis pca = PrincipalComponentAnalysis.FromCovarianceMatrix(Vector<double>.Build.Dense(2), covariance);

            pca.Compute();

            Assert.Equal(9, pca.Eigenvalues[0], 6);
            Assert.Equal(1, pca.Eigenvalues[1], 6);
            // An eigenvector's sign is arbitrary, so only its magnitude is checked.
            Assert.Equal(1 / Math.Sqrt(2), Math.Abs(pca.ComponentMatrix[0, 0]), 6);
            // Projecting (1,1) onto (1,1)/√2 without centring gives 2/√2 = √2.
            Matrix<double> projected = pca.Transform(Matrix<double>.Build.DenseOfArray(new double[,] { { 1, 1 } }), enCenteringMethod.None, 1);
            Assert.Equal(Math.Sqrt(2), Math.Abs(projected[0, 0]), 6);
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(1)]
        public void FastIcaSeparatesMixedSources(int components)
        {
            int n = 2000;
            var random = new Random(3);
            // A ±1 square wave with a period of about 126 samples (2π/0.05); the first sample is 0
            // because sin 0 is 0.
            double[] square = Enumerable.Range(0, n).Select(i => (double)Math.Sign(Math.Sin(i * 0.05))).ToArray();
            double[] noise = Enumerable.Range(0, n).Select(i => random.NextDouble() * 2 - 1).ToArray();
            // Samples are rows. Column 0 is square + 0.5·noise and column 1 is 0.5·square + noise,
            // so each column contains both sources.
            Matrix<double> mixed = Matrix<double>.Build.Dense(n, 2, (i, j) => j == 0 ? square[i] + 0.5 * noise[i] : 0.5 * square[i] + noise[i]);

            // With −1 no starting matrix is passed; with 1 a 1×2 all-ones matrix is passed.
            ICAResult result = new FastICA().Process(mixed, CancellationToken.None, components, components == 1 ? Matrix<double>.Build.Dense(1, 2, 1.0) : null);

            double best = result.SourceSignal.Max(s => Math.Abs(MathNet.Numerics.Statistics.Correlation.Pearson(s, square)));
            // The correlation is only required in the −1 case; the one-component case checks only
            // the count.
            Assert.True(components == 1 || best > 0.95, "correlation " + best);
            Assert.Equal(components == 1 ? 1 : 2, result.SourceSignal.Count);
        }

        [Fact]
        public void PeakDetectorFindsNegativePeaksBelowTheThreshold()
        {
            // Three −10 spikes at indices 100, 400 and 800 on a zero baseline.
            double[] data = new double[1000];
            foreach (int at in new[] { 100, 400, 800 })
            {
                data[at] = -10;
            }
            var detector = new PeakDetector { Tick = 10, Threshold = 5, DeadCount = 20 };

            List<Peak> peaks = detector.FindPeaksFromThreshold(Vector<double>.Build.DenseOfArray(data));

            // Each expected timestamp is the index times Tick, for example 100 × 10 = 1000.
            Assert.Equal(new long[] { 1000, 4000, 8000 }, peaks.Select(p => p.TimeStamp));
        }

        [Fact]
        public void FindPeaksMatlabFindsLocalMaxima()
        {
            // Sine with a period of 25 samples: its maxima fall at 6.25 + 25k, so the largest
            // samples are 6, 31, 56 and 81.
            double[] data = Enumerable.Range(0, 100).Select(i => Math.Sin(2 * Math.PI * i / 25.0)).ToArray();

            List<Peak> peaks = new FindPeaksMatlab(1).FindPeaks(Vector<double>.Build.DenseOfArray(data)).ToList();

            Assert.Equal(new long[] { 6, 31, 56, 81 }, peaks.Select(p => p.TimeStamp));
        }

        [Fact]
        public void FirFilterAveragesAndSavitzkyGolayKeepsAParabola()
        {
            // With taps 0.5 and 0.5 the first output is 0.5·1 + 0.5·0 = 0.5, so the sample before
            // the start counts as zero. The next output is 0.5·2 + 0.5·1 = 1.5, and the output
            // keeps the input's length.
            Assert.Equal(new[] { 0.5, 1.5, 2.5, 3.5 }, new FirFilter(new[] { 0.5, 0.5 }).Process(new double[] { 1, 2, 3, 4 }).ToArray());

            Vector<double> parabola = Vector<double>.Build.Dense(21, i => (i - 10) * (i - 10));
            // A second-order fit reproduces a quadratic exactly, so every one of the 21 points,
            // the ends included, must come back unchanged.
            Vector<double> smoothed = new SavitzkyGolayFilter(2, 5).Filter(parabola);
            for (int i = 0; i < parabola.Count; i++)
            {
                Assert.Equal(parabola[i], smoothed[i], 6);
            }
        }

        [Theory]
        [InlineData(5, 5)]
        [InlineData(2, 2)]
        [InlineData(-1, 5)]
        public void SavitzkyGolayRefusesBadOrderOrFrame(int order, int frameLength)
        {
            // The rejected cases are an order equal to the frame length (5,5 and 2,2) and a
            // negative order.
            Assert.Throws<ArgumentException>(() => new SavitzkyGolayFilter(order, frameLength));
        }

        [Fact]
        public void WaveletTransformRoundTrips()
        {
            // A 64-sample signal, a power of two, made of a sine plus an i % 7 sawtooth.
            double[] signal = Enumerable.Range(0, 64).Select(i => Math.Sin(i * 0.3) + (i % 7)).ToArray();

            DiscreteWaveletTransform.Result forward = DiscreteWaveletTransform.ForwardPowerOfTwo(signal, DiscreteWaveletTransform.Type.Daub4);
            double[] back = DiscreteWaveletTransform.Backward(forward);

            for (int i = 0; i < signal.Length; i++)
            {
                // The inverse transform must give back each sample to 6 decimal places.
                Assert.Equal(signal[i], back[i], 6);
            }
        }

        [Fact]
        public void ResamplerChangesTheRateOfASlowSine()
        {
            Vector<double> x = Vector<double>.Build.Dense(400, i => Math.Sin(2 * Math.PI * i / 100.0));

            // Resampling by 1/2 turns 400 samples into 200, so the period of 100 samples becomes
            // 50.
            Vector<double> y = Resampler.Resample(x, 1, 2);

            Assert.Equal(200, y.Count);
            // The first and last 20 output samples are not checked, and the rest only to 1 decimal
            // place.
            for (int i = 20; i < 180; i++)
            {
                Assert.Equal(Math.Sin(2 * Math.PI * i / 50.0), y[i], 1);
            }
        }

        [Fact]
        public void KernelDensityPeaksAtTheModes()
        {
            var random = new MathNet.Numerics.Distributions.Normal(0, 1, new Random(5));
            // Even indices draw from N(−5,1) and odd ones from N(5,1), 1000 samples each.
            Vector<double> data = Vector<double>.Build.Dense(2000, i => random.Sample() + (i % 2 == 0 ? -5 : 5));

            // The density is evaluated on 1024 grid points from −10 to 10.
            KernelDensityEstimate kde = KernelDensityEstimation.UnivariateEstimate(data, -10, 10, 1 << 10);

            int peak = kde.Density.MaximumIndex();
            // With precision 0 both sides are rounded, so the highest point must lie within about
            // 0.5 of −5 or +5.
            Assert.Equal(5, Math.Abs(kde.GridPoints[peak]), 0);
            // Item1 is the index of the first grid point at or above 0. The density in the trough
            // there must be below a tenth of the peak.
            Assert.True(kde.Density[kde.GridPoints.Find(g => g >= 0).Item1] < kde.Density[peak] / 10);
        }

        [Fact]
        public void CrossCorrelationFindsTheShift()
        {
            var random = new Random(7);
            double[] x = Enumerable.Range(0, 200).Select(i => random.NextDouble()).ToArray();
            // y[i] = x[i+5], padded with five zeros so both signals have 200 samples.
            double[] y = x.Skip(5).Concat(new double[5]).ToArray();

            CrossCorrelation.CorrelationResult result = CrossCorrelation.Compute(Vector<double>.Build.DenseOfArray(x), Vector<double>.Build.DenseOfArray(y), 20);

            // Only the size of the lag is checked, so either sign convention passes.
            Assert.Equal(5, Math.Abs(result.Lags[result.Correlation.MaximumIndex()]));
        }

        [Fact]
        public void KullbackLeiblerDivergenceOfKnownDistributions()
        {
            Vector<double> p = Vector<double>.Build.DenseOfArray(new[] { 0.5, 0.5 });
            Vector<double> q = Vector<double>.Build.DenseOfArray(new[] { 0.9, 0.1 });

            Assert.Equal(0, KullbackLeiblerDivergence.Compute(p, p), 10);
            // Dividing by ln 2 gives bits: (0.5·ln(0.5/0.9) + 0.5·ln 5)/ln 2 ≈ 0.511/0.693 ≈
            // 0.737.
            Assert.Equal((0.5 * Math.Log(0.5 / 0.9) + 0.5 * Math.Log(0.5 / 0.1)) / Math.Log(2), KullbackLeiblerDivergence.Compute(p, q), 6);
        }

        [Fact]
        public void DijkstraTakesTheCheaperDetour()
        {
            // Each node maps to its outgoing (target, weight) pairs. The direct edge 0→2 costs 10,
            // the detour through 1 costs 2.
            var edges = new Dictionary<int, List<Tuple<int, double>>>
            {
                { 0, new List<Tuple<int, double>> { Tuple.Create(1, 1.0), Tuple.Create(2, 10.0) } },
                { 1, new List<Tuple<int, double>> { Tuple.Create(2, 1.0) } },
                { 2, new List<Tuple<int, double>>() },
            };

            Assert.Equal(new List<int> { 0, 1, 2 }, Dijkstra.FindShortestPath(edges, 0, 2));
        }

        [Fact]
        public void TopologicalSortPutsDependenciesFirstAndRefusesCycles()
        {
            // Each key maps to the items it depends on; log, lib, app is the only order that puts
            // every dependency first.
            var items = new Dictionary<string, IEnumerable<string>>
            {
                { "app", new[] { "lib", "log" } },
                { "lib", new[] { "log" } },
                { "log", new string[0] },
            };

            Assert.Equal(new List<string> { "log", "lib", "app" }, TopologicalSort.Sort(items));

            // Log now depends on app, which closes the cycle app → log → app.
            items["log"] = new[] { "app" };
            Assert.ThrowsAny<Exception>(() => TopologicalSort.Sort(items));
        }

        [Fact]
        public void ResamplingAndNeighbourInterpolationOfAGrid()
        {
            double[,] grid = { { 0, 10 }, { 20, 30 } };

            // A 2×2 grid resampled to 3×3 adds the midpoints. The bilinear centre is the mean of
            // the four corners, 15, and [0,1] lies halfway between 0 and 10, giving 5.
            double[,] bilinear = Interpolate.Resample2D(Interpolate.en2DResample.Bilinear, grid, 3, 3);
            double[,] bicubic = Interpolate.Resample2D(Interpolate.en2DResample.Cubic, grid, 3, 3);

            Assert.Equal(15, bilinear[1, 1], 6);
            Assert.Equal(5, bilinear[0, 1], 6);
            // The cubic result must keep the corner value 30 and also give 15 at the centre.
            Assert.Equal(30, bicubic[2, 2], 6);
            Assert.Equal(15, bicubic[1, 1], 6);

            var measured = new List<DataXY> { new DataXY { ChID = 1, X = 0, Y = 0, Value = 100 }, new DataXY { ChID = 2, X = 4, Y = 0, Value = 300 } };
            List<DataXY> filled = Interpolate.InterpolateMissingData(measured, new List<DataXY> { new DataXY { ChID = 3, X = 1, Y = 0 }, new DataXY { ChID = 4, X = 2, Y = 0 } });
            // x=1 lies 1 from channel 1 and 3 from channel 2 and gets 100. x=2 lies 2 from both
            // and gets 200, their mean.
            Assert.Equal(new long[] { 100, 200 }, filled.Select(d => d.Value));
        }

        [Fact]
        public void ZeroFindingFindsTheRootAndRefusesAnEmptyInterval()
        {
            // x² − 2 goes from −2 at 0 to 7 at 3, so the interval brackets √2.
            ZeroFindingResult root = UnivariateNonLinearZeroFinding.FindZero(x => x * x - 2, 0, 3);
            Assert.False(root.HasError);
            Assert.Equal(Math.Sqrt(2), root.Result, 6);

            // An interval of zero width must be reported through HasError rather than by an
            // exception.
            Assert.True(UnivariateNonLinearZeroFinding.FindZero(x => x, 1, 1).HasError);
        }

        [Fact]
        public void AveragesAndDistances()
        {
            // (1+2+3+4+100)/5 = 22: the plain mean keeps the outlier.
            AveResult plain = TBUtil.Ave(new double[] { 1, 2, 3, 4, 100 });
            // With the extra argument 3 the 100 is dropped. The 12 samples left sum to 24, which
            // gives a mean of 2.
            AveResult clipped = TBUtil.Ave(new double[] { 1, 2, 3, 2, 1, 2, 3, 2, 1, 2, 3, 2, 100 }, 3);

            Assert.Equal(22, plain.mean, 6);
            Assert.Equal(2, clipped.mean, 6);
            Assert.Equal(12, clipped.samples);
            // A 3-4-5 triangle.
            Assert.Equal(5, TBUtil.Distance(0, 0, 3, 4), 6);
        }
    }
}
