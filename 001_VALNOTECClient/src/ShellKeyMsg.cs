/*
 * Carries one ShellKeyState, which stays settable after construction.
 */
namespace VALNOTEC.Client
{
    public class ShellKeyMsg : IMessenger
    {
        public ShellKeyMsg(ShellKeyState key)
        {
            Key = key;
        }

        public ShellKeyState Key { get; set; }
    }
}
