/*
 * Code-behind for a WPF window; its constructor only builds the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// MyAssetsView.xaml 的交互逻辑
    /// </summary>
    public partial class MyAssetsView : Window
    {
        public MyAssetsView()
        {
            InitializeComponent();
        }
    }
}
