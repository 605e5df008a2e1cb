using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.FeatureSpace
{
	/// <summary>
	/// Provides methods to manage a feature space and to project data samples on one of the most discriminant feature spaces.
	/// </summary>
	public interface IFeatureSpace
	{
		/// <summary>
		/// The name of the feature space.
		/// </summary>
		String Name { get; }

		String NameAbbreviation { get; }

		/// <summary>
		/// Returns the short description of the feature space.
		/// </summary>
		String ShortDescription { get; }

		/// <summary>
		/// Adds a data matrix to the list of training data.
		/// </summary>
		/// <param name="data">data matrix</param>
		void AddDataMatrix(Matrix<Double> data);

		/// <summary>
		/// Calculates the feature space of training data collected so far.
		/// </summary>
		void CalcFeatureSpace();

		/// <summary>
		/// Returns the most discriminant subspace for a specified dimension.
		/// This function must not be called before calling "CalcFeatureSpace".
		/// </summary>
		/// <param name="dimension">the dimension of the most discriminant subspace</param>
		Matrix<Double> GetMostDiscriminantSubspace(Int32 dimension);

		/// <summary>
		/// Returns the vector in the most discriminant subspace of a specified dimension.
		/// This function must not be called before calling "CalcFeatureSpace".
		/// </summary>
		/// <param name="vector">the input vector which is projected on the most discriminant subspace</param>
		/// <param name="dimension">the dimension of the most discriminant subspace</param>
		Vector<Double> GetMostDiscriminantSubspaceProjection(Vector<Double> vector, Int32 dimension);

		/// <summary>
		/// Resets all collected input data and stored feature spaces.
		/// </summary>
		void Reset();
	}
}
