/*
 * Maps a MaterialRatio to a numeric aspect factor for WPF bindings: 1 for OneOfOne, about 1.333
 * for FourOfThree and about 1.778 for SixteenOfNine. FreeSize and any unlisted value give -1. The
 * value is cast directly, so it must be a MaterialRatio.
 */
using VALNOTEC.Core.Models;
using System;
using System.Windows.Data;

namespace VALNOTEC.Client.Converters
{
    public class DisplayRatioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var ratio = (MaterialRatio)value;
            double res = ratio switch
            {
                MaterialRatio.OneOfOne => 1.0,
                MaterialRatio.FourOfThree => 1.0 / (3.0 / 4.0),
                MaterialRatio.SixteenOfNine => 1.0 / (9.0 / 16.0),
                MaterialRatio.FreeSize => -1,
                _ => -1
            };
            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
