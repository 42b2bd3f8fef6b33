/*
 * Backs a dialog for browsing a server-side material library. It lists the folders and asset files
 * of one directory, keeps a breadcrumb trail of opened folders, and searches by name or type. It
 * also creates, renames and deletes entries, uploads local files, and hands a chosen file back
 * through the SubmitContinue callback. Each listing comes from httpAccessor and becomes
 * AssetResourceNode objects in AssetResourceNodes. The last breadcrumb entry in AssetNavigates is
 * the directory that creating, renaming and uploading act on. Uploads first go to object storage
 * through cosAccessor and are then registered on the server. Deactivation clears all collections,
 * drops the callback and disposes the search subscription.
 */
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Properties;
using VALNOTEC.Client.Shared.Models;
using VALNOTEC.Core.Models.Dto;
using VALNOTEC.Widgets;
using ObvoDex;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Size = System.Windows.Size;

namespace VALNOTEC.Client.Views
{
    public class MyAssetsViewModel : Screen, IPerRequestModule
    {
        /// <summary>
        /// Read once from application settings when the type is first used. A single remaining
        /// video file larger than this many bytes stops the whole upload batch.
        /// </summary>
        private static readonly long Assets_VideoFile_SizeLimit = Settings.Default.Assets_VideoFile_SizeLimit;
        private readonly CosAccessor cosAccessor;
        private readonly HttpAccessor httpAccessor;
        private readonly WindowAccessor windowAccessor;
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private bool isBusy;
        private string busyContent;
        /// <summary>
        /// Items shown in the list. A directory load or a search replaces this with a new
        /// collection. Create, rename, delete and upload edit it in place.
        /// </summary>
        private BindableCollection<AssetResourceNode> assetResourceNodes = new BindableCollection<AssetResourceNode>();
        private AssetResourceNode activeAssetResourceNode;
        /// <summary>
        /// Breadcrumb from the root folder down to the directory being shown. Its last entry
        /// supplies the target directory id for new folders, uploads and folder renames.
        /// </summary>
        private BindableCollection<AssetResourceNode> assetNavigates = new BindableCollection<AssetResourceNode>();
        private BindableCollection<SearchAsset> assetResourceTypes = new BindableCollection<SearchAsset>();
        /// <summary>
        /// Lowercase extensions, compared against Path.GetExtension(...).ToLower() in
        /// UploadResource, so "A.XLSX" matches too. Files with these extensions are dropped from an
        /// upload.
        /// </summary>
        private readonly List<string> OFFICE_EXTENSION = new List<string>
        {
            ".xls", ".xlsx", ".xlsm", ".xlsb", ".csv", ".xml", ".et", ".ett", ".xlt", ".xltx", ".xltm", ".xlam", ".xla", ".doc", ".docx", ".dot", ".dotx", ".docm", ".dotm", ".ppt", ".pptx", ".xps", ".wps", ".wpt"
        };
        /// <summary>
        /// Set by the screen's opener. It is invoked with the chosen file on double-click or
        /// confirm, just before the screen closes.
        /// </summary>
        private Func<AssetFileResourceNode, Task> submitContinue;

