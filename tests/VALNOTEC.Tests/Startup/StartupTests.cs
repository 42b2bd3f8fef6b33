/*
 * Tests the shell registration from TryAddShell against StandInServer without WPF: which services
 * are shared or per-resolve, the login flow with its stored auto-login data and phone check, and
 * the exit worker's upload of the captured operations log. The constructor points LoginStorage and
 * the capture file at a fresh temp folder and installs HeadlessPlatformProvider; Dispose deletes
 * that folder with its contents, so no test sees another's stored login or log.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using EMC.Widgets;
using VALNOTEC.Client;
using VALNOTEC.Client.Workers;
using VALNOTEC.Tests.Cases;
using VALNOTEC.Tests.Data;
using VALNOTEC.Tests.Server;
using Xunit;

namespace VALNOTEC.Tests.Startup
{
    /// <summary>
    /// Joins LocalDataCollection so these tests, which set static paths such as
    /// LoginStorage.StorageFile, never run in parallel with that collection's other tests.
    /// </summary>
    [Collection(LocalDataCollection.Name)]
    public class StartupTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "valnotec-tests", Guid.NewGuid().ToString("N"));

        public StartupTests()
        {
            Directory.CreateDirectory(folder);
            LoginStorage.StorageFile = Path.Combine(folder, "login.json");
            Bag.AppDataCaptureFile = Path.Combine(folder, "AppDataCapture.log");
            HeadlessPlatformProvider.Install();
        }

        public void Dispose() => Directory.Delete(folder, true);

        private static async Task<IContainer> BuildShellAsync()
        {
            // The server is started before the shell is built, and the container gets the shell
            // registration only.
            await StandInServer.StartAsync();
            var builder = new ContainerBuilder();
            builder.TryAddShell();
            return builder.Build();
        }

        [Fact]
        public async Task The_shell_registration_resolves_the_parts_that_load_without_wpf()
        {
            using var container = await BuildShellAsync();

            // HttpAccessor and MaterialSyncAccessor each resolve to one shared instance, while
            // LoginViewModel gives a new one per resolve.
            Assert.Same(container.Resolve<HttpAccessor>(), container.Resolve<HttpAccessor>());
            Assert.Same(container.Resolve<MaterialSyncAccessor>(), container.Resolve<MaterialSyncAccessor>());
            Assert.NotSame(container.Resolve<LoginViewModel>(), container.Resolve<LoginViewModel>());
            Assert.NotNull(container.Resolve<DataAccessor>());
            Assert.NotNull(container.Resolve<VALNOTEC.Client.Views.EditThumbtackViewModel>());
            Assert.NotNull(container.Resolve<Microsoft.AspNetCore.SignalR.Client.HubConnection>());
        }

        [Fact]
        public async Task Login_tells_the_shell_and_stores_the_login_for_auto_login()
        {
            using var container = await BuildShellAsync();
            var shell = new LoginListener();
            container.Resolve<IEventAggregator>().SubscribeOnPublishedThread(shell);
            var login = container.Resolve<LoginViewModel>();
            login.LoginPhone = StandInServer.Phone;
            login.LoginPassword = StandInServer.Password;
            login.RememberPwd = true;
            login.IsRememberAutoLogin = true;

            // With both remember flags set, a successful Submit must log HttpAccessor in, publish
            // a logged-in message, and store the phone, password, auto-login flag and a login time
            // from the last minute.
            await login.Submit();

            Assert.True(container.Resolve<HttpAccessor>().IsLogin);
            Assert.True(shell.IsLogin);
            var stored = new LoginStorage().Get();
            Assert.Equal(StandInServer.Phone, stored.UserId);
            Assert.Equal(StandInServer.Password, stored.Password);
            Assert.True(stored.IsRememberAutoLogin);
            Assert.True(DateTime.Now - stored.LastLoginTime < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task Login_with_a_wrong_phone_never_reaches_the_server()
        {
            using var container = await BuildShellAsync();
            var login = container.Resolve<LoginViewModel>();
            login.LoginPhone = "12345";
            login.LoginPassword = StandInServer.Password;

            // The five-digit phone fails the view model's own check, so no login happens and
            // nothing is stored.
            await login.Submit();

            Assert.Equal("手机号码不正确", login.ErrorMessage);
            Assert.False(container.Resolve<HttpAccessor>().IsLogin);
            Assert.Null(new LoginStorage().Get());
        }

        [Fact]
        public async Task Exit_uploads_the_captured_operations_once_past_the_size_setting()
        {
            using var container = await BuildShellAsync();
            var writer = new AppDataCaptureWriter { UserId = StandInServer.Phone };
            writer.Write(AppDataCaptureOperationType.Save);

            // Under the size setting, exit leaves the log in place with its Save entry.
            new ExitWorker(container).Work();
            Assert.Contains("\"EventId\":0", File.ReadAllText(Bag.AppDataCaptureFile));

            // Thumbtack entries are appended until the file exceeds
            // Upload_AppDataCaputure_FileSize; the bytes are kept so the upload can be compared
            // exactly.
            while (new FileInfo(Bag.AppDataCaptureFile).Length <= VALNOTEC.Client.Properties.Settings.Default.Upload_AppDataCaputure_FileSize)
            {
                writer.Write(AppDataCaptureOperationType.Thumbtack);
            }
            var captured = File.ReadAllBytes(Bag.AppDataCaptureFile);
            new ExitWorker(container).Work();
            // Past the setting, exit must delete the local file, and the server store must hold it
            // as AppDataCapture.log with the same bytes, read under a lock on the store.
            Assert.False(File.Exists(Bag.AppDataCaptureFile));
            lock (StandInServer.Store)
                Assert.Contains(StandInServer.Store.Metrics, m => m.FileName == "AppDataCapture.log" && m.Content.AsSpan().SequenceEqual(captured));
        }

        /// <summary>
        /// Records the IsLogin flag of the last LoginStateChangedMsg it handles.
        /// </summary>
        private sealed class LoginListener : IHandle<LoginStateChangedMsg>
        {
            public bool IsLogin { get; private set; }

            public Task HandleAsync(LoginStateChangedMsg message, CancellationToken cancellationToken)
            {
                IsLogin = message.IsLogin;
                return Task.CompletedTask;
            }
        }
    }
}
