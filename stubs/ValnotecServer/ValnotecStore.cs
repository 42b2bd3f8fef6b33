// Stand-in for the VALNOTEC server API and its cloud object storage; not the real server.
// The in-memory state of the stand-in: users and their devices (and version records and finished
// cases) come from the data file, everything else starts empty and lives only as long as the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using HashidsNet;

namespace ValnotecServer
{
    /// <summary>
    /// Users, sessions, folders, cases, resources, comments, jobs and uploaded metrics.
    /// Callers take <c>lock (store)</c> around every read or change.
    /// </summary>
    public class ValnotecStore
    {
        /// <summary>Folder kinds: 0 编辑中, 1 已完成, 2 云端 case trees; 3 the asset library.</summary>
        public const int AssetKind = 3;
        static readonly string[] rootNames = ["编辑中", "已完成", "云端病例", "我的文件"];
        static readonly Hashids hashids = new();

        public List<UserRecord> Users { get; } = [];
        public List<VersionRecord> Versions { get; } = [];
        public Dictionary<string, UserRecord> Tokens { get; } = [];
        public List<DirRecord> Dirs { get; } = [];
        public List<CaseRecord> Cases { get; } = [];
        public List<ResourceRecord> Resources { get; } = [];
        public List<CommentRecord> Comments { get; } = [];
        public List<ProcessorRecord> Processors { get; } = [];
        public List<MetricRecord> Metrics { get; } = [];

