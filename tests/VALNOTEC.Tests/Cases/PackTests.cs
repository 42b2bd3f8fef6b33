/*
 * Tests save-as through PublishPackViewModel and pulling a packed cloud case through
 * RemotePackedPatientcaseWorker. Each test builds the logged-in container from
 * CaseLibraryTests.BuildAsync and writes a case file with EbsxWorker. It loads that file through
 * DataAccessor so the pack screen works on it. The test then sets either SaveFolder or the remote
 * choice and calls Submit. Results are checked by reopening the output .ebsx with EbsxWorker, or
 * by querying the server's processors and directories. Each test instance has its own temporary
 * folder, which Dispose deletes recursively.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Client;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Core.Models;
using VALNOTEC.Tests.Hik;
using VALNOTEC.Tests.Server;
using Xunit;

namespace VALNOTEC.Tests.Cases
{
    /// <summary>
    /// Save-as (local full save with the device's footage, cloud pack) and pulling a packed cloud
    /// case, against the server, storage and device stand-ins. The device SDK is process-wide, so
    /// these run with the Hik tests one at a time.
    /// </summary>
    [Collection("Hik")]
    public sealed class PackTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs the class anew for every test, so each test gets a fresh GUID-named
        /// folder and no test sees another's output.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "valnotec-tests", Guid.NewGuid().ToString("N"));

        public PackTests()
        {
            // The constructor runs before every test, so the install happens ahead of any screen
            // being resolved.
            HeadlessPlatformProvider.Install();
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A full save with camera footage is not finished when Submit returns. The test waits for
        /// the DownloadedReLoginMsg that this handler receives.
        /// </summary>
        private sealed class Waiter : IHandle<DownloadedReLoginMsg>
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
            /// publishing thread inside HandleAsync. TrySetResult lets a repeated message pass
            /// harmlessly.
            /// </summary>
            public TaskCompletionSource Done { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

            public Task HandleAsync(DownloadedReLoginMsg message, CancellationToken cancellationToken)
            {
                Done.TrySetResult();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// A case file as the work area keeps it: Name\Name.ebsx with its files in Name\Name\, opened.
        /// </summary>
        private string OpenCase(IContainer container, PatientcaseDto pcase, params MaterialDto[] materials)
        {
            // For CaseName 病例 the layout is folder\src\病例\病例.ebsx, with attached files in
            // folder\src\病例\病例\. The method returns folder\src\病例.
            var caseFolder = Path.Combine(folder, "src", pcase.CaseName);
            Directory.CreateDirectory(Path.Combine(caseFolder, pcase.CaseName));
            var file = Path.Combine(caseFolder, pcase.CaseName + ".ebsx");
            var worker = new EbsxWorker(file);
            // InitDB must run before any write. ResetSingle then stores the one case record, and
            // the materials and two thumbtacks follow.
            worker.InitDB();
            worker.ResetSingle(pcase);
            worker.InsertMany(materials);
            // The two thumbtacks sit 30 s apart, starting at HikDevice.Recorded.
            worker.InsertMany(new[]
            {
                new ThumbtackDetailDto { Id = Guid.NewGuid(), Name = "开始", Time = HikDevice.Recorded, PatientcaseId = pcase.Id },
                new ThumbtackDetailDto { Id = Guid.NewGuid(), Name = "结束", Time = HikDevice.Recorded.AddSeconds(30), PatientcaseId = pcase.Id },
            });
            // Loading the file makes it the open case, which PublishPackViewModel then saves or
            // packs.
            container.Resolve<DataAccessor>().LoadEbsx(file);
            return caseFolder;
        }

        [Fact]
        public async Task Full_local_save_downloads_the_footage_and_points_the_copy_at_it()
        {
            // Not disposed, as in the Hik tests: disposing the playback module touches its WPF preview.
            var container = await CaseLibraryTests.BuildAsync();
            var pcase = new PatientcaseDto { Id = Guid.NewGuid(), CaseName = "病例", UserName = StandInServer.Phone };
            var hik = new HikMaterial
            {
                Id = Guid.NewGuid(), Name = "监控", Type = MaterialType.HikRealplay, PatientcaseId = pcase.Id,
                IPAddress = HikDevice.Address, Port = HikDevice.Port, LoginName = HikDevice.User, LoginPwd = HikDevice.Password, Channel = 33,
            };
            var picture = new FileMaterial { Id = Guid.NewGuid(), Name = "图片", Type = MaterialType.Image, PatientcaseId = pcase.Id, Urls = { "a.png" } };
            var caseFolder = OpenCase(container, pcase, hik, picture);
            // The bytes go in the case's file folder, where the Url a.png resolves. They are
            // compared byte for byte in the copy later.
            File.WriteAllBytes(Path.Combine(caseFolder, "病例", "a.png"), [1, 2, 3]);
            var waiter = new Waiter();
            // The subscription is made before Submit so the completion message cannot be missed.
            container.Resolve<IEventAggregator>().SubscribeOnPublishedThread(waiter);
            var pack = container.Resolve<PublishPackViewModel>();
            await ((IActivate)pack).ActivateAsync();
            // The output folder is created first, and its full path is what the screen receives.
            pack.SaveFolder = Directory.CreateDirectory(Path.Combine(folder, "out")).FullName;

            await pack.Submit();
            // WaitAsync throws TimeoutException after 60 s, so a stalled download fails the test
            // instead of hanging it.
            await waiter.Done.Task.WaitAsync(TimeSpan.FromSeconds(60));

            var target = Path.Combine(folder, "out", "病例");
            Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(target, "病例", "a.png")));
            var copy = new EbsxWorker(Path.Combine(target, "病例.ebsx"));
            Assert.True(copy.GetSingle<CoursewareInfo>().IsPacked);
            // In the copy, the camera material is replaced by exactly one playback material.
            var back = Assert.Single(copy.GetMany<MaterialDto>().OfType<VALNOTEC.Core.Models.VideoBackPlayMaterial>());
            // The playback material keeps the camera material's id, has type VideoBack, and spans
            // 150 s from HikDevice.Recorded. That is wider than the 30 s between the thumbtacks.
            Assert.Equal((hik.Id, MaterialType.VideoBack, HikDevice.Recorded, HikDevice.Recorded.AddSeconds(150)), (back.Id, back.Type, back.StartTime, back.EndTime));
            // The 150 s downloaded convert to a 150 s MP4, as the clip worker converts them.
            var converted = new TaskCompletionSource();
            // SetResult is passed as the completion callback. The converted file goes outside the
            // output case so the copy stays untouched.
            FFmpegHelper.ConvertVideoToH264(Path.Combine(target, "病例", Assert.Single(back.Urls)), Path.Combine(folder, "footage.mp4"), converted.SetResult);
            await converted.Task.WaitAsync(TimeSpan.FromSeconds(60));
            // GetDuration returns a nullable value; Value throws if no duration could be read. The
            // duration must be 150 s within 0.1 s.
            Assert.Equal(150, FFmpegHelper.GetDuration(Path.Combine(folder, "footage.mp4")).Value.TotalSeconds, 0.1);
            // The picture material is carried into the copy with the same id and the same kind.
            Assert.Contains(copy.GetMany<MaterialDto>(), m => m.Id == picture.Id && m is FileMaterial);
        }

        [Fact]
        public async Task Full_local_save_without_cameras_marks_the_copy_packed()
        {
            // With no camera material, the container can be disposed, and Submit alone completes
            // the save.
            using var container = await CaseLibraryTests.BuildAsync();
            var pcase = new PatientcaseDto { Id = Guid.NewGuid(), CaseName = "病例", UserName = StandInServer.Phone };
            OpenCase(container, pcase, new FileMaterial { Id = Guid.NewGuid(), Name = "图片", Type = MaterialType.Image, PatientcaseId = pcase.Id });
            var pack = container.Resolve<PublishPackViewModel>();
            await ((IActivate)pack).ActivateAsync();
            pack.SaveFolder = Directory.CreateDirectory(Path.Combine(folder, "out")).FullName;

            await pack.Submit();

            Assert.True(new EbsxWorker(Path.Combine(folder, "out", "病例", "病例.ebsx")).GetSingle<CoursewareInfo>().IsPacked);
        }

        [Fact]
        public async Task Cloud_save_sends_the_pack_request_to_the_server()
        {
            using var container = await CaseLibraryTests.BuildAsync();
            var http = container.Resolve<HttpAccessor>();
            // The case is created on the server with no directory given; only its id and name are
            // reused for the local file.
            var remote = await http.InsertPatientcaseAsync("病例" + Guid.NewGuid().ToString("N"));
            OpenCase(container, new PatientcaseDto { Id = remote.Id, CaseName = remote.CaseName, UserName = StandInServer.Phone });
            var cloudRoot = (await http.GetPatientcaseDirectoryAsync(PatientDirType.Cloud, null)).Data;
            // The picker's single top-level item is checked. The later assertion expects that item
            // to be the cloud root.
            container.Resolve<ScriptedWindowAccessor>().Dialog = async model =>
            {
                var picker = (LocateCaseDirectoryViewModel)model;
                var dialog = new Conductor<IScreen>();
                await ((IActivate)dialog).ActivateAsync();
                await dialog.ActivateItemAsync(picker);
                picker.Check(picker.Items.Single());
                await picker.Submit();
                return true;
            };
            var pack = container.Resolve<PublishPackViewModel>();
            // Remote is selected in place of the full local save, and RemoteName becomes the name
            // of the packed case.
            pack.SaveAsTypeAll.IsChecked = false;
            pack.SaveAsTypeRemote.IsChecked = true;
            pack.RemoteName = remote.CaseName + "云端";

            // ChangeRemoteFolder raises the scripted picker dialog; the folder it chooses is used
            // by the Submit that follows.
            await pack.ChangeRemoteFolder();
            await pack.Submit();

            // The server lists a processor job under RemoteName. The case id on that job has to
            // appear in the cloud root folder.
            var job = Assert.Single((await http.QueryProcessorsAsync()).Data, p => p.Name == remote.CaseName + "云端");
            var cloud = (await http.GetPatientcaseDirectoryAsync(PatientDirType.Cloud, cloudRoot.DirectoryId)).Data;
            Assert.Contains(cloud.Patientcases, c => c.CaseId == job.CaseId);
        }

        [Fact]
        public async Task Packed_cloud_case_pulled_into_a_readable_packed_file_with_its_files()
        {
            using var container = await CaseLibraryTests.BuildAsync();
            var http = container.Resolve<HttpAccessor>();
            var remote = await http.InsertPatientcaseAsync("病例" + Guid.NewGuid().ToString("N"));
            var picture = Path.Combine(Directory.CreateDirectory(folder).FullName, "b.png");
            File.WriteAllBytes(picture, [4, 5, 6]);
            // The key has the form <Phone>/<guid>.png. After the pull, the file is expected under
            // the case's file folder with the key's file name.
            var key = StandInServer.Phone + "/" + Guid.NewGuid().ToString("N") + ".png";
            Assert.True(await container.Resolve<VALNOTEC.Widgets.CosAccessor>().UploadObjectAsync(picture, key));
            (await http.PutPatientcaseDetailAsync(new PatientcaseDetailPutRequest
            {
                Id = remote.Id,
                CaseName = remote.CaseName,
                Materials = [new FileMaterial { Id = Guid.NewGuid(), Name = "病灶", Type = MaterialType.Disease, PatientcaseId = remote.Id, Urls = { key } }],
                ThumbTacks = [new ThumbtackDetailDto { Id = Guid.NewGuid(), Name = "图钉", Time = HikDevice.Recorded }],
            })).EnsureSuccessStatusCode();
            var cloudRoot = (await http.GetPatientcaseDirectoryAsync(PatientDirType.Cloud, null)).Data;
            (await http.CreateRemotePackPatientcaseAsync(cloudRoot.DirectoryId, remote.Id, remote.CaseName + "打包")).EnsureSuccessStatusCode();
            // The processor job's CaseId is nullable; Value fails the test if the pack created no
            // case.
            var packedId = (await http.QueryProcessorsAsync()).Data.Single(p => p.Name == remote.CaseName + "打包").CaseId.Value;

            var file = await new RemotePackedPatientcaseWorker(container, packedId).PullAsync();

            // The pull writes to a fixed folder under the system temp path, named by the packed
            // case id, with the .ebsx and a file folder both named after the pack.
            var caseFolder = Path.Combine(Path.GetTempPath(), "已生成病例", packedId.ToString());
            Assert.Equal(Path.Combine(caseFolder, remote.CaseName + "打包.ebsx"), file);
            Assert.Equal([4, 5, 6], File.ReadAllBytes(Path.Combine(caseFolder, remote.CaseName + "打包", Path.GetFileName(key))));
            var worker = new EbsxWorker(file);
            Assert.True(worker.GetSingle<CoursewareInfo>().IsPacked);
            Assert.Equal(packedId, worker.GetSingle<PatientcaseDto>().Id);
            // The material keeps its storage key as its only Url, and the single thumbtack comes
            // through by name.
            Assert.Equal([key], Assert.IsType<FileMaterial>(Assert.Single(worker.GetMany<MaterialDto>())).Urls);
            Assert.Equal("图钉", Assert.Single(worker.GetMany<ThumbtackDetailDto>()).Name);
            // This folder lies outside the per-test folder, so Dispose would not remove it.
            Directory.Delete(caseFolder, true);

            // A share link pulls the seeded finished case without a login; an unfinished one stays its owner's.
            http.Logout();
            var shared = Guid.Parse("6f1c2a4e-3b7d-4e8a-9c51-2d0b7e4f8a10");
            // After Logout, the pull of this seeded case id still has to produce a readable file.
            var sharedFile = await new RemotePackedPatientcaseWorker(container, shared).PullAsync();
            Assert.Equal("示例病例", new EbsxWorker(sharedFile).GetSingle<PatientcaseDto>().CaseName);
            // The worker signals a refused pull by returning an empty string instead of a path.
            Assert.Equal("", await new RemotePackedPatientcaseWorker(container, remote.Id).PullAsync());
            // Like the folder removed earlier, the shared case's folder lies outside the per-test
            // folder.
            Directory.Delete(Path.Combine(Path.GetTempPath(), "已生成病例", shared.ToString()), true);
        }
    }
}
