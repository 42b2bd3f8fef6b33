/*
 * Names the save, open and add-thumbtack commands of the client.
 */
namespace VALNOTEC.Client
{
    public enum ValnotecCommand
    {
        Save,
        Open,
        AddThumbtack
    }
}
