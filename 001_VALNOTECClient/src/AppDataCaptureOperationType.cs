/*
 * Operation kinds written by AppDataCaptureWriter as the EventId of each captured record.
 */
namespace VALNOTEC.Client
{
    /// <summary>
    /// 采集的操作类型
    /// </summary>
    public enum AppDataCaptureOperationType
    {
        Save,
        AllSave,
        SaveAs,
        Background,
        DeleteMaterial,
        Thumbtack,
        Recording,
        ClipHikPlayback,
        TimeLine,
        ScreenShot,
        Ratio,
        Text,
        Mosaic,
    }
}
