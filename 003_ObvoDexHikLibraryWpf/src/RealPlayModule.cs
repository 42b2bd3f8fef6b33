/*
 * Live preview built on PreviewModule. Start_RealPlay_V40 creates the render source, stores the
 * caller's callbacks, builds the preview settings and opens the stream with NET_DVR_RealPlay_V40,
 * passing DataCallBack so that the base class decodes and renders. lpPreviewInfo, curLoginId and
 * curChannel are kept so that ClarityAsync can stop the network stream and reopen it with another
 * stream type while the decode port stays open. ClosePreviewAsync tears down the network stream
 * and the port, then calls Dispose.
 */
namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 预览模块
    /// </summary>
    public class RealPlayModule : PreviewModule, IRealPlayModule
    {
        /// <summary>
        /// Kept in a field for the whole session so that the delegate passed to
        /// NET_DVR_RealPlay_V40 stays reachable. It is cleared in Dispose.
        /// </summary>
        CHCNetSDK.REALDATACALLBACK realDataCallBack;//码流回调

        /// <summary>
        /// Settings reused by every open on this instance. SetPreviewStream changes only the stream
        /// type between opens.
        /// </summary>
        CHCNetSDK.NET_DVR_PREVIEWINFO lpPreviewInfo;

        public RealPlayModule(IErrorService errorService) : base(errorService)
        {


        }

        /// <summary>
        /// 实时预览(异步)
        /// </summary>
        /// <param name="loginId"></param>
        /// <param name="channel">预览的设备通道</param>
        /// <param name="decSuccessCallbackFun">解码回调</param>
        /// <param name="streamType"></param>
        /// <param name="linkMode"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<HikDoResult> Start_RealPlay_V40(
            int loginId,
            int channel,
            System.Action<System.Windows.Media.ImageSource> decSuccessCallbackFun = null,
            StreamType streamType = StreamType.MainStream,
            LinkMode linkMode = LinkMode.TCP,
            ObvoDex.Slim.Render.Core.RenderType renderType = ObvoDex.Slim.Render.Core.RenderType.WPF,
            System.Action<byte[], int> videoStreamCallBack = null)
        {
            // The render source and callbacks are set before PlayAsync opens the stream, because
            // DataCallBack and DecCallbackFUN use them.
            d3DImageSource = ObvoDex.Slim.Render.Core.RenderFactory.GetRenderSource(renderType);


            realDataCallBack = new CHCNetSDK.REALDATACALLBACK(DataCallBack); //预览实时流回调函数

            DecSuccessCallbackFun = decSuccessCallbackFun;

            VideoStreamCallbackFun = videoStreamCallBack;

            System.Diagnostics.Trace.TraceInformation($"Start_RealPlay_V40===ManagedThreadId:{System.Threading.Thread.CurrentThread.ManagedThreadId}");

            CreatePreviewInfo(channel, streamType, linkMode);
            return await PlayAsync(loginId);
        }


        private void CreatePreviewInfo(int channel, StreamType streamType, LinkMode linkMode)
        {
            lpPreviewInfo = new CHCNetSDK.NET_DVR_PREVIEWINFO();
            lpPreviewInfo.hPlayWnd = System.IntPtr.Zero;//预览窗口 null--无窗口
            lpPreviewInfo.lChannel = channel; //通道号
            lpPreviewInfo.dwStreamType = (uint)streamType;//0-主码流，1-子码流，2-码流 3，3-码流 4，以此类推
            lpPreviewInfo.dwLinkMode = (uint)linkMode; //0- TCP方式，1- UDP方式，2- 多播方式，3- RTP方式，4-RTP/RTSP，5-RSTP/HTTP
            lpPreviewInfo.bBlocked = true; //0- 非阻塞取流，1- 阻塞取流
            lpPreviewInfo.dwDisplayBufNum = 6; //视频解码显示缓冲区个数
            lpPreviewInfo.byPreviewMode = 0;
        }

        private void SetPreviewStream(StreamType streamType)
        {
            lpPreviewInfo.dwStreamType = (uint)streamType;
        }


        /// <summary>
        /// Opens the stream on a pool thread; a negative handle from NET_DVR_RealPlay_V40 means
        /// failure, and on success the result carries the handle. On failure, Dispose resets the
        /// session state, including the login and channel just recorded.
        /// </summary>
        private async System.Threading.Tasks.Task<HikDoResult> PlayAsync(int loginId)
        {
            var res = await System.Threading.Tasks.Task.Run(() =>
            {
                System.IntPtr pUser = System.IntPtr.Zero;
                playHandle = CHCNetSDK.NET_DVR_RealPlay_V40(loginId, ref lpPreviewInfo, realDataCallBack, pUser);//打开预览
                if (playHandle < 0)
                {
                    return errorService.GetError();
                }
                return new HikDoResult(playHandle);
            }).ConfigureAwait(false);
            curLoginId = loginId;
            curChannel = lpPreviewInfo.lChannel;
            if (!res.Success)
            {
                Dispose();
            }
            return res;
        }

        /// <summary>
        /// 关闭预览（异步）
        /// </summary>
        /// <returns></returns>
        public override async System.Threading.Tasks.Task<HikDoResult> ClosePreviewAsync()
        {
            // Runs every teardown step even after a failure. Each failing step overwrites
            // doResult, so the error of the last failing step is returned. The network stream is
            // stopped before the decode port is reset, stopped, closed and freed.
            var hikDoResult = await System.Threading.Tasks.Task.Run(() =>
            {
                HikDoResult doResult = new HikDoResult();
                if (playHandle >= 0 && !CHCNetSDK.NET_DVR_StopRealPlay(playHandle))
                {
                    doResult = errorService.GetError();
                }
                if (rendPort >= 0)
                {
                    PlayCtrl.PlayM4_ResetBuffer(rendPort, 1);
                    if (!PlayCtrl.PlayM4_Stop(rendPort))
                    {
                        doResult = errorService.GetError();
                    }
                    if (!PlayCtrl.PlayM4_CloseStream(rendPort))
                    {
                        doResult = errorService.GetError();
                    }
                    if (!PlayCtrl.PlayM4_FreePort(rendPort))
                    {
                        doResult = errorService.GetError();
                    }
                }
                return doResult;
            }).ConfigureAwait(false);

            // Dispose runs whether or not the teardown succeeded, so the instance is reset in both
            // cases.
            Dispose();

            return hikDoResult;
        }

        public override void Dispose()
        {
            realDataCallBack = null;
            base.Dispose();
        }

        /// <summary>
        /// SaveData
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="dwTransType"></param>
        /// <returns></returns>
        public override async System.Threading.Tasks.Task<HikDoResult> SaveData(string sFileName, uint dwTransType = 1)
        {
            // Recording uses the network play handle but requires an open decode port. The default
            // for dwTransType is 1 here and 2 in PreviewModule, and C# takes the default from the
            // static type at the call site, so a call through a PreviewModule-typed reference
            // passes 2.
            if (GetPlayStatus())
            {
                return await System.Threading.Tasks.Task.Run(() =>
                {
                    bool bRet = CHCNetSDK.NET_DVR_SaveRealData_V30(playHandle, dwTransType, sFileName);
                    if (bRet)
                    {
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }
            return await System.Threading.Tasks.Task.FromResult(new HikDoResult(false, "请先预览资源"));

        }

        /// <summary>
        /// StopSaveData
        /// </summary>
        /// <returns></returns>
        public override async System.Threading.Tasks.Task<HikDoResult> StopSaveData()
        {
            // Stops a recording started by SaveData on the same play handle. Returns a refusal
            // message when no decode port is open.
            if (GetPlayStatus())
            {
                return await System.Threading.Tasks.Task.Run(() =>
                {
                    bool bRet = CHCNetSDK.NET_DVR_StopSaveRealData(playHandle);
                    if (bRet)
                    {
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }
            return await System.Threading.Tasks.Task.FromResult(new HikDoResult(false, "请先预览资源"));

        }

        /// <summary>
        /// ClarityAsync
        /// </summary>
        /// <param name="streamType"></param>
        /// <returns></returns>
        public override async System.Threading.Tasks.Task<HikDoResult> ClarityAsync(StreamType streamType)
        {
            // If the stop fails, the session is disposed and the error returned. Otherwise the
            // stored settings get the new stream type and are reopened with the stored login.
            var res = await StopPlayAsync();
            if (!res.Success)
            {
                Dispose();
            }
            else
            {
                SetPreviewStream(streamType);
                res = await PlayAsync(curLoginId);
            }
            return res;
        }

        private async System.Threading.Tasks.Task<HikDoResult> StopPlayAsync()
        {
            // Stops only the network stream; playHandle is cleared only after a successful stop.
            // An open decode port has its buffer reset and is kept, so DataCallBack ignores the
            // reopened stream's header and feeds its data into the same port. When no port is
            // open, a new callback delegate is built, because Dispose may have set it to null.
            return await System.Threading.Tasks.Task.Run(() =>
            {
                if (playHandle >= 0)
                {
                    if (!CHCNetSDK.NET_DVR_StopRealPlay(playHandle))
                    {
                        return errorService.GetError();
                    }
                    playHandle = -1;
                }

                if (rendPort >= 0)
                {
                    PlayCtrl.PlayM4_ResetBuffer(rendPort, 1);
                }
                else
                {
                    realDataCallBack = new CHCNetSDK.REALDATACALLBACK(DataCallBack); //预览实时流回调函数
                }
                return new HikDoResult();
            }).ConfigureAwait(false);
        }

    }
}
