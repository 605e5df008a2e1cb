using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;
using Branelor.MathTools.MathNetHelpers;

namespace Branelor.MathTools.Analysis.PCA
{
    /// <summary>
    /// This class performs a principal component analysis on a set of correlated continuous variables.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Principal component analysis involves dimensionality reduction of a set of correlated continuous variables.
    /// It takes as input a number of multivariate observations composed of several possibly correlated random variables
    /// and computes new variables which are linear combinations of the original random variables. Those new variables
    /// form an orthonormal basis for the original vector space whose elements are uncorrelated among themselves and have
    /// the most variance as possible. Once computed, the new basis and its components can be used to re-express the original
    /// data in spectral form and to perform data transformation.</para>
    /// </remarks>
    public class PrincipalComponentAnalysis : IPrincipalComponentAnalysis
    {
        /// <summary>
        /// Gets the means of each column in the data given to the method.
        /// </summary>
        public Vector<double> ColumnMeans { get; set; }

        /// <summary>
        /// Gets the covariance matrix (can be a correlation matrix) of the analyzed data.
        /// </summary>
        public Matrix<double> CovarianceMatrix { get; set; }

        /// <summary>
        /// Gets the proportion of variance explained by each principal component.
        /// </summary>
        public Vector<double> ComponentProportions { get; set; }

        /// <summary>
        /// Gets the cumulative proportion of variance explained by each component.
        /// </summary>
        public Vector<double> CumulativeProportions { get; set; }

        /// <summary>
        /// Gets the eigenvalues associated with the eigenvectors of each principal component.
        /// These are the diagonal values of the diagonal matrix resulting from the eigenvalue decomposition
        /// of the original data's covariance matrix.
        /// </summary>
        public Vector<double> Eigenvalues { get; set; }

        /// <summary>
        /// Gets the component matrix in which each column contains the eigenvector of the principal component
        /// from the analyzed data's covariance matrix. This is a.k.a. PCA's factor loadings.
        /// </summary>
        public Matrix<double> ComponentMatrix { get; set; }

        /// <summary>
        /// Gets the <see cref="PrincipalComponent"/> instances representing each individual component. The same information
        /// is avaliable in the <see cref="PrincipalComponentAnalysis.ComponentProportions"/>, <see cref="PrincipalComponentAnalysis.Eigenvalues"/>
        /// and <see cref="PrincipalComponentAnalysis.ComponentMatrix"/> properties of this class, but this might
        /// be good for further result exploration.
        /// </summary>
        public PrincipalComponentCollection ComponentCollection { get; set; }

        /// <summary>
        /// Creates a new Principal Component Analysis object from the Singular Value Decomposition of the covariance matrix
        /// of some data. On this object, you can call Compute() to process the principal components.
        /// </summary>
        ///
        /// <param name="mean">The mean vector of the analyzed matrix.</param>
        /// <param name="cov">The variance-covariance matrix of a <i>data</i> matrix.</param>
        ///
        public static PrincipalComponentAnalysis FromCovarianceMatrix(Vector<double> mean, Matrix<double> cov)
        {
            return new PrincipalComponentAnalysis()
            {
                ColumnMeans = mean,
                CovarianceMatrix = cov
            };
        }

        /// <summary>
        /// Computes the Eigenvalue Decomposition of the Covariance Matrix and the SingularValue Decomposition
        /// of the data matrix wich arised this covariance matrix and then performs the Principal Component Analysis.
        /// </summary>
        public void Compute()
        {
            // Perform the analysis
            var svd = CovarianceMatrix.Evd(Symmetricity.Symmetric);

            // Gets the eigenvalues and corresponding eigen vectors
            var eigenValues = new List<double>();
            var vectors = new List<Vector<double>>();

            for (int i = 0; i < svd.EigenValues.Count; i++)
            {
                var e = svd.EigenValues[i];
                if (!e.IsReal())
                    continue;
                eigenValues.Add(e.Real);
                vectors.Add(svd.EigenVectors.Column(i));
            }

            // Sort eigen vectors in descending order 
            // of their eigen values (greater first)
            int[] order = eigenValues
                .Select((x, i) => new KeyValuePair<double, int>(x, i))
                .OrderBy(x => x.Key)
                .Select(x => x.Value)
                .ToArray();

            Eigenvalues = Vector<double>.Build.Dense(vectors.Count);
            ComponentMatrix = Matrix<double>.Build.Dense(svd.EigenVectors.RowCount, vectors.Count);
            for (int i = 0; i < order.Length; i++)
            {
                // Store component eigenvalue
                Eigenvalues[i] = eigenValues[order[order.Length - i - 1]];

                // Store component's eigenvector inside a matrix
                ComponentMatrix.SetColumn(i, vectors[order[svd.EigenValues.Count - i - 1]]);
            }

            calculateProportion();
        }

        private void calculateProportion()
        {
            // Creates objects to represent each component
            int c = Eigenvalues.Count;
            ComponentProportions = Vector<double>.Build.Dense(c);
            CumulativeProportions = Vector<double>.Build.Dense(c);

            double sum = Eigenvalues.Sum();
            double invSum = (sum == 0) ? 0 : (1.0 / sum);

            for (int i = 0; i < c; i++)
            {
                // Calculate component's proportion values	
                ComponentProportions[i] = Eigenvalues[i] * invSum;
            }

            // Calculate the cumulative proportions for each component
            CumulativeProportions[0] = ComponentProportions[0];
            for (int i = 1; i < c; i++)
            {
                CumulativeProportions[i] = CumulativeProportions[i - 1] + ComponentProportions[i];
            }

            var components = new PrincipalComponent[c];
            for (int i = 0; i < components.Length; i++)
            {
                components[i] = new PrincipalComponent(this, i);
            }
            ComponentCollection = new PrincipalComponentCollection(components);
        }

