namespace Branelor.CardioTools
{
	/// <summary>
	/// A method to handle situations when there are multiple hits per beat at one electrode.
	/// </summary>
	public enum enPropagationMultipleHitHandling
	{
		/// <summary>
		/// The electrode having the lower electrode-ID is selected.
		/// </summary>
		LowermostChannelID = 0,

		/// <summary>
		/// The electrode having the shortest distance along the propagation path is selected.
		/// </summary>
		ShortestDistance,

		/// <summary>
		/// The electrode having the longest distance along the propagation path is selected.
		/// </summary>
		LongestDistance
	}
}