        public MyAssetsViewModel(HttpAccessor httpAccessor, WindowAccessor windowAccessor, IEventAggregator eventAggregator, CosAccessor cosAccessor)
        {
            this.httpAccessor = httpAccessor;
            this.windowAccessor = windowAccessor;
            this.cosAccessor = cosAccessor;
        }
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // Notifies only on a real change, so setting the same busy state again raises no
                // PropertyChanged. The other properties use the same pattern.
                if (isBusy == value)
                    return;
                isBusy = value;
                this.OnPropertyChanged(nameof(IsBusy));
            }
        }
        public string BusyContent
        {
            get => busyContent;
            set
            {
                // Ordinal comparison, so null and "" count as different values, and switching
                // between them still notifies.
                if (string.Equals(busyContent, value, StringComparison.Ordinal))
                    return;
                busyContent = value;
                this.OnPropertyChanged(nameof(BusyContent));
            }
        }
        public BindableCollection<AssetResourceNode> AssetResourceNodes
        {
            get => assetResourceNodes;
            set
            {
                // BindableCollection does not override Equals, so this is a reference check:
                // assigning a new collection always notifies, even when it holds the same items.
                if (Equals(AssetResourceNodes, value))
                    return;
                assetResourceNodes = value;
                this.OnPropertyChanged(nameof(AssetResourceNodes));
            }
        }
        public AssetResourceNode ActiveAssetResourceNode
        {
            get => activeAssetResourceNode;
            set
            {
                if (Equals(activeAssetResourceNode, value))
                    return;
                activeAssetResourceNode = value;
                this.OnPropertyChanged(nameof(ActiveAssetResourceNode));
            }
        }
        public BindableCollection<AssetResourceNode> AssetNavigates
        {
            get => assetNavigates;
            set
            {
                if (Equals(AssetNavigates, value))
                    return;
                assetNavigates = value;
                this.OnPropertyChanged(nameof(AssetNavigates));
            }
        }
        public BindableCollection<SearchAsset> AssetResourceTypes
        {
            get => assetResourceTypes;
            set
            {
                if (Equals(AssetResourceTypes, value))
                    return;
                assetResourceTypes = value;
                this.OnPropertyChanged(nameof(AssetResourceTypes));
            }
        }
        public Func<AssetFileResourceNode, Task> SubmitContinue
        {
            get
            {
                return submitContinue;
            }
            set
            {
                if (Equals(SubmitContinue, value))
                    return;
                submitContinue = value;
                this.OnPropertyChanged(nameof(SubmitContinue));
            }
        }
        /// <summary>
        /// Holds the throttled search-box subscription created in OnViewLoaded so OnDeactivateAsync
        /// can dispose it.
        /// </summary>
        private IDisposable searchByNameIDisposable;
        public IDisposable SearchByNameIDisposable
        {
            get
            {
                return searchByNameIDisposable;
            }
            set
            {
                if (Equals(searchByNameIDisposable, value))
                    return;
                searchByNameIDisposable = value;
                this.OnPropertyChanged(nameof(SearchByNameIDisposable));
            }
        }
        /// <summary>
        /// Builds the type filter list before the view is loaded and the first listing is
        /// requested.
        /// </summary>
        protected override Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            CreateSearchAssetType();
            return base.OnInitializeAsync(cancellationToken);
        }
        /// <summary>
        /// GetMaterialResourceDirectory catches its own exceptions, so awaiting it inside this
        /// async void override does not let errors escape to the dispatcher.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            if (view is MyAssetsView myAssetView)
            {
                // Each TextChanged event is mapped to the box's current text. Throttle lets a
                // value through only after 500 ms without another change, so typing "abc" quickly
                // gives one call with "abc". Throttle emits on a timer thread, so ObserveOn
                // returns to the UI context captured here before the handler touches bound
                // collections.
                SearchByNameIDisposable = Observable.FromEventPattern(myAssetView.SearchText, "TextChanged").Select(f =>
                {
                    return myAssetView.SearchText.Text;
                }).Throttle(TimeSpan.FromMilliseconds(500)).ObserveOn(SynchronizationContext.Current).Subscribe(HandleSearchTextChanged);
            }

            // 加载素材目录
            await GetMaterialResourceDirectory();
        }
        /// <summary>
        /// After this runs, a reactivated instance starts empty. The subscription and listing come
        /// back only when OnViewLoaded runs again.
        /// </summary>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            AssetResourceNodes.Clear();
            AssetNavigates.Clear();
            AssetResourceTypes.Clear();
            SubmitContinue = null;
            SearchByNameIDisposable?.Dispose();
            return base.OnDeactivateAsync(close, cancellationToken);
        }
        /// <summary>
        /// Declared async void so it can be passed to Subscribe directly. The try/catch logs errors
        /// here, because nothing awaits this method.
        /// </summary>
        public async void HandleSearchTextChanged(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    // The breadcrumb is cleared first because a root load with no id appends the
                    // root entry again; without this, the root would appear twice.
                    AssetNavigates.Clear();
                    await GetMaterialResourceDirectory();
                }
                else
                {
                    // The list is emptied before the request. If the server returns a non-success
                    // status, the list stays empty.
                    AssetResourceNodes.Clear();
                    var assetFilesResponse = await httpAccessor.SearchMaterialAssetByFileName(input);
                    if (assetFilesResponse.StatusCode == ConstValue.SuccessCode)
                    {
                        CreateAssetFileResourceNode(assetFilesResponse.Data);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
        /// <summary>
        /// Search results keep each file's own DirectoryId, whereas a directory listing stamps
        /// every file with the listed directory's id. FileType is cast directly from the server's
        /// number to AssetResourceType.
        /// </summary>
        private void CreateAssetFileResourceNode(List<AssetFileInfo> fileInfos)
        {
            var nodes = fileInfos?.Select(f => new AssetFileResourceNode(cosAccessor, f.Url, f.FileSize, f.ResourceId, f.DirectoryId, f.Name, (AssetResourceType)f.FileType, cosAccessor.CorrectAbsoluteUrl(f.Thumbnail)));
            AssetResourceNodes = new BindableCollection<AssetResourceNode>(nodes);
            // Hands RemoveTail the first breadcrumb entry, which is the root that
            // GetMaterialResourceDirectory adds. AssetNavigateItemClick makes the same call with
            // the clicked entry when jumping back.
            AssetNavigates.RemoveTail(AssetNavigates.FirstOrDefault(), false);
        }
        /// <summary>
        /// Sets the order of the type filter. The UnKnown entry stands for all types;
        /// SearchAssetResource handles it without a type search.
        /// </summary>
        private void CreateSearchAssetType()
        {
            var searchTypes = new BindableCollection<SearchAsset>();
            searchTypes.Add(new SearchAsset() { Name = "全部", AssetResourceType = AssetResourceType.UnKnown });
            searchTypes.Add(new SearchAsset() { Name = "图片", AssetResourceType = AssetResourceType.Image });
            searchTypes.Add(new SearchAsset() { Name = "视频", AssetResourceType = AssetResourceType.Video });
            searchTypes.Add(new SearchAsset() { Name = "DICOM", AssetResourceType = AssetResourceType.Dicom });
            AssetResourceTypes = searchTypes;
        }
        public async Task SearchAssetResource(SearchAsset searchAsset)
        {
            try
            {
                if (searchAsset == null)
                {
                    return;
                }
                // UnKnown is the "all" entry, so no type search is sent; the root listing is
                // loaded instead, on a cleared breadcrumb as an empty search box does.
                if (searchAsset.AssetResourceType == AssetResourceType.UnKnown)
                {
                    AssetNavigates.Clear();
                    await GetMaterialResourceDirectory();
                    return;
                }
                // The list is emptied first and refilled only when the type search returns the
                // success code.
                AssetResourceNodes.Clear();
                var assetFilesResponse = await httpAccessor.SearchMaterialAssetByFileType(searchAsset.AssetResourceType);
                if (assetFilesResponse.StatusCode == ConstValue.SuccessCode)
                {
                    CreateAssetFileResourceNode(assetFilesResponse.Data);
                }
            }
            catch (Exception e)
            {
                logger.Error("SelectAssetResource:" + e.Message);
                this.windowAccessor.Toast("搜索素材失败:" + e.Message);
            }
        }
        /// <summary>
        /// Appends a folder to the end of the breadcrumb. It completes synchronously, and the
        /// awaited Task.CompletedTask adds no real asynchrony.
        /// </summary>
        private async Task AddAssetNavigateItem(AssetResourceNode assetResourceNode)
        {
            AssetNavigates.Add(assetResourceNode);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Loads one directory, or the root when id is null, and rebuilds the list: an upload tile
        /// first, then subfolders, then files. Busy state stays set for the whole call and is reset
        /// in finally. An exception clears the list and shows a toast. A non-success status leaves
        /// the previous list as it was.
        /// </summary>
        private async Task GetMaterialResourceDirectory(Guid? id = null)
        {
            try
            {
                IsBusy = true;
                BusyContent = "加载中...";

                var res = await httpAccessor.GetMaterialLibraryDirectory(id);

                if (res.StatusCode == ConstValue.SuccessCode)
                {
                    AssetResourceNodes.Clear();

                    // The upload tile has no directory id. SelectAssetResource turns a click on it
                    // into an upload, and AssetListBoxItemMouseDoubleClick ignores it.
                    IEnumerable<AssetResourceNode> assetResourceNodes = new List<AssetResourceNode>
                    {
                        new AssetResourceNode(null, "上传素材", AssetResourceType.Upload)
                    };


                    // Only a root load adds to the breadcrumb. Opening a folder appends the entry
                    // before calling this method, and breadcrumb clicks trim it, so nested loads
                    // add nothing here.
                    if (id == null) //顶级目录
                    {
                        AssetNavigates.Add(new AssetResourceNode(res.Data.DirectoryId, "我的文件", AssetResourceType.Folder));
                    }

                    var subdirectories = res.Data.SubDirectorys?.Select(t => new AssetResourceNode(t.DirectoryId, t.Name, AssetResourceType.Folder));
                    // Every file gets the listed directory's id. RenameAsset later sends that id
                    // back as the file's directory.
                    var assetFiles = res.Data.Resources?.Select(f => new AssetFileResourceNode(cosAccessor,
                        f.Url,
                        f.FileSize,
                        f.ResourceId,
                        res.Data.DirectoryId,
                        f.Name, (AssetResourceType)f.FileType,
                        cosAccessor.CorrectAbsoluteUrl(f.Thumbnail)));

                    // Concat and Select are lazy. The whole chain is built only when the new
                    // BindableCollection is created below. For example, 2 folders and 3 files give
                    // 6 nodes, with the upload tile first.
                    if (subdirectories != null)
                        assetResourceNodes = assetResourceNodes.Concat(subdirectories);

                    if (assetFiles != null)
                        assetResourceNodes = assetResourceNodes.Concat(assetFiles);

                    //目录不直接返回 Office 文档
                    assetResourceNodes = assetResourceNodes.Where(it => it.FileType != AssetResourceType.Office);

                    AssetResourceNodes = new BindableCollection<AssetResourceNode>(assetResourceNodes);
                }
            }
            catch (Exception e)
            {
                logger.Error("GetMaterialResourceDirectory:" + e.Message);
                AssetResourceNodes.Clear();
                this.windowAccessor.Toast("获取素材列表失败:" + e.Message);
            }
            finally
            {
                BusyContent = "";
                IsBusy = false;
            }
        }
        /// <summary>
        /// A click on the upload tile starts an upload and then clears the selection, so the tile
        /// never stays active. Any other node becomes the active node that Comfire returns. Nothing
        /// happens while ActiveAssetResourceNode is null.
        /// </summary>
        public async Task SelectAssetResource(AssetResourceNode assetResourceNode)
        {
            if (assetResourceNode == null || ActiveAssetResourceNode == null)
            {
                return;
            }
            if (assetResourceNode.FileType == AssetResourceType.Upload)
            {
                await UploadResource();
                ActiveAssetResourceNode = null;
                return;
            }
            ActiveAssetResourceNode = assetResourceNode;
        }
        /// <summary>
        /// Opening a folder appends it to the breadcrumb before loading, so it is the last entry
        /// when the listing arrives. Any other node is cast with "as" to AssetFileResourceNode,
        /// passed to the callback, and then the screen closes.
        /// </summary>
        public async Task AssetListBoxItemMouseDoubleClick(AssetResourceNode assetResourceNode)
        {
            if (assetResourceNode == null || assetResourceNode.FileType == AssetResourceType.Upload)
            {
                return;
            }
            if (assetResourceNode.FileType == AssetResourceType.Folder)
            {
                await AddAssetNavigateItem(assetResourceNode);
                await GetMaterialResourceDirectory(assetResourceNode.DirectoryId);
                return;
            }
            // 双击素材文件
            await SubmitContinue?.Invoke(assetResourceNode as AssetFileResourceNode);
            await TryCloseAsync();
        }
        /// <summary>
        /// Clicking the last breadcrumb entry is ignored because that directory is already shown.
        /// Otherwise RemoveTail trims the entries after the clicked one, and its directory is
        /// reloaded.
        /// </summary>
        public async Task AssetNavigateItemClick(AssetResourceNode arg)
        {
            if (arg == null)
            {
                return;
            }
            //最后一个素材导航节点不能触发单击事件
            if (AssetNavigates.LastOrDefault() == arg)
            {
                return;
            }
            AssetNavigates.RemoveTail(arg, false);

            await GetMaterialResourceDirectory(arg.DirectoryId);
        }

        /// <summary>
        /// Creates a subfolder inside the directory at the end of the breadcrumb; with an empty
        /// breadcrumb it does nothing. The dialog's SubmitContinue rejects blank names and any name
        /// already shown in the list. Only a true result from ShowDialogAsync sends the request.
        /// </summary>
        public async Task CreateAssetDir()
        {
            if (AssetNavigates.Count > 0)
            {
                try
                {
                    var item = AssetNavigates.LastOrDefault();

                    var entry = new EntryViewModel { DisplayName = "新建目录" };
                    entry.SubmitContinue = async () =>
                    {
                        // Checks the typed name against every shown node, files and the upload
                        // tile included, with exact, case-sensitive matching.
                        if (AssetResourceNodes.Any((dd) => dd.DisplayName == entry.Text))
                        {
                            this.windowAccessor.Toast($"已包含名为 {entry.Text} 的目录");
                            return await Task.FromResult(false);
                        }
                        return await Task.FromResult(!string.IsNullOrWhiteSpace(entry.Text));
                    };
                    if (true == await windowAccessor.ShowDialogAsync(entry))
                    {
                        // 请求服务器
                        var res = await httpAccessor.CreateMaterialLibraryDir(entry.Text, item.DirectoryId);
                        if (res.StatusCode == ConstValue.SuccessCode)
                        {
                            // On success the new folder is appended to the end of the list
                            // locally, without reloading the directory.
                            AssetResourceNodes.Add(new AssetResourceNode(res.Data.DirectoryId, res.Data.Name, AssetResourceType.Folder));
                        }
                        else
                        {
                            this.windowAccessor.Toast("新建目录失败:" + res.StatusMessage);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error("CreateAssetDir:" + e.Message);
                    this.windowAccessor.Toast("新建目录失败:" + e.Message);
                }
                finally { IsBusy = false; }
            }
        }
        /// <summary>
        /// 默认的ContextMenu菜单
        /// </summary>
        public async Task DeleteAsset(AssetResourceNode item)
        {
            if (null == item)
                return;
            try
            {
                IsBusy = true;

                if (item.GetType() == typeof(AssetResourceNode))
                {
                    if (true == (await windowAccessor.ConfirmAsync(item.DisplayName, "删除目录", MessageBoxImage.Warning, null)))
                    {
                        var res = await httpAccessor.DelMaterialLibraryDir(new[] { item.DirectoryId.Value });
                        if (res.StatusCode == ConstValue.SuccessCode)
                        {
                            // The node is removed locally only after the server reports success; a
                            // refused delete leaves the list unchanged.
                            AssetResourceNodes.Remove(item);
                        }
                        else
                        {
                            this.windowAccessor.Toast("目录删除失败:" + res.StatusMessage);
                        }
                    }
                }
                else if (item.GetType() == typeof(AssetFileResourceNode))
                {
                    if (item is AssetFileResourceNode assetFile)
                    {
                        if (true == (await windowAccessor.ConfirmAsync(item.DisplayName, "删除素材", MessageBoxImage.Warning, null)))
                        {
                            var res = await httpAccessor.DelMaterialAssetFile(assetFile.ResourceId);
                            if (res.StatusCode == ConstValue.SuccessCode)
                            {
                                AssetResourceNodes.Remove(item);
                            }
                            else
                            {
                                this.windowAccessor.Toast("素材删除失败:" + res.StatusMessage);
                            }
                        }
                    }
                }
                else
                {
                    throw new NotSupportedException(string.Format("无法识别的类型：{0}", item));
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                this.windowAccessor.Toast("删除失败，" + e.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// 默认的ContextMenu菜单
        /// </summary>
        public async Task RenameAsset(AssetResourceNode item)
        {
            if (null == item)
                return;
            try
            {
                var vm = new EntryViewModel { Text = item.DisplayName, DisplayName = "重命名" };
                vm.SubmitContinue = async () =>
                {
                    if (AssetResourceNodes.Any((dd) => dd.DisplayName == vm.Text))
                    {
                        this.windowAccessor.Toast($"已包含名为 {vm.Text} 的目录");
                        return await Task.FromResult(false);
                    }
                    return await Task.FromResult(!string.IsNullOrWhiteSpace(vm.Text));
                };

                if (true == await windowAccessor.ShowDialogAsync(vm))
                {
                    if (item.GetType() == typeof(AssetResourceNode))
                    {
                        var res = await httpAccessor.RenameMaterialLibraryDir(vm.Text, AssetNavigates.LastOrDefault().DirectoryId, item.DirectoryId.Value);
                        if (res.StatusCode == ConstValue.SuccessCode)
                        {
                            // Updates the first shown node with the same directory id, and only
                            // after the server accepts the rename.
                            AssetResourceNodes.FirstOrDefault(t => t.DirectoryId == item.DirectoryId).DisplayName = vm.Text;
                        }
                        else
                        {
                            this.windowAccessor.Toast("重命名失败:" + res.StatusMessage);
                        }
                    }
                    else if (item.GetType() == typeof(AssetFileResourceNode))
                    {
                        if (item is AssetFileResourceNode file)
                        {
                            var res = await httpAccessor.UpdateMaterialAssetFile(file.FileUrl, vm.Text, file.FileType.GetValueOrDefault(), file.FileSize, file.DirectoryId.Value, file.ResourceId);
                            if (res.StatusCode == ConstValue.SuccessCode)
                            {
                                (AssetResourceNodes.OfType<AssetFileResourceNode>().FirstOrDefault(t => t.ResourceId == file.ResourceId)).DisplayName = vm.Text;
                            }
                            else
                            {
                                this.windowAccessor.Toast("重命名失败:" + res.StatusMessage);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                this.windowAccessor.Toast("修改失败，" + e.Message);
            }
        }
        /// <summary>
        /// Office files are removed with a toast, and the rest continue. Any remaining video over
        /// the size limit aborts the batch before any upload. The files are then uploaded to object
        /// storage one by one, and successes are collected. Each collected file then gets a server
        /// record and is added to the list. Object storage failures are skipped silently. A record
        /// failure shows a toast for that file, and the loop moves on to the next.
        /// </summary>
        public async Task UploadResource()
        {
            // Only files that exist on disk are measured, and FileHelper.IsVideoFile decides which
            // files count as video.
            static bool limitVideoFileExceeded(IEnumerable<string> files)
            {
                return files.Where(ff => FileHelper.IsVideoFile(ff)).Select(ff => new FileInfo(ff)).Any(ff =>
                ff.Exists && ff.Length > Assets_VideoFile_SizeLimit
                );
            }

            // When the dialog returns null, the method does nothing and busy state is never set.
            var files = this.windowAccessor.OpenAllFilesDialog(true);
            if (files != null)
            {
                try
                {
                    var officeDetected = files.Where(it =>
                    {
                        // For example, "Report.XLSX" yields ".xlsx", which is in the list, so the
                        // file is dropped.
                        return OFFICE_EXTENSION.Contains(Path.GetExtension(it).ToLower());
                    }).ToArray();

                    if (officeDetected.Count() > 0)
                    {
                        this.windowAccessor.Toast("不支持OFFICE文档");
                    }

                    files = files.Except(officeDetected).ToArray();

                    if (limitVideoFileExceeded(files))
                    {
                        var sizeString = FileHelper.ToFileSizeString(Assets_VideoFile_SizeLimit, "F0");
                        this.windowAccessor.Toast(Core.Properties.Resources.SFileTooLarge + $" 视频大小限制{sizeString}");
                        return;
                    }

                    var pendFiles = new List<(FileInfo, string/*cosPath*/, Guid/*directoryId*/)>();
                    IsBusy = true;
                    // Read once, so every file in the batch goes to the directory shown when the
                    // upload started, even if the breadcrumb changes during the awaits.
                    var directoryId = AssetNavigates.LastOrDefault().DirectoryId.Value;
                    //先将文件上传到对象存储
                    var emptyProgress = new Progress<double>();
                    foreach (var file in files)
                    {
                        var fileInfo = new FileInfo(file);
                        BusyContent = "正在上传 " + fileInfo.Name;

                        // The object name is the user's mobile, then a new GUID, then the original
                        // extension. "clip.mp4" becomes "<mobile>/<guid>.mp4", so two files with
                        // the same name never collide.
                        var cosPath = $"{httpAccessor.UserInfo.Mobile}/{Guid.NewGuid()}{fileInfo.Extension}"; //保存的路径 和文件名
                        var upSucc = await cosAccessor.UploadObjectAsync(file, cosPath, emptyProgress);

                        if (upSucc)
                        {
                            pendFiles.Add((fileInfo, cosPath, directoryId));
                        }
                    }

                    //创建数据库记录
                    if (pendFiles.Count > 0)
                    {
                        foreach (var fileItem in pendFiles)
                        {
                            try
                            {
                                BusyContent = "正在保存 " + fileItem.Item1.Name;

                                var fileType = GetAssetResourceType(fileItem.Item1);

                                #region 上传视频时，截取封面
                                TimeSpan? duration = null;
                                string vCoverCos = null;
                                // For a video, the duration is measured and a frame is extracted
                                // into a temporary image, with "3" passed to GetPicFromVideo. The
                                // image is uploaded at the video's object path with ".jpg"
                                // appended. The local image is deleted only after a successful
                                // upload. A failed cover upload is logged, and the record is
                                // created without a cover.
                                if (fileType == AssetResourceType.Video)
                                {
                                    var vFile = fileItem.Item1.FullName;
                                    // GetRandomFileName returns a bare file name with no folder,
                                    // so the frame is written to and read from the current working
                                    // directory.
                                    var imgFile = Path.GetRandomFileName();
                                    var imgCos = fileItem.Item2 + ".jpg";

                                    duration = FFmpegHelper.GetDuration(fileItem.Item1.FullName);
                                    FFmpegHelper.GetPicFromVideo(vFile, imgFile, "3");
                                    var upSucc = await cosAccessor.UploadObjectAsync(imgFile, imgCos);
                                    if (upSucc)
                                    {
                                        vCoverCos = imgCos;
                                        File.Delete(imgFile);
                                    }
                                    else
                                        logger.Warn("upload video thumb file fault. video = {0}", vFile);
                                }
                                #endregion

                                var response = await httpAccessor.CreateMaterialAssetFile(fileItem.Item2, fileItem.Item1.Name,
                                    fileType, (int)fileItem.Item1.Length, fileItem.Item3, duration?.TotalSeconds, vCoverCos);
                                if (response.StatusCode == ConstValue.SuccessCode)
                                {
                                    var sfile = response.Data;
                                    // The node uses the locally detected fileType and the batch's
                                    // directoryId, not values taken from the response.
                                    var assetFile = new AssetFileResourceNode(cosAccessor, sfile.Url, sfile.FileSize, sfile.ResourceId, 
                                        directoryId, sfile.Name, fileType, cosAccessor.CorrectAbsoluteUrl(sfile.Thumbnail));

                                    AssetResourceNodes.Add(assetFile);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(fileItem.Item1.FullName + " 上传失败:" + ex.Message);
                                this.windowAccessor.Toast(fileItem.Item1.FullName + " 上传失败");
                            }
                        }
                    }
                    pendFiles.Clear();
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }
                finally
                {
                    IsBusy = false;
                    BusyContent = "";
                }
            }
        }
        /// <summary>
        /// Matches extensions without regard to case, so "photo.JPG" gives Image and ".gif" gives
        /// UnKnown. A file with no extension is inspected with DicomHelper and counts as Dicom only
        /// if recognised. UnKnown files are still uploaded, with that type.
        /// </summary>
        private AssetResourceType GetAssetResourceType(FileInfo file)
        {
            if (string.IsNullOrWhiteSpace(file.Extension))
            {
                if (DicomHelper.IsDicomFile(file.FullName))
                {
                    return AssetResourceType.Dicom;
                }
                return AssetResourceType.UnKnown;
            }
            switch (file.Extension.ToLower())
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                    return AssetResourceType.Image;
                case ".dcm":
                    return AssetResourceType.Dicom;
                case ".mp4":
                    return AssetResourceType.Video;
                default:
                    return AssetResourceType.UnKnown;
            }
        }
        /// <summary>
        /// Returns the active node only when it is an actual file, not a folder, the upload tile or
        /// an UnKnown type. Otherwise it shows a toast and the screen stays open.
        /// </summary>
        public async Task Comfire()
        {
            if (ActiveAssetResourceNode != null && ActiveAssetResourceNode.FileType != AssetResourceType.Folder && ActiveAssetResourceNode.FileType != AssetResourceType.Upload && ActiveAssetResourceNode.FileType != AssetResourceType.UnKnown)
            {
                //将选中的图片返回回去
                await SubmitContinue?.Invoke(ActiveAssetResourceNode as AssetFileResourceNode);
                await TryCloseAsync();
                return;
            }
            windowAccessor.Toast("请选择有效的文件");
        }
        /// <summary>
        /// Closes without invoking SubmitContinue, so the opener receives no file.
        /// </summary>
        public async Task Cancel()
        {
            await TryCloseAsync();
        }
    }
}
