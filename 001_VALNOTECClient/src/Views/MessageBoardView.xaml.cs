/*
 * Code-behind for the message board control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Views;

public partial class MessageBoardView : UserControl
{
	public MessageBoardView()
	{
		InitializeComponent();
	}
}
