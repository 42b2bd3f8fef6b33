/*
 * Runs one voice-talk session with a device through the native SDK and holds its handle, where -1
 * means no session. OpenVoice first checks that the audio-in channel is free, using the device
 * work state. It then starts a session whose callback is VoiceDataCallBack, which by default
 * decodes G711 frames and passes them to ReceivedVoiceDataAction. CloseVoice and Dispose stop the
 * session. Derived modules override the callback, SendDataToDvr and the frame sizes to use other
 * codecs, and the native start and stop calls run through Task.Run.
 */
using System;
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Wpf
{
    public class VoiceModule : IVoiceModule
    {
        #region Do Fail
        /// <summary>
        /// Held in a field because native code keeps calling it after OpenVoice returns, and a
        /// delegate referenced only locally could be collected.
        /// </summary>
        protected CHCNetSDK.VOICEDATACALLBACKV30 voiceDataCallBackEvent;
        public Action<byte[], int> ReceivedVoiceDataAction { get; set; }

        #endregion

        protected int voiceHandle = -1;
        /// <summary>
        /// These are the default G711 sizes: a 320-byte PCM frame encodes to 160 bytes. Derived
        /// constructors may change both before a session opens.
        /// </summary>
        protected int pInBufferSize = 320;
        protected int pOutBufferSize = 160;
        protected readonly IErrorService errorService;
        protected readonly IParamsConfigModule paramsConfigModule;

        public VoiceModule(IErrorService errorService, IParamsConfigModule paramsConfigModule)
        {
            this.errorService = errorService;
            this.paramsConfigModule = paramsConfigModule;
        }

        /// <summary>
        /// 停止语音
        /// </summary>
        public async Task<HikDoResult> CloseVoice()
        {
            // With no session open, closing succeeds without a native call, so repeated calls are
            // harmless.
            if (voiceHandle < 0)
            {
                return new HikDoResult();
            }

            var success = await Task.Run(() =>
            {
               return CHCNetSDK.NET_DVR_StopVoiceCom(voiceHandle);
            }).ConfigureAwait(false);

            // On failure the handle is kept, so a later call can try to stop the same session
            // again.
            if (success)
            {
                voiceHandle = -1;
                return new HikDoResult();
            }

            return errorService.GetError();
        }

        /// <summary>
        /// 开启语音
        /// </summary>
        /// <param name="loginId"></param>
        /// <param name="channel"></param>
        public virtual async Task<HikDoResult> OpenVoice(int loginId, uint channel)
        {
            var result = await GetVoiceChannelStatus(loginId, channel);
            if (!result.Success)
            {
                return result;
            }

            // The delegate is stored before the start call, so it is already rooted when native
            // code first invokes it.
            voiceDataCallBackEvent = new CHCNetSDK.VOICEDATACALLBACKV30(VoiceDataCallBack);
            voiceHandle = await Task.Run(() =>
            {
                return CHCNetSDK.NET_DVR_StartVoiceCom_MR_V30(loginId, channel, voiceDataCallBackEvent, IntPtr.Zero);
            }).ConfigureAwait(false);

            // A negative handle is stored as returned, so GetVoiceHandle, CloseVoice and Dispose
            // all still treat the module as closed.
            if (voiceHandle < 0)
            {
                return errorService.GetError();
            }

            return new HikDoResult();
        }

        /// <summary>
        /// 语音发送到dvr
        /// </summary>
        /// <param name="data"></param>
        public virtual async void SendDataToDvr(byte[] data)
        {
            // The base class sends nothing, and the codec modules override this method.
            await Task.CompletedTask;
        }

        /// <summary>
        /// 语音数据接收回掉函数
        /// </summary>
        public virtual void VoiceDataCallBack(int lVoiceComHandle, IntPtr pRecvDataBuffer, uint dwBufSize, byte byAudioFlag, IntPtr pUser)
        {
            //G711数据解码，
            if (byAudioFlag == 1)
            {
                var arrOutData = new byte[pInBufferSize];
                unsafe
                {
                    fixed (byte* ptr1 = arrOutData)
                    {
                        CHCNetSDK.NET_DVR_DecodeG711Frame(1, pRecvDataBuffer, ptr1);
                    }
                }

                ReceivedVoiceDataAction?.Invoke(arrOutData, pInBufferSize);
            }
        }

        /// <summary>
        /// 判断一个通道是否可用
        /// </summary>
        /// <param name="loginId"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        public virtual async Task<HikDoResult> GetVoiceChannelStatus(int loginId, uint channel)
        {
            await Task.CompletedTask;
            var ret = paramsConfigModule.GetDeviceWorkState(loginId);

            if (ret.Success)
            {
                // Channels count from 1: channel 1 reads byAudioInChanStatus[0], and only a status
                // of 0 counts as free.
                if (((CHCNetSDK.NET_DVR_WORKSTATE_V40)ret.Data).byAudioInChanStatus[(int)channel - 1] == 0)
                {
                    return new HikDoResult();
                }
                else
                {
                    return new HikDoResult(false, "语音通道被占用");
                }
            }
            // If the work-state query fails, the channel is treated as usable and OpenVoice goes
            // on to start the session.
            return new HikDoResult();
        }

        public HikDoResult GetVoiceHandle()
        {
            // Handle 0 is a valid session, which is why the test is against -1 rather than 0.
            if (voiceHandle > -1)
            {
                return new HikDoResult(voiceHandle);
            }

            return new HikDoResult(false, "倾向打开对讲");
        }

        /// <summary>
        /// Stops an open session first, so native code no longer calls the callback it drops.
        /// </summary>
        public virtual void Dispose()
        {
            if (voiceHandle > -1)
            {
                CHCNetSDK.NET_DVR_StopVoiceCom(voiceHandle);
            }
            voiceDataCallBackEvent = null;
            ReceivedVoiceDataAction = null;
            // The handle is reset even if stopping fails, so the module afterwards reads as
            // closed.
            voiceHandle = -1;
        }
    }
}
