/*
 * Checks that the signal list for the logged-in phone holds that account's devices, split by the
 * playback flag, and that another phone number is refused.
 */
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
        public async Task SignalList_IsTheLoggedInPhonesDevices()
        {
            using var container = await StandInServer.BuildAsync();
            var http = await StandInServer.LoginAsync(container);

            var live = await http.GetSignalListAsync(StandInServer.Phone, false);
            var playback = await http.GetSignalListAsync(StandInServer.Phone, true);
            var other = await http.GetSignalListAsync("13800000002", false);

            // Live devices are compared in order; the playback list has exactly one device.
            Assert.Equal(["导管室1-摄像机", "导管室1-造影"], live.Data.Select(d => d.DeviceName));
            Assert.Equal("导管室1-回放", Assert.Single(playback.Data).DeviceName);
            Assert.False(other.IsSuccessCode);
        }
    }
}
