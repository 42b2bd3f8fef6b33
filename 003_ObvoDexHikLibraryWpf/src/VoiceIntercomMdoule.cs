using System;
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Wpf
{

    /// <summary>
    /// 语音对讲模块
    /// </summary>
    public class VoiceIntercomMdoule : VoiceModule
    {
        public VoiceIntercomMdoule(IErrorService errorService, IParamsConfigModule paramsConfigModule) : base(errorService, paramsConfigModule) { }

        public override async Task<HikDoResult> OpenVoice(int loginId, uint channel)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // The callback passed here ignores all data, so this session receives no
                    // audio; on success the handle itself is returned as the result data. It is
                    // kept in the field so it is not collected while native code can call it.
                    voiceDataCallBackEvent = new CHCNetSDK.VOICEDATACALLBACKV30((handle, buffer, size, flag, user) => { });
                    voiceHandle = CHCNetSDK.NET_DVR_StartVoiceCom_V30(loginId, channel, false, voiceDataCallBackEvent, IntPtr.Zero);
                    if (voiceHandle < 0)
                    {
                        // Any negative SDK return is normalised to -1, the value the rest of
                        // VoiceModule treats as closed.
                        voiceHandle = -1;
                        return errorService.GetError();
                    }
                    else
                    {
                        return new HikDoResult(voiceHandle);
                    }
                }
                catch (Exception ex)
                {
                    return new HikDoResult(false, ex.Message);
                }
            });
        }
    }
}
