/*
 * Factors the stacked sample matrix with a singular value decomposition and uses its leading
 * singular directions as the feature space. The factorization is computed by the first query when
 * none exists and is kept until Reset. The public properties expose its parts and are null before
 * that. Stored rows are returned as U scaled by the singular values, and a new vector as its
 * product with the leading rows of VT, which puts both in the same coordinates.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using Branelor.MathTools.MathNetHelpers;

namespace Branelor.MathTools.FeatureSpace
{
    public class SvdFeatureSpace : IFeatureSpace
    {
        private Matrix<double> _signalSpace;
        private Svd<double> _svd;

        public Vector<double> SingularValues => this._svd?.S;

        public Matrix<double> WeightMatrix => this._svd?.W;

        public Matrix<double> LeftSingularVectors => this._svd?.U;

        public Matrix<double> RightSingularVectorsTransposed => this._svd?.VT;

        public SvdFeatureSpace()
        {
            this._signalSpace = null;
        }
        
        public string Name => ResourceStrings.GetString(29147);

        public string NameAbbreviation => ResourceStrings.GetString(29172);

        public string ShortDescription => this.NameAbbreviation ?? "";

        public void AddDataMatrix(Matrix<double> data)
        {
            this._signalSpace = this._signalSpace == null ? data : this._signalSpace.Stack(data);
        }

        public void CalcFeatureSpace()
        {
            // MathNet's Svd computes A = U·W·VT with the singular values in S in descending order.
            // The first columns of U and the first rows of VT therefore belong to the largest
            // values.
            this._svd = this._signalSpace.Svd();
        }

        public Matrix<double> GetMostDiscriminantSubspace(int dimension)
        {
            if (this._signalSpace == null)
            {
                throw new ArgumentNullException(ResourceStrings.GetString(29176));
            }

            if (dimension < 1)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(29277));
            }

            if (this._svd == null)
            {
                this.CalcFeatureSpace();
            }

            // With k = min(dimension, S.Count), U_k·diag(S_k) equals A·V_k, the coordinates of
            // each stored row along the top k right singular vectors. For a dimension of 5 with 3
            // singular values, k is 3.
            var diagonalDimensions = Math.Min(dimension, this._svd.S.Count);
            var diagonalMatrix = Matrix<double>.Build.DenseOfDiagonalArray(this.SingularValues.SubVector(0, diagonalDimensions).AsArray());

            return this._svd.U.SubMatrix(0, this._svd.U.RowCount, 0, diagonalDimensions).Multiply(diagonalMatrix);
        }

        public Vector<double> GetMostDiscriminantSubspaceProjection(Vector<double> vector, int dimension)
        {
            if (this._signalSpace == null)
            {
                throw new ArgumentNullException(ResourceStrings.GetString(29176));
            }

            if (dimension < 1)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(29277));
            }

            if (this._svd == null)
            {
                this.CalcFeatureSpace();
            }

            var dimensions = Math.Min(dimension, this._svd.S.Count);

            // The first k rows of VT times the vector give V_kᵀ·v, the same coordinates that
            // GetMostDiscriminantSubspace produces for a stored row.
            var subspaceProjection =
                this._svd.VT.SubMatrix(
                    0,
                    dimensions,
                    0,
                    this._svd.VT.ColumnCount).Multiply(vector);

            return subspaceProjection;
        }

        public void Reset()
        {
            this._signalSpace = null;
            this._svd = null;
        }
    }
}
