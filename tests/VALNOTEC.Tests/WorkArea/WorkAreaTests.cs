/*
 * Drives MyAssetsViewModel, the cloud asset library, against StandInServer with scripted dialogs:
 * a folder is created and renamed, checked against the server's directory tree and opened by
 * double click, and a file added over HTTP is found by name and by type filter. BuildAsync
 * registers data access, dialogs, materials and the asset library, registers
 * ScriptedWindowAccessor so dialogs answer as the test decides, and logs in before returning.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using VALNOTEC.Client;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Shared.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Tests.Cases;
using VALNOTEC.Tests.Server;
using Xunit;

namespace VALNOTEC.Tests.WorkArea
{
    /// <summary>
    /// The work area as the program registers it, against the server stand-in; dialogs are scripted.
    /// The stage itself (WorkViewModel, SceneViewModel, DashboardViewModel, RealtimeViewModel) needs
    /// WPF to be built, so only the cloud asset library runs here.
    /// </summary>
    public class WorkAreaTests
    {
        private static async Task<IContainer> BuildAsync()
        {
            HeadlessPlatformProvider.Install();
            var builder = new ContainerBuilder().TryAddDataAccessor().TryAddDialogs().TryAddMaterials().TryAddAssetLibrary();
            ScriptedWindowAccessor.Register(builder);
            var container = await StandInServer.BuildAsync(builder);
            await StandInServer.LoginAsync(container);
            return container;
        }

        // HandleSearchTextChanged is async void: wait for its result.
        private static async Task UntilAsync(Func<bool> done)
        {
            // Checks up to 100 times at 50 ms, about five seconds, and returns quietly on timeout,
            // leaving the assertions after it to fail.
            for (int i = 0; i < 100 && !done(); i++)
                await Task.Delay(50);
        }

        [Fact]
        public async Task AssetLibrary_FolderCreatedRenamedAndOpened_AssetFoundBySearch()
        {
            using var container = await BuildAsync();
            var http = container.Resolve<HttpAccessor>();
            var windows = container.Resolve<ScriptedWindowAccessor>();
            var assets = container.Resolve<MyAssetsViewModel>();
            var name = "目录" + Guid.NewGuid().ToString("N");
            // Every dialog runs this script: the rename dialog, told apart by its DisplayName,
            // gets the name with a suffix, any other gets the plain name, and both are submitted.
            windows.Dialog = async vm =>
            {
                var entry = (EntryViewModel)vm;
                entry.Text = entry.DisplayName == "重命名" ? name + "改" : name;
                return await entry.SubmitContinue();
            };

            assets.HandleSearchTextChanged("");
            await UntilAsync(() => assets.AssetNavigates.Count > 0);
            // An empty search loads the root, which must be the only navigation entry.
            var root = Assert.Single(assets.AssetNavigates);
            await assets.CreateAssetDir();
            var folder = assets.AssetResourceNodes.Single(n => n.DisplayName == name);
            await assets.RenameAsset(folder);

            // The server tree must have the same root and hold the folder under its new name with
            // the node's id.
            var rootDir = (await http.GetMaterialLibraryDirectory()).Data;
            Assert.Equal(root.DirectoryId, rootDir.DirectoryId);
            var created = Assert.Single(rootDir.SubDirectorys, d => d.Name == name + "改");
            Assert.Equal(created.DirectoryId, folder.DirectoryId);

            var file = "视频" + Guid.NewGuid().ToString("N");
            // The file is made over HTTP, so double-clicking the folder must fetch it: the folder
            // becomes the last navigation entry and lists just this file.
            await http.CreateMaterialAssetFile(StandInServer.Phone + "/v.mp4", file, AssetResourceType.Video, 2048, created.DirectoryId, 10, null);
            await assets.AssetListBoxItemMouseDoubleClick(folder);
            Assert.Equal(created.DirectoryId, assets.AssetNavigates.Last().DirectoryId);
            Assert.Equal(file, Assert.Single(assets.AssetResourceNodes.OfType<AssetFileResourceNode>()).DisplayName);

            assets.HandleSearchTextChanged(file);
            await UntilAsync(() => assets.AssetResourceNodes.Count == 1);
            var found = Assert.Single(assets.AssetResourceNodes.OfType<AssetFileResourceNode>());
            Assert.Equal((file, AssetResourceType.Video, 2048), (found.DisplayName, found.FileType.Value, found.FileSize.Value));

            // A Video filter keeps the file and an Image filter drops it.
            await assets.SearchAssetResource(new SearchAsset { AssetResourceType = AssetResourceType.Video });
            Assert.Contains(assets.AssetResourceNodes, n => n.DisplayName == file);
            await assets.SearchAssetResource(new SearchAsset { AssetResourceType = AssetResourceType.Image });
            Assert.DoesNotContain(assets.AssetResourceNodes, n => n.DisplayName == file);
        }
    }
}
