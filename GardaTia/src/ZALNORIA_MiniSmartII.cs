/*
 * Makes one terminal model the active device on the shared ZALNORIA_Device controller, then
 * forwards every command to that controller. Callers first pick a link with useSerialPort or
 * useUSB, or read SharedController, which also probes USB when this model is not active. Each of
 * these paths ends by setting ZALNORIA_Device's device type, link and the NGA protocol. The
 * instance methods hold no state and do not reselect the model, so they act on whatever device
 * ZALNORIA_Device has active when they run. Callbacks and the EMV flags are also stored on
 * ZALNORIA_Device and are shared with the other wrappers.
 */
using System;
using System.Threading;

namespace GardaTia
{
    /// <summary>
    /// Thin wrapper for one terminal model: every instance call forwards to the shared ZALNORIA_Device
    /// controller, so connection state lives there, not here.
    /// </summary>
    public sealed class ZALNORIA_MiniSmartII
    {
        /// <summary>
        /// The single lazily created instance. It is volatile so the unlocked null check in
        /// SharedController sees a fully built object written by another thread.
        /// </summary>
        private static volatile ZALNORIA_MiniSmartII sharedController = null;
        /// <summary>
        /// Lock object used only for the creation step in SharedController.
        /// </summary>
        private static Object syncRoot = new Object();
        private static int _comPort = 1;

        /// <summary>
        /// Private, so SharedController is the only way to get an instance.
        /// </summary>
        private ZALNORIA_MiniSmartII()
        {
        }

        /// <summary>
        /// Opens a serial link for this model at the speed ZALNORIA_Device picks. When this model
        /// is already active over serial it returns true without touching any port, even if port
        /// differs: calling with port 3 while connected on port 1 leaves the port 1 link in place.
        /// </summary>
        public static bool useSerialPort(int port, bool isSRED)
        {
            if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                return true;
            }

