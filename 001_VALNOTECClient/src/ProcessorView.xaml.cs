/*
 * Code-behind for the processor window; its only work is loading the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client
{
    /// <summary>
    /// ProcessorView.xaml 的交互逻辑
    /// </summary>
    public partial class ProcessorView : Window
    {
        public ProcessorView()
        {
            InitializeComponent();
        }
    }
}
