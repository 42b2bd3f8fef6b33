/*
 * Gives typed access to one password-protected LiteDB courseware file, where each document type T
 * is stored in its own collection. Apart from the single-key PutFileSyncIfNotExist overload, each
 * method follows the same pattern. It waits on the instance's one-slot semaphore and opens a fresh
 * LiteDatabase for the work. It then disposes the database and releases the semaphore in finally.
 * Calls through one instance therefore run one at a time, while separate instances for the same
 * file do not share the semaphore. Read methods copy their results into arrays before the database
 * closes, and the Reset methods replace a collection's whole contents.
 */
using VALNOTEC.Core.Models;
using VALNOTEC.Client.Models;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Linq.Expressions;
using AutoMapper;
using VALNOTEC.Core.Properties;

namespace VALNOTEC.Client
{
    public class EbsxWorker
    {
        public string ValnotecFile { get; }
        /// <summary>
        /// Connection string built once from the file path and the password resource; every method
        /// opens its own database with it, so nothing stays open between calls.
        /// </summary>
        private readonly string valnotecConnection;
        /// <summary>
        /// One-slot semaphore shared by all methods of this instance; it serializes their database
        /// access, and each finally block releases it even when the work throws.
        /// </summary>
        private readonly SemaphoreSlim valnotecLocker = new SemaphoreSlim(1, 1);

        public EbsxWorker(string ebsxFilePath)
        {
            this.valnotecConnection = $"Filename={ebsxFilePath}; Password={Resources.valnotec_file_pwd}";
            this.ValnotecFile = ebsxFilePath;
        }


        /// <summary>
        /// Leaves the file with a fresh CoursewareInfo marked Version 2 and not packed: the first
        /// stored record, if any, is deleted by its Id and a new one is inserted. An empty file
        /// gains its first record, and a file holding exactly one record ends with one new record.
        /// </summary>
        public void InitDB()
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var infos = valnotecDb.GetCollection<CoursewareInfo>();
                    var valnotecInfo = infos.FindAll().FirstOrDefault();
                    if (valnotecInfo != null) infos.Delete(valnotecInfo.Id);

                    var info = new CoursewareInfo() { Version = 2, IsPacked = false };
                    infos.Insert(info);
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }


