/*
 * Hides the bound element only when the value is a boxed int 0 and shows it for anything else,
 * including null and other types; Hidden keeps its layout space, and converting back is
 * unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace VALNOTEC.Client
{
	public class Tag_SNS_Custom_MessageNumberConvert : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is int && (int)value == 0)
				return Visibility.Hidden;
			else
				return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
