/*
 * Code-behind for the window that adds or edits a local device; it only loads its XAML layout.
 */
using System.Windows;

namespace VALNOTEC.Client
{
    /// <summary>
    /// AddOrModifyNewLocalDeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class AddOrModifyNewLocalDeviceView : Window
    {
        public AddOrModifyNewLocalDeviceView()
        {
            InitializeComponent();
        }
    }
}
