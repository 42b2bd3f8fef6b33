/*
 * Tracks the sync state of one file identified by its object key.
 */
namespace VALNOTEC.Client.Models
{
    public class FileSyncInfo
    {
        public long Id { get; set; }
        public string ObjectKey { get; set; }
        public FileSyncState State { get; set; }
    }
}
