/*
 * Carries the one ThumbtackRack being edited, fixed at construction.
 */
using VALNOTEC.Client.Models;

namespace VALNOTEC.Client
{
    public class EditThumbtackMsg : IMessenger
    {
        public EditThumbtackMsg(ThumbtackRack thumbtack)
        {
            Thumbtack = thumbtack;
        }

        public ThumbtackRack Thumbtack { get; }
    }
}
