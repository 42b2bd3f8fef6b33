using System;
using System.IO;
using Autofac;
using VALNOTEC.Client;
using VALNOTEC.Models;
using Xunit;

namespace VALNOTEC.Tests.Data
{
    /// <summary>
    /// The local data tests change process-wide settings (the case folder, the user database), so
    /// they run one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class LocalDataCollection
    {
        public const string Name = "LocalData";
    }

    /// <summary>
    /// A temporary case folder and user database, and the container registrations the program
    /// uses for its local data. Disposing restores the case folder setting and removes the folder.
    /// </summary>
    public sealed class LocalDataScope : IDisposable
    {
        private readonly string caseFolderSetting = Setting.Config.PatientcaseSaveDir;

        public LocalDataScope()
        {
            Folder = Path.Combine(Path.GetTempPath(), "valnotec-tests", Guid.NewGuid().ToString("N"));
            WorkFolder = Path.Combine(Folder, "cases");
            Directory.CreateDirectory(WorkFolder);
            Setting.Config.PatientcaseSaveDir = WorkFolder;
            Bag.UserDbFile = Path.Combine(Folder, "user.db");

            var builder = new ContainerBuilder();
            builder.TryAddDataAccessor();
            Container = builder.Build();
            Data = Container.Resolve<DataAccessor>();
        }

        public string Folder { get; }
        public string WorkFolder { get; }
        public IContainer Container { get; }
        public DataAccessor Data { get; }

        public void Dispose()
        {
            Container.Dispose();
            Setting.Config.PatientcaseSaveDir = caseFolderSetting;
            Directory.Delete(Folder, true);
        }
    }
}
