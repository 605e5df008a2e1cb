namespace Branelor.CardioTools
{
	/// <summary>
	/// Method to calculate the time difference values for the wave propagation.
	/// </summary>
	public enum enPropagationUnit
	{
		/// <summary>
		/// Calculate the time-difference between two adjacent electrodes based on their initial
		/// delay and on their speed. The result contains 0.0 if the time offset at two adjacent
		/// electrodes is within the measurement noise.
		/// </summary>
		Latency = 0,

		/// <summary>
		/// Calculate the velocity by previous calculation of the time difference. The velocity
		/// calculation is based on the Euclidean distance on the electrode grid.
		/// </summary>
		Velocity = enPropagationUnit.Latency + 1
	}
}
