/*
 * Code-behind for the scene view; clicking either the scene name or a group name switches the view
 * to the Materials tab.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client
{
	/// <summary>
	/// Interaction logic for SceneView.xaml
	/// </summary>
	public partial class SceneView : UserControl
	{
		public SceneView()
		{
			this.InitializeComponent();
		}

		private void SceneName_Click(object sender, RoutedEventArgs e)
		{
			MaterialsTabItem.IsSelected = true;
		}

		private void GroupName_Click(object sender, RoutedEventArgs e)
		{
			MaterialsTabItem.IsSelected = true;
		}

	}
}
