/*
 * Carries the path of a file to open, fixed at construction.
 */
namespace VALNOTEC.Client
{
    public sealed class OpenValnotecFileMsg : IMessenger
    {
        public OpenValnotecFileMsg(string filePath)
        {
            FilePath = filePath;
        }


        public string FilePath { get; }
    }
}
