using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    public interface IStopAsync
    {
        /// <summary>
        /// Stops playback asynchronously and releases what the playback holds.
        /// </summary>
        Task StopAsync();
    }
}
