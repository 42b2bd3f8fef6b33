/*
 * Drives a read-only playback screen for a loaded case. When the view loads, it reads the case
 * background, the pins (ThumbtackRack) ordered by time, and the materials from the data accessor.
 * It activates one material view model per material, pairing each with any mosaic material that
 * references it, then selects the first pin. Choosing a pin, dragging the time bar or resuming
 * play each stop the one-second update subscription, push the target time or pin to every
 * material, restart the realtime and time-based players, and start a new subscription. That
 * subscription advances the time bar each second and switches the checked pin when the shown time
 * passes a later one. IsTimeBarEnabled doubles as a busy flag, so pin clicks and bar drags are
 * ignored while one is in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using VALNOTEC.Core.Models;
using VALNOTEC.Models;
using VALNOTEC.Widgets.Controls;
using VALNOTEC.Widgets.Interactivity;
using AutofacLifetimeScope = Autofac.ILifetimeScope;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// AllActive keeps every material view model active at once, so all materials play side by
    /// side. IHandle lets the class receive file-sync completion messages once the constructor
    /// subscribes it.
    /// </summary>
    public class RealtimeWrapViewModel : Conductor<MaterialViewModel>.Collection.AllActive, IHandle<SyncPushFileComplateMsg>
    {


        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// TryLoadAsync fills this in ascending time order, and GetNeedJumpThumbtack relies on that
        /// order when it scans from the end.
        /// </summary>
        public BindableCollection<ThumbtackRack> Thumbtacks { get; } = new BindableCollection<ThumbtackRack>();
        private readonly AutofacLifetimeScope lifetimeScope;
        private readonly MaterialFactory materialFactory;
        private readonly DataAccessor dataAccessor;
        private readonly WindowAccessor windowAccessor;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// TryLoadAsync sets this and _hiks at its end as deferred OfType queries over Items, so
        /// each use re-filters the current items.
        /// </summary>
        private IEnumerable<LocalPlaybackMaterialViewModel> _locals;
        private IEnumerable<HikPlaybackMaterialViewModel> _hiks;
        /// <summary>
        /// True when no HikPlaybackMaterialViewModel exists after load. In that case the timer
        /// advances the bar by SpeedRatio seconds per tick instead of reading a player's clock, and
        /// speed changes go to the local players.
        /// </summary>
        private bool _isPreview;


        public RealtimeWrapViewModel(AutofacLifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
            materialFactory = lifetimeScope.Resolve<MaterialFactory>();
            dataAccessor = lifetimeScope.Resolve<DataAccessor>();
            windowAccessor = lifetimeScope.Resolve<WindowAccessor>();
            eventAggregator = lifetimeScope.Resolve<IEventAggregator>();
            // Subscribing on the UI thread makes HandleAsync run there. OnDeactivateAsync
            // unsubscribes when the screen closes.
            eventAggregator.SubscribeOnUIThread(this);
            // This command steps back one pin in the same way as CtrlAndUp. It is set to null on
            // close.
            CtrlAndUpCommand = new ObvodexCommand(CtrlAndUpAction);
            Trace.TraceInformation("+RealtimeWrapViewModel() " + GetHashCode().ToString());
        }

        /// <summary>
        /// The finalizer only traces, using the same hash code as the constructor trace, so
        /// creations and collections can be paired in trace output.
        /// </summary>
        ~RealtimeWrapViewModel()
        {
            Trace.TraceInformation("~RealtimeWrapViewModel() " + GetHashCode().ToString());
        }

        private MessageBoardViewModel messageBoardScreen;
        public MessageBoardViewModel MessageBoardScreen
        {

            get
            {
                return messageBoardScreen;
            }
            private set
            {
                if (Equals(messageBoardScreen, value)) return;
                messageBoardScreen = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MessageBoardScreen)));
            }
        }


        /// <summary>
        /// Looks up the pin's voice file and plays it on the thread pool, so the caller is not
        /// blocked. ClickThumbtack does not await it. A null pin or null VoiceUrl does nothing. A
        /// missing file is logged as a warning, and any exception is logged rather than thrown.
        /// </summary>
        private void TryPlayVoice(ThumbtackRack thumbtack)
        {
            var voice = thumbtack?.Thumbtack?.VoiceUrl;
            if (voice is not null)
            {
                Task.Run(() =>
                {
                    try
                    {
                        var file = dataAccessor.GetMaterialFile(voice);
                        if (File.Exists(file))
                        {
                            AccShoudPlayService.Instance.Play(file);
                        }
                        else
                        {
                            logger.Warn($"无法获取讲解图钉音频文件：{voice}");
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
                });
            }
        }

        /// <summary>
        /// The pin the screen treats as current. GetNeedJumpThumbtack compares candidates with it
        /// by reference, so an equal but different instance still counts as a change.
        /// </summary>
        private ThumbtackRack checkedThumbtackRack;

        public ThumbtackRack CheckedThumbtackRack
        {
            get => checkedThumbtackRack;
            set
            {
                if (Equals(checkedThumbtackRack, value)) return;
                checkedThumbtackRack = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CheckedThumbtackRack)));
            }
        }

        /// <summary>
        /// Returns null until a RealtimeWrapView is attached, and every caller checks for null
        /// before using the bar.
        /// </summary>
        public TimeBar Timebar => GetView() is RealtimeWrapView view
                                  ? view.TimeBarCtrl
                                  : null;

        private ImageSource realtimeViewBackground;
        public ImageSource RealtimeViewBackground
        {
            get => realtimeViewBackground;
            set
            {
                if (Equals(realtimeViewBackground, value)) return;
                realtimeViewBackground = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RealtimeViewBackground)));
            }
        }

        /// <summary>
        /// Also serves as the busy flag. ClickThumbtack and OnTimeBarChangeEvent set it false while
        /// they work and ignore calls while it is false. GetNeedJumpThumbtack also refuses pin
        /// switches while it is false.
        /// </summary>
        private bool isTimeBarEnabled = true;
        /// <summary>
        /// 历史回放读条是否允许操作
        /// </summary>
        public bool IsTimeBarEnabled
        {
            get => isTimeBarEnabled;
            set
            {
                if (isTimeBarEnabled == value)
                {
                    return;
                }

                isTimeBarEnabled = value;
                // CanClickThumbtack is computed from this field, so its change is raised here too.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanClickThumbtack)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTimeBarEnabled)));
            }
        }

        /// <summary>
        /// ChangePlaySpeedRatio cycles this through 1, 2, 4, 8, 16 and back to 1. In preview mode
        /// the timer adds this many seconds to the bar per tick.
        /// </summary>
        private double speedRatio = 1d;
        /// <summary>
        /// 回放速率
        /// </summary>
        public double SpeedRatio
        {
            get => speedRatio;
            set
            {
                if (speedRatio == value)
                {
                    return;
                }

                speedRatio = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SpeedRatio)));
            }
        }

        private ObvodexCommand ctrlAndUpCommand;
        /// <summary>
        /// 向左切换图钉
        /// </summary>
        public ObvodexCommand CtrlAndUpCommand
        {
            get => ctrlAndUpCommand;
            private set
            {
                if (Equals(ctrlAndUpCommand, value))
                {
                    return;
                }

                ctrlAndUpCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CtrlAndUpCommand)));
            }
        }

        /// <summary>
        /// Moves to the pin before the checked one when TryGetPrev finds it, otherwise does
        /// nothing. This is the same logic as CtrlAndUp.
        /// </summary>
        async Task CtrlAndUpAction()
        {
            Trace.TraceInformation("CtrlAndUpAction()");
            if (this.Thumbtacks.TryGetPrev(this.CheckedThumbtackRack, out var prevThumbtack))
            {
                await this.ClickThumbtack(prevThumbtack);
            }
        }

        private bool isPlaying;

        /// <summary>
        /// 是否正在播放回放
        /// </summary>
        public bool IsPlaying
        {
            get => isPlaying;
            set
            {
                if (isPlaying == value)
                {
                    return;
                }

                isPlaying = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPlaying)));
            }
        }

        private bool canPlayPauseTimeBar = true;
        /// <summary>
        /// Held false while PlayPauseTimeBar runs, so a bound button cannot start a second play or
        /// pause call before the first finishes.
        /// </summary>
        public bool CanPlayPauseTimeBar
        {
            get => canPlayPauseTimeBar;
            private set
            {
                if (canPlayPauseTimeBar == value)
                {
                    return;
                }

                canPlayPauseTimeBar = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanPlayPauseTimeBar)));
            }
        }

        /// <summary>
        /// The subscription created by ResetTimeBarUpdateObserver. Disposing it stops the ticks.
        /// Every reset disposes the previous one first, so at most one is held.
        /// </summary>
        private IDisposable timeBarUpdateObserver;
        /// <summary>
        /// 播放或暂停回放。
        /// <para>假设最新的图钉是09:30分钟，最终结束是10:00分钟，录制的时候停留在09:37秒开始操作，结束是09:40分，录制完成保存到10:00分，然后某一天回放的时候，点击回放按钮就播放到10:00分，暂停的时候是09:45的内容。再播放的时候是09:46，随着进度往后走。到10：00的时候白板和显微镜的操作都会出现。如果从09xy点击最新的图钉标签，会跳到09：35的位置。</para>
        /// </summary>
        /// <returns></returns>
        [Bindable(true)]
        public async Task PlayPauseTimeBar()
        {
            // The finally block restores this even when PlayByTimebar throws, so the button is
            // never left disabled.
            CanPlayPauseTimeBar = false;
            try
            {
                // The toggle's IsChecked binding has already set IsPlaying to the state asked for
                // when this click action runs, so true resumes from the bar's shown time. A null
                // bar or a null time does nothing.
                if (IsPlaying)
                {
                    var targetTime = Timebar?.GetShowTime();
                    if (targetTime is DateTime)
                    {
                        await PlayByTimebar(targetTime.Value);
                    }
                }
                else
                {
                    // Pausing only stops the timer and pauses players; the toggle has already set
                    // IsPlaying to false.
                    this.timeBarUpdateObserver?.Dispose();
                    this.timeBarUpdateObserver = null;
                    // Pauses every material that supports pausing, concurrently, and waits for all
                    // of them.
                    await Task.WhenAll(this.Items.OfType<IPauseAsync>().Select(dd => dd.PauseAsync()));
                }
            }
            finally
            {
                CanPlayPauseTimeBar = true;
            }
        }

        /// <summary>
        /// 截图
        /// </summary>
        public void Screenshot()
        {
            new ScreenShotWin
            {
                baseSaveImageDir = Setting.Config.PhotoSaveDir,
                SaveAsAction = PhotoSaveAsCallback,
                CompleteAction = PhotoSaveAsCallback
            }.ShowDialog();
        }

        /// <summary>
        /// Used for both save-as and completion. It shows the message as a toast whatever the value
        /// of isSuccess.
        /// </summary>
        private async Task PhotoSaveAsCallback(bool isSuccess, string message)
        {
            await Task.CompletedTask;
            windowAccessor.Toast(message);
        }

        /// <summary>
        /// 重新初始化内容更新定时器
        /// </summary>
        private void ResetTimeBarUpdateObserver(DateTime fromTime)
        {
            // The old subscription is disposed first so two timers never drive the bar at once.
            DestroyAutoUpdateTimer();
            // Each tick maps the real time elapsed since this moment onto fromTime. For example,
            // with fromTime 09:30:00, the tick three seconds later yields 09:30:03.
            var startTime = DateTime.Now;

            // Setting IsPlaying here keeps the play toggle in step when playback was started by a
            // pin click or a bar drag rather than by the toggle.
            IsPlaying = true;
            // Interval ticks off the UI thread, and ObserveOnDispatcher moves each value to the
            // dispatcher. The Where clause drops values whose year is 1753 or earlier.
            this.timeBarUpdateObserver = Observable.Interval(TimeSpan.FromSeconds(1))
                                                   .Select(_ => fromTime + (DateTime.Now - startTime))
                                                   .Where(tt => tt.Year > 1753)
                                                   .ObserveOnDispatcher()
                                                   .Subscribe(async tt =>
                                                              {
                                                                  var shownTime = tt;
                                                                  try
                                                                  {
                                                                      if (Timebar is TimeBar bar)
                                                                      {
                                                                          // In preview mode the tick value is ignored and the
                                                                          // bar moves SpeedRatio seconds past its own shown
                                                                          // time. At ratio 4, the bar gains four seconds per
                                                                          // real second.
                                                                          if (this._isPreview)
                                                                          {
                                                                              shownTime = bar.GetShowTime().AddSeconds(this.SpeedRatio);
                                                                          }
                                                                          else
                                                                          {
                                                                              // Outside preview mode, at least one HikPlayback
                                                                              // item existed at load, so the first one's playback
                                                                              // clock drives the bar.
                                                                              var currentPlayTime = await this._hiks.FirstOrDefault()
                                                                                                                    .GetCurrentPlayTimeAsync();

                                                                              // Value throws if the player returns null. The catch
                                                                              // below leaves shownTime at the wall-clock tick value, so
                                                                              // the pin check still runs on that time.
                                                                              shownTime = currentPlayTime.Value;
                                                                          }

                                                                          // The bar update is queued to the UI thread.
                                                                          this.OnUIThread(() => bar.SetShowTime(shownTime));
                                                                      }
                                                                  }
                                                                  catch (Exception e)
                                                                  {
                                                                      Trace.TraceError(e.Message);
                                                                  }

                                                                  // A separate try block ensures a failed bar update
                                                                  // still lets the pin check run.
                                                                  try
                                                                  {
                                                                      // When the shown time reaches a later pin, that pin
                                                                      // becomes checked and the materials it reveals start
                                                                      // playing. Unlike ClickThumbtack, this path loads no
                                                                      // comments and plays no voice.
                                                                      if (this.GetNeedJumpThumbtack(shownTime, out var newThumbtack))
                                                                      {
                                                                          this.CheckedThumbtackRack = newThumbtack;
                                                                          await this.UpdateMaterialsThumbtackAndPlayAsync(newThumbtack);
                                                                      }
                                                                  }
                                                                  catch (Exception e)
                                                                  {
                                                                      Trace.TraceError(e.Message);
                                                                  }
                                                              });

        }

        /// <summary>
        /// 销毁 timeBarUpdateObserver
        /// </summary>
        private void DestroyAutoUpdateTimer()
        {
            this.timeBarUpdateObserver?.Dispose();
            this.timeBarUpdateObserver = null;
        }

        /// <summary>
        /// 更新所有素材内容
        /// </summary>
        /// <param name="playTime"></param>
        private async Task UpdateRealtimeMaterialsAsync(DateTime playTime)
        {
            // Applies the pin that covers playTime, but only when it differs from the checked one.
            // It then restarts realtime players and seeks every time-based player to playTime.
            // Comments and voice are not touched here.
            if (this.GetNeedJumpThumbtack(playTime, out var newThumbtack))
            {
                CheckedThumbtackRack = newThumbtack;
                await UpdateMaterialsThumbtackAsync(newThumbtack);
            }

            await EnsureAllRealplayingAsync();
            await ResetAllPlaybackAsync(playTime);
        }

        /// <summary>
        /// 是否需要跳转到其它图钉
        /// </summary>
        /// <param name="time"></param>
        /// <param name="rack"></param>
        /// <returns></returns>
        private bool GetNeedJumpThumbtack(DateTime time, out ThumbtackRack rack)
        {
            // Returns false while a click or drag holds the busy flag, so timer ticks cannot
            // switch pins during a jump.
            if (CanClickThumbtack)
            {
                // Scans from the latest pin, and the first one whose time is at or before the
                // given time wins. With pins at 09:00, 09:30 and 10:00, a time of 09:45 picks
                // 09:30. A pin with a null time compares false and is skipped. A time before every
                // pin yields null and false.
                foreach (var thumbtack in this.Thumbtacks.Reverse())
                {
                    if (time >= thumbtack.ThumbtackTime)
                    {
                        rack = thumbtack;
                        return !ReferenceEquals(this.CheckedThumbtackRack, thumbtack);
                    }
                }
            }

            rack = null;
            return false;
        }

        /// <summary>
        /// 根据图钉更新材料动作
        /// </summary>
        /// <param name="rack"></param>
        /// <returns></returns>
        internal async Task UpdateMaterialsThumbtackAsync(ThumbtackRack rack)
        {
            // Every material applies the pin concurrently, and the call returns when all are done.
            await Task.WhenAll(this.Items.Select(async material =>
            {
                await material.UpdateThumbtackAsync(rack);
            }));
        }


        /// <summary>
        /// 根据图钉更新材料动作
        /// </summary>
        /// <param name="rack"></param>
        /// <returns></returns>
        internal async Task UpdateMaterialsThumbtackAndPlayAsync(ThumbtackRack rack)
        {
            await Task.WhenAll(this.Items.Select(async material =>
            {
                // IsHidden is captured before the update so that only materials the pin newly
                // reveals are started at the pin's time. Materials that were already visible keep
                // playing.
                var oldIsHiddenValue = material.IsHidden;
                await material.UpdateThumbtackAsync(rack);

                // A pin without a time still updates the materials but starts no players.
                if (rack.ThumbtackTime is DateTime value)
                {

                    if (oldIsHiddenValue && !material.IsHidden)
                    {
                        if (material is IPlayByTimeAsync play)
                        {
                            await play.PlayAsync(value);
                        }
                    }
                }
            }));
        }

        private async Task TryLoadAsync()
        {
            await Task.CompletedTask;
            try
            {
                // When no case file is loaded, it shows a toast and leaves the screen empty.
                if (dataAccessor.IsLoaded is false)
                {
                    windowAccessor.Toast("未指定病例文件，无法加载。");
                    return;
                }

                var worker = dataAccessor.CurrentEbsx.Worker;
                var pcase = worker.GetSingle<PatientcaseDto>();

                // A background set on the case is resolved to a file path and loaded. Without one,
                // the background stays unset.
                if (pcase.Background is not null)
                {
                    var filePath = dataAccessor.GetMaterialFile(pcase.Background);
                    this.SetBackground(filePath);
                }

                // Pins are sorted by time here, and later code depends on that order.
                var thumbtacks = worker.GetMany<ThumbtackDetailDto>()
                                   .OrderBy(dd => dd.Time)
                                   .Select(dd => new ThumbtackRack(dd));
                Thumbtacks.AddRange(thumbtacks);

                var allMaterials = worker.GetMany<MaterialDto>().ToArray();
                var mosaics = allMaterials.OfType<MosaicMaterial>();
                // Each non-mosaic material gets one view model per mosaic whose ForeignMaterialId
                // equals its Id, or one view model with a null mosaic if none match. For example,
                // material A with two mosaics yields two view models, and material B with none
                // yields one. Mosaic materials never get view models of their own.
                var materials = allMaterials
                                  .Where(dd => dd is not MosaicMaterial)
                                  .GroupJoin(mosaics, dd => dd.Id, mo => mo.ForeignMaterialId, (dd, ms) => (dd, ms))
                                  .SelectMany(c => c.ms.DefaultIfEmpty(), (c, mo)
                                                                              => this.CreateViewModel(c.dd, mo));
                // Activates all material view models at once. Under AllActive they stay active
                // together.
                await this.ActivateManyAsync(materials);
                // The message board is resolved from the scope and receives the case before it is
                // exposed through MessageBoardScreen.
                var messageBoard = lifetimeScope.Resolve<MessageBoardViewModel>();
                messageBoard.Patientcase = pcase;
                this.MessageBoardScreen = messageBoard;
                _locals = this.Items.OfType<LocalPlaybackMaterialViewModel>();
                _hiks = this.Items.OfType<HikPlaybackMaterialViewModel>();
                // Preview mode means no HikPlayback item is present.
                this._isPreview = _hiks.Count() <= 0;
            }
            catch (Exception e)
            {
                // Any failure is logged. Steps that already ran keep their effects.
                logger.Error(e);
            }
        }

        /// <summary>
        /// Draws the pin markers on the bar, then passes ClickThumbtack to Thumbtacks.ForFirstAsync
        /// to select the opening pin.
        /// </summary>
        private async Task TryDefaultActions()
        {
            RefreshTimeBarThumbtack();
            await Thumbtacks.ForFirstAsync(async dd => await ClickThumbtack(dd));
        }

        /// <summary>
        /// Starts each visible realtime item that is not already playing. Hidden or already playing
        /// items are left alone. Failures are logged, not thrown, so the caller's sequence goes on.
        /// </summary>
        private async Task EnsureAllRealplayingAsync()
        {
            var hiks = this.Items.OfType<HikRealplayMaterialViewModel>().ToArray();
            try
            {
                if (hiks.HaveItems())
                {
                    await Task.WhenAll(hiks.Where(dd => dd.IsHidden is false && dd.GetPlayState() is false)
                                           .Select(async dd =>
                                                   {
                                                       await dd.PlayAsync();
                                                       return dd;
                                                   }));
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Seeks every time-playable material whose CanPlay is true to the given time,
        /// concurrently. ToArray takes a snapshot of Items first. Errors are logged.
        /// </summary>
        private async Task ResetAllPlaybackAsync(DateTime time)
        {
            try
            {
                var materials = this.Items.OfType<IPlayByTimeAsync>().ToArray();
                if (materials.HaveItems())
                {
                    await Task.WhenAll(materials.Where(dd => dd.CanPlay)
                                                .Select(async dd =>
                                                        {
                                                            await dd.PlayAsync(time);
                                                            return dd;
                                                        }));
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// A missing file or any exception clears the background, so a failed load never leaves an
        /// earlier image showing.
        /// </summary>
        private void SetBackground(string filePath)
        {
            try
            {
                var file = dataAccessor.GetMaterialFile(filePath);
                if (File.Exists(file))
                {
                    this.RealtimeViewBackground = ImageHelper.FromPath(file);
                }
                else
                {
                    this.RealtimeViewBackground = null;
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, "加载场景背景图失败。file = {0}", filePath);
                this.RealtimeViewBackground = null;
            }
        }

        /// <summary>
        /// 向左切换图钉
        /// </summary>
        [Bindable(true)]
        public async Task CtrlAndUp()
        {
            Trace.TraceInformation("CtrlAndUp()");
            if (this.Thumbtacks.TryGetPrev(this.CheckedThumbtackRack, out var prevThumbtack))
            {
                await this.ClickThumbtack(prevThumbtack);
            }
        }

        /// <summary>
        /// 向右切换图钉
        /// </summary>
        [Bindable(true)]
        public async Task CtrlAndDown()
        {
            Trace.TraceInformation("CtrlAndDown()");
            // With no pin checked, it starts at the first pin. On an empty list FirstOrDefault
            // gives null, and ClickThumbtack then clears the selection and returns.
            if (this.CheckedThumbtackRack is null)
            {
                await this.ClickThumbtack(this.Thumbtacks.FirstOrDefault());
            }
            else
            {
                if (this.Thumbtacks.TryGetNext(this.CheckedThumbtackRack, out var nextThumbtack))
                {
                    await this.ClickThumbtack(nextThumbtack);
                }
            }

        }

        /// <summary>
        /// 响应时间轨迹变化事件
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [Bindable(true)]
        public async Task OnTimeBarChangeEvent(FunctionEventArgs<DateTime> args)
        {
            // Drags are ignored when no bar is attached or another jump is in progress. The busy
            // flag is set for the jump and restored in finally.
            if (Timebar is TimeBar bar is false)
            {
                return;
            }

            if (this.IsTimeBarEnabled == false)
            {
                return;
            }

            var time = args.Info;

            try
            {
                this.IsTimeBarEnabled = false;
                await this.PlayByTimebar(time);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                this.IsTimeBarEnabled = true;
            }
        }

        /// <summary>
        /// Pins can be clicked only while the bar is not busy.
        /// </summary>
        public bool CanClickThumbtack => this.IsTimeBarEnabled;

        /// <summary>
        /// 点击图钉
        /// </summary>
        /// <param name="thumbtack"></param>
        /// <returns></returns>
        [Bindable(true)]
        public async Task ClickThumbtack(ThumbtackRack thumbtack)
        {
            // The selection is set before the checks, so a null pin clears it even though no jump
            // follows.
            CheckedThumbtackRack = thumbtack;
            if (thumbtack is null)
            {
                return;
            }
            if (thumbtack.ThumbtackTime is DateTime is false)
            {
                return;
            }

            if (Timebar is TimeBar bar is false)
            {
                return;
            }

            if (this.IsTimeBarEnabled == false)
            {
                return;
            }
            // A pin with a null time, a missing bar or a busy bar returns before this point with
            // only the selection changed.
            var playTime = thumbtack.ThumbtackTime.Value;

            try
            {
                this.IsTimeBarEnabled = false;
                // The timer stops before the bar moves so a pending tick cannot overwrite the new
                // time. Materials take the pin before players restart, because
                // EnsureAllRealplayingAsync reads IsHidden and ResetAllPlaybackAsync reads
                // CanPlay. The timer restarts only after the seek.
                DestroyAutoUpdateTimer();
                this.Timebar.SetShowTime(playTime);
                await UpdateMaterialsThumbtackAsync(thumbtack);
                await EnsureAllRealplayingAsync();
                await ResetAllPlaybackAsync(playTime);
                ResetTimeBarUpdateObserver(playTime);
                // Comments and the voice come last, after playback is already running from the
                // pin's time.
                await TryLoadCommentsAsync(thumbtack);
                TryPlayVoice(thumbtack);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                this.IsTimeBarEnabled = true;
            }
        }
        /// <summary>
        /// 根据时间轨迹条播放
        /// </summary>
        /// <param name="time"></param>
        private async Task PlayByTimebar(DateTime time)
        {
            //销毁自动更新定时器
            DestroyAutoUpdateTimer();

            //跳转时间
            await UpdateRealtimeMaterialsAsync(time);

            //重新创建自动更新定时器
            ResetTimeBarUpdateObserver(time);
        }

        /// <summary>
        /// 尝试加载评议内容
        /// </summary>
        /// <param name="thumbtack"></param>
        /// <returns></returns>
        private async Task TryLoadCommentsAsync(ThumbtackRack thumbtack)
        {
            try
            {
                // A null pin passes a null Id to the message board. Errors are logged.
                await this.MessageBoardScreen.LoadCommentsAsync(thumbtack?.Id);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 刷新时间轨迹条图钉
        /// </summary>
        private void RefreshTimeBarThumbtack()
        {
            // Clears the bar's markers and re-adds one per pin that has a time, using its Id,
            // Notes and time. With no bar attached, it does nothing.
            if (Timebar is TimeBar bar)
            {
                bar.RemoveAllThumbtack();
                if (Thumbtacks.HaveItems())
                {
                    Thumbtacks.Where(tt => tt.ThumbtackTime is not null).ForEach(t =>
                    {
                        bar.AddThumbtack(t.Id, t.Notes, t.ThumbtackTime.Value);
                    });
                }
            }
        }

        /// <summary>
        /// Stops every material that supports stopping, concurrently.
        /// </summary>
        public async Task StopAllAsync()
        {
            await Task.WhenAll(this.Items.OfType<IStopAsync>().Select(dd => dd.StopAsync()));
        }

        private MaterialViewModel CreateViewModel(MaterialDto material, MosaicMaterial mosaic = null)
        {
            var vm = materialFactory.CreateMaterialViewModel(material, mosaic);
            // Every material on this screen is set to read-only.
            vm.IsReadonly = true;
            return vm;
        }

        /// <summary>
        /// Turns zoom on for every current material. DisableZoomin below turns it off for all of
        /// them.
        /// </summary>
        public void EnableZoomin()
        {
            this.Items.ForEach(x => x.IsZoom = true);
        }

        public void DisableZoomin()
        {
            this.Items.ForEach(x => x.IsZoom = false);
        }

        public void ChangePlaySpeedRatio()
        {
            // Doubling with wraparound: 1 → 2 → 4 → 8 → 16 → 1.
            this.SpeedRatio = this.SpeedRatio >= 16d ? 1d : this.SpeedRatio * 2d;

            if (this._isPreview)
            {
                _locals.ForEach(d => d.ChangedPlaySpeedRatio(this.SpeedRatio));
            }
            else
            {
                // HikPlayback players only switch between normal and fast, so any ratio above 1
                // means FastPlay. These calls are started without waiting for them to finish.
                if (this.SpeedRatio <= 1d)
                {
                    _hiks.ForEach(async d => await d.NormalPlay());
                }
                else
                {
                    _hiks.ForEach(async d => await d.FastPlay());
                }
            }
        }

        /// <summary>
        /// Does nothing when the ratio is already 1. Otherwise it resets to 1 and tells the players
        /// in the same way as ChangePlaySpeedRatio.
        /// </summary>
        public void NomalPlaySpeed()
        {
            if (this.SpeedRatio <= 1d)
            {
                return;
            }

            this.SpeedRatio = 1d;
            if (this._isPreview)
            {
                _locals.ForEach(d => d.ChangedPlaySpeedRatio(this.SpeedRatio));
            }
            else
            {
                _hiks.ForEach(async d => await d.NormalPlay());
            }
        }

        /// <summary>
        /// Loading waits until the view exists because Timebar is read from the view. The first pin
        /// is clicked only after the materials are activated.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            await TryLoadAsync();
            await TryDefaultActions();
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // On close only, it stops the timer, drops the event subscription and the command,
            // clears the pins and pauses every pausable material. Plain deactivation keeps all of
            // these.
            if (close)
            {
                DestroyAutoUpdateTimer();
                eventAggregator.Unsubscribe(this);
                this.CtrlAndUpCommand = null;
                Thumbtacks.Clear();

                await Task.WhenAll(this.Items.OfType<IPauseAsync>().Select(dd => dd.PauseAsync()));
            }

            await base.OnDeactivateAsync(close, cancellationToken);
        }
        public async Task HandleAsync(SyncPushFileComplateMsg message, CancellationToken cancellationToken)
        {
            try
            {
                // A message without a file name is ignored.
                if (string.IsNullOrEmpty(message?.FileObjectKey?.FileName))
                {
                    return;
                }

                // Refreshes the browser of every office material whose file name equals the synced
                // file name. Errors are logged.
                this.Items.OfType<OfficeMaterialViewModel>()
                        .Where(dd => dd.GetFileName() == message.FileObjectKey.FileName)
                        .Apply(dd => dd.RefreshBrowser());
                await Task.CompletedTask;

            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
