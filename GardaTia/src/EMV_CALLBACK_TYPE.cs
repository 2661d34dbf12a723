/*
 * Callback categories numbered from one; since no member is zero, default(EMV_CALLBACK_TYPE) has
 * no name.
 */
namespace GardaTia
{
	public enum EMV_CALLBACK_TYPE
	{
		EMV_CALLBACK_TYPE_LCD = 1,
		EMV_CALLBACK_TYPE_PINPAD = 2,
		EMV_CALLBACK_MSR = 3
	}
}
