/*
 * A WPF dashboard user control whose Checked handler also checks the mosaic_ink_radioButton
 * control.
 */
using System.Windows.Controls;

namespace VALNOTEC.Client
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl
    {
        #region Constructors

        public DashboardView()
        {
            // Creates the XAML-named controls, which the handler below relies on.
            InitializeComponent();
        }

        #endregion Constructors

        private void MosaicRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Whenever the handler's radio button is checked, this one is checked too.
            mosaic_ink_radioButton.IsChecked = true;
        }
    }
}
