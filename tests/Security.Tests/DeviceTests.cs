/*
 * Drives the demo form, held by the Demo collection's shared fixture, against MiniSmartIIReader:
 * it clicks buttons, switches the USB and COM radio buttons, changes reader settings, and plugs
 * the reader out and back in. The checks look at the form's output text, the traffic log and the
 * SDK's static device state. All the tests share one form and one reader, so the COM test restores
 * the USB connection in its finally block. A mark, which is Output's length taken before an
 * action, is handed to WaitFor together with the text expected from that action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GardaTia;
using StandIn;
using Xunit;

namespace Security.Tests
{
    [Collection("Demo")]
    public class DeviceTests
    {
        private readonly DemoFixture demo;

        public DeviceTests(DemoFixture demo) { this.demo = demo; }

        [Fact]
        public void TheDemoStartsConnectedWithItsButtonsAndTextBoxes()
        {
            // Visible is read through Invoke, so it is read on the form's own thread.
            Assert.True((bool)demo.Form.Invoke((System.Func<bool>)(() => demo.Form.Visible)));
            Assert.Equal(12, demo.Form.Controls.OfType<Button>().Count());
            Assert.Equal(3, demo.Form.Controls.OfType<TextBox>().Count());
            Assert.Contains("Callback:Connected", demo.Output);
        }

        [Fact]
        public void FirmwareVersionShowsTheSettingAndTheTrafficIsLogged()
        {
            demo.Setting("firmware", "FW test 1.2.3");
            Assert.Contains("Firmware Ver: FW test 1.2.3", demo.Click("btnFirmwareVersion"));
            // The setting is changed a second time so that the second reply shows the value is
            // read again on each click.
            demo.Setting("firmware", "FW test 4.5.6");
            Assert.Contains("Firmware Ver: FW test 4.5.6", demo.Click("btnFirmwareVersion"));
            string log = demo.Log;
            // The OUT line may be logged after the click returns, so the log is polled for up to 5
            // s (100 × 50 ms).
            for (int i = 0; i < 100 && !log.Contains("OUT: 02"); i++) { System.Threading.Thread.Sleep(50); log = demo.Log; }
            Assert.Contains("IN: 0203007846013fbf03", log);
            // The reply frame is matched from its start through the ASCII bytes of the firmware
            // text.
            Assert.Contains("OUT: 020e0006" + Common.getHexStringFromBytes(System.Text.Encoding.ASCII.GetBytes("FW test 4.5.6")), log);
        }

        [Fact]
        public void TheComRadioConnectsOnlyOnTheReadersPort()
        {
            try
            {
                int mark = demo.Output.Length;
                demo.OnUi(() => { demo.Control<TextBox>("tbCOMPort").Text = "7"; demo.Control<RadioButton>("rbCOMM").Checked = true; });
                // Port 7 is not the reader's port (the SDK finds the reader on COM3, as
                // TheSdkListsTheModulesAndFindsTheReadersSerialPort shows), so no connection may
                // come within 1.5 s.
                Assert.DoesNotContain("Callback:Connected", demo.WaitFor("Callback:Connected", mark, 1500));
                // A port box left empty or with letters: the form says so and stays up, on check and on uncheck.
                demo.OnUi(() => { demo.Control<TextBox>("tbCOMPort").Text = ""; demo.Control<RadioButton>("rbUSB").Checked = true; });
                Assert.Contains("COM port must be a number", demo.OnUi(() => { demo.Control<TextBox>("tbCOMPort").Text = "abc"; demo.Control<RadioButton>("rbCOMM").Checked = true; }));
                demo.OnUi(() => { demo.Control<RadioButton>("rbUSB").Checked = true; demo.Control<TextBox>("tbCOMPort").Text = "3"; });
                // The device type is cleared before switching to COM port 3, so the Connected
                // callback and the serial connection type checked next come from that switch.
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                mark = demo.Output.Length;
                demo.OnUi(() => demo.Control<RadioButton>("rbCOMM").Checked = true);
                Assert.Contains("Callback:Connected", demo.WaitFor("Callback:Connected", mark));
                Assert.Equal(DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, ZALNORIA_Device.getConnectionType());
                System.Threading.Thread.Sleep(1000);
                demo.Setting("firmware", "FW serial");
                Assert.Contains("Firmware Ver: FW serial", demo.Click("btnFirmwareVersion"));
                demo.OnUi(() => demo.Control<RadioButton>("rbUSB").Checked = true);
                Assert.Equal(DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, ZALNORIA_Device.getConnectionType());
                // Confirming firmware over the serial comm after the switch back to USB must leave
                // the connection type at USB.
                Profile.confirmFirmware(Profile.getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL));
                Assert.Equal(DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, ZALNORIA_Device.getConnectionType());
            }
            finally
            {
                // Restores the USB connection that the other tests expect, even when an assertion
                // above has failed.
                Profile.closeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL);
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                demo.OnUi(() => demo.Control<RadioButton>("rbUSB").Checked = true);
            }
        }

        [Fact]
        public void TheSdkListsTheModulesAndFindsTheReadersSerialPort()
        {
            string versions = string.Concat(ZALNORIA_Device.getDLLVersions());
            Assert.Contains("MiniSmartII_device_UWP, Version", versions);
            Assert.Contains("MiniSmartII_parse_UWP, Version", versions);
            List<ZALNORIA_Device.DEVICE_INFO> ports = new List<ZALNORIA_Device.DEVICE_INFO>();
            Assert.True(ZALNORIA_Device.detectSerialDevice(38400, ports));
            // Single also fails if more than one port is found.
            Assert.Equal("COM3", ports.Single().portName);
        }

        [Fact]
        public void UsbMonitoringReportsTheReaderDetachedAndAttached()
        {
            ZALNORIA_Device.startUSBMonitoring();
            int mark = demo.Output.Length;
            MiniSmartIIReader.Detach();
            Assert.Contains("Callback:Disconnected", demo.WaitFor("Callback:Disconnected", mark));
            // Plugged in again after a while, as a person would: the SDK's old listener takes up to ~2 s to stop.
            for (int i = 0; i < 100 && ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE; i++) System.Threading.Thread.Sleep(50);
            System.Threading.Thread.Sleep(2500);
            mark = demo.Output.Length;
            MiniSmartIIReader.Attach();
            Assert.Contains("Callback:Connected", demo.WaitFor("Callback:Connected", mark));
            // A firmware reply shows that the reattached reader answers again.
            Assert.Contains("Firmware Ver:", demo.Click("btnFirmwareVersion"));
        }
    }
}
