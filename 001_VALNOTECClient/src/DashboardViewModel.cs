/*
 * Backs the dashboard toolbar: view buttons call its public methods, which act on the stage view
 * model, the scene's thumbtacks, the time bar control inside the view, the ffmpeg recording
 * helpers and a set of dialogs. It keeps the material currently selected on the stage in
 * materialScreen, taken from RealtimeScreenSelectMeterialMsg, and most buttons check that
 * material's type before they act. A list of toggle-button racks, filled in the constructor,
 * mirrors which tools the selected material has checked. Work that involves other screens goes
 * through the event aggregator. The class subscribes to it on activation and unsubscribes on
 * deactivation, so its handlers run only while it is active. Thumbtacks flow two ways: buttons add
 * them to both the time bar and the scene, and thumbtack messages redraw them on the bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Client.Views;
using VALNOTEC.Core.Models;
using VALNOTEC.Widgets.Controls;
using ObvoDex;
using NLog;
using ObnoDex.ObjectExtension;
using VALNOTEC.Client.Models;
using Screen = Caliburn.Micro.Screen;

namespace VALNOTEC.Client
{
    public class DashboardViewModel : Screen
        , IHandle<PublicMenuSelectMsg>
        , IHandle<RealtimeScreenSelectMeterialMsg>
        , IHandle<AddThumbtackCommandMsg>
        , IHandle<DeleteThumbtackMsg>
        , IHandle<EditThumbtackMsg>
        , IHandle<AddThumbtackMsg>
        , IHandle<TimebarTimeChangedMsg>
        , IHandle<ChangeSelectDatetimeMsg>
        , IHandle<ThumbtackChangedMsg>
        , IHandle<PatientOperateCommandMsg>
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IEventAggregator eventAggregator;
        protected readonly ILifetimeScope lifetimeScope;
        private readonly IWindowManager windowManager;
        private readonly DataAccessor dataAccessor;
        private readonly HttpAccessor httpAccessor;
        private readonly WindowAccessor windowAccessor;
        /// <summary>
        /// The stage screen. Selection, brush, font size, drawing tool, background and mosaic state
        /// are read from it and written to it rather than stored here.
        /// </summary>
        private readonly RealtimeViewModel realtimeScreen;
        private readonly SceneViewModel sceneViewModel;
        /// <summary>
        /// Created when the clip toggle is checked and finished when it is unchecked, so it must
        /// survive between the two clicks. A new check cancels and replaces any earlier worker.
        /// </summary>
        private ClipHikPlaybackWorker clipHikPlaybackWorker;
        /// <summary>
        /// Commands of the selected material shown in the toolbar. The list is cleared and refilled
        /// on every selection change and whenever mosaic mode is switched off.
        /// </summary>
        public BindableCollection<ICommand> MaterialCommands { get; } = new BindableCollection<ICommand>();
        /// <summary>
        /// The material last reported as selected by the stage, or null. Enlarge, clip, pause/play,
        /// date selection and text brush/font changes only act when it is of the type each method
        /// expects.
        /// </summary>
        private MaterialViewModel materialScreen;
        /// <summary>
        /// Flag set of tool buttons to show for the current material. It is replaced from the
        /// material on selection and reset to None when the material is hidden.
        /// </summary>
        private ToolButtonType toolButtonTypes;
        private bool isTimeBarEnabled = true;
        /// <summary>
        /// Rack order here is the order the toolbar shows. The constructor adds exactly one rack
        /// per tool type, which BtnThumbtack relies on.
        /// </summary>
        private ICollection<ToggleButtonRack> toggleButtonRacks = new List<ToggleButtonRack>();
        private bool canSaveCourseware = true;
        private bool canOpenDisplayWindow = true;
        private bool isPlaying;
        private bool canPlayPauseTimeBar = true;

        public DashboardViewModel(
            IEventAggregator eventAggregator, ILifetimeScope lifetimeScope,
            IWindowManager windowManager, DataAccessor dataAccessor, HttpAccessor httpAccessor, WindowAccessor windowAccessor,

            RealtimeViewModel realtimeViewModel,
            SceneViewModel sceneViewModel
            )
        {
            this.lifetimeScope = lifetimeScope;
            this.windowManager = windowManager;
            this.dataAccessor = dataAccessor;
            this.httpAccessor = httpAccessor;
            this.windowAccessor = windowAccessor;
            this.realtimeScreen = realtimeViewModel;
            this.sceneViewModel = sceneViewModel;
            this.eventAggregator = eventAggregator;

            // Must run before any button handler, because BtnThumbtack uses Single over the racks
            // and would throw on an empty list.
            InitDefaultButtonStatus();
        }

        public ToolButtonType ToolButtonTypes
        {
            get => toolButtonTypes;
            set
            {
                // The equality guard keeps bindings from receiving change notifications when the
                // value is unchanged. The other setters in this class use the same pattern.
                if (toolButtonTypes == value)
                    return;
                toolButtonTypes = value;
                this.OnPropertyChanged(() => ToolButtonTypes);
            }
        }
        public bool IsTimeBarEnabled
        {
            get => isTimeBarEnabled;
            set
            {
                if (isTimeBarEnabled == value)
                    return;
                isTimeBarEnabled = value;
                this.OnPropertyChanged(() => IsTimeBarEnabled);
            }
        }

        /// <summary>
        /// 工具板，显示在仪表盘里，它的按钮作用于本仪表盘
        /// </summary>
        public ToolboardViewModel ToolboardScreen => lifetimeScope.Resolve<ToolboardViewModel>();

        /// <summary>
        /// Null until the view is attached or when the attached view is not a DashboardView. Every
        /// thumbtack, clip and explain method returns early in that case instead of failing.
        /// </summary>
        public TimeBar Timebar
        {
            get
            {
                if (this.GetView() is DashboardView view)
                    return view.TimeBarCtrl;
                else
                    return null;
            }
        }

        public ICollection<ToggleButtonRack> ToggleButtonRacks
        {
            get => toggleButtonRacks; set
            {
                // Object.Equals compares the collection reference, so assigning the same list
                // instance back does not notify even if its contents changed.
                if (Object.Equals(ToggleButtonRacks, value))
                    return;
                toggleButtonRacks = value;
                this.OnPropertyChanged(() => ToggleButtonRacks);
            }
        }

        /// <summary>
        /// Forwards a time picked on the bar to the rest of the app as TimebarTimeChangedMsg. The
        /// bar is disabled while the message is published and re-enabled in finally, which also
        /// runs after the early toast return.
        /// </summary>
        public async Task OnTimeBarChangeEvent(VALNOTEC.Widgets.Interactivity.FunctionEventArgs<DateTime> args)
        {
            try
            {
                // Times within the last five minutes are refused. For example, at 10:00 a pick of
                // 09:57 shows the toast, while 09:50 is published.
                if (args.Info > DateTime.Now.AddMinutes(-5))
                {
                    await eventAggregator.PublishOnUIThreadAsync(new ToastMsg("尚未生成资源,请重新选择时间"));
                    return;
                }

                IsTimeBarEnabled = false;
                await eventAggregator.PublishOnUIThreadAsync(new TimebarTimeChangedMsg(args.Info));
            }
            catch (System.Exception E)
            {
                logger.Error(E);
            }
            finally
            {
                IsTimeBarEnabled = true;
            }
        }

        //弹出时间设置页面
        public async Task OnSelectDateEvent()
        {
            // The date dialog only makes sense for playback material, so for any other selection,
            // or none, nothing happens.
            if (materialScreen is HikPlaybackMaterialViewModel)//判断是否当前素材，且是回放的时间轴
            {
                await OpenSelectDateScreenAsync();
            }
        }

        public bool CanSaveCourseware
        {
            get => canSaveCourseware;
            private set
            {
                if (canSaveCourseware != value)
                {
                    canSaveCourseware = value;
                    this.OnPropertyChanged(() => CanSaveCourseware);
                }
            }
        }

        [AppDataCaptureAttribute(AppDataCaptureOperationType.Save)]
        public async Task SaveCourseware()
        {
            try
            {
                CanSaveCourseware = false;
                await eventAggregator.PublishOnUIThreadAsync(new SaveCoursewareMsg());
            }
            catch (Exception E)
            {
                logger.Error(E);
            }
            finally
            {
                CanSaveCourseware = true;
            }
        }

        [AppDataCaptureAttribute(AppDataCaptureOperationType.Background)]
        public async Task BtnBackground()
        {
            // Only the first chosen file is used. The user's mobile is passed through a
            // null-conditional, so a missing UserInfo sends null to the data accessor.
            var fileNames = windowAccessor.OpenPictureFilesDialog();
            if (fileNames.HaveItems())
            {
                //获取修改媒体后的数据
                var dto = await dataAccessor.ChangeBackgroundPictureAsync(httpAccessor.UserInfo?.Mobile, fileNames[0]);
                // The stage shows whatever background the returned record holds, not the local
                // file path.
                realtimeScreen.SetBackground(dto.Background);
            }
        }


        /// <summary>
        /// Zoom only applies to Hik material. For anything else the rack is set back to unchecked,
        /// so the toggle does not stay pressed with no effect.
        /// </summary>
        public void BtnEnlargeEvent(ToggleButtonRack toggleButtonRack)
        {
            if (materialScreen is HikMaterialViewModel screen)
            {
                screen.SetZoomStatus();
            }
            else
            {
                toggleButtonRack.SetCheckedStatus(false);
                return;
            }
        }

        [AppDataCaptureAttribute(AppDataCaptureOperationType.Thumbtack)]
        public async Task BtnThumbtack()
        {
            var bar = Timebar;
            if (bar is null)
                return;

            // Single throws unless exactly one Thumbtack rack exists, which the constructor
            // guarantees.
            ToggleButtonRack toggleButtonRack = ToggleButtonRacks.Single(dd => dd.ToolButtonType == ToolButtonType.Thumbtack);

            var vm = lifetimeScope.Resolve<EditThumbtackViewModel>();
            // The dialog starts at the bar's current show time. The user may change the time and
            // message before submitting.
            vm.Time = bar.GetShowTime();
            // Runs only when the dialog is submitted. The same new id is given to the bar and to
            // the scene, so later delete and edit messages, which carry that id, find the pin on
            // the bar.
            vm.SubmitTask = async () =>
            {
                var id = Guid.NewGuid();
                this.Timebar.AddThumbtack(id, vm.Message, vm.Time);
                await sceneViewModel.AddThumb(id, vm.Time, vm.Message);
                return true;
            };
            await windowManager.ShowDialogAsync(vm);
            // The toggle is released once the dialog closes, whether or not a thumbtack was added.
            toggleButtonRack.IsChecked = false;
        }

        /// <summary>
        /// Rebuilds the bar's pins from the scene. All existing pins are removed first, and
        /// thumbtacks without a time are skipped.
        /// </summary>
        public void RefreshTimeBarThumbtack()
        {
            var bar = Timebar;
            if (bar is null)
                return;

            bar.RemoveAllThumbtack();
            if (sceneViewModel.Thumbtacks.HaveItems())
            {
                sceneViewModel.Thumbtacks.Where(tt => tt.ThumbtackTime.HasValue).ForEach(t =>
                {
                    bar.AddThumbtack(t.Id, t.Notes, t.ThumbtackTime.Value);
                });
                // The bar then jumps to the first timed thumbtack in collection order, not the
                // earliest one. With no thumbtacks the bar is left empty and its show time is
                // unchanged.
                DateTime? showTime = sceneViewModel.Thumbtacks?.FirstOrDefault(tt => tt.ThumbtackTime.HasValue)?.ThumbtackTime;
                if (showTime.HasValue)
                    Timebar.SetShowTime(showTime.Value);
            }
        }

        /// <summary>
        /// Screen recording toggle. Checking starts a recording through the name dialog, and
        /// unchecking stops a running ffmpeg process. Exceptions are caught here, because no caller
        /// awaits this method.
        /// </summary>
        public async void Recording(ToggleButton element)
        {
            try
            {
                bool isChecked = element.IsChecked == true;
                // The running state is read once before any branch, so a check while a recording
                // is already running does nothing.
                bool inRecording = FFmpegHelper.IsRecordingProcessRunning;

                var rv = this.realtimeScreen?.GetView() as RealtimeView;

                if (FFmpegHelper.CheckFFmpegFileExist())
                {
                    if (isChecked)
                    {
                        if (inRecording)
                            return;//已启动
                        await StartRecordingAsync(rv, element);
                    }
                    else
                    {
                        if (inRecording)
                        {
                            FFmpegHelper.StopRecordingProcess();
                            await eventAggregator.PublishOnUIThreadAsync(new ToastMsg("录制已完成"));
                        }
                    }
                }
                else
                {
                    // Undoes the click that brought the user here, so the toggle shows the state
                    // it had before.
                    element.IsChecked = !element.IsChecked;
                    await eventAggregator.PublishOnUIThreadAsync(new ToastMsg("缺少必要的ffmpeg文件,请检查文件是否存在"));
                    return;
                }
            }
            catch (Exception ex)
            {
                await eventAggregator.PublishOnUIThreadAsync(new ToastMsg("录制出错：" + ex.Message));
                logger.Error(ex);
                // A failure after the process may have started stops it, so no recording is left
                // running unseen.
                FFmpegHelper.StopRecordingProcess();
            }
        }

        [AppDataCaptureAttribute(AppDataCaptureOperationType.Recording)]
        private async Task StartRecordingAsync(RealtimeView rv, ToggleButton element)
        {
            var screen = this.lifetimeScope.Resolve<EntryViewModel>();
            screen.DisplayName = "请输入录制保存名称";
            screen.Text = $"录制_{DateTime.Now:HHmmss}";
            screen.OkText = "开始录制(_S)";
            bool result = false;
            screen.SubmitContinue = () =>
            {
                // The entered text is made file-name safe with "_" as the replacement and given an
                // .mp4 extension. The default text from the line above gives "录制_143005.mp4" at
                // 14:30:05, placed in the configured video folder.
                string fileName = screen.Text.ToValidFileName("_") + ".mp4";
                string videoFilePath = Path.Combine(VALNOTEC.Models.Setting.Config.VideoSaveDir, fileName);
                if (File.Exists(videoFilePath))
                {
                    // The default answer is No, so dismissing the box keeps the existing file and
                    // leaves the dialog open with result false.
                    if (MessageBox.Show("文件已存在，确定覆盖已有文件吗？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return Task.FromResult(result);
                }

                string winTitle = Client.Properties.App.Default.Record_WinTitle;
                var deviceName = FFmpegHelper.GetDefaultCaptureDeviceName();

                // The stage view supplies the capture rectangle as four integers, passed to ffmpeg
                // in tuple order.
                System.Tuple<int, int, int, int> recordArea = rv.GetRecordArea();
                // Without a capture device the no-microphone variant records video only. A warning
                // is logged, but the user is not asked.
                if (string.IsNullOrEmpty(deviceName))
                {
                    logger.Warn("未发现声音输入设备，录制可能一直保持静音。");
                    result = FFmpegHelper.ScreenAreaRecord_NoMic_Execute(recordArea.Item1, recordArea.Item2, recordArea.Item3, recordArea.Item4, VALNOTEC.Models.Setting.Config.VideoSaveDir, fileName).Success;
                }
                else
                {
                    result = FFmpegHelper.ScreenAreaRecord_Execute(recordArea.Item1, recordArea.Item2, recordArea.Item3, recordArea.Item4, deviceName, VALNOTEC.Models.Setting.Config.VideoSaveDir, fileName).Success;
                }

                if (result)
                {
                    // When ffmpeg exits for any reason, the toggle is unchecked on the UI thread,
                    // so it follows the real process state.
                    FFmpegHelper.RecordingProcess.Exited += (ss, ee) =>
                    {
                        Execute.OnUIThread(() =>
                        {
                            element.IsChecked = false;
                        });
                    };

                    // Each successful recording is queued in the merge dialog's list under the
                    // scene name, where BtnSynthesis later shows it.
                    this.lifetimeScope.Resolve<MergeVideoViewModel>().AddVideo(MegerVideoRack.Of(videoFilePath, fileName, this.sceneViewModel.Name));
                }
                return Task.FromResult(result);
            };
            // When the dialog closes without a started recording, the toggle is released so it
            // does not show a recording that is not running.
            screen.Deactivated += (s, e) =>
            {
                //录制成功关闭对话框时，就不执行这里的代码
                if (!result)
                    element.IsChecked = false;
                return Task.FromResult(result);
            };

            await windowManager.ShowDialogAsync(screen);
        }

        [AppDataCaptureAttribute(AppDataCaptureOperationType.ClipHikPlayback)]
        public async Task ClipHikPlayback(ToggleButton element)
        {
            if (this.Timebar == null)
                return;

            if (materialScreen is HikPlaybackMaterialViewModel screen)
            {
                // Clipping needs playback to be running, so the toggle is released and the user is
                // prompted to start playback first.
                if (!screen.GetPlayState())
                {
                    windowAccessor.Toast("请先拖动时间轴播放回放素材。");
                    element.IsChecked = false;
                    return;
                }
                if (element.IsChecked == true)
                {
                    // Checking again replaces any unfinished worker, so only the latest start time
                    // counts.
                    this.clipHikPlaybackWorker?.Cancel();
                    this.clipHikPlaybackWorker = new ClipHikPlaybackWorker(this.lifetimeScope, this.windowAccessor)
                    {
                        StartTime = this.Timebar.GetShowTime()
                    };

                    // The toggle is disabled for five seconds, which keeps the user from
                    // unchecking right after the start.
                    element.IsEnabled = false;
                    await Task.Delay(5000);
                    element.IsEnabled = true;
                }
                else
                {
                    // Unchecking without a started worker does nothing.
                    if (this.clipHikPlaybackWorker == null)
                        return;
                    this.clipHikPlaybackWorker.EndTime = this.Timebar.GetShowTime();
                    this.clipHikPlaybackWorker.Material = screen.Material;
                    try
                    {
                        // CanClip decides whether the start-to-end span is acceptable. When it is
                        // not, the user is told the span is outside the allowed range and nothing
                        // is saved.
                        if (this.clipHikPlaybackWorker.CanClip)
                        {
                            if (await this.clipHikPlaybackWorker.WorkAsync())
                            {
                                windowAccessor.Toast("保存成功。");
                            }
                        }
                        else
                        {
                            windowAccessor.Toast("只能截取5-60秒的回放内容，无法完成操作。");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Worker failures are logged and shown in an alert rather than a toast, so
                        // the user must acknowledge them.
                        logger.Error(ex);
                        await windowAccessor.AlertAsync(ex.Message);
                    }
                }
            }
            else
            {
                windowAccessor.Toast("本操作只支持回放素材。");
                element.IsChecked = false;
                return;
            }
        }

        /// <summary>
        /// Opens the merge dialog. It holds the recordings queued by StartRecordingAsync.
        /// </summary>
        public async Task BtnSynthesis()
        {
            await this.windowManager.ShowDialogAsync(this.lifetimeScope.Resolve<MergeVideoViewModel>());
        }


        [AppDataCaptureAttribute(AppDataCaptureOperationType.ScreenShot)]
        public void BtnPhotograph(ToggleButton toggleButton)
        {
            //菜单点击按钮后事件
            var win = new ScreenShotWin()
            {
                baseSaveImageDir = VALNOTEC.Models.Setting.Config.PhotoSaveDir,
                SaveAsAction = PhotoSaveAsCallaback,
                CompleteAction = PhotoSaveAsCallaback
            };
            // ShowDialog blocks until the window closes, so the toggle is released only after the
            // screenshot is done or cancelled.
            win.ShowDialog();
            toggleButton.IsChecked = false;
        }

        private async Task PhotoSaveAsCallaback(bool isSuccess, string message)
        {
            await Task.CompletedTask;
            windowAccessor.Toast(message);
        }

        /// <summary>
        /// Voice note toggle. Checking starts an audio-only ffmpeg recording into the open case's
        /// materials folder and pins a thumbtack at the current show time. Unchecking stops it. A
        /// time bar and a loaded case are required, and failing either check releases the toggle.
        /// </summary>
        public async Task BtnExplain(ToggleButton element)
        {
            if (this.Timebar == null)
            {
                element.IsChecked = false;
                return;
            }
            if (!dataAccessor.IsLoaded)
            {
                element.IsChecked = false;
                await windowAccessor.AlertAsync(VALNOTEC.Core.Properties.Resources.SNeedOpenCase);
                return;
            }

            // The running state is read once. As in Recording, a check while a recording is
            // already running does nothing.
            bool isChecked = element.IsChecked == true;
            bool inRecording = FFmpegHelper.IsRecordingProcessRunning;
            try
            {
                if (FFmpegHelper.CheckFFmpegFileExist())
                {
                    if (isChecked)
                    {
                        if (inRecording)
                            return;//已启动

                        //开始录音
                        string deviceName = FFmpegHelper.GetDefaultCaptureDeviceName();
                        // Voice notes need a microphone, so unlike screen recording this refuses
                        // to start without one and releases the toggle.
                        if (string.IsNullOrEmpty(deviceName))
                        {
                            logger.Warn("未发现声音输入设备，录制可能一直保持静音。");
                            windowAccessor.Toast("未发现声音输入设备");
                            element.IsChecked = false;
                            return;
                        }

                        //显示图钉

                        var time = this.Timebar.GetShowTime();
                        var msg = "语音图钉";
                        // The name joins the trimmed case name and the show time to
                        // ten-thousandths of a second. A case named Demo gives Demo_ followed by
                        // the yyyyMMddHHmmssffff digits and .aac.
                        var fileName = $"{this.sceneViewModel.CurrentPatientcase.CaseName.Trim()}_{time:yyyyMMddHHmmssffff}.aac";


                        // The thumbtack is added right after the process is asked to start. If the
                        // start throws, the catch below only logs, and no pin is added.
                        FFmpegHelper.RecoredVoice(deviceName, dataAccessor.CurrentEbsx.MaterialsFolder, fileName);
                        var id = Guid.NewGuid();
                        this.Timebar.AddThumbtack(id, msg, time);
                        // The audio file name is stored with the scene thumbtack, so the pin can
                        // be tied to its recording later.
                        await this.sceneViewModel.AddThumb(id, time, msg, fileName);
                    }
                    else
                    {
                        if (inRecording)
                        {
                            //停止录音
                            windowAccessor.Toast("录制已完成");
                            FFmpegHelper.StopRecordingProcess();
                        }
                    }
                }
                else
                {
                    // Undoes the click, as in Recording, when the ffmpeg files are missing.
                    element.IsChecked = !element.IsChecked;
                    windowAccessor.Toast("缺少必要的ffmpeg文件,请检查文件是否存在");
                }
            }
            catch (Exception E)
            {
                logger.Error(E);
            }
        }

        public bool CanOpenDisplayWindow
        {
            get => canOpenDisplayWindow;
            set
            {
                if (canOpenDisplayWindow == value)
                    return;
                canOpenDisplayWindow = value;
                this.OnPropertyChanged(() => CanOpenDisplayWindow);
            }
        }
        /// <summary>
        /// Starts presentation mode for the open case. The time bar is paused, all stage media is
        /// stopped, and the courseware is saved before the player opens the case file.
        /// </summary>
        public async Task OpenDisplayWindow()
        {
            try
            {
                CanOpenDisplayWindow = false;
                await eventAggregator.PublishOnUIThreadAsync(new PauseResumeTimeBarMsg(false));
                await realtimeScreen.StopAllAsync();
                await eventAggregator.PublishOnUIThreadAsync(new SaveCoursewareMsg());


                // The player is launched through the app's bootstrapper resource with the current
                // case file.
                await (Application.Current.FindResource("bootstrapper") as AppBootstrapper).DisplayXPlayerAsync(dataAccessor.CurrentEbsx.ValnotecFile, true);
            }
            catch (System.Exception E)
            {
                logger.Error(E);
                windowAccessor.Toast("无法启动演示模式。" + E.Message);
                return;
            }
            finally
            {
                // Runs after success, failure, or the return in catch. The button stays disabled
                // for three more seconds, so repeated clicks cannot launch several players.
                await Task.Delay(3000);
                CanOpenDisplayWindow = true;
            }
        }


        public bool IsPlaying
        {
            get => isPlaying;
            set
            {
                if (isPlaying == value)
                    return;
                isPlaying = value;
                this.OnPropertyChanged(() => IsPlaying);
            }
        }

        public bool CanPlayPauseTimeBar
        {
            get => canPlayPauseTimeBar;
            private set
            {
                if (canPlayPauseTimeBar == value)
                    return;
                canPlayPauseTimeBar = value;
                this.OnPropertyChanged(() => CanPlayPauseTimeBar);
            }
        }

        [Bindable(true)]
        public async Task PlayPauseTimeBar()
        {
            CanPlayPauseTimeBar = false;
            try
            {
                await eventAggregator.PublishOnUIThreadAsync(new PauseResumeTimeBarMsg(this.IsPlaying));
            }
            finally
            {
                CanPlayPauseTimeBar = true;
            }
        }

        /// <summary>
        /// Removes the selected material from the stage and hides every tool button, since no
        /// material is selected any more.
        /// </summary>
        public async Task DeleteMaterialEvent()
        {
            await realtimeScreen.HideMaterial(materialScreen);
            this.ToolButtonTypes = ToolButtonType.None;
        }

        [AppDataCaptureAttribute(AppDataCaptureOperationType.Ratio)]
        public async Task BtnDisplayRatio()
        {
            if (realtimeScreen.SelectedMaterial == null)
            {
                windowAccessor.Toast("未选中素材");
                return;
            }
            var displayRatioViewModel = new DisplayRatioViewModel { Material = realtimeScreen.SelectedMaterial };
            await windowManager.ShowDialogAsync(displayRatioViewModel);
        }

        [Bindable(true)]
        public async Task OnPauseEvent(ButtonBase sender, ToggleButtonRack button)
        {
            sender.IsEnabled = false;
            try
            {
                if (materialScreen is IPlayByTimeAsync screen)
                {
                    // The inner call is bounded to ten seconds. A timeout is swallowed without
                    // logging, and other errors are logged only as warnings.
                    await OnPauseEvent(button, screen).TimeoutAfter(10000);
                }
            }
            catch (TimeoutException)
            {
                return;
            }
            catch (System.Exception E)
            {
                logger.Warn(E.Message);
                return;
            }
            finally
            {
                sender.IsEnabled = true;
            }
        }
        /// <summary>
        /// A checked rack stops the material if it supports stopping. An unchecked rack resumes it
        /// from the bar's show time. Material that cannot stop, or reports CanPlay false, is left
        /// alone.
        /// </summary>
        private async Task OnPauseEvent(ToggleButtonRack button, IPlayByTimeAsync material)
        {
            if (material == null)
            {
                return;
            }
            // A checked button stops material that can stop; an unchecked button plays the
            // material from the show time.
            if (button.IsChecked)
            {
                if (material is IStopAsync s)
                {
                    await s.StopAsync();
                }
            }
            else
            {
                var time = this.Timebar?.GetShowTime();
                if (this.Timebar is null) return;
                if (material.CanPlay)
                {
                    await material.PlayAsync(time.Value);
                }
            }
        }

        public void BtnCaptureEvent()
        {


        }

        /// <summary>
        /// Chooses which part of a text material a brush change is applied to.
        /// </summary>
        private BrushTarget selectedBrushTarget;

        public BrushTarget SelectedBrushTarget
        {
            get => selectedBrushTarget;
            set
            {
                if (selectedBrushTarget == value)
                    return;
                selectedBrushTarget = value;
                this.OnPropertyChanged(() => SelectedBrushTarget);
            }
        }

        /// <summary>
        /// Brush and font size are stored on the stage, so this view model only forwards the values
        /// and raises change notifications.
        /// </summary>
        public SolidColorBrush SelectedBrush
        {
            get => realtimeScreen.SelectedBrush;
            set
            {
                if (Object.Equals(SelectedBrush, value))
                    return;
                realtimeScreen.SelectedBrush = value;
                this.OnPropertyChanged(() => SelectedBrush);
            }
        }

        public int SelectedFontSize
        {
            get => realtimeScreen.SelectedFontSize;
            set
            {
                if (SelectedFontSize == value)
                    return;
                realtimeScreen.SelectedFontSize = value;
                this.OnPropertyChanged(() => SelectedFontSize);
            }
        }

        [AppDataCaptureAttribute(AppDataCaptureOperationType.Text)]
        public async Task BtnText()
        {
            var screen = lifetimeScope.Resolve<TextMaterialViewModel>();
            screen.FontSize = SelectedFontSize;
            screen.Foreground = Brushes.Red;
            screen.Background = Brushes.Transparent;
            screen.Size = new Size(320, 80);
            screen.Position = new System.Windows.Point(800, 25);
            screen.Material.Ratio = MaterialRatio.None;
            screen.DisplayName = "新建文本";
            await eventAggregator.PublishOnUIThreadAsync(new MaterialResourceMsg(screen));
        }

        /// <summary>
        /// Font size and brush are applied independently, so a call may change either or both. The
        /// brush goes to the foreground or background according to SelectedBrushTarget. Any other
        /// target value drops the brush.
        /// </summary>
        private void ChangeFont(TextMaterialViewModel TextMaterial, SolidColorBrush brush = null, int? fontSize = null)
        {
            if (fontSize != null)
                TextMaterial.FontSize = fontSize.Value;

            if (brush != null)
            {
                switch (SelectedBrushTarget)
                {
                    case BrushTarget.Foreground:
                        TextMaterial.Foreground = brush;
                        break;
                    case BrushTarget.Background:
                        TextMaterial.Background = brush;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The brush is expected in OriginalSource. Other sources, or a selection that is not a
        /// text material, are ignored.
        /// </summary>
        public void BrushChanged(RoutedEventArgs args)
        {
            if (args.OriginalSource is SolidColorBrush brush
                && materialScreen is TextMaterialViewModel screen)
            {
                ChangeFont(screen, brush);
            }
        }

        /// <summary>
        /// Same pattern as BrushChanged. The new size arrives as a boxed int in OriginalSource.
        /// </summary>
        public void FontSizeChanged(RoutedEventArgs args)
        {
            if (args.OriginalSource is int fontSize
                && materialScreen is TextMaterialViewModel screen)
            {
                ChangeFont(screen, fontSize: fontSize);
            }
        }

        private bool isEditingMosaic;
        /// <summary>
        /// Tracks whether mosaic editing is on. BtnMosaic sets it from the radio button, and Mosaic
        /// turns it on.
        /// </summary>
        public bool IsEditingMosaic
        {
            get => isEditingMosaic;
            set
            {
                if (isEditingMosaic == value)
                    return;
                isEditingMosaic = value;
                this.OnPropertyChanged(() => IsEditingMosaic);
            }
        }
        /// <summary>
        /// Starts in Ink mode, which BtnMosaic also sets on every material when mosaic is turned
        /// on.
        /// </summary>
        private System.Windows.Controls.InkCanvasEditingMode mosaicEditingMode = InkCanvasEditingMode.Ink;

        public System.Windows.Controls.InkCanvasEditingMode MosaicEditingMode
        {
            get => mosaicEditingMode;
            set
            {
                if (mosaicEditingMode == value)
                    return;
                mosaicEditingMode = value;
                this.OnPropertyChanged(() => MosaicEditingMode);
            }
        }
        private Color mosaicColor = Colors.Gray;
        public Color MosaicColor
        {
            get => mosaicColor;
            set
            {
                if (Color.Equals(mosaicColor, value))
                    return;
                mosaicColor = value;
                this.OnPropertyChanged(() => MosaicColor);
            }
        }

        [AppDataCaptureAttribute(AppDataCaptureOperationType.Mosaic)]
        public void BtnMosaic(CancelableRadioButton radioButton)
        {
            var isChecked = radioButton.FinalChecked == true;

            // The selected material's commands are hidden while mosaic mode is on and restored
            // only when it is turned off.
            MaterialCommands.Clear();
            if (isChecked)
            {
                // Editing and the drawing tool are switched off first, so mouse input on the stage
                // goes to pixelation and not to moving or marking.
                this.realtimeScreen.IsEdit = false;
                this.realtimeScreen.ToolType = ToolType.None;
                ToolButtonTypes = ToolButtonType.Mosaic;
                //设置素材 马赛克编辑状态为true
                this.realtimeScreen.Items.ForEach(x =>
                {
                    x.CanPixelate = true;
                    x.EditingMode = InkCanvasEditingMode.Ink;
                });
            }
            else
            {
                ToolButtonTypes = ToolButtonType.None;

                //设置素材 马赛克编辑状态为false
                this.realtimeScreen.Items.ForEach(x =>
                {
                    x.CanPixelate = false;
                });

                // Restores the toolbar commands of whatever material is now selected, as a
                // selection change would.
                if (realtimeScreen.SelectedMaterial is IHaveCommands screen)
                {
                    MaterialCommands.AddRange(screen.Commands);
                }

            }
            // Set last, after the materials have been switched, so anything bound to it sees the
            // final state.
            IsEditingMosaic = isChecked;
        }

        /// <summary>
        /// 画笔/箭头：选中时舞台的涂鸦层按该工具画标记，取消时不再接收鼠标
        /// </summary>
        public void BtnMark(CancelableRadioButton radioButton, ToolType toolType)
        {
            // A radio button that ends unchecked, or whose final state is null, sets
            // ToolType.None.
            this.realtimeScreen.ToolType = radioButton.FinalChecked == true ? toolType : ToolType.None;
        }

        /// <summary>
        /// 撤销舞台上最后画的画笔或箭头
        /// </summary>
        public void RevokeMark()
        {
            this.realtimeScreen.Revoke();
        }

        /// <summary>
        /// 清空舞台上的画笔和箭头
        /// </summary>
        public void ClearMark()
        {
            this.realtimeScreen.ClearMark();
        }

        /// <summary>
        /// Changes the editing mode on every stage material and turns the mosaic flag on. It does
        /// not set CanPixelate, so it depends on BtnMosaic having enabled pixelation.
        /// </summary>
        public void Mosaic(System.Windows.Controls.InkCanvasEditingMode mode)
        {
            IsEditingMosaic = true;
            MosaicEditingMode = mode;
            this.realtimeScreen.Items.ForEach(x =>
            {
                x.EditingMode = mode;
            });
        }

        /// <summary>
        /// Undo and clear act only on the selected material, so with no selection the user gets a
        /// message box instead.
        /// </summary>
        public void RevokeMosaic()
        {
            if (this.realtimeScreen.SelectedMaterial == null)
            {
                VALNOTEC.Widgets.Controls.MessageWindow.Show("未选中素材");
                return;
            }
            this.realtimeScreen.SelectedMaterial.RevokeMasoic();
        }

        public async Task ClearMasoic()
        {
            if (this.realtimeScreen.SelectedMaterial == null)
            {
                VALNOTEC.Widgets.Controls.MessageWindow.Show("未选中素材");
                return;
            }
            // Clearing cannot be undone through RevokeMosaic, so it asks for confirmation first.
            if (await this.windowAccessor.ConfirmAsync("确定后将清空马赛克"))
            {
                this.realtimeScreen.SelectedMaterial.ClearMosaic();
            }
        }
        /// <summary>
        /// Releases every rack at once.
        /// </summary>
        private void ClearButtonCheckoutStatus()
        {
            ToggleButtonRacks.ForEach(t =>
            {
                t.SetCheckedStatus(false);
            });
        }

        /// <summary>
        /// Eight racks are created, one per tool type, with their button texts. The second text,
        /// where given, is the alternate text passed to the rack.
        /// </summary>
        private void InitDefaultButtonStatus()
        {
            ToggleButtonRacks.Add(new ToggleButtonRack(ToolButtonType.EnlargeWindow, "电子放大"));
            ToggleButtonRacks.Add(new ToggleButtonRack(ToolButtonType.OpenVideoSingal, "选择信号", "关闭"));
            ToggleButtonRacks.Add(new ToggleButtonRack(ToolButtonType.PausePlay, "暂停", "播放"));
            ToggleButtonRacks.Add(new ToggleButtonRack(ToolButtonType.Thumbtack, "图钉"));
            ToggleButtonRacks.Add(new ToggleButtonRack(ToolButtonType.DisplayRatio, "单帧向前"));//填充按钮内容,先显示在隐藏，当素材发生变化时，在根据素材情况确定显示或隐藏
            ToggleButtonRacks.Add(new ToggleButtonRack(ToolButtonType.ReplayRatio, "单帧后退"));
            ToggleButtonRacks.Add(new ToggleButtonRack(ToolButtonType.FastReplay, "快放"));
            ToggleButtonRacks.Add(new ToggleButtonRack(ToolButtonType.SlowReplay, "慢放"));
        }

        /// <summary>
        /// Checks each rack whose type is in the material's checked flags and unchecks the rest. A
        /// null material leaves the racks as they were.
        /// </summary>
        private void SetButtonStatus(MaterialViewModel material)
        {
            if (material is null)
            {
                return;
            }
            ToggleButtonRacks.ForEach(t =>
            {
                // A bitwise flag test. For example, with CheckedToolButtonTypes set to PausePlay |
                // Thumbtack, only those two racks end up checked.
                if ((material.CheckedToolButtonTypes & t.ToolButtonType) > 0)
                {
                    t.SetCheckedStatus(true);
                    if (t.ToolButtonType == ToolButtonType.FastReplay || t.ToolButtonType == ToolButtonType.SlowReplay)
                    {
                        if (material is HikPlaybackMaterialViewModel m)
                        {
                            // For playback material, the fast and slow replay buttons show the
                            // tool's description followed by the current speed mode's description.
                            t.DefaultContent = t.ToolButtonType.GetEnumDescription() + m.SpeedMode.GetEnumDescription();
                        }
                    }
                }
                else
                    t.SetCheckedStatus(false);
            });
        }
        /// <summary>
        /// Unchecks every rack whose type is contained in the given flag set.
        /// </summary>
        private void SetToolButtonUnChecked(ToolButtonType toolButtonTypes)
        {
            if (ToggleButtonRacks is null) return;
            ToggleButtonRacks.Where(t => toolButtonTypes.HasFlag(t.ToolButtonType)).ForEach(f => { f.SetCheckedStatus(false); });
        }

        /// <summary>
        /// Like SetToolButtonUnChecked, but passes a text to the matched racks instead of a checked
        /// state.
        /// </summary>
        private void SetToolButtonExtValue(ToolButtonType toolButtonTypes, string messgae)
        {
            if (ToggleButtonRacks is null) return;
            ToggleButtonRacks.Where(t => toolButtonTypes.HasFlag(t.ToolButtonType)).ForEach(f =>
            {
                f.SetCheckedStatus(messgae);
            });
        }

        [AppDataCaptureAttribute(AppDataCaptureOperationType.SaveAs)]
        public async Task SaveAs()
        {
            if (!dataAccessor.IsLoaded)
            {
                this.windowAccessor.Toast("请打开病例后，再执行下载操作!");
                return;
            }

            TimeSpan Valnotec_Pack_Range = VALNOTEC.Client.Properties.Settings.Default.Valnotec_Pack_Range;
            // Packaging is refused when the span of the pins is longer than the Valnotec_Pack_Range
            // setting.
            if (this.sceneViewModel.GetPackThumbstackRange() > Valnotec_Pack_Range)
            {
                windowAccessor.Toast($"病例图钉时长超过了规定时长{Valnotec_Pack_Range}，无法执行下载操作。");
                return;
            }

            //打包前暂停时间轴
            await eventAggregator.PublishOnUIThreadAsync(new PauseResumeTimeBarMsg(false));

            // The time bar is paused and the courseware saved before the pack dialog opens, so the
            // package is built from the saved state.
            await eventAggregator.PublishOnUIThreadAsync(new SaveCoursewareMsg(true, false));
            var vm = lifetimeScope.Resolve<PublishPackViewModel>();
            vm.DisplayName = "病例下载";
            await windowManager.ShowDialogAsync(vm);
        }

        /// <summary>
        /// Gives the bar's show time, or DateTime.MinValue with false when no bar is attached, so
        /// callers need not handle a null bar.
        /// </summary>
        public bool TryGetTimeBarValue(out DateTime time)
        {
            var bar = Timebar;
            time = bar?.GetShowTime() ?? DateTime.MinValue;
            return (bar != null);
        }

        /// <summary>
        /// The callback is attached to each screen before it is shown, so a chosen date is
        /// published as ChangeSelectDatetimeMsg.
        /// </summary>
        private async Task OpenSelectDateScreenAsync()
        {
            var screen = lifetimeScope.Resolve<SelectDateWinViewModel>();
            screen.SelectDateCallBackEvent += SelectDateWinScreen_SelectDateCallBackEvent;
            await windowManager.ShowDialogAsync(screen);
        }

        /// <summary>
        /// A null time means the dialog closed without a choice, so nothing is published.
        /// </summary>
        private async Task SelectDateWinScreen_SelectDateCallBackEvent(DateTime? newTime)
        {
            //存在改变
            if (newTime.HasValue)
            {
                await eventAggregator.PublishOnUIThreadAsync(new ChangeSelectDatetimeMsg(newTime.Value));
            }
        }


        #region Message

        /// <summary>
        /// Subscribing on activation and unsubscribing on deactivation limits every HandleAsync
        /// below to the time this screen is active.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            eventAggregator.SubscribeOnUIThread(this);
            await base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            eventAggregator.Unsubscribe(this);
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        public async Task HandleAsync(PublicMenuSelectMsg message, CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
            ToolButtonTypes = message.ToolButtonType;
            eventAggregator.SubscribeOnUIThread(this);
        }

        /// <summary>
        /// Central selection handler. It replaces the shared materialScreen, rebuilds the
        /// material's commands, then derives the visible tool buttons and their checked states from
        /// the new material.
        /// </summary>
        public async Task HandleAsync(RealtimeScreenSelectMeterialMsg message, CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
            //清空素材菜单
            this.MaterialCommands.Clear();
            materialScreen = message.SelectedMaterial;
            if (materialScreen is IHaveCommands screen)
            {
                this.MaterialCommands.AddRange(screen.Commands);
            }

            // A cleared selection hides all tool buttons. SetButtonStatus then returns early, so
            // the racks keep their previous checked states.
            ToolButtonTypes = message.SelectedMaterial is null ? ToolButtonType.None : message.SelectedMaterial.ToolButtonTypes;
            SetButtonStatus(materialScreen);
        }

        public async Task HandleAsync(AddThumbtackCommandMsg message, CancellationToken cancellationToken)
        {
            await BtnThumbtack();
        }

        /// <summary>
        /// Pins are removed by id on the UI thread. Ids not on the bar are passed to
        /// RemoveThumbtack just the same.
        /// </summary>
        public async Task HandleAsync(DeleteThumbtackMsg message, CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
            if (this.Timebar is null)
                return;
            this.OnUIThread(() =>
            {
                foreach (var item in message.Thumbtacks)
                {
                    this.Timebar.RemoveThumbtack(item.Id);
                }
            });
        }

        /// <summary>
        /// An edited thumbtack is removed and re-added, so a changed time moves it. A thumbtack
        /// whose time was cleared only disappears from the bar.
        /// </summary>
        public async Task HandleAsync(EditThumbtackMsg message, CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
            if (this.Timebar is null)
                return;
            this.OnUIThread(() =>
            {
                var thumb = message.Thumbtack;
                this.Timebar.RemoveThumbtack(thumb.Id);
                if (thumb.ThumbtackTime.HasValue)
                {
                    this.Timebar.AddThumbtack(thumb.Id, thumb.Notes, thumb.ThumbtackTime.Value);
                }
            });
        }

        /// <summary>
        /// Removing before adding means a repeated message with the same id leaves a single pin
        /// instead of a duplicate.
        /// </summary>
        public async Task HandleAsync(AddThumbtackMsg message, CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
            if (this.Timebar is null)
                return;
            this.OnUIThread(() =>
            {
                this.Timebar.RemoveThumbtack(message.Id);
                this.Timebar.AddThumbtack(message.Id, message.Notes, message.Time);
            });
        }

        /// <summary>
        /// These three handlers only mark the bar as playing. The flag is what PlayPauseTimeBar
        /// later sends.
        /// </summary>
        public Task HandleAsync(ChangeSelectDatetimeMsg message, CancellationToken cancellationToken)
        {
            IsPlaying = true;
            return Task.CompletedTask;
        }

        public Task HandleAsync(ThumbtackChangedMsg message, CancellationToken cancellationToken)
        {
            IsPlaying = true;
            return Task.CompletedTask;
        }

        public Task HandleAsync(TimebarTimeChangedMsg message, CancellationToken cancellationToken)
        {
            IsPlaying = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Routes patient commands to the same methods the toolbar buttons call. New, and any value
        /// not listed, does nothing.
        /// </summary>
        public async Task HandleAsync(PatientOperateCommandMsg message, CancellationToken cancellationToken)
        {
            switch (message.CommandEnum)
            {
                case PatientOperateCommandEnum.Save:
                    await this.SaveCourseware();
                    break;
                case PatientOperateCommandEnum.Presentation:
                    await this.OpenDisplayWindow();
                    break;
                case PatientOperateCommandEnum.HideMaterial:
                    await this.DeleteMaterialEvent();
                    break;
                case PatientOperateCommandEnum.New:

                    break;
            }
        }

        #endregion
    }
}
