/*
 * Keeps a case's material files in step with object storage in both directions. Object keys come
 * from the current case's background, file-material URLs and thumbtack voice URLs. The push pass
 * uploads local files for FileSyncInfo records still pending, and the pull pass downloads the
 * background, MaterialType.音乐 materials and voice files that the materials folder lacks. Both
 * passes share the IsBusy flag, so a call made while either one runs returns at once. Each pass
 * reads the open case through dataAccessor.CurrentEbsx.
 */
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
        /// Set for the length of a push or pull pass and cleared in its finally block, including
        /// after early returns and errors.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// 得到素材的地址
        /// </summary>
        private IEnumerable<FileObjectKey> GetMaterialObjectKeys()
        {
            List<string> links = new List<string>();
            EbsxWorker worker = dataAccessor.CurrentEbsx.Worker;
            // When GetSingle yields no case record, the background link is skipped.
            PatientcaseDto patientcase = worker.GetSingle<PatientcaseDto>();
            if (patientcase != null)
            {
                links.Add(patientcase.Background);
            }

            // OfType keeps only FileMaterial entries, and each of them can add several URLs.
            IEnumerable<FileMaterial> materials = worker.GetMany<MaterialDto>().OfType<FileMaterial>();
            links.AddRange(materials.SelectMany(dd => dd.Urls));

            IEnumerable<ThumbtackDetailDto> thumbtackDetails = worker.GetMany<ThumbtackDetailDto>();
            links.AddRange(thumbtackDetails.Select(dd => dd.VoiceUrl));

            // Only strings that FileObjectKey.IsObjectKey accepts become keys. The query is lazy,
            // so every lookup in TryPushFileAsync rescans the list and builds fresh FileObjectKey
            // objects.
            return links.Where(dd => FileObjectKey.IsObjectKey(dd)).Select(dd => new FileObjectKey(dd));
        }

        /// <summary>
        /// Uses the same sources as GetMaterialObjectKeys, except that file materials are limited
        /// to MaterialType.音乐.
        /// </summary>
        private IEnumerable<FileObjectKey> GetSpecialLocalMaterialObjectKeys()
        {
            List<string> links = new List<string>();
            EbsxWorker worker = dataAccessor.CurrentEbsx.Worker;
            if (worker.TryGetSingle<PatientcaseDto>(out PatientcaseDto patientcase))
            {
                links.Add(patientcase.Background);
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
            EbsxWorker worker = dataAccessor.CurrentEbsx.Worker;
            // Records in Sync include ones an earlier pass left there after an upload that did not
            // succeed, so they are retried together with new ones.
            IEnumerable<FileSyncInfo> fileSyncInfos = worker.GetMany<FileSyncInfo>(dd => dd.State == FileSyncState.None || dd.State == FileSyncState.Sync);
            // A Progress with no handler, so upload progress reports go nowhere.
            var emptyProgress = new Progress<double>();
            foreach (var syncInfo in fileSyncInfos)
            {
                Trace.TraceInformation("即将同步文件。file = {0}", syncInfo.ObjectKey);
                try
                {
                    if (syncInfo.State == FileSyncState.None)
                    {
                        // The state is saved before the upload, so an upload that fails or is
                        // interrupted leaves the record in Sync for the next pass.
                        syncInfo.State = FileSyncState.Sync;
                        worker.Update(syncInfo);
                    }

                    FileObjectKey objectKey = objectKeys.FirstOrDefault(dd => dd.ObjectKey == syncInfo.ObjectKey);
                    // The local file is matched to the key by file name only.
                    FileInfo file = files.FirstOrDefault(dd => dd.Name == objectKey?.FileName);
                    if (objectKey != null && file != null)
                    {
                        // When HeadObject returns null the file is uploaded; any other result
                        // marks the record Done without uploading.
                        if (cosAccessor.HeadObject(objectKey.ObjectKey) == null)
                        {
                            if (await cosAccessor.UploadObjectAsync(file.FullName, objectKey.ObjectKey, progress: emptyProgress))
                            {
                                syncInfo.State = FileSyncState.Done;
                                worker.Update(syncInfo);
                            }
                        }
                        else
                        {
                            syncInfo.State = FileSyncState.Done;
                            worker.Update(syncInfo);
                        }

                        // A false upload result leaves State at Sync, so no completion message is
                        // sent.
                        if (syncInfo.State == FileSyncState.Done)
                        {
                            await eventAggregator.PublishOnUIThreadAsync(new SyncPushFileComplateMsg(objectKey));
                        }
                    }
                    else
                    {
                        if (objectKey == null)
                        {
                            Trace.TraceWarning("文件标识不存在：key = {0}", syncInfo.ObjectKey);
                        }
                        if (file == null)
                        {
                            Trace.TraceWarning("同步文件不存在。file = {0}", objectKey?.FileName);
                        }
                        // A record with no matching key or local file is deleted, so it is not
                        // tried again.
                        worker.Delete<FileSyncInfo>(syncInfo.Id);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged per record, and the loop goes on with the next one.
                    logger.Error(ex);
                }
                Trace.TraceInformation("结束同步文件。file = {0}, state = {1}", syncInfo.ObjectKey, syncInfo.State);
            }
        }

        public async Task CheckSyncPushFilesAsync()
        {
            if (IsBusy) { return; }
            try
            {
                IsBusy = true;
                // Returning here still runs finally, so IsBusy is cleared.
                if (httpAccessor.UserInfo == null) { return; }
                if (!dataAccessor.IsLoaded) { return; }

                var objectKeys = GetMaterialObjectKeys();
                var files = dataAccessor.GetMaterialFileInfos();
                // ConfigureAwait(false) lets the rest of the method, including the IsBusy reset,
                // run off the calling thread; UI messages go through PublishOnUIThreadAsync.
                await TryPushFileAsync(objectKeys, files).ConfigureAwait(false);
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
                var objectKeys = GetSpecialLocalMaterialObjectKeys();
                var files = dataAccessor.GetMaterialFileInfos();
                foreach (var objectKey in objectKeys)
                {
                    // Presence is judged by file name alone, so a local file with that name is
                    // never replaced.
                    if (!files.Any(dd => dd.Name == objectKey.FileName))
                    {
                        // Downloads run one at a time into the materials folder. Because the catch
                        // sits outside the loop, one failure stops the remaining downloads.
                        await cosAccessor.DownloadObjectAsync(objectKey.ObjectKey, dataAccessor.CurrentEbsx.MaterialsFolder, objectKey.FileName);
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
