/*
 * Tests for the local case-file layer, each run inside a LocalDataScope that owns a work folder
 * and a container. The first test creates a case file and checks the file, its materials folder
 * and its index entry. The second fills the created file through ResetPatientcase and reloads it
 * with LoadEbsx. It then edits the open file through CurrentEbsx.Worker and the DataAccessor, and
 * closes it with CloseEbsx. The open file is the state these calls share, so they only work
 * between LoadEbsx and CloseEbsx.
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
using Xunit;

namespace VALNOTEC.Tests.Data
{
    /// <summary>
    /// Tests in this collection run one after another, so they never touch the local data folder at
    /// the same time.
    /// </summary>
    [Collection(LocalDataCollection.Name)]
    public class CaseFileTests
    {
        [Fact]
        public void CreateEbsx_WritesCaseFileWithMaterialsFolderAndIndexEntry()
        {
            using var scope = new LocalDataScope();
            var id = Guid.NewGuid();

            // The case goes under the scope's work folder, in a folder named after the case.
            var worker = scope.Data.CreateEbsx(id, "病例A");

            var caseFolder = Path.Combine(scope.WorkFolder, "病例A");
            // The file takes the case name twice: WorkFolder/病例A/病例A.ebsx, with the materials
            // folder WorkFolder/病例A/病例A beside it.
            Assert.Equal(Path.Combine(caseFolder, "病例A.ebsx"), worker.ValnotecFile);
            Assert.True(Directory.Exists(Path.Combine(caseFolder, "病例A")));
            Assert.True(worker.TryGetSingle(out CoursewareInfo info));
            // A newly created file records version 2 and is not packed.
            Assert.Equal((2, false), (info.Version, info.IsPacked));
            var pcase = worker.GetSingle<PatientcaseDto>();
            Assert.Equal((id, "病例A"), (pcase.Id, pcase.CaseName));
            // Creating the file also adds it to the index, so its id finds the same path.
            Assert.True(scope.Data.MatchingValnotecFile(id, out var indexed));
            Assert.Equal(worker.ValnotecFile, indexed);
            // A second case under a name already used is refused, even with a new id.
            Assert.Throws<InvalidOperationException>(() => scope.Data.CreateEbsx(Guid.NewGuid(), "病例A"));
        }

        [Fact]
        public async Task OpenedCaseFile_IsEditedThroughEbsxWorker()
        {
            using var scope = new LocalDataScope();
            var id = Guid.NewGuid();
            var created = scope.Data.CreateEbsx(id, "病例B");
            var imageId = Guid.NewGuid();
            var detail = new PatientcaseDetailDto
            {
                Id = id,
                CaseName = "病例B",
                UserName = "13800000000",
                Materials =
                [
                    new FileMaterial { Id = imageId, Type = MaterialType.Image, PatientcaseId = id, Urls = { "13800000000/a.png" } },
                    new HikMaterial { Id = Guid.NewGuid(), Type = MaterialType.HikPlayback, PatientcaseId = id, IPAddress = "127.0.0.1", Port = 8000, Channel = 1 },
                ],
                ThumbTacks =
                [
                    new ThumbtackDetailDto { Id = Guid.NewGuid(), PatientcaseId = id, Time = new DateTime(2024, 1, 1, 8, 0, 0), MaterialLocations = [new MaterialLocationDto { MaterialId = imageId, IsHidden = true }] },
                ],
            };
            // ResetPatientcase writes the whole detail into the file, mapped with the container's
            // AutoMapper. That covers the case row, an image and a Hik material, and a thumbtack
            // with one hidden material location.
            created.ResetPatientcase(scope.Container.Resolve<IMapper>(), detail);

            // Loading makes this file the current one, and the checks below read back what the
            // reset wrote.
            scope.Data.LoadEbsx(created.ValnotecFile);
            var worker = scope.Data.CurrentEbsx.Worker;
            Assert.Equal(Path.Combine(scope.WorkFolder, "病例B", "病例B"), scope.Data.CurrentEbsx.MaterialsFolder);
            Assert.Equal("13800000000", worker.GetSingle<PatientcaseDto>().UserName);
            // The material list keeps each derived type, so the image comes back as a FileMaterial
            // with its URL and the Hik entry as a HikMaterial.
            Assert.Equal("13800000000/a.png", Assert.IsType<FileMaterial>(worker.GetMany<MaterialDto>(m => m.Type == MaterialType.Image).Single()).Urls.Single());
            Assert.Equal(8000, worker.GetMany<MaterialDto>().OfType<HikMaterial>().Single().Port);
            Assert.True(worker.GetMany<ThumbtackDetailDto>().Single().MaterialLocations.Single().IsHidden);

            var picture = Path.Combine(scope.Folder, "bg.png");
            File.WriteAllBytes(picture, [1, 2, 3]);
            // The picture is copied into the material store under a key that starts with the user
            // name, and GetMaterialFile turns that key back into a file with the same bytes.
            var pcase = await scope.Data.ChangeBackgroundPictureAsync("13800000000", picture);
            Assert.StartsWith("13800000000/", pcase.Background);
            Assert.Equal([1, 2, 3], File.ReadAllBytes(scope.Data.GetMaterialFile(pcase.Background)));
            // Only the two real keys are recorded and the null entry adds nothing. New records
            // start in FileSyncState.None.
            worker.PutFileSyncIfNotExist([pcase.Background, "13800000000/a.png", null]);
            var syncs = worker.GetMany<FileSyncInfo>();
            // The order is fixed by key, so the check does not depend on the order records are
            // stored in.
            Assert.Equal([pcase.Background, "13800000000/a.png"], syncs.Select(f => f.ObjectKey).OrderBy(k => k == pcase.Background ? 0 : 1));
            Assert.All(syncs, f => Assert.Equal(FileSyncState.None, f.State));

            // A rename changes both the open file's case and its index entry.
            scope.Data.RenamePatientcase(id, "病例C");
            Assert.Equal("病例C", worker.GetSingle<PatientcaseDto>().CaseName);
            Assert.Equal("病例C", scope.Data.ListEbsx(m => m.Id == id).Single().Name);

            scope.Data.CloseEbsx();
            // After CloseEbsx no file is loaded.
            Assert.False(scope.Data.IsLoaded);
        }
    }
}
