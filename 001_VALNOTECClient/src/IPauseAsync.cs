/*
 * Contract for objects that can pause through an awaitable operation.
 */
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    public interface IPauseAsync
    {
        Task PauseAsync();
    }
}
