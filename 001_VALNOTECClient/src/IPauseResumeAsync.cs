namespace VALNOTEC.Client
{
    /// <summary>
    /// Playback that can be paused and resumed as a whole.
    /// </summary>
    public interface IPauseResumeAsync : IPauseAsync, IResumeAsync
    {
    }
}
