/*
 * Declares the contracts for the device SDK wrapper: live preview that fans frame data out to
 * registered listeners, time-range playback from the device, and reading and writing device and
 * client parameters. Operations report their outcome through HikDoResult, many of them
 * asynchronously. Login ids, channels and play handles are plain ints passed from one call to the
 * next.
 */
using System;
using System.Threading.Tasks;
using static ObvoDex.HikLibrary.CHCNetSDK;

namespace ObvoDex.HikLibrary.Sdk
{
    /// <summary>
    /// 实时预览模块: raw frames fanned out to listeners
    /// </summary>
    public interface IRealPlayModule : IDisposable
    {
        /// <summary>
        /// 异步获取设备实况
        /// </summary>
        Task<HikDoResult> Start_RealPlay_V40(int loginId, int channel, Action<FrameData?> action = null,
            StreamType streamType = StreamType.MainStream,
            LinkMode linkMode = LinkMode.TCP);

        /// <summary>
        /// 获取播放头
        /// </summary>
        FrameData? GetHeaderData();

        /// <summary>
        /// Registers another frame listener; the parameter is typed FrameData?, so listeners must
        /// handle a null frame.
        /// </summary>
        void AddFrameDataCallBackAction(Action<FrameData?> sendFrameData);

        /// <summary>
        /// Removal needs the same delegate instance that was added; the second parameter is
        /// optional and may be left null.
        /// </summary>
        void RemoveFrameDataCallBackAction(Action<FrameData?> sendFrameData, Action rmPreviewModuleAction = null);

        /// <summary>
        /// Handle of the live preview session, exposed as a plain int.
        /// </summary>
        int PlayHandle { get; }
    }

    /// <summary>
    /// 设备回放模块
    /// </summary>
    public interface IRemoteBackPlayModule
    {
        /// <summary>
        /// Start and end times are nullable, and streamType defaults to the main stream, the same
        /// default as live preview.
        /// </summary>
        Task<HikDoResult> PlayBackByTime_V40(int loginId, int channel,
            DateTime? dateTimeStart, DateTime? dateTimeEnd,
            Action<FrameData?> action = default, StreamType streamType = StreamType.MainStream);

        /// <summary>
        /// Takes no login id or channel, so it cannot pick a device itself and must rely on state
        /// the implementation already holds.
        /// </summary>
        Task<HikDoResult> ChangePlayAsync(DateTime? dateTimeStart, DateTime? dateTimeEnd, StreamType streamType = StreamType.MainStream);

        /// <summary>
        /// 获取系统时间 (the play clock as PlayM4_GetSpecialData packs it)
        /// </summary>
        Task<int> GetSystemTimeAsync();

        /// <summary>
        /// Closing is asynchronous like the start calls, and its outcome is reported through
        /// HikDoResult.
        /// </summary>
        Task<HikDoResult> ClosePreviewAsync();
    }

    /// <summary>
    /// 设备参数配置模块
    /// </summary>
    public interface IParamsConfigModule
    {
        /// <summary>
        /// The Client variants take only the preview handle, while GetVideoEffect and
        /// SetVideoEffect also take a channel; the getters return their values through ref
        /// parameters.
        /// </summary>
        HikDoResult ClientGetVideoEffect(int realHandle, ref uint bright, ref uint contrast, ref uint saturation, ref uint hueValue);
        HikDoResult ClientSetVideoEffect(int realHandle, uint bright, uint contrast, uint saturation, uint hueValue);
        HikDoResult GetDVRConfig(int loginHand, ref NET_DVR_COMPRESSION_AUDIO compression);
        HikDoResult GetVideoEffect(int realHandle, int channel, ref uint bright, ref uint contrast, ref uint saturation, ref uint hueValue);
        HikDoResult SetVideoEffect(int realHandle, int channel, uint bright, uint contrast, uint saturation, uint hueValue);
        /// <summary>
        /// Local SDK configuration takes a type selector and reads or fills the general config
        /// struct by ref.
        /// </summary>
        HikDoResult SetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE eT_SDK_LOCAL_CFG_TYPE, ref NET_DVR_LOCAL_GENERAL_CFG nET_DVR_LOCAL_GENERAL);
        HikDoResult GetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE eT_SDK_LOCAL_CFG_TYPE, ref NET_DVR_LOCAL_GENERAL_CFG nET_DVR_LOCAL_GENERAL);
        HikDoResult GetDeviceWorkState(int userId);
        /// <summary>
        /// Network, compression, picture and time settings come in async Get/Set pairs keyed by
        /// user id, plus a channel where the setting applies per channel.
        /// </summary>
        Task<HikDoResult> GetDeviceNetParams(int userId);
        Task<HikDoResult> SetDeviceNetParams(int userId, NET_DVR_NETCFG_V30 m_struNetCfg);
        Task<HikDoResult> GetCompressCfg_V30(int userId, int channel);
        Task<HikDoResult> SetCompressCfg_V30(int userId, int channel, NET_DVR_COMPRESSIONCFG_V30 compresscfg_V30);
        /// <summary>
        /// GetIPParaCfg_V30 and GetDeviceWorkState are synchronous, unlike their neighbours.
        /// </summary>
        HikDoResult GetIPParaCfg_V30(int userId);
        Task<HikDoResult> GetPicCfg_V30(int userId, int channel);
        Task<HikDoResult> SetPicCfg_V30(int userId, int channel, NET_DVR_PICCFG_V40 m_struPicCfgV40);
        Task<HikDoResult> GetTimeCfg(int userId);
        Task<HikDoResult> SetTimeCfg(int userId, NET_DVR_TIME netDvrTime);
    }
}
