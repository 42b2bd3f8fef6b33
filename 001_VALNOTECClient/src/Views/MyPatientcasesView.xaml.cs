using System.Windows;
using VALNOTEC.Client.Shared.Models;

namespace VALNOTEC.Client.Views {
    /// <summary>
    /// Pairs a name with an asset resource type; both properties are public and settable.
    /// </summary>
    public class SearchAsset {
        public string Name { get; set; }
        public AssetResourceType AssetResourceType { get; set; }
    }

    /// <summary>
    /// MyPatientcasesView.xaml 的交互逻辑
    /// </summary>
    public partial class MyPatientcasesView : Window {
        public MyPatientcasesView() {
            // Builds the window from its XAML markup, so it must run before any named element is
            // used.
            this.InitializeComponent();

        }
    }
}
