/*
 * Implements IRemoteDeviceMaintenanceModule with only a parameterless constructor and no state.
 */
namespace ObvoDex.HikLibrary.Wpf
{
    public class RemoteDeviceMaintenanceModule : IRemoteDeviceMaintenanceModule
    {
        public RemoteDeviceMaintenanceModule()
        { }
    }
}
