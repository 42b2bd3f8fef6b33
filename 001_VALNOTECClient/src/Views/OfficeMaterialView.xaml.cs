/*
 * Shows the commands panel over the embedded browser while a page is changing or has failed to
 * load, and hides it once a frame finishes loading.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// OfficeMaterialView.xaml 的交互逻辑
    /// </summary>
    public partial class OfficeMaterialView : UserControl
    {
        public OfficeMaterialView()
        {
            InitializeComponent();
        }

        private void BrowserControl_LoadError(object sender, CefSharp.LoadErrorEventArgs e)
        {
            // Cef load events can be raised off the UI thread, so the panel is changed through the
            // dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                commands_panel.Visibility = Visibility.Visible;
            });
        }

        private void browserControl_AddressChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                commands_panel.Visibility = Visibility.Visible;
            });
        }

        private void browserControl_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                commands_panel.Visibility = Visibility.Collapsed;
            });
        }
    }
}
