/*
 * Code-behind for the date window; it only loads its markup.
 */
using System.Windows;


namespace VALNOTEC.Client;

public partial class SelectDateWinView : Window
{
    public SelectDateWinView()
    {
        InitializeComponent();
    }
}
