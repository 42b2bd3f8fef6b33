/*
 * Cuts a recorded-playback clip between StartTime and EndTime from the camera described by
 * Material and saves it as an H.264 MP4. WorkAsync drives the flow. It first asks for a file name
 * in the configured video save folder, then downloads the range to a temp file through a progress
 * dialog. It then converts that file with FFmpegHelper into the chosen path and deletes the temp
 * file. Check CanClip before calling WorkAsync, because the download reads StartTime.Value,
 * EndTime.Value and Material directly.
 */
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Core.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace VALNOTEC.Client
{
    public class ClipHikPlaybackWorker
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private readonly ILifetimeScope lifetimeScope;
        private readonly WindowAccessor windowAccessor;
        private CancellationTokenSource tokenSource;
        public ClipHikPlaybackWorker(ILifetimeScope lifetimeScope, WindowAccessor windowAccessor)
        {
            this.lifetimeScope = lifetimeScope;
            this.windowAccessor = windowAccessor;
            tokenSource = new CancellationTokenSource();
        }

        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public HikMaterial Material { get; set; }

        /// <summary>
        /// True only when all three inputs are set and the span is 5 to 60 seconds inclusive. For
        /// example, 10:00:00 to 10:00:30 gives 30 s and passes, while a 4 s span, a 61 s span or an
        /// end before the start fails.
        /// </summary>
        public bool CanClip
        {
            get
            {
                if (Material != null && StartTime.HasValue && EndTime.HasValue)
                {
                    var timespan = EndTime.Value - StartTime.Value;
                    if (timespan.TotalSeconds >= 5 && timespan.TotalSeconds <= 60)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private async Task<string> DownloadHikPlaybackAsync()
        {
            // GetTempFileName creates an empty temp file. Its bare name goes into Urls and its
            // directory becomes folderPath, so the progress dialog receives the temp location
            // split into name and folder.
            var temppath = Path.GetTempFileName();
            var materials = new List<VideoBackPlayMaterial>
            {
                new VideoBackPlayMaterial()
                {
                    StartTime=StartTime.Value,
                    EndTime=EndTime.Value,
                    Urls={ Path.GetFileName(temppath)},
                    Channel=Material.Channel,
                    IPAddress=Material.IPAddress,
                    Port=Material.Port,
                    LoginPwd=Material.LoginPwd,
                    LoginName=Material.LoginName
                }
            };
            var screen = lifetimeScope.Resolve<CircularProgressBarViewModel>(new NamedParameter("videoBackPlayMaterials", materials), new NamedParameter("folderPath", Path.GetDirectoryName(temppath)), new NamedParameter("needLoginOut", false));
            await windowAccessor.ShowDialogAsync(screen);
            return temppath;
        }

        private async Task ConvertH264Async(string sourceFile, string destFile)
        {
            // Turns FFmpegHelper's completion callback into an awaitable task, so the method
            // finishes only when the callback sets the result.
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            FFmpegHelper.ConvertVideoToH264(sourceFile, destFile, () =>
             {
                 result.SetResult(true);
             });
            await result.Task;
        }

        private async Task<string> BrowseSaveFileAsync()
        {
            // Stays null unless a submit is accepted, so closing the dialog without one makes the
            // method return null.
            string destFilePath = null;
            var screen = lifetimeScope.Resolve<EntryViewModel>();
            screen.DisplayName = "请输入录制保存名称";
            // The default name is the material name plus the start time as HHmmss. For example,
            // Cam1 at 14:05:09 gives Cam1_140509.
            screen.Text = Material.Name + "_" + StartTime?.ToString("HHmmss");
            screen.SubmitContinue = async () =>
             {
                 await Task.CompletedTask;
                 var filename = screen.Text + ".mp4";
                 var filepath = Path.Combine(VALNOTEC.Models.Setting.Config.VideoSaveDir, filename);
                 // An existing file brings up a Yes/No prompt that defaults to No. Answering No
                 // returns false and leaves destFilePath unset.
                 if (File.Exists(filepath))
                 {
                     if (MessageBox.Show("文件已存在，确定覆盖已有文件吗？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                     {
                         return false;
                     }
                 }
                 destFilePath = filepath;
                 return true;
             };
            await windowAccessor.ShowDialogAsync(screen);
            return destFilePath;
        }

        public async Task<bool> WorkAsync()
        {
            bool result = false;
            // The destination is chosen before any download, so a cancelled name prompt skips the
            // download and returns false.
            var destFile = await BrowseSaveFileAsync();
            if (destFile != null)
            {
                var sourceFile = await DownloadHikPlaybackAsync();
                try
                {
                    await ConvertH264Async(sourceFile, destFile);
                    result = true;
                }
                finally
                {
                    // The downloaded temp file is only the conversion's source.
                    File.Delete(sourceFile);
                }
            }
            // True only after conversion completes. An exception from the conversion propagates
            // after the finally block has deleted the temp file.
            return result;
        }

        public void Cancel()
        {
            tokenSource.Cancel();
        }
    }
}
