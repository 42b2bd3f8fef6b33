/*
 * Returns a WPF image of a file's Windows shell thumbnail, or null when the path does not exist.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Media.Imaging;

namespace VALNOTEC.Client
{
    public static class WinShellHelper
    {
        public static BitmapImage GetThumbnailByPath(string filePath)
        {
            if (System.IO.File.Exists(filePath))
            {
                using ShellFile shellFile = ShellFile.FromFilePath(filePath);
                // The extra-large bitmap is disposed once ImageHelper has converted it.
                using var bitmap = shellFile.Thumbnail.ExtraLargeBitmap;
                return ImageHelper.FromBitmap(bitmap);
            }
            else
            {
                return null;
            }
        }
    }
}
