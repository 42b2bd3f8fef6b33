using System.ComponentModel;

namespace VALNOTEC.Client.Models
{
    /// <summary>
    /// 本地设备类型；导入文件里以描述文字书写
    /// </summary>
    public enum LocalDeviceType
    {
        /// <summary>
        /// 本地（回放信号列表显示）
        /// </summary>
        [Description("本地")]
        LOCAL,
        /// <summary>
        /// 硬盘录像机（传输信号列表显示）
        /// </summary>
        [Description("DVR")]
        DVR,
        /// <summary>
        /// 回放：新增设备对话框提供的类型，与本地同值，回放信号列表显示
        /// </summary>
        [Description("回放")]
        Playback = LOCAL,
    }
}
