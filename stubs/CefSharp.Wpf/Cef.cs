// Stand-in for CefSharp's Cef class and CefSettings (CefSharp is not served). There is no Chromium
// here: Initialize only records the settings (once per process, as CefSharp requires) and creates
// the cache folder they name.
using System;
using System.IO;

namespace CefSharp
{
    /// <summary>
    /// Process-wide browser set-up.
    /// </summary>
    public static class Cef
    {
        private static readonly object gate = new object();

        /// <summary>
        /// True once <see cref="Initialize(CefSharp.Wpf.CefSettings)"/> has run.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The settings given to Initialize.
        /// </summary>
        public static CefSharp.Wpf.CefSettings Settings { get; private set; }

        /// <summary>
        /// Records the settings; may be called once per process.
        /// </summary>
        public static bool Initialize(CefSharp.Wpf.CefSettings settings)
        {
            lock (gate)
            {
                if (IsInitialized)
                {
                    throw new InvalidOperationException("Cef.Initialize can only be called once per process.");
                }
                if (!string.IsNullOrEmpty(settings?.CachePath))
                {
                    Directory.CreateDirectory(settings.CachePath);
                }
                Settings = settings;
                IsInitialized = true;
                return true;
            }
        }
    }
}

namespace CefSharp.Wpf
{
    /// <summary>
    /// Browser settings.
    /// </summary>
    public class CefSettings
    {
        /// <summary>
        /// Folder of the browser's cache.
        /// </summary>
        public string CachePath { get; set; }
    }
}
