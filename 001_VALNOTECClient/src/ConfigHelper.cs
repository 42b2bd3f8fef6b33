/*
 * Startup configuration: copies the server and page addresses from the client settings into
 * Config, sets up NLog file logging, and points FFME at the ffmpeg folder.
 */
using NLog;
using System.IO;
using VALNOTEC.Models;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 启动时的配置
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 从客户端设置读出服务端接口地址、云存储地址、office预览模板和社区页地址，写到Config
        /// </summary>
        public static void Settings()
        {
            Config.ValnotecApi_Address = Properties.Settings.Default.ValnotecApi_Address;
            Config.CosBaseAddress = Properties.Settings.Default.CosBaseAddress;
            Config.OfficeMaterialUrlTemplate = Properties.Settings.Default.OfficeMaterialUrlTemplate;
            Config.SquareUrl = Properties.Settings.Default.SquareUrl;
        }

        /// <summary>
        /// 日志写到数据目录下的logs文件夹，每天一个文件
        /// </summary>
        public static void Logger()
        {
            var file = Path.Combine(Setting.DataDirectory.FullName, "logs", "${shortdate}.log");
            // The buildConfiguration renderer is registered before the configuration is loaded,
            // because the layout below refers to it.
            LogManager.Setup()
                .SetupExtensions(e => e.RegisterLayoutRenderer<BuildConfigLayoutRenderer>("buildConfiguration"))
                .LoadConfiguration(c => c.ForLogger().WriteToFile(file,
                    layout: "${longdate} ${level:uppercase=true} [${buildConfiguration}] ${logger} ${message} ${exception:format=tostring}"));
        }

        /// <summary>
        /// 播放器（FFME）和录屏用同一个ffmpeg：程序目录下有ffmpeg时用它，否则用PATH中的
        /// </summary>
        public static void FFMPEG()
        {
            // FFME takes a directory, so only the folder part of FFmpegPath is used.
            Unosquare.FFME.Library.FFmpegDirectory = Path.GetDirectoryName(VALNOTEC.FFmpegHelper.FFmpegPath);
        }
    }
}
