/*
 * Sends a continuous pan-tilt-zoom command with a speed to a device through
 * CHCNetSDK.NET_DVR_PTZControlWithSpeed, either on the calling thread or on a pool thread. Both
 * methods return a default HikDoResult when the call succeeds and the result of
 * errorService.GetError() when it fails.
 */
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Wpf
{
    public class PTZControlModule : IPTZControlModule
    {
        private readonly IErrorService errorService;

        public PTZControlModule(IErrorService errorService)
        {
            this.errorService = errorService;
        }

        /// <summary>
        /// 云台连续动作（带速度）
        /// </summary>
        /// <param name="lRealHandle"></param>
        /// <param name="dwPTZCommand"></param>
        /// <param name="dwStop"></param>
        /// <param name="dwSpeed"></param>
        /// <returns></returns>
        public HikDoResult PTZControlWithSpeed(int lRealHandle, uint dwPTZCommand, uint dwStop, uint dwSpeed = 2)
        {
            // dwSpeed is 2 when the caller omits it. lRealHandle is passed through without a
            // check, so an invalid handle shows up only as the SDK's error.
            if (CHCNetSDK.NET_DVR_PTZControlWithSpeed(lRealHandle, dwPTZCommand, dwStop, dwSpeed))
            {
                return new HikDoResult();
            }
            return errorService.GetError();
        }

        /// <summary>
        /// 云台连续动作（带速度）（异步）
        /// </summary>
        /// <param name="lRealHandle"></param>
        /// <param name="dwPTZCommand"></param>
        /// <param name="dwStop"></param>
        /// <param name="dwSpeed"></param>
        /// <returns></returns>
        public async Task<HikDoResult> PTZControlWithSpeedAsync(int lRealHandle, uint dwPTZCommand, uint dwStop, uint dwSpeed = 2)
        {
            // Makes the same call as PTZControlWithSpeed on a pool thread. ConfigureAwait(false)
            // means the continuation does not return to the caller's synchronization context.
            return await Task.Run(() =>
            {
                if (CHCNetSDK.NET_DVR_PTZControlWithSpeed(lRealHandle, dwPTZCommand, dwStop, dwSpeed))
                {
                    return new HikDoResult();
                }
                return errorService.GetError();
            }).ConfigureAwait(false);
        }
    }
}
