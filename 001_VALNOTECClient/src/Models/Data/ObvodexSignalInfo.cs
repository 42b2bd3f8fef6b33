/*
 * Describes one signal source device: its network address, port, live channel and login, the
 * catheter room it belongs to, a separate playback channel and a camera flag. Newtonsoft.Json maps
 * most properties to camelCase names, but IPAddress is read as "IpAddress". Sort has no attribute,
 * so it keeps its own name.
 */
using Newtonsoft.Json;

namespace VALNOTEC.Client.Models.Data
{
    public class ObvoDexSignalInfo
    {
        /// <summary>
        /// Ip地址
        /// </summary>
        [JsonProperty("IpAddress")]
        public string IPAddress { get; set; }

        /// <summary>
        /// 服务端口
        /// </summary>
        [JsonProperty("port")]
        public int DPort { get; set; }

        public int Sort { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("userName")]
        public string DUser { get; set; }

        [JsonProperty("password")]
        public string DPassword { get; set; }

        /// <summary>
        /// ip通道
        /// </summary>
        [JsonProperty("channel")]
        public int DCannel { get; set; }

        [JsonProperty("deviceID")]
        public string DeviceId { get; set; }


        [JsonProperty("catheterRoomName")]
        public string CatheterRoomName { get; set; }

        [JsonProperty("catheterRoomID")]
        public string CatheterRoomId { get; set; }

        /// <summary>
        /// ip回放通道
        /// </summary>
        [JsonProperty("backPlayChannel")]
        public int PlaybackDcannel { get; set; }

        /// <summary>
        /// 是否为摄像机；设置为摄像机的需要默认播放
        /// </summary>
        [JsonProperty("isCamera")]
        public bool IsCamera { get; set; }

        public ObvoDexSignalInfo()
        {
        }

        /// <summary>
        /// Fills only the connection fields; device, room, playback channel and camera flag keep
        /// their defaults (null, 0, false) until they are set.
        /// </summary>
        public ObvoDexSignalInfo(string ip, int port, int channel, string loginName, string loginPassword)
        {
            IPAddress = ip;
            DPort = port;
            DCannel = channel;
            DUser = loginName;
            DPassword = loginPassword;
        }

        /// <summary>
        /// Sets the playback channel separately from the live channel given to the constructor.
        /// </summary>
        public void SetPlaybackDcannel(int channel)
        {
            PlaybackDcannel = channel;
        }
    }
}
