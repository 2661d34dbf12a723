/*
 * Exposes the kiosk reader as a singleton whose instance commands all pass straight through to
 * ZALNORIA_Device.SharedController; the kiosk's own code only chooses and opens the link.
 * useSerialPort and useUSB make the kiosk the active device in ZALNORIA_Device. They either open a
 * serial port with the IDG protocol or initialize over USB through Profile, and the
 * SharedController getter repeats the USB selection lazily. ZALNORIA_Device holds a single active
 * device type, connection type and protocol. A caller should therefore select the kiosk, or read
 * SharedController, before issuing commands.
 */
using System;

namespace GardaTia
{
    /// <summary>
    /// Facade for the kiosk contactless reader. Every instance command forwards to the shared
    /// ZALNORIA_Device controller, so calls act on whichever device ZALNORIA_Device currently has selected.
    /// </summary>
    public sealed class ZALNORIA_KioskIII
    {
        /// <summary>
        /// Lock object used only by the SharedController getter, to serialize creation of the
        /// single instance.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Volatile, so a thread that sees a non-null value in the getter's unlocked first check
        /// also sees a fully constructed instance; stays null until SharedController is first read.
        /// </summary>
        private static volatile ZALNORIA_KioskIII sharedController = null;
        /// <summary>
        /// Private constructor, so the SharedController getter is the only way to obtain an
        /// instance.
        /// </summary>
        private ZALNORIA_KioskIII() { }
        private static int _comPort = 1;
        /// <summary>
        /// Returns true at once when the kiosk is already the active device on a serial link; in
        /// that case the requested port and isSRED are not compared with the open link.
        /// </summary>
        public static Boolean useSerialPort(int port, Boolean isSRED)
        {
            if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;

            // Opening is delegated with the IDG protocol; the result of ZALNORIA_Device.useSerialPort
            // is returned unchanged.
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, isSRED);
        }

