/*
 * PIN entry modes, where zero means cancel rather than unknown.
 */
namespace GardaTia
{
    public enum EMV_PIN_MODE
    {
        EMV_PIN_MODE_CANCEL = 0,
        EMV_PIN_MODE_ONLINE_DUKPT = 1,
        EMV_PIN_MODE_ONLINE_MKSK = 2,
        EMV_PIN_MODE_OFFLINE = 3
    }
}
