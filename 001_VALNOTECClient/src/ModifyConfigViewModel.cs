/*
 * A dialog for editing four save directories. Each activation loads them from Setting.Config, and
 * the Browse methods replace one through a folder picker. Submit writes the non-blank ones back
 * and saves, while Cancel closes without saving. The dialog also opens the local signal manager as
 * a nested dialog.
 */
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Models;
using System.Threading;
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 修改配置文件：病例、视频、截图、合成视频的保存目录
    /// </summary>
    public class ModifyConfigViewModel : Screen
    {
        private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The scope this dialog was resolved from, used to resolve the window manager and the
        /// signal manager view model.
        /// </summary>
        private readonly ILifetimeScope lifetimeScope;

        private string patientcaseSaveDir;
        private string videoSaveDir;
        private string photoSaveDir;
        private string mergeVideoSaveDir;

        public ModifyConfigViewModel(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
            DisplayName = "修改配置文件";
        }

        /// <summary>
        /// 病例保存目录
        /// </summary>
        public string PatientcaseSaveDir
        {
            get => patientcaseSaveDir;
            set
            {
                // Ordinal comparison: an unchanged value raises no change notification. The other
                // three directory properties follow the same pattern.
                if (string.Equals(patientcaseSaveDir, value)) return;
                patientcaseSaveDir = value;
                NotifyOfPropertyChange(nameof(PatientcaseSaveDir));
            }
        }

        /// <summary>
        /// 视频保存目录
        /// </summary>
        public string VideoSaveDir
        {
            get => videoSaveDir;
            set
            {
                if (string.Equals(videoSaveDir, value)) return;
                videoSaveDir = value;
                NotifyOfPropertyChange(nameof(VideoSaveDir));
            }
        }

        /// <summary>
        /// 截图保存目录
        /// </summary>
        public string PhotoSaveDir
        {
            get => photoSaveDir;
            set
            {
                if (string.Equals(photoSaveDir, value)) return;
                photoSaveDir = value;
                NotifyOfPropertyChange(nameof(PhotoSaveDir));
            }
        }

        /// <summary>
        /// 合成视频保存目录
        /// </summary>
        public string MergeVideoSaveDir
        {
            get => mergeVideoSaveDir;
            set
            {
                if (string.Equals(mergeVideoSaveDir, value)) return;
                mergeVideoSaveDir = value;
                NotifyOfPropertyChange(nameof(MergeVideoSaveDir));
            }
        }

        /// <summary>
        /// Reloading on every activation replaces any edits left over from a cancelled earlier
        /// opening.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // 每次打开都显示当前配置
            PatientcaseSaveDir = Setting.Config.PatientcaseSaveDir;
            VideoSaveDir = Setting.Config.VideoSaveDir;
            PhotoSaveDir = Setting.Config.PhotoSaveDir;
            MergeVideoSaveDir = Setting.Config.MergeVideoSaveDir;
            return base.OnActivateAsync(cancellationToken);
        }

        public void BrowsePatientcaseSaveDir()
        {
            // A cancelled picker returns false, so the current value is kept. The other Browse
            // methods work the same way.
            if (FileDialogExtension.FolderBrowserDialog(out string dir)) PatientcaseSaveDir = dir;
        }

        public void BrowseVideoSaveDir()
        {
            if (FileDialogExtension.FolderBrowserDialog(out string dir)) VideoSaveDir = dir;
        }

        public void BrowsePhotoSaveDir()
        {
            if (FileDialogExtension.FolderBrowserDialog(out string dir)) PhotoSaveDir = dir;
        }

        public void BrowseMergeVideoSaveDir()
        {
            if (FileDialogExtension.FolderBrowserDialog(out string dir)) MergeVideoSaveDir = dir;
        }

        /// <summary>
        /// 打开本地信号管理
        /// </summary>
        public async Task LocalSignalManager()
        {
            // Shown modally on top of this dialog, so the settings dialog waits until the signal
            // manager closes.
            await this.lifetimeScope.Resolve<IWindowManager>().ShowDialogAsync(this.lifetimeScope.Resolve<LocalSignalManagerViewModel>());
        }

        /// <summary>
        /// 保存到配置文件并关闭；空目录保留原配置
        /// </summary>
        public async Task Submit()
        {
            var config = Setting.Config;
            // Blank or whitespace-only entries are skipped, so the stored directory is kept. For
            // example, clearing the video box leaves the old video directory in place.
            if (!string.IsNullOrWhiteSpace(PatientcaseSaveDir)) config.PatientcaseSaveDir = PatientcaseSaveDir;
            if (!string.IsNullOrWhiteSpace(VideoSaveDir)) config.VideoSaveDir = VideoSaveDir;
            if (!string.IsNullOrWhiteSpace(PhotoSaveDir)) config.PhotoSaveDir = PhotoSaveDir;
            if (!string.IsNullOrWhiteSpace(MergeVideoSaveDir)) config.MergeVideoSaveDir = MergeVideoSaveDir;
            config.Save();
            // Logs the directories actually stored, after blank entries have fallen back to their
            // old values.
            logger.Info($"配置已保存：{config.PatientcaseSaveDir}, {config.VideoSaveDir}, {config.PhotoSaveDir}, {config.MergeVideoSaveDir}");
            // Closing with true reports a positive dialog result to a ShowDialogAsync caller.
            await TryCloseAsync(true);
        }

        public async Task Cancel()
        {
            // Closing with false drops the edits, and nothing is written to the configuration.
            await TryCloseAsync(false);
        }
    }
}
