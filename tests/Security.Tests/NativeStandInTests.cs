/*
 * Calls the decrypt and MAC entry points with fixed inputs and checks each failure result. Both
 * decryptData overloads return null, MacCommand returns an empty string, and Spectrum_CreateMAC
 * returns 0.
 */
using GardaTia;
using Xunit;

namespace Security.Tests
{
    [Collection("Demo")]
    public class NativeStandInTests
    {
        [Fact]
        public void DecryptMacAndSpectrumMacRunToTheirFailurePaths()
        {
            byte[] data = { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };
            byte[] ksn = { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10, 0xE0, 0x00, 0x01 };
            string bdk = "0123456789ABCDEFFEDCBA9876543210";
            Assert.Null(ZALNORIATransactionData.decryptData(false, ksn, bdk, data));
            Assert.Null(ZALNORIATransactionData.decryptData(true, ksn, bdk, bdk, data));

            // Sets the static device type, interface and protocol before the MacCommand and
            // Spectrum_CreateMAC calls on SharedController.
            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
            Assert.Equal("", ZALNORIA_Device.SharedController.MacCommand(false, "7846"));
            // _spectrumUID gets a non-null value before Spectrum_CreateMAC is called.
            ZALNORIA_Device._spectrumUID = new byte[] { 1, 2, 3, 4 };
            byte[] response = null;
            Assert.Equal(0, ZALNORIA_Device.SharedController.Spectrum_CreateMAC(new byte[] { 0x78, 0x46 }, new byte[] { 1 }, ref response));
        }
    }
}
