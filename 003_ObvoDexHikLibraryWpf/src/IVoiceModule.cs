using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 抽象语音模块
    /// </summary>
    public interface IVoiceModule
    {
       
        /// <summary>
        /// 开启语音对讲
        /// </summary>
        /// <param name="loginId">登录Id</param>
        /// <param name="channel">通道Id，只有语音对讲能开启 0xffffffff（-1） 此值，实时预览语音和语音广播都不能使用此值</param>
        Task<HikDoResult> OpenVoice(int loginId, uint channel);

        /// <summary>
        /// 关闭语音对讲
        /// </summary>
        Task<HikDoResult> CloseVoice();

        /// <summary>
        /// 获取语音句柄
        /// </summary>
        HikDoResult GetVoiceHandle();

        /// <summary>
        /// 设备通道语音状态是否处于打开的状态
        /// </summary>
        /// <param name="loginId">登录Id</param>
        /// <param name="channel">通道Id</param>
        Task<HikDoResult> GetVoiceChannelStatus(int loginId, uint channel);
    }

    /// <summary>
    /// 抽象语音对讲模块
    /// </summary>
    public interface IVoiceMrModule : IVoiceModule
    {
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="datas">如果是音频数据，长度必须为 160的整数倍</param>
        void SendDataToDvr(Byte[] datas);
    }

    /// <summary>
    /// 语音编码数据
    /// </summary>
    public enum VoiceFormat : byte
    {
        /// <summary>
        /// The Description text matches the member name. Code that shows or parses the format by
        /// its description therefore gets the same string as ToString().
        /// </summary>
        [Description("G722")]
        G722 = 0,
        /// <summary>
        /// The values skip 3, 4 and 9. Each number is tied to an encoding code, so do not renumber
        /// the members to close the gaps.
        /// </summary>
        [Description("G711_U")]
        G711_U = 1,
        [Description("G711_A")]
        G711_A = 2,
        /// <summary>
        /// The value 5 follows 2 on purpose. The byte value, not the position in the list, is what
        /// identifies the format.
        /// </summary>
        [Description("MP2L2")]
        MP2L2 = 5,
        [Description("G726")]
        G726 = 6,
        [Description("AAC")]
        AAC = 7,
        [Description("PCM")]
        PCM = 8,
        [Description("G723")]
        G723 = 10,
        [Description("G729")]
        G729 = 11
    }
}
