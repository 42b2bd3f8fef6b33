// Stand-in for the MP4 case maker (ValnotecCaseMaker.exe) and its SignalR hub; not the real maker.
// It takes export jobs and cancellations and reports their status to the caller, making no video.
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace ValnotecServer
{
    /// <summary>
    /// "AddPatientcase" starts a job that reports Ready with its progress, then Completed with the
    /// file it would have written; "CancelPatientcase" ends a running job as Canceled, and answers a
    /// job it does not know with Cancel (the client drops its record).
    /// </summary>
    public class CaseMakerHub : Hub
    {
        public const string Path = "/hubs/casemaker";

        /// <summary>Status names and numbers as the client's JobStatus has them.</summary>
        private const int Ready = 1, Completed = 3, Canceled = 6, Cancel = 7;

        private static readonly ConcurrentDictionary<Guid, CancellationTokenSource> jobs = new();
        private readonly IHubContext<CaseMakerHub> hub;

        public CaseMakerHub(IHubContext<CaseMakerHub> hub)
        {
            this.hub = hub;
        }

        public Guid AddPatientcase(JsonElement patientcase)
        {
            var job = Guid.NewGuid();
            var caseId = patientcase.TryGetProperty("id", out var id) && id.TryGetGuid(out var g) ? g : Guid.Empty;
            var name = patientcase.TryGetProperty("caseName", out var n) ? n.GetString() : null;
            // The maker reports the author by the numeric user id behind the case's hash id.
            var author = patientcase.TryGetProperty("authorId", out var a) ? new HashidsNet.Hashids().Decode(a.GetString() ?? "") : [];
            var user = author.Length > 0 ? author[0].ToString() : null;
            var output = patientcase.TryGetProperty("outputPath", out var o) ? o.GetString() : null;
            var client = hub.Clients.Client(Context.ConnectionId);
            var cancel = jobs[job] = new CancellationTokenSource();
            object Status(int status, int progress, string message = null) => new
            {
                Id = job, UserId = user, CaseId = caseId, CaseName = name, Status = status, Progress = progress,
                SavePath = output == null ? null : System.IO.Path.Combine(output, name + ".mp4"), Message = message
            };
            _ = Task.Run(async () =>
            {
                try
                {
                    for (var progress = 0; progress < 100; progress += 20)
                    {
                        await client.SendAsync("UpdataDownloadStatus", Status(Ready, progress));
                        await Task.Delay(200, cancel.Token);
                    }
                    await client.SendAsync("UpdataDownloadStatus", Status(Completed, 100));
                }
                catch (OperationCanceledException)
                {
                    await client.SendAsync("UpdataDownloadStatus", Status(Canceled, 0, "任务已取消"));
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
    }
}
