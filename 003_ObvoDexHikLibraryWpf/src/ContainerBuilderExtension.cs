/*
 * Registers the library's services and modules with an Autofac container and returns the same
 * builder, so calls can be chained. The error service, account service and most of the modules are
 * singletons. The playback, preview and voice types get a new instance on each resolve, so every
 * caller has its own port and callbacks.
 */
using Autofac;

namespace ObvoDex.HikLibrary.Wpf
{
    public static class ContainerBuilderExtension
    {
        /// <summary>
        /// 添加海康服务
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public static ContainerBuilder TryAddHikService(this ContainerBuilder container)
        {
            // Singletons are shared by every consumer in the container, so HikAccountService keeps
            // one login list for the whole application.
            container.RegisterType<ErrorService>().As<IErrorService>().SingleInstance();
            container.RegisterType<HikAccountService>().As<IHikAccountService>().SingleInstance();
            // Without SingleInstance, Autofac creates a new object on each resolve, so two
            // playback windows never share a port.
            container.RegisterType<RealPlayModule>().As<IRealPlayModule>();
            container.RegisterType<RemoteBackPlayModule>().As<IRemoteBackPlayModule>();
            container.RegisterType<FilePreviewModule>().As<IFilePreviewModule>();

            // These are registered as their concrete types only, so they must be resolved by
            // class, not by an interface.
            container.RegisterType<G711VoiceMRModule>();
            container.RegisterType<G722VoiceMRModule>();

            container.RegisterType<VoiceIntercomMdoule>();

            container.RegisterType<CommonModule>().As<ICommonModule>().SingleInstance();
            container.RegisterType<ParamsConfigModule>().As<IParamsConfigModule>().SingleInstance();
            container.RegisterType<AlertModule>().As<IAlertModule>().SingleInstance();
            container.RegisterType<AlphaChannelModule>().As<IAlphaChannelModule>().SingleInstance();
            container.RegisterType<BehaviorAnalysisModule>().As<IBehaviorAnalysisModule>().SingleInstance();
            container.RegisterType<DecoderModule>().As<IDecoderModule>().SingleInstance();
            container.RegisterType<PTZControlModule>().As<IPTZControlModule>().SingleInstance();
            container.RegisterType<RemoteDeviceMaintenanceModule>().As<IRemoteDeviceMaintenanceModule>().SingleInstance();

            return container;
        }
    }
}
