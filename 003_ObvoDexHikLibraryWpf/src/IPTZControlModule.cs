using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 抽象云台控制模块
    /// </summary>
    public interface IPTZControlModule
    {
        /// <summary>
        /// 带速度值的云台操作
        /// </summary>
        /// <param name="lRealHandle">获取数据流的句柄</param>
        /// <param name="dwPTZCommand">PTZ命令</param>
        /// <param name="dwStop">0-开始，1-结束</param>
        ///<param name="dwSpeed">速度</param>
        Task<HikDoResult> PTZControlWithSpeedAsync(int lRealHandle, uint dwPTZCommand, uint dwStop, uint dwSpeed = 2);

        /// <summary>
        /// 带速度值的云台操作
        /// </summary>
        /// <param name="lRealHandle">获取数据流的句柄</param>
        /// <param name="dwPTZCommand">PTZ命令</param>
        /// <param name="dwStop">0-开始，1-结束</param>
        ///<param name="dwSpeed">速度</param>
        HikDoResult PTZControlWithSpeed(int lRealHandle, uint dwPTZCommand, uint dwStop,uint dwSpeed = 2);
    }

    /// <summary>
    /// 云台控制
    /// </summary>
    public enum PTZControlOption
    {
        /// <summary>
        /// Members are listed out of numeric order, so the explicit values, not their position,
        /// carry meaning. Keep each value as it is, because it is passed on as a PTZ command
        /// number.
        /// </summary>
        Auto = 29,//自动
        Up = 21,//上
        Left = 23,//左
        Right = 24,//右
        Down = 22,//下
        ZoomIn = 11,//变倍+
        ZoomOut = 12,//变倍-
        UpLeft = 25,//左上
        UpRight = 26,//右上
        DownRight = 28,//右下
        DownLeft = 27,//左下 
        Light = 2,//灯光
        Wiper = 3,//雨刷
    }
}
