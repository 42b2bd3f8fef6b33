// Stand-in for the Windows API Code Pack's ShellFile and ShellThumbnail (the package is not
// served). There is no shell thumbnail cache here: a picture file gives the picture scaled to fit
// the thumbnail size, any other file its associated icon drawn to that size.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// A file in the shell.
    /// </summary>
    public class ShellFile : IDisposable
    {
        private ShellFile(string path)
        {
            this.Thumbnail = new ShellThumbnail(path);
        }

        public ShellThumbnail Thumbnail { get; }

        /// <summary>
        /// The shell file at <paramref name="path"/>; throws when no file is there.
        /// </summary>
        public static ShellFile FromFilePath(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The file does not exist.", path);
            }
            return new ShellFile(System.IO.Path.GetFullPath(path));
        }

        /// <summary>
        /// Nothing native is held here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The thumbnail of a shell file.
    /// </summary>
    public class ShellThumbnail
    {
        private static readonly string[] PictureExtensions = { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };
        private readonly string path;

        internal ShellThumbnail(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The thumbnail at 256 x 256 pixels at most.
        /// </summary>
        public Bitmap ExtraLargeBitmap => this.Render(256);

        private Bitmap Render(int size)
        {
            if (Array.IndexOf(PictureExtensions, System.IO.Path.GetExtension(this.path).ToLowerInvariant()) >= 0)
            {
                using var picture = Image.FromFile(this.path);
                double scale = Math.Min(1.0, Math.Min((double)size / picture.Width, (double)size / picture.Height));
                return Draw(picture, Math.Max(1, (int)(picture.Width * scale)), Math.Max(1, (int)(picture.Height * scale)));
            }
            using var icon = Icon.ExtractAssociatedIcon(this.path);
            using var iconBitmap = icon.ToBitmap();
            return Draw(iconBitmap, size, size);
        }

        private static Bitmap Draw(Image source, int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using var g = Graphics.FromImage(bitmap);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(source, 0, 0, width, height);
            return bitmap;
        }
    }
}
