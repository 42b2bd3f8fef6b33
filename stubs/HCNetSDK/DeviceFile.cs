// Stand-in for the Hikvision HCNetSDK / PlayCtrl native libraries (not available here): the devices
// it plays are read from a JSON device file, named by the HIK_DEVICE_FILE environment variable or,
// without it, hikdevices.json beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObvoDex.HikLibrary
{
    /// <summary>
    /// One device of the device file: its address, credentials, channels, voice encoding and
    /// recording window.
    /// </summary>
    internal class StubDevice
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public int[] Channels { get; set; } = [1];
        public int AudioChannels { get; set; } = 1;
        public StubVoiceEncoding VoiceEncoding { get; set; } = StubVoiceEncoding.G711_A;
        public DateTime RecordStart { get; set; }
        public DateTime RecordEnd { get; set; }
        public int Width { get; set; } = 352;
        public int Height { get; set; } = 288;

        /// <summary>Config blocks set on the device, keyed by command and channel (0 for device-wide commands).</summary>
        internal readonly Dictionary<(uint, int), byte[]> Configs = [];
        internal TimeSpan ClockOffset;
        internal readonly Dictionary<(int, uint), uint[]> VideoEffects = [];
        internal readonly HashSet<uint> BusyVoiceChannels = [];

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

    /// <summary>
    /// The voice encodings a device talks in, named in the device file and numbered as
    /// NET_DVR_COMPRESSION_AUDIO.byAudioEncType.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    internal enum StubVoiceEncoding : byte
    {
        G722 = 0,
        G711_A = 2
    }

    /// <summary>
    /// The stand-in's stream format. A 16-byte system header ("HKSH", width, height, frame rate)
    /// followed by 16-byte packets ("HKSP", frame number, packed time, the device's port, channel),
    /// one per frame.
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

        public static byte[] Packet(int frame, DateTime time, int port, int channel)
        {
            var data = new byte[PacketSize];
            "HKSP"u8.CopyTo(data);
            BitConverter.TryWriteBytes(data.AsSpan(4), frame);
            BitConverter.TryWriteBytes(data.AsSpan(8), PackTime(time));
            BitConverter.TryWriteBytes(data.AsSpan(12), (ushort)port);
            BitConverter.TryWriteBytes(data.AsSpan(14), (ushort)channel);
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
