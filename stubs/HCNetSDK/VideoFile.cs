// Stand-in for the Hikvision HCNetSDK / PlayCtrl native libraries: the video files they write
// (downloads and saved streams) and PlayCtrl opens. A file is an MPEG-2 program stream of H.264
// video at the stream's frame rate, as a device writes; the ffmpeg program (on PATH) encodes the
// stand-in's pictures into it and decodes it back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace ObvoDex.HikLibrary
{
    /// <summary>
    /// A video file being written: each frame's picture goes to ffmpeg's input.
    /// </summary>
    internal sealed class StubVideo : IDisposable
    {
        private readonly Process ffmpeg;
        private readonly int width;
        private readonly int height;
        private byte[] picture;

        /// <summary>
        /// Creates the file (throwing when it cannot be) and starts ffmpeg writing it. The bit rate
        /// is constant, as a device records, so each frame starts a packet of its own with its time.
        /// </summary>
        public StubVideo(string fileName, int width, int height)
        {
            File.Create(fileName).Dispose();
            (this.width, this.height) = (width, height);
            ffmpeg = Start(true, "ffmpeg", "-y", "-f", "rawvideo", "-pix_fmt", "yuv420p", "-s", $"{width}x{height}",
                "-r", StubStream.FrameRate.ToString(CultureInfo.InvariantCulture), "-i", "-", "-c:v", "libx264",
                "-b:v", "1M", "-minrate", "1M", "-maxrate", "1M", "-bufsize", "100k", "-x264-params", "nal-hrd=cbr",
                "-f", "vob", fileName);
        }

        /// <summary>
        /// The picture of a frame as YV12 (the same bytes as yuv420p, its chroma being flat): luma
        /// 16 + frame number % 220, chroma 128. Fills the given buffer when it has the size.
        /// </summary>
        public static byte[] Picture(byte[] buffer, int width, int height, int frame)
        {
            var lumaSize = width * height;
            if (buffer == null || buffer.Length != lumaSize * 3 / 2)
            {
                buffer = new byte[lumaSize * 3 / 2];
            }
            Array.Fill(buffer, (byte)(16 + frame % 220), 0, lumaSize);
            Array.Fill(buffer, (byte)128, lumaSize, lumaSize / 2);
            return buffer;
        }

        public void Write(int frame)
        {
            picture = Picture(picture, width, height, frame);
            ffmpeg.StandardInput.BaseStream.Write(picture);
        }

        /// <summary>
        /// Closes ffmpeg's input and waits for it to finish the file.
        /// </summary>
        public void Dispose()
        {
            ffmpeg.StandardInput.Close();
            ffmpeg.WaitForExit();
            ffmpeg.Dispose();
        }

        /// <summary>
        /// Decodes a video file into YV12 frames; null when it cannot be read.
        /// </summary>
        public static (int Width, int Height, List<byte[]> Frames)? Read(string fileName)
        {
            try
            {
                using var probe = Start(false, "ffprobe", "-select_streams", "v:0", "-show_entries", "stream=width,height", "-of", "csv=p=0", fileName);
                var size = probe.StandardOutput.ReadToEnd().Split(',');
                var (width, height) = (int.Parse(size[0], CultureInfo.InvariantCulture), int.Parse(size[1], CultureInfo.InvariantCulture));
                using var ffmpeg = Start(false, "ffmpeg", "-nostdin", "-i", fileName, "-f", "rawvideo", "-pix_fmt", "yuv420p", "-");
                var frames = new List<byte[]>();
                var lumaSize = width * height;
                for (var frame = new byte[lumaSize * 3 / 2]; ffmpeg.StandardOutput.BaseStream.ReadAtLeast(frame, frame.Length, false) == frame.Length; frame = new byte[frame.Length])
                {
                    // yuv420p holds U before V, YV12 V before U.
                    var u = frame[lumaSize..(lumaSize * 5 / 4)];
                    frame.AsSpan(lumaSize * 5 / 4).CopyTo(frame.AsSpan(lumaSize));
                    u.CopyTo(frame, lumaSize * 5 / 4);
                    frames.Add(frame);
                }
                ffmpeg.WaitForExit();
                return frames.Count > 0 ? (width, height, frames) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Starts an FFmpeg program (ffmpeg.exe on Windows) with its input or its output redirected.
        /// </summary>
        private static Process Start(bool input, string program, params string[] arguments)
        {
            var info = new ProcessStartInfo(OperatingSystem.IsWindows() ? program + ".exe" : program)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = input,
                RedirectStandardOutput = !input,
            };
            info.ArgumentList.Add("-v");
            info.ArgumentList.Add("error");
            foreach (var argument in arguments)
            {
                info.ArgumentList.Add(argument);
            }
            return Process.Start(info);
        }
    }
}
