/*
 * Code-behind for the video merge window; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client
{
    /// <summary>
    /// MergeVideoView.xaml 的交互逻辑
    /// </summary>
    public partial class MergeVideoView : Window
    {
        public MergeVideoView()
        {
            InitializeComponent();
        }
    }
}
