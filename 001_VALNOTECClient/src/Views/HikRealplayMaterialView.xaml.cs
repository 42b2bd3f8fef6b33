/*
 * Shows a live view of one Hik device channel. The view passes mouse-wheel zoom to the playback
 * view's zoom helper, and the view model logs in with the material's address and credentials. It
 * then starts a real-play module that pushes frames into the video image, and closes that module
 * when stopped or deactivated.
 */
using Autofac;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace VALNOTEC.Client.Views
{
    public partial class HikRealplayMaterialView : UserControl
    {
        public HikRealplayMaterialView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Zoom uses the same static helper as the playback view, applied to the element that
        /// raised the wheel event.
        /// </summary>
        private void ZoomContentControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            HikPlaybackMaterialView.Zoom((FrameworkElement)sender, e);
        }
    }

    public class HikRealplayMaterialViewModel : HikMaterialViewModel, IStopAsync
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly ObvoDex.HikLibrary.Wpf.IHikAccountService hikAccount;

        private ObvoDex.HikLibrary.Wpf.IPreviewModule previewModule;

        public HikRealplayMaterialViewModel(Autofac.ILifetimeScope lifetimeScope) : base(lifetimeScope)
        {
            Material = new Core.Models.HikMaterial
            {
                Type = Core.Models.MaterialType.HikRealplay
            };
            hikAccount = lifetimeScope.Resolve<ObvoDex.HikLibrary.Wpf.IHikAccountService>();
        }

        public override ToolButtonType ToolButtonTypes => ToolButtonType.Head | ToolButtonType.Title | ToolButtonType.MaxCommand | ToolButtonType.MinCommand | ToolButtonType.CloseCommand | ToolButtonType.RefreshCommand;

        /// <summary>
        /// 预览模块
        /// </summary>
        public ObvoDex.HikLibrary.Wpf.IPreviewModule Module
        {
            // Module the current preview runs on, or null when stopped; PropertyChanged is raised
            // only when the value actually changes.
            get => previewModule;
            protected set
            {
                if (Equals(previewModule , value)) return;
                previewModule = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Module)));
            }
        }

        /// <summary>
        /// Frame callback handed to the module; the bound image is assigned on the UI thread.
        /// </summary>
        private void UpdateVideoImageSource(System.Windows.Media.ImageSource image)
        {
            this.OnUIThread(() =>
                VideoImageSource = image);
        }

        internal override bool GetPlayState()
        {
            return(Module!=null)&& Module.GetPlayStatus();
        }

        /// <summary>
        /// Module is cleared before the close is awaited, so GetPlayState and a second CloseAsync
        /// already see no preview while it shuts down. The error text is cleared even when nothing
        /// was open.
        /// </summary>
        public override async System.Threading.Tasks.Task CloseAsync()
        {
            ErrorText = "";
            if (Module != null)
            {
                var module = Module;
                Module = null;
                await  module?.ClosePreviewAsync();
                VideoImageSource = null;
            }
        }

        /// <summary>
        /// Stops any earlier preview first, then logs in and starts the channel on a newly resolved
        /// module. Module is stored whenever login succeeded, even if the start failed, so
        /// CloseAsync can still close it. On login failure only the error text is set.
        /// </summary>
        public async System.Threading.Tasks.Task PlayAsync()
        {
            if (Material == null)
            {
                logger.Warn("无设备素材，Material为空值。");
                return;
            }

            try
            {
                ProcessText = "加载中";
                await CloseAsync();
                var ip = Material.IPAddress;
                var port = Material.Port;
                var login = Material.LoginName;
                var pwd = Material.LoginPwd;
                var channel = Material.Channel;
                var module = lifetimeScope.Resolve<ObvoDex.HikLibrary.Wpf.IRealPlayModule>();

                var loginResult = await hikAccount.TryLoginAsync(ip, port, login, pwd);
                if (loginResult.Success)
                {
                    var result =
                    await module.Start_RealPlay_V40((int)loginResult.Data, channel, UpdateVideoImageSource);
                    ErrorText = result.Success ? "" : result.Message;
                    Module = module;
                }
                else
                {
                    ErrorText = loginResult.Message;
                }
            }
            catch (Exception ex) { logger.Error(ex); }
            finally { ProcessText = ""; }

        }

        /// <summary>
        /// The preview stops on every deactivation, not only when closed.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnDeactivateAsync(bool close, System.Threading.CancellationToken cancellationToken)
        {
            await CloseAsync();
            await base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
