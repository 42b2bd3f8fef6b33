namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 病例另存为（生成）的方式
    /// </summary>
    public enum SaveAsWayType
    {
        /// <summary>
        /// 完整保存到本地
        /// </summary>
        AllSave,
        /// <summary>
        /// 云端保存
        /// </summary>
        SaveAsRemote,
        /// <summary>
        /// 导出完整MP4
        /// </summary>
        SaveAsFullMp4,
    }
}
