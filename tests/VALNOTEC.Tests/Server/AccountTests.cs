using System.Linq;
using System.Threading.Tasks;
using Autofac;
using VALNOTEC.Client;
using VALNOTEC.Core.Models;
using Xunit;

namespace VALNOTEC.Tests.Server
{
    public class AccountTests
    {
        [Fact]
        public async Task Login_SetsProfileAndConfig_WrongPasswordFails_LogoutClears()
        {
            using var container = await StandInServer.BuildAsync();
            var http = container.Resolve<HttpAccessor>();

            var wrong = await http.LoginAsync(StandInServer.Phone, "wrong");
            Assert.False(wrong.IsSuccessCode);
            Assert.False(http.IsLogin);

            var ok = await http.LoginAsync(StandInServer.Phone, StandInServer.Password);
            Assert.Equal("000000", ok.StatusCode);
            Assert.True(http.IsLogin);
            Assert.Equal(StandInServer.Phone, http.UserInfo.Mobile);
            Assert.False(string.IsNullOrEmpty(http.UserInfo.UserId));
            Assert.EndsWith("/cos/", http.ConfigValnotec.CosOptions.BaseUrl);
            // The licence answer of the stand-in grants nothing, and the client keeps that answer.
            Assert.False((await http.CheckAppAuth()).AppAuth);

            http.Logout();
            Assert.False(http.IsLogin);
            Assert.Null(http.LoginAccount);
        }

        [Fact]
        public async Task SignalList_IsTheLoggedInPhonesDevices()
        {
            using var container = await StandInServer.BuildAsync();
            var http = await StandInServer.LoginAsync(container);

            var live = await http.GetSignalListAsync(StandInServer.Phone, false);
            var playback = await http.GetSignalListAsync(StandInServer.Phone, true);
            var other = await http.GetSignalListAsync("13800000002", false);

            Assert.Equal(["导管室1-摄像机", "导管室1-造影"], live.Data.Select(d => d.DeviceName));
            Assert.Equal("导管室1-回放", Assert.Single(playback.Data).DeviceName);
            Assert.False(other.IsSuccessCode);
        }
    }
}
