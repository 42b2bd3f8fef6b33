/*
 * Maps a star flag string to Visibility: "0" collapses the bound element and any other non-null
 * string shows it. Converting back is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace VALNOTEC.Client
{
    public class Tag_SNS_Custom_StarConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result;
            // Values that are not strings fail the as cast and collapse the element just as null
            // does, whereas the button converter gives null its second label.
            var text = value as string;
            if (text != null)
                switch (text)
                {
                    case "0":
                        result = Visibility.Collapsed;
                        break;
                    default:
                        result = Visibility.Visible;
                        break;
                }
            else
                result = Visibility.Collapsed;
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
