using System;
using System.Threading;
using static GardaTia.ZALNORIA_Device;

namespace GardaTia
{
    /// <summary>
    /// Facade for the Vendi III reader. It has the same serial and USB selection as the Vendi
    /// facade but under its own device type, and it exposes both CTLS and EMV transaction calls.
    /// </summary>
    public sealed class ZALNORIA_VendIII
    {
        #region - Vendi III -

        private static Object syncRoot = new Object();
        private static volatile ZALNORIA_VendIII sharedController;
        /// <summary>
        /// Holds a default port number that no member shown here reads. The serial methods use
        /// their port argument instead.
        /// </summary>
        private static int _comPort = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        private ZALNORIA_VendIII()
        {
        }

        #endregion

        /// <summary>
        /// Determines if Vendi connection type is serial port.
        ///
        /// @param        port - serial port number
        /// </summary>
        public static bool useSerialPort(int port, bool isSRED)
        {
            // An existing serial session for this model is reused as is, and the port and isSRED
            // arguments are ignored.
            if ((getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII) && (getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }

            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, 
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, isSRED);
        }

        /// <summary>
        /// Determines if Vendi connection type is serial port.
        ///
        /// @param        port - serial port number
        /// </summary>
        public static bool useSerialPort(int port, int baud, bool isSRED)
        {
            // The baud argument takes effect only when a new serial session is opened. An active
            // one keeps its rate.
            if ((getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII) && (getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }

            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud, isSRED);
        }

        /// <summary>
        /// Determines if Vendi connection type is USB.
        /// </summary>
        public static bool useUSB()
        {
            ZALNORIA_DEVICE_Types currentDeviceType = getDeviceType();

            if ((currentDeviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII) && (getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)) { return true; }

            // A USB handle for this model is already open while another type or link is active. The code
            // retypes the controller without reinitializing and without sending Connected.
            if (currentDeviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE && Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)) {
                setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                return true;
            }

            bool initialized = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);
            if (initialized) 
            { 
                if (getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII || getConnectionType() != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                {
                    setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                }
                sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                return true; 
            }

            // Returned only after USB initialization fails, and no close call follows.
            return false;
        }

