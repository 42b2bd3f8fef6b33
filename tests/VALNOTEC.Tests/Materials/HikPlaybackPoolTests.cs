using Autofac;
using VALNOTEC.Client;
using Xunit;

namespace VALNOTEC.Tests.Materials
{
    /// <summary>
    /// The material registrations as the program makes them. The material view models, the
    /// factory's type switch and the pool's items hold WPF types (strokes, images), which cannot
    /// load here, so only the pool's sharing across tiles is tested.
    /// </summary>
    public class HikPlaybackPoolTests
    {
        [Fact]
        public void Every_tile_scope_gets_the_one_playback_pool()
        {
            using var container = new ContainerBuilder().TryAddMaterials().Build();
            using var tile = container.BeginLifetimeScope();

            Assert.Same(container.Resolve<HikPlaybackPool>(), tile.Resolve<HikPlaybackPool>());
        }
    }
}
