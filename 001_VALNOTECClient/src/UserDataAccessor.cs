/*
 * Stores per-user records in a password-protected LiteDB file, opening a fresh LiteDatabase for
 * each call and disposing it before returning. Get, Post, Put and Delete pass through one
 * semaphore per instance and use the collection LiteDB derives from the entity type. SaveHistory
 * and MatchingValnotecHistory keep one file path per patient case id and look it up again later.
 */
using VALNOTEC.Client.Models;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 用户数据访问器
    /// </summary>
    public class UserDataAccessor
    {
        /// <summary>
        /// Goes into the connection string built in the constructor; the database file only opens
        /// with the same value it was created with.
        /// </summary>
        private const string valnotec_file_pwd = "<db-password>";
        /// <summary>
        /// Read once from Bag.UserDbFile when the instance is created.
        /// </summary>
        private readonly string user_db_file = Bag.UserDbFile;
        private readonly string userDbConnection;
        /// <summary>
        /// An initial and maximum count of 1 admits one caller at a time, and Wait blocks the
        /// thread synchronously until the holder releases it.
        /// </summary>
        private readonly SemaphoreSlim valnotecLocker = new SemaphoreSlim(1, 1);

        public UserDataAccessor()
        {
            this.userDbConnection = "Filename=" + user_db_file + "; Password=" + valnotec_file_pwd;
        }

        public IEnumerable<T> Get<T>() where T : IDbEntity
        {
            try
            {
                valnotecLocker.Wait();
                using (LiteDatabase db = new LiteDatabase(userDbConnection, null))
                {
                    // ToArray reads every record before the database is disposed; returning
                    // FindAll directly would defer the reads until after disposal.
                    return db.GetCollection<T>().FindAll().ToArray();
                }
            }
            catch
            {
                // Get passes errors on to the caller, while the write methods below catch and
                // discard them.
                throw;
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        public void Post<T>(T entity) where T : IDbEntity
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            try
            {
                valnotecLocker.Wait();

                using (LiteDatabase db = new LiteDatabase(userDbConnection, null))
                {
                    db.GetCollection<T>().Insert(entity);
                }
            }
            catch
            {

            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        public void Post<T>(IEnumerable<T> entities) where T : IDbEntity
        {
            if (entities == null)
            {
                throw new ArgumentNullException(nameof(entities));
            }
            try
            {
                valnotecLocker.Wait();

                using (LiteDatabase db = new LiteDatabase(userDbConnection, null))
                {
                    // All entities go in with one InsertBulk call.
                    db.GetCollection<T>().InsertBulk(entities);
                }
            }
            catch
            {

            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        public void Put<T>(T entity) where T : IDbEntity
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            try
            {
                valnotecLocker.Wait();

                using (LiteDatabase db = new LiteDatabase(userDbConnection, null))
                {
                    // Upsert inserts when no record has the entity's Id and replaces the record
                    // otherwise.
                    db.GetCollection<T>().Upsert(entity);
                }
            }
            catch
            {

            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        public void Delete<T>(T entity) where T : IDbEntity
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            try
            {
                valnotecLocker.Wait();

                using (LiteDatabase db = new LiteDatabase(userDbConnection, null))
                {
                    // Only entity.Id is used; the other fields play no part in which record is
                    // removed.
                    db.GetCollection<T>().Delete(entity.Id);
                }
            }
            catch
            {

            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        public void SaveHistory(Guid patientcaseId, string valnotecFilePath)
        {
            using (var db = new LiteDatabase(userDbConnection))
            {
                var col = db.GetCollection<HistoryInfo>();
                // Removing every earlier entry for the case first leaves a single record, which
                // holds the newest path.
                col.DeleteMany(dd => dd.Id == patientcaseId);
                var info = new HistoryInfo()
                {
                    Id = patientcaseId,
                    ValnotecFile = valnotecFilePath,
                };
                col.Insert(info);
            }
        }

        public bool MatchingValnotecHistory(Guid patientcaseId, out string valnotecFile)
        {
            using (var db = new LiteDatabase(userDbConnection))
            {
                var col = db.GetCollection<HistoryInfo>();
                // A stored path counts only if the file still exists. A stale entry returns false
                // with valnotecFile set to null.
                var info = col.Find(dd => dd.Id == patientcaseId).LastOrDefault();
                if (info != null
                    && System.IO.File.Exists(info.ValnotecFile))
                {
                    valnotecFile = info.ValnotecFile;
                    return true;
                }
                valnotecFile = null;
                return false;
            }
        }
    }
}
