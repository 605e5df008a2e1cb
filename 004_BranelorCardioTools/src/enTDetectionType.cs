namespace Branelor.CardioTools
{
	/// <summary>
	/// A type of time stamp of a T-wave event.
	/// </summary>
	public enum enTDetectionType
	{
		Undefined = 0,  // the type has not been set yet
		Minimum,        // the time stamp represents a minimum of the signal 
		Maximum,        // the time stamp represents a maximum of the signal
	}
}
