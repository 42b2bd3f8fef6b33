/*
 * The states a cloud case task can be in.
 */
namespace VALNOTEC.Client.Models
{
    /// <summary>
    /// 云端病例任务的状态
    /// </summary>
    public enum RemoteCloudCaseStatus
    {
        NotStarted,
        Ready,
        InProgress,
        Completed,
        Failed,
        Canceled,
    }
}
