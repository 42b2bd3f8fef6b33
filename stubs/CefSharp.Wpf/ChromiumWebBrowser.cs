// Stand-in for CefSharp.Wpf's ChromiumWebBrowser (CefSharp is not served). It keeps its Address and
// raises AddressChanged when it changes, but there is no Chromium to show the page: each new address
// is answered with LoadError ("no browser engine"); FrameLoadEnd is never raised. It draws nothing.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    /// <summary>
    /// A browser control that shows no page.
    /// </summary>
    public class ChromiumWebBrowser : Control
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register(nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
                new PropertyMetadata(null, OnAddressChanged));

        /// <summary>
        /// The page's address.
        /// </summary>
        public string Address
        {
            get => (string)this.GetValue(AddressProperty);
            set => this.SetValue(AddressProperty, value);
        }

        /// <summary>
        /// Raised when <see cref="Address"/> changes.
        /// </summary>
        public event DependencyPropertyChangedEventHandler AddressChanged;

#pragma warning disable CS0067 // never raised: no page loads here
        /// <summary>
        /// Raised when a frame has loaded (never, here).
        /// </summary>
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
#pragma warning restore CS0067

        /// <summary>
        /// Raised when a page cannot be loaded: here, for every address.
        /// </summary>
        public event EventHandler<LoadErrorEventArgs> LoadError;

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (ChromiumWebBrowser)d;
            browser.AddressChanged?.Invoke(browser, e);
            if (!string.IsNullOrEmpty(e.NewValue as string))
            {
                browser.LoadError?.Invoke(browser, new LoadErrorEventArgs());
            }
        }
    }
}
