using System;
using System.IO;

namespace VALNOTEC.Models
{
    /// <summary>
    /// 程序使用的系统文件夹
    /// </summary>
    public static class ConfigPath
    {
        /// <summary>
        /// 我的文档下的程序文件夹，默认的保存位置都在这里
        /// </summary>
        public static DirectoryInfo DocumentPath { get; } = new DirectoryInfo(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VALNOTEC"));
    }
}
