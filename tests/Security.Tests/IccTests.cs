/*
 * Exercises the ICC reader through the demo. Power on reports the ATR from card.atr, and status
 * follows the power calls. With no card seated, power on gives the card-not-found error. The
 * reading setting controls whether burst mode and auto poll are both on after a USB reconnect.
 * Tests that change shared settings restore them in finally, so later Demo tests see a seated card
 * and reading 1.
 */
using GardaTia;
using Xunit;

namespace Security.Tests
{
    [Collection("Demo")]
    public class IccTests
    {
        private readonly DemoFixture demo;

        public IccTests(DemoFixture demo) { this.demo = demo; }

        [Fact]
        public void PowerOnGivesTheSettingsAtrAndStatusFollowsThePowerCalls()
        {
            demo.Setting("card.seated", "yes");
            demo.Setting("card.atr", "3B6500002063CB6600");
            // Powering off first gives a known starting state, whatever earlier tests left.
            Assert.Contains("ICC Powered Off successfully", demo.Click("btnPowerOffICC"));
            Assert.Contains("ICC Reader Status : [ICC Power Not Ready] [Card Seated]", demo.Click("btnICCStatus"));
            Assert.Contains("ATR:3B6500002063CB6600\r\nICC Powered On successfully", demo.Click("btnPowerOnICC"));
            Assert.Contains("ICC Reader Status : [ICC Powered] [Card Seated]", demo.Click("btnICCStatus"));
            // Changing the ATR and powering on again checks that the new card.atr value is
            // reported on a repeat power on.
            demo.Setting("card.atr", "3B020102");
            Assert.Contains("ATR:3B020102\r\n", demo.Click("btnPowerOnICC"));
            Assert.Contains("ICC Powered Off successfully", demo.Click("btnPowerOffICC"));
            Assert.Contains("ICC Reader Status : [ICC Power Not Ready] [Card Seated]", demo.Click("btnICCStatus"));
        }

        [Fact]
        public void PowerOnWithNoCardSeatedShowsTheReadersError()
        {
            demo.Setting("card.seated", "no");
            try
            {
                Assert.Contains("ICC Reader Status : [ICC Power Not Ready] [Card Not Seated]", demo.Click("btnICCStatus"));
                Assert.Contains("ICC Powered On failed Error Code: 0xBBE3: " + errorCode.getErrorString(RETURN_CODE.RETURN_CODE_CM100_CARD_NOT_FOUND), demo.Click("btnPowerOnICC"));
                // _ledStatus is set to 2 first, so the check that follows shows
                // device_listenForCardRemoval set it to 0.
                ZALNORIA_Device._ledStatus = 2;
                ZALNORIA_Device.SharedController.device_listenForCardRemoval();
                Assert.Equal(0, ZALNORIA_Device._ledStatus);
            }
            finally
            {
                demo.Setting("card.seated", "yes");
            }
        }

        [Fact]
        public void ReadingCharacteristicsStartingWithTwoKeepTheListenerOnAfterConnect()
        {
            try
            {
                foreach (string reading in new[] { "2", "1" })
                {
                    demo.Setting("reading", reading);
                    // Closing the device lets useUSB connect afresh under the new reading value.
                    // The mark keeps WaitFor to this connect's callback.
                    Profile.closeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
                    int mark = demo.Output.Length;
                    demo.OnUi(() => ZALNORIA_MiniSmartII.useUSB());
                    Assert.Contains("Callback:Connected", demo.WaitFor("Callback:Connected", mark));
                    MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
                    // With reading 2 both burstMode and autoPoll must be on. With 1, at least one
                    // must be off.
                    Assert.Equal(reading == "2", comm.burstMode && comm.autoPoll);
                    Assert.Contains("ICC Reader Status :", demo.Click("btnICCStatus"));
                }
            }
            finally
            {
                demo.Setting("reading", "1");
            }
        }
    }
}
