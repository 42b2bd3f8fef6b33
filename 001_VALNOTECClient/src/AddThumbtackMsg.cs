/*
 * Carries the id, notes and time for a thumbtack being added; all three properties stay settable
 * after construction.
 */
using System;

namespace VALNOTEC.Client
{
    public class AddThumbtackMsg : IMessenger
    {
        public AddThumbtackMsg(Guid id, string notes, DateTime dateTime)
        {
            Id = id;
            Notes = notes;
            Time = dateTime;
        }

        public Guid Id { get; set; }
        public string Notes { get; set; }

        public DateTime Time { get; set; }
    }
}
