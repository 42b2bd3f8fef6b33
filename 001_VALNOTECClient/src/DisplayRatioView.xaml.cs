/*
 * Code-behind for the display ratio picker window; it only loads its XAML layout.
 */
using VALNOTEC;
using VALNOTEC.Client;
using System.Windows;

namespace VALNOTEC.Client
{
    /// <summary>
    /// DisplayRatioView.xaml 的交互逻辑
    /// </summary>
    public partial class DisplayRatioView : Window
    {
        public DisplayRatioView()
        {
            InitializeComponent();
        }
    }
}
