using Caliburn.Micro;
using VALNOTEC.Client.Models;
using VALNOTEC.Core.Models;
using LiteDB;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using File = System.IO.File;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 病例素材文件同步访问器
    /// </summary>
    public class MaterialSyncAccessor : ISingleInstanceModule
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private readonly DataAccessor dataAccessor;
        private readonly IEventAggregator eventAggregator;
        private readonly HttpAccessor httpAccessor;
        private readonly VALNOTEC.Widgets.CosAccessor cosAccessor;

        public MaterialSyncAccessor(DataAccessor dataAccessor, IEventAggregator eventAggregator, HttpAccessor httpAccessor, VALNOTEC.Widgets.CosAccessor cosAccessor)
        {
            this.dataAccessor = dataAccessor;
            this.eventAggregator = eventAggregator;
            this.httpAccessor = httpAccessor;
            this.cosAccessor = cosAccessor;
        }

        /// <summary>
        /// Push and pull share this flag, so while either runs, a call to the other returns at once
        /// without queuing. It is cleared in finally, including after an early return or an error.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// 得到素材的地址
        /// </summary>
        private IEnumerable<FileObjectKey> GetMaterialObjectKeys()
        {
            // Collects the patient case background, every URL of every file material and each
            // thumbtack voice URL. Only links that FileObjectKey.IsObjectKey accepts become keys,
            // and duplicates are kept.
            List<string> links = new List<string>();
            EbsxWorker worker = dataAccessor.CurrentEbsx.Worker;
            PatientcaseDto pat = worker.GetSingle<PatientcaseDto>();
            if (pat != null)
            {
                links.Add(pat.Background);
            }

            IEnumerable<FileMaterial> materials = worker.GetMany<MaterialDto>().OfType<FileMaterial>();
            links.AddRange(materials.SelectMany(dd => dd.Urls));

            IEnumerable<ThumbtackDetailDto> thumbtackDetails = worker.GetMany<ThumbtackDetailDto>();
            links.AddRange(thumbtackDetails.Select(dd => dd.VoiceUrl));

            return links.Where(dd => FileObjectKey.IsObjectKey(dd)).Select(dd => new FileObjectKey(dd));
        }

        /// <summary>
        /// Uses the same sources as GetMaterialObjectKeys, but only file materials of type 音乐
        /// count. This narrower set is what the pull step downloads.
        /// </summary>
        private IEnumerable<FileObjectKey> GetSpecialLocalLocalMaterialObjectKeys()
        {
            List<string> links = new List<string>();
            EbsxWorker worker = dataAccessor.CurrentEbsx.Worker;
            // No background key is added when the case has no patient case record.
            if (worker.TryGetSingle<PatientcaseDto>(out PatientcaseDto pat))
            {
                links.Add(pat.Background);
            }

            IEnumerable<FileMaterial> materials = worker.GetMany<MaterialDto>()
                .OfType<FileMaterial>().Where(dd => dd.Type == MaterialType.音乐);           
            links.AddRange(materials.SelectMany(dd => dd.Urls));

            IEnumerable<ThumbtackDetailDto> thumbtackDetails = worker.GetMany<ThumbtackDetailDto>();
            links.AddRange(thumbtackDetails.Select(dd => dd.VoiceUrl));

            return links.Where(dd => FileObjectKey.IsObjectKey(dd)).Select(dd => new FileObjectKey(dd));
        }

        /// <summary>
        /// 尝试推送文件
        /// </summary>
        /// <param name="objectKeys"></param>
        /// <param name="files"></param>
        private async Task TryPushFileAsync(IEnumerable<FileObjectKey> objectKeys, IEnumerable<FileInfo> files)
        {
            // Only records in None or Sync are handled. Done records are never revisited.
            EbsxWorker ework = dataAccessor.CurrentEbsx.Worker;
            IEnumerable<FileSyncInfo> fileSyncInfos = ework.GetMany<FileSyncInfo>(dd => dd.State == FileSyncState.None || dd.State == FileSyncState.Sync);
            // Upload progress is not observed here.
            var emptyProgress = new Progress<double>();
            foreach (var jsync in fileSyncInfos)
            {
                Trace.TraceInformation("即将同步文件。file = {0}", jsync.ObjectKey);
                try
                {
                    // A record is moved to Sync before its upload starts. If the upload fails, it
                    // stays in Sync and is retried on the next pass.
                    if (jsync.State == FileSyncState.None)
                    {
                        jsync.State = FileSyncState.Sync;
                        ework.Update(jsync);
                    }

                    // A record is matched to a material link by object key, and then to a local
                    // file by that key's file name.
                    FileObjectKey okey = objectKeys.FirstOrDefault(dd => dd.ObjectKey == jsync.ObjectKey);
                    FileInfo info = files.FirstOrDefault(dd => dd.Name == okey?.FileName);
                    if (okey != null && info != null)
                    {
                        // If the object already exists remotely (HeadObject is not null), the
                        // record is marked Done without uploading.
                        if (cosAccessor.HeadObject(okey.ObjectKey) == null)
                        {
                            // If the upload returns false, the state stays Sync.
                            if (await cosAccessor.UploadObjectAsync(info.FullName, okey.ObjectKey, progress: emptyProgress))
                            {
                                jsync.State = FileSyncState.Done;
                                ework.Update(jsync);
                            }
                        }
                        else
                        {
                            jsync.State = FileSyncState.Done;
                            ework.Update(jsync);
                        }

                        if (jsync.State == FileSyncState.Done)
                        {
                            // The completion message is published only for records that reached
                            // Done.
                            await eventAggregator.PublishOnUIThreadAsync(new SyncPushFileComplateMsg(okey));
                        }
                    }
                    else
                    {
                        if (okey == null)
                        {
                            Trace.TraceWarning("文件标识不存在：key = {0}", jsync.ObjectKey);
                        }
                        if (info == null)
                        {
                            Trace.TraceWarning("同步文件不存在。file = {0}", okey?.FileName);
                        }
                        // A record with no matching link or local file is deleted, so it is never
                        // retried.
                        ework.Delete<FileSyncInfo>(jsync.Id);
                    }
                }
                catch (Exception ex)
                {
                    // An error on one file is logged, and the loop continues with the next record.
                    logger.Error(ex);
                }
                Trace.TraceInformation("结束同步文件。file = {0}, state = {1}", jsync.ObjectKey, jsync.State);
            }
        }

        public async Task CheckSyncPushFilesAsync()
        {
            if (IsBusy) { return; }
            try
            {
                IsBusy = true;
                // With no signed-in user or no loaded case, nothing is pushed.
                if (httpAccessor.UserInfo == null) { return; }
                if (!dataAccessor.IsLoaded) { return; }

                EbsxWorker ework = dataAccessor.CurrentEbsx.Worker;

                var fkeys = GetMaterialObjectKeys();
                var infos = dataAccessor.GetMaterialFileInfos();
                // After this await, the rest of the method, including the IsBusy reset, may run
                // off the UI thread.
                await TryPushFileAsync(fkeys, infos).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// 检查并同步文件
        /// </summary>
        public async Task CheckSyncPullFilesAsync()
        {
            if (IsBusy) { return; }
            try
            {
                IsBusy = true;
                var fkeys = GetSpecialLocalLocalMaterialObjectKeys();
                var infos = dataAccessor.GetMaterialFileInfos();
                foreach (var jfk in fkeys)
                {
                    // Only files whose names are missing from the local material files are
                    // downloaded. Files already present are left alone.
                    if (!infos.Any(dd => dd.Name == jfk.FileName))
                    {
                        // An exception here ends the loop through the catch, and the remaining
                        // keys wait for a later call.
                        await cosAccessor.DownloadObjectAsync(jfk.ObjectKey, dataAccessor.CurrentEbsx.MaterialsFolder, jfk.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
