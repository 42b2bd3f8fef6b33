/*
 * Carries the ThumbtackRack that changed, fixed at construction.
 */
using VALNOTEC.Client.Models;

namespace VALNOTEC.Client
{
    public class ThumbtackChangedMsg : IMessenger
    {
        public ThumbtackChangedMsg(ThumbtackRack thumbtack)
        {
            Thumbtack = thumbtack;
        }

        public ThumbtackRack Thumbtack { get; }
    }
}
