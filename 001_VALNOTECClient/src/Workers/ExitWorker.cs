/*
 * Runs shutdown chores in a fixed order when Work is called. If the process runs as admin, it
 * grants users access to the data and document folders. It then cleans up the Hik account service
 * and uploads the app data capture file once it exceeds a configured size. Each step catches and
 * logs its own exceptions, so one failure does not stop the next, and async calls are run
 * synchronously through AsyncHelper.RunSync.
 */
using System;
using System.IO;
using Autofac;
using ObvoDex.HikLibrary.Wpf;
using ObvoDex.Widgets;
using VALNOTEC.Models;
using NLog;
using SunTaiLibrary.Helpers;

namespace VALNOTEC.Client.Workers;

internal class ExitWorker
{
    private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
    private readonly ILifetimeScope lifetimeScope;

    public ExitWorker(ILifetimeScope lifetimeScope)
    {
        this.lifetimeScope = lifetimeScope;
    }

    /// <summary>
    /// 添加管理员文件夹权限
    /// </summary>
    private void TryAppendAdminFolderRule()
    {
        if (LocalHelper.IsUserAnAdmin())
        {
            try
            {
                LocalHelper.AddUsersAccessRuleAllow(Setting.DataDirectory);
                LocalHelper.AddUsersAccessRuleAllow(ConfigPath.DocumentPath);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }

    /// <summary>
    /// 回收海康使用的资源
    /// </summary>
    private void TryFreezeHik()
    {
        try
        {
            var hik = this.lifetimeScope.Resolve<IHikAccountService>();
            AsyncHelper.RunSync(() => hik.CleanUpAsync());
        }
        catch (Exception ex)
        {
            logger?.Error(ex);
        }
    }

    /// <summary>
    /// 上传客户端的心跳 帧率 等信息以及 HandleAppException.log文件
    /// </summary>
    private void TryUploadAppDataCaptureFile()
    {
        try
        {
            var httpAccessor = this.lifetimeScope.Resolve<HttpAccessor>();
            var captureFile = new FileInfo(Bag.AppDataCaptureFile);
            var uploadFileSize = Properties.Settings.Default.Upload_AppDataCaputure_FileSize;
            // With a limit of 1000 bytes, a 999-byte file is kept for a later exit, while a
            // 1001-byte file is uploaded.
            if (captureFile.Exists && captureFile.Length > uploadFileSize)
            {
                AsyncHelper.RunSync(() => httpAccessor.UploadDataCaptureFile());
                // Deletion comes after the upload; if the upload throws, the catch skips the
                // delete and the file stays.
                captureFile.Delete();
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
    }

    internal void Work()
    {
        this.TryAppendAdminFolderRule();
        this.TryFreezeHik();
        this.TryUploadAppDataCaptureFile();
    }
}
