/*
 * Carries the MaterialViewModel that is now the active item.
 */
namespace VALNOTEC.Client
{
    public class MaterialResourceMsg : IMessenger
    {
        public MaterialResourceMsg(MaterialViewModel activeItem)
        {
            ActiveItem = activeItem;
        }

        public MaterialViewModel ActiveItem { get; }
    }
}
