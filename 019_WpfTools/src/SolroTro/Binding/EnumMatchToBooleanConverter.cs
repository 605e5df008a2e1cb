using System;
using System.Globalization;
using System.Windows.Data;

namespace SolroTro.Binding
{
	/// <summary>
	/// Convert between an enum type and a boolean value by comparing the enum value with a
	/// parameter (converter parameter). A true value is converted back to the enum value named
	/// by the parameter.
	///
	/// EnumMatchToBooleanConverter
	/// </summary>
	[ValueConversion(typeof(Enum), typeof(bool))]
	public class EnumMatchToBooleanConverter : IValueConverter
	{
		/// <summary>
		/// Converts the specified value to a boolean value.
		/// </summary>
		/// <param name="value">The value, Expected to be an enum.</param>
		/// <param name="targetType">The target type not required.</param>
		/// <param name="parameter">The parameter, should be an enum value for comparison.</param>
		/// <param name="culture">The culture not used.</param>
		/// <returns>Returns the converted result.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || parameter == null)
			{
				return false;
			}

			string checkValue = value.ToString();
			string targetValue = parameter.ToString();
			return checkValue.Equals(targetValue, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Converts a boolean value back to the enum value named by the parameter.
		/// </summary>
		/// <param name="value">The value, expected to be a boolean.</param>
		/// <param name="targetType">The target enum type.</param>
		/// <param name="parameter">The parameter, the name of the enum value.</param>
		/// <param name="culture">The culture, not used.</param>
		/// <returns>Returns the parsed enum value if value is true, otherwise Binding.DoNothing; null if value or parameter is null.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || parameter == null)
			{
				return null;
			}

			bool useValue = (bool)value;
			string targetValue = parameter.ToString();

			if (useValue)
			{
				return Enum.Parse(targetType, targetValue);
			}

			return global::System.Windows.Data.Binding.DoNothing;
		}
	}
}
