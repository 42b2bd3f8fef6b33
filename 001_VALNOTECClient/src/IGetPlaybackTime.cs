/*
 * Contract for objects that report a playback time asynchronously, with a flag saying whether that
 * time is available.
 */
using System;
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    public interface IGetPlaybackTime
    {
        /// <summary>
        /// 是否能获取回放时
        /// </summary>
        bool CanGetPlaybackTime { get; }

        /// <summary>
        /// 获取回放时间
        /// </summary>
        Task<DateTime> GetPlaybackTime();
    }
}
