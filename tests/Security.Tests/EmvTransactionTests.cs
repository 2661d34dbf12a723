/*
 * Runs EMV transactions through the demo using card content taken from fixture settings. The tests
 * cover an approved online flow, a menu choice for a multi-application card, cancellation, and a
 * no-card start that times out. The constructor re-seats the card and sets terminal data and the
 * Visa AID before each test. Transaction records the output length and starts the transaction
 * through its button. It then waits for the target text in output written after that mark.
 */
using GardaTia;
using Xunit;

namespace Security.Tests
{
    [Collection("Demo")]
    public class EmvTransactionTests
    {
        private const string Card = "4F07A00000000310105A0847617390010100105F2403251231";
        private readonly DemoFixture demo;

        public EmvTransactionTests(DemoFixture demo)
        {
            this.demo = demo;
            // Settings persist in the shared fixture, so each test begins with a seated card and
            // this data before it overrides card.data or card.seated.
            demo.Setting("card.seated", "yes");
            demo.Setting("card.data", Card);
            demo.Click("btnSetTerminalData");
            demo.Click("btnSetVisaAid");
        }

        private string Transaction(string until)
        {
            int mark = demo.Output.Length;
            Assert.Contains("Start EMV Successful", demo.Click("btnStartEMVTransaction"));
            return demo.WaitFor(until, mark);
        }

        [Fact]
        public void StartGoesOnlineIsCompletedAndShowsTheApprovedCardData()
        {
            demo.Setting("card.data", "4F07A00000000310105A0841111111111111115F2403291231");
            string output = Transaction("EMV RESULT: EMV_RESULT_CODE_APPROVED");
            Assert.Contains("Callback:TransactionData", output);
            Assert.Contains("Online request. Auto Complete EMV Transaction.", output);
            Assert.Contains("5A: 4111111111111111", output);
            Assert.Contains("EMV RESULT: EMV_RESULT_CODE_APPROVED", output);
        }

        [Fact]
        public void ACardWithSeveralApplicationsAsksTheMenuFirst()
        {
            demo.Setting("card.data", "4F08A000000003101001500B56495341204352454449544F08A000000003101002500A564953412044454249545A0847617390010100105F2403291231");
            string output = Transaction("EMV RESULT: EMV_RESULT_CODE_APPROVED");
            // InRange starting at 0 needs the menu line to be present, because IndexOf gives -1
            // otherwise, and to appear before the approval.
            int menu = output.IndexOf("LCD Callback:Menu Display Request.  Sending result 1");
            Assert.InRange(menu, 0, output.IndexOf("EMV RESULT: EMV_RESULT_CODE_APPROVED"));
        }

        [Fact]
        public void CancelDuringATransactionIsReportedCancelled()
        {
            demo.Setting("card.seated", "no");
            Transaction("");
            // A fresh mark keeps WaitFor from matching text written before the cancel click.
            int mark = demo.Output.Length;
            Assert.Contains("Cancel Transaction Successful", demo.Click("btnCancelEMVTransaction"));
            Assert.Contains("Callback:TransactionCancelled", demo.WaitFor("Callback:TransactionCancelled", mark));
        }

        [Fact]
        public void AStartWithNoCardEndsInATimeout()
        {
            demo.Setting("card.seated", "no");
            int mark = demo.Output.Length;
            // started begins as FAILED, so the assertion fails unless the lambda run by OnUi
            // assigns the call's result.
            RETURN_CODE started = RETURN_CODE.RETURN_CODE_FAILED;
            demo.OnUi(() => started = ZALNORIA_MiniSmartII.SharedController.emv_startTransaction(1.00, 0, 2, 0, 2, null, false));
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, started);
            Assert.Contains("Callback:EMVTimeout", demo.WaitFor("Callback:EMVTimeout", mark));
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            // Polls at most 100 times at 50 ms, about five seconds, until the comm stops listening
            // for EMV after the timeout.
            for (int i = 0; i < 100 && comm.isListeningForEMV(); i++) System.Threading.Thread.Sleep(50);
            byte[] response = null;
            // insertCommand runs on a worker task, so a blocking call cannot hang the test.
            // Wait(5000) bounds it, and the command is expected to fail.
            System.Threading.Tasks.Task<RETURN_CODE> inserted = System.Threading.Tasks.Task.Run(() => comm.insertCommand(Common.getByteArray("784601"), ref response, true));
            Assert.True(inserted.Wait(5000));
            Assert.Equal(RETURN_CODE.RETURN_CODE_FAILED, inserted.Result);
        }
    }
}
