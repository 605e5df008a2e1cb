/*
 * Converts an enum to its integer value and converts an integer back into the binding's enum type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolroTro.Binding
{
	/// <summary>
	/// EnumToIntConverter for converting values.
	/// </summary>
	[ValueConversion(typeof(Enum), typeof(int))]
	public class EnumToIntConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unboxing throws unless the enum's underlying type is int.
			return (int)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Integers that match no defined member still produce an enum value.
			return Enum.ToObject(targetType, value);
		}
	}
}
