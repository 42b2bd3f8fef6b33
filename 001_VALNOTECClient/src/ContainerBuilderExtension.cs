using Autofac;
using AutoMapper;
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
            builder.RegisterType<HttpAccessor>().SingleInstance();
            builder.RegisterType<MaterialSyncAccessor>().SingleInstance();
            builder.RegisterType<VALNOTEC.Widgets.CosAccessor>().SingleInstance();
            return builder;
        }

        /// <summary>
        /// 注册对话框：单例的WindowAccessor（也作IWindowManager），和每次新建的对话框视图模型。
        /// </summary>
        public static ContainerBuilder TryAddDialogs(this ContainerBuilder builder)
        {
            builder.RegisterType<Caliburn.Micro.WindowAccessor>().AsSelf().As<Caliburn.Micro.IWindowManager>().SingleInstance();
            builder.RegisterType<EntryViewModel>();
            builder.RegisterType<MessageViewModel>();
            builder.RegisterType<ModifyConfigViewModel>();
            builder.RegisterType<ProcessorViewModel>();
            builder.RegisterType<ViewModels.NewCoursewareViewModel>();
            builder.RegisterType<Views.LocateCaseDirectoryViewModel>();
            builder.RegisterType<Views.CaseShareEditViewModel>();
            builder.RegisterType<Views.SquareViewModel>();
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
    }
}
