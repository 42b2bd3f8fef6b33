using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client
{
	/// <summary>
	/// Interaction logic for ResourceShelfView.xaml
	/// </summary>
	public partial class ResourceShelfView : UserControl
	{
		/// <summary>
		/// Caliburn.Micro pairs this view with ResourceShelfViewModel by name.
		/// </summary>
		public ResourceShelfView()
		{
			this.InitializeComponent();
		}
	}
}
