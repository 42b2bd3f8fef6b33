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
    }
}
