/*
 * Returns a WPF pack URI string for a tree node's icon: the folder image for a
 * RemoteFolderDirNode, and the valnotec icon for any other value, including null. Both URIs are
 * settable properties, so each converter instance can use other images. ConvertBack is not
 * supported.
 */
using VALNOTEC.Client.Models;
using System;
using System.Globalization;
using System.Windows.Data;

namespace VALNOTEC.Client.Converters
{
    public class PatientNodeIcoConverter : IValueConverter
    {
        public string ValnotecIco { get; set; } = "pack://application:,,,/Resources/valnotec.ico";
        public string FolderIco { get; set; } = "pack://application:,,,/Resources/ObvoDex/folder.png";
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RemoteFolderDirNode _)
            {
                return FolderIco;
            }
            else
            {
                return ValnotecIco;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
