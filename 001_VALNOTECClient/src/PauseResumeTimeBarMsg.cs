/*
 * Carries one flag, PlayPause, set at construction and read-only.
 */
namespace VALNOTEC.Client
{
    public class PauseResumeTimeBarMsg : IMessenger
    {
        public PauseResumeTimeBarMsg(bool playPause)
        {
            PlayPause = playPause;
        }

        public bool PlayPause { get; }
    }
}
