// Stand-in for the Hikvision HCNetSDK native library (HCNetSDK.dll and its C# declarations), which
// cannot be had here. Only the members that ObvoDex.HikLibrary.Sdk and ObvoDex.HikLibrary.Wpf call
// are declared. Devices come from the device file (see DeviceFile.cs); streams use the stand-in's
// own format (StubStream) that PlayCtrl decodes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ObvoDex.HikLibrary
{
    public static partial class CHCNetSDK
    {
        #region constants
        public const int NET_DVR_SYSHEAD = 1;
        public const int NET_DVR_STREAMDATA = 2;
        public const int NET_DVR_PLAYSTART = 1;
        public const int MAX_DISKNUM_V30 = 33;
        public const int MAX_CHANNUM_V40 = 512;
        public const int NET_DVR_GET_TIMECFG = 118;
        public const int NET_DVR_SET_TIMECFG = 119;
        public const int NET_DVR_GET_NETCFG_V30 = 1000;
        public const int NET_DVR_SET_NETCFG_V30 = 1001;
        public const int NET_DVR_GET_COMPRESSCFG_V30 = 1040;
        public const int NET_DVR_SET_COMPRESSCFG_V30 = 1041;
        public const int NET_DVR_GET_COMPRESSCFG_AUD = 1058;
        public const int NET_DVR_GET_IPPARACFG_V40 = 1062;
        public const int NET_DVR_GET_PICCFG_V40 = 6179;
        public const int NET_DVR_SET_PICCFG_V40 = 6180;
        private const uint NET_DVR_GET_WORK_STATUS_V40 = 6189;
        private const int MAX_AUDIO_V30 = 2;

        // Error codes as the device SDK numbers them (the libraries describe them in HikError).
        internal const uint NET_DVR_PASSWORD_ERROR = 1;
        internal const uint NET_DVR_NOINIT = 3;
        internal const uint NET_DVR_CHANNEL_ERROR = 4;
        internal const uint NET_DVR_NETWORK_FAIL_CONNECT = 7;
        internal const uint NET_DVR_ORDER_ERROR = 12;
        internal const uint NET_DVR_PARAMETER_ERROR = 17;
        internal const uint NET_DVR_NOSUPPORT = 23;
        internal const uint NET_DVR_DVRVOICEOPENED = 31;
        internal const uint NET_DVR_NOSPECFILE = 33;
        internal const uint NET_DVR_CREATEFILE_ERROR = 34;
        internal const uint NET_DVR_USERNOTEXIST = 47;
        #endregion

        #region structures and delegates
        public delegate void REALDATACALLBACK(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser);
        public delegate void PLAYDATACALLBACK(int lPlayHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser);
        public delegate void VOICEDATACALLBACKV30(int lVoiceComHandle, IntPtr pRecvDataBuffer, uint dwBufSize, byte byAudioFlag, IntPtr pUser);

        public enum NET_SDK_LOCAL_CFG_TYPE
        {
            NET_DVR_LOCAL_CFG_TYPE_GENERAL = 17
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_TIME
        {
            public uint dwYear;
            public uint dwMonth;
            public uint dwDay;
            public uint dwHour;
            public uint dwMinute;
            public uint dwSecond;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DEVICEINFO_V30
        {
            public byte byChanNum;
            public byte byIPChanNum;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PREVIEWINFO
        {
            public int lChannel;
            public uint dwStreamType;
            public uint dwLinkMode;
            public IntPtr hPlayWnd;
            public bool bBlocked;
            public byte byPreviewMode;
            public uint dwDisplayBufNum;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_STREAM_INFO
        {
            public uint dwChannel;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_VOD_PARA
        {
            public uint dwSize;
            public NET_DVR_STREAM_INFO struIDInfo;
            public NET_DVR_TIME struBeginTime;
            public NET_DVR_TIME struEndTime;
            public IntPtr hWnd;
            public byte byStreamType;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PLAYCOND
        {
            public uint dwChannel;
            public NET_DVR_TIME struStartTime;
            public NET_DVR_TIME struStopTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_LOCAL_GENERAL_CFG
        {
            public byte byNotSplitRecordFile;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_GETWORKSTATE_COND
        {
            public byte byFindHardByCond;
            public byte byFindChanByCond;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DISKNUM_V30)]
            public uint[] dwFindHardStatus;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNUM_V40)]
            public uint[] dwFindChanNo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_WORKSTATE_V40
        {
            public uint dwSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_AUDIO_V30)]
            public byte[] byAudioInChanStatus;
        }

        /// <summary>byAudioEncType: 0 G722, 1 G711 u-law, 2 G711 A-law (each device talks in the one its device file names).</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_COMPRESSION_AUDIO
        {
            public byte byAudioEncType;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_NETCFG_V30
        {
            public uint dwSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string sIpV4;
            public ushort wDVRPort;
            public ushort wHttpPortNo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_COMPRESSIONCFG_V30
        {
            public uint dwSize;
            public byte byResolution;
            public uint dwVideoBitrate;
            public uint dwVideoFrameRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_IPPARACFG_V40
        {
            public uint dwSize;
            public uint dwGroupNum;
            public uint dwAChanNum;
            public uint dwDChanNum;
            public uint dwStartDChan;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PICCFG_V40
        {
            public uint dwSize;
            public uint dwShowChanName;
        }
        #endregion

        #region state
        private static readonly object sync = new object();
        private static uint lastError;
        private static bool inited;
        private static List<StubDevice> devices = [];
        private static readonly Dictionary<int, StubDevice> logins = [];
        private static int nextId;
        private static NET_DVR_LOCAL_GENERAL_CFG localGeneralCfg;

        private static bool Fail(uint error)
        {
            lastError = error;
            return false;
        }

        private static int FailId(uint error)
        {
            lastError = error;
            return -1;
        }

        /// <summary>
        /// The logged-in device for a login id, or null with USERNOTEXIST (NOINIT before init).
        /// </summary>
        private static StubDevice Device(int loginId)
        {
            lock (sync)
            {
                if (!inited)
                {
                    lastError = NET_DVR_NOINIT;
                    return null;
                }
                if (logins.TryGetValue(loginId, out var device))
                {
                    return device;
                }
                lastError = NET_DVR_USERNOTEXIST;
                return null;
            }
        }

        /// <summary>
        /// The device when it has the channel, else null with CHANNEL_ERROR (null stays null).
        /// </summary>
        private static StubDevice WithChannel(StubDevice device, int channel)
        {
            if (device == null || device.Channels.Contains(channel))
            {
                return device;
            }
            lastError = NET_DVR_CHANNEL_ERROR;
            return null;
        }

        private static DateTime ToDateTime(NET_DVR_TIME t)
        {
            return new DateTime((int)t.dwYear, (int)t.dwMonth, (int)t.dwDay, (int)t.dwHour, (int)t.dwMinute, (int)t.dwSecond);
        }
        #endregion

        #region init and login
        public static bool NET_DVR_Init()
        {
            lock (sync)
            {
                devices = StubDevice.Load();
                inited = true;
                lastError = 0;
                return true;
            }
        }

        public static bool NET_DVR_Cleanup()
        {
            lock (sync)
            {
                foreach (var session in sessions.Values.ToList())
                {
                    session.Stop();
                }
                sessions.Clear();
                logins.Clear();
                inited = false;
                return true;
            }
        }

        /// <summary>
        /// A fixed number is returned whatever is loaded, while the SDK reports the build of its
        /// own library.
        /// </summary>
        public static uint NET_DVR_GetSDKBuildVersion() => 0x06010900;

        public static uint NET_DVR_GetLastError() => lastError;

        /// <summary>
        /// The wait time and the try count are ignored, while the SDK uses them as the connect
        /// timeout and the number of attempts.
        /// </summary>
        public static bool NET_DVR_SetConnectTime(uint dwWaitTime, uint dwTryTimes) => inited || Fail(NET_DVR_NOINIT);

        /// <summary>
        /// The interval and the enable flag are ignored, while the SDK uses them to set up
        /// automatic reconnection.
        /// </summary>
        public static bool NET_DVR_SetReconnect(uint dwInterval, uint bEnableRecon) => inited || Fail(NET_DVR_NOINIT);

        public static int NET_DVR_Login_V30(string sDVRIP, int wDVRPort, string sUserName, string sPassword, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo)
        {
            lock (sync)
            {
                if (!inited)
                {
                    return FailId(NET_DVR_NOINIT);
                }
                var device = devices.FirstOrDefault(d => d.Address == sDVRIP && d.Port == wDVRPort);
                if (device == null)
                {
                    return FailId(NET_DVR_NETWORK_FAIL_CONNECT);
                }
                if (device.User != sUserName || device.Password != sPassword)
                {
                    return FailId(NET_DVR_PASSWORD_ERROR);
                }
                lpDeviceInfo.byChanNum = (byte)device.Channels.Count(c => c < 33);
                lpDeviceInfo.byIPChanNum = (byte)device.Channels.Count(c => c >= 33);
                var id = nextId++;
                logins[id] = device;
                return id;
            }
        }

        public static bool NET_DVR_Logout(int lUserID)
        {
            lock (sync)
            {
                if (Device(lUserID) == null)
                {
                    return false;
                }
                foreach (var session in sessions.Values.Where(s => s.LoginId == lUserID).ToList())
                {
                    session.Stop();
                    sessions.Remove(session.Handle);
                }
                logins.Remove(lUserID);
                return true;
            }
        }
        #endregion

        #region configuration
        /// <summary>
        /// enumType is ignored, and the struct is only kept to be read back by
        /// NET_DVR_GetSDKLocalCfg. Nothing else here consults it, whereas the SDK applies its local
        /// settings to its own behaviour.
        /// </summary>
        public static bool NET_DVR_SetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE enumType, ref NET_DVR_LOCAL_GENERAL_CFG lpInBuff)
        {
            localGeneralCfg = lpInBuff;
            return true;
        }

        public static bool NET_DVR_GetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE enumType, ref NET_DVR_LOCAL_GENERAL_CFG lpOutBuff)
        {
            lpOutBuff = localGeneralCfg;
            return true;
        }

        /// <summary>
        /// The config key of a GET or SET command: SET commands are stored under their GET twin.
        /// </summary>
        private static uint? ConfigKey(uint command)
        {
            return command switch
            {
                NET_DVR_GET_TIMECFG or NET_DVR_SET_TIMECFG => NET_DVR_GET_TIMECFG,
                NET_DVR_GET_NETCFG_V30 or NET_DVR_SET_NETCFG_V30 => NET_DVR_GET_NETCFG_V30,
                NET_DVR_GET_COMPRESSCFG_V30 or NET_DVR_SET_COMPRESSCFG_V30 => NET_DVR_GET_COMPRESSCFG_V30,
                NET_DVR_GET_PICCFG_V40 or NET_DVR_SET_PICCFG_V40 => NET_DVR_GET_PICCFG_V40,
                NET_DVR_GET_COMPRESSCFG_AUD => NET_DVR_GET_COMPRESSCFG_AUD,
                NET_DVR_GET_IPPARACFG_V40 => NET_DVR_GET_IPPARACFG_V40,
                _ => null
            };
        }

        /// <summary>
        /// The channel a config is kept under: compression and picture configs belong to a channel
        /// of the device (else null, with CHANNEL_ERROR); the other commands are device-wide and
        /// ignore the channel they are given.
        /// </summary>
        private static int? ConfigChannel(StubDevice device, uint key, int channel)
        {
            if (key is not (NET_DVR_GET_COMPRESSCFG_V30 or NET_DVR_GET_PICCFG_V40))
            {
                return 0;
            }
            return WithChannel(device, channel) == null ? null : channel;
        }

        private static void Write<T>(T value, IntPtr buffer, uint size, ref uint returned) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf<T>()];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            returned = Math.Min(size, (uint)bytes.Length);
            Marshal.Copy(bytes, 0, buffer, (int)returned);
        }

        public static bool NET_DVR_GetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpOutBuffer, uint dwOutBufferSize, ref uint lpBytesReturned)
        {
            var device = Device(lUserID);
            if (device == null)
            {
                return false;
            }
            var key = ConfigKey(dwCommand);
            if (key == null)
            {
                return Fail(NET_DVR_NOSUPPORT);
            }
            var channel = ConfigChannel(device, key.Value, lChannel);
            if (channel == null)
            {
                return false;
            }
            switch (key.Value)
            {
                case NET_DVR_GET_TIMECFG:
                    var now = DateTime.Now + device.ClockOffset;
                    Write(new NET_DVR_TIME { dwYear = (uint)now.Year, dwMonth = (uint)now.Month, dwDay = (uint)now.Day, dwHour = (uint)now.Hour, dwMinute = (uint)now.Minute, dwSecond = (uint)now.Second }, lpOutBuffer, dwOutBufferSize, ref lpBytesReturned);
                    return true;
                case NET_DVR_GET_IPPARACFG_V40:
                    Write(new NET_DVR_IPPARACFG_V40
                    {
                        dwSize = (uint)Marshal.SizeOf<NET_DVR_IPPARACFG_V40>(),
                        dwGroupNum = 1,
                        dwAChanNum = (uint)device.Channels.Count(c => c < 33),
                        dwDChanNum = (uint)device.Channels.Count(c => c >= 33),
                        dwStartDChan = 33
                    }, lpOutBuffer, dwOutBufferSize, ref lpBytesReturned);
                    return true;
                case NET_DVR_GET_COMPRESSCFG_AUD:
                    Write(new NET_DVR_COMPRESSION_AUDIO { byAudioEncType = (byte)device.VoiceEncoding }, lpOutBuffer, dwOutBufferSize, ref lpBytesReturned);
                    return true;
            }
            lock (sync)
            {
                if (!device.Configs.TryGetValue((key.Value, channel.Value), out var data))
                {
                    // Until set, the network config is the device's own address and port.
                    if (key == NET_DVR_GET_NETCFG_V30)
                    {
                        Write(new NET_DVR_NETCFG_V30 { dwSize = (uint)Marshal.SizeOf<NET_DVR_NETCFG_V30>(), sIpV4 = device.Address, wDVRPort = (ushort)device.Port }, lpOutBuffer, dwOutBufferSize, ref lpBytesReturned);
                        return true;
                    }
                    // A config never set reads back as a zero-filled buffer of the caller's size,
                    // with dwSize zero too, where a device returns its actual settings.
                    data = new byte[dwOutBufferSize];
                }
                lpBytesReturned = Math.Min(dwOutBufferSize, (uint)data.Length);
                Marshal.Copy(data, 0, lpOutBuffer, (int)lpBytesReturned);
                return true;
            }
        }

        public static bool NET_DVR_SetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpInBuffer, uint dwInBufferSize)
        {
            var device = Device(lUserID);
            if (device == null)
            {
                return false;
            }
            var key = ConfigKey(dwCommand);
            if (key == null || key == dwCommand)
            {
                return Fail(NET_DVR_NOSUPPORT);
            }
            var channel = ConfigChannel(device, key.Value, lChannel);
            if (channel == null)
            {
                return false;
            }
            // Apart from the time, the stored bytes are only replayed by NET_DVR_GetDVRConfig. For
            // example, a new network config does not change the address or port that
            // NET_DVR_Login_V30 matches, unlike a real device, which applies it.
            var data = new byte[dwInBufferSize];
            Marshal.Copy(lpInBuffer, data, 0, data.Length);
            lock (sync)
            {
                if (key == NET_DVR_GET_TIMECFG)
                {
                    device.ClockOffset = ToDateTime(MemoryMarshal.Read<NET_DVR_TIME>(data)) - DateTime.Now;
                }
                else
                {
                    device.Configs[(key.Value, channel.Value)] = data;
                }
            }
            return true;
        }

        public static bool NET_DVR_GetDeviceConfig(int lUserID, uint dwCommand, uint dwCount, IntPtr lpInBuffer, uint dwInBufferSize, IntPtr lpStatusList, IntPtr lpOutBuffer, uint dwOutBufferSize)
        {
            var device = Device(lUserID);
            if (device == null)
            {
                return false;
            }
            if (dwCommand != NET_DVR_GET_WORK_STATUS_V40)
            {
                return Fail(NET_DVR_NOSUPPORT);
            }
            // dwCount and lpInBuffer are ignored, and only the audio-in status is filled in, while
            // the SDK's work state also reports disk and channel states.
            var state = new NET_DVR_WORKSTATE_V40 { dwSize = (uint)Marshal.SizeOf<NET_DVR_WORKSTATE_V40>(), byAudioInChanStatus = new byte[MAX_AUDIO_V30] };
            lock (sync)
            {
                foreach (var channel in device.BusyVoiceChannels.Where(c => c >= 1 && c <= MAX_AUDIO_V30))
                {
                    state.byAudioInChanStatus[channel - 1] = 1;
                }
            }
            uint returned = 0;
            Write(state, lpOutBuffer, dwOutBufferSize, ref returned);
            if (lpStatusList != IntPtr.Zero)
            {
                // Only the first status entry is written, as 0, whatever dwCount says.
                Marshal.WriteInt32(lpStatusList, 0);
            }
            return true;
        }

        private static uint[] Effect(StubDevice device, int handleOrChannel, uint kind)
        {
            lock (sync)
            {
                if (!device.VideoEffects.TryGetValue((handleOrChannel, kind), out var values))
                {
                    device.VideoEffects[(handleOrChannel, kind)] = values = [6, 6, 6, 6];
                }
                return values;
            }
        }

        private static bool GetEffect(StubDevice device, int key, uint kind, ref uint bright, ref uint contrast, ref uint saturation, ref uint hue)
        {
            if (device == null)
            {
                return false;
            }
            var values = Effect(device, key, kind);
            (bright, contrast, saturation, hue) = (values[0], values[1], values[2], values[3]);
            return true;
        }

        private static bool SetEffect(StubDevice device, int key, uint kind, uint bright, uint contrast, uint saturation, uint hue)
        {
            if (device == null)
            {
                return false;
            }
            if (new[] { bright, contrast, saturation, hue }.Any(v => v > 10))
            {
                return Fail(NET_DVR_PARAMETER_ERROR);
            }
            var values = Effect(device, key, kind);
            (values[0], values[1], values[2], values[3]) = (bright, contrast, saturation, hue);
            return true;
        }

        /// <summary>
        /// Effects are only stored per handle and never change the frames sent, whereas the SDK
        /// applies them to its client-side display.
        /// </summary>
        public static bool NET_DVR_ClientGetVideoEffect(int lRealHandle, ref uint pBrightValue, ref uint pContrastValue, ref uint pSaturationValue, ref uint pHueValue)
        {
            return GetEffect(Session(lRealHandle)?.Device, lRealHandle, 0, ref pBrightValue, ref pContrastValue, ref pSaturationValue, ref pHueValue);
        }

        public static bool NET_DVR_ClientSetVideoEffect(int lRealHandle, uint dwBrightValue, uint dwContrastValue, uint dwSaturationValue, uint dwHueValue)
        {
            return SetEffect(Session(lRealHandle)?.Device, lRealHandle, 0, dwBrightValue, dwContrastValue, dwSaturationValue, dwHueValue);
        }

        public static bool NET_DVR_GetVideoEffect(int lUserID, int lChannel, ref uint pBrightValue, ref uint pContrastValue, ref uint pSaturationValue, ref uint pHueValue)
        {
            return GetEffect(WithChannel(Device(lUserID), lChannel), lChannel, 1, ref pBrightValue, ref pContrastValue, ref pSaturationValue, ref pHueValue);
        }

        /// <summary>
        /// Values are only stored per channel, and frames from StubStream do not change with them,
        /// where a device would adjust its image.
        /// </summary>
        public static bool NET_DVR_SetVideoEffect(int lUserID, int lChannel, uint dwBrightValue, uint dwContrastValue, uint dwSaturationValue, uint dwHueValue)
        {
            return SetEffect(WithChannel(Device(lUserID), lChannel), lChannel, 1, dwBrightValue, dwContrastValue, dwSaturationValue, dwHueValue);
        }
        #endregion
    }
}
