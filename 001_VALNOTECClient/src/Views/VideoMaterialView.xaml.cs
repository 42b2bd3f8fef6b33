/*
 * Code-behind for the user control that hosts the video player; the constructor loads the XAML
 * that defines the player element the view model reads.
 */
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Views
{
    public partial class VideoMaterialView : UserControl
    {
        public VideoMaterialView()
        {
            InitializeComponent();
        }

        private void Element_MediaEnded(object sender, RoutedEventArgs e)
        {

        }

        private void Element_MediaOpened(object sender, RoutedEventArgs e)
        {

        }
    }
}
