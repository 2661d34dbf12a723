/*
 * Callback signature carrying the sender device, state, raw bytes, card data, EMV callback and
 * result code.
 */
namespace GardaTia
{
	public delegate void CallBack(ZALNORIA_DEVICE_Types sender, DeviceState state, byte[] data, ZALNORIATransactionData card, EMV_Callback emvCallback, RETURN_CODE transactionResultCode);
}