        /// <summary>
        /// Applies the transformation to a given set of points.
        /// </summary>
        ///
        /// <param name="matrix">The matrix to be projected. This can be a single row matrix,
        /// containing a single observation, but it has to be a 2D matrix.</param>
        /// <param name="centering">The centering method to use. Specify PCAMean to center the matrix using the
        /// computed <see cref="PrincipalComponentAnalysis.ColumnMeans"/> member, and SampleMean to center it using
        /// the sample mean. Default is PCAMean centering.</param>
        /// <param name="components">The number of components to be computed. Default is -1 (if not set,
        /// or set to a value less than one). If zero, no components will be computed. If -1 (or anything less than 0),
        /// the method will use all components available in the analysis (as defined in the NumberOfOutputs).</param>
        public Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1)
        {
            var centered_matrix = PerformCentering(matrix, centering, ColumnMeans);

            if (components == -1)
            {
                return centered_matrix.Multiply(ComponentMatrix);
            }
            return centered_matrix.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));
        }

        public static Matrix<double> PerformCentering(Matrix<double> matrix, enCenteringMethod centering, Vector<double> colMeans)
        {
            Matrix<double> result;
            switch (centering)
            {
                case enCenteringMethod.None:
                    result = matrix;
                    break;

                case enCenteringMethod.SampleMean:
                    result = matrix.CenterByColumn();
                    break;

                case enCenteringMethod.SampleMeanInPlace:
                    matrix.CenterByColumnInPlace();
                    result = matrix;
                    break;

                case enCenteringMethod.PCAMean:
                    result = matrix.SubtractColumnVector(colMeans);
                    break;

                case enCenteringMethod.PCAMeanInPlace:
                    matrix.SubtractColumnVectorInPlace(colMeans);
                    result = matrix;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(centering), centering, null);
            }

            return result;
        }

        /// <summary>
        /// Reverts a set of projected points back into the original space.
        /// </summary>
        ///
        /// <param name="matrix">The matrix to be reversed projected. This can be a single row matrix,
        /// containing a single observation, but it has to be a 2D matrix.</param>
        /// <param name="components">The number of components to considder. Default is -1 (if not set,
        /// or set to a value less than one). If zero, no components will be considered. If -1 (or anything less than 0),
        /// the method will use all components available in the analysis (as defined in the NumberOfOutputs).</param>
        ///
        /// <returns>A matrix with the same dimensions as the transformation source.</returns>
        ///
        public Matrix<double> Revert(Matrix<double> matrix, int components = -1)
        {
            Matrix<double> result = matrix.TransposeAndMultiply(
                    components == -1 ? ComponentMatrix :
                    ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));


            for (int i = 0; i < result.ColumnCount; i++)
                result.SetColumn(i, result.Column(i).Add(ColumnMeans[i]));

            return result;
        }
    }

    /// <summary>
    /// Represents an individual Principal Component.
    /// </summary>
    [Serializable]
    public class PrincipalComponent
    {
        private int index;
        [NonSerialized()]
        private PrincipalComponentAnalysis analysis;

        internal PrincipalComponent(PrincipalComponentAnalysis analysis, int index)
        {
            this.index = index;
            this.analysis = analysis;
        }

        /// <summary>
        ///   Gets the index of this component in the component matrix
        ///   (i.e. a column  index within the analysis' components matrix).
        /// </summary>
        ///
        public int Index
        {
            get { return index; }
        }

        /// <summary>
        ///   Gets the Principal Component Analysis to which
        ///   this object relates to.
        /// </summary>
        /// 
        public PrincipalComponentAnalysis Analysis
        {
            get { return analysis; }
        }

        /// <summary>
        /// Gets the proportion of variance explained by this component.
        /// </summary>
        /// 
        public double Proportion
        {
            get { return analysis.ComponentProportions[index]; }
        }

        /// <summary>
        /// Gets the cumulative proportion of variance explained by this component.
        /// </summary>
        /// 
        public double CumulativeProportion
        {
            get { return analysis.CumulativeProportions[index]; }
        }

        /// <summary>
        /// Gets the eigenvalue associated with the eigenvector of this component.
        /// This is the diagonal value of the diagonal matrix resulting from the
        /// eigenvalue decomposition of the original data's covariance matrix.
        /// </summary>
        public double Eigenvalue
        {
            get { return analysis.Eigenvalues[index]; }
        }

        /// <summary>
        /// Gets the Eigenvector of this component from the 
        /// <see cref="PrincipalComponentAnalysis.ComponentMatrix">component matrix</see>
        /// of the analysis.
        /// </summary>
        public double[] Eigenvector
        {
            get { return analysis.ComponentMatrix.Column(index).ToArray(); }
        }
    }

    /// <summary>
    /// Represents a collection of <see cref="PrincipalComponent">principal components</see> object.
    /// </summary>
    ///
    [Serializable]
    public class PrincipalComponentCollection : System.Collections.ObjectModel.ReadOnlyCollection<PrincipalComponent>
    {
        internal PrincipalComponentCollection(PrincipalComponent[] components)
            : base(components) { }
    }
}
