/*
 * Contract exposing an on/off Enabled switch that can be read and set.
 */
namespace VALNOTEC.Client
{
    public interface IHaveEnabled
    {
        bool Enabled { get; set; }
    }
}
