/*
 * Carries which ToolButtonType was chosen from a shared menu.
 */
namespace VALNOTEC.Client
{
    public class PublicMenuSelectMsg : IMessenger
    {
        public PublicMenuSelectMsg(ToolButtonType toolButtonType)
        {
            ToolButtonType = toolButtonType;
        }

        public ToolButtonType ToolButtonType { get; }
    }
}
