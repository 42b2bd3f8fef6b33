/*
 * Focuses the text box when the view loads, and selects the surrounding list item whenever the
 * text box is pressed.
 */
using VALNOTEC.Widgets;
using ObnoDexLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// TextMaterialView.xaml 的交互逻辑
    /// </summary>
    public partial class TextMaterialView : UserControl
    {
        public TextMaterialView()
        {
            InitializeComponent();
        }

        private void TextMaterialView_Loaded(object sender, RoutedEventArgs e)
        {
            this.TbxInput.Focus();
        }

        /// <summary>
        /// This runs in the preview phase, so the item is selected before the text box handles the
        /// press.
        /// </summary>
        private void TbxInput_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var listBoxItem = this.FindAncestor<ListBoxItem>();
            if (listBoxItem != null)
            {
                listBoxItem.IsSelected = true;
            }
        }
    }
}
