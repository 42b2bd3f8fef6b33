/*
 * Code-behind for the local device list window; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client
{
    public partial class LocalSignalManagerView : Window
    {
        public LocalSignalManagerView()
        {
            InitializeComponent();
        }
    }
}
