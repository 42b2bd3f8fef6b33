/*
 * CheckVersion asks the server for the latest client version and compares it with the executing
 * assembly's version. When an update exists and the user confirms, it launches the updater
 * executable with elevation and exits the process. Work only guards against being called twice,
 * throwing on the second call.
 */
using Autofac;
using VALNOTEC.Core.Models;
using VALNOTEC.Models;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace VALNOTEC.Client.Workers;

internal class StartupWorker
{
    private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
    private readonly ILifetimeScope lifetimeScope;
    private bool isBuild = false;
    public StartupWorker(ILifetimeScope lifetimeScope)
    {
        this.lifetimeScope = lifetimeScope;
    }

    internal async Task CheckVersion()
    {
        var httpAccessor = this.lifetimeScope.Resolve<HttpAccessor>();
        var res = await httpAccessor.GetValnotecVersions();

        if (res.StatusCode == ConstValue.SuccessCode && res.Data is not null)
        {
            var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // ToLower then Replace removes every "v"; for example, "V1.2.3" becomes "1.2.3", which
            // parses and is compared as a Version.
            var newVersion = res.Data.Version.ToLower().Replace("v", "");

            var hasUpdate = false;
            if (Version.TryParse(newVersion, out var v))
            {
                hasUpdate = v > currentVersion;
            }
            else
            {
                hasUpdate = currentVersion.ToString() != newVersion;
            }

            if (hasUpdate)
            {
                var buttons = MessageBoxButton.OKCancel;
                // With only an OK button there is no Cancel choice, so a forced update cannot be
                // declined.
                if (res.Data.ForceUpdate)
                {
                    buttons = MessageBoxButton.OK;
                }
                if (MessageBox.Show("EBS发现新的版本,是否立即升级?", "提示", buttons) == MessageBoxResult.OK)
                {
                    var exepath = Path.Combine(Environment.CurrentDirectory, "VALNOTECUpdate.exe");
                    // Quotes are stripped from the version and URL so each stays a single quoted
                    // argument. The runas verb requests elevation, which needs UseShellExecute set
                    // to true.
                    var processStartInfo = new ProcessStartInfo(exepath)
                    {
                        Arguments = "update \"" + res.Data.Version?.Replace("\"", "") + "\" \"" + res.Data.Url?.Replace("\"", "") + "\"",
                        UseShellExecute = true,
                        WorkingDirectory = Environment.CurrentDirectory,
                        Verb = "runas"
                    };
                    Process.Start(processStartInfo);
                    // Exits right after launching the updater, without waiting for it.
                    Environment.Exit(Environment.ExitCode);
                }
            }
        }
    }

    internal void Work()
    {
        if (this.isBuild)
        {
            throw new InvalidOperationException("请不要重复调用初始化构建。");
        }
        // Set after the check, so a second call throws InvalidOperationException.
        this.isBuild = true;
    }
}
