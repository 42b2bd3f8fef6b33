/*
 * Code-behind for the entry window; its only work is loading the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client
{
    /// <summary>
    /// EntryView.xaml 的交互逻辑
    /// </summary>
    public partial class EntryView : Window
    {
        public EntryView()
        {
            InitializeComponent();
        }
    }
}
