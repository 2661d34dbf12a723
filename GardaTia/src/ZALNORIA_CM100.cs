using System;
using System.Threading;

namespace GardaTia
{
    /// <summary>
    /// Facade for the CM100 reader over the same shared ZALNORIA_Device controller. Only one reader
    /// type is active in the native layer at a time.
    /// </summary>
    public sealed class ZALNORIA_CM100
    {
        private static object syncRoot = new object();

        //Because the constructor is private, this must be the only instance in the program.
        private static volatile ZALNORIA_CM100 sharedController;
        /// <summary>
        /// This value is not used by the members of this class.
        /// </summary>
        private static Int32 _comPort = 1;
        /// <summary>
        /// The private constructor should not be used. This class is a singleton.
        /// Please use ZALNORIA_CM100.SharedController instead.
        /// </summary>
        private ZALNORIA_CM100()
        {
        }

        /// <summary>
        /// This Singleton can only have one instance and be assured of thread safety.
        /// </summary>
        public static ZALNORIA_CM100 SharedController
        {
            // Order matters: an active CM100 returns at once, an initialized one is re-selected
            // without a callback, and only otherwise is USB probed.
            get
            {
               if (sharedController == null)
               {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_CM100();
                    }
               }

                // check if this device or not
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100)
                {
                    return sharedController;
                }
                else if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    // set property for native code switching for single device instance
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                }
                else
                {
                    // initialize USB here
                    bool foundUSB = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100
                        , DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB
                        , DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA
                        , false //sred
                        , false); //alternate

                    // The returned comm is discarded; this call has no effect on the decision
                    // below.
                    Profile.getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);

                    // When no reader is found, the instance is returned with no callback and the
                    // device type unchanged.
                    if (foundUSB )
                    {
                        // set property for native code switching for single device instance
                        if(ZALNORIA_Device.getDeviceType() != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100)
                        {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA);
                        }

                        ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                }

                return sharedController;
            }
        }

        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }

        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }

        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        public RETURN_CODE device_getVersion(byte version, ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getVersion(version, ref response);
        }

        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }
        public RETURN_CODE device_sendBeep(int time)
        {
          return ZALNORIA_Device.SharedController.device_sendBeep(time);
        }
        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags)
        {
            // forceOnline is always false for contactless transactions started here.
            return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false);
        }
        public RETURN_CODE device_setDateTime()
        {
            return ZALNORIA_Device.SharedController.device_setDateTime();
        }
        public RETURN_CODE ctls_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.ctls_cancelTransaction();
        }
        public RETURN_CODE ctls_enableL2Application(bool enable)
        {
            return ZALNORIA_Device.SharedController.ctls_enableL2Application(enable);
        }
    }
}
