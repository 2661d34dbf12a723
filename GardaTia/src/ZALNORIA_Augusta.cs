/*
 * Gives an Augusta card reader on USB a single access object. Reading SharedController creates the
 * one instance under a lock, probes for the reader if Profile has not initialized it, tries NGA
 * protocol variants before KB variants, and records the found type, interface and protocol on
 * ZALNORIA_Device. Most other methods pass their arguments unchanged to
 * ZALNORIA_Device.SharedController and return its result, and a few static ones call
 * ZALNORIA_Device directly. The isAlternate flag of the Augusta USB comm object from Profile picks
 * the key-status call and decides whether the DRS, backdoor-key and self-check commands are sent
 * at all. In this class only the SharedController getter sets the device type, so callers read it
 * before issuing commands.
 */
using System;
using System.Threading;

namespace GardaTia
{
    /// <summary>
    /// Facade over the shared ZALNORIA_Device controller. Every instance method forwards to
    /// ZALNORIA_Device.SharedController, so the active device type must already be Augusta when a
    /// command is issued, which reading SharedController arranges.
    /// </summary>
    public sealed class ZALNORIA_Augusta
    {
        //Because the constructor is private, this must be the only instance in the program.
        private static volatile ZALNORIA_Augusta sharedController;
        /// <summary>
        /// Lock object used only by the SharedController getter to guard creation of the instance;
        /// it is never replaced, so every thread locks the same object.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// The private constructor should not be used. This class is a singleton.
        /// Please use ZALNORIA_Augusta.SharedController instead.
        /// </summary>
        private ZALNORIA_Augusta()
        {
        }

