/*
 * Keeps the open case's scene in step with its local store and with the cloud. TryLoadAsync reads
 * the case, pins and materials from dataAccessor.CurrentEbsx.Worker into Thumbtacks and
 * RealtimeScreen. SaveCourseware writes them back, and CloseValnotecAsync empties everything
 * again. Both TryLoadAsync and SaveCourseware hold valnotecLocker, and a three-minute timer calls
 * TrySaveCourseware while an unpacked case owned by the logged-in user is open. Selecting a pin
 * goes through ClickThumbtack, which publishes ThumbtackChangedMsg and plays the pin's voice file.
 * CheckSync and SyncPutDataAndFileAsync compare edit times with the server and push or pull the
 * case.
 */
using AutoMapper;
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Client;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Core.Models;
using MethodDecorator.Fody.Interfaces;
using NeoSmart.AsyncLock;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 用于维度端的病例场景控制。
    /// </summary>
    public class SceneViewModel : Screen, IHandle<ShellKeyMsg>, IHandle<DeletePatientcaseMsg>, IHandle<LoginStateChangedMsg>
    {
        #region -- Fields --
        readonly ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        readonly ILifetimeScope lifetimeScope;
        readonly IEventAggregator eventAggregator;
        readonly WindowAccessor windowAccessor;
        readonly DataAccessor dataAccessor;
        readonly HttpAccessor httpAccessor;
        readonly MaterialFactory materialFactory;
        readonly MaterialSyncAccessor materialSyncAccessor;
        readonly IMapper mapper;
        /// <summary>
        /// Set by TryLoadAsync and cleared by CloseValnotecAsync. While set and packed, it stops
        /// auto-save, cloud binding and sync checks.
        /// </summary>
        CoursewareInfo currentCourseware;
        VALNOTEC.Core.Models.PatientcaseDto currentPatientcase;
        ThumbtackRack checkedThumbtackRack;
        /// <summary>
        /// Goes false while ClickThumbtack publishes a pin change. CanClickThumbtack reads it, so
        /// pin clicks and key navigation are ignored during that time.
        /// </summary>
        bool isTimeBarEnabled = true;
        string caseName;
        IEnumerable<MosaicRack> mosaics;
        Action<DateTime, string> renameThumback;
        /// <summary>
        /// Re-entry guard for CheckSync. A second call that arrives while the first is still
        /// awaiting the server returns at once.
        /// </summary>
        bool isCheckSyncBusy;
        /// <summary>
        /// Timer subscription made by CreateAutoSaveObserver. It is disposed on close, on a new
        /// load and on deactivation.
        /// </summary>
        IDisposable autoSaveObserver;
        /// <summary>
        /// Edit times at or before this date count as unset. When either side is unset, CheckSync
        /// skips the comparison and pushes the local case.
        /// </summary>
        readonly DateTime validMinEditTime = new DateTime(2000, 1, 1);
        /// <summary>
        /// Held by both SaveCourseware and TryLoadAsync, so a timed save cannot run while a load is
        /// still filling the pins and materials.
        /// </summary>
        readonly AsyncLock valnotecLocker = new AsyncLock();
        /// <summary>
        /// Re-entry guard for SyncPutDataAndFileAsync. It is reset in a finally block, so a failed
        /// push does not leave it set.
        /// </summary>
        bool isBuzySyncPutDataAndFileAsync = false;
        #endregion -- Fields --

        #region -- Ctor --

        /// <summary>
        /// Create a new instance of <see cref="SceneViewModel"/>.
        /// </summary>
        public SceneViewModel(ILifetimeScope lifetimeScope,
            IEventAggregator eventAggregator,
            WindowAccessor windowAccessor,
            DataAccessor dataAccessor,
            HttpAccessor httpAccessor,
            RealtimeViewModel realtimeViewModel,
            MaterialFactory materialFactory)
        {
            this.lifetimeScope = lifetimeScope;
            this.eventAggregator = eventAggregator;
            this.windowAccessor = windowAccessor;
            this.dataAccessor = dataAccessor;
            this.httpAccessor = httpAccessor;
            this.materialFactory = materialFactory;
            this.materialSyncAccessor = lifetimeScope.Resolve<MaterialSyncAccessor>();
            this.mapper = lifetimeScope.Resolve<IMapper>();
            this.RealtimeScreen = realtimeViewModel;
        }
        #endregion -- Ctor --

        #region 公共属性

        /// <summary>
        /// Pins in list order. TryLoadAsync appends them sorted by time, but AddThumb and
        /// CloneThumb append at the end. Callers that need time order, such as
        /// GetNeedJumpThumbtack, sort for themselves.
        /// </summary>
        public BindableCollection<ThumbtackRack> Thumbtacks { get; } = new BindableCollection<ThumbtackRack>();
        /// <summary>
        /// 当前病例。
        /// </summary>
        public VALNOTEC.Core.Models.PatientcaseDto CurrentPatientcase
        {
            get => currentPatientcase;
            private set
            {
                currentPatientcase = value;
                NotifyOfPropertyChange(() => CurrentPatientcase);
            }
        }

        public ThumbtackRack CheckedThumbtackRack
        {
            get { return checkedThumbtackRack; }
            private set
            {
                // The equality check skips redundant change notifications when the same pin is
                // selected again.
                if (Equals(checkedThumbtackRack, value))
                    return;
                checkedThumbtackRack = value;
                NotifyOfPropertyChange(() => CheckedThumbtackRack);
            }
        }

        public bool IsTimeBarEnabled
        {
            get => this.isTimeBarEnabled;
            set
            {
                if (this.isTimeBarEnabled == value)
                    return;
                this.isTimeBarEnabled = value;
                // CanClickThumbtack is derived from this flag, so it is notified too. Caliburn
                // then re-evaluates the guard on bound ClickThumbtack actions.
                NotifyOfPropertyChange(() => CanClickThumbtack);
                NotifyOfPropertyChange(() => IsTimeBarEnabled);
            }
        }


        /// <summary>
        /// 病例名称。
        /// </summary>
        public string Name
        {
            get { return caseName; }
            set
            {
                if (string.Equals(caseName, value, StringComparison.Ordinal))
                    return;
                caseName = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        /// <summary>
        /// 当前所有马赛克列表。
        /// </summary>
        public IEnumerable<MosaicRack> Mosaics
        {
            get => mosaics;
            set
            {
                if (Equals(Mosaics, value))
                    return;
                mosaics = value;
                NotifyOfPropertyChange(() => Mosaics);
            }
        }

        public Action<DateTime, string> RenameThumback
        {
            get => renameThumback;
            set
            {
                if (Equals(RenameThumback, value))
                    return;
                renameThumback = value;
                NotifyOfPropertyChange(() => RenameThumback);
            }
        }


        public RealtimeViewModel RealtimeScreen { get; }
        #endregion 公共属性

        #region 事件
        public void SelectSingleMaterial(MaterialViewModel material)
        {
            RealtimeScreen.SelectedMaterial = material;
        }

        /// <summary>
        /// Moves from a single selection to the checked set. The selection is a deferred Where
        /// query, so handlers see whichever items are checked at the moment they enumerate it.
        /// </summary>
        public async Task MaterialIsCheckedChanged()
        {
            RealtimeScreen.SelectedMaterial = null;
            var selecteds = RealtimeScreen.Items.Where(dd => dd.IsChecked);

            await eventAggregator.PublishOnUIThreadAsync(new RealtimeScreenSelectMeterialMsg(null, selecteds));
        }

        [Bindable(true)]
        public async Task ConfirmHideMaterial(MaterialViewModel material)
        {
            if (RealtimeScreen is null)
                return;
            // A view model without a material is ignored rather than passed on to RealtimeScreen.
            if (material?.Material is null)
                return;

            try
            {
                await RealtimeScreen.HideMaterial(material);
            }
            catch (Exception exc)
            {
                // Hide failures are only logged. DeleteMaterial, below, also shows an alert.
                logger.Error(exc);
            }
        }

        [AppDataCapture(AppDataCaptureOperationType.DeleteMaterial)]
        [Bindable(true)]
        public async Task DeleteMaterial(MaterialViewModel material)
        {
            if (RealtimeScreen is null)
                return;
            if (material?.Material is null)
                return;

            try
            {
                await RealtimeScreen.DeleteMaterialAsync(material);
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                await eventAggregator.PublishOnUIThreadAsync(new AlertMsg(exc.Message, "删除场景发生错误"));
            }
        }
        #endregion 事件

        #region -- 病例加载 --

        /// <summary>
        /// Finds the latest pin at or before the given time, sorting by time descending. It selects
        /// that pin without publishing ThumbtackChangedMsg and returns true only when the selection
        /// changed. Example with pins at 10:00 and 10:05: a time of 10:03 gives the 10:00 pin, and
        /// 09:59 gives null and false. A pin with no time never matches, because a comparison with
        /// null is false. If that pin was already selected, rack is still set but the result is
        /// false.
        /// </summary>
        internal bool GetNeedJumpThumbtack(DateTime time, out ThumbtackRack rack)
        {
            if (CanClickThumbtack)
                foreach (var item in this.Thumbtacks.OrderByDescending(dd => dd.ThumbtackTime))
                {
                    if (time >= item.ThumbtackTime)
                    {
                        rack = item;
                        var ret = this.CheckedThumbtackRack != item;
                        if (ret)
                            this.CheckedThumbtackRack = item;
                        return ret;
                    }
                }
            rack = null;
            return false;
        }

        [Bindable(true)]
        public async Task CloneThumb(ThumbtackRack thumbtack)
        {
            if (thumbtack is null)
                return;

            var vm = this.lifetimeScope.Resolve<EditThumbtackViewModel>();
            vm.DisplayName = "复制图钉";
            // The source pin must have a time, because .Value throws InvalidOperationException on
            // a pin without one.
            vm.Time = thumbtack.ThumbtackTime.Value;
            vm.Message = thumbtack.Notes;
            if (await windowAccessor.ShowDialogAsync(vm) == true)
            {
                // The copy and each of its material locations get fresh ids, and every location is
                // pointed at the new pin id. Without this the copy would share ids with the
                // source, and SaveCourseware's HaveGuidIdEqualityComparer step would drop one of
                // them.
                var thumb = thumbtack.Thumbtack.DeepCopy();
                thumb.Id = Guid.NewGuid();
                thumb.Time = vm.Time;
                thumb.CreateTime = DateTime.Now;
                thumb.Name = vm.Message;
                foreach (var item in thumb.MaterialLocations)
                {
                    item.Id = Guid.NewGuid();
                    item.ThumbTackId = thumb.Id;
                }
                var rack = new ThumbtackRack(thumb);
                // The copy goes to the end of the list, the timeline is told through
                // AddThumbtackMsg, and then the copy becomes the selected pin through
                // ClickThumbtack.
                this.Thumbtacks.Add(rack);
                await eventAggregator.PublishOnUIThreadAsync(new AddThumbtackMsg(thumb.Id, thumb.Name, thumb.Time.Value));
                await ClickThumbtack(rack);
            }
        }
        [Bindable(true)]
        public async Task EditThumb(ThumbtackRack thumbtack)
        {
            var screen = this.lifetimeScope.Resolve<EditThumbtackViewModel>();
            screen.DisplayName = "编辑图钉";
            screen.Message = thumbtack.Notes;
            if (thumbtack.ThumbtackTime.HasValue)
                screen.Time = thumbtack.ThumbtackTime.Value;
            // The pin is changed in place and keeps its position in Thumbtacks, even when its time
            // moves past other pins.
            if (await windowAccessor.ShowDialogAsync(screen) == true)
            {
                thumbtack.Notes = screen.Message;
                thumbtack.ThumbtackTime = screen.Time;
                await eventAggregator.PublishOnUIThreadAsync(new EditThumbtackMsg(thumbtack));
            }
        }

        public async Task DeleteThumb(ThumbtackRack thumbtack)
        {
            if (thumbtack is null)
                return;

            if (await windowAccessor.ConfirmAsync(thumbtack.Notes, "删除图钉"))
            {
                // The index is read before removal, so afterwards it points at the pin that
                // followed. With A, B, C and B selected, deleting B selects C. Deleting a selected
                // C finds nothing at that index and falls back to B.
                var index = Thumbtacks.IndexOf(thumbtack);
                if (Thumbtacks.Remove(thumbtack))
                {
                    await eventAggregator.PublishOnUIThreadAsync(new DeleteThumbtackMsg(thumbtack));

                    // Deleting the last pin also removes every material from the scene.
                    if (Thumbtacks.IsNullOrEmpty())
                    {
                        if (RealtimeScreen != null)
                            await RealtimeScreen.DeleteAllMaterialsAsync();
                    }
                    else if (this.CheckedThumbtackRack == thumbtack)
                    {
                        // Only the selected pin's removal moves the selection. Deleting any other
                        // pin leaves it as it is.
                        if (Thumbtacks.TryGetElement(index, out var rack))
                        {
                            await this.ClickThumbtack(rack);
                        }
                        else if (Thumbtacks.TryGetElement(index - 1, out var previousRack))
                        {
                            await this.ClickThumbtack(previousRack);
                        }
                    }
                    windowAccessor.Toast("删除图钉成功");
                }
            }
        }
        #endregion ==> 图钉 END <==


        #region ==> 分享 BEGIN <==
        bool canRecordAndShare = true;

        public bool CanRecordAndShare
        {
            get { return canRecordAndShare; }
            set
            {
                if (Equals(canRecordAndShare, value))
                    return;
                canRecordAndShare = value;
                NotifyOfPropertyChange(() => CanRecordAndShare);
            }
        }

        public async Task RecordAndShare(ThumbtackRack thumbtack)
        {
            try
            {
                // The button stays disabled for the whole call. The finally block turns it back on
                // after the early returns and after errors as well.
                CanRecordAndShare = false;
                if (thumbtack is null)
                    return;
                if (FFmpegHelper.IsRecordingProcessRunning)
                {
                    windowAccessor.Toast("录制正在运行，请勿重复操作");
                    return;
                }

                // Order before the recording dialog: pause the time bar, stop all materials, then
                // request a save. The time bar resumes only after the dialog closes. If any step
                // throws, the error is shown and no resume message is sent.
                await eventAggregator.PublishOnUIThreadAsync(new PauseResumeTimeBarMsg(false));
                await RealtimeScreen.StopAllAsync();
                await eventAggregator.PublishOnUIThreadAsync(new SaveCoursewareMsg());
                Trace.TraceInformation("录屏前暂停和保存完成，即将显示录屏窗体。");

                var vm = this.lifetimeScope.Resolve<CaseRecordViewModel>();
                vm.CurrentThumbtack = thumbtack.Thumbtack;
                await windowAccessor.ShowDialogAsync(vm);
                await eventAggregator.PublishOnUIThreadAsync(new PauseResumeTimeBarMsg(true));
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                await windowAccessor.AlertAsync(exc.Message, "错误");
            }
            finally
            {
                CanRecordAndShare = true;
            }
        }
        #endregion ==> 分享 END <==

        #region -- 图钉事件方法 --
        /// <summary>
        /// The caller supplies the pin id and time. Without an open case nothing happens.
        /// </summary>
        public async Task AddThumb(
            Guid guid,
            DateTime thumbDateTime,
            string notes,
            string voiceFileName = null)
        {
            if (CurrentPatientcase is null)
                return;

            await Task.CompletedTask;

            var thumb = new ThumbtackDetailDto
            {
                Id = guid,
                PatientcaseId = this.CurrentPatientcase.Id,
                CreateTime = DateTime.Now,
                Name = notes,
                Time = thumbDateTime,
                VoiceUrl = voiceFileName,
                MaterialLocations = new List<MaterialLocationDto>()
            };

            if (!String.IsNullOrEmpty(voiceFileName))
            {
                // When logged in, the voice file is stored under the object key from
                // CombineFileObjectKey and queued for upload if it is not there yet. Offline, only
                // its file name is kept.
                var voiceFileKey = httpAccessor.IsLogin
                    ? this.httpAccessor.CombineFileObjectKey(voiceFileName)
                    : Path.GetFileName(voiceFileName);
                thumb.VoiceUrl = voiceFileKey;
                if (this.httpAccessor.IsLogin)
                    this.dataAccessor.CurrentEbsx.Worker.PutFileSyncIfNotExist(thumb.VoiceUrl);
            }

            var rack = new ThumbtackRack(thumb);
            // Every current material gets a location entry for the new pin and is pointed at it.
            // The pin is then appended and selected without publishing ThumbtackChangedMsg.
            this.RealtimeScreen.Items.Apply(dd =>
            {
                rack.EnsureMaterialLocationExist(dd);
                dd.CheckedThumbtack = rack;
            });

            Thumbtacks.Add(rack);
            this.CheckedThumbtackRack = rack;
        }

        /// <summary>
        /// Caliburn guard for ClickThumbtack. It also gates GetNeedJumpThumbtack and key
        /// navigation.
        /// </summary>
        public bool CanClickThumbtack => this.IsTimeBarEnabled;

        [AppDataCapture(AppDataCaptureOperationType.TimeLine)]
        [Bindable(true)]
        public async Task ClickThumbtack(ThumbtackRack thumbtack)
        {
            // The selection is set even for null or while clicks are disabled. Only the publish
            // and the voice playback depend on the guard.
            CheckedThumbtackRack = thumbtack;
            if (thumbtack is not null && CanClickThumbtack)
            {
                try
                {
                    // Clicks are disabled while handlers react to the change and re-enabled in
                    // finally. If a handler throws, the exception escapes here and the voice is
                    // not played.
                    IsTimeBarEnabled = false;
                    await eventAggregator.PublishOnUIThreadAsync(new ThumbtackChangedMsg(thumbtack));
                }
                finally
                {
                    IsTimeBarEnabled = true;
                }
                var voice = thumbtack.Thumbtack.VoiceUrl;
                if (voice != null)
                {
                    // Playback runs on a pool thread and is not awaited. A missing file logs a
                    // warning, and any exception is logged instead of reaching the caller.
                    Task.Run(() =>
                    {
                        try
                        {
                            var voicePath = this.dataAccessor.GetMaterialFile(voice);
                            if (File.Exists(voicePath))
                            {
                                AccShoudPlayService.Instance.Play(voicePath);
                            }
                            else
                            {
                                logger.Warn("无法获取讲解图钉音频文件：" + voice);
                            }
                        }
                        catch (Exception exc)
                        {
                            logger.Error(exc);
                        }
                    });
                }
            }
        }
        #endregion -- 图钉事件方法 --

        #region -- 病例相关方法 --
        /// <summary>
        /// 当前待打开病例不在云端。
        /// </summary>
        internal async Task TryOfflineToSyncPatient()
        {
            // Binds a case that exists only locally (empty UserName) to the logged-in account. The
            // server creates a case, and the local case takes the server's id, author and the
            // user's mobile. It skips packed cases, logged-out users and users without a mobile.
            var worker = this.dataAccessor.CurrentEbsx.Worker;
            var patientcase = worker.GetSingle<PatientcaseDto>();
            if (patientcase is null)
                return;
            if (!string.IsNullOrEmpty(patientcase.UserName) || !this.httpAccessor.IsLogin)
                return;
            if (this.currentCourseware != null && this.currentCourseware.IsPacked)
                return;

            var mobile = this.httpAccessor.UserInfo.Mobile;
            if (mobile is null)
                return;
            try
            {
                if (string.IsNullOrEmpty(patientcase.CaseName))
                {
                    this.windowAccessor.Toast(patientcase.CaseName + "不能为空");
                    return;
                }

                var boundCase = await this.httpAccessor.InsertPatientcaseAsync(patientcase.CaseName);
                // Both queries are deferred, so they are enumerated later, after the id change,
                // over the items current at that moment.
                var materials = this.RealtimeScreen.Items.Select(dd => dd.Material);
                var thumbtacks = this.Thumbtacks.Select(dd => dd.Thumbtack);

                var oldId = patientcase.Id;
                // The case takes the server id. The old id is kept in oldId to remove the old local
                // meta entry.
                patientcase.Id = boundCase.Id;
                patientcase.UserName = mobile;
                patientcase.AuthorId = boundCase.AuthorId;

                var fileKeys = new List<string>();
                // Each file reference becomes mobile + "/" + file name and is collected for
                // upload. With mobile "u1", a background of "D:\cases\bg.png" becomes "u1/bg.png".
                if (!String.IsNullOrEmpty(patientcase.Background))
                {
                    patientcase.Background = mobile + "/" + Path.GetFileName(patientcase.Background);
                    fileKeys.Add(patientcase.Background);
                }
                // The case record is rewritten under its new id, and the local meta entry is moved
                // from oldId to the new id.
                worker.ResetSingle(patientcase);
                this.dataAccessor.DeleteEbsxLocalMeta(oldId);

                this.dataAccessor.UpsertEbsxLocalMeta(new LocalMetaCacheInfo
                {
                    Id = patientcase.Id,
                    Author = patientcase.UserName,
                    Name = patientcase.CaseName,
                    ValnotecPath = worker.ValnotecFile
                });


                // Materials and pins are changed only as in-memory objects here. This method
                // writes just the case record with ResetSingle.
                foreach (var item in materials)
                {
                    item.PatientcaseId = boundCase.Id;
                    if (item is FileMaterial fileMaterial && fileMaterial.Urls.HaveItems())
                    {
                        var urls = fileMaterial.Urls.Select(dd => mobile + "/" + Path.GetFileName(dd));
                        fileMaterial.Urls = urls.ToList();
                        fileKeys.AddRange(fileMaterial.Urls);
                    }
                }
                foreach (var item in thumbtacks)
                {
                    item.PatientcaseId = boundCase.Id;
                    if (String.IsNullOrEmpty(item.VoiceUrl))
                        continue;
                    item.VoiceUrl = mobile + "/" + Path.GetFileName(item.VoiceUrl);
                    fileKeys.Add(item.VoiceUrl);
                }

                // Queues every collected key for upload: background, material files and pin
                // voices.
                worker.PutFileSyncIfNotExist(fileKeys);
            }
            catch (Exception exc)
            {
                this.logger.Error(exc);
                this.windowAccessor.Toast("错误：" + exc.Message);
                return;
            }
        }
        /// <summary>
        /// 删除病例。
        /// </summary>
        internal async Task DeletePatientCase()
        {
            // Uses the in-memory case, because CloseValnotecAsync sets CurrentPatientcase to null.
            var patientcase = CurrentPatientcase;
            if (patientcase is null)
                return;

            // Decided before CloseValnotecAsync clears the current case. The cloud copy is deleted only
            // when the logged-in user owns it.
            var needDeleteCloud = !string.IsNullOrEmpty(patientcase.UserName)
                && this.httpAccessor.IsLogin
                && patientcase.UserName == this.httpAccessor.UserInfo.Mobile;

            if (await windowAccessor.ConfirmAsync(patientcase.CaseName + "\n同时会删除本地已存在的数据", "删除病例", MessageBoxImage.Exclamation))
            {
                // The store is closed before its folder is removed. While this view model is
                // active, it also receives the published DeletePatientcaseMsg, and its handler
                // removes the local meta entry.
                await CloseValnotecAsync();
                await DelPatientcaseFolder(patientcase.Id);
                await eventAggregator.PublishOnUIThreadAsync(new DeletePatientcaseMsg(
                    patientcase.Id, patientcase.CaseName));

                if (needDeleteCloud)
                {
                    // The cloud copy is deleted last. If that fails, only a toast is shown, and
                    // the local data is already gone.
                    var response = await this.httpAccessor.DeletePatientcaseAsync(patientcase.Id);
                    if (response.StatusCode != ConstValue.SuccessCode)
                    {
                        windowAccessor.Toast("云端病例" + patientcase.CaseName + "删除失败;" + response.StatusMessage);
                    }
                }
            }
        }

        internal async Task SaveCourseware(bool needToast = false)
        {
            // Skips quietly when nothing is loaded, there is no scene or case, or the case is
            // packed (unless App.Data.EbsxKeepEdit is set). It throws when the store has no case
            // record.
            using var lsg = await valnotecLocker.LockAsync();
            if (!this.dataAccessor.IsLoaded)
                return;
            if (this.RealtimeScreen == null)
                return;
            if (this.CurrentPatientcase == null)
                return;
            if (!App.Data.EbsxKeepEdit && this.currentCourseware != null && this.currentCourseware.IsPacked)
                return;   // 已封包的病例不做自动保存

            var worker = this.dataAccessor.CurrentEbsx.Worker;
            // Reads the case from the store rather than CurrentPatientcase. The stored record
            // replaces CurrentPatientcase at the end.
            var patientcase = worker.GetSingle<VALNOTEC.Core.Models.PatientcaseDto>();
            if (patientcase is null)
                throw new NullReferenceException(Core.Properties.Resources.SDataCorrupt);

            // 保存病例场景信息
            var itemMaterials = RealtimeScreen.Items.Select(dd => dd.Material).ToArray();
            // Items with strokes add a separate mosaic material. Distinct keeps the first of any
            // equal ids, so a scene material wins over a mosaic that shares its id.
            var mosaicMaterials = RealtimeScreen.Items.Where(dd => dd.Strokes.HaveItems()).Select(dd => dd.GetMosaicMaterial());

            var materials = itemMaterials.Concat(mosaicMaterials)
                .Distinct(new HaveGuidIdEqualityComparer<MaterialDto>()).ToArray();
            materials.Apply(dd => dd.PatientcaseId = patientcase.Id);
            // ResetMany writes the full sets of materials and pins collected from the scene.
            worker.ResetMany(materials);
            var thumbtacks = Thumbtacks.Select(dd => dd.Thumbtack).Distinct(new HaveGuidIdEqualityComparer<ThumbtackDetailDto>()).ToArray();
            worker.ResetMany(thumbtacks);
            // The edit time is stamped only for local-only cases or when logged out. Otherwise the
            // time set by the last server push stays, and CheckSync compares against it.
            if (patientcase.UserName == null || !this.httpAccessor.IsLogin)
                patientcase.LastEditTime = DateTime.Now;
            worker.Update(patientcase);

            CurrentPatientcase = patientcase;

            if (needToast)
                windowAccessor.Toast(Core.Properties.Resources.SSaveFinish);
            await Task.CompletedTask;
        }
        /// <summary>
        /// Wraps SaveCourseware so that timers and logout can call it without handling errors.
        /// Failures are logged, and a toast appears only when requested.
        /// </summary>
        internal async Task TrySaveCourseware(bool needToast = false)
        {
            try
            {
                await SaveCourseware(needToast);
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                if (needToast)
                    windowAccessor.Toast(Core.Properties.Resources.SDataCorrupt);
            }
        }

        internal TimeSpan GetPackThumbstackRange()
        {
            // Pins without a time are left out, and fewer than two timed pins give zero. Pins at
            // 10:00, 10:02 and 10:07 give seven minutes.
            var timedRacks = Thumbtacks.Where(dd => dd.ThumbtackTime.HasValue).OrderBy(dd => dd.ThumbtackTime).ToArray();
            if (timedRacks.Length >= 2)
            {
                var first = timedRacks.First().ThumbtackTime.Value;
                var last = timedRacks.Last().ThumbtackTime.Value;
                return last - first;
            }
            return TimeSpan.Zero;
        }

        public async Task CloseValnotecAsync()
        {
            // The auto-save timer is stopped first, so no more timed saves are queued while the
            // scene is torn down.
            autoSaveObserver?.Dispose();
            autoSaveObserver = null;

            await eventAggregator.PublishOnUIThreadAsync(new PauseTimeBarMsg());

            var shell = lifetimeScope.Resolve<IShell>();
            if (shell != null)
                shell.PatientcaseName = "";

            var dashboardViewModel = lifetimeScope.Resolve<DashboardViewModel>();
            if (dashboardViewModel != null)
            {
                // Timeline pins are removed on the UI thread, since the timebar belongs to the
                // view.
                OnUIThread(() => dashboardViewModel.Timebar?.RemoveAllThumbtack());
            }

            // Pins, material view models and background are cleared before the store is closed.
            // The fields are reset last, and a null CurrentPatientcase makes SaveCourseware and
            // CanCheckSync do nothing. Closing does not save: the logout handler calls
            // TrySaveCourseware first.
            Thumbtacks.Clear();
            await RealtimeScreen.DeactivateAllAsync(true);
            RealtimeScreen.RealtimeViewBackground = null;

            dataAccessor.CloseEbsx();
            // 清除缓存的数据

            currentCourseware = null;
            CurrentPatientcase = null;
            CheckedThumbtackRack = null;
        }

        /// <summary>
        /// 初始化，并打开指定病例。
        /// </summary>
        public async Task TryLoadAsync()
        {
            // Expects dataAccessor to already have a case store open. Any failure, including a
            // missing case record, is caught below and closes the case.
            using var lsg = await valnotecLocker.LockAsync();

            try
            {
                var worker = this.dataAccessor.CurrentEbsx.Worker;
                var courseware = worker.GetSingle<CoursewareInfo>();
                var patientcase = worker.GetSingle<VALNOTEC.Core.Models.PatientcaseDto>();
                Name = patientcase.CaseName;

                // Files are pulled before the background and material view models are built.
                await this.materialSyncAccessor.CheckSyncPullFilesAsync();

                if (patientcase.Background != null)
                {
                    RealtimeScreen.SetBackground(patientcase.Background);
                }

                // 读取图钉点
                var racks = worker.GetMany<ThumbtackDetailDto>()
                    .OrderBy(dd => dd.Time)
                    .GroupBy(dd => dd.Id)
                    .Select(group => new ThumbtackRack(group.First()));
                Thumbtacks.AddRange(racks);
                var dashboard = this.lifetimeScope.Resolve<DashboardViewModel>();
                // The timeline is refreshed only after every pin is in Thumbtacks.
                dashboard.RefreshTimeBarThumbtack();

                var distinctItems = worker.GetMany<MaterialDto>()
                    .Distinct(new HaveGuidIdEqualityComparer<MaterialDto>()).ToArray();

                var mosaicMaterials = distinctItems.OfType<MosaicMaterial>();
                // GroupJoin with SelectMany and DefaultIfEmpty forms a left outer join on
                // ForeignMaterialId. A material without a mosaic yields one view model with a null
                // mosaic, and one with two mosaics yields two. A mosaic whose foreign id matches
                // no material yields nothing.
                var viewModels = distinctItems.Where(dd => dd is not MosaicMaterial).GroupJoin(
                        mosaicMaterials,
                        dd => dd.Id,
                        mo => mo.ForeignMaterialId,
                        (dd, ms) => new
                        {
                            dd,
                            ms
                        }
                    )
                    .SelectMany(
                        c => c.ms.DefaultIfEmpty(),
                        (c, mo) => materialFactory.CreateMaterialViewModel(c.dd, mo)
                    );
                await RealtimeScreen.ActivateManyAsync(viewModels);

                logger.Debug("已加载病例：name = {0}, id = {1}", patientcase?.CaseName, patientcase?.Id);
                // The callback selects a pin and moves every scene material to that pin's
                // locations.
                await Thumbtacks.ForFirstAsync(async dd =>
                {
                    CheckedThumbtackRack = dd;
                    foreach (var item in RealtimeScreen.Items)
                    {
                        await item.UpdateThumbtackAsync(dd);
                    }
                });

                // The fields are set only after loading succeeds. CanCheckSync reads them to
                // decide whether to start auto-save.
                currentCourseware = courseware;
                CurrentPatientcase = patientcase;

                if (CanCheckSync())
                {
                    CreateAutoSaveObserver();
                }
            }
            catch (Exception exc)
            {
                logger.Error(exc, "病例加载异常。file = {0}", this.dataAccessor.CurrentEbsx.ValnotecFile);
                await CloseValnotecAsync();
                this.dataAccessor.CloseEbsx();
                await windowAccessor.AlertAsync(exc.Message, "无法打开病例文件");
            }
        }

        private void CreateAutoSaveObserver()
        {
            // Any earlier subscription is disposed first, so repeated loads keep a single timer.
            autoSaveObserver?.Dispose();
            // The first tick fires immediately, then one every three minutes. The timer ticks on a
            // pool thread, so the save runs on the UI thread, where the pins and materials change.
            // TrySaveCourseware catches its own errors, so a failed save does not end the
            // subscription.
            autoSaveObserver = Observable.Timer(TimeSpan.Zero, TimeSpan.FromMinutes(3)).Subscribe(async dd =>
            {
                await Execute.OnUIThreadAsync(() => TrySaveCourseware(false));
            });
        }

        /// <summary>
        /// A case with no stored edit time counts as edited just now, so a remote copy must be
        /// newer than the current time to win.
        /// </summary>
        private DateTime GetLastEditTime()
        {
            if (!this.CurrentPatientcase.LastEditTime.HasValue)
                return DateTime.Now;
            return this.CurrentPatientcase.LastEditTime.Value;
        }

        /// <summary>
        /// Sync and auto-save require a loaded, unpacked case whose UserName equals the logged-in
        /// user's mobile. Local-only and other users' cases therefore fail here.
        /// </summary>
        private bool CanCheckSync()
        {
            if (this.CurrentPatientcase is null)
                return false;
            if (!this.dataAccessor.IsLoaded)
                return false;
            if (this.currentCourseware is null)
                return false;
            if (this.currentCourseware.IsPacked)
                return false;
            if (this.httpAccessor.UserInfo is null)
                return false;
            if (this.httpAccessor.UserInfo.Mobile != this.currentPatientcase.UserName)
                return false;
            return true;
        }

        /// <summary>
        /// 检查同步。
        /// </summary>
        internal async Task CheckSync()
        {
            // When both edit times are valid and the remote one is newer, the user chooses. True
            // downloads the case and reopens the file through OpenValnotecFileMsg, false pushes
            // the local case, and anything else does nothing. Otherwise the local case is pushed.
            // Example: remote 10:30 against local 10:20 shows the dialog, and remote 10:10 pushes.
            // Errors are only logged.
            if (this.isCheckSyncBusy)
                return;
            if (!this.CanCheckSync())
                return;
            try
            {
                this.isCheckSyncBusy = true;
                var localEditTime = this.GetLastEditTime();

                var remoteCase = await this.httpAccessor.GetPatientcaseAsync(this.CurrentPatientcase.Id);
                if (remoteCase.LastEditTime > this.validMinEditTime
                    && localEditTime > this.validMinEditTime && remoteCase.LastEditTime > localEditTime)
                {
                    Trace.TraceInformation($"云病例比本地新。remoteTime = {remoteCase.LastEditTime}, localTime = {localEditTime}");
                    var message = $"病例（{remoteCase.CaseName}）云端最后编辑时间为\n{remoteCase.LastEditTime:yyyy-MM-dd HH:mm:ss}，您希望覆盖本地么？";
                    var confirmViewModel = new VALNOTEC.Client.Views.ConfirmPatientcaseSyncViewModel
                    {
                        Message = message,
                    };
                    await this.windowAccessor.ShowDialogAsync(confirmViewModel);
                    var mode = confirmViewModel.SelectedOverwriteMode;

                    if (true == mode)
                    {
                        // ResetPatientcase replaces the stored case with the server detail.
                        // Reopening the file then rebuilds the scene from it.
                        var res = await this.httpAccessor.GetPatientcaseDetailAsync(this.CurrentPatientcase.Id);
                        if (res.IsSuccessCode)
                        {
                            this.dataAccessor.CurrentEbsx.Worker.ResetPatientcase(this.mapper, res.Data);
                            await eventAggregator.PublishOnUIThreadAsync(new OpenValnotecFileMsg(dataAccessor.CurrentEbsx.ValnotecFile));
                        }
                        else
                        {
                            this.windowAccessor.Toast("操作失败: " + res.StatusMessage);
                        }
                    }
                    else if (false == mode)
                    {
                        await this.SyncPutDataAndFileAsync();
                    }
                    return;
                }

                await this.SyncPutDataAndFileAsync();
            }
            catch (Exception exc)
            {
                this.logger.Error(exc);
            }
            finally
            {
                this.isCheckSyncBusy = false;
            }
        }

        /// <summary>
        /// 同步Data数据至云端。
        /// </summary>
        internal async Task SyncPutDataAndFileAsync()
        {
            if (isBuzySyncPutDataAndFileAsync)
            {
                logger.Warn("病例正在保存至云端，不能重复操作。");
                return;
            }

            try
            {
                this.isBuzySyncPutDataAndFileAsync = true;


                var worker = this.dataAccessor.CurrentEbsx.Worker;
                var patientcase = this.CurrentPatientcase;
                // Materials and pins come from the store, not from the scene, so unsaved scene
                // changes are sent only after SaveCourseware has run. CurrentPatientcase must be
                // non-null, which CheckSync ensures.
                var req = new PatientcaseDetailPutRequest
                {
                    Id = patientcase.Id,
                    CaseName = patientcase.CaseName,
                    BeginTime = patientcase.BeginTime,
                    EndTime = patientcase.EndTime,
                    ShareStatus = patientcase.ShareStatus,
                    MakeStatus = patientcase.MakeStatus,
                    Background = patientcase.Background,
                    Materials = worker.GetMany<MaterialDto>().ToArray(),
                    ThumbTacks = worker.GetMany<ThumbtackDetailDto>().ToArray(),
                };

                if (req is null)
                {
                    windowAccessor.Toast("病例不能为空");
                    return;
                }

                var response = await httpAccessor.PutPatientcaseDetailAsync(req);
                if (response.IsSuccessCode)
                {
                    var savedCase = response.Data;
                    // The server's case, with its edit time, replaces both the stored record and
                    // CurrentPatientcase. SaveCourseware then leaves that time untouched for
                    // owned, logged-in cases.
                    worker.ResetSingle(savedCase);
                    this.CurrentPatientcase = savedCase;

                    Trace.TraceInformation($"已同步病例至云端。remoteTime = {savedCase.LastEditTime}, localTime = {this.CurrentPatientcase.LastEditTime}");
                }
                else
                {
                    windowAccessor.Toast("保存至云端失败:" + response.StatusMessage);
                    this.logger.Warn("保存至云端警告：服务器未返回更新后的病例基本数据。");
                }
                // Files are pushed whether or not the data push succeeded. Exceptions are not
                // caught here, and CheckSync logs them.
                await this.materialSyncAccessor.CheckSyncPushFilesAsync();
            }
            finally
            {
                this.isBuzySyncPutDataAndFileAsync = false;
            }
        }
        #endregion -- 病例相关方法 --


        #region 生命周期

        /// <inheritdoc/>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Messages reach this view model only while it is active. Deactivation unsubscribes
            // and stops auto-save.
            eventAggregator.SubscribeOnUIThread(this);
            await base.OnActivateAsync(cancellationToken);
        }

        /// <inheritdoc/>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            eventAggregator.Unsubscribe(this);

            autoSaveObserver?.Dispose();
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// 处理病例删除消息。
        /// </summary>
        public async Task HandleAsync(DeletePatientcaseMsg message, CancellationToken cancellationToken)
        {
            // The open case is closed only when it is the deleted one. Folder and local meta entry
            // are removed in either case.
            if (message.Id == CurrentPatientcase?.Id)
            {
                await this.CloseValnotecAsync();
            }
            await this.DelPatientcaseFolder(message.Id);
            this.dataAccessor.DeleteEbsxLocalMeta(message.Id);
        }

        private async Task DelPatientcaseFolder(Guid patientcaseId)
        {
            // Removes the whole directory holding the case file, recursively. If no file matches
            // the id, nothing is deleted.
            if (dataAccessor.MatchingValnotecFile(patientcaseId, out var file))
            {
                var dir = Path.GetDirectoryName(file);
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            await Task.CompletedTask;
        }

        public async Task HandleAsync(ShellKeyMsg message, CancellationToken cancellationToken)
        {
            if (!CanClickThumbtack)
                return;
            switch (message.Key)
            {
                // Ctrl+Down selects the first pin when none is selected and otherwise the next one
                // in list order. Ctrl+Up selects the previous one. Nothing happens at either end
                // or while clicks are disabled.
                case ShellKeyState.Ctrl_Down:
                    if (this.CheckedThumbtackRack is null)
                        await this.ClickThumbtack(Thumbtacks.FirstOrDefault());
                    else
                        if (Thumbtacks.TryGetNext(this.CheckedThumbtackRack, out var next))
                        await this.ClickThumbtack(next);
                    break;
                case ShellKeyState.Ctrl_Up:
                    if (Thumbtacks.TryGetPrev(this.CheckedThumbtackRack, out var prev))
                        await this.ClickThumbtack(prev);
                    break;
                default:
                    break;
            }
        }

        public async Task HandleAsync(LoginStateChangedMsg message, CancellationToken cancellationToken)
        {
            // On logout the case is saved, then closed. Errors are logged so that the logout flow
            // continues.
            if (!message.IsLogin)
            {
                try
                {
                    await TrySaveCourseware();
                    await CloseValnotecAsync();
                }
                catch (Exception exc)
                {
                    logger.Error(exc);
                }
            }
        }
        #endregion 生命周期
    }
}
