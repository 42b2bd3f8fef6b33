// Stand-in for the MP4 case maker (ValnotecCaseMaker.exe) and its SignalR hub; not the real maker.
// It writes each export job's MP4 with the ffmpeg program: the case's span, from its first pin to its
// last, on the case's background picture (black without one); it composes none of the materials.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ValnotecCaseMaker
{
    /// <summary>
    /// "AddPatientcase" starts a job that reports Ready with its progress (100 once the file is at
    /// outputPath), then Completed, or Failed with the reason; "CancelPatientcase" ends a job (known
    /// or not) with Cancel, so the client drops its record.
    /// </summary>
    public class CaseMakerHub : Hub
    {
        public const string Path = "/hubs/casemaker";

        /// <summary>Status numbers as the client's JobStatus has them.</summary>
        private const int Ready = 1, Completed = 2, Failed = 3, Cancel = 5;

        private static readonly ConcurrentDictionary<Guid, CancellationTokenSource> jobs = new();
        private readonly IHubContext<CaseMakerHub> hub;

        public CaseMakerHub(IHubContext<CaseMakerHub> hub)
        {
            this.hub = hub;
        }

        /// <summary>
        /// Builds the maker on a loopback address (port 0 picks a free one; read <c>app.Urls</c>
        /// after StartAsync).
        /// </summary>
        public static WebApplication Build(string url)
        {
            if (!new Uri(url).IsLoopback)
                throw new ArgumentException("The stand-in listens on a loopback address only: " + url);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = [], ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSignalR();
            var app = builder.Build();
            app.MapHub<CaseMakerHub>(Path);
            return app;
        }

        public Guid AddPatientcase(JsonElement patientcase)
        {
            var job = Guid.NewGuid();
            string Text(string name) => patientcase.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
            var caseId = Guid.TryParse(Text("id"), out var g) ? g : Guid.Empty;
            var name = Text("caseName");
            // The maker reports the author by the numeric user id behind the case's hash id.
            var author = new HashidsNet.Hashids().Decode(Text("authorId") ?? "");
            var user = author.Length > 0 ? author[0].ToString() : null;
            var output = Text("outputPath");
            var times = patientcase.TryGetProperty("thumbTacks", out var t) && t.ValueKind == JsonValueKind.Array
                ? t.EnumerateArray().Select(p => p.TryGetProperty("time", out var x) && x.TryGetDateTime(out var d) ? d : (DateTime?)null).OfType<DateTime>().ToList()
                : [];
            var seconds = times.Count == 0 ? 1 : Math.Max(1, (times.Max() - times.Min()).TotalSeconds);
            var client = hub.Clients.Client(Context.ConnectionId);
            var cancel = jobs[job] = new CancellationTokenSource();
            object Status(int status, int progress, string message = null) => new
            {
                Id = job, UserId = user, CaseId = caseId, CaseName = name, Status = status, Progress = progress, SavePath = output, Message = message
            };
            _ = Task.Run(async () =>
            {
                try
                {
                    await client.SendAsync("UpdataDownloadStatus", Status(Ready, 0));
                    await RenderAsync(output, Text("background"), seconds, p => client.SendAsync("UpdataDownloadStatus", Status(Ready, p)), cancel.Token);
                    await client.SendAsync("UpdataDownloadStatus", Status(Ready, 100));
                    await client.SendAsync("UpdataDownloadStatus", Status(Completed, 100));
                }
                catch (OperationCanceledException) when (cancel.IsCancellationRequested)
                {
                    await client.SendAsync("UpdataDownloadStatus", Status(Cancel, 0, "任务已取消"));
                }
                catch (Exception e)
                {
                    await client.SendAsync("UpdataDownloadStatus", Status(Failed, 0, e.Message));
                }
                finally
                {
                    jobs.TryRemove(job, out _);
                }
            });
            return job;
        }

        public async Task CancelPatientcase(Guid taskId)
        {
            if (jobs.TryGetValue(taskId, out var cancel))
            {
                cancel.Cancel();
                return;
            }
            await Clients.Caller.SendAsync("UpdataDownloadStatus", new { Id = taskId, Status = Cancel, Progress = 0 });
        }

        /// <summary>
        /// Writes the seconds of the picture (black without one) with ffmpeg to a file beside the output,
        /// which is moved to the output when complete, reporting each whole percent done below 100;
        /// throws with ffmpeg's message when it fails. A cancelled or failed job leaves no file.
        /// </summary>
        private static async Task RenderAsync(string output, string picture, double seconds, Func<int, Task> report, CancellationToken cancel)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(output)));
            var part = output + ".part";
            var info = new ProcessStartInfo("ffmpeg") { RedirectStandardOutput = true, RedirectStandardError = true };
            string[] input = File.Exists(picture) ? ["-loop", "1", "-framerate", "25", "-i", picture] : ["-f", "lavfi", "-i", "color=c=black:s=1920x1080:r=25"];
            foreach (var arg in (string[])["-y", "-v", "error", "-nostats", "-progress", "pipe:1", .. input,
                "-t", seconds.ToString(CultureInfo.InvariantCulture), "-pix_fmt", "yuv420p", "-f", "mp4", part])
            {
                info.ArgumentList.Add(arg);
            }
            using var ffmpeg = Process.Start(info);
            var errors = ffmpeg.StandardError.ReadToEndAsync();
            try
            {
                var done = 0;
                while (await ffmpeg.StandardOutput.ReadLineAsync(cancel) is { } line)
                {
                    if (line.StartsWith("out_time_us=") && long.TryParse(line["out_time_us=".Length..], out var us)
                        && (int)Math.Min(99, us / seconds / 1e4) is var percent && percent > done)
                    {
                        await report(done = percent);
                    }
                }
                await ffmpeg.WaitForExitAsync(cancel);
                if (ffmpeg.ExitCode != 0)
                    throw new InvalidOperationException((await errors).Trim());
                File.Move(part, output, true);
            }
            catch (Exception)
            {
                if (!ffmpeg.HasExited)
                {
                    ffmpeg.Kill();
                    await ffmpeg.WaitForExitAsync();
                }
                File.Delete(part);
                throw;
            }
        }
    }
}
