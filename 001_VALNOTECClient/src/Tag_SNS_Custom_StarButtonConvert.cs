/*
 * Turns a star flag string into button text: "0" gives 设为星标朋友, and any other string or a null
 * value gives 取消星标朋友. Converting back is unsupported.
 */
using System;
using System.Windows.Data;

namespace VALNOTEC.Client
{
    public class Tag_SNS_Custom_StarButtonConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result;
            // The as cast sends non-string values, such as a boxed int 0, down the null branch, so
            // they also get 取消星标朋友.
            var text = value as string;
            if (text != null)
                switch (text)
                {
                    case "0":
                        result = "设为星标朋友";
                        break;
                    default:
                        result = "取消星标朋友";
                        break;
                }
            else
                result = "取消星标朋友";
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
