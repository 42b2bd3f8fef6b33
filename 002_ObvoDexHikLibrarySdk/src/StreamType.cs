/*
 * Stream and transport choices for the SDK calls. The zero members, MainStream and TCP, are each
 * enum's default and the interface's default arguments.
 */
namespace ObvoDex.HikLibrary.Sdk
{
    /// <summary>
    /// 码流类型
    /// </summary>
    public enum StreamType : uint
    {
        MainStream = 0,//主码流（视频清晰）
        SubStream = 1//子码流（视频流畅）
    }

    /// <summary>
    /// 传输方式类型
    /// </summary>
    public enum LinkMode : uint
    {
        TCP = 0,
        UDP = 1,
        MULTICAST = 2,
        RTP = 3,
        RTP_RTSP = 4,
        RSTP_HTTP = 5
    }
}
