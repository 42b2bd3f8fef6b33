/*
 * Autofac registrations grouped by area. TryAddShell chains the data, server, dialog, material,
 * device and case library groups and is where the bootstrapper starts; TryAddWorkArea, which needs
 * WPF types, is added separately. Types registered without a lifetime get a new instance on every
 * resolve, while SingleInstance ones are shared by the root container and all child scopes. Each
 * call adds its registrations unconditionally, and when a service is registered twice, a single
 * resolve gets the last registration.
 */
using Autofac;
using AutoMapper;
using Microsoft.AspNetCore.SignalR.Client;
using ObvoDex.HikLibrary.Wpf;
using VALNOTEC.Client.Models;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 容器注册，不涉及WPF类型
    /// </summary>
    public static class ContainerBuilderExtension
    {
        /// <summary>
        /// 注册本地数据访问：由映射配置构建的IMapper，和单例的DataAccessor。
        /// 映射配置逐个列出而不扫描程序集：扫描会加载本程序集里的WPF类型。
        /// </summary>
        public static ContainerBuilder TryAddDataAccessor(this ContainerBuilder builder)
        {
            // The lambda runs on the first resolve of IMapper, and the mapper it builds is reused
            // for the whole container.
            builder.Register(c => new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<PatientcaseMapperProfile>();
                    cfg.AddProfile<LocalDeviceAutoMapObvodexSignalProfile>();
                }).CreateMapper())
                .As<IMapper>()
                .SingleInstance();
            builder.RegisterType<DataAccessor>().SingleInstance();
            return builder;
        }

        /// <summary>
        /// 注册服务端访问：单例的HttpAccessor、MaterialSyncAccessor和云存储访问CosAccessor。
        /// HttpClientBase在第一次使用时读取Config.ValnotecApi_Address，之前要先调用ConfigHelper.Settings()。
        /// </summary>
        public static ContainerBuilder TryAddServerAccessor(this ContainerBuilder builder)
        {
            // One instance each for the container's lifetime, including the per-window child
            // scopes.
            builder.RegisterType<HttpAccessor>().SingleInstance();
            builder.RegisterType<MaterialSyncAccessor>().SingleInstance();
            builder.RegisterType<VALNOTEC.Widgets.CosAccessor>().SingleInstance();
            return builder;
        }

        /// <summary>
        /// 注册对话框：单例的WindowAccessor（也作IWindowManager），和每次新建的对话框视图模型（含播放窗口的留言板和图钉编辑）。
        /// </summary>
        public static ContainerBuilder TryAddDialogs(this ContainerBuilder builder)
        {
            // One WindowAccessor instance serves both as itself and as IWindowManager, so either
            // resolve returns the same object.
            builder.RegisterType<Caliburn.Micro.WindowAccessor>().AsSelf().As<Caliburn.Micro.IWindowManager>().SingleInstance();
            // The dialog view models below have no lifetime set, so each resolve creates a new one
            // and every dialog starts fresh.
            builder.RegisterType<EntryViewModel>();
            builder.RegisterType<MessageViewModel>();
            builder.RegisterType<ModifyConfigViewModel>();
            builder.RegisterType<ProcessorViewModel>();
            builder.RegisterType<ViewModels.NewCoursewareViewModel>();
            builder.RegisterType<Views.LocateCaseDirectoryViewModel>();
            builder.RegisterType<Views.CaseShareEditViewModel>();
            builder.RegisterType<Views.SquareViewModel>();
            builder.RegisterType<Views.MessageBoardViewModel>();
            builder.RegisterType<Views.EditThumbtackViewModel>();
            return builder;
        }

        /// <summary>
        /// 注册素材：MaterialFactory、单例的海康回放池HikPlaybackPool，以及回放池用到的海康服务。
        /// 各素材的视图模型由引导程序按程序集注册（它们的类型含WPF类型）。
        /// </summary>
        public static ContainerBuilder TryAddMaterials(this ContainerBuilder builder)
        {
            builder.TryAddHikService();
            builder.RegisterType<MaterialFactory>();
            builder.RegisterType<HikPlaybackPool>().SingleInstance();
            return builder;
        }

        /// <summary>
        /// 注册设备相关：信号列表、日期选择、本地设备管理的对话框、回放下载进度，和单例的视频合成
        /// （保存本次录制的视频列表）。回放下载用到的海康服务由TryAddMaterials注册。
        /// </summary>
        public static ContainerBuilder TryAddDevices(this ContainerBuilder builder)
        {
            builder.RegisterType<SelectDateWinViewModel>();
            builder.RegisterType<SignalListViewModel>();
            builder.RegisterType<LocalSignalManagerViewModel>();
            builder.RegisterType<AddOrModifyNewLocalDeviceViewModel>();
            builder.RegisterType<ImportLocalDeviceViewModel>();
            builder.RegisterType<CircularProgressBarViewModel>();
            builder.RegisterType<MergeVideoViewModel>().SingleInstance();
            return builder;
        }

        /// <summary>
        /// 注册病例库、另存为（生成）和病例录制的视图模型，每次新建。
        /// 用到的访问器、对话框、素材和设备下载由TryAddDataAccessor、TryAddServerAccessor、TryAddDialogs、
        /// TryAddMaterials、TryAddDevices注册。
        /// </summary>
        public static ContainerBuilder TryAddCaseLibrary(this ContainerBuilder builder)
        {
            builder.RegisterType<Views.MyPatientcasesViewModel>();
            builder.RegisterType<PublishPackViewModel>();
            builder.RegisterType<Views.CaseRecordViewModel>();
            return builder;
        }
        /// <summary>
        /// 注册工作区：单例的WorkViewModel（也作IShellModule）和它主持的资源架、场景、仪表盘、实时舞台，
        /// 以及资源库。用到的访问器、对话框、素材和设备由前面的方法注册。
        /// 播放窗口RealtimeWrapViewModel每个生命周期范围一个：每个播放窗口在自己的子范围里解析，它的留言板
        /// 从同一范围解析到的就是这个窗口自己的实例。
        /// 仪表盘和实时舞台的类型含WPF类型，不能在没有WPF的地方调用本方法。
        /// </summary>
        public static ContainerBuilder TryAddWorkArea(this ContainerBuilder builder)
        {
            builder.TryAddAssetLibrary();
            // One WorkViewModel serves both as itself and as IShellModule.
            builder.RegisterType<Views.WorkViewModel>().AsSelf().As<IShellModule>().SingleInstance();
            builder.RegisterType<SceneViewModel>().SingleInstance();
            builder.RegisterType<DashboardViewModel>().SingleInstance();
            builder.RegisterType<RealtimeViewModel>().SingleInstance();
            builder.RegisterType<Views.ToolboardViewModel>().SingleInstance();
            // Per lifetime scope: a resolve from the root container would share one root instance,
            // so each playback window is resolved from its own child scope.
            builder.RegisterType<Views.RealtimeWrapViewModel>().InstancePerLifetimeScope();
            return builder;
        }

        /// <summary>
        /// 注册资源库：每次新建的MyAssetsViewModel和资源架ResourceShelfViewModel（单例）。
        /// </summary>
        public static ContainerBuilder TryAddAssetLibrary(this ContainerBuilder builder)
        {
            // Shared, so the asset library and the work area get the same resource shelf object.
            builder.RegisterType<ResourceShelfViewModel>().SingleInstance();
            builder.RegisterType<Views.MyAssetsViewModel>();
            return builder;
        }

        /// <summary>
        /// 注册外壳和它依赖的部件（引导程序从这里开始）：按接口扫描本程序集（ISingleInstanceModule单例，
        /// IPerRequestModule每次新建），前面各方法的注册（工作区除外），单例的事件聚合器、外壳（也作IShell），
        /// 登录，以及连到MP4生成程序的HubConnection（地址来自设置）。
        /// 工作区含WPF类型，由引导程序另外调用TryAddWorkArea注册。
        /// </summary>
        public static ContainerBuilder TryAddShell(this ContainerBuilder builder)
        {
            // Only this assembly is scanned for the marker interfaces.
            var assemblies = new[] { typeof(ContainerBuilderExtension).Assembly };
            // Every class in it that can be assigned to ISingleInstanceModule is registered as
            // itself and shared. Every IPerRequestModule class is registered as itself and created
            // on each resolve.
            builder.RegisterAssignableAssemblyTypes<ISingleInstanceModule>(assemblies).AsSelf().SingleInstance();
            builder.RegisterAssignableAssemblyTypes<IPerRequestModule>(assemblies).AsSelf().InstancePerDependency();
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            // The group methods run after the scan, so if a type is found both ways, their
            // registration is the one a single resolve gets.
            builder.TryAddDataAccessor();
            builder.TryAddServerAccessor();
            builder.TryAddDialogs();
            builder.TryAddMaterials();
            builder.TryAddDevices();
            builder.TryAddCaseLibrary();
            // ShellViewModel is shared and also serves as the IShell.
            builder.RegisterType<ShellViewModel>().AsSelf().As<IShell>().SingleInstance();
            builder.RegisterType<LoginViewModel>();
            // Built once, on first resolve, with automatic reconnect. Build does not start the
            // connection, so the caller has to start it.
            builder.Register(c => new HubConnectionBuilder()
                    .WithUrl(Properties.Settings.Default.CaseMakerHub_Address)
                    .WithAutomaticReconnect()
                    .Build())
                .SingleInstance();
            return builder;
        }
    }
}
