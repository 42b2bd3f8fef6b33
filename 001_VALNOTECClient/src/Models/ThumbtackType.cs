namespace VALNOTEC.Client.Models
{
    /// <summary>
    /// 图钉类型（旧模型Thumbtack用）
    /// </summary>
    public enum ThumbtackType
    {
    }
}
