using Autofac;
using AutoMapper;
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
    }
}
