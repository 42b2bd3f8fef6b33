// Stand-in for the Hikvision HCNetSDK / PlayCtrl native libraries (not available here): the devices
// it plays are read from a JSON device file, named by the HIK_DEVICE_FILE environment variable or,
// without it, hikdevices.json beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace ObvoDex.HikLibrary
{
    /// <summary>
    /// One device of the device file: its address, credentials, channels and recording window.
    /// </summary>
    internal class StubDevice
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public int[] Channels { get; set; } = [1];
        public int AudioChannels { get; set; } = 1;
        public DateTime RecordStart { get; set; }
        public DateTime RecordEnd { get; set; }
        public int Width { get; set; } = 352;
        public int Height { get; set; } = 288;

        /// <summary>Config blocks set on the device, keyed by command and channel.</summary>
        internal readonly Dictionary<(uint, int), byte[]> Configs = [];
        internal TimeSpan ClockOffset;
        internal readonly Dictionary<(int, uint), uint[]> VideoEffects = [];
        internal readonly HashSet<uint> BusyVoiceChannels = [];

        /// <summary>PTZ state per channel: the running command (0 when stopped) and seconds moved per command.</summary>
        internal readonly Dictionary<int, StubPtz> Ptz = [];

        public static List<StubDevice> Load()
        {
            var path = Environment.GetEnvironmentVariable("HIK_DEVICE_FILE");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "hikdevices.json");
            }
            if (!File.Exists(path))
            {
                return [];
            }
            return JsonSerializer.Deserialize<List<StubDevice>>(File.ReadAllText(path)) ?? [];
        }

        /// <summary>
        /// Clips a requested time range to the recording window; null when they do not overlap.
        /// </summary>
        public (DateTime, DateTime)? Recorded(DateTime start, DateTime end)
        {
            var from = start > RecordStart ? start : RecordStart;
            var to = end < RecordEnd ? end : RecordEnd;
            return from < to ? (from, to) : null;
        }
    }

    internal class StubPtz
    {
        public uint Command;
        public uint Speed;
        public DateTime Since;
        public readonly Dictionary<uint, double> Moved = [];
    }

    /// <summary>
    /// The stand-in's stream format. A 16-byte system header ("HKSH", width, height, frame rate)
    /// followed by 16-byte packets ("HKSP", frame number, packed time, width, height), one per frame.
    /// </summary>
    internal static class StubStream
    {
        public const int FrameRate = 25;
        public const int HeaderSize = 16;
        public const int PacketSize = 16;

        public static byte[] Header(int width, int height)
        {
            var data = new byte[HeaderSize];
            "HKSH"u8.CopyTo(data);
            BitConverter.TryWriteBytes(data.AsSpan(4), width);
            BitConverter.TryWriteBytes(data.AsSpan(8), height);
            BitConverter.TryWriteBytes(data.AsSpan(12), FrameRate);
            return data;
        }

        public static byte[] Packet(int frame, DateTime time, int width, int height)
        {
            var data = new byte[PacketSize];
            "HKSP"u8.CopyTo(data);
            BitConverter.TryWriteBytes(data.AsSpan(4), frame);
            BitConverter.TryWriteBytes(data.AsSpan(8), PackTime(time));
            BitConverter.TryWriteBytes(data.AsSpan(12), (short)width);
            BitConverter.TryWriteBytes(data.AsSpan(14), (short)height);
            return data;
        }

        public static bool IsHeader(ReadOnlySpan<byte> data) => data.Length >= HeaderSize && data[..4].SequenceEqual("HKSH"u8);

        public static bool IsPacket(ReadOnlySpan<byte> data) => data.Length >= PacketSize && data[..4].SequenceEqual("HKSP"u8);

        /// <summary>
        /// Packs a time the way PlayM4_GetSpecialData reports it: years since 2000, month, day, hour,
        /// minute and second in 6+4+5+5+6+6 bits.
        /// </summary>
        public static int PackTime(DateTime t)
        {
            return ((t.Year - 2000) << 26) | (t.Month << 22) | (t.Day << 17) | (t.Hour << 12) | (t.Minute << 6) | t.Second;
        }

        public static IEnumerable<DateTime> Frames(DateTime start, DateTime end)
        {
            for (var t = start; t < end; t = t.AddMilliseconds(1000.0 / FrameRate))
            {
                yield return t;
            }
        }
    }
}
