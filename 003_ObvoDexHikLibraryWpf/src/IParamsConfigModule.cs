using static ObvoDex.HikLibrary.CHCNetSDK;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 设备参数配置模块
    /// </summary>
    public interface IParamsConfigModule
    {

        /// <summary>
        /// 客户端获取视频效果:亮度、对比度等
        /// </summary>
        /// <param name="realHandle">realplay id</param>
        /// <param name="bright">bright out </param>
        /// <param name="contrast">contrast</param>
        /// <param name="saturation">saturation</param>
        /// <param name="hueValue">hueValue</param>
        HikDoResult ClientGetVideoEffect(int realHandle,ref uint bright, ref uint contrast, ref uint saturation, ref uint hueValue);

        /// <summary>
        /// 客户端设置视频效果:亮度、对比度等
        /// </summary>
        /// <param name="realHandle">realplay id</param>
        /// <param name="bright">bright out </param>
        /// <param name="contrast">contrast</param>
        /// <param name="saturation">saturation</param>
        /// <param name="hueValue">hueValue</param>
        HikDoResult ClientSetVideoEffect(int realHandle, uint bright, uint contrast, uint saturation, uint hueValue);

        /// <summary>
        /// 获取通道的视频效果
        /// </summary>
        /// <param name="realHandle">realplay id</param>
        /// <param name="channel">通道</param> 
        /// <param name="bright">bright out </param>
        /// <param name="contrast">contrast</param>
        /// <param name="saturation">saturation</param>
        /// <param name="hueValue">hueValue</param>
        HikDoResult GetVideoEffect(int realHandle, int channel, ref uint bright, ref uint contrast, ref uint saturation, ref uint hueValue);

        /// <summary>
        /// 设置通道的视频效果:亮度、对比度等
        /// </summary>
        /// <param name="realHandle">realplay id</param>
        /// <param name="channel">通道</param> ///
        /// <param name="bright">bright out </param>
        /// <param name="contrast">contrast</param>
        /// <param name="saturation">saturation</param>
        /// <param name="hueValue">hueValue</param>
        HikDoResult SetVideoEffect(int realHandle, int channel, uint bright, uint contrast, uint saturation, uint hueValue);

        /// <summary>
        /// 获取音频编码类型
        /// </summary>
        HikDoResult GetDVRConfig(int loginHand, ref NET_DVR_COMPRESSION_AUDIO compression);

        /// <summary>
        /// 设置SDK本地配置
        /// </summary>
        HikDoResult SetSDKLocalCfg( NET_SDK_LOCAL_CFG_TYPE eT_SDK_LOCAL_CFG_TYPE, ref NET_DVR_LOCAL_GENERAL_CFG nET_DVR_LOCAL_GENERAL);

        /// <summary>
        /// 获取SDK本地配置
        /// </summary>
        HikDoResult GetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE eT_SDK_LOCAL_CFG_TYPE, ref NET_DVR_LOCAL_GENERAL_CFG nET_DVR_LOCAL_GENERAL);

        /// <summary>
        /// 获取设备工作状态
        /// </summary>
        /// <param name="userId">登录Id</param>
        HikDoResult GetDeviceWorkState(int userId);
    }
}
