/*
 * Imports materials into the open case from several sources: cloud assets, a local DICOM file,
 * pictures, Office documents, videos and device playback signals. Each import resolves a typed
 * material view model from the Autofac scope and gives it default placement through
 * ConfigDefaultImportMaterial. It then fills the model's Urls and publishes it as a
 * MaterialResourceMsg on the UI thread through the event aggregator. Every import path first
 * requires dataAccessor.IsLoaded and shows a toast otherwise. Local files pass through
 * CopyLocalToMaterialFolderAsync, while cloud assets keep their remote key as the URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Shared.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Core.Models;
using VALNOTEC.Core.Properties;
using VALNOTEC.Models;
using VALNOTEC.Widgets;
using ObvoDex;
using MethodDecorator.Fody.Interfaces;
using NLog;

namespace VALNOTEC.Client
{
	public class ResourceShelfViewModel : Screen
	{
		/// <summary>
		/// The scope resolves the per-type material view models, dialogs and accessors on demand,
		/// so each import step depends on those registrations.
		/// </summary>
		private readonly ILifetimeScope lifetimeScope;
		private readonly IEventAggregator eventAggregator;
		private readonly WindowAccessor windowAccessor;
		private readonly DataAccessor dataAccessor;
		private readonly HttpAccessor httpAccessor;

		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Used for both width and height, so every imported material starts as a 540 by 540
		/// square.
		/// </summary>
		private static readonly double default_material_size = 540d;
		/// <summary>
		/// Byte limit checked by ChosingVideo; the alert text shown when it is exceeded calls it
		/// 100MiB.
		/// </summary>
		private static readonly long limit_video_file_size = 104857600;

		public ResourceShelfViewModel(ILifetimeScope lifetimeScope, IEventAggregator eventAggregator
			, WindowAccessor windowAccessor, DataAccessor dataAccessor
			, HttpAccessor httpAccessor)
		{
			this.lifetimeScope = lifetimeScope;
			this.eventAggregator = eventAggregator;
			this.windowAccessor = windowAccessor;
			this.dataAccessor = dataAccessor;
			this.httpAccessor = httpAccessor;
		}

		/// <summary>
		/// 展示云素材
		/// </summary>
		/// <returns></returns>
		public async Task ShowAssetView()
		{
			// When not logged in, only the login dialog is shown and the method returns without
			// opening the asset picker afterwards.
			if (lifetimeScope.Resolve<HttpAccessor>().IsLogin)
			{
				MyAssetsViewModel vm = lifetimeScope.Resolve<MyAssetsViewModel>();
				// Runs each time the user submits an asset; IsBusy is cleared in finally, so a
				// failed import still releases the picker, and errors are logged and alerted
				// instead of being thrown into the dialog.
				vm.SubmitContinue = async (AssetFileResourceNode res) =>
				{
					try
					{
						vm.IsBusy = true;
						await SetActiveItemByAssetResourceFile(res);

					}
					catch (Exception ex)
					{
						logger.Error(ex);
						await windowAccessor.AlertAsync(ex.Message);
					}
					finally
					{
						vm.IsBusy = false;
					}
				};

				await windowAccessor.ShowDialogAsync(vm);
			}
			else
			{
				LoginViewModel loginViewModel = lifetimeScope.Resolve<LoginViewModel>();
				await windowAccessor.ShowDialogAsync(loginViewModel);
			}
		}

		/// <summary>
		/// 基于云端的资源文件，设置当前导入素材
		/// </summary>
		/// <param name="assetFileResourceNode"></param>
		/// <returns></returns>
		private async Task SetActiveItemByAssetResourceFile(AssetFileResourceNode? assetFileResourceNode)
		{
			// A null node, a null URL or an empty URL returns quietly without a toast.
			if (assetFileResourceNode?.FileUrl == null)
				return;

			if (string.IsNullOrEmpty(assetFileResourceNode.FileUrl))
			{
				return;
			}

			if (!dataAccessor.IsLoaded)
			{
				windowAccessor.Toast(Resources.SNeedOpenCase);
				return;
			}

			// Strips only the extension, e.g. "scan.docx" becomes "scan"; a null DisplayName stays
			// null.
			string display_name = assetFileResourceNode.DisplayName == null ? null : Path.GetFileNameWithoutExtension(assetFileResourceNode.DisplayName);


			string fileKey = assetFileResourceNode.FileUrl;
			FileMaterialViewModel<FileMaterial>? fmvm = null;
			// Picks the view model and default ratio by asset type; only DICOM assets are
			// downloaded into the local materials folder first, the others are referenced by their
			// remote key alone.
			switch (assetFileResourceNode.FileType)
			{
				case AssetResourceType.Image:
					fmvm = lifetimeScope.Resolve<ImageMaterialViewModel>();
					fmvm.Material.Ratio = MaterialRatio.Ratio4_3;
					break;
				case AssetResourceType.Video:
					fmvm = lifetimeScope.Resolve<VideoMaterialViewModel>();
					fmvm.Material.Ratio = MaterialRatio.Ratio16_9;
					break;
				case AssetResourceType.Office:
					fmvm = lifetimeScope.Resolve<OfficeMaterialViewModel>();
					fmvm.Material.Type = GetMaterialType(fileKey);
					fmvm.Material.Ratio = MaterialRatio.Ratio16_9;
					break;
				case AssetResourceType.Dicom:
					fmvm = lifetimeScope.Resolve<DicomMaterialViewModel>();
					await DownloadMaterial(fileKey);
					break;
				default:
					break;
			}

			// Default placement is applied after the type-specific settings and changes only Id,
			// size and position, so Ratio and Type survive.
			ConfigDefaultImportMaterial(fmvm!);

			fmvm.DisplayName = display_name;
			// The remote key is stored unchanged as the material's URL.
			fmvm?.Material!.Urls.Add(fileKey);

			await eventAggregator.PublishOnUIThreadAsync(new MaterialResourceMsg(fmvm!));
		}

		public async Task ChoosingDicom()
		{
			if (!dataAccessor.IsLoaded)
			{
				windowAccessor.Toast(Resources.SNeedOpenCase);
				return;
			}

			DicomMaterialViewModel ? mvm;


			//choose one File
			var files = windowAccessor.OpenFileDialog();

			// Only the first selected file is used, and it must pass DicomHelper.IsDicomFile
			// before anything is copied.
			if (files.HaveItems())
			{
				string file = files[0];

				if (DicomHelper.IsDicomFile(file))
				{
					mvm = lifetimeScope.Resolve<DicomMaterialViewModel>();

					ConfigDefaultImportMaterial(mvm);

					// Passing ".dcm" makes the copy in the materials folder take that extension
					// whatever the source file had.
					await CopyLocalToMaterialFolderAsync(mvm.Material, new[] { file }, ".dcm");

					mvm.DisplayName = Path.GetFileNameWithoutExtension(file);

					await eventAggregator.PublishOnUIThreadAsync(new MaterialResourceMsg(mvm));
				}
				else
				{
					windowAccessor.Toast("请选择一个可用的 DICOM 文件。");
				}
			}
		}


		/// <summary>
		/// 选中设备回放
		/// </summary>
		/// <returns></returns>
		public async Task ChoosingPlayback()
		{
			if (!dataAccessor.IsLoaded)
			{
				windowAccessor.Toast(Resources.SNeedOpenCase);
				return;
			}

			IWindowManager wm = lifetimeScope.Resolve<IWindowManager>();
			var deviceSelectorVM = lifetimeScope.Resolve<SignalListViewModel>();
			deviceSelectorVM.IsPlayBack = true;

			// Creates and publishes one playback material per selected signal, copying its
			// connection fields; it returns true when all succeed, or false after logging and
			// toasting the first exception, and signals published before it stay imported.
			deviceSelectorVM.SelectSignalCallBackEvent = async (signals) =>
			{
				try
				{
					foreach (var item in signals)
					{
						var mvm = lifetimeScope.Resolve<HikPlaybackMaterialViewModel>();

						ConfigDefaultImportMaterial(mvm);

						mvm.DisplayRatio = MaterialRatio.Ratio16_9;

						var material = mvm.Material;
						material.Name = item.DeviceName;
						material.IPAddress = item.IpAddress;
						material.Port = item.Port;
						material.LoginName = item.UserName;
						material.LoginPwd = item.Password;
						material.Channel = item.Channel;

						await eventAggregator.PublishOnUIThreadAsync(new MaterialResourceMsg(mvm));
					}

					return true;
				}
				catch (Exception ex)
				{
					logger.Error(ex);
					windowAccessor.Toast(ex.Message);
					return false;
				}
			};

			await wm.ShowDialogAsync(deviceSelectorVM);
		}

		public async Task ChoosingPictures()
		{
			if (!dataAccessor.IsLoaded)
			{
				windowAccessor.Toast(Resources.SNeedOpenCase);
				return;
			}

			// Multi-select is allowed; all chosen pictures go into a single
			// ImageMaterialViewModel, whose Urls receive one entry per file.
			var files = FileHelper.OpenPictureFilesDialog(true);
			if (files.HaveItems())
			{
				var mvm = lifetimeScope.Resolve<ImageMaterialViewModel>();

				ConfigDefaultImportMaterial(mvm);

				await CopyLocalToMaterialFolderAsync(mvm.Material, files);

				mvm.DisplayRatio = MaterialRatio.Ratio4_3;

				await eventAggregator.PublishOnUIThreadAsync(new MaterialResourceMsg(mvm));
			}
		}

		/// <summary>
		/// 选中Office文件
		/// </summary>
		/// <returns></returns>
		public async Task ChosingOfficeDocument()
		{
			if (!dataAccessor.IsLoaded)
			{
				windowAccessor.Toast(Resources.SNeedOpenCase);
				return;
			}

			//choose one File
			var files = FileHelper.OpenFileDialog("Office文件|*.docx;*.pptx;*.xlsx");
			if (files.HaveItems())
			{
				string file = files[0];

				var mvm = lifetimeScope.Resolve<OfficeMaterialViewModel>();

				ConfigDefaultImportMaterial(mvm);

				// The whole selection is copied, while Type and DisplayName come from the first
				// file only.
				await CopyLocalToMaterialFolderAsync(mvm.Material, files);

				mvm.Material.Type = GetMaterialType(file);

				mvm.DisplayName = Path.GetFileNameWithoutExtension(file);
				await eventAggregator.PublishOnUIThreadAsync(new MaterialResourceMsg(mvm));
			}
		}

		public async Task ChosingVideo()
		{
			if (!dataAccessor.IsLoaded)
			{
				windowAccessor.Toast(Resources.SNeedOpenCase);
				return;
			}

			//choose one File
			var files = FileHelper.OpenVideoFilesDialog();
			if (files.HaveItems())
			{
				string file = files[0];

				// 限制文件大小
				if (FileHelper.FileSizeGreaterThan(file, limit_video_file_size))
				{
					var fname = Path.GetFileName(file);
					_ = windowAccessor.AlertAsync($"对于视频素材，文件 {fname} 不能大于 100MiB", Resources.SFileTooLarge);
					return;
				}

				var mvm = lifetimeScope.Resolve<VideoMaterialViewModel>();

				ConfigDefaultImportMaterial(mvm);

				await CopyLocalToMaterialFolderAsync(mvm.Material, files);

				mvm.DisplayRatio = MaterialRatio.Ratio16_10;
				mvm.DisplayName = Path.GetFileNameWithoutExtension(file);
				await eventAggregator.PublishOnUIThreadAsync(new MaterialResourceMsg(mvm));
			}
		}

		private void ConfigDefaultImportMaterial(MaterialViewModel material)
		{
			// A new Guid on every import keeps materials distinct even when the same file is
			// imported twice.
			material.Material.Id = Guid.NewGuid();
			material.Material.Width = default_material_size;
			material.Material.Height = default_material_size;
			material.Material.Left = 25;
			material.Material.Top = 25;
		}

		private async Task CopyLocalToMaterialFolderAsync(FileMaterial material, IEnumerable<string> localFileCollection, string? changeFileExtension = null)
		{
			// Local files are copied into the case's material folder first; the returned relative
			// paths drive everything below.
			var relPathCollection = await dataAccessor.CopyToMaterialFolderAsync(localFileCollection, changeFileExtension);

			// if login，Part of the material needs to be synchronized to the cloud
			var usableFileCollection = httpAccessor.IsLogin
				? relPathCollection.Select(dd => httpAccessor.CombineFileObjectKey(dd))
				: relPathCollection.Select(dd => Path.GetFileName(dd));

			material.Urls.AddRange(usableFileCollection);

			// if login
			if (httpAccessor.IsLogin)
			{
				// Upload is requested only when logged in, and only for keys not already present.
				dataAccessor.CurrentEbsx.Worker.PutFileSyncIfNotExist(usableFileCollection);
			}
		}

		private MaterialType GetMaterialType(string filePath)
		{
			// The comparison is case-insensitive through ToLower, e.g. ".DOCX" maps to Word.
			var extensionName = Path.GetExtension(filePath).ToLower();

			return extensionName switch
			{
				".docx" => MaterialType.Word,
				".pptx" => MaterialType.PPT,
				".xlsx" => MaterialType.Excel,
				_ => MaterialType.PPT,
			};
		}

		private async Task DownloadMaterial(string fileKey)
		{
			var cos = lifetimeScope.Resolve<CosAccessor>();

			var fileName = System.IO.Path.GetFileName(fileKey);
			var toFolder = dataAccessor.CurrentEbsx.MaterialsFolder;
			// The check uses only the key's file name, so an existing file with that name in the
			// materials folder is reused and no download happens.
			if (!System.IO.File.Exists(System.IO.Path.Combine(toFolder, fileName)))
			{
				await cos.DownloadObjectAsync(fileKey, toFolder, fileName);
			}

		}

		protected override async Task OnActivateAsync(CancellationToken cancellationToken)
		{
			await base.OnActivateAsync(cancellationToken);
		}
	}
}
