/*
 * Encoding formats for captured card data, with zero reserved for an unknown format.
 */
namespace GardaTia
{
	public enum CAPTURE_ENCODE_TYPE
	{
		CAPTURE_ENCODE_TYPE_UNKNOWN = 0,
		CAPTURE_ENCODE_TYPE_ISOABA = 1,
		CAPTURE_ENCODE_TYPE_AAMVA = 2,
		CAPTURE_ENCODE_TYPE_Other = 3,
		CAPTURE_ENCODE_TYPE_Raw = 4,
		CAPTURE_ENCODE_TYPE_JisI_II = 5
	}
}
