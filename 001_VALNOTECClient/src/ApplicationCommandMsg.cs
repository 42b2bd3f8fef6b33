/*
 * Wraps a single ValnotecCommand in a read-only message so it can be passed as an IMessenger.
 */
namespace VALNOTEC.Client
{
    public class ApplicationCommandMsg : IMessenger
    {
        public ApplicationCommandMsg(ValnotecCommand command)
        {
            Command = command;
        }

        public ValnotecCommand Command { get; }
    }
}
