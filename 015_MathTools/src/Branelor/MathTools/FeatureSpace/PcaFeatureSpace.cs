/*
 * Builds a principal-component basis from the stacked sample rows and projects data onto its
 * leading components. Rows are added with AddDataMatrix, and the first query runs CalcFeatureSpace
 * if no analysis exists yet. The analysis object is then kept until Reset. Both the stored rows
 * and a single vector are projected through the same leading columns of the component matrix, so a
 * projected vector has the layout of one row of the subspace.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using Branelor.MathTools.Analysis.PCA;
using Branelor.MathTools.MathNetHelpers;
using static Branelor.MathTools.Analysis.PCA.PrincipalComponentAnalysis;

namespace Branelor.MathTools.FeatureSpace
{
    /// <summary>
    /// A feature space containing an orthogonal basis derived using PCA.
    /// </summary>
    public class PcaFeatureSpace : IFeatureSpace
    {
        private Matrix<double> _signalSpace;
        private PrincipalComponentAnalysis _pca;

        /// <summary>
        /// These pass through to the analysis and stay null until CalcFeatureSpace has run.
        /// </summary>
        public Vector<double> Eigenvalues => this._pca?.Eigenvalues;

        public Vector<double> ComponentProportions => this._pca?.ComponentProportions;

        public Matrix<double> ComponentMatrix => this._pca?.ComponentMatrix;

        public PcaFeatureSpace()
        {
            this._signalSpace = null;
        }

        public string Name => ResourceStrings.GetString(29073);

        public string NameAbbreviation => ResourceStrings.GetString(29106);

        public string ShortDescription => this.NameAbbreviation ?? "";

        public void AddDataMatrix(Matrix<double> data)
        {
            this._signalSpace = this._signalSpace == null ? data : this._signalSpace.Stack(data);
        }

        public void CalcFeatureSpace()
        {
            var covarianceMatrix = this._signalSpace.Transpose().CovarianceMatrixAlongRow();

            // Transposing puts each original column on a row, so RowMeans gives one mean per
            // feature: 100 samples of 8 values yield 8 means.
            var means = this._signalSpace.Transpose().RowMeans();

            this._pca = FromCovarianceMatrix(means, covarianceMatrix);
            // Compute runs right after construction, before any query reads ComponentMatrix or
            // ComponentCollection.
            this._pca.Compute();
        }

        public Matrix<double> GetMostDiscriminantSubspace(int dimension)
        {
            if (this._signalSpace == null)
            {
                throw new ArgumentNullException(ResourceStrings.GetString(29110));
            }

            if (dimension < 1)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(29277));
            }

            if (this._pca == null)
            {
                this.CalcFeatureSpace();
            }

            // The request is clamped to the number of components: asking for 5 with 3 components
            // gives 3.
            var dimensions = Math.Min(dimension, this._pca.ComponentCollection.Count);

            // Multiplies the stored rows, as they are, by the first dimensions columns of the
            // component matrix, giving one row of component scores per sample.
            var subspace =
                this._signalSpace.Multiply(
                    this._pca.ComponentMatrix.SubMatrix(
                        0,
                        this._pca.ComponentMatrix.RowCount,
                        0,
                        dimensions));

            return subspace;
        }

        public Vector<double> GetMostDiscriminantSubspaceProjection(Vector<double> vector, int dimension)
        {
            if (this._signalSpace == null)
            {
                throw new ArgumentNullException(ResourceStrings.GetString(29110));
            }

            if (dimension < 1)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(29277));
            }

            if (this._pca == null)
            {
                this.CalcFeatureSpace();
            }

            var dimensions = Math.Min(dimension, this._pca.ComponentCollection.Count);

            // LeftMultiply treats the vector as a row and computes vector × components, so the
            // result has length dimensions.
            var subspaceProjection =
                this._pca.ComponentMatrix.SubMatrix(
                    0,
                    this._pca.ComponentMatrix.RowCount,
                    0,
                    dimensions).LeftMultiply(vector);

            return subspaceProjection;
        }

        public void Reset()
        {
            // Drops both the rows and the analysis, so the next query after new data builds a
            // fresh basis.
            this._signalSpace = null;
            this._pca = null;
            
        }
    }
}
