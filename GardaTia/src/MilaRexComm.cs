/*
 * Drives one attached card reader over a serial port or a USB HID connection. It frames commands,
 * sends them, reassembles the response for the active protocol (NGA, IDG or KB), checks the
 * framing, and then either returns or hands off to a background listener started with Task.Run.
 * Static USB device watchers start discovery through Profile when a device appears, and report
 * removals back to Profile. Static entry points look up the current instance with Profile.getComm
 * and forward to it. The listeners and the send path share state: the static port and HID
 * connection, the HID input-report buffer filled by the report event, combinedBuffer for surplus
 * bytes, and flags that pause and resume listening.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.HumanInterfaceDevice;
using Windows.Devices.SerialCommunication;
using Windows.Storage.Streams;

namespace GardaTia
{
    public class MilaRexComm
    {
        /// <summary>
        /// Cached application version. Zero means not read yet. Only getAppVersion sets it, and
        /// only for SPECTRUM_PRO, so for every other device type it stays 0.
        /// </summary>
        private int appVersion = 0;
        /// <summary>
        /// Static, so persistConnection on any instance changes it for all of them. When false, the
        /// USB send paths close the HID connection after an exchange unless more data is still
        /// expected.
        /// </summary>
        private static bool keepConnectionOpen = true;

        /// <summary>
        /// Set by transactionCancelled. Cleared when listenOnThread starts or when a new
        /// additional-data wait is requested. The listen loops poll it to stop early.
        /// </summary>
        private bool __transactionCancelled = false;
        protected bool _transactionCancelled
        {
            get { return __transactionCancelled; }
            set { __transactionCancelled = value; }
        }

        //---------------------------------------------------------------
        //----------------------------USB----------------------------
        //---------------------------------------------------------------
        #region "USB"
        // A Dictionary stores the usage page (the key) and the usage ID (the value) of the HID device profile. The information is used
        // to initialize Windows::Devices::Enumeration::DeviceWatchers that are created and configured with suitable Windows::Devices::Enumeration::DeviceInformationKind for the
        // HID device profiles.
        private static readonly Dictionary<ushort, ushort> usageTable = new Dictionary<ushort, ushort>
        {
            { 0x0001, 0x0000 },
            { 0x0002, 0x0026 },
            { 0xFF00, 0x0001 }
        };

        /// <summary>
        /// Holds one watcher per usage-page/usage-ID pair in usageTable. The array is static, so
        /// every instance shares the same watchers.
        /// </summary>
        private static DeviceWatcher[] watchers = new DeviceWatcher[usageTable.Count];
        private ZALNORIA_DEVICE_Types _deviceType = ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE;
        private DEVICE_INTERFACE_Types _connection;
        private DEVICE_PROTOCOL_Types _protocol;
        private bool _isSRED = false;
        private bool _isAlternate = false;
        private bool _autoPoll = false;
        private bool _burstMode = false;
        private int _baudRate = 0;

        /// <summary>
        /// Both handles are static: the process has at most one open serial port and one HID
        /// connection, whichever instance opened them last. Open, Close and the read and write
        /// helpers all work through these fields.
        /// </summary>
        private static SerialDevice myPort = null;
        private static HidDevice USBConnection = null;

        protected ZALNORIA_DEVICE_Types deviceType { get { return _deviceType; } set { _deviceType = value; } }
        protected DEVICE_INTERFACE_Types connection { get { return _connection; } set { _connection = value; } }
        protected DEVICE_PROTOCOL_Types protocol { get { return _protocol; } set { _protocol = value; } }
        /// <summary>
        /// isSRED and isAlternate are passed to Profile.getVID and Profile.getPID, so they decide
        /// which vendor and product IDs Open searches for.
        /// </summary>
        public bool isSRED { get { return _isSRED; } set { _isSRED = value; } }
        public bool isAlternate { get { return _isAlternate; } set { _isAlternate = value; } }
        /// <summary>
        /// resumeListen restarts background listening only when both autoPoll and burstMode are
        /// true.
        /// </summary>
        public bool autoPoll { get { return _autoPoll; } set { _autoPoll = value; } }
        public bool burstMode { get { return _burstMode; } set { _burstMode = value; } }
        /// <summary>
        /// A nonzero value overrides the profile's default baud rate in
        /// configureSerialPortSettings. Zero means use the profile value.
        /// </summary>
        public int baudRate { get { return _baudRate; } set { _baudRate = value; } }

        public ZALNORIA_DEVICE_Types getDeviceType()
        {
            return deviceType;
        }

        public DEVICE_INTERFACE_Types getDeviceConnection()
        {
            return connection;
        }

        public DEVICE_PROTOCOL_Types getDeviceProtocol()
        {
            return protocol;
        }

        /// <summary>
        /// Stores only the device type, interface and protocol. No device is opened until Open is
        /// called, either directly or by a send.
        /// </summary>
        public MilaRexComm(ZALNORIA_DEVICE_Types type, DEVICE_INTERFACE_Types conn, DEVICE_PROTOCOL_Types prot)
        {
            deviceType = type;
            connection = conn;
            protocol = prot;
        }

        /// <summary>
        /// Static entry that forwards to the instance Profile reports for the current device type
        /// and connection. It does nothing when there is no such instance.
        /// </summary>
        public static void transactionCancel()
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return;
            comm.transactionCancelled();
        }

        /// <summary>
        /// Raises the cancel flag, waits 300 ms, then waits up to six more 200 ms steps while
        /// listenOnThread is still marked active. That is at most 1.5 s in total, and it returns
        /// even if the listener has not stopped yet.
        /// </summary>
        private void transactionCancelled()
        {
            _transactionCancelled = true;
            Common.pause(300);
            for (int i = 0; _inListenOnThread && i < 6; i++)
            {
                Common.pause(200);
            }
        }

        /// <summary>
        /// Guards against starting the watchers twice. Only startDeviceWatchers sets it true and
        /// only stopDeviceWatchers clears it. If an exception occurs before the start, the flag
        /// stays false, so a later call runs create, attach and start again with fresh watchers.
        /// </summary>
        private static bool _usbWatchStarted = false;

        /// <summary>
        /// Order matters: the watchers must exist before handlers are attached, and handlers must
        /// be attached before Start so that no Added event is missed.
        /// </summary>
        public static void startWatchingUSB()
        {
            if (_usbWatchStarted == true)
            {
                return;
            }
            try
            {
                initializeDeviceWatchers();
                attachEventHandlersToDeviceWatchers();
                startDeviceWatchers();
            }
            catch (Exception)
            {
                _usbWatchStarted = false;
            }
        }

        public static void stopWatchingUSB()
        {
            if (_usbWatchStarted == false)
            {
                return;
            }
            stopDeviceWatchers();
        }

        //initializeDeviceWatchers() creates and configures instances of DeviceWatcher that monitor the devices that enumerated by the DeviceInformation API
        private static void initializeDeviceWatchers()
        {
            // Fills the watchers array in the dictionary's enumeration order, one watcher per
            // usage pair. Each call replaces the previous watcher objects, so handlers attached
            // afterwards are never attached twice to the same watcher.
            int i = 0;

            foreach (var item in usageTable)
            {
                watchers[i++] = DeviceInformation.CreateWatcher(HidDevice.GetDeviceSelector(item.Key, item.Value));
            }
        }

        private static void attachEventHandlersToDeviceWatchers()
        {
            foreach (DeviceWatcher watcher in watchers)
            {
                watcher.Added += watcher_USBAdded;
                watcher.Removed += watcher_USBRemoved;
                watcher.Updated += watcher_USBUpdated;
            }
        }

        private static void startDeviceWatchers()
        {
            foreach (DeviceWatcher watcher in watchers)
            {
                watcher.Start();
            }
            _usbWatchStarted = true;
        }

        private static void stopDeviceWatchers()
        {
            foreach (DeviceWatcher watcher in watchers)
            {
                watcher.Stop();
            }
            _usbWatchStarted = false;
        }

        /// <summary>
        /// Serialises Added events. Several watchers can report the same physical device, and this
        /// lock makes sure only one discovery runs at a time.
        /// </summary>
        private static volatile object discoverDeviceLock = new Object();

        /// <summary>
        /// Starts discovery only while ZALNORIA_Device reports no device type. When a device is
        /// already known, further Added events, for example from its other HID interfaces, do
        /// nothing. Open resets the type to NONE on failure, which lets the next arrival start
        /// discovery again.
        /// </summary>
        private static void watcher_USBAdded(DeviceWatcher sender, DeviceInformation deviceInformation)
        {
            lock (discoverDeviceLock)
            {
                if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE)
                {
                    Profile.discoverDevice();
                }
            }
        }

        /// <summary>
        /// Every removal event is passed on to Profile.checkForDisconnect without filtering.
        /// Profile decides whether the current device is affected.
        /// </summary>
        private static void watcher_USBRemoved(DeviceWatcher sender, DeviceInformationUpdate updatedDeviceInformation)
        {
            Profile.checkForDisconnect();
        }
        /// <summary>
        /// The handler body is empty, so update events have no effect.
        /// </summary>
        private static void watcher_USBUpdated(DeviceWatcher sender, DeviceInformationUpdate updatedDeviceInformation)
        {
        }
        #endregion

        //---------------------------------------------------------------
        //----------------------------SERIAL----------------------------
        //---------------------------------------------------------------
        #region "Serial"

        private void configureSerialPortSettings()
        {
            // Example: baudRate 0 takes Profile.serialBaudRate(deviceType); baudRate 115200 is
            // used as given. The int result is cast to uint for SerialDevice.
            myPort.BaudRate = (uint)((baudRate!=0) ? baudRate : Profile.serialBaudRate(deviceType));

            myPort.Parity = Profile.serialParity(deviceType);
            myPort.DataBits = (ushort)Profile.serialBits(deviceType);
            myPort.StopBits = Profile.serialStopBits(deviceType);
            myPort.Handshake = SerialHandshake.None;
            // A read returns after this long without data, so the read loops can keep to their timeouts.
            myPort.ReadTimeout = TimeSpan.FromMilliseconds(100);
        }


        /// <summary>
        /// Blocks the calling thread until the asynchronous query completes, then returns its
        /// collection. The selector is "COM" plus the number, so COM 3 becomes "COM3". A failed
        /// query surfaces as an exception from Wait.
        /// </summary>
        private DeviceInformationCollection findAttachedSerialDevicesByCOMPort(string COMPort)
        {
            DeviceInformationCollection devices = null;
            DeviceInformation.FindAllAsync(SerialDevice.GetDeviceSelector("COM" + COMPort)).AsTask().ContinueWith(findDevices =>
            {
                devices = findDevices.Result;
            }).Wait();
            return devices;
        }

        /// <summary>
        /// Blocks until FromIdAsync completes and stores the result in the static myPort, replacing
        /// any earlier port object.
        /// </summary>
        private void establishSerialConnectionWithDevice(DeviceInformation device)
        {
            SerialDevice.FromIdAsync(device.Id).AsTask().ContinueWith(deviceConnection =>
            {
                myPort = deviceConnection.Result;
            }).Wait();
        }
        #endregion

        //---------------------------------------------------------------
        //----------------------------COMM----------------------------
        //---------------------------------------------------------------
        #region "Comm"
        public void persistConnection(bool persist)
        {
            // Changes the static flag, so it applies to every instance and not just this one.
            keepConnectionOpen = persist;
        }

        /// <summary>
        /// True when the application version is at least 134. Because the version is only read for
        /// SPECTRUM_PRO, this is false for every other device type.
        /// </summary>
        public bool noMAC()
        {
            if (getAppVersion() >= 134)
                return true;

            return false;
        }

        /// <summary>
        /// Queries the device once and caches the result. Later calls return the cached value
        /// without any I/O. The query itself goes through the SPECTRUM_PRO controller, not through
        /// this class's send path.
        /// </summary>
        public Int32 getAppVersion()
        {
            if (deviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO && appVersion == 0)
            {
                byte[] data = { };
                byte[] cmd = { 0x23 };
                ZALNORIA_SpectrumPro.SharedController.device_sendMacDataCommand(0x76, cmd, null, false, ref data);
                // An empty or missing reply returns the cached value, still 0, so the next call
                // tries the query again.
                if (data == null || data.Length == 0)
                    return appVersion;

                // Parses only replies longer than 60 bytes whose first byte is 0x06. Any other
                // reply leaves the version at 0.
                if (data.Length > 60)
                {
                    if (data[0] == 0x06)
                    {
                        // The start offset is 8 plus a little-endian 16-bit value in bytes 6 and
                        // 7. Next comes a two-byte length that is skipped over, then another
                        // two-byte length for the file name. Example: bytes 6–7 = 04 00 gives
                        // index 12. If bytes 12–13 are 03 00, three bytes are skipped and the name
                        // length is read at 17–18. The name then starts at 19.
                        UInt16 index = (UInt16)(8 + data[6] + data[7] * 256);
                        Int32 length = data[index++];
                        length += data[index++] * 256;

                        index += (UInt16)length;

                        length = data[index++];
                        length += data[index++] * 256;

                        byte[] fileName = new byte[length];
                        Array.Copy(data, index, fileName, 0, fileName.Length);

                        // Keeps the position of the last '.' in the name, reusing index to hold
                        // it, so only the text after the final dot counts. Example: a name ending
                        // in ".134" yields the string "134".
                        for (int j = 0; j < fileName.Length; j++)
                        {
                            if (fileName[j] == '.')
                                index = (UInt16)j;
                        }

                        byte[] macVersion = new byte[fileName.Length - index - 1];
                        Array.Copy(fileName, index + 1, macVersion, 0, macVersion.Length);

                        string strVersion = Encoding.UTF8.GetString(macVersion);
                        if (strVersion.Length > 0)
                        {
                            // Text that is not a plain integer makes Convert.ToInt32 throw, and
                            // appVersion stays 0.
                            appVersion = Convert.ToInt32(strVersion);
                        }
                    }
                }
            }
            return appVersion;
        }

        /// <summary>
        /// COM port number used by Open. It defaults to 1 and is changed with setCOM.
        /// </summary>
        private int COM = 1;

        public void setCOM(int com)
        {
            COM = com;
        }

        public int getCOM(ref bool isOpen)
        {
            return 0;
        }

        /// <summary>
        /// Set by the serial branch of Open and cleared by Close. serial_Read and serial_Write do
        /// nothing while it is false.
        /// </summary>
        private bool __portIsOpened = false;
        protected bool _portIsOpened { get { return __portIsOpened; } set { __portIsOpened = value; } }

        private bool _inSerialRead = false;

        /// <summary>
        /// Must succeed before any I/O, and every send calls it first. The serial branch is
        /// idempotent once the port is marked open. The USB non-KB branch goes through
        /// usb_LookDevice every time, which disposes any current HID connection and opens a new
        /// one. An interface that is neither serial nor USB returns false.
        /// </summary>
        public bool Open()
        {
            if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                if (_portIsOpened)
                {
                    return true;
                }

                bool found = false;

                // Searches for the device whose selector matches "COM" plus the stored number. An
                // empty result means the port is absent and Open fails without touching myPort.
                DeviceInformationCollection portDevices = findAttachedSerialDevicesByCOMPort(COM.ToString());
                if (portDevices != null && portDevices.Count > 0)
                {
                    found = true;
                }
                if (!found)
                {
                    return false;
                }


                // Only the first match is used. The settings must be applied after myPort is
                // assigned, because configureSerialPortSettings writes to the static port.
                establishSerialConnectionWithDevice(portDevices[0]);

                configureSerialPortSettings();

                _portIsOpened = true;
                return true;
            }
            if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
                {
                    bool ret = usbkb_Open(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate));
                    if (!ret)
                    {
                        // On failure, clears the global device type and reports Disconnected with
                        // a success code. With the type back at NONE, the USB watcher's Added
                        // handler will run discovery again.
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                        ZALNORIA_Device.sendCallback(DeviceState.Disconnected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                    return ret;
                }
                else
                {
                    bool ret = usb_LookDevice(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate));
                    if (!ret)
                    {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                        ZALNORIA_Device.sendCallback(DeviceState.Disconnected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                    return ret;
                }
            }
            return false;
        }


        /// <summary>
        /// pauseListen runs first so the background reader stops before the port or HID connection
        /// it reads from is disposed.
        /// </summary>
        public void Close()
        {
            pauseListen();

            if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                // The serial port is disposed only when it is marked open, and the flag is cleared
                // so the next Open searches again.
                if (serial_IsOpened())
                {
                    myPort.Dispose();
                    _portIsOpened = false;
                }
            }
            else if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
                {
                    usbkb_Close();
                }
                else
                {
                    usb_Close();
                }
            }
        }

        /// <summary>
        /// A one-shot flag that usb_SendCommand reads and then always clears. It therefore affects
        /// only the next USB exchange.
        /// </summary>
        private bool __DataFrame = false;
        protected bool _DataFrame { get { return __DataFrame; } set { __DataFrame = value; } }

        /// <summary>
        /// Must be called before the send it applies to. It makes usb_SendCommand treat a 16-byte
        /// reply whose byte 11 is zero as a preamble and read a second frame as the real response.
        /// </summary>
        public void awaitDataFrame()
        {
            _DataFrame = true;
        }

        /// <summary>
        /// When set and a send gets zero bytes back, the send switches to waiting for additional
        /// data and returns success instead of ERR_TIMEDOUT. It is cleared after every serial or
        /// USB non-KB send.
        /// </summary>
        private bool __possibleResponse = false;
        protected bool _possibleResponse { get { return __possibleResponse; } set { __possibleResponse = value; } }

        public static void possibleResponse()
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return;
            comm.c_possibleResponse();
        }

        public void c_possibleResponse()
        {
            _possibleResponse = true;
        }

        /// <summary>
        /// Marks the next send as write-only: no reply is required. The USB non-KB path writes
        /// without reading. The serial path still drains one read into combinedBuffer. The flag is
        /// cleared after the send.
        /// </summary>
        private bool __noResponse = false;
        protected bool _noResponse { get { return __noResponse; } set { __noResponse = value; } }

        public static void noResponse()
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return;
            comm.c_noResponse();
        }

        public void c_noResponse()
        {
            _noResponse = true;
        }

        /// <summary>
        /// emvCallbackWaiting is static and shared. parserEMVCallback sets it for prompts, menus,
        /// PIN entry and MSR callbacks. While it is set, an empty read in the USB EMV loop only
        /// pauses 20 ms before polling again.
        /// </summary>
        public static void emvCallbackCommitted()
        {
            emvCallbackWaiting = false;
        }

        public static void emvCallbackContinueWhenNoResponse()
        {
            emvCallbackWaiting = true;
        }

        /// <summary>
        /// Static entry for a send with a custom timeout. It returns ERR_DISCONNECT when Profile
        /// has no instance for the current device.
        /// </summary>
        public static RETURN_CODE sendCommand(byte[] command, ref byte[] response, bool wrapNGA, int timeout)
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            return comm._sendCommand(command, ref response, wrapNGA, timeout);
        }
        /// <summary>
        /// A static timeout in milliseconds, shared by every instance. The public _sendCommand sets
        /// it for one exchange and restores it to 1000 afterwards.
        /// </summary>
        static int _commandTimeout = 1000;

        /// <summary>
        /// Per-instance re-entrancy guard. A second send while one is in progress returns BUSY
        /// instead of mixing two exchanges.
        /// </summary>
        private bool _inSendCommand = false;
        /// <summary>
        /// A static copy of the last non-null response. It is copied so that later changes to the
        /// caller's array do not alter it.
        /// </summary>
        public static byte[] _lastResponse = null;

        /// <summary>
        /// Fixes the order for every send: pause background listening, mark busy, exchange, copy
        /// the response, restore the timeout to 1000, clear busy, resume listening. Every result of
        /// the private overload passes back through here, so the restore steps run on failure
        /// returns too.
        /// </summary>
        public RETURN_CODE _sendCommand(byte[] command, ref byte[] response, bool wrapNGA, int timeout)
        {
            if (_inSendCommand)
            {
                return RETURN_CODE.RETURN_CODE_BUSY;
            }

            _commandTimeout = timeout;
            Profile.pauseListen();
            _inSendCommand = true;
            RETURN_CODE ret = _sendCommand(command, ref response, wrapNGA);
            if (response != null)
            {
                _lastResponse = new byte[response.Length];
                Array.Copy(response, _lastResponse, response.Length);
            }
            _commandTimeout = 1000;
            _inSendCommand = false;
            Profile.resumeListen();

            return ret;
        }

        /// <summary>
        /// Uses whatever value _commandTimeout holds at the moment of the call. That is normally
        /// 1000, unless another send has set it and not yet restored it.
        /// </summary>
        public static RETURN_CODE sendCommand(byte[] command, ref byte[] response, bool wrapNGA)
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            return comm._sendCommand(command, ref response, wrapNGA, _commandTimeout);
        }

        /// <summary>
        /// When set, a send ends by starting listenOnThreadLoop, which polls the device. Set by
        /// c_waitForAdditionalDataCM100 and cleared when that loop starts.
        /// </summary>
        private bool __waitForAdditionalDataCM100 = false;
        protected bool _waitForAdditionalDataCM100 { get { return __waitForAdditionalDataCM100; } set { __waitForAdditionalDataCM100 = value; } }

        /// <summary>
        /// Three branches: serial, USB without KB, and KB. Each opens the device, writes, collects
        /// a reply, checks it, and then either returns or starts a listener based on the wait
        /// flags. Any other interface clears _noResponse and reports success without I/O.
        /// </summary>
        private RETURN_CODE _sendCommand(byte[] command, ref byte[] response, bool wrapNGA)
        {
            if (!Open())
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }

            // Starts as an empty array rather than null, so later length checks and copies work
            // when nothing is read.
            byte[] result = { };

            int rc = 0;
            if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                if (wrapNGA)
                {
                    // With wrapNGA set, Common.makeCommand builds the frame around the payload.
                    // Otherwise the bytes go out exactly as given.
                    byte[] frame = Common.makeCommand(command);
                    serial_Write(frame, _commandTimeout);
                }
                else
                {
                    serial_Write(command, _commandTimeout);
                }

                // A write-only serial send still performs one read and keeps any bytes in
                // combinedBuffer. The next background or EMV reader takes those bytes first, so
                // they are not lost.
                if (_noResponse)
                {
                    byte[] temp = new byte[1000];
                    rc = (int)serial_Read(ref temp, _commandTimeout);
                    if (rc > 0)
                    {
                        combinedBuffer = new byte[rc];
                        Array.Copy(temp, combinedBuffer, rc);
                    }
                    _noResponse = false;

                    // With no wait flag set the exchange is finished, and background listening
                    // resumes if the profile uses it. Otherwise the flags choose the event-style
                    // listener, the polling loop, or both.
                    if (!_waitForAdditionalData && !_waitForAdditionalDataCM100)
                    {
                        if (Profile.listenOnBackground(deviceType))
                        {
                            Profile.resumeListen();
                        }
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }

                    if (_waitForAdditionalData)
                        listenForData();
                    if (_waitForAdditionalDataCM100)
                        listenForDataLoop();

                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }

                // The first read waits up to _commandTimeout. The 200 ms pause after it gives the
                // rest of the frame time to arrive before reassembly.
                rc = (int)serial_Read(ref result, _commandTimeout);
                Common.pause(200);
                // Commands longer than 8 bytes that begin 0x56 0x69 are treated as IDG even on an
                // NGA profile. This switches both the reassembly rule and the payload length
                // formula below.
                bool isIDGCommand = false;
                if (command.Length > 8)
                {
                    if ((command[0] == 0x56) && (command[1] == 0x69))
                        isIDGCommand = true;
                }
                else
                    isIDGCommand = false;

                if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || isIDGCommand)
                {
                    // Reassembles an IDG frame. A 16-byte frame with byte 8 zero is complete. When
                    // byte 8 is 50, the frame is complete at 16 plus the big-endian length in
                    // bytes 12–13 (example: 00 14 → 36 bytes). Each non-empty chunk resets
                    // tryCount, so two empty reads end the loop at the start and one empty read
                    // ends it after data has arrived.
                    for (int tryCount = 0; tryCount < 2; tryCount++)
                    {
                        if (rc == 0)
                            break;

                        if (rc == 16 && result[8] == 0)
                            break;

                        if (rc > 13 && result[8] == 50 && rc >= 16 + result[13] + result[12] * 256)
                            break;

                        byte[] more = new byte[1000];
                        int moreLength = (int)serial_Read(ref more, 1500);
                        if (moreLength > 0)
                        {
                            byte[] joined = new byte[rc + moreLength];
                            Array.Copy(result, joined, rc);
                            Array.Copy(more, 0, joined, rc, moreLength);
                            rc += moreLength;
                            result = new byte[rc];
                            Array.Copy(joined, result, rc);
                            tryCount = 0;
                        }
                    }
                }
                else if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                {
                    // Reassembles an NGA frame: it needs at least 4 bytes and a total of 6 plus
                    // the little-endian length in bytes 1–2. Example: bytes 1–2 = 0A 00 require 16
                    // bytes. The loop exits only when the frame is complete, or immediately if the
                    // first read was empty.
                    while (rc != 0 && (rc < 4 || ((rc > 3) && rc < result[1] + result[2] * 256 + 6)))
                    {
                        byte[] more = new byte[1000];
                        int moreLength = (int)serial_Read(ref more, 1500);
                        if (moreLength > 0)
                        {
                            byte[] joined = new byte[rc + moreLength];
                            Array.Copy(result, joined, rc);
                            Array.Copy(more, 0, joined, rc, moreLength);
                            rc += moreLength;
                            result = new byte[rc];
                            Array.Copy(joined, result, rc);
                        }
                    }
                }

                // No reply, but the caller allowed for a late one. The send turns into an
                // additional-data wait handled by listenOnThread and reports success.
                if (rc == 0 && _possibleResponse)
                {
                    _possibleResponse = false;
                    waitForAdditionalData();
                    listenForData();
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }

                _possibleResponse = false;

                if (rc > 0 || _noResponse)
                {
                    // Size of one frame. For NGA it is the little-endian length in bytes 1–2 plus
                    // 6. For an IDG command it is the big-endian length in bytes 12–13 plus 16.
                    int payloadLen = result[1] + result[2] * 256 + 6;

                    if (isIDGCommand)
                    {
                        payloadLen = result[13] + result[12] * 256 + 16;
                    }

                    // Bytes beyond the first frame are moved into combinedBuffer for the next
                    // reader, and result is cut to one frame. Example: 20 bytes read with a
                    // 16-byte frame keeps 4 bytes aside and returns 16.
                    if (rc != payloadLen && rc > payloadLen)
                    {
                        combinedBuffer = new byte[rc - payloadLen];
                        Array.Copy(result, payloadLen, combinedBuffer, 0, combinedBuffer.Length);
                        rc = payloadLen;
                        byte[] tempBuffer = new byte[rc];
                        Array.Copy(result, tempBuffer, rc);
                        result = new byte[rc];
                        Array.Copy(tempBuffer, result, rc);
                    }
                    else
                    {
                        combinedBuffer = null;
                    }

                    // The raw frame is reported through the data-receive callback before
                    // validation, so listeners see even frames that are then rejected. IsEligible
                    // fills response with the extracted body.
                    if (!_noResponse)
                    {
                        ZALNORIA_Device.sendDataReceiveCallback(deviceType, result);
                        if (!IsEligible(result, ref response))
                        {
                            return RETURN_CODE.RETURN_CODE_FAILED;
                        }

                        // A frame that fails the additional-data check, for example one whose
                        // first byte or byte 3 is 0x15 on NGA, cancels any pending additional-data
                        // wait.
                        if (!IsEligibleToWaitAdditionalData(result, ref response))
                        {
                            _waitForAdditionalData = false;
                        }
                    }
                    _noResponse = false;

                    if (!_waitForAdditionalData && !_waitForAdditionalDataCM100)
                    {
                        if (Profile.listenOnBackground(deviceType))
                        {
                            Profile.resumeListen();
                        }
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }

                    if (_waitForAdditionalData)
                        listenForData();
                    if (_waitForAdditionalDataCM100)
                        listenForDataLoop();

                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    // Zero bytes with no fallback: background listening resumes and the caller
                    // gets ERR_TIMEDOUT.
                    if (Profile.listenOnBackground(deviceType))
                    {
                        Profile.resumeListen();
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT;
                }

            }
            else if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB && protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                // Write-only USB send. When Common.mutexEnabled is set, the write happens inside
                // Common.mutex. The outgoing bytes are reported before writing. Any exception
                // releases the mutex and sets rc to 1, so the send reports FAILED. A write result
                // of 0 means success.
                if (_noResponse)
                {
                    byte[] frame = null;
                    try
                    {
                        if (Common.mutexEnabled)
                        {
                            Common.mutex.WaitOne();
                        }
                        if (wrapNGA)
                        {
                            frame = Common.makeCommand(command);
                            ZALNORIA_Device.sendDataSentCallback(deviceType, frame);
                            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                                rc = (int)usb_WriteIDG(frame, frame.Length);
                            else
                                rc = (int)usb_Write(frame, frame.Length);
                        }
                        else
                        {
                            ZALNORIA_Device.sendDataSentCallback(deviceType, command);
                            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                                rc = (int)usb_WriteIDG(command, command.Length);
                            else
                                rc = (int)usb_Write(command, command.Length);
                        }
                        if (Common.mutexEnabled)
                        {
                            Common.mutex.ReleaseMutex();
                        }
                    }
                    catch (Exception)
                    {
                        _noResponse = false;
                        if (Common.mutexEnabled)
                        {
                            Common.mutex.ReleaseMutex();
                        }
                        rc = 1;
                    }

                    _noResponse = false;
                    if (rc != 0)
                    {
                        return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                    if (!_waitForAdditionalData && !_waitForAdditionalDataCM100)
                    {
                        if (Profile.listenOnBackground(deviceType))
                        {
                            Profile.resumeListen();
                        }
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }

                    if (_waitForAdditionalData)
                        listenForData();
                    if (_waitForAdditionalDataCM100)
                        listenForDataLoop();

                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }

                // The mutex is held across the whole write-and-read exchange, so another thread
                // using Common.mutex cannot interleave its own reports with this exchange.
                if (Common.mutexEnabled)
                {
                    Common.mutex.WaitOne();
                }

                if (wrapNGA)
                {
                    byte[] frame = Common.makeCommand(command);

                    rc = (int)usb_SendCommand(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate),
                        frame, ref result, 1024,
                        _commandTimeout);
                }
                else
                {
                    rc = (int)usb_SendCommand(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate),
                        command, ref result, 1024,
                        _commandTimeout);
                }
                if (Common.mutexEnabled)
                {
                    Common.mutex.ReleaseMutex();
                }

                // Same late-reply fallback as the serial branch: an empty exchange turns into an
                // additional-data wait.
                if (rc == 0 && _possibleResponse)
                {
                    _possibleResponse = false;
                    waitForAdditionalData();
                    listenForData();
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }

                _possibleResponse = false;

                // When connections are not persisted and no more data is expected, the HID
                // connection is closed right after the exchange. Close also pauses background
                // listening.
                if (!keepConnectionOpen && !_waitForAdditionalData)
                {
                    Close();
                }

                if (rc > 0 || _noResponse)
                {
                    if (!_noResponse)
                    {
                        ZALNORIA_Device.sendDataReceiveCallback(deviceType, result);
                        if (!IsEligible(result, ref response))
                        {
                            return RETURN_CODE.RETURN_CODE_FAILED;
                        }

                        if (!IsEligibleToWaitAdditionalData(result, ref response))
                        {
                            _waitForAdditionalData = false;
                        }
                    }


                    _noResponse = false;
                    // For frames longer than 12 bytes, some byte 10/11 combinations end any
                    // pending wait. Byte 10 = 0x60 with byte 11 not 0x00 or 0x63 ends it, as does
                    // byte 10 = 0x02 with a nonzero byte 11.
                    if (rc > 0)
                    {
                        if (result.Length > 12)
                        {
                            if ((result[10] == 0x60) && ((result[11] != 0x00) && (result[11] != 0x63)))
                                _waitForAdditionalData = false;

                            if ((result[10] == 0x02) && (result[11] != 0x00))
                                _waitForAdditionalData = false;
                        }
                    }

                    if (!_waitForAdditionalData && !_waitForAdditionalDataCM100)
                    {
                        if (Profile.listenOnBackground(deviceType))
                        {
                            Profile.resumeListen();
                        }
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }

                    if (_waitForAdditionalData)
                        listenForData();
                    if (_waitForAdditionalDataCM100)
                        listenForDataLoop();

                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    // An empty exchange still counts as success for commands whose bytes 10–11 are
                    // 02 40 or 02 01, and the requested listeners start. Every other command
                    // resumes background listening and returns ERR_TIMEDOUT.
                    if (command.Length > 11)
                    {
                        if (command[10] == 0x02 && command[11] == 0x40)
                        {
                            // buffer data
                            if (_waitForAdditionalData)
                                listenForData();
                            if (_waitForAdditionalDataCM100)
                                listenForDataLoop();
                            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                        else if (command[10] == 0x02 && command[11] == 0x01)
                        {
                            // ping
                            if (_waitForAdditionalData)
                                listenForData();
                            if (_waitForAdditionalDataCM100)
                                listenForDataLoop();
                            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                    }
                    if (Profile.listenOnBackground(deviceType))
                    {
                        Profile.resumeListen();
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT;
                }
            }
            else if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                // The KB path frames the payload with Common.makeCommandITP instead of
                // makeCommand. For a write-only send nothing is written here, rc stays 0, and the
                // _noResponse check below still reports success.
                if (!_noResponse)
                {
                    if (Common.mutexEnabled)
                    {
                        Common.mutex.WaitOne();
                    }
                    if (wrapNGA)
                    {
                        byte[] frame = Common.makeCommandITP(command);
                        rc = (int)usb_SendCommand(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate),
                            frame, ref result, 1024,
                            _commandTimeout);
                    }
                    else
                    {
                        rc = (int)usb_SendCommand(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate),
                            command, ref result, 1024,
                            _commandTimeout);
                    }
                    if (Common.mutexEnabled)
                    {
                        Common.mutex.ReleaseMutex();
                    }
                }

                if (!keepConnectionOpen && !_waitForAdditionalData)
                {
                    Close();
                }

                if (rc > 0 || _noResponse)
                {
                    if (!_noResponse)
                    {
                        // KB replies over 100 bytes are trimmed. A reply starting 06 00 becomes
                        // the single byte 0x06, and one starting 15 00 becomes 0x15. A reply
                        // starting 06 02 is cut one byte past the first 0x03 after offset 2.
                        // Example: 06 02 41 42 03 7F … keeps six bytes, 06 02 41 42 03 7F, which
                        // is the shape IsEligibleITP expects.
                        if (result.Length > 100)
                        {
                            if (result[0] == 0x06 && result[1] == 0x00)
                            {
                                result = new byte[] { 0x06 };
                            }
                            else if (result[0] == 0x15 && result[1] == 0x00)
                            {
                                result = new byte[] { 0x15 };
                            }
                            else if (result[0] == 0x06 && result[1] == 0x02)
                            {
                                int eot = 2;

                                while (eot < result.Length)
                                {
                                    if (result[eot++] == 0x03)
                                        break;
                                }
                                byte[] newResult = new byte[eot + 1];
                                Array.Copy(result, newResult, newResult.Length);
                                result = new byte[newResult.Length];
                                Array.Copy(newResult, result, result.Length);
                            }
                        }
                        ZALNORIA_Device.sendDataReceiveCallback(deviceType, result);
                        if (!IsEligibleITP(result, ref response))
                        {
                            return RETURN_CODE.RETURN_CODE_FAILED;
                        }
                    }
                    _noResponse = false;
                    if (!_waitForAdditionalData && !_waitForAdditionalDataCM100)
                    {
                        if (Profile.listenOnBackground(deviceType))
                        {
                            Profile.resumeListen();
                        }
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }

                    if (_waitForAdditionalData)
                        listenForData();
                    if (_waitForAdditionalDataCM100)
                        listenForDataLoop();

                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

                }
                else
                {
                    if (Profile.listenOnBackground(deviceType))
                    {
                        Profile.resumeListen();
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT;
                }
            }
            else
            {
                _noResponse = false;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }


        /// <summary>
        /// _waitForAdditionalData makes a finished send start listenOnThread.
        /// _waitForAdditionalData_BufferMode switches listenOnThread's USB and KB branches to
        /// polling the device instead of waiting for unsolicited reports.
        /// </summary>
        private bool __waitForAdditionalData_BufferMode = false;
        private bool __waitForAdditionalData = false;
        protected bool _waitForAdditionalData_BufferMode { get { return __waitForAdditionalData_BufferMode; } set { __waitForAdditionalData_BufferMode = value; } }
        protected bool _waitForAdditionalData { get { return __waitForAdditionalData; } set { __waitForAdditionalData = value; } }

        /// <summary>
        /// True while listenOnThread runs. transactionCancelled, pauseEMVListen, insertCommand and
        /// isListeningForEMV wait on it or report it.
        /// </summary>
        private bool __inListenOnThread = false;
        protected bool _inListenOnThread { get { return __inListenOnThread; } set { __inListenOnThread = value; } }

        /// <summary>
        /// The wait flags are read at the end of a send, so this must be called before the send it
        /// applies to. It forwards to the current instance and does nothing when there is none.
        /// </summary>
        public static void waitForAdditionalData(bool _bufferMode = false)
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return;
            comm.c_waitForAdditionalData(_bufferMode);
        }

        public static void waitForAdditionalDataCM100()
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return;
            comm.c_waitForAdditionalDataCM100();
        }

        public static void cancelWaitForAdditionalData()
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return;
            comm.c_cancelWaitForAdditionalData();
        }

        /// <summary>
        /// Clearing the cancel flag here keeps an earlier cancel from ending the new wait at once.
        /// </summary>
        public void c_waitForAdditionalData(bool _bufferMode = false)
        {
            _waitForAdditionalData = true;
            _waitForAdditionalData_BufferMode = _bufferMode;
            _transactionCancelled = false;
        }

        public void c_waitForAdditionalDataCM100()
        {
            _waitForAdditionalDataCM100 = true;
            _transactionCancelled = false;
        }

        /// <summary>
        /// Clears only the plain wait flag. Buffer mode and the CM100 polling flag keep their
        /// values.
        /// </summary>
        public void c_cancelWaitForAdditionalData()
        {
            _waitForAdditionalData = false;
        }


        /// <summary>
        /// Time limit in milliseconds for listenOnThread, measured from TimeBegin, and for
        /// listenOnThreadLoop, measured from when it starts. It defaults to 1000.
        /// </summary>
        private UInt32 __listenTimeout = 1000;
        protected UInt32 _listenTimeout { get { return __listenTimeout; } set { __listenTimeout = value; } }

        /// <summary>
        /// Starts the background reader after a connection, but only when the profile listens in
        /// the background and no send is in progress. A send does its own pause and resume.
        /// </summary>
        public void deviceConnected()
        {
            if (Profile.listenOnBackground(deviceType) && !_inSendCommand)
            {
                _listenForData = true;
                Task.Run(() => listenForDataOnThread());
            }
        }

        public static void setListenTimeout(Int32 milliseconds)
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return;
            comm._setListenTimeout(milliseconds);
        }

        public void _setListenTimeout(Int32 milliseconds)
        {
            // A negative argument wraps when cast to UInt32. For example, -1 becomes 4294967295
            // ms, so the listeners effectively never time out.
            _listenTimeout = (UInt32)milliseconds;
        }

        /// <summary>
        /// _listenForData starts true, so resumeListen returns early until pauseListen has cleared
        /// it. deviceConnected sets it and starts the reader directly.
        /// </summary>
        private bool __listenForData = true;
        private bool __listenForEMVData = true;
        protected bool _listenForData { get { return __listenForData; } set { __listenForData = value; } }
        protected bool _listenForEMVData { get { return __listenForEMVData; } set { __listenForEMVData = value; } }

        /// <summary>
        /// True during each pass of listenForDataOnThread's loop and false between passes.
        /// pauseListen waits for it and a second reader refuses to start while it is set.
        /// </summary>
        private bool __inListenForData = false;
        protected bool _inListenForData { get { return __inListenForData; } set { __inListenForData = value; } }
        /// <summary>
        /// Stops listenOnThreadLoop at its next check, and also ends buffer-mode polling in
        /// listenOnThread.
        /// </summary>
        public static void cancelListenForDataLoop()
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm == null)
                return;
            comm._cancelListenForDataLoop = true;
            comm._waitForAdditionalData_BufferMode = false;
        }
        private bool __cancelListenForDataLoop = false;
        protected bool _cancelListenForDataLoop { get { return __cancelListenForDataLoop; } set { __cancelListenForDataLoop = value; } }
        /// <summary>
        /// Stops background reading. It clears the flag, waits 300 ms, then waits up to six 300 ms
        /// steps for the current read to finish and up to six more for the EMV listener. That is at
        /// most 3.9 s, after which both activity flags are cleared even if those threads are still
        /// running.
        /// </summary>
        public void pauseListen()
        {
            if (!_listenForData && !_inListenOnThread)
                return;

            if (!Profile.listenOnBackground(deviceType))
                return;

            _listenForData = false;
            Common.pause(300);
            int count = 0;
            while (_inListenForData && (count < 6))
            {
                Common.pause(300);
                count++;
            }

            count = 0;
            while (_inListenOnThread && (count < 6))
            {
                Common.pause(300);
                count++;
            }

            _inListenForData = false;
            _inListenOnThread = false;
        }
        /// <summary>
        /// Restarts the background reader only if it is stopped, the profile listens in the
        /// background, and both burstMode and autoPoll are set. Otherwise background reading stays
        /// off.
        /// </summary>
        public void resumeListen()
        {
            if (_listenForData)
                return;

            if (!Profile.listenOnBackground(deviceType))
                return;

            if (!_burstMode || !_autoPoll)
                return;

            _listenForData = true;
            Task.Run(() => listenForDataOnThread());
        }
        /// <summary>
        /// Stops the EMV listener and waits with no time limit until it has exited. It returns
        /// false when no listener is running. pausedEMV lets resumeEMVListen know a restart is due.
        /// </summary>
        public bool pauseEMVListen()
        {
            if (!_inListenOnThread)
            {
                return false;
            }

            _listenForEMVData = false;
            Common.pause(300);
            while (_inListenOnThread)
            {
                Common.pause(300);
            }
            pausedEMV = true;

            return true;


        }

        private bool pausedEMV = false;
        private static bool emvCallbackWaiting = false;
        /// <summary>
        /// Bytes read past the end of one frame. It is filled by the serial send path and
        /// listenOnThread, and consumed by the next serial reader before it reads the port.
        /// </summary>
        private byte[] combinedBuffer = null;

        /// <summary>
        /// Restarts only a listener that pauseEMVListen stopped and only if none is running. It
        /// restarts through listenForData, which reopens a serial port first.
        /// </summary>
        public void resumeEMVListen()
        {
            if (_inListenOnThread)
            {
                return;
            }

            if (!pausedEMV)
                return;

            pausedEMV = false;

            Task.Run(() => listenForData());

        }

        /// <summary>
        /// The background reader loop. It runs until _listenForData is cleared. Each complete chunk
        /// goes first to the data-receive callback and then to ZALNORIA_Device.processReceivedData.
        /// Serial reads wait up to 1.5 s. USB reads wait 200 ms and pause 300 ms when empty.
        /// </summary>
        private void listenForDataOnThread()
        {
            if (_inListenForData)
                return;

            byte[] result = null;
            int rc = 0;
            if (!Profile.listenOnBackground(deviceType))
                return;

            while (_listenForData)
            {
                _inListenForData = true;

                if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                {

                    // Leftover bytes from an earlier read are handled before the port is read
                    // again, so a frame split off a send reply is not lost.
                    if (combinedBuffer != null && combinedBuffer.Length > 0)
                    {
                        rc = combinedBuffer.Length;
                        result = new byte[rc];
                        Array.Copy(combinedBuffer, result, rc);
                        combinedBuffer = null;
                    }
                    else
                        rc = (int)serial_Read(ref result, 1500);

                    if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                    {
                        while (rc != 0 && (rc < 4 || ((rc > 3) && rc < result[1] + result[2] * 256 + 6)))
                        {
                            byte[] more = new byte[1000];
                            int moreLength = (int)serial_Read(ref more, 1500);
                            if (moreLength > 0)
                            {
                                byte[] joined = new byte[rc + moreLength];
                                Array.Copy(result, joined, rc);
                                Array.Copy(more, 0, joined, rc, moreLength);
                                rc += moreLength;
                                result = new byte[rc];
                                Array.Copy(joined, result, rc);
                            }
                        }
                    }

                    // IDG reassembly uses the same completion rules as the send path. It also
                    // treats data starting 01 00 or 03 00 as complete, and it keeps reading until
                    // one of these rules holds or a read returns nothing at the start.
                    if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                    {
                        while (true)
                        {
                            if (rc == 0)
                                break;

                            if (rc == 16 && result[8] == 0)
                                break;

                            if (rc > 13 && result[8] == 50 && rc >= 16 + result[13] + result[12] * 256)
                                break;

                            if (result[0] == 0x01 && result[1] == 0x00)
                                break;
                            if (result[0] == 0x03 && result[1] == 0x00)
                                break;

                            byte[] more = new byte[1000];
                            int moreLength = (int)serial_Read(ref more, 1500);
                            if (moreLength > 0)
                            {
                                byte[] joined = new byte[rc + moreLength];
                                Array.Copy(result, joined, rc);
                                Array.Copy(more, 0, joined, rc, moreLength);
                                rc += moreLength;
                                result = new byte[rc];
                                Array.Copy(joined, result, rc);
                            }
                        }
                    }

                    if (rc > 0)
                    {
                        ZALNORIA_Device.sendDataReceiveCallback(deviceType, result);
                        ZALNORIA_Device.processReceivedData(deviceType, result);
                    }
                }
                else if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                {
                    // A fresh 4096-byte buffer is used each pass. The parse helpers replace it
                    // with an array of exactly the received length.
                    byte[] readBuffer = new byte[4096];

                    if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                    {
                        rc = (int)usb_GetResponseIDGParse(ref readBuffer, 200);
                        // Leading 0xCC bytes are removed and rc reduced to match before the result
                        // is copied out.
                        filterCC(ref readBuffer, ref rc);
                        if (rc > 0)
                        {
                            result = new byte[rc];
                            Buffer.BlockCopy(readBuffer, 0, result, 0, rc);
                            filterIDGExtraData(ref result);
                            ZALNORIA_Device.sendDataReceiveCallback(deviceType, result);
                            ZALNORIA_Device.processReceivedData(deviceType, result);
                        }
                        else
                        {
                            Common.pause(300);
                        }
                    }
                    else
                    {
                        rc = (int)usb_GetResponseNGAParse(ref readBuffer, 1024, 200);
                        filterCC(ref readBuffer, ref rc);
                        if (rc > 0)
                        {
                            result = new byte[rc];
                            Buffer.BlockCopy(readBuffer, 0, result, 0, rc);
                            ZALNORIA_Device.sendDataReceiveCallback(deviceType, result);
                            ZALNORIA_Device.processReceivedData(deviceType, result);
                        }
                        else
                        {
                            Common.pause(300);
                        }
                    }

                }

                // Cleared at the end of each pass, which gives pauseListen a window in which to
                // see the reader idle.
                _inListenForData = false;
            }
        }

        /// <summary>
        /// Removes 63-byte blocks marked by 0xCC at offsets 0, 10, 20, 30, 40 and 62 from their
        /// start. It rescans from the beginning after each removal until a full pass finds none.
        /// Only starts below Length - 64 are checked, so arrays of 64 bytes or fewer come back
        /// unchanged. Example: a 100-byte array with a block at 20 keeps bytes 0–19 and 83–99, 37
        /// bytes in total.
        /// </summary>
        void filterIDGExtraData(ref byte[] results)
        {
            bool filterComplete = false;

            while (!filterComplete)
            {
                filterComplete = true;
                for (int i = 0; i < results.Length - 64; i++)
                {
                    int length = results.Length;
                    if (results[i] == 0xCC &&
                        results[i + 10] == 0xCC &&
                        results[i + 20] == 0xCC &&
                        results[i + 30] == 0xCC &&
                        results[i + 40] == 0xCC &&
                        results[i + 62] == 0xCC)
                    {
                        filterComplete = false;

                        byte[] temp = new byte[length - 63];
                        if (i == 0)
                        {
                            if (length == 63)
                            {
                                results = new byte[0];
                                return;
                            }

                            Buffer.BlockCopy(results, 63, temp, 0, length - 63);
                        }
                        else
                        {
                            Buffer.BlockCopy(results, 0, temp, 0, i);
                            Buffer.BlockCopy(results, i + 63, temp, i, length - i - 63);
                        }

                        // Setting i to length ends the current scan after one removal. The outer
                        // loop then scans the shortened array again.
                        i = length;
                        results = new byte[length - 63];
                        Buffer.BlockCopy(temp, 0, results, 0, results.Length);
                    }
                }
            }

        }

        /// <summary>
        /// A static start time for listenOnThread's timeout, shared by all instances.
        /// resetWaitingTime restarts the window, including when called from outside while a
        /// listener is running.
        /// </summary>
        static DateTime TimeBegin = DateTime.Now;
        /// <summary>
        /// Passes a command into the running USB EMV loop. insertCommand sets injectCommand. The
        /// loop sends it between polls, stores the reply in injectCommandResponse and sets
        /// commandExecuted.
        /// </summary>
        private static byte[] injectCommand = null;
        private static byte[] injectCommandResponse = null;
        private bool commandExecuted = false;
        /// <summary>
        /// While set, IsEligible accepts any frame longer than 10 bytes as it is, and
        /// usb_GetResponseIDGParse returns data starting with 0x02 without IDG reassembly.
        /// </summary>
        public static bool inRKI = false;

        //--------------------------------------------------
        //-----------------EMV FLOW---------------------------
        //--------------------------------------------------
        public static void resetWaitingTime()
        {
            TimeBegin = DateTime.Now;
        }

        /// <summary>
        /// Waits for further data after a send. The branch is chosen by interface and protocol.
        /// Each branch ends the same way: clear the wait flags, close the link when the profile
        /// does not listen in the background, give the final reply to processReceivedData, and
        /// resume background listening. Only one instance of the loop runs at a time.
        /// </summary>
        private void listenOnThread()
        {
            if (_inListenOnThread)
                return;

            _inListenOnThread = true;

            _listenForEMVData = true;

            _transactionCancelled = false;

            bool haveBuffer = false;

            byte[] reply = null;
            int rc = 0;


            if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                // Serial branch. Every pass checks the wait and cancel flags, then the timeout,
                // then reads (leftover bytes first) and reassembles the frame.
                resetWaitingTime();
                byte[] respBuffer = new byte[2048];
                do
                {
                    if (!_waitForAdditionalData || _transactionCancelled)
                    {
                        _waitForAdditionalData = false;
                        _inListenOnThread = false;
                        return;
                    }

                    DateTime dtEnd = DateTime.Now;
                    // On timeout the loop ends, and the closing steps below deliver a single 0x15
                    // as the reply.
                    if (Common.getTimeLastMillSeconds(TimeBegin, dtEnd) > _listenTimeout)
                    {
                        break;
                    }

                    if (combinedBuffer != null && combinedBuffer.Length > 0)
                    {
                        rc = combinedBuffer.Length;
                        Array.Copy(combinedBuffer, respBuffer, rc);
                        combinedBuffer = null;
                    }
                    else
                        rc = (int)serial_Read(ref respBuffer, 1500);

                    if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                    {
                        while (rc != 0 && (rc < 4 || ((rc > 3) && rc < respBuffer[1] + respBuffer[2] * 256 + 6)))
                        {
                            byte[] more = new byte[1000];
                            int moreLength = (int)serial_Read(ref more, 1500);
                            if (moreLength > 0)
                            {
                                byte[] joined = new byte[rc + moreLength];
                                Array.Copy(respBuffer, joined, rc);
                                Array.Copy(more, 0, joined, rc, moreLength);
                                rc += moreLength;
                                respBuffer = new byte[rc];
                                Array.Copy(joined, respBuffer, rc);
                            }
                            else
                            {
                                // When a follow-up read returns nothing, a fixed nine-byte frame
                                // replaces the buffer and rc becomes 9. Its own length bytes (03
                                // 00) give 3 + 6 = 9, so this loop ends.
                                respBuffer = new byte[] { 0x02, 0x03, 0x00, 0x15, 0x00, 0x03, 0x16, 0x18, 0x03 };
                                rc = 9;
                            }
                        }
                    }

                    if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                    {
                        while (true)
                        {
                            if (rc == 0)
                                break;

                            if (rc == 16 && respBuffer[8] == 0)
                                break;

                            if (rc > 13 && respBuffer[8] == 50)
                            {
                                if (rc >= 16 + respBuffer[13] + respBuffer[12] * 256)
                                    break;

                            }
                            byte[] more = new byte[1000];
                            int moreLength = (int)serial_Read(ref more, 1500);
                            if (moreLength > 0)
                            {
                                byte[] joined = new byte[rc + moreLength];
                                Array.Copy(respBuffer, joined, rc);
                                Array.Copy(more, 0, joined, rc, moreLength);
                                rc += moreLength;
                                respBuffer = new byte[rc];
                                Array.Copy(joined, respBuffer, rc);
                            }
                            else
                            {
                                respBuffer = new byte[] { 0x02, 0x03, 0x00, 0x15, 0x00, 0x03, 0x16, 0x18, 0x03 };
                                rc = 9;
                                break;
                            }
                        }
                    }

                    // Surplus bytes after one IDG frame go to combinedBuffer. respBuffer is not
                    // trimmed; rc is reduced so later steps use only the first frame.
                    if (rc > 14 && _protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                    {
                        int payloadLen = respBuffer[13] + respBuffer[12] * 256 + 16;

                        if (rc != payloadLen && rc > payloadLen)
                        {
                            combinedBuffer = new byte[rc - payloadLen];
                            Array.Copy(respBuffer, payloadLen, combinedBuffer, 0, combinedBuffer.Length);
                            rc = payloadLen;
                        }
                        else
                        {
                            combinedBuffer = null;
                        }
                    }
                    int frames = 0;
                    if (rc <= 0)
                    {
                        if (!_waitForAdditionalData || _transactionCancelled)
                        {
                            _waitForAdditionalData = false;
                            _inListenOnThread = false;
                            return;
                        }
                    }
                    else
                    {
                        byte[] received = new byte[rc];
                        Array.Copy(respBuffer, received, rc);
                        ZALNORIA_Device.sendDataReceiveCallback(deviceType, received);

                        // For NGA, an incomplete package triggers up to 25 follow-up reads, 20 ms
                        // apart, while Common.CheckNGAResponse reports state 0 and nothing has
                        // arrived. A chunk that does arrive is appended to the buffer and the
                        // package is checked again.
                        if (protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
                        {
                            if (!Common.CheckPackage(respBuffer, rc, ref frames))
                            {
                                int frameState = Common.CheckNGAResponse(respBuffer, rc, ref frames);
                                int count = 0;
                                int replyLength = 0;
                                while (count < 25 && frameState == 0 && replyLength <= 0)
                                {
                                    count++;
                                    Common.pause(20);

                                    replyLength = (int)serial_Read(ref reply, (int)_listenTimeout);
                                    if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                                    {
                                        while (replyLength != 0 && (replyLength < 4 || ((replyLength > 3) && replyLength < reply[1] + reply[2] * 256 + 6)))
                                        {
                                            byte[] more = new byte[1000];
                                            int moreLength = (int)serial_Read(ref more, 1500);
                                            if (moreLength > 0)
                                            {
                                                byte[] joined = new byte[replyLength + moreLength];
                                                Array.Copy(reply, joined, replyLength);
                                                Array.Copy(more, 0, joined, replyLength, moreLength);
                                                replyLength += moreLength;
                                                reply = new byte[replyLength];
                                                Array.Copy(joined, reply, replyLength);
                                            }
                                            else
                                            {
                                                respBuffer = new byte[] { 0x02, 0x03, 0x00, 0x15, 0x00, 0x03, 0x16, 0x18, 0x03 };
                                                rc = 9;
                                            }
                                        }
                                    }

                                    if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                                    {
                                        while (true)
                                        {
                                            if (replyLength == 0)
                                                break;

                                            if (replyLength == 16 && reply[8] == 0)
                                                break;

                                            if (replyLength > 13 && reply[8] == 50)
                                            {
                                                if (replyLength >= 16 + reply[13] + reply[12] * 256)
                                                    break;

                                            }

                                            byte[] more = new byte[1000];
                                            int moreLength = (int)serial_Read(ref more, 1500);
                                            if (moreLength > 0)
                                            {
                                                byte[] joined = new byte[replyLength + moreLength];
                                                Array.Copy(reply, joined, replyLength);
                                                Array.Copy(more, 0, joined, replyLength, moreLength);
                                                replyLength += moreLength;
                                                reply = new byte[replyLength];
                                                Array.Copy(joined, reply, replyLength);
                                            }
                                            else
                                            {
                                                respBuffer = new byte[] { 0x02, 0x03, 0x00, 0x15, 0x00, 0x03, 0x16, 0x18, 0x03 };
                                                rc = 9;
                                                break;
                                            }
                                        }
                                    }



                                    if (replyLength > 0)
                                    {
                                        byte[] fullPackage = new byte[respBuffer.Length];
                                        Array.Copy(respBuffer, fullPackage, fullPackage.Length);
                                        respBuffer = new byte[replyLength + fullPackage.Length];
                                        Array.Copy(fullPackage, respBuffer, fullPackage.Length);
                                        Array.Copy(reply, 0, respBuffer, fullPackage.Length, replyLength);
                                        rc = respBuffer.Length;
                                        if (Common.CheckPackage(respBuffer, rc, ref frames))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        Common.pause(100);
                                    }
                                }

                            }
                        }

                        // For IDG, one frame ends the listener: it strips 0xCC blocks, clears the
                        // wait, closes the link if there is no background listening, delivers the
                        // frame and resumes listening.
                        if (rc > 0)
                        {
                            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                            {
                                reply = new byte[rc];
                                Buffer.BlockCopy(respBuffer, 0, reply, 0, rc);
                                filterIDGExtraData(ref reply);
                                if (rc <= 0)
                                {
                                    reply = new byte[] { 0x15 };
                                }
                                _waitForAdditionalData = false;
                                if (!Profile.listenOnBackground(deviceType))
                                {
                                    Close();
                                }

                                ZALNORIA_Device.processReceivedData(deviceType, reply);

                                if (Profile.listenOnBackground(deviceType))
                                {
                                    Profile.resumeListen();
                                }
                                _inListenOnThread = false;
                                return;
                            }
                            else if (protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
                            {
                                reply = new byte[rc];
                                Array.Copy(respBuffer, 0, reply, 0, rc);
                                _waitForAdditionalData = false;
                                int readLocation = 0;

                                while (readLocation < rc)
                                {
                                    if (reply[readLocation] == 0x02 && readLocation + 2 < rc)
                                    {
                                        Int16 len = reply[readLocation + 2];
                                        len <<= 8;
                                        len = (Int16)(len & 0xff00);
                                        len |= reply[readLocation + 1];
                                        if (readLocation + len + 5 < rc && reply[readLocation + len + 5] == 0x03)
                                        {
                                            int frameLength = len + 6;
                                            byte[] frame = new byte[frameLength];
                                            Array.Copy(reply, readLocation, frame, 0, frameLength);

                                            // EMV callback frames and PIN-pad keypress frames are
                                            // handled and set the wait flag again, so the listener
                                            // keeps going. Any other frame is delivered with the
                                            // wait cleared, and the next pass then exits.
                                            if ((frame[3] == 'I' && frame[4] == 'r') ||
                                                ((frame[3] == 39 || frame[3] == '%') && frame[5] == 0xB0))
                                            {
                                                parserEMVCallback(frame);
                                                _waitForAdditionalData = true;
                                            }
                                            else if (frame[4] == 'W' && frame[6] == 'P')
                                            {
                                                if (ZALNORIA_Device.myCallback != null)
                                                {
                                                    ZALNORIA_Device.myCallback(deviceType, DeviceState.PINpadKeypress,
                                                        null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                                                }
                                                _waitForAdditionalData = true;
                                            }
                                            else
                                            {
                                                // Notification frames are handled by
                                                // processNotification and skipped, without changing
                                                // the wait flag.
                                                if (processNotification(frame))
                                                {
                                                    readLocation = readLocation + len + 6;
                                                    continue;
                                                }
                                                Common.pause(50);

                                                ZALNORIA_Device.processReceivedData(deviceType, frame);

                                            }
                                            readLocation = readLocation + len + 6;
                                        }
                                        else
                                        {
                                            readLocation++;
                                        }
                                    }
                                    else
                                    {
                                        readLocation++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            _waitForAdditionalData = false;
                            reply = new byte[] { 0x15 };
                        }
                    }
                }
                while (!_transactionCancelled && _listenForEMVData);

                // Reached on timeout or cancel. The reply is a single 0x15. If pauseEMVListen
                // stopped the loop, nothing is delivered and background listening is not resumed.
                _waitForAdditionalData = false;
                _waitForAdditionalData_BufferMode = false;
                reply = new byte[] { 0x15 };
                _inListenOnThread = false;

                if (!_listenForEMVData)
                {
                    return;
                }

                if (!Profile.listenOnBackground(deviceType) && connection != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                {
                    Close();
                }

                ZALNORIA_Device.processReceivedData(deviceType, reply);

                if (Profile.listenOnBackground(deviceType))
                {
                    Profile.resumeListen();
                }
            }
            else if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB && protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                // USB branch without KB. Bytes 10–11 are seeded with 0x61 0x01 before any read.
                byte[] readBuffer = new byte[4096];
                readBuffer[10] = 0x61;
                readBuffer[11] = 0x01;

                resetWaitingTime();
                // Device types outside this list wait once, with 1 s reads until _listenTimeout.
                // The first non-empty response is delivered, or 0x15 if none came.
                if ((deviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA) &&
                    (deviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO) &&
                    (deviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII) &&
                    (deviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII) && 
                    (deviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100) &&
                    (deviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V))
                {
                    resetWaitingTime();

                    while (!_transactionCancelled && _waitForAdditionalData && _inListenOnThread)
                    {
                        if (_transactionCancelled || !_waitForAdditionalData)
                        {
                            _inListenOnThread = false;
                            return;
                        }

                        DateTime dtEnd = DateTime.Now;
                        if (Common.getTimeLastMillSeconds(TimeBegin, dtEnd) > _listenTimeout)
                        {
                            break;
                        }

                        if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                            rc = (int)usb_GetResponseNGAParse(ref readBuffer, 1024, 1000);
                        else
                            rc = (int)usb_GetResponseIDGParse(ref readBuffer, 1000);
                        filterCC(ref readBuffer, ref rc);
                        if (rc > 0)
                        {
                            reply = new byte[rc];
                            Buffer.BlockCopy(readBuffer, 0, reply, 0, rc);
                            ZALNORIA_Device.sendDataReceiveCallback(deviceType, reply);
                            break;
                        }
                    }

                    if (rc <= 0)
                    {
                        reply = new byte[] { 0x15 };
                    }
                    _waitForAdditionalData = false;
                    if (!Profile.listenOnBackground(deviceType))
                    {
                        Close();
                    }

                    ZALNORIA_Device.processReceivedData(deviceType, reply);

                    if (Profile.listenOnBackground(deviceType))
                    {
                        Profile.resumeListen();
                    }
                    _inListenOnThread = false;
                    return;
                }


                // Seeds bytes 3–4 with the same values as 'I' 'r', so the loop condition below
                // passes on the first pass before anything has been read.
                readBuffer[3] = 0x49;
                readBuffer[4] = 0x72;
                readBuffer[10] = 0x61;

                resetWaitingTime();

                while (!_transactionCancelled && _listenForEMVData)
                {
                    // The loop continues only while the last buffer still looks like an EMV
                    // callback, a keypress, an IDG frame starting 0x56, or (except on L100) one
                    // starting 02 02. Any other response ends it.
                    if (!((readBuffer[3] == 0x49 && readBuffer[4] == 0x72) ||
                        ((readBuffer[3] == 37 || readBuffer[3] == 39) && readBuffer[5] == 0xB0) ||
                        (readBuffer[4] == 'W' && readBuffer[6] == 'P') ||
                        (readBuffer[0] == 0x56) ||
                        (readBuffer[0] == 0x02 && readBuffer[1] == 0x02 && deviceType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100)))
                    {
                        break;
                    }

                    // In buffer mode, clearing the plain wait flag ends the listener at once, with
                    // nothing delivered and background listening not resumed.
                    if (!_waitForAdditionalData)
                    {
                        if (_waitForAdditionalData_BufferMode)
                        {
                            _inListenOnThread = false;
                            return;
                        }
                    }

                    if (!_waitForAdditionalData_BufferMode)
                    {

                        DateTime dtEnd = DateTime.Now;
                        // Outside buffer mode, the timeout raises DeviceTimeout and leaves the
                        // loop. Reads happen inside Common.mutex when it is enabled.
                        if (Common.getTimeLastMillSeconds(TimeBegin, dtEnd) > _listenTimeout)
                        {
                            ZALNORIA_Device.sendCallback(DeviceState.DeviceTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                            break;
                        }


                        if (Common.mutexEnabled)
                        {
                            Common.mutex.WaitOne();
                        }
                        if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                        {
                            rc = (int)usb_GetResponseIDGParse(ref readBuffer, 1000);
                            if (readBuffer[0] == 0x56 && readBuffer[1] == 0x69 && readBuffer[2] == 0x56)
                            {
                                // An IDG frame starting 56 69 56 with byte 11 = 0x08 ends the
                                // whole listen. It releases the mutex, raises SwipeTimeout, clears
                                // every listen flag, closes or resumes as the profile requires,
                                // and resets the SDK status.
                                if (readBuffer[11] == 0x08)
                                {
                                    if (Common.mutexEnabled)
                                    {
                                        Common.mutex.ReleaseMutex();
                                    }
                                    ZALNORIA_Device.sendCallback(DeviceState.SwipeTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                                    _inListenOnThread = false;
                                    _listenForEMVData = false;
                                    _waitForAdditionalData = false;
                                    _waitForAdditionalData_BufferMode = false;
                                    if (!Profile.listenOnBackground(deviceType) && connection != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                                    {
                                        Close();
                                    }

                                    if (Profile.listenOnBackground(deviceType))
                                    {
                                        Profile.resumeListen();
                                    }
                                    ZALNORIA_Device.resetSDKStatus();
                                    return;
                                }
                            }
                            filterCC(ref readBuffer, ref rc);
                        }
                        else
                        {
                            rc = (int)usb_GetResponseNGAParse(ref readBuffer, 1024, 1000);
                            filterCC(ref readBuffer, ref rc);
                        }
                        if (rc > 0)
                        {
                            byte[] frame = new byte[rc];
                            Array.Copy(readBuffer, frame, frame.Length);
                            // A notification is handled, the buffer is seeded so the loop
                            // condition still passes, and the loop continues. The mutex is
                            // released here because continue skips the release below.
                            if (processNotification(frame))
                            {
                                if (Common.mutexEnabled)
                                {
                                    Common.mutex.ReleaseMutex();
                                }
                                readBuffer[3] = 0x49;
                                readBuffer[4] = 0x72;
                                continue;
                            }
                        }
                        if (Common.mutexEnabled)
                        {
                            Common.mutex.ReleaseMutex();
                        }
                    }
                    else
                    {
                        // Buffer mode polls the device with a fixed command on every pass. A reply
                        // whose bytes 3–5 are 15 85 00 is treated as "nothing yet": the buffer is
                        // reseeded and polling continues after 20 ms.
                        if (!_waitForAdditionalData && _waitForAdditionalData_BufferMode && protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                        {
                            _inListenOnThread = false;
                            return;
                        }
                        DateTime dtEnd = DateTime.Now;
                        if (Common.getTimeLastMillSeconds(TimeBegin, dtEnd) > _listenTimeout)
                        {
                            ZALNORIA_Device.sendCallback(DeviceState.SwipeTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                            break;
                        }


                        byte[] pollCommand = Common.getByteArray("7346510130");

                        rc = (int)usb_SendCommand(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate),
                            Common.makeCommand(pollCommand), ref readBuffer, 1024,
                            1000);

                        if (!keepConnectionOpen && !_waitForAdditionalData)
                        {
                            Close();
                        }

                        if ((rc > 5) && readBuffer[3] == 0x15 && readBuffer[4] == 0x85 && readBuffer[5] == 0x00)
                        {
                            readBuffer[3] = 0x49;
                            readBuffer[4] = 0x72;
                            Common.pause(20);
                            continue;
                        }
                    }

                    if (haveBuffer)
                    {
                        haveBuffer = false;
                    }
                    else if ((rc <= 0) && (emvCallbackWaiting))
                    {
                        Common.pause(20);
                    }
                    else
                    {
                        if (rc > 0)
                        {
                            reply = new byte[rc];
                            Array.Copy(readBuffer, reply, reply.Length);
                            // A 13-byte reply with byte 6 = 39, byte 8 = 0x05 and byte 9 = 0x01
                            // raises TransactionFailed. Its result code is the big-endian value in
                            // bytes 4–5; for example, 00 0A gives 10.
                            if (rc == 13 && reply[6] == 39 && reply[8] == 0x05 && reply[9] == 0x01)
                            {
                                ZALNORIATransactionData data = new ZALNORIATransactionData();
                                data.emv_resultCode = (EMV_RESULT_CODE)(reply[4] * 256 + reply[5]);
                                ZALNORIA_Device.sendCallback(DeviceState.TransactionFailed, null, data, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                            }
                            ZALNORIA_Device.sendDataReceiveCallback(deviceType, reply);
                        }
                        else
                        {
                            if (emvCallbackWaiting)
                            {
                                reply = new byte[] { 0x15 };
                            }
                        }

                        if ((readBuffer[3] == 0x49 && readBuffer[4] == 0x72) || ((readBuffer[3] == 37 || readBuffer[3] == 39) && readBuffer[5] == 0xB0) || (readBuffer[4] == 'W' && readBuffer[6] == 'P'))
                        {
                            if (rc > 0)
                            {
                                parserEMVCallback(readBuffer);
                                // For AUGUSTA, an EMV callback with byte 8 = 0x03 and byte 18 =
                                // 0x1A while ZALNORIA_Device._ledStatus is 2 sends a fixed LED
                                // command and sets the status to 1.
                                if ((deviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA) && (readBuffer[8] == 0x03) && (readBuffer[18] == 0x1A) && ZALNORIA_Device._ledStatus == 2)
                                {
                                    byte[] ledCommand = Common.getByteArray("7246200101f4");

                                    byte[] ledResponse = new byte[1024];

                                    usb_SendCommand(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate),
                                        Common.makeCommand(ledCommand), ref ledResponse, 1024,
                                        1000);
                                    ZALNORIA_Device._ledStatus = 1;

                                }

                            }
                        }
                        if (readBuffer[4] == 'W' && readBuffer[6] == 'P' && rc > 0 && ZALNORIA_Device.myCallback != null)
                        {
                            //UNIFIED PIN ENTRY CODE GOES HERE
                            ZALNORIA_Device.myCallback(deviceType, DeviceState.PINpadKeypress,
                                null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        }
                        // Runs a command queued by insertCommand between polls. If its reply
                        // begins like a callback (bytes 3–4 = 0x49 0x72), the callback is parsed
                        // and one more response is read. The reply is stored only when longer than
                        // 5 bytes, but commandExecuted is set either way so insertCommand stops
                        // waiting.
                        if (injectCommand != null)
                        {
                            byte[] injectCommandResponseTemp = new byte[1024];
                            int rcTemp = (int)usb_SendCommand(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate),
                                Common.makeCommand(injectCommand), ref injectCommandResponseTemp, 1024,
                                1000);

                            if (rcTemp > 5)
                            {
                                if (injectCommandResponseTemp[3] == 0x49 && injectCommandResponseTemp[4] == 0x72)
                                {
                                    parserEMVCallback(injectCommandResponseTemp);
                                    rcTemp = 0;
                                    injectCommandResponseTemp = new byte[1024];
                                    {
                                        rcTemp = (int)usb_GetResponseNGAParse(ref injectCommandResponseTemp, 1024, 1000);
                                        filterCC(ref injectCommandResponseTemp, ref rcTemp);
                                    }
                                }
                                injectCommandResponse = new byte[rcTemp];
                                Array.Copy(injectCommandResponseTemp, injectCommandResponse, rcTemp);
                            }
                            injectCommand = null;
                            commandExecuted = true;
                        }
                        if (rc > 6)
                        {
                            byte[] frame = new byte[rc];
                            Array.Copy(readBuffer, frame, frame.Length);
                            checkIsEMVCanceled(frame);
                        }
                        // For IDG the loop continues only when byte 10 is 0x61, after parsing that
                        // buffer as a callback. Any other response ends the loop after a 20 ms
                        // pause.
                        if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                        {
                            if (readBuffer.Length > 10 && readBuffer[10] == 0x61)
                            {
                                parserEMVCallback(readBuffer);
                                rc = 0;
                            }
                            else
                            {
                                Common.pause(20);
                                break;
                            }
                        }

                        Common.pause(20);
                    }
                }

                // If _listenForEMVData was cleared (a pause or a swipe timeout), the listener ends
                // without delivering anything. Otherwise a reply that is not itself an EMV
                // callback is delivered. A null reply, when nothing was ever read, is not
                // delivered.
                _inListenOnThread = false;

                if (!_listenForEMVData)
                {
                    return;
                }

                _waitForAdditionalData = false;
                _waitForAdditionalData_BufferMode = false;

                if (!Profile.listenOnBackground(deviceType) && connection != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                {
                    Close();
                }

                if (reply != null && !Common.CheckIsEMVCallback(reply, reply.Length))
                {
                    ZALNORIA_Device.processReceivedData(deviceType, reply);
                }
                if (Profile.listenOnBackground(deviceType))
                {
                    Profile.resumeListen();
                }
                ZALNORIA_Device.resetSDKStatus();
            }
            else if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                // KB branch. Outside buffer mode no read is made, so rc stays 0 and the loop only
                // pauses 300 ms per pass until timeout or cancel.
                byte[] readBuffer = new byte[4096];
                resetWaitingTime();

                do
                {
                    if (!_waitForAdditionalData)
                    {
                        _inListenOnThread = false;
                        return;
                    }
                    DateTime dtEnd = DateTime.Now;
                    if (Common.getTimeLastMillSeconds(TimeBegin, dtEnd) > _listenTimeout)
                    {
                        break;
                    }

                    if (_waitForAdditionalData_BufferMode)
                    {
                        if (!_waitForAdditionalData)
                        {
                            _inListenOnThread = false;
                            return;
                        }
                        byte[] pollCommand = Common.getByteArray("510130");

                        rc = (int)usb_SendCommand(Profile.getVID(deviceType, protocol, isSRED, isAlternate), Profile.getPID(deviceType, protocol, isSRED, isAlternate),
                            Common.makeCommandITP(pollCommand), ref readBuffer, 1024,
                            200);

                        if (!keepConnectionOpen && !_waitForAdditionalData)
                        {
                            Close();
                        }

                        if ((rc > 5) && readBuffer[3] == 0x15 && readBuffer[4] == 0x85 && readBuffer[5] == 0x00)
                        {
                            readBuffer[3] = 0x49;
                            readBuffer[4] = 0x72;
                            Common.pause(200);
                            continue;
                        }
                    }

                    if (rc <= 0)
                    {
                        Common.pause(300);
                    }
                    else
                    {
                        // A single-byte reply 0x18 ends the loop. A single 0x15 is reported and
                        // polling continues. Any other non-empty reply is reported and ends the
                        // loop.
                        if (readBuffer.Length == 1 && readBuffer[0] == 0x18)
                        {
                            reply = new byte[rc];
                            Array.Copy(readBuffer, reply, reply.Length);
                            ZALNORIA_Device.sendDataReceiveCallback(deviceType, reply);
                            break;
                        }
                        if (rc > 0)
                        {
                            if (readBuffer.Length == 1 && readBuffer[0] == 0x15)
                            {
                                reply = new byte[rc];
                                Array.Copy(readBuffer, reply, reply.Length);
                                ZALNORIA_Device.sendDataReceiveCallback(deviceType, reply);
                                continue;
                            }
                            reply = new byte[rc];
                            Array.Copy(readBuffer, reply, reply.Length);
                            ZALNORIA_Device.sendDataReceiveCallback(deviceType, reply);
                            break;
                        }
                        reply = new byte[] { 0x15 };
                        Common.pause(250);
                    }
                }
                while (!_transactionCancelled);

                _inListenOnThread = false;

                if (!_listenForEMVData)
                {
                    return;
                }

                _waitForAdditionalData = false;
                _waitForAdditionalData_BufferMode = false;

                if (!Profile.listenOnBackground(deviceType) && connection != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                {
                    Close();
                }


                ZALNORIA_Device.processReceivedData(deviceType, reply);

                if (Profile.listenOnBackground(deviceType))
                {
                    Profile.resumeListen();
                }
            }
        }


        public bool isListeningForEMV()
        {
            return _inListenOnThread;
        }


        /// <summary>
        /// Only works while the USB EMV listener is running: the command is queued and this method
        /// polls every 200 ms for the loop to run it. If the listener stops first, the queued
        /// command is dropped and FAILED is returned. Otherwise the stored reply is validated like
        /// a normal response.
        /// </summary>
        public RETURN_CODE insertCommand(byte[] command, ref byte[] response, bool wrapNGA)
        {
            if (!Open())
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }

            commandExecuted = false;

            injectCommand = command;
            while (!commandExecuted && _inListenOnThread)
            {
                Common.pause(200);
            }
            if (!commandExecuted)
            {
                injectCommand = null;
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            ZALNORIA_Device.sendDataReceiveCallback(deviceType, injectCommandResponse);
            if (!IsEligible(injectCommandResponse, ref response))
            {
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Detects a cancel frame: 0x02 at the start, 0x03 at the end, a little-endian length of 4,
        /// a total of 10 bytes, and body bytes starting 06 00 12. Example: 02 04 00 06 00 12 x x x
        /// 03. A match raises TransactionCancelled.
        /// </summary>
        static bool checkIsEMVCanceled(byte[] frame)
        {
            bool canceled = false;

            if (frame.Length < 2)
            {
                return canceled;
            }

            if ((0x02 == frame[0]) && 0x03 == frame[frame.Length - 1] && frame.Length > 6)
            {
                Int16 length = (Int16)(frame[2] & 0xff);
                length = (Int16)((length << 8 & 0xff00) | frame[1] & 0xff);

                if (frame.Length == length + 6 && length == 0x04 && 0x06 == frame[3] && 0x00 == frame[4] && 0x12 == frame[5])
                {
                    canceled = true;
                    RETURN_CODE returnCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    ZALNORIATransactionData resultData = new ZALNORIATransactionData();
                    ZALNORIA_Device.sendCallback(DeviceState.TransactionCancelled, null, resultData, null, returnCode);
                }
            }

            return canceled;
        }

        /// <summary>
        /// Common.checkNotification decides whether the frame is a notification. Seated and
        /// not-seated update ZALNORIA_Device.iccSeated. Every recognised notification raises a
        /// Notification callback, and true tells the caller to skip the frame.
        /// </summary>
        private static bool processNotification(byte[] frame)
        {
            bool processedNotification = false;
            EVENT_NOTIFICATION_Types notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_UNKNOWN;

            if (Common.checkNotification(frame, ref notification))
            {
                processedNotification = true;
                RETURN_CODE returnCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                ZALNORIATransactionData resultData = new ZALNORIATransactionData();
                resultData.Notification = notification;

                switch (notification)
                {
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_ICC_Card_Not_Seated:
                        ZALNORIA_Device.iccSeated(false);
                        break;
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_ICC_Card_Seated:
                        ZALNORIA_Device.iccSeated(true);
                        break;
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_UNKNOWN:
                        break;
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_MSR_Swipe_Card:
                        break;
                    default:
                        break;
                }
                ZALNORIA_Device.sendCallback(DeviceState.Notification, null, resultData, null, returnCode);
            }
            return processedNotification;
        }

        /// <summary>
        /// Builds an EMV_Callback from a frame and raises it on a Task.Run thread so parsing
        /// returns at once; on serial it then waits 100 ms. IDG frames shift every offset by 6.
        /// Byte 5 = 0xB0 (checked without the shift) marks the alternate layout, which is always
        /// treated as an LCD callback.
        /// </summary>
        public void parserEMVCallback(byte[] buffer)
        {
            int indexShift = 0;
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                indexShift = 6;
            }

            bool alternate = false;

            EMV_Callback emvCallback = new EMV_Callback();
            if (buffer[5] == 0xB0)
            {
                alternate = true;
                emvCallback.callbackType = EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD;
            }
            else
                emvCallback.callbackType = (EMV_CALLBACK_TYPE)(buffer[5 + indexShift]);

            if (emvCallback.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD)
            {
                // Fields use a two-byte little-endian length followed by the value. Lengths 1 and
                // 2 are read into the field. Any other length skips only the two length bytes.
                // Example: 01 00 1E gives 30 and advances index by 3.
                emvCallback.lcd_displayMode = (EMV_LCD_DISPLAY_MODE)(buffer[8 + indexShift]);
                if (emvCallback.lcd_displayMode != EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_CLEAR_SCREEN)
                {
                    // Menu, prompt and language-select screens set emvCallbackWaiting, because
                    // they expect the host to answer.
                    if (emvCallback.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_MENU || emvCallback.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_PROMPT || emvCallback.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_LANGUAGE_SELECT)
                    {
                        emvCallbackContinueWhenNoResponse();
                    }
                    int index = 9 + indexShift;
                    // The standard layout always carries an entry timeout. The alternate layout
                    // carries one only for modes other than message and clear-screen, and in that
                    // case also a second, minor timeout.
                    if (alternate == false || (alternate && emvCallback.lcd_displayMode != EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_MESSAGE && emvCallback.lcd_displayMode != EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_CLEAR_SCREEN))
                    {
                        int timeoutLength = buffer[index] + buffer[index + 1] * 256;
                        if (timeoutLength == 0x01)
                        {
                            emvCallback.lcd_entryTimeout = buffer[index + 2];
                            index += 3;
                        }
                        else if (timeoutLength == 0x02)
                        {
                            emvCallback.lcd_entryTimeout = (Int16)(buffer[index + 2] + buffer[index + 3] * 256);
                            index += 4;
                        }
                        else
                            index += 2;
                        if (alternate)
                        {
                            timeoutLength = buffer[index] + buffer[index + 1] * 256;
                            if (timeoutLength == 0x01)
                            {
                                emvCallback.lcd_entryTimeoutMinor = buffer[index + 2];
                                index += 3;
                            }
                            else if (timeoutLength == 0x02)
                            {
                                emvCallback.lcd_entryTimeoutMinor = (Int16)(buffer[index + 2] + buffer[index + 3] * 256);
                                index += 4;
                            }
                            else
                                index += 2;
                        }
                    }
                    int tlvLength = buffer[index] + buffer[index + 1] * 256;
                    if (tlvLength == 0x01)
                    {
                        emvCallback.language = new byte[] { buffer[index + 2] };
                        index += 3;
                    }
                    else if (tlvLength == 0x02)
                    {
                        emvCallback.language = new byte[] { buffer[index + 2], buffer[index + 3] };
                        index += 4;
                    }
                    else
                        index += 2;
                    // Message length and bytes follow the language field and are copied as raw
                    // bytes. The backlight timeout follows the messages.
                    tlvLength = buffer[index] + buffer[index + 1] * 256;
                    emvCallback.lcd_messages = new byte[tlvLength];
                    index += 2;
                    for (int i = 0; i < emvCallback.lcd_messages.Length; i++)
                    {
                        emvCallback.lcd_messages[i] = buffer[index + i];
                    }
                    index += tlvLength;
                    tlvLength = buffer[index] + buffer[index + 1] * 256;
                    if (tlvLength == 0x01)
                    {
                        emvCallback.lcd_backlightTimeout = buffer[index + 2];
                        index += 3;
                    }
                    else if (tlvLength == 0x02)
                    {
                        emvCallback.lcd_backlightTimeout = (UInt16)(buffer[index + 2] + buffer[index + 3] * 256);
                        index += 4;
                    }
                    else
                        index += 2;
                    if (alternate)
                    {
                        // In the alternate layout, the byte after the backlight timeout is a mask
                        // flag; only the value 1 means masked entry.
                        emvCallback.maskEntry = (0x01 == buffer[index]) ? true : false;
                    }
                }
            }
            if (emvCallback.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_PINPAD)
            {
                // Any PIN mode except cancel sets emvCallbackWaiting. Modes other than offline
                // carry a KSN length: zero means no KSN, otherwise that many KSN bytes. Either way
                // a length-prefixed truncated PAN follows, then the start timeout, the entry
                // interval and the language.
                emvCallback.pin_pinMode = (EMV_PIN_MODE)(buffer[8 + indexShift]);
                int index = 9 + indexShift;
                if (emvCallback.pin_pinMode != EMV_PIN_MODE.EMV_PIN_MODE_CANCEL)
                {
                    emvCallbackContinueWhenNoResponse();
                    if (emvCallback.pin_pinMode != EMV_PIN_MODE.EMV_PIN_MODE_OFFLINE)
                    {
                        int tlvLength = buffer[index] + buffer[index + 1] * 256;
                        Int16 panLength = 0;
                        if (tlvLength == 0)
                        {
                            index += 2;

                            panLength = (Int16)(buffer[index] + buffer[index + 1] * 256);
                            index += 2;
                            emvCallback.pin_truncatedPAN = new byte[panLength];
                            Array.Copy(buffer, index, emvCallback.pin_truncatedPAN, 0, panLength);
                            index += panLength;

                        }
                        else if (tlvLength > 0)
                        {
                            index += 2;
                            emvCallback.pin_KSN = new byte[tlvLength];
                            Array.Copy(buffer, index, emvCallback.pin_KSN, 0, tlvLength);
                            index += (Int16)tlvLength;

                            panLength = (Int16)(buffer[index] + buffer[index + 1] * 256);
                            index += 2;
                            emvCallback.pin_truncatedPAN = new byte[panLength];
                            Array.Copy(buffer, index, emvCallback.pin_truncatedPAN, 0, panLength);
                            index += panLength;

                        }
                    }
                    long timeoutLength = buffer[index] + buffer[index + 1] * 256;
                    if (timeoutLength == 0x01)
                    {
                        emvCallback.pin_entryStartTimeout = buffer[index + 2];
                        index += 3;
                    }
                    else if (timeoutLength == 0x02)
                    {
                        emvCallback.pin_entryStartTimeout = (Int16)(buffer[index + 2] + buffer[index + 3] * 256);
                        index += 4;
                    }
                    else
                        index += 2;

                    timeoutLength = buffer[index] + buffer[index + 1] * 256;
                    if (timeoutLength == 0x01)
                    {
                        emvCallback.pin_entryInterval = buffer[index + 2];
                        index += 3;
                    }
                    else if (timeoutLength == 0x02)
                    {
                        emvCallback.pin_entryInterval = (Int16)(buffer[index + 2] + buffer[index + 3] * 256);
                        index += 4;
                    }
                    else
                        index += 2;

                    long languageLength = buffer[index] + buffer[index + 1] * 256;
                    if (languageLength == 0x01)
                    {
                        emvCallback.language = new byte[] { buffer[index + 2] };
                        index += 3;
                    }
                    else if (languageLength == 0x02)
                    {
                        emvCallback.language = new byte[] { buffer[index + 2], buffer[index + 3] };
                        index += 4;
                    }
                    else
                        index += 2;
                }
            }
            if (emvCallback.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_MSR)
            {
                // MSR callbacks have no mode byte, so parsing starts at offset 8. The timeout is
                // stored in pin_entryStartTimeout, and the language and message fields follow.
                emvCallbackContinueWhenNoResponse();
                int index = 8 + indexShift;
                long timeoutLength = buffer[index] + buffer[index + 1] * 256;
                if (timeoutLength == 0x01)
                {
                    emvCallback.pin_entryStartTimeout = buffer[index + 2];
                    index += 3;
                }
                else if (timeoutLength == 0x02)
                {
                    emvCallback.pin_entryStartTimeout = (Int16)(buffer[index + 2] + buffer[index + 3] * 256);
                    index += 4;
                }
                else
                    index += 2;

                long tlvLength = buffer[index] + buffer[index + 1] * 256;
                if (tlvLength == 0x01)
                {
                    emvCallback.language = new byte[] { buffer[index + 2] };
                    index += 3;
                }
                else if (tlvLength == 0x02)
                {
                    emvCallback.language = new byte[] { buffer[index + 2], buffer[index + 3] };
                    index += 4;
                }
                else
                    index += 2;

                tlvLength = buffer[index] + buffer[index + 1] * 256;
                emvCallback.lcd_messages = new byte[tlvLength];
                index += 2;
                for (int i = 0; i < emvCallback.lcd_messages.Length; i++)
                {
                    emvCallback.lcd_messages[i] = buffer[index + i];
                }
                index += (int)tlvLength;
            }

            if (ZALNORIA_Device.myCallback != null)
            {
                Task.Run(() => ZALNORIA_Device.myCallback(deviceType, DeviceState.EMVCallback, null, null, emvCallback, RETURN_CODE.RETURN_CODE_DO_SUCCESS));

                if (connection== DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                {
                    Common.pause(100);
                }
            }
        }

        /// <summary>
        /// Polls the device until a final answer arrives, the deadline of now plus _listenTimeout
        /// passes, or cancelListenForDataLoop is called. Each poll goes through the static
        /// sendCommand. It clears the CM100 flag at the start, so each request produces exactly one
        /// loop.
        /// </summary>
        private void listenOnThreadLoop()
        {
            int tryCount = 0;
            _cancelListenForDataLoop = false;
            byte[] result = null;
            _waitForAdditionalDataCM100 = false;
            DateTime timeout = DateTime.Now.AddMilliseconds(_listenTimeout);
            bool toContinue = false;
            while (!_cancelListenForDataLoop)
            {
                if (DateTime.Now > timeout)
                {
                    result = new byte[] { 0x15 };
                    break;
                }


                if (deviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100)
                {
                    sendCommand(Common.getByteArray("7E0201"), ref result, true);
                }
                else if (deviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO)
                {
                    // SPECTRUM_PRO retries its poll up to 10 times, 300 ms apart, while no result
                    // comes back. A six-byte reply starting 15 90 4B means keep polling.
                    do
                    {
                        sendCommand(Common.getByteArray("7646300000"), ref result, true);
                        if (result != null)
                        {
                            if (result.Length == 6 && result[0] == 0x15 && result[1] == 0x90 && result[2] == 0x4B)
                            {
                                toContinue = true;
                            }
                        }

                        if (result == null)
                        {
                            tryCount++;
                            Common.pause(300);
                        }

                        if (result != null)
                            break;

                    } while (tryCount < 10);
                }
                else
                {
                    sendCommand(Common.getByteArray("7346510130"), ref result, true);
                    // For other devices, a three-byte reply starting 0x15 is decided by its second
                    // byte: 0x81 delivers 0x15 and stops, 0x83 delivers 0x83 and stops, 0x85 keeps
                    // polling, and anything else is final.
                    if (result != null && result.Length == 3)
                    {
                        if (result[0] == 0x15)
                        {
                            if (result[1] == 0x81)
                            {
                                result = new byte[] { 0x15 };
                                break;
                            }
                            else if (result[1] == 0x83)
                            {
                                result = new byte[] { 0x83 };
                                break;
                            }
                            else if (result[1] == 0x85)
                                toContinue = true;
                            else
                                toContinue = false;
                        }
                    }
                }
                // A null result ends the loop with 0x15. A result longer than two bytes ends it
                // unless a keep-polling reply was seen. Otherwise the loop waits 500 ms and polls
                // again.
                if (result == null)
                {
                    result = new byte[] { 0x15 };
                    break;
                }
                else if ((result.Length > 2) & toContinue == false)
                    break;
                toContinue = false;
                Common.pause(500);
            }

            if (!Profile.listenOnBackground(deviceType) && connection != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                Close();
            }

            // The result is delivered only when the loop was not cancelled. Background listening
            // resumes either way.
            if (!_cancelListenForDataLoop)
            {
                ZALNORIA_Device.processReceivedData(deviceType, result);
            }

            if (Profile.listenOnBackground(deviceType))
            {
                Profile.resumeListen();
            }

        }

        /// <summary>
        /// On serial, the port is closed and reopened before the listener starts. Close also pauses
        /// background reading. The method returns as soon as the listener task is queued.
        /// </summary>
        public void listenForData()
        {
            if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                Close();
                Open();
            }
            Task.Run(() => listenOnThread());
        }

        public void listenForDataLoop()
        {
            Task.Run(() => listenOnThreadLoop());
        }

        /// <summary>
        /// A single 0x15 or 0x06 is accepted as the body. Otherwise a frame 06 02 … 03 LRC is
        /// accepted when Common.CalculateLRC over all bytes but the last matches the last byte, and
        /// the body drops two leading and two trailing bytes. Example: 06 02 41 42 03 L gives 41
        /// 42. Rejected frames are copied whole into body.
        /// </summary>
        private bool IsEligibleITP(byte[] frame, ref byte[] body)
        {
            if (frame.Length == 1)
            {
                if (frame[0] == 0x15 || frame[0] == 0x06)
                {
                    body = new byte[frame.Length];
                    Array.Copy(frame, body, body.Length);
                    return true;
                }
            }
            if (frame.Length < 3)
            {
                body = new byte[frame.Length];
                Array.Copy(frame, body, body.Length);
                return false;
            }
            if (frame[0] == 0x06 && frame[1] == 0x02 && frame[frame.Length - 2] == 0x03)
            {
                if (Common.CalculateLRC(frame, frame.Length - 1) == frame[frame.Length - 1])
                {
                    body = new byte[frame.Length - 4];
                    Array.Copy(frame, 2, body, 0, body.Length);
                    return true;
                }
            }
            body = new byte[frame.Length];
            Array.Copy(frame, body, body.Length);
            return false;
        }

        /// <summary>
        /// Frames under 5 bytes are rejected without touching body. Otherwise Common.CalculateCRC
        /// runs over all bytes except the last two, whose high byte must be second-to-last and low
        /// byte last. The body is the frame without those two bytes.
        /// </summary>
        private bool IsEligibleIDG(byte[] frame, ref byte[] body)
        {
            if (frame.Length < 5)
                return false;

            int crcResult = Common.CalculateCRC(frame, frame.Length - 2);

            byte crcLow = (byte)(crcResult & 255);
            byte crcHigh = (byte)((crcResult & 65280) >> 8);

            if (crcLow != frame[frame.Length - 1])
                return false;

            if (crcHigh != frame[frame.Length - 2])
                return false;

            body = new byte[frame.Length - 2];
            for (int i = 0; i < body.Length; i++)
            {
                body[i] = frame[i];
            }
            return true;
        }


        /// <summary>
        /// Null or frames under 3 bytes are rejected. Frames over 10 bytes ending 0x0D, or any such
        /// frame while inRKI is set, are accepted whole. Frames starting 56 69 56 go to the IDG CRC
        /// check. All others must be 0x02, length, body, LRC, SUM, 0x03. Example: body 41 42 gives
        /// 02 02 00 41 42 03 83 03.
        /// </summary>
        private bool IsEligible(byte[] frame, ref byte[] body)
        {
            if (frame == null)
                return false;

            if (frame.Length < 3)
            {
                return false;
            }
            if (frame.Length > 10)
            {
                if (frame[frame.Length - 1] == 0x0D || inRKI)
                {
                    body = new byte[frame.Length];
                    Array.Copy(frame, body, body.Length);
                    return true;
                }
            }

            if (frame[0] == 0x56 && frame[1] == 0x69 && frame[2] == 0x56)
            {
                return IsEligibleIDG(frame, ref body);
            }
            else
            {
                UInt16 len = (UInt16)(frame[2] * 256 + frame[1]);
                if (frame.Length != (len + 6))
                {
                    return false;
                }
                if (frame[0] != 0x02 || frame[frame.Length - 1] != 0x03)
                {
                    return false;
                }

                // body is filled before the checksum checks, so on a checksum mismatch the caller
                // still receives the extracted body alongside the false result.
                body = new byte[len];
                for (int i = 0; i < body.Length; i++)
                {
                    body[i] = frame[i + 3];
                }

                if (frame[frame.Length - 3] != computeLRC(body))
                {
                    return false;
                }
                if (frame[frame.Length - 2] != computeSUM(body))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Decides whether a reply still allows waiting for more data. IDG replies need a valid
        /// CRC. Other replies need a consistent length and must not have 0x15 as the first byte or
        /// as byte 3.
        /// </summary>
        private bool IsEligibleToWaitAdditionalData(byte[] frame, ref byte[] body)
        {
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                return IsEligibleIDG(frame, ref body);
            }

            else
            {
                UInt16 len = (UInt16)(frame[2] * 256 + frame[1]);
                if (frame.Length != (len + 6))
                {
                    return false;
                }
                if (frame[0] == 0x15)
                {
                    return false;
                }
                if (frame[3] == 0x15)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// XOR of all body bytes; an empty body gives 0. computeSUM adds bytes modulo 256, so 0xF0
        /// + 0x20 gives 0x10.
        /// </summary>
        private byte computeLRC(byte[] data)
        {
            if (data.Length == 0)
                return 0x00;
            byte lrc = 0x00;
            for (int i = 0; i < data.Length; i++)
            {
                lrc ^= data[i];
            }
            return lrc;
        }
        private byte computeSUM(byte[] data)
        {
            if (data.Length == 0)
                return 0x00;
            byte sum = 0x00;
            for (int i = 0; i < data.Length; i++)
            {
                sum += data[i];
            }
            return sum;
        }
        public bool usb_LookForDevice(UInt32 vid, UInt32 pid)
        {
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                return usbkb_Open(vid, pid);
            }
            else
            {
                return usb_LookDevice(vid, pid);
            }
        }

        /// <summary>
        /// State shared between the HID report event and the readers. It holds the latest report's
        /// bytes and length, the bytes still expected for a multi-report message, whether the first
        /// report of that message has been seen, and a received flag, all guarded by
        /// inputReportLock.
        /// </summary>
        private static UInt32 inputReportDataLength = 0;
        private static byte[] inputReportData = new byte[4096];
        private static int currentInputReportDataLength = 0;
        private static bool sameInputReport = false;
        private static bool inputReportReceived = false;
        private static readonly object inputReportLock = new object();

        /// <summary>
        /// Waits for an input report from the device for a specified number of milliseconds.
        /// Returns the number of bytes received.
        /// </summary>
        private static UInt32 waitForInputReport(byte[] data, uint waitMs)
        {
            // Spins without sleeping until a report is flagged or waitMs passes. Under the lock it
            // then copies the stored bytes and clears the flag, so each report is returned once.
            // Only the most recent report is held.
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

            stopwatch.Start();

            do
            {
                // wait until data is received or until time runs out
            } while (!inputReportReceived && stopwatch.ElapsedMilliseconds < waitMs);

            stopwatch.Stop();

            lock (inputReportLock)
            {
                if (!inputReportReceived)
                {
                    return 0;
                }

                System.Array.Copy(inputReportData, data, (int)inputReportDataLength);

                inputReportReceived = false;

                return inputReportDataLength;
            }
        }

        private static IBuffer getDataBufferFromBytes(byte[] data)
        {
            DataWriter writer = new DataWriter();
            writer.WriteBytes(data);
            IBuffer buffer = writer.DetachBuffer();
            writer.Dispose();
            return buffer;
        }

        /// <summary>
        /// Runs the send on the calling thread and blocks until it completes. It returns 0 on
        /// success and 1 if any exception was raised.
        /// </summary>
        private static UInt32 sendOutputReportSync(HidOutputReport outputReport)
        {
            UInt32 outputReportSent = 0;

            Task t = new Task(() =>
            {
                try
                {
                    USBConnection.SendOutputReportAsync(outputReport).AsTask().Wait();
                }
                catch (Exception)
                {
                    outputReportSent = 1;
                }
            });
            t.RunSynchronously();

            return outputReportSent;
        }

        private static UInt32 sendOutputReport(HidOutputReport outputReport, byte[] data)
        {
            outputReport.Data = getDataBufferFromBytes(data);

            return sendOutputReportSync(outputReport);
        }

        public static void usb_Close()
        {
            closeUSBConnection();
        }
        #region "Emulated Porting"

        /// <summary>
        /// Tries each usage pair in table order and returns the first non-empty match. The VID and
        /// PID are cast to 16 bits for the selector.
        /// </summary>
        private static DeviceInformationCollection findAllAttachedDevicesWithinUsageTable(UInt32 vid, UInt32 pid)
        {
            foreach (var item in usageTable)
            {
                DeviceInformationCollection usb = findAllAttachedDevicesByUsagePageAndID(item.Key, item.Value, (ushort)vid, (ushort)pid);
                if (usb != null)
                {
                    return usb;
                }
            }

            return null;
        }

        private static DeviceInformationCollection findAllAttachedDevicesByUsagePageAndID(ushort usagePage, ushort usageID, ushort VID, ushort PID)
        {
            DeviceInformationCollection devices = null;

            DeviceInformation.FindAllAsync(HidDevice.GetDeviceSelector(usagePage, usageID, VID, PID)).AsTask().ContinueWith(findDevices =>
            {
                devices = findDevices.Result;
            }).Wait();

            // An empty query result becomes null, which is what
            // findAllAttachedDevicesWithinUsageTable checks for.
            if (devices.Count > 0)
            {
                return devices;
            }
            else
            {
                return null;
            }
        }
        #endregion

        //------------------------------------------------

        private static void closeUSBConnection()
        {
            // Disposes the current HID connection if there is one. The static field still refers
            // to the disposed object until the next connection replaces it.
            if (USBConnection != null)
                USBConnection.Dispose();
        }

        /// <summary>
        /// Opens the device for reading and writing, blocks until that finishes, and then
        /// subscribes to input reports. Reports arriving after this go into the shared buffer.
        /// </summary>
        private static void establishUSBConnectionWithDevice(DeviceInformation device)
        {
            HidDevice.FromIdAsync(device.Id, Windows.Storage.FileAccessMode.ReadWrite).AsTask().ContinueWith(openConnection =>
            {
                USBConnection = openConnection.Result;
            }).Wait();
            attachEventHandlersToUSBConnection();
        }

        private static void attachEventHandlersToUSBConnection()
        {
            USBConnection.InputReportReceived += inputReportReceivedEvent;
        }

        /// <summary>
        /// Copies each report's bytes out of the WinRT buffer before storing them.
        /// </summary>
        private static void inputReportReceivedEvent(HidDevice sender, HidInputReportReceivedEventArgs eventArgs)
        {
            HidInputReport inputReport = eventArgs.Report;
            if (inputReport != null)
            {
                byte[] inputReportDataBytes = new byte[inputReport.Data.Length];
                readDataFromInputReportBuffer(inputReportDataBytes, inputReport.Data);
                storeInputReportDataAndLength(inputReportDataBytes);
            }
        }

        private static void readDataFromInputReportBuffer(byte[] inputReportDataBytes, IBuffer inputReportBuffer)
        {
            DataReader reader = DataReader.FromBuffer(inputReportBuffer);
            reader.ReadBytes(inputReportDataBytes);
            reader.Dispose();
        }

        /// <summary>
        /// Reads the expected message size from the first report only. NGA uses the little-endian
        /// length in bytes 3–4 plus 7. IDG uses the big-endian length in bytes 13–14 plus 16.
        /// Example: an NGA report with bytes 3–4 = 0A 00 expects 17 bytes. Other protocols leave
        /// the count unchanged.
        /// </summary>
        private static void checkSameInputReport(byte[] inputReportDataBytes)
        {
            if (!sameInputReport)
            {
                switch (ZALNORIA_Device.getProtocolType())
                {
                    case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA:
                        currentInputReportDataLength = inputReportDataBytes[3] + (inputReportDataBytes[4] * 256) + 6 + 1;
                        break;
                    case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG:
                        currentInputReportDataLength = (inputReportDataBytes[13] * 256) + inputReportDataBytes[14] + 16;
                        break;
                }
                sameInputReport = true;
            }
        }

        /// <summary>
        /// A middle part of a multi-report message. The whole report minus its prefix (two bytes
        /// for NGA, one for IDG) is stored, and the remaining count drops by that amount. Example:
        /// 100 expected and a 64-byte NGA report stores 62 bytes, leaving 38.
        /// </summary>
        private static void setInputReportContinue(byte[] inputReportDataBytes)
        {
            switch (ZALNORIA_Device.getProtocolType())
            {
                case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA:
                    {
                        System.Array.Copy(inputReportDataBytes, 2, inputReportData, 0, inputReportDataBytes.Length - 2);
                        inputReportDataLength = (UInt32)inputReportDataBytes.Length - 2;
                        currentInputReportDataLength -= (inputReportDataBytes.Length - 2);
                    }
                    break;
                case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG:
                    {
                        System.Array.Copy(inputReportDataBytes, 1, inputReportData, 0, inputReportDataBytes.Length - 1);
                        inputReportDataLength = (UInt32)inputReportDataBytes.Length - 1;
                        currentInputReportDataLength -= (inputReportDataBytes.Length - 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// The last part of a message. At most the remaining count is copied, limited by the report
        /// size and the buffer size. NGA reports one byte fewer than it copies. Clearing
        /// sameInputReport makes the next report start a new message. Example: 38 remaining in a
        /// 64-byte NGA report copies 38 and reports 37.
        /// </summary>
        private static void setInputReport(byte[] inputReportDataBytes)
        {
            switch (ZALNORIA_Device.getProtocolType())
            {
                case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA:
                    {
                        int count = boundedReportLength(inputReportDataBytes.Length - 2, currentInputReportDataLength);
                        System.Array.Copy(inputReportDataBytes, 2, inputReportData, 0, count);
                        inputReportDataLength = (UInt32)Math.Max(count - 1, 0);
                        sameInputReport = false;
                    }
                    break;
                case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG:
                    {
                        int count = boundedReportLength(inputReportDataBytes.Length - 1, currentInputReportDataLength);
                        System.Array.Copy(inputReportDataBytes, 1, inputReportData, 0, count);
                        inputReportDataLength = (UInt32)count;
                        sameInputReport = false;
                    }
                    break;
            }
        }

        private static int boundedReportLength(int available, int requested)
        {
            // Clamps to the smallest of the requested count, the available count and the buffer
            // size, and never goes below zero.
            return Math.Max(0, Math.Min(requested, Math.Min(available, inputReportData.Length)));
        }

        private static void storeInputReportDataAndLength(byte[] inputReportDataBytes)
        {
            checkSameInputReport(inputReportDataBytes);

            // The expected size is taken before the 100 ms pause. Then, under the lock, a fresh
            // buffer is filled and the received flag set. Every part sets the flag, so a reader
            // may get a partial message and has to keep reading, as usb_GetResponseNGAParse does.
            Common.pause(100);
            lock (inputReportLock)
            {
                inputReportData = new byte[inputReportData.Length];
                if (currentInputReportDataLength > inputReportDataBytes.Length)
                {
                    setInputReportContinue(inputReportDataBytes);
                }
                else
                {
                    setInputReport(inputReportDataBytes);
                }
                inputReportReceived = true;
            }
        }

        private static byte[] removeTrailingZeroesFromByteArray(byte[] arrayToFilter)
        {
            int index = arrayToFilter.Length - 1;
            while (arrayToFilter[index] == 0)
            {
                --index;
            }
            byte[] trimmedByteArray = new byte[index + 1];
            System.Array.Copy(arrayToFilter, trimmedByteArray, index + 1);
            return trimmedByteArray;
        }

        /// <summary>
        /// Closes any current HID connection only when a matching device has been found, then opens
        /// the first match. It returns false, leaving the old connection alone, when nothing
        /// matches.
        /// </summary>
        private static bool usb_LookDevice(UInt32 vid, UInt32 pid)
        {
            DeviceInformationCollection devices = findAllAttachedDevicesWithinUsageTable(vid, pid);
            if (devices != null)
            {
                closeUSBConnection();
                establishUSBConnectionWithDevice(devices[0]);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills one full report for a message that does not fit. NGA puts the chunk size in byte 1
        /// and the data from byte 2. IDG puts the report ID in byte 0 and the data from byte 1.
        /// position is the number of bytes consumed.
        /// </summary>
        private static void prepareDataToSendContinue(
            ref int position,
            int outputReportID,
            byte[] dataToSend,
            byte[] allData)
        {
            DEVICE_PROTOCOL_Types protocol = ZALNORIA_Device.getProtocolType();
            switch (protocol)
            {
                case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA:
                    {
                        position = dataToSend.Length - 2;
                        dataToSend[1] = (byte)position;
                        Array.Copy(allData, 0, dataToSend, 2, position);
                    }
                    break;
                case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG:
                    {
                        position = dataToSend.Length - 1;
                        dataToSend[0] = (byte)outputReportID;
                        for (int i = 0; i < position; ++i)
                        {
                            dataToSend[i + 1] = allData[i];
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the final report. Bytes beyond the data stay zero, and NGA records the real data
        /// length in byte 1.
        /// </summary>
        private static void prepareDataToSend(int outputReportID, byte[] dataToSend, byte[] allData)
        {
            DEVICE_PROTOCOL_Types protocol = ZALNORIA_Device.getProtocolType();
            switch (protocol)
            {
                case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA:
                    {
                        dataToSend[1] = (byte)allData.Length;
                        for (int i = 0; i < allData.Length; ++i)
                        {
                            dataToSend[i + 2] = allData[i];
                        }
                    }
                    break;
                case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG:
                    {
                        dataToSend[0] = (byte)outputReportID;
                        for (int i = 0; i < allData.Length; ++i)
                        {
                            dataToSend[i + 1] = allData[i];
                        }
                    }
                    break;
            }
        }

        private static void removeSentData(ref byte[] data, int position)
        {
            byte[] temp = new byte[data.Length - position];
            Array.Copy(data, position, temp, 0, temp.Length);
            data = temp;
        }

        /// <summary>
        /// Splits the data into report-sized chunks sent with report ID 1. Example: 150 bytes of
        /// NGA data with 64-byte reports go out as 62, 62 and then 26. It returns 0 after the last
        /// chunk, 1 on a send failure, and 1 when the data is empty.
        /// </summary>
        private static UInt32 beginSendingData(byte[] data)
        {
            HidOutputReport outputReport = USBConnection.CreateOutputReport(1);

            while (data.Length != 0)
            {
                byte[] dataToSend = new byte[outputReport.Data.Length];
                int position = 0;
                int offset = (ZALNORIA_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA) ? 2 : 1;

                if (data.Length > (dataToSend.Length - offset))
                {
                    prepareDataToSendContinue(ref position, outputReport.Id, dataToSend, data);

                    if (sendOutputReport(outputReport, dataToSend) == 1)
                    {
                        return 1;
                    }

                    removeSentData(ref data, position);
                }
                else
                {
                    prepareDataToSend(outputReport.Id, dataToSend, data);

                    if (sendOutputReport(outputReport, dataToSend) == 1)
                    {
                        return 1;
                    }

                    return 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Both response helpers simply wait for the next stored input report; the len argument is
        /// not used.
        /// </summary>
        private static UInt32 usb_GetResponseNGA(byte[] data, UInt32 len, UInt32 waitMs)
        {
            return waitForInputReport(data, waitMs);
        }

        private static UInt32 usb_GetResponseIDG(byte[] data, UInt32 waitMs)
        {
            return waitForInputReport(data, waitMs);
        }

        /// <summary>
        /// Both write helpers return 0 when every report was sent and 1 otherwise; waitMs is not
        /// used.
        /// </summary>
        private static UInt32 usb_Write(byte[] data, int waitMs)
        {
            return beginSendingData(data);
        }

        private static UInt32 usb_WriteIDG(byte[] data, int waitMs)
        {
            return beginSendingData(data);
        }

        private static bool usbkb_Open(UInt32 vid, UInt32 pid)
        {
            return false;
        }

        private static UInt32 usbkb_SendCommandITPRaw(UInt32 vid, UInt32 pid, byte[] command, int commandLength, byte[] response, int len, int waitMs)
        {
            return 0;
        }

        private static void usbkb_Close()
        {
        }
        /// <summary>
        /// Removes leading 0xCC bytes and lowers rc by the same count. Example: CC CC 02 … drops
        /// two bytes. Null becomes an empty array with rc unchanged. Data that does not start with
        /// 0xCC is left as it is.
        /// </summary>
        private void filterCC(ref byte[] results, ref int rc)
        {
            if (results == null)
            {
                results = new byte[0];
                return;
            }

            if (results.Length == 0)
                return;

            if (results[0] != 0xCC)
                return;

            int counter = 0;
            for (int i = 0; i < results.Length; i++)
            {
                if (results[i] == 0xCC)
                    counter += 1;
                else
                {
                    i = results.Length;
                }
            }

            byte[] temp = new byte[results.Length - counter];
            Array.Copy(results, counter, temp, 0, temp.Length);
            results = new byte[temp.Length];
            Array.Copy(temp, results, temp.Length);
            rc -= counter;
        }
        /// <summary>
        /// One read, trimmed to its length and stripped of leading 0xCC bytes. When nothing
        /// arrives, data keeps its previous contents and 0 is returned.
        /// </summary>
        public uint usb_GetResponseITPParse(ref byte[] data, uint len, uint waitMs)
        {

            byte[] received = new byte[4096];
            int rc = (int)usb_GetResponseNGA(received, len, waitMs);

            if (rc > 0)
            {
                data = new byte[rc];
                for (int i = 0; i < rc; i++)
                {
                    data[i] = received[i];
                }
                filterCC(ref data, ref rc);
            }
            return (uint)rc;
        }

        /// <summary>
        /// Keeps reading until the NGA frame is complete, using the same rule as the serial path (6
        /// plus the little-endian length in bytes 1–2). Each chunk is stripped of leading 0xCC
        /// bytes and appended. A read that returns nothing ends the loop and returns the partial
        /// count.
        /// </summary>
        public uint usb_GetResponseNGAParse(ref byte[] data, uint len, uint waitMs)
        {
            byte[] received = new byte[4096];
            int rc = (int)usb_GetResponseNGA(received, len, waitMs);
            if (rc > 0)
            {
                data = new byte[rc];
                for (int i = 0; i < rc; i++)
                {
                    data[i] = received[i];
                }
                filterCC(ref data, ref rc);
            }
            while (rc != 0 && (rc < 4 || ((rc > 3) && rc < 6 + data[1] + data[2] * 256)))
            {
                byte[] more = new byte[1000];
                received = new byte[4096];
                int moreLength = (int)usb_GetResponseNGA(received, len, waitMs);
                if (moreLength == 0)
                    return (uint)rc;
                if (rc > 0)
                {
                    more = new byte[moreLength];
                    for (int i = 0; i < moreLength; i++)
                    {
                        more[i] = received[i];
                    }
                    filterCC(ref more, ref moreLength);
                }

                if (moreLength > 0)
                {
                    byte[] joined = new byte[rc + moreLength];
                    Array.Copy(data, joined, rc);
                    Array.Copy(more, 0, joined, rc, moreLength);
                    rc += moreLength;
                    data = new byte[rc];
                    Array.Copy(joined, data, rc);
                }
            }
            return (uint)rc;
        }
        /// <summary>
        /// Returns 0 with data unchanged when nothing arrives. Otherwise it reassembles IDG frames
        /// with the send path's completion rules. When the count is one or two short of the
        /// declared length, it takes that many more bytes from the receive buffer and returns. An
        /// empty follow-up read returns what has been collected so far.
        /// </summary>
        public uint usb_GetResponseIDGParse(ref byte[] data, uint waitMs)
        {
            byte[] received = new byte[4096];
            int rc = (int)usb_GetResponseIDG(received, waitMs);

            if (rc == 0)
            {
                return (uint)rc;
            }

            if (rc > 0)
            {
                data = new byte[rc];
                Array.Copy(received, data, rc);
                filterCC(ref data, ref rc);
            }

            if (received[0] == 0x02 && inRKI)
            {
                return (uint)data.Length;
            }

            if (received[0] != 0x56 && received[1] != 0x69 && received[2] != 0x56 && received[0] != 0x01 && received[0] != 0x03 && received[1] != 0x00)
            {
                return 0;
            }

            while (true)
            {
                if (rc == 16 && data[8] == 0)
                    return (uint)rc;

                if (rc > 13 && data[8] == 50)
                {
                    if (rc >= 16 + data[13] + data[12] * 256)
                        return (uint)rc;
                    if (rc == 16 + received[13] + received[12] * 256 - 1)
                    {
                        rc++;
                        data = new byte[rc];
                        Array.Copy(received, data, rc);
                        return (uint)rc;
                    }
                    if (rc == 16 + received[13] + received[12] * 256 - 2)
                    {
                        rc++;
                        rc++;
                        data = new byte[rc];
                        Array.Copy(received, data, rc);
                        return (uint)rc;
                    }
                }

                byte[] more = new byte[1000];
                int moreLength = (int)usb_GetResponseIDG(received, waitMs);

                if (moreLength == 0)
                {
                    return (uint)rc;
                }
                if (moreLength > 0)
                {
                    more = new byte[moreLength];
                    for (int i = 0; i < moreLength; i++)
                    {
                        more[i] = received[i];
                    }
                    filterCC(ref more, ref moreLength);
                }

                if (moreLength > 0)
                {
                    byte[] joined = new byte[rc + moreLength];
                    Array.Copy(data, joined, rc);
                    Array.Copy(more, 0, joined, rc, moreLength);
                    rc += moreLength;
                    data = new byte[rc];
                    Array.Copy(joined, data, rc);
                }
            }
        }
        /// <summary>
        /// Reports the outgoing bytes, writes them and reads the reply for the active protocol,
        /// with a 100 ms pause before NGA reads. Negative counts become 0. response is replaced
        /// only when bytes arrived; otherwise the caller's array is kept. The _DataFrame one-shot
        /// flag is cleared on every successful return.
        /// </summary>
        public uint usb_SendCommand(
                                        UInt32 vid,
                                        UInt32 pid,
                                        byte[] command,
                                        ref byte[] response,
                                        int len,
                                        int waitMs)
        {
            ZALNORIA_Device.sendDataSentCallback(deviceType, command);

            byte[] respondData = new byte[4096];
            int rc = 0;
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                usb_WriteIDG(command, command.Length);
                rc = (int)usb_GetResponseIDGParse(ref respondData, (uint)waitMs);
            }
            else if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                rc = (int)usbkb_SendCommandITPRaw(vid, pid,
                    command, command.Length,
                    respondData, len,
                    waitMs);

                if (respondData[0] == 0x18)
                {
                    rc = 1;
                }
            }
            else
            {
                usb_Write(command, command.Length);
                Common.pause(100);
                rc = (int)usb_GetResponseNGAParse(ref respondData, (uint)len, (uint)waitMs);
            }
            if (rc == -1 || rc == -7 || rc < 0)
            {
                return 0;
            }

            if (rc > 0)
            {
                response = new byte[rc];
                Buffer.BlockCopy(respondData, 0, response, 0, rc);
                filterCC(ref response, ref rc);
            }

            // With awaitDataFrame set, a 16-byte reply with byte 11 = 0 is reported through the
            // callback, and a second IDG read becomes the actual response.
            if (_DataFrame && response.Length == 16 && response[11] == 0)
            {
                ZALNORIA_Device.sendDataReceiveCallback(deviceType, response);

                respondData = new byte[4096];
                rc = (int)usb_GetResponseIDGParse(ref respondData, (uint)waitMs);
                if (rc > 0)
                {
                    response = new byte[rc];
                    for (int i = 0; i < rc; i++)
                    {
                        response[i] = respondData[i];
                    }
                    filterCC(ref response, ref rc);
                }
            }

            _DataFrame = false;
            return (uint)rc;
        }


        public bool serial_IsOpened()
        {
            return _portIsOpened;
        }

        /// <summary>
        /// Blocks until the bytes are stored. Detaching before Dispose keeps the port's output
        /// stream open for later writes.
        /// </summary>
        private static void sendDataViaSerialPort(IOutputStream outputStream, byte[] data)
        {
            DataWriter writer = new DataWriter(outputStream);
            writer.WriteBytes(data);
            writer.StoreAsync().AsTask().Wait();
            writer.DetachStream();
            writer.Dispose();
        }

        /// <summary>
        /// Partial mode returns whatever has arrived, up to 1024 bytes, once the port's 100 ms read
        /// timeout passes. Detaching keeps the input stream usable afterwards.
        /// </summary>
        private static byte[] readDataViaSerialPort(IInputStream inputStream)
        {
            DataReader reader = new DataReader(inputStream);
            reader.InputStreamOptions = Windows.Storage.Streams.InputStreamOptions.Partial;
            Task<uint> loadAsyncTask = reader.LoadAsync(1024).AsTask();
            loadAsyncTask.Wait();
            byte[] data = new byte[loadAsyncTask.Result];

            reader.ReadBytes(data);
            reader.DetachStream();
            reader.Dispose();

            return data;
        }

        /// <summary>
        /// Repeats short reads until data arrives or the timeout passes. Because each read can take
        /// up to 100 ms, a 1500 ms timeout allows about 15 empty reads. On timeout, response is
        /// left untouched and 0 is returned.
        /// </summary>
        private static UInt32 waitForSerialInput(ref byte[] response, int timeout)
        {
            byte[] readBytes = readDataViaSerialPort(myPort.InputStream);
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            while (readBytes.Length == 0 && stopwatch.ElapsedMilliseconds < timeout)
            {
                readBytes = readDataViaSerialPort(myPort.InputStream);
            }

            stopwatch.Stop();

            if (readBytes.Length == 0)
            {
                return 0;
            }

            response = new byte[readBytes.Length];
            Array.Copy(readBytes, response, readBytes.Length);

            return (UInt32)response.Length;
        }

        private static DeviceInformationCollection findAllAttachedSerialDevices()
        {
            Task<DeviceInformationCollection> findTask = DeviceInformation.FindAllAsync(SerialDevice.GetDeviceSelector()).AsTask();
            findTask.Wait();
            return findTask.Result;
        }

        private static SerialDevice getEstablishedSerialConnectionWithDevice(DeviceInformation device)
        {
            Task<SerialDevice> openTask = SerialDevice.FromIdAsync(device.Id).AsTask();
            openTask.Wait();
            return openTask.Result;
        }

        private static void addDeviceInformationToList(SerialDevice device, List<ZALNORIA_Device.DEVICE_INFO> deviceInfoList)
        {
            ZALNORIA_Device.DEVICE_INFO newDevice = new ZALNORIA_Device.DEVICE_INFO();
            newDevice.portName = device.PortName;
            deviceInfoList.Add(newDevice);
        }

        /// <summary>
        /// Opens a port briefly to test it. If it opens, its name is added to the list, available
        /// is set, and the port is disposed.
        /// </summary>
        private static void testSerialPortConnection(DeviceInformation serialPort, List<ZALNORIA_Device.DEVICE_INFO> deviceInfoList, ref bool available)
        {
            SerialDevice testSerialPort = getEstablishedSerialConnectionWithDevice(serialPort);
            if (testSerialPort != null)
            {
                addDeviceInformationToList(testSerialPort, deviceInfoList);
                available = true;
                testSerialPort.Dispose();
            }
        }
        #region "Serial"
        /// <summary>
        /// Quietly does nothing when no port exists or it is not marked open. Outgoing bytes are
        /// reported only after a real write. The timeout parameter is not used.
        /// </summary>
        public void serial_Write(byte[] command, int timeout)
        {
            if (myPort == null)
                return;
            if (!serial_IsOpened())
                return;
            sendDataViaSerialPort(myPort.OutputStream, command);
            ZALNORIA_Device.sendDataSentCallback(deviceType, command);
        }

        public UInt32 serial_Read(ref byte[] response, int timeout)
        {
            if (myPort == null)
                return 0;
            if (!serial_IsOpened())
                return 0;

            return waitForSerialInput(ref response, timeout);
        }
        #endregion

        /// <summary>
        /// Tries every serial device the system lists and returns true if at least one could be
        /// opened. The baud argument is not used.
        /// </summary>
        public static bool detectSerialDevice(int baud, List<ZALNORIA_Device.DEVICE_INFO> arrayDeviceInfo)
        {
            bool available = false;
            foreach (DeviceInformation serialPort in findAllAttachedSerialDevices())
            {
                testSerialPortConnection(serialPort, arrayDeviceInfo, ref available);
            }

            return available;
        }
        #endregion
    }
}
