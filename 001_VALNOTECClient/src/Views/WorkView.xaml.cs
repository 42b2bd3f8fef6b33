using System.Windows.Controls;

namespace VALNOTEC.Client.Views;

/// <summary>
/// WorkView.xaml 的交互逻辑
/// </summary>
public partial class WorkView : UserControl
{

}
