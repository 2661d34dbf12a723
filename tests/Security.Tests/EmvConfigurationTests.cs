/*
 * Checks the demo's EMV configuration buttons against device state: terminal data read back after
 * it is set, the Visa AID failing before it is set and returning its TLV after, and the CAPK list
 * going from empty to seven Visa entries. Each assertion matches the text a click returns, so
 * spacing and CRLFs must match exactly.
 */
using GardaTia;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Tests in the Demo collection share one DemoFixture and run one at a time, so device changes
    /// made here are seen by later tests.
    /// </summary>
    [Collection("Demo")]
    public class EmvConfigurationTests
    {
        private const string TerminalData = "5f3601029f1a0208409f3501229f330320f8c89f4005f00000a0019f1e085465726d696e616c";
        private readonly DemoFixture demo;

        public EmvConfigurationTests(DemoFixture demo) { this.demo = demo; }

        [Fact]
        public void TerminalDataThatWasSetIsRetrieved()
        {
            Assert.Contains("Set Terminal Successful", demo.Click("btnSetTerminalData"));
            Assert.Contains("Retrieve Terminal Successful- TLV:   \r\n" + TerminalData, demo.Click("btnGetTerminalData"));
        }

        [Fact]
        public void VisaAidIsAnErrorBeforeItIsSetAndItsTlvAfter()
        {
            // Removing all application data first makes the 0xF200 No AID failure certain,
            // whatever earlier tests loaded.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, ZALNORIA_MiniSmartII.SharedController.emv_removeAllApplicationData());
            Assert.Contains("Retrieve AID failed Error Code: 0xF200: No AID", demo.Click("btnGetVisaAid"));
            Assert.Contains("Default AID Successful", demo.Click("btnSetVisaAid"));
            Assert.Contains("Retrieve AID Successful- TLV:   \r\n9f01065649534130305f5701005f2a020840", demo.Click("btnGetVisaAid"));
        }

        [Fact]
        public void CapkListIsEmptyThenListsTheSevenVisaKeys()
        {
            // Removing all CAPKs first makes the list empty before the Visa keys are loaded.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, ZALNORIA_MiniSmartII.SharedController.emv_removeAllCAPK());
            Assert.Equal("List CAPK Successful  \r\n", demo.Click("btnListCAPKs"));
            Assert.Contains("Load Visa CAPK Successful", demo.Click("btnSetVisaCAPKs"));
            Assert.Equal("List CAPK Successful  \r\na00000000350 \r\na00000000351 \r\na00000000353 \r\na00000000396 \r\na00000000357 \r\na00000000358 \r\na00000000354 \r\n",
                demo.Click("btnListCAPKs"));
        }
    }
}
