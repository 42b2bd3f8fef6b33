using System;
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Sdk
{
    using ObvoDex.HikLibrary.Sdk.Utils;
    using static ObvoDex.HikLibrary.CHCNetSDK;
    /// <summary>
    /// Live preview over NET_DVR_RealPlay_V40 with no render window; frames reach listeners only
    /// through DataCallBack.
    /// </summary>
    public class RealPlayModule : PreviewModule, IRealPlayModule, IDisposable
    {
        #region 预览参数
       
        /// <summary>
        /// Holds the delegate passed to native code so the GC does not collect it while the SDK can
        /// still call it.
        /// </summary>
        CHCNetSDK.REALDATACALLBACK realDataCallBack = null;
        CHCNetSDK.NET_DVR_PREVIEWINFO lpPreviewInfo = new CHCNetSDK.NET_DVR_PREVIEWINFO();
        #endregion
        public RealPlayModule(IErrorService errorService) : base(errorService)
        {

        }
        /// <summary>
        /// 创建预览参数
        /// </summary>
        private void CreatePreviewInfo(int channel,
            StreamType streamType,
            LinkMode linkMode)
        {
            lpPreviewInfo = new CHCNetSDK.NET_DVR_PREVIEWINFO();
            lpPreviewInfo.hPlayWnd = IntPtr.Zero;//预览窗口 NULL -表示不解码显示
            lpPreviewInfo.lChannel = channel;//预览的设备通道
            lpPreviewInfo.dwStreamType = (uint)streamType;//0 主码流 1 子码流 2.三码流 3.虚拟码流 4.COMMONDLL库的跨平台特定码流 
            lpPreviewInfo.dwLinkMode = (uint)linkMode; //0- TCP方式,1- UDP方式,2- 多播方式,3- RTP方式，4-RTP/RTSP,5-RSTP/HTTP 
            // Blocking stream retrieval.
            lpPreviewInfo.bBlocked = true; //0- 非阻塞取流，1- 阻塞取流
            // Display buffer of 6 frames; 0 is used for VTDU retrieval.
            lpPreviewInfo.dwDisplayBufNum = 6; //显示缓冲区最大帧数,VTDU取流则设置为0
            lpPreviewInfo.byPreviewMode = 0;
        }
        /// <summary>
        /// 异步获取设备实况
        /// </summary>
        public async Task<HikDoResult> Start_RealPlay_V40(int loginId, int channel, Action<FrameData?> action = null,
            StreamType streamType = StreamType.MainStream,
            LinkMode linkMode = LinkMode.TCP)
        {
            // A preview that is still running is stopped first, so its session does not leak; the
            // delegate is made once and kept, so no play handle is left with a collected one.
            if (playHandle >= 0)
            {
                NET_DVR_StopRealPlay(playHandle);
                playHandle = -1;
            }
            realDataCallBack ??= new CHCNetSDK.REALDATACALLBACK(DataCallBack);
            // The action is added to any listeners that are already registered rather than
            // replacing them.
            FrameDataCallBackAction += action;
            CreatePreviewInfo(channel, streamType, linkMode);
            return await PlayAsync(loginId);

        }

        private async Task<HikDoResult> PlayAsync(int loginId)
        {
            var codeMsg = await Task.Run(() =>
            {
                IntPtr pUser = IntPtr.Zero;
                // playHandle is set even when the call fails, so a negative value here marks the
                // failure.
                playHandle = NET_DVR_RealPlay_V40(loginId, ref lpPreviewInfo, realDataCallBack, pUser);
                if (playHandle < 0)
                {
                    return _errorService.GetError();
                }
                return new HikDoResult(playHandle);
            }).ConfigureAwait(false);
            if (!codeMsg.Success)
            {
                // On failure the delegate and listeners are cleared, so the caller must register
                // again before retrying.
                Dispose();
            }
            return codeMsg;
        }

        public override void Dispose()
        {
            // The preview is stopped before the delegate is cleared, so native code no longer
            // calls it once it can be collected.
            if (playHandle >= 0)
            {
                NET_DVR_StopRealPlay(playHandle);
            }
            realDataCallBack = null;
            base.Dispose();
        }
    }

}
