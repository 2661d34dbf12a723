using System;
using System.Threading;

namespace GardaTia
{
    /// <summary>
    /// Wrapper for the second terminal model; like the class above, every call forwards to
    /// ZALNORIA_Device.SharedController.
    /// </summary>
    public sealed class ZALNORIA_SpectrumPro
    {
        /// <summary>
        /// Volatile for the same double-checked locking used in SharedController.
        /// </summary>
        private static volatile ZALNORIA_SpectrumPro sharedController = null;
        private static Object syncRoot = new Object();

        private ZALNORIA_SpectrumPro()
        {
        }

        /// <summary>
        /// An existing serial session for this model is reused and the port argument is then
        /// ignored.
        /// </summary>
        public static bool useSerialPort(int port, bool isSRED)
        {
            if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                return true;
            }

            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, port, isSRED);
        }

        /// <summary>
        /// With a session already open, the given baud rate is not applied.
        /// </summary>
        public static bool useSerialPort(int port, int baud, bool isSRED)
        {
            if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                return true;
            }

            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, port, baud, isSRED);
        }

        /// <summary>
        /// Unlike the other model, only a single initialization attempt with both flags false is
        /// made.
        /// </summary>
        public static bool useUSB()
        {
            ZALNORIA_DEVICE_Types type = ZALNORIA_Device.getDeviceType();

            if (type == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                return true;
            }

            // Profile already initialized while another type or link is active: only the active type
            // changes, no Connected callback.
            if (type != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE && Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
            {
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                return true;
            }

            bool found = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);

            // The Connected callback is sent only after a successful fresh initialization.
            if (found)
            {
                if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO || ZALNORIA_Device.getConnectionType() != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                {
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                }
                ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                return true;
            }

            // Cannot be reached with a true result, because the branch above already returned.
            if (found)
            {
                return true;
            }

            //No Device?
            return false;
        }

        /// <summary>
        /// Getter may initialize USB, change the active device type and fire a Connected callback,
        /// so reading it is not free of side effects.
        /// </summary>
        public static ZALNORIA_SpectrumPro SharedController
        {
            get
            {
                // Double-checked locking so concurrent first access creates one instance.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_SpectrumPro();
                    }
                }

                // Fast path: this model is already active, so no profile checks are done.
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO)
                    return sharedController;


                if (!Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // If initialization fails, control falls through and the instance is returned
                    // anyway.
                    if (Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false))
                    {
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                        }
                        ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        return sharedController;
                    }
                }
                else
                {
                    // Always true in this else branch, since the outer test was its negation.
                    if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                    {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                    }
                }
                
                return sharedController;
            }
        }

        /// <summary>
        /// Registers on the shared ZALNORIA_Device, replacing any callback set through another wrapper.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }

        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        public RETURN_CODE pin_getPIN(int mode, int PANSource, string iccPAN, int startTimeout, int entryTimeout, string language)
        {
            return ZALNORIA_Device.SharedController.pin_getPIN(mode, PANSource, iccPAN, startTimeout, entryTimeout, language);
        }

        public RETURN_CODE pin_cancelPINEntry()
        {
            return ZALNORIA_Device.SharedController.pin_cancelPINEntry();
        }

        public RETURN_CODE pin_passThoughMode(bool enable)
        {
            return ZALNORIA_Device.SharedController.pin_passThoughMode(enable);
        }

        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }

        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }

        public RETURN_CODE device_sendMacDataCommand(byte taskID, byte[] functionID, byte[] data, bool macData, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendMacDataCommand(taskID, functionID, data, macData, ref response);
        }

        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        public RETURN_CODE device_setUID(string UID, int keyType, ref SpectrumInfo info)
        {
            return ZALNORIA_Device.SharedController.device_setUID(UID, keyType, ref info);
        }

        /// <summary>
        /// This command initiates the MSR Initial Key Injection ceremony.
	    ///  The device will generate the new RSA key pair (public/private) and return to the host the public key and RSA signature.
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
        }

        public RETURN_CODE device_updateFirmware(byte[] firmwareData, string firmwareName, int encryptionType, byte[] keyBlob)
        {
            return ZALNORIA_Device.SharedController.device_updateFirmware(firmwareData, firmwareName, encryptionType, keyBlob);
        }
        /// <summary>
        /// Only stores the string on ZALNORIA_Device; nothing is sent to the terminal and no format
        /// check is made, so the result is always success.
        /// </summary>
        public RETURN_CODE device_setSpectrumProBDK(string BDK)
        {
            ZALNORIA_Device.Spectrum_BDK = BDK;

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }



        /// <summary>
        /// This command queries the state of the contactless card reader.
        /// It is used to retrieve the card status and poll to check card present.
	    /// It does not check the status of the SAM reader.
	    /// If the card reader is busy, this command will not be successful. 
        /// </summary>
        public RETURN_CODE device_pollCardReader(ref byte[] status)
        {
           // Uses the sharedController member of ZALNORIA_Device directly rather than the
           // SharedController property that every other method uses.
           return  ZALNORIA_Device.sharedController.device_pollCardReader(ref status);
        }

        public RETURN_CODE device_controlUserInterface(byte[] values)
        {
            return ZALNORIA_Device.SharedController.device_controlUserInterface(values);
        }

        public RETURN_CODE msr_clearMSRData()
        {
            return ZALNORIA_Device.SharedController.msr_clearMSRData();
        }

        public RETURN_CODE msr_getMSRData(ref ZALNORIATransactionData card)
        {
            return ZALNORIA_Device.SharedController.msr_getMSRData(ref card);
        }


        public RETURN_CODE config_getSerialNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
        }

        public RETURN_CODE config_getModelNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getModelNumber(ref response);
        }

        public RETURN_CODE msr_startMSRSwipe(int timeout)
        {
            return ZALNORIA_Device.SharedController.msr_startMSRSwipe(timeout);
        }

        public RETURN_CODE msr_cancelMSRSwipe()
        {
            return ZALNORIA_Device.SharedController.msr_cancelMSRSwipe();
        }

        public RETURN_CODE emv_getTerminalID(ref string response)
        {
            return ZALNORIA_Device.SharedController.emv_getTerminalID(ref response);
        }

        public RETURN_CODE emv_setTerminalID(string terminalID)
        {
            return ZALNORIA_Device.SharedController.emv_setTerminalID(terminalID);
        }

        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration)
        {
            return ZALNORIA_Device.SharedController.emv_setTerminalMajorConfiguration(configuration);
        }

        public RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration)
        {
            return ZALNORIA_Device.SharedController.emv_getTerminalMajorConfiguration(ref configuration);
        }

        public static void emv_autoAuthenticate(bool authenticate)
        {
            ZALNORIA_Device.emv_autoAuthenticate(authenticate);
        }

        public static void emv_allowFallback(bool allow)
        {
            ZALNORIA_Device.emv_allowFallback(allow);
        }

        public RETURN_CODE emv_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.emv_cancelTransaction();
        }


        public RETURN_CODE emv_clearTransactionLog()
        {
            return ZALNORIA_Device.SharedController.emv_clearTransactionLog();
        }

        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }


        /// <summary>
        /// Provides result (success/failure) after request to back-end for certificate authentication
        /// If failure - either force a terminate_transaction command, alternatively you can satisfy Mastercard + Visa by implementing a return code of always 0.
        /// If online authentication has taken place (as in the case of communication error) then skip issuer authentication
        /// If >253 characters, need to split TLV's into "chunks" of 253 (accounting for Tag + Length), send in loop until complete. Requirement is 256 per command.
        /// </summary>
        /// <param name="updatedTLV">byte[] - Send back TLV, response to get_authentication_data's record authentication with updated TLV and call emv_authenticateTransaction.
        ///                           If that function's return code is 0, it will return additional TLV. If this TLV is larger than 256 bytes then it will be split into multiple callback responses.
        ///                           The callback response will resume with 900E and 9104. To call emv_authenticateTransaction: build array in increments of 253</param>
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            return ZALNORIA_Device.SharedController.emv_authenticateTransaction(updatedTLV);
        }

        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv);
        }



        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseLCD(type, selection);
        }

        /// <summary>
        /// This command is used to respond to a callback for a transaction where the device returns data.
        /// PIN  Mode of Online   : 5 bytes random number || 8 or less bytes PIN || NULL (0x00) 
        /// PIN  Mode of Offline  : NULL(0x00)
        /// PIN  Mode of No-PIN   : 0x02 0x01 
        /// PIN  Mode of Time-Out : 0x02 0x02
        /// PIN  Mode of Error     : 0x02 0x03 
        /// </summary>
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN);
        }

        /**
         * MSR Mode  	        : 1 byte encryption status || 1 byte PAN source ||
	     *       		          1 byte [m]card status [m]{composite card data}
         *      card status = 0x8002 "MSR Successful Read Operation";
         *                    0x8005 "MSR Cancelled by user at TC_respondMSR";
         *                    0x8008 "MSR Error During Read Operation";
         *                    0x800B "MSR Read operation times out(data not received from reader)";
         *      
         *      composite card data = TLV 0xDFEF69(Emv) || TLV 0xD4(Unencrypted or Encrypted)
         */
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
             return ZALNORIA_Device.SharedController.emv_callbackResponseMSR(MSR);
        }

        public RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelVersion(ref response);
        }

        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelCheckValue(ref response);
        }

        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response);
        }

        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv);
        }

        public RETURN_CODE device_rebootDevice()
        {
            return ZALNORIA_Device.SharedController.device_rebootDevice();
        }

        public RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            return ZALNORIA_Device.SharedController.emv_removeApplicationData(AID);
        }

        public RETURN_CODE emv_removeAllApplicationData()
        {
            return ZALNORIA_Device.SharedController.emv_removeAllApplicationData();
        }

        public RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            return ZALNORIA_Device.SharedController.emv_removeCAPK(capk);
        }

        public RETURN_CODE emv_removeAllCAPK()
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCAPK();
        }

        public RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            return ZALNORIA_Device.SharedController.emv_removeCRL(crlList);
        }

        public RETURN_CODE emv_removeAllCRL()
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCRL();
        }

        public RETURN_CODE emv_removeTerminalData()
        {
            return ZALNORIA_Device.SharedController.emv_removeTerminalData();
        }

        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveAIDList(ref response);
        }

        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        { 
            return ZALNORIA_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv);
        }

        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPK(capk, ref key);
        }

        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPKList(ref keys);
        }

        public RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCRLList(ref list);
        }

        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTerminalData(ref tlv);
        }

        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_setApplicationData(name, tlv);
        }

        public RETURN_CODE emv_setCAPK(byte[] key)
        {
            return ZALNORIA_Device.SharedController.emv_setCAPK(key);
        }

        public RETURN_CODE emv_setCRL(byte[] list)
        {
            return ZALNORIA_Device.SharedController.emv_setCRL(list);
        }

        public RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_setTerminalData(tlv);
        }

        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }

        public RETURN_CODE device_getSpectrumProKSN(int type, ref byte[] KSN)
        {
            return ZALNORIA_Device.SharedController.device_getSpectrumProKSN(type, ref KSN);
        }

        public RETURN_CODE icc_powerOffICC()
        {
            return ZALNORIA_Device.SharedController.icc_powerOffICC();
        }

        public RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            return ZALNORIA_Device.SharedController.icc_powerOnICC(ref ATR);
        }

        public RETURN_CODE icc_getICCReaderStatus(ref byte status)
        {
            return ZALNORIA_Device.SharedController.icc_getICCReaderStatus(ref status);
        }

        public RETURN_CODE icc_getICCStatus(ref byte[] status, ref byte[] atr)
        {
            return ZALNORIA_Device.SharedController.icc_getICCStatus(ref status, ref atr);
        }
    }
}
