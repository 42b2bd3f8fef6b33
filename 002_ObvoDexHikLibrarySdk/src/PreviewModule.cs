/*
 * Shared base for stream preview sessions. It keeps the SDK play handle, a player port and the
 * current login and channel. For each native data callback it copies the data into a FrameData,
 * numbers it, remembers the latest system header, and passes the frame to every subscribed
 * delegate. Subscribers can be added and removed at runtime; removing the last one closes the
 * preview, runs an optional removal action, and then calls Dispose. ClosePreviewAsync stops the
 * SDK preview first and then releases the player port.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Sdk
{
    using ObvoDex.HikLibrary.Sdk.Utils;
    using static ObvoDex.HikLibrary.CHCNetSDK;
    public abstract class PreviewModule
    {
        protected readonly IErrorService _errorService;
        protected Action<FrameData?> FrameDataCallBackAction { get; set; }
        public string HashCode { get; set; }
        /// <summary>
        /// -1 means no preview is running; ClosePreviewAsync and Dispose act only on values of 0 or
        /// more.
        /// </summary>
        protected int playHandle = -1;
        public int PlayHandle
        {
            get
            {
                return playHandle;
            }
        }
        protected int rendPort = -1;
        protected int curLoginId = -1;
        protected int curChannel = -1;
        protected FrameData? sysHeaderData = null;
        /// <summary>
        /// Counts callbacks since the last Dispose; because the increment comes first, the first
        /// frame after a reset is numbered 1.
        /// </summary>
        private int frameNum = 0;

        public PreviewModule(IErrorService errorService)
        {
            _errorService = errorService;
        }
        /// <summary>
        /// 获取播放头
        /// </summary>
        public virtual FrameData? GetHeaderData()
        {
            return sysHeaderData;
        }
        /// <summary>
        /// 判断通道是否已经打开
        /// </summary>
        public bool GetPlayStatus()
        {
            // Tests the player port, not playHandle, so a running SDK preview with no port opened
            // reads as not playing.
            return rendPort > -1;
        }

        protected virtual void DataCallBack(Int32 lRealHandle, UInt32 dwDataType, IntPtr pBuffer, UInt32 dwBufSize, IntPtr pUser)
        {
            frameNum++;
            // Copying into a managed array gives each FrameData its own bytes, independent of the
            // native buffer behind pBuffer.
            byte[] sData = new byte[(int)dwBufSize];
            Marshal.Copy(pBuffer, sData, 0, (int)dwBufSize);
            var frameData = new FrameData()
            {
                Handle = lRealHandle,
                DataType = (int)dwDataType,
                DataSize = (int)dwBufSize,
                DataBuffer = sData,
                FrameNum = frameNum
            };
            // The system header frame is kept so GetHeaderData can return it later; it is still
            // forwarded like any other frame.
            if (dwDataType == NET_DVR_SYSHEAD)
            {
                sysHeaderData = frameData;
            }
            FrameDataCallBackAction?.Invoke(frameData);
        }
        public void SetHashCode(string hashCode)
        {
            HashCode = hashCode;
        }

        public virtual async Task<HikDoResult> ClosePreviewAsync()
        {
            return await Task.Run(() =>
            {
                HikDoResult hikDoResult = new HikDoResult();
                // Each release step runs even if an earlier one failed. A failure overwrites
                // hikDoResult, so the returned error is the last one seen.
                if (playHandle >= 0)
                {
                    if (!NET_DVR_StopRealPlay(playHandle))
                    {
                        hikDoResult = _errorService.GetError();
                    }
                    // Reset so a later close or dispose does not stop the same handle again.
                    playHandle = -1;
                }
                if (rendPort >= 0)
                {
                    if (!PlayCtrl.PlayM4_ResetBuffer(rendPort, 1))
                    {
                        hikDoResult = _errorService.GetError();
                    }
                    if (!PlayCtrl.PlayM4_Stop(rendPort))
                    {
                        hikDoResult = _errorService.GetError();
                    }
                    if (!PlayCtrl.PlayM4_CloseStream(rendPort))
                    {
                        hikDoResult = _errorService.GetError();
                    }
                    if (!PlayCtrl.PlayM4_FreePort(rendPort))
                    {
                        hikDoResult = _errorService.GetError();
                    }
                }
                return hikDoResult;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears only managed state; it does not stop the SDK preview or free the port, which
        /// ClosePreviewAsync does.
        /// </summary>
        public virtual void Dispose()
        {
            FrameDataCallBackAction = null;
            playHandle = -1;
            frameNum = 0;
            sysHeaderData = null;
            GC.Collect();
            GC.SuppressFinalize(this);
        }

        public void AddFrameDataCallBackAction(Action<FrameData?> sendFrameData)
        {
            FrameDataCallBackAction += sendFrameData;
        }

        /// <summary>
        /// A null argument does nothing. When no delegate remains after removal, including when
        /// none was subscribed, the preview is closed, rmPreviewModuleAction runs, and the module
        /// is disposed, in that order.
        /// </summary>
        public async void RemoveFrameDataCallBackAction(Action<FrameData?> sendFrameData, Action rmPreviewModuleAction = null)
        {
            if (sendFrameData != null)
            {
                FrameDataCallBackAction -= sendFrameData;
                if (FrameDataCallBackAction == null)
                {
                    await ClosePreviewAsync();
                    rmPreviewModuleAction?.Invoke();
                    Dispose();
                }
            }
        }
        /// <summary>
        /// By default this does nothing and reports true; derived classes can override it.
        /// </summary>
        public virtual async Task<bool> ResetBuffer()
        {
            return await Task.FromResult(true);
        }
        /// <summary>
        /// By default this reports 0.
        /// </summary>
        public virtual async Task<int> GetSystemTimeAsync()
        {
            return await Task.FromResult(0);
        }
    }
}
