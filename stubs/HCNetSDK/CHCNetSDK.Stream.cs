// Stand-in for the Hikvision HCNetSDK native library: live view, playback by time, download by
// time, stream saving, PTZ and voice talk against the devices of the device file. Each stream runs
// on a worker thread and calls the registered callback as the SDK does: system header first, then
// stream data. Downloads and saved streams are video files (see StubVideo).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ObvoDex.HikLibrary
{
    public static partial class CHCNetSDK
    {
        internal enum SessionKind { Live, Playback, Download, Voice }

        /// <summary>
        /// One open stream (live, playback, download or voice talk) on a logged-in device.
        /// </summary>
        internal class StreamSession
        {
            public int Handle;
            public int LoginId;
            public StubDevice Device;
            public int Channel;
            public SessionKind Kind;
            public DateTime From;
            public DateTime To;
            public Delegate Callback;
            public StubVideo SaveFile;
            public volatile int Progress;
            public volatile bool Stopped;
            private Thread worker;

            public void Start(ThreadStart work)
            {
                worker = new Thread(work) { IsBackground = true, Name = $"HCNetSDK {Kind} {Handle}" };
                worker.Start();
            }

            public void Stop()
            {
                Stopped = true;
                lock (this)
                {
                    SaveFile?.Dispose();
                    SaveFile = null;
                }
                if (Kind == SessionKind.Voice)
                {
                    lock (sync)
                    {
                        Device.BusyVoiceChannels.Remove((uint)Channel);
                    }
                }
            }

            /// <summary>
            /// Hands one block to the callback (and a packet's frame to the save file, when one is
            /// open), on this worker thread. A failing callback is traced and does not end the stream.
            /// </summary>
            public void Send(uint dataType, byte[] data)
            {
                lock (this)
                {
                    if (SaveFile != null && StubStream.IsPacket(data))
                    {
                        SaveFile.Write(BitConverter.ToInt32(data, 4));
                    }
                }
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                try
                {
                    var pointer = handle.AddrOfPinnedObject();
                    switch (Callback)
                    {
                        case REALDATACALLBACK real:
                            // Every callback gets IntPtr.Zero as its user data, whereas the SDK
                            // hands back the pUser given when the stream was opened; pUser is
                            // ignored throughout.
                            real(Handle, dataType, pointer, (uint)data.Length, IntPtr.Zero);
                            break;
                        case PLAYDATACALLBACK play:
                            play(Handle, dataType, pointer, (uint)data.Length, IntPtr.Zero);
                            break;
                        case VOICEDATACALLBACKV30 voice:
                            voice(Handle, pointer, (uint)data.Length, (byte)dataType, IntPtr.Zero);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning($"HCNetSDK callback failed: {ex.Message}");
                }
                finally
                {
                    handle.Free();
                }
            }
        }

        private static readonly Dictionary<int, StreamSession> sessions = [];

        private static StreamSession Session(int handle, SessionKind? kind = null)
        {
            lock (sync)
            {
                if (sessions.TryGetValue(handle, out var session) && !session.Stopped && (kind == null || session.Kind == kind))
                {
                    return session;
                }
                lastError = NET_DVR_ORDER_ERROR;
                return null;
            }
        }

        private static StreamSession Open(int loginId, int channel, SessionKind kind)
        {
            var device = Device(loginId);
            if (device == null)
            {
                return null;
            }
            if (kind == SessionKind.Voice ? channel < 1 || channel > device.AudioChannels : !device.Channels.Contains(channel))
            {
                lastError = NET_DVR_CHANNEL_ERROR;
                return null;
            }
            lock (sync)
            {
                var session = new StreamSession { Handle = nextId++, LoginId = loginId, Device = device, Channel = channel, Kind = kind };
                sessions[session.Handle] = session;
                return session;
            }
        }

        private static bool Close(int handle, SessionKind kind)
        {
            var session = Session(handle, kind);
            if (session == null)
            {
                return false;
            }
            session.Stop();
            lock (sync)
            {
                sessions.Remove(handle);
            }
            return true;
        }

        #region live view
        /// <summary>
        /// Only lChannel of lpPreviewInfo is read. hPlayWnd, the stream type and the link mode are
        /// ignored, so nothing is drawn into a window as the SDK does when it is given one. Frames
        /// reach the caller only through fRealDataCallBack_V30.
        /// </summary>
        public static int NET_DVR_RealPlay_V40(int iUserID, ref NET_DVR_PREVIEWINFO lpPreviewInfo, REALDATACALLBACK fRealDataCallBack_V30, IntPtr pUser)
        {
            var session = Open(iUserID, lpPreviewInfo.lChannel, SessionKind.Live);
            if (session == null)
            {
                return -1;
            }
            session.Callback = fRealDataCallBack_V30;
            session.Start(() =>
            {
                var device = session.Device;
                session.Send(NET_DVR_SYSHEAD, StubStream.Header(device.Width, device.Height));
                for (var frame = 0; !session.Stopped; frame++)
                {
                    session.Send(NET_DVR_STREAMDATA, StubStream.Packet(frame, DateTime.Now + device.ClockOffset, device.Port, session.Channel));
                    Thread.Sleep(1000 / StubStream.FrameRate);
                }
            });
            return session.Handle;
        }

        public static bool NET_DVR_StopRealPlay(int iRealHandle) => Close(iRealHandle, SessionKind.Live);

        private static bool SaveData(int handle, SessionKind kind, string fileName)
        {
            var session = Session(handle, kind);
            if (session == null)
            {
                return false;
            }
            try
            {
                var file = new StubVideo(fileName, session.Device.Width, session.Device.Height);
                lock (session)
                {
                    session.SaveFile?.Dispose();
                    session.SaveFile = file;
                }
                return true;
            }
            catch (Exception)
            {
                return Fail(NET_DVR_CREATEFILE_ERROR);
            }
        }

        private static bool StopSave(int handle, SessionKind kind)
        {
            var session = Session(handle, kind);
            if (session == null)
            {
                return false;
            }
            lock (session)
            {
                session.SaveFile?.Dispose();
                session.SaveFile = null;
            }
            return true;
        }

        /// <summary>
        /// dwTransType is ignored, and the file is always a StubVideo rather than the stream the
        /// SDK would write.
        /// </summary>
        public static bool NET_DVR_SaveRealData_V30(int lRealHandle, uint dwTransType, string sFileName) => SaveData(lRealHandle, SessionKind.Live, sFileName);

        public static bool NET_DVR_StopSaveRealData(int lRealHandle) => StopSave(lRealHandle, SessionKind.Live);
        #endregion

        #region playback and download by time
        private static StreamSession OpenRecorded(int loginId, int channel, SessionKind kind, NET_DVR_TIME start, NET_DVR_TIME end)
        {
            DateTime from, to;
            try
            {
                (from, to) = (ToDateTime(start), ToDateTime(end));
            }
            catch (ArgumentOutOfRangeException)
            {
                lastError = NET_DVR_PARAMETER_ERROR;
                return null;
            }
            var session = Open(loginId, channel, kind);
            if (session == null)
            {
                return null;
            }
            var recorded = session.Device.Recorded(from, to);
            if (recorded == null)
            {
                Close(session.Handle, kind);
                lastError = NET_DVR_NOSPECFILE;
                return null;
            }
            (session.From, session.To) = recorded.Value;
            return session;
        }

        /// <summary>
        /// hWnd and byStreamType of pVodPara are ignored, so playback never renders to a window as
        /// in the SDK. Frames reach the caller only through the callback set by
        /// NET_DVR_SetPlayDataCallBack_V40, and only after PLAYSTART.
        /// </summary>
        public static int NET_DVR_PlayBackByTime_V40(int lUserID, ref NET_DVR_VOD_PARA pVodPara)
        {
            var session = OpenRecorded(lUserID, (int)pVodPara.struIDInfo.dwChannel, SessionKind.Playback, pVodPara.struBeginTime, pVodPara.struEndTime);
            return session?.Handle ?? -1;
        }

        public static int NET_DVR_GetFileByTime_V40(int lUserID, string sSavedFileName, ref NET_DVR_PLAYCOND pDownloadCond)
        {
            var session = OpenRecorded(lUserID, (int)pDownloadCond.dwChannel, SessionKind.Download, pDownloadCond.struStartTime, pDownloadCond.struStopTime);
            if (session == null)
            {
                return -1;
            }
            try
            {
                session.SaveFile = new StubVideo(sSavedFileName, session.Device.Width, session.Device.Height);
            }
            catch (Exception)
            {
                Close(session.Handle, SessionKind.Download);
                return FailId(NET_DVR_CREATEFILE_ERROR);
            }
            return session.Handle;
        }

        public static bool NET_DVR_SetPlayDataCallBack_V40(int lPlayHandle, PLAYDATACALLBACK fPlayDataCallBack_V40, IntPtr pUser)
        {
            var session = Session(lPlayHandle, SessionKind.Playback);
            if (session == null)
            {
                return false;
            }
            session.Callback = fPlayDataCallBack_V40;
            return true;
        }

        /// <summary>
        /// PLAYSTART starts a playback (recorded frames, sent ahead of real time as a device does) or
        /// a download (the footage written to the file, the position climbing to 100 once the file is
        /// complete).
        /// </summary>
        public static bool NET_DVR_PlayBackControl_V40(int lPlayHandle, uint dwControlCode, IntPtr lpInBuffer, uint dwInValue, IntPtr lpOutBuffer, ref uint lpOutValue)
        {
            var session = Session(lPlayHandle);
            if (session == null || session.Kind is not (SessionKind.Playback or SessionKind.Download))
            {
                return Fail(NET_DVR_ORDER_ERROR);
            }
            // Every control code but PLAYSTART fails with NOSUPPORT, while the SDK also handles
            // codes such as pause, resume, speed changes and position queries.
            if (dwControlCode != NET_DVR_PLAYSTART)
            {
                return Fail(NET_DVR_NOSUPPORT);
            }
            var device = session.Device;
            var frames = StubStream.Frames(session.From, session.To).ToList();
            if (session.Kind == SessionKind.Playback)
            {
                session.Start(() =>
                {
                    session.Send(NET_DVR_SYSHEAD, StubStream.Header(device.Width, device.Height));
                    for (var i = 0; i < frames.Count && !session.Stopped; i++)
                    {
                        session.Send(NET_DVR_STREAMDATA, StubStream.Packet(i, frames[i], device.Port, session.Channel));
                        Thread.Sleep(1000 / StubStream.FrameRate / 4);
                    }
                });
                return true;
            }
            session.Start(() =>
            {
                for (var step = 1; step <= 100 && !session.Stopped; step++)
                {
                    lock (session)
                    {
                        if (session.SaveFile == null)
                        {
                            return;
                        }
                        for (var i = frames.Count * (step - 1) / 100; i < frames.Count * step / 100; i++)
                        {
                            session.SaveFile.Write(i);
                        }
                        if (step == 100)
                        {
                            session.SaveFile.Dispose();
                            session.SaveFile = null;
                        }
                    }
                    session.Progress = step;
                    Thread.Sleep(20);
                }
            });
            return true;
        }

        public static bool NET_DVR_StopPlayBack(int lPlayHandle) => Close(lPlayHandle, SessionKind.Playback);

        public static bool NET_DVR_PlayBackSaveData(int lPlayHandle, string sFileName) => SaveData(lPlayHandle, SessionKind.Playback, sFileName);

        public static bool NET_DVR_StopPlayBackSave(int lPlayHandle) => StopSave(lPlayHandle, SessionKind.Playback);

        public static int NET_DVR_GetDownloadPos(int lFileHandle)
        {
            return Session(lFileHandle, SessionKind.Download)?.Progress ?? -1;
        }

        public static bool NET_DVR_StopGetFile(int lFileHandle) => Close(lFileHandle, SessionKind.Download);
        #endregion

        #region PTZ
        /// <summary>
        /// Starts (dwStop 0) or stops (dwStop 1) a PTZ motion on the camera of a live view, at a
        /// speed of 1 to 7.
        /// </summary>
        public static bool NET_DVR_PTZControlWithSpeed(int lRealHandle, uint dwPTZCommand, uint dwStop, uint dwSpeed)
        {
            var session = Session(lRealHandle, SessionKind.Live);
            if (session == null)
            {
                return false;
            }
            // Only the speed and the stop flag are checked. dwPTZCommand is never read and nothing
            // moves, unlike the SDK, which drives the camera's pan, tilt and zoom.
            if (dwSpeed < 1 || dwSpeed > 7 || dwStop > 1)
            {
                return Fail(NET_DVR_PARAMETER_ERROR);
            }
            return true;
        }
        #endregion
    }
}
