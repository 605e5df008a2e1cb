namespace Branelor.CardioTools
{
	/// <summary>
	/// Corrections depending on the heart rate.
	/// </summary>
	public enum enQTCorrectionProcedure
	{
		/// <summary>
		/// Bazett.
		/// </summary>
		Bazett = 0,

		/// <summary>
		/// Framingham.
		/// </summary>
		Framingham,

		/// <summary>
		/// Fridericia.
		/// </summary>
		Fridericia,

		/// <summary>
		/// Hodge.
		/// </summary>
		Hodge
	}
}
