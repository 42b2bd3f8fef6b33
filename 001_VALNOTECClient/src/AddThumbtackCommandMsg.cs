/*
 * Defines a message type with no data, so the type alone is its meaning.
 */
namespace VALNOTEC.Client
{
    public class AddThumbtackCommandMsg : IMessenger
    {
        public AddThumbtackCommandMsg()
        {
        }
    }
}
