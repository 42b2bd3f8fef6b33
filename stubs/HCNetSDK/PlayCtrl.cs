// Stand-in for the Hikvision PlayCtrl native library (PlayCtrl.dll and its C# declarations), which
// cannot be had here. A port decodes the stand-in's stream format (see StubStream), or a video
// file (see StubVideo), into YV12 frames on its own thread, paced by the frame rate and the play
// speed, hands each frame to the decode callback and keeps the play clock that
// PlayM4_GetSpecialData reports (a stream's only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace ObvoDex.HikLibrary
{
    public static class PlayCtrl
    {
        public const int T_YV12 = 3;
        private const int MaxPorts = 500;
        private const int QueueFrames = 50;

        public delegate void DECCBFUN(int nPort, IntPtr pBuf, int nSize, ref FRAME_INFO pFrameInfo, int nReserved1, int nReserved2);
        public delegate void FILEENDCALLBACK(int nPort, IntPtr pUser);
        public delegate void PFILEREFDONE(uint nPort, uint nUser);

        [StructLayout(LayoutKind.Sequential)]
        public struct FRAME_INFO
        {
            public int nWidth;
            public int nHeight;
            public int nType;
        }

        /// <summary>
        /// One decode port: an opened stream (packets queued by InputData) or an opened file (its
        /// frames decoded at once), the decoding thread and the last decoded frame.
        /// </summary>
        private class Port
        {
            public readonly object Gate = new object();
            public bool Opened;
            public int Width;
            public int Height;
            public DECCBFUN DecodeCallback;
            public FILEENDCALLBACK FileEnd;
            public PFILEREFDONE FileRef;
            public uint FileRefUser;
            public readonly Queue<byte[]> Queue = new Queue<byte[]>();
            public List<byte[]> FileFrames;
            public int FileIndex;
            public bool Playing;
            public bool Paused;
            public int SpeedLevel;
            public int Clock;
            public byte[] Frame;
            public Thread Worker;
        }

        private static readonly Dictionary<int, Port> ports = [];

        private static Port Get(int port)
        {
            lock (ports)
            {
                return ports.GetValueOrDefault(port);
            }
        }

        /// <summary>
        /// Runs an action on a port under its lock; false for an unknown port.
        /// </summary>
        private static bool With(int nPort, Func<Port, bool> action)
        {
            var port = Get(nPort);
            if (port == null)
            {
                return false;
            }
            lock (port.Gate)
            {
                var result = action(port);
                Monitor.PulseAll(port.Gate);
                return result;
            }
        }

        public static bool PlayM4_GetPort(ref int nPort)
        {
            lock (ports)
            {
                for (var i = 0; i < MaxPorts; i++)
                {
                    if (!ports.ContainsKey(i))
                    {
                        ports[i] = new Port();
                        nPort = i;
                        return true;
                    }
                }
                return false;
            }
        }

        public static bool PlayM4_FreePort(int nPort)
        {
            PlayM4_Stop(nPort);
            lock (ports)
            {
                return ports.Remove(nPort);
            }
        }

        /// <summary>
        /// Returns a fixed value in this stub, unlike the real library, which reports the version
        /// of the decoder actually loaded.
        /// </summary>
        public static uint PlayM4_GetSdkVersion() => 0x07030000;

        /// <summary>
        /// The mode is ignored in this stub, whereas the real call chooses between real-time and
        /// file-style buffering for the stream.
        /// </summary>
        public static bool PlayM4_SetStreamOpenMode(int nPort, uint nMode) => With(nPort, p => true);

        /// <summary>
        /// This stub only checks that the count is above zero and buffers nothing for display,
        /// whereas the real call sets how many decoded frames are kept for display.
        /// </summary>
        public static bool PlayM4_SetDisplayBuf(int nPort, uint nNum) => With(nPort, p => nNum > 0);

        /// <summary>
        /// The frame type is ignored in this stub, so every queued packet is still decoded, whereas
        /// the real call can limit decoding to key frames.
        /// </summary>
        public static bool PlayM4_SetDecodeFrameType(int nPort, uint nFrameType) => With(nPort, p => true);

        /// <summary>
        /// The flag is ignored in this stub, whereas the real call turns checking for gaps in frame
        /// numbers on or off.
        /// </summary>
        public static bool PlayM4_CheckDiscontinuousFrameNum(int nPort, int bCheck) => With(nPort, p => true);

        public static bool PlayM4_SetDecCallBack(int nPort, DECCBFUN DecCBFun)
        {
            return With(nPort, p =>
            {
                p.DecodeCallback = DecCBFun;
                return true;
            });
        }

        /// <summary>
        /// nBufPoolSize is ignored in this stub, which caps the packet queue at QueueFrames
        /// instead, whereas the real library sizes its stream buffer from it.
        /// </summary>
        public static bool PlayM4_OpenStream(int nPort, IntPtr pFileHeadBuf, uint nSize, uint nBufPoolSize)
        {
            var header = new byte[nSize];
            Marshal.Copy(pFileHeadBuf, header, 0, (int)nSize);
            return With(nPort, p => !p.Opened && Open(p, header));
        }

        private static bool Open(Port p, byte[] header)
        {
            if (!StubStream.IsHeader(header))
            {
                return false;
            }
            p.Width = BitConverter.ToInt32(header, 4);
            p.Height = BitConverter.ToInt32(header, 8);
            p.Opened = true;
            return true;
        }

        public static bool PlayM4_CloseStream(int nPort)
        {
            return With(nPort, p =>
            {
                p.Queue.Clear();
                var wasOpen = p.Opened;
                p.Opened = false;
                return wasOpen;
            });
        }

        /// <summary>
        /// Queues the packets of a block; false while the port is not open or its buffer is full.
        /// </summary>
        public static bool PlayM4_InputData(int nPort, IntPtr pBuf, uint nSize)
        {
            var data = new byte[nSize];
            Marshal.Copy(pBuf, data, 0, (int)nSize);
            return With(nPort, p =>
            {
                if (!p.Opened || p.FileFrames != null || p.Queue.Count >= QueueFrames)
                {
                    return false;
                }
                for (var i = 0; i + StubStream.PacketSize <= data.Length; i += StubStream.PacketSize)
                {
                    if (StubStream.IsPacket(data.AsSpan(i)))
                    {
                        p.Queue.Enqueue(data[i..(i + StubStream.PacketSize)]);
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// nBufType is ignored in this stub, which clears the packet queue whichever buffer is
        /// named, whereas the real call resets only the chosen buffer.
        /// </summary>
        public static bool PlayM4_ResetBuffer(int nPort, uint nBufType)
        {
            return With(nPort, p =>
            {
                p.Queue.Clear();
                return true;
            });
        }

        /// <summary>
        /// Starts decoding, or from pause, fast or slow returns to normal play.
        /// </summary>
        public static bool PlayM4_Play(int nPort, IntPtr hWnd)
        {
            return With(nPort, p =>
            {
                if (!p.Opened)
                {
                    return false;
                }
                (p.Paused, p.SpeedLevel) = (false, 0);
                // hWnd is never used in this stub, so nothing is drawn to a window and frames
                // reach only the decode callback, whereas the real library renders into the window
                // it is given.
                if (!p.Playing)
                {
                    p.Playing = true;
                    p.Worker = new Thread(() => Decode(nPort, p)) { IsBackground = true, Name = $"PlayCtrl port {nPort}" };
                    p.Worker.Start();
                }
                return true;
            });
        }

        public static bool PlayM4_Stop(int nPort)
        {
            return With(nPort, p =>
            {
                p.Playing = false;
                return true;
            });
        }

        public static bool PlayM4_Pause(int nPort, uint nPause)
        {
            return With(nPort, p =>
            {
                p.Paused = nPause != 0;
                return p.Playing;
            });
        }

        public static bool PlayM4_Fast(int nPort) => ChangeSpeed(nPort, 1);

        public static bool PlayM4_Slow(int nPort) => ChangeSpeed(nPort, -1);

        /// <summary>
        /// Doubles (step 1) or halves (step -1) the play speed, between 1/16 and 16 times.
        /// </summary>
        private static bool ChangeSpeed(int nPort, int step)
        {
            return With(nPort, p =>
            {
                var level = p.SpeedLevel + step;
                if (!p.Playing || Math.Abs(level) > 4)
                {
                    return false;
                }
                p.SpeedLevel = level;
                return true;
            });
        }

        /// <summary>
        /// Pauses and decodes the next frame.
        /// </summary>
        public static bool PlayM4_OneByOne(int nPort)
        {
            var packet = Take(nPort, 1);
            return packet != null && DecodeOne(nPort, Get(nPort), packet);
        }

        /// <summary>
        /// Pauses and decodes the frame before the last one; only a file can step back.
        /// </summary>
        public static bool PlayM4_OneByOneBack(int nPort)
        {
            var packet = Take(nPort, -1);
            return packet != null && DecodeOne(nPort, Get(nPort), packet);
        }

        private static byte[] Take(int nPort, int step)
        {
            byte[] packet = null;
            With(nPort, p =>
            {
                if (!p.Playing)
                {
                    return false;
                }
                p.Paused = true;
                if (p.FileFrames != null)
                {
                    var index = step > 0 ? p.FileIndex : p.FileIndex - 2;
                    if (index >= 0 && index < p.FileFrames.Count)
                    {
                        packet = p.FileFrames[index];
                        p.FileIndex = index + 1;
                    }
                }
                else if (step > 0 && p.Queue.Count > 0)
                {
                    packet = p.Queue.Dequeue();
                }
                return packet != null;
            });
            return packet;
        }

        /// <summary>
        /// The time of the last decoded frame, packed as StubStream.PackTime does; 0 before any.
        /// </summary>
        public static int PlayM4_GetSpecialData(int nPort)
        {
            var port = Get(nPort);
            if (port == null)
            {
                return 0;
            }
            lock (port.Gate)
            {
                return port.Clock;
            }
        }

        /// <summary>
        /// Decodes the time that PlayM4_GetSpecialData returns.
        /// </summary>
        public static DateTime ConverUiTimeToDateTime(int nTime)
        {
            return new DateTime((nTime >> 26) + 2000, (nTime >> 22) & 15, (nTime >> 17) & 31, (nTime >> 12) & 31, (nTime >> 6) & 63, nTime & 63);
        }

        public static bool PlayM4_GetPictureSize(int nPort, ref int pWidth, ref int pHeight)
        {
            int width = 0, height = 0;
            var result = With(nPort, p =>
            {
                (width, height) = (p.Width, p.Height);
                return p.Frame != null;
            });
            (pWidth, pHeight) = (width, height);
            return result;
        }

        /// <summary>
        /// Writes the last decoded frame as a 24-bit BMP (its luma as grey).
        /// </summary>
        public static bool PlayM4_GetBMP(int nPort, byte[] pBitmap, uint nBufSize, ref uint pBmpSize)
        {
            uint size = 0;
            var result = With(nPort, p =>
            {
                if (p.Frame == null)
                {
                    return false;
                }
                var stride = (p.Width * 3 + 3) & ~3;
                size = (uint)(54 + stride * p.Height);
                if (size > nBufSize)
                {
                    return false;
                }
                using var writer = new BinaryWriter(new MemoryStream(pBitmap));
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(size);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(p.Width);
                writer.Write(p.Height);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write((int)size - 54);
                writer.Write(new byte[16]);
                for (var y = p.Height - 1; y >= 0; y--)
                {
                    var row = new byte[stride];
                    for (var x = 0; x < p.Width; x++)
                    {
                        row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = p.Frame[y * p.Width + x];
                    }
                    writer.Write(row);
                }
                return true;
            });
            pBmpSize = size;
            return result;
        }

        public static bool PlayM4_SetFileRefCallBack(int nPort, PFILEREFDONE pFileRefDone, uint nUser)
        {
            return With(nPort, p =>
            {
                (p.FileRef, p.FileRefUser) = (pFileRefDone, nUser);
                return true;
            });
        }

        public static bool PlayM4_SetFileEndCallback(int nPort, FILEENDCALLBACK FileEndCallback, IntPtr pUser)
        {
            return With(nPort, p =>
            {
                p.FileEnd = FileEndCallback;
                return true;
            });
        }

        /// <summary>
        /// Opens a video file, such as a download or a save writes: its frames are decoded at once
        /// (the index callback follows).
        /// </summary>
        public static bool PlayM4_OpenFile(int nPort, string sFileName)
        {
            var video = StubVideo.Read(sFileName);
            if (video == null)
            {
                return false;
            }
            PFILEREFDONE fileRef = null;
            uint user = 0;
            var result = With(nPort, p =>
            {
                if (p.Opened)
                {
                    return false;
                }
                (p.Width, p.Height, p.FileFrames) = video.Value;
                (p.Opened, p.FileIndex) = (true, 0);
                (fileRef, user) = (p.FileRef, p.FileRefUser);
                return true;
            });
            if (result)
            {
                fileRef?.Invoke((uint)nPort, user);
            }
            return result;
        }

        public static bool PlayM4_CloseFile(int nPort)
        {
            return With(nPort, p =>
            {
                var wasFile = p.FileFrames != null;
                (p.FileFrames, p.Opened, p.Playing) = (null, false, false);
                return wasFile;
            });
        }

        /// <summary>
        /// Moves file play to a time (milliseconds from the start).
        /// </summary>
        public static bool PlayM4_SetPlayedTimeEx(int nPort, uint nTime)
        {
            return With(nPort, p =>
            {
                var index = (int)(nTime * (long)StubStream.FrameRate / 1000);
                if (p.FileFrames == null || index >= p.FileFrames.Count)
                {
                    return false;
                }
                p.FileIndex = index;
                return true;
            });
        }

        /// <summary>
        /// The decoding thread: takes the next packet while playing and not paused, waits one frame
        /// interval at the current speed, then decodes it. A file's end raises the end callback.
        /// </summary>
        private static void Decode(int nPort, Port p)
        {
            while (true)
            {
                byte[] packet = null;
                int speedLevel;
                FILEENDCALLBACK fileEnd = null;
                lock (p.Gate)
                {
                    while (p.Playing && (p.Paused || (p.FileFrames == null ? p.Queue.Count == 0 : false)))
                    {
                        Monitor.Wait(p.Gate, 100);
                    }
                    if (!p.Playing)
                    {
                        return;
                    }
                    speedLevel = p.SpeedLevel;
                    if (p.FileFrames == null)
                    {
                        packet = p.Queue.Dequeue();
                    }
                    else if (p.FileIndex < p.FileFrames.Count)
                    {
                        packet = p.FileFrames[p.FileIndex++];
                    }
                    else
                    {
                        p.Playing = false;
                        fileEnd = p.FileEnd;
                    }
                }
                if (packet == null)
                {
                    // This stub passes IntPtr.Zero, whereas the real library hands back the pUser
                    // given to PlayM4_SetFileEndCallback, which this stub does not keep.
                    fileEnd?.Invoke(nPort, IntPtr.Zero);
                    return;
                }
                Thread.Sleep((int)(1000.0 / StubStream.FrameRate / Math.Pow(2, speedLevel)));
                DecodeOne(nPort, p, packet);
            }
        }

        /// <summary>
        /// Turns a stream packet into its frame's YV12 picture (see StubVideo.Picture) and sets the
        /// clock to the packet's time, or takes a file's decoded frame, then calls the decode callback.
        /// </summary>
        private static bool DecodeOne(int nPort, Port p, byte[] packet)
        {
            DECCBFUN callback;
            byte[] frame;
            FRAME_INFO info;
            lock (p.Gate)
            {
                if (p.FileFrames != null)
                {
                    p.Frame = packet;
                }
                else
                {
                    p.Clock = BitConverter.ToInt32(packet, 8);
                    p.Frame = StubVideo.Picture(p.Frame, p.Width, p.Height, BitConverter.ToInt32(packet, 4));
                }
                info = new FRAME_INFO { nWidth = p.Width, nHeight = p.Height, nType = T_YV12 };
                (callback, frame) = (p.DecodeCallback, p.Frame);
            }
            if (callback == null)
            {
                return true;
            }
            var handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
            try
            {
                callback(nPort, handle.AddrOfPinnedObject(), frame.Length, ref info, 0, 0);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning($"PlayCtrl decode callback failed: {ex.Message}");
            }
            finally
            {
                handle.Free();
            }
            return true;
        }
    }
}
