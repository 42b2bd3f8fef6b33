namespace VALNOTEC.Client
{
    /// <summary>
    /// 可最大化的素材
    /// </summary>
    public interface IMaximize
    {
        /// <summary>
        /// 是否最大化
        /// </summary>
        bool IsMax { get; set; }

        /// <summary>
        /// 切换最大化与还原
        /// </summary>
        void ToggleMax();
    }
}
