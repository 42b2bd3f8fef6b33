namespace ObvoDex.Slim.Render.Core
{
    /// <summary>
    /// 渲染器类型
    /// </summary>
    public enum RenderType
    {
        WPF,
        D2
    }

    /// <summary>
    /// 视频帧格式
    /// </summary>
    public enum FrameFormat
    {
        YV12
    }
}
