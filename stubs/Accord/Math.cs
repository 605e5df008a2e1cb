// Stand-in for Accord.NET (Accord, Accord.Math, Accord.Math.Decompositions): only the members 015 calls.
using System;
using MathNet.Numerics.LinearAlgebra;

namespace Accord
{
    /// <summary>
    /// Thrown when a matrix that must be positive definite is not.
    /// </summary>
    public class NonPositiveDefiniteMatrixException : Exception
    {
        public NonPositiveDefiniteMatrixException(string message) : base(message)
        {
        }
    }
}

namespace Accord.Math
{
    /// <summary>
    /// Part of a matrix a decomposition reads.
    /// </summary>
    public enum MatrixType
    {
        UpperTriangular,
        LowerTriangular,
        Diagonal
    }
}

namespace Accord.Math.Decompositions
{
    /// <summary>
    /// Cholesky decomposition of a symmetric matrix; tells whether the matrix is positive definite.
    /// </summary>
    public class CholeskyDecomposition
    {
        public bool IsPositiveDefinite { get; private set; }

        public CholeskyDecomposition(double[,] value, bool robust = false, bool inPlace = false, MatrixType valueType = MatrixType.UpperTriangular)
        {
            try
            {
                Matrix<double>.Build.DenseOfArray(value).Cholesky();
                IsPositiveDefinite = true;
            }
            catch (ArgumentException)
            {
                IsPositiveDefinite = false;
            }
        }
    }
}