        /// <summary>
        /// Reads users (with their devices), optional version records and optional cases from the
        /// data file; each case goes into its author's 已完成 tree.
        /// </summary>
        public static ValnotecStore Load(string dataFile)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var data = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(dataFile), options);
            var store = new ValnotecStore();
            store.Users.AddRange(data.Users ?? []);
            store.Versions.AddRange(data.Versions ?? []);
            foreach (var c in data.Cases ?? [])
            {
                var user = store.Users.First(u => u.Mobile == c.UserName);
                c.AuthorId = PublicUserId(user);
                c.DirectoryId = store.Root(user, 1).Id;
                store.Cases.Add(c);
            }
            return store;
        }

        /// <summary>The user id as the client sees it: the numeric id as a hash id.</summary>
        public static string PublicUserId(UserRecord user) => hashids.Encode(user.Id);

        /// <summary>The root folder of a user's tree of the given kind, made on first use.</summary>
        public DirRecord Root(UserRecord user, int kind)
        {
            var root = Dirs.FirstOrDefault(d => d.Owner == user.Mobile && d.Kind == kind && d.ParentId == null);
            if (root == null)
            {
                root = new DirRecord { Id = Guid.NewGuid(), Name = rootNames[kind], Owner = user.Mobile, Kind = kind };
                Dirs.Add(root);
            }
            return root;
        }

        public DirRecord Dir(UserRecord user, Guid? id) => Dirs.FirstOrDefault(d => d.Id == id && d.Owner == user.Mobile);

        public CaseRecord Case(UserRecord user, Guid? id) => Cases.FirstOrDefault(c => c.Id == id && c.UserName == user.Mobile);

        /// <summary>The user's own case (none without a user), or anyone's case in an 已完成 tree.</summary>
        public CaseRecord SharedCase(UserRecord user, Guid? id) =>
            Cases.FirstOrDefault(c => c.Id == id && (c.UserName == user?.Mobile || Dirs.Any(d => d.Id == c.DirectoryId && d.Kind == 1)));

        /// <summary>The folder and every folder below it.</summary>
        public List<DirRecord> Subtree(DirRecord dir)
        {
            var all = new List<DirRecord> { dir };
            for (var i = 0; i < all.Count; i++)
            {
                all.AddRange(Dirs.Where(d => d.ParentId == all[i].Id));
            }
            return all;
        }

        /// <summary>Removes folders with everything they hold; roots are never removed.</summary>
        public void DeleteDirs(UserRecord user, IEnumerable<Guid> ids)
        {
            foreach (var dir in ids.Select(id => Dir(user, id)).Where(d => d != null && d.ParentId != null).ToList())
            {
                var ids_ = Subtree(dir).Select(d => d.Id).ToHashSet();
                foreach (var c in Cases.Where(c => ids_.Contains(c.DirectoryId)).ToList())
                {
                    DeleteCase(c);
                }
                Resources.RemoveAll(r => ids_.Contains(r.DirectoryId));
                Dirs.RemoveAll(d => ids_.Contains(d.Id));
            }
        }

        public void DeleteCase(CaseRecord c)
        {
            Cases.Remove(c);
            Comments.RemoveAll(m => m.PatientcaseId == c.Id);
        }

        public int KindOf(CaseRecord c) => Dirs.First(d => d.Id == c.DirectoryId).Kind;

        class DataFile
        {
            public List<UserRecord> Users { get; set; }
            public List<VersionRecord> Versions { get; set; }
            public List<CaseRecord> Cases { get; set; }
        }
    }

    public class UserRecord
    {
        public int Id { get; set; }
        public string Mobile { get; set; }
        /// <summary>Hex MD5 of the UTF-8 password, the sign the client sends at login.</summary>
        public string PasswordMd5 { get; set; }
        public List<DeviceRecord> Devices { get; set; } = [];
    }

    /// <summary>A signal source, named as the client's ObvoDexSignalInfo reads it.</summary>
    public class DeviceRecord
    {
        /// <summary>0 live (transmission), 1 playback, as the device list request's sourceType.</summary>
        [JsonPropertyName("sourceType")] public int SourceType { get; set; }
        [JsonPropertyName("IpAddress")] public string IpAddress { get; set; }
        [JsonPropertyName("port")] public int Port { get; set; }
        [JsonPropertyName("Sort")] public int Sort { get; set; }
        [JsonPropertyName("deviceName")] public string DeviceName { get; set; }
        [JsonPropertyName("userName")] public string UserName { get; set; }
        [JsonPropertyName("password")] public string Password { get; set; }
        [JsonPropertyName("channel")] public int Channel { get; set; }
        [JsonPropertyName("deviceID")] public string DeviceId { get; set; }
        [JsonPropertyName("catheterRoomName")] public string CatheterRoomName { get; set; }
        [JsonPropertyName("catheterRoomID")] public string CatheterRoomId { get; set; }
        [JsonPropertyName("backPlayChannel")] public int BackPlayChannel { get; set; }
        [JsonPropertyName("isCamera")] public bool IsCamera { get; set; }
    }

    public class VersionRecord
    {
        public string Platform { get; set; }
        public string ClientId { get; set; }
        public string Version { get; set; }
        public bool ForceUpdate { get; set; }
        public string Url { get; set; }
    }

    public class DirRecord
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public int Kind { get; set; }
        public string Owner { get; set; }
    }

    /// <summary>
    /// A case: the server keeps owner, folder and times; the fields the client edits are kept as
    /// the client sent them (materials are polymorphic on the client, so they are echoed as sent).
    /// </summary>
    public class CaseRecord
    {
        public Guid Id { get; set; }
        public string CaseName { get; set; }
        public string UserName { get; set; }
        public string AuthorId { get; set; }
        public Guid DirectoryId { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? LastEditTime { get; set; }
        public string Background { get; set; }
        public JsonNode BeginTime { get; set; }
        public JsonNode EndTime { get; set; }
        public JsonNode ShareStatus { get; set; }
        public JsonNode MakeStatus { get; set; }
        public JsonNode Materials { get; set; }
        public JsonNode ThumbTacks { get; set; }
    }

    public class ResourceRecord
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string CosKey { get; set; }
        public string ThumbnailCosKey { get; set; }
        public int FileType { get; set; }
        public int? FileSize { get; set; }
        public double? Duration { get; set; }
        public Guid DirectoryId { get; set; }
        public string Owner { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class CommentRecord
    {
        public Guid Id { get; set; }
        public Guid PatientcaseId { get; set; }
        public Guid? ThunmbtackId { get; set; }
        public string ContentText { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
        public DateTime CreateTime { get; set; }
    }

    /// <summary>A server-side pack job; Status 0 not started, 1 in progress, 2 succeeded, 3 failed.</summary>
    public class ProcessorRecord
    {
        public Guid ProcessorId { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public Guid? CaseId { get; set; }
        public int Status { get; set; }
        public int Progress { get; set; }
        public Guid? JobId { get; set; }
        public DateTime CreationTime { get; set; }
        [JsonIgnore] public string Owner { get; set; }
    }

    public class MetricRecord
    {
        public string UserName { get; set; }
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        public DateTime Time { get; set; }
    }
}
