/*
 * Acts as the root view model of the main window. It keeps the work screen active, reacts to
 * login, patient-case and MP4 export messages from the event aggregator, and opens dialogs for the
 * case catalog, new cases, configuration, login and the processor list. When the view loads, it
 * first tries an automatic login from stored credentials. It then, on a background task, starts
 * the helper executable if it is not already running, registers the hub handler and connects the
 * SignalR hub. Export requests are built from the current case and sent over that hub, and status
 * pushes from the hub update DownloadProgress and MP4DownloadVisibility on the UI thread. The
 * shared hub connection is stopped when the shell closes.
 */
using Autofac;
using AutoMapper;
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Client.ViewModels;
using VALNOTEC.Core;
using VALNOTEC.Core.Models;
using VALNOTEC.Core.Models.Dto;
using VALNOTEC.Core.Properties;
using VALNOTEC.Widgets;
using EMC.Widgets;
using Microsoft.AspNetCore.SignalR.Client;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace VALNOTEC.Client
{
    /// <summary>
    /// Instances of this class represent the main application window.
    /// </summary>
    public class ShellViewModel : Conductor<IScreen>.Collection.OneActive,
        IShell,
        IHandle<LoginStateChangedMsg>,
        IHandle<DeletePatientcaseMsg>, IHandle<PatientOperateCommandMsg>, IHandle<DownloadMp4Msg>, IHandle<CancelDownloadMp4Msg>
    {
        /// <summary>
        /// Used by ShowMyPatientcases and CanCloseAsync; auto-login failures are written to Trace
        /// instead.
        /// </summary>
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Container scope used to resolve dialog view models, workers and the cloud storage
        /// accessor at the moment they are needed rather than at construction.
        /// </summary>
        private readonly ILifetimeScope lifetimeScope;
        private readonly IEventAggregator eventAggregator;
        private readonly IWindowManager windowManager;
        private readonly HttpAccessor httpAccessor;
        private readonly DataAccessor dataAccessor;
        private readonly WindowAccessor windowAccessor;
        private readonly MaterialSyncAccessor materialSyncAccessor;
        /// <summary>
        /// SignalR connection to the download process. AddHubHandler registers its status handler
        /// before the first StartAsync in OpenDownloadProcess, and CheckStateStart reconnects it
        /// when it is found disconnected.
        /// </summary>
        private readonly HubConnection _hub;
        private readonly IMapper _mapper;
        /// <summary>
        /// Created here rather than injected; TryAutoLoginAsync reads the stored login record and
        /// TryClearAutoLogin overwrites it.
        /// </summary>
        private readonly LoginStorage loginStorage;

        public ShellViewModel(ILifetimeScope lifetimeScope,
            IEventAggregator eventAggregator,
            IWindowManager windowManager,
            HttpAccessor httpAccessor,
            DataAccessor dataAccessor,
            WindowAccessor windowAccessor,
            MaterialSyncAccessor materialSyncAccessor,
            HubConnection hub, IMapper mapper)
        {
            // WorkViewModel is resolved and made the active item before the subscription, so the
            // conductor shows the work screen from the start. Subscribing on the UI thread makes
            // every HandleAsync below run on the UI thread.
            this.lifetimeScope = lifetimeScope;
            this.eventAggregator = eventAggregator;
            this.windowManager = windowManager;
            this.httpAccessor = httpAccessor;
            this.dataAccessor = dataAccessor;
            this.windowAccessor = windowAccessor;
            this.materialSyncAccessor = materialSyncAccessor;
            _mapper = mapper;
            this.loginStorage = new LoginStorage();

            WorkScreen = lifetimeScope.Resolve<WorkViewModel>();
            ActiveItem = WorkScreen;
            eventAggregator.SubscribeOnUIThread(this);

            _hub = hub;
        }
        /// <summary>
        /// Age limit, in days since the stored last login, for silent login. A last login 6.5 days
        /// ago gives TotalDays 6.5 ≤ 7 and logs in; one 7.2 days ago is skipped.
        /// </summary>
        private readonly int DaysOfAutoLogin = 7;
        private bool _isLogined;
        private bool _showUserDetails;
        private string _patientcaseName;
        private ProfileInfoResponse _loginUser;
        private WorkViewModel _workScreen;

        /// <summary>
        /// 是否已登录
        /// </summary>
        public bool IsLogined
        {
            get { return _isLogined; }
            set
            {
                // Each setter in this class returns early for an unchanged value, so bindings
                // receive no PropertyChanged for a repeated assignment.
                if (_isLogined == value)
                    return;
                _isLogined = value;
                this.OnPropertyChanged(nameof(IsLogined));
            }
        }

        /// <summary>
        /// 是否显示用户登录详细信息
        /// </summary>
        public bool ShowUserDetails
        {
            get { return _showUserDetails; }
            set
            {
                if (_showUserDetails == value)
                    return;
                _showUserDetails = value;
                this.OnPropertyChanged(nameof(ShowUserDetails));
            }
        }

        /// <summary>
        /// 当前病例名称
        /// </summary>
        public string PatientcaseName
        {
            get { return _patientcaseName; }
            set
            {
                // Ordinal comparison, so a change in letter case counts as a new name; two nulls
                // compare equal.
                if (String.Equals(_patientcaseName, value, StringComparison.Ordinal))
                    return;
                _patientcaseName = value;
                this.OnPropertyChanged(nameof(PatientcaseName));
            }
        }

        /// <summary>
        /// 当前用户
        /// </summary>
        public ProfileInfoResponse LoginUser
        {
            get { return _loginUser; }
            // Only HandleAsync(LoginStateChangedMsg) assigns this: the HTTP accessor's user info
            // after login, null after logout.
            private set
            {
                if (Equals(_loginUser, value))
                    return;
                _loginUser = value;
                this.OnPropertyChanged(nameof(LoginUser));
            }
        }

        public WorkViewModel WorkScreen
        {
            get { return _workScreen; }
            private set
            {
                if (Equals(_workScreen, value))
                    return;
                _workScreen = value;
                this.OnPropertyChanged(nameof(WorkScreen));
            }
        }
        /// <summary>
        /// Toggled rather than set on each Completed push, so bound views see a change for every
        /// finished job whatever the current value is.
        /// </summary>
        private bool _MP4DownloadVisibility;
        public bool MP4DownloadVisibility
        {
            get { return _MP4DownloadVisibility; }
            set
            {
                if (_MP4DownloadVisibility == value)
                    return;
                _MP4DownloadVisibility = value;
                this.OnPropertyChanged(nameof(MP4DownloadVisibility));
            }
        }

        /// <summary>
        /// Holds job id, progress and status. The initial (Guid.Empty, 0, Completed) value is the
        /// idle state that the Failed, Canceled and Cancel pushes reset to. Ready pushes carry the
        /// live job id and progress.
        /// </summary>
        private Tuple<Guid,int, JobStatus> _DownloadProgress = new Tuple<Guid, int, JobStatus>(Guid.Empty,0,JobStatus.Completed);

        public Tuple<Guid, int, JobStatus> DownloadProgress
        {
            get { return _DownloadProgress; }
            set
            {
                // Tuple equality compares component values, so a repeated push with the same id,
                // progress and status raises no notification.
                if (Equals(DownloadProgress, value))
                    return;
                _DownloadProgress = value;
                this.OnPropertyChanged(nameof(DownloadProgress));
            }
        }
        /// <summary>
        /// ctrl+up
        /// </summary>
        public async Task CtrlAndUp()
        {
            // Only publishes the key message; the shell itself does not handle ShellKeyMsg.
            await eventAggregator.PublishOnUIThreadAsync(new ShellKeyMsg(ShellKeyState.Ctrl_Up));
        }

        /// <summary>
        /// ctrl+down
        /// </summary>
        public async Task CtrlAndDown()
        {
            await eventAggregator.PublishOnUIThreadAsync(new ShellKeyMsg(ShellKeyState.Ctrl_Down));
        }

        /// <summary>
        /// 点击广场
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public async Task ClickSquare()
        {
            // Without a login, the user only sees a toast and no dialog opens.
            if (!httpAccessor.IsLogin)
            {
                windowAccessor.Toast(Resources.SNeedLogin);
                return;
            }
            var dialogViewModel = lifetimeScope.Resolve<SquareViewModel>();
            await windowAccessor.ShowDialogAsync(dialogViewModel);
        }

        /// <summary>
        /// 添加图钉
        /// </summary>
        public async Task AddThumbtackCommand()
        {
            await eventAggregator.PublishOnUIThreadAsync(new AddThumbtackCommandMsg());
        }

        /// <summary>
        /// Guards against opening the catalog twice. The setter also notifies
        /// CanShowMyPatientcases, which Caliburn.Micro uses as the guard of the ShowMyPatientcases
        /// action, so the button is disabled while the dialog is open.
        /// </summary>
        private bool _IsBusyShowMyPatientcases;
        public bool IsBusyShowMyPatientcases
        {
            get { return _IsBusyShowMyPatientcases; }
            private set
            {
                if (_IsBusyShowMyPatientcases == value)
                    return;
                _IsBusyShowMyPatientcases = value;
                this.OnPropertyChanged(nameof(CanShowMyPatientcases));
                this.OnPropertyChanged(nameof(IsBusyShowMyPatientcases));
            }
        }
        public bool CanShowMyPatientcases
        {
            get { return !IsBusyShowMyPatientcases; }
        }

        public async Task ShowMyPatientcases()
        {
            try
            {
                if (IsBusyShowMyPatientcases)
                    return;
                // Set before the dialog is shown and cleared in finally once it closes, including
                // when it throws.
                IsBusyShowMyPatientcases = true;
                var screen =
                    this.lifetimeScope.Resolve<MyPatientcasesViewModel>();
                // Returns true when a case was played, opened or created. It returns false when
                // nothing or a non-case node is selected, or when the cloud pull yields no file.
                screen.SubmitTask = async () =>
                {
                    var data = screen.SelectedItem;
                    if (data != null && data.IsPatientcase)
                    {
                        var patientCaseId = screen.SelectedItem.Id;
                        if (screen.SelectedPatientDirType == PatientDirType.Cloud)
                        {
                            //先打包下载拿回病例,然后播放
                            var retrivePatientcaseService = new RemotePackedPatientcaseWorker(lifetimeScope, data.Id);
                            // Cloud cases are first pulled as a packed case. An empty path means
                            // nothing was retrieved, so the user gets a toast and the submit
                            // fails.
                            var playFile = await retrivePatientcaseService.PullAsync();

                            if (string.IsNullOrEmpty(playFile))
                            {
                                windowAccessor.Toast("数据已经丢失");
                                return false;
                            }
                            // The bootstrapper is found as the application resource "bootstrapper"
                            // and plays the pulled file in the player window.
                            await (Application.Current.FindResource("bootstrapper") as AppBootstrapper).DisplayXPlayerAsync(playFile, true);
                        }
                        else
                        {
                            //检查本地是否已经存在病例文件
                            if (dataAccessor.MatchingValnotecFile(patientCaseId, out var valnotecFile))
                            {
                                await eventAggregator.PublishOnUIThreadAsync(new OpenValnotecFileMsg(valnotecFile));
                                //打开病例后开始同步
                                var sceneScreen = WorkScreen?.SceneScreen;
                                if (sceneScreen != null)
                                {
                                    await sceneScreen.CheckSync();
                                }
                            }
                            else //否则从服务器下载新的病例
                            {
                                var workViewModel = lifetimeScope.Resolve<WorkViewModel>();
                                if (workViewModel != null)
                                {
                                    if (data is RemotePatientcaseNode remote)
                                    {
                                        // For a remote node, the id and name come from the
                                        // server's case record instead of the node.
                                        var patientcase = await httpAccessor.GetPatientcaseAsync(remote.Id);
                                        await workViewModel.NewCoursewareAsync(patientcase.Id, patientcase.CaseName);
                                    }
                                    else if (data is LocalPatientcaseNode local)
                                    {
                                        PatientcaseTiny localcase = local.Patientcase;
                                        await workViewModel.NewCoursewareAsync(localcase.Id, localcase.Name);
                                    }
                                    else
                                    {
                                        // Any node type other than remote or local throws
                                        // NotSupportedException.
                                        throw new NotSupportedException("不支持的病例。");
                                    }
                                }
                            }
                        }
                        return true;
                    }
                    return false;
                };
                await windowAccessor.ShowDialogAsync(screen);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                IsBusyShowMyPatientcases = false;
            }
        }

        /// <summary>
        /// 新建病例
        /// </summary>
        public async Task NewCourseware()
        {
            // The dialog opens prefilled with a default name; the submit branch depends on the
            // login state.
            var screen = new NewCoursewareViewModel(lifetimeScope)
            {
                CoursewareName = "新建病例"
            };
            screen.SubmitTask = async () =>
            {
                var caseName = screen.CoursewareName;
                EbsxWorker worker;
                // When logged in, the server creates the case first, so the local file uses the
                // server id and name. The meta cache also records the server's user name as
                // author, and the server record is passed to the worker.
                if (httpAccessor.IsLogin)
                {
                    var dto = await httpAccessor.InsertPatientcaseAsync(caseName);
                    worker = dataAccessor.CreateEbsx(dto.Id, dto.CaseName);
                    var info = new LocalMetaCacheInfo()
                    {
                        Id = dto.Id,
                        Name = caseName,
                        ValnotecPath = worker.ValnotecFile,
                        Author = dto.UserName
                    };
                    dataAccessor.UpsertEbsxLocalMeta(info);
                    worker.ResetSingle(dto);
                }
                else
                {
                    // When offline, a random id is used and no author is stored.
                    var id = Guid.NewGuid();
                    worker = dataAccessor.CreateEbsx(id, caseName);
                    var info = new LocalMetaCacheInfo()
                    {
                        Id = id,
                        Name = caseName,
                        ValnotecPath = worker.ValnotecFile,
                    };
                    dataAccessor.UpsertEbsxLocalMeta(info);
                }
                // Both branches open the new file through OpenValnotecFileMsg, the same path used
                // for existing files.
                await eventAggregator.PublishOnUIThreadAsync(new OpenValnotecFileMsg(worker.ValnotecFile));
                return true;
            };
            await windowManager.ShowDialogAsync(screen);
        }

        /// <summary>
        /// 点击 修改配置文件
        /// </summary>
        public async Task BtnModifyConfig()
        {
            var screen = lifetimeScope.Resolve<ModifyConfigViewModel>();
            await windowManager.ShowDialogAsync(screen);
        }

        /// <summary>
        /// 点击登录
        /// </summary>
        public async Task BtnLogin()
        {
            // Refuses a second login; the login view model is taken from Caliburn.Micro's IoC
            // rather than lifetimeScope.
            if (httpAccessor.IsLogin)
            {
                MessageWindow.Show("请不要重复登录。");
                return;
            }
            var loginViewModel = IoC.Get<LoginViewModel>();
            await windowManager.ShowDialogAsync(loginViewModel);
        }

        /// <summary>
        /// 点击退出
        /// </summary>
        public async Task BtnLogout()
        {
            // Nothing happens unless the user confirms. The order is server logout, then clearing
            // the stored auto-login, then broadcasting false, which this shell also handles to
            // clear LoginUser.
            if (await windowAccessor.ConfirmAsync("确定后将退出当前登录的用户", "登出"))
            {
                httpAccessor.Logout();
                TryClearAutoLogin();
                await eventAggregator.PublishOnUIThreadAsync(new LoginStateChangedMsg(false));
            }
        }

        /// <summary>
        /// 清空自动登录
        /// </summary>
        private void TryClearAutoLogin()
        {
            try
            {
                // Keeps the stored record but disables silent login. LastLoginTime set to
                // DateTime.MinValue makes the elapsed days far exceed DaysOfAutoLogin, and the
                // password and both flags are cleared as well.
                EMC.Widgets.LoginStorageData d = loginStorage.Get();
                if (d != null)
                {
                    //禁用自动登录
                    d.LastLoginTime = DateTime.MinValue;
                    d.Password = "";
                    d.RememberPwd = false;
                    d.IsRememberAutoLogin = false;
                    loginStorage.Put(d);
                }
            }
            catch (Exception ex)
            {
                // A storage failure is only traced, so logout still completes.
                System.Diagnostics.Trace.TraceError("用户自动登录异常。{0}", ex.Message);
            }
        }

        /// <summary>
        /// 自动登录
        /// </summary>
        private async Task TryAutoLoginAsync()
        {
            try
            {
                EMC.Widgets.LoginStorageData d = loginStorage.Get();
                // Requires a stored record with both a non-empty password and a non-empty user id.
                if (d != null && !string.IsNullOrEmpty(d.Password) && !string.IsNullOrEmpty(d.UserId))
                {
                    DateTime dlast = d.LastLoginTime;
                    TimeSpan ts = DateTime.Now.Subtract(dlast);
                    // Both the remember flag and the age check must pass; for example, a last
                    // login 3 days ago with the flag off is skipped.
                    if (d.IsRememberAutoLogin && ts.TotalDays <= DaysOfAutoLogin)
                    {
                        var response = await httpAccessor.LoginAsync(d.UserId, d.Password);
                        // Only this status code leads to publishing a logged-in state; any other
                        // code leaves the shell logged out without a message.
                        if (response.StatusCode == "000000")
                        {
                            await eventAggregator.PublishOnUIThreadAsync(new LoginStateChangedMsg(true));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("用户自动登录异常。{0}", ex.Message);
            }
        }
        /// <summary>
        /// 查询全部慢速处理器
        /// </summary>
        public async Task QueryAllProcessor()
        {
            // The processor dialog is resolved with the current login state as the named isLogin
            // parameter. It also receives the latest known job tuple, so it starts from the
            // current export state.
            var screen = lifetimeScope.Resolve<ProcessorViewModel>(new NamedParameter("isLogin", IsLogined));
            if (screen != null)
            {
                screen.CurDownloadProgress = DownloadProgress;
                await windowAccessor.ShowDialogAsync(screen);
            }
        }

        /// <summary>
        /// While material sync is busy, the sync-specific confirmation decides the close without
        /// publishing SaveCoursewareMsg. Otherwise the courseware is saved before the ordinary exit
        /// confirmation. An exception is logged and allows the window to close.
        /// </summary>
        public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                //算法素材是否还在同步
                if (materialSyncAccessor.IsBusy)
                {
                    return await windowAccessor.ConfirmAsync(Resources.SSyncConfirmExit, Resources.ExitTitle);
                }
                await eventAggregator.PublishOnUIThreadAsync(new SaveCoursewareMsg());
                return await windowAccessor.ConfirmAsync(Resources.SConfirmExit, Resources.ExitTitle);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return true;
            }
        }

        /// <summary>
        /// Auto-login is awaited first. The helper start and hub connection then run on the thread
        /// pool without being awaited, so loading does not wait for them.
        /// </summary>
        protected async override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            await TryAutoLoginAsync();
            Task.Run(() => OpenDownloadProcess());
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
        }
        /// <summary>
        /// The recording process and the hub are stopped only on a real close, not on a plain
        /// deactivation.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);
            if (close)
            {
                VALNOTEC.FFmpegHelper.StopRecordingProcess();
                await _hub?.StopAsync();
            }
        }

        /// <summary>
        /// Clears the displayed name when the deleted case has the same name, compared by ordinal
        /// string equality.
        /// </summary>
        public async Task HandleAsync(DeletePatientcaseMsg message, CancellationToken cancellationToken)
        {
            if (message.Name == PatientcaseName)
            {
                PatientcaseName = "";
            }
            await Task.CompletedTask;
        }
        /// <summary>
        /// The capture writer's user id becomes the user's mobile number or an empty string. After
        /// login, the cloud storage accessor is reconfigured only when the server config carries
        /// CosOptions.
        /// </summary>
        public async Task HandleAsync(LoginStateChangedMsg message, CancellationToken cancellationToken)
        {
            IsLogined = message.IsLogin;
            App.AppDataCaptureWriter.UserId = IsLogined ? httpAccessor.UserInfo.Mobile : "";
            if (IsLogined)
            {
                LoginUser = httpAccessor.UserInfo;
                if (httpAccessor.ConfigValnotec?.CosOptions is not null)
                {
                    var cosAccessor = lifetimeScope.Resolve<CosAccessor>();
                    cosAccessor.UpdateConfig(httpAccessor.ConfigValnotec.CosOptions);
                }
            }
            else
            {
                LoginUser = null;
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// New and Catalog run the same methods as the toolbar buttons; HideMaterial and any other
        /// value do nothing here.
        /// </summary>
        public async Task HandleAsync(PatientOperateCommandMsg message, CancellationToken cancellationToken)
        {
            switch (message.CommandEnum)
            {
                case PatientOperateCommandEnum.New:
                    await NewCourseware();
                    break;
                case PatientOperateCommandEnum.Catalog:
                    await ShowMyPatientcases();
                    break;
                case PatientOperateCommandEnum.HideMaterial:
                    break;
            }
        }
        /// <summary>
        /// 启动下载进程
        /// </summary>
        private async Task OpenDownloadProcess()
        {
            try
            {
                // The helper executable is expected next to the application in its base directory.
                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnotecCaseMaker.exe");
                // An ValnotecCaseMaker process that is already running is reused rather than started a
                // second time. The hub connection is started either way.
                var running = Process.GetProcesses().FirstOrDefault(d => d.ProcessName.Equals("ValnotecCaseMaker"));
                // The helper runs with no window and with the base directory as working directory.
                // The fixed argument string is passed unchanged.
                ProcessStartInfo info = new ProcessStartInfo()
                {
                    FileName = exe,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    Verb = "runas",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Arguments = "FB367602-1F28-48C3-AF42-90F8E716248C"
                };
                // The helper is started only when no process of that name exists, and the code
                // does not wait for it.
                if (running == null)
                {
                    Process process = new Process { StartInfo = info };
                    process.Start();
                }
                // The status handler is registered before connecting, so pushes that arrive right
                // after the connection opens are handled.
                await AddHubHandler();
                await _hub.StartAsync();
            }
            catch (Exception e)
            {
                // Any failure in starting the process or connecting is only shown as a toast.
                // Later export calls retry the connection through CheckStateStart.
                await eventAggregator.PublishOnUIThreadAsync(new ToastMsg(e.Message));
            }
        }
        private async Task AddHubHandler()
        {
            // The method name must match, character for character, the name the hub sends.
            _hub.On<DownloadStatus>("UpdataDownloadStatus", async status =>
            {
                // Property updates are marshalled to the UI thread. The LocalMergeCaseStatusMsg
                // below is published for every status, whichever case runs.
                Execute.OnUIThread(async () =>
                {
                    // Built from the push so the job can be stored in or removed from user data.
                    var info = new LocalMergeCaseInfo(status);
                    switch (status.Status)
                    {
                        // Ready reports the running job's id and progress through
                        // DownloadProgress.
                        case JobStatus.Ready:
                            DownloadProgress = new Tuple<Guid, int, JobStatus>(status.Id, status.Progress, JobStatus.Ready);
                            break;
                        // Completed toggles visibility and stores the job but leaves
                        // DownloadProgress at its last Ready value.
                        case JobStatus.Completed:
                            MP4DownloadVisibility = !MP4DownloadVisibility;
                            // User-data writes here and below run on the thread pool without being
                            // awaited, so the UI thread is not blocked.
                            Task.Run(() => { dataAccessor.UserData.Put(info); });
                            break;
                        // Failed and Canceled store the job record and return DownloadProgress to
                        // the idle tuple.
                        case JobStatus.Failed:
                            Task.Run(() => { dataAccessor.UserData.Put(info); });
                            DownloadProgress = new Tuple<Guid, int, JobStatus>(Guid.Empty, 0, JobStatus.Completed);
                            break;
                        case JobStatus.Canceled:
                            Task.Run(() => { dataAccessor.UserData.Put(info); });
                            DownloadProgress = new Tuple<Guid, int, JobStatus>(Guid.Empty, 0, JobStatus.Completed);
                            break;
                        //成功删除
                        case JobStatus.Cancel:
                            // Cancel resets to idle, deletes the stored job, and shows the hub's
                            // message only when it is non-empty.
                            DownloadProgress = new Tuple<Guid, int, JobStatus>(Guid.Empty, 0, JobStatus.Completed);
                            Task.Run(() => { dataAccessor.UserData.Delete(info); });
                            //待完成删除,并告知原因
                            if (!string.IsNullOrEmpty(status.Message))
                            {
                                await eventAggregator.PublishOnUIThreadAsync(new ToastMsg(status.Message));
                            }
                            break;
                    }

                });
                //将消息传播到上传视图
                await eventAggregator.PublishOnUIThreadAsync(new LocalMergeCaseStatusMsg(status));
            });
            await Task.CompletedTask;
        }
        /// <summary>
        /// Reconnects only from Disconnected; a connection in any other state is left alone. The
        /// 500 ms pause follows a fresh start before the caller invokes a hub method.
        /// </summary>
        private async Task CheckStateStart()
        {
            if (_hub.State == HubConnectionState.Disconnected)
            {
                await _hub.StartAsync();
                await Task.Delay(500);
            }
        }
        public async Task HandleAsync(DownloadMp4Msg message, CancellationToken cancellationToken)
        {
            try
            {
                await CheckStateStart();
                // The request is built from the currently open case: its case record, all
                // thumbtacks, and the materials of source Hik cast to HikMaterial.
                var patientcase = dataAccessor.CurrentEbsx.Worker.GetSingle<PatientcaseDto>();
                var thumbtacks = dataAccessor.CurrentEbsx.Worker.GetMany<ThumbtackDetailDto>();
                var materials = dataAccessor.CurrentEbsx.Worker.GetMany<MaterialDto>(d => d.Type == MaterialSource.Hik).OfType<HikMaterial>();
                // An export needs a case with a user name, at least one thumbtack and at least one
                // such material; otherwise the user only gets an error toast.
                if (patientcase != null && patientcase.UserName != null && thumbtacks != null && thumbtacks.Any() && materials != null && materials.Any())
                {
                    // AutoMapper copies the case fields, then the lists and the target path chosen
                    // in the message are filled in.
                    var download = _mapper.Map<PatientcaseDto, PatientCaseForMp4Download>(patientcase);
                    download.ThumbTacks = thumbtacks.ToList();
                    download.Materials = materials.ToList();
                    download.OutputPath = message.OutputPath;
                    // The background path is replaced by a scaled temporary copy, or by null when
                    // scaling fails.
                    if (!string.IsNullOrEmpty(download.Background))
                    {
                        download.Background = CreateScaledCopy(download.Background);
                    }
                    // The hub's AddPatientcase method receives the request, and the start toast
                    // appears only after the invoke returns. Any exception is shown as a toast
                    // with its message.
                    await _hub.InvokeAsync("AddPatientcase", download);
                    await eventAggregator.PublishOnUIThreadAsync(new ToastMsg("开始下载"));
                }
                else
                {
                    await eventAggregator.PublishOnUIThreadAsync(new ToastMsg("下载数据错误"));
                }
            }
            catch (Exception ex)
            {
                await eventAggregator.PublishOnUIThreadAsync(new ToastMsg(ex.Message));
            }
        }
        public async Task HandleAsync(CancelDownloadMp4Msg message, CancellationToken cancellationToken)
        {
            try
            {
                await CheckStateStart();
                // The job is cancelled by its task id. Its outcome arrives later as a hub status
                // push.
                await _hub.InvokeAsync("CancelPatientcase", message.TaskId);
            }
            catch (Exception ex)
            {
                await eventAggregator.PublishOnUIThreadAsync(new ToastMsg(ex.Message));
            }
        }
        /// <summary>
        /// 将素材图片缩放为1920x1080并保存为临时文件
        /// </summary>
        /// <param name="path">原始图片</param>
        /// <returns>临时文件路径，失败时为null</returns>
        private string CreateScaledCopy(string path)
        {
            try
            {
                var file = dataAccessor.GetMaterialFile(path);
                if (File.Exists(file))
                {
                    // Both images are disposed on return, which releases the lock that
                    // Image.FromFile holds on the source file.
                    using var source = System.Drawing.Image.FromFile(file);
                    using System.Drawing.Bitmap image = new System.Drawing.Bitmap(source, 1920, 1080);
                    image.Save(file + "tmp.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                    return file + "tmp.jpg";
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
