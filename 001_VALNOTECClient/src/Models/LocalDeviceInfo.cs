using ObvoDex;
using LiteDB;

namespace VALNOTEC.Client.Models {
    /// <summary>
    /// 本地设备信息
    /// </summary>
    public class LocalDeviceInfo : IDbEntity {
        /// <summary>
        /// 唯一标识
        /// </summary>
        public ObjectId Id { get; set; }
        /// <summary>
        /// IP地址
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        public int DPort { get; set; }
        /// <summary>
        /// 通道号
        /// </summary>
        public int DCannel { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string DUserName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string DPassword { get; set; }
        /// <summary>
        /// 排序字段
        /// </summary>
        public int Sort { get; set; }
        /// <summary>
        /// 是否为相机或者摄像头
        /// </summary>
        public bool IsCamera { get; set; }
        /// <summary>
        /// 设备随见录的类型
        /// </summary>
        public LocalDeviceType DeviceType { get; set; }
    }

    /// <summary>
    /// 设备类型的选项
    /// </summary>
    public class LocalDeviceTypeCollection {
        /// <summary>
        /// 设备类型
        /// </summary>
        public LocalDeviceType LocalDeviceType { get; set; }
        /// <summary>
        /// 显示文本
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsChecked { get; set; }
    }

}
