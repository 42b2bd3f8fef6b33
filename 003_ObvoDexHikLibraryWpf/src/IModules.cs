namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 报警模块 (no operations yet)
    /// </summary>
    public interface IAlertModule
    {
    }

    /// <summary>
    /// 透明通道模块 (no operations yet)
    /// </summary>
    public interface IAlphaChannelModule
    {
    }

    /// <summary>
    /// 行为分析模块 (no operations yet)
    /// </summary>
    public interface IBehaviorAnalysisModule
    {
    }

    /// <summary>
    /// 解码器模块 (no operations yet)
    /// </summary>
    public interface IDecoderModule
    {
    }

    /// <summary>
    /// 远程设备维护模块 (no operations yet)
    /// </summary>
    public interface IRemoteDeviceMaintenanceModule
    {
    }
}
