/*
 * UnKnown is the zero member, so an unset value reads as UnKnown.
 */
namespace VALNOTEC.Client.Shared.Models
{
    /// <summary>
    /// 资源库资源类型，前几项与服务端的资源类型值一致；Folder、Upload只在界面上用
    /// </summary>
    public enum AssetResourceType
    {
        UnKnown,
        Video,
        Image,
        Office,
        Dicom,
        Folder,
        Upload,
    }
}
