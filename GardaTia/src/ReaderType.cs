/*
 * Reader model codes running from 0 to 7, with zero meaning unknown.
 */
namespace GardaTia
{
    public enum ReaderType
    {
        UNKNOWN = 0,
        UM_OR_PRO = 1,
        UM = 2,
        UM_PRO = 3,
        UM_II = 4,
        SHUTTLE = 5,
        UNIPAY = 6,
        UNIPAYII = 7
    }
}
