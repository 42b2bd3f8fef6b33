/*
 * Shared decode-and-render core for live preview and playback: a subclass opens a network stream
 * with DataCallBack as its data callback, and this class turns that stream into frames. The first
 * system header takes a PlayCtrl port and opens a stream on it. Later packets are copied to
 * VideoStreamCallbackFun and pushed into that port. Decoded YV12 frames come back through
 * DecCallbackFUN, which sizes the render source, publishes its ImageSource and renders each frame.
 * rendPort doubles as the playing flag that the public methods check, and Dispose clears only
 * managed state, after the subclasses have released the native handles.
 */
namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// IPreview
    /// </summary>
    public class PreviewModule : IPreviewModule, System.IDisposable
    {
        protected readonly IErrorService errorService;

        public PreviewModule(IErrorService errorService)
        {
            this.errorService = errorService;
        }

        /// <summary>
        /// 解码回调函数
        /// </summary>
        public PlayCtrl.DECCBFUN DeccbFUN { get; set; }

        /// <summary>
        /// 错误
        /// </summary>
        public System.Action<string> ErrorAction { get; set; }

        /// <summary>
        /// 解码成功图像回调函数
        /// </summary>
        public System.Action<System.Windows.Media.ImageSource> DecSuccessCallbackFun { get; set; }

        /// <summary>
        /// 预览码流原始数据回调函数
        /// </summary>
        /// <remarks>
        /// 播放和下载的码流都可以通过该回调获取到
        /// </remarks>
        public System.Action<byte[], int> VideoStreamCallbackFun { get; set; }

        /// <summary>
        /// Render target for decoded frames. It is created by the subclass start methods and
        /// disposed and set to null in Dispose; DecCallbackFUN skips rendering while it is null.
        /// </summary>
        protected ObvoDex.Slim.Render.Core.IRenderSource d3DImageSource;

        /// <summary>
        /// 预览句柄
        /// </summary>
        protected int playHandle = -1;

        /// <summary>
        /// 解码端口
        /// </summary>
        protected int rendPort = -1;

        /// <summary>
        /// Together with curChannel, holds the login of the current session, recorded after a start
        /// so that a stream-type or time switch can reopen it. Dispose resets both to -1.
        /// </summary>
        protected int curLoginId = -1;

        protected int curChannel = -1;

        protected ObvoDex.Slim.Render.Core.RenderType RenderType;

        /// <summary>
        /// The base versions of ClosePreviewAsync, SaveData, StopSaveData and ClarityAsync do
        /// nothing and report success. The preview and playback subclasses override them with real
        /// SDK calls.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<HikDoResult> ClosePreviewAsync()
        {
            return await System.Threading.Tasks.Task.FromResult(new HikDoResult());
        }


        /// <summary>
        /// 码流数据回调
        /// </summary>
        /// <param name="lRealHandle"></param>
        /// <param name="dwDataType"></param>
        /// <param name="pBuffer"></param>
        /// <param name="dwBufSize"></param>
        /// <param name="pUser"></param>
        protected void DataCallBack(int lRealHandle, uint dwDataType, System.IntPtr pBuffer, uint dwBufSize, System.IntPtr pUser)
        {
            // Called by the SDK for each block of stream data. Every exception is caught and
            // passed to ErrorAction, so none propagates out of the callback.
            try
            {
                switch (dwDataType)
                {
                    case HikLibrary.CHCNetSDK.NET_DVR_SYSHEAD:
                        if (dwBufSize > 0)
                        {
                            // Only the first header of a session opens a port. While rendPort is
                            // set, later headers are ignored, including the header of a stream
                            // reopened by a stream-type or time switch that kept the port, and
                            // that stream's data keeps flowing into the existing port.
                            if (rendPort >= 0)
                            {
                                return;
                            }

                            //回调播放函数 不能异步调用
                            var isok_nport = false;
                            var nport = -1;
                            // Dispatcher.Invoke blocks until the UI thread has run the lambda, so
                            // nport and isok_nport are set before they are read below. It needs
                            // Application.Current to exist.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                isok_nport = PlayCtrl.PlayM4_GetPort(ref nport);
                            });

                            if (isok_nport)
                            {
                                rendPort = nport;
                            }
                            else
                            {
                                ErrorAction?.Invoke("获取码流失败");
                                // On this failure rendPort stays -1 and playHandle is left
                                // untouched, so the next header tries again.
                                break;
                            }

                            playHandle = lRealHandle;

                            System.Diagnostics.Trace.WriteLine($"ChangePlayTimeAsync======lRealHandle:========{lRealHandle}=========rendPort:{rendPort}");

                            // On these two failures the port is freed and cleared, so the session
                            // is not reported playing and a later header can open it again.
                            //设置流播放模式
                            if (!PlayCtrl.PlayM4_SetStreamOpenMode(rendPort, 1))
                            {
                                ErrorAction?.Invoke("设置码流打开模式失败");
                                PlayCtrl.PlayM4_FreePort(rendPort);
                                rendPort = -1;
                                break;
                            }

                            //打开码流 送入头数据
                            //缓冲池大小 影响延时 当前为4M = 4 * 1024 * 1024
                            if (!PlayCtrl.PlayM4_OpenStream(rendPort, pBuffer, dwBufSize, 4 * 1024 * 1024))
                            {
                                ErrorAction?.Invoke("打开码流失败");
                                PlayCtrl.PlayM4_FreePort(rendPort);
                                rendPort = -1;
                                break;
                            }

                            //设置显示缓冲区个数
                            if (!PlayCtrl.PlayM4_SetDisplayBuf(rendPort, 6))
                            {
                                // A failure here, or in setting the decode callback or starting
                                // Play below, is only reported: the port stays open and
                                // GetPlayStatus still returns true.
                                ErrorAction?.Invoke("设置显示缓冲区个数失败");
                            }

                            //设置解码回调
                            DeccbFUN = DecCallbackFUN;
                            // The delegate is held in the DeccbFUN property so that it stays
                            // reachable for as long as the port can call it. A temporary delegate
                            // could be collected by the garbage collector while still registered.
                            if (!PlayCtrl.PlayM4_SetDecCallBack(rendPort, DeccbFUN))
                            {
                                ErrorAction?.Invoke("设置解码回调失败");
                            }

                            //播放开始
                            if (!PlayCtrl.PlayM4_Play(rendPort, System.IntPtr.Zero))
                            {
                                ErrorAction?.Invoke("解码失败");
                            }
                        }
                        break;
                    case HikLibrary.CHCNetSDK.NET_DVR_STREAMDATA:
                        if (dwBufSize > 0)
                        {
                            // The raw packet is copied into a new array of exactly dwBufSize bytes
                            // on each call, so the subscriber may keep the array after the
                            // callback returns.
                            if (VideoStreamCallbackFun != null)
                            {
                                byte[] bytes = new byte[dwBufSize];
                                System.Runtime.InteropServices.Marshal.Copy(pBuffer, bytes, 0, (int)dwBufSize);
                                VideoStreamCallbackFun.Invoke(bytes, (int)dwBufSize);
                            }

                            // Retries while the decoder's buffer is full: at most 999 tries with 2
                            // ms sleeps, roughly 2 seconds, after which the packet is dropped.
                            // Without an open decode port the packet is not fed at all.
                            for (int i = 0; rendPort >= 0 && i < 999; i++)
                            {
                                if (PlayCtrl.PlayM4_InputData(rendPort, pBuffer, dwBufSize))
                                {
                                    break;
                                }
                                // Each sleep blocks the thread that delivered the packet, so a
                                // full decoder holds up the next callback for up to the retry
                                // limit.
                                System.Threading.Thread.Sleep(2);
                            }
                        }
                        break;
                    // Any data type other than the header or stream data is handled like stream
                    // data: it is copied to the subscriber and fed to the decoder.
                    default:
                        if (dwBufSize > 0)
                        {

                            if (VideoStreamCallbackFun != null)
                            {
                                byte[] bytes = new byte[dwBufSize];
                                System.Runtime.InteropServices.Marshal.Copy(pBuffer, bytes, 0, (int)dwBufSize);
                                VideoStreamCallbackFun.Invoke(bytes, (int)dwBufSize);
                            }
                            for (int i = 0; rendPort >= 0 && i < 999; i++)
                            {
                                if (PlayCtrl.PlayM4_InputData(rendPort, pBuffer, dwBufSize))
                                {
                                    break;
                                }
                                System.Threading.Thread.Sleep(2);
                            }
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                ErrorAction?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// D3DImageSource解码方法
        /// </summary>
        /// <param name="nPort"></param>
        /// <param name="pBuf"></param>
        /// <param name="nSize"></param>
        /// <param name="pFrameInfo"></param>
        /// <param name="nReserved1"></param>
        /// <param name="nReserved2"></param>
        internal virtual void DecCallbackFUN(int nPort, System.IntPtr pBuf, int nSize, ref PlayCtrl.FRAME_INFO pFrameInfo, int nReserved1, int nReserved2)
        {
            try
            {
                //D3DImageSource解码部分
                if (pFrameInfo.nType == PlayCtrl.T_YV12 && d3DImageSource != null)
                {
                    // The surface is set up on the first frame and again whenever the frame size
                    // changes, e.g. 1920x1080 followed by 704x576. Each setup passes the
                    // ImageSource to DecSuccessCallbackFun again, so the consumer always holds the
                    // current surface's source.
                    if (!d3DImageSource.IsInited || SizeChange(pFrameInfo.nWidth, pFrameInfo.nHeight))
                    {
                        d3DImageSource?.SetupSurface(pFrameInfo.nWidth, pFrameInfo.nHeight, ObvoDex.Slim.Render.Core.FrameFormat.YV12);
                        DecSuccessCallbackFun?.Invoke(d3DImageSource.ImageSource);
                    }
                    d3DImageSource?.Render(pBuf);
                }
            }
            catch (System.Exception ex)
            {
                ErrorAction?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// 判断视频流大小是否有变化
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private bool SizeChange(int width, int height)
        {

            // Compares against the surface's current size. d3DImageSource must be non-null, which
            // DecCallbackFUN checks before calling this.
            if (d3DImageSource.Width != width || d3DImageSource.Height != height)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 释放
        /// </summary>
        public virtual void Dispose()
        {
            // Clears callbacks, handles and the render source without calling into PlayCtrl or
            // CHCNetSDK. The native stop and free steps live in the subclasses' ClosePreviewAsync,
            // which calls this afterwards.
            DecSuccessCallbackFun = null;
            DeccbFUN = null;
            ErrorAction = null;
            playHandle = -1;
            rendPort = -1;

            // The render source is disposed through IDisposable and then set to null, so a late
            // decode callback finds it null and skips rendering.
            if (d3DImageSource != null)
            {
                ((System.IDisposable)d3DImageSource)?.Dispose();
                d3DImageSource = null;
            }
            curLoginId = -1;
            curChannel = -1;
            VideoStreamCallbackFun = null;
            System.GC.Collect();
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 是否正在播放
        /// </summary>
        /// <returns></returns>
        public bool GetPlayStatus()
        {
            // Playing means a decode port is open, not that the network handle is valid. rendPort
            // is set on the first header and reset to -1 by a failed open or by Dispose.
            return rendPort > -1;
        }

        /// <summary>
        /// 获取当前已经解码的一帧的信息,包含有视频宽高，时间戳等，该功能经常用在回放中。（异步方式）
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<System.DateTime?> GetSystemTimeAsync()
        {
            // Returns null when no port is open or when PlayCtrl reports a time of 0 or less. A
            // positive value is converted by PlayCtrl.ConverUiTimeToDateTime.
            if (GetPlayStatus())
            {
                var nTime = await System.Threading.Tasks.Task.Run(() =>
                {
                    return PlayCtrl.PlayM4_GetSpecialData(rendPort);
                }).ConfigureAwait(false);

                if (nTime > 0)
                {
                    return PlayCtrl.ConverUiTimeToDateTime(nTime);
                }

                return null;
            }

            return null;

        }

        /// <summary>
        /// 获取当前已经解码的一帧的信息,包含有视频宽高，时间戳等，该功能经常用在回放中。
        /// </summary>
        /// <returns></returns>
        public System.DateTime? GetSystemTime()
        {
            // Synchronous twin of GetSystemTimeAsync with the same null cases.
            // RemoteBackPlayModule.ClarityAsync uses it to find the position to resume from.
            if (GetPlayStatus())
            {
                int nTime = PlayCtrl.PlayM4_GetSpecialData(rendPort);
                if (nTime > 0)
                {
                    return PlayCtrl.ConverUiTimeToDateTime(nTime);
                }

                return null;
            }
            return null;
        }

        /// <summary>
        /// SaveData
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="dwTransType"></param>
        /// <returns></returns>
        public virtual async System.Threading.Tasks.Task<HikDoResult> SaveData(string sFileName, uint dwTransType = 2)
        {
            return await System.Threading.Tasks.Task.FromResult(new HikDoResult());
        }

        /// <summary>
        /// StopSaveData
        /// </summary>
        /// <returns></returns>
        public virtual async System.Threading.Tasks.Task<HikDoResult> StopSaveData()
        {
            return await System.Threading.Tasks.Task.FromResult(new HikDoResult());
        }

        /// <summary>
        /// PlayM4JPEGPicture
        /// </summary>
        /// <returns></returns>
        public virtual async System.Threading.Tasks.Task<HikDoResult> PlayM4JPEGPicture()
        {
            // Returns a refusal message when no port is open; otherwise the capture runs on a pool
            // thread.
            if (GetPlayStatus() == false)
            {
                return new HikDoResult(false, "请先预览资源");
            }

            return await System.Threading.Tasks.Task.Run(() =>
            {
                int nPicWidth = 0;
                int nPicHeight = 0;
                if (!PlayCtrl.PlayM4_GetPictureSize(rendPort, ref nPicWidth, ref nPicHeight))
                {
                    return errorService.GetError();
                }

                // The buffer is sized at five bytes per pixel of the current picture, e.g.
                // 1920x1080 gives 10,368,000 bytes. PlayM4_GetBMP writes into it and reports the
                // length used in dwOutSize, while the whole buffer is returned.
                uint nPicSize = (uint)(nPicWidth * nPicHeight * 5);

                byte[] sPicBuf = new byte[nPicSize];

                uint dwOutSize = 0;

                if (!PlayCtrl.PlayM4_GetBMP(rendPort, sPicBuf, nPicSize, ref dwOutSize))
                {
                    return errorService.GetError();
                }

                return new HikDoResult(sPicBuf);
            });
        }

        /// <summary>
        /// 获取播放句柄
        /// </summary>
        /// <returns></returns>
        public int GetPlayHandler()
        {
            // Returns the network play handle. It is -1 when no stream is open and after Dispose.
            return playHandle;
        }

        /// <summary>
        /// ClarityAsync
        /// </summary>
        /// <param name="streamType"></param>
        /// <returns></returns>
        public virtual async System.Threading.Tasks.Task<HikDoResult> ClarityAsync(StreamType streamType)
        {
            return await System.Threading.Tasks.Task.FromResult(new HikDoResult());
        }
    }
}
