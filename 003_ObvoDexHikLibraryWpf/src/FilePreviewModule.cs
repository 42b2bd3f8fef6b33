/*
 * Plays a local video file through the PlayCtrl player library, using the port, decode callback
 * and render target inherited from RemoteBackPlayModule. PalyFile stores the options and builds
 * the callback delegates. PlayAsync then takes a port, registers the callbacks, opens and starts
 * the file, and returns the port in Data. When the file ends, the native end callback either
 * restarts the same file (loop) or closes the preview. Closing stops, closes and frees the port
 * before Dispose clears the delegates and raises the end notification.
 */
using ObvoDex.Slim.Render.Core;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 文件预览模块
    /// </summary>
    public class FilePreviewModule : RemoteBackPlayModule, IFilePreviewModule
    {
        /// <summary>
        /// Kept so that PlayAsync can reopen the same file when looping restarts playback.
        /// </summary>
        private string filePath;
        private bool isLoop;
        public Action FileEndNotifyAction { get; set; }
        public Action SetFileRefNotifyAction { get; set; }

        public FilePreviewModule(IErrorService errorService) : base(errorService)
        {
        }
        /// <summary>
        /// The delegates are held in properties so they stay reachable as long as this instance
        /// lives and the native library may call them.
        /// </summary>
        protected PlayCtrl.FILEENDCALLBACK FileEndCallback { set; get; }
        protected PlayCtrl.PFILEREFDONE SetFileRefCallback { set; get; }

        /// <summary>
        /// 播放文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task<HikDoResult> PalyFile(string filePath,
            Action<System.Windows.Media.ImageSource> decSuccessCallbackFun = null,
            Action fileEndNotifyAction = null,
            Action setFileRefNotifyAction = null,
            RenderType renderType = RenderType.D2,
            bool isloop = false,
            Action<byte[], int> videoStreamCallBack = null)
        {
            // The file is checked before any native call, so a missing path returns a failure and
            // changes no state.
            if (!File.Exists(filePath))
                return new HikDoResult(false, "文件地址不存在");
            this.filePath = filePath;
            this.FileEndNotifyAction = fileEndNotifyAction;
            this.SetFileRefNotifyAction = setFileRefNotifyAction;
            // A render source is picked on every call from renderType, with D2 as the default.
            this.d3DImageSource = RenderFactory.GetRenderSource(renderType);
            this.DecSuccessCallbackFun = decSuccessCallbackFun;
            this.VideoStreamCallbackFun = videoStreamCallBack;
            this.isLoop = isloop;

            // New delegate instances are created on each PalyFile call and replace those from any
            // earlier call.
            this.FileEndCallback = new PlayCtrl.FILEENDCALLBACK(FileEndCallbackEvent);
            this.SetFileRefCallback = new PlayCtrl.PFILEREFDONE(SetFileRefCallbackEvent);
            this.DeccbFUN = new PlayCtrl.DECCBFUN(DecCallbackFUN);
            return await PlayAsync();
        }

        /// <summary>
        /// 播放文件
        /// </summary>
        /// <returns></returns>
        private async Task<HikDoResult> PlayAsync()
        {
            var taskResult = await Task.Run(() =>
            {
                // The library writes a free port number into the inherited rendPort through the
                // ref argument, and every later call in this block uses it.
                if (!PlayCtrl.PlayM4_GetPort(ref rendPort))
                {
                    return new HikDoResult(false, "获取码流失败");
                }

                if (!PlayCtrl.PlayM4_SetFileRefCallBack(rendPort, SetFileRefCallback, 0))
                {
                    return new HikDoResult(false, "设置文件索引失败");
                }

                PlayCtrl.PlayM4_SetFileEndCallback(rendPort, FileEndCallback, IntPtr.Zero);

                if (!PlayCtrl.PlayM4_OpenFile(rendPort, filePath))
                {
                    // The port is freed and cleared, since no stop will follow a file that never
                    // opened.
                    PlayCtrl.PlayM4_FreePort(rendPort);
                    // -1 is the value ClosePreviewAsync reads as nothing open, so a later close
                    // returns success without touching the native port.
                    rendPort = -1;
                    return new HikDoResult(false, "打开文件失败");
                }

                if (!PlayCtrl.PlayM4_SetDecCallBack(rendPort, DeccbFUN))
                {
                    return new HikDoResult(false, "设置解码回调失败");
                }

                if (!PlayCtrl.PlayM4_Play(rendPort, IntPtr.Zero))
                {
                    return new HikDoResult(false, "解码失败");
                }
                // On success, the port number is boxed into Data.
                return new HikDoResult(rendPort);
            });

            return taskResult;
        }


        /// <summary>
        /// 指定播放进度
        /// </summary>
        /// <param name="nTime"></param>
        /// <returns></returns>
        public async Task<HikDoResult> SetPlayedTimeEx(UInt32 nTime)
        {
            var taskResult = await Task.Run(() =>
            {

                // Seeks the currently open port to nTime. It runs on the thread pool so the
                // caller's thread is not blocked by the native call.
                if (!PlayCtrl.PlayM4_SetPlayedTimeEx(rendPort, nTime))
                {
                    return new HikDoResult(false, "设置播放时间失败");
                }
                return new HikDoResult(true);
            });

            return taskResult;
        }

        /// <summary>
        /// 设置文件索引回调
        /// </summary>
        /// <param name="nPort"></param>
        /// <param name="nUser"></param>
        private async void SetFileRefCallbackEvent(uint nPort, uint nUser)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// 回放结束回调
        /// </summary>
        /// <param name="nPort"></param>
        /// <param name="pUser"></param>
        private async void FileEndCallbackEvent(int nPort, IntPtr pUser)
        {
            // This runs as async void on the native callback thread. When looping, StopAsync frees
            // the port and PlayAsync takes a new one and reopens filePath with the same delegates.
            // Otherwise it closes the preview, which raises FileEndNotifyAction.
            if (this.isLoop)
            {
                await StopAsync();
                await PlayAsync();
                return;
            }
            await this.ClosePreviewAsync();
        }


        /// <summary>
        /// 停止预览
        /// </summary>
        public override async Task<HikDoResult> ClosePreviewAsync()
        {
            // Nothing is open, so it returns success without calling Dispose, and
            // FileEndNotifyAction is not raised.
            if (rendPort < 0)
            {
                return new HikDoResult();
            }
            // Stop, close and free run before Dispose drops the callback delegates.
            var taskResult = await this.StopAsync();
            Dispose();
            return taskResult;
        }
        private async Task<HikDoResult> StopAsync()
        {
            var taskResult = await Task.Run(() =>
            {
                try
                {
                    bool res = false;
                    // res is overwritten on each call, so only the FreePort result decides
                    // success. For example, Stop false, Close false and Free true yields success.
                    res = PlayCtrl.PlayM4_Stop(rendPort);
                    res = PlayCtrl.PlayM4_CloseFile(rendPort);
                    res = PlayCtrl.PlayM4_FreePort(rendPort);
                    if (res)
                    {
                        return new HikDoResult(res);
                    }
                    // On failure, the message comes from the native last error through the error
                    // service.
                    return errorService.GetError();

                }
                catch (Exception ex)
                {

                    // Exceptions from the native calls become a failed result carrying the
                    // exception message instead of propagating.
                    return new HikDoResult(false, ex.Message);
                }
            }).ConfigureAwait(false);


            return taskResult;
        }

        /// <summary>
        /// 资源释放
        /// </summary>
        public override void Dispose()
        {

            // The file-specific delegates are cleared first, then base.Dispose runs. After that,
            // FileEndNotifyAction is invoked once and set to null, so a second Dispose does not
            // notify again.
            this.FileEndCallback = null ;
            this.SetFileRefNotifyAction = null;
            this.SetFileRefCallback = null;

            base.Dispose();
            this.FileEndNotifyAction?.Invoke();
            this.FileEndNotifyAction = null;
            this.filePath = null;
        }
    }
}
