/*
 * Sizes the window to 90% of the work-area height, with width 0.618 times that height.
 */
using System.Windows;

namespace VALNOTEC.Client.Views;

public partial class SquareView : Window
{
    public SquareView()
    {
        InitializeComponent();

        Height = SystemParameters.WorkArea.Height * 0.9;
        Width = Height * 0.618;
    }
}
