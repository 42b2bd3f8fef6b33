/*
 * Carries the new time bar DateTime, fixed at construction.
 */
using System;

namespace VALNOTEC.Client
{
    public class TimebarTimeChangedMsg : IMessenger
    {
        public TimebarTimeChangedMsg(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; }
    }
}
