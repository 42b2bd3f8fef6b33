/*
 * Code-behind for the DICOM material view; it only loads its XAML.
 */
namespace VALNOTEC.Client.Views;

/// <summary>
/// DicomMaterialView.xaml 的交互逻辑
/// </summary>
public partial class DicomMaterialView : UserControl
{
    public DicomMaterialView()
    {
        InitializeComponent();
    }
}