        /// <summary>
        /// This Singleton can only have one instance and be assured of thread safety.
        /// </summary>
        public static ZALNORIA_Augusta SharedController
        {
            // Runs in two stages on every read: it makes sure the instance exists, then makes sure
            // the Augusta USB connection is initialized and registered as the active device type.
            // It returns the instance in every path, even when no reader answered any probe.
            get
            {
                // Fast path: once the instance exists, reads skip the lock entirely, and the
                // volatile field lets other threads see the stored reference.
                if (sharedController == null)
                {
                    // Only threads that found the field null on the fast path wait here.
                    lock (syncRoot)
                    {
                        // Second check inside the lock: a thread that waited while another thread
                        // created the instance sees it here and does not build a second one.
                        if (sharedController == null)
                            sharedController = new ZALNORIA_Augusta();
                    }
                }

                ZALNORIA_Device.getDeviceType();

                // Probing happens only while Profile reports Augusta on USB as uninitialized;
                // after a successful probe later reads take the else-if branch and only refresh
                // the device type from the stored comm object.
                if (!Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {

                    // The last two arguments are the SRED and alternate flags. The three NGA
                    // probes cover plain, SRED only and alternate only, and no probe sets both
                    // flags.
                    bool foundNGA = Profile.initializeDeviceUSB
                                            (ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA
                                             , DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB
                                             , DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA
                                             , false //sred
                                             , false); //alternate

                    // Runs even when the plain NGA probe already succeeded, because each result is
                    // stored in its own variable before any of them is tested.
                    bool foundNGA_SRED = Profile.initializeDeviceUSB
                                            (ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA
                                             , DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB
                                             , DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA
                                             , true //sred
                                             , false); //alternate

                    // Example: a reader that answers only the alternate probe gives foundNGA
                    // false, foundNGA_SRED false and foundNGA_Alternate true, so the test below
                    // passes and the KB probes are skipped.
                    bool foundNGA_Alternate = Profile.initializeDeviceUSB
                                            (ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA
                                             , DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB
                                             , DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA
                                             , false //sred
                                             , true); //alternate

                    // Any one successful NGA variant is enough, and all three probes have already
                    // run by this point.
                    if(foundNGA || foundNGA_SRED || foundNGA_Alternate)
                    {
                        // set property for native code switching for single device instance
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
                        {
                            // Whichever NGA variant succeeded, the protocol recorded here is NGA;
                            // the SRED and alternate flags are not passed to setDeviceType.
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                        }

                        // The Connected callback goes out even when the device type was already
                        // Augusta and setDeviceType was skipped; its data arguments are null and
                        // its code is success.
                        ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);

                        // Returning here keeps the KB probes from running once an NGA reader is
                        // found.
                        return sharedController;
                    }

                    // Reached only when none of the three NGA probes succeeded. KB is tried plain
                    // and with SRED, and there is no alternate KB probe.
                    bool foundKB = Profile.initializeDeviceUSB
                                            (ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA
                                             , DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB
                                             , DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB
                                             , false //sred
                                             , false); //alternate

                    // Like the NGA probes, this runs even when the plain KB probe already
                    // succeeded.
                    bool foundKB_SRED = Profile.initializeDeviceUSB
                                            (ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA
                                             , DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB
                                             , DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB
                                             , true //sred
                                             , false); //alternate

                    // Either KB variant registers the reader with the KB protocol and sends the
                    // same Connected callback as the NGA path.
                    if (foundKB || foundKB_SRED)
                    {
                        // set property for native code switching for single device instance
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
                        {
                            // A KB connection is recorded with the KB protocol it was found with.
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB);
                        }

                        // Same callback as the NGA path, so a listener cannot tell from the
                        // arguments which protocol was found.
                        ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);

                        // Returning here skips the shared return below, which otherwise covers the
                        // no-reader case and the already-initialized case.
                        return sharedController;
                    }
                }
                else if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // set property for native code switching for single device instance
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, Profile.getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB).getDeviceConnection(), Profile.getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB).getDeviceProtocol());
                }

                // Reached either after the already-initialized branch refreshed the device type,
                // or after all five probes failed. In the second case no Connected callback is
                // sent and no device type is set, so a non-null result does not show that a reader
                // is present.
                return sharedController;
            }
        }

        /// <summary>
        /// Static because the callback lives on the shared ZALNORIA_Device, so it is shared with
        /// the other reader class too.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            // Static, so a callback can be registered before SharedController is ever read and
            // before any probe sends the Connected callback.
            ZALNORIA_Device.setCallback(my_Callback);
        }

        /// <summary>
        /// Overload taking a native callback pointer and a SynchronizationContext, both handed
        /// unchanged to ZALNORIA_Device.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        /// <summary>
        /// Static like the callback setters, so it can be set without first reading
        /// SharedController.
        /// </summary>
        public static void emv_autoAuthenticate(bool authenticate)
        {
            ZALNORIA_Device.emv_autoAuthenticate(authenticate);
        }

        /// <summary>
        /// Static pass-through to ZALNORIA_Device, also usable without an instance.
        /// </summary>
        public static void emv_allowFallback(bool allow)
        {
            ZALNORIA_Device.emv_allowFallback(allow);
        }

        /// <summary>
        /// Reads ZALNORIA_Device.SharedController directly rather than this class's getter, so no
        /// USB probing or device-type switch happens on this call.
        /// </summary>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        /// <summary>
        /// Like the other EMV calls, it forwards to the shared device controller and returns its
        /// code unchanged.
        /// </summary>
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            return ZALNORIA_Device.SharedController.emv_authenticateTransaction(updatedTLV);
        }

        /// <summary>
        /// Takes the host response fields as raw arrays and passes them along without any checks
        /// here.
        /// </summary>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv);
        }

        /// <summary>
        /// The LCD, PIN and MSR callback responses below all forward the caller's answer unchanged
        /// to the shared controller.
        /// </summary>
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseLCD(type, selection);
        }

        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN);
        }
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseMSR(MSR);
        }
        public RETURN_CODE emv_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.emv_cancelTransaction();
        }
        /// <summary>
        /// The result string comes back through the ref parameter. Whether it is assigned on a
        /// failure code depends on the shared controller.
        /// </summary>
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
        /// The tag list and the ref transaction data object go through as given.
        /// </summary>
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
        public RETURN_CODE emv_removeTerminalData()
        {
            return ZALNORIA_Device.SharedController.emv_removeTerminalData();
        }
        /// <summary>
        /// The AID list comes back as a jagged array through the ref parameter.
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
        /// Name and TLV are forwarded as raw bytes, with no length or format check in this class.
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
        /// The model and serial number getters fill the ref string and return the controller's
        /// code.
        /// </summary>
        public RETURN_CODE config_getModelNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getModelNumber(ref response);
        }
        public RETURN_CODE config_getSerialNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
        }
        /// <summary>
        /// Returns a bool rather than a RETURN_CODE, and forwards to setCmdTimeOutDuration on the
        /// controller, a differently named method.
        /// </summary>
        public bool config_setCmdTimeOutDuration(int newTimeOut)
        {
            return ZALNORIA_Device.SharedController.setCmdTimeOutDuration(newTimeOut);
        }
        /// <summary>
        /// firmwareControlICCLED defaults to false, so a caller who passes only the MSR flag also
        /// sends false for ICC.
        /// </summary>
        public RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = false)
        {
            return ZALNORIA_Device.SharedController.config_setLEDController(firmwareControlMSRLED, firmwareControlICCLED);
        }
        /// <summary>
        /// Both flags are written back through ref parameters.
        /// </summary>
        public RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED)
        {
            return ZALNORIA_Device.SharedController.config_getLEDController(ref firmwareControlMSRLED, ref firmwareControlICCLED);
        }
        public RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
        {
            return ZALNORIA_Device.SharedController.config_setBeeperController(firmwareControlBeeper);
        }
        public RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
        {
            return ZALNORIA_Device.SharedController.config_getBeeperController(ref firmwareControlBeeper);
        }
        /// <summary>
        /// controlMode and interval go to the controller unchanged, with no range check here.
        /// </summary>
        public RETURN_CODE device_controlLED_ICC(int controlMode, int interval)
        {
            return ZALNORIA_Device.SharedController.device_controlLED_ICC(controlMode, interval);
        }
        public RETURN_CODE device_controlBeep(int index, int frequency, int duration)
        {
            return ZALNORIA_Device.SharedController.device_controlBeep(index, frequency, duration);
        }
        /// <summary>
        /// Both intervals default to 500 when omitted.
        /// </summary>
        public RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500)
        {
            return ZALNORIA_Device.SharedController.device_controlLED(indexLED, control, intervalOn, intervalOff);
        }
        public RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
        {
            return ZALNORIA_Device.SharedController.config_setEncryptionControl(msr, icc);
        }
        public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            return ZALNORIA_Device.SharedController.config_getEncryptionControl(ref msr, ref icc);
        }
        /// <summary>
        /// newFormat tells the caller which layout the status bytes use. Example: with an Augusta
        /// USB comm whose isAlternate is true, newFormat becomes true and device_getKeyStatus_new
        /// fills status; otherwise newFormat is false and the older call is used.
        /// </summary>
        public RETURN_CODE device_getKeyStatus(ref bool newFormat, ref byte[] status)
        {
            if (device_isTTK())
            {
                // newFormat is set before the controller call, so it reflects the branch chosen
                // even if that call returns an error.
                newFormat = true;
                return ZALNORIA_Device.SharedController.device_getKeyStatus_new(ref status);
            }
            // This branch is also taken when Profile has no Augusta USB comm object, since
            // device_isTTK then returns false.
            newFormat = false;
            return ZALNORIA_Device.SharedController.device_getKeyStatus(ref status);
        }
        public RETURN_CODE device_setDateTime()
        {
            return ZALNORIA_Device.SharedController.device_setDateTime();
        }
        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
        }
        /// <summary>
        /// Without the alternate flag the method returns COMMAND_UNAVAILABLE without contacting the
        /// controller, and codeDRS is left as the caller passed it.
        /// </summary>
        public RETURN_CODE device_getDRS(ref byte[] codeDRS)
        {
            if (!device_isTTK())
            {
                return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
            }
            return ZALNORIA_Device.SharedController.device_getDRS(ref codeDRS);
        }
        /// <summary>
        /// Gated by the same device_isTTK check as device_getDRS, and fails the same way.
        /// </summary>
        public RETURN_CODE device_verifyBackdoorKey()
        {
            if (!device_isTTK())
            {
                return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
            }
            return ZALNORIA_Device.SharedController.device_verifyBackdoorKey();
        }
        /// <summary>
        /// The same gate applies to the self check.
        /// </summary>
        public RETURN_CODE device_selfCheck()
        {
            if (!device_isTTK())
            {
                return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
            }
            return ZALNORIA_Device.SharedController.device_selfCheck();
        }
        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }
        /// <summary>
        /// Static, so the version can be read without creating the instance or probing for a
        /// reader.
        /// </summary>
        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }
        /// <summary>
        /// Does not touch the device; it only maps the code to text through
        /// errorCode.getErrorString.
        /// </summary>
        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }
        public RETURN_CODE device_rebootDevice()
        {
            return ZALNORIA_Device.SharedController.device_rebootDevice();
        }
        /// <summary>
        /// The command string and calcLRC flag are forwarded as given, and the reply comes back
        /// through response.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }
        /// <summary>
        /// Shortcut for device_controlLED with LED index fixed at 1, using the same default
        /// intervals of 500.
        /// </summary>
        public RETURN_CODE device_controlLED_MSR(byte control, int intervalOn = 500, int intervalOff = 500)
        {
            return ZALNORIA_Device.SharedController.device_controlLED(1, control, intervalOn, intervalOff);
        }
        /// <summary>
        /// withNotification is passed through, and icc_getFunctionStatus reports the stored state
        /// back.
        /// </summary>
        public RETURN_CODE icc_enable(bool withNotification)
        {
            return ZALNORIA_Device.SharedController.icc_enable(withNotification);
        }
        public RETURN_CODE icc_disable()
        {
            return ZALNORIA_Device.SharedController.icc_disable();
        }
        public RETURN_CODE icc_getFunctionStatus(ref bool enabled, ref bool withNotification)
        {
            return ZALNORIA_Device.SharedController.icc_getFunctionStatus(ref enabled, ref withNotification);
        }
        /// <summary>
        /// The APDU is given as a string and passed unchanged. The response bytes come back through
        /// the ref array.
        /// </summary>
        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response);
        }
        public RETURN_CODE icc_exchangeEncryptedAPDU(string c_APDU, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.icc_exchangeEncryptedAPDU(c_APDU, ref response);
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
        public RETURN_CODE icc_powerOffICC()
        {
            return ZALNORIA_Device.SharedController.icc_powerOffICC();
        }
        /// <summary>
        /// The ATR returned on power-on comes back through the ref array.
        /// </summary>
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
        /// <summary>
        /// withNotification defaults to false when only the buffer mode is given.
        /// </summary>
        public RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false)
        {
            return ZALNORIA_Device.SharedController.msr_captureMode(isBufferMode, withNotification);
        }
        public RETURN_CODE msr_disable()
        {
            return ZALNORIA_Device.SharedController.msr_disable();
        }
        public RETURN_CODE msr_getFunctionStatus(ref bool enabled, ref bool isBufferMode, ref bool withNotification)
        {
            return ZALNORIA_Device.SharedController.msr_getFunctionStatus(ref enabled, ref isBufferMode, ref withNotification);
        }
        /// <summary>
        /// Forwards the keyboard-mode flag unchanged to the controller, which handles the switch.
        /// </summary>
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)
        {
            return ZALNORIA_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode);
        }
        public RETURN_CODE msr_getClearPANID(ref byte value)
        {
            return ZALNORIA_Device.SharedController.msr_getClearPANID(ref value);
        }
        public RETURN_CODE msr_getExpirationMask(ref byte value)
        {
            return ZALNORIA_Device.SharedController.msr_getExpirationMask(ref value);
        }
        public RETURN_CODE msr_getSwipeEncryption(ref byte encryption)
        {
            return ZALNORIA_Device.SharedController.msr_getSwipeEncryption(ref encryption);
        }
        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option)
        {
            return ZALNORIA_Device.SharedController.msr_getSwipeForcedEncryptionOption(ref option);
        }
        public RETURN_CODE msr_getSwipeMaskOption(ref byte option)
        {
            return ZALNORIA_Device.SharedController.msr_getSwipeMaskOption(ref option);
        }
        public RETURN_CODE msr_RetrieveWhiteList(ref byte[] value)
        {
            return ZALNORIA_Device.SharedController.msr_RetrieveWhiteList(ref value);
        }
        /// <summary>
        /// This overload returns a single byte; the next one, for the same setting byte, returns a
        /// byte array.
        /// </summary>
        public RETURN_CODE msr_getSetting(byte setting, ref byte value)
        {
            return ZALNORIA_Device.SharedController.msr_getSetting(setting, ref value);
        }
        public RETURN_CODE msr_getSetting(byte setting, ref byte[] value)
        {
            return ZALNORIA_Device.SharedController.msr_getSetting(setting, ref value);
        }
        /// <summary>
        /// Single-byte and byte-array overloads mirror the two getters above.
        /// </summary>
        public RETURN_CODE msr_setSetting(byte setting, byte value)
        {
            return ZALNORIA_Device.SharedController.msr_setSetting(setting, value);
        }
        public RETURN_CODE msr_setSetting(byte setting, byte[] value)
        {
            return ZALNORIA_Device.SharedController.msr_setSetting(setting, value);
        }
        public RETURN_CODE msr_setClearPANID(byte value)
        {
            return ZALNORIA_Device.SharedController.msr_setClearPANID(value);
        }
        public RETURN_CODE msr_setExpirationMask(bool mask)
        {
            return ZALNORIA_Device.SharedController.msr_setExpirationMask(mask);
        }
        public RETURN_CODE msr_setSwipeEncryption(byte encryption)
        {
            return ZALNORIA_Device.SharedController.msr_setSwipeEncryption(encryption);
        }
        /// <summary>
        /// The four track flags are passed positionally, so their order must match the controller's
        /// parameters.
        /// </summary>
        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0)
        {
            return ZALNORIA_Device.SharedController.msr_setSwipeForcedEncryptionOption(track1, track2, track3, track3card0);
        }
        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3)
        {
            return ZALNORIA_Device.SharedController.msr_setSwipeMaskOption(track1, track2, track3);
        }
        /// <summary>
        /// The white list and its MAC are forwarded together, with no check in this class.
        /// </summary>
        public RETURN_CODE msr_setWhiteList(byte[] value, byte[] MAC)
        {
            return ZALNORIA_Device.SharedController.msr_setWhiteList(value, MAC);
        }
        /// <summary>
        /// timeout is passed through as given. Cancelling uses msr_cancelMSRSwipe.
        /// </summary>
        public RETURN_CODE msr_startMSRSwipe(int timeout)
        {
            return ZALNORIA_Device.SharedController.msr_startMSRSwipe(timeout);
        }
        public RETURN_CODE msr_cancelMSRSwipe()
        {
            return ZALNORIA_Device.SharedController.msr_cancelMSRSwipe();
        }
        /// <summary>
        /// Only stores the BDK string on ZALNORIA_Device; nothing is sent to the reader, so success
        /// is always returned.
        /// </summary>
        public RETURN_CODE device_setAugustaBDK(string BDK)
        {
            // Any string is accepted, including null or empty, and it replaces whatever value was
            // stored before.
            ZALNORIA_Device.Augusta_BDK = BDK;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Returns false when Profile has no Augusta USB comm object, instead of throwing.
        /// Otherwise it reports that object's isSRED flag.
        /// </summary>
        public bool device_isSRED()
        {
            return Profile.getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB) != null && Profile.getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB).isSRED;
        }
        /// <summary>
        /// True only when the Augusta USB comm object exists and its isAlternate flag is set. This
        /// single check picks the key-status format and gates the DRS, backdoor-key and self-check
        /// commands.
        /// </summary>
        private bool device_isTTK()
        {
            return Profile.getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB) != null && Profile.getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB).isAlternate;
        }
    }
}
