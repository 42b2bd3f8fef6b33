/*
 * Carries the PatientcaseDto that has just changed, fixed at construction.
 */
using VALNOTEC.Core.Models;

namespace VALNOTEC.Client
{
    public class PatientcaseChangedMsg : IMessenger
    {
        public PatientcaseChangedMsg(PatientcaseDto patientcase)
        {
            Patientcase = patientcase;
        }

        public PatientcaseDto Patientcase { get; }
    }
}
