/*
 * Drives a window that replays one time pin of a loaded patient case and records it to an MP4
 * file. When the view loads, the materials shown at the pin are read from the current case data,
 * positioned, paired with their mosaic overlays and activated as child screens. StartRecord seeks
 * every child to the time bar's shown time, restarts the videos and captures the record area with
 * FFmpeg for a fixed span. Afterwards it can upload the file and a thumbnail through CosAccessor
 * and register them as an asset, or open the publish editor. An Rx interval advances the time bar
 * while playback runs, and closing the screen cancels the recording and disposes that timer.
 */
using AutoMapper;
using Autofac;

using Caliburn.Micro;

using DynamicData;

using VALNOTEC.Client.Models;
using VALNOTEC.Client.Shared;
using VALNOTEC.Client.Shared.Models;
using VALNOTEC.Core.Models;
using VALNOTEC.Core.Models.Dto;

using ObvoDex;

using VALNOTEC.Models;
using VALNOTEC.Widgets;

using NLog;

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

using MaterialType = VALNOTEC.Core.Models.MaterialType;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// All child material screens stay active together, so every item in Items plays and stops at
    /// once; the playback helpers reach them by filtering Items by interface.
    /// </summary>
    public class CaseRecordViewModel : Conductor<IScreen>.Collection.AllActive
    {
        private static NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 录制时长
        /// </summary>
        private static TimeSpan recording_duration = TimeSpan.FromSeconds(30);

        private readonly ILifetimeScope lifetimeScope;
        private readonly HttpAccessor httpAccessor;
        private readonly DataAccessor dataAccessor;
        private readonly WindowAccessor windowAccessor;
        private readonly MaterialFactory materialFactory;

        /// <summary>
        /// A new one is created by each StartRecord; OnDeactivateAsync cancels it when the screen
        /// closes, which makes the pending Task.Delay throw OperationCanceledException.
        /// </summary>
        CancellationTokenSource? recordingCancellation;

        /// <summary>
        /// 病例
        /// </summary>
        private PatientcaseDto? currentPatientcase;

        /// <summary>
        /// 时间图钉
        /// </summary>
        private ThumbtackDetailDto? currentThumbtack;

        /// <summary>
        /// 录制进行中
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// 录制状态
        /// </summary>
        private bool isRecording;

        /// <summary>
        /// 实时预览背景
        /// </summary>
        private ImageSource? realtimeViewBackground;

        /// <summary>
        /// 远程保存目录
        /// </summary>
        private LocateNodeRack? remoteSaveFolder;

        /// <summary>
        /// 保存方式
        /// </summary>
        public SelectorRack<SaveDestination> SaveMode { get; } = new SelectorRack<SaveDestination>(EnumExtension.ToArray<SaveDestination>(), SaveDestination.Local);

        /// <summary>
        /// 保存名称
        /// </summary>
        private string? saveName;

        /// <summary>
        /// 上传发布
        /// </summary>
        private bool publish;

        /// <summary>
        /// Services are resolved once from the Autofac scope; the scope itself is kept to resolve
        /// dialog view models and the COS accessor on demand.
        /// </summary>
        public CaseRecordViewModel(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;

            httpAccessor = lifetimeScope.Resolve<HttpAccessor>();
            dataAccessor = lifetimeScope.Resolve<DataAccessor>();
            windowAccessor = lifetimeScope.Resolve<WindowAccessor>();
            materialFactory = lifetimeScope.Resolve<MaterialFactory>();
        }

        /// <summary>
        /// 时间条
        /// </summary>
        public VALNOTEC.Widgets.Controls.TimeBar? Timebar => (GetView() as CaseRecordView)?.TimeBarCtrl;

        /// <summary>
        /// 病例
        /// </summary>
        public PatientcaseDto? CurrentPatientcase
        {
            get => currentPatientcase;
            set
            {
                // Skips the change notification when the value is unchanged; every property below
                // follows this same compare-then-raise pattern.
                if (Equals(currentPatientcase, value))
                {
                    return;
                }
                currentPatientcase = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentPatientcase)));
            }
        }

        /// <summary>
        /// 时间图钉
        /// </summary>
        public ThumbtackDetailDto? CurrentThumbtack
        {
            get => currentThumbtack;
            set
            {
                if (Equals(currentThumbtack, value))
                {
                    return;
                }
                currentThumbtack = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentThumbtack)));
            }
        }

        /// <summary>
        /// 录制进行中
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                {
                    return;
                }
                isBusy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        /// <summary>
        /// 录制状态
        /// </summary>
        public bool IsRecording
        {
            get => isRecording;
            set
            {
                if (isRecording == value)
                {
                    return;
                }
                isRecording = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRecording)));
            }
        }

        /// <summary>
        /// 实时预览背景
        /// </summary>
        public ImageSource? RealtimeViewBackground
        {
            get => realtimeViewBackground;
            set
            {
                if (Equals(realtimeViewBackground, value))
                {
                    return;
                }
                realtimeViewBackground = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RealtimeViewBackground)));
            }
        }

        /// <summary>
        /// 是否远程保存至我的资料库
        /// </summary>
        public bool CanChangeRemoteFolder(SaveDestination saveMode) => saveMode == SaveDestination.Remote;

        /// <summary>
        /// 远程保存目录
        /// </summary>
        public LocateNodeRack? RemoteSaveFolder
        {
            get => remoteSaveFolder;
            set
            {
                if (Equals(remoteSaveFolder, value))
                {
                    return;
                }
                remoteSaveFolder = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RemoteSaveFolder)));
            }
        }

        /// <summary>
        /// 选择资料库中的目录
        /// </summary>
        [Bindable(true)]
        public async Task ChangeRemoteFolder(SaveDestination saveMode)
        {
            // By Caliburn.Micro's Can-prefix convention, CanChangeRemoteFolder enables this action
            // only when the chosen save mode is Remote.
            var vm = lifetimeScope.Resolve<LocateCaseDirectoryViewModel>();
            // Restricts the picker to full-access directories; the folder is kept only when the
            // dialog returns true and an item is checked, otherwise the previous value stays, and
            // null means the library's default directory is used at upload time.
            vm.DirType = RemoteDirType.FullAccess;
            var result = await windowAccessor.ShowDialogAsync(vm);
            if (result == true && vm.CheckedItem is { } target)
            {
                RemoteSaveFolder = target;
            }
        }

        /// <summary>
        /// 保存名
        /// </summary>
        public string? SaveName
        {
            get => saveName;
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a new name
                // and raises a notification.
                if (string.Equals(saveName, value, StringComparison.Ordinal))
                {
                    return;
                }
                saveName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SaveName)));
            }
        }

        /// <summary>
        /// 上传发布
        /// </summary>
        public bool NeedPublish
        {
            get => publish;
            set
            {
                if (publish == value)
                {
                    return;
                }
                publish = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NeedPublish)));
            }
        }

        /// <summary>
        /// 响应时间条操作
        /// </summary>
        [Bindable(true)]
        public async Task OnTimeBarChangeEvent(Widgets.Interactivity.FunctionEventArgs<DateTime> args)
        {
            // Ignores the event until the view exposes its time bar and while a seek or a
            // recording holds IsBusy, so dragging during recording does not move playback.
            if (Timebar == null)
            {
                return;
            }
            if (IsBusy)
            {
                return;
            }
            var time = args.Info;

            // Seek failures are logged rather than rethrown, and finally clears IsBusy so later
            // time bar events are accepted again.
            try
            {
                IsBusy = true;
                await PlayByTimebarAsync(time);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// 开始录制
        /// </summary>
        [Bindable(true)]
        public async Task StartRecord()
        {
            // Each guard returns silently except a missing case, which shows a toast; an FFmpeg
            // recording process that is already running also blocks a second start.
            if (Timebar == null)
            {
                return;
            }
            if (IsBusy)
            {
                return;
            }

            if (CurrentPatientcase == null)
            {
                windowAccessor.Toast("无法获取病例信息。");
                return;
            }

            if (CurrentThumbtack == null)
            {
                return;
            }

            if (CurrentThumbtack.Time == null)
            {
                return;
            }

            if (FFmpegHelper.IsRecordingProcessRunning)
            {
                return;
            }

            // The MP4 name is SaveName, as filled in by TryLoadAsync, passed through
            // FileHelper.ToValidFileName with an underscore argument; the file goes into the
            // configured video folder.
            var fileName = FileHelper.ToValidFileName(SaveName, "_") + ".mp4";
            var filePath = Path.Combine(Setting.Config.VideoSaveDir, fileName);

            // The time bar position at the start is kept so the bar can be sent back to it once
            // recording ends or fails.
            var shownTime = Timebar.GetShowTime();

            try
            {
                IsBusy = true;
                IsRecording = true;
                // The token is held locally because OnDeactivateAsync cancels the source and then
                // sets the field to null while the delay may still be pending.
                recordingCancellation = new CancellationTokenSource();
                var cancellationToken = recordingCancellation.Token;

                var view_recordArea = this.GetView<CaseRecordView>();
                if (view_recordArea == null)
                {
                    return;
                }

                // The screen rectangle handed to FFmpeg is taken from the view before playback
                // starts.
                var bound = view_recordArea.GetRecordArea();

                // Seeks all children to the shown time and starts the time bar ticker, then
                // restarts the video materials, so the capture begins with the media aligned to
                // that moment.
                await PlayByTimebarAsync(shownTime);

                await ResetPlayAllAsync();

                // Only the Success flag of the FFmpeg call is checked; if it is false, a toast is
                // shown and no file handling happens.
                bool started = FFmpegHelper.ScreenAreaRecord_NoMic_Execute(bound, filePath).Success;
                if (started)
                {
                    // Waiting with the token lets closing the window end the capture early; the
                    // exception goes to the catch that stops FFmpeg and deletes the partial file.
                    await Task.Delay(recording_duration, cancellationToken);

                    await FFmpegHelper.StopRecordingProcessAsync();

                    windowAccessor.Toast("录制完成！");

                    // Playback is stopped and the time bar ticker disposed before any upload, so
                    // media does not keep running behind the dialogs.
                    await StopAllAsync();
                    DestroyAutoUpdateTimer();

                    IsRecording = false;

                    var recordFile = new FileInfo(filePath);
                    // In Remote or publish mode this returns a path; only Local without publish
                    // returns null, which is why the Remote upload can rely on having a thumbnail.
                    string? thumbPath = CreateVideoThumb(recordFile);

                    // 如果是远程模式，需要马上将文件上传至腾讯 cos
                    if (SaveMode.SelectedItem is SaveDestination.Remote)
                    {
                        await PushFileToAssetsAsync(recordFile, thumbPath);
                    }

                    // IsBusy is cleared before the publish editor or the final alert is shown;
                    // finally clears it again on every path.
                    IsBusy = false;

                    // 需要立即上传发布
                    if (NeedPublish)
                    {
                        await EditAndPublishAsync(recordFile, thumbPath);
                    }
                    else
                    {
                        await windowAccessor.AlertAsync("录制完成，文件已保存! ");
                        await TryCloseAsync(true);
                    }

                    // Runs after the window may already have been asked to close.
                    CleanFiles(recordFile);
                }
                else
                {
                    windowAccessor.Toast("无法开始录制");
                }
            }
            catch (OperationCanceledException)
            {
                logger.Info("录制操作取消。");
                // Cancellation and any other error both stop the FFmpeg process and try to delete
                // the output path, so an incomplete recording is not left in the video folder.
                await FFmpegHelper.StopRecordingProcessAsync();

                FileHelper.TryDeleteFile(filePath);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                await FFmpegHelper.StopRecordingProcessAsync();

                FileHelper.TryDeleteFile(filePath);
            }
            finally
            {
                // Runs on every path, including the early return when the view is missing.
                IsRecording = false;
                IsBusy = false;
            }

            // 无论如何，都复位到起始位置
            try
            {
                // Kept in its own try: the time bar is restored and the children stopped only
                // while the screen is still active, and errors here are only logged.
                DestroyAutoUpdateTimer();
                if (Timebar != null && IsActive)
                {
                    Timebar.SetShowTime(shownTime);
                    await StopAllAsync();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Deletes the recorded MP4 only in Remote mode, after it has been uploaded; in Local mode
        /// the file stays in the video folder.
        /// </summary>
        private void CleanFiles(FileInfo videoFile)
        {
            // 临时保存则全部清理
            if (SaveMode.SelectedItem is SaveDestination.Remote)
            {
                if (videoFile.Exists)
                {
                    videoFile.Delete();
                }
            }
        }

        /// <summary>
        /// 生成视频文件的缩略图
        /// </summary>
        private string? CreateVideoThumb(FileInfo videoFile)
        {
            // Local saving without publishing needs no thumbnail, so null is returned; otherwise a
            // JPEG with a random GUID name is written to the temp folder.
            if (SaveMode.SelectedItem is SaveDestination.Local && !NeedPublish)
            {
                return null;
            }

            var thumbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".jpg");
            logger.Trace("即将生成缩略图。thumbPath = {0}, videoPath = {1}", thumbPath, videoFile.FullName);
            // A return value of 0 from GetPicFromVideo is treated as failure and throws, which
            // lands in StartRecord's general catch and deletes the recorded file.
            var r = FFmpegHelper.GetPicFromVideo(videoFile.FullName, thumbPath, "3");
            if (r == 0)
            {
                throw new Exception("Fail capture picture by ffmpeg.");
            }
            return thumbPath;
        }

        /// <summary>
        /// 将指定文件上传至资产目录
        /// </summary>
        private async Task PushFileToAssetsAsync(FileInfo file, string? thumbPath)
        {
            var cos = lifetimeScope.Resolve<CosAccessor>();
            // The object key is the user's Mobile field, a slash, a new GUID and the video's
            // extension, e.g. "<mobile>/<guid>.mp4"; the thumbnail key below swaps only the
            // extension, giving "<mobile>/<guid>.jpg".
            var cosPath = $"{httpAccessor.UserInfo.Mobile}/{Guid.NewGuid()}{file.Extension}";

            // The video is uploaded first, and the thumbnail only after that succeeds; a failure
            // of either throws with the key that failed.
            if (await cos.UploadObjectAsync(file.FullName, cosPath))
            {
                var cosThumbPath = Path.ChangeExtension(cosPath, ".jpg");
                if (!await cos.UploadObjectAsync(thumbPath, cosThumbPath))
                {
                    throw new Exception("上传至腾讯cos失败。file = " + cosThumbPath);
                }
                Guid folderId;
                // With no folder picked, the material library's default directory is fetched, and
                // a non-success response throws before any asset is created; the asset is then
                // registered with the file length cast to int and the fixed recording duration.
                if (RemoteSaveFolder == null)
                {
                    var directory = await httpAccessor.GetMaterialLibraryDirectory();
                    directory.EnsureSuccessStatusCode();
                    folderId = directory.Data.DirectoryId;
                }
                else
                {
                    folderId = RemoteSaveFolder.Id;
                }
                (await httpAccessor.CreateMaterialAssetFile(cosPath, file.NameWithoutExtension(), AssetResourceType.Video, (int)file.Length, folderId, recording_duration.TotalSeconds, cosThumbPath)).EnsureSuccessStatusCode();
            }
            else
            {
                throw new Exception("上传至腾讯cos失败。file = " + cosPath);
            }
        }

        /// <summary>
        /// 打开视频发布编辑页，并发布
        /// </summary>
        private async Task EditAndPublishAsync(FileInfo recordFile, string? thumbPath)
        {
            // The editor receives the local file, the thumbnail path and a title made of the case
            // name and pin name; this screen closes only when the editor dialog returns true.
            var vm = lifetimeScope.Resolve<CaseShareEditViewModel>();

            vm.RecordFile = recordFile;
            vm.ThumbPath = thumbPath;
            // The null-forgiving operators rely on StartRecord having checked both values before
            // recording.
            vm.CaseTitle = CurrentPatientcase!.CaseName + "_" + CurrentThumbtack!.Name;

            var result = await windowAccessor.ShowDialogAsync(vm);
            if (result == true)
            {
                await TryCloseAsync(true);
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        [Bindable(true)]
        public async Task Exit()
        {
            // Passes false as the close result; OnDeactivateAsync then cancels any recording in
            // progress.
            await TryCloseAsync(false);
        }

        /// <summary>
        /// 触发到起始状态
        /// </summary>
        private async Task StopAllAsync()
        {
            // Stops every child implementing IStopAsync concurrently; exceptions are not caught
            // here, so both callers run it inside a try.
            await Task.WhenAll(
                Items.OfType<IStopAsync>()
                     .Select(dd => dd.StopAsync())
            );
        }

        /// <summary>
        /// 将所有媒体挂载至重头播放状态
        /// </summary>
        private async Task ResetPlayAllAsync()
        {
            try
            {
                // Only video materials are restarted; an error from any child is logged and
                // swallowed, so recording still proceeds.
                var children = Items.OfType<VideoMaterialViewModel>().ToArray();
                if (children.HaveItems())
                {
                    await Task.WhenAll(
                        children.Select(
                            async dd =>
                            {
                                await dd.TryResetPlayAsync();
                                return dd;
                            }
                        )
                    );
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 将所有可播放媒体挂载至指定时间
        /// </summary>
        private async Task PlayByTimebarAsync(DateTime time)
        {
            // Order matters: the old ticker is disposed first so it cannot overwrite the time bar
            // while children seek, and the new ticker starts counting only after seeking
            // completes.
            DestroyAutoUpdateTimer();
            await ResetAllPlaybackAsync(time);
            ResetTimeBarUpdateObserver(time);
        }

        /// <summary>
        /// 将所有可播放媒体挂载至指定时间
        /// </summary>
        private async Task ResetAllPlaybackAsync(DateTime time)
        {
            try
            {
                // Children whose CanPlay is false are skipped; all others seek to the same time in
                // parallel, and a failure is logged without reaching the caller.
                var children = Items.OfType<IPlayByTimeAsync>().ToArray();
                if (children.HaveItems())
                {
                    await Task.WhenAll(
                        children.Where(dd => dd.CanPlay)
                                .Select(
                                    async dd =>
                                    {
                                        await dd.PlayAsync(time);
                                        return dd;
                                    }
                                )
                    );
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 重置时间轴自动更新观察者
        /// </summary>
        private void ResetTimeBarUpdateObserver(DateTime fromTime)
        {
            // Any previous subscription is disposed so that only one ticker drives the time bar.
            timeBarUpdateObserver?.Dispose();
            timeBarUpdateObserver = null;

            // Each tick computes the shown time from wall-clock time elapsed since subscribing,
            // e.g. fromTime 10:00:00 and a tick 3 s later gives 10:00:03, so tick timing does not
            // accumulate error.
            var startTime = DateTime.Now;
            // Results with a year of 1753 or earlier are dropped, and updates are marshalled to
            // the dispatcher before setting the time bar; errors go to trace output, so one
            // failure does not end the subscription.
            timeBarUpdateObserver = Observable.Interval(TimeSpan.FromSeconds(1))
                                              .Select(_ => fromTime + (DateTime.Now - startTime))
                                              .Where(tt => tt.Year > 1753)
                                              .ObserveOnDispatcher()
                                              .Subscribe(
                                                  tt =>
                                                  {
                                                      try
                                                      {
                                                          if (Timebar is { } timeBar)
                                                          {
                                                              this.OnUIThread(() => timeBar.SetShowTime(tt));
                                                          }
                                                      }
                                                      catch (Exception ex)
                                                      {
                                                          System.Diagnostics.Trace.TraceError(ex.Message);
                                                      }
                                                  }
                                              );
        }

        /// <summary>
        /// 时间条自动更新计时器
        /// </summary>
        private IDisposable? timeBarUpdateObserver;

        /// <summary>
        /// Shared teardown for the ticker, called before seeking, after recording and on close.
        /// </summary>
        private void DestroyAutoUpdateTimer()
        {
            timeBarUpdateObserver?.Dispose();
            timeBarUpdateObserver = null;
        }

        /// <summary>
        /// Shows the material file as the preview background when it exists on disk and clears it
        /// otherwise; a load error is logged as a warning and also clears it.
        /// </summary>
        private void SetBackground(string filePath)
        {
            try
            {
                var fullPath = dataAccessor.GetMaterialFile(filePath);
                if (File.Exists(fullPath))
                {
                    RealtimeViewBackground = ImageHelper.FromPath(fullPath);
                }
                else
                {
                    RealtimeViewBackground = null;
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "加载场景背景图失败。file = {0}", filePath);
                RealtimeViewBackground = null;
            }
        }

        /// <summary>
        /// Needs loaded case data and a chosen pin, reports either one missing with a toast, and
        /// logs any later failure.
        /// </summary>
        private async Task TryLoadAsync()
        {
            await Task.CompletedTask;
            try
            {
                if (!dataAccessor.IsLoaded)
                {
                    windowAccessor.Toast("未指定病例文件，无法加载。");
                    return;
                }
                if (CurrentThumbtack == null)
                {
                    windowAccessor.Toast("未指定时间图钉，无法加载。");
                    return;
                }

                // The null-forgiving operator relies on IsLoaded being true.
                var worker = dataAccessor.CurrentEbsx!.Worker;

                CurrentPatientcase = worker.GetSingle<PatientcaseDto>();

                // Default save name, e.g. case "CaseA" and pin "Pin1" at 14:05:09 give
                // "CaseA_Pin1_140509"; with no case record, the case part is empty.
                SaveName = $"{CurrentPatientcase?.CaseName}_{CurrentThumbtack.Name}_{DateTime.Now:HHmmss}";

                if (CurrentPatientcase?.Background != null)
                {
                    var fullPath = dataAccessor.GetMaterialFile(CurrentPatientcase.Background);
                    SetBackground(fullPath);
                }

                // The pin is drawn on the time bar, and the bar jumps to its time, only when both
                // the bar and the pin time exist.
                if (Timebar is { } timebar && CurrentThumbtack.Time is { } thumbTackTime)
                {
                    timebar.AddThumbtack(CurrentThumbtack.Id, CurrentThumbtack.Name, thumbTackTime);
                    timebar.SetShowTime(thumbTackTime);
                }

                // Only materials with a visible location at this pin are loaded; mosaic materials
                // are left out here because they are joined to their host material below.
                var shownMaterialIds = CurrentThumbtack.MaterialLocations.Where(mm => mm is { IsHidden: false }).Select(mm => mm.MaterialId);
                var materials = worker.GetMany<MaterialDto>(dd => shownMaterialIds.Contains(dd.Id)
                                                                  && dd.Type != MaterialType.Mosaic
                ).ToArray();

                // Copies each location's rectangle onto the first loaded material with the same
                // id; locations whose material was not loaded find no match.
                foreach (var location in CurrentThumbtack.MaterialLocations)
                {
                    materials.Where(dd => dd.Id == location.MaterialId)
                             .ForFirst(
                                 dd =>
                                 {
                                     dd.Left = location.Left;
                                     dd.Top = location.Top;
                                     dd.Height = location.Height;
                                     dd.Width = location.Width;
                                 }
                             );
                }

                // The cast expects every mosaic-type record to be a MosaicMaterial.
                var mosaics = worker.GetMany<MaterialDto>(dd => dd.Type == MaterialType.Mosaic).Cast<MosaicMaterial>().ToArray();

                // Left outer join: a material without mosaics gets a null mosaic, and a material
                // with two matching mosaics yields two view models.
                var materialViewModels = from dd in materials
                                         join mo in mosaics
                                             on dd.Id equals mo.ForeignMaterialId into materialMosaics
                                         from mo in materialMosaics.DefaultIfEmpty()
                                         select NewMaterialViewModel(dd, mo);

                // Activates all view models as children, then seeks every playable child to the
                // pin time and restarts the videos so the preview opens at the pin.
                await this.ActivateManyAsync(materialViewModels);

                {
                    await ResetAllPlaybackAsync(CurrentThumbtack.Time.Value);
                    await ResetPlayAllAsync();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        #region 材料

        /// <summary>
        /// Every material view model is created with IsReadonly set.
        /// </summary>
        private MaterialViewModel NewMaterialViewModel(MaterialDto material, MosaicMaterial? mosaic = null)
        {
            var vm = materialFactory.CreateMaterialViewModel(material, mosaic);
            vm.IsReadonly = true;
            return vm;
        }

        #endregion

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // The load is started without awaiting because OnViewLoaded is synchronous;
            // TryLoadAsync's own try/catch logs its failures.
            TryLoadAsync();
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Only a real close cancels the recording and disposes the ticker; a deactivation
            // without closing leaves both running.
            if (close)
            {
                recordingCancellation?.Cancel();
                recordingCancellation = null;

                DestroyAutoUpdateTimer();
            }
            await base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
