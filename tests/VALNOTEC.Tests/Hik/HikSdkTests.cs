/*
 * Drives the SDK-level modules with no container: live view with frames fanned out to several
 * listeners, remote playback by time with seeking and speed changes, and download by time. Each
 * test logs in through Login and hands the id to modules built with their own ErrorService.
 * Playback tests read the play clock through ClockAsync, which polls until the clock reaches the
 * expected start.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using ObvoDex.HikLibrary;
using ObvoDex.HikLibrary.Sdk;
using Xunit;

namespace VALNOTEC.Tests.Hik
{
    /// <summary>
    /// 002 has no login of its own: its callers log in on the SDK and hand the login id in.
    /// </summary>
    [Collection("Hik")]
    public class HikSdkTests
    {
        /// <summary>
        /// NET_DVR_Init runs before every login; the id from NET_DVR_Login_V30 is returned as
        /// given, and the device info filled by ref is dropped.
        /// </summary>
        private static int Login()
        {
            CHCNetSDK.NET_DVR_Init();
            var info = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
            return CHCNetSDK.NET_DVR_Login_V30(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password, ref info);
        }

        [Fact]
        public async Task Live_view_fans_frames_out_and_closes_with_the_last_listener()
        {
            var login = Login();
            IRealPlayModule module = new RealPlayModule(new ErrorService());
            var first = new ConcurrentQueue<FrameData?>();
            var second = new ConcurrentQueue<FrameData?>();
            Action<FrameData?> firstListener = first.Enqueue;
            Action<FrameData?> secondListener = second.Enqueue;

            // The first listener comes with the start call and the second is added afterwards; the
            // first must see the system header, the module must keep that header for
            // GetHeaderData, and the later one must still get stream data.
            Assert.True((await module.Start_RealPlay_V40(login, 1, firstListener)).Success);
            module.AddFrameDataCallBackAction(secondListener);
            // Gives the live view 300 ms to deliver frames before the queues are read.
            await Task.Delay(300);

            Assert.True(first.TryPeek(out var header));
            Assert.Equal(CHCNetSDK.NET_DVR_SYSHEAD, header.Value.DataType);
            Assert.Equal(CHCNetSDK.NET_DVR_SYSHEAD, module.GetHeaderData().Value.DataType);
            Assert.Contains(second, f => f.Value.DataType == CHCNetSDK.NET_DVR_STREAMDATA);

            var removed = new TaskCompletionSource();
            // Removing one of two listeners keeps the session, so PlayHandle is not -1; removing
            // the last one ends it and runs the completion callback, which is awaited for up to
            // five seconds.
            module.RemoveFrameDataCallBackAction(firstListener, () => removed.TrySetResult());
            Assert.NotEqual(-1, module.PlayHandle);
            module.RemoveFrameDataCallBackAction(secondListener, () => removed.TrySetResult());
            await removed.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // The second queue must not grow over the next 200 ms, showing delivery stopped with
            // the last listener.
            var received = second.Count;
            await Task.Delay(200);
            Assert.Equal(received, second.Count);
        }

        [Fact]
        public async Task Live_view_stops_its_session_when_started_again_or_disposed()
        {
            var login = Login();
            var module = new RealPlayModule(new ErrorService());

            Assert.True((await module.Start_RealPlay_V40(login, 1)).Success);
            var first = module.PlayHandle;
            Assert.True((await module.Start_RealPlay_V40(login, 1)).Success);
            var second = module.PlayHandle;
            // A second start on the same module stops the first handle, so stopping it again
            // returns false; Dispose does the same for the second.
            Assert.False(CHCNetSDK.NET_DVR_StopRealPlay(first));

            module.Dispose();
            Assert.False(CHCNetSDK.NET_DVR_StopRealPlay(second));
        }

        [Fact]
        public async Task Live_view_on_a_missing_channel_fails()
        {
            // Channel 5 is expected not to exist, so the start fails with the SDK's channel-number
            // error text.
            var result = await new RealPlayModule(new ErrorService()).Start_RealPlay_V40(Login(), 5);

            Assert.False(result.Success);
            Assert.Equal("通道号错误", result.Message);
        }

        [Fact]
        public async Task Playback_by_time_reports_the_play_clock_and_seeks()
        {
            var login = Login();
            IRemoteBackPlayModule module = new RemoteBackPlayModule(new ErrorService());

            // Playback covers five hours from HikDevice.Recorded, and the clock must land within
            // five seconds of the start.
            Assert.True((await module.PlayBackByTime_V40(login, 1, HikDevice.Recorded, HikDevice.Recorded.AddHours(5))).Success);
            var clock = await ClockAsync(module, HikDevice.Recorded);
            Assert.InRange(clock, HikDevice.Recorded, HikDevice.Recorded.AddSeconds(5));

            var later = HikDevice.Recorded.AddHours(2);
            // ChangePlayAsync seeks the running session two hours on, and the clock is checked
            // against the new start.
            Assert.True((await module.ChangePlayAsync(later, later.AddHours(1))).Success);
            Assert.InRange(await ClockAsync(module, later), later, later.AddSeconds(5));

            Assert.True((await module.ClosePreviewAsync()).Success);
        }

        [Fact]
        public async Task Playback_closed_twice_plays_again()
        {
            var login = Login();
            IRemoteBackPlayModule module = new RemoteBackPlayModule(new ErrorService());

            Assert.True((await module.PlayBackByTime_V40(login, 1, HikDevice.Recorded, HikDevice.Recorded.AddHours(5))).Success);
            Assert.InRange(await ClockAsync(module, HikDevice.Recorded), HikDevice.Recorded, HikDevice.Recorded.AddSeconds(5));
            Assert.True((await module.ClosePreviewAsync()).Success);
            // A second close must also succeed, and the same module must then start a fresh
            // playback at another time.
            Assert.True((await module.ClosePreviewAsync()).Success);

            var later = HikDevice.Recorded.AddHours(2);
            Assert.True((await module.PlayBackByTime_V40(login, 1, later, later.AddHours(1))).Success);
            Assert.InRange(await ClockAsync(module, later), later, later.AddSeconds(5));
            Assert.True((await module.ClosePreviewAsync()).Success);
        }

        [Fact]
        public async Task Playback_switch_returns_to_normal_speed()
        {
            var login = Login();
            var module = new RemoteBackPlayModule(new ErrorService());

            Assert.True((await module.PlayBackByTime_V40(login, 1, HikDevice.Recorded, HikDevice.Recorded.AddHours(5))).Success);
            Assert.InRange(await ClockAsync(module, HikDevice.Recorded), HikDevice.Recorded, HikDevice.Recorded.AddSeconds(5));
            // Four doublings reach the fastest speed, 16 times.
            for (var i = 0; i < 4; i++)
            {
                Assert.True((await module.FastPlay()).Success);
            }

            var later = HikDevice.Recorded.AddHours(2);
            Assert.True((await module.ChangePlayAsync(later, later.AddHours(1))).Success);
            // One more FastPlay after the seek must succeed, showing the seek brought playback
            // back from the fastest speed.
            Assert.True((await module.FastPlay()).Success);
            Assert.True((await module.ClosePreviewAsync()).Success);
        }

        /// <summary>
        /// Polls up to 100 times at 50 ms, about five seconds, returning the first positive clock
        /// that converts to a time not before notBefore; DateTime.MinValue on timeout makes the
        /// caller's InRange fail.
        /// </summary>
        private static async Task<DateTime> ClockAsync(IRemoteBackPlayModule module, DateTime notBefore)
        {
            for (var i = 0; i < 100; i++)
            {
                var time = await module.GetSystemTimeAsync();
                if (time > 0 && PlayCtrl.ConverUiTimeToDateTime(time) >= notBefore)
                {
                    return PlayCtrl.ConverUiTimeToDateTime(time);
                }
                await Task.Delay(50);
            }
            return DateTime.MinValue;
        }

        [Fact]
        public async Task Download_module_writes_the_footage_by_time()
        {
            var login = Login();
            var module = new HikDownloadModule();
            // A GUID file name in the temp folder keeps runs from clashing.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");

            var download = await module.DownloadFileByTimeAsync(login, 1, file, HikDevice.Recorded, HikDevice.Recorded.AddSeconds(30));
            Assert.True(download.Success, download.Message);
            var position = 0;
            // Polls the position every 50 ms for up to 60 seconds, stopping at 100.
            for (var until = DateTime.Now.AddSeconds(60); position < 100 && DateTime.Now < until;)
            {
                await Task.Delay(50);
                position = (int)module.GetDownloadPos((int)download.Data).Data;
            }
            Assert.Equal(100, position);
            Assert.True((await module.StopDownloadFileAsync((int)download.Data)).Success);
            // The 30-second request must give a file whose duration is 30 seconds within 0.1.
            Assert.Equal(30, FFmpegHelper.GetDuration(file).Value.TotalSeconds, 0.1);
            File.Delete(file);
        }
    }
}
