/*
 * Tests for the dialog screens, opened in an active conductor as a dialog window opens them. They
 * cover blank text in the entry box, the server folder tree picker, the processor list with its
 * polling and delete, and the settings dialog writing setting.json. The MP4 task list is filtered
 * to the logged-in user and moved forward by status messages from an in-process case maker hub.
 * Server tests build their container through StandInServer and log in before using the http
 * client.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using VALNOTEC.Client;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Core.Models;
using VALNOTEC.Models;
using VALNOTEC.Tests.Data;
using VALNOTEC.Tests.Server;
using Xunit;

namespace VALNOTEC.Tests.Dialogs
{
    public class DialogTests
    {
        /// <summary>
        /// Opens the screen in an active conductor, which, as a dialog window does, closes the screen
        /// when the screen closes itself.
        /// </summary>
        private static async Task OpenAsync(IScreen screen)
        {
            // The conductor must be active first, or activating an item in it does not activate
            // the screen.
            var conductor = new Conductor<IScreen>();
            await ((IActivate)conductor).ActivateAsync();
            await conductor.ActivateItemAsync(screen);
        }

        [Fact]
        public async Task Entry_RefusesBlankText()
        {
            var builder = new ContainerBuilder();
            builder.TryAddDialogs();
            using var container = builder.Build();
            var entry = container.Resolve<EntryViewModel>();
            await OpenAsync(entry);

            // Whitespace-only text is refused, so the screen stays open.
            entry.Text = "  ";
            await entry.Submit();
            Assert.True(entry.IsActive);

            entry.Text = "新文件夹";
            // Real text is accepted and the screen closes itself.
            await entry.Submit();
            Assert.False(entry.IsActive);
        }

        [Fact]
        public async Task FolderPicker_LoadsServerTreeAndReturnsCheckedFolder()
        {
            using var container = await StandInServer.BuildAsync(new ContainerBuilder().TryAddDialogs());
            var http = await StandInServer.LoginAsync(container);
            // A parent folder with a unique name and a child under it are made under the
            // completed-cases root, so the tree has a known branch.
            var root = (await http.GetPatientcaseDirectoryAsync(PatientDirType.已完成, null)).Data;
            var parent = (await http.CreatePatientcaseDirectory(root.DirectoryId, "上级" + Guid.NewGuid().ToString("N"))).Data;
            var folder = (await http.CreatePatientcaseDirectory(parent.DirectoryId, "下级")).Data;

            var picker = container.Resolve<LocateCaseDirectoryViewModel>();
            // Completed picks the same root as PatientDirType.已完成.
            picker.DirType = RemoteDirType.Completed;
            await OpenAsync(picker);
            // The tree has one root, and the new child sits alone under the new parent.
            var rootNode = Assert.Single(picker.Items);
            Assert.Equal(root.DirectoryId, rootNode.Id);
            var node = Assert.Single(Assert.Single(rootNode.Items, n => n.Id == parent.DirectoryId).Items);
            // Submit stays disabled until a folder is checked.
            Assert.False(picker.CanSubmit);

            picker.Check(node);
            // Submitting closes the picker and keeps the checked child as CheckedItem.
            await picker.Submit();
            Assert.False(picker.IsActive);
            Assert.Equal(folder.DirectoryId, picker.CheckedItem.Id);
        }

        [Fact]
        public async Task Processors_PolledAndOneDeleted()
        {
            using var container = await StandInServer.BuildAsync(new ContainerBuilder().TryAddDataAccessor().TryAddDialogs());
            var http = await StandInServer.LoginAsync(container);
            var root = (await http.GetPatientcaseDirectoryAsync(PatientDirType.编辑中, null)).Data;
            // Asking the server to pack a new case creates the processor job the list should show.
            var pcase = await http.InsertPatientcaseAsync("病例" + Guid.NewGuid().ToString("N"), root.DirectoryId);
            (await http.CreateRemotePackPatientcaseAsync(root.DirectoryId, pcase.Id, pcase.CaseName)).EnsureSuccessStatusCode();

            var processors = container.Resolve<ProcessorViewModel>();
            await ((IActivate)processors).ActivateAsync();
            ProcessorDto job = null;
            // Polls up to 50 times at 200 ms, about 10 seconds, for the job to appear by case
            // name.
            for (var i = 0; i < 50 && job == null; i++)
            {
                await Task.Delay(200);
                job = processors.ProcessorItems.FirstOrDefault(p => p.Name == pcase.CaseName);
            }
            // The screen is closed before the checks so it stops working in the background.
            await ((IDeactivate)processors).DeactivateAsync(true);
            Assert.NotNull(job);

            // Deleting takes the job off the screen's list and off the server.
            await processors.DeleteProcessor(job);
            Assert.DoesNotContain(job, processors.ProcessorItems);
            Assert.DoesNotContain((await http.QueryProcessorsAsync()).Data, p => p.ProcessorId == job.ProcessorId);
        }
    }

    /// <summary>
    /// Runs with the other local data tests, one at a time, since both use the user's data folders.
    /// </summary>
    [Collection(LocalDataCollection.Name)]
    public class DialogLocalDataTests
    {
        [Fact]
        public async Task Settings_SavedAndReadBack()
        {
            var builder = new ContainerBuilder();
            builder.TryAddDialogs();
            using var container = builder.Build();
            // The user's settings file is put back as it was (or removed if there was none).
            var settingFile = Path.Combine(Setting.DataDirectory.FullName, "setting.json");
            var savedSettings = File.Exists(settingFile) ? File.ReadAllBytes(settingFile) : null;
            // Submit changes the in-memory config as well, so this value is put back too.
            var videoDir = Setting.Config.VideoSaveDir;
            var folder = Path.Combine(Path.GetTempPath(), "valnotec-tests", Guid.NewGuid().ToString("N"));
            try
            {
                var settings = container.Resolve<ModifyConfigViewModel>();
                await ((IActivate)settings).ActivateAsync();
                Assert.Equal(Setting.Config.PatientcaseSaveDir, settings.PatientcaseSaveDir);
                settings.VideoSaveDir = folder;
                // Submit creates the chosen folder and writes the value into setting.json.
                await settings.Submit();

                Assert.True(Directory.Exists(folder));
                var file = JObject.Parse(File.ReadAllText(settingFile));
                Assert.Equal(folder, (string)file["VideoSaveDir"]);
                // A new instance of the dialog reads back the saved folder.
                var reopened = container.Resolve<ModifyConfigViewModel>();
                await ((IActivate)reopened).ActivateAsync();
                Assert.Equal(folder, reopened.VideoSaveDir);
            }
            finally
            {
                Setting.Config.VideoSaveDir = videoDir;
                if (savedSettings == null)
                {
                    File.Delete(settingFile);
                }
                else
                {
                    File.WriteAllBytes(settingFile, savedSettings);
                }
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task Mp4Tasks_FilteredToUserAndUpdatedByStatus()
        {
            using var scope = new LocalDataScope();
            using var container = await StandInServer.BuildAsync(new ContainerBuilder().TryAddDataAccessor().TryAddDialogs());
            var http = await StandInServer.LoginAsync(container);
            // The logged-in user id is a hashid, and its decoded number as text is the form stored
            // in DownloadStatus.UserId.
            var userId = new Hashids.net.HashIdCore().Decode(http.UserInfo.UserId).ToString();
            var mine = new LocalMergeCaseInfo(new DownloadStatus { Id = Guid.NewGuid(), UserId = userId, CaseId = Guid.NewGuid(), CaseName = "我的", Status = JobStatus.NotStarted });
            // Appending "0" gives another user's id, so this task must be left out of the list.
            var other = new LocalMergeCaseInfo(new DownloadStatus { Id = Guid.NewGuid(), UserId = userId + "0", CaseId = Guid.NewGuid(), CaseName = "别人的", Status = JobStatus.NotStarted });
            var data = container.Resolve<DataAccessor>();
            data.UserData.Post(mine);
            data.UserData.Post(other);

            var processors = container.Resolve<ProcessorViewModel>(new NamedParameter("isLogin", false));
            await ((IActivate)processors).ActivateAsync();
            ((IViewAware)processors).AttachView(new object());
            var item = Assert.Single(processors.MP4DownloadItems);
            Assert.Equal(mine.TaskId, item.TaskId);

            // The maker stand-in in-process; its statuses handed to the task list as the shell hands them on.
            await using var maker = ValnotecCaseMaker.CaseMakerHub.Build("http://127.0.0.1:0");
            await maker.StartAsync();
            await using var hub = new HubConnectionBuilder().WithUrl(maker.Urls.First() + ValnotecCaseMaker.CaseMakerHub.Path).Build();
            // Each status from the hub is published as a LocalMergeCaseStatusMsg, which is what
            // updates the task list.
            hub.On<DownloadStatus>("UpdataDownloadStatus", status => container.Resolve<IEventAggregator>().PublishOnUIThreadAsync(new LocalMergeCaseStatusMsg(status)));
            await hub.StartAsync();
            var output = Path.Combine(scope.Folder, "我的.mp4");
            // Two thumbtacks two seconds apart with no materials give the maker a short span to
            // render into the output file.
            var job = await hub.InvokeAsync<Guid>("AddPatientcase", new VALNOTEC.Core.Models.Dto.PatientCaseForMp4Download
            {
                Id = mine.CaseId, CaseName = mine.CaseName, AuthorId = http.UserInfo.UserId, Materials = [], OutputPath = output,
                ThumbTacks = [new ThumbtackDetailDto { Time = new DateTime(2026, 6, 1, 10, 0, 0) }, new ThumbtackDetailDto { Time = new DateTime(2026, 6, 1, 10, 0, 2) }],
            });
            // Waits up to 300 × 100 ms, 30 seconds, for the task to reach Succeed.
            for (var i = 0; i < 300 && !processors.MP4DownloadItems.Any(d => d.TaskId == job && d.Status == JobStatus.Succeed); i++)
                await Task.Delay(100);

            var made = Assert.Single(processors.MP4DownloadItems, d => d.TaskId == job);
            // The finished task shows 100 percent, Succeed and the requested output path.
            Assert.Equal((100, JobStatus.Succeed, output), (made.Progress, made.Status, made.SavePath));
            Assert.True(new FileInfo(output).Length > 0);
            await ((IDeactivate)processors).DeactivateAsync(true);
        }
    }
}