        /// <summary>
        /// Returns the shared controller, initializing the USB connection if needed.
        /// </summary>
        public static ZALNORIA_VendIII SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_VendIII();
                    }
                }
                // Fast path: this model is already active over serial or USB, so the getter does
                // no probing.
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII)
                {
                    return sharedController;
                }
                else if (!Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // If initialization fails, the getter still returns the instance without
                    // closing the device or raising a callback.
                    if (Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false))
                    {
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                        }
                        sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        return sharedController;
                    }
                }
                else if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                }
                return sharedController;
            }

        }

        /// <summary>
        /// Set the callback function for all asynchronous responses.
        ///
        /// @param    *my_Callback - function with custom definition
        /// @return      void
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }
        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }


        /// <summary>
        /// Returns the SDK VERSION
        /// </summary>
        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }

        /// <summary>
        /// Sends a string command to the Vendi device
        /// </summary> 
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }

        /// <summary>
        /// Returns the VENDI FIRMWARE
        /// </summary>
        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        /// <summary>
        /// Returns the VENDI SERIAL NUMBER
        /// </summary>
        public RETURN_CODE config_getSerialNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
        }

        /// <summary>
        /// Pings the device to verify communications
        /// </summary>
        public RETURN_CODE device_pingDevice()
        {
            return ZALNORIA_Device.SharedController.device_pingDevice();
        }

        public RETURN_CODE device_controlUserInterface(byte[] values)
        {
            return ZALNORIA_Device.SharedController.device_controlUserInterface(values);
        }

        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response);
        }

        /// <summary>
        /// Retrieves all CTLS AIDs that are available on the device.
        /// If the request is successful, an undetermined callback is expected to be received
        /// </summary>
        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveAIDList(ref response);
        }

        /// <summary>
        /// Retrieves CTLS configuration groups
        /// If the request is successful, an undetermined callback is expected to be received
        /// </summary>
        public RETURN_CODE ctls_getAllConfigurationGroups()
        {
            return ZALNORIA_Device.SharedController.ctls_getAllConfigurationGroups();
        }

        /// <summary>
        /// Retrieves CTLS parameters for a specific AID
        /// If the request is successful, an undetermined callback is expected to be received
        /// </summary>
        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv);
        }

        public RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            return ZALNORIA_Device.SharedController.ctls_removeApplicationData(AID);
        }

        public RETURN_CODE ctls_removeAllApplicationData()
        {
            return ZALNORIA_Device.SharedController.ctls_removeAllApplicationData();
        }

        /// <summary>
        /// Sets CTLS data
        /// </summary>
        public RETURN_CODE ctls_setApplicationData(byte[] name, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_setApplicationData(name, tlv);
        }

        /// <summary>
        /// Provides the CTLS parameters that the Reader reports to the card if requested
        /// during a card transaction.
        /// If the request is successful, an undetermined callback is expected to be received
        /// </summary>
        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveTerminalData(ref tlv);
        }

        /// <summary>
        /// Sets CTLS termimal data
        /// </summary>
        public RETURN_CODE ctls_setTerminalData(byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_setTerminalData(tlv);
        }

        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv);
        }

        public RETURN_CODE ctls_removeConfigurationGroup(int group)
        {
            return ZALNORIA_Device.SharedController.ctls_removeConfigurationGroup(group);
        }

        /// <summary>
        /// Sets a CTLS Certificate Authority Key
        /// </summary>
        public RETURN_CODE ctls_setCAPK(byte[] key)
        {
            return ZALNORIA_Device.SharedController.ctls_setCAPK(key);
        }


        /// <summary>
        /// Retrieves a specific CTLS Certificate Authority Key
        /// If the request is successful, an undetermined callback is expected to be received
        /// </summary>
        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPK(capk, ref key);
        }

        /// <summary>
        /// Removes a specific CTLS Certificate Authority Key
        /// </summary>
        public RETURN_CODE ctls_removeCAPK(byte[] capk)
        {
            return ZALNORIA_Device.SharedController.ctls_removeCAPK(capk);
        }

        /// <summary>
        /// Removes all CTLS Certificate Authority Keys
        /// </summary>
        public RETURN_CODE ctls_removeAllCAPK()
        {
            return ZALNORIA_Device.SharedController.ctls_removeAllCAPK();
        }

        /// <summary>
        /// Retrieves all CTLS Certificate Authority Keys
        /// If the request is successful, an undetermined callback is expected to be received
        /// </summary>
        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPKList(ref keys);
        }

        /// <summary>
        /// Start new CTLS Transaction
        ///
        /// <param name="amount">    - amount to be processed, e.g. 10.50</param>
        /// <param name="amtOther">  - cashback amount</param>
        /// <param name="exponent">  - number of places after the decimal point</param>
        /// <param name="timeout">   - timeout in seconds</param>
        /// <param name="tags">      - list of additional EMV tags to include in initial request</param>
        /// </summary>
        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags)
        {
            // The online flag is always false here, so CTLS starts from this class never force
            // online authorization.
            return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false);
        }



        /// <summary>
        /// Start new EMV Transaction in Legacy mode.
        ///
        /// <param name="amount">    - amount to be processed, e.g. 10.50</param>
        /// <param name="amtOther">  - cashback amount</param>
        /// <param name="exponent">  - number of places after the decimal point</param>
        /// <param name="type">      - EMV_TRANSACTION_TYPE enum</param>
        /// <param name="timeout">   - timeout in seconds</param>
        /// <param name="tags">      - list of additional EMV tags to include in initial request</param>
        /// <param name="forceOnline">- ARQC determined if online or offline.  Set to True if you always want online transactions.  Overrides profile setting.</param>
        /// <returns>
        /// Immediately returns RETURN_CODE indicating if command was successful.
        /// If command was succssful, callback will return 0x01 (Connected) and 0xD8 (Insert, Swipe, or Tap) to restart transaction
        /// In the case of a TRANSACTION_FLOW_TYPE.EMV_CT_INTEGRATED, if a tap is detected, the callback will return DEVICE_EMV_returnCode_transactionSwipeCardDuringICCTransaction(0xDA), merchant should call emv_cancelTransaction(then chip kerenl) and start fresh initial transaction.  
        /// In the case of a CTLS chip error, the callback will return DEVICE_EMV_returnCode_transactionCTLSCardError(0x3B), data and command will be empty.  Merchant can restart request by calling emv_startTransaction() again.
        /// In the case of a non-responsive or removed ICC card, the callback will return DEVICE_EMV_returnCode_cardRemovedDuringICCTransaction(0x3C), data and command will be empty.  Merchant can restart request by calling emv_startTransaction() again. 
        /// In the case of a timeout, the callback will return DEVICE_EMV_returnCode_enterPin_Timeout(0x48), data and command will be empty.  Merchant can restart request by calling emv_startTransaction() again. 
        ///
        /// When onlineReqd is sent and VP3300 returns data to the POS, device and command are empty. POS should read emv_retrieveTransactionResult() for tags needed from the EMV kernel and possibly send back the emv_authenticateTransaction().
        /// e.g. in EMV_TRANSACTION_FLOW_TYPE.EMV_CT_DIP_SWIPE, if a swipe card is detected, the callback will return DEVICE_EMV_returnCode_transactionSwipeCardDuringICCTransaction (0xDA) with command empty and msrdata containing MSR data.  
        /// When requestAmount is sent and VP3300 returns data "0" to the POS, command is empty. Use lcdSupport to determine proper LCD prompt message. Call emv_callbackResponse with amount typed or confirm response.
        /// e.g. if callback returns EMV_TRANSACTION_MESSAGE_SELECT_CARD(0x8C), present card brand options based on feedback in emv_callbackResponse();
        /// If encryption is enabled, data field will the encrypted data. If encryption is disabled, device::(callback): EMV_CT_assembleEMVConfirmAmount(0x5F6A)
        /// DynamicKernelPIN - 0x53 - get PIN from customer. use custom PIN pad. type03(offline) only.
        ///
        /// </summary>
        /// <returns>
        /// Immediately returns RETURN_CODE indicating if command was sucessful.
        /// </returns>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, byte[] returnTags)
        {
            // returnTags is accepted but not forwarded. Only the seven arguments reach the
            // controller, and forceOnline is passed through as given.
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        /// <summary>
        /// After going online to your server to finish authorization from calling ASCII_Callback(01, IDTEMV_OnlineRequired, commandBytes, commandBytesLen, nil, 0) merchant can
        /// send information back to complete the transaction e.g. approve or decline.  Use the merchantTags from startTransaction as needed:
        ///
        /// <param name="commErr">  - indicates if there was a network error during authorization, set to FALSE</param>
        /// <param name="authCode"> - authcode received from your server</param>
        /// <param name="iad">      - iad received from the issuer</param>
        /// <param name="tlvScript"> - if the issuer needs script(s) to execute on the terminal, send the scripts back to VP3300 to process</param>
        /// <param name="tlv">      - if values from the ICC card are neeeded back on your server this will be a container for those values</param>
        /// <returns>
        /// Immediately returns RETURN_CODE indicating if command was successful.
        ///
        /// Device will return console message(0x01, IDTEMV_TransactionEnded, nil, 0, 1, <status>) with status of success/failure
        /// If status of failure(IDTEMV_TransactionFailed), callback will return OnRequestOnlineAuthorization: 01 IDTEMV_OnlineRequired and now call emv_transactionResult() to get tlv containing TVR indicating why transaction was not authorized e.g. problem in one of the 4 steps.
        /// If status of success(IDTEMV_TransactionSucceeded), callback will return OnRequestOnlineAuthorization: 00 IDTEMV_TransactionCallbackInProgress
        /// In either status, either OnResponse: 01 IDTEMV_RequestCancelTransaction even if declined
        /// or OnResponse: 01 IDTEMV_TransactionComplete if merchant sends emv_transactionResult and apptype is TransSale_And_Update_TxnResponse_Required
        /// </returns>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            // Completes the host step of the EMV flow started above. The final transaction status
            // arrives through the shared callback, not in the return code.
            return ZALNORIA_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv);
        }

        public RETURN_CODE ctls_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.ctls_cancelTransaction();
        }

        /// <summary>
        /// Sets the burst mode
        /// </summary>
        public RETURN_CODE device_setBurstMode(byte mode)
        {
            return ZALNORIA_Device.SharedController.device_setBurstMode(mode);
        }

        public RETURN_CODE device_setMerchantRecord(System.Int32 index, bool enabled, string merchantID, string merchantURL)
        {
            return ZALNORIA_Device.SharedController.device_setMerchantRecord(index, enabled, merchantID, merchantURL);
        }

        public RETURN_CODE device_setPollMode(byte mode)
        {
            return ZALNORIA_Device.SharedController.device_setPollMode(mode);
        }

        /// <summary>
        /// Starts the RKI Process
        /// </summary>
        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
        }

        /// <summary>
        /// Start MSR swipe detection
        /// </summary>
        public RETURN_CODE msr_startMSRSwipe(Int32 timeout)
        {
            return ZALNORIA_Device.SharedController.msr_startMSRSwipe(timeout);
        }

        /// <summary>
        /// Cancel MSR swipe detection
        /// </summary>
        public RETURN_CODE msr_cancelMSRSwipe()
        {
            return ZALNORIA_Device.SharedController.msr_cancelMSRSwipe();
        }
    }
}
