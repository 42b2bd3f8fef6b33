using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using VALNOTEC.Client;
using VALNOTEC.Client.Shared.Models;
using Xunit;

namespace VALNOTEC.Tests.Server
{
    public class AssetTests
    {
        [Fact]
        public async Task AssetFolderAndResource_CreatedAndFound()
        {
            using var container = await StandInServer.BuildAsync();
            var http = await StandInServer.LoginAsync(container);
            var root = (await http.GetMaterialLibraryDirectory()).Data;
            var name = "视频" + Guid.NewGuid().ToString("N");

            var folder = (await http.CreateMaterialLibraryDir("我的视频", root.DirectoryId)).Data;
            var file = (await http.CreateMaterialAssetFile(StandInServer.Phone + "/r.mp4", name, AssetResourceType.Video, 1024, folder.DirectoryId, 30, StandInServer.Phone + "/r.png")).Data;

            Assert.Equal(file.ResourceId, Assert.Single((await http.SearchMaterialAssetByFileName(name)).Data).ResourceId);
            Assert.Contains((await http.SearchMaterialAssetByFileType(AssetResourceType.Video)).Data, f => f.ResourceId == file.ResourceId);
            Assert.DoesNotContain((await http.SearchMaterialAssetByFileType(AssetResourceType.Image)).Data, f => f.ResourceId == file.ResourceId);
            var inFolder = (await http.GetMaterialLibraryDirectory(folder.DirectoryId)).Data;
            var listed = Assert.Single(inFolder.Resources);
            Assert.Equal((StandInServer.Phone + "/r.mp4", StandInServer.Phone + "/r.png", 1024, (int)AssetResourceType.Video), (listed.Url, listed.Thumbnail, listed.FileSize, listed.FileType));
            Assert.Contains((await http.GetMaterialLibraryDirectory()).Data.SubDirectorys, d => d.DirectoryId == folder.DirectoryId);
        }
    }
}
