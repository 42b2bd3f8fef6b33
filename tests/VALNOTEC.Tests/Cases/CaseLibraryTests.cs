/*
 * Tests the case library screen against StandInServer. Each test builds the client's Autofac
 * container with a scripted window accessor and logs in. It seeds folders and cases through
 * HttpAccessor and local case files through DataAccessor, then opens MyPatientcasesViewModel at
 * the root. Results are read from the screen's private node cache by reflection. A dialog is
 * answered by assigning ScriptedWindowAccessor.Dialog before calling the screen action that raises
 * it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using DynamicData;
using VALNOTEC.Client;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Core.Models;
using VALNOTEC.Core.Models.Dto;
using VALNOTEC.Tests.Data;
using VALNOTEC.Tests.Server;
using Xunit;

namespace VALNOTEC.Tests.Cases
{
    /// <summary>
    /// The case library against the server stand-in, resolved as the program registers it; the
    /// user's dialogs are scripted. The list the view binds is filled only once the view is loaded
    /// (WPF), so the tests read the screen's node cache.
    /// </summary>
    [Collection(LocalDataCollection.Name)]
    public class CaseLibraryTests
    {
        /// <summary>
        /// PackTests shares this builder too. The container it returns has already passed
        /// LoginAsync, so callers can make authenticated HttpAccessor calls at once.
        /// </summary>
        internal static async Task<IContainer> BuildAsync()
        {
            var builder = new ContainerBuilder().TryAddDataAccessor().TryAddDialogs().TryAddMaterials().TryAddDevices().TryAddCaseLibrary();
            // The registration has to go on the builder before StandInServer.BuildAsync builds the
            // container; after the build, nothing more can be added.
            ScriptedWindowAccessor.Register(builder);
            var container = await StandInServer.BuildAsync(builder);
            await StandInServer.LoginAsync(container);
            return container;
        }

        private static CaseDirNode[] Nodes(MyPatientcasesViewModel screen)
        {
            // The field name is matched as a string. If nodesCache is renamed, GetField returns
            // null and the test throws before any assertion. Items is copied to an array, so later
            // screen actions do not change a snapshot that was already taken.
            var cache = (SourceCache<CaseDirNode, Guid>)typeof(MyPatientcasesViewModel)
                .GetField("nodesCache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen);
            return cache.Items.ToArray();
        }

        private static async Task<MyPatientcasesViewModel> OpenAtRootAsync(IContainer container)
        {
            var http = container.Resolve<HttpAccessor>();
            // A null parent id asks the server for the root of the 編輯中 tree; its DirectoryId is
            // the parent that the tests seed under.
            var root = (await http.GetPatientcaseDirectoryAsync(PatientDirType.编辑中, null)).Data;
            var screen = container.Resolve<MyPatientcasesViewModel>();
            screen.SelectedPatientDirType = PatientDirType.编辑中;
            var rootNode = new RemoteFolderDirNode(root);
            // The root is pushed as the only breadcrumb and then clicked, as a user would. The
            // click fills nodesCache.
            screen.Navigates.Add(rootNode);
            await screen.NavigateItemClick(rootNode);
            return screen;
        }

        [Fact]
        public async Task Library_lists_server_folders_and_cases_with_local_ones()
        {
            using var local = new LocalDataScope();
            using var container = await BuildAsync();
            var http = container.Resolve<HttpAccessor>();
            var root = (await http.GetPatientcaseDirectoryAsync(PatientDirType.编辑中, null)).Data;
            // The random suffixes keep names unique on the shared server across tests and runs.
            var folder = (await http.CreatePatientcaseDirectory(root.DirectoryId, "目录" + Guid.NewGuid().ToString("N"))).Data;
            var synced = await http.InsertPatientcaseAsync("已同步" + Guid.NewGuid().ToString("N"), root.DirectoryId);
            var remoteOnly = await http.InsertPatientcaseAsync("云端" + Guid.NewGuid().ToString("N"), root.DirectoryId);
            var data = container.Resolve<DataAccessor>();
            var syncedFile = data.CreateEbsx(synced.Id, synced.CaseName).ValnotecFile;
            // The local meta ties the synced case's id to its local file. The remote-only case
            // gets no such record.
            data.UpsertEbsxLocalMeta(new LocalMetaCacheInfo { Id = synced.Id, Name = synced.CaseName, Author = StandInServer.Phone, ValnotecPath = syncedFile });
            var localOnly = Guid.NewGuid();
            // This file has no server record at all, so it can only appear as a local node.
            data.CreateEbsx(localOnly, "本地病例");

            var nodes = Nodes(await OpenAtRootAsync(container));

            Assert.Contains(nodes, n => n is RemoteFolderDirNode && n.Id == folder.DirectoryId);
            // Of the two cases sent to the server, only the one with local meta is expected to
            // report IsSynchronized.
            Assert.True(nodes.OfType<RemotePatientcaseNode>().Single(n => n.Id == synced.Id).IsSynchronized);
            Assert.False(nodes.OfType<RemotePatientcaseNode>().Single(n => n.Id == remoteOnly.Id).IsSynchronized);
            Assert.Equal("本地病例", Assert.IsType<LocalPatientcaseNode>(nodes.Single(n => n.Id == localOnly)).DisplayName);
        }

        [Fact]
        public async Task Case_renamed_and_moved_on_the_server()
        {
            using var local = new LocalDataScope();
            using var container = await BuildAsync();
            var http = container.Resolve<HttpAccessor>();
            var root = (await http.GetPatientcaseDirectoryAsync(PatientDirType.编辑中, null)).Data;
            var folder = (await http.CreatePatientcaseDirectory(root.DirectoryId, "目录" + Guid.NewGuid().ToString("N"))).Data;
            var pcase = await http.InsertPatientcaseAsync("病例" + Guid.NewGuid().ToString("N"), root.DirectoryId);
            var screen = await OpenAtRootAsync(container);
            var node = Nodes(screen).OfType<RemotePatientcaseNode>().Single(n => n.Id == pcase.Id);
            var windows = container.Resolve<ScriptedWindowAccessor>();

            // The script fills the entry dialog's text and returns true, as if the user had
            // pressed OK.
            windows.Dialog = model =>
            {
                ((EntryViewModel)model).Text = pcase.CaseName + "改";
                return Task.FromResult<bool?>(true);
            };
            await screen.RenamePatientcase(node);
            Assert.Equal(pcase.CaseName + "改", node.DisplayName);

            // The picker is hosted in a Conductor so it is activated as a real window would
            // activate it. Its single top item is the root, and the check goes to the child whose
            // id is the new folder.
            windows.Dialog = async model =>
            {
                var picker = (LocateCaseDirectoryViewModel)model;
                var dialog = new Conductor<IScreen>();
                await ((IActivate)dialog).ActivateAsync();
                await dialog.ActivateItemAsync(picker);
                picker.Check(picker.Items.Single().Items.Single(n => n.Id == folder.DirectoryId));
                await picker.Submit();
                return true;
            };
            await screen.MovePatientcase(node);

            // The server is queried directly, so both the rename and the move must have reached
            // it: the folder holds exactly one case, with the same id and the new name.
            var moved = Assert.Single((await http.GetPatientcaseDirectoryAsync(PatientDirType.编辑中, folder.DirectoryId)).Data.Patientcases);
            Assert.Equal((pcase.Id, pcase.CaseName + "改"), (moved.CaseId, moved.CaseName));
            // Once moved, the case drops out of the root listing that the screen is showing.
            Assert.DoesNotContain(Nodes(screen), n => n.Id == pcase.Id);
        }
    }
}
