/*
 * Shows an image material as a sequence of pictures the user can step through, add to and remove
 * from. FileCollection holds the local paths or URLs used for display, and Material.Urls holds the
 * matching stored keys; every add and remove here keeps the two at the same indexes. The four
 * toolbar commands wrap stepping, AddImage and RemoveImageAsync, and TryLoadImageSource turns the
 * entry at an index into the displayed ImageSource.
 */
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Core.Models;
using VALNOTEC.Widgets;
using ObvoDex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace VALNOTEC.Client
{
    public class ImageMaterialViewModel : Views.FileMaterialViewModel<FileMaterial>, IHaveCommands
    {
        private readonly WindowAccessor windowAccessor;

        public ImageMaterialViewModel(Autofac.ILifetimeScope lifetimeScope) : base(lifetimeScope)
        {
            windowAccessor = lifetimeScope.Resolve<WindowAccessor>();

            // Each new instance starts with an empty Image material; MaterialFactory replaces it
            // after resolving.
            Material = new FileMaterial { Type = MaterialType.Image };

            DisplayName = "图片";
            Commands = new BindableCollection<ICommand>
            {
                new MaterialCommand(() => { this.ImageIndex--; }){Text = "上一张",PathData=this.GetGeometry("LeftGeometry")},
                new MaterialCommand(() => { this.ImageIndex++; }){Text = "下一张",PathData=this.GetGeometry("RightGeometry")},
                new MaterialCommand(AddImage){Text = "添加",PathData=this.GetGeometry("Add")},
                new MaterialCommand(() => RemoveImageAsync()){Text = "删除",PathData=this.GetGeometry("Remove")},
            };
        }

        public ICollection<ICommand> Commands { get; }

        public async Task AddImage()
        {
            //选择图片
            var filePaths = FileHelper.OpenPictureFilesDialog(true);
            // A cancelled dialog or an empty selection leaves everything unchanged.
            if (filePaths.IsNullOrEmpty()) { return; }

            this.Material.Urls ??= new List<string>();
            // New files go right after the current image, in selection order.
            var tempImageIndex = ImageIndex;
            var worker = dataAccessor.CurrentEbsx.Worker;
            var copiedFiles = await dataAccessor.CopyToMaterialFolderAsync(filePaths);
            foreach (var item in copiedFiles)
            {
                // Clamps the insert point to the end of the list: with an empty list and
                // ImageIndex 0, the count 0 is below 1, so tempImageIndex becomes -1 and the first
                // file lands at index 0.
                if (this.FileCollection.Count() < tempImageIndex + 1)
                {
                    tempImageIndex = this.FileCollection.Count() - 1;
                }
                // When logged in, the stored key is the combined object key and the file is queued
                // for upload if the server lacks it; otherwise the key is the bare file name.
                var netFileKey = httpAccessor.IsLogin ? httpAccessor.CombineFileObjectKey(item) : Path.GetFileName(item);
                this.Material.Urls.Insert(tempImageIndex + 1, netFileKey);
                this.FileCollection.Insert(tempImageIndex + 1, item);
                tempImageIndex++;

                if (httpAccessor.IsLogin)
                {
                    worker.PutFileSyncIfNotExist(netFileKey);
                }

            }
            // Raises a negative index to 0 so that an image is selected after adding.
            if (this.ImageIndex <= 0)
            {
                this.ImageIndex = 0;
            }
            NotifyOfPropertyChange(nameof(Count));
        }

        internal async Task RemoveImageAsync()
        {
            // Does nothing when the current index is outside the list.
            if (this.FileCollection.TryGetElement(this.ImageIndex, out var filePath))
            {
                //删除确认
                var confirm = await windowAccessor.ConfirmAsync($"移除第 {this.ImageIndex + 1} 个图片", "移除图片");
                if (!confirm) { return; }

                this.Material.Urls.RemoveAt(this.ImageIndex);
                this.FileCollection.RemoveAt(this.ImageIndex);
                this.ImageIndex--;
                NotifyOfPropertyChange(nameof(Count));
            }
        }

        internal void RemoveAllImage()
        {
            // Unlike RemoveImageAsync, this also deletes the stored files and does not ask for
            // confirmation.
            dataAccessor.DeleteMaterialFile(Material.Urls);
            this.FileCollection.Clear();
            this.Material.Urls = new List<string>();
            this.ImageIndex = 0;
            TryLoadImageSource(ImageIndex);
            NotifyOfPropertyChange(nameof(Count));
        }

        [System.ComponentModel.Bindable(true)]
        public void PrevFrame()
        {
            this.ImageIndex--;
        }

        [System.ComponentModel.Bindable(true)]
        public void NextFrame()
        {
            this.ImageIndex++;
        }
        
        internal void RefreshCurrentImage()
        {
            var currentIndex = this.ImageIndex;
            // An index past the end, left over after the list shrank, moves to the last image, or
            // to 0 when the list is empty.
            if (currentIndex < FileCollection.Count)
            {
                TryLoadImageSource(currentIndex);
            }
            else
            {
                this.ImageIndex = this.FileCollection.IsNullOrEmpty() ? 0 : this.FileCollection.Count - 1;
                TryLoadImageSource(this.ImageIndex);
            }
        }

        public override void TryLoadImageSource(int index)
        {
            ImageSource source = null;
            try
            {
                // A path that exists on disk is loaded from the file; anything else is treated as
                // a URL.
                if (this.FileCollection.TryGetElement(index, out string filePath))
                {
                    if (File.Exists(filePath)) { source = ImageHelper.FromPath(filePath); }
                    else
                    {
                        source = ImageHelper.FromUrl(filePath);
                    }
                }
            }
            catch (Exception e)
            {
                // A load error is only traced and leaves ImageSource null, so no image is shown.
                System.Diagnostics.Trace.TraceWarning(e.Message);
            }
            ImageSource = source;
        }


        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            TryLoadImageSource(0);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Only a real close empties the command list; a plain deactivation keeps the toolbar
            // for the next activation.
            if (close)
            {
                this.Commands.Clear();
            }
            return base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
