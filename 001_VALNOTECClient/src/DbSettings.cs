/*
 * Holds the database file path, key and connection string. The two-argument constructor puts the
 * file name under Setting.DataDirectory's full path. It then builds the connection string from
 * Filename and Password entries. The parameterless constructor leaves all three properties null
 * until they are set.
 */
using VALNOTEC.Models;
using System.IO;

namespace VALNOTEC.Client
{
    public class DbSettings
    {
        public DbSettings()
        {
        }

        public DbSettings(string dbFileName, string key)
        {
            DbFile = Path.Combine(Setting.DataDirectory.FullName, dbFileName);
            Key = key;
            ConnectString = $"Filename={DbFile};Password={key}";
        }

        public string DbFile { get; set; }
        public string Key { get; set; }

        public string ConnectString { get; set; }
    }
}
