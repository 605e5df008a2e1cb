using System.Windows;

namespace WpfTools.Binding
{
	/// <summary>  
	/// Type Converter to convert BooleanValue to visibility values  
	/// </summary>  
	public class BooleanToCollapsedVisibilityConverter : BooleanConverter<Visibility>
	{
		/// <summary>  
		/// Initializes a new instance of the <see cref="BooleanToCollapsedVisibilityConverter" /> class.  
		/// </summary>  
		public BooleanToCollapsedVisibilityConverter()
			: base(Visibility.Visible, Visibility.Collapsed)
		{
		}  
	}
}
