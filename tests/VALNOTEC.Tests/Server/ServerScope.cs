using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Client;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("VALNOTEC.Tests.Server.TestRun", "VALNOTEC.Tests")]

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

        /// <summary>
        /// The server's object store, in the temporary folder until the run is over.
        /// </summary>
        internal static readonly string StoreFolder = Path.Combine(Path.GetTempPath(), "valnotec-tests", "cos-" + Guid.NewGuid().ToString("N"));

        private static readonly Lazy<Task> started = new(async () =>
        {
            var app = ValnotecServer.ValnotecServerApp.Build("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "data.json"), StoreFolder);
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

    /// <summary>
    /// xunit's test framework, which also removes the server's store when the run is over, and the
    /// tests' temporary folder and the one packed cases are pulled into once nothing is left there.
    /// </summary>
    public sealed class TestRun : XunitTestFramework, IDisposable
    {
        public TestRun(IMessageSink messageSink) : base(messageSink)
        {
        }

        void IDisposable.Dispose()
        {
            if (Directory.Exists(StandInServer.StoreFolder))
            {
                Directory.Delete(StandInServer.StoreFolder, true);
            }
            foreach (var folder in new[] { Path.GetDirectoryName(StandInServer.StoreFolder), Path.Combine(Path.GetTempPath(), "已生成病例") })
            {
                if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
                {
                    Directory.Delete(folder);
                }
            }
            base.Dispose();
        }
    }
}
