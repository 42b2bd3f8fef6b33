using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Client;
using Xunit;

namespace VALNOTEC.Tests.Server
{
    /// <summary>
    /// The server stand-in, started once in-process on a free loopback port. The client reads its
    /// API address once (HttpClientBase), so every test of the run shares this one server.
    /// </summary>
    public static class StandInServer
    {
        public const string Phone = "13800000001";
        public const string Password = "valnotec01";

        private static readonly Lazy<Task> started = new(async () =>
        {
            var store = Path.Combine(Path.GetTempPath(), "valnotec-tests", "cos-" + Guid.NewGuid().ToString("N"));
            var app = ValnotecServer.ValnotecServerApp.Build("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "data.json"), store);
            await app.StartAsync();
            Store = (ValnotecServer.ValnotecStore)app.Services.GetService(typeof(ValnotecServer.ValnotecStore));
            // As the program starts: addresses from the settings, then this run's port.
            ConfigHelper.Settings();
            Config.ValnotecApi_Address = app.Urls.First();
        });

        /// <summary>The server's state, to see what reached it.</summary>
        public static ValnotecServer.ValnotecStore Store { get; private set; }

        public static Task StartAsync() => started.Value;

        /// <summary>
        /// The server accessors registered as the program registers them.
        /// </summary>
        public static async Task<IContainer> BuildAsync(ContainerBuilder builder = null)
        {
            await StartAsync();
            builder ??= new ContainerBuilder();
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.TryAddServerAccessor();
            return builder.Build();
        }

        /// <summary>
        /// Logs in as the first user, and points cloud storage at the configured store as the shell
        /// does after login.
        /// </summary>
        public static async Task<HttpAccessor> LoginAsync(IContainer container)
        {
            var http = container.Resolve<HttpAccessor>();
            (await http.LoginAsync(Phone, Password)).EnsureSuccessStatusCode();
            container.Resolve<VALNOTEC.Widgets.CosAccessor>().UpdateConfig(http.ConfigValnotec.CosOptions);
            return http;
        }
    }
}