        /// <summary>
        /// Reads the first document of T's collection. On an empty collection, entity is set to
        /// null and false is returned, so callers can test and read in one step, as LocalMetaWorker
        /// does when scanning files.
        /// </summary>
        public bool TryGetSingle<T>(out T entity) where T : class
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(valnotecConnection))
                {
                    var collection = valnotecDb.GetCollection<T>();
                    entity = collection.FindAll().FirstOrDefault();
                    return (entity != null);
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }


        /// <summary>
        /// Same lookup as TryGetSingle, but returns null directly when the collection is empty.
        /// </summary>
        public T GetSingle<T>() where T : class
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    return valnotecDb.GetCollection<T>().FindAll().FirstOrDefault();
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }


        public IEnumerable<T> GetMany<T>() where T : class
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    // ToArray reads every document while the database is still open, so callers
                    // can enumerate the result after the using block has closed it.
                    return valnotecDb.GetCollection<T>().FindAll().ToArray();
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        public IEnumerable<T> GetMany<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    // Skip 0 and limit int.MaxValue return every match of the predicate, and
                    // ToArray reads them all before the database closes.
                    return valnotecDb.GetCollection<T>()
                        .Find(predicate, 0, int.MaxValue)
                        .ToArray();
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }


        /// <summary>
        /// DeleteAll followed by Insert leaves T's collection holding only data, which suits types
        /// kept as one document per file.
        /// </summary>
        public void ResetSingle<T>(T data) where T : class
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var collection = valnotecDb.GetCollection<T>();
                    collection.DeleteAll();
                    collection.Insert(data);
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        /// <summary>
        /// Clears T's collection before inserting, so when HaveItems reports no items the
        /// collection ends up empty instead of keeping its old documents.
        /// </summary>
        internal void ResetMany<T>(IEnumerable<T> datas)
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var collection = valnotecDb.GetCollection<T>();
                    collection.DeleteAll();
                    if (datas.HaveItems())
                    {
                        collection.InsertBulk(datas);
                    }
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        /// <summary>
        /// Adds data alongside any existing documents, unlike ResetSingle.
        /// </summary>
        public void Insert<T>(T data) where T : class
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var collection = valnotecDb.GetCollection<T>();
                    collection.Insert(data);
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        /// <summary>
        /// Appends all items in one InsertBulk call and keeps the existing documents.
        /// </summary>
        public void InsertMany<T>(IEnumerable<T> datas) where T : class
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var collection = valnotecDb.GetCollection<T>();
                    collection.InsertBulk(datas);
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        /// <summary>
        /// Replaces the stored document that has the same id as data; if no document has that id,
        /// nothing is written.
        /// </summary>
        public void Update<T>(T data) where T : class
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var collection = valnotecDb.GetCollection<T>();
                    collection.Update(data);
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        /// <summary>
        /// Removes every document in T's collection that matches the predicate.
        /// </summary>
        public void Delete<T>(Expression<Func<T, bool>> predicate)
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var collection = valnotecDb.GetCollection<T>();
                    collection.DeleteMany(predicate);
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        /// <summary>
        /// Removes the document whose id equals id.
        /// </summary>
        internal void Delete<T>(BsonValue id)
        {
            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var collection = valnotecDb.GetCollection<T>();
                    collection.Delete(id);
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        /// <summary>
        /// Replaces the file's case data inside one open database. The detail is mapped to a
        /// PatientcaseDto with the given mapper. The case, material and thumbtack collections are
        /// then each cleared and refilled from pcase_details.
        /// </summary>
        internal void ResetPatientcase(IMapper mapper, PatientcaseDetailDto pcase_details)
        {
            // Checked before taking the semaphore, so a null argument leaves the file untouched.
            if (pcase_details == null)
            {
                throw new ArgumentNullException(nameof(pcase_details));
            }

            try
            {
                valnotecLocker.Wait();

                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var patientcaseCollection = valnotecDb.GetCollection<PatientcaseDto>();
                    var patientcase = mapper.Map<PatientcaseDto>(pcase_details);
                    patientcaseCollection.DeleteAll();
                    patientcaseCollection.Insert(patientcase);

                    var materialCollection = valnotecDb.GetCollection<MaterialDto>();
                    var materials = pcase_details.Materials;
                    materialCollection.DeleteAll();
                    // Materials and ThumbTacks are inserted as given after each clear, so the file
                    // mirrors the detail's lists.
                    materialCollection.InsertBulk(materials);

                    var thumbtackCollection = valnotecDb.GetCollection<ThumbtackDetailDto>();
                    var thumbtacks = pcase_details.ThumbTacks;
                    thumbtackCollection.DeleteAll();
                    thumbtackCollection.InsertBulk(thumbtacks);
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        /// <summary>
        /// Records each non-empty object key in the FileSyncInfo collection, unless a document with
        /// that ObjectKey already exists. Keys are handled in order, so a repeat within one input
        /// finds the record inserted for its first occurrence. For example, with ["a", "", "a"] and
        /// an empty collection, the empty key is skipped and a single record for "a" is added.
        /// </summary>
        internal void PutFileSyncIfNotExist(IEnumerable<string> fileObjectKeys)
        {
            try
            {
                valnotecLocker.Wait();

                // When IsNullOrEmpty reports no keys, this returns before opening the database;
                // finally still releases the semaphore.
                if (fileObjectKeys.IsNullOrEmpty()) return;
                using (var valnotecDb = new LiteDatabase(this.valnotecConnection))
                {
                    var collection = valnotecDb.GetCollection<FileSyncInfo>();
                    foreach (var objectKey in fileObjectKeys)
                    {
                        if (string.IsNullOrEmpty(objectKey)) continue;

                        var exist = collection.Exists(dd => dd.ObjectKey == objectKey);

                        if (!exist)
                        {
                            collection.Insert(new FileSyncInfo { ObjectKey = objectKey });
                        }
                    }
                }
            }
            finally
            {
                valnotecLocker.Release();
            }
        }

        /// <summary>
        /// Wraps one key in an array so it goes through the same checks; a null or empty key is
        /// skipped there.
        /// </summary>
        internal void PutFileSyncIfNotExist(string fileObjectKey)
        {
            PutFileSyncIfNotExist(new[] { fileObjectKey });
        }
    }
}
