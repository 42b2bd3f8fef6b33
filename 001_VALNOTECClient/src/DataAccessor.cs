/*
 * Manages case archives under the configured work folder: a shared metadata database, data.db,
 * that maps case ids to archive paths and names; the currently opened case; and the materials
 * folder that sits beside each archive. Every method that touches the metadata database takes a
 * one-slot semaphore, then opens, uses and disposes a LocalMetaWorker inside that lock. The
 * material and background methods read CurrentEbsx, so LoadEbsx has to run before them. CreateEbsx
 * writes an archive and its metadata entry together, and RenamePatientcase updates both the
 * archive record and the metadata name.
 */
using AutoMapper;
using Autofac;
using VALNOTEC.Client.Models;
using VALNOTEC.Core;
using VALNOTEC.Core.Models;
using VALNOTEC.Models;
using ObvoDex;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
	/// <summary>
	/// 自定义数据访问器
	/// </summary>
	public class DataAccessor
	{
		private readonly IMapper mapper;
		/// <summary>
		/// The initial and maximum count are both 1, so this works as a mutex around each open of
		/// the metadata file; Wait is synchronous and blocks the calling thread.
		/// </summary>
		private readonly SemaphoreSlim valnotecLocker = new SemaphoreSlim(1, 1);
		public UserDataAccessor UserData { get; }
				= new UserDataAccessor();

		public DataAccessor(ILifetimeScope lifetimeScope)
		{
			this.mapper = lifetimeScope.Resolve<IMapper>();
		}

		/// <summary>
		/// 当前病例数据中心
		/// </summary>
		public EbsxDataCenter CurrentEbsx { get; private set; }
		/// <summary>
		/// True from LoadEbsx until CloseEbsx.
		/// </summary>
		public bool IsLoaded => CurrentEbsx != null;

		public string WorkFolder => Setting.Config.PatientcaseSaveDir;
		/// <summary>
		/// A single database directly under the work folder, shared by all cases.
		/// </summary>
		public string LocalMetaFile => Path.Combine(WorkFolder, "data.db");

		/// <summary>
		/// 确认存档已经打开
		/// </summary>
		private void EnsureOpened()
		{
			if (CurrentEbsx == null)
			{
				throw new ValnotecFileException(VALNOTEC.Core.Properties.Resources.SNeedOpenCase);
			}
		}

		#region Ebsx本地缓存元数据

		/// <summary>
		/// 列出所有ebsx数据库文件
		/// </summary>
		public IList<LocalMetaCacheInfo> ListEbsx(Expression<Func<LocalMetaCacheInfo, bool>> predicate = null)
		{
			try
			{
				valnotecLocker.Wait();

				var file = LocalMetaFile;
				// Existence is checked before the worker is constructed, so a missing database is
				// reset on its first listing; a null predicate is passed through unchanged.
				var createNew = !File.Exists(file);
				using (var worker = new LocalMetaWorker(file))
				{
					if (createNew)
					{
						worker.ResetLocalMetaCache();
					}
					return worker.GetLocalMetaCache(predicate);
				}
			}
			finally
			{
				valnotecLocker.Release();
			}
		}
		#endregion



		/// <summary>
		/// 删除病例本地缓存元数据
		/// </summary>
		internal void DeleteEbsxLocalMeta(Guid id)
		{
			try
			{
				valnotecLocker.Wait();
				using (var metaWorker = new LocalMetaWorker(LocalMetaFile))
				{
					metaWorker.DeleteLocalMetaCache(id);
				}
			}
			finally
			{
				valnotecLocker.Release();
			}
		}

		/// <summary>
		/// 更新（没有就插入）病例本地缓存元数据
		/// </summary>
		internal void UpsertEbsxLocalMeta(LocalMetaCacheInfo localMeta)
		{
			try
			{
				valnotecLocker.Wait();
				using (var metaWorker = new LocalMetaWorker(LocalMetaFile))
				{
					metaWorker.UpsertLocalMetaCache(localMeta);
				}
			}
			finally
			{
				valnotecLocker.Release();
			}
		}
		/// <summary>
		/// 更新病例本地缓存元数据（只更新病例名字）
		/// </summary>
		internal void UpdateEbsxLocalMetaPatientName(Guid pcaseId, string name)
		{
			try
			{
				valnotecLocker.Wait();
				using (var metaWorker = new LocalMetaWorker(LocalMetaFile))
				{
					// If the id has no entry, nothing is written, so a rename never creates a
					// metadata entry.
					var meta = metaWorker.GetLocalMetaCache(pcaseId);
					if (meta != null)
					{
						meta.Name = name;
						metaWorker.UpsertLocalMetaCache(meta);
					}
				}
			}
			finally
			{
				valnotecLocker.Release();
			}
		}

		/// <summary>
		/// 通过本地缓存元数据获取病例文件
		/// </summary>
		public bool MatchingValnotecFile(Guid pcaseId, out string valnotecFilePath)
		{
			try
			{
				valnotecLocker.Wait();
				using (var metaWorker = new LocalMetaWorker(LocalMetaFile))
				{
					var localMeta = metaWorker.GetLocalMetaCache(pcaseId);
					if (localMeta != null)
					{
						// The stored path is returned without checking that the file is still on
						// disk.
						valnotecFilePath = localMeta.ValnotecPath;
						return true;
					}
				}
			}
			finally
			{
				valnotecLocker.Release();
			}
			// Reached only when no entry matched; the out value is null in that case.
			valnotecFilePath = null;
			return false;
		}

		#region Ebsx对象，打开/关闭/创建病例存储文件
		/// <summary>
		/// 加载病例存储文件
		/// </summary>
		public EbsxWorker CreateEbsx(Guid id, string name)
		{
			try
			{
				valnotecLocker.Wait();

				// The archive lives in a folder under the work folder named after the case, beside
				// its materials folder of the same name. For name "A" the file is WorkFolder\A\A plus
				// the archive extension, so a name already in use fails here instead of overwriting.
				var ebsxFolder = Path.Combine(Path.Combine(WorkFolder, name), name);
                var ebsxFile = Path.Combine(Path.Combine(WorkFolder, name), name + VALNOTEC.Core.Properties.Resources.valnotec_file_extension);
				if (File.Exists(ebsxFile))
				{
					throw new InvalidOperationException(VALNOTEC.Core.Properties.Resources.SPcaseDuplicateFile);
				}

				// Creating WorkFolder\A\A also creates WorkFolder\A, the folder that will hold the
				// archive file.
				Directory.CreateDirectory(ebsxFolder);
                var worker = new EbsxWorker(ebsxFile);
				// The database is initialised before the single case record is written into it.
				worker.InitDB();
				//创建新得病例信息
				var ebsxInfo = new PatientcaseDto
				{
					Id = id,
					CaseName = name,
					CreateTime = DateTime.Now,
					LastEditTime = DateTime.Now
				};
                worker.ResetSingle(ebsxInfo);

				//更新一下本地缓存的元数据，方便检索
				var localMeta = new LocalMetaCacheInfo()
				{
					Id = id,
					ValnotecPath = ebsxFile,
					Name = name,
				};
				using (var metaWorker = new LocalMetaWorker(LocalMetaFile))
				{
					metaWorker.UpsertLocalMetaCache(localMeta);
					// The metadata worker is disposed on return, but the archive worker goes back
					// to the caller and is not made CurrentEbsx; LoadEbsx is a separate call.
					return worker;
				}
			}
			finally
			{
				valnotecLocker.Release();
			}
		}

		/// <summary>
		/// 加载病例数据
		/// </summary>
		public void LoadEbsx(string valnotecPath)
		{
			// The materials folder is the archive path minus its extension, so WorkFolder\A\A.ext
			// maps to WorkFolder\A\A, the folder CreateEbsx made.
			CurrentEbsx = new EbsxDataCenter(valnotecPath);
		}

		/// <summary>
		/// 关闭病例数据
		/// </summary>
		public void CloseEbsx()
		{
			CurrentEbsx = null;
		}

		/// <summary>
		/// 修改病例名称
		/// </summary>
		internal void RenamePatientcase(Guid id, string newName)
		{
			// Only CaseName and the metadata name change; the archive file and its folders keep
			// the name given at creation. This works on any case by id, opened or not.
			if (this.MatchingValnotecFile(id, out var valnotecFilePath))
			{
				var worker = new EbsxWorker(valnotecFilePath);
				if (worker.TryGetSingle<PatientcaseDto>(out var patientcase))
				{
					patientcase.CaseName = newName;
					patientcase.LastEditTime = DateTime.Now;
					worker.ResetSingle(patientcase);
                }
				// The metadata name is updated even when the archive has no case record.
				this.UpdateEbsxLocalMetaPatientName(id, newName);
			}
        }

		/// <summary>
		/// 更换病例 背景图片 
		/// </summary>
		internal async Task<PatientcaseDto> ChangeBackgroundPictureAsync(string userPhone, string pictureFile)
		{
			this.EnsureOpened();
			var worker = this.CurrentEbsx.Worker;
			// A null or empty phone counts as not logged in, and then no sync entry is queued.
			var isLogin = !string.IsNullOrEmpty(userPhone);

			// The picture is first copied into the materials folder under a generated name, and
			// that local path is then combined with the phone into the stored key.
			var localFilePath = await CopyToMaterialFolderAsync(pictureFile);
			var patientcase = worker.GetSingle<PatientcaseDto>();
			var localFileObjectKey = FileObjectKey.CombineFileObjectKey(userPhone, localFilePath);
			patientcase.Background = localFileObjectKey;
			patientcase.LastEditTime = DateTime.Now;

			worker.Update(patientcase);
			if (isLogin)
			{
				worker.PutFileSyncIfNotExist(localFileObjectKey);
			}
			return patientcase;
		}
		#endregion

		#region Material资料文件	
		/// <summary>
		/// 删除 资料附件[业务] 适用于删除单个资料文件：图片、视频
		/// 仅删除本地物理文件，不影响其他，如数据库等
		/// </summary>
		internal bool DeleteMaterialFile(string fileObjectKey)
		{
			// Returns false for a null key or when the resolved file does not exist; only the
			// local file is removed.
			if (fileObjectKey != null)
			{
				var localFile = GetMaterialFile(fileObjectKey);
				if (File.Exists(localFile))
				{
					ObvoDex.FileHelper.Delete(localFile);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// 删除 资料附件[业务]
		/// 仅删除本地物理文件，不影响其他，如数据库等
		/// </summary>
		internal void DeleteMaterialFile(IEnumerable<string> fileObjectKeys)
		{
			if (fileObjectKeys == null)
			{
				return;
			}

			foreach (var fileObjectKey in fileObjectKeys)
			{
				// Only the file-name part of each key is used, so keys that differ only in their
				// prefix resolve to the same local file. No existence check is made before
				// deleting.
				var fileName = Path.GetFileName(fileObjectKey);
				var localFile = Path.Combine(CurrentEbsx.MaterialsFolder, fileName);
				ObvoDex.FileHelper.Delete(localFile);
			}
		}

		/// <summary>
		/// 复制到病例文件夹下的 material子文件夹
		/// </summary>
		/// <param name="source">要复制的文件</param>
		/// <returns>返回目标绝对地址</returns>
		public async Task<string> CopyToMaterialFolderAsync(string source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// Passes null for the extension change, whereas the list overload forwards the
			// caller's value.
			var fileName = ObvoDex.FileHelper.GenerateGuidFileName(source, null);
			return await CopyToMaterialFolderAsync(source, fileName);
		}
		public async Task<IEnumerable<string>> CopyToMaterialFolderAsync(IEnumerable<string> source, string changeFileExtension = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			var result = new List<string>();
			// Copies run one at a time, so the result order matches the source order.
			foreach (var item in source)
			{
				var fileName = ObvoDex.FileHelper.GenerateGuidFileName(item, changeFileExtension);

				var res = await CopyToMaterialFolderAsync(item, fileName);
				result.Add(res);
			}
			return result;
		}
		/// <summary>
		/// 复制到病例文件夹下的 material子文件夹
		/// </summary>
		/// <param name="source">要复制的文件</param>
		/// <param name="fileName">常规情况下 传入GenerateGuidFileName生成的文件名即可，会自动使用对应的扩展名</param>
		/// <returns>返回目标绝对地址</returns>
		public async Task<string> CopyToMaterialFolderAsync(string source, string fileName)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (fileName == null)
				throw new ArgumentNullException(nameof(fileName));

			// For a fileName of "x\y.png" this gives "y.png", which keeps the target inside the
			// materials folder.
			fileName = Path.GetFileName(fileName);//需要确保源文件名只有文件名字无路径
			return await ObvoDex.FileHelper.CopyToAsync(source, CurrentEbsx.MaterialsFolder, fileName);
		}

		/// <summary>
		/// 获取病例文件夹下的 material子文件夹下的资源地址
		/// </summary>
		public IEnumerable<string> GetMaterialFiles(IEnumerable<string> fileObjectKeys)
		{
			if (fileObjectKeys.IsNullOrEmpty())
				return new string[] { };

			// The query is lazy, so CurrentEbsx is read when the result is enumerated, not when
			// this method returns.
			var fileNames = fileObjectKeys.Select(dd => new { Object = dd, FileName = Path.GetFileName(dd) });
			var filePaths = fileNames.Select(c => Path.Combine(CurrentEbsx.MaterialsFolder, c.FileName));
			return filePaths;
		}

		/// <summary>
		/// 检索所有资料文件
		/// </summary>
		public IEnumerable<FileInfo> GetMaterialFileInfos()
		{
			// A missing materials folder yields an empty sequence; EnumerateFiles lists top-level
			// files only and does so lazily.
			if (Directory.Exists(CurrentEbsx.MaterialsFolder))
			{
				var dContainer = new DirectoryInfo(CurrentEbsx.MaterialsFolder);
				return dContainer.EnumerateFiles();
			}
			return new FileInfo[] { };
		}

		/// <summary>
		/// 获取病例文件夹下的 material子文件夹下的资源地址
		/// </summary>
		public string GetMaterialFile(string fileObjectKey)
		{
			if (fileObjectKey == null)
				return null;
			var fileName = Path.GetFileName(fileObjectKey);
			return Path.Combine(CurrentEbsx.MaterialsFolder, fileName);
		}

		/// <summary>
		/// 删除Material文件夹下所有文件
		/// </summary>
		internal void DeleteAllMaterialFile()
		{
			var container = new DirectoryInfo(CurrentEbsx.MaterialsFolder);
			if (container.Exists)
			{
				// Only top-level files are deleted; subfolders and their contents stay.
				var subFiles = container.GetFiles();
				foreach (var item in subFiles)
				{
					item.Delete();
				}
			}
		}
		#endregion
	}
}
