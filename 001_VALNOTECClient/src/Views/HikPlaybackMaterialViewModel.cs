/*
 * Plays back recorded video from a Hik device chosen by the material's IP, port, login and
 * channel, drawing frames into the bound image and errors into the error text. PlayAsync takes a
 * playback item from a shared pool keyed by those device settings, but only when none is held, and
 * subscribes to its image and error streams. CloseAsync disposes those subscriptions and hands the
 * item back, so the next play takes an item for whatever device the material names at that point.
 * Pause, resume, speed and time queries reach the device only when the item's module is a remote
 * playback module, and the isPaused flag follows the last successful pause or resume.
 */
using Autofac;
using VALNOTEC.Core.Models;
using VALNOTEC.Models;
using ObvoDex.HikLibrary.Wpf;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace VALNOTEC.Client.Views
{

    public class HikPlaybackMaterialViewModel : HikMaterialViewModel, IHaveCommands, IPlayByTimeAsync, IGetPlaybackTime,
        IPauseResumeAsync, IPauseAsync, IResumeAsync, IStopAsync
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 回放实例池
        /// </summary>
        private readonly HikPlaybackPool playBackPool;

        /// <summary>
        /// Subscriptions to the held item's image and error streams; they are created together with
        /// player and disposed in CloseAsync.
        /// </summary>
        private CompositeDisposable playerItemDisposables;

        /// <summary>
        /// Pool item in use, or null when nothing is playing; it is set only by PlayAsync and
        /// cleared only by CloseAsync.
        /// </summary>
        private HikPlaybackPoolItem player;

        /// <summary>
        /// Toolbar commands in this order: signal, time, stop, pause; the list is cleared when the
        /// view model is closed.
        /// </summary>
        public ICollection<ICommand> Commands { get; } = new List<ICommand>();

        public HikPlaybackMaterialViewModel(ILifetimeScope lifetimeScope) : base(lifetimeScope)
        {

            Material = new HikMaterial
            {
                Type = MaterialType.HikPlayback
            };
            playBackPool = lifetimeScope.Resolve<HikPlaybackPool>();
            Commands.Add(new MaterialCommand(ChangeSignalAsync) { Text = "信号" ,  PathData = GetGeometry("valnotec_add_btn_playbackGeometry")});
            Commands.Add(new MaterialCommand(BrowseSelectTimeAsync) { Text = "时间",PathData = GetGeometry("tTime_时间")});
            Commands.Add(new MaterialCommand(CloseAsync) { Text = "停止",PathData= GetGeometry("tClose_关闭") });
            Commands.Add(new MaterialCommand(PauseAsync) { Text = "暂停",PathData= GetGeometry("tSuspend_暂停") });
        }

        public override ToolButtonType ToolButtonTypes => ToolButtonType.Head | ToolButtonType.Title | ToolButtonType.RefreshCommand | ToolButtonType.CloseCommand | ToolButtonType.MinCommand | ToolButtonType.MaxCommand;

        /// <summary>
        /// The frame is assigned on the UI thread, so this can be called from any thread.
        /// </summary>
        public virtual void UpdateVideoSource(object imageSource)
        {
            Caliburn.Micro.Execute.OnUIThread(() =>
            {
                VideoImageSource = imageSource as ImageSource;
            });
        }

        /// <summary>
        /// Becomes true after a successful pause and false after a successful resume, and is reset
        /// by PlayAsync and CloseAsync; a failed module call leaves it unchanged.
        /// </summary>
        bool isPaused = false;

        /// <summary>
        /// Toggle behind the pause command: it sends Pause(true) while playing or Pause(false)
        /// while paused, and returns the resulting paused state. With no remote playback module it
        /// does nothing and returns true.
        /// </summary>
        private async Task<bool> PauseAsync()
        {
            if (player?.Module is IRemoteBackPlayModule backPlayModule)
            {
                var data = await backPlayModule.Pause(!isPaused);
                if (!data.Success)
                {
                    logger.Warn("失败：暂停播放。{0}", data.Message);
                }
                else
                {
                    this.isPaused = !isPaused;
                }
                return isPaused;
            }

            return true;
        }

        private async Task ChangeSignalAsync()
        {
            var window = lifetimeScope.Resolve<Caliburn.Micro.WindowAccessor>();
            var model = lifetimeScope.Resolve<SignalListViewModel>();
            model.IsPlayBack = true;
            // The callback copies the first chosen signal's device, login and channel into the
            // material, then restarts playback at the same position.
            model.SelectSignalCallBackEvent = async signals =>
            {
                try
                {
                    var signal = signals.FirstOrDefault();
                    if (signal == null)
                    {
                        // An empty selection ends in the catch below, which shows the message as a
                        // toast and makes the callback return false.
                        throw new NullReferenceException("请选择一个信号。");
                    }

                    Material.Name = signal.DeviceName;
                    Material.IPAddress = signal.IpAddress;
                    Material.Port = signal.Port;
                    Material.LoginName = signal.UserName;
                    Material.LoginPwd = signal.Password;
                    Material.Channel = signal.Channel;

                    Refresh();

                    // Position and paused state are read before CloseAsync, because CloseAsync
                    // drops the player (so the position would be null) and resets isPaused.
                    // Playback restarts only if it was running and a position was known; a paused
                    // or stopped view stays stopped after the switch.
                    var playPosition = await GetCurrentPlayTimeAsync();
                    var isPlaying = !isPaused;
                    await CloseAsync();

                    if (playPosition != null && isPlaying)
                    {
                        await PlayAsync(playPosition.Value);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    window.Toast(ex.Message);
                    return false;
                }
            };
            await window.ShowDialogAsync(model);
        }

        /// <summary>
        /// Only publishes the picked date as a ChangeSelectDatetimeMsg and starts no playback here;
        /// a cancelled dialog (null) publishes nothing.
        /// </summary>
        private async Task BrowseSelectTimeAsync()
        {
            var model = new SelectDateWinViewModel();
            model.SelectDateCallBackEvent += async delegate (DateTime? selectedTime)
            {
                if (selectedTime != null)
                {
                    await eventAggregator.PublishOnUIThreadAsync(new ChangeSelectDatetimeMsg(selectedTime.Value));
                }
            };
            await windowManager.ShowDialogAsync(model);
        }

        /// <summary>
        /// Device time of the current playback, or null when there is no remote playback module or
        /// it reports that it is not playing.
        /// </summary>
        internal async Task<DateTime?> GetCurrentPlayTimeAsync()
        {
            if (GetPlayState() && player?.Module is IRemoteBackPlayModule backPlayModule)
            {
                return await backPlayModule.GetSystemTimeAsync();
            }
            return null;
        }

        public bool CanPlay => !IsHidden;

        public async Task PlayAsync(DateTime startTime)
        {
            await PlayAsync(startTime, false);
        }
        /// <summary>
        /// Errors are logged, not thrown, and ProcessText shows the loading text while this runs.
        /// Because the pool item is looked up only when player is null, a changed Material takes
        /// effect only after CloseAsync.
        /// </summary>
        public async Task PlayAsync(DateTime startTime, bool needReLogin)
        {
            if (Material == null)
            {
                logger.Warn("无设备素材，Material为空值。");
                return;
            }

            try
            {
                ProcessText = "加载中";
                isPaused = false;
                if (player == null)
                {
                    var item = playBackPool.Get(
                        new HikDeviceKey(
                            Material.IPAddress,
                            Material.Port,
                            Material.LoginName,
                            Material.LoginPwd,
                            Material.Channel));

                    // Both streams are observed on the dispatcher before the bound properties are
                    // set.
                    var imageSourceDisposable = item.VideoImage.ObserveOnDispatcher().Subscribe(img => VideoImageSource = img);
                    var errorTextDisposable = item.LastError.ObserveOnDispatcher().Subscribe(msg => ErrorText = msg);

                    playerItemDisposables = new CompositeDisposable(imageSourceDisposable, errorTextDisposable);
                    player = item;
                }
                await player.PlayAsync(startTime, needReLogin).ConfigureAwait(false);
            }
            catch (Exception ex) { logger.Error(ex); }
            finally { ProcessText = ""; }
        }

        internal override bool GetPlayState()
        {
            return player?.Module is IRemoteBackPlayModule backPlayModule && backPlayModule.GetPlayStatus();
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            return base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// Playback stops on every deactivation, not only on close; the commands are cleared only
        /// when the view model is closed for good.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await CloseAsync();
            if (close)
            {
                Commands.Clear();
            }
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// The subscriptions are disposed before the item goes back to the pool, so the returned
        /// item's frames and errors no longer reach this view. Nulling player makes the next
        /// PlayAsync take an item again.
        /// </summary>
        public override async Task CloseAsync()
        {
            await Task.CompletedTask;
            this.isPaused = false;
            playerItemDisposables?.Dispose();
            VideoImageSource = null;
            playBackPool.Return(player);
            player = null;
        }

        bool IGetPlaybackTime.CanGetPlaybackTime => this.GetPlayState();

        /// <summary>
        /// When no time is available this returns default(DateTime), which is DateTime.MinValue.
        /// </summary>
        async Task<DateTime> IGetPlaybackTime.GetPlaybackTime()
        {
            return (await this.GetCurrentPlayTimeAsync()).GetValueOrDefault();
        }

        /// <summary>
        /// Sends a pause only when not already paused, so a second call sends nothing to the
        /// module.
        /// </summary>
        async Task IPauseAsync.PauseAsync()
        {
            if (!isPaused)
            {
                if (player?.Module is IRemoteBackPlayModule backPlayModule)
                {
                    var data = await backPlayModule.Pause(true);
                    if (!data.Success)
                    {
                        logger.Warn("失败：从暂停状态恢复播放。{0}", data.Message);
                    }
                    else
                    {
                        this.isPaused = !isPaused;
                    }
                };
            }
        }

        /// <summary>
        /// Sends a resume only while paused; isPaused goes back to false only when the module
        /// reports success.
        /// </summary>
        async Task IResumeAsync.ResumeAsync()
        {
            if (isPaused)
            {
                if (player?.Module is IRemoteBackPlayModule backPlayModule)
                {
                    var data = await backPlayModule.Pause(false);
                    if (!data.Success)
                    {
                        logger.Warn("失败：从暂停状态恢复播放。{0}", data.Message);
                    }
                    else
                    {
                        this.isPaused = !isPaused;
                    }
                };
            }
        }

        /// <summary>
        /// Speed requests are sent only while not paused and with a remote playback module; in any
        /// other case false is returned without a call.
        /// </summary>
        public async Task<bool> FastPlay()
        {
            if (!isPaused)
            {
                if (player?.Module is IRemoteBackPlayModule backPlayModule)
                {
                    var data = await backPlayModule.FastPlay();
                    return data.Success;
                }
            }
            return false;
        }

        public async Task<bool> NormalPlay()
        {
            if (!isPaused)
            {
                if (player?.Module is IRemoteBackPlayModule backPlayModule)
                {
                    var data = await backPlayModule.NormalPlay();
                    return data.Success;
                }
            }
            return false;
        }
    }
}
