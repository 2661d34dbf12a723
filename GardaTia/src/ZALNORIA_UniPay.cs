/*
 * Exposes the UniPay reader as one lazily created instance. Its getter also brings the device up
 * over USB with the NGA protocol and makes it the active device type. Instance methods forward
 * unchanged to ZALNORIA_Device.SharedController, so the connection checks run only when a caller
 * fetches the instance, not on each forwarded call. The static callback setters and SDK_Version
 * need no instance, so calling them starts no USB connection.
 */
using System;

namespace GardaTia
{
    /// <summary>
    /// One access point for the UniPay reader, reached only through SharedController. Every
    /// instance method forwards to ZALNORIA_Device.SharedController, so the call goes to whichever
    /// device type is currently set.
    /// </summary>
    public sealed class ZALNORIA_UniPay
    {
        /// <summary>
        /// Guards only the first creation of the instance. The device checks that follow it in the
        /// getter run without the lock.
        /// </summary>
        static object syncRoot = new object();
        /// <summary>
        /// Marked volatile so that the unlocked null check in the getter sees a fully built
        /// instance written by another thread.
        /// </summary>
        private static volatile ZALNORIA_UniPay sharedController = null;

        private ZALNORIA_UniPay()
        {
        }

        /// <summary>
        /// Every path returns the same instance; the paths differ only in side effects. If UniPay
        /// is already active, nothing else happens. If the USB device is not yet initialized, it is
        /// tried twice, once with the last flag false and once with it true, and success on either
        /// switches the type and sends a Connected callback. If the device was already initialized,
        /// only the type is switched and no callback is sent.
        /// </summary>
        public static ZALNORIA_UniPay SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new ZALNORIA_UniPay();
                        }
                    }
                }

                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY) return sharedController;

                if (!Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {

                    // Both attempts always run, because each result is stored before the check.
                    // The second attempt is made even when the first succeeds.
                    bool found = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);
                    bool foundAlternate = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, true);
                    // When neither attempt succeeds, control falls through to the final return and
                    // the active device type stays as it was.
                    if (found || foundAlternate)
                    {
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                        }
                        // Sent only after an initialization made in this getter, never when the
                        // device was initialized earlier.
                        ZALNORIA_Device.sendCallback(GardaTia.DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        return sharedController;
                    }

                }
                else if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // Reached when the USB device is already initialized but another type is
                    // active. The type is switched back without a Connected callback.
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                }

                return sharedController;
            }
        }


        /// <summary>
        /// The callback is stored on ZALNORIA_Device, so it is shared by every reader class, not
        /// kept per model.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }

        /// <summary>
        /// This overload hands over a native callback pointer together with the
        /// SynchronizationContext that ZALNORIA_Device is given with it.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }
        public RETURN_CODE device_getBootloaderVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getBootloaderVersion(ref response);
        }
        /// <summary>
        /// Static and forwarded to ZALNORIA_Device.SDK_Version, so reading the version never runs
        /// the getter or touches the USB device.
        /// </summary>
        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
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
        /// Unlike the other methods, this returns a bool, taken straight from
        /// setCmdTimeOutDuration. newTimeOut is not checked here.
        /// </summary>
        public bool config_setCmdTimeOutDuration(int newTimeOut)
        {
            return ZALNORIA_Device.SharedController.setCmdTimeOutDuration(newTimeOut);
        }

        public RETURN_CODE device_getBatteryVoltage(ref string voltage)
        {
            return ZALNORIA_Device.SharedController.device_getBatteryVoltage(ref voltage);
        }

        public RETURN_CODE device_rebootDevice()
        {
            return ZALNORIA_Device.SharedController.device_rebootDevice();
        }

        /// <summary>
        /// calcLRC is passed through unchanged. Whether an LRC is added to cmd is decided by
        /// ZALNORIA_Device.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand( cmd,  calcLRC,  ref response);
        }
        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
        }

        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response);
        }
        public RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn)
        { 
            return ZALNORIA_Device.SharedController.icc_getAPDU_KSN(ref ksn);
        }
        public RETURN_CODE icc_getICCReaderStatus(ref Byte status)
        { 
            return ZALNORIA_Device.SharedController.icc_getICCReaderStatus(ref status);
        }
        public RETURN_CODE icc_getKeyFormatForICCDUKPT(ref Byte format)
        { 
            return ZALNORIA_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref format);
        }
        public RETURN_CODE icc_getKeyTypeForICCDUKPT(ref Byte type)
        { 
            return ZALNORIA_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref type);
        }
        public RETURN_CODE icc_powerOffICC()
        {
            return ZALNORIA_Device.SharedController.icc_powerOffICC();
        }
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            return ZALNORIA_Device.SharedController.icc_powerOnICC(ref ATR);
        }
        public RETURN_CODE icc_setKeyFormatForICCDUKPT(Byte encryption)
        {
            return ZALNORIA_Device.SharedController.icc_setKeyFormatForICCDUKPT(encryption);
        }
        public RETURN_CODE icc_setKeyTypeForICCDUKPT(Byte encryption)
        {
            return ZALNORIA_Device.SharedController.icc_setKeyTypeForICCDUKPT(encryption);
        }

        public RETURN_CODE msr_cancelMSRSwipe()
        {
            return ZALNORIA_Device.SharedController.msr_cancelMSRSwipe();
        }
        public RETURN_CODE msr_getClearPANID(ref Byte value)
        {
            return ZALNORIA_Device.SharedController.msr_getClearPANID(ref value);
        }
        public RETURN_CODE msr_getExpirationMask(ref Byte value)
        {
            return ZALNORIA_Device.SharedController.msr_getExpirationMask(ref value);
        }
        public RETURN_CODE msr_getSwipeEncryption(ref Byte encryption)
        {
            return ZALNORIA_Device.SharedController.msr_getSwipeEncryption(ref encryption);
        }
        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref Byte option)
        {
            return ZALNORIA_Device.SharedController.msr_getSwipeForcedEncryptionOption(ref option);
        }
        public RETURN_CODE msr_getSwipeMaskOption(ref Byte option)
        {
            return ZALNORIA_Device.SharedController.msr_getSwipeMaskOption(ref option);
        }

        public RETURN_CODE msr_setClearPANID(Byte value)
        {
            return ZALNORIA_Device.SharedController.msr_setClearPANID(value);
        }
        /// <summary>
        /// Takes a bool, while msr_getExpirationMask returns a Byte. Any conversion between the two
        /// is left to ZALNORIA_Device.
        /// </summary>
        public RETURN_CODE msr_setExpirationMask(bool mask)
        {
            return ZALNORIA_Device.SharedController.msr_setExpirationMask(mask);
        }
        public RETURN_CODE msr_setSwipeEncryption(Byte encryption)
        {
            return ZALNORIA_Device.SharedController.msr_setSwipeEncryption(encryption);
        }
        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0)
        {
            return ZALNORIA_Device.SharedController.msr_setSwipeForcedEncryptionOption(track1, track2, track3, track3card0);
        }
        /// <summary>
        /// setting and value are raw bytes passed on unchanged. This class enforces no range of
        /// valid settings.
        /// </summary>
        public RETURN_CODE msr_setSetting(byte setting, byte value)
        {
            return ZALNORIA_Device.SharedController.msr_setSetting(setting, value);
        }
        public RETURN_CODE msr_getSetting(byte setting, ref byte value)
        {
            return ZALNORIA_Device.SharedController.msr_getSetting(setting, ref value);
        }
        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3)
        {
            return ZALNORIA_Device.SharedController.msr_setSwipeMaskOption(track1, track2, track3);
        }
        /// <summary>
        /// timeout is handed over unchanged. This method only forwards and checks nothing itself.
        /// </summary>
        public RETURN_CODE msr_startMSRSwipe(int timeout)
        {
            return ZALNORIA_Device.SharedController.msr_startMSRSwipe(timeout);
        }

    }
}
