/*
 * Clusters one-dimensional data with a mixture of one exponential and several normal components,
 * and multi-dimensional data by splitting k-means clusters until their points look normal.
 * ExponentialGMMClustering mirrors the values at their maximum, fits MixtureModel repeatedly for
 * each candidate count of normal components, and keeps the labels of the fit with the lowest
 * information criterion. GMeans starts from one cluster and works through a queue: each cluster is
 * split in two by 2-means along its first principal axis, and the split is kept only when a
 * normality test on the projected points rejects at Alpha. The surviving centroids then seed one
 * final k-means over all points. PerformClustering must run before the two membership methods,
 * because they read the per-cluster normal distributions it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.MathTools.Statistics;
using Branelor.MathTools.Analysis.PCA;
using Branelor.MathTools.MathNetHelpers;

using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.Clustering
{
	/// <summary>
	/// Speziell für 1d Modelle, muss aber nicht auf 1D bechränkt bleiben
	/// </summary>
  public class ExponentialGMMClustering : I1DClustering
  {
    #region properties

    /// <summary>
    /// Upper bound, exclusive, on the number of normal components tried; the exponential base
    /// component comes on top, so the default of 5 tries 0 to 4 normals.
    /// </summary>
    public int MaxClusters
    {
      get => this.maxClusters;
      set => this.maxClusters = value;
    }
    private int maxClusters;
    /// <summary>
    /// Number of fits per component count; each fit is scored on its own and only the best one
    /// across all of them survives.
    /// </summary>
    public int NumRepetitions
    {
      get => this.numRepetitions;
      set => this.numRepetitions = value;
    }
    private int numRepetitions;
    /// <summary>
    /// Passed to MixtureModel.UseAlternateSeeding, which switches its k-means seeding from
    /// k-means++ to Eigenmedian.
    /// </summary>
    public bool FixedSeed
    {
      get => this.fixedSeed;
      set => this.fixedSeed = value;
    }
    private bool fixedSeed;

    #endregion

    public ExponentialGMMClustering()
    {
      this.MaxClusters = 5;
      this.NumRepetitions = 5;
    }

    /// <summary>
    /// Returns one label per input value: 0 for the exponential component and i+1 for the i-th
    /// normal component of the best-scoring model. An empty input makes values.Max() throw, and
    /// MaxClusters of 0 returns an empty list.
    /// </summary>
    public List<int> PerformClustering( List<double> values )
    {
      double num1 = double.MaxValue;
      List<int> intList = new List<int>();
      // The mirrored values are non-negative with the original maximum at zero, which is where the
      // exponential component has its support.
      Vector<double> vector = ExponentialGMMClustering.MirrorAtMaximum( values );
      for ( int c = 0; c < this.MaxClusters; ++c )
      {
        for ( int index = 0; index < this.NumRepetitions; ++index )
        {
          // c counts normal components only, so the model has c+1 components in total, and that
          // total is what the criterion below receives.
          MixtureModel gaussExpMixture = new MixtureModel( c );
          gaussExpMixture.UseAlternateSeeding = this.FixedSeed;
          gaussExpMixture.Refit( vector );
          double num2 = this.ComputeInformationCriterion( c + 1, 1, values.Count, gaussExpMixture.
ComputeLogLikelihood( vector ) );
          // Strict comparison: on a tie the earlier, smaller model is kept.
          if ( num2 < num1 )
          {
            intList = this.AssignClusters( gaussExpMixture, vector );
            num1 = num2;
          }
        }
      }
      return intList;
    }

    /// <summary>
    /// Maps each v to max - v, e.g. [1, 3, 5] becomes [4, 2, 0].
    /// </summary>
    private static Vector<double> MirrorAtMaximum( List<double> values )
    {
      DenseVector denseVector = DenseVector.OfEnumerable( (
IEnumerable<double>) values );
      double max = values.Max();
      return denseVector.Map<double>( ( value => -( value - max ) ) );
    }

    /// <summary>
    /// BIC-style score: the penalty is (k·(d(d+1)/2 + d + 1) − 1)·ln n and the fit term is −2·logL.
    /// For k=2, d=1 and n=100 that is 5·ln 100 ≈ 23.03 − 2·logL. Lower values are better.
    /// </summary>
    private double ComputeInformationCriterion( int componentCount, int dimension, int sampleCount, double logLikelihood )
    {
      return ( (double) componentCount * ( (double) dimension * ( (double) dimension + 1.0 ) / 2.0 + (
double) dimension + 1.0 ) - 1.0 ) * Math.Log( (double) sampleCount ) - 2.0 * logLikelihood;
    }

    /// <summary>
    /// Hard assignment by the largest raw component density; mixture weights are not applied.
    /// Because the test is strictly greater, the exponential wins ties, and among normals the lower
    /// index wins.
    /// </summary>
    private List<int> AssignClusters( MixtureModel model, Vector<double> values )
    {
      List<int> intList = new List<int>();
      // The cast relies on MixtureModel keeping the exponential as component 0.
      Exponential exponential = (Exponential) model.BaseDistribution;
      List<Normal> list = model.NormalComponents.ToList<Normal>();
      foreach ( double observation in (IEnumerable<double>) values )
      {
        double f = exponential.Density( observation );
        int label = 0;
        for ( int index = 0; index < list.Count; ++index )
        {
          double density = list[ index ].Density( observation );
          if ( density > f )
          {
            f = density;
            label = index + 1;
          }
        }
        intList.Add( label );
      }
      return intList;
    }
  }


  public class GMeans : IMultiDimClustering
  {
    #region properties

    /// <summary>
    /// Stays null until PerformClustering has finished.
    /// </summary>
    public ClusterCollection Clusters
    {
      get => this.clusters;
      private set => this.clusters = value;
    }

    private ClusterCollection clusters;
    /// <summary>
    /// Maps cluster ID to a normal distribution built from that cluster's centroid and covariance;
    /// filled by PerformClustering and read by both membership methods.
    /// </summary>
    private Dictionary<int, MultivariateNormalDistribution> clusterDistributions;
    /// <summary>
    /// Significance level of the normality test in SplitCluster: a cluster is split only when the
    /// p-value falls below it, so a smaller value gives fewer splits.
    /// </summary>
    public double Alpha
    {
      get => this.alpha;
      set
      {
        if ( this.alpha != value )
          this.alpha = value;
      }
    }

    private double alpha;
    #endregion
    #region construction

    public GMeans() : this( 0.001 )
    {
    }

    public GMeans( double alpha )
    {
      this.alpha = alpha;
      this.Clusters = (ClusterCollection) null;
    }

    #endregion

    public bool EstimatesClusterNumber
    {
      get => true;
    }

    /// <summary>
    /// The body is empty; the cluster count comes from the splitting in PerformClustering.
    /// </summary>
    public void SetClusterNumber(int clusterNumber)
    {
    }
    /// <summary>
    /// Observations are columns, so RowMeans gives the mean point. With a single cluster that mean
    /// becomes the centroid directly; otherwise k-means++ seeding picks the centroids.
    /// </summary>
    private static ClusterCollection CreateInitialClusters( Matrix<double> observations, int clusterCount )
    {
      ClusterCollection clusterCollection = new ClusterCollection( clusterCount );
      if ( clusterCount != 1 )
      {
        clusterCollection.Seeding = ClusterCollection.enSeeding.KMeansPlusPlus;
        clusterCollection.Initialize( observations );
      }
      else
      {
        Vector<double> rowMeans = observations.RowMeans();
        Dictionary<int, Vector<double>> centroids = new Dictionary<int,
Vector<double>>();
        centroids[clusterCollection.Keys.First<int>()] = rowMeans;
        clusterCollection.SetCentroids( centroids );
      }
      return clusterCollection;
    }

    /// <summary>
    /// Returns the two child clusters, with original column indices, when normality is rejected,
    /// and an empty list otherwise.
    /// </summary>
    private static List<(Cluster, List<int>)> SplitCluster(
      Matrix<double> observations, List<int> indices, Vector<double> centroid, double alpha )
    {
      List<(Cluster, List<int>)> tupleList = new
List<(Cluster, List<int>)>();
      // Copies only the cluster's columns; column n of M1 is column indices[n] of observations.
      Matrix<double> M1 = Matrix<double>.Build.Dense( observations.RowCount, indices.Count, ( m, n ) =>
observations[ m, indices[ n ] ] );
      Matrix<double> m1 = M1.CovarianceMatrixAlongRow();
      PrincipalComponentAnalysis componentAnalysis =
PrincipalComponentAnalysis.FromCovarianceMatrix( M1.RowMeans(), m1 );
      componentAnalysis.Compute();
      // Seed offset along the first principal component, scaled by sqrt(2·eigenvalue); the
      // children start at centroid ± s.
      Vector<double> s = Vector<double>.Build.DenseOfArray(
componentAnalysis.ComponentCollection[ 0 ].Eigenvector ).Multiply( Math.Sqrt(
2.0 * componentAnalysis.ComponentCollection[ 0 ].Eigenvalue ) );
      Vector<double> vector1 = centroid.Add( s );
      Vector<double> vector2 = centroid.Subtract( s );
      KMeans kmeans = new KMeans( 2 );
      Dictionary<int, Vector<double>> centroids = new Dictionary<int,
Vector<double>>();
      centroids[0] = vector1;
      centroids[1] = vector2;
      kmeans.Clusters.SetCentroids( centroids );
      List<int> labels = kmeans.PerformClustering( M1 );
      // The line joining the two child centroids, as a unit vector; every point is projected onto
      // it.
      Vector<double> direction = kmeans.Clusters[0].Centroid.Subtract( kmeans.Clusters[1].
Centroid ).Normalize( 2.0 );
      double[] array = M1.EnumerateColumns().Select< Vector<double>,
double>( ( column => column.DotProduct( direction ) ) ).ToArray<double>();
      var tuple =
MathNet.Numerics.Statistics.ArrayStatistics.MeanStandardDeviation( array );
      int index1 = 0;
      while ( index1 < array.Length )
      {
        // Standardizes the projections to mean 0 and deviation 1 so they can be tested against the
        // standard normal.
        array[index1] = ( array[index1] - tuple.Item1 ) / tuple.Item2;
        ++index1;
      }
      double num;
      try
      {
        num = new Accord.Statistics.Testing.AndersonDarlingTest(
array, Accord.Statistics.Distributions.Univariate.NormalDistribution.
Standard ).PValue;
      }
      catch ( InvalidOperationException ex )
      {
        // Only the InvalidOperationException whose message matches this resource string falls back
        // to Kolmogorov-Smirnov; any other one is rethrown.
        if ( string.Equals( ex.Message, ResourceStrings.ald( 29034 ) ) )
          num = new Accord.Statistics.Testing.
KolmogorovSmirnovTest( array, Accord.Statistics.Distributions.Univariate.
NormalDistribution.Standard ).PValue;
        else
          throw;
      }
      // A p-value below alpha means the projections do not look normal, so the split is kept.
      if ( num < alpha )
      {
        IEnumerable<Tuple<int, int>> tuples = labels.
Select<int, Tuple<int, int>>( ( ( label, index2 ) =>
          new Tuple<int, int>( label, index2 ) ) );
        using ( IEnumerator<IGrouping<int, int>> enumerator =

((IEnumerable<IGrouping<int, int>>) from e in tuples
 group e.Item2 by e.Item1).GetEnumerator() )
        { 
          while ( enumerator.MoveNext() )
          {
            IGrouping<int, int> current = enumerator.Current;
            // Labels are positions within M1, so they are mapped back through indices to the
            // column indices of observations.
            List<int> list = current.Select< int, int>( ( n =>
indices[ n ] ) ).ToList<int>();
            tupleList.Add( ( kmeans.Clusters[
current.Key ], list ) );
          }
        }
      }
      return tupleList;
    }

    /// <summary>
    /// Returns the label of each column from the final k-means run and sets up Clusters and the
    /// distributions used by the membership methods.
    /// </summary>
    public List<int> PerformClustering( Matrix<double> observations )
    {
      int minClusterCount = 1;
      if ( minClusterCount < 1 )
        throw new ArgumentOutOfRangeException( ResourceStrings.ald( 28813 ) );
      // At least one column is needed; the minimum count is fixed at 1.
      if ( observations.ColumnCount < minClusterCount )
        throw new ArgumentException( ResourceStrings.ald( 28870 ) );
      KMeans kmeans = new KMeans( 1 );
      List<int> intList = kmeans.PerformClustering( observations );
      List<Cluster> clusterList = new List<Cluster>();
      Queue<(Cluster, List<int>)> tupleQueue = new
Queue<(Cluster, List<int>)>();
      (Cluster, List<int>) tuple1 = ( kmeans.Clusters.First<KeyValuePair<int, Cluster>>().Value, intList.Select< int, int>( ( ( m,
n ) => n ) ).ToList<int>() );
      // The root entry holds every column index 0..n-1; the queue processes clusters
      // breadth-first.
      tupleQueue.Enqueue( tuple1 );
      while ( tupleQueue.Count > 0 )
      {
        (Cluster, List<int>) tuple2 = tupleQueue.Dequeue();
        List<(Cluster, List<int>)> tupleList = GMeans.SplitCluster(
          observations, tuple2.Item2, tuple2.Item1.Centroid, this.Alpha );
        // double.Equals treats NaN as equal to NaN, so this rejects a split where either child's
        // covariance holds NaN. In that case, or when there is no split, the parent becomes final.
        if ( tupleList.Count == 2 && !tupleList[0].Item1.CovarianceMatrix.
Exists( value => value.Equals( double.NaN ) ) && !tupleList[1].Item1.CovarianceMatrix.Exists( value => value.Equals( double.NaN ) ) )
        {
          tupleQueue.Enqueue( tupleList[ 0 ] );
          tupleQueue.Enqueue( tupleList[ 1 ] );
          continue;
        }
        clusterList.Add( tuple2.Item1 );
      }
      // The final centroids seed a fresh k-means over all the data, with IDs 0..count-1, so labels
      // are recomputed globally rather than taken from the splits.
      kmeans = new KMeans( clusterList.Count );
      kmeans.Clusters.Clear();
      for ( int index2 = 0; index2 < clusterList.Count; ++index2 )
      {
        Cluster cluster = new Cluster( index2 );
        cluster.Centroid = clusterList[ index2 ].Centroid;
        kmeans.Clusters[ index2 ] = cluster;
      }
      intList = kmeans.PerformClustering( observations );
      this.Clusters = kmeans.Clusters;
      this.clusterDistributions = new Dictionary< int, MultivariateNormalDistribution>();
      // One distribution per final cluster, keyed by cluster ID.
      foreach ( Cluster cluster in this.Clusters.Values )
        this.clusterDistributions[ cluster.ID ] = new MultivariateNormalDistribution( cluster.
Centroid.ToArray(), cluster.CovarianceMatrix.ToArray(), true );
      return intList;
    }


    /// <summary>
    /// For each column, picks the cluster with the highest density. The confidence is that raw
    /// density, not a normalized probability.
    /// </summary>
    public List<
(int, double)> GetClusterMembershipWithConfidence
      ( Matrix<double> observations )
    {
      List<
(int ClusterLabel, double Confidence)> ValueTupleList = new List<
(int ClusterLabel, double Confidence)>( observations.ColumnCount );
      foreach ( var tuple in
observations.EnumerateColumnsIndexed() )
      {
        double[] point = tuple.Item2.ToArray();
        IOrderedEnumerable<
(int ClusterLabel, double Confidence)> source = this.clusterDistributions.Select< KeyValuePair<
int, MultivariateNormalDistribution>, (int, double)>( ( 
          c =>
          {
            int key = c.Key;
            // Densities of different clusters are compared directly, with no weighting by cluster
            // size.
            double density = c.Value.ProbabilityDensityFunction( point );
            return (key, density);
          } ) ).OrderByDescending<
(int ClusterLabel, double Confidence), double>( entry => entry.Confidence );
        ValueTupleList.Add( source.First<
(int ClusterLabel, double Confidence)>() );
      }
      return ValueTupleList;
    }

    /// <summary>
    /// Like GetClusterMembershipWithConfidence but keeps every cluster for each column, sorted from
    /// highest to lowest density.
    /// </summary>
    public List<List<
(int, double)>> GetAllClusterMembershipConfidences
      ( Matrix<double> observations )
    {
      List<List<
(int ClusterLabel, double Confidence)>> ValueTupleListList = new List<List<
(int ClusterLabel, double Confidence)>>( observations.ColumnCount );
      foreach ( var tuple in
observations.EnumerateColumnsIndexed() )
      {
        double[] point = tuple.Item2.ToArray();
        IOrderedEnumerable<
(int ClusterLabel, double Confidence)> source = this.clusterDistributions.Select< KeyValuePair<
int, MultivariateNormalDistribution>, (int, double)>( ( 
          c =>
          {
            int key = c.Key;
            double density = c.Value.ProbabilityDensityFunction( point );
            return (key, density);
          } ) ).OrderByDescending<
(int ClusterLabel, double Confidence), double>( entry => entry.Confidence );
        ValueTupleListList.Add( source.ToList<
(int ClusterLabel, double Confidence)>() );
      }
      return ValueTupleListList;
    }
  }

}
