using System;
using static GardaTia.ZALNORIA_Device;


namespace GardaTia
{
    /// <summary>
    /// Facade for one reader model over the shared device controller. Every instance method
    /// forwards to ZALNORIA_Device.SharedController, so a call reaches whichever device type is
    /// currently selected there, not necessarily this one.
    /// </summary>
    public sealed class ZALNORIA_UniPayI_V
    {
        #region - UniPay I_V -

        /// <summary>
        /// Guards only the creation of the single instance. It does not serialize the connection
        /// logic in the SharedController getter, which runs outside the lock on every access.
        /// </summary>
        private static Object syncRoot = new Object();
        /// <summary>
        /// Marked volatile so the unlocked null check in SharedController sees a fully constructed
        /// instance published by another thread.
        /// </summary>
        private static volatile ZALNORIA_UniPayI_V sharedController;

        /// <summary>
        /// Constructor
        /// </summary>    
        private ZALNORIA_UniPayI_V() { }

        #endregion

        /// <summary>
        /// Returns the shared controller, initializing the USB connection if needed.
        /// </summary>
        public static ZALNORIA_UniPayI_V SharedController
        {
            get
            {
                // Double-checked creation: this first test skips the lock once the instance
                // exists, and the second test inside the lock stops two racing threads from each
                // building one.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_UniPayI_V();
                    }
                }
                // The fast path applies when the shared controller is already set to this model.
                // The getter then returns with no USB probing and no Connected callback.
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V)
                {
                    return sharedController;
                }
                else if (!Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // Opens the USB link with the IDG protocol. The two trailing false flags are
                    // passed unchanged to the profile layer.
                    if (Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false))
                    {
                        // The device type is set only when it differs, so an already matching type
                        // is not reset during a connect.
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                        }
                        // Connected is reported only after a fresh USB initialization succeeds.
                        // Reusing an already initialized device does not raise this callback.
                        sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        return sharedController;
                    }
                    // On a failed initialization the partly opened USB handle is closed. The
                    // getter still falls through and returns the instance, so callers cannot tell
                    // success from failure by the result.
                    Profile.closeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
                }
                else if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // When the USB device was already initialized under another active type, the
                    // shared controller is switched back to this model without raising a Connected
                    // callback.
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                }
                // Always returns the instance, even when no device could be opened. Connection
                // state has to be read from callbacks or return codes.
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
            // A single callback is shared by every reader facade, because setting it here replaces
            // the callback any other model registered.
            ZALNORIA_Device.setCallback(my_Callback);
        }
        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            // Takes a native function pointer plus a synchronization context. The context is where
            // asynchronous responses are marshalled back.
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
        /// Returns the device SERIAL NUMBER
        /// </summary>
        public RETURN_CODE config_getSerialNumber(ref string response)
        {
            // Here and below, calls go to ZALNORIA_Device.SharedController, not through this
            // class's SharedController. They do not trigger this model's USB connect logic and act
            // on the current device type.
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
        }

        /// <summary>
        /// Returns the device FIRMWARE
        /// </summary>
        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        /// <summary>
        /// Sends a string command to specified device
        /// </summary>
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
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

        /// <summary>
        /// Indicates to authenticate the transaction when going offline.
        /// <param name="authenticate"></param>
        /// </summary>
        public static void emv_autoAuthenticate(bool authenticate)
        {
            ZALNORIA_Device.emv_autoAuthenticate(authenticate);
        }

        /// <summary>
        /// Indicates whether fallback is allowed
        /// <param name="allow"></param>
        /// </summary>
        public static void emv_allowFallback(bool allow)
        {
            ZALNORIA_Device.emv_allowFallback(allow);
        }



        /// <summary>
        /// Cancel current EMV Transaction that's in progress
        /// </summary>
        public RETURN_CODE emv_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.emv_cancelTransaction();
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
        /// Immediately returns RETURN_CODE indicating if command was successful.
        /// </returns>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            // Arguments pass through unchanged. amount with exponent gives the minor-unit value,
            // e.g. 10.50 with exponent 2 stands for 1050. The real outcome arrives later through
            // the callback.
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        /// <summary>
        /// called after the card returns.  EMV Kernal will authenticate transaction and return result.  Callback will return DEVICE_EMV_returnCode_transactionCallbackInProgress(00FF). 
        /// Typically the result is offline decline. Device unable to go online.  If no updatedTLV is set, the command is empty.
        ///
        /// </summary>
        /// <returns>
        /// Immediately returns RETURN_CODE indicating if command was successful.
        /// </returns>
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            return ZALNORIA_Device.SharedController.emv_authenticateTransaction(updatedTLV);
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
            // commError is forwarded as given. Passing true reports a failed host connection
            // rather than an issuer decision.
            return ZALNORIA_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv);
        }

        /// <summary>
        /// Indicates make selection and call callbackResponseLCD. no callback return as the transaction will continue.
        /// <param name="type">the message type the response is for iff explicitly selected, selection = 0</param>
        /// <param name="selection">the index of the response selected from the list of responses in the callback from merchant app</param>
        /// </summary>
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseLCD(type, selection);
        }

        /// <summary>
        /// Indicates make selection and call callbackResponsePIN. no callback return as the transaction will continue.
        /// </summary>
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN);
        }

        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseMSR(MSR);
        }

        public RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelVersion(ref response);
        }

        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv);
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

        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv);
        }

        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveAIDList(ref response);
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

        /// <summary>
        /// Pings the device to verify communications
        /// </summary>
        public RETURN_CODE device_pingDevice()
        {
            return ZALNORIA_Device.SharedController.device_pingDevice();
        }

        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response);
        }

        /// <summary>
        /// Starts the RKI Process
        /// </summary>
        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
        }

        /// <summary>
        /// Powers off the ICC Card Reader
        /// </summary>
        public RETURN_CODE icc_powerOffICC()
        {
            return ZALNORIA_Device.SharedController.icc_powerOffICC();
        }

        /// <summary>
        /// Powers up the ICC Card Reader
        /// </summary>
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            return ZALNORIA_Device.SharedController.icc_powerOnICC(ref ATR);
        }

        /// <summary>
        /// Exchanges card data with the ICC Card Reader
        /// </summary>
        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response);
        }


        public RETURN_CODE device_enablePassThrough(bool enablePassThrough)
        {
            return ZALNORIA_Device.SharedController.device_enablePassThrough(enablePassThrough);
        }

        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelCheckValue(ref response);
        }
        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response);
        }

        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            // Resolves text locally from the error table without contacting the device, so it
            // works while disconnected.
            return GardaTia.errorCode.getErrorString(eCode);
        }

    }

}
