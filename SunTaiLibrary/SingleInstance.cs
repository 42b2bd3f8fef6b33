using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SunTaiLibrary
{
    /// <summary>
    /// 单实例应用: receives the arguments of a later launch.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// The channel between launches of one program: the first launch holds a named mutex and
    /// listens on a named pipe; a later launch finds the mutex taken and sends its arguments there.
    /// </summary>
    public sealed class SingleInstanceChannel : IDisposable
    {
        private readonly Mutex mutex;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        private SingleInstanceChannel(Mutex mutex, string uniqueName, Action<IList<string>> received)
        {
            this.mutex = mutex;
            Task.Run(() => ListenAsync(uniqueName, received));
        }

        /// <summary>
        /// Starts listening when this is the first instance; null when another instance holds the name.
        /// </summary>
        public static SingleInstanceChannel TryListen(string uniqueName, Action<IList<string>> received)
        {
            var mutex = new Mutex(true, uniqueName, out var createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return null;
            }
            return new SingleInstanceChannel(mutex, uniqueName, received);
        }

        /// <summary>
        /// Hands arguments to the first instance; false when it cannot be reached.
        /// </summary>
        public static bool Send(string uniqueName, IList<string> args)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", uniqueName, PipeDirection.Out);
                client.Connect(3000);
                client.Write(JsonSerializer.SerializeToUtf8Bytes(args));
                return true;
            }
            catch (Exception ex) when (ex is IOException or TimeoutException)
            {
                return false;
            }
        }

        private async Task ListenAsync(string uniqueName, Action<IList<string>> received)
        {
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    using var server = new NamedPipeServerStream(uniqueName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await server.WaitForConnectionAsync(stop.Token);
                    var buffer = new MemoryStream();
                    await server.CopyToAsync(buffer, stop.Token);
                    received(JsonSerializer.Deserialize<List<string>>(buffer.ToArray()));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex) when (ex is IOException or JsonException)
                {
                    Trace.TraceWarning($"SingleInstanceChannel: {ex.Message}");
                }
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            mutex.Dispose();
        }
    }

    /// <summary>
    /// 单实例: the first launch keeps running and takes the arguments of later launches on its
    /// dispatcher; a later launch hands its arguments over and should shut down.
    /// </summary>
    public static class SingleInstance<T> where T : Application, ISingleInstanceApp
    {
        private static SingleInstanceChannel channel;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            channel = SingleInstanceChannel.TryListen(uniqueName, args =>
                Application.Current?.Dispatcher.BeginInvoke(() => ((T)Application.Current).SignalExternalCommandLineArgs(args)));
            if (channel != null)
            {
                return true;
            }
            SingleInstanceChannel.Send(uniqueName, Environment.GetCommandLineArgs().Skip(1).ToList());
            return false;
        }

        /// <summary>
        /// Brings the main window of this process forward, restoring it when minimised.
        /// </summary>
        public static void ActivateWindow(Process process)
        {
            var window = Application.Current?.MainWindow;
            if (window == null || process.Id != Environment.ProcessId)
            {
                return;
            }
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        }

        public static void Cleanup()
        {
            channel?.Dispose();
            channel = null;
        }
    }
}
