/*
 * Starts the WPF application as a single instance. The static constructor writes a dump file when
 * an unhandled exception reaches the app domain. The instance constructor claims the instance id,
 * or shuts the process down if another instance already holds it. SignalExternalCommandLineArgs
 * brings this process's window forward and passes any non-empty arguments to the "bootstrapper"
 * resource, which opens or shows a case.
 */
using NLog;
using SunTaiLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;


namespace VALNOTEC.Client
{
    public partial class App : Application, ISingleInstanceApp
    {
        public static readonly AppData Data = new AppData();
        internal static readonly AppDataCaptureWriter AppDataCaptureWriter = new AppDataCaptureWriter();

        private const string INSTANCE_ID = "VALNOTEC.Client.App_58A3FA196715";
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        static App()
        {
            // Registered once per app domain in the static constructor, so it is in place before
            // any App instance exists.
            AppDomain.CurrentDomain.UnhandledException += (obj, args) => 
            { 
                var file = "error.dmp";
                // 写入Dump文件
                MiniDumpHelper.TryDump(file, MiniDumpHelper.Option.Normal);
            };
        }

        public App()
        {
            // If a running instance already holds the id, this process exits with code 1 and only
            // the first process keeps running.
            if (!SingleInstance<App>.InitializeAsFirstInstance(INSTANCE_ID))
            {
                logger.Info("====== 传递单例参数，并退出 =====");
                App.Current.Shutdown(1);
            }
            else
            {
                logger.Info("======= VALNOTEC_{0} =======", typeof(App).Assembly.GetName().Version);//版本号
                logger.Info("========= 同轴系统 =======");
            }
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            try
            {
                logger.Info("App.SignalExternalCommandLineArgs {0}", string.Join(", ", args));

                SingleInstance<App>.ActivateWindow(Process.GetCurrentProcess());
                if (!args.IsNullOrEmpty())
                {
                    // Arguments are dropped silently if the resource is not an AppBootstrapper.
                    if (Application.Current.FindResource("bootstrapper") is AppBootstrapper bootstrapper)
                    {
                        bootstrapper.EditOrShowEbsxAsync(args);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                MessageBox.Show(ex.Message, "无法打开病例");
            }


            // Returns true even when opening failed; the failure is only logged and shown in a
            // message box.
            return true;
        }
    }
}
