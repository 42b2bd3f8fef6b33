/*
 * Keeps two lists for a view: download processors fetched from the server and local MP4 merge
 * tasks read from the user data store. The server list is fetched again every two seconds while
 * the screen is active and the user is logged in, and is replaced whole each time. The local list
 * is loaded when the view loads, then changed by status messages from the event aggregator and by
 * delete, open and cancel actions. Activation subscribes to events and starts polling.
 * Deactivation unsubscribes and disposes the polling subscription, so each activation starts a
 * fresh one.
 */
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Core.Models;
using Hashids.net;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    public class ProcessorViewModel : Screen, IHandle<LocalMergeCaseStatusMsg>, IDisposable
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private readonly HttpAccessor httpAccessor;
        private readonly DataAccessor _dataAccessor;
        private readonly WindowAccessor _windowAccessor;
        private readonly IEventAggregator _eventAggregator;
        private readonly bool _isLogin;

        private IDisposable cleanUp;
        /// <summary>
        /// Holds a task id, a progress value and a status; on view load these are copied onto the
        /// local item with the same task id.
        /// </summary>
        private Tuple<Guid, int, JobStatus> curDownloadProgress;
        private string displayName = "病例下载任务进度";
        private BindableCollection<ProcessorDto> processorItems = new BindableCollection<ProcessorDto>();
        private BindableCollection<Models.LocalMergeCaseInfo> mP4DownloadItems = new BindableCollection<Models.LocalMergeCaseInfo>();

        public ProcessorViewModel(HttpAccessor httpAccessor, DataAccessor dataAccessor, WindowAccessor windowAccessor, IEventAggregator eventAggregator, bool isLogin = true)
        {
            this.httpAccessor = httpAccessor;
            this._dataAccessor = dataAccessor;
            this._windowAccessor = windowAccessor;
            this._eventAggregator = eventAggregator;
            this._isLogin = isLogin;
        }
        public override string DisplayName
        {
            get => displayName;
            set
            {
                // An ordinal compare means a change notification is raised only when the text
                // really changes.
                if (string.Equals(displayName, value, StringComparison.Ordinal))
                    return;
                displayName = value;
                NotifyOfPropertyChange(()=>DisplayName);
            }
        }
        public BindableCollection<ProcessorDto> ProcessorItems
        {
            get => processorItems;
            set
            {
                if (Equals(ProcessorItems, value))
                    return;
                processorItems = value;
                NotifyOfPropertyChange(()=>ProcessorItems);
            }
        }

        public BindableCollection<Models.LocalMergeCaseInfo> MP4DownloadItems
        {
            get => mP4DownloadItems;
            set
            {
                if (Equals(MP4DownloadItems, value))
                    return;
                mP4DownloadItems = value;
                NotifyOfPropertyChange(()=>MP4DownloadItems);
            }
        }

        public Tuple<Guid,int,JobStatus> CurDownloadProgress
        {
            get => curDownloadProgress;
            set
            {
                if (Equals(CurDownloadProgress, value))
                    return;
                curDownloadProgress = value;
                NotifyOfPropertyChange(()=>CurDownloadProgress);
            }
        }

        protected override void OnViewLoaded(object view)
        {
            HashIdCore hashIdCore = new HashIdCore();
            // With no user id the value is -1 and the filter below keeps every stored record; if
            // the id decodes to 42, only records whose UserId is "42" are kept.
            int realUserId = string.IsNullOrEmpty(this.httpAccessor.UserInfo?.UserId) ? -1 : hashIdCore.Decode(this.httpAccessor.UserInfo.UserId);
            var localMergeCaseInfos = this._dataAccessor.UserData.Get<Models.LocalMergeCaseInfo>()?.Where((d) =>
            {
                return realUserId < 0 || d.UserId == realUserId.ToString();
            });
            if (localMergeCaseInfos != null && localMergeCaseInfos.Any())
            {
                // The old collection is emptied before the new one is assigned, so any view still
                // bound to it is cleared first.
                this.MP4DownloadItems.Clear();
                this.MP4DownloadItems = new BindableCollection<Models.LocalMergeCaseInfo>(localMergeCaseInfos);
                // A progress of 0 is treated as nothing to apply, so stored values are kept.
                if (this.CurDownloadProgress != null && this.CurDownloadProgress.Item2 != 0)
                {
                    var downloadItem = this.MP4DownloadItems.FirstOrDefault(d => d.TaskId == this.CurDownloadProgress.Item1);
                    if (downloadItem != null)
                    {
                        downloadItem.Progress = this.CurDownloadProgress.Item2;
                        downloadItem.Status = this.CurDownloadProgress.Item3;
                    }
                }
            }
            base.OnViewLoaded(view);
        }
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            this._eventAggregator.SubscribeOnUIThread(this);
            await base.OnActivateAsync(cancellationToken);

            // Each tick runs a fetch that does not wait for the last one to finish; errors are
            // logged inside the fetch, so the timer keeps running.
            if (this._isLogin)
                cleanUp = Observable.Interval(TimeSpan.FromSeconds(2)).Subscribe(async _ => await QueryProcessorsAsync());
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            this._eventAggregator.Unsubscribe(this);
            await base.OnDeactivateAsync(close, cancellationToken);
            // Stops polling; a later activation creates a new interval subscription.
            Dispose();
        }

        public async Task DeleteProcessor(ProcessorDto processor)
        {
            try
            {
                // The row is removed only on a success response; on failure or an exception it
                // stays in the list and the error is logged.
                var response = await httpAccessor.DeleteProcessorAsync(processor.ProcessorId);
                if (response != null && response.IsSuccessCode)
                    ProcessorItems.Remove(processor);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
        private async Task QueryProcessorsAsync()
        {
            try
            {
                var result = await httpAccessor.QueryProcessorsAsync();

                // A new collection is made from the response, so the property setter raises a
                // change notification for the whole list.
                ProcessorItems = new BindableCollection<ProcessorDto>(result.Data);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        public void Dispose()
        {
            cleanUp?.Dispose();
        }
        public void DeleteMP4Processor(Models.LocalMergeCaseInfo processor)
        {
            // The stored record goes first, then the list row, then the file on disk; the file is
            // deleted only if it exists.
            this._dataAccessor.UserData.Delete(processor);
            this.MP4DownloadItems.Remove(processor);
            if (File.Exists(processor.SavePath))
                File.Delete(processor.SavePath);
        }

        public void OpenMP4Processor(Models.LocalMergeCaseInfo progressItem)
        {
            // The file check comes first so a missing file gets its own toast before the folder is
            // tried.
            if (!File.Exists(progressItem.SavePath))
            {
                this._windowAccessor.Toast("本地文件已删除");
                return;
            }
            string folder = Path.GetDirectoryName(progressItem.SavePath);
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                FileDialogExtension.OpenFolder(folder);
                return;
            }
            this._windowAccessor.Toast("不存在该文件");
        }

        public async Task CancelMP4Processor(Models.LocalMergeCaseInfo progressItem)
        {
            DeleteMP4Processor(progressItem);
            // Local state is removed before the cancel message is published, so a later Cancel
            // status finds no item and does nothing.
            await this._eventAggregator.PublishOnUIThreadAsync(new CancelDownloadMp4Msg(progressItem.TaskId));
        }

        public async Task HandleAsync(LocalMergeCaseStatusMsg message, CancellationToken cancellationToken)
        {
            var mp4DownloadItem = this.MP4DownloadItems.FirstOrDefault(d => d.TaskId == message.RecivedMsg.Id && d.CaseId==message.RecivedMsg.CaseId);
            // An unknown task is added unless its status is Cancel; a null item can reach the
            // switch below only with Cancel status, so the other cases always have an item.
            if (mp4DownloadItem == null && message.RecivedMsg.Status != JobStatus.Cancel)
            {
                var mp4DownloadCase = new Models.LocalMergeCaseInfo(message.RecivedMsg);
                this.MP4DownloadItems.Add(mp4DownloadCase);
            }

            else
            {
                switch (message.RecivedMsg.Status)
                {
                    case JobStatus.NotStarted:
                    case JobStatus.InProgress:
                    case JobStatus.Succeed:
                        {
                            mp4DownloadItem.Progress = message.RecivedMsg.Progress;
                            mp4DownloadItem.Status = message.RecivedMsg.Status;
                            break;
                        }
                    case JobStatus.Failed:
                    {
                        // A failed task has its progress reset to 0 while keeping the Failed
                        // status.
                        mp4DownloadItem.Progress = 0;
                        mp4DownloadItem.Status = message.RecivedMsg.Status;
                        break;
                    }
                    case JobStatus.Cancel:
                    {
                        // This null check is needed because an unknown task with Cancel status
                        // lands here.
                        if (mp4DownloadItem != null)
                            DeleteMP4Processor(mp4DownloadItem);
                        break;
                    }
                }
            }
            // There is no asynchronous work here; this line only completes the handler's task.
            await Task.CompletedTask;
        }
    }

}
