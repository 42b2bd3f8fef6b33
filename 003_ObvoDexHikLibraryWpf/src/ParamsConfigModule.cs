/*
 * Thin wrappers over native SDK configuration and video-effect calls. Each returns an empty
 * success result, or the SDK's last error through the error service. The simple wrappers pass ref
 * arguments straight through for the native library to fill. GetDVRConfig and GetDeviceWorkState
 * copy structs into unmanaged buffers, call the SDK and read the result back. Each buffer is freed
 * in a finally block on every path.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvoDex.HikLibrary.Wpf
{
    using static CHCNetSDK;

    public class ParamsConfigModule : IParamsConfigModule
    {
        /// <summary>
        /// Used only to turn native failures into results.
        /// </summary>
        private IErrorService errorService;

        public ParamsConfigModule(IErrorService errorService)
        {
            this.errorService = errorService;
        }

        public HikDoResult ClientGetVideoEffect(int realHandle, ref uint bright, ref uint contrast, ref uint saturation, ref uint hueValue)
        {
            // The native call fills the four ref values; on failure they keep whatever the caller
            // passed in.
            if (CHCNetSDK.NET_DVR_ClientGetVideoEffect(realHandle, ref bright, ref contrast, ref saturation, ref hueValue))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }

        public HikDoResult ClientSetVideoEffect(int realHandle, uint bright, uint contrast, uint saturation, uint hueValue)
        {
            if (NET_DVR_ClientSetVideoEffect(realHandle, bright, contrast, saturation, hueValue))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }

        public HikDoResult GetDVRConfig(int loginHand, ref NET_DVR_COMPRESSION_AUDIO compression)
        {
            UInt32 dwReturnLen = 0;
            // The size comes from the struct's marshalled layout, not its managed size, and is
            // passed to the SDK as the buffer length.
            int nSize = Marshal.SizeOf(compression);
            IntPtr ptrCompression = Marshal.AllocHGlobal(nSize);

            try
            {
                // The caller's struct is copied into the buffer before the call, so the native
                // side sees its current contents.
                Marshal.StructureToPtr(compression, ptrCompression, true);
                if (NET_DVR_GetDVRConfig(loginHand, NET_DVR_GET_COMPRESSCFG_AUD, 255, ptrCompression, (uint)nSize, ref dwReturnLen))
                {
                    // The caller's struct is overwritten only on success; on failure it keeps its
                    // original values.
                    compression = (NET_DVR_COMPRESSION_AUDIO)Marshal.PtrToStructure(ptrCompression, typeof(NET_DVR_COMPRESSION_AUDIO));
                    return new HikDoResult();
                }
                return errorService.GetError();
            }
            finally
            {
                // This runs on success, on failure and on exceptions, so the unmanaged buffer is
                // always released.
                Marshal.FreeHGlobal(ptrCompression);
            }

        }

        public HikDoResult GetVideoEffect(int realHandle, int channel, ref uint bright, ref uint contrast, ref uint saturation, ref uint hueValue)
        {
            if (CHCNetSDK.NET_DVR_GetVideoEffect(realHandle, channel, ref bright, ref contrast, ref saturation, ref hueValue))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }

        public HikDoResult SetVideoEffect(int realHandle, int channel, uint bright, uint contrast, uint saturation, uint hueValue)
        {
            if (CHCNetSDK.NET_DVR_SetVideoEffect(realHandle, channel, bright, contrast, saturation, hueValue))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }

        public HikDoResult SetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE eT_SDK_LOCAL_CFG_TYPE, ref NET_DVR_LOCAL_GENERAL_CFG nET_DVR_LOCAL_GENERAL)
        {
            if (NET_DVR_SetSDKLocalCfg(eT_SDK_LOCAL_CFG_TYPE, ref nET_DVR_LOCAL_GENERAL))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }


        public HikDoResult GetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE eT_SDK_LOCAL_CFG_TYPE, ref NET_DVR_LOCAL_GENERAL_CFG nET_DVR_LOCAL_GENERAL)
        {
            if (NET_DVR_GetSDKLocalCfg(eT_SDK_LOCAL_CFG_TYPE, ref nET_DVR_LOCAL_GENERAL))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }

        /// <summary>
        /// 获取设备状态
        /// </summary>
        /// <returns></returns>
        public HikDoResult GetDeviceWorkState(int loginHandId)
        {
            // Both search flags are zero, and the arrays are allocated before the struct is
            // marshalled into unmanaged memory.
            NET_DVR_GETWORKSTATE_COND strWorkStateCond = new NET_DVR_GETWORKSTATE_COND
            {
                byFindHardByCond=0,
                dwFindHardStatus=new uint[MAX_DISKNUM_V30],
                byFindChanByCond=0,
                dwFindChanNo=new uint[MAX_CHANNUM_V40]
            };
            int condSize = Marshal.SizeOf(strWorkStateCond);
            IntPtr ptrCond = Marshal.AllocHGlobal(condSize);

            try
            {
                Marshal.StructureToPtr(strWorkStateCond, ptrCond, true);

                NET_DVR_WORKSTATE_V40 struWorkState = new NET_DVR_WORKSTATE_V40();
                int workStateSize = Marshal.SizeOf(struWorkState);
                // The work-state buffer has its own try/finally, so it is freed before the outer
                // finally frees the condition buffer.
                IntPtr ptrWorkStat = Marshal.AllocHGlobal(workStateSize);

                try
                {

                    Marshal.StructureToPtr(struWorkState, ptrWorkStat, true);
                    // A four-byte buffer that receives the native status output.
                    Byte[] statusList = new byte[4];
                    unsafe
                    {
                        // Pinned for the native call, so a compacting GC cannot move the array
                        // while the status bytes are written into it.
                        fixed (byte* pStatusList = statusList)
                        {
                            IntPtr ptrStatusList = (IntPtr)pStatusList;
                            if (NET_DVR_GetDeviceConfig(loginHandId, 6189/*NET_DVR_GET_WORK_STATUS_V40*/,
                                0, ptrCond, (uint)condSize, ptrStatusList, ptrWorkStat, (uint)workStateSize))
                            {
                                // On success, the struct is read back from unmanaged memory and
                                // returned boxed in Data.
                                struWorkState = (NET_DVR_WORKSTATE_V40)Marshal.PtrToStructure(ptrWorkStat, typeof(NET_DVR_WORKSTATE_V40));
                                return new HikDoResult(struWorkState);
                            }
                        }
                    }
                    // Reached only when the native call fails; leaving the fixed block releases
                    // the pin on the status array.
                    return errorService.GetError();
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrWorkStat);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptrCond);
            }
        }
    }
}
