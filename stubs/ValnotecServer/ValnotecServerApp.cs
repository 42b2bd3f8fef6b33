// Stand-in for the VALNOTEC server API and its cloud object storage; not the real server.
// It answers the paths the client's HttpAccessor/HttpClientBase call, in the client's envelope
// {StatusCode "000000" or an error code, StatusMessage, Data} with PascalCase names, and keeps the
// objects that the client's cloud storage accessor puts and gets under /cos/{key}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ValnotecServer
{
    /// <summary>The envelope every API answer is wrapped in.</summary>
    public record Envelope(string StatusCode, string StatusMessage, object Data);

    public static class ValnotecServerApp
    {
        public const string OkCode = "000000";
        public const string BadRequestCode = "400001";
        public const string NotLoginCode = "401001";
        public const string WrongPasswordCode = "401002";
        public const string ForbiddenCode = "403001";
        public const string NotFoundCode = "404001";

        /// <summary>
        /// Builds the server on a loopback address (port 0 picks a free one; read <c>app.Urls</c>
        /// after StartAsync), seeded from the data file, keeping objects in the store folder.
        /// The store is registered as a singleton <see cref="ValnotecStore"/>.
        /// </summary>
        public static WebApplication Build(string url, string dataFile, string storeFolder)
        {
            if (!new Uri(url).IsLoopback)
                throw new ArgumentException("The stand-in listens on a loopback address only: " + url);
            var store = ValnotecStore.Load(dataFile);
            var objects = Path.GetFullPath(storeFolder);
            Directory.CreateDirectory(objects);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = [], ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton(store);
            // PascalCase names as the client's DTOs; nulls left out, so a client value type keeps its default.
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            });
            var app = builder.Build();

            var open = app.MapGroup("/api/server");
            var api = app.MapGroup("/api/server").AddEndpointFilter(async (ctx, next) =>
            {
                var user = UserOf(store, ctx.HttpContext);
                if (user == null)
                    return Results.Json(Fail(NotLoginCode, "未登录或登录已失效"), statusCode: 401);
                ctx.HttpContext.Items[typeof(UserRecord)] = user;
                return await next(ctx);
            });
            var vc = api.MapGroup("/valnotec");

            MapAccount(open, api, store);
            MapCases(open, vc, store);
            MapShare(app, store);
            MapDirectories(vc, store);
            MapAssets(vc, store);
            MapOthers(open, api, vc, store);
            MapObjects(app, objects);
            return app;
        }

        #region account, config, devices, versions, licence

        static void MapAccount(RouteGroupBuilder open, RouteGroupBuilder api, ValnotecStore s)
        {
            open.MapPost("/account/login", (LoginRequest r) =>
            {
                lock (s)
                {
                    var user = s.Users.FirstOrDefault(u => u.Mobile == r.Phone);
                    if (user == null || string.IsNullOrEmpty(r.Password)
                        || !string.Equals(user.PasswordMd5, r.Password, StringComparison.OrdinalIgnoreCase))
                        return Fail(WrongPasswordCode, "手机号或密码错误");
                    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                    s.Tokens[token] = user;
                    return Ok(new { AccessToken = token });
                }
            });

            api.MapGet("/profile/info", (HttpContext h) =>
            {
                var user = Me(h);
                return Ok(new { UserId = ValnotecStore.PublicUserId(user), user.Mobile });
            });

            api.MapGet("/console/conf/valnotec", (HttpContext h) =>
            {
                var site = $"{h.Request.Scheme}://{h.Request.Host}";
                return Ok(new { CosOptions = new { BaseUrl = site + "/cos/" }, CommunityWebSite = site + "/community" });
            });

            api.MapPost("/obvodex/device/list", (DeviceListRequest r, HttpContext h) =>
            {
                var user = Me(h);
                if (r.Phone != user.Mobile)
                    return Fail(ForbiddenCode, "只能查询本人的设备");
                lock (s)
                    return Ok(user.Devices.Where(d => d.SourceType == r.SourceType).OrderBy(d => d.Sort).ToList());
            });

            open.MapPost("/version/last", (VersionRequest r) =>
            {
                lock (s)
                {
                    var v = s.Versions.LastOrDefault(v => v.Platform == r.Platform && v.ClientId == r.ClientId);
                    return v == null ? Fail(NotFoundCode, "没有版本信息") : Ok(new { v.Version, v.ForceUpdate, v.Url });
                }
            });

            // A licence answer: the stand-in grants nothing.
            open.MapGet("/auth/app-manage", () => Ok(new { AppAuth = false, LogoAuth = false }));
        }

        #endregion

        #region cases

        static void MapCases(RouteGroupBuilder open, RouteGroupBuilder vc, ValnotecStore s)
        {
            vc.MapGet("/patientcase", (HttpContext h, string patientcaseId = null) =>
            {
                lock (s)
                {
                    var c = s.Case(Me(h), G(patientcaseId));
                    return c == null ? Fail(NotFoundCode, "病例不存在") : Ok(CaseDto(c));
                }
            });

            vc.MapPost("/patientcase", (CaseRequest r, HttpContext h) =>
            {
                var user = Me(h);
                if (string.IsNullOrWhiteSpace(r.Name))
                    return Fail(BadRequestCode, "病例名称不能为空");
                lock (s)
                {
                    var dir = r.DirectoryId == null ? s.Root(user, 0) : s.Dir(user, r.DirectoryId);
                    if (dir == null || dir.Kind == ValnotecStore.AssetKind)
                        return Fail(NotFoundCode, "目录不存在");
                    var c = new CaseRecord
                    {
                        Id = Guid.NewGuid(), CaseName = r.Name, UserName = user.Mobile, AuthorId = ValnotecStore.PublicUserId(user),
                        DirectoryId = dir.Id, CreateTime = DateTime.Now,
                    };
                    s.Cases.Add(c);
                    return Ok(CaseDto(c));
                }
            });

            vc.MapPost("/patientcase/delete", (CaseRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    var c = s.Case(Me(h), r.Id);
                    if (c == null)
                        return Fail(NotFoundCode, "病例不存在");
                    s.DeleteCase(c);
                    return Ok();
                }
            });

            vc.MapPost("/patientcase/rename", (CaseRequest r, HttpContext h) =>
            {
                if (string.IsNullOrWhiteSpace(r.Name))
                    return Fail(BadRequestCode, "病例名称不能为空");
                lock (s)
                {
                    var c = s.Case(Me(h), r.Id);
                    if (c == null)
                        return Fail(NotFoundCode, "病例不存在");
                    c.CaseName = r.Name;
                    return Ok();
                }
            });

            vc.MapPost("/patientcase/move", (CaseRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    var c = s.Case(Me(h), r.CaseId);
                    var dir = s.Dir(Me(h), r.DirectoryId);
                    if (c == null || dir == null || dir.Kind == ValnotecStore.AssetKind)
                        return Fail(NotFoundCode, "病例或目录不存在");
                    c.DirectoryId = dir.Id;
                    return Ok();
                }
            });

            // Server-side pack: a job that copies the case into the chosen folder as a new case.
            vc.MapPost("/patientcase/download", (CaseRequest r, HttpContext h) =>
            {
                var user = Me(h);
                lock (s)
                {
                    var c = s.Case(user, r.CaseId);
                    var dir = s.Dir(user, r.DirectoryId);
                    if (c == null || dir == null || dir.Kind == ValnotecStore.AssetKind)
                        return Fail(NotFoundCode, "病例或目录不存在");
                    var job = new ProcessorRecord
                    {
                        ProcessorId = Guid.NewGuid(), JobId = Guid.NewGuid(), UserId = user.Id, Owner = user.Mobile,
                        Name = string.IsNullOrWhiteSpace(r.Name) ? c.CaseName : r.Name, CreationTime = DateTime.Now, Status = 1,
                    };
                    s.Processors.Add(job);
                    var copy = new CaseRecord
                    {
                        Id = Guid.NewGuid(), CaseName = job.Name, UserName = c.UserName, AuthorId = c.AuthorId, DirectoryId = dir.Id,
                        CreateTime = DateTime.Now, LastEditTime = c.LastEditTime, Background = c.Background,
                        BeginTime = c.BeginTime?.DeepClone(), EndTime = c.EndTime?.DeepClone(), ShareStatus = c.ShareStatus?.DeepClone(),
                        MakeStatus = c.MakeStatus?.DeepClone(), Materials = c.Materials?.DeepClone(), ThumbTacks = c.ThumbTacks?.DeepClone(),
                    };
                    s.Cases.Add(copy);
                    job.CaseId = copy.Id;
                    job.Status = 2;
                    job.Progress = 100;
                    return Ok(job);
                }
            });

            vc.MapGet("/patientcase/name", (HttpContext h, int caseType = 0, string name = null) =>
            {
                lock (s)
                    return Ok(s.Cases.Where(c => c.UserName == Me(h).Mobile && s.KindOf(c) == caseType
                            && c.CaseName.Contains(name ?? "", StringComparison.OrdinalIgnoreCase))
                        .Select(CaseItem).ToList());
            });

            // A finished case is read by whoever holds its share link, logged in or not.
            open.MapGet("/valnotec/patientcasedetail", (HttpContext h, string patientcaseId = null) =>
            {
                lock (s)
                {
                    var c = s.SharedCase(UserOf(s, h), G(patientcaseId));
                    return c == null ? Fail(NotFoundCode, "病例不存在") : Ok(DetailDto(c));
                }
            });

            vc.MapPost("/patientcasedetail", (DetailRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    var c = s.Case(Me(h), r.Id);
                    if (c == null)
                        return Fail(NotFoundCode, "病例不存在");
                    SetFields(c, r);
                    c.Materials = r.Materials;
                    c.ThumbTacks = r.ThumbTacks;
                    return Ok(CaseDto(c));
                }
            });
        }

        static void SetFields(CaseRecord c, DetailRequest r)
        {
            if (!string.IsNullOrWhiteSpace(r.CaseName))
                c.CaseName = r.CaseName;
            c.Background = r.Background;
            c.BeginTime = r.BeginTime;
            c.EndTime = r.EndTime;
            c.ShareStatus = r.ShareStatus;
            c.MakeStatus = r.MakeStatus;
            // Whole milliseconds, as the client's local index keeps the time.
            var now = DateTime.Now;
            c.LastEditTime = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
        }

        static object CaseDto(CaseRecord c) => new
        {
            c.Id, c.CaseName, c.UserName, c.AuthorId, c.Background, c.CreateTime, c.LastEditTime,
            c.BeginTime, c.EndTime, c.ShareStatus, c.MakeStatus, c.DirectoryId,
        };

        /// <summary>A case never saved has empty lists: the client inserts them as they come.</summary>
        static object DetailDto(CaseRecord c) => new
        {
            c.Id, c.CaseName, c.UserName, c.AuthorId, c.Background, c.CreateTime, c.LastEditTime,
            c.BeginTime, c.EndTime, c.ShareStatus, c.MakeStatus, c.DirectoryId,
            Materials = c.Materials ?? new JsonArray(), ThumbTacks = c.ThumbTacks ?? new JsonArray(),
        };

        /// <summary>The page ShareVALNOTEC_Address names (opened with ?patientcaseId=): the case's name.</summary>
        static void MapShare(WebApplication app, ValnotecStore s)
        {
            app.MapGet("/share", (string patientcaseId = null) =>
            {
                lock (s)
                {
                    var c = s.Cases.FirstOrDefault(c => c.Id == G(patientcaseId));
                    return c == null ? Results.NotFound()
                        : Results.Content($"<html><body>{WebUtility.HtmlEncode(c.CaseName)}</body></html>", "text/html; charset=utf-8");
                }
            });
        }

        static object CaseItem(CaseRecord c) => new { CaseId = c.Id, c.CaseName, c.UserName, c.DirectoryId, c.CreateTime, c.LastEditTime };

        #endregion

        #region folders

        static void MapDirectories(RouteGroupBuilder vc, ValnotecStore s)
        {
            vc.MapGet("/patientcase/directory", (HttpContext h, int caseType = 0, string directoryId = null) =>
            {
                if (caseType < 0 || caseType >= ValnotecStore.AssetKind)
                    return Fail(BadRequestCode, "病例库类型错误");
                lock (s)
                {
                    var dir = G(directoryId) == null ? s.Root(Me(h), caseType) : s.Dir(Me(h), G(directoryId));
                    return dir == null || dir.Kind != caseType ? Fail(NotFoundCode, "目录不存在") : Ok(CaseDirDto(s, dir));
                }
            });

            vc.MapPost("/patientcase/directory", (DirRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    var dir = Create(s, Me(h), r, 0);
                    return dir == null ? Fail(NotFoundCode, "上级目录不存在") : Ok(CaseDirDto(s, dir));
                }
            });

            vc.MapPost("/patientcase/directory/batchdelete", (DirRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    s.DeleteDirs(Me(h), (r.Ids ?? []).Where(id => s.Dir(Me(h), id)?.Kind < ValnotecStore.AssetKind));
                    return Ok();
                }
            });

            vc.MapPost("/patientcase/directory/update", (DirRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    var dir = s.Dir(Me(h), r.DirectoryId);
                    if (dir == null || dir.Kind == ValnotecStore.AssetKind)
                        return Fail(NotFoundCode, "目录不存在");
                    var error = Update(dir, r);
                    return error != null ? Fail(BadRequestCode, error) : Ok(CaseDirDto(s, dir));
                }
            });

            // The whole tree of one kind: 0..2 the case trees, 3 the asset library.
            vc.MapGet("/file/directory/all", (HttpContext h, int directoryType = 0) =>
            {
                if (directoryType < 0 || directoryType > ValnotecStore.AssetKind)
                    return Fail(BadRequestCode, "目录类型错误");
                lock (s)
                {
                    var root = s.Root(Me(h), directoryType);
                    return Ok(new { RootDirectory = DirItem(root), Directories = s.Subtree(root).Select(DirItem).ToList() });
                }
            });
        }

        /// <summary>A new folder under the given parent, or under the root of the kind without one.</summary>
        static DirRecord Create(ValnotecStore s, UserRecord user, DirRequest r, int rootKind)
        {
            if (string.IsNullOrWhiteSpace(r.Name))
                return null;
            var parent = r.ParentDirectoryId == null ? s.Root(user, rootKind) : s.Dir(user, r.ParentDirectoryId);
            if (parent == null || (parent.Kind == ValnotecStore.AssetKind) != (rootKind == ValnotecStore.AssetKind))
                return null;
            var dir = new DirRecord { Id = Guid.NewGuid(), Name = r.Name, ParentId = parent.Id, Kind = parent.Kind, Owner = user.Mobile };
            s.Dirs.Add(dir);
            return dir;
        }

        /// <summary>Renames the folder.</summary>
        static string Update(DirRecord dir, DirRequest r)
        {
            if (string.IsNullOrWhiteSpace(r.Name))
                return "目录名称不能为空";
            dir.Name = r.Name;
            return null;
        }

        static object DirItem(DirRecord d) => new { DirectoryId = d.Id, d.Name, ParentDirectoryId = d.ParentId };

        static object CaseDirDto(ValnotecStore s, DirRecord d) => new
        {
            DirectoryId = d.Id, d.Name, ParentDirectoryId = d.ParentId, CaseType = d.Kind,
            SubDirectorys = s.Dirs.Where(x => x.ParentId == d.Id)
                .Select(x => new { DirectoryId = x.Id, x.Name, ParentDirectoryId = x.ParentId, CaseType = x.Kind }).ToList(),
            Patientcases = s.Cases.Where(c => c.DirectoryId == d.Id).Select(CaseItem).ToList(),
        };

        #endregion

        #region asset library

        static void MapAssets(RouteGroupBuilder vc, ValnotecStore s)
        {
            const int asset = ValnotecStore.AssetKind;

            vc.MapGet("/file/directory", (HttpContext h, string directoryId = null) =>
            {
                lock (s)
                {
                    var dir = AssetDir(s, Me(h), directoryId);
                    return dir == null ? Fail(NotFoundCode, "目录不存在") : Ok(AssetDirDto(s, dir));
                }
            });

            vc.MapPost("/file/directory", (DirRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    var dir = Create(s, Me(h), r, asset);
                    return dir == null ? Fail(NotFoundCode, "上级目录不存在") : Ok(AssetDirDto(s, dir));
                }
            });

            vc.MapPost("/file/directory/batchdelete", (DirRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    var ids = (r.Ids ?? []).Where(id => s.Dir(Me(h), id)?.Kind == asset).ToList();
                    var parent = ids.Count == 0 ? null : s.Dir(Me(h), s.Dir(Me(h), ids[0]).ParentId);
                    s.DeleteDirs(Me(h), ids);
                    return Ok(parent == null ? null : AssetDirDto(s, parent));
                }
            });

            vc.MapPost("/file/directory/update", (DirRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    var dir = s.Dir(Me(h), r.DirectoryId);
                    if (dir == null || dir.Kind != asset)
                        return Fail(NotFoundCode, "目录不存在");
                    var error = Update(dir, r);
                    return error != null ? Fail(BadRequestCode, error) : Ok(AssetDirDto(s, dir));
                }
            });

            vc.MapGet("/resource/fileType", (HttpContext h, int fileType = 0) =>
            {
                lock (s)
                    return Ok(s.Resources.Where(x => x.Owner == Me(h).Mobile && x.FileType == fileType).Select(AssetFile).ToList());
            });

            vc.MapGet("/resource/name", (HttpContext h, string name = null) =>
            {
                lock (s)
                    return Ok(s.Resources.Where(x => x.Owner == Me(h).Mobile && x.Name.Contains(name ?? "", StringComparison.OrdinalIgnoreCase))
                        .Select(AssetFile).ToList());
            });

            vc.MapPost("/resource", (ResourceRequest r, HttpContext h) =>
            {
                if (string.IsNullOrWhiteSpace(r.FileCosKey) || string.IsNullOrWhiteSpace(r.Name))
                    return Fail(BadRequestCode, "资源地址和名称不能为空");
                lock (s)
                {
                    var dir = s.Dir(Me(h), r.DirectoryId);
                    if (dir == null || dir.Kind != asset)
                        return Fail(NotFoundCode, "目录不存在");
                    var x = new ResourceRecord
                    {
                        Id = Guid.NewGuid(), Name = r.Name, CosKey = r.FileCosKey, ThumbnailCosKey = r.ThumbnailCosKey, FileType = r.ResourceType,
                        FileSize = r.FileSize, Duration = r.Duration, DirectoryId = dir.Id, Owner = Me(h).Mobile, CreateTime = DateTime.Now,
                    };
                    s.Resources.Add(x);
                    return Ok(AssetFile(x));
                }
            });

            vc.MapPost("/resource/update", (ResourceRequest r, HttpContext h) =>
            {
                if (string.IsNullOrWhiteSpace(r.Name))
                    return Fail(BadRequestCode, "资源名称不能为空");
                lock (s)
                {
                    var x = Resource(s, Me(h), r.ResourceId);
                    var dir = s.Dir(Me(h), r.DirectoryId ?? x?.DirectoryId);
                    if (x == null || dir == null || dir.Kind != asset)
                        return Fail(NotFoundCode, "资源或目录不存在");
                    x.Name = r.Name;
                    x.CosKey = string.IsNullOrWhiteSpace(r.FileCosKey) ? x.CosKey : r.FileCosKey;
                    x.FileType = r.ResourceType;
                    x.FileSize = r.FileSize ?? x.FileSize;
                    x.DirectoryId = dir.Id;
                    return Ok(AssetDirDto(s, dir));
                }
            });

            vc.MapPost("/resource/delete", (ResourceRequest r, HttpContext h) =>
            {
                lock (s)
                {
                    var x = Resource(s, Me(h), r.Id);
                    if (x == null)
                        return Fail(NotFoundCode, "资源不存在");
                    s.Resources.Remove(x);
                    return Ok(AssetDirDto(s, s.Dir(Me(h), x.DirectoryId)));
                }
            });
        }

        static DirRecord AssetDir(ValnotecStore s, UserRecord user, string directoryId)
        {
            var dir = G(directoryId) == null ? s.Root(user, ValnotecStore.AssetKind) : s.Dir(user, G(directoryId));
            return dir?.Kind == ValnotecStore.AssetKind ? dir : null;
        }

        static ResourceRecord Resource(ValnotecStore s, UserRecord user, Guid? id) =>
            s.Resources.FirstOrDefault(x => x.Id == id && x.Owner == user.Mobile);

        static object AssetFile(ResourceRecord x) => new
        {
            ResourceId = x.Id, x.Name, Url = x.CosKey, Thumbnail = x.ThumbnailCosKey, x.FileType, x.FileSize, x.Duration,
            x.DirectoryId, x.CreateTime,
        };

        static object AssetDirDto(ValnotecStore s, DirRecord d) => new
        {
            DirectoryId = d.Id, d.Name, ParentDirectoryId = d.ParentId,
            SubDirectorys = s.Dirs.Where(x => x.ParentId == d.Id).Select(x => new { DirectoryId = x.Id, x.Name, ParentDirectoryId = x.ParentId }).ToList(),
            Resources = s.Resources.Where(x => x.DirectoryId == d.Id).Select(AssetFile).ToList(),
        };

        #endregion

        #region comments, processors, metrics, moments

        static void MapOthers(RouteGroupBuilder open, RouteGroupBuilder api, RouteGroupBuilder vc, ValnotecStore s)
        {
            vc.MapGet("/comment/page", (string patientcaseId = null, int pageIndex = 0, int pageSize = 20, string thunmbtackId = null) =>
            {
                lock (s)
                {
                    var all = s.Comments.Where(m => m.PatientcaseId == G(patientcaseId) && (G(thunmbtackId) == null || m.ThunmbtackId == G(thunmbtackId)))
                        .OrderBy(m => m.CreateTime).ToList();
                    var items = all.Skip(Math.Max(pageIndex, 0) * Math.Max(pageSize, 1)).Take(Math.Max(pageSize, 1)).Select(CommentItem).ToList();
                    return Ok(new { Items = items, TotalCount = all.Count, PageIndex = pageIndex, PageSize = pageSize });
                }
            });

            vc.MapPost("/comment", (CommentRequest r, HttpContext h) =>
            {
                if (string.IsNullOrWhiteSpace(r.ContentText))
                    return Fail(BadRequestCode, "评论内容不能为空");
                lock (s)
                {
                    if (!s.Cases.Any(c => c.Id == r.PatientcaseId))
                        return Fail(NotFoundCode, "病例不存在");
                    var m = new CommentRecord
                    {
                        Id = Guid.NewGuid(), PatientcaseId = r.PatientcaseId.Value, ThunmbtackId = r.ThunmbtackId, ContentText = r.ContentText,
                        UserName = Me(h).Mobile, UserId = ValnotecStore.PublicUserId(Me(h)), CreateTime = DateTime.Now,
                    };
                    s.Comments.Add(m);
                    return Ok(CommentItem(m));
                }
            });

            vc.MapGet("/processor/all", (HttpContext h) =>
            {
                lock (s)
                    return Ok(s.Processors.Where(p => p.Owner == Me(h).Mobile).OrderByDescending(p => p.CreationTime).ToList());
            });

            vc.MapPost("/processor/delete", (IdRequest r, HttpContext h) =>
            {
                lock (s)
                    return s.Processors.RemoveAll(p => p.ProcessorId == r.Id && p.Owner == Me(h).Mobile) == 0
                        ? Fail(NotFoundCode, "任务不存在") : Ok();
            });

            // Sent at exit, perhaps after logout: a token is taken when there is one.
            open.MapPost("/metric/upload", async (HttpRequest req) =>
            {
                if (!req.HasFormContentType)
                    return Fail(BadRequestCode, "没有上传文件");
                var files = (await req.ReadFormAsync()).Files.GetFiles("files");
                if (files.Count == 0)
                    return Fail(BadRequestCode, "没有上传文件");
                var user = UserOf(s, req.HttpContext);
                foreach (var file in files)
                {
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    lock (s)
                        s.Metrics.Add(new MetricRecord { UserName = user?.Mobile, FileName = file.FileName, Content = ms.ToArray(), Time = DateTime.Now });
                }
                return Ok();
            });

            api.MapPost("/moment", (MomentRequest r) =>
            {
                if (string.IsNullOrWhiteSpace(r.Title) || string.IsNullOrWhiteSpace(r.Video))
                    return Fail(BadRequestCode, "标题和视频不能为空");
                return Ok();
            });
        }

        static object CommentItem(CommentRecord m) => new
        {
            m.Id, m.PatientcaseId, m.ThunmbtackId, m.ContentText, m.UserName, m.UserId, m.CreateTime,
        };

        #endregion

        #region object store

        /// <summary>HEAD, GET and PUT of objects by key under /cos/, kept as files in the store folder.</summary>
        static void MapObjects(WebApplication app, string folder)
        {
            var types = new FileExtensionContentTypeProvider();
            string PathOf(string key)
            {
                var path = string.IsNullOrEmpty(key) ? null : Path.GetFullPath(Path.Combine(folder, key));
                return path != null && path.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : null;
            }

            app.MapMethods("/cos/{**key}", ["HEAD"], (string key, HttpResponse res) =>
            {
                var path = PathOf(key);
                if (path == null || !File.Exists(path))
                    return Results.NotFound();
                var info = new FileInfo(path);
                res.ContentLength = info.Length;
                res.Headers.LastModified = info.LastWriteTimeUtc.ToString("R");
                res.Headers.ETag = $"\"{info.Length:x}-{info.LastWriteTimeUtc.Ticks:x}\"";
                return Results.Ok();
            });

            app.MapGet("/cos/{**key}", (string key) =>
            {
                var path = PathOf(key);
                if (path == null || !File.Exists(path))
                    return Results.NotFound();
                return Results.File(path, types.TryGetContentType(path, out var type) ? type : "application/octet-stream", enableRangeProcessing: true);
            });

            app.MapPut("/cos/{**key}", async (string key, HttpRequest req) =>
            {
                var path = PathOf(key);
                if (path == null)
                    return Results.BadRequest();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temp = path + "." + Guid.NewGuid().ToString("N") + ".part";
                await using (var file = File.Create(temp))
                    await req.Body.CopyToAsync(file);
                File.Move(temp, path, true);
                var info = new FileInfo(path);
                req.HttpContext.Response.Headers.ETag = $"\"{info.Length:x}-{info.LastWriteTimeUtc.Ticks:x}\"";
                return Results.Ok();
            });
        }

        #endregion

        static Envelope Ok(object data = null) => new(OkCode, "成功", data);

        static Envelope Fail(string code, string message) => new(code, message, null);

        static Guid? G(string value) => Guid.TryParse(value, out var g) ? g : null;

        static UserRecord Me(HttpContext h) => (UserRecord)h.Items[typeof(UserRecord)];

        /// <summary>The user of the request's <c>Authorization: Bearer</c> token, or null.</summary>
        static UserRecord UserOf(ValnotecStore s, HttpContext h)
        {
            var header = h.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.Ordinal))
                return null;
            lock (s)
                return s.Tokens.GetValueOrDefault(header["Bearer ".Length..].Trim());
        }
    }

    public class LoginRequest
    {
        public string Phone { get; set; }
        public string Password { get; set; }
    }

    public class DeviceListRequest
    {
        public string Phone { get; set; }
        public int SourceType { get; set; }
    }

    public class VersionRequest
    {
        public string Platform { get; set; }
        public string ClientId { get; set; }
    }

    /// <summary>Case calls: create {name, directoryId}, delete {id}, rename {id, name}, move and pack {caseId, directoryId[, name]}.</summary>
    public class CaseRequest
    {
        public Guid? Id { get; set; }
        public Guid? CaseId { get; set; }
        public Guid? DirectoryId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The case detail put: edited fields kept as sent.</summary>
    public class DetailRequest
    {
        public Guid? Id { get; set; }
        public string CaseName { get; set; }
        public string Background { get; set; }
        public JsonNode BeginTime { get; set; }
        public JsonNode EndTime { get; set; }
        public JsonNode ShareStatus { get; set; }
        public JsonNode MakeStatus { get; set; }
        public JsonNode Materials { get; set; }
        public JsonNode ThumbTacks { get; set; }
    }

    public class DirRequest
    {
        public string Name { get; set; }
        public Guid? ParentDirectoryId { get; set; }
        public Guid? DirectoryId { get; set; }
        public Guid[] Ids { get; set; }
    }

    public class ResourceRequest
    {
        public Guid? Id { get; set; }
        public Guid? ResourceId { get; set; }
        public string FileCosKey { get; set; }
        public string ThumbnailCosKey { get; set; }
        public string Name { get; set; }
        public int ResourceType { get; set; }
        public int? FileSize { get; set; }
        public double? Duration { get; set; }
        public Guid? DirectoryId { get; set; }
    }

    public class CommentRequest
    {
        public Guid? PatientcaseId { get; set; }
        public string ContentText { get; set; }
        public Guid? ThunmbtackId { get; set; }
    }

    public class IdRequest
    {
        public Guid? Id { get; set; }
    }

    public class MomentRequest
    {
        public string Title { get; set; }
        public string Video { get; set; }
    }
}
