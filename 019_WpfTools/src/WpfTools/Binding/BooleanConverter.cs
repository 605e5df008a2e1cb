using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace WpfTools.Binding
{
	/// <summary>  
	/// Type Converter to convert bool value to any type (consumer define explicitly)  
	/// </summary>  
	/// <typeparam name="T">Type to convert</typeparam>  
	public partial class BooleanConverter<T> : IValueConverter
	{
		/// <summary>  
		/// Initializes a new instance of the BooleanConverter class  
		/// </summary>  
		/// <param name="trueValue">This value will be provided by Convert method to be set if boolean is true</param>  
		/// <param name="falseValue">This value will be provided by Convert method to be set if boolean is false</param>  
		public BooleanConverter(T trueValue, T falseValue)
		{
			this.True = trueValue;
			this.False = falseValue;
		}

		/// <summary>  
		/// Gets and Sets value for true  
		/// </summary>  
		public T True { get; set; }

		/// <summary>  
		/// Gets and Sets value for false  
		/// </summary>  
		public T False { get; set; }

		/// <summary>  
		/// True for a true boolean, False otherwise  
		/// </summary>  
		public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool && (bool)value ? True : False;
		}

		/// <summary>  
		/// check incoming value type is of type T, if so compare it with TrueValue specified in constructor  
		/// </summary>  
		/// <param name="value">Value will be type of T</param>  
		/// <param name="targetType">Type of Boolean</param>  
		/// <param name="parameter">any optional parameter passed in  binding</param>  
		/// <param name="culture">the CultureInfo to use as parameter</param>  
		/// <returns>bool</returns>  
		public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
		}
	}
}
