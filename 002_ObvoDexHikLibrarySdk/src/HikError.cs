/*
 * Maps numeric device SDK error codes to named members; each member's Description attribute holds
 * the message shown to the user. The uint underlying type lets a raw code be cast directly to this
 * enum. The listed values are sparse, so an unlisted code casts to a value with no name.
 */
using System.ComponentModel;

namespace ObvoDex.HikLibrary
{
    /// <summary>
    /// Error codes that the device SDK reports through NET_DVR_GetLastError; the Description is the
    /// message shown for each. Codes without a member fall back to their number.
    /// </summary>
    public enum HikError : uint
    {
        /// <summary>
        /// Zero is both the success code and the enum's default, so an uninitialized HikError reads
        /// as no error.
        /// </summary>
        [Description("没有错误")]
        NET_DVR_NOERROR = 0,
        [Description("用户名或密码错误")]
        NET_DVR_PASSWORD_ERROR = 1,
        [Description("权限不足")]
        NET_DVR_NOENOUGHPRI = 2,
        [Description("SDK未初始化")]
        NET_DVR_NOINIT = 3,
        [Description("通道号错误")]
        NET_DVR_CHANNEL_ERROR = 4,
        [Description("连接到设备的客户端个数超过最大")]
        NET_DVR_OVER_MAXLINK = 5,
        [Description("连接设备失败，设备不在线或网络原因引起的连接超时")]
        NET_DVR_NETWORK_FAIL_CONNECT = 7,
        [Description("向设备发送失败")]
        NET_DVR_NETWORK_SEND_ERROR = 8,
        [Description("从设备接收数据失败")]
        NET_DVR_NETWORK_RECV_ERROR = 9,
        [Description("从设备接收数据超时")]
        NET_DVR_NETWORK_RECV_TIMEOUT = 10,
        [Description("调用次序错误")]
        NET_DVR_ORDER_ERROR = 12,
        [Description("参数错误")]
        NET_DVR_PARAMETER_ERROR = 17,
        [Description("设备不支持")]
        NET_DVR_NOSUPPORT = 23,
        [Description("设备忙")]
        NET_DVR_BUSY = 24,
        [Description("设备语音对讲被占用")]
        NET_DVR_DVRVOICEOPENED = 31,
        [Description("时间输入不正确")]
        NET_DVR_TIMEINPUTERROR = 32,
        [Description("回放时设备没有指定的文件")]
        NET_DVR_NOSPECFILE = 33,
        [Description("创建文件出错")]
        NET_DVR_CREATEFILE_ERROR = 34,
        [Description("打开文件出错")]
        NET_DVR_FILEOPENFAIL = 35,
        [Description("用户不存在")]
        NET_DVR_USERNOTEXIST = 47,
        /// <summary>
        /// The highest code listed; the gaps between listed codes have no members.
        /// </summary>
        [Description("用户被锁定")]
        NET_DVR_USER_LOCKED = 153
    }
}
