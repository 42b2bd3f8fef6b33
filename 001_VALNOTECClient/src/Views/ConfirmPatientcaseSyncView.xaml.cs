/*
 * Code-behind for a WPF window whose constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// ConfirmPatientcaseSyncView.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmPatientcaseSyncView : Window
    {
        public ConfirmPatientcaseSyncView()
        {
            InitializeComponent();
        }
    }
}
