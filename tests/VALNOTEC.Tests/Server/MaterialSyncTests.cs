/*
 * Pushes a case's files to object storage and pulls them back into an emptied materials folder,
 * using a real local data store under LocalDataScope and StandInServer. The case gets an image, a
 * music file and a thumbtack voice, each written locally under its key's FileName, plus a
 * background set through ChangeBackgroundPictureAsync. The push must mark every sync row Done and
 * leave each key in storage.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Autofac;
using VALNOTEC.Client;
using VALNOTEC.Client.Models;
using VALNOTEC.Core.Models;
using VALNOTEC.Tests.Data;
using VALNOTEC.Widgets;
using Xunit;

namespace VALNOTEC.Tests.Server
{
    /// <summary>
    /// Joins LocalDataCollection so it never runs in parallel with the collection's other tests.
    /// </summary>
    [Collection(LocalDataCollection.Name)]
    public class MaterialSyncTests
    {
        [Fact]
        public async Task CaseFiles_PushedToStorage_ThenPulledIntoEmptyMaterialsFolder()
        {
            using var scope = new LocalDataScope();
            using var container = await StandInServer.BuildAsync(new ContainerBuilder().TryAddDataAccessor());
            var http = await StandInServer.LoginAsync(container);
            var data = container.Resolve<DataAccessor>();
            var cos = container.Resolve<CosAccessor>();
            var sync = container.Resolve<MaterialSyncAccessor>();

            var id = Guid.NewGuid();
            // Keys are the phone, a slash and a new GUID with the extension, so each run stores
            // fresh objects.
            string Key(string ext) => StandInServer.Phone + "/" + Guid.NewGuid().ToString("N") + ext;
            var (image, music, voice) = (Key(".png"), Key(".mp3"), Key(".wav"));
            var created = data.CreateEbsx(id, "同步病例");
            created.ResetPatientcase(container.Resolve<IMapper>(), new PatientcaseDetailDto
            {
                Id = id,
                CaseName = "同步病例",
                Materials =
                [
                    new FileMaterial { Id = Guid.NewGuid(), Type = MaterialType.Image, PatientcaseId = id, Urls = { image } },
                    new FileMaterial { Id = Guid.NewGuid(), Type = MaterialType.音乐, PatientcaseId = id, Urls = { music } },
                ],
                ThumbTacks = [new ThumbtackDetailDto { Id = Guid.NewGuid(), PatientcaseId = id, VoiceUrl = voice }],
            });
            data.LoadEbsx(created.ValnotecFile);
            var folder = data.CurrentEbsx.MaterialsFolder;
            foreach (var key in new[] { image, music, voice })
                File.WriteAllText(Path.Combine(folder, new FileObjectKey(key).FileName), key);
            var picture = Path.Combine(scope.Folder, "bg.png");
            File.WriteAllText(picture, "背景");
            var background = (await data.ChangeBackgroundPictureAsync(http.UserInfo.Mobile, picture)).Background;
            // Only three keys are queued here; the fourth row expected after the push is the
            // background's.
            data.CurrentEbsx.Worker.PutFileSyncIfNotExist([image, music, voice]);

            await sync.CheckSyncPushFilesAsync();

            var rows = data.CurrentEbsx.Worker.GetMany<FileSyncInfo>().ToList();
            Assert.Equal(4, rows.Count);
            Assert.All(rows, r => Assert.Equal(FileSyncState.Done, r.State));
            Assert.All(new[] { background, image, music, voice }, k => Assert.NotNull(cos.HeadObject(k)));

            // With the folder emptied, every file present after the pull came from storage.
            foreach (var file in Directory.GetFiles(folder))
                File.Delete(file);
            await sync.CheckSyncPullFilesAsync();

            // Pull brings back the background, the music and the pin voice; other files stay remote.
            var pulled = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n);
            Assert.Equal(new[] { background, music, voice }.Select(k => new FileObjectKey(k).FileName).OrderBy(n => n), pulled);
            Assert.Equal(music, File.ReadAllText(Path.Combine(folder, new FileObjectKey(music).FileName)));
            // The background, read through GetMaterialFile, must hold the picture's original text.
            Assert.Equal("背景", File.ReadAllText(data.GetMaterialFile(background)));
        }
    }
}