        /// <summary>
        /// response is a ref argument filled by ZALNORIA_Device, and the returned RETURN_CODE is
        /// passed back unchanged.
        /// </summary>
        public RETURN_CODE config_getSerialNumber(ref String response)
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
        }


        /// <summary>
        /// Same as the two-argument overload, but passes an explicit baud rate to ZALNORIA_Device.
        /// </summary>
        public static Boolean useSerialPort(int port, int baud, Boolean isSRED)
        {
            // Same early return as the two-argument overload: an open kiosk serial link counts as
            // success whatever baud is requested now.
            if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;

            // The baud value is forwarded as given, with no range check in this class.
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud, isSRED);
        }

        public static Boolean useUSB()
        {
            // The active type is read once and reused in both tests below, while the connection
            // type is read fresh each time.
            var deviceType = ZALNORIA_Device.getDeviceType();
            if (deviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII && ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                return true;

            // Another device or link is active but the kiosk was already initialized on USB: only the
            // active type is switched, with no reinitialization and no Connected callback.
            if (deviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE && Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
            {
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                return true;
            }

            // Two initialization attempts are made, differing only in the fourth argument; both
            // always run because they are separate statements and || is applied only afterwards.
            bool init121 = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);
            bool initSRED = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, true, false);

            // Either attempt succeeding counts as a connection. For example, init121 false and
            // initSRED true still selects the kiosk, fires Connected and returns true.
            if (init121 || initSRED)
            {
                // Initialization may already have changed the active type, so setDeviceType is
                // called only when it is still not the kiosk on USB.
                if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII || ZALNORIA_Device.getConnectionType() != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                {
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                }

                // Connected is sent only on this fresh-initialization path; the two early returns
                // above send no callback.
                ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);

                return true;
            }

            // Both attempts failed, so no setDeviceType call or callback is made here.
            return false;
        }

        public static ZALNORIA_KioskIII SharedController
        {
            get {

                // Double-checked creation: the unlocked test skips the lock once the instance
                // exists, and the second test inside the lock stops two threads that both saw null
                // from each creating one.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new ZALNORIA_KioskIII();
                        }
                    }
                }

                // The getter also selects the device. When the kiosk is not active it initializes
                // or switches to USB, so reading this property can change which device ZALNORIA_Device
                // talks to.
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII)
                    return sharedController;


                // Reaching here means the kiosk is not the active device at all. An active kiosk
                // on a serial link already returned above unchanged, since only the device type
                // was compared.
                if (!(Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)))
                {
                    // Same two attempts as in useUSB, differing only in the fourth argument and
                    // both always made.
                    bool init121 = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);
                    bool initSRED = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, true, false);

                    // When both initializations fail, control falls through and the instance is
                    // still returned, even though no device is connected. Commands then reach
                    // whatever device ZALNORIA_Device has active.
                    if (init121 || initSRED)
                    {
                        // Only the device type is compared before switching here, whereas useUSB
                        // also compares the connection type.
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                        }
                        // This passes a Connected notification to ZALNORIA_Device.sendCallback
                        // from within a property read.
                        ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);

                        return sharedController;
                    }
                }
                else
                {
                    // The kiosk is already initialized on USB but another device is active, so the
                    // getter switches back without reinitializing and without a Connected
                    // callback.
                    if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                    {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                    }
                }

                // Every path returns the same instance, so the return value says nothing about
                // whether a device is connected.
                return sharedController;
            }
        }

        /// <summary>
        /// Static, so a callback can be registered before any device is selected or
        /// SharedController is read.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }

        /// <summary>
        /// Overload taking a native function pointer and a SynchronizationContext; both are handed
        /// to ZALNORIA_Device unchanged.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }



        /// <summary>
        /// Static and independent of which device is active.
        /// </summary>
        public static String SDK_Version()
        {

            return ZALNORIA_Device.SDK_Version();

        }


        /// <summary>
        /// cmd and calcLRC pass through unchanged, and response is filled by ZALNORIA_Device.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(String cmd, Boolean calcLRC, ref Byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }


        public RETURN_CODE device_getFirmwareVersion(ref String response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }




        public RETURN_CODE device_pingDevice()
        {
            return ZALNORIA_Device.SharedController.device_pingDevice();
        }



        public RETURN_CODE device_controlUserInterface(Byte[] values)
        {
            return ZALNORIA_Device.SharedController.device_controlUserInterface(values);
        }




        /// <summary>
        /// command and subCommand are single bytes passed unchanged along with data; response
        /// receives whatever ZALNORIA_Device returns.
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP2(Byte command, Byte subCommand, Byte[] data, ref Byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response);
        }




        /// <summary>
        /// response is a jagged array that ZALNORIA_Device fills with one byte array per entry.
        /// </summary>
        public RETURN_CODE ctls_retrieveAIDList(ref Byte[][] response)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveAIDList(ref response);
        }




        public RETURN_CODE ctls_getAllConfigurationGroups()
        {
            return ZALNORIA_Device.SharedController.ctls_getAllConfigurationGroups();
        }




        public RETURN_CODE ctls_retrieveApplicationData(Byte[] AID, ref Byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv);
        }




        public RETURN_CODE ctls_removeApplicationData(Byte[] AID)
        {
            return ZALNORIA_Device.SharedController.ctls_removeApplicationData(AID);
        }




        /// <summary>
        /// Passes null as the first argument of the two-argument ZALNORIA_Device method, so callers
        /// of this facade supply only the TLV.
        /// </summary>
        public RETURN_CODE ctls_setApplicationData(Byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_setApplicationData(null, tlv);
        }




        public RETURN_CODE ctls_retrieveTerminalData(ref Byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveTerminalData(ref tlv);
        }




        public RETURN_CODE ctls_setTerminalData(Byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_setTerminalData(tlv);
        }




        public RETURN_CODE ctls_getConfigurationGroup(int group, ref Byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv);
        }




        public RETURN_CODE ctls_removeConfigurationGroup(int group)
        {
            return ZALNORIA_Device.SharedController.ctls_removeConfigurationGroup(group);
        }




        public RETURN_CODE ctls_setCAPK(Byte[] key)
        {
            return ZALNORIA_Device.SharedController.ctls_setCAPK(key);
        }




        public RETURN_CODE ctls_retrieveCAPK(Byte[] capk, ref Byte[] key)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPK(capk, ref key);
        }




        public RETURN_CODE ctls_removeCAPK(Byte[] capk)
        {
            return ZALNORIA_Device.SharedController.ctls_removeCAPK(capk);
        }




        public RETURN_CODE ctls_removeAllCAPK()
        {
            return ZALNORIA_Device.SharedController.ctls_removeAllCAPK();
        }




        public RETURN_CODE ctls_retrieveCAPKList(ref Byte[] keys)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPKList(ref keys);
        }




        /// <summary>
        /// Appends a final false argument to the ZALNORIA_Device call; the other six values are
        /// passed in their given order.
        /// </summary>
        public RETURN_CODE ctls_startTransaction(Double amount, Double amtOther, int exponent, int type, int timeout, Byte[] tags)
        {
            return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false);
        }




        public RETURN_CODE ctls_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.ctls_cancelTransaction();
        }




        public RETURN_CODE device_setBurstMode(Byte mode)
        {
            return ZALNORIA_Device.SharedController.device_setBurstMode(mode);
        }




        public RETURN_CODE device_setMerchantRecord(int index, Boolean enabled, String merchantID, String merchantURL)
        {
            return ZALNORIA_Device.SharedController.device_setMerchantRecord(index, enabled, merchantID, merchantURL);
        }




        public RETURN_CODE device_setPollMode(Byte mode)
        {
            return ZALNORIA_Device.SharedController.device_setPollMode(mode);
        }




        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
        }




        public RETURN_CODE device_enablePassThrough(Boolean enablePassThrough)
        {
            // The Boolean is forwarded as is, and this class keeps no record of the pass-through
            // state.
            return ZALNORIA_Device.SharedController.device_enablePassThrough(enablePassThrough);
        }

    }
}
