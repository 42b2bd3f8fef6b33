/*
 * Tests for the device screens, resolved from a container registered as the program does. They
 * cover local devices imported from a text file, then edited and deleted. Playback footage is
 * downloaded from a Hik device, and future dates are refused in the date picker. The 5 to 60
 * second clip rule is checked, and ticked recordings are merged with ffmpeg. Screens reload their
 * lists when activated, so tests reopen them after writing data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Client;
using VALNOTEC.Client.Models;
using VALNOTEC.Core.Models;
using VALNOTEC.Tests.Data;
using VALNOTEC.Tests.FFmpeg;
using VALNOTEC.Tests.Hik;
using Xunit;
using HikMaterial = VALNOTEC.Core.Models.HikMaterial;
using VideoBackPlayMaterial = VALNOTEC.Core.Models.VideoBackPlayMaterial;

namespace VALNOTEC.Tests.Devices
{
    /// <summary>
    /// The device screens as the program registers them. SignalListViewModel cannot be made here:
    /// its constructor binds the list through ObserveOnDispatcher, which needs a WPF dispatcher.
    /// </summary>
    internal static class Devices
    {
        /// <summary>
        /// Registers data access, dialogs, materials and devices, as the program does.
        /// </summary>
        public static ContainerBuilder Builder()
        {
            var builder = new ContainerBuilder().TryAddDataAccessor().TryAddDialogs().TryAddMaterials().TryAddDevices();
            // One aggregator shared by every screen, so messages one screen publishes reach the
            // others.
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            return builder;
        }

        /// <summary>
        /// Activates the screen again, as reopening its window does.
        /// </summary>
        public static async Task ReopenAsync(IScreen screen)
        {
            // Deactivating with false does not close the screen, so activating it again runs its
            // load once more.
            await screen.DeactivateAsync(false);
            await screen.ActivateAsync();
        }
    }

    [Collection(LocalDataCollection.Name)]
    public class LocalDeviceTests
    {
        [Fact]
        public async Task Imported_device_is_edited_and_deleted_and_kept_for_playback()
        {
            using var scope = new LocalDataScope();
            using var container = Devices.Builder().Build();
            var file = Path.Combine(scope.Folder, "devices.txt");
            // A header line, a line split by two spaces and a tab, a DVR line, a line missing
            // fields and a line with a port that is not a number; the check below shows only the
            // first two are imported.
            File.WriteAllLines(file, new[]
            {
                "类型 名称 IP 端口 通道 用户名 密码",
                "本地  导管室一\t127.0.0.1 8000 1 admin hik12345",
                "DVR 导管室二 127.0.0.1 8000 2 admin hik12345",
                "本地 缺字段 127.0.0.1",
                "本地 端口有误 127.0.0.1 八千 1 admin hik12345",
            });
            var manager = container.Resolve<LocalSignalManagerViewModel>();
            // The scope starts with an empty store, so the list starts empty.
            await ((IActivate)manager).ActivateAsync();
            Assert.Empty(manager.LocalDevices);

            var import = container.Resolve<ImportLocalDeviceViewModel>();
            import.ConfigSignalPath = file;
            await import.Import();
            // Import writes to the store, and the manager's list only changes when it is activated
            // again.
            await Devices.ReopenAsync(manager);
            Assert.Equal(new[] { "导管室一", "导管室二" }, manager.LocalDevices.Select(d => d.DeviceName));
            var local = manager.LocalDevices[0];
            Assert.Equal((LocalDeviceType.LOCAL, "127.0.0.1", 8000, 1, "admin", "hik12345"),
                (local.DeviceType, local.IPAddress, local.DPort, local.DCannel, local.DUserName, local.DPassword));

            var edit = container.Resolve<AddOrModifyNewLocalDeviceViewModel>();
            // InitUpdate loads an existing device for editing (the first argument is left null).
            // Saving writes the changed name back under the same record.
            edit.InitUpdate(null, local);
            edit.DeviceInfo.DeviceName = "导管室三";
            await edit.SaveLocalDevice();
            // The same dialog is reused for the DVR device, changing only its channel.
            edit.InitUpdate(null, manager.LocalDevices[1]);
            edit.DeviceInfo.DCannel = 33;
            await edit.SaveLocalDevice();
            await Devices.ReopenAsync(manager);
            var dvr = manager.LocalDevices[1];
            Assert.Equal((LocalDeviceType.DVR, 33), (dvr.DeviceType, dvr.DCannel));
            // Deleting the DVR device leaves only the renamed local one after the next reload.
            manager.DeleteLocalDevice(dvr);
            await Devices.ReopenAsync(manager);

            var kept = Assert.Single(manager.LocalDevices);
            Assert.Equal("导管室三", kept.DeviceName);
            // The type the dialog saves is the one the playback signal list shows.
            Assert.Equal(LocalDeviceType.LOCAL, kept.DeviceType);
        }
    }

    /// <summary>
    /// Tests in the "Hik" collection run one at a time against the same device.
    /// </summary>
    [Collection("Hik")]
    public class FootageDownloadTests
    {
        /// <summary>
        /// Runs the download dialog as its window does once loaded. The container is not disposed:
        /// disposing the playback module touches WPF types.
        /// </summary>
        private static async Task<PublicPackStatus> DownloadAsync(List<VideoBackPlayMaterial> recordings, string folder)
        {
            VALNOTEC.Tests.Cases.HeadlessPlatformProvider.Install();
            var container = Devices.Builder().Build();
            var result = new TaskCompletionSource<PublicPackStatus>();
            // The named parameters fill the screen's constructor arguments of those names.
            var screen = container.Resolve<CircularProgressBarViewModel>(new NamedParameter("videoBackPlayMaterials", recordings), new NamedParameter("folderPath", folder));
            // The result is set on the first report only, and later calls are ignored.
            screen.DownResultAction = r => result.TrySetResult(r);
            ((IViewAware)screen).AttachView(new object());
            // A download that never reports fails after 60 seconds instead of hanging the test.
            return await result.Task.WaitAsync(TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// Each recording spans 10 seconds on the given channel and saves under a unique file name.
        /// </summary>
        private static VideoBackPlayMaterial Recording(int channel, string password, DateTime start) => new VideoBackPlayMaterial
        {
            IPAddress = HikDevice.Address,
            Port = HikDevice.Port,
            LoginName = HikDevice.User,
            LoginPwd = password,
            Channel = channel,
            StartTime = start,
            EndTime = start.AddSeconds(10),
            Urls = { Guid.NewGuid().ToString("N") + ".mp4" },
        };

        [Fact]
        public async Task Two_recordings_are_downloaded()
        {
            // Each run uses its own temporary folder, removed at the end.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "valnotec-tests", Guid.NewGuid().ToString("N"))).FullName;
            // Channel 1 at the recorded time and channel 2 five minutes later.
            var recordings = new List<VideoBackPlayMaterial> { Recording(1, HikDevice.Password, HikDevice.Recorded), Recording(2, HikDevice.Password, HikDevice.Recorded.AddMinutes(5)) };
            var files = recordings.Select(r => Path.Combine(folder, r.Urls[0])).ToList();

            Assert.Equal(PublicPackStatus.Ok, await DownloadAsync(recordings, folder));
            // Every requested file exists and has content.
            Assert.All(files, f => Assert.True(new FileInfo(f).Length > 0));
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task Wrong_password_reports_failure()
        {
            var folder = Path.GetTempPath();
            var recording = Recording(1, "wrong", HikDevice.Recorded);

            Assert.Equal(PublicPackStatus.Fail, await DownloadAsync(new List<VideoBackPlayMaterial> { recording }, folder));
            // A failed login leaves no file behind.
            Assert.False(File.Exists(Path.Combine(folder, recording.Urls[0])));
        }
    }

    public class SelectDateTests
    {
        [Fact]
        public async Task Future_date_is_refused_and_past_date_handed_on()
        {
            using var container = Devices.Builder().Build();
            var picker = container.Resolve<SelectDateWinViewModel>();
            var chosen = new List<DateTime?>();
            // The callback records each date handed on; the list stays empty if Submit refuses.
            picker.SelectDateCallBackEvent += t => { chosen.Add(t); return Task.CompletedTask; };

            // A date one day ahead is refused, so the callback is not called.
            picker.SelectedTime = DateTime.Now.AddDays(1);
            await picker.Submit();
            Assert.Empty(chosen);

            picker.SelectedTime = HikDevice.Recorded;
            // A past date reaches the callback unchanged.
            await picker.Submit();
            Assert.Equal(new DateTime?[] { HikDevice.Recorded }, chosen);
        }
    }

    public class ClipTests
    {
        /// <summary>
        /// WorkAsync asks for the name in the entry dialog and shows the download dialog (WPF
        /// windows), so only the span rule it starts from is tested here.
        /// </summary>
        [Fact]
        public void Clip_spans_5_to_60_seconds()
        {
            using var container = Devices.Builder().Build();
            var start = HikDevice.Recorded;
            // The worker is built directly with an empty HikMaterial, since only its time span is
            // checked.
            var worker = new ClipHikPlaybackWorker(container, container.Resolve<Caliburn.Micro.WindowAccessor>()) { Material = new HikMaterial(), StartTime = start };

            // 4 seconds is below the minimum, 60 is allowed and 61 is over the limit.
            worker.EndTime = start.AddSeconds(4);
            Assert.False(worker.CanClip);
            worker.EndTime = start.AddSeconds(60);
            Assert.True(worker.CanClip);
            worker.EndTime = start.AddSeconds(61);
            Assert.False(worker.CanClip);
        }
    }

    public class MergeVideoTests
    {
        [Fact]
        public async Task Ticked_recordings_are_merged_in_list_order()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "valnotec-tests", Guid.NewGuid().ToString("N"))).FullName;
            using var container = Devices.Builder().Build();
            var merge = container.Resolve<MergeVideoViewModel>();
            // Two test-pattern videos of 2 and 3 seconds are made with ffmpeg.
            foreach (var (name, seconds) in new[] { ("录制_1.mp4", 2), ("录制_2.mp4", 3) })
            {
                var file = Path.Combine(folder, name);
                Assert.Equal(0, MadeVideo.RunFFmpeg("-f", "lavfi", "-i", $"testsrc=duration={seconds}:size=320x240:rate=25", "-c:v", "libx264", "-pix_fmt", "yuv420p", file).ExitCode);
                // Each video is added through a newly resolved view model, yet the activated one
                // lists both, so the list outlives a single instance.
                container.Resolve<MergeVideoViewModel>().AddVideo(MegerVideoRack.Of(file, name, "场景1"));
            }

            await ((IActivate)merge).ActivateAsync();
            // Display names come from the number in each file name, in the order added.
            Assert.Equal(new[] { "1", "2" }, merge.VideoRacks.Select(r => r.DisplayName));
            merge.MergeVideoPath = Path.Combine(folder, "合成");
            foreach (var rack in merge.VideoRacks)
            {
                rack.IsChecked = true;
            }
            // Confirm merges every ticked recording into one file in MergeVideoPath.
            await merge.Confirm();

            var merged = Assert.Single(Directory.GetFiles(merge.MergeVideoPath));
            Assert.StartsWith("合成完成", merge.ProcessText);
            // 2 + 3 seconds gives a merged video of about 5 seconds.
            Assert.Equal(5, FFmpegHelper.GetDuration(merged).Value.TotalSeconds, 0.2);
            Directory.Delete(folder, true);
        }
    }
}
