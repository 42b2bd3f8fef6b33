/*
 * Checks at start-up whether the SlimDX runtime is installed and, if it is not, starts a separate
 * downloader and ends the process. The configuration flag skips the check entirely. Otherwise,
 * CheckDepend searches Windows Installer product records in the registry. Any exception is logged
 * and the caller continues.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
namespace VALNOTEC.Client
{
    public static class SlimDxHelper
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public static void CheckSlimDX()
        {
            try
            {
                var exepath = "";
                if (!VALNOTEC.Models.Setting.Config.IsInstallSlimDX)
                {
                    if (!CheckDepend())
                    {
                        exepath = Path.Combine(Environment.CurrentDirectory, "DownFileDepend.exe");
                        // The launcher runs through the shell from its own folder, found by
                        // cutting exepath at the last separator, and gets DownFileDepend as its
                        // argument.
                        Process.Start(new ProcessStartInfo(exepath)
                        {
                            UseShellExecute = true,
                            WorkingDirectory = exepath.Substring(0, exepath.LastIndexOf(Path.DirectorySeparatorChar)),
                            Arguments = "DownFileDepend"
                        });
                        // Code after CheckSlimDX runs only when the runtime is found or a check
                        // throws.
                        Environment.Exit(Environment.ExitCode);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private static bool CheckDepend()
        {
            // Reads the 64-bit registry view. The first DisplayName under any product's subkeys
            // that contains the runtime text returns true.
            string productsKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using RegistryKey productsKey = baseKey.OpenSubKey(productsKeyPath);

            foreach (var item in productsKey.GetSubKeyNames())
            {
                object displayNameVal = null;
                using RegistryKey productKey = productsKey.OpenSubKey(item);

                foreach (var subitem in productKey.GetSubKeyNames())
                {
                    using RegistryKey key = productKey.OpenSubKey(subitem);
                     displayNameVal = key.GetValue("DisplayName");

                    if (displayNameVal != null && displayNameVal.ToString().Contains("SlimDX Runtime .NET 4.0 x86"))
                        return true;
                }
            }
            return false;
        }
    }
}
