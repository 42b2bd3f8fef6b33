using System.IO;
using VALNOTEC.Models;

namespace VALNOTEC
{
    /// <summary>
    /// 程序运行时共用的文件位置，默认都在数据目录下
    /// </summary>
    public static class Bag
    {
        /// <summary>
        /// 用户数据库文件（本地设备、下载任务、历史记录）
        /// </summary>
        public static string UserDbFile { get; set; } = Path.Combine(Setting.DataDirectory.FullName, "user.db");

        /// <summary>
        /// 客户端数据采集文件
        /// </summary>
        public static string AppDataCaptureFile { get; set; } = Path.Combine(Setting.DataDirectory.FullName, "AppDataCapture.log");
    }
}