            // Defers the open to ZALNORIA_Device with this model and the NGA protocol; the result is
            // whatever that call reports.
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, port, isSRED);
        }

        /// <summary>
        /// Same as the two-argument form but passes an explicit baud rate. The early return
        /// likewise ignores both port and baud, so a new speed is not applied to a link that is
        /// already open.
        /// </summary>
        public static bool useSerialPort(int port, int baud, bool isSRED)
        {
            if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                return true;
            }

            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, port, baud, isSRED);
        }

        /// <summary>
        /// Makes this model the active device over USB. Returns true when it is active or becomes
        /// active, and false when none of the three USB profiles below can be initialized.
        /// </summary>
        public static bool useUSB()
        {
            // Read once so the first two checks compare against the same snapshot of the active
            // type.
            ZALNORIA_DEVICE_Types type = ZALNORIA_Device.getDeviceType();

            if (type == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                return true;
            }

            // Another device type or link is active, but this model's USB profile is already
            // initialized, so switching the device type is enough and no Connected callback is sent.
            if (type != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE && Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
            {
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                return true;
            }

            // Tries three USB profiles for this model, differing only in the last two flags: both
            // false, the first set, or the second set. Each call is its own statement, so all
            // three initialization attempts run even after an earlier one succeeds.
            bool found = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);
            bool foundSRED = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, true, false);
            bool foundAlternate = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, true);
            
            // One profile found is enough. The model is made active only if it is not already
            // active over USB, and a Connected callback with a success code is then sent to
            // whatever callback is registered on ZALNORIA_Device.
            if(found || foundSRED || foundAlternate)
            {
                if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII || ZALNORIA_Device.getConnectionType() != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                {
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                }
                ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                return true;
            }

            if (found || foundSRED || foundAlternate)
            {
                return true;
            }

            //No Device?
            return false;
        }

        /// <summary>
        /// Returns the single instance and, as a side effect, tries to make this model the active
        /// device.
        /// </summary>
        public static ZALNORIA_MiniSmartII SharedController
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from creating two
                // instances.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_MiniSmartII();
                    }
                }

                // Already active: the instance is returned without checking or changing the link
                // type, so a serial connection stays serial.
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII)
                    return sharedController;


                // Not yet initialized for USB: runs the same three-profile probe as useUSB, and on
                // success activates the model and sends Connected. If all three attempts fail,
                // control falls through to the final return, so the caller still gets the instance
                // while the active device stays as it was.
                if (!Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    bool found = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);
                    bool foundSRED = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, true, false);
                    bool foundAlternate = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, true);

                    if (found || foundSRED || foundAlternate)
                    {
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                        }
                        ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        return sharedController;
                    }
                }
                else
                {
                    // Already initialized for USB but another device type is active: switches to
                    // this model over USB without sending a Connected callback, the same as the
                    // shortcut in useUSB.
                    if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                    {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                    }
                }

                return sharedController;
            }
        }

        /// <summary>
        /// Callbacks are registered on ZALNORIA_Device and are therefore shared with every other wrapper
        /// class.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }

        /// <summary>
        /// Variant taking a native callback pointer and a SynchronizationContext; both are passed
        /// straight to ZALNORIA_Device.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        /// <summary>
        /// Static, so it can be called before any instance is obtained; the string comes from
        /// ZALNORIA_Device.
        /// </summary>
        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }

        /// <summary>
        /// Like every instance method below it except the last, this forwards to
        /// ZALNORIA_Device.SharedController rather than to this class's SharedController. No
        /// probing or model switch happens here, and ref outputs are filled as that controller sets
        /// them.
        /// </summary>
        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        public RETURN_CODE config_getModelNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getModelNumber(ref response);
        }

        public RETURN_CODE config_getSerialNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
        }

        /// <summary>
        /// Unlike the other forwards this returns bool, and the target method is
        /// setCmdTimeOutDuration, without the config_ prefix.
        /// </summary>
        public bool config_setCmdTimeOutDuration(int newTimeOut)
        {
            return ZALNORIA_Device.SharedController.setCmdTimeOutDuration(newTimeOut);
        }

        public RETURN_CODE device_rebootDevice()
        {
            return ZALNORIA_Device.SharedController.device_rebootDevice();
        }

        /// <summary>
        /// The command string and the calcLRC flag are passed through as given; any checksum work
        /// happens in ZALNORIA_Device.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }

        /// <summary>
        /// The APDU is passed as a string and the card's reply comes back in response; whatever
        /// format checks apply are left to the controller.
        /// </summary>
        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response);
        }

        public RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn)
        {
            return ZALNORIA_Device.SharedController.icc_getAPDU_KSN(ref ksn);
        }

        public RETURN_CODE icc_getICCReaderStatus(ref byte status)
        {
            return ZALNORIA_Device.SharedController.icc_getICCReaderStatus(ref status);
        }

        public RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format)
        {
            return ZALNORIA_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref format);
        }

        public RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type)
        {
            return ZALNORIA_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref type);
        }

        public RETURN_CODE icc_getReadingCharacteristics(ref string mode)
        {
            return ZALNORIA_Device.SharedController.icc_getReadingCharacteristics(ref mode);
        }

        public RETURN_CODE icc_powerOffICC()
        {
            return ZALNORIA_Device.SharedController.icc_powerOffICC();
        }

        public RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            return ZALNORIA_Device.SharedController.icc_powerOnICC(ref ATR);
        }

        public RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption)
        {
            return ZALNORIA_Device.SharedController.icc_setKeyFormatForICCDUKPT(encryption);
        }

        public RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption)
        {
            return ZALNORIA_Device.SharedController.icc_setKeyTypeForICCDUKPT(encryption);
        }

        public RETURN_CODE icc_setReadingCharacteristics(int mode)
        {
            return ZALNORIA_Device.SharedController.icc_setReadingCharacteristics(mode);
        }

        /// <summary>
        /// Static setting held on ZALNORIA_Device, so it affects every wrapper that shares that
        /// controller, not just this model.
        /// </summary>
        public static void emv_autoAuthenticate(bool authenticate)
        {
            ZALNORIA_Device.emv_autoAuthenticate(authenticate);
        }

        /// <summary>
        /// Also static and shared across wrappers in the same way as emv_autoAuthenticate.
        /// </summary>
        public static void emv_allowFallback(bool allow)
        {
            ZALNORIA_Device.emv_allowFallback(allow);
        }

        public RETURN_CODE emv_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.emv_cancelTransaction();
        }

        /// <summary>
        /// The amounts are doubles paired with exponent; any conversion to the device's amount
        /// format is left to ZALNORIA_Device, as are the meanings of type, timeout, tags and
        /// forceOnline.
        /// </summary>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        /// <summary>
        /// Sends the caller's updated TLV back to the controller as is; this wrapper does no
        /// splitting or sizing of the array.
        /// </summary>
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        { 
            return ZALNORIA_Device.SharedController.emv_authenticateTransaction(updatedTLV);
        }

        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv);
        }

        /// <summary>
        /// Answers a display prompt raised during a transaction: type gives the display mode and
        /// selection the chosen entry.
        /// </summary>
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseLCD(type, selection);
        }

        /// <summary>
        /// Answers a PIN prompt; the KSN and PIN arrays are passed through unchanged along with the
        /// PIN mode.
        /// </summary>
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN);
        }

        /// <summary>
        /// Answers a swipe prompt with the caller's MSR bytes.
        /// </summary>
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseMSR(MSR);
        }

        /// <summary>
        /// Takes no time argument; the value sent to the terminal is chosen inside ZALNORIA_Device.
        /// </summary>
        public RETURN_CODE device_setDateTime()
        {
            return ZALNORIA_Device.SharedController.device_setDateTime();
        }

        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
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

        /// <summary>
        /// tags selects which TLV data to fetch, and the result is written into the caller's
        /// ZALNORIATransactionData through ref.
        /// </summary>
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv);
        }

        public RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            return ZALNORIA_Device.SharedController.emv_removeApplicationData(AID);
        }

        /// <summary>
        /// Bulk forms such as this one take no key argument, while the single-item forms name the
        /// AID, CAPK or CRL entry to drop.
        /// </summary>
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

        /// <summary>
        /// Filled by the controller as an array of byte arrays rather than one flat buffer like the
        /// other retrieve calls.
        /// </summary>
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

        /// <summary>
        /// name and tlv are forwarded as separate arrays; matching them to an entry on the device
        /// is left to the controller.
        /// </summary>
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
        /// Resolved locally through errorCode, so it needs no connection and does not touch
        /// ZALNORIA_Device.
        /// </summary>
        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }
    }
}
