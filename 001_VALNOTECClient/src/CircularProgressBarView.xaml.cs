/*
 * Code-behind for the download progress window; it loads its XAML and makes the application's main
 * window its owner.
 */
using System.Windows;

namespace VALNOTEC.Client
{
    /// <summary>
    /// CircularProgressBarView.xaml 的交互逻辑
    /// </summary>
    public partial class CircularProgressBarView : Window
    {
        public CircularProgressBarView()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }
    }
}
