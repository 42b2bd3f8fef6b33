// Stand-in for CefSharp's load event arguments (CefSharp is not served).
using System;

namespace CefSharp
{
    /// <summary>
    /// A page failed to load.
    /// </summary>
    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(string failedUrl, string errorText)
        {
            this.FailedUrl = failedUrl;
            this.ErrorText = errorText;
        }

        public string FailedUrl { get; }

        public string ErrorText { get; }
    }

    /// <summary>
    /// A frame finished loading.
    /// </summary>
    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(string url, int httpStatusCode)
        {
            this.Url = url;
            this.HttpStatusCode = httpStatusCode;
        }

        public string Url { get; }

        public int HttpStatusCode { get; }
    }
}
