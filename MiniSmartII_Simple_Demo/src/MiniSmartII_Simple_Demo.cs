/*
 * Drives a card reader through the ZALNORIA_MiniSmartII library from a Windows Forms window. The
 * constructor registers MessageCallBack and selects USB. Each button handler then calls one
 * SharedController method synchronously and writes the result or a hex error code to tbOutput.
 * Events the library reports are routed by device state in MessageCallBack: status text goes to
 * tbOutput through SetOutputText, and raw traffic goes to logOutput through SetOutputTextLog, both
 * of which move the write onto the UI thread. Transaction data is formatted into one text block by
 * displayCardData. GO_ONLINE results and LCD menu requests are answered on the spot with fixed
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GardaTia;

namespace MiniSmartII_Simple_Demo
{
    public partial class MiniSmartII_Simple_Demo : Form
    {
        /// <summary>
        /// Sets up the form, the callback and the transport in that order. USB is selected here to
        /// match rbUSB, which is checked when the form starts.
        /// </summary>
        public MiniSmartII_Simple_Demo()
        {
            // Has to run before anything else because SetOutputText reads tbOutput, and that field
            // stays null until the controls are created.
            InitializeComponent();

            // Set Callback
            ZALNORIA_MiniSmartII.setCallback(MessageCallBack);

            // Set Device 
            ZALNORIA_MiniSmartII.useUSB();
        }

        //Callback Method to display MiniSmart II Messages/Results
        private void MessageCallBack(ZALNORIA_DEVICE_Types type, DeviceState state, Byte[] data, ZALNORIATransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode)
        {
                // Each DeviceState listed here writes one line, and states not listed write
                // nothing. Every branch writes through SetOutputText or SetOutputTextLog rather
                // than to the text boxes directly. Those helpers check InvokeRequired, so this
                // callback can be entered from a thread other than the UI thread.
                switch (state)
                {
                    case DeviceState.ToConnect:
                        SetOutputText("Callback:ToConnect\n");
                        break;
                    case DeviceState.DefaultDeviceTypeChange:
                        SetOutputText("Callback:DefaultDeviceTypeChange\n");
                        break;
                    case DeviceState.Connected:
                        SetOutputText("Callback:Connected\n");
                        break;
                    case DeviceState.Disconnected:
                        SetOutputText("Callback:Disconnected\n");
                        break;
                    case DeviceState.ConnectionFailed:
                        SetOutputText("Callback:ConnectionFailed\n");
                        break;
                    case DeviceState.TransactionData:
                        // A TransactionData event whose result is GO_ONLINE is not displayed. It
                        // is answered at once through emv_completeTransaction, and only other
                        // results reach displayCardData.
                        SetOutputText("Callback:TransactionData\n");  
                        if (cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE)
                        {
                            SetOutputText("Online request. Auto Complete EMV Transaction.\n");
                            
                            // These are the ASCII characters '0' and '0', which are the bytes 0x30
                            // 0x30, not two zero bytes.
                            byte[] authCode = {(byte)'0', (byte)'0'};
                            // Ten bytes in all: eight fixed bytes followed by the same two ASCII
                            // '0' characters used in authCode.
                            byte[] issuerAuthData = {0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, (byte)'0', (byte)'0'};
                            
                            // The return code of this call is not checked, so a failed completion
                            // adds nothing to tbOutput beyond the "Online request" line above.
                            ZALNORIA_MiniSmartII.SharedController.emv_completeTransaction(false, authCode, issuerAuthData, null, null);
                        }
                        else
                        {
                            displayCardData(cardData);
                        }
                        break;
                    case DeviceState.DataSent:
                        // Raw traffic goes to logOutput, not tbOutput. Each line is prefixed by
                        // GetTimestamp, e.g. "14:05:09.123 IN: " followed by the hex text.
                        // DataSent lines carry the label " IN: " and DataReceived lines carry "
                        // OUT: ".
                        SetOutputTextLog(GetTimestamp() + " IN: " + Common.getHexStringFromBytes(data));
                        break;
                    case DeviceState.DataReceived:
                        SetOutputTextLog(GetTimestamp() + " OUT: " + Common.getHexStringFromBytes(data));
                        break;
                    case DeviceState.CommandTimeout:
                        SetOutputText("Callback:CommandTimeout\n");
                        break;
                    case DeviceState.ToSwipe:
                        SetOutputText("Callback:ToSwipe\n");
                        break;
                    case DeviceState.MSRDecodeError:
                        SetOutputText("Callback:MSRDecodeError\n");
                        break;
                    case DeviceState.ToTap:
                        SetOutputText("Callback:ToTap\n");
                        break;
                    case DeviceState.SwipeTimeout:
                        SetOutputText("Callback:SwipeTimeout\n");
                        break;
                    case DeviceState.TransactionCancelled:
                        SetOutputText("Callback:TransactionCancelled\n");
                        break;
                    case DeviceState.DeviceTimeout:
                        // DeviceTimeout is reported with the text "Callback:EMVTimeout", so
                        // searching the output for "DeviceTimeout" will not find it.
                        SetOutputText("Callback:EMVTimeout\n");
                        break;
                    case DeviceState.TransactionFailed:
                        SetOutputText("Callback:TransactionFailed\n");
                        break;
                    case DeviceState.EMVCallback:
                        SetOutputText("Callback:EMVCallback\n");
                        // Only LCD callbacks get further handling. Any other callbackType leaves
                        // just the "Callback:EMVCallback" line.
                        if (emvCallback.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD)
                        {
                            // Clear-screen and message modes are only logged. Every other display
                            // mode falls to the else branch and is treated as a menu request that
                            // must be answered.
                            if (emvCallback.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_CLEAR_SCREEN)
                            {
                                SetOutputText("LCD Callback:Clear LCD Screen\n");
                            }
                            else if (emvCallback.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_MESSAGE)
                            {
                                SetOutputText("LCD Callback:Display Message\n");
                            }
                            else
                            {
                                SetOutputText("LCD Callback:Menu Display Request.  Sending result 1\n");
                                // Echoes the incoming display mode back with a fixed selection of
                                // 1, so no menu choice is ever taken from the user.
                                ZALNORIA_MiniSmartII.SharedController.emv_callbackResponseLCD(emvCallback.lcd_displayMode, 1);
                            }
                        }
                        break;
            }
        }

        //Display MSR Card Data Results
        private void displayCardData(ZALNORIATransactionData cardData)
        {
            // Lines are collected here and shown with one SetOutputText call at the end, so a card
            // record appears as a single block in tbOutput.
            string outputText = "";

            // A PIN event prints only the KSN and PIN block and skips every track, EMV and
            // encryption field below. outputText stays empty in that case.
            if (cardData.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA)
            {
                SetOutputText("PIN Data received:\r\nKSN: " + cardData.pin_KSN + "\r\nPINBLOCK: " + cardData.pin_pinblock + "\r\n");
            } else {
                if (cardData.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA)
                {
                    // The raw MSR bytes are shown as two uppercase hex digits per byte, e.g.
                    // {0x0A, 0xFF} becomes "0AFF". This line is appended on its own, ahead of the
                    // block built below.
                    SetOutputText("Data received: (Length [" + cardData.msr_rawData.Length + "])\n" + String.Concat(cardData.msr_rawData.Select(b => b.ToString("X2"))) + "\r\n");
                }
            
                // From here on, the same field checks run for every non-PIN event, whatever Event
                // holds. Each field adds a line only when it is present.
                if (cardData.device_RSN != null && cardData.device_RSN.Length > 0)
                {
                    outputText += "Serial Number: " + cardData.device_RSN + "\r\n";
                }

                // Clear tracks are gated on their length fields. The encrypted and hash arrays are
                // gated only on being non-null, so an empty but non-null array still prints its
                // label.
                if (cardData.msr_track1Length > 0)
                {
                    outputText += "Track 1: " + cardData.msr_track1 + "\r\n";
                }
                if (cardData.msr_encTrack1 != null)
                {
                    outputText += "Track 1 Encrypted: " + Common.getHexStringFromBytes(cardData.msr_encTrack1) + "\r\n";
                }
                if (cardData.msr_hashTrack1 != null)
                {
                    outputText += "Track 1 Hash: " + Common.getHexStringFromBytes(cardData.msr_hashTrack1) + "\r\n";
                }

                if (cardData.msr_track2Length > 0)
                {
                    outputText += "Track 2: " + cardData.msr_track2 + "\r\n";
                }
                if (cardData.msr_encTrack2 != null)
                {
                    outputText += "Track 2 Encrypted: " + Common.getHexStringFromBytes(cardData.msr_encTrack2) + "\r\n";
                }
                if (cardData.msr_hashTrack2 != null)
                {
                    outputText += "Track 2 Hash: " + Common.getHexStringFromBytes(cardData.msr_hashTrack2) + "\r\n";
                }

                if (cardData.msr_track3Length > 0)
                {
                    outputText += "Track 3: " + cardData.msr_track3 + "\r\n";
                }
                if (cardData.msr_encTrack3 != null)
                {
                    outputText += "Track 3 Encrypted: " + Common.getHexStringFromBytes(cardData.msr_encTrack3) + "\r\n";
                }
                if (cardData.msr_hashTrack3 != null)
                {
                    outputText += "Track 3 Hash: " + Common.getHexStringFromBytes(cardData.msr_hashTrack3) + "\r\n";
                }

                // The KSN is printed only when non-null. An empty array still produces a "KSN: "
                // line.
                if (cardData.msr_KSN != null)
                {
                    outputText += "KSN: " + Common.getHexStringFromBytes(cardData.msr_KSN) + "\r\n";
                }

                // Every EMV byte block needs to be both non-null and non-empty. The clearing
                // record is printed as hex and then as "Tag: Value" pairs from the same
                // processTLVUnencrypted call that tlvToValues wraps.
                if (cardData.emv_clearingRecord != null && cardData.emv_clearingRecord.Length != 0)
                {
                    outputText += "\r\nCTLS Clearing Record: \r\n";
                    outputText += Common.getHexStringFromBytes(cardData.emv_clearingRecord) + "\r\n";
                    foreach (KeyValuePair<string, string> entry in Common.processTLVUnencrypted(cardData.emv_clearingRecord))
                    {
                        outputText += entry.Key + ": " + entry.Value + "\r\n";
                    }
                    outputText += "\r\n\r\n";
                }

                // The unencrypted, encrypted and masked tag sets each get the same framed section:
                // a separator, a title, the raw hex, a blank line, the parsed pairs, and a closing
                // separator.
                if (cardData.emv_unencryptedTags != null && cardData.emv_unencryptedTags.Length != 0)
                {
                    outputText += "\r\n======================== \r\n";
                    outputText += "\r\nUnencrypted Tags: \r\n";
                    outputText += Common.getHexStringFromBytes(cardData.emv_unencryptedTags) + "\r\n\r\n";
                    outputText += tlvToValues(cardData.emv_unencryptedTags);
                    outputText += "\r\n======================== \r\n";
                }

                if (cardData.emv_encryptedTags != null && cardData.emv_encryptedTags.Length != 0)
                {
                    outputText += "\r\n======================== \r\n";
                    outputText += "\r\nEncrypted Tags: \r\n";
                    outputText += Common.getHexStringFromBytes(cardData.emv_encryptedTags) + "\r\n\r\n";
                    // The encrypted tags go through the same processTLVUnencrypted path as the
                    // other two sets. The pairs shown are whatever that parser returns for these
                    // bytes.
                    outputText += tlvToValues(cardData.emv_encryptedTags);
                    outputText += "\r\n======================== \r\n";
                }
                if (cardData.emv_maskedTags != null && cardData.emv_maskedTags.Length != 0)
                {
                    outputText += "\r\n======================== \r\n";
                    outputText += "\r\nMasked Tags: \r\n";
                    outputText += Common.getHexStringFromBytes(cardData.emv_maskedTags) + "\r\n\r\n";
                    outputText += tlvToValues(cardData.emv_maskedTags);
                    outputText += "\r\n======================== \r\n";
                }
                // These two flags each add a fixed line when true and nothing when false.
                if (cardData.emv_hasAdvise)
                {
                    outputText += "CARD RESPONSE HAS ADVISE\r\n";
                }
                if (cardData.emv_hasReversal)
                {
                    outputText += "CARD RESPONSE HAS REFERSAL\r\n";
                }
                // iccPresent and isCTLS are read as three-way values. 1 prints TRUE, 2 prints
                // FALSE, and any other value, such as 0, prints no line at all.
                if (cardData.iccPresent == 1)
                {
                    outputText += "ICC Present: TRUE\r\n";
                }
                if (cardData.iccPresent == 2)
                {
                    outputText += "ICC Present: FALSE\r\n";
                }
                if (cardData.isCTLS == 1)
                {
                    outputText += "CTLS Capture: TRUE\r\n";
                }
                if (cardData.isCTLS == 2)
                {
                    outputText += "CTLS Capture: FALSE\r\n";
                }
                if (cardData.msr_extendedField != null && cardData.msr_extendedField.Length != 0)
                {
                    outputText += "Extended Field Bytes: " + Common.getHexStringFromBytes(cardData.msr_extendedField) + "\r\n";
                }
                // The three encryption types are tested one by one. A value outside TDES, AES and
                // NONE prints no "Encryption Type" line.
                if (cardData.msr_captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES)
                {
                    outputText += "Encryption Type: TDES\r\n";
                }
                if (cardData.msr_captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES)
                {
                    outputText += "Encryption Type: AES\r\n";
                }
                if (cardData.msr_captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE)
                {
                    outputText += "Encryption Type: NONE\r\n";
                }
                // The key variant is reported only for encrypted captures. Data and PIN variants
                // are named, and any other variant adds nothing.
                if (cardData.msr_captureEncryptType != CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE)
                {
                    if (cardData.msr_keyVariantType == KEY_VARIANT_TYPE.KEY_VARIANT_TYPE_DATA)
                    {
                        outputText += "Key Type: Data Variant\r\n";
                    }
                    else if (cardData.msr_keyVariantType == KEY_VARIANT_TYPE.KEY_VARIANT_TYPE_PIN)
                    {
                        outputText += "Key Type: PIN Variant\r\n";
                    }
                }
                
                // Only EMV data events get the extra capture-type and result lines below.
                if (cardData.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA)
                {
                    // For an encrypted capture that is not contactless, the type is printed a
                    // second time. isCTLS values 0 and 2 both pass the check, and the ternary
                    // labels anything that is not TDES as "AES".
                    if (cardData.isCTLS != 1 && cardData.msr_captureEncryptType != CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE)
                    {
                        outputText += "Capture Encrypt Type: " + (cardData.msr_captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES ? "TDES" : "AES") + "\r\n";
                    }
                    // Each listed result code adds one "EMV RESULT" line. A code not listed here
                    // adds no result line.
                    switch (cardData.emv_resultCode)
                    {
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_APPROVED\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED_OFFLINE:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_APPROVED_OFFLINE\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_DECLINED_OFFLINE\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_DECLINED\r\n";
                            break;
                        
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_GO_ONLINE\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CALL_YOUR_BANK:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_CALL_YOUR_BANK\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_NOT_ACCEPTED:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_NOT_ACCEPTED\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_FALLBACK_TO_MSR:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_FALLBACK_TO_MSR\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_TIMEOUT:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_TIMEOUT\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_AUTHENTICATE_TRANSACTION:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_AUTHENTICATE_TRANSACTION\r\n";
                            break;
                       
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_SWIPE_NON_ICC:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_SWIPE_NON_ICC\r\n";
                            break;
                        
                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TWO_CARDS:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_CTLS_TWO_CARDS\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TERMINATE:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_CTLS_TERMINATE\r\n";
                            break;

                        case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TERMINATE_TRY_ANOTHER:
                            outputText += "EMV RESULT: EMV_RESULT_CODE_CTLS_TERMINATE_TRY_ANOTHER\r\n";
                            break;
                    }                    
                }
            }            

            // Every path through the method ends here. An event that added nothing, such as a PIN
            // event, still results in one blank line in tbOutput, because SetOutputText appends a
            // line break.
            SetOutputText(outputText);
        }

        //Convert TLV data into "Tag: Value" lines
        private string tlvToValues(Byte[] tlv)
        {
            // Builds the pairs by string concatenation, one "Key: Value" line per pair, each
            // ending in CRLF. If the parser yields no pairs, the result is an empty string.
            string outputText = "";
            foreach (KeyValuePair<string, string> entry in Common.processTLVUnencrypted(tlv))
            {
                outputText += entry.Key + ": " + entry.Value + "\r\n";
            }
            return outputText;
        }

        //Set Text in Output Box
        private delegate void SetTextCallback(string text);
        /// <summary>
        /// Called from a worker thread, it wraps itself in SetTextCallback and calls Invoke. Invoke
        /// blocks until the same method has run on the UI thread, where InvokeRequired is false and
        /// the else branch appends. Each call adds CRLF, so "Callback:Connected\n" is followed by
        /// "\n\r\n".
        /// </summary>
        private void SetOutputText(string text)
        {
            if (tbOutput.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetOutputText);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                // Any exception from AppendText is swallowed, so that text is dropped without a
                // message.
                try
                {
                    tbOutput.AppendText(text + "\r\n");
                }
                catch (Exception)
                {

                }
            }
        }

         //Set Data Text in Data Output Box
        private void SetOutputTextLog(string text)
        {
            // Uses the same marshal-then-append pattern as SetOutputText, but targets logOutput.
            // Only the DataSent and DataReceived states write here.
            if (logOutput.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetOutputTextLog);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                try
                {
                    logOutput.AppendText(text + "\r\n");
                }
                catch (Exception) { }
            }
        }

        public static string GetTimestamp()
        {
            // Gives local time on a 24-hour clock with milliseconds, e.g. 2:05:09.123 in the
            // afternoon becomes "14:05:09.123". The date is not included.
            return DateTime.Now.ToString("HH:mm:ss.fff");
        }
        
        //Select USB Connection  
        private void rbUSB_CheckedChanged(object sender, EventArgs e)
        {
            // Switching radio buttons raises CheckedChanged on both the button that lost the check
            // and the one that gained it. Returning when unchecked means only the newly selected
            // transport calls into the library.
            if (!rbUSB.Checked)
            {
                return;
            }
            // Set Device 
            ZALNORIA_MiniSmartII.useUSB();
        }

         //Select Serial Port
        private void rbCOMM_CheckedChanged(object sender, EventArgs e)
        {
            // The port number comes from tbCOMPort only at the moment rbCOMM becomes checked.
            // Editing the box afterwards has no effect until rbCOMM is checked again.
            int port;
            if (!rbCOMM.Checked)
            {
                return;
            }
            // For example, "3" leads to useSerialPort(3, false). "COM3" fails TryParse, so an
            // error line is shown and this handler selects no device. This handler runs on the UI
            // thread, so it can write to tbOutput directly.
            if (!int.TryParse(tbCOMPort.Text, out port))
            {
                tbOutput.AppendText("COM port must be a number: " + tbCOMPort.Text + "\r\n");
                return;
            }
            // Set Device 
            ZALNORIA_MiniSmartII.useSerialPort(port, false);
        }

        //Power ON the ICC Reader
        private void btnPowerOnICC_Click(object sender, EventArgs e)
        {
            // Starts as null and is filled by icc_powerOnICC through ref. It is printed only when
            // the call returns success.
            byte[] atr = null;

            // Power On ICC
            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.icc_powerOnICC(ref atr);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Writes the ATR as two uppercase hex digits per byte, followed by a separate
                // confirmation line.
                tbOutput.AppendText("ATR:" + String.Concat(atr.Select(b => b.ToString("X2"))) + "\r\n");
                tbOutput.AppendText("ICC Powered On successfully\r\n");
            }
            else
            {
                // The code is cast to ushort and formatted with {0:X}, giving uppercase hex
                // without leading zeros. A code of 255, for example, prints "0xFF", followed by
                // the text from errorCode.getErrorString. Every handler below reports errors in
                // this same format.
                tbOutput.AppendText("ICC Powered On failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        //Power Off the ICC Reader
        private void btnPowerOffICC_Click(object sender, EventArgs e)
        {
            //Power Off ICC
            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.icc_powerOffICC();

            // Power-off returns only a code, with no data to print. The result is either a success
            // line or the standard hex error line.
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("ICC Powered Off successfully\r\n");
            }
            else
            {
                tbOutput.AppendText("ICC Powered Off failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        //Get the FW Version
        private void btnFirmwareVersion_Click(object sender, EventArgs e)
        {
            // Filled through ref by device_getFirmwareVersion. It is printed only on success, so a
            // failure never shows the empty starting value.
            string firmwareString = "";
            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.device_getFirmwareVersion(ref firmwareString);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Firmware Ver: " + firmwareString + "\r\n");
            }
            else
            {
                tbOutput.AppendText("Get Firmware Fail Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        //Get the Reader Status
        private void btnICCStatus_Click(object sender, EventArgs e)
        {
            // Filled through ref. Only the two lowest bits are read below, and the other bits are
            // ignored.
            byte readerStatus = 0;

            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.icc_getICCReaderStatus(ref readerStatus);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // bit 0
                byte icc_powerBit = (byte)(readerStatus & 0x01);
                // bit 1
                byte icc_cardSeatedBit = (byte)(((readerStatus & 0x02) >> 1));

                // Each bit picks one label. For example, status 0x03 prints "[ICC Powered] [Card
                // Seated]", and 0x02 prints "[ICC Power Not Ready] [Card Seated]".
                tbOutput.AppendText("ICC Reader Status : " + ((icc_powerBit == 1) ? "[ICC Powered] " : "[ICC Power Not Ready] ") + ((icc_cardSeatedBit == 1) ? "[Card Seated]" : "[Card Not Seated]") + "\r\n");
            }
            else
            {
                tbOutput.AppendText("Get ICC Reader Status Failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }
        
         //Start EMV Transaction - This example does not add tip or cashback
        private void btnStartEMVTransaction_Click(object sender, EventArgs e)
        {
            // Every transaction parameter is fixed: amount 1.00, other amount 0, exponent 2,
            // transaction type 0x00, a 30-second timeout and forceOnline false. No user input
            // changes them.
            double amount_authorized = 1.00;
            double amount_other = 0;
            int transactionType = 0x00;
            int exponent = 2;
            int timeoutSeconds = 30;
            bool forceOnline = false;            

            // rt reports only whether the start call succeeded. Card data and results are shown
            // later, when MessageCallBack receives TransactionData or EMVCallback states.
            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.emv_startTransaction(amount_authorized, amount_other, exponent, transactionType, timeoutSeconds, null, forceOnline);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Start EMV Successful\r\n");
            }
            else
            {
                tbOutput.AppendText("Start EMV failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        //Cancel the EMV Transaction
        private void btnCancelEMVTransaction_Click(object sender, EventArgs e)
        {
            // Cancel EMV Transaction
            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.emv_cancelTransaction();

            // Only the return code of the cancel call is reported here. Any TransactionCancelled
            // state shows up separately through MessageCallBack.
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Cancel Transaction Successful\r\n");
            }
            else
            {
                tbOutput.AppendText("Cancel Transaction failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }
       
        
        //Set Terminal Data
        private void btnSetTerminalData_Click(object sender, EventArgs e)
        {
            // The whole terminal configuration is a fixed hex literal turned into bytes and sent
            // in a single call. btnGetTerminalData_Click reads the stored bytes back as hex.
            byte[] terminalData = Common.getByteArray("5f3601029f1a0208409f3501229f330320f8c89f4005f00000a0019f1e085465726d696e616c9f150212349f160f3030303030303030303030303030309f1c0838373635343332319f4e2231303732312057616c6b65722053742e20437970726573732c204341202c5553412edf260101df1008656e667265737a68df110101df270100dfee150101dfee160100dfee170107dfee180180dfee1e08f0dc3cf0c29e9400dfee1f0180dfee1b083030303135313030dfee20013cdfee21010adfee2203323c3c");
            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.emv_setTerminalData(terminalData);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Set Terminal Successful:  \r\n");
            }
            else
            {
                tbOutput.AppendText("Save Terminal failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        //Get Terminal Data
        private void btnGetTerminalData_Click(object sender, EventArgs e)
        {
            byte[] terminalData = null;
            // terminalData is filled through ref and printed only on success.
            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.emv_retrieveTerminalData(ref terminalData);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // The bytes returned by the library are printed as hex on a line of their own,
                // under the success heading.
                tbOutput.AppendText("Retrieve Terminal Successful- TLV:   \r\n" + Common.getHexStringFromBytes(terminalData) + "\r\n");
            }
            else
            {
                tbOutput.AppendText("Retrieve Terminal failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        //Set Visa AID data
        private void btnSetVisaAid_Click(object sender, EventArgs e)
        {
            RETURN_CODE rt;
            // The same aid literal appears in btnGetVisaAid_Click. If the two ever differ, the
            // read-back queries a different entry from the one written here.
            byte[] aid = Common.getByteArray("a0000000031010");
            // Fixed hex literal sent as the application data for the aid above. Nothing in this
            // handler checks or parses it.
            byte[] aidData = Common.getByteArray("9f01065649534130305f5701005f2a0208409f090200965f3601029f1b0400003a98df25039f3704df28039f0802dfee150101df13050000000000df14050000000000df15050000000000df180100df170400002710df190100");
            // Default AID
            rt = ZALNORIA_MiniSmartII.SharedController.emv_setApplicationData(aid, aidData);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Default AID Successful\r\n");
            }
            else
            {
                tbOutput.AppendText("Default AID failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        //Get Visa AID
        private void btnGetVisaAid_Click(object sender, EventArgs e)
        {
            byte[] aidData = null;
            // Has to stay byte-for-byte equal to the aid used in btnSetVisaAid_Click for the
            // retrieve call to return that entry.
            byte[] aid = Common.getByteArray("a0000000031010");
            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.emv_retrieveApplicationData(aid, ref aidData);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("Retrieve AID Successful- TLV:   \r\n" + Common.getHexStringFromBytes(aidData) + "  \r\n");
            }
            else
            {
                tbOutput.AppendText("Retrieve AID failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

       

        //Set Visa CAPK's
        private void btnSetVisaCAPKs_Click(object sender, EventArgs e)
        {
            // The keys are loaded one after another with separate calls; rt keeps the first
            // failure, and each later key is still loaded.
            byte[] caData = Common.getByteArray("a000000003500101b769775668cacb5d22a647d1d993141edab7237b000100018000d11197590057b84196c2f4d11a8f3c05408f422a35d702f90106ea5b019bb28ae607aa9cdebcd0d81a38d48c7ebb0062d287369ec0c42124246ac30d80cd602ab7238d51084ded4698162c59d25eac1e66255b4db2352526ef0982c3b8ad3d1cce85b01db5788e75e09f44be7361366def9d1e1317b05e5d0ff5290f88a0db47");
            // next holds each later call's code, and rt holds the code that will be reported.
            RETURN_CODE rt, next;
            rt = ZALNORIA_MiniSmartII.SharedController.emv_setCAPK(caData);

            // For example, if the first key loads, the second fails with code A and the third
            // fails with code B, then rt becomes A after the second call and stays A.
            caData = Common.getByteArray("a000000003510101b9d248075a3f23b522fe45573e04374dc4995d71000000039000db5fa29d1fda8c1634b04dccff148abee63c772035c79851d3512107586e02a917f7c7e885e7c4a7d529710a145334ce67dc412cb1597b77aa2543b98d19cf2cb80c522bdbea0f1b113fa2c86216c8c610a2d58f29cf3355ceb1bd3ef410d1edd1f7ae0f16897979de28c6ef293e0a19282bd1d793f1331523fc71a228800468c01a3653d14c6b4851a5c029478e757f");
            next = ZALNORIA_MiniSmartII.SharedController.emv_setCAPK(caData);
            rt = rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS ? next : rt;

            caData = Common.getByteArray("a000000003530101ac213a2e0d2c0ca35ad0201323536d58097e4e5700000003f800bcd83721be52cccc4b6457321f22a7dc769f54eb8025913be804d9eabbfa19b3d7c5d3ca658d768caf57067eec83c7e6e9f81d0586703ed9dddadd20675d63424980b10eb364e81eb37db40ed100344c928886ff4ccc37203ee6106d5b59d1ac102e2cd2d7ac17f4d96c398e5fd993ecb4ffdf79b17547ff9fa2aa8eefd6cbda124cbb17a0f8528146387135e226b005a474b9062ff264d2ff8efa36814aa2950065b1b04c0a1ae9b2f69d4a4aa979d6ce95fee9485ed0a03aee9bd953e81cfd1ef6e814dfd3c2ce37aefa38c1f9877371e91d6a5eb59fdedf75d3325fa3ca66cdfba0e57146cc789818ff06be5fcc50abd362ae4b80996d");
            next = ZALNORIA_MiniSmartII.SharedController.emv_setCAPK(caData);
            rt = rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS ? next : rt;

            caData = Common.getByteArray("a0000000039601017616e9ac8be014af88ca11a8fb17967b7394030e000000038000b74586d19a207be6627c5b0aafbc44a2ecf5a2942d3a26ce19c4ffaeee920521868922e893e7838225a3947a2614796fb2c0628ce8c11e3825a56d3b1bbaef783a5c6a81f36f8625395126fa983c5216d3166d48acde8a431212ff763a7f79d9edb7fed76b485de45beb829a3d4730848a366d3324c3027032ff8d16a1e44d8d");
            next = ZALNORIA_MiniSmartII.SharedController.emv_setCAPK(caData);
            rt = rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS ? next : rt;

            caData = Common.getByteArray("a000000003570101251a5f5de61cf28b5c6e2b5807c0644a01d46ff5000100016000942b7f2ba5ea307312b63df77c5243618acc2002bd7ecb74d821fe7bdc78bf28f49f74190ad9b23b9713b140ffec1fb429d93f56bdc7ade4ac075d75532c1e590b21874c7952f29b8c0f0c1ce3aeedc8da25343123e71dcf86c6998e15f756e3");
            next = ZALNORIA_MiniSmartII.SharedController.emv_setCAPK(caData);
            rt = rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS ? next : rt;

            caData = Common.getByteArray("a000000003580101753ed0aa23e4cd5abd69eae7904b684a34a57c2200010001c80099552c4a1ecd68a0260157fc4151b5992837445d3fc57365ca5692c87be358cdcdf2c92fb6837522842a48eb11cdffe2fd91770c7221e4af6207c2de4004c7dee1b6276dc62d52a87d2cd01fbf2dc4065db52824d2a2167a06d19e6a0f781071cdb2dd314cb94441d8dc0e936317b77bf06f5177f6c5aba3a3bc6aa30209c97260b7a1ad3a192c9b8cd1d153570afcc87c3cd681d13e997fe33b3963a0a1c79772acf991033e1b8397ad0341500e48a24770bc4cbe19d2ccf419504fdbf0389bc2f2fdcd4d44e61f");
            next = ZALNORIA_MiniSmartII.SharedController.emv_setCAPK(caData);
            rt = rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS ? next : rt;

            caData = Common.getByteArray("a00000000354010106960618791a86d387301edd4a3baf2d34fef1b400010001f800c6ddc0b7645f7f16286ab7e4116655f56dd0c944766040dc68664dd973bd3bfd4c525bcbb95272b6b3ad9ba8860303ad08d9e8cc344a4070f4cfb9eeaf29c8a3460850c264cda39bbe3a7e7d08a69c31b5c8dd9f94ddbc9265758c0e7399adcf4362caee458d414c52b498274881b196dacca7273f687f2a65faeb809d4b2ac1d3d1efb4f6490322318bd296d153b307a3283ab4e5be6ebd910359a8565eb9c4360d24baaca3dbfe393f3d6c830d603c6fc1e83409dfcd80d3a33ba243813bbb4ceaf9cbab6b74b00116f72ab278a88a011d70071e06cab140646438d986d48281624b85b3b2ebb9a6ab3bf2178fcc3011e7caf24897ae7d");
            next = ZALNORIA_MiniSmartII.SharedController.emv_setCAPK(caData);
            rt = rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS ? next : rt;

            // Success only when every emv_setCAPK call succeeded; else the first failure is shown.
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Reached only when all seven emv_setCAPK calls returned success.
                tbOutput.AppendText("Load Visa CAPK Successful:  \r\n");
            }
            else
            {
                tbOutput.AppendText("Load Visa CAPK failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }

        //List CAPK's
        private void btnListCAPKs_Click(object sender, EventArgs e)
        {
            // Filled through ref by emv_retrieveCAPKList. It is read only after a success code.
            byte[] capkList = null;
            RETURN_CODE rt = ZALNORIA_MiniSmartII.SharedController.emv_retrieveCAPKList(ref capkList);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutput.AppendText("List CAPK Successful  \r\n");
                // An empty list prints just the success line and no entries.
                if (capkList.Length != 0)
                {
                    // The list is walked in 6-byte steps, printing each group as hex on its own
                    // line. A 12-byte list, for example, gives i = 0 and i = 6, so two lines.
                    for (int i = 0; i < capkList.Length; i += 6)
                    {
                        // Copies bytes i through i+5 into a new array so each group can be passed
                        // to getHexStringFromBytes on its own.
                        byte[] ridAndIndex = { capkList[i], capkList[i + 1], capkList[i + 2], capkList[i + 3], capkList[i + 4], capkList[i + 5] };

                        tbOutput.AppendText(Common.getHexStringFromBytes(ridAndIndex) + " \r\n");
                    }
                }
            }
            else
            {
                tbOutput.AppendText("List CAPK failed Error Code: 0x" + string.Format("{0:X}", (ushort)rt) + ": " + errorCode.getErrorString(rt) + "\r\n");
            }
        }
    }
}
