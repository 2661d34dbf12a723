/*
 * Exposes the PIN pad as a singleton whose instance commands pass through to
 * ZALNORIA_Device.SharedController, while its static methods choose, open and close the link.
 * useSerialPort and useUSB make the pad the active device in ZALNORIA_Device with the NGA
 * protocol. closeSerialPort and closeUSB release the pad and clear the active device, and the
 * SharedController getter selects the pad over USB when another device is active. ZALNORIA_Device
 * keeps one active device type, connection type and protocol. Selection must therefore happen
 * before commands, and a close clears it for every caller.
 */
using System;

namespace GardaTia
{
    /// <summary>
    /// Facade for the PIN pad with display. It uses the NGA protocol, and its instance commands
    /// forward to the shared ZALNORIA_Device controller.
    /// </summary>
    public sealed class ZALNORIA_L100
    {
        /// <summary>
        /// Guards only the first creation of the instance in the SharedController getter.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Volatile, so the getter's unlocked null test sees a completed instance once another
        /// thread has stored it.
        /// </summary>
        private static volatile ZALNORIA_L100 sharedController = null;
        /// <summary>
        /// Private, so instances come only from SharedController.
        /// </summary>
        private ZALNORIA_L100() { }
        /// <summary>
        /// An already open serial link for the pad returns true at once without comparing port or
        /// isSRED. Otherwise opening goes to ZALNORIA_Device with NGA, and its result is returned.
        /// </summary>
        public static Boolean useSerialPort(int port, Boolean isSRED)
        {
            if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100 && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;

            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, port, isSRED);
        }



