/*
 * Downloads recorded video for a time range into a local file through the native SDK.
 * DownloadFileByTimeAsync opens the transfer, starts it, and returns the download handle as Data.
 * The caller then polls GetDownloadPos with that handle and ends the transfer with
 * StopDownloadFileAsync. Every failure becomes a failed HikDoResult whose message is the
 * description of the SDK's last error code.
 */
using System;
using System.Threading.Tasks;
using ObvoDex.HikLibrary.Sdk.Utils;

namespace ObvoDex.HikLibrary.Sdk
{
    public class HikDownloadModule
    {
        /// <summary>
        /// Runs on a pool thread because the native calls block. A negative handle from
        /// NET_DVR_GetFileByTime_V40 means the transfer was never opened, so there is nothing to
        /// stop.
        /// </summary>
        public async System.Threading.Tasks.Task<HikDoResult> DownloadFileByTimeAsync(int loginId, uint channel, string filePath, DateTime startTime, DateTime endTime)
        {
            return await Task.Run(() =>
            {
                CHCNetSDK.NET_DVR_PLAYCOND downloadCond = new CHCNetSDK.NET_DVR_PLAYCOND();
                downloadCond.dwChannel = channel;
                DvrExtension.SetDateTime(ref downloadCond.struStartTime, startTime);
                DvrExtension.SetDateTime(ref downloadCond.struStopTime, endTime);

                int downhandler = CHCNetSDK.NET_DVR_GetFileByTime_V40(loginId, filePath, ref downloadCond);
                if (downhandler < 0)
                {
                    return GetError();
                }

                uint progress = 0;
                if (!CHCNetSDK.NET_DVR_PlayBackControl_V40(downhandler, CHCNetSDK.NET_DVR_PLAYSTART, IntPtr.Zero, 0, IntPtr.Zero, ref progress))
                {
                    // The error is read first; the handle is then stopped, since the caller never
                    // gets it to close.
                    var error = GetError();
                    CHCNetSDK.NET_DVR_StopGetFile(downhandler);
                    return error;
                }

                return new HikDoResult(downhandler);
            });
        }

        public async System.Threading.Tasks.Task<HikDoResult> StopDownloadFileAsync(int downHandler)
        {
            return await Task.Run(() =>
            {
                if (!CHCNetSDK.NET_DVR_StopGetFile(downHandler))
                {
                    return GetError();
                }
                return new HikDoResult();
            });
        }

        public HikDoResult GetDownloadPos(int downHandler)
        {
            int pos = CHCNetSDK.NET_DVR_GetDownloadPos(downHandler);
            // A position of 200 is treated as failure; any other value is returned boxed in Data.
            if (pos == 200)
            {
                return GetError();
            }
            return new HikDoResult(pos);
        }

        private HikDoResult GetError()
        {
            // If the code is not a declared HikError member, the message is the code's digits
            // rather than a description.
            uint error = CHCNetSDK.NET_DVR_GetLastError();
            HikError hikError = (HikError)error;
            var message = hikError.GetEnumDescription();
            return new HikDoResult(false, message);
        }
    }
}
