/*
 * Provides two voice-talk modules on top of VoiceModule: one codes audio as G711, the other as
 * G722 with native encoder and decoder handles that are created in the constructor and released in
 * Dispose. Outgoing PCM goes through SendDataToDvr. There a fixed-size frame is copied to
 * unmanaged memory, encoded into a pinned managed array and sent on the session handle that the
 * base class opened. Incoming frames arrive through VoiceDataCallBack from native code, are
 * decoded into a new array and handed to ReceivedVoiceDataAction. Frame sizes come from the base
 * fields pInBufferSize and pOutBufferSize, which the G722 constructor replaces.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// G711 语音对讲模块
    /// </summary>
    public class G711VoiceMRModule : VoiceModule, IVoiceMrModule
    {
        /// <summary>
        /// Keeps the base frame sizes: a 320-byte PCM frame is coded to 160 bytes.
        /// </summary>
        public G711VoiceMRModule(IErrorService errorService, IParamsConfigModule paramsConfigModule) : base(errorService, paramsConfigModule)
        {
        }

        /// <summary>
        /// 语音数据回调函数
        /// </summary>
        /// <param name="lVoiceComHandle"></param>
        /// <param name="pRecvDataBuffer"></param>
        /// <param name="dwBufSize"></param>
        /// <param name="byAudioFlag">1：音频数据，2：对方对讲请求/终止</param>
        /// <param name="pUser"></param>
        public override void VoiceDataCallBack(int lVoiceComHandle, IntPtr pRecvDataBuffer, uint dwBufSize, byte byAudioFlag, IntPtr pUser)
        {
            //G711数据解码，
            if (byAudioFlag == 1)
            {
                // The output is always one PCM frame of pInBufferSize bytes (320 by default), and
                // dwBufSize is not consulted.
                var arrOutData = new byte[pInBufferSize];
                unsafe
                {
                    // Pinning stops the garbage collector from moving the array while the native
                    // decoder writes into it.
                    fixed (byte* ptr1 = arrOutData)
                    {
                        CHCNetSDK.NET_DVR_DecodeG711Frame(1, pRecvDataBuffer, ptr1);
                    }
                }

                ReceivedVoiceDataAction?.Invoke(arrOutData, pInBufferSize);
            }
        }

        public override void SendDataToDvr(byte[] datas)
        {
            // The unmanaged buffer holds exactly one input frame, and the finally block frees it
            // even if copying or encoding throws.
            var pDataIn = Marshal.AllocHGlobal(pInBufferSize);
            try
            {
                // Exactly pInBufferSize bytes are copied. A 640-byte array sends only its first
                // 320 bytes, and an array shorter than 320 makes Marshal.Copy throw before
                // anything is encoded.
                Marshal.Copy(datas, 0, pDataIn, pInBufferSize);
                var arrOutData = new byte[pOutBufferSize];

                unsafe
                {
                    fixed (byte* ptr1 = arrOutData)
                    {
                        CHCNetSDK.NET_DVR_EncodeG711Frame(1, pDataIn, ptr1);
                        // The full pOutBufferSize bytes of the encoded frame are sent on the
                        // handle opened by OpenVoice.
                        CHCNetSDK.NET_DVR_VoiceComSendData(voiceHandle, ptr1, (uint)pOutBufferSize);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pDataIn);
            }
        }
    }

    /// <summary>
    /// G722 语音对讲模块
    /// </summary>
    public class G722VoiceMRModule : VoiceModule, IVoiceMrModule
    {
        private IntPtr decoderIntPtr = IntPtr.Zero;
        private IntPtr encoderIntPtr = IntPtr.Zero;

        public G722VoiceMRModule(IErrorService errorService, IParamsConfigModule paramsConfigModule) : base(errorService, paramsConfigModule)
        {
            // For G722, each 1280-byte PCM frame encodes to 80 bytes, and the callback accepts
            // only 80-byte frames.
            pInBufferSize = 1280;
            pOutBufferSize = 80;
            // One decoder and one encoder are created per module and used by every call until
            // Dispose releases them.
            decoderIntPtr = CHCNetSDK.NET_DVR_InitG722Decoder(16000);
            encoderIntPtr = CHCNetSDK.NET_DVR_InitG722Encoder();
        }

        /// <summary>
        /// 语音数据回调函数
        /// </summary>
        /// <param name="lVoiceComHandle"></param>
        /// <param name="pRecvDataBuffer"></param>
        /// <param name="dwBufSize"></param>
        /// <param name="byAudioFlag">1：音频数据，2：对方对讲请求/终止</param>
        /// <param name="pUser"></param>
        public override void VoiceDataCallBack(int lVoiceComHandle, IntPtr pRecvDataBuffer, uint dwBufSize, byte byAudioFlag, IntPtr pUser)
        {
            //G722数据解码，
            if (byAudioFlag == 1 && dwBufSize == pOutBufferSize)
            {
                // Frames of any size other than 80 bytes are dropped, and so are flags other than
                // 1, such as 2 for a talk request.
                var arrOutData = new byte[pInBufferSize];
                unsafe
                {
                    fixed (byte* ptr1 = arrOutData)
                    {
                        // Audio is forwarded only when the decoder reports success, so a failed
                        // frame produces no callback.
                        if (CHCNetSDK.NET_DVR_DecodeG722Frame(decoderIntPtr, pRecvDataBuffer, ptr1))
                        {
                            ReceivedVoiceDataAction?.Invoke(arrOutData, pInBufferSize);
                        }
                    }
                }
            }
        }

        public override void SendDataToDvr(byte[] datas)
        {
            var pDataIn = Marshal.AllocHGlobal(pInBufferSize);
            try
            {
                Marshal.Copy(datas, 0, pDataIn, pInBufferSize);
                var arrOutData = new byte[pOutBufferSize];

                unsafe
                {
                    fixed (byte* ptr1 = arrOutData)
                    {
                        // Encodes with the encoder handle from the constructor rather than a
                        // per-call one.
                        CHCNetSDK.NET_DVR_EncodeG722Frame(encoderIntPtr, pDataIn, ptr1);
                        CHCNetSDK.NET_DVR_VoiceComSendData(voiceHandle, ptr1, (uint)pOutBufferSize);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pDataIn);
            }
        }

        public override void Dispose()
        {
            // The session is stopped first, so no callback decodes with a released decoder.
            base.Dispose();

            // A zero handle means initialisation returned nothing, so there is nothing to release.
            if (decoderIntPtr != IntPtr.Zero)
            {
                CHCNetSDK.NET_DVR_ReleaseG722Decoder(decoderIntPtr);
            }

            if (encoderIntPtr != IntPtr.Zero)
            {
                CHCNetSDK.NET_DVR_ReleaseG722Encoder(encoderIntPtr);
            }
        }
    }
}
