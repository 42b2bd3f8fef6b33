// Stand-in for fo-dicom's FellowOakDicom.Imaging.IImage (fo-dicom is not served): a rendered frame
// as 32-bit BGRA pixels, row by row.
using System;
using FellowOakDicom.IO;

namespace FellowOakDicom.Imaging
{
    /// <summary>
    /// A rendered frame.
    /// </summary>
    public interface IImage : IDisposable
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// Width x Height pixels, each 0xAARRGGBB (BGRA in memory).
        /// </summary>
        PinnedIntArray Pixels { get; }
    }

    internal sealed class DicomRenderedImage : IImage
    {
        public DicomRenderedImage(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.Pixels = new PinnedIntArray(width * height);
        }

        public int Width { get; }

        public int Height { get; }

        public PinnedIntArray Pixels { get; }

        public void Dispose()
        {
            this.Pixels.Dispose();
        }
    }
}
