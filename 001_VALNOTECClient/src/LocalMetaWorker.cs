/*
 * Keeps a LiteDB index of courseware files for the folder that holds the index database, which
 * opens without a password in the constructor and stays open until Dispose. ResetLocalMetaCache
 * walks each immediate subfolder and opens that folder's first courseware-extension file through
 * EbsxWorker. From its case and courseware records it upserts one LocalMetaCacheInfo keyed by the
 * case Id. The query, upsert and delete methods work on that same collection.
 */
using VALNOTEC.Core.Models;
using VALNOTEC.Client.Models;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using VALNOTEC.Core.Properties;

namespace VALNOTEC.Client
{
    public class LocalMetaWorker : IDisposable
    {
        LiteDatabase db;
        public LocalMetaWorker(string dbFilePath)
        {
            WorkFolder = Path.GetDirectoryName(dbFilePath);
            this.db = new LiteDatabase(dbFilePath);
        }

        public string WorkFolder { get; }

        /// <summary>
        /// 刷新全部ebsx的缓存数据
        /// </summary>
        public void ResetLocalMetaCache()
        {
            var ebsx_file_search_pattern = "*"+ Resources.valnotec_file_extension;
            // Only subfolders one level below WorkFolder are searched, and only the first matching
            // file of each is used; folders without a match are dropped by the null filter.
            var ebsxFiles = Directory.GetDirectories(this.WorkFolder)
                            .Select(dd => new { dir = dd, ebsx = Directory.GetFiles(dd, ebsx_file_search_pattern).FirstOrDefault() })
                            .Where(c => c.ebsx != null)
                            .Select(c => c.ebsx);

            foreach (var ebsx in ebsxFiles)
            {
                // Failures for one file are caught and ignored, so the scan continues with the
                // next folder.
                try
                {
                    var worker = new EbsxWorker(ebsx);
                    // Both records must exist; a file lacking either is skipped, and its cache
                    // entry, if any, is left as it was.
                    if (worker.TryGetSingle(out PatientcaseDto pcase) && worker.TryGetSingle(out CoursewareInfo info))
                    {
                        var data = new LocalMetaCacheInfo()
                        {
                            Id = pcase.Id,
                            Author = pcase.UserName,
                            Name = pcase.CaseName,
                            ValnotecPath = ebsx,
                            IsPacked = info.IsPacked,
                        };
                        UpsertLocalMetaCache(data);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public IList<LocalMetaCacheInfo> GetLocalMetaCache(Expression<Func<LocalMetaCacheInfo, bool>> predicate = null)
        {
            var collection = db.GetCollection<LocalMetaCacheInfo>();
            // A null predicate returns every entry; otherwise skip 0 and limit int.MaxValue return
            // all matches.
            var caches = predicate == null ? collection.FindAll()
                                           : collection.Find(predicate, 0, int.MaxValue);
            return caches.ToArray();
        }

        public LocalMetaCacheInfo GetLocalMetaCache(Guid pcaseId)
        {
            var collection = db.GetCollection<LocalMetaCacheInfo>();
            var cache = collection.FindById(pcaseId);
            return cache;
        }

        public void UpsertLocalMetaCache(LocalMetaCacheInfo data)
        {
            var collection = db.GetCollection<LocalMetaCacheInfo>();
            collection.Upsert(data);
        }

        public void DeleteLocalMetaCache(Guid pcaseId)
        {
            var collection = db.GetCollection<LocalMetaCacheInfo>();
            collection.Delete(pcaseId);
        }

        #region IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// With disposing true the database is disposed; from the finalizer only the reference is
        /// dropped. disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    db.Dispose();
                }
                db = null;

                disposedValue = true;
            }
        }

        ~LocalMetaWorker()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
