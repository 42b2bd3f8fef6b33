/*
 * Code-behind for the signal list window; it only loads its markup.
 */
using System.Windows;

namespace VALNOTEC.Client;

public partial class SignalListView : Window
{
    public SignalListView()
    {
        InitializeComponent();
    }
}
