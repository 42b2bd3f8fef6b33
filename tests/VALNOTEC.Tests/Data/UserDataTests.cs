/*
 * Tests for UserData, the per-user store behind the DataAccessor. A local device is inserted,
 * updated, mapped to a playback signal and deleted. A merge-task record is written twice and
 * removed, and a case file path is saved to history and found again by the case id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using AutoMapper;
using LiteDB;
using VALNOTEC.Client.Models;
using VALNOTEC.Core.Models;
using VALNOTEC.Models;
using Xunit;

namespace VALNOTEC.Tests.Data
{
    [Collection(LocalDataCollection.Name)]
    public class UserDataTests
    {
        [Fact]
        public void UserData_KeepsLocalDevicesMp4TasksAndHistory()
        {
            using var scope = new LocalDataScope();
            var users = scope.Data.UserData;

            var device = new LocalDeviceInfo { Id = ObjectId.NewObjectId(), IPAddress = "127.0.0.1", DPort = 8000, DCannel = 1, DeviceName = "设备1", DUserName = "admin", DPassword = "pw", DeviceType = LocalDeviceType.LOCAL };
            // Post inserts the device and Put then updates the stored record with the same Id.
            users.Post(device);
            device.DeviceName = "设备2";
            users.Put(device);
            var stored = Assert.Single(users.Get<LocalDeviceInfo>());
            Assert.Equal("设备2", stored.DeviceName);
            // AutoMapper turns a stored device into a playback signal, and a LOCAL device shows
            // the room name "本地信号".
            var signal = scope.Container.Resolve<IMapper>().Map<List<ObvoDexSignalInfo>>(users.Get<LocalDeviceInfo>()).Single();
            Assert.Equal(("127.0.0.1", 8000, 1, "设备2", "admin", "pw", "本地信号"),
                (signal.IpAddress, signal.Port, signal.Channel, signal.DeviceName, signal.UserName, signal.Password, signal.CatheterRoomName));
            users.Delete(stored);
            Assert.Empty(users.Get<LocalDeviceInfo>());

            var status = new DownloadStatus { Id = Guid.NewGuid(), CaseId = Guid.NewGuid(), CaseName = "病例A", Status = JobStatus.Completed, Progress = 100 };
            // Each Put builds a new record from the same status, and the store ends with one
            // record holding the later status, so Put replaces by key.
            users.Put(new LocalMergeCaseInfo(status));
            status.Status = JobStatus.Failed;
            users.Put(new LocalMergeCaseInfo(status));
            Assert.Equal(JobStatus.Failed, Assert.Single(users.Get<LocalMergeCaseInfo>()).Status);
            // The delete uses a new instance and still removes the stored one, so matching goes by
            // key, not by instance.
            users.Delete(new LocalMergeCaseInfo(status));
            Assert.Empty(users.Get<LocalMergeCaseInfo>());

            var caseId = Guid.NewGuid();
            var caseFile = Path.Combine(scope.Folder, "a.ebsx");
            // The file is created on disk before its path is saved to history.
            File.WriteAllText(caseFile, "");
            users.SaveHistory(caseId, caseFile);
            Assert.True(users.MatchingValnotecHistory(caseId, out var found));
            Assert.Equal(caseFile, found);
        }
    }
}
