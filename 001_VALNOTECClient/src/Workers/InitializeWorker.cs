/*
 * The constructor sets up process-wide state. It first hooks handlers for unhandled and
 * unobserved-task exceptions, then runs the configuration helpers and Caliburn extensions. Finally
 * it initializes CefSharp with a cache folder under the temp path. Both exception hooks feed
 * OnUnhandledException, which logs the exception as fatal and shows its message in a message box.
 */
using Caliburn.Micro;
using CefSharp;
using CefSharp.Wpf;
using NLog;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace VALNOTEC.Client.Workers;

internal class InitializeWorker
{
    private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
    public InitializeWorker()
    {
        this.BuildHandleAppException();
        ConfigHelper.Settings();
        ConfigHelper.Logger();
        ConfigHelper.FFMPEG();
        CaliburnExtension.PasswordBoxBind();
        CaliburnExtension.AppendKeyGesture();
        var settings = new CefSettings
        {
            CachePath = Path.Combine(Path.GetTempPath(), "CefSharpCachePath")
        };
        Cef.Initialize(settings);
    }

    #region 构建全局异常
    private void BuildHandleAppException()
    {
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var ex = e.ExceptionObject as Exception;
        if (ex is not null)
        {
            this.OnUnhandledException(ex);
        }
    }
    private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs args)
    {
        //当前线程未捕获的异常
        if (this.OnUnhandledException(args.Exception))
        {
            args.SetObserved();
        }
    }

    internal bool OnUnhandledException(Exception ex)
    {
        // This one COM error code is treated as handled without logging or showing anything.
        if (ex is COMException cex && cex.ErrorCode == -2147221040)
        {
            return true;
        }

        logger.Fatal(ex);
        var message = ex?.Message;
        if (!string.IsNullOrWhiteSpace(message))
        {
            // A blank message skips the box but is still logged.
            MessageBox.Show(message, "未捕获的异常");
        }
        // Every path returns true, so the unobserved-task handler marks each such exception
        // observed.
        return true;
    }
    #endregion
}
