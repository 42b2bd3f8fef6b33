/*
 * Turns a string into an image for WPF bindings through ImageHelper, passing along the ImageType
 * property, which is Thumb unless set. A string naming an existing local file is loaded by path,
 * and any other string is handed over as a URL. Null or empty input yields null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace VALNOTEC.Client.Converters
{
    public class ImagePathToImageSourceConvert : IValueConverter
    {
        public ImageType ImageType { get; set; } = ImageType.Thumb;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return null;
            }
            if (!File.Exists(value.ToString()))
            {
                return ImageHelper.FromUrl(value.ToString(), ImageType);
            }
            else
            {
                return ImageHelper.FromPath(value.ToString(), ImageType);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
