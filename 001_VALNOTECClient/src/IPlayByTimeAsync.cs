/*
 * Contract for starting playback at a given moment, plus a flag saying whether playback is
 * possible.
 */
using System;
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    public interface IPlayByTimeAsync
    {
        Task PlayAsync(DateTime startTime);


        bool CanPlay { get; }
    }
}
