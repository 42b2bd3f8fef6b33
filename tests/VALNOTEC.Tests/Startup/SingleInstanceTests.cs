/*
 * Checks that only the first TryListen on a name gets a channel, the second getting null, and that
 * arguments sent from a later launch reach the first one's callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SunTaiLibrary;
using Xunit;

namespace VALNOTEC.Tests.Startup
{
    public class SingleInstanceTests
    {
        [Fact]
        public async Task A_later_launch_hands_its_arguments_to_the_first()
        {
            // The GUID keeps the name from clashing with other runs.
            var name = "VALNOTEC.Tests_" + Guid.NewGuid().ToString("N");
            var received = new TaskCompletionSource<IList<string>>();
            using var first = SingleInstanceChannel.TryListen(name, args => received.TrySetResult(args));
            Assert.NotNull(first);

            Assert.Null(SingleInstanceChannel.TryListen(name, args => { }));
            Assert.True(SingleInstanceChannel.Send(name, ["/cases/A/A.ebsx"]));

            Assert.Equal(["/cases/A/A.ebsx"], await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }
    }
}
