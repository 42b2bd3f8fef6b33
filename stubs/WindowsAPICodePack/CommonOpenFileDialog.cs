// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (the package is not served): shows
// the Windows Forms folder dialog instead of the Vista-style common dialog.
using System;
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
    /// A dialog that picks a folder (the client asks for nothing else).
    /// </summary>
    public class CommonOpenFileDialog : IDisposable
    {
        /// <summary>
        /// Picks a folder instead of files; this stand-in picks a folder either way.
        /// </summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// The picked folder.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using var dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return CommonFileDialogResult.Cancel;
            }
            this.FileName = dialog.SelectedPath;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
        }
    }
}
