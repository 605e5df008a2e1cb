/*
 * Holds a one-dimensional mixture with an exponential at component 0 followed by a given number of
 * normal components. Refit seeds the normals from k-means, fits all weights and parameters with
 * MixtureEstimator, and replaces the mixture with the result. ComputeLogLikelihood then scores
 * values under the current weights and distributions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Distributions;

using Branelor.MathTools.Clustering;


internal class MixtureModel
{
  private readonly int componentCount;

  private DistributionMixture mixture;

  #region properties

  /// <summary>
  /// Assumes component 0 is the exponential, which the constructor and Refit keep.
  /// </summary>
  public Exponential BaseDistribution => (Exponential)this.mixture.Components[0].Distribution;
  public double BaseWeight => this.mixture.Components[0].Weight;
  public IEnumerable<Normal> NormalComponents
  {
    get
    {
      if ( this.componentCount == 0 )
        return new List<Normal>();
      // Lazy: the sequence is read from whatever mixture exists when it is enumerated.
      return this.mixture.Components.Skip( 1 ).Select( ( c ) => (Normal)c.Distribution );
    }
  }
  public IEnumerable<double> NormalWeights
  {
    get
    {
      if ( this.componentCount == 0 )
        return new List<double>();
      return this.mixture.Components.Skip( 1 ).Select( ( c ) => c.Weight );
    }
  }
  public int ComponentCount => this.componentCount;
  private bool useAlternateSeeding;
  public bool UseAlternateSeeding
  {
    get => this.useAlternateSeeding;
    set => this.useAlternateSeeding = value;
  }

  #endregion

  public MixtureModel( int componentCount )
  {
    this.componentCount = componentCount;
    this.mixture = new DistributionMixture();
    // Rate-1 exponential; Refit starts its fit from here because only the normals are re-seeded.
    this.mixture.Components.Add( new WeightedDistribution( new Exponential( 1 ), 1 ) );

    for ( int index = 0; index < componentCount; ++index )
      this.mixture.Components.Add( new WeightedDistribution( new Normal( 0.0,
1.0 ), 1 ) );
  }

  public void Refit( Vector<double> values )
  {
    // Seeds the normals before the fit; with zero normal components this step does nothing.
    this.InitializeFromKMeans( values );
    // Initial weights are the current component weights, which are all 1 after seeding.
    MathNet.Numerics.LinearAlgebra.Double.DenseVector inputs = MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfEnumerable( this.mixture.Components.Select( ( c ) => c.Weight ) );
    List<IContinuousDistribution> initialDistributions = new List<IContinuousDistribution>();
    initialDistributions.Add( (IContinuousDistribution) this.BaseDistribution );
    initialDistributions.AddRange( (IEnumerable<IContinuousDistribution>) this.NormalComponents );
    MixtureEstimator estimator = new MixtureEstimator( inputs, initialDistributions );
    estimator.Fit( values );
    // The fitted distributions keep their order, so index 0 stays the exponential.
    this.mixture = new DistributionMixture();
    for ( int index = 0; index < estimator.Distributions.Count; ++index )
      this.mixture.Components.Add( new WeightedDistribution( estimator.Distributions[index],
estimator.Weights[index] ) );
  }

  public double ComputeLogLikelihood( Vector<double> values )
  {
    return MixtureEstimator.ComputeLogLikelihood( MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfEnumerable( (IEnumerable<double>) this.mixture.Weights ),
this.mixture.Distributions, values );
  }

  /// <summary>
  /// Places each normal at a uniform position in [min, max) with unit deviation and weight 1.
  /// </summary>
  private void InitializeRandom( double min, double max )
  {
    Random random = new Random();
    for ( int index = 0; index < this.componentCount; ++index )
    {
      Normal exponents = new Normal( random.NextDouble() * ( max - min ) + min,
1.0 );
      this.mixture.Components[index + 1] = new WeightedDistribution( exponents,
1.0 );
    }
  }

  private void InitializeFromKMeans( Vector<double> values )
  {
    if ( this.componentCount == 0 )
      return;
    KMeans kMeans = new KMeans( this.componentCount );
    // Eigenmedian seeding when UseAlternateSeeding is set, k-means++ otherwise.
    kMeans.Seeding = this.UseAlternateSeeding ?
      ClusterCollection.enSeeding.Eigenmedian : ClusterCollection.enSeeding.
KMeansPlusPlus;
    kMeans.PerformClustering( values.ToList<double>() );
    for ( int index = 0; index < this.componentCount; ++index )
    {
      double num1 = kMeans.Clusters[index].CovarianceMatrix.At( 0, 0 );
      // A zero, negative or NaN variance, as from a single-point or constant cluster, becomes 1;
      // for example, cluster [2, 2, 2] gives Normal(2, 1).
      double num2 = num1 > 0.0 ? num1 : 1.0;
      Normal exponents = new Normal( kMeans.Clusters[index].Centroid[
0],  Math.Sqrt( num2 ) );
      // Index + 1 skips the exponential at slot 0.
      this.mixture.Components[index + 1] = new WeightedDistribution( exponents,
1.0 );
    }
  }
}
