namespace VALNOTEC.Client.Views;

/// <summary>
/// Empty type with no members.
/// </summary>
public class FFMEMediaEvents
{
}
