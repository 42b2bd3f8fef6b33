using Newtonsoft.Json;
using System;
using System.IO;

namespace VALNOTEC.Models
{
    /// <summary>
    /// 程序设置：数据目录和保存在其中的用户配置
    /// </summary>
    public static class Setting
    {
        private static readonly Lazy<SettingConfig> config = new Lazy<SettingConfig>(SettingConfig.Load);

        /// <summary>
        /// 数据目录（数据库、配置文件），在本机应用数据下，取用时确保存在
        /// </summary>
        public static DirectoryInfo DataDirectory => Directory.CreateDirectory(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VALNOTEC"));

        /// <summary>
        /// 用户配置，第一次取用时从配置文件读取，没有文件时用默认值
        /// </summary>
        public static SettingConfig Config => config.Value;

        /// <summary>
        /// 配置文件
        /// </summary>
        internal static string ConfigFile => Path.Combine(DataDirectory.FullName, "setting.json");
    }

    /// <summary>
    /// 用户配置
    /// </summary>
    public class SettingConfig
    {
        /// <summary>
        /// 病例保存目录
        /// </summary>
        public string PatientcaseSaveDir { get; set; } = Path.Combine(ConfigPath.DocumentPath.FullName, "病例");

        /// <summary>
        /// 视频保存目录
        /// </summary>
        public string VideoSaveDir { get; set; } = Path.Combine(ConfigPath.DocumentPath.FullName, "视频");

        /// <summary>
        /// 截图保存目录
        /// </summary>
        public string PhotoSaveDir { get; set; } = Path.Combine(ConfigPath.DocumentPath.FullName, "截图");

        /// <summary>
        /// 合成视频保存目录
        /// </summary>
        public string MergeVideoSaveDir { get; set; } = Path.Combine(ConfigPath.DocumentPath.FullName, "合成视频");

        /// <summary>
        /// 是否已经安装SlimDX
        /// </summary>
        public bool IsInstallSlimDX { get; set; }

        /// <summary>
        /// 读取配置文件并确保各保存目录存在
        /// </summary>
        internal static SettingConfig Load()
        {
            var file = Setting.ConfigFile;
            var config = File.Exists(file)
                ? JsonConvert.DeserializeObject<SettingConfig>(File.ReadAllText(file)) ?? new SettingConfig()
                : new SettingConfig();
            config.EnsureFolders();
            return config;
        }

        /// <summary>
        /// 保存到配置文件
        /// </summary>
        public void Save()
        {
            this.EnsureFolders();
            File.WriteAllText(Setting.ConfigFile, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        private void EnsureFolders()
        {
            Directory.CreateDirectory(this.PatientcaseSaveDir);
            Directory.CreateDirectory(this.VideoSaveDir);
            Directory.CreateDirectory(this.PhotoSaveDir);
            Directory.CreateDirectory(this.MergeVideoSaveDir);
        }
    }
}
