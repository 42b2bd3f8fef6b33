/*
 * Bootstraps the client. Configure builds the Autofac container that Caliburn resolves through
 * GetInstance, GetAllInstances and BuildUp. OnStartup runs the startup workers, the version,
 * SlimDX and authorization checks, then picks the culture, shows the shell and opens any case
 * named on the command line. OnExit runs the exit worker before the container is disposed, and
 * unhandled UI exceptions go to the InitializeWorker created first in OnStartup.
 */
using Autofac.Core;
using NLog;
using System.IO;
using System.Windows.Threading;
using VALNOTEC.Client.Workers;
using VALNOTEC.Core.Properties;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 程序的引导：构建容器，把Caliburn的IoC指向它；启动时初始化、检查版本和授权、显示外壳，
    /// 再打开启动参数里的病例；退出时回收资源并释放单实例。
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private IContainer container;
        private InitializeWorker initializeWorker;

        public AppBootstrapper()
        {
            // Initialize makes Caliburn call Configure, so the container exists before any service
            // is resolved.
            this.Initialize();
        }

        protected override void Configure()
        {
            var builder = new ContainerBuilder();
            builder.TryAddShell();
            builder.TryAddWorkArea();
            // 各素材的视图模型（含WPF类型），由MaterialFactory按素材类型解析
            builder.RegisterAssignableAssemblyTypes<MaterialViewModel>(this.SelectAssemblies()).AsSelf();
            this.container = builder.Build();
        }

        protected override object GetInstance(Type service, string key)
        {
            // With no key the service is resolved by type, and with a key by name. In both cases
            // an unregistered service ends in the DependencyResolutionException below; for
            // example, a null key and service ShellViewModel give a message naming ShellViewModel.
            if (string.IsNullOrEmpty(key))
            {
                if (this.container.IsRegistered(service))
                {
                    return this.container.Resolve(service);
                }
            }
            else if (this.container.IsRegisteredWithName(key, service))
            {
                return this.container.ResolveNamed(key, service);
            }
            throw new DependencyResolutionException($"找不到服务 {key ?? service.Name}。");
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            // Resolving IEnumerable<T> makes Autofac return every registration of the service, or
            // an empty sequence when there is none.
            return this.container.Resolve(typeof(IEnumerable<>).MakeGenericType(service)) as IEnumerable<object>;
        }

        protected override void BuildUp(object instance)
        {
            this.container.InjectProperties(instance);
        }

        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // Created first so that OnUnhandledException has somewhere to pass exceptions.
                // Until it exists, Handled stays false and WPF treats the exception as unhandled.
                this.initializeWorker = new InitializeWorker();
                var startupWorker = new StartupWorker(this.container);
                startupWorker.Work();
                await startupWorker.CheckVersion();
                SlimDxHelper.CheckSlimDX();
                // The culture follows the LogoAuth flag of the authorization result, and a null
                // result counts as false.
                var auth = await this.container.Resolve<HttpAccessor>().CheckAppAuth();
                CultureResource.SetCulture(auth?.LogoAuth == true);
                await this.DisplayRootViewForAsync<ShellViewModel>();
                // The case is opened only after the shell is shown. A missing case file thrown
                // there ends in the catch below, where it is logged and shown as a startup
                // failure.
                await this.EditOrShowEbsxAsync(e.Args);
            }
            catch (Exception ex)
            {
                logger.Fatal(ex);
                MessageBox.Show(ex.Message, "启动失败");
            }
        }

        /// <summary>
        /// 界面线程上未处理的异常交给初始化时的全局异常处理：记录并提示，程序继续运行。
        /// </summary>
        protected override void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // A null worker or a false result leaves Handled false.
            e.Handled = this.initializeWorker?.OnUnhandledException(e.Exception) == true;
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            // The exit worker still uses the container, so the container is disposed last, after
            // single-instance cleanup.
            new ExitWorker(this.container).Work();
            SingleInstance<App>.Cleanup();
            this.container.Dispose();
        }

        /// <summary>
        /// 打开参数里的病例：分享链接（最后一个参数带PatientcaseId=）像病例库里的云端病例一样下载后演示；
        /// 病例文件中已封包的用播放窗口演示（除非App.Data.EbsxKeepEdit），其余打开编辑。
        /// 没有分享链接或病例文件参数时什么也不做。
        /// </summary>
        public async Task EditOrShowEbsxAsync(IList<string> args)
        {
            // If the share argument does not parse as a Guid, the arguments are treated as file
            // paths instead.
            if (Guid.TryParse(CommandArgsHelper.MachingShareArgs(args), out var patientcaseId))
            {
                //先打包下载拿回病例,然后播放
                var playFile = await new RemotePackedPatientcaseWorker(this.container, patientcaseId).PullAsync();
                if (string.IsNullOrEmpty(playFile))
                {
                    this.container.Resolve<WindowAccessor>().Toast("数据已经丢失");
                    return;
                }
                await this.DisplayXPlayerAsync(playFile, true);
                return;
            }
            // Picks the first argument whose extension matches the case extension, ignoring case.
            // Null args give null, and the method ends.
            var file = args?.FirstOrDefault(d => string.Equals(Path.GetExtension(d), Resources.valnotec_file_extension, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("病例文件不存在。", file);
            }
            var courseware = new EbsxWorker(file).GetSingle<Models.CoursewareInfo>();
            // A null courseware record, an unpacked one, or EbsxKeepEdit being set all lead to the
            // edit path.
            if (courseware != null && courseware.IsPacked && !App.Data.EbsxKeepEdit)
            {
                await this.DisplayXPlayerAsync(file, true);
            }
            else
            {
                await this.container.Resolve<IEventAggregator>().PublishOnUIThreadAsync(new OpenValnotecFileMsg(file));
            }
        }

        /// <summary>
        /// 在播放窗口演示病例文件：不是当前病例时先像其他病例一样打开它；每个播放窗口在自己的子范围里解析，
        /// 窗口关闭时释放。播放窗口的素材总是只读，isPacked不需要另外处理。
        /// </summary>
        public async Task DisplayXPlayerAsync(string file, bool isPacked)
        {
            // The paths are compared as plain strings, so the same file under a differently
            // spelled path is opened again.
            if (this.container.Resolve<DataAccessor>().CurrentEbsx?.ValnotecFile != file)
            {
                await this.container.Resolve<IEventAggregator>().PublishOnUIThreadAsync(new OpenValnotecFileMsg(file));
            }
            // The window's own lifetime scope gives it a fresh RealtimeWrapViewModel, which is
            // registered per lifetime scope. Singletons still come from the root.
            var scope = this.container.BeginLifetimeScope();
            var xplayer = scope.Resolve<Views.RealtimeWrapViewModel>();
            xplayer.Deactivated += (s, e) =>
            {
                // Only a real close disposes the scope; a deactivation without closing keeps the
                // window's services alive.
                if (e.WasClosed)
                {
                    scope.Dispose();
                }
                return Task.CompletedTask;
            };
            await this.container.Resolve<IWindowManager>().ShowWindowAsync(xplayer);
        }
    }
}
