using System;
using Autofac;
using ObvoDex.HikLibrary.Wpf;
using Xunit;

namespace VALNOTEC.Tests.Hik
{
    /// <summary>
    /// The device of the shipped device file (hikdevices.json beside the tests), and the Hik
    /// services registered as the program registers them. The SDK is process-wide, so the Hik tests
    /// run one at a time.
    /// </summary>
    internal static class HikDevice
    {
        public const string Address = "127.0.0.1";
        public const int Port = 8000;
        public const string User = "admin";
        public const string Password = "hik12345";
        public static readonly DateTime Recorded = new DateTime(2026, 6, 1, 10, 0, 0);

        public static IContainer Container()
        {
            var builder = new ContainerBuilder();
            builder.TryAddHikService();
            return builder.Build();
        }
    }

    [CollectionDefinition("Hik", DisableParallelization = true)]
    public class HikCollection
    {
    }
}
