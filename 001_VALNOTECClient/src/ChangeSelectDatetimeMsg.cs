/*
 * Carries one DateTime as the newly selected time; it is fixed at construction.
 */
using System;

namespace VALNOTEC.Client
{
    public class ChangeSelectDatetimeMsg : IMessenger
    {
        public ChangeSelectDatetimeMsg(DateTime newTime)
        {
            NewTime = newTime;
        }

        public DateTime NewTime { get; }
    }
}
