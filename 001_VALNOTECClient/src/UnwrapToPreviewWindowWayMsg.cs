/*
 * Defines a message type with no data, so the type alone is its meaning.
 */
namespace VALNOTEC.Client
{
    public sealed class UnwrapToPreviewWindowWayMsg : IMessenger
    {
        public UnwrapToPreviewWindowWayMsg()
        {
        }
    }
}
