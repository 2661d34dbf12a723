/*
 * Device communication protocols, with zero meaning unknown.
 */
namespace GardaTia
{
    public enum DEVICE_PROTOCOL_Types
    {
        DEVICE_PROTOCOL_UNKNOWN = 0,
        DEVICE_PROTOCOL_NGA = 1,
        DEVICE_PROTOCOL_IDG = 2,
        DEVICE_PROTOCOL_KB = 3,
        DEVICE_PROTOCOL_UNIPAY2 = 4
    }
}
