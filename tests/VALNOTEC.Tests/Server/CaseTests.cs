/*
 * Round-trips a patient case's detail against StandInServer: a new case's detail is put with a
 * background, a begin time, two kinds of material and a thumbtack, then read back and compared.
 */
using System;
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
        public async Task CaseDetail_PutThenGotBack()
        {
            using var container = await StandInServer.BuildAsync();
            var http = await StandInServer.LoginAsync(container);
            // A GUID in the name keeps the case unique.
            var pcase = await http.InsertPatientcaseAsync("病例" + Guid.NewGuid().ToString("N"));
            var materialId = Guid.NewGuid();

            // A FileMaterial and a HikMaterial are sent together; the read-back must return them
            // in this order with their concrete types and fields.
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
            // Throws on a failed put, so the read below runs only after the server accepted the
            // detail.
            put.EnsureSuccessStatusCode();

            var detail = (await http.GetPatientcaseDetailAsync(pcase.Id)).Data;
            Assert.Equal((StandInServer.Phone + "/bg.png", new DateTime(2024, 1, 1, 8, 0, 0)), (detail.Background, detail.BeginTime));
            // LastEditTime is not sent, so the server must set it.
            Assert.NotNull(detail.LastEditTime);
            Assert.Equal(2, detail.Materials.Count);
            var material = Assert.IsType<FileMaterial>(detail.Materials[0]);
            Assert.Equal([StandInServer.Phone + "/a.png"], material.Urls);
            Assert.Equal(("127.0.0.1", 33), (Assert.IsType<HikMaterial>(detail.Materials[1]).IPAddress, ((HikMaterial)detail.Materials[1]).Channel));
            Assert.Equal((materialId, "图片", MaterialType.Image), (material.Id, material.Name, material.Type));
            Assert.Equal(StandInServer.Phone + "/v.wav", Assert.Single(detail.ThumbTacks).VoiceUrl);
        }
    }
}
