/*
 * Carries the thumbtacks to delete as one sequence, whether the caller has one item or many.
 */
using VALNOTEC.Client.Models;
using System.Collections.Generic;

namespace VALNOTEC.Client
{
    public class DeleteThumbtackMsg : IMessenger
    {
        public DeleteThumbtackMsg(ThumbtackRack thumbtack)
        {
            // Wrapping the single item in a one-element array lets consumers always iterate
            // Thumbtacks the same way.
            Thumbtacks = new[] { thumbtack };
        }
        public DeleteThumbtackMsg(IEnumerable<ThumbtackRack> thumbtacks)
        {
            // The given sequence is stored by reference, not copied.
            Thumbtacks = thumbtacks;
        }

        public IEnumerable<ThumbtackRack> Thumbtacks { get; }
    }
}
