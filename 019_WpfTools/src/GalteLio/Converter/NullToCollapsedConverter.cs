/*
 * Maps a bound value to Collapsed when it is null and to Visible otherwise, so false or zero still
 * shows the element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GalteLio.Converter
{
	public class NullToCollapsedConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return Visibility.Collapsed;
			}

			return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only one-way bindings can use this converter.
			throw new NotSupportedException();
		}
	}
}
