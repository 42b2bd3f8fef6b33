/*
 * Holds one document material and opens it in the desktop application that the shell associates
 * with it. TryChangeFileAsync stores the chosen path as the only material URL. TryLoad runs on
 * activation and from RefreshBrowser; it reads that first URL, builds LinkUrl from the configured
 * template when the URL is an object key, and resolves the local file through the data accessor.
 * The open command then starts that file or brings its running process to the front, and a final
 * close releases the kept process object.
 */
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Core.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace VALNOTEC.Client.Views
{

    public class OfficeMaterialViewModel : FileMaterialViewModel<FileMaterial>, IHaveCommands
    {
        /// <summary>
        /// 当前日志
        /// </summary>
        private readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();

        private readonly WindowAccessor windowAccessor;
        /// <summary>
        /// True when the first URL is an object key; LinkUrl is then built from it.
        /// </summary>
        private bool isSyncObjectFile = false;
        /// <summary>
        /// Local document that the open command starts; it stays null until TryLoad resolves a URL.
        /// </summary>
        private FileInfo officeFile;
        /// <summary>
        /// Process from the last open, or null when none is kept; it is used to bring its window
        /// forward instead of opening the document again.
        /// </summary>
        private Process officeFileProcess;

        public OfficeMaterialViewModel(Autofac.ILifetimeScope lifetimeScope) : base(lifetimeScope)
        {
            this.windowAccessor = lifetimeScope.Resolve<Caliburn.Micro.WindowAccessor>();
            Material = new FileMaterial
            {
                Urls = new System.Collections.Generic.List<string>(),
                Type = MaterialType.Office
            };
            DisplayName = "请选择文档";
            Commands = new BindableCollection<ICommand>
            {
                new ObvodexCommand(TryPlay,()=>true){Text = "打开文档"}
            };
        }

        public ICollection<ICommand> Commands { get; }

        string linkUrl;

        public string LinkUrl
        {
            get => linkUrl;
            set
            {
                // Ordinal comparison, so only a real text change raises PropertyChanged.
                if (string.Equals(linkUrl, value, StringComparison.Ordinal)) return;

                linkUrl = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LinkUrl)));
            }
        }

        /// <summary>
        /// Runs as a command, so it is async void; failures are shown in an alert instead of being
        /// thrown.
        /// </summary>
        private async void TryPlay()
        {
            if (officeFile == null || !officeFile.Exists)
            {
                windowAccessor.Toast("素材文件不存在，无法执行打开操作。");
                return;
            }
            try
            {
                if (officeFileProcess == null || officeFileProcess.HasExited)
                {
                    // The shell opens the document with its associated application.
                    var process = new Process();
                    process.StartInfo.FileName = officeFile.FullName;
                    process.StartInfo.UseShellExecute = true;
                    process.Exited += (ss, ee) =>
                    {
                        officeFileProcess = null;
                    };
                    // Start gives false when the document went to an application already
                    // running; no process is kept then, so the next open starts again.
                    officeFileProcess?.Dispose();
                    officeFileProcess = process.Start() ? process : null;
                }
                else
                {
                    // The document is already open, so its window is brought to the front instead
                    // of starting a second copy.
                    ObvoDex.Widgets.ProcessHelper.ActivateWindow(officeFileProcess);
                }
            }
            catch (Exception ex)
            {
                await windowAccessor.AlertAsync(ex.Message, "打开文件失败。");
            }
        }

        /// <summary>
        /// With fromAsset it builds LinkUrl straight from the first URL and resolves no local file.
        /// Otherwise, when there is at least one URL, it sets LinkUrl only for object keys and
        /// always points officeFile at the data accessor's file for that URL. Exceptions are
        /// logged, not thrown.
        /// </summary>
        private void TryLoad(bool fromAsset = false)
        {
            try
            {
                if (fromAsset)
                {
                    var objectKey = this.Material.Urls[0];
                    LinkUrl = string.Format(Config.OfficeMaterialUrlTemplate, objectKey);
                }
                else if (Material.Urls.HaveItems())
                {
                    ProcessText = "";
                    var url = Material.Urls[0];
                    this.isSyncObjectFile = FileObjectKey.IsObjectKey(url);
                    if (this.isSyncObjectFile)
                    {
                        LinkUrl = string.Format(Config.OfficeMaterialUrlTemplate, url);
                    }

                    officeFile = new FileInfo(dataAccessor.GetMaterialFile(url));

                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        public override void ToggleMax()
        {
            base.ToggleMax();
            RefreshBrowser();
        }

        /// <summary>
        /// File name part of the first URL, or an empty string when there is no URL.
        /// </summary>
        public string GetFileName()
        {
            if (Material.Urls.TryGetElement(0, out var firstUrl))
            {
                return Path.GetFileName(firstUrl);
            }
            return "";
        }

        /// <summary>
        /// LinkUrl is nulled first, so a reload that computes the same URL still raises
        /// PropertyChanged.
        /// </summary>
        public void RefreshBrowser()
        {
            ProcessText = "";
            LinkUrl = null;
            this.TryLoad(false);
        }

        /// <summary>
        /// The index is ignored; the thumbnail always comes from the first file, and it is cleared
        /// when there is no file.
        /// </summary>
        public override void TryLoadImageSource(int index)
        {
            try
            {
                if (FileCollection.IsNullOrEmpty())
                {
                    ImageSource = null;
                    return;
                }
                ImageSource = WinShellHelper.GetThumbnailByPath(this.FileCollection[0]);
            }
            catch (Exception ex)
            {
                logger.Warn(ex);
            }
        }

        /// <summary>
        /// The value is stored as the material URL. An existing local path updates the thumbnail;
        /// any other value is loaded as an asset.
        /// </summary>
        internal async Task TryChangeFileAsync(string file)
        {
            FileCollection.Reset(new[] { file });

            // A material name, when set, wins over the file name; for C:\docs\plan.docx with no
            // name the display name is plan.
            DisplayName = Material.Name ?? Path.GetFileNameWithoutExtension(file);

            if (File.Exists(file))
            {
                SetMaterialUrls(file);
                TryLoadImageSource(0);
            }
            else
            {
                SetMaterialUrls(file);
                TryLoad(fromAsset: true);
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Replaces all URLs with the single given one.
        /// </summary>
        public void SetMaterialUrls(string fileUrl)
        {
            Material.Urls?.Clear();
            Material.Urls.Add(fileUrl);
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            this.TryLoad(false);
            return base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// Only a final close disposes the kept Process object; disposing it does not end the
        /// application that opened the document.
        /// </summary>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (close)
            {
                Commands.Clear();
                officeFileProcess?.Dispose();
                officeFileProcess = null;
            }
            return base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
