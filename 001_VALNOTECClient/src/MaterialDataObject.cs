/*
 * Marked Serializable so that a material reference can be placed on the clipboard.
 */
namespace VALNOTEC.Client
{
    /// <summary>
    /// 复制到剪贴板的素材，只带素材Id
    /// </summary>
    [Serializable]
    public class MaterialDataObject
    {
        public Guid Id { get; set; }
    }
}
