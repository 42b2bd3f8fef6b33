/*
 * Code-behind for the settings window; InitializeComponent loads its XAML.
 */
using System.Windows;

namespace VALNOTEC.Client
{
    /// <summary>
    /// ModifyConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyConfigView : Window
    {
        public ModifyConfigView()
        {
            InitializeComponent();
        }
    }
}
