/*
 * Encryption mode of EMV data, with zero meaning unknown.
 */
namespace GardaTia
{
	public enum EMV_ENCRYPTION_MODE
	{
		EMV_ENCRYPTION_MODE_UNKNOWN = 0,
		EMV_ENCRYPTION_MODE_TDES = 1,
		EMV_ENCRYPTION_MODE_AES = 2
	}
}
