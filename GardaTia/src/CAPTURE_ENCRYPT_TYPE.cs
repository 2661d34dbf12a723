/*
 * Capture encryption choices, where zero means unknown and NONE is a separate explicit value.
 */
namespace GardaTia
{
	public enum CAPTURE_ENCRYPT_TYPE
	{
		CAPTURE_ENCRYPT_TYPE_UNKNOWN = 0,
		CAPTURE_ENCRYPT_TYPE_TDES = 1,
		CAPTURE_ENCRYPT_TYPE_AES = 2,
		CAPTURE_ENCRYPT_TYPE_NONE = 3
	}
}
