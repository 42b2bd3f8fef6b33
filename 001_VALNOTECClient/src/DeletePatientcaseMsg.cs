/*
 * Identifies a patient case to delete by both its Guid and its name; both are read-only.
 */
using System;

namespace VALNOTEC.Client
{
    public class DeletePatientcaseMsg : IMessenger
    {
        public DeletePatientcaseMsg(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }

        public string Name { get; }
    }
}
