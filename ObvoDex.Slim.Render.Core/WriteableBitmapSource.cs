/*
 * SetupSurface must run before Render: it records the application's dispatcher and creates the
 * bitmap on that thread, because the bitmap belongs to it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ObvoDex.Slim.Render.Core
{
    /// <summary>
    /// A WriteableBitmap filled from YV12 frames. Frames arrive on a decoder thread: each is turned
    /// into BGR32 pixels there and written to the bitmap on the application's dispatcher.
    /// </summary>
    internal class WriteableBitmapSource : IRenderSource, IDisposable
    {
        private WriteableBitmap bitmap;
        private Dispatcher dispatcher;

        public bool IsInited => bitmap != null;

        public int Width { get; private set; }

        public int Height { get; private set; }

        public ImageSource ImageSource => bitmap;

        public void SetupSurface(int width, int height, FrameFormat format)
        {
            dispatcher = Application.Current.Dispatcher;
            Width = width;
            Height = height;
            // Bgr32 at 96 DPI gives one pixel per device-independent unit and four bytes per
            // pixel.
            bitmap = dispatcher.Invoke(() => new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null));
        }

        /// <summary>
        /// Converts one YV12 frame (Y plane, then V and U at half size) with BT.601 coefficients.
        /// </summary>
        public void Render(IntPtr buffer)
        {
            var target = bitmap;
            if (target == null)
            {
                return;
            }
            int width = Width, height = Height;
            // YV12 uses 12 bits per pixel. For a 4×2 frame there are 8 Y bytes, then V at offset 8
            // and U at offset 10, two bytes each, 12 bytes in total.
            var frame = new byte[width * height * 3 / 2];
            Marshal.Copy(buffer, frame, 0, frame.Length);
            var vPlane = width * height;
            var uPlane = vPlane + vPlane / 4;
            var result = new int[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    // One chroma sample covers a 2×2 block; pixel (3,1) in a frame of width 4 uses
                    // index 0*2+1 = 1.
                    var chroma = (y / 2) * (width / 2) + x / 2;
                    var c = frame[y * width + x] - 16;
                    var d = frame[uPlane + chroma] - 128;
                    var e = frame[vPlane + chroma] - 128;
                    // Fixed-point arithmetic scaled by 256, with +128 for rounding. Y 16 with U
                    // and V at 128 gives black; Y 235 gives 65390>>8 = 255, which is white.
                    var r = Math.Clamp((298 * c + 409 * e + 128) >> 8, 0, 255);
                    var g = Math.Clamp((298 * c - 100 * d - 208 * e + 128) >> 8, 0, 255);
                    var b = Math.Clamp((298 * c + 516 * d + 128) >> 8, 0, 255);
                    // Packed as 0x00RRGGBB, which in little-endian memory is Bgr32's byte order:
                    // B, G, R, then an unused byte.
                    result[y * width + x] = (r << 16) | (g << 8) | b;
                }
            }
            // BeginInvoke lets the decoder thread carry on without waiting; the check skips the
            // write if the bitmap was replaced or disposed in the meantime.
            dispatcher.BeginInvoke(() =>
            {
                if (bitmap == target)
                {
                    target.WritePixels(new Int32Rect(0, 0, width, height), result, width * 4, 0);
                }
            });
        }

        public void Dispose()
        {
            // Clearing the field makes Render return early and makes writes still queued on the
            // dispatcher be skipped.
            bitmap = null;
        }
    }
}
