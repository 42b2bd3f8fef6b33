/*
 * Chooses the application's background and logo images from packaged resources by one flag and
 * keeps them in static bitmap properties.
 */
using System;
using System.Windows.Media.Imaging;

namespace VALNOTEC.Client
{
    public static class CultureResource
    {
        private const string _backBase = @"pack://application:,,,/Resources/Background/";
        private const string _logoBase = @"pack://application:,,,/Resources/login/";

        public static BitmapImage AppBackground { get; private set; }

        public static BitmapImage AppLogo { get; private set; }

        /// <summary>
        /// Must run before AppBackground or AppLogo are read, since both stay null until then; true
        /// loads the customer images, false the default ones.
        /// </summary>
        public static void SetCulture(bool allow)
        {
            string buri, luri;
            if (!allow)
            {
                buri = _backBase + "defaultbackground.jpg";
                luri = _logoBase + "logo.png";
            }
            else
            {
                buri = _backBase + "defaultbackground_customer.png";
                luri = _logoBase + "logo_customer.png";
            }
            AppBackground = new BitmapImage(new Uri(buri));
            AppLogo = new BitmapImage(new Uri(luri));
        }
    }
}
