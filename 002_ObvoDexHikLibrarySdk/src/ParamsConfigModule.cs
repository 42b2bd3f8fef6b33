/*
 * Reads and writes device and client settings through the native SDK, and each method returns a
 * HikDoResult. Get methods allocate an unmanaged buffer the size of the settings struct, copy a
 * blank or caller-supplied struct into it, let the SDK fill it, then marshal it back into a ref
 * argument or into Data. Set methods marshal the caller's struct into a buffer, pass it to the
 * SDK, and free the buffer before checking the result. Every buffer is released in a finally
 * block, and every failure is reported through the injected error service. Some methods wrap the
 * blocking call in Task.Run; the rest block the caller's thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static ObvoDex.HikLibrary.CHCNetSDK;

namespace ObvoDex.HikLibrary.Sdk
{
    public class ParamsConfigModule : IParamsConfigModule
    {
        /// <summary>
        /// Builds the failed result whenever an SDK call returns false; the class keeps no other
        /// state between calls.
        /// </summary>
        private readonly IErrorService errorService;

        public ParamsConfigModule(IErrorService errorService)
        {
            this.errorService = errorService;
        }
        /// <summary>
        /// 获取播放视频参数
        /// </summary>
        public HikDoResult ClientGetVideoEffect(int realHandle, ref uint bright, ref uint contrast, ref uint saturation, ref uint hueValue)
        {
            // The SDK fills the four ref values for the given real-play handle; callers should use
            // them only when Success is true.
            if (NET_DVR_ClientGetVideoEffect(realHandle, ref bright, ref contrast, ref saturation, ref hueValue))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }
        /// <summary>
        /// 设置播放视频参数
        /// </summary>
        public HikDoResult ClientSetVideoEffect(int realHandle, uint bright, uint contrast, uint saturation, uint hueValue)
        {
            // Applies the four picture values to the stream behind realHandle; no range is checked
            // here, so the SDK decides what it accepts.
            if (NET_DVR_ClientSetVideoEffect(realHandle, bright, contrast, saturation, hueValue))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }
        /// <summary>
        /// 获取压缩音频参数
        /// </summary>
        public HikDoResult GetDVRConfig(int loginHand, ref NET_DVR_COMPRESSION_AUDIO compression)
        {
            uint bytesReturned = 0;
            // The buffer is sized from the struct itself, so it matches what PtrToStructure reads
            // back below.
            int dwCompressionSize = Marshal.SizeOf(compression);
            IntPtr ptrCompression = Marshal.AllocHGlobal(dwCompressionSize);
            try
            {
                // The caller's struct is copied in first, so the buffer starts with its current
                // contents.
                Marshal.StructureToPtr(compression, ptrCompression, true);
                // The ref argument is overwritten with the SDK's data only on success; on failure
                // it keeps the caller's value. bytesReturned is filled by the SDK but not read
                // here.
                if (NET_DVR_GetDVRConfig(loginHand, NET_DVR_GET_COMPRESSCFG_AUD, 0xFF, ptrCompression, (uint)dwCompressionSize, ref bytesReturned))
                {
                    compression = (NET_DVR_COMPRESSION_AUDIO)Marshal.PtrToStructure(ptrCompression, typeof(NET_DVR_COMPRESSION_AUDIO));
                    return new HikDoResult();
                }
                return errorService.GetError();
            }
            finally
            {
                // This runs on both return paths and also when marshalling throws, so the buffer
                // is never kept past the call.
                Marshal.FreeHGlobal(ptrCompression);
            }
        }
        /// <summary>
        /// 获取视频参数
        /// </summary>
        public HikDoResult GetVideoEffect(int realHandle, int channel, ref uint bright, ref uint contrast, ref uint saturation, ref uint hueValue)
        {
            // Works like ClientGetVideoEffect but is addressed by a handle plus a channel number;
            // the values are meaningful only when Success is true.
            if (NET_DVR_GetVideoEffect(realHandle, channel, ref bright, ref contrast, ref saturation, ref hueValue))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }
        /// <summary>
        /// 设置视频参数(亮度、对比度等)
        /// </summary>
        public HikDoResult SetVideoEffect(int realHandle, int channel, uint bright, uint contrast, uint saturation, uint hueValue)
        {
            // Sends the four values for the given channel; they are not validated here.
            if (NET_DVR_SetVideoEffect(realHandle, channel, bright, contrast, saturation, hueValue))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }
        /// <summary>
        /// 设置PC机的SDK本地配置
        /// </summary>
        public HikDoResult SetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE eT_SDK_LOCAL_CFG_TYPE, ref NET_DVR_LOCAL_GENERAL_CFG nET_DVR_LOCAL_GENERAL)
        {
            // The config type selects which local setting applies; the struct goes by ref straight
            // to the native call, with no separate unmanaged buffer.
            if (NET_DVR_SetSDKLocalCfg(eT_SDK_LOCAL_CFG_TYPE, ref nET_DVR_LOCAL_GENERAL))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }
        /// <summary>
        /// 获取PC机的SDK本地配置
        /// </summary>
        public HikDoResult GetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE eT_SDK_LOCAL_CFG_TYPE, ref NET_DVR_LOCAL_GENERAL_CFG nET_DVR_LOCAL_GENERAL)
        {
            // The SDK writes the current local setting straight into the ref struct.
            if (NET_DVR_GetSDKLocalCfg(eT_SDK_LOCAL_CFG_TYPE, ref nET_DVR_LOCAL_GENERAL))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }
        /// <summary>
        /// 获取设备的当前工作状态
        /// </summary>
        public HikDoResult GetDeviceWorkState(int userId)
        {
            // Both find flags are 0, so no disk or channel filter is requested; the arrays are
            // still allocated at the SDK's MAX_DISKNUM_V30 and MAX_CHANNUM_V40 sizes before the
            // struct is marshalled.
            NET_DVR_GETWORKSTATE_COND struGetWorkStateCond = new NET_DVR_GETWORKSTATE_COND();
            struGetWorkStateCond.byFindHardByCond = 0;
            struGetWorkStateCond.dwFindHardStatus = new uint[CHCNetSDK.MAX_DISKNUM_V30];
            struGetWorkStateCond.byFindChanByCond = 0;
            struGetWorkStateCond.dwFindChanNo = new uint[CHCNetSDK.MAX_CHANNUM_V40];

            // Three unmanaged buffers are used: condition, output and status list. The outer
            // finally frees the condition and the inner one frees the other two, so each buffer is
            // released even if a later allocation or marshalling step throws.
            int dwCondSize = Marshal.SizeOf(struGetWorkStateCond);
            IntPtr ptrCond = Marshal.AllocHGlobal(dwCondSize);
            try
            {
                Marshal.StructureToPtr(struGetWorkStateCond, ptrCond, true);
                NET_DVR_WORKSTATE_V40 lpDeviceWorkStateV40 = new NET_DVR_WORKSTATE_V40();
                int dwOutBuffSize = Marshal.SizeOf(lpDeviceWorkStateV40);
                IntPtr ptrOutBuff = Marshal.AllocHGlobal(dwOutBuffSize);
                IntPtr ptrStatusList = IntPtr.Zero;
                try
                {
                    Marshal.StructureToPtr(lpDeviceWorkStateV40, ptrOutBuff, true);
                    // The status list is unmanaged memory, so the GC cannot move or collect it while
                    // native code writes into it.
                    ptrStatusList = Marshal.AllocHGlobal(4);
                    // The command number is passed as a literal with one condition. On success the
                    // output buffer is marshalled back and the whole work-state struct is returned
                    // as Data; the status list is not read.
                    if (NET_DVR_GetDeviceConfig(userId, 6189, 0, ptrCond, (UInt32)dwCondSize, ptrStatusList, ptrOutBuff, (uint)dwOutBuffSize))
                    {
                        lpDeviceWorkStateV40 = (NET_DVR_WORKSTATE_V40)Marshal.PtrToStructure(ptrOutBuff, typeof(NET_DVR_WORKSTATE_V40));
                        return new HikDoResult(lpDeviceWorkStateV40);
                    }
                    return errorService.GetError();
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrOutBuff);
                    // ptrStatusList starts as IntPtr.Zero, and FreeHGlobal does nothing for zero,
                    // so this line still works if that allocation never ran.
                    Marshal.FreeHGlobal(ptrStatusList);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptrCond);
            }
        }
        /// <summary>
        /// 获取设备网络参数配置信息
        /// </summary>
        public async Task<HikDoResult> GetDeviceNetParams(int userId)
        {
          // The blocking config read runs on a pool thread; ConfigureAwait(false) lets the await
          // resume on any thread, because nothing after it needs the caller's context.
          return await Task.Run(() =>
            {
                // Starting at IntPtr.Zero lets the finally free the buffer without error even when
                // SizeOf or AllocHGlobal throws first.
                IntPtr ptrNet = IntPtr.Zero;
                try
                {
                    CHCNetSDK.NET_DVR_NETCFG_V30 struNetCfg = new NET_DVR_NETCFG_V30();
                    Int32 nSize = Marshal.SizeOf(struNetCfg);
                    ptrNet = Marshal.AllocHGlobal(nSize);
                    Marshal.StructureToPtr(struNetCfg, ptrNet, true);
                    uint dwReturned = 0;
                    // The network configuration comes back in Data as NET_DVR_NETCFG_V30, the same
                    // type SetDeviceNetParams takes.
                    if (NET_DVR_GetDVRConfig(userId, NET_DVR_GET_NETCFG_V30, 0xFF, ptrNet, (UInt32)nSize, ref dwReturned))
                    {
                        struNetCfg = (NET_DVR_NETCFG_V30)Marshal.PtrToStructure(ptrNet, typeof(NET_DVR_NETCFG_V30));
                        return new HikDoResult(struNetCfg);
                    }
                    return errorService.GetError();
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrNet);
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// 设置设备网络参数配置信息
        /// </summary>
        public async Task<HikDoResult> SetDeviceNetParams(int userId, NET_DVR_NETCFG_V30 m_struNetCfg)
        {
          // Writes the network configuration; ptrNet is freed in finally, so an exception in
          // StructureToPtr does not leak it.
          return await Task.Run(() =>
            {
                int nSize;
                nSize = Marshal.SizeOf(m_struNetCfg);
                IntPtr ptrNet = Marshal.AllocHGlobal(nSize);
                bool result;
                try
                {
                    Marshal.StructureToPtr(m_struNetCfg, ptrNet, false);
                    // The result is only stored here and is checked after the finally has freed
                    // the buffer, so the error service runs with no unmanaged memory outstanding.
                    result = NET_DVR_SetDVRConfig(userId, NET_DVR_SET_NETCFG_V30, -1, ptrNet, (uint)nSize);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrNet);
                }
                if (result)
                {
                    return new HikDoResult();
                }
                return errorService.GetError();
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// 获取视频压缩参数
        /// </summary>
        public async Task<HikDoResult> GetCompressCfg_V30(int userId, int channel)
        {
          return await Task.Run(() =>
            {
                IntPtr ptrNet = IntPtr.Zero;
                try
                {
                    CHCNetSDK.NET_DVR_COMPRESSIONCFG_V30 struCfg = new NET_DVR_COMPRESSIONCFG_V30();
                    Int32 nSize = Marshal.SizeOf(struCfg);
                    ptrNet = Marshal.AllocHGlobal(nSize);
                    Marshal.StructureToPtr(struCfg, ptrNet, true);
                    uint dwReturned = 0;
                    // Reads compression settings for one channel; the channel number goes to the
                    // SDK unchanged.
                    if (NET_DVR_GetDVRConfig(userId, CHCNetSDK.NET_DVR_GET_COMPRESSCFG_V30, channel, ptrNet, (UInt32)nSize, ref dwReturned))
                    {
                        struCfg = (NET_DVR_COMPRESSIONCFG_V30)Marshal.PtrToStructure(ptrNet, typeof(NET_DVR_COMPRESSIONCFG_V30));
                        return new HikDoResult(struCfg);
                    }
                    return errorService.GetError();
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrNet);
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// 设置视频压缩参数
        /// </summary>
        public async Task<HikDoResult> SetCompressCfg_V30(int userId, int channel, NET_DVR_COMPRESSIONCFG_V30 compresscfg_V30)
        {
          return  await Task.Run(() =>
            {
                int nSize;
                nSize = Marshal.SizeOf(compresscfg_V30);
                IntPtr ptrNet = Marshal.AllocHGlobal(nSize);
                bool result;
                try
                {
                    Marshal.StructureToPtr(compresscfg_V30, ptrNet, false);
                    // Writes the caller's compression struct for one channel; as in the other
                    // setters, the buffer is freed before the result is examined.
                    result = NET_DVR_SetDVRConfig(userId, CHCNetSDK.NET_DVR_SET_COMPRESSCFG_V30, channel, ptrNet, (UInt32)nSize);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrNet);
                }
                if (result)
                {
                    return new HikDoResult();
                }
                return errorService.GetError();
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// 获取设备上IPC的前端参数(包含模拟通道和IP接入通道)
        /// </summary>
        public HikDoResult GetIPParaCfg_V30(int userId)
        {
            IntPtr ptrNet = IntPtr.Zero;
            try
            {
                // Reads a NET_DVR_IPPARACFG_V40 even though the method name says V30, and runs on
                // the caller's thread.
                CHCNetSDK.NET_DVR_IPPARACFG_V40 struIpCfgV40 = new NET_DVR_IPPARACFG_V40();
                uint dwSize = (uint)Marshal.SizeOf(struIpCfgV40);
                ptrNet = Marshal.AllocHGlobal((Int32)dwSize);
                Marshal.StructureToPtr(struIpCfgV40, ptrNet, false);
                uint dwReturned = 0;
                int iGroupNo = 0;//该Demo仅获取第一组64个通道，如果设备IP通道大于64路，需要按组号0~i多次调用NET_DVR_GET_IPPARACFG_V40获取
                if (NET_DVR_GetDVRConfig(userId, CHCNetSDK.NET_DVR_GET_IPPARACFG_V40, iGroupNo, ptrNet, dwSize, ref dwReturned))
                {
                    // The struct is marshalled from the buffer into Data before the finally frees
                    // it.
                    return new HikDoResult(((NET_DVR_IPPARACFG_V40)Marshal.PtrToStructure(ptrNet, typeof(NET_DVR_IPPARACFG_V40))));
                }
                return errorService.GetError();
            }
            finally
            {
                Marshal.FreeHGlobal(ptrNet);
            }
        }
       
        /// <summary>
        /// 获取图像参数调度方案
        /// </summary>
        public async Task<HikDoResult> GetPicCfg_V30(int userId, int channel)
        {
          return  await Task.Run(() =>
            {
                IntPtr ptrNet = IntPtr.Zero;
                try
                {
                    CHCNetSDK.NET_DVR_PICCFG_V40 struCfg = new NET_DVR_PICCFG_V40();
                    Int32 nSize = Marshal.SizeOf(struCfg);
                    ptrNet = Marshal.AllocHGlobal(nSize);
                    Marshal.StructureToPtr(struCfg, ptrNet, false);
                    uint dwReturned = 0;
                    // Reads picture settings as NET_DVR_PICCFG_V40 for the given channel, despite
                    // the V30 in the method name.
                    if (NET_DVR_GetDVRConfig(userId, CHCNetSDK.NET_DVR_GET_PICCFG_V40, channel, ptrNet, (UInt32)nSize, ref dwReturned))
                    {
                        return new HikDoResult(((CHCNetSDK.NET_DVR_PICCFG_V40)Marshal.PtrToStructure(ptrNet, typeof(CHCNetSDK.NET_DVR_PICCFG_V40))));
                    }

                    return errorService.GetError();
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrNet);
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// 设置图像参数调度方案
        /// </summary>
        public async Task<HikDoResult> SetPicCfg_V30(int userId, int channel, NET_DVR_PICCFG_V40 m_struPicCfgV40)
        {
          return  await Task.Run(() =>
            {
                int nSize = Marshal.SizeOf(m_struPicCfgV40);
                IntPtr ptrNet = Marshal.AllocHGlobal(nSize);
                bool result;
                try
                {
                    Marshal.StructureToPtr(m_struPicCfgV40, ptrNet, false);
                    // Writes a NET_DVR_PICCFG_V40 for one channel, the same struct type
                    // GetPicCfg_V30 returns, so a read value can be edited and written back.
                    result = NET_DVR_SetDVRConfig(userId, CHCNetSDK.NET_DVR_SET_PICCFG_V40, channel, ptrNet, (UInt32)nSize);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrNet);
                }
                if (result)
                {
                    return new HikDoResult();
                }
                return errorService.GetError();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取设备时间(年月日时分秒)-获取DVR当前时间
        /// </summary>
        public async Task<HikDoResult> GetTimeCfg(int userId)
        {
          return  await Task.Run(() =>
            {
                IntPtr ptrNet = IntPtr.Zero;
                try
                {
                    CHCNetSDK.NET_DVR_TIME struCfg = new CHCNetSDK.NET_DVR_TIME();
                    Int32 nSize = Marshal.SizeOf(struCfg);
                    ptrNet = Marshal.AllocHGlobal(nSize);
                    Marshal.StructureToPtr(struCfg, ptrNet, false);
                    uint dwReturned = 0;
                    // The device clock is read with -1 as the channel argument and returned in
                    // Data as NET_DVR_TIME.
                    if (NET_DVR_GetDVRConfig(userId, CHCNetSDK.NET_DVR_GET_TIMECFG, -1, ptrNet, (UInt32)nSize, ref dwReturned))
                    {
                        return new HikDoResult((CHCNetSDK.NET_DVR_TIME)Marshal.PtrToStructure(ptrNet, typeof(CHCNetSDK.NET_DVR_TIME)));
                    }
                    return errorService.GetError();
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrNet);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 设置设备时间(年月日时分秒)
        /// </summary>
        public async Task<HikDoResult> SetTimeCfg(int userId, NET_DVR_TIME netDvrTime)
        {
          return  await Task.Run(() =>
            {
                int nSize;
                nSize = Marshal.SizeOf(netDvrTime);
                IntPtr ptrNet = Marshal.AllocHGlobal(nSize);
                bool result;
                try
                {
                    Marshal.StructureToPtr(netDvrTime, ptrNet, false);
                    // Sets the device clock from the given NET_DVR_TIME, passing the same -1
                    // channel argument as GetTimeCfg.
                    result = NET_DVR_SetDVRConfig(userId, CHCNetSDK.NET_DVR_SET_TIMECFG, -1, ptrNet, (UInt32)nSize);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrNet);
                }
                if (result)
                {
                    return new HikDoResult();
                }
                return errorService.GetError();
            }).ConfigureAwait(false);
        }
    }
}
