// Stand-in for CefSharp's load event arguments (CefSharp is not served).
using System;

namespace CefSharp
{
    /// <summary>
    /// A page failed to load.
    /// </summary>
    public class LoadErrorEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A frame finished loading.
    /// </summary>
    public class FrameLoadEndEventArgs : EventArgs
    {
    }
}
