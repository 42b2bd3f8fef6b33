/*
 * Code-behind for the NewCoursewareView window, which only loads its XAML.
 */
using System.Windows;

namespace VALNOTEC.Client.Views
{
    public partial class NewCoursewareView : Window
    {
        public NewCoursewareView()
        {
            InitializeComponent();
        }
    }
}
