using ObvoDex.Slim.Render.Core;
using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 抽象预览模块
    /// </summary>
    public interface IPreviewModule:IDisposable
    {
        /// <summary>
        /// 关闭预览模块
        /// </summary>
        Task<HikDoResult> ClosePreviewAsync();

        /// <summary>
        /// 获取预览句柄
        /// </summary>
        int GetPlayHandler();

        /// <summary>
        /// 获取预览状态
        /// </summary>
        bool GetPlayStatus();

        /// <summary>
        /// 获取系统时间
        /// <para> @return: Null===>获取失败</para>
        /// </summary>
        Task<DateTime?> GetSystemTimeAsync();


        /// <summary>
        /// 获取系统时间  
        /// <para> @return:Null===>获取失败</para>
        /// </summary>
        DateTime? GetSystemTime();

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="sFileName">文件名</param>
        /// <param name="dwTransType">默认1（被废弃） 0高效率文件(H264)，1MP4格式文件(mp4)</param>
        Task<HikDoResult> SaveData(string sFileName,uint dwTransType=1);

        /// <summary>
        /// 停止保存视频数据
        /// </summary>
        Task<HikDoResult> StopSaveData();

        /// <summary>
        /// 抓图
        /// </summary>
        Task<HikDoResult> PlayM4JPEGPicture();

        /// <summary>
        /// 切换码流
        /// </summary>
        /// <param name="streamType">切换到的码流</param>
        Task<HikDoResult> ClarityAsync(StreamType streamType);
    }

    /// <summary>
    /// 抽象实时预览模块
    /// </summary>
    public interface IRealPlayModule : IPreviewModule
    {
        /// <summary>
        /// 实时预览
        /// </summary>
        /// <param name="loginId">设备登录id</param>
        /// <param name="channel">起始通道号，按起始通道号，如模拟通道是从1开始，数字通道从65开始</param>
        /// <param name="decSuccessCallbackFun">每解析一帧触发调用方法（回调、事件）</param>
        /// <param name="streamType">码流类型</param>
        /// <param name="linkMode">链接方式</param>
        /// <param name="renderType">用于渲染视频流的渲染器类型</param>
        /// <param name="videoStreamCallBack">实时回调视频流数据委托</param> 
        Task<HikDoResult> Start_RealPlay_V40(int loginId, int channel,
                                                  Action<ImageSource> decSuccessCallbackFun = null,
                                                  StreamType streamType = StreamType.MainStream,
                                                  LinkMode linkMode = LinkMode.TCP,
                                                  RenderType renderType = default(RenderType),
                                                  Action<byte[], int> videoStreamCallBack = null);
    }

    /// <summary>
    /// 抽象远程文件预览
    /// </summary>
    public interface IRemoteBackPlayModule:IPreviewModule
    {
        /// <summary>
        /// 按任意时间段回放 启动远程回放V40
        /// <para>备注:</para>
        /// <para>index==5不是比特率（bits per-second)，为了方便客户端比较，我们发送的是按照1024传输的</para>        
        /// <para>index==9是图像质量</para>     
        /// </summary>
        /// <param name="loginId">登录id</param>
        /// <param name="channel">回放通道号，根据起始通道号按照顺序递增，如模拟通道从1开始，数字通道从65开始，1表示模拟通道1，65表示数字通道1</param>
        /// <param name="dateTimeStart">开始时间，Null则默认从开始端往前推90分钟</param>
        /// <param name="dateTimeEnd">结束时间，Null则默认开始时间往后推5秒</param>
        /// <param name="decSuccessCallbackFun">解码成功后回调函数</param>
        /// <param name="streamType">码流类型</param>
        /// <param name="renderType">用于渲染视频流的渲染器类型</param> 
        /// <param name="videoStreamCallBack">实时回调视频流数据委托</param> 
        /// <returns>是否启动回放，通过lRealHandle返回句柄，用于停止回放</returns>
        Task<HikDoResult> PlayBackByTime_V40(int loginId, int channel,
                                                          DateTime? dateTimeStart,
                                                          DateTime? dateTimeEnd,
                                                          Action<ImageSource> decSuccessCallbackFun = null,
                                                          StreamType streamType = StreamType.MainStream,
                                                          RenderType renderType = default(RenderType),
                                                          Action<byte[], int> videoStreamCallBack = null);


        /// <summary>
        /// 修改播放的时间段(不适用于本地回放)
        /// </summary>
        /// <param name="streamType">码流类型</param>
        Task<HikDoResult> ChangePlayAsync(DateTime? dateTimeStart,
                                                            DateTime? dateTimeEnd,
                                                            StreamType streamType = StreamType.MainStream);

        /// <summary>
        /// 慢放
        /// </summary>
        Task<HikDoResult> SlowPlay();

        /// <summary>
        /// 快放
        /// </summary>
        Task<HikDoResult> FastPlay();

        /// <summary>
        /// 按正常速度放
        /// </summary>
        Task<HikDoResult> NormalPlay();

        /// <summary>
        /// 逐帧放
        /// </summary>
        Task<HikDoResult> OneByOne();

        /// <summary>
        /// (普通回放) 逐帧倒放
        /// </summary>
        Task<HikDoResult> OneByOneBack();

        /// <summary>
        /// 暂停、继续
        /// 注:暂停的时候可以播放上一帧或下一帧
        /// </summary>
        /// <param name="nPause">是否暂停 1暂停 0继续</param>
        Task<HikDoResult> Pause(bool nPause);

        /// <summary>
        /// 按文件时间进行下载
        /// <para>注意！因下载原始流，编码是PS格式的，存在私有帧，回放时会提示没有视频数据或不是码流图像格式</para>
        /// </summary>
        /// <param name="loginId">登录id</param>
        /// <param name="channel">通道</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param> 
        Task<HikDoResult> DownloadFileByTimeAsync(int loginId,
                                                                    uint channel,
                                                                    string filePath,
                                                                    DateTime startTime,
                                                                    DateTime endTime);

        /// <summary>
        /// 抽象 按文件时间进行下载:获取录像下载进度
        /// </summary>
        /// <param name="downHandler">下载标识</param>
        Task<HikDoResult> GetDownloadPosAsync(int downHandler);

        /// <summary>
        /// 抽象按文件时间进行下载:获取录像下载进度
        /// </summary>
        /// <param name="downHandler">下载标识</param>
        HikDoResult GetDownloadPos(int downHandler);

        /// <summary>
        /// 停止按文件时间下载录像
        /// </summary>
        Task<HikDoResult> StopDownloadFileAsync(int downHandler);
    }

    /// <summary>
    /// 码流类型
    /// </summary>
    public enum StreamType : uint
    {
        /// <summary>
        /// The underlying type is uint, so these values can be passed straight to unsigned
        /// stream-type fields without a sign conversion.
        /// </summary>
        MainStream=0,//主码流（视频清晰）
        /// <summary>
        /// This is also the default for RealPlay, PlayBackByTime_V40 and ChangePlayAsync when no
        /// stream type is given. Inserting a member before MainStream would not change that
        /// default, because the default is named explicitly.
        /// </summary>
        SubStream=1//子码流（视频流畅）
    }

    /// <summary>
    /// 播放速度模式
    /// </summary>
    public enum PlaySpeedMode
    {
        /// <summary>
        /// Normal is 0, so default(PlaySpeedMode) means normal speed. Keep 0 on Normal so that
        /// uninitialised fields do not come up paused or fast.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// The values run without gaps from 0 to 3. Any code that uses them as an index or compares
        /// them by order depends on the numbers staying as they are, so add new modes at the end.
        /// </summary>
        Fast = 1,
        Slow = 2,
        /// <summary>
        /// Pause sits beside the speeds as a mode of its own, so a paused state has no separate
        /// speed value alongside it.
        /// </summary>
        Pause = 3
    }

    /// <summary>
    /// 传输方式类型
    /// </summary>
    public enum LinkMode : uint
    {
        /// <summary>
        /// TCP方式
        /// </summary>
        TCP = 0,
        /// <summary>
        /// UDP方式 
        /// </summary>
        UDP = 1,
        /// <summary>
        /// 多播方式
        /// </summary>
        MULTICAST = 2,
        /// <summary>
        /// RTP方式
        /// </summary>
        RTP = 3,
        /// <summary>
        /// RTP/RTSP方式
        /// </summary>
        RTP_RTSP = 4,
        /// <summary>
        /// RSTP/HTTP方式
        /// </summary>
        RSTP_HTTP = 5
    }
}
