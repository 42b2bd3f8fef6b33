/*
 * Flag values for toolbar and material window buttons, one bit each, so a whole set of buttons
 * fits in one value; for example, Head | Title is 3.
 */
using System;
using System.ComponentModel;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 素材和工具栏上的按钮，可组合
    /// </summary>
    [Flags]
    public enum ToolButtonType
    {
        /// <summary>
        /// Zero means no buttons. HasFlag(None) returns true for every value, so test membership
        /// against a real flag.
        /// </summary>
        None = 0,
        /// <summary>
        /// 标题栏
        /// </summary>
        [Description("标题栏")]
        Head = 1 << 0,
        [Description("标题")]
        Title = 1 << 1,
        [Description("最小化")]
        MinCommand = 1 << 2,
        [Description("最大化")]
        MaxCommand = 1 << 3,
        [Description("关闭")]
        CloseCommand = 1 << 4,
        [Description("刷新")]
        RefreshCommand = 1 << 5,
        [Description("放大")]
        Zoom = 1 << 6,
        [Description("马赛克")]
        Mosaic = 1 << 7,
        [Description("单帧向前")]
        DisplayRatio = 1 << 8,
        [Description("电子放大")]
        EnlargeWindow = 1 << 9,
        [Description("快放")]
        FastReplay = 1 << 10,
        [Description("慢放")]
        SlowReplay = 1 << 11,
        [Description("选择信号")]
        OpenVideoSingal = 1 << 12,
        [Description("暂停")]
        PausePlay = 1 << 13,
        [Description("单帧后退")]
        ReplayRatio = 1 << 14,
        /// <summary>
        /// Bit 15 is the highest in use, with value 32768, so every combination fits in 16 bits.
        /// </summary>
        [Description("图钉")]
        Thumbtack = 1 << 15,
    }
}
