/*
 * Code-behind that zooms the playback picture with the mouse wheel, but only while the bound
 * material is in zoom mode. Each wheel step multiplies the element's current render transform
 * around the cursor, enlarging by 1.25 or shrinking by 0.8.
 */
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
        Trace.TraceInformation("ZoomContentControl_MouseWheel");
        Zoom((FrameworkElement)sender, e);
    }

    /// <summary>
    /// 电子放大：素材处于放大状态（IsZoom）时，滚轮以鼠标所在处为中心放大或缩小画面，最小为原大；
    /// 退出放大状态时视图的样式把画面恢复原大。
    /// </summary>
    internal static void Zoom(FrameworkElement element, MouseWheelEventArgs e)
    {
        if (element.DataContext is not MaterialViewModel { IsZoom: true })
        {
            return;
        }
        var matrix = element.RenderTransform.Value;
        var point = e.GetPosition(element);
        // A positive Delta means the wheel moved forward, which enlarges.
        var scale = e.Delta > 0 ? 1.25 : 0.8;
        matrix.ScaleAtPrepend(scale, scale, point.X, point.Y);
        // Example: 1.25 then 0.8 gives a scale of 1.0, which is not above 1, so the transform
        // resets to identity and any offset is dropped.
        element.SetCurrentValue(RenderTransformProperty, matrix.M11 > 1 ? new MatrixTransform(matrix) : new MatrixTransform());
        // Marked handled only in zoom mode, so otherwise the wheel event continues to other
        // handlers.
        e.Handled = true;
    }
    #endregion
}
