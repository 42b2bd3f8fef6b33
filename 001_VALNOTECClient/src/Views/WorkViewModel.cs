/*
 * Coordinates the work area as a conductor whose resource, scene, dashboard and realtime screens
 * stay active together, and it handles event-aggregator messages only while it is active. Opening
 * a file closes the scene's current case before loading the new one, and saves are dropped while
 * IsBusy is set. Every time change follows one pattern: stop the one-second timer, move realtime
 * playback to the new time, then restart the timer from that time. currentThumbtack, shared by the
 * handlers and the timer, keeps the same thumbtack from being switched to twice.
 */
using Autofac;
using AutoMapper;
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Core.Models;
using VALNOTEC.Widgets.Controls;
using NLog;
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VALNOTEC.Client.Views;

public class WorkViewModel : Conductor<IScreen>.Collection.AllActive, IShellModule
    , IHandle<OpenValnotecFileMsg>
    , IHandle<SaveCoursewareMsg>
    , IHandle<ChangeSelectDatetimeMsg>
    , IHandle<TimebarTimeChangedMsg>
    , IHandle<ThumbtackChangedMsg>
    , IHandle<PauseTimeBarMsg>
    , IHandle<PauseResumeTimeBarMsg>
    , IHandle<DownloadedReLoginMsg>
{
    private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
    private readonly ILifetimeScope lifetimeScope;
    private readonly IEventAggregator eventAggregator;
    private readonly WindowAccessor windowAccessor;
    private readonly HttpAccessor httpAccessor;
    private readonly DataAccessor dataAccessor;
    private bool _isBusy;
    private RealtimeViewModel realtimeScreen;
    private DashboardViewModel dashboardScreen;

    /// <summary>
    /// Last thumbtack applied to the realtime screen. The timer and UpdateRealtimeMaterialsAsync
    /// switch only when the scene reports a different one, while the ThumbtackChangedMsg handler
    /// assigns it directly.
    /// </summary>
    private ThumbtackRack currentThumbtack;
    /// <summary>
    /// Subscription of the running one-second timer, or null when stopped. Each restart disposes
    /// and replaces it, so at most one timer runs.
    /// </summary>
    private IDisposable timeBarUpdateObserver;

    public WorkViewModel(ILifetimeScope lifetimeScope
        , IEventAggregator eventAggregator
        , WindowAccessor windowAccessor
        , DataAccessor dataAccessor
        , RealtimeViewModel realtimeScreen
        , ResourceShelfViewModel resourceScreen
        , SceneViewModel sceneScreen
        , DashboardViewModel dashboardViewModel
        , HttpAccessor httpAccessor)
    {
        this.lifetimeScope = lifetimeScope;
        this.eventAggregator = eventAggregator;
        this.windowAccessor = windowAccessor;
        this.dataAccessor = dataAccessor;
        this.httpAccessor = httpAccessor;
        this.RealtimeScreen = realtimeScreen;
        this.ResourceScreen = resourceScreen;
        this.SceneScreen = sceneScreen;
        this.DashboardScreen = dashboardViewModel;
        this.DisplayName = "E-BS";
    }


    public int Index => 1;

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value)
                return;

            _isBusy = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBusy)));
        }
    }

    public RealtimeViewModel RealtimeScreen
    {
        get => this.realtimeScreen;
        set
        {
            if (object.Equals(this.realtimeScreen, value))
                return;
            this.realtimeScreen = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(RealtimeScreen)));
        }
    }
    public ResourceShelfViewModel ResourceScreen { get; }
    public SceneViewModel SceneScreen { get; }

    public DashboardViewModel DashboardScreen
    {
        get => this.dashboardScreen;
        set
        {
            if (object.Equals(this.dashboardScreen, value))
                return;
            this.dashboardScreen = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(DashboardScreen)));
        }
    }

    [Bindable(true)]
    public async Task WorkOperateCase(PatientOperateCommandEnum command)
    {
        // Publishes the command on the UI thread to whatever handles PatientOperateCommandMsg;
        // this class does not handle that message itself.
        await this.eventAggregator.PublishOnUIThreadAsync(new PatientOperateCommandMsg(command));
    }

    [Bindable(true)]
    public async Task DeletePatientcase()
    {
        if (this.SceneScreen == null) { return; }
        if (this.SceneScreen.CurrentPatientcase == null) { return; }
        try
        {
            this.IsBusy = true;
            await this.SceneScreen.DeletePatientCase();
        }
        catch (Exception ex)
        {
            logger.Error(ex);
            // The user sees the exception text and the error is logged; IsBusy is cleared in
            // finally either way.
            this.windowAccessor.Toast("删除失败，" + ex.Message);
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    protected override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Paired with Unsubscribe in OnDeactivateAsync, so the handlers run only while this screen
        // is active.
        this.eventAggregator.SubscribeOnUIThread(this);
        // EnsureItem adds each screen to Items only if absent, so repeated activations do not
        // duplicate them.
        this.EnsureItem(this.ResourceScreen);
        this.EnsureItem(this.SceneScreen);
        this.EnsureItem(this.DashboardScreen);
        this.EnsureItem(this.RealtimeScreen);
        await base.OnActivateAsync(cancellationToken);
    }

    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        this.eventAggregator.Unsubscribe(this);
        // Only a close stops the timer and closes an active realtime screen. A plain deactivation
        // leaves the timer ticking even though messages stop arriving.
        if (close)
        {
            this.DestroyAutoUpdateTimer();
            if (this.RealtimeScreen.IsActive)
            {
                await this.RealtimeScreen.TryCloseAsync();
            }
        }
        await base.OnDeactivateAsync(close, cancellationToken);
    }

    #region OpenValnotecFileMsg
    /// <summary>
    /// Requires a non-null pname. Fetches case details for pid, creates and fills a local file
    /// through the mapper, and records local metadata for it. It then publishes
    /// OpenValnotecFileMsg, so the handler below opens the file.
    /// </summary>
    internal async Task NewCoursewareAsync(Guid pid, string pname)
    {
        if (pname == null)
        {
            throw new ArgumentNullException(nameof(pname));
        }
        var mapper = this.lifetimeScope.Resolve<IMapper>();
        var res = await this.httpAccessor.GetPatientcaseDetailAsync(pid);
        res.EnsureSuccessStatusCode();
        var detail = res.Data;
        var worker = this.dataAccessor.CreateEbsx(pid, pname);

        worker.ResetPatientcase(mapper, res.Data);

        var record = new LocalMetaCacheInfo
        {
            Id = detail.Id,
            Name = pname,
            ValnotecPath = worker.ValnotecFile,
            Author = detail.UserName
        };
        this.dataAccessor.UpsertEbsxLocalMeta(record);
        await this.eventAggregator.PublishOnUIThreadAsync(new OpenValnotecFileMsg(worker.ValnotecFile));
    }

    /// <summary>
    /// Closes the scene's open file before loading, so only one file is loaded at a time; any
    /// failure is logged and not rethrown.
    /// </summary>
    public async Task TryLoadAsync(string valnotecFilePath)
    {
        try
        {
            await this.SceneScreen.CloseValnotecAsync();
            logger.Debug("即将打开病例：file = {0}", valnotecFilePath);
            dataAccessor.LoadEbsx(valnotecFilePath);
            await SceneScreen.TryLoadAsync();
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
    }
    #endregion

    #region OpenValnotecFileMsg
    public async Task HandleAsync(OpenValnotecFileMsg message, CancellationToken cancellationToken)
    {
        await this.TryLoadAsync(message.FilePath);
        // Read after loading, so the shell's case name reflects whatever case the scene holds,
        // whether or not the load succeeded.
        var shell = this.lifetimeScope.Resolve<IShell>();
        shell.PatientcaseName = this.SceneScreen?.CurrentPatientcase?.CaseName;
    }
    #endregion

    #region SaveCoursewareMsg
    public async Task HandleAsync(SaveCoursewareMsg message, CancellationToken cancellationToken)
    {
        // Drops a save request while another operation is running instead of queueing it; the
        // checks come before the try so a dropped request leaves the busy flag to its owner.
        if (!dataAccessor.IsLoaded) { return; }
        if (this.IsBusy) { return; }
        try
        {
            this.IsBusy = true;
            var scene = this.SceneScreen;
            // Runs TryOfflineToSyncPatient, then SaveCourseware, then CheckSync only when NeedSync
            // is set. An exception at any step skips the remaining steps and is only logged.
            await scene.TryOfflineToSyncPatient();
            await scene.SaveCourseware(message.NeedToast);
            if (message.NeedSync)
            {
                await scene.CheckSync();
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
        finally
        {
            this.IsBusy = false;
        }
    }
    #endregion

    #region ChangeSelectDatetimeMsg
    public async Task HandleAsync(ChangeSelectDatetimeMsg message, CancellationToken cancellationToken)
    {
        var newTime = message.NewTime;
        // Stopping the timer first keeps ticks from moving the timebar while it is set to newTime,
        // and the timer restarts from newTime at the end.
        this.DestroyAutoUpdateTimer();
        //分界线
        this.DashboardScreen?.Timebar?.SetShowTime(newTime);
        await this.UpdateRealtimeMaterialsAsync(newTime);
        //并联线
        this.ResetTimeBarUpdateObserver(newTime);
    }

    #endregion

    #region TimebarTimeChangedMsg
    public async Task HandleAsync(TimebarTimeChangedMsg message, CancellationToken cancellationToken)
    {
        // Same stop, update and restart sequence as the ChangeSelectDatetimeMsg handler, except
        // that the timebar itself is not moved.
        var displayTime = message.DateTime;

        //暂停
        this.DestroyAutoUpdateTimer();
        //分界线
        await this.UpdateRealtimeMaterialsAsync(displayTime);
        //并联线
        this.ResetTimeBarUpdateObserver(displayTime);
    }
    #endregion

    #region ThumbtackChangedMsg
    public async Task HandleAsync(ThumbtackChangedMsg message, CancellationToken cancellationToken)
    {
        var thumbtack = message.Thumbtack;
        // A thumbtack without a time returns before the timer is stopped, which leaves playback
        // and the running timer as they were.
        var playTime = thumbtack.ThumbtackTime ?? DateTime.MinValue;
        if (!thumbtack.ThumbtackTime.HasValue)
        {
            return;
        }
        this.DestroyAutoUpdateTimer();
        var scene = this.SceneScreen;
        if (scene is not null)
        {
            var realtime = this.RealtimeScreen;
            if (realtime is not null)
            {
                var dashboard = this.DashboardScreen;
                if (dashboard is not null)
                {
                    // Assigned without the inequality check used elsewhere, so reselecting the
                    // same thumbtack still resets playback.
                    this.currentThumbtack = thumbtack;
                    dashboard.Timebar?.SetShowTime(playTime);
                    // First switches materials to the thumbtack, then makes sure all are
                    // real-playing, then resets all playback to the thumbtack's time.
                    await realtime.UpdateMaterialsThumbtackAsync(thumbtack);
                    await realtime.EnsureAllRealplayingAsync();
                    await realtime.ResetAllPlaybackAsync(playTime);
                }
            }
        }
        // Runs even when a screen is missing, so the timer always restarts from the thumbtack's
        // time.
        this.ResetTimeBarUpdateObserver(playTime);
    }

    #endregion

    #region PauseTimeBarMsg
    public async Task HandleAsync(PauseTimeBarMsg message, CancellationToken cancellationToken)
    {
        this.DestroyAutoUpdateTimer();
        await this.RealtimeScreen.PauseMaterialsAsync();
    }

    public async Task HandleAsync(PauseResumeTimeBarMsg message, CancellationToken cancellationToken)
    {
        try
        {
            if (message.PlayPause)
            {
                // Resuming needs a TimeBar to read the shown time from. Without one, nothing
                // resumes and the timer stays stopped.
                if (TryGetTimebarDisplayTime(out var time))
                {
                    await this.RealtimeScreen.ResumeMaterialsAsync();
                    this.ResetTimeBarUpdateObserver(time.Value);
                }
            }
            else
            {
                //暂停定时器
                this.DestroyAutoUpdateTimer();
                // With the timer already stopped, the timebar stays at its shown time while
                // materials pause.
                await this.RealtimeScreen.PauseMaterialsAsync();
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
    }

    #endregion

    #region DownloadedReLoginMsg
    public async Task HandleAsync(DownloadedReLoginMsg message, CancellationToken cancellationToken)
    {
        try
        {
            // Resumes only when a time can be read from the timebar; playback and the timer then
            // continue from that shown time.
            if (TryGetTimebarDisplayTime(out var time) && time is not null)
            {
                await this.RealtimeScreen.ResumeMaterialsByReLoginAsync(time.Value);
                this.ResetTimeBarUpdateObserver(time.Value);
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
    }

    /// <summary>
    /// Replaces any timer with a one-second Rx interval whose value is fromTime plus the wall-clock
    /// time elapsed since this call. For example, fromTime 08:00:00 gives about 08:00:03 on the
    /// third tick. Each tick moves the timebar and, when the scene reports a different thumbtack
    /// for that time, switches materials to it and plays.
    /// </summary>
    private void ResetTimeBarUpdateObserver(DateTime fromTime)
    {
        //分界线
        this.DestroyAutoUpdateTimer();
        //并联线
        var startTime = DateTime.Now;
        // Ticks in or before year 1753 are dropped, so a DateTime.MinValue start never drives the
        // timebar. Rx does not await the async lambda, so each block catches its own exceptions,
        // and a failed timebar update does not stop the thumbtack check.
        this.timeBarUpdateObserver = Observable.Interval(TimeSpan.FromSeconds(1))
            .Select(_ => fromTime + (DateTime.Now - startTime))
            .Where(tt => tt.Year > 1753)
            .ObserveOnDispatcher()
            .Subscribe(async tt =>
            {
                try
                {
                    if (this.DashboardScreen is not null)
                    {
                        if (this.DashboardScreen.Timebar is TimeBar timebar)
                        {
                            this.OnUIThread(() =>
                            {
                                timebar.SetShowTime(tt);
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.Message);
                }
                try
                {
                    if (this.RealtimeScreen is not null)
                    {
                        //更新实时素材图钉
                        if (this.SceneScreen is not null)
                        {
                            // The inequality check keeps an already applied thumbtack from being
                            // replayed on every later tick.
                            if (this.SceneScreen.GetNeedJumpThumbtack(tt, out var thumbtack)
                                && this.currentThumbtack != thumbtack)
                            {
                                this.currentThumbtack = thumbtack;
                                await this.RealtimeScreen.UpdateMaterialsThumbtackAndPlayAsync(thumbtack);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.Message);
                }
            });
    }

    private void DestroyAutoUpdateTimer()
    {
        this.timeBarUpdateObserver?.Dispose();
        this.timeBarUpdateObserver = null;
    }

    /// <summary>
    /// Shared by both time-change handlers. It switches materials only when the scene maps playTime
    /// to a thumbtack other than currentThumbtack, then ensures real-playing and resets playback to
    /// playTime. Without a scene or realtime screen it does nothing.
    /// </summary>
    private async Task UpdateRealtimeMaterialsAsync(DateTime playTime)
    {
        var scene = this.SceneScreen;
        if (scene is not null)
        {
            var realtime = this.RealtimeScreen;
            if (realtime is not null)
            {
                if (scene.GetNeedJumpThumbtack(playTime, out var thumbtack) && this.currentThumbtack != thumbtack)
                {
                    this.currentThumbtack = thumbtack;
                    await realtime.UpdateMaterialsThumbtackAsync(thumbtack);
                }
                await realtime.EnsureAllRealplayingAsync();
                await realtime.ResetAllPlaybackAsync(playTime);
            }
        }
    }

    /// <summary>
    /// Returns true with the timebar's shown time when the dashboard has a TimeBar, and false with
    /// null otherwise. The read goes through OnUIThread so the control is accessed on the UI
    /// thread.
    /// </summary>
    private bool TryGetTimebarDisplayTime(out DateTime? displayTime)
    {
        if (DashboardScreen?.Timebar is TimeBar timebar)
        {
            var shownTime = default(DateTime);
            this.OnUIThread(() =>
            {
                shownTime = timebar.GetShowTime();
            });
            displayTime = shownTime;
            return true;
        }
        displayTime = null;
        return false;
    }
    #endregion
}
