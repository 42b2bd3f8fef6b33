/*
 * Lets a desktop application run only once. The first launch owns a named mutex and serves a named
 * pipe of the same name. A later launch finds the mutex taken, connects to the pipe and writes its
 * command-line arguments as one JSON array. The first instance's listening loop reads each
 * connection to the end, decodes the list and hands it to a callback. SingleInstance marshals that
 * callback onto the WPF dispatcher and passes it to the application's
 * SignalExternalCommandLineArgs. Cleanup cancels the listener and frees the mutex name.
 */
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
    /// 单实例应用：接收之后启动的实例传来的启动参数
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// This receives the arguments of a later launch, without its program path, on the
        /// application's dispatcher thread.
        /// </summary>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// 同一程序多次启动之间的通道：第一个实例持有命名互斥体并在命名管道上监听；
    /// 之后启动的实例发现互斥体已被占用，就把启动参数发到这个管道
    /// </summary>
    public sealed class SingleInstanceChannel : IDisposable
    {
        /// <summary>
        /// Owning this mutex for the channel's lifetime is what marks this process as the first
        /// instance.
        /// </summary>
        private readonly Mutex mutex;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        private SingleInstanceChannel(Mutex mutex, string uniqueName, Action<IList<string>> received)
        {
            this.mutex = mutex;
            // Listening starts immediately on the thread pool, and the task is not awaited.
            Task.Run(() => ListenAsync(uniqueName, received));
        }

        /// <summary>
        /// 是第一个实例时开始监听；名称已被其他实例占用时返回null
        /// </summary>
        public static SingleInstanceChannel TryListen(string uniqueName, Action<IList<string>> received)
        {
            // initiallyOwned is true. createdNew is false when another process already created a
            // mutex with this name.
            var mutex = new Mutex(true, uniqueName, out var createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return null;
            }
            return new SingleInstanceChannel(mutex, uniqueName, received);
        }

        /// <summary>
        /// 把启动参数交给第一个实例，连接不上时返回false
        /// </summary>
        public static bool Send(string uniqueName, IList<string> args)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", uniqueName, PipeDirection.Out);
                // The client waits up to 3000 ms for the server. A TimeoutException then turns
                // into false.
                client.Connect(3000);
                // The whole list goes out as one UTF-8 JSON array. Disposing the client closes the
                // pipe, and that ends the server's CopyToAsync.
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
                    // A new single-instance server is created for every message and disposed after
                    // it. This lets the next launch connect once the previous one is finished.
                    using var server = new NamedPipeServerStream(uniqueName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await server.WaitForConnectionAsync(stop.Token);
                    var buffer = new MemoryStream();
                    // This reads until the client closes its end, so one connection carries
                    // exactly one message.
                    await server.CopyToAsync(buffer, stop.Token);
                    // The callback runs on the listener's pool thread, not on the UI thread.
                    received(JsonSerializer.Deserialize<List<string>>(buffer.ToArray()));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex) when (ex is IOException or JsonException)
                {
                    // A broken connection or malformed JSON is logged, and the loop goes on
                    // listening.
                    Trace.TraceWarning($"SingleInstanceChannel: {ex.Message}");
                }
            }
        }

        public void Dispose()
        {
            // Cancelling makes the pending wait or read throw OperationCanceledException, which
            // ends the loop.
            stop.Cancel();
            mutex.Dispose();
        }
    }

    /// <summary>
    /// 单实例：第一个实例继续运行，在它的调度线程上接收之后启动的实例的参数；
    /// 之后启动的实例交出参数后应当退出
    /// </summary>
    public static class SingleInstance<T> where T : Application, ISingleInstanceApp
    {
        /// <summary>
        /// This is null in a later instance, and after Cleanup.
        /// </summary>
        private static SingleInstanceChannel channel;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // The arguments are posted to the UI dispatcher asynchronously. If no Application
            // exists yet, they are dropped.
            channel = SingleInstanceChannel.TryListen(uniqueName, args =>
                Application.Current?.Dispatcher.BeginInvoke(() => ((T)Application.Current).SignalExternalCommandLineArgs(args)));
            if (channel != null)
            {
                return true;
            }
            // Skip(1) drops the program path. Send's result is not checked, and false is returned
            // either way.
            SingleInstanceChannel.Send(uniqueName, Environment.GetCommandLineArgs().Skip(1).ToList());
            return false;
        }

        /// <summary>
        /// 把本进程的主窗口带到前台，最小化时先还原
        /// </summary>
        public static void ActivateWindow(Process process)
        {
            var window = Application.Current?.MainWindow;
            // Only the current process's own main window is touched. Any other process is ignored.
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

        /// <summary>
        /// Disposing stops the listener and releases the mutex name, so a later launch can become
        /// the first instance.
        /// </summary>
        public static void Cleanup()
        {
            channel?.Dispose();
            channel = null;
        }
    }
}
