namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 服务端目录树类型：病例目录（编辑中、已完成、云端）和资源库目录
    /// </summary>
    public enum RemoteDirType
    {
        Default,
        Completed,
        CreateCloudFolder,
        FullAccess,
    }
}
