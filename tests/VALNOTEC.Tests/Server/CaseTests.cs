using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using VALNOTEC.Client;
using VALNOTEC.Core.Models;
using Xunit;

namespace VALNOTEC.Tests.Server
{
    public class CaseTests
    {
        [Fact]
        public async Task CaseFolderTree_CaseCreatedRenamedMovedAndDeleted()
        {
            using var container = await StandInServer.BuildAsync();
            var http = await StandInServer.LoginAsync(container);
            var root = (await http.GetPatientcaseDirectoryAsync(PatientDirType.编辑中, null)).Data;
            var name = "病例" + Guid.NewGuid().ToString("N");

            var folder = (await http.CreatePatientcaseDirectory(root.DirectoryId, "文件夹")).Data;
            var pcase = await http.InsertPatientcaseAsync(name, root.DirectoryId);
            (await http.CaseRenameAsync(pcase.Id, name + "改")).EnsureSuccessStatusCode();
            (await http.MovePatientDirAsync(pcase.Id, folder.DirectoryId)).EnsureSuccessStatusCode();

            var inFolder = (await http.GetPatientcaseDirectoryAsync(PatientDirType.编辑中, folder.DirectoryId)).Data;
            Assert.Equal(name + "改", Assert.Single(inFolder.Patientcases).CaseName);
            Assert.Contains((await http.GetPatientcaseDirectoryAsync(PatientDirType.编辑中, null)).Data.SubDirectorys, d => d.DirectoryId == folder.DirectoryId);
            Assert.Equal(pcase.Id, Assert.Single((await http.SearchPatientcase(PatientDirType.编辑中, name)).Data).CaseId);

            (await http.DeletePatientcaseAsync(pcase.Id)).EnsureSuccessStatusCode();
            (await http.DeletePatientcaseDirectory(folder.DirectoryId)).EnsureSuccessStatusCode();
            // A refused call throws the server's code from the envelope.
            var missing = await Assert.ThrowsAsync<HttpResposeStatusException>(() => http.GetPatientcaseAsync(pcase.Id));
            Assert.Equal("404001", missing.StatusCode);
            Assert.DoesNotContain((await http.GetPatientcaseDirectoryAsync(PatientDirType.编辑中, null)).Data.SubDirectorys, d => d.DirectoryId == folder.DirectoryId);
        }

        [Fact]
        public async Task CaseDetail_PutThenGotBack()
        {
            using var container = await StandInServer.BuildAsync();
            var http = await StandInServer.LoginAsync(container);
            var pcase = await http.InsertPatientcaseAsync("病例" + Guid.NewGuid().ToString("N"));
            var materialId = Guid.NewGuid();

            var put = await http.PutPatientcaseDetailAsync(new PatientcaseDetailPutRequest
            {
                Id = pcase.Id,
                CaseName = pcase.CaseName,
                Background = StandInServer.Phone + "/bg.png",
                BeginTime = new DateTime(2024, 1, 1, 8, 0, 0),
                Materials = [new FileMaterial { Id = materialId, Name = "图片", Type = MaterialType.Image, PatientcaseId = pcase.Id, Urls = { StandInServer.Phone + "/a.png" } },
                    new HikMaterial { Id = Guid.NewGuid(), Type = MaterialType.HikPlayback, IPAddress = "127.0.0.1", Channel = 33 }],
                ThumbTacks = [new ThumbtackDetailDto { Id = Guid.NewGuid(), Name = "图钉", VoiceUrl = StandInServer.Phone + "/v.wav" }],
            });
            put.EnsureSuccessStatusCode();

            var detail = (await http.GetPatientcaseDetailAsync(pcase.Id)).Data;
            Assert.Equal((StandInServer.Phone + "/bg.png", new DateTime(2024, 1, 1, 8, 0, 0)), (detail.Background, detail.BeginTime));
            Assert.NotNull(detail.LastEditTime);
            Assert.Equal(2, detail.Materials.Count);
            var material = Assert.IsType<FileMaterial>(detail.Materials[0]);
            Assert.Equal([StandInServer.Phone + "/a.png"], material.Urls);
            Assert.Equal(("127.0.0.1", 33), (Assert.IsType<HikMaterial>(detail.Materials[1]).IPAddress, ((HikMaterial)detail.Materials[1]).Channel));
            Assert.Equal((materialId, "图片", MaterialType.Image), (material.Id, material.Name, material.Type));
            Assert.Equal(StandInServer.Phone + "/v.wav", Assert.Single(detail.ThumbTacks).VoiceUrl);
        }

        [Fact]
        public async Task Comment_PostedAndPaged()
        {
            using var container = await StandInServer.BuildAsync();
            var http = await StandInServer.LoginAsync(container);
            var pcase = await http.InsertPatientcaseAsync("病例" + Guid.NewGuid().ToString("N"));
            var thumbtackId = Guid.NewGuid();

            (await http.PostCaseCommentAsync(pcase.Id, "整体评论", null)).EnsureSuccessStatusCode();
            var posted = (await http.PostCaseCommentAsync(pcase.Id, "图钉评论", thumbtackId)).Data;

            var all = (await http.GetCaseCommentAsync(pcase.Id, null)).Data;
            var pinned = (await http.GetCaseCommentAsync(pcase.Id, thumbtackId)).Data;
            Assert.Equal(["整体评论", "图钉评论"], all.Items.Select(c => c.ContentText));
            Assert.Equal(2, all.TotalCount);
            Assert.Equal(posted.Id, Assert.Single(pinned.Items).Id);
            Assert.Equal(StandInServer.Phone, posted.UserName);
        }

        [Fact]
        public async Task Processors_ListedAndDeleted()
        {
            using var container = await StandInServer.BuildAsync();
            var http = await StandInServer.LoginAsync(container);
            var pcase = await http.InsertPatientcaseAsync("病例" + Guid.NewGuid().ToString("N"));
            var cloudRoot = (await http.GetPatientcaseDirectoryAsync(PatientDirType.Cloud, null)).Data;

            (await http.CreateRemotePackPatientcaseAsync(cloudRoot.DirectoryId, pcase.Id, pcase.CaseName + "打包")).EnsureSuccessStatusCode();
            var processor = (await http.QueryProcessorsAsync()).Data.First(p => p.Name == pcase.CaseName + "打包");
            Assert.NotNull(processor.CaseId);

            Assert.True((await http.DeleteProcessorAsync(processor.ProcessorId)).IsSuccessCode);
            Assert.DoesNotContain((await http.QueryProcessorsAsync()).Data, p => p.ProcessorId == processor.ProcessorId);
            Assert.False((await http.DeleteProcessorAsync(processor.ProcessorId)).IsSuccessCode);
        }
    }
}
