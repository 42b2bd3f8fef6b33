/*
 * Drives the ffmpeg command-line program as a child process. One group of methods runs ffmpeg to
 * completion and reads its stderr: the device list, duration, snapshot, conversion and merge. The
 * other group starts a long-lived recording process. StartRecording builds the argument list,
 * starts ffmpeg and keeps it in RecordingProcess. The stop methods later write 'q' to its stdin
 * and wait up to 10 seconds before killing it. The recording lock and the running check allow only
 * one recording at a time. Every call locates the executable through FFmpegPath.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using NLog;

namespace VALNOTEC
{
    /// <summary>
    /// ffmpeg 执行结果
    /// </summary>
    public class FFmpegResult
    {
        /// <summary>
        /// The result is immutable. In this file, Message is null on success and holds at most the
        /// last 1000 characters of ffmpeg's output on failure.
        /// </summary>
        public FFmpegResult(bool success, string message)
        {
            this.Success = success;
            this.Message = message;
        }

        public bool Success { get; }

        /// <summary>
        /// 失败原因（ffmpeg 的输出末尾）
        /// </summary>
        public string Message { get; }
    }

    /// <summary>
    /// 调用 ffmpeg 程序：录屏（可带麦克风）、录音、视频时长、视频截图、转 H.264。
    /// 录屏与录音用 Windows 的采集设备（gdigrab/dshow），只在 Windows 上可用；其余功能在任何系统上
    /// 使用 <see cref="FFmpegPath"/> 指向的 ffmpeg。同一时间只有一个录制进程 <see cref="RecordingProcess"/>。
    /// </summary>
    public static class FFmpegHelper
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This lock serializes StartRecording, so the "already running" check and the start happen
        /// as one step.
        /// </summary>
        private static readonly object recordingLock = new object();
        private static string ffmpegPath;

        /// <summary>
        /// 录屏帧率
        /// </summary>
        public static int FrameRate { get; set; } = 25;

        /// <summary>
        /// ffmpeg 程序的路径；未设置时用程序目录下的 ffmpeg，没有则用 PATH 中的 ffmpeg
        /// </summary>
        public static string FFmpegPath
        {
            get
            {
                // When no path is set and there is no ffmpeg.exe beside the application on
                // Windows, this returns "ffmpeg.exe", and process start resolves that bare name
                // through PATH.
                if (!string.IsNullOrEmpty(ffmpegPath))
                {
                    return ffmpegPath;
                }
                var name = IsWindows ? "ffmpeg.exe" : "ffmpeg";
                var local = Path.Combine(AppContext.BaseDirectory, name);
                return File.Exists(local) ? local : name;
            }
            set => ffmpegPath = value;
        }

        /// <summary>
        /// 当前（或最近一次）的录制进程
        /// </summary>
        public static Process RecordingProcess { get; private set; }

        /// <summary>
        /// 录制进程是否正在运行
        /// </summary>
        public static bool IsRecordingProcessRunning
        {
            get
            {
                var process = RecordingProcess;
                return process != null && !process.HasExited;
            }
        }

        private static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        /// <summary>
        /// ffmpeg 程序是否存在（<see cref="FFmpegPath"/> 为文件名时在 PATH 中查找）
        /// </summary>
        public static bool CheckFFmpegFileExist()
        {
            var path = FFmpegPath;
            // A value that contains a separator is treated as a file path and checked directly,
            // for example "tools/ffmpeg" relative to the current directory.
            if (path.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) >= 0)
            {
                return File.Exists(path);
            }
            // On Windows a bare name is also tried with .exe added, so "ffmpeg" checks both
            // "ffmpeg" and "ffmpeg.exe" in each folder.
            var names = IsWindows && !path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? new[] { path, path + ".exe" } : new[] { path };
            // Empty PATH entries are skipped, and a missing PATH variable yields false.
            return (Environment.GetEnvironmentVariable("PATH") ?? "")
                .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                .Any(dir => names.Any(name => File.Exists(Path.Combine(dir, name))));
        }

        /// <summary>
        /// 默认的声音输入设备（DirectShow 列出的第一个音频设备）；没有设备时为 null
        /// </summary>
        public static string GetDefaultCaptureDeviceName()
        {
            // The exit code is ignored and only stderr is parsed. Without the dshow device (on
            // other systems), no names match and the result is null.
            Run(new[] { "-hide_banner", "-nostdin", "-list_devices", "true", "-f", "dshow", "-i", "dummy" }, out var output);
            return ParseAudioDevices(output).FirstOrDefault();
        }

        /// <summary>
        /// 从 "ffmpeg -list_devices true -f dshow" 的输出中取出音频设备名。
        /// 新版每行标注 "(audio)"，旧版在 "DirectShow audio devices" 一节下列出。
        /// </summary>
        internal static IEnumerable<string> ParseAudioDevices(string output)
        {
            bool inAudioSection = false;
            // Splitting on '\n' leaves a trailing '\r' on each line. That is harmless because only
            // quoted text is taken.
            foreach (var line in output.Split('\n'))
            {
                if (line.Contains("DirectShow audio devices"))
                {
                    inAudioSection = true;
                    continue;
                }
                if (line.Contains("DirectShow video devices"))
                {
                    inAudioSection = false;
                    continue;
                }
                // "Alternative name" lines also contain quoted text. They are skipped so it is not
                // taken as a device name.
                if (line.Contains("Alternative name"))
                {
                    continue;
                }
                // Group 1 is the quoted name, group 2 the whole "(type)" tag and group 3 the type
                // word. For example, "Microphone (USB)" (audio) gives name Microphone (USB) and
                // type audio, because the name may contain parentheses but no quotes.
                var m = Regex.Match(line, "\"([^\"]+)\"\\s*(\\((audio|video|none)\\))?");
                // A tagged line is decided by its tag alone, so a "(video)" line is excluded even
                // inside the audio section. An untagged line counts only inside the audio section.
                if (m.Success && (m.Groups[3].Value == "audio" || (!m.Groups[2].Success && inAudioSection)))
                {
                    yield return m.Groups[1].Value;
                }
            }
        }

        /// <summary>
        /// 录制屏幕区域（不录声音）到 <paramref name="saveDir"/>\<paramref name="fileName"/>
        /// </summary>
        public static FFmpegResult ScreenAreaRecord_NoMic_Execute(int x, int y, int width, int height, string saveDir, string fileName)
        {
            // The output options are empty, so there is no audio input and no audio codec.
            return StartRecording(ScreenArguments(x, y, width, height), Array.Empty<string>(), Path.Combine(saveDir, fileName));
        }

        /// <summary>
        /// 录制屏幕区域（不录声音）到 <paramref name="filePath"/>
        /// </summary>
        public static FFmpegResult ScreenAreaRecord_NoMic_Execute(Int32Rect area, string filePath)
        {
            return StartRecording(ScreenArguments(area.X, area.Y, area.Width, area.Height), Array.Empty<string>(), filePath);
        }

        /// <summary>
        /// 录制屏幕区域和麦克风 <paramref name="deviceName"/> 到 <paramref name="saveDir"/>\<paramref name="fileName"/>
        /// </summary>
        public static FFmpegResult ScreenAreaRecord_Execute(int x, int y, int width, int height, string deviceName, string saveDir, string fileName)
        {
            // The dshow microphone input is appended as a second input after the screen input, and
            // the AAC audio codec is added to the output options.
            var input = ScreenArguments(x, y, width, height).Concat(new[] { "-f", "dshow", "-i", "audio=" + deviceName });
            return StartRecording(input, new[] { "-c:a", "aac" }, Path.Combine(saveDir, fileName));
        }

        /// <summary>
        /// 从麦克风 <paramref name="deviceName"/> 录音到 <paramref name="saveDir"/>\<paramref name="fileName"/>（AAC）
        /// </summary>
        public static FFmpegResult RecoredVoice(string deviceName, string saveDir, string fileName)
        {
            // There is only one input, the microphone, so the file holds audio alone, encoded as
            // AAC.
            return StartRecording(new[] { "-f", "dshow", "-i", "audio=" + deviceName }, new[] { "-c:a", "aac" }, Path.Combine(saveDir, fileName));
        }

        /// <summary>
        /// 结束录制：让 ffmpeg 收尾写完文件，超时则强行结束
        /// </summary>
        public static void StopRecordingProcess()
        {
            // The property is read once, so a recording started meanwhile cannot swap the process
            // in the middle of this call.
            var process = RecordingProcess;
            if (process == null || process.HasExited)
            {
                return;
            }
            // The 'q' lets ffmpeg finish and close the output file. Killing it straight away can
            // leave the container without its trailer.
            AskToQuit(process);
            // The process is given 10000 ms to finalize. After that it is killed, and the file may
            // be incomplete.
            if (!process.WaitForExit(10000))
            {
                logger.Warn("ffmpeg 未在 10 秒内结束录制，强行结束。");
                process.Kill();
            }
        }

        /// <summary>
        /// 异步结束录制，同 <see cref="StopRecordingProcess"/>
        /// </summary>
        public static async Task StopRecordingProcessAsync()
        {
            var process = RecordingProcess;
            if (process == null || process.HasExited)
            {
                return;
            }
            AskToQuit(process);
            // This races the exit against a 10-second delay. If the delay finishes first, the
            // process is killed. The delay is not cancelled when the process exits early.
            var exited = process.WaitForExitAsync();
            if (await Task.WhenAny(exited, Task.Delay(10000)) != exited)
            {
                logger.Warn("ffmpeg 未在 10 秒内结束录制，强行结束。");
                process.Kill();
            }
        }

        /// <summary>
        /// 视频时长；读不出时为 null
        /// </summary>
        public static TimeSpan? GetDuration(string videoFile)
        {
            // With an input and no output, ffmpeg exits with an error, but it prints the input's
            // "Duration:" header to stderr first, so the exit code is ignored.
            Run(new[] { "-hide_banner", "-nostdin", "-i", videoFile }, out var output);
            // For example, "Duration: 00:01:23.45" gives 0 h + 1 min + 23.45 s = 83.45 s.
            // "Duration: N/A" does not match, so the result is null.
            var m = Regex.Match(output, @"Duration:\s*(\d+):(\d+):(\d+(?:\.\d+)?)");
            if (!m.Success)
            {
                return null;
            }
            return TimeSpan.FromHours(int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
                + TimeSpan.FromMinutes(int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture))
                + TimeSpan.FromSeconds(double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 截取视频第 <paramref name="second"/> 秒的画面存为 JPEG（视频不够长时取第一帧）；
        /// 返回写出的图片数，0 表示失败
        /// </summary>
        public static int GetPicFromVideo(string videoFile, string imageFile, string second)
        {
            // The second is passed verbatim to -ss. If that attempt writes no image, for example
            // because the video is shorter, the frame at 0 is tried.
            if (TryGetPicture(videoFile, imageFile, second) || TryGetPicture(videoFile, imageFile, "0"))
            {
                return 1;
            }
            logger.Warn("截取视频画面失败。video = {0}", videoFile);
            return 0;
        }

        /// <summary>
        /// 在后台把视频转成 H.264（AAC 音频）的 <paramref name="destFile"/>，结束后（无论成败）调用 <paramref name="completed"/>
        /// </summary>
        public static void ConvertVideoToH264(string sourceFile, string destFile, Action completed)
        {
            // This returns at once. completed runs on a thread-pool thread, so a UI caller must
            // marshal back itself.
            Task.Run(() =>
            {
                try
                {
                    // -y overwrites destFile. yuv420p keeps the H.264 output playable by decoders
                    // that only handle 4:2:0.
                    var code = Run(new[] { "-hide_banner", "-nostdin", "-y", "-i", sourceFile, "-c:v", "libx264", "-pix_fmt", "yuv420p", "-c:a", "aac", destFile }, out var output);
                    if (code != 0)
                    {
                        logger.Error("转换 H.264 失败。source = {0}\r\n{1}", sourceFile, Tail(output));
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                finally
                {
                    completed?.Invoke();
                }
            });
        }

        /// <summary>
        /// 把 <paramref name="videoFiles"/> 按顺序首尾相接合成为 <paramref name="destFile"/>（concat，不重新编码，
        /// 各视频的编码参数须相同，如同一程序的录屏）
        /// </summary>
        public static FFmpegResult MergeVideos(IEnumerable<string> videoFiles, string destFile)
        {
            var listFile = Path.GetTempFileName();
            try
            {
                // Each line follows the concat list syntax file '<path>'. A single quote inside a
                // path is written as '\'', so /v/it's.mp4 becomes file '/v/it'\''s.mp4'. Full
                // paths are used because relative ones would resolve against the temp folder.
                File.WriteAllLines(listFile, videoFiles.Select(f => "file '" + Path.GetFullPath(f).Replace("'", "'\\''") + "'"));
                // -safe 0 allows the absolute paths in the list, and -c copy joins the streams
                // without re-encoding.
                var code = Run(new[] { "-hide_banner", "-nostdin", "-y", "-f", "concat", "-safe", "0", "-i", listFile, "-c", "copy", destFile }, out var output);
                if (code != 0)
                {
                    logger.Error("合成视频失败。dest = {0}\r\n{1}", destFile, Tail(output));
                    return new FFmpegResult(false, Tail(output));
                }
                return new FFmpegResult(true, null);
            }
            finally
            {
                // The temp list is deleted even when ffmpeg fails or Run throws.
                File.Delete(listFile);
            }
        }

        private static bool TryGetPicture(string videoFile, string imageFile, string second)
        {
            // -ss before -i seeks in the input. One video frame is written as a single JPEG, with
            // no numbered pattern. Success requires exit code 0 and a non-empty image file.
            var code = Run(new[] { "-hide_banner", "-nostdin", "-y", "-ss", second, "-i", videoFile, "-frames:v", "1", "-f", "image2", "-update", "1", "-c:v", "mjpeg", imageFile }, out _);
            return code == 0 && File.Exists(imageFile) && new FileInfo(imageFile).Length > 0;
        }

        private static IEnumerable<string> ScreenArguments(int x, int y, int width, int height)
        {
            // gdigrab captures the desktop rectangle at the offsets, for example "-video_size
            // 1280x720". Numbers use the invariant culture so no locale digits or separators
            // appear. The ultrafast preset keeps encoding cheap while capturing live.
            return new[]
            {
                "-f", "gdigrab", "-framerate", FrameRate.ToString(CultureInfo.InvariantCulture),
                "-offset_x", x.ToString(CultureInfo.InvariantCulture), "-offset_y", y.ToString(CultureInfo.InvariantCulture),
                "-video_size", $"{width}x{height}", "-draw_mouse", "1", "-i", "desktop",
                "-c:v", "libx264", "-preset", "ultrafast", "-pix_fmt", "yuv420p",
            };
        }

        /// <summary>
        /// 启动录制进程；ffmpeg 在半秒内退出（设备或参数有误）即为失败
        /// </summary>
        private static FFmpegResult StartRecording(IEnumerable<string> input, IEnumerable<string> output, string file)
        {
            lock (recordingLock)
            {
                if (IsRecordingProcessRunning)
                {
                    return new FFmpegResult(false, "已有录制正在进行。");
                }
                // GetFullPath makes a bare file name such as "a.mp4" yield the current directory
                // rather than an empty folder name, which CreateDirectory would reject.
                var folder = Path.GetDirectoryName(Path.GetFullPath(file));
                Directory.CreateDirectory(folder);
                // Argument order is global options, then the inputs, then the output options, then
                // the output file, which ffmpeg requires.
                var info = CreateStartInfo(new[] { "-hide_banner", "-y" }.Concat(input).Concat(output).Append(file));
                // stdin is redirected so AskToQuit can later send 'q'.
                info.RedirectStandardInput = true;
                var errors = new StringBuilder();
                var process = new Process { StartInfo = info, EnableRaisingEvents = true };
                // stderr lines arrive on pool threads while this method may read the buffer, hence
                // the lock on errors.
                process.ErrorDataReceived += (s, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (errors)
                        {
                            errors.AppendLine(e.Data);
                        }
                    }
                };
                try
                {
                    // Start throws when the executable cannot be found or run. That is reported as
                    // a failed result, not thrown.
                    process.Start();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    return new FFmpegResult(false, ex.Message);
                }
                // stderr is read continuously so its pipe never fills and stalls ffmpeg during a
                // long recording.
                process.BeginErrorReadLine();
                // The process is stored before the check, so after an early exit RecordingProcess
                // points at an exited process and IsRecordingProcessRunning is false.
                RecordingProcess = process;
                // A process that exits within 500 ms is taken as failed, for example because of a
                // bad device or argument. One still running is taken as started, so a later
                // failure is still reported as success here.
                if (process.WaitForExit(500))
                {
                    string message;
                    lock (errors)
                    {
                        message = Tail(errors.ToString());
                    }
                    logger.Error("ffmpeg 录制未能开始。file = {0}\r\n{1}", file, message);
                    return new FFmpegResult(false, message);
                }
                logger.Info("开始录制。file = {0}", file);
                return new FFmpegResult(true, null);
            }
        }

        /// <summary>
        /// 向 ffmpeg 发送 q，让它写完文件后退出
        /// </summary>
        private static void AskToQuit(Process process)
        {
            try
            {
                // A single 'q' character is the quit command. Errors are only logged, for example
                // when the process has already closed its input.
                process.StandardInput.Write('q');
                process.StandardInput.Flush();
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "无法通知 ffmpeg 结束录制。");
            }
        }

        /// <summary>
        /// 运行 ffmpeg 直到结束，返回退出码；<paramref name="output"/> 为它的日志输出（stderr）
        /// </summary>
        private static int Run(IEnumerable<string> arguments, out string output)
        {
            // stderr is read to the end before waiting. Waiting first could deadlock once ffmpeg
            // fills the pipe. A missing ffmpeg makes Start throw to the caller.
            using var process = Process.Start(CreateStartInfo(arguments));
            output = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        private static ProcessStartInfo CreateStartInfo(IEnumerable<string> arguments)
        {
            // Arguments go through ArgumentList, so a path with spaces stays one argument without
            // any manual quoting.
            var info = new ProcessStartInfo(FFmpegPath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
            };
            foreach (var argument in arguments)
            {
                info.ArgumentList.Add(argument);
            }
            return info;
        }

        private static string Tail(string text)
        {
            // Only the last 1000 characters are kept, where ffmpeg writes its final error. For
            // example, 2500 characters keep positions 1500 to 2499.
            return text.Length > 1000 ? text.Substring(text.Length - 1000) : text;
        }
    }
}
