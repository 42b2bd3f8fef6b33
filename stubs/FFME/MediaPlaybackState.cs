// Stand-in for FFME's Unosquare.FFME.Common.MediaPlaybackState (FFME is not served).
namespace Unosquare.FFME.Common
{
    /// <summary>
    /// The state of a media element, also used to say what happens when the media ends.
    /// </summary>
    public enum MediaPlaybackState
    {
        Manual = 0,
        Play = 1,
        Close = 2,
        Pause = 3,
        Stop = 4,
    }
}
