/*
 * Code-behind for the toolboard user control; the constructor loads its XAML-defined content.
 */
using VALNOTEC.Client.Models;
using VALNOTEC.Core.Models;
using VALNOTEC.Models;
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Views;

public partial class ToolboardView : UserControl
{
    public ToolboardView()
    {
        InitializeComponent();
    }

    private void MosaicRadioButton_Checked(object sender, RoutedEventArgs e)
    {
    }
}
