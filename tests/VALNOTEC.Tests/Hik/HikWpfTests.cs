/*
 * Tests the account service from the container and two WPF-library helpers: login reuse, logout
 * and clean-up, the SDK's error text on failed logins, recording-file errors, and download by time
 * through IRemoteBackPlayModule. Whether a session still exists is checked by calling
 * GetDeviceWorkState with its login id.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using ObvoDex.HikLibrary.Wpf;
using Xunit;

namespace VALNOTEC.Tests.Hik
{
    /// <summary>
    /// The preview modules' Dispose reaches WPF types, which cannot load here, so containers that
    /// resolved one are left undisposed.
    /// </summary>
    [Collection("Hik")]
    public class HikWpfTests
    {
        [Fact]
        public async Task Login_reuses_the_session_and_logout_ends_it()
        {
            using var container = HikDevice.Container();
            var account = container.Resolve<IHikAccountService>();
            // The account service is one shared instance per container, so every resolve sees the
            // same logins.
            Assert.Same(account, container.Resolve<IHikAccountService>());

            var first = await account.TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password);
            // A second login with the same details returns the same id instead of a new session.
            var again = await account.TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password);
            Assert.True(first.Success);
            Assert.Equal(first.Data, again.Data);

            Assert.True((await account.TryLoginOutAsync((int)first.Data)).Success);
            // After logout the old id is unknown to the SDK, so the query fails with its
            // user-does-not-exist text.
            var work = container.Resolve<IParamsConfigModule>().GetDeviceWorkState((int)first.Data);
            Assert.False(work.Success);
            Assert.Equal("用户不存在", work.Message);

            // A login after logout must open a new session with a different id.
            var next = await account.TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password);
            Assert.NotEqual(first.Data, next.Data);
        }

        [Fact]
        public async Task A_wrong_password_or_address_gives_the_sdk_error()
        {
            using var container = HikDevice.Container();
            var account = container.Resolve<IHikAccountService>();

            // A wrong password gives the SDK's username-or-password text; the next port up is
            // expected to reach no device and gives its connection-failed text.
            var wrong = await account.TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, "wrong");
            Assert.False(wrong.Success);
            Assert.Equal("用户名或密码错误", wrong.Message);

            var offline = await account.TryLoginAsync(HikDevice.Address, HikDevice.Port + 1, HikDevice.User, HikDevice.Password);
            Assert.Equal("连接设备失败，设备不在线或网络原因引起的连接超时", offline.Message);
        }

        [Fact]
        public async Task Clean_up_logs_out_every_session()
        {
            using var container = HikDevice.Container();
            var account = container.Resolve<IHikAccountService>();
            var login = await account.TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password);

            // CleanUpAsync must log out every session it holds, so the earlier id stops working.
            Assert.True((await account.CleanUpAsync()).Success);

            Assert.False(container.Resolve<IParamsConfigModule>().GetDeviceWorkState((int)login.Data).Success);
        }

        /// <summary>
        /// The device stand-in's init always succeeds, so the list a failed init leaves unset is
        /// cleared by hand.
        /// </summary>
        [Fact]
        public async Task Clean_up_after_a_failed_init_succeeds()
        {
            using var container = HikDevice.Container();
            var account = container.Resolve<IHikAccountService>();
            // The non-public LoginedList property is nulled through reflection on this instance,
            // and CleanUpAsync must still report success.
            typeof(HikAccountService).GetProperty("LoginedList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(account, null);

            Assert.True((await account.CleanUpAsync()).Success);
        }

        [Fact]
        public void A_recording_file_that_cannot_be_opened_throws_to_the_caller()
        {
            // The GUID folder in the path is never created, so the first write throws
            // DirectoryNotFoundException out to the caller.
            var record = new RecordVideo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "record.mp4"));

            Assert.Throws<DirectoryNotFoundException>(() => record.WriteRecordVideo(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public async Task Download_by_time_writes_the_file_and_climbs_to_100()
        {
            var container = HikDevice.Container();
            var login = await container.Resolve<IHikAccountService>().TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password);
            var module = container.Resolve<IRemoteBackPlayModule>();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");

            // A one-minute span is downloaded and polled through GetDownloadPosAsync every 50 ms
            // for up to 60 seconds until it reaches 100; the file must then last 60 seconds within
            // 0.1.
            var download = await module.DownloadFileByTimeAsync((int)login.Data, 1, file, HikDevice.Recorded, HikDevice.Recorded.AddMinutes(1));
            Assert.True(download.Success, download.Message);
            var position = 0;
            for (var until = DateTime.Now.AddSeconds(60); position < 100 && DateTime.Now < until;)
            {
                await Task.Delay(50);
                position = (int)(await module.GetDownloadPosAsync((int)download.Data)).Data;
            }
            Assert.Equal(100, position);
            Assert.True((await module.StopDownloadFileAsync((int)download.Data)).Success);

            Assert.Equal(60, FFmpegHelper.GetDuration(file).Value.TotalSeconds, 0.1);
            File.Delete(file);
        }
    }
}
