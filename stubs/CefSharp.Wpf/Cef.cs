// Stand-in for CefSharp's Cef class and CefSettings (CefSharp is not served). There is no Chromium
// here: Initialize only creates the cache folder the settings name (once per process, as CefSharp
// requires).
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
        /// Creates the settings' cache folder; may be called once per process.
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
