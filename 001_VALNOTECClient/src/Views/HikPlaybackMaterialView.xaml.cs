using System.Diagnostics;

namespace VALNOTEC.Client.Views;

/// <summary>
/// HikPlaybackMaterialView.xaml 的交互逻辑
/// </summary>
public partial class HikPlaybackMaterialView : UserControl
{
    public HikPlaybackMaterialView()
    {
        InitializeComponent();
    }
    
    #region 事件处理
    
    // 鼠标滚轮事件处理
    private void ZoomContentControl_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Only traces the event. The wheel does not zoom here.
        Trace.TraceInformation("ZoomContentControl_MouseWheel");
    }
    #endregion
}
