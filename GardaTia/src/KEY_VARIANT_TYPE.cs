/*
 * Key variant selector for data or PIN keys, with zero meaning unknown.
 */
namespace GardaTia
{
	public enum KEY_VARIANT_TYPE
	{
		KEY_VARIANT_TYPE_UNKNOWN = 0,
		KEY_VARIANT_TYPE_DATA = 1,
		KEY_VARIANT_TYPE_PIN = 2
	}
}
