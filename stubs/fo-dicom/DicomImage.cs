// Stand-in for fo-dicom's FellowOakDicom.Imaging.DicomImage (fo-dicom is not served). Reads an
// uncompressed grayscale DICOM file (implicit or explicit VR little endian; one sample per pixel,
// 8 or 16 bits allocated, MONOCHROME1 or MONOCHROME2) and renders a frame to 32-bit BGRA pixels:
// stored values are masked to Bits Stored (signed when Pixel Representation is 1), rescaled by
// Rescale Slope/Intercept, then windowed linearly by the file's first Window Center/Width, or by
// the frame's own minimum and maximum when the file has none; MONOCHROME1 is inverted. Any other
// file is refused with a DicomException.
using System;
using FellowOakDicom.IO;

namespace FellowOakDicom.Imaging
{
    /// <summary>
    /// A DICOM image whose frames can be rendered one at a time.
    /// </summary>
    public class DicomImage
    {
        private const uint SamplesPerPixelTag = 0x00280002;
        private const uint PhotometricInterpretationTag = 0x00280004;
        private const uint NumberOfFramesTag = 0x00280008;
        private const uint RowsTag = 0x00280010;
        private const uint ColumnsTag = 0x00280011;
        private const uint BitsAllocatedTag = 0x00280100;
        private const uint BitsStoredTag = 0x00280101;
        private const uint HighBitTag = 0x00280102;
        private const uint PixelRepresentationTag = 0x00280103;
        private const uint WindowCenterTag = 0x00281050;
        private const uint WindowWidthTag = 0x00281051;
        private const uint RescaleInterceptTag = 0x00281052;
        private const uint RescaleSlopeTag = 0x00281053;
        private const uint PixelDataTag = 0x7FE00010;

        private readonly DicomFileReader file;
        private readonly int bitsAllocated;
        private readonly int bitsStored;
        private readonly int highBit;
        private readonly bool signed;
        private readonly bool inverted;
        private readonly double slope;
        private readonly double intercept;
        private readonly double? windowCenter;
        private readonly double? windowWidth;
        private readonly int pixelOffset;

        /// <summary>
        /// Reads <paramref name="fileName"/>; throws <see cref="DicomException"/> when it is not an
        /// image this reads.
        /// </summary>
        public DicomImage(string fileName, int frame = 0)
        {
            this.file = DicomFileReader.Read(fileName);
            if (!this.file.Contains(PixelDataTag))
            {
                throw new DicomException("The file holds no pixel data.");
            }
            if (this.file.GetUInt16(SamplesPerPixelTag, 1) != 1)
            {
                throw new DicomException("Only grayscale images (one sample per pixel) are supported.");
            }
            var photometric = this.file.GetString(PhotometricInterpretationTag) ?? "MONOCHROME2";
            if (photometric != "MONOCHROME1" && photometric != "MONOCHROME2")
            {
                throw new DicomException($"Photometric interpretation not supported: {photometric}");
            }
            this.inverted = photometric == "MONOCHROME1";

            this.Height = this.file.GetUInt16(RowsTag, 0);
            this.Width = this.file.GetUInt16(ColumnsTag, 0);
            this.bitsAllocated = this.file.GetUInt16(BitsAllocatedTag, 0);
            if (this.bitsAllocated != 8 && this.bitsAllocated != 16)
            {
                throw new DicomException($"Bits allocated not supported: {this.bitsAllocated}");
            }
            this.bitsStored = this.file.GetUInt16(BitsStoredTag, this.bitsAllocated);
            this.highBit = this.file.GetUInt16(HighBitTag, this.bitsStored - 1);
            this.signed = this.file.GetUInt16(PixelRepresentationTag, 0) == 1;
            this.slope = this.file.GetNumber(RescaleSlopeTag, 1);
            this.intercept = this.file.GetNumber(RescaleInterceptTag, 0);
            var width = this.file.GetNumber(WindowWidthTag, 0);
            if (width > 0)
            {
                this.windowWidth = width;
                this.windowCenter = this.file.GetNumber(WindowCenterTag, 0);
            }

            this.NumberOfFrames = Math.Max(1, (int)this.file.GetNumber(NumberOfFramesTag, 1));
            var place = this.file.GetPlace(PixelDataTag);
            this.pixelOffset = place.Offset;
            long needed = (long)this.FrameSize * this.NumberOfFrames;
            if (this.Width == 0 || this.Height == 0 || place.Length < needed)
            {
                throw new DicomException("The pixel data is shorter than rows x columns x frames.");
            }
            this.CurrentFrame = frame;
        }

        /// <summary>
        /// Columns.
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// Rows.
        /// </summary>
        public int Height { get; }

        public int NumberOfFrames { get; }

        /// <summary>
        /// The frame rendered last.
        /// </summary>
        public int CurrentFrame { get; private set; }

        private int FrameSize => this.Width * this.Height * (this.bitsAllocated / 8);

        /// <summary>
        /// Renders <paramref name="frame"/> and makes it the current frame.
        /// </summary>
        public IImage RenderImage(int frame = 0)
        {
            if (frame < 0 || frame >= this.NumberOfFrames)
            {
                throw new ArgumentOutOfRangeException(nameof(frame), frame, $"The image has {this.NumberOfFrames} frames.");
            }
            int count = this.Width * this.Height;
            var values = new double[count];
            var bytes = this.file.Bytes;
            int start = this.pixelOffset + frame * this.FrameSize;
            int shift = this.highBit + 1 - this.bitsStored;
            int mask = (1 << this.bitsStored) - 1;
            double min = double.MaxValue, max = double.MinValue;
            for (int i = 0; i < count; i++)
            {
                int raw = this.bitsAllocated == 8
                    ? bytes[start + i]
                    : bytes[start + 2 * i] | (bytes[start + 2 * i + 1] << 8);
                int stored = (raw >> shift) & mask;
                if (this.signed && (stored & (1 << (this.bitsStored - 1))) != 0)
                {
                    stored -= 1 << this.bitsStored;
                }
                double v = stored * this.slope + this.intercept;
                values[i] = v;
                if (v < min) min = v;
                if (v > max) max = v;
            }

            double center = this.windowCenter ?? (min + max) / 2;
            double width = this.windowWidth ?? Math.Max(1, max - min);

            var image = new DicomRenderedImage(this.Width, this.Height);
            var pixels = image.Pixels.Data;
            for (int i = 0; i < count; i++)
            {
                int gray = Window(values[i], center, width);
                if (this.inverted)
                {
                    gray = 255 - gray;
                }
                pixels[i] = unchecked((int)0xFF000000) | (gray << 16) | (gray << 8) | gray;
            }
            this.CurrentFrame = frame;
            return image;
        }

        /// <summary>
        /// The linear VOI function of DICOM PS3.3 C.11.2.1.2, to 0..255.
        /// </summary>
        private static int Window(double x, double center, double width)
        {
            if (width <= 1)
            {
                return x < center - 0.5 ? 0 : 255;
            }
            double low = center - 0.5 - (width - 1) / 2;
            double high = center - 0.5 + (width - 1) / 2;
            if (x <= low)
            {
                return 0;
            }
            if (x > high)
            {
                return 255;
            }
            return (int)Math.Round(((x - (center - 0.5)) / (width - 1) + 0.5) * 255);
        }
    }
}
