/*
 * Thin wrappers for picking a folder with the Windows API Code Pack dialog and for showing a
 * folder in Explorer.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Diagnostics;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 选择文件夹、在资源管理器中打开文件夹
    /// </summary>
    public static class FileDialogExtension
    {
        /// <summary>
        /// 选择文件夹，取消时返回false，folder为空字符串
        /// </summary>
        public static bool FolderBrowserDialog(out string folder)
        {
            using var dialog = new CommonOpenFileDialog { IsFolderPicker = true };
            var ok = dialog.ShowDialog() == CommonFileDialogResult.Ok;
            folder = ok ? dialog.FileName : string.Empty;
            return ok;
        }

        /// <summary>
        /// 在资源管理器中打开文件夹
        /// </summary>
        public static void OpenFolder(string folder)
        {
            // The path is quoted so that a folder with spaces reaches Explorer as one argument.
            Process.Start(new ProcessStartInfo("explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
        }
    }
}
