/*
 * Scales a value by 10/36 and truncates it to an int for a WPF binding, parsing it from its string
 * form; for example 90 becomes 25 and 100 becomes 27.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VALNOTEC.Client.Converters
{
    public class CircularProgressBarConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)(double.Parse(value.ToString()) * 10 / 36);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NullReferenceException();
        }
    }
}
