/*
 * Announces a completed file push, identified by its FileObjectKey.
 */
namespace VALNOTEC.Client
{
    public class SyncPushFileComplateMsg : IMessenger
    {
        public SyncPushFileComplateMsg(FileObjectKey fileObjectKey)
        {
            FileObjectKey = fileObjectKey;
        }

        public FileObjectKey FileObjectKey { get; }
    }
}
