/*
 * Converts between TimeSpan or Duration values and a double count of seconds for two-way WPF
 * bindings. Going forward, a Duration without a time span, such as Automatic or Forever, gives 0,
 * and so does any other input type.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace VALNOTEC.Client.Converters
{
    public class TimeSpanToSecondsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            if (value is TimeSpan timeSpanValue)
            {
                return timeSpanValue.TotalSeconds;
            }

            if (value is Duration durationValue)
            {
                return durationValue.HasTimeSpan ? durationValue.TimeSpan.TotalSeconds : 0;
            }

            return 0d;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Anything but a boxed double, including null, comes back as 0d whatever the target
            // type.
            if (!(value is double))
            {
                return 0d;
            }

            // Seconds become ticks rounded by Convert.ToInt64, so 1.5 becomes 15,000,000 ticks;
            // targets other than TimeSpan or Duration get a new default instance of that type.
            TimeSpan timeSpan = TimeSpan.FromTicks(System.Convert.ToInt64(TimeSpan.TicksPerSecond * (double)value));

            if (targetType == typeof(TimeSpan))
            {
                return timeSpan;
            }

            if (targetType == typeof(Duration))
            {
                return new Duration(timeSpan);
            }

            return Activator.CreateInstance(targetType);
        }
    }
}
