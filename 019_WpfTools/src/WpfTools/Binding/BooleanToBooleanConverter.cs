namespace WpfTools.Binding
{
	/// <summary>  
	/// Type Converter to convert an boolean value to its opposite value  
	/// </summary>  
	public class BooleanToBooleanConverter : BooleanConverter<bool>
	{
		/// <summary>  
		/// Initializes a new instance of the <see cref="BooleanToBooleanConverter" /> class.  
		/// </summary>  
		public BooleanToBooleanConverter()
			: base(false, true)
		{
		}
	}
}
