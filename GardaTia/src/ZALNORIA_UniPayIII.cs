/*
 * Exposes the UniPay III reader as one lazily created instance. Its getter connects over USB with
 * the IDG protocol, makes the reader the active device type, and closes the USB device again when
 * the attempt fails. Instance methods cover swipe, contact and contactless EMV transactions, key
 * and configuration tables, and peripherals. All of them forward their arguments unchanged to
 * ZALNORIA_Device.SharedController, except device_controlLED, which adds fixed timing values, and
 * device_getResponseCodeString, which asks errorCode locally. Static members work on
 * ZALNORIA_Device directly and need no instance.
 */
using System;

namespace GardaTia
{
    /// <summary>
    /// One access point for the UniPay III reader, using the IDG protocol over USB. Every instance
    /// method forwards to ZALNORIA_Device.SharedController.
    /// </summary>
    public sealed class ZALNORIA_UniPayIII
    {
        static object syncRoot = new object();
        private static volatile ZALNORIA_UniPayIII sharedController = null;

        private ZALNORIA_UniPayIII()
        {
        }

        public static ZALNORIA_UniPayIII SharedController
        {
            get
            {
                // Double-checked locking, as in ZALNORIA_UniPay. The volatile field makes the
                // unlocked first read valid.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new ZALNORIA_UniPayIII();
                        }
                    }
                }

