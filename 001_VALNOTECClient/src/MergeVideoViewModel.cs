/*
 * Lets the user pick recordings made during this run and merge them into one MP4 file. AddVideo
 * appends each finished recording to an in-memory list and uses its position as Sort. Each time
 * the screen activates, the list is filtered to files still on disk and shown as VideoRacks. The
 * user ticks rows and picks an output folder, which is saved to the settings. Confirm passes the
 * ticked paths to FFmpegHelper.MergeVideos on a worker thread and reports progress and the result
 * through ProcessText.
 */
using Autofac.Features.OwnedInstances;
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using VALNOTEC.Models;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Controls;
using Timer = System.Timers.Timer;
namespace VALNOTEC.Client
{
    public class MergeVideoViewModel : Screen
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IEventAggregator eventAggregator;
        private BindableCollection<MegerVideoRack> videoRacks;
        private string processText;
        private string mergeVideoPath;
        /// <summary>
        /// 本次运行录制的视频，按录制先后
        /// </summary>
        private readonly List<MegerVideoRack> recordedVideos = new List<MegerVideoRack>();
        public MergeVideoViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            DisplayName = "视频合成";
        }
        public BindableCollection<MegerVideoRack> VideoRacks
        {
            get { return videoRacks; }
            set
            {
                if (Equals(VideoRacks, value))
                    return;
                videoRacks = value;
                NotifyOfPropertyChange(() => VideoRacks);
            }
        }
        public string ProcessText
        {
            get { return processText; }
            set
            {
                if (string.Equals(processText, value, System.StringComparison.Ordinal))
                    return;
                processText = value;
                NotifyOfPropertyChange(() => ProcessText);
            }
        }
        public string MergeVideoPath
        {
            get { return mergeVideoPath; }
            set
            {
                if (string.Equals(mergeVideoPath, value, System.StringComparison.Ordinal))
                    return;
                mergeVideoPath = value;
                NotifyOfPropertyChange(() => MergeVideoPath);
            }
        }
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // Clears any earlier list and lists the recorded videos whose files still exist.
            GetVideoList();
            MergeVideoPath = Setting.Config.MergeVideoSaveDir;
        }

        private void GetVideoList()
        {
            VideoRacks?.Clear();
            // The filter runs on each activation, so recordings removed from disk since the last
            // visit drop out of the list but stay in recordedVideos.
            VideoRacks = new BindableCollection<MegerVideoRack>(this.recordedVideos.Where(t => File.Exists(t.FilePath)));
        }

        /// <summary>
        /// 录屏完成后把视频加入合成列表，下次打开时列出
        /// </summary>
        public void AddVideo(MegerVideoRack rack)
        {
            // Sort is the count before adding, so the first recording gets 0, the second 1, and so
            // on.
            rack.Sort = this.recordedVideos.Count;
            this.recordedVideos.Add(rack);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        public void GetCurrentVideo(DataGrid videoGrid)
        {
            if (videoGrid == null)
                return;
            // A click flips the selected row's tick; with no selected row, or a selected item of
            // another type, nothing happens.
            var rack = videoGrid.SelectedItem as MegerVideoRack;
            if (rack != null)
            {
                rack.IsChecked = !rack.IsChecked;
            }
        }
        /// <summary>
        /// 取消
        /// </summary>
        public void Cancel()
        {
            TryCloseAsync();
        }
        /// <summary>
        /// 确定
        /// </summary>
        public async Task Confirm()
        {
            // Paths keep the order of VideoRacks, which follows recording order, and that order is
            // what goes to the merge.
            var files = VideoRacks?.Where(t => t.IsChecked).Select(t => t.FilePath).ToList();
            if (files == null || files.Count == 0)
            {
                ProcessText = "请勾选要合成的视频";
                return;
            }
            // CreateDirectory does nothing if the folder already exists; the file name ends in a
            // timestamp to the second, e.g. 140509 for 14:05:09.
            Directory.CreateDirectory(MergeVideoPath);
            var destFile = Path.Combine(MergeVideoPath, $"合成视频_{DateTime.Now:yyyyMMddHHmmss}.mp4");
            ProcessText = $"正在合成{files.Count}个视频...";
            // The merge runs on the thread pool so the window stays responsive; on failure its
            // Message is shown.
            var result = await Task.Run(() => FFmpegHelper.MergeVideos(files, destFile));
            ProcessText = result.Success ? "合成完成：" + destFile : "合成失败：" + result.Message;
        }

        public void OpenDialog()
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var setting = Setting.Config;
                // The chosen folder updates both the bound path and the saved setting, so later
                // sessions start from it.
                setting.MergeVideoSaveDir = MergeVideoPath = dialog.SelectedPath;
                setting.Save();
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete(MegerVideoRack rack)
        {
            // Only rows in the current list are deleted; the row leaves the list first, and a
            // failed file deletion is logged without putting the row back.
            if (VideoRacks.Contains(rack))
            {
                VideoRacks.Remove(rack);
                try
                {
                    File.Delete(rack.FilePath);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }

            }
        }
    }
}
