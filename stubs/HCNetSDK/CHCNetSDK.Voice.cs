// Stand-in for the Hikvision HCNetSDK native library: voice talk with a device and its audio
// codecs. G711 is handed to NAudio's codecs; the SDK's "G722" (1280 bytes of 16 kHz PCM to 80
// bytes) has no served codec, so the stand-in keeps every eighth sample as an A-law byte.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using NAudio.Codecs;

namespace ObvoDex.HikLibrary
{
    public static partial class CHCNetSDK
    {
        private const int G711PcmBytes = 320;
        private const int G722PcmBytes = 1280;
        private const int G722Step = 8;
        private static readonly HashSet<IntPtr> g722Codecs = [];
        private static int nextCodec = 1;

        /// <summary>
        /// Opens a voice talk on an audio channel. The device speaks a 440 Hz tone in the encoding
        /// its device file names, a frame at a time: 160 A-law bytes for 20 ms at 8 kHz (G711), or
        /// 80 bytes for 40 ms at 16 kHz (G722).
        /// </summary>
        private static int StartVoice(int loginId, uint channel, VOICEDATACALLBACKV30 callback)
        {
            var device = Device(loginId);
            if (device == null)
            {
                return -1;
            }
            lock (sync)
            {
                if (device.BusyVoiceChannels.Contains(channel))
                {
                    return FailId(NET_DVR_DVRVOICEOPENED);
                }
            }
            var session = Open(loginId, (int)channel, SessionKind.Voice);
            if (session == null)
            {
                return -1;
            }
            lock (sync)
            {
                device.BusyVoiceChannels.Add(channel);
            }
            session.Callback = callback;
            var g722 = device.VoiceEncoding == StubVoiceEncoding.G722;
            var rate = g722 ? 16000 : 8000;
            session.Start(() =>
            {
                for (var frame = 0; !session.Stopped; frame++)
                {
                    var pcm = new short[(g722 ? G722PcmBytes : G711PcmBytes) / 2];
                    for (var i = 0; i < pcm.Length; i++)
                    {
                        pcm[i] = (short)(8000 * Math.Sin(2 * Math.PI * 440 * (frame * pcm.Length + i) / rate));
                    }
                    session.Send(1, g722 ? EncodeG722(pcm) : Array.ConvertAll(pcm, ALawEncoder.LinearToALawSample));
                    Thread.Sleep(pcm.Length * 1000 / rate);
                }
            });
            return session.Handle;
        }

        /// <summary>
        /// bNeedCBNoEncData and pUser are ignored, and the callback gets IntPtr.Zero rather than
        /// pUser as in the SDK.
        /// </summary>
        public static int NET_DVR_StartVoiceCom_V30(int lUserID, uint dwVoiceChan, bool bNeedCBNoEncData, VOICEDATACALLBACKV30 fVoiceDataCallBack, IntPtr pUser)
        {
            return StartVoice(lUserID, dwVoiceChan, fVoiceDataCallBack);
        }

        public static int NET_DVR_StartVoiceCom_MR_V30(int lUserID, uint dwVoiceChan, VOICEDATACALLBACKV30 fVoiceDataCallBack, IntPtr pUser)
        {
            return StartVoice(lUserID, dwVoiceChan, fVoiceDataCallBack);
        }

        public static bool NET_DVR_StopVoiceCom(int lVoiceComHandle) => Close(lVoiceComHandle, SessionKind.Voice);

        public static unsafe bool NET_DVR_VoiceComSendData(int lVoiceComHandle, byte* pSendBuf, uint dwBufSize)
        {
            var session = Session(lVoiceComHandle, SessionKind.Voice);
            if (session == null)
            {
                return false;
            }
            // Audio that passes the checks is dropped here, whereas the SDK sends it to the device
            // to be played.
            if (pSendBuf == null || dwBufSize == 0)
            {
                return Fail(NET_DVR_PARAMETER_ERROR);
            }
            return true;
        }

        /// <summary>
        /// 160 PCM samples (320 bytes) to 160 A-law bytes (iType 1, the type the libraries pass).
        /// </summary>
        public static unsafe bool NET_DVR_EncodeG711Frame(uint iType, IntPtr pInBuffer, byte* pOutBuffer)
        {
            // iType is ignored and A-law is always produced, whereas the SDK chooses the G711 law
            // by iType.
            var pcm = new short[G711PcmBytes / 2];
            Marshal.Copy(pInBuffer, pcm, 0, pcm.Length);
            for (var i = 0; i < pcm.Length; i++)
            {
                pOutBuffer[i] = ALawEncoder.LinearToALawSample(pcm[i]);
            }
            return true;
        }

        /// <summary>
        /// 160 A-law bytes to 160 PCM samples (320 bytes); iType is 1 (A-law), as for encoding.
        /// </summary>
        public static unsafe bool NET_DVR_DecodeG711Frame(uint iType, IntPtr pInBuffer, byte* pOutBuffer)
        {
            var output = (short*)pOutBuffer;
            var input = (byte*)pInBuffer;
            for (var i = 0; i < G711PcmBytes / 2; i++)
            {
                output[i] = ALawDecoder.ALawToLinearSample(input[i]);
            }
            return true;
        }

        private static IntPtr NewCodec()
        {
            lock (sync)
            {
                var codec = (IntPtr)nextCodec++;
                g722Codecs.Add(codec);
                return codec;
            }
        }

        private static bool IsCodec(IntPtr codec)
        {
            lock (sync)
            {
                return g722Codecs.Contains(codec) || Fail(NET_DVR_PARAMETER_ERROR);
            }
        }

        public static IntPtr NET_DVR_InitG722Decoder(int nBitrate = 16000) => NewCodec();

        public static IntPtr NET_DVR_InitG722Encoder() => NewCodec();

        public static void NET_DVR_ReleaseG722Decoder(IntPtr pDecHandle)
        {
            lock (sync)
            {
                g722Codecs.Remove(pDecHandle);
            }
        }

        public static void NET_DVR_ReleaseG722Encoder(IntPtr pEncodeHandle) => NET_DVR_ReleaseG722Decoder(pEncodeHandle);

        private static byte[] EncodeG722(short[] pcm)
        {
            var output = new byte[pcm.Length / G722Step];
            for (var i = 0; i < output.Length; i++)
            {
                output[i] = ALawEncoder.LinearToALawSample(pcm[i * G722Step]);
            }
            return output;
        }

        public static unsafe bool NET_DVR_EncodeG722Frame(IntPtr pEncodeHandle, IntPtr pInBuffer, byte* pOutBuffer)
        {
            if (!IsCodec(pEncodeHandle))
            {
                return false;
            }
            var pcm = new short[G722PcmBytes / 2];
            Marshal.Copy(pInBuffer, pcm, 0, pcm.Length);
            Marshal.Copy(EncodeG722(pcm), 0, (IntPtr)pOutBuffer, pcm.Length / G722Step);
            return true;
        }

        public static unsafe bool NET_DVR_DecodeG722Frame(IntPtr pDecHandle, IntPtr pInBuffer, byte* pOutBuffer)
        {
            if (!IsCodec(pDecHandle))
            {
                return false;
            }
            var output = (short*)pOutBuffer;
            var input = (byte*)pInBuffer;
            for (var i = 0; i < G722PcmBytes / 2; i++)
            {
                output[i] = ALawDecoder.ALawToLinearSample(input[i / G722Step]);
            }
            return true;
        }
    }
}
