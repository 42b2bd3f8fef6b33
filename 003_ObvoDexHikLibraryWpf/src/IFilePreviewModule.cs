using ObvoDex.Slim.Render.Core;
using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 抽象本地文件预览模块
    /// </summary>
    public interface IFilePreviewModule:IRemoteBackPlayModule
    {
        /// <summary>
        /// 预览一个文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="decSuccessCallbackFun">每解析一帧回调操作</param> 
        /// <param name="fileEndNotifyAction">文件预览结束操作</param>
        /// <param name="setFileRefNotifyAction">文件参考帧通知委托</param>
        /// <param name="renderType">用于渲染视频流的渲染器类型</param> 
        /// <param name="isLoop">是否循环播放</param> 
        /// <param name="videoStreamCallBack">实时回调视频流数据委托</param> 
        Task<HikDoResult> PalyFile(string filePath,
                                                        Action<ImageSource> decSuccessCallbackFun = null,
                                                        Action fileEndNotifyAction = null,
                                                        Action setFileRefNotifyAction = null,
                                                        RenderType renderType = default(RenderType),
                                                        bool isLoop = false,
                                                        Action<byte[], int> videoStreamCallBack = null);

        /// <summary>
        /// 设置按时间轴的预览时间
        /// </summary>
        /// <param name="nTime">预览时间</param>
        Task<HikDoResult> SetPlayedTimeEx(uint nTime);
    }
}
