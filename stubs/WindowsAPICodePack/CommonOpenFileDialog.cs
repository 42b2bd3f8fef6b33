// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (the package is not served): shows
// the Windows Forms folder or file dialog instead of the Vista-style common dialog.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// How a common dialog was closed.
    /// </summary>
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    /// <summary>
    /// A dialog that picks files or a folder.
    /// </summary>
    public class CommonOpenFileDialog : IDisposable
    {
        private readonly List<string> fileNames = new List<string>();

        public CommonOpenFileDialog()
        {
        }

        public CommonOpenFileDialog(string title)
        {
            this.Title = title;
        }

        public string Title { get; set; }

        /// <summary>
        /// Picks a folder instead of files.
        /// </summary>
        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The picked file or folder.
        /// </summary>
        public string FileName => this.fileNames.Count > 0 ? this.fileNames[0] : null;

        public IEnumerable<string> FileNames => this.fileNames;

        public CommonFileDialogResult ShowDialog()
        {
            this.fileNames.Clear();
            if (this.IsFolderPicker)
            {
                using var dialog = new FolderBrowserDialog
                {
                    Description = this.Title ?? "",
                    UseDescriptionForTitle = this.Title != null,
                    InitialDirectory = this.InitialDirectory ?? "",
                };
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                this.fileNames.Add(dialog.SelectedPath);
                return CommonFileDialogResult.Ok;
            }
            using (var dialog = new OpenFileDialog
            {
                Title = this.Title ?? "",
                Multiselect = this.Multiselect,
                InitialDirectory = this.InitialDirectory ?? "",
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                this.fileNames.AddRange(dialog.FileNames);
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }
    }
}
