/*
 * Contract for objects that can resume through an awaitable operation.
 */
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    public interface IResumeAsync
    {
        Task ResumeAsync();
    }
}
