/*
 * Tests for FFmpegHelper against real ffmpeg runs. A class fixture makes one 4-second test-pattern
 * video in a temporary folder, and every test in the class reads from it. Durations, still
 * pictures and an H.264 conversion are checked, and a text file must give no duration and no
 * picture. RunFFmpeg is also used by other tests to make videos and to read stream information.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace VALNOTEC.Tests.FFmpeg
{
    /// <summary>
    /// A short test video made with the ffmpeg on PATH, shared by the tests.
    /// </summary>
    public sealed class MadeVideo : IDisposable
    {
        /// <summary>
        /// Fails at once, with a non-zero exit code, if ffmpeg cannot make the video, so each
        /// test's failure points at the helper and not the setup.
        /// </summary>
        public MadeVideo()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "ffmpeg-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            this.File = Path.Combine(this.Folder, "source.avi");
            Assert.Equal(0, RunFFmpeg("-f", "lavfi", "-i", "testsrc=duration=4:size=320x240:rate=25", "-c:v", "mpeg4", this.File).ExitCode);
        }

        public string Folder { get; }

        /// <summary>
        /// A 4-second MPEG-4 part 2 video.
        /// </summary>
        public string File { get; }

        public string PathFor(string name) => Path.Combine(this.Folder, name);

        /// <summary>
        /// Starts ffmpeg from PATH with no banner, no stdin and overwrite allowed, then returns its
        /// exit code and its stderr, where ffmpeg writes its log. Stderr is read to the end before
        /// WaitForExit, so a full pipe cannot stall the process.
        /// </summary>
        public static (int ExitCode, string Output) RunFFmpeg(params string[] arguments)
        {
            var info = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true, UseShellExecute = false };
            foreach (var a in new[] { "-hide_banner", "-nostdin", "-y" })
            {
                info.ArgumentList.Add(a);
            }
            foreach (var a in arguments)
            {
                info.ArgumentList.Add(a);
            }
            using var process = Process.Start(info);
            var output = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        public void Dispose()
        {
            // The fixture is disposed once, after every test in the class, so the folder lives
            // that long.
            Directory.Delete(this.Folder, true);
        }
    }

    /// <summary>
    /// xUnit makes one MadeVideo for the class and passes it to each test.
    /// </summary>
    public class FFmpegHelperTests : IClassFixture<MadeVideo>
    {
        private readonly MadeVideo video;

        public FFmpegHelperTests(MadeVideo video)
        {
            this.video = video;
        }

        [Fact]
        public void GetDuration_ReadsTheVideoLength()
        {
            Assert.True(FFmpegHelper.CheckFFmpegFileExist());

            var duration = FFmpegHelper.GetDuration(this.video.File);

            Assert.NotNull(duration);
            // 4 seconds at 25 frames per second, read within 0.1 seconds either way.
            Assert.InRange(duration.Value.TotalSeconds, 3.9, 4.1);
        }

        [Fact]
        public void GetPicFromVideo_WritesAJpegOfTheAskedSecond()
        {
            var picture = this.video.PathFor("cover.jpg");

            // Returns 1 when the picture is written, and JPEG files begin with FF D8.
            Assert.Equal(1, FFmpegHelper.GetPicFromVideo(this.video.File, picture, "3"));

            var bytes = File.ReadAllBytes(picture);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes[..2]);
        }

        [Fact]
        public void GetPicFromVideo_TakesTheFirstFrameWhenTheVideoIsShorter()
        {
            var picture = this.video.PathFor(Path.GetRandomFileName());

            // Asking for second 10 of a 4-second video still gives a picture with content.
            Assert.Equal(1, FFmpegHelper.GetPicFromVideo(this.video.File, picture, "10"));
            Assert.True(new FileInfo(picture).Length > 0);
        }

        [Fact]
        public async Task ConvertVideoToH264_CallsBackWithAnH264Copy()
        {
            var dest = this.video.PathFor("converted.mp4");
            var done = new TaskCompletionSource<bool>();

            // The callback completes the task, and the wait gives up after two minutes.
            FFmpegHelper.ConvertVideoToH264(this.video.File, dest, () => done.SetResult(true));
            await done.Task.WaitAsync(TimeSpan.FromMinutes(2));

            // With no output file ffmpeg only prints the input's streams, so the exit code is
            // ignored and the codec is read from the output.
            var probe = MadeVideo.RunFFmpeg("-i", dest);
            Assert.Contains("Video: h264", probe.Output);
            Assert.InRange(FFmpegHelper.GetDuration(dest).Value.TotalSeconds, 3.9, 4.1);
        }

        [Fact]
        public void NonVideoFile_HasNoDurationAndNoPicture()
        {
            var text = this.video.PathFor("notes.txt");
            File.WriteAllText(text, "not a video");

            // A file that is not a video gives a null duration, and GetPicFromVideo returns 0.
            Assert.Null(FFmpegHelper.GetDuration(text));
            Assert.Equal(0, FFmpegHelper.GetPicFromVideo(text, this.video.PathFor("none.jpg"), "3"));
        }
    }
}
