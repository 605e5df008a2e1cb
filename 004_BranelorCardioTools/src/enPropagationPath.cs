namespace Branelor.CardioTools
{
	public enum enPropagationPath
	{
		/// <summary>
		/// The path is computed based on the positions of the minima and maxima.
		/// </summary>
		MinMax = 0,

		/// <summary>
		/// The path is set manually by the user and may start in the inside of the electrode grid
		/// or may have jumps between non-connected electrode positions.
		/// </summary>
		ManualPath = 1,

		// names the analyzer and the settings files use for the automatic path
		AutomaticShortest = MinMax,
		EntireArray = MinMax
	}
}
