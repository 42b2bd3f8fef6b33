/*
 * Downloads recorded video from a list of remote devices into a folder and shows the combined
 * progress in a window. Once the view loads, DownLoadHikMaterial runs on a worker thread and
 * handles each material in turn: it logs in, starts a time-range download, polls its position
 * through GetDownLoadPos, then stops the download and logs out if NeedLoginOut is set. The shared
 * curHikInfo pair holds the open login and download handles, so OnDeactivateAsync can release
 * whatever is still open when the window closes. The cancellation token source also serves as a
 * "download running" flag: while it exists, CanCloseAsync asks the user to confirm, and a
 * confirmed close cancels it, which ends both the polling and the loop. The overall result goes to
 * DownResultAction before the window closes itself.
 */
using Caliburn.Micro;
using ObvoDex.HikLibrary.Wpf;
using VALNOTEC.Core.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace VALNOTEC.Client
{
    public class CircularProgressBarViewModel : Screen
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private readonly WindowAccessor _windowAccessor;
        private readonly IRemoteBackPlayModule _remoteBackPlayModule;
        private readonly IHikAccountService _hikAccountService;
        private List<VideoBackPlayMaterial> videoBackPlayMaterials;
        private string folderPath;
        private int valueText;
        /// <summary>
        /// Progress value reached by the materials already handled; GetDownLoadPos adds the current
        /// item's share on top of it.
        /// </summary>
        private int tempProcess = 0;
        private CancellationTokenSource cancellationTokenSource;
        private Action<PublicPackStatus> downResultAction;
        /// <summary>
        /// When false, device sessions stay logged in after each item and are not logged out on
        /// deactivation.
        /// </summary>
        private bool NeedLoginOut = true;
        /// <summary>
        /// Login id and download handle of the item in progress; -1 means none is open, and
        /// OnDeactivateAsync checks this before releasing them.
        /// </summary>
        public (int userId, int remoteHandle) curHikInfo = (-1, -1);

        /// <summary>
        /// Sets only the window accessor and playback module; the materials, folder and account
        /// service stay unset.
        /// </summary>
        public CircularProgressBarViewModel(WindowAccessor windowAccessor, IRemoteBackPlayModule remoteBackPlayModule)
        {
            _windowAccessor = windowAccessor;
            _remoteBackPlayModule = remoteBackPlayModule;
        }

        /// <summary>
        /// The material list is read by index during the download and cleared on deactivation, so
        /// the list passed in is emptied when the window closes.
        /// </summary>
        public CircularProgressBarViewModel(WindowAccessor windowAccessor, IRemoteBackPlayModule remoteBackPlayModule, IHikAccountService hikAccountService, List<VideoBackPlayMaterial> videoBackPlayMaterials, string folderPath, bool needLoginOut = true)
        {
            _windowAccessor = windowAccessor;
            _remoteBackPlayModule = remoteBackPlayModule;
            _hikAccountService = hikAccountService;
            this.FolderPath = folderPath;
            this.VideoBackPlayMaterials = videoBackPlayMaterials;
            this.NeedLoginOut = needLoginOut;
        }


        public List<VideoBackPlayMaterial> VideoBackPlayMaterials
        {
            get { return videoBackPlayMaterials; }
            set
            {
                if (Equals(VideoBackPlayMaterials, value)) { return; }
                videoBackPlayMaterials = value;
                NotifyOfPropertyChange(nameof(VideoBackPlayMaterials));
            }
        }
        public string FolderPath
        {
            get { return folderPath; }
            set
            {
                if (string.Equals(folderPath, value, StringComparison.Ordinal)) { return; }
                folderPath = value;
                NotifyOfPropertyChange(nameof(FolderPath));
            }
        }
        /// <summary>
        /// Overall percentage shown by the view; only GetDownLoadPos writes it.
        /// </summary>
        public int ValueText
        {
            get { return valueText; }
            set
            {
                if (valueText == value) { return; }
                valueText = value;
                NotifyOfPropertyChange(nameof(ValueText));
            }
        }
        /// <summary>
        /// Receives the final status: Ok, Fail or Cancel from the loop, or Fail if the worker task
        /// throws.
        /// </summary>
        public Action<PublicPackStatus> DownResultAction
        {
            get { return downResultAction; }
            set
            {
                if (Equals(DownResultAction, value)) { return; }
                downResultAction = value;
                NotifyOfPropertyChange(nameof(DownResultAction));
            }
        }

        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Created before the worker starts, so both CanCloseAsync and the polling loop see a
            // running download.
            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // The download runs on a worker thread, so the view loads without waiting; an error
                // is logged, reported as a failure and closes the window.
                await Task.Run(() => DownLoadHikMaterial(), this.cancellationTokenSource.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Cleared first so that the following close does not ask for confirmation.
                cancellationTokenSource = null;
                DownResultAction?.Invoke(PublicPackStatus.Fail);
                await TryCloseAsync();
            }
        }

        public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            // A non-null token source means a download is still running; it is set to null when
            // the loop ends, which may happen while the confirm dialog is open.
            if (cancellationTokenSource != null)
            {
                bool confirm = await this._windowAccessor.ConfirmAsync("当前正在下载中, 确定将退出程序", "退出下载");
                // ObjectDisposedException is ignored because the worker may dispose the source
                // between the null check and Cancel.
                try { if (confirm) { cancellationTokenSource?.Cancel(); } } catch (ObjectDisposedException) { }
                return confirm;
            }
            return true;
        }


        private async Task DownLoadHikMaterial()
        {
            // The count is read once and also divides each item's position, so every material
            // carries an equal share of ValueText.
            var totalCount = VideoBackPlayMaterials.Count;
            PublicPackStatus downResult = PublicPackStatus.Ok;
            for (int i = 0; i < totalCount; i++)
            {
                var item = VideoBackPlayMaterials[i];
                var loginResult = await _hikAccountService.TryLoginAsync(item.IPAddress, item.Port, item.LoginName, item.LoginPwd);

                if (loginResult.Success)
                {
                    curHikInfo.userId = (int)loginResult.Data;
                    // Only the first URL of each material names its target file under FolderPath.
                    var downloadResult = await _remoteBackPlayModule.DownloadFileByTimeAsync(curHikInfo.userId, (uint)item.Channel, Path.Combine(FolderPath, item.Urls[0]), item.StartTime, item.EndTime);

                    if (downloadResult.Success)
                    {
                        curHikInfo.remoteHandle = (int)downloadResult.Data;
                        // Waits until the position reaches 100, a position query fails, or the run
                        // is cancelled.
                        HikDoResult posResult = await GetDownLoadPos(curHikInfo.remoteHandle, totalCount, this.tempProcess);
                        // A cancelled run skips stopping and logging out here; the open handles
                        // stay in curHikInfo for OnDeactivateAsync to release.
                        if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested)
                        {
                            await _remoteBackPlayModule.StopDownloadFileAsync((int)downloadResult.Data);
                            curHikInfo.remoteHandle = -1;

                            if (this.NeedLoginOut)
                            {
                                await _hikAccountService.TryLoginOutAsync((int)loginResult.Data);
                                curHikInfo.userId = -1;
                            }

                            if (!posResult.Success)
                            {
                                this._windowAccessor.Toast("下载失败:" + posResult.Message);
                                downResult = PublicPackStatus.Fail;
                                // A failed position query ends the whole run, while failed logins
                                // or downloads below only mark Fail and move on to the next
                                // material.
                                break;
                            }
                        }
                        else
                        {
                            downResult = PublicPackStatus.Cancel;
                            break;
                        }

                    }
                    else
                    {
                        await _remoteBackPlayModule.StopDownloadFileAsync(curHikInfo.remoteHandle);
                        if (this.NeedLoginOut)
                        {
                            await _hikAccountService.TryLoginOutAsync(curHikInfo.userId);
                        }
                        downResult = PublicPackStatus.Fail;
                        this._windowAccessor.Toast("下载失败:" + downloadResult.Message);
                    }
                }
                else
                {
                    logger.Warn("登录设备失败:" + loginResult.Message);
                    this._windowAccessor.Toast("登录设备失败:" + loginResult.Message);
                    downResult = PublicPackStatus.Fail;
                }
                // Example with four materials: the first reaching 100 gives ValueText 0 + 100/4 =
                // 25, which is stored here; the second at position 50 then shows 25 + 50/4 = 37,
                // using integer division.
                tempProcess = ValueText;
            }
            // Disposing and clearing the source marks the run as finished, so closing no longer
            // asks for confirmation.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
            // Ok is reported only when no item failed; a later cancel overwrites an earlier Fail.
            DownResultAction?.Invoke(downResult);
            await TryCloseAsync();
        }

        /// <summary>
        /// Runs on close, including the close the loop triggers itself; it releases any handle
        /// still marked open and empties the material list.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (curHikInfo.remoteHandle >= 0)
            {
                await _remoteBackPlayModule.StopDownloadFileAsync(curHikInfo.remoteHandle);
            }
               
            if (curHikInfo.userId >= 0 && NeedLoginOut)
            {
                await _hikAccountService.TryLoginOutAsync(curHikInfo.userId);
            }

            this.VideoBackPlayMaterials.Clear();
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
        }

        private async Task<HikDoResult> GetDownLoadPos(int downLoadHandle, int totalCount, int lastProcess = 0)
        {
            HikDoResult posResult = new HikDoResult();
            // The loop also ends when the source is cleared or cancelled; if that happens before
            // the first query, the newly created result is returned.
            while (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested)
            {
                posResult = await _remoteBackPlayModule.GetDownloadPosAsync(downLoadHandle);
                if (!posResult.Success) { break; }

                this.ValueText = lastProcess + (int)posResult.Data / totalCount;

                // Position 100 means the item is complete; otherwise the next query follows after
                // two seconds.
                if ((int)posResult.Data == 100) { break; }
                await Task.Delay(2000);
            }
            return posResult;
        }
    }
}
