/*
 * Drives a publish dialog that turns the open document into one of three outputs: a complete local
 * pack, a server-side pack or an MP4 export. Submit reads the first checked option and branches.
 * The local branch validates the inputs and copies the document file and the asset files it names
 * into SaveFolder\Name. It then hands the camera materials to a progress window, whose callback
 * rewrites the copy and deletes the pack on failure. The cloud branch sends the chosen remote
 * folder, case id and RemoteName to the server, and the MP4 branch only publishes a message
 * carrying the target path. Each branch closes the dialog itself, so a validation failure or a
 * failed cloud request leaves it open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using ObvoDex;
using ObvoDex.Widgets;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Core;
using VALNOTEC.Core.Models;
using NLog;
using SunTaiLibrary.Helpers;

namespace VALNOTEC.Client
{
    public class PublishPackViewModel : Screen
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private readonly IEventAggregator eventAggregator;
        private readonly DataAccessor dataAccessor;
        private readonly WindowAccessor windowAccessor;
        private readonly HttpAccessor httpAccessor;
        private readonly ILifetimeScope lifetimeScope;
        private readonly IWindowManager windowManager;

        private bool _isBusy;
        private string? _name;
        private string? _remoteName;
        private string? _saveFolder;
        private RemoteDirNodeItem? _remoteSaveFolder;
        public SaveAsType SaveAsTypeAll { get; }
        public SaveAsType SaveAsTypeRemote { get; }
        public SaveAsType SaveAsTypeFullMp4 { get; }

        public BindableCollection<SaveAsType> SaveAsTypeCollections { get; }

        public PublishPackViewModel(IEventAggregator eventAggregator,
            DataAccessor dataAccessor,
            WindowAccessor windowAccessor,
            HttpAccessor httpAccessor,
            ILifetimeScope lifetimeScope,
            IWindowManager windowManager)
        {
            // SaveAsTypeAll starts checked, so Submit picks the full local pack unless another
            // option's IsChecked is set first; if several are checked, the earliest in the
            // collection wins.
            SaveAsTypeAll = new SaveAsType
            {
                Content = "完整保存",
                IsChecked = true,
                SaveAsWay = SaveAsWayType.AllSave
            };
            SaveAsTypeRemote = new SaveAsType
            {
                Content = "云端保存",
                IsChecked = false,
                SaveAsWay = SaveAsWayType.SaveAsRemote
            };
            
            // The MP4 option is always built but is added to SaveAsTypeCollections only when the
            // MP4Enable setting is on; Submit looks only at listed options, so with the setting
            // off it can never choose SaveAsFullMp4.
            SaveAsTypeFullMp4 = new SaveAsType()
            {
                Content = "导出完整MP4",
                IsChecked = false,
                SaveAsWay = SaveAsWayType.SaveAsFullMp4
            };
            SaveAsTypeCollections = new BindableCollection<SaveAsType>()
            {
                SaveAsTypeAll,
                SaveAsTypeRemote,
            };
            if (Properties.Settings.Default.MP4Enable)
            {
                SaveAsTypeCollections.Add(SaveAsTypeFullMp4);
            }
            
            
            this.eventAggregator = eventAggregator;
            this.dataAccessor = dataAccessor;
            this.windowAccessor = windowAccessor;
            this.httpAccessor = httpAccessor;
            this.lifetimeScope = lifetimeScope;
            this.windowManager = windowManager;
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Notifies only on a real change; Submit sets this true on entry and false in its
                // finally block, and also uses it to refuse re-entry.
                if (_isBusy == value) return;
                _isBusy = value;
                this.OnPropertyChanged(nameof(IsBusy));
            }
        }

       
        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison means a change of letter case alone still counts as a change
                // and notifies the view.
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                this.OnPropertyChanged(nameof(Name));
            }
        }
        public string RemoteName
        {
            get => _remoteName;
            set
            {
                if (string.Equals(_remoteName, value, StringComparison.Ordinal)) return;
                _remoteName = value;
                this.OnPropertyChanged(nameof(RemoteName));
            }
        }
        public string SaveFolder
        {
            get => _saveFolder;
            set
            {
                if (string.Equals(_saveFolder, value, StringComparison.Ordinal)) return;
                _saveFolder = value;
                this.OnPropertyChanged(nameof(SaveFolder));
            }
        }
        public RemoteDirNodeItem RemoteSaveFolder
        {
            get => _remoteSaveFolder;
            // The setter is private: the value changes only through ChangeRemoteFolder, and Submit
            // refuses the cloud option while it is null.
            private set
            {
                if (Equals(_remoteSaveFolder, value)) return;
                _remoteSaveFolder = value;
                this.OnPropertyChanged(nameof(RemoteSaveFolder));
            }
        }
        

        

        
        // 校验生成信息
       
        private void ValidatePackAndThrow()
        {
            // Checks run in order and the first failure throws a ValidationException, which Submit
            // turns into a toast; Directory.Exists also returns false for a null or empty
            // SaveFolder, so an unset folder fails here.
            if (string.IsNullOrEmpty(Name))
                throw new ValidationException("生成名称不能为空。");
            if (!Directory.Exists(SaveFolder))
                throw new ValidationException("保存路径不存在。");
            // Name becomes a folder name, so a character that is invalid in file names is
            // rejected, and the first offending one, c, is shown in the message.
            if (FileHelper.HaveInvalidFileNameChar(Name, out var c))
            {
                throw new ValidationException($"文件名包含非法字符：{c}");
            }

            // An existing SaveFolder\Name folder is refused, so the copy never mixes with earlier
            // content and the recursive delete done on a failed download removes only what this
            // publish created.
            if (Directory.Exists(Path.Combine(SaveFolder, Name)))
            {
                throw new ValidationException("路径已存在，请更改保存位置。");
            }
            // Pins are read from the open document, not from a copy; at least two are required,
            // and DownloadVideoAsync relies on a first and a last pin to build its time window.
            var thumbtacks = this.dataAccessor.CurrentEbsx.Worker.GetMany<ThumbtackDetailDto>();
            if(thumbtacks==null)
            {
                throw new ValidationException("未找到本地图钉信息");
            }
            if (thumbtacks.Count() <2)
            {
                throw new ValidationException("图钉数量必须大于两个");
            }
        }

        public void ChangeFolder()
        {
            // SaveFolder stays unchanged when FolderBrowserDialog returns false.
            if (FileDialogExtension.FolderBrowserDialog(out var path)) SaveFolder = path;
        }

        // 浏览远端学习中心文件夹
        public async Task ChangeRemoteFolder()
        {
            // RemoteSaveFolder changes only when the picker returns true and an item is checked,
            // so cancelling keeps the earlier choice.
            var vm = lifetimeScope.Resolve<LocateCaseDirectoryViewModel>();
            vm.DirType = RemoteDirType.CreateCloudFolder;
            var dialogResult = await this.windowAccessor.ShowDialogAsync(vm);
            if (dialogResult == true && vm.CheckedItem is {} item) RemoteSaveFolder = item.DirNode;
        }
        
       
        // 创建生成文件
        public async Task Submit()
        {
            // Ignores a second click while a publish is still being awaited.
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                // Paired with the false call in finally, so it is undone on every exit, including
                // the early return when no cloud folder is chosen and any exception.
                LocalHelper.SetThreadExecutionState(true);
                // Takes the first checked option in collection order, e.g. All before Remote when
                // both are checked.
                var way = SaveAsTypeCollections.FirstOrDefault(t => t.IsChecked)!.SaveAsWay;
                switch (way)
                {
                    case SaveAsWayType.AllSave:
                        await PublishAsLocalFullPackAsync();
                        break;
                    case SaveAsWayType.SaveAsRemote:
                        // The cloud branch checks only this folder; none of the checks in
                        // ValidatePackAndThrow apply to it.
                        if (RemoteSaveFolder == null)
                        {
                            windowAccessor.Toast("请选择云端保存目录。");
                            return;
                        }
                        await PublishAsCloudPackAsync();
                        break;
                    case SaveAsWayType.SaveAsFullMp4:
                        await DownloadFullMP4Async();
                        break;
                    default:
                        windowAccessor.Toast($"不支持的生成模式:{way}");
                        logger.Warn("不支持的生成模式。"+way);
                        break;
                }
            }
            catch(ValidationException e)
            {
                // Only validation errors become toasts; any other exception leaves Submit after
                // the finally block has reset IsBusy.
                windowAccessor.Toast(e.Message);
            }
            finally
            {
                IsBusy = false;
                LocalHelper.SetThreadExecutionState(false);
            }
        }
        
        #region 分支路径
        // 生成全部本地文件
        
        [AppDataCapture(AppDataCaptureOperationType.AllSave)]
        private async Task PublishAsLocalFullPackAsync()
        {
            // 1. 校验生成信息
            ValidatePackAndThrow();
            
            // 2. 另存为
            var newFolder = SaveValnotecAs(out var baseFolderName, out var valnotecFile);
            
            //执行回放视频下载
            await DownloadVideoAsync(newFolder, baseFolderName, valnotecFile);
            // Closes right after DownloadVideoAsync returns; the download result is handled later
            // by the progress window's callback.
            await this.TryCloseAsync(true);
        }
        // 生成云端zip
        private async Task PublishAsCloudPackAsync()
        {
            // Does nothing, and leaves the dialog open, when the document has no patient case or
            // its UserName is null.
            var currentEbsx = dataAccessor.CurrentEbsx;
            var patientcase = currentEbsx.Worker.GetSingle<PatientcaseDto>();
            if (patientcase != null&&patientcase.UserName!=null)
            {
                //拿到父目录的ID，来创建目录
                Guid parentDirId = RemoteSaveFolder.DirectoryId;
                // The request asks the server to create the pack under the chosen remote folder
                // with RemoteName; the dialog closes only when the status code equals
                // ConstValue.SuccessCode, otherwise the server's message is shown.
                var response = await httpAccessor.CreateRemotePackPatientcaseAsync(parentDirId, patientcase.Id,this.RemoteName);
                if (response.StatusCode == ConstValue.SuccessCode)
                {
                    windowAccessor.Toast("云端保存任务已添加");
                    await this.TryCloseAsync(true);
                }
                else
                {
                    windowAccessor.Toast("云端保存失败:"+response.StatusMessage);
                }
            }
        }
     
        /// <summary>
        /// videoPath is the copied asset folder the videos go into, destFolder is the whole pack
        /// folder removed on failure, and ebsfile is the copied VALNOTEC file whose materials are
        /// rewritten.
        /// </summary>
        public async Task DownloadVideoAsync(string videoPath, string destFolder, string ebsfile)
        {
            logger.Debug("即将下载回放视频");
            // 过滤和当前文件关联的视频
            var packWorker = new EbsxWorker(ebsfile);
            // Pins sorted by time give the playback window, e.g. pins at 10:00, 10:05 and 10:30
            // give StartTime 10:00 and EndTime 10:32, two minutes past the last pin.
            ThumbtackDetailDto[] thumbtacks = this.dataAccessor.CurrentEbsx.Worker.GetMany<ThumbtackDetailDto>().OrderBy(dd=>dd.Time).ToArray();
            DateTime startTime = thumbtacks.FirstOrDefault().Time.Value;
            DateTime endTime = thumbtacks.LastOrDefault().Time.Value.AddMinutes(2);
            
            // Only HikMaterial entries of type IPCameraHik become playback materials; all other
            // materials stay as copied.
            var hikMats = dataAccessor.CurrentEbsx.Worker.GetMany<MaterialDto>().OfType<HikMaterial>();
            var hikBacks = hikMats.Where(x => x.Type == MaterialType.IPCameraHik);
          
            // With no camera materials, the copy already made is the finished pack: it is marked
            // packed and success is reported straight away.
            if(hikBacks.IsNullOrEmpty())
            {
                var (packed, message) = ConvertMaterialType(packWorker, new List<VideoBackPlayMaterial>());
                windowAccessor.Toast(packed ? "保存成功" : "保存失败:" + message);
                try
                {
                    // Passes the copied file to ProcessHelper.ExplorerSelect; a failure is logged
                    // and shown but does not undo the save.
                    ProcessHelper.ExplorerSelect(ebsfile);
                }
                catch(Exception ex)
                {
                    logger.Error("Process.Start:"+ex.Message);
                    windowAccessor.Toast(ex.Message);
                }
                
                return ;
            }
            
            // Each camera becomes a VideoBack material that keeps its Id, layout, ratio and
            // connection details, uses the shared time window, and gets one random file name in
            // Urls.
            var hikVideoList = hikMats.Where(t => t.Type == MaterialType.IPCameraHik)
                .Select(camera =>
                new VideoBackPlayMaterial()
                {
                    StartTime = startTime,
                    EndTime = endTime,
                    Type = MaterialType.VideoBack,
                    Ratio = camera.Ratio,
                    Id = camera.Id,
                    Name = camera.Name,
                    Left = camera.Left,
                    Top = camera.Top,
                    Width = camera.Width,
                    Height = camera.Height,
                    PatientcaseId = camera.PatientcaseId,
                    Urls = { Path.GetRandomFileName() },
                    Channel = camera.Channel,
                    IPAddress = camera.IPAddress,
                    Port = camera.Port,
                    LoginPwd = camera.LoginPwd,
                    LoginName = camera.LoginName
                }).ToList();
            // Autofac matches these named parameters to the progress view model's constructor
            // parameter names, so the names must stay in step with it.
            var vm = lifetimeScope.Resolve<CircularProgressBarViewModel>(
                new NamedParameter("videoBackPlayMaterials", hikVideoList),
                new NamedParameter("folderPath", videoPath));
            // Runs when the progress window reports a result. On Ok the copy's camera materials
            // are swapped for the playback ones, and if that swap fails the whole pack folder is
            // deleted. Any other result also deletes the pack folder, and only Cancel gets its own
            // toast.
            vm.DownResultAction = async (res) =>
            {
                if (res == PublicPackStatus.Ok)
                {
                    var (packed, message) = ConvertMaterialType(packWorker, hikVideoList); // 替换Materials
                    if (!packed)
                    {
                        windowAccessor.Toast("保存失败:"+message);
                        if (Directory.Exists(destFolder))
                        {
                            Directory.Delete(destFolder, true);
                        }
                    }
                    else
                    {
                        windowAccessor.Toast("保存成功");
                        try
                        {
                            ProcessHelper.ExplorerSelect(ebsfile);
                        }
                        catch(Exception ex)
                        {
                            logger.Error("Process.Start:"+ex.Message);
                        }
                    }
                }
                else
                {
                    if (res == PublicPackStatus.Cancel)
                    {
                        windowAccessor.Toast("用户已取消");
                    }
                    if (Directory.Exists(destFolder))
                    {
                        Directory.Delete(destFolder, true);
                    }
                }
                await eventAggregator.PublishOnUIThreadAsync(new DownloadedReLoginMsg()); //对hikvideoback相关的信息删除了需要从新登录
            };
            // ShowWindowAsync opens the window without waiting for it to close, so this method
            // returns before the download finishes.
            await this.windowManager.ShowWindowAsync(vm);
        }
    
        // 导出当前课件为本地mp4
        private async Task DownloadFullMP4Async()
        {
            // Only SaveFolder is checked here, e.g. SaveFolder Out and Name Lesson give the target
            // Out\Lesson.mp4.
            if (string.IsNullOrEmpty(SaveFolder))
            {
                this.windowAccessor.Toast("请选择保存目录");
                return;
            }
            var file = Path.Combine(SaveFolder, Name + ".mp4");
            // The export is done by whatever handles DownloadMp4Msg; this dialog only publishes
            // the path and closes.
            await this.eventAggregator.PublishOnUIThreadAsync(new DownloadMp4Msg(file));

            await this.TryCloseAsync(true);
        }
        #endregion
        

        /// <summary>
        /// Reports failure as (false, message) instead of throwing, so the caller decides whether
        /// to delete the pack. The packed flag is written only when it is not already set.
        /// Materials whose Id appears in the list are deleted and the list is inserted in their
        /// place, so each camera keeps its Id but changes type; with an empty list the delete
        /// matches nothing.
        /// </summary>
        private (bool, string) ConvertMaterialType(EbsxWorker ebsxWorker,
            List<VideoBackPlayMaterial> hikVideoList)
        {
            try
            {
                // 标记为已发布
                var courseware = ebsxWorker.GetSingle<CoursewareInfo>();
                if (!courseware.IsPacked)
                {
                    courseware.IsPacked = true;
                    ebsxWorker.Update(courseware);
                }

                // 替换Materials
                ebsxWorker.Delete<MaterialDto>(t => hikVideoList.Select(f => f.Id).Contains(t.Id));
                ebsxWorker.InsertMany<MaterialDto>(hikVideoList);
                
                return (true, "");
            }
            catch (Exception exception)
            {
                return (false, exception.Message);
            }
        }

        
        /// <summary>
        /// 另存为
        /// </summary>
        public string SaveValnotecAs(out string newtarget, out string ebsfile)
        {
            // Returns the asset folder SaveFolder\Name\<valnotec name>, which is where
            // DownloadVideoAsync writes the videos.
            var sourceFile = dataAccessor.CurrentEbsx.ValnotecFile;
            // 封装目录，复制内容
            var valnotecFile = new FileInfo(sourceFile);
            var valnotecFolderName = Path.GetFileNameWithoutExtension(sourceFile);
            var oldTarget = Path.GetDirectoryName(sourceFile);
            if (!File.Exists(sourceFile)){
                windowAccessor.Toast("文件不存在：EBS元数据文件");
            }
            // 创建生成目录
            var target = Path.Combine(SaveFolder, Name);
            // E.g. source Src\Case\Lesson.x, SaveFolder Out and Name Pack: Out\Pack is created,
            // Lesson.x is copied to Out\Pack\Lesson.x (ebsfile), assets go to Out\Pack\Lesson, and
            // that folder is returned.
            Directory.CreateDirectory(target);
            newtarget = target;
            CopyDirectory(valnotecFile, oldTarget, newtarget);
            
            ebsfile = Path.Combine(newtarget, valnotecFile.Name);
            return Path.Combine(target, valnotecFolderName);
        }
        
        /// <summary>
        /// 复制EBS文件及其引用的素材文件到目标目录
        /// </summary>
        /// <param name="valnotecFile">EBS文件</param>
        /// <param name="srcPath">原始路径</param>
        /// <param name="destPath">目标路径</param>
        public static void CopyDirectory(FileInfo valnotecFile,string srcPath, string destPath)
        {
            // Assets are looked up by file name only in <srcPath>\<valnotec name>, whatever folder the
            // stored URLs point to.
            var valnotecFolderName = Path.GetFileNameWithoutExtension(valnotecFile.Name);
            // A separate worker reads the source file to collect every asset name it refers to:
            // file material URLs, the case background and pin voice URLs.
            var ebsxWorker = new EbsxWorker(valnotecFile.FullName);
            var patientcase=ebsxWorker.GetSingle<PatientcaseDto>();
            var imagePaths = ebsxWorker.GetMany<MaterialDto>()
                .OfType<FileMaterial>().SelectMany(dd => dd.Urls)
                .Select(dd=>Path.GetFileName(dd));
            // The set keeps each name once, so a file shared by several materials, the background
            // or pins is copied only once.
            var filesNeedCopy = new HashSet<string>();
            foreach (var imagePath in imagePaths)
            {
                filesNeedCopy.Add(imagePath);
            }
            if (patientcase?.Background != null)
            {
                filesNeedCopy.Add(Path.GetFileName(patientcase.Background));
            }

            var voicePaths = ebsxWorker.GetMany<ThumbtackDetailDto>()
                .Where(d => !string.IsNullOrWhiteSpace(d.VoiceUrl))
                .Select(d => Path.GetFileName(d.VoiceUrl));

            if (voicePaths != null&&voicePaths.Any())
            {
                foreach (var voicePath in voicePaths)
                {
                    filesNeedCopy.Add(voicePath);
                }
            }

            
            // The asset folder is created even when nothing needs copying, and the document file
            // is copied beside it with overwrite.
            var dirInfo = Directory.CreateDirectory(Path.Combine(destPath, valnotecFolderName));
            valnotecFile.CopyTo(Path.Combine(destPath,valnotecFile.Name), true);
            foreach (var fileName in filesNeedCopy)
            {
                var sourcePath =Path.Combine(srcPath, valnotecFolderName,fileName);
                // Names with no matching file in the source asset folder are skipped without
                // error.
                if (File.Exists(sourcePath))
                {
                    var targetPath=Path.Combine(dirInfo.FullName, fileName);
                    File.Copy(sourcePath, targetPath, true);
                }
                
            }
        }
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            var ebsfile = dataAccessor.CurrentEbsx.ValnotecFile;
            if (ebsfile!=null)
            {
                // Parent of a file path is the folder holding the file, e.g. Src\Case1\Lesson.x
                // gives Name Case1.
                var dirInfo = new DirectoryInfo(ebsfile);
                // The default name is the name of the folder that holds the VALNOTEC file.
                Name = dirInfo.Parent.Name;
            }
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Removes this view model from the aggregator on every deactivation, whether or not
            // the screen is closing.
            eventAggregator.Unsubscribe(this);
            return base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