                // Fast path: with UniPay III already active, no USB check runs and no callback is
                // sent.
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII) return sharedController;

                if (!Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // Only one attempt is made here, with the last flag false, whereas the UniPay
                    // getter also tries the flag set to true.
                    bool found = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);
                    if (found)
                    {
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                        }
                        // Sent only after an initialization made in this getter succeeds.
                        ZALNORIA_Device.sendCallback(GardaTia.DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);

                        return sharedController;
                    }
                    else
                    {
                        // After a failed attempt the USB device is closed. The instance is still
                        // returned below, and the active type is left unchanged.
                        Profile.closeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
                    }
                }
                else if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // Reached when the device is already initialized but another type is active.
                    // Only the type is switched, and no Connected callback is sent.
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                }

                return sharedController;
            }
        }


        /// <summary>
        /// Static and stored on ZALNORIA_Device, so it replaces any callback another reader class
        /// set before.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }

        /// <summary>
        /// Native-pointer overload. The SynchronizationContext is passed on with the pointer
        /// unchanged.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }
        public static String SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }




        /// <summary>
        /// Forwarded as is. The serial string comes back through the ref parameter.
        /// </summary>
        public RETURN_CODE config_getSerialNumber(ref String response)
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
        }

        //system
       
        public RETURN_CODE device_getFirmwareVersion(ref String response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }


        /// <summary>
        /// cmd and calcLRC pass through unchanged, and the reply arrives in response.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(String cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand( cmd,  calcLRC,  ref response);
        }


        //swipe
        public RETURN_CODE msr_startMSRSwipe(int timeout)
        {
            // timeout is forwarded without any check.
            return ZALNORIA_Device.SharedController.msr_startMSRSwipe(timeout);
        }

        public RETURN_CODE msr_cancelMSRSwipe()
        {
            return ZALNORIA_Device.SharedController.msr_cancelMSRSwipe();
        }
        /** \ingroup UniPayIIIAPIGuide */
        /// *@} 
        /**
         @addtogroup EMVGroup 
         @{ 
         */

        public static void emv_autoAuthenticate(bool authenticate)
        {
            // Static and stored on ZALNORIA_Device, so the setting applies to all later EMV
            // transactions whichever reader class set it.
            ZALNORIA_Device.emv_autoAuthenticate(authenticate);
        }

        /// <summary>
        /// Forwards the flag to ZALNORIA_Device in the same way as emv_autoAuthenticate above, with
        /// no instance needed.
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
        /// The contactless counterpart of emv_cancelTransaction, forwarded to its own ctls_ method.
        /// </summary>
        public RETURN_CODE ctls_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.ctls_cancelTransaction();
        }

        /// <summary>
        /// amount and amtOther are doubles passed on together with exponent unchanged; no rounding
        /// or scaling happens in this class. tags and forceOnline are also forwarded as given.
        /// </summary>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            return ZALNORIA_Device.SharedController.emv_authenticateTransaction(updatedTLV);
        }


        /// <summary>
        /// Takes the same parameters as emv_startTransaction, written with the System type names,
        /// but forwards them to the contactless start call.
        /// </summary>
        public RETURN_CODE ctls_startTransaction( Double amount,  Double amtOther,  Int32 exponent,  Int32 type,  Int32 timeout,  Byte[] tags,  Boolean forceOnline)
        {
            return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        /// <summary>
        /// All five arguments, commError included, pass through unchanged. This class does not
        /// inspect them.
        /// </summary>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv);
        }
        /// *@} 
        /**
         @addtogroup EMVGroup 
         @{ 
         */
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, Byte selection)
        {
            // Each emv_callbackResponse method hands the caller's answer to ZALNORIA_Device. This
            // one passes the display mode and the selected byte.
            return ZALNORIA_Device.SharedController.emv_callbackResponseLCD(type, selection);
        }

        /// <summary>
        /// The KSN and PIN arrays are forwarded as given. Nothing here checks their length or
        /// format.
        /// </summary>
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN);
        }

        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseMSR(MSR);
        }

        /// *@} 
        /**
         @addtogroup EMVGroup 
         @{ 
         */
        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            // The check value comes back as a string through response.
            return ZALNORIA_Device.SharedController.emv_getEMVKernelCheckValue(ref response);
        }

        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response);
        }
        public RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelVersion(ref response);
        }


        /// <summary>
        /// tlv is passed by reference, so ZALNORIA_Device may replace the caller's object with a
        /// new one.
        /// </summary>
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv);
        }


        /// <summary>
        /// Removal calls come in emv_ and ctls_ pairs. Each pair takes the same arguments but
        /// forwards to separate methods on ZALNORIA_Device.
        /// </summary>
        public RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            return ZALNORIA_Device.SharedController.emv_removeApplicationData(AID);
        }

        public RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            return ZALNORIA_Device.SharedController.ctls_removeApplicationData(AID);
        }

        public RETURN_CODE emv_removeAllApplicationData()
        {
            return ZALNORIA_Device.SharedController.emv_removeAllApplicationData();
        }

        public RETURN_CODE ctls_removeAllApplicationData()
        {
            return ZALNORIA_Device.SharedController.ctls_removeAllApplicationData();
        }

        public RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            return ZALNORIA_Device.SharedController.emv_removeCAPK(capk);
        }

        public RETURN_CODE ctls_removeCAPK(byte[] capk)
        {
            return ZALNORIA_Device.SharedController.ctls_removeCAPK(capk);
        }

        public RETURN_CODE emv_removeAllCAPK()
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCAPK();
        }

        public RETURN_CODE ctls_removeAllCAPK()
        {
            return ZALNORIA_Device.SharedController.ctls_removeAllCAPK();
        }

        public RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            return ZALNORIA_Device.SharedController.emv_removeCRL(crlList);
        }

        public RETURN_CODE emv_removeAllCRL()
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCRL();
        }

        /// *@} 
        /**
         @addtogroup EMVGroup 
         @{ 
         */
        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv);
        }

        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv);
        }

        /// <summary>
        /// response is a jagged array, filled by the forwarded call as a set of separate byte
        /// arrays.
        /// </summary>
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveAIDList(ref response);
        }

        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveAIDList(ref response);
        }

        /// <summary>
        /// capk goes in unchanged, and key is filled through ref by the forwarded call.
        /// </summary>
        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPK(capk, ref key);
        }

        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPK(capk, ref key);
        }

        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPKList(ref keys);
        }

        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPKList(ref keys);
        }

        public RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCRLList(ref list);
        }

        /// *@} 
        /**
         @addtogroup EMVGroup 
         @{ 
         */
        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveTerminalData(ref tlv);
        }

        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTerminalData(ref tlv);
        }

        /// <summary>
        /// name and tlv are forwarded unchanged. No TLV parsing happens in this class.
        /// </summary>
        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_setApplicationData(name, tlv);
        }

        public RETURN_CODE ctls_setApplicationData(byte[] name, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_setApplicationData(name, tlv);
        }

        public RETURN_CODE emv_setCAPK(byte[] key)
        {
            return ZALNORIA_Device.SharedController.emv_setCAPK(key);
        }

        public RETURN_CODE ctls_setCAPK(byte[] key)
        {
            return ZALNORIA_Device.SharedController.ctls_setCAPK(key);
        }

        public RETURN_CODE emv_setCRL(byte[] list)
        {
            return ZALNORIA_Device.SharedController.emv_setCRL(list);
        }

        public RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_setTerminalData(tlv);
        }

        public RETURN_CODE ctls_setTerminalData(byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_setTerminalData(tlv);
        }
        

        /// *@} 
        /**
         @addtogroup PeripheralGroup 
         @{ 
         */
        public RETURN_CODE device_pingDevice()
        {
            return ZALNORIA_Device.SharedController.device_pingDevice();
        }

        public RETURN_CODE device_buzzer()
        {
            return ZALNORIA_Device.SharedController.device_buzzer();
        }
        
        /**
         \brief Control Indicator LEDs.
         
         Control one of the LEDs on the device.
         
         \param indexLED
         determines which LED you want to control.
         \param control
         determines whether you want to turn the LED on or off.
         */

        public RETURN_CODE device_controlLED(byte indexLED, byte control)
        {
            // The caller's indexLED and control are sent along with two fixed 500 values, so this
            // wrapper has no way to pass other values for those last two parameters.
            return ZALNORIA_Device.SharedController.device_controlLED(indexLED, control, 500, 500);
        }

        /// <summary>
        /// values is forwarded as one byte array, and its layout is not checked here.
        /// </summary>
        public RETURN_CODE device_controlUserInterface(Byte[] values)
        {
            return ZALNORIA_Device.SharedController.device_controlUserInterface(values);
        }

        /// <summary>
        /// command, subCommand and data are sent as given, and the reply comes back through
        /// response.
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP2(Byte command, Byte subCommand, Byte[] data, ref Byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response);
        }

        /// *@} 
        /**
         @addtogroup CTLSGroup 
         @{ 
         */
        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv)
        {
            // group is an int forwarded unchanged, and its range is not checked here.
            return ZALNORIA_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv);
        }

        public RETURN_CODE ctls_removeConfigurationGroup(int group)
        {
            return ZALNORIA_Device.SharedController.ctls_removeConfigurationGroup(group);
        }

        public RETURN_CODE ctls_getAllConfigurationGroups()
        {
            // Returns only a status; this wrapper has no parameter through which group content
            // could come back.
            return ZALNORIA_Device.SharedController.ctls_getAllConfigurationGroups();
        }
        /// *@} 
        /**
         @addtogroup PeripheralGroup 
         @{ 
         */
        public RETURN_CODE device_setBurstMode(Byte mode)
        {
            // mode is passed as a raw byte, with no check of allowed values here.
            return ZALNORIA_Device.SharedController.device_setBurstMode(mode);
        }

        public RETURN_CODE device_setPollMode(Byte mode)
        {
            return ZALNORIA_Device.SharedController.device_setPollMode(mode);
        }

        /// <summary>
        /// index, enabled, merchantID and merchantURL go through unchanged. No range or null checks
        /// happen in this class.
        /// </summary>
        public RETURN_CODE device_setMerchantRecord(int index, bool enabled, string merchantID, string merchantURL)
        {
            return ZALNORIA_Device.SharedController.device_setMerchantRecord(index,enabled, merchantID, merchantURL);
        }

        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
        }
        
        public RETURN_CODE icc_powerOffICC()
        {
            return ZALNORIA_Device.SharedController.icc_powerOffICC();
        }

        /// <summary>
        /// ATR is filled through ref by the forwarded power-on call. The matching power-off call
        /// takes no arguments.
        /// </summary>
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            return ZALNORIA_Device.SharedController.icc_powerOnICC(ref ATR);
        }

        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response);
        }

        /// <summary>
        /// The bool is forwarded as given. This class keeps no record of whether pass-through is
        /// on.
        /// </summary>
        public RETURN_CODE device_enablePassThrough(bool enablePassThrough)
        {
            return ZALNORIA_Device.SharedController.device_enablePassThrough(enablePassThrough);
        }
        /// <summary>
        /// Makes no device call. The text comes from errorCode.getErrorString for the given code.
        /// </summary>
        public String device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }

    }
}
