/*
 * Plays back a device's recorded video for a time range: PlayBackByTime_V40 stores the login,
 * channel and frame action, and PlayAsync opens playback by time through CHCNetSDK, registers
 * DataCallBack and sends the start command. DataCallBack opens a PlayCtrl decode port on the first
 * system header and pushes later stream data into it, then passes the callback on to the base
 * class, except for headers that arrive while a port is already open. The playback handle
 * playHandle and the decode port rendPort are shared by all methods, and -1 marks each as closed.
 * Slow, fast and normal speed act on the port and track _needNormalPlay, and ChangePlayAsync stops
 * only the download, keeps the port and restarts with the stored login and channel.
 * ClosePreviewAsync and Dispose release the handle and the port.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Sdk
{
    /// <summary>
    /// 设备回放模块
    /// </summary>
    public class RemoteBackPlayModule : PreviewModule, IRemoteBackPlayModule
    {
        /// <summary>
        /// Set by a successful slow or fast play; ChangePlayAsync reads it to restore normal speed
        /// before switching.
        /// </summary>
        private bool _needNormalPlay;

        /// <summary>
        /// Holding the delegate in a property keeps it reachable by the garbage collector while the
        /// SDK keeps the pointer passed to NET_DVR_SetPlayDataCallBack_V40; Dispose sets it to
        /// null.
        /// </summary>
        internal CHCNetSDK.PLAYDATACALLBACK PlayDataCallBackDelegate { get; set; }

        /// <summary>
        /// Assigned on the first system header just before PlayM4_SetDecCallBack, so the decode
        /// callback stays referenced for as long as the port uses it.
        /// </summary>
        internal PlayCtrl.DECCBFUN DeccbFUN { get; set; }

        /// <summary>
        /// 模块初始化
        /// </summary>
        /// <param name="errorService"></param>
        public RemoteBackPlayModule(IErrorService errorService) : base(errorService)
        {
        }

        /// <summary>
        ///创建回放参数
        /// </summary>
        /// <param name="channel">通道号</param>
        /// <param name="dateTimeStart">开始时间</param>
        /// <param name="dateTimeEnd">结束时间</param>
        /// <param name="streamType">码流类型</param>
        /// <returns></returns>
        private CHCNetSDK.NET_DVR_VOD_PARA CreateVodPara(int channel, DateTime? dateTimeStart,
            DateTime? dateTimeEnd, StreamType streamType)
        {
            // Both times must be non-null, because .Value throws on a null DateTime?. Each time is
            // copied field by field and sub-second parts are dropped, so 10:15:30.750 becomes hour
            // 10, minute 15, second 30. hWnd is zero, so no window is handed to the SDK and frames
            // reach the code only through the data callback.
            var struVodPara = new CHCNetSDK.NET_DVR_VOD_PARA
            {
                dwSize = (uint)Marshal.SizeOf(default(CHCNetSDK.NET_DVR_VOD_PARA)),
                struIDInfo = { dwChannel = (uint)channel },
                hWnd = IntPtr.Zero,
                byStreamType = (byte)streamType,
                struBeginTime = { dwYear = (uint)dateTimeStart.Value.Year, dwMonth = (uint)dateTimeStart.Value.Month, dwDay = (uint)dateTimeStart.Value.Day, dwHour = (uint)dateTimeStart.Value.Hour, dwMinute = (uint)dateTimeStart.Value.Minute, dwSecond = (uint)dateTimeStart.Value.Second },
                struEndTime = { dwYear = (uint)dateTimeEnd.Value.Year, dwMonth = (uint)dateTimeEnd.Value.Month, dwDay = (uint)dateTimeEnd.Value.Day, dwHour = (uint)dateTimeEnd.Value.Hour, dwMinute = (uint)dateTimeEnd.Value.Minute, dwSecond = (uint)dateTimeEnd.Value.Second }
            };

            return struVodPara;
        }

        /// <summary>
        /// 回放任务
        /// </summary>
        /// <param name="loginId">登录ID</param>
        /// <param name="channel">直播通道</param>
        /// <param name="dateTimeStart">开始时间</param>
        /// <param name="dateTimeEnd">结束时间</param>
        /// <param name="action">帧数据回调</param>
        /// <param name="streamType">码流类型，0-主码流，1-子码流，2-码流3，3-码流4，以此类推</param>
        /// <returns></returns>
        public async Task<HikDoResult> PlayBackByTime_V40(int loginId, int channel,
            DateTime? dateTimeStart, DateTime? dateTimeEnd,
            Action<FrameData?> action = default, StreamType streamType = StreamType.MainStream)
        {
            //回放回调声明
            PlayDataCallBackDelegate = DataCallBack;
            // Uses += on the frame action, so calling this again before Dispose adds the action a
            // second time, and a null action leaves the existing one unchanged.
            FrameDataCallBackAction += action;
            // Login and channel are kept so that ChangePlayAsync can reopen playback with only a
            // new time range.
            curLoginId = loginId;
            curChannel = channel;

            var result = await PlayAsync(loginId, channel, dateTimeStart, dateTimeEnd, streamType);

            // Dispose on failure stops any handle that was opened, frees the port and drops both
            // delegates; the caller still gets the error result.
            if (!result.Success)
            {
                //回放失败
                Dispose();
            }

            return result;
        }

        private async Task<HikDoResult> PlayAsync(int loginId, int channel, DateTime? dateTimeStart,
           DateTime? dateTimeEnd, StreamType streamType = StreamType.MainStream)
        {
            // The parameters are built before Task.Run, so a null start or end time throws on the
            // calling thread before anything is sent to the device.
            var struVodPara = CreateVodPara(channel, dateTimeStart, dateTimeEnd, streamType);
            var result = await Task.Run(() =>
            {
                // A negative handle means the SDK refused the request; playHandle keeps that
                // value, so the later >= 0 checks skip stopping it.
                playHandle = CHCNetSDK.NET_DVR_PlayBackByTime_V40(loginId, ref struVodPara);
                if (playHandle < 0)
                {
                    return _errorService.GetError();
                }

                // Only needed as the ref output argument of the control call; no output is read
                // from it.
                uint puOutBufferSize = 0;
                // Uses whatever PlayDataCallBackDelegate holds. This is DataCallBack after
                // PlayBackByTime_V40 or StopPlayAsync, and null after Dispose.
                if (!CHCNetSDK.NET_DVR_SetPlayDataCallBack_V40(playHandle, PlayDataCallBackDelegate, IntPtr.Zero))
                    return _errorService.GetError();

                // The start command is sent only after the data callback is registered, so stream
                // data arriving after the start goes through DataCallBack.
                if (!CHCNetSDK.NET_DVR_PlayBackControl_V40(playHandle, CHCNetSDK.NET_DVR_PLAYSTART, IntPtr.Zero, 0,
                        IntPtr.Zero,
                        ref puOutBufferSize)) return _errorService.GetError();

                return new HikDoResult(playHandle);
            }).ConfigureAwait(false);

            // Any failing step in the task above leads here, and Dispose stops a handle that was
            // opened even when the callback or start step failed.
            if (!result.Success)
            {
                //回放失败
                Dispose();
            }

            return result;
        }

        /// <summary>
        /// 视频数据回调
        /// </summary>
        /// <param name="lRealHandle">当前的预览句柄</param>
        /// <param name="dwDataType">数据类型</param>
        /// <param name="pBuffer">存放数据的缓冲区指针</param>
        /// <param name="dwBufSize">缓冲区大小</param>
        /// <param name="pUser">用户数据</param>
        protected override void DataCallBack(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize,
            IntPtr pUser)
        {
            // Every exception is swallowed, so none propagates out of the callback into the native
            // SDK thread.
            try
            {
                // Data types other than the two below go straight to the base class.
                switch (dwDataType)
                {
                    case CHCNetSDK.NET_DVR_SYSHEAD:
                        // 系统头数据
                        if (dwBufSize > 0)
                        {
                            // When a port is already open, for example after ChangePlayAsync, the
                            // new header is ignored and the existing decoder keeps running; this
                            // return also skips the base call below.
                            if (rendPort >= 0) return;
                            //获取播放库未使用的通道号  
                            if (PlayCtrl.PlayM4_GetPort(ref rendPort))
                            {
                                playHandle = lRealHandle;
                                // Each setup step runs only when the step before it succeeded.
                                // rendPort keeps the number from PlayM4_GetPort whatever happens
                                // later, so later headers are skipped by the check above.
                                if (PlayCtrl.PlayM4_SetStreamOpenMode(rendPort, 1))
                                {
                                    //打开码流，送入头数据  
                                    if (PlayCtrl.PlayM4_OpenStream(rendPort, pBuffer, dwBufSize, (1920 * 1080)))
                                    {
                                        if (PlayCtrl.PlayM4_SetDisplayBuf(rendPort, 2))
                                        {
                                            // 设置显示模式并开始播放
                                            if (!PlayCtrl.PlayM4_SetDecodeFrameType(rendPort, 3))
                                            {
                                                // A failure here is only written to the console, and
                                                // the decode callback and play start are skipped.
                                                Console.WriteLine("设置视频帧解码类型");
                                            }
                                            else
                                            {
                                                //丢帧
                                                PlayCtrl.PlayM4_CheckDiscontinuousFrameNum(rendPort, 1);
                                                // The delegate is stored in the property before it
                                                // is registered, so it stays alive while the port
                                                // calls it.
                                                DeccbFUN = DecCallbackFun;
                                                if (!PlayCtrl.PlayM4_SetDecCallBack(rendPort, DeccbFUN))
                                                {
                                                    Console.WriteLine("设置解码回调失败");
                                                }
                                                else
                                                {
                                                    // This break leaves the switch, just like the one
                                                    // below, so success and failure both continue to
                                                    // base.DataCallBack.
                                                    if (PlayCtrl.PlayM4_Play(rendPort, IntPtr.Zero)) break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case CHCNetSDK.NET_DVR_STREAMDATA: //码流数据
                        // Stream data is fed to whichever port rendPort names at that moment.
                        if (dwBufSize > 0)
                        {
                            // Input is retried while PlayM4_InputData returns false, sleeping 2 ms
                            // between tries. That blocks the SDK callback thread for about 999 × 2
                            // ms ≈ 2 s in the worst case, after which the block is dropped.
                            for (int i = 0; i < 999; i++)
                            {
                                if (PlayCtrl.PlayM4_InputData(rendPort, pBuffer, dwBufSize))
                                {
                                    break;
                                }
                                Thread.Sleep(2);
                            }
                        }
                        break;
                }

                // Runs after the decoder input for both handled types and for every other type. It
                // is not reached when the header case returns early.
                base.DataCallBack(lRealHandle, dwDataType, pBuffer, dwBufSize, pUser);
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        ///解码回调
        /// </summary>
        /// <param name="nPort">通道号</param>
        /// <param name="pBuf">解码后视频数据</param>
        /// <param name="nSize">数据大小</param>
        /// <param name="pFrameInfo">图像信息对应PlayM4_GetPictureSize（获取当前图像信息） </param>
        /// <param name="nReserved1">保留</param>
        /// <param name="nReserved2">保留</param>
        internal virtual void DecCallbackFun(int nPort, IntPtr pBuf, int nSize, ref PlayCtrl.FRAME_INFO pFrameInfo, int nReserved1, int nReserved2)
        {
            // The work is queued on the thread pool and not awaited, so the decode callback
            // returns at once. The time value is converted only when it is positive.
            Task.Run(() =>
            {
                var nTime = PlayCtrl.PlayM4_GetSpecialData(rendPort);
                if (nTime > 0)
                {
                    PlayCtrl.ConverUiTimeToDateTime(nTime);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 关闭预览
        /// </summary>
        /// <returns></returns>
        public override async Task<HikDoResult> ClosePreviewAsync()
        {
            // This default result is returned unless one of the release steps below fails.
            var result = new HikDoResult();

            try
            {
                // Each step runs even when an earlier one fails, so only the last error is
                // returned. Handle and port are reset afterwards, so a new playback opens its own
                // port and a second close frees nothing twice.
                if (playHandle >= 0)
                {
                    if (!CHCNetSDK.NET_DVR_StopPlayBack(playHandle))
                    {
                        result = _errorService.GetError();
                    }
                    playHandle = -1;
                }

                if (rendPort >= 0)
                {
                    if (!PlayCtrl.PlayM4_ResetBuffer(rendPort, 1))
                    {
                        result = _errorService.GetError();
                    }
                    if (!PlayCtrl.PlayM4_Stop(rendPort))
                    {
                        result = _errorService.GetError();
                    }
                    if (!PlayCtrl.PlayM4_CloseStream(rendPort))
                    {
                        result = _errorService.GetError();
                    }
                    if (!PlayCtrl.PlayM4_FreePort(rendPort))
                    {
                        result = _errorService.GetError();
                    }
                    rendPort = -1;
                }
            }
            catch (Exception)
            {
                //ignore
            }

            // Every native call above has already run synchronously on the caller's thread, unlike
            // the other methods that use Task.Run, so the awaited task is already complete.
            return await Task.FromResult(result);
        }

        /// <summary>
        /// 缓存重置
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> ResetBuffer()
        {
            // Returns true when no port is open, because there is nothing to reset. It returns
            // false only when the reset call fails.
            return await Task.Run(() =>
            {
                if (rendPort >= 0)
                {
                    if (!PlayCtrl.PlayM4_ResetBuffer(rendPort, 1))
                    {
                        return false;
                    }
                }

                return true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取系统时间
        /// </summary>
        /// <returns></returns>
        public override async Task<int> GetSystemTimeAsync()
        {
            // Reads the same value from the current port that DecCallbackFun reads, with no check
            // that a port is open.
            return await Task.Run(() =>
            {
                return PlayCtrl.PlayM4_GetSpecialData(rendPort);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 慢放
        /// </summary>
        /// <returns></returns>
        public async Task<HikDoResult> SlowPlay()
        {
            // The speed calls need an active play state from the base class; otherwise a failed
            // result is returned without touching the port.
            if (GetPlayStatus())
            {
                return await Task.Run(() =>
                {
                    var res = PlayCtrl.PlayM4_Slow(rendPort);
                    if (res)
                    {
                        // Only a successful speed change sets the flag, so ChangePlayAsync
                        // restores normal speed only after one has taken effect.
                        _needNormalPlay = true;
                        return new HikDoResult(res);
                    }
                    else
                    {
                        return _errorService.GetError();
                    }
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
                    // Works like SlowPlay, and on success sets the same flag that ChangePlayAsync
                    // checks.
                    var res = PlayCtrl.PlayM4_Fast(rendPort);
                    if (res)
                    {
                        _needNormalPlay = true;
                        return new HikDoResult(res);
                    }
                    else
                    {
                        return _errorService.GetError();
                    }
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
                    // PlayM4_Play on an already playing port is used to return to normal speed,
                    // and success clears the flag.
                    var res = PlayCtrl.PlayM4_Play(rendPort, IntPtr.Zero);
                    if (res)
                    {
                        _needNormalPlay = false;
                        return new HikDoResult(res);
                    }
                    else
                    {
                        return _errorService.GetError();
                    }
                }).ConfigureAwait(false);
            }
            return await Task.FromResult(new HikDoResult(false, "请先预览资源"));
        }

        /// <summary>
        /// 预览资源切换,不停止解码线程,停止下载线程
        /// </summary>
        /// <param name="dateTimeStart">开始时间</param>
        /// <param name="dateTimeEnd">结束时间</param>
        /// <param name="streamType">码流类型，0-主码流，1-子码流，2-码流3，3-码流4，以此类推</param>
        /// <returns></returns>
        public async Task<HikDoResult> ChangePlayAsync(DateTime? dateTimeStart, DateTime? dateTimeEnd, StreamType streamType = StreamType.MainStream)
        {
            //如果慢放或者快放，切换前先还原
            if (_needNormalPlay) await NormalPlay();

            // The switch goes on whatever NormalPlay returned; only the result of stopping decides
            // the next step.
            var doResult = await StopPlayAsync();
            // After Dispose the data callback delegate is null and the port is freed, so a new
            // playback has to start from PlayBackByTime_V40.
            if (!doResult.Success)
            {
                //异常处理 预览切换失败,主动释放资源
                Dispose();
            }
            else
            {
                // The port stays open, so the new playback's system header is skipped at the
                // rendPort check and its stream data goes into the same decoder.
                doResult = await PlayAsync(curLoginId, curChannel, dateTimeStart, dateTimeEnd, streamType);
            }

            return doResult;
        }

        /// <summary>
        /// 关闭预览
        /// </summary>
        /// <returns></returns>
        private async Task<HikDoResult> StopPlayAsync()
        {
            // If stopping the playback fails, the error is returned and playHandle keeps its
            // value.
            return await Task.Run(() =>
            {
                if (playHandle >= 0)
                {
                    //先关闭回放
                    if (!CHCNetSDK.NET_DVR_StopPlayBack(playHandle)) return _errorService.GetError();
                    playHandle = -1;
                }

                // Buffered data from the old range is dropped, but the port stays open so the
                // decoder can take the new range's stream.
                if (rendPort >= 0)
                {
                    //丢弃缓冲数据
                    PlayCtrl.PlayM4_ResetBuffer(rendPort, 1);
                }
                else
                {
                    //播放库句柄为-1，
                    //预览无数据回调可能性:设备无视频信号输入
                    PlayDataCallBackDelegate = DataCallBack;
                }

                return new HikDoResult();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // The playback and the decode port (left open, for example, by a failed switch) are
            // released before the state is cleared and the delegates are dropped.
            if (playHandle >= 0)
            {
                // Return values here are ignored, so cleanup continues even when a call fails.
                CHCNetSDK.NET_DVR_StopPlayBack(playHandle);
            }
            if (rendPort >= 0)
            {
                PlayCtrl.PlayM4_Stop(rendPort);
                PlayCtrl.PlayM4_CloseStream(rendPort);
                PlayCtrl.PlayM4_FreePort(rendPort);
            }
            // Reset after the release calls, so a later ClosePreviewAsync or Dispose does not free
            // the port again.
            rendPort = -1;
            DeccbFUN = null;
            PlayDataCallBackDelegate = null;
            // Base cleanup runs last, after the handle, port and delegates of this class are
            // released.
            base.Dispose();
        }
    }
}
