using System.ComponentModel;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 回放速度，工具按钮上以描述文字显示
    /// </summary>
    public enum PlaySpeedMode
    {
        /// <summary>
        /// 2倍速
        /// </summary>
        [Description("×2")]
        Speed2,
    }
}
