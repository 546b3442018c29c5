/*
 * A single mutable device version value, 15, named hasSwitchNetwork.
 */
namespace CALVATO.mode
{
    public static class DeviceVersion
    {
        public static int hasSwitchNetwork = 15;
    }
}
