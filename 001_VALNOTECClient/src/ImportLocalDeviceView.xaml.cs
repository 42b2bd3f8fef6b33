/*
 * Code-behind for the window that imports local devices from a file; it only loads the XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client
{
    /// <summary>
    /// ImportLocalDeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class ImportLocalDeviceView : Window
    {
        public ImportLocalDeviceView()
        {
            InitializeComponent();
        }
    }
}
