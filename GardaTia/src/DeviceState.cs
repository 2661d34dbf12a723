/*
 * States a device reports through CallBack. TransactionData has the value zero, so an unset or
 * default DeviceState reads as TransactionData rather than as a neutral value.
 */
namespace GardaTia
{
	public enum DeviceState
	{
		TransactionData = 0,
		Connected = 1,
		ConnectionFailed = 2,
		DataReceived = 3,
		DataSent = 4,
		Disconnected = 5,
		SwipeCanceled = 6,
		ToConnect = 7,
		ToSwipe = 8,
		ToTap = 9,
		CommandTimeout = 10,
		SwipeTimeout = 11,
		DeviceTimeout = 12,
		EMVCallback = 13,
		TransactionCancelled = 14,
		TransactionFailed = 15,
		MSRDecodeError = 16,
		DefaultDeviceTypeChange = 17,
		Notification = 18,
		PINpadKeypress = 19,
		PINCancelled = 20,
		PINTimeout = 21,
		FirmwareUpdate = 22,
		ConfigurationGroup = 23
	}
}
