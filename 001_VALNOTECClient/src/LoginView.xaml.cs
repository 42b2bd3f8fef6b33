/*
 * Code-behind for the login window: it loads its XAML, and checking the auto-login box also checks
 * the remember-password box.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client
{
    /// <summary>
    /// Interaction logic for LoginView.xaml 
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView()
        {
            this.InitializeComponent();
        }
        private void IsRememberAutoLoginCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            isRememberPwdCheckBox.IsChecked = true;
        }
    }
}
