/*
 * Plays back recorded video from a device over a time window and downloads recordings by time.
 * PlayBackByTime_V40 sets up the render source and callbacks, and PlayAsync opens the playback,
 * registers DataCallBack through PlayDataCallBackDelegate and sends PLAYSTART, after which the
 * PreviewModule pipeline decodes and renders. The speed, pause and frame-step controls act on the
 * local PlayCtrl port. ChangePlayAsync and ClarityAsync stop the network playback and reopen it
 * with the stored login and channel while keeping the port. The download methods work on a handle
 * they return to the caller and do not touch the playback state.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 回放模块
    /// </summary>
    public class RemoteBackPlayModule : PreviewModule, IRemoteBackPlayModule
    {
        /// <summary>
        /// 码流数据回调函数
        /// </summary>
        internal CHCNetSDK.PLAYDATACALLBACK PlayDataCallBackDelegate { get; set; }

        public RemoteBackPlayModule(IErrorService errorService) : base(errorService)
        {
        }

        /// <summary>
        /// Same teardown as the live preview, except that the network side is stopped with
        /// NET_DVR_StopPlayBack. The error of the last failing step is returned, and Dispose always
        /// runs afterwards.
        /// </summary>
        public override async Task<HikDoResult> ClosePreviewAsync()
        {
            var res = await Task.Run(() =>
            {
                HikDoResult doResult = new HikDoResult();
                if (playHandle >= 0 && !CHCNetSDK.NET_DVR_StopPlayBack(playHandle))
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

            Dispose();

            return res;
        }

        /// <summary>
        /// 慢放
        /// </summary>
        /// <returns></returns>
        public async Task<HikDoResult> SlowPlay()
        {
            // The speed and step controls act on the decode port through PlayCtrl and make no
            // CHCNetSDK call. Each returns a refusal message when no decode port is open and the
            // SDK error when the call fails.
            if (GetPlayStatus())
            {
                return await Task.Run(() =>
                {
                    bool bRet = PlayCtrl.PlayM4_Slow(rendPort);
                    if (bRet)
                    {
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }
            return await Task.FromResult(new HikDoResult(false, "请先预览资源"));
        }

        /// <summary>
        /// 快放
        /// </summary>
        /// <returns></returns>
        public async Task<HikDoResult> FastPlay()
        {
            if (GetPlayStatus())
            {
                return await Task.Run(() =>
                {
                    bool bRet = PlayCtrl.PlayM4_Fast(rendPort);
                    if (bRet)
                    {
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }
            return await Task.FromResult(new HikDoResult(false, "请先预览资源"));
        }

        /// <summary>
        /// 正常速度
        /// </summary>
        /// <returns></returns>
        public async Task<HikDoResult> NormalPlay()
        {
            if (GetPlayStatus())
            {
                return await Task.Run(() =>
                {
                    // Normal speed is restored by calling PlayM4_Play on the port again.
                    // ChangePlayAsync calls this method to leave the paused state.
                    bool bRet = PlayCtrl.PlayM4_Play(rendPort, IntPtr.Zero);
                    if (bRet)
                    {
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }
            return await Task.FromResult(new HikDoResult(false, "请先预览资源"));
        }

        /// <summary>
        /// 单帧放
        /// </summary>
        /// <returns></returns>
        public async Task<HikDoResult> OneByOne()
        {
            if (GetPlayStatus())
            {
                return await Task.Run(() =>
                {
                    // Steps one frame forward. OneByOneBack below steps one frame backward with
                    // PlayM4_OneByOneBack.
                    bool bRet = PlayCtrl.PlayM4_OneByOne(rendPort);
                    if (bRet)
                    {
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }
            return await Task.FromResult(new HikDoResult(false, "请先预览资源"));
        }

        /// <summary>
        /// 单帧放
        /// </summary>
        /// <returns></returns>
        public async Task<HikDoResult> OneByOneBack()
        {
            if (GetPlayStatus())
            {
                return await Task.Run(() =>
                {
                    bool bRet = PlayCtrl.PlayM4_OneByOneBack(rendPort);
                    if (bRet)
                    {
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }
            return await Task.FromResult(new HikDoResult(false, "请先预览资源"));
        }

        /// <summary>
        /// 暂停
        /// </summary>
        /// <param name="nPause">1 暂停 0播放</param>
        /// <returns></returns>
        public async Task<HikDoResult> Pause(bool nPause)
        {
            if (GetPlayStatus())
            {
                return await Task.Run(() =>
                {
                    // Convert.ToUInt16 maps true to 1 (pause) and false to 0 (resume).
                    bool bRet = PlayCtrl.PlayM4_Pause(rendPort, Convert.ToUInt16(nPause));
                    if (bRet)
                    {
                        // The flag follows the last successful Pause call. It is cleared only by
                        // Pause(false) or by Dispose, not by NormalPlay.
                        _needNormalPlay = nPause;
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }
            return await Task.FromResult(new HikDoResult(false, "请先预览资源"));
        }

        /// <summary>
        /// True while the port has been paused through Pause. ChangePlayAsync reads it to resume
        /// before switching.
        /// </summary>
        bool _needNormalPlay = false;

        /// <summary>
        /// 按时间回放
        /// </summary>
        /// <param name="loginId"></param>
        /// <param name="channel">设备通道</param>
        /// <param name="dateTimeStart"></param>
        /// <param name="dateTimeEnd"></param>
        /// <param name="decSuccessCallbackFun"></param>
        /// <param name="streamType"></param>
        /// <param name="renderType"></param>
        /// <returns></returns>
        public async Task<HikDoResult> PlayBackByTime_V40(
            int loginId,
            int channel,
            DateTime? dateTimeStart,
            DateTime? dateTimeEnd,
            Action<System.Windows.Media.ImageSource> decSuccessCallbackFun = null,
            StreamType streamType = StreamType.MainStream,
            ObvoDex.Slim.Render.Core.RenderType renderType = ObvoDex.Slim.Render.Core.RenderType.WPF,
            System.Action<byte[], int> videoStreamCallBack = null)
        {
            // The render source and callbacks are set before PlayAsync, because the data callback
            // registered there feeds them.
            d3DImageSource = ObvoDex.Slim.Render.Core.RenderFactory.GetRenderSource(renderType);
            DecSuccessCallbackFun = decSuccessCallbackFun;
            VideoStreamCallbackFun = videoStreamCallBack;

            // A new delegate is created on each start and kept in the property, so it stays
            // reachable while it is registered with NET_DVR_SetPlayDataCallBack_V40.
            PlayDataCallBackDelegate = new CHCNetSDK.PLAYDATACALLBACK(DataCallBack);


            Trace.TraceInformation($"PlayAsync===ManagedThreadId:{System.Threading.Thread.CurrentThread.ManagedThreadId}");

            // curLoginId and curChannel are stored after PlayAsync returns. On failure, both
            // PlayAsync and this method call Dispose, which resets them to -1.
            var res = await PlayAsync(loginId, channel, dateTimeStart, dateTimeEnd, streamType);
            curLoginId = loginId;
            curChannel = channel;
            if (!res.Success)
            {
                Dispose();
            }
            return res;
        }

        /// <summary>
        /// Builds the window on the calling thread, so a null start or end time throws there.
        /// Opening the playback, registering the callback and sending PLAYSTART then run on a pool
        /// thread. Any failing step returns the SDK error, and Dispose resets the session.
        /// </summary>
        private async Task<HikDoResult> PlayAsync(int loginId, int channel, DateTime? dateTimeStart, DateTime? dateTimeEnd, StreamType streamType = StreamType.MainStream)
        {
            CHCNetSDK.NET_DVR_VOD_PARA struVodPara = CreateVodPara(channel, dateTimeStart, dateTimeEnd, streamType);
            var res = await Task.Run(() =>
            {
                // playHandle is written on the pool thread. A negative value is a failure and
                // returns before any callback is registered.
                playHandle = CHCNetSDK.NET_DVR_PlayBackByTime_V40(loginId, ref struVodPara);
                if (playHandle < 0)
                {
                    return errorService.GetError();
                }
                Trace.WriteLine($"PlayAsync======playHandle:============================{playHandle}");
                uint outValue = 0;
                // The data callback is registered before PLAYSTART is sent, so the stream starts
                // with DataCallBack in place. On success the result carries the playback handle.
                if (!CHCNetSDK.NET_DVR_SetPlayDataCallBack_V40(playHandle, PlayDataCallBackDelegate, IntPtr.Zero))
                {
                    return errorService.GetError();
                }
                if (!CHCNetSDK.NET_DVR_PlayBackControl_V40(playHandle, CHCNetSDK.NET_DVR_PLAYSTART, IntPtr.Zero, 0, IntPtr.Zero, ref outValue))
                {
                    return errorService.GetError();
                }
                return new HikDoResult(playHandle);
            }).ConfigureAwait(false);
            if (!res.Success)
            {
                Dispose();
            }
            return res;
        }

        /// <summary>
        /// Both times must have values, because .Value on a null DateTime? throws
        /// InvalidOperationException. Each component is copied field by field and the sub-second
        /// part is dropped, e.g. 10:15:30.750 becomes 10:15:30.
        /// </summary>
        private CHCNetSDK.NET_DVR_VOD_PARA CreateVodPara(int channel, DateTime? dateTimeStart, DateTime? dateTimeEnd, StreamType streamType)
        {
            CHCNetSDK.NET_DVR_VOD_PARA struVodPara = new CHCNetSDK.NET_DVR_VOD_PARA();
            struVodPara.dwSize = (uint)Marshal.SizeOf(struVodPara);
            struVodPara.struIDInfo.dwChannel = (uint)channel;
            struVodPara.hWnd = IntPtr.Zero;
            struVodPara.byStreamType = (byte)streamType;

            struVodPara.struBeginTime.dwYear = (uint)dateTimeStart.Value.Year;
            struVodPara.struBeginTime.dwMonth = (uint)dateTimeStart.Value.Month;
            struVodPara.struBeginTime.dwDay = (uint)dateTimeStart.Value.Day;
            struVodPara.struBeginTime.dwHour = (uint)dateTimeStart.Value.Hour;
            struVodPara.struBeginTime.dwMinute = (uint)dateTimeStart.Value.Minute;
            struVodPara.struBeginTime.dwSecond = (uint)dateTimeStart.Value.Second;

            struVodPara.struEndTime.dwYear = (uint)dateTimeEnd.Value.Year;
            struVodPara.struEndTime.dwMonth = (uint)dateTimeEnd.Value.Month;
            struVodPara.struEndTime.dwDay = (uint)dateTimeEnd.Value.Day;
            struVodPara.struEndTime.dwHour = (uint)dateTimeEnd.Value.Hour;
            struVodPara.struEndTime.dwMinute = (uint)dateTimeEnd.Value.Minute;
            struVodPara.struEndTime.dwSecond = (uint)dateTimeEnd.Value.Second;
            return struVodPara;
        }

        /// <summary>
        /// 按时间回放切换播放位置（异步）
        /// </summary>
        /// <param name="dateTimeStart"></param>
        /// <param name="dateTimeEnd"></param>
        /// <param name="streamType"></param>
        /// <returns></returns>
        public async Task<HikDoResult> ChangePlayAsync(DateTime? dateTimeStart, DateTime? dateTimeEnd, StreamType streamType = StreamType.MainStream)
        {
            Trace.TraceInformation($"ChangePlayTimeAsync===ManagedThreadId:{System.Threading.Thread.CurrentThread.ManagedThreadId}");

            // A paused port is resumed through NormalPlay before the switch; the flag itself stays
            // set.
            if (_needNormalPlay)
            {
                await NormalPlay();
            }

            // Stops the network playback but keeps the decode port, so DataCallBack ignores the
            // new segment's header and feeds its data into the same port. If the stop fails, the
            // session is disposed and the error returned.
            var res = await StopPlayAsync();
            if (!res.Success)
            {//切换依赖 休眠就Disopse
                Dispose();
            }
            else
            {
                // Reopens with the login and channel stored by PlayBackByTime_V40.
                res = await PlayAsync(curLoginId, curChannel, dateTimeStart, dateTimeEnd, streamType);
            }
            return res;
        }

        /// <summary>
        /// 按时间回放(停止回放)(异步)
        /// </summary>
        private async Task<HikDoResult> StopPlayAsync()
        {
            // Follows the same steps as RealPlayModule's stop: playHandle is cleared only after
            // NET_DVR_StopPlayBack succeeds, and an open port has its buffer reset. When no port
            // is open, a new delegate is built, because Dispose may have cleared it.
            return await Task.Run(() =>
            {
                if (playHandle >= 0)
                {
                    if (!CHCNetSDK.NET_DVR_StopPlayBack(playHandle))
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
                    PlayDataCallBackDelegate = new CHCNetSDK.PLAYDATACALLBACK(DataCallBack);
                }
                return new HikDoResult();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Switches the stream type while keeping the position, using the login and channel of the
        /// current session.
        /// </summary>
        public override async Task<HikDoResult> ClarityAsync(StreamType streamType)
        {
            // Read before stopping so the restart resumes where it was; the new window runs one
            // day ahead, e.g. 10:00 to 10:00 next day. Without a current time the switch fails
            // before anything is stopped, so playback goes on.
            DateTime? currentPlayTime = GetSystemTime();
            if (currentPlayTime == null)
            {
                return new HikDoResult(false, "获取当前播放时间失败");
            }
            var res = await StopPlayAsync();
            if (!res.Success)
            {//切换依赖 休眠就Disopse
                Dispose();
            }
            else
            {
                DateTime dateTimeStart = currentPlayTime.Value;
                DateTime dateTimeEnd = dateTimeStart.AddDays(1);
                res = await PlayAsync(curLoginId, curChannel, dateTimeStart, dateTimeEnd, streamType);
            }
            return res;
        }

        /// <summary>
        /// SaveData
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="dwTransType"></param>
        /// <returns></returns>
        public override async Task<HikDoResult> SaveData(string sFileName, uint dwTransType = 2)
        {
            // Saves the playback stream of the current handle to sFileName with
            // NET_DVR_PlayBackSaveData. Returns a refusal message when no decode port is open.
            if (GetPlayStatus())
            {
                return await Task.Run(() =>
                {
                    bool bRet = CHCNetSDK.NET_DVR_PlayBackSaveData(playHandle, sFileName);
                    if (bRet)
                    {
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }

            return await Task.FromResult(new HikDoResult(false, "请先预览资源"));
        }

        /// <summary>
        /// StopSaveData
        /// </summary>
        /// <returns></returns>
        public override async Task<HikDoResult> StopSaveData()
        {
            // Stops the save started by SaveData on the same handle, with the same check for an
            // open port and the same error handling.
            if (GetPlayStatus())
            {
                return await Task.Run(() =>
                {
                    bool bRet = CHCNetSDK.NET_DVR_StopPlayBackSave(playHandle);
                    if (bRet)
                    {
                        return new HikDoResult(bRet);
                    }
                    return errorService.GetError();
                }).ConfigureAwait(false);
            }
            return await Task.FromResult(new HikDoResult(false, "请先预览资源"));
        }

        /// <summary>
        /// Clears the pause flag and the data-callback delegate, then lets the base class reset the
        /// shared session state.
        /// </summary>
        public override void Dispose()
        {
            _needNormalPlay = false;
            PlayDataCallBackDelegate = null;
            base.Dispose();
        }

        #region 录像文件

        /// <summary>
        /// 按时间下载异步
        /// </summary>
        /// <param name="loginId"></param>
        /// <param name="channel"></param>
        /// <param name="filePath"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public async Task<HikDoResult> DownloadFileByTimeAsync(int loginId, uint channel, string filePath, DateTime startTime, DateTime endTime)
        {
            // Downloads the given time range of one channel to filePath: NET_DVR_GetFileByTime_V40
            // opens a download handle, and PLAYSTART starts the transfer. On success the handle is
            // returned in the result for use with GetDownloadPos and StopDownloadFileAsync; it is
            // independent of any playback on this instance.
            return await Task.Run(() =>
            {
                var hikDownloadFile = new CHCNetSDK.NET_DVR_PLAYCOND
                {
                    dwChannel = channel
                };
                hikDownloadFile.struStartTime.SetDateTime(startTime);
                hikDownloadFile.struStopTime.SetDateTime(endTime);
                var downHandler = CHCNetSDK.NET_DVR_GetFileByTime_V40(loginId, filePath, ref hikDownloadFile);
                if (downHandler < 0)
                {
                    return errorService.GetError();
                }
                uint iOutValue = 0;
                if (!CHCNetSDK.NET_DVR_PlayBackControl_V40(downHandler, CHCNetSDK.NET_DVR_PLAYSTART, System.IntPtr.Zero, 0, System.IntPtr.Zero, ref iOutValue))
                {
                    // The error is read before the handle, which the caller never gets, is stopped.
                    var error = errorService.GetError();
                    CHCNetSDK.NET_DVR_StopGetFile(downHandler);
                    return error;
                }
                // The caller owns this handle and ends the download with StopDownloadFileAsync.
                return new HikDoResult(downHandler);
            });
        }

        /// <summary>
        /// 获取下载进度(异步)
        /// </summary>
        /// <param name="downHandler"></param>
        /// <returns></returns>
        public async Task<HikDoResult> GetDownloadPosAsync(int downHandler)
        {
            return await Task.Run(() =>
            {
                var pos = CHCNetSDK.NET_DVR_GetDownloadPos(downHandler);
                // A negative position means the query failed (e.g. a closed handle) and 200 means
                // the download ended abnormally; both are errors, other values are returned as-is.
                if (pos < 0 || pos == 200)//下载异常终止
                {
                    return errorService.GetError();
                }
                return new HikDoResult(pos);
            });
        }

        /// <summary>
        /// 获取下载进度
        /// </summary>
        /// <param name="downHandler"></param>
        /// <returns></returns>
        public HikDoResult GetDownloadPos(int downHandler)
        {
            // Applies the same check as GetDownloadPosAsync, but the SDK call runs on the calling
            // thread.
            var pos = CHCNetSDK.NET_DVR_GetDownloadPos(downHandler);
            if (pos < 0 || pos == 200)//下载异常终止
            {
                return errorService.GetError();
            }
            return new HikDoResult(pos);
        }

        /// <summary>
        /// 停止当前视频文件搜索和下载
        /// </summary>
        /// <param name="downHandler"></param>
        /// <returns></returns>
        public async Task<HikDoResult> StopDownloadFileAsync(int downHandler)
        {
            // Ends the download for a handle returned by DownloadFileByTimeAsync and returns the
            // SDK error if the stop fails.
            return await Task.Run(() =>
            {
                if (!CHCNetSDK.NET_DVR_StopGetFile(downHandler))
                {
                    return errorService.GetError();
                }
                return new HikDoResult();
            });
        }

        #endregion

    }
}