        /// <summary>
        /// Baud variant with the same early return; baud is only forwarded.
        /// </summary>
        public static Boolean useSerialPort(int port, int baud, Boolean isSRED)
        {
            if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100 && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;

            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, port, baud, isSRED);
        }


        public static Boolean useUSB()
        {

            // Read once for both tests below.
            var deviceType = ZALNORIA_Device.getDeviceType();
            if (deviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100 && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                return true;

            // The pad is already initialized on USB but something else is active, so only the
            // active type is switched, with no Connected callback. When the active type is NONE,
            // as after closeUSB, this branch is skipped and full initialization runs.
            if (deviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE && Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
            {
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                return true;
            }

            // Two attempts differing only in the fifth argument; both always run because they are
            // separate statements, and either success is enough.
            bool initIpad = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);
            bool initMFiExt = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, true);

            if (initIpad || initMFiExt)
            {
                // Only the device type is compared before setDeviceType, not the connection type.
                if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100)
                {
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                }

                // Connected is sent only after a fresh initialization; the early returns send
                // none.
                ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                return true;
            }

            // Neither attempt succeeded, so no type switch or callback is made here.
            return false;
        }


        /// <summary>
        /// Returns false and does nothing when the pad is not the active device, or when it is
        /// active over USB rather than serial.
        /// </summary>
        public static Boolean closeSerialPort()
        {
            if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100)
                return false;

            if (ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                // The port is closed before the active type is cleared, so ZALNORIA_Device still
                // names the pad while Profile closes it.
                Profile.closeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL);
                // Resets the shared selection to NONE with unknown interface and protocol; since
                // the state is static in ZALNORIA_Device, every other reader of it sees the
                // change.
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                return true;
            }

            return false;
        }


        /// <summary>
        /// USB counterpart of closeSerialPort: it returns false unless the pad is active on USB.
        /// </summary>
        public static Boolean closeUSB()
        {
            if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100)
                return false;

            if (ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                // Example: with the pad active on USB, closeUSB closes it, sets NONE and returns
                // true; a second call then returns false at the device-type check.
                Profile.closeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                return true;
            }

            return false;
        }


        public static ZALNORIA_L100 SharedController
        {
            get {

                // Double-checked creation under syncRoot; the inner test stops a second instance
                // from being created when two threads both saw null.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new ZALNORIA_L100();
                        }
                    }
                }

                // The pad active on any link, serial or USB, returns the instance without
                // switching.
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100)
                    return sharedController;

                // Not initialized on USB, so one initialization attempt is made with both trailing
                // flags false, unlike the two attempts in useUSB.
                if (!(Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)))
                {
                    if (Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false))
                    {
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                        }

                        // Connected is raised from inside the property read.
                        ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);

                        return sharedController;
                    }

                }
                else
                {
                    // The pad is already initialized on USB while another device is active, so the
                    // getter switches back without reinitializing and with no callback.
                    if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                    {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                    }
                }

                // Also reached when the single initialization attempt fails. In that case the
                // instance is returned anyway and this getter does not switch the active device.
                return sharedController;
            }
        }


        /// <summary>
        /// Static, so a callback can be set before any link is opened; it is stored through
        /// ZALNORIA_Device, not in this class.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }


        /// <summary>
        /// Native pointer overload; the pointer and context go to ZALNORIA_Device unchanged.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }




        public RETURN_CODE device_getFirmwareVersion(ref String response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }




        /// <summary>
        /// Static and independent of which device is selected.
        /// </summary>
        public static String SDK_Version()
        {

            return ZALNORIA_Device.SDK_Version();

        }


        /// <summary>
        /// cmd, calcLRC and response pass through unchanged.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(String cmd, Boolean calcLRC, ref Byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }




        public RETURN_CODE config_getModelNumber(ref String response)
        {
            return ZALNORIA_Device.SharedController.config_getModelNumber(ref response);
        }




        public RETURN_CODE config_getSerialNumber(ref String response)
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
        }





        /// <summary>
        /// Returns a Boolean rather than a RETURN_CODE, matching the underlying
        /// setCmdTimeOutDuration, which is not a config_ method; newTimeOut is not range-checked
        /// here.
        /// </summary>
        public Boolean config_setCmdTimeOutDuration(int newTimeOut)
        {
            return ZALNORIA_Device.SharedController.setCmdTimeOutDuration(newTimeOut);
        }




        /// <summary>
        /// All four arguments are forwarded. The signature has no ref output, so only the return
        /// code comes back through this method.
        /// </summary>
        public RETURN_CODE pin_getEncryptedPIN(int keyType, String PAN, String message, int timeout)
        {
            return ZALNORIA_Device.SharedController.pin_getEncryptedPIN(keyType, PAN, message, timeout);
        }




        public RETURN_CODE pin_getFunctionKey(int timeout)
        {
            return ZALNORIA_Device.SharedController.pin_getFunctionKey(timeout);
        }




        public RETURN_CODE pin_sendBeep(int frequency, int duration)
        {
            return ZALNORIA_Device.SharedController.pin_sendBeep(frequency, duration);
        }


        public RETURN_CODE device_rebootDevice()
        {
            return ZALNORIA_Device.SharedController.device_rebootDevice();
        }




        public RETURN_CODE pin_cancelPINEntry()
        {
            return ZALNORIA_Device.SharedController.pin_cancelPINEntry();
        }




        public RETURN_CODE device_getKeyStatus(ref Byte[] status)
        {
            return ZALNORIA_Device.SharedController.device_getKeyStatus(ref status);
        }




        /// <summary>
        /// minLen, maxLen and timeout are forwarded without any checks in this class.
        /// </summary>
        public RETURN_CODE pin_promptForKeyInput(int messageID, int languageID, Boolean maskInput, int minLen, int maxLen, int timeout)
        {
            return ZALNORIA_Device.SharedController.pin_promptForKeyInput(messageID, languageID, maskInput, minLen, maxLen, timeout);
        }




        public RETURN_CODE pin_promptForAmountInput(int messageID, int languageID, int minLen, int maxLen, int timeout)
        {
            return ZALNORIA_Device.SharedController.pin_promptForAmountInput(messageID, languageID, minLen, maxLen, timeout);
        }



        public RETURN_CODE device_setSleepModeTime(int time)
        {
            return ZALNORIA_Device.SharedController.device_setSleepModeTime(time);
        }




        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
        }




        public RETURN_CODE device_enterStopMode()
        {
            return ZALNORIA_Device.SharedController.device_enterStopMode();
        }




        /// <summary>
        /// Takes no date or time arguments.
        /// </summary>
        public RETURN_CODE device_setDateTime()
        {
            return ZALNORIA_Device.SharedController.device_setDateTime();
        }




        /// <summary>
        /// dateTime is a ref byte array filled by ZALNORIA_Device.
        /// </summary>
        public RETURN_CODE device_getDateTime(ref Byte[] dateTime)
        {
            return ZALNORIA_Device.SharedController.device_getDateTime(ref dateTime);
        }




        public RETURN_CODE lcd_clearDisplay(int lineNumber)
        {
            return ZALNORIA_Device.SharedController.lcd_clearDisplay(lineNumber);
        }




        public RETURN_CODE lcd_clearAllLines()
        {
            return ZALNORIA_Device.SharedController.lcd_clearAllLines();
        }




        public RETURN_CODE lcd_savePrompt(int promptNumber, String prompt)
        {
            return ZALNORIA_Device.SharedController.lcd_savePrompt(promptNumber, prompt);
        }




        public RETURN_CODE lcd_displayPrompt(int promptNumber, int lineNumber)
        {
            return ZALNORIA_Device.SharedController.lcd_displayPrompt(promptNumber, lineNumber);
        }




        public RETURN_CODE lcd_displayMessage(int lineNumber, String message)
        {
            return ZALNORIA_Device.SharedController.lcd_displayMessage(lineNumber, message);
        }




        public RETURN_CODE lcd_enableBacklight(Boolean enable)
        {
            return ZALNORIA_Device.SharedController.lcd_enableBacklight(enable);
        }




        /// <summary>
        /// enabled is a ref argument filled by ZALNORIA_Device alongside the returned code.
        /// </summary>
        public RETURN_CODE lcd_getBacklightStatus(ref Boolean enabled)
        {
            return ZALNORIA_Device.SharedController.lcd_getBacklightStatus(ref enabled);
        }




        public RETURN_CODE config_setBaudRate(int baud)
        {
            return ZALNORIA_Device.SharedController.config_setBaudRate(baud);
        }




        /// <summary>
        /// baud is a ref int filled by ZALNORIA_Device.
        /// </summary>
        public RETURN_CODE config_getBaudRate(ref int baud)
        {
            return ZALNORIA_Device.SharedController.config_getBaudRate(ref baud);
        }



    }
}
