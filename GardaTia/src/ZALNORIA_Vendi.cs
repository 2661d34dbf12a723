using System;
using System.Threading;
using static GardaTia.ZALNORIA_Device;


namespace GardaTia
{
    /// <summary>
    /// Facade for the Vendi reader. It supports both serial and USB selection, and all operations
    /// forward to the shared device controller.
    /// </summary>
    public sealed class ZALNORIA_Vendi
    {
        #region - Vendi -

        private static Object syncRoot = new Object();
        private static volatile ZALNORIA_Vendi sharedController;
        /// <summary>
        /// Holds a default port number. No member shown here reads it, so useSerialPort takes the
        /// port from its argument instead.
        /// </summary>
        private static int _comPort = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        private ZALNORIA_Vendi()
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
            // An existing serial Vendi session is reused as is, and the port and isSRED arguments
            // are ignored in that case.
            if ((getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI) && (getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }

            // Selects the IDG protocol for the serial link. The result of the shared controller
            // decides the return value.
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, 
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, isSRED);
        }

        /// <summary>
        /// Determines if Vendi connection type is serial port.
        ///
        /// @param        port - serial port number
        /// </summary>
        public static bool useSerialPort(int port, int baud, bool isSRED)
        {
            // Same short-circuit as the overload without baud, so a running serial session keeps
            // its current baud rate.
            if ((getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI) && (getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }

            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud, isSRED);
        }

        /// <summary>
        /// Determines if Vendi connection type is USB.
        /// </summary>
        public static bool useUSB()
        {
            ZALNORIA_DEVICE_Types currentDeviceType = getDeviceType();

            // Short-circuits when Vendi is already active over USB.
            if ((currentDeviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI) && (getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)) { return true; }

            // Another model or link is active, but a Vendi USB handle is already open. The code switches
            // type without reinitializing and without a Connected callback.
            if (currentDeviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE && Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)) {
                setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                return true;
            }

            bool initialized = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);
            if (initialized) 
            { 
                // Ensures the controller's type matches Vendi before Connected is reported, so
                // callbacks and commands use the right model.
                if (getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI || getConnectionType() != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                {
                    setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                }
                sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                return true; 
            }

            // Returned only when USB initialization failed. Unlike the UniPay getter, no close
            // call follows the failure here.
            return false;
        }

        /// <summary>
        /// Returns the shared controller, initializing the USB connection if needed.
        /// </summary>
        public static ZALNORIA_Vendi SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_Vendi();
                    }
                }
                // The getter only ever tries USB. A serial session set up by useSerialPort passes
                // through here because the device type already matches.
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI)
                {
                    return sharedController;
                }
                else if (!Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // If initialization fails, control drops through to the final return without
                    // closing the device and without any callback.
                    if (Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false))
                    {
                        if (ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                        }
                        sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        return sharedController;
                    }
                    }
                else if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // Switches the active type back to Vendi over USB when its handle is already
                    // open, with no Connected callback.
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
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
            ZALNORIA_Device.setCallback(my_Callback,context);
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
            // Here and below, calls go directly to ZALNORIA_Device.SharedController, so they act
            // on whatever device type is currently active there.
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }

        /// <summary>
        /// Returns the VENDI SERIAL NUMBER
        /// </summary>
        public RETURN_CODE config_getSerialNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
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
        /// Returns the VENDI FIRMWARE
        /// </summary>
        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        public RETURN_CODE device_getMerchantRecord(System.Int32 index, ref byte[] record)
        {
            return ZALNORIA_Device.SharedController.device_getMerchantRecord(index, ref record);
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
            // The underlying start takes an online flag, and this wrapper always passes false. A
            // CTLS start from this class cannot force an online authorization.
            return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false);
        }

        public RETURN_CODE ctls_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.ctls_cancelTransaction();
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
