/*
 * Contract for a shell exposing a PatientcaseName string that can be read and set.
 */
namespace VALNOTEC.Client
{
    public interface IShell
    {
        string PatientcaseName { get; set; }
    }
}
