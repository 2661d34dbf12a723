/*
 * Physical connection kinds for a device, with zero meaning unknown.
 */
namespace GardaTia
{
    public enum DEVICE_INTERFACE_Types
    {
        DEVICE_INTERFACE_UNKNOWN = 0,
        DEVICE_INTERFACE_AUDIO_JACK = 1,
        DEVICE_INTERFACE_USB = 2,
        DEVICE_INTERFACE_BT = 3,
        DEVICE_INTERFACE_SERIAL = 4
    }
}
